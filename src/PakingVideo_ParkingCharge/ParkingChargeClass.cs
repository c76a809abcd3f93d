/*
 * Works out what a vehicle still owes and records what it pays. Every receivable overload goes
 * through Calculate, which picks a rule with GetChargeRule, prices the stay with JiSCost and
 * subtracts amounts already on charge records with the same car code and entry time.
 * AddBillDataRecord shows the required order for saving a bill: the non-cash payment first, so its
 * number can go on the charge record, then Save_BusinessByCarCode, whose BusinessId links the
 * relief rows written last. Relief amounts are worked out separately by
 * GetJMMoneyByMallConsumerReliefModelList and stored per item.
 */
using System;
using System.Collections.Generic;
using RALNONO_Parking.Model;
using RALNONO_Parking.Commons.CommonBusiness;
using RALNONO_Parking.Commons.CommonData;

namespace PakingVideo_ParkingCharge
{
    /// <summary>
    /// 停车收费：按收费规则计算应收金额，保存收费记录。
    /// 收费规则取自 tc_chargerule（JiSCost 缓存）：先取入场记录的 ChargeRuleID，找不到再取长期用户（tc_userinfo）的，
    /// 再找不到取默认规则（编号最小的规则）；没有任何规则时费用为 0。
    /// tc_chargerule 列：ChargeRuleID 规则编号，RuleName 名称，FreeMinutes 免费分钟（停车不超过此时长收 0），
    /// FirstMinutes/FirstMoney 首段分钟与金额，UnitMinutes/UnitMoney 之后每段分钟与金额（不足一段按一段），
    /// DayMaxMoney 每 24 小时封顶金额（0 不封顶）。停车分钟向上取整，每满 24 小时按一整天计，余下分钟另计。
    /// 已收：同一车牌与入场时间的 tc_chargerecordinfo 记录的实收（RealChargeAmount）与减免（ReductionAmount）之和。
    /// </summary>
    public class ParkingChargeClass
    {
        /// <summary>
        /// Data-access objects made once per instance and shared by all methods. The charge-record
        /// one serves both the duplicate check and the sums of earlier payments.
        /// </summary>
        private RALNONO_Parking.BLL.tc_chargerecordinfo bll_chargerecord = new RALNONO_Parking.BLL.tc_chargerecordinfo();
        private RALNONO_Parking.BLL.tc_userinfo bll_userinfo = new RALNONO_Parking.BLL.tc_userinfo();
        private RALNONO_Parking.BLL.tc_usercrdtm_in bll_usercrdtm_in = new RALNONO_Parking.BLL.tc_usercrdtm_in();
        private RALNONO_Parking.BLL.tc_usercrdtm bll_usercrdtm = new RALNONO_Parking.BLL.tc_usercrdtm();

        /// <summary>
        /// 应收金额 = 总费用 − 已实收 − 已减免（可能为负，调用方取 0）
        /// </summary>
        /// <param name="model">入场记录</param>
        /// <param name="outTime">计费截止时间</param>
        /// <param name="flag">调用方均传 0，未使用</param>
        public decimal GetReceivableAmount(tc_usercrdtm_in model, DateTime outTime, int flag)
        {
            tc_chargerule rule = null;
            // These locals exist only to feed Calculate's ref parameters. The breakdown is dropped
            // and only the receivable is returned, e.g. a total of 30 with 40 already paid yields
            // −10.
            decimal total = 0, paid = 0, reduction = 0, notChange = 0;
            List<DateTime> payTimes = null;
            return Calculate(model, outTime, ref rule, ref total, ref paid, ref reduction, ref notChange, ref payTimes);
        }

