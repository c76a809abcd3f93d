// Stand-in for WxAliLib.PayQRCodeRet (scan-to-pay pre-order result of the WeChat/Alipay/UnionPay library).
namespace WxAliLib
{
    /// <summary>
    /// 扫码预下单结果
    /// </summary>
    public class PayQRCodeRet
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 二维码内容
        /// </summary>
        public string enCodeString { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string TradeNo { get; set; }
    }
}
