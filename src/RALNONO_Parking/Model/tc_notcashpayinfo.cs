using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 非现金缴费记录 tc_notcashpayinfo
    /// </summary>
    public class tc_notcashpayinfo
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
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }
        /// <summary>
        /// 外部交易号（支付宝/微信）
        /// </summary>
        public string TradeNo { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal PayAmount { get; set; }
        /// <summary>
        /// 支付来源
        /// </summary>
        public int ChargeSource { get; set; }
        /// <summary>
        /// 入场记录编号（tc_usercrdtm）
        /// </summary>
        public int InID { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int OperatorID { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public DateTime PayTime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 是否支付成功
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