        /// <summary>
        /// 应收金额（自助缴费机、手持机）
        /// </summary>
        /// <param name="model">入场记录</param>
        /// <param name="outTime">计费截止时间</param>
        /// <param name="ShouldMoney">总费用</param>
        /// <param name="HadMoney">已实收</param>
        /// <param name="ReductionMoney">已减免</param>
        /// <param name="NewMoney">未找零合计</param>
        /// <param name="IsRuleID">所用收费规则编号（无规则为 -1）</param>
        /// <param name="State">未使用</param>
        /// <param name="Holiday">未使用</param>
        /// <param name="DateSpacingOne">首段分钟</param>
        /// <param name="DateSpacingMoneyOne">首段金额</param>
        /// <param name="DateSpacingMoneyMin">未使用</param>
        /// <param name="flag">调用方均传 0，未使用</param>
        public decimal GetReceivableAmount(tc_usercrdtm_in model, DateTime outTime, ref decimal ShouldMoney, ref decimal HadMoney, ref decimal ReductionMoney, ref decimal NewMoney,
            ref int IsRuleID, ref string State, ref List<DateTime> Holiday, ref decimal DateSpacingOne, ref decimal DateSpacingMoneyOne, ref decimal DateSpacingMoneyMin, int flag)
        {
            tc_chargerule rule = null;
            List<DateTime> payTimes = null;
            decimal receivable = Calculate(model, outTime, ref rule, ref ShouldMoney, ref HadMoney, ref ReductionMoney, ref NewMoney, ref payTimes);
            // No rule gives −1 here, and the first-segment outputs then keep whatever values the
            // caller passed in. State, Holiday and DateSpacingMoneyMin are never written.
            IsRuleID = rule == null ? -1 : rule.ChargeRuleID;
            if (rule != null)
            {
                DateSpacingOne = rule.FirstMinutes;
                DateSpacingMoneyOne = rule.FirstMoney;
            }
            return receivable;
        }

        /// <summary>
        /// 应收金额（PM15 缴费机）。简单规则没有时长减免与储值，相应出参按整数 0 返回。
        /// </summary>
        /// <param name="model">入场记录</param>
        /// <param name="outTime">计费截止时间</param>
        /// <param name="totalChargeAmount">总费用</param>
        /// <param name="freeAmount">已减免</param>
        /// <param name="ChargeTypeId">不改动</param>
        /// <param name="ExemptionDuration">0</param>
        /// <param name="ReductionDuration">0</param>
        /// <param name="CardTimeDuration">0</param>
        /// <param name="canCheckOutTimeList">以往各次缴费的收费时间（升序）</param>
        /// <param name="FreeChargeTimeDuration">0</param>
        /// <param name="FreeBalanceDuration">0</param>
        /// <param name="currentUsedReceivedAmount">已实收中抵扣本次费用的部分（不超过总费用）</param>
        /// <param name="TotalReceivedAmount">已实收</param>
        /// <param name="flag">调用方均传 0，未使用</param>
        public decimal GetReceivableAmountByPM15(tc_usercrdtm_in model, DateTime outTime, ref decimal totalChargeAmount, ref decimal freeAmount, ref int ChargeTypeId,
            ref decimal ExemptionDuration, ref decimal ReductionDuration, ref decimal CardTimeDuration, ref List<DateTime> canCheckOutTimeList,
            ref decimal FreeChargeTimeDuration, ref decimal FreeBalanceDuration, ref decimal currentUsedReceivedAmount, ref decimal TotalReceivedAmount, int flag)
        {
            tc_chargerule rule = null;
            decimal notChange = 0;
            // TotalReceivedAmount takes the paid sum and freeAmount the reduction sum.
            // canCheckOutTimeList is replaced by a new list of charge dates, and the
            // NotChangeAmount sum is discarded.
            decimal receivable = Calculate(model, outTime, ref rule, ref totalChargeAmount, ref TotalReceivedAmount, ref freeAmount, ref notChange, ref canCheckOutTimeList);
            // Caps the paid amount at the total: paid 40 against a total of 30 uses 30.
            currentUsedReceivedAmount = Math.Min(TotalReceivedAmount, totalChargeAmount);
            // ChargeTypeId is left as the caller passed it.
            ExemptionDuration = 0;
            ReductionDuration = 0;
            CardTimeDuration = 0;
            FreeChargeTimeDuration = 0;
            FreeBalanceDuration = 0;
            return receivable;
        }

