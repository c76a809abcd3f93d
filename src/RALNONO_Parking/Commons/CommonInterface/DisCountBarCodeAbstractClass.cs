/*
 * Base for barcode discount handlers that work on one payment. Subclasses fill the public state
 * (entry record, amounts, pay time, operator, channel, relief list) and implement processing,
 * recomputing and saving. The static helpers map result codes to text and build relief models from
 * a local relief type through OperateDiscountClass.BuildReliefModel.
 */
using System;
using System.Collections.Generic;
using RALNONO_Parking.Commons.CommonBusiness;

namespace RALNONO_Parking.Commons.CommonInterface
{
    /// <summary>
    /// 优惠条码处理基类：一次缴费（入场记录 + 应收金额 + 缴费时间）上已加入的减免
    /// </summary>
    public abstract class DisCountBarCodeAbstractClass
    {
        /// <summary>
        /// 入场记录
        /// </summary>
        public RALNONO_Parking.Model.tc_usercrdtm_in model_crdtmIn;

        /// <summary>
        /// 已减免时间合计（小时）
        /// </summary>
        public decimal totalJMTime;

        /// <summary>
        /// 已减免金额合计（元）
        /// </summary>
        public decimal totalJMMoney;

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal chargeMoney { get; set; }

        /// <summary>
        /// 历史金额
        /// </summary>
        public decimal hisChargeMoney { get; set; }

        /// <summary>
        /// 缴费时间
        /// </summary>
        public DateTime payTime { get; set; }

        /// <summary>
        /// 操作员编号
        /// </summary>
        public int operatorID { get; set; }

        /// <summary>
        /// 通道编号
        /// </summary>
        public int channelID { get; set; }

        /// <summary>
        /// 已加入的减免
        /// </summary>
        public List<MallConsumerReliefModel> MallConsumerReliefModelList { get; set; }

        /// <summary>
        /// 处理优惠条码，返回结果码（见 GetErrorCode）
        /// </summary>
        public abstract string Process_BarCode(string barCode, out string realBarCode, out string errMsg);

        /// <summary>
        /// 重新计算减免金额与时间
        /// </summary>
        public abstract void RefreshTime();

        /// <summary>
        /// 保存减免记录
        /// </summary>
        public abstract void SaveJMRecord(DateTime OperatorDate, int chargeRecordID, int DeviceId = 0);

        /// <summary>
        /// 结果码说明
        /// </summary>
        public static string GetErrorCode(string code)
        {
            // Matching is exact and case-sensitive on the whole string, and a null code falls
            // through to the default.
            switch (code)
            {
                case "00": return "成功";
                case "98": return "减免已达应收金额";
                case "201": return "优惠券已支付过";
                case "202": return "优惠券已减免";
                case "203": return "优惠券校验码错误";
                case "204": return "优惠券已经用过";
                case "205": return "优惠券使用时间不对";
                case "206": return "优惠券增值模块信息错误";
                case "207": return "优惠减免模块信息错误";
                case "209": return "优惠券正被其他窗口使用";
                case "299": return "系统异常";
                case "300": return "超过减免上限";
                // Any unlisted code maps to this generic text.
                default: return "无效优惠";
            }
        }

        /// <summary>
        /// 按本地减免方式ID生成减免信息（全免、折扣、免时间、免金额四类）
        /// </summary>
        public static MallConsumerReliefModel GetReliefByJMTypeID(int JMTypeID, int operatorID, int channelID)
        {
            // Loads the relief type through the BLL by ID and passes the model straight on, so
            // whatever GetModel returns, including null, reaches the next method.
            return GetReliefByTC_Charge_JMModel(new RALNONO_Parking.BLL.tc_Charge_JM().GetModel(JMTypeID), operatorID, channelID);
        }

        /// <summary>
        /// 按本地减免方式生成减免信息（全免、折扣、免时间、免金额四类）
        /// </summary>
        public static MallConsumerReliefModel GetReliefByTC_Charge_JMModel(RALNONO_Parking.Model.tc_Charge_JM model, int operatorID, int channelID)
        {
            // The model is dereferenced without a null check, so a null model throws
            // NullReferenceException. A null JMKind or discount_value becomes 0, and the relief
            // number is empty because a local relief type carries no code. An unknown discount_key
            // gives null.
            return OperateDiscountClass.BuildReliefModel(model.JMTypeId, model.JMKind ?? 0, model.JMTypeName, "", model.discount_key, model.discount_value ?? 0, operatorID, channelID);
        }
    }
}
