using System;

namespace PakingVideo_ParkingCharge
{
    /// <summary>
    /// 保存收费记录的附加信息（Save_BusinessByCarCode 的入参与出参）
    /// </summary>
    public class ChargeClassModelEx
    {
        /// <summary>
        /// 发票状态
        /// </summary>
        public int InvoiceStatus { get; set; }
        /// <summary>
        /// 发票类型
        /// </summary>
        public int InvoiceType { get; set; }
        /// <summary>
        /// 场内缴费：true 时车辆仍在场内；false 时按出场处理（入场记录转入 tc_usercrdtm）
        /// </summary>
        public bool IsInner { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// 支付来源（空时记为 "0"）
        /// </summary>
        public string ChargeSource { get; set; }
        /// <summary>
        /// 非现金缴费记录编号
        /// </summary>
        public int PayRecordId { get; set; }
        /// <summary>
        /// 平台支付时间（手机app）
        /// </summary>
        public DateTime? LastOutTime { get; set; }
        /// <summary>
        /// 出参：收费记录编号
        /// </summary>
        public int BusinessId { get; set; }
        /// <summary>
        /// 出参：同一车辆、入场时间、收费时间的记录已存在，未重复保存
        /// </summary>
        public bool isExistsRecord { get; set; }
    }
}