        /// <summary>
        /// 保存一条收费记录到 tc_chargerecordinfo。同一车牌、入场时间、收费时间的记录已存在时不再保存
        /// （isExistsRecord = true，BusinessId 为已有记录）。chargeModelEx.IsInner 为 false 时按出场处理：
        /// 该车牌与入场时间的入场记录从 tc_usercrdtm_in 删除，并写入出场记录 tc_usercrdtm（IsOut=1）。
        /// </summary>
        /// <param name="CardType">卡类型（CardType，调用方均传 0 临时车）</param>
        /// <param name="RealChargeAmount">实收金额</param>
        /// <param name="ReductionAmount">减免金额</param>
        /// <param name="ReductionName">减免名称</param>
        /// <param name="ChargeDate">收费时间</param>
        /// <param name="CarCode">车牌号</param>
        /// <param name="OperatorID">操作员编号</param>
        /// <param name="ChargeType">收费方式：2 缴费机，3 手持机，4 手机app</param>
        /// <param name="ChannelID">通道编号</param>
        /// <param name="ParkingLotID">停车场编号</param>
        /// <param name="InTime">入场时间</param>
        /// <param name="ChargeRuleID">收费规则编号</param>
        /// <param name="StopTime">停车时长</param>
        /// <param name="PayNo">出场小票/缴费单号</param>
        /// <param name="ReceivableAmount">应收金额</param>
        /// <param name="ChangeAmount">找零金额</param>
        /// <param name="NotChangeAmount">未找零金额</param>
        /// <param name="chargeModelEx">附加信息，并带回 BusinessId、isExistsRecord</param>
        /// <param name="Serial">入场卡号/小票号</param>
        public bool Save_BusinessByCarCode(int CardType, decimal RealChargeAmount, decimal ReductionAmount, string ReductionName, DateTime ChargeDate, string CarCode,
            int OperatorID, int ChargeType, int ChannelID, int ParkingLotID, DateTime InTime, int ChargeRuleID, string StopTime, string PayNo,
            decimal ReceivableAmount, decimal ChangeAmount, decimal NotChangeAmount, ChargeClassModelEx chargeModelEx, string Serial)
        {
            // Matches on serial, car code and charge date, then on exact entry time. A resubmitted
            // payment therefore returns true without writing a second row and without repeating
            // the exit step.
            tc_chargerecordinfo exists = bll_chargerecord.GetModelListByChargeDate(Serial, CarCode, ChargeDate).Find(m => m.InTime == InTime);
            if (exists != null)
            {
                chargeModelEx.isExistsRecord = true;
                chargeModelEx.BusinessId = exists.RecordId;
                return true;
            }

            tc_chargerecordinfo record = new tc_chargerecordinfo();
            record.CarCode = CarCode;
            record.Serial = Serial;
            record.InTime = InTime;
            record.ChargeDate = ChargeDate;
            record.CardType = CardType;
            record.ChargeType = ChargeType;
            // An empty or null source is stored as "0".
            record.ChargeSource = string.IsNullOrEmpty(chargeModelEx.ChargeSource) ? "0" : chargeModelEx.ChargeSource;
            record.ReceivableAmount = ReceivableAmount;
            record.RealChargeAmount = RealChargeAmount;
            record.ReductionAmount = ReductionAmount;
            record.ReductionName = ReductionName;
            record.ChangeAmount = ChangeAmount;
            record.NotChangeAmount = NotChangeAmount;
            record.OperatorID = OperatorID;
            record.ChannelID = ChannelID;
            record.ParkingLotID = ParkingLotID;
            record.ChargeRuleID = ChargeRuleID;
            record.StopTime = StopTime;
            record.PayNo = PayNo;
            record.DeviceId = chargeModelEx.DeviceId;
            record.PayRecordId = chargeModelEx.PayRecordId;
            record.InvoiceStatus = chargeModelEx.InvoiceStatus;
            record.InvoiceType = chargeModelEx.InvoiceType;
            record.LastOutTime = chargeModelEx.LastOutTime;
            // BusinessId takes whatever Add returns, and the final result is true only when that
            // number is positive.
            chargeModelEx.isExistsRecord = false;
            chargeModelEx.BusinessId = bll_chargerecord.Add(record);

            // AddBillDataRecord sets IsInner when the bill's IsOut is 0, so only other bills move
            // the vehicle out of the entry table. If no entry record matches, the charge row is
            // still kept.
            if (!chargeModelEx.IsInner)
            {
                tc_usercrdtm_in modelIn = bll_usercrdtm_in.GetModelByCarCode(CarCode, InTime);
                if (modelIn != null)
                {
                    // The exit row is built from the entry record before that record is deleted.
                    // It takes the charge time as exit time and the caller's channel; parking lot,
                    // serial, user and rule come from the entry record.
                    tc_usercrdtm modelOut = new tc_usercrdtm();
                    modelOut.CarCode = modelIn.CarCode;
                    modelOut.Crdtm = ChargeDate;
                    modelOut.IsOut = 1;
                    modelOut.Serial = modelIn.Serial;
                    modelOut.UserName = modelIn.UserName;
                    modelOut.ChannelID = ChannelID;
                    modelOut.ParkingLotID = modelIn.ParkingLotID;
                    modelOut.ChargeRuleID = modelIn.ChargeRuleID;
                    bll_usercrdtm.Add(modelOut);
                    bll_usercrdtm_in.Delete(modelIn.RecordID);
                }
            }
            return chargeModelEx.BusinessId > 0;
        }

