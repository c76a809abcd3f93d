// Stand-in for WxAliLib.PayOnLineRet (payment result of the WeChat/Alipay/UnionPay library; also read from the central service's JSON reply).
namespace WxAliLib
{
    /// <summary>
    /// 支付/撤销结果
    /// </summary>
    public class PayOnLineRet
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string TradeNo { get; set; }

        /// <summary>
        /// 实际支付方式
        /// </summary>
        public string ChargeSource { get; set; }
    }
}
