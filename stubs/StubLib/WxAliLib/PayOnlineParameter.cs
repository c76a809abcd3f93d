// Stand-in for WxAliLib.PayOnlineParameter (payment request of the WeChat/Alipay/UnionPay library, sent as JSON to the central service).
namespace WxAliLib
{
    /// <summary>
    /// 在线支付参数
    /// </summary>
    public class PayOnlineParameter
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        public int PayType { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public int OperatorId { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal PayMoney { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// 付款码
        /// </summary>
        public string PayCode { get; set; }

        /// <summary>
        /// 进场时间
        /// </summary>
        public string InTime { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }

        /// <summary>
        /// 终端编号
        /// </summary>
        public string stationNo { get; set; }
    }
}