        /// <summary>
        /// 保存一条非现金缴费记录到 tc_notcashpayinfo，返回记录编号（写入收费记录的 PayRecordId）
        /// </summary>
        /// <param name="CarCode">车牌号</param>
        /// <param name="InTime">入场时间</param>
        /// <param name="TradeNo">外部交易号</param>
        /// <param name="PayAmount">支付金额</param>
        /// <param name="ChargeSource">支付来源</param>
        /// <param name="InID">入场记录编号（tc_usercrdtm）</param>
        /// <param name="OperatorID">操作员编号</param>
        /// <param name="PayTime">支付时间</param>
        /// <param name="Remark">备注</param>
        /// <param name="IsSuccess">是否支付成功</param>
        public int Save_NotCashPayInfo(string CarCode, DateTime InTime, string TradeNo, decimal PayAmount, int ChargeSource, int InID, int OperatorID,
            DateTime PayTime, string Remark, bool IsSuccess)
        {
            tc_notcashpayinfo model = new tc_notcashpayinfo();
            model.CarCode = CarCode;
            model.InTime = InTime;
            model.TradeNo = TradeNo;
            model.PayAmount = PayAmount;
            model.ChargeSource = ChargeSource;
            model.InID = InID;
            model.OperatorID = OperatorID;
            model.PayTime = PayTime;
            model.Remark = Remark;
            model.IsSuccess = IsSuccess;
            // Returns the value of Add, which AddBillDataRecord stores as PayRecordId on the
            // charge record.
            return new RALNONO_Parking.BLL.tc_notcashpayinfo().Add(model);
        }

        /// <summary>
        /// 取收费规则，计算总费用与以往收费，返回应收金额
        /// </summary>
        private decimal Calculate(tc_usercrdtm_in model, DateTime outTime, ref tc_chargerule rule, ref decimal total, ref decimal paid, ref decimal reduction,
            ref decimal notChange, ref List<DateTime> payTimes)
        {
            // A null rule is passed on to JiSCost.GetCost, which then gives a total of 0.
            rule = GetChargeRule(model);
            total = JiSCost.GetCost(rule, model.Crdtm, outTime);
            paid = 0;
            reduction = 0;
            notChange = 0;
            payTimes = new List<DateTime>();
            // Earlier records are found by car code and entry time Crdtm. Charge dates are
            // collected in the order the query returns them.
            foreach (tc_chargerecordinfo item in bll_chargerecord.GetModelListByInTime(model.CarCode, model.Crdtm))
            {
                paid += item.RealChargeAmount;
                reduction += item.ReductionAmount;
                // NotChangeAmount is summed for callers but plays no part in the result.
                notChange += item.NotChangeAmount;
                payTimes.Add(item.ChargeDate);
            }
            // Example: a total of 25 and one earlier record with 20 paid and 3 reduced leaves 2.
            return total - paid - reduction;
        }

