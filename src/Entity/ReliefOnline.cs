/*
 * Applies parking discounts to one vehicle's stay. Process_BarCode sorts a scanned code into one
 * of three paths: a 32-character local coupon checked by its check digits, a park coupon signed
 * with a 16-character suffix and guarded by a cross-window lock table, or a URL-style discount
 * code queried from a remote service. Every accepted discount is appended as a
 * MallConsumerReliefModel to the shared MallConsumerReliefModelList. The totals totalJMMoney and
 * totalJMTime limit further scans and cap time reductions. Within this class they are only set to
 * zero by the full constructor and recomputed by RefreshTime, so RefreshTime must run after adding
 * discounts for the limits to see them. SaveJMRecord persists the list and BuildReductionName
 * summarises it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALNONO_Parking.DBUtility;
using RALNONO_Parking.Model;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.CommonInterface;
using PakingVideo_ParkingCharge;
using System.Collections.Specialized;
using RALNONO_Parking.Commons.CommonData;
using RALNONO_Parking.Commons.CommonBusiness;
using RALNONO_Parking.BLL;
using ConfigInfo = RALNONO_Parking.Commons.ConfigInfo;

namespace ObviTix.Entity
{
    /// <summary>
    /// Discount handler for one entry record; all add paths append to the same list, which
    /// RefreshTime, SaveJMRecord and BuildReductionName later read.
    /// </summary>
    public class ReliefOnline : DisCountBarCodeAbstractClass
    {
        /// <summary>
        /// Computes the discount totals, writes the discount records and builds the display name
        /// from the relief list.
        /// </summary>
        ParkingChargeClass chargeclass = new ParkingChargeClass();
        private RALNONO_Parking.BLL.tc_Charge_JM bll_jm = new RALNONO_Parking.BLL.tc_Charge_JM();
        private RALNONO_Parking.BLL.tc_Charge_JMRecord bllCharge_JMRecord = new RALNONO_Parking.BLL.tc_Charge_JMRecord();
        RALNONO_Parking.BLL.pb_operator blloperator = new RALNONO_Parking.BLL.pb_operator();
        /// <summary>
        /// Lock table keyed by entry record ID, used so that only one record can claim a signed
        /// coupon within the lock window.
        /// </summary>
        RALNONO_Parking.BLL.tc_discountlock blltc_discountlock = new RALNONO_Parking.BLL.tc_discountlock();
        /// <summary>
        /// Used by ProcessXBDiscount to query the remote service for URL-style discount codes.
        /// </summary>
        Send_ServiceMessage sendServiceMessage = new Send_ServiceMessage();

        public ReliefOnline() { }
        /// <summary>
        /// Chains with a new empty list, so appending to MallConsumerReliefModelList never meets a
        /// null list from this constructor.
        /// </summary>
        public ReliefOnline(RALNONO_Parking.Model.tc_usercrdtm_in model_crdtmIn, decimal chargeMoney, decimal hisChargeMoney, DateTime payTime, int operatorID, int channelID)
            : this(model_crdtmIn, chargeMoney, hisChargeMoney, payTime, operatorID, channelID, new List<MallConsumerReliefModel>()) { }
        /// <summary>
        /// The list is stored by reference, so additions made here are visible to the caller that
        /// passed it; both totals start at zero until RefreshTime runs.
        /// </summary>
        public ReliefOnline(RALNONO_Parking.Model.tc_usercrdtm_in model_crdtmIn, decimal chargeMoney, decimal hisChargeMoney, DateTime payTime, int operatorID, int channelID, List<MallConsumerReliefModel> MallConsumerReliefModelList)
        {
            this.model_crdtmIn = model_crdtmIn;
            this.chargeMoney = chargeMoney;
            this.hisChargeMoney = hisChargeMoney;
            this.payTime = payTime;
            this.operatorID = operatorID;
            this.channelID = channelID;
            this.totalJMTime = 0;
            this.totalJMMoney = 0;
            this.MallConsumerReliefModelList = MallConsumerReliefModelList;
        }

        /// <summary>
        /// 处理各类条码
        /// </summary>
        /// <param name="barCode"></param>
        /// <param name="realBarCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public override string Process_BarCode(string barCode, out string realBarCode, out string errMsg)
        {
            // "-1" is returned when no branch accepts the code. Examples are an unknown format, a
            // URL whose query string has parameters but no discountCode, a URL that ParseUrl
            // rejects, or an exception thrown before result is set.
            string result = "-1";
            realBarCode = barCode;
            errMsg = "无效优惠";
            try
            {
                // Once recorded discounts already cover the charge, any further code is refused
                // with "98" without inspecting it.
                if (totalJMMoney >= chargeMoney)
                {
                    result = "98";
                    errMsg = RALNONO_Parking.Commons.CommonInterface.DisCountBarCodeAbstractClass.GetErrorCode(result);
                }
                else
                {
                    if (!string.IsNullOrEmpty(barCode))
                    {
                        //处理停车券
                        if (barCode.Length == 32)
                        {
                            result = Process_Coupon(barCode);
                            errMsg = RALNONO_Parking.Commons.CommonInterface.DisCountBarCodeAbstractClass.GetErrorCode(result);
                        }
                        else if (!string.IsNullOrEmpty(ConfigInfo.ParkUniqueID) && barCode.StartsWith(ConfigInfo.ParkUniqueID, true, null))//如果本地优惠码配置了校验的，就优先校验
                        {
                            // Normalises case before the signature check. For a 20-character code,
                            // the first 4 characters are uppercased and the last 16 lowercased. A
                            // code shorter than 16 characters throws here and is caught below,
                            // with result still "-1".
                            barCode = barCode.Substring(0, barCode.Length - 16).ToUpper() + barCode.Substring(barCode.Length - 16, 16).ToLower();
                            result = Process_NewCoupon(barCode);
                            errMsg = RALNONO_Parking.Commons.CommonInterface.DisCountBarCodeAbstractClass.GetErrorCode(result);
                        }
                        else if (barCode.StartsWith(ConfigInfo.publicParam.xb_main_url, true, null))
                        {
                            string urlbase = "";
                            NameValueCollection nvigatorParam = null;
                            // Splits the scanned URL into its base and its query parameters; only
                            // the discountCode parameter is used.
                            if (Util.HttpPostInfo.ParseUrl(barCode, ref urlbase, ref nvigatorParam))
                            {
                                if (nvigatorParam != null && nvigatorParam.Count > 0)
                                {
                                    if (!string.IsNullOrEmpty(nvigatorParam["discountCode"]))
                                    {
                                        realBarCode = nvigatorParam["discountCode"];
                                        result = ProcessXBDiscount(realBarCode, out errMsg);
                                    }
                                }
                                else//只需要把code拿到就行了  
                                {
                                    // With no query parameters, the whole scanned text is sent as
                                    // the code.
                                    realBarCode = barCode;
                                    result = ProcessXBDiscount(realBarCode, out errMsg);
                                }
                            }
                        }

                    }
                }
                // Logs the code, normalised if the signed-coupon path changed it, together with
                // the final message.
                Util.LogFile.WriteLogMessage("优惠小票：" + barCode + ";" + errMsg);
            }
            catch (Exception err)
            {
                // Exceptions are only logged; the caller receives whatever result had been set
                // before the failure.
                Util.LogFile.WriteErrorLogMessage("处理各类条码,异常" + err.ToString());
            }
            return result;
        }

        /// <summary>
        /// 处理停车券
        /// </summary>
        /// <param name="Code">条码</param>
        /// <returns>“00”表示成功；“299”表示系统异常；“201”表示优惠券已支付过异常；“202”优惠券已减免异常；“203”优惠券校验码错误异常；“204”优惠券已经用过异常；
        /// “205”优惠券使用时间不对异常；“206”优惠券增值模块信息错误异常异常；“207”优惠减免模块信息错误异常</returns>
        private string Process_Coupon(string CouponNo)
        {
            // "299" is the result for any exception and for codes that never reach a decision.
            string result = "299";

            try
            {
                //先判断该条码是否已经支付过了
                if (IsEixstBarCode(CouponNo))
                {
                    result = "201";
                    return result;
                }

                //先判断该条码是否已经减免过了
                if (bllCharge_JMRecord.IsExistByBarCode(CouponNo, false))
                {
                    result = "202";
                    return result;
                }

                //优惠码校验是否成功
                string checkCode = CouponNo.Substring(0, CouponNo.Length - 2);
                string checkCode1 = CouponNo.Substring(CouponNo.Length - 2, 2);
                if (GetQRCodeCheckCode(checkCode) != checkCode1)
                {

                    result = "203";
                    return result;
                }

                //超过减免上限不让减免
                if (ConfigInfo.ReductionMaxTime != 0)
                {
                    if (this.totalJMTime >= ConfigInfo.ReductionMaxTime)
                    {
                        result = "300";
                        return result;
                    }
                }

                //判断优惠券是否有效

                string ruleCode = CouponNo.Substring(0, 4);
                int time = int.Parse(CouponNo.Substring(4, 4));

                int dateBegin = int.Parse(CouponNo.Substring(14, 4));

                int dateEnd = 0;
                string timeBegin = string.Empty;
                string timeEnd = string.Empty;

                // A coupon-kind reduction type whose JMTime equals the coupon's raw time value
                // must exist, otherwise "207". Only list[0] is used, and the lookup uses the value
                // before any 9999 substitution.
                List<RALNONO_Parking.Model.tc_Charge_JM> list = bll_jm.GetModelList("JMKind='" + (int)JM_Type.优惠券 + "' and JMTime='" + time + "'");
                if (list == null || list.Count == 0)
                {
                    result = "207";
                    return result;
                }

                RALNONO_Parking.BLL.tc_discountrule bll_ruleCode = new RALNONO_Parking.BLL.tc_discountrule();
                RALNONO_Parking.Model.tc_discountrule model_ruleCode = bll_ruleCode.GetModelByCode(ruleCode);
                // A time of 9999 takes its value from the rule's amounts, e.g. amounts 120 gives
                // time 120.
                if (time == 9999 && model_ruleCode != null)
                    time = (int)model_ruleCode.amounts;

                //超过减免上限不让减免
                if (ConfigInfo.ReductionMaxTime != 0)
                {
                    //如果已有的金额加上线上优惠券的金额大于减免上限，就把线上优惠券的金额修改为剩下的可用金额
                    if (this.totalJMTime + time > ConfigInfo.ReductionMaxTime)
                        time = ConfigInfo.ReductionMaxTime - (int)this.totalJMTime;
                }

                dateEnd = int.Parse(CouponNo.Substring(18, 4));
                timeBegin = CouponNo.Substring(22, 4);
                timeBegin = timeBegin.Substring(0, 2) + ":" + timeBegin.Substring(2, 2);
                timeEnd = CouponNo.Substring(26, 4);
                timeEnd = timeEnd.Substring(0, 2) + ":" + timeEnd.Substring(2, 2);

                // The day offsets are added to a fixed base date, e.g. "0010" is ten days after
                // it. The HHmm parts are then attached to these days to form the usable window.
                DateTime dtBegin = DateTime.Parse("2016-01-01").AddDays(dateBegin);
                DateTime dtEnd = DateTime.Parse("2016-01-01").AddDays(dateEnd);

                if (model_ruleCode != null && model_crdtmIn != null)
                {
                    DateTime crdtm = DateTime.Parse(model_crdtmIn.Crdtm.ToShortDateString() + " " + model_crdtmIn.Crdtm.ToShortTimeString());
                    // Rebuilding the values from short date and time strings drops the seconds, so
                    // the window comparison works at the precision of the short time format.
                    DateTime now = DateTime.Parse(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                    DateTime enableBeginDate = DateTime.Parse(dtBegin.ToShortDateString() + " " + timeBegin);
                    DateTime enableEndDate = DateTime.Parse(dtEnd.ToShortDateString() + " " + timeEnd);
                    // When the rule's valid flag is 1, the date window is skipped; otherwise the
                    // current time must fall inside the window, inclusive at both ends, or the
                    // result is "205".
                    if (model_ruleCode.valid == 1)
                    {
                        // A time of zero or less, for example after capping, adds nothing and
                        // returns "204".
                        if (time > 0)
                        {
                            if (time == 9999)
                                time = (int)model_ruleCode.amounts;

                            result = "00";
                            // Card type 2 with no money reduction and a rate of 10; the rule's ID,
                            // name and department are stored with the entry.
                            AddReliefInfo(2, list[0].JMTypeId, (int)list[0].JMKind,
                                list[0].JMTypeName, CouponNo, time, 0, 0, 0, model_ruleCode.id, model_ruleCode.name, (int)model_ruleCode.deptid, 10);
                        }
                        else//没有停车时间，不能添加优惠券
                        {
                            result = "204";
                        }
                    }
                    else
                    {
                        if (now >= enableBeginDate && now <= enableEndDate)//有效期内才可以进行使用此优惠券
                        {

                            if (time > 0)
                            {
                                if (time == 9999)
                                    time = (int)model_ruleCode.amounts;

                                result = "00";
                                AddReliefInfo(2, list[0].JMTypeId, (int)list[0].JMKind,
                                    list[0].JMTypeName, CouponNo, time, 0, 0, 0, model_ruleCode.id, model_ruleCode.name, (int)model_ruleCode.deptid, 10);
                            }
                            else//没有停车时间，不能添加优惠券
                            {
                                result = "204";
                            }
                        }
                        else
                        {
                            result = "205";
                        }
                    }
                }
                else
                {
                    // Reached when the rule code is unknown or there is no entry record.
                    result = "206";
                }

            }
            catch (Exception err)
            {
                result = "299";
                Util.LogFile.WriteErrorLogMessage("处理停车券异常，条码：" + CouponNo + err.ToString());
            }

            return result;
        }

        /// <summary>
        /// 校验停车券校验位方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GetQRCodeCheckCode(string data)
        {
            // Check digits are the XOR of all digit values, folded below 10, followed by that
            // value XORed with 9 and folded the same way. For "1234": 1^2^3^4 = 4, and 4^9 = 13
            // folds to 3, giving "43". A character above ':' returns "00" at once.
            int[] code = new int[data.Length];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = data[i] - '0';
                if (code[i] > 10)
                    return "00";
            }
            int result = code[0];
            for (int i = 1; i < code.Length; i++)
            {
                result ^= code[i];
            }
            result = result >= 10 ? result - 10 : result;
            int result1 = result ^ 9;
            result1 = result1 >= 10 ? result1 - 10 : result1;
            return result.ToString() + result1.ToString();
        }

        /// <summary>
        /// 处理新优惠券
        /// </summary>
        /// <param name="Code">条码</param>
        /// <returns>“00”表示成功；“299”表示系统异常；“201”表示优惠券已支付过异常；“202”优惠券已减免异常；“203”优惠券校验码错误异常；“204”优惠券已经用过异常；
        /// “205”优惠券使用时间不对异常；“206”优惠券增值模块信息错误异常异常；“207”优惠减免模块信息错误异常</returns>
        private string Process_NewCoupon(string CouponNo)
        {
            string result = "299";

            try
            {
                //先判断该条码是否已经支付过了
                if (IsEixstBarCode(CouponNo))
                {
                    result = "201";
                    return result;
                }

                //先判断该条码是否已经减免过了
                if (bllCharge_JMRecord.IsExistByBarCode(CouponNo, false))
                {
                    result = "202";
                    return result;
                }

                //优惠码校验是否成功
                string CouponNo_checkCode = CouponNo.Substring(0, CouponNo.Length - 16);
                string CouponNo_checkCode1 = CouponNo.Substring(CouponNo.Length - 16, 16);
                if (OperateDiscountClass.GetTCQParam(CouponNo_checkCode) != CouponNo_checkCode1)
                {
                    result = "203";
                    return result;
                }

                //如果30秒内多窗口扫描同一张优惠券，则需要判断只有其中一个窗口能扫描最终结果表示成功，其他窗口需要提示重复使用优惠券
                blltc_discountlock.DeleteByAddTime(ConfigInfo.DiscountLockTime);//先删除已超时数据
                if (blltc_discountlock.IsOtherCodeKeyUseCodeValue(model_crdtmIn.RecordID.ToString(), CouponNo))//判断是否已存在该优惠码
                {
                    result = "209";
                    return result;
                }
                //该优惠码未被其他键位缓存，则加入到缓存表
                blltc_discountlock.Add(model_crdtmIn.RecordID.ToString(), CouponNo);

                //超过减免上限不让减免
                if (ConfigInfo.ReductionMaxTime != 0)
                {
                    if (this.totalJMTime >= ConfigInfo.ReductionMaxTime)
                    {
                        result = "300";
                        return result;
                    }
                }

                // The discount rule ID is derived from the coupon text itself.
                int discountruleID = OperateDiscountClass.GetTCQDiscountruleID(CouponNo);
                RALNONO_Parking.BLL.tc_discountrule discountrulebll = new RALNONO_Parking.BLL.tc_discountrule();
                RALNONO_Parking.Model.tc_discountrule model = discountrulebll.GetModel(discountruleID);

                // A missing rule or a JMTypeId that is not positive leaves result at "299",
                // although nothing threw.
                if (model != null && model.JMTypeId > 0)
                {
                    //优惠是否是有效期内
                    if (model.valid != 1)
                    {
                        // Rules whose valid flag is not 1 require payTime to lie within the rule's
                        // begin and end times, inclusive.
                        if (payTime < model.validbegintime || payTime > model.validendtime)
                        {
                            result = "205";
                            return result;
                        }
                    }

                    //获取减免类型
                    RALNONO_Parking.Model.tc_Charge_JM tc_charge_jm = bll_jm.GetModel(model.JMTypeId.Value);

                    if (tc_charge_jm == null)
                    {
                        result = "207";
                        return result;
                    }

                    //减免信息
                    decimal reductionTime = 0;//按时间减免
                    decimal reductionMoney = 0;//按金额减免
                    int DiscountRoleID = model.id;
                    string DiscountRoleName = model.name;
                    // A null deptid makes .Value throw, which is caught as "299".
                    int DeptID = model.deptid.Value;
                    decimal DiscountRate = 10;
                    bool IsAllFree = false;

                    // The stored value is converted by kind. Time divides by 60 (120 becomes 2),
                    // rate divides by 100 (850 becomes 8.5), and money divides by 100 (500 becomes
                    // 5). Kinds not listed keep no reduction and the default rate of 10.
                    switch (tc_charge_jm.discount_key)
                    {
                        case (int)MyEnumType.ActivityReliefType.全部免费:
                            IsAllFree = true;
                            break;
                        case (int)MyEnumType.ActivityReliefType.按时间优惠:
                            reductionTime = ((decimal)tc_charge_jm.discount_value * (decimal)1.0) / 60;
                            break;
                        case (int)MyEnumType.ActivityReliefType.按折扣优惠:
                            DiscountRate = ((decimal)tc_charge_jm.discount_value * (decimal)1.0) / 100;
                            break;
                        case (int)MyEnumType.ActivityReliefType.按金额优惠:
                            reductionMoney = ((decimal)tc_charge_jm.discount_value * (decimal)1.0) / 100;
                            break;

                    }
                    //超过减免上限不让减免
                    if (ConfigInfo.ReductionMaxTime != 0)
                    {
                        if ((tc_charge_jm.discount_key == (int)MyEnumType.ActivityReliefType.按时间优惠))
                        {
                            decimal JMoperatedValue = this.totalJMTime;//已减免的值
                            decimal? JMTimeValue = tc_charge_jm.JMTime;//本次要减免的值
                            decimal JMMaxTime = ConfigInfo.ReductionMaxTime;//减免的最大值
                            // The test uses the reduction type's JMTime, but the result replaces
                            // reductionTime. Example: a cap of 180, 150 already reduced and JMTime
                            // 60 gives reductionTime = 30.
                            if (JMoperatedValue + JMTimeValue > JMMaxTime)
                                reductionTime = ConfigInfo.ReductionMaxTime - (int)this.totalJMTime;
                        }
                    }

                    result = "00";
                    // The new entry carries the converted time, money, rate and all-free flag,
                    // plus the rule's ID, name and department.
                    AddReliefInfo(2, tc_charge_jm.JMTypeId, (int)tc_charge_jm.JMKind,
                        tc_charge_jm.JMTypeName, CouponNo, reductionTime, reductionMoney, 0, 0, DiscountRoleID, DiscountRoleName, DeptID, DiscountRate, IsAllFree);
                }
            }
            catch (Exception err)
            {
                result = "299";
                Util.LogFile.WriteErrorLogMessage("处理停车券异常，条码：" + CouponNo + err.ToString());
            }

            return result;
        }


        private bool IsReachMaxNum() {
            // Always returns false.
            bool isReachMaxNum = false;
            return isReachMaxNum;
        }        

        /// <summary>
        /// 处理行呗优惠券
        /// </summary>
        /// <param name="JMCode"></param>
        /// <returns></returns>
        private string ProcessXBDiscount(string JMCode, out string errMsg)
        {
            string result = "-1";
            errMsg= "无效优惠券";
            try
            {
                //先判断该条码是否已经支付过了
                if (IsEixstBarCode(JMCode))
                {
                    result = "201";
                    errMsg = RALNONO_Parking.Commons.CommonInterface.DisCountBarCodeAbstractClass.GetErrorCode(result);
                    return result;
                }

                //先判断该条码是否已经减免过了
                if (bllCharge_JMRecord.IsExistByBarCode(JMCode, false))
                {
                    result = "202";
                    errMsg = RALNONO_Parking.Commons.CommonInterface.DisCountBarCodeAbstractClass.GetErrorCode(result);
                    return result;
                }

                // Queries the remote service with the plate and entry time; errMsg is replaced by
                // the service's message.
                DiscountClass discount = sendServiceMessage.SendQueryXBDiscount(model_crdtmIn.CarCode, model_crdtmIn.Crdtm, JMCode,out errMsg);
                if (discount != null)
                {
                    // Builds the entry from the service's fields. It is appended and "00" returned
                    // only when a model is produced.
                    MallConsumerReliefModel model = OperateDiscountClass.BuildXBCalcReliefModel(
                        operatorID, channelID, discount.discount_type, discount.discount_name, discount.discount_code, discount.discount_key, discount.discount_value, discount.mch_id, discount.mch_name, discount.card_id, discount.card_name);

                    if (model != null)
                    {
                        result = "00";
                        MallConsumerReliefModelList.Add(model);
                    }
                }
            }
            catch (Exception e)
            {
                Util.LogFile.WriteErrorLogMessage("处理行呗优惠券,异常" + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// 判断已减免的相同条码
        /// </summary>
        /// <param name="strBarCode"></param>
        /// <returns></returns>
        private bool IsEixstBarCode(string strBarCode)
        {
            bool result = false;
            if (MallConsumerReliefModelList != null && MallConsumerReliefModelList.Count > 0)
            {
                for (int i = 0; i < MallConsumerReliefModelList.Count; i++)
                {
                    // Matches an equal JMNumber or one containing the code after its first
                    // character. A stored URL entry that contains a later-scanned bare code
                    // therefore counts as already used.
                    if (MallConsumerReliefModelList[i].JMNumber == strBarCode || MallConsumerReliefModelList[i].JMNumber.IndexOf(strBarCode) > 0)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 把优惠信息添加到优惠信息集合里(留放视频计费用的一个方法)
        /// </summary>
        /// <param name="CardTypeID"></param>
        /// <param name="JMTypeID"></param>
        /// <param name="JMKind"></param>
        /// <param name="JMTypeName"></param>
        /// <param name="JMNumber"></param>
        /// <param name="JMTime"></param>
        /// <param name="JMMoneyLY"></param>
        /// <param name="CardClassNm"></param>
        /// <param name="ShoppingAmount"></param>
        /// <param name="DiscountRoleID"></param>
        /// <param name="DiscountRoleName"></param>
        /// <param name="DeptID"></param>
        /// <param name="JMDiscountRate"></param>
        /// <param name="isAllFree"></param>
        public void AddReliefInfo(int CardTypeID, int JMTypeID, int JMKind, string JMTypeName, string JMNumber, decimal JMTime, decimal JMMoneyLY, int CardClassNm, decimal ShoppingAmount, int DiscountRoleID = 0, string DiscountRoleName = "", int DeptID = 0, decimal JMDiscountRate = 10, bool isAllFree = false)
        {
            // Uses this instance's operatorID and channelID. The other amount fields are passed as
            // 0 and the shopping amount as given.
            MallConsumerReliefModel model = new MallConsumerReliefModel(JMTypeID, JMKind,
                JMTypeName, JMNumber, JMTime, 0, JMMoneyLY, JMDiscountRate, isAllFree, operatorID, channelID, 0, 0, ShoppingAmount,
                CardTypeID, CardClassNm, DiscountRoleID, DiscountRoleName, DeptID);

            MallConsumerReliefModelList.Add(model);
        }

        /// <summary>
        /// 根据校本地优惠ID把优惠信息添加到优惠信息集合里
        /// </summary>
        /// <param name="JMTypeID">减免方式</param>
        public bool AddReliefInfo(int JMTypeID)
        {
            bool result = false;
            try
            {
                // Any exception from the helper is logged and leaves the list unchanged, returning
                // false.
                MallConsumerReliefModel model = DisCountBarCodeAbstractClass.GetReliefByJMTypeID(JMTypeID, operatorID, channelID);

                MallConsumerReliefModelList.Add(model);
                result = true;
            }
            catch (Exception err)
            {
                Util.LogFile.WriteErrorLogMessage("根据本地减免ID添加减免信息(只添加全免，折扣，免时间，免金额四类)异常" + err.ToString());
     
            }
            return result;
        }

        /// <summary>
        /// 根据校本地优惠ID把优惠信息添加到优惠信息集合里
        /// </summary>
        /// <param name="JMTypeID">减免方式</param>
        public bool AddReliefInfo(RALNONO_Parking.Model.tc_Charge_JM tc_Charge_JM)
        {
            bool result = false;
            try
            {
                // Same as the ID overload, but builds the entry from a reduction type model that
                // is already loaded.
                MallConsumerReliefModel model = DisCountBarCodeAbstractClass.GetReliefByTC_Charge_JMModel(tc_Charge_JM, operatorID, channelID);

                MallConsumerReliefModelList.Add(model);
                result = true;
            }
            catch (Exception err)
            {
                Util.LogFile.WriteErrorLogMessage("根据本地减免ID添加减免信息(只添加全免，折扣，免时间，免金额四类)异常" + err.ToString());

            }
            return result;
        }

        /// <summary>
        /// 加入本地优惠信息记录，用于直接保存
        /// </summary>
        /// <param name="JMTypeID"></param>
        /// <param name="JMKind"></param>
        /// <param name="JMTypeName"></param>
        /// <param name="JMTime"></param>
        /// <param name="JMMoney"></param>
        /// <param name="JMMoneyLY"></param>
        /// <param name="JMNumber"></param>
        public void AddLocalReliefInfo(int JMTypeID, int JMKind, string JMTypeName, decimal JMTime, decimal JMMoney, decimal JMMoneyLY,string JMNumber)
        {
            try
            {
                // Sets fields directly rather than via the full constructor, and always marks the
                // entry with the temporary-vehicle card type.
                MallConsumerReliefModel model = new MallConsumerReliefModel();
                model.JMTypeID = JMTypeID;
                model.JMKind = JMKind;
                model.JMTypeName = JMTypeName;
                model.JMTime = JMTime;
                model.JMMoney = JMMoney;
                model.JMMoneyLY = JMMoneyLY;
                model.JMNumber = JMNumber;
                model.CardTypeID = (int)CardType.临时车;
                model.JMOperatorID = operatorID;
                model.DeviceSysID = channelID;
                MallConsumerReliefModelList.Add(model);
            }
            catch (Exception err)
            {
                Util.LogFile.WriteLogMessage("添加本地减免记录，用于直接保存(类型算其他减免)异常" + err.ToString());
            }
        }

        /// <summary>
        /// 根据用户ID删除当前用户的缓存已减免优惠信息
        /// </summary>
        /// <param name="operatorID"></param>
        public void DeleteReliefInfoByOperatorID(int operatorID)
        {
            if (MallConsumerReliefModelList != null && MallConsumerReliefModelList.Count > 0)
            {
                // Iterates backwards so that removing an item does not shift indices that are
                // still to be visited.
                for (int i = MallConsumerReliefModelList.Count - 1; i >= 0; i--)
                {
                    if (MallConsumerReliefModelList[i].JMOperatorID == operatorID)
                    {
                        MallConsumerReliefModelList.Remove(MallConsumerReliefModelList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 根据用户ID删除当前用户的缓存已减免优惠信息
        /// </summary>
        /// <param name="operatorID"></param>
        public void DeleteReliefInfoByOperatorIDAndJMKindVisible(int operatorID,bool isVisible)
        {
            if (MallConsumerReliefModelList != null && MallConsumerReliefModelList.Count > 0)
            {
                for (int i = MallConsumerReliefModelList.Count - 1; i >= 0; i--)
                {
                    // Only entries from the local source, where DiscountDataSource is empty or
                    // "0", are candidates.
                    if (MallConsumerReliefModelList[i].JMOperatorID == operatorID
                        && (string.IsNullOrEmpty(MallConsumerReliefModelList[i].DiscountDataSource) || "0".Equals(MallConsumerReliefModelList[i].DiscountDataSource)))
                    {
                        bool tempVisible = RALNONO_Parking.Commons.CommonBusiness.OperateDataClass.IsJMParamVisible(MallConsumerReliefModelList[i].JMKind);//根据减免类型判断该项是否可见                       
                        // This condition reduces to removing entries whose kind visibility equals
                        // isVisible. With isVisible true, visible kinds are removed and hidden
                        // ones kept; with false, the reverse.
                        if (!((isVisible == false || tempVisible == false)
                           && (isVisible == true || tempVisible == true)))
                        {
                            MallConsumerReliefModelList.Remove(MallConsumerReliefModelList[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新优惠时间
        /// </summary>
        /// <returns></returns>
        public override void RefreshTime()
        {
            List<MallConsumerReliefModel> tempList = this.MallConsumerReliefModelList;

            decimal JMTimeLessMoney = 0;
            // The list is passed by ref, so ParkingChargeClass may replace it; it is assigned back
            // below.
            totalJMMoney = chargeclass.GetJMMoneyByMallConsumerReliefModelList(model_crdtmIn, chargeMoney, hisChargeMoney, payTime, ref tempList, ref JMTimeLessMoney);
            this.MallConsumerReliefModelList = tempList;
            // The out value becomes totalJMTime, which the time caps in both coupon paths read.
            totalJMTime = JMTimeLessMoney;
        }

        /// <summary>
        /// 保存优惠记录
        /// </summary>
        public override void SaveJMRecord(DateTime OperatorDate, int chargeRecordID, int DeviceId = 0)
        {
            // Writes every entry in the list against the given charge record and charge amount.
            chargeclass.AddJMRecordsByMallConsumerReliefModelList(model_crdtmIn, MallConsumerReliefModelList, OperatorDate, chargeRecordID, chargeMoney, DeviceId);
        }

        /// <summary>
        /// 生成优惠名称
        /// </summary>
        /// <param name="ReductionName"></param>
        public void BuildReductionName(ref string ReductionName)
        {
            // The current name is passed in and replaced with the name built from the list.
            ReductionName = chargeclass.GetReductionNameByMallConsumerReliefModelList(ReductionName, MallConsumerReliefModelList);
        }
    }
}
