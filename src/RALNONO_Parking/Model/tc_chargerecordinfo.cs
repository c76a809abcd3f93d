using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 收费记录 tc_chargerecordinfo
    /// </summary>
    public class tc_chargerecordinfo
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int RecordId { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }
        /// <summary>
        /// 卡号/入场小票号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }
        /// <summary>
        /// 收费时间
        /// </summary>
        public DateTime ChargeDate { get; set; }
        /// <summary>
        /// 卡类型（CardType）
        /// </summary>
        public int CardType { get; set; }
        /// <summary>
        /// 收费方式：2 缴费机，3 手持机，4 手机app
        /// </summary>
        public int ChargeType { get; set; }
        /// <summary>
        /// 支付来源（"0" 无）
        /// </summary>
        public string ChargeSource { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal ReceivableAmount { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal RealChargeAmount { get; set; }
        /// <summary>
        /// 减免金额
        /// </summary>
        public decimal ReductionAmount { get; set; }
        /// <summary>
        /// 减免名称
        /// </summary>
        public string ReductionName { get; set; }
        /// <summary>
        /// 找零金额
        /// </summary>
        public decimal ChangeAmount { get; set; }
        /// <summary>
        /// 未找零金额
        /// </summary>
        public decimal NotChangeAmount { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int OperatorID { get; set; }
        /// <summary>
        /// 通道编号
        /// </summary>
        public int ChannelID { get; set; }
        /// <summary>
        /// 停车场编号
        /// </summary>
        public int ParkingLotID { get; set; }
        /// <summary>
        /// 收费规则编号
        /// </summary>
        public int ChargeRuleID { get; set; }
        /// <summary>
        /// 停车时长
        /// </summary>
        public string StopTime { get; set; }
        /// <summary>
        /// 出场小票/缴费单号
        /// </summary>
        public string PayNo { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// 非现金缴费记录编号
        /// </summary>
        public int PayRecordId { get; set; }
        /// <summary>
        /// 发票状态
        /// </summary>
        public int InvoiceStatus { get; set; }
        /// <summary>
        /// 发票类型
        /// </summary>
        public int InvoiceType { get; set; }
        /// <summary>
        /// 平台支付时间（手机app）
        /// </summary>
        public DateTime? LastOutTime { get; set; }
    }
}