        /// <summary>
        /// 计算减免金额：按顺序算出每条减免的实际减免金额（JMMoney），合计不超过应收金额。
        /// 全部免费减免余下应收；按时间减免为计费截止时间提前（累计减免小时）后少收的停车费；
        /// 按折扣减免余下应收的（10 − 折数）/10；按金额减免面额（JMMoneyLY）。
        /// </summary>
        /// <param name="model">入场记录</param>
        /// <param name="chargeMoney">应收金额</param>
        /// <param name="hisChargeMoney">历史金额（不参与计算）</param>
        /// <param name="payTime">缴费时间</param>
        /// <param name="list">减免信息，带回各条实际减免金额</param>
        /// <param name="JMTimeLessMoney">带回减免时间合计（小时）</param>
        /// <returns>减免金额合计</returns>
        public decimal GetJMMoneyByMallConsumerReliefModelList(tc_usercrdtm_in model, decimal chargeMoney, decimal hisChargeMoney, DateTime payTime,
            ref List<MallConsumerReliefModel> list, ref decimal JMTimeLessMoney)
        {
            decimal totalJMMoney = 0;
            // The hour total is set to 0 even when the method returns early, so callers never see
            // a leftover value.
            JMTimeLessMoney = 0;
            if (model == null || list == null)
                return 0;
            tc_chargerule rule = GetChargeRule(model);
            // Time relief is measured against the fee for the whole stay up to payTime, not
            // against chargeMoney. Without a rule both costs are 0, so time relief gives nothing.
            decimal totalCost = JiSCost.GetCost(rule, model.Crdtm, payTime);
            decimal timeMoney = 0;
            foreach (MallConsumerReliefModel item in list)
            {
                // left is what remains of chargeMoney after earlier items, so the order of the
                // list decides how much each later item can take.
                decimal left = chargeMoney - totalJMMoney;
                decimal money;
                // Checks run in a fixed order: all-free first, then time, then a rate below 10,
                // then face value. An item with both time and rate counts as time relief. A rate
                // of 8 takes 20% of left, e.g. 2.60 of 13.
                if (item.isAllFree)
                    money = left;
                else if (item.JMTime > 0)
                {
                    JMTimeLessMoney += item.JMTime;
                    // Hours accumulate across time items, and each item gets only the extra saving
                    // its hours add. With the JiSCost example rule, a 180-minute stay costs 13.
                    // One hour earlier costs 9 (saving 4) and two hours earlier costs 5 (saving
                    // 8), so the second item gets 8 − 4 = 4.
                    decimal newTimeMoney = totalCost - JiSCost.GetCost(rule, model.Crdtm, payTime.AddHours(-(double)JMTimeLessMoney));
                    money = newTimeMoney - timeMoney;
                    timeMoney = newTimeMoney;
                }
                else if (item.JMDiscountRate < 10)
                    money = Math.Round(left * (10 - item.JMDiscountRate) / 10, 2);
                else
                    money = item.JMMoneyLY;
                // Clamped into 0..left, so the sum never exceeds chargeMoney. Once left reaches 0,
                // or when chargeMoney is not positive, later items get 0.
                item.JMMoney = Math.Max(0, Math.Min(money, left));
                totalJMMoney += item.JMMoney;
            }
            return totalJMMoney;
        }

        /// <summary>
        /// 保存减免记录（tc_Charge_JMRecord），每条减免一条
        /// </summary>
        /// <param name="model">入场记录</param>
        /// <param name="list">减免信息</param>
        /// <param name="OperatorDate">操作时间</param>
        /// <param name="chargeRecordID">收费记录编号</param>
        /// <param name="chargeMoney">应收金额</param>
        /// <param name="DeviceId">设备编号</param>
        public void AddJMRecordsByMallConsumerReliefModelList(tc_usercrdtm_in model, List<MallConsumerReliefModel> list, DateTime OperatorDate, int chargeRecordID, decimal chargeMoney, int DeviceId)
        {
            if (model == null || list == null)
                return;
            // Writes one tc_Charge_JMRecord row per item, even when its JMMoney is 0.
            RALNONO_Parking.BLL.tc_Charge_JMRecord bll = new RALNONO_Parking.BLL.tc_Charge_JMRecord();
            foreach (MallConsumerReliefModel item in list)
            {
                tc_Charge_JMRecord record = new tc_Charge_JMRecord();
                record.ChargeRecordID = chargeRecordID;
                record.CarCode = model.CarCode;
                record.Serial = model.Serial;
                record.InTime = model.Crdtm;
                record.JMTypeID = item.JMTypeID;
                record.JMKind = item.JMKind;
                record.JMTypeName = item.JMTypeName;
                record.JMNumber = item.JMNumber;
                record.JMTime = item.JMTime;
                // JMMoney is stored as found on the item; GetJMMoneyByMallConsumerReliefModelList
                // is what fills it.
                record.JMMoney = item.JMMoney;
                // The same chargeMoney is written on every row of the batch.
                record.ChargeMoney = chargeMoney;
                record.DiscountRoleID = item.DiscountRoleID;
                record.DeptID = item.DeptID;
                record.DiscountDataSource = item.DiscountDataSource;
                // The operator comes from each item, not from the charge record.
                record.OperatorID = item.JMOperatorID;
                record.OperatorDate = OperatorDate;
                record.DeviceId = DeviceId;
                bll.Add(record);
            }
        }

