// Stand-in for WxAliLib.QueryRet (payment query result of the WeChat/Alipay/UnionPay library; also read from the central service's JSON reply).
namespace WxAliLib
{
    /// <summary>
    /// 支付查询结果
    /// </summary>
    public class QueryRet
    {
        /// <summary>
        /// 交易结果：1 已支付
        /// </summary>
        public int tradeResult { get; set; }

        /// <summary>
        /// 实际支付方式
        /// </summary>
        public string ChargeSource { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string TradeNo { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }
    }
}