        /// <summary>
        /// 减免名称：在给定名称后依次加上各条减免的名称（逗号分隔）
        /// </summary>
        public string GetReductionNameByMallConsumerReliefModelList(string ReductionName, List<MallConsumerReliefModel> list)
        {
            if (list != null)
            {
                foreach (MallConsumerReliefModel item in list)
                {
                    // Items without a name are skipped. For example, "A" with items named B, empty
                    // and C gives "A,B,C", and a null list returns the input unchanged.
                    if (!string.IsNullOrEmpty(item.JMTypeName))
                        ReductionName = string.IsNullOrEmpty(ReductionName) ? item.JMTypeName : ReductionName + "," + item.JMTypeName;
                }
            }
            return ReductionName;
        }

        /// <summary>
        /// 保存账单（非现金缴费）：非现金缴费记录、收费记录（收费时间为 OutTime，缴费单号为支付单号）及减免记录
        /// </summary>
        /// <param name="billData">账单</param>
        /// <param name="sureChargeData">收费方式、设备、通道与支付信息</param>
        /// <returns>收费记录保存成功（或已存在）</returns>
        public bool AddBillDataRecord(BillData billData, ref SureChargeData sureChargeData)
        {
            // The non-cash payment is saved first and always marked successful, with OutTime as
            // pay time. Its entry number is looked up in tc_usercrdtm by car code and entry time,
            // and its record number then goes on the charge record.
            int PayRecordId = Save_NotCashPayInfo(billData.CarCode, billData.InTime, sureChargeData.TradeNo, sureChargeData.PaidAmount, sureChargeData.ChargeSource,
                bll_usercrdtm.Get_InIDByCarCodeAndTime(billData.CarCode, billData.InTime), sureChargeData.OperatorID, billData.OutTime, "", true);

            ChargeClassModelEx cm = new ChargeClassModelEx();
            // A bill with IsOut 0 is treated as inner, so Save_BusinessByCarCode leaves the entry
            // record in place.
            cm.IsInner = sureChargeData.IsOut == 0;
            cm.DeviceId = sureChargeData.DeviceID;
            cm.ChargeSource = sureChargeData.ChargeSource.ToString();
            cm.PayRecordId = PayRecordId;
            // Only a null ReductionName is replaced by names joined from the relief list; an empty
            // string is kept.
            string reductionName = billData.ReductionName ?? GetReductionNameByMallConsumerReliefModelList("", billData.ReliefList);
            // Saved as a temporary card with no change amounts, the trade number as PayNo and
            // OutTime as charge date. The duplicate check also keys on that charge date.
            bool result = Save_BusinessByCarCode((int)CardType.临时车, billData.PaidAmount, billData.ReliefAmount, reductionName, billData.OutTime, billData.CarCode,
                sureChargeData.OperatorID, sureChargeData.ChargeType, sureChargeData.ChannelID, sureChargeData.ParkingLotID, billData.InTime, billData.ChargeRuleID,
                PublicClass.Get_StopTime(billData.OutTime, billData.InTime), sureChargeData.TradeNo, billData.ReceivableAmount, 0, 0, cm, billData.Serial);

            // Relief rows are written only for a new charge row, so a repeated bill adds none. The
            // entry model is rebuilt from the bill because for an exit Save_BusinessByCarCode has
            // already deleted the tc_usercrdtm_in record.
            if (result && !cm.isExistsRecord)
            {
                tc_usercrdtm_in model = new tc_usercrdtm_in();
                model.CarCode = billData.CarCode;
                model.Serial = billData.Serial;
                model.Crdtm = billData.InTime;
                model.UserName = billData.UserName;
                model.ChargeRuleID = billData.ChargeRuleID;
                AddJMRecordsByMallConsumerReliefModelList(model, billData.ReliefList, billData.OutTime, cm.BusinessId, billData.ReceivableAmount, sureChargeData.DeviceID);
            }
            return result;
        }

        /// <summary>
        /// 入场记录所用收费规则（同计费：入场记录的规则、长期用户的规则、默认规则）
        /// </summary>
        private tc_chargerule GetChargeRule(tc_usercrdtm_in model)
        {
            // Fallback order: the entry record's rule, then the rule of a long-term user with this
            // car code, then the default. A user whose rule number no longer exists also falls
            // back to the default, and the result is null only when no rules are loaded.
            tc_chargerule rule = JiSCost.GetRule(model.ChargeRuleID);
            if (rule == null)
            {
                tc_userinfo user = bll_userinfo.GetModelByCarCode(model.CarCode);
                if (user != null)
                    rule = JiSCost.GetRule(user.ChargeRuleID);
            }
            return rule ?? JiSCost.GetDefaultRule();
        }
    }
}
