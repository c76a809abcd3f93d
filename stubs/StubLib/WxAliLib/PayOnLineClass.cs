// Stand-in for WxAliLib.PayOnLineClass (payment client of the WeChat/Alipay/UnionPay library): never answers paid on its own.
namespace WxAliLib
{
    /// <summary>
    /// 支付客户端（替身）
    /// </summary>
    public class PayOnLineClass
    {
        private readonly int payType;
        private readonly string payMoney;
        private readonly string tradeNo;

        internal PayOnLineClass(int payType, string payMoney, string tradeNo)
        {
            this.payType = payType;
            this.payMoney = payMoney;
            this.tradeNo = tradeNo;
        }

        /// <summary>
        /// 付款码支付：单号未被标记为已支付时失败
        /// </summary>
        public PayOnLineRet Pay()
        {
            PayOnLineRet ret = new PayOnLineRet();
            ret.TradeNo = tradeNo;
            ret.IsSuccess = PayOnLineBiz.IsPaid(tradeNo);
            ret.ChargeSource = ret.IsSuccess ? payType.ToString() : null;
            ret.Message = ret.IsSuccess ? "支付成功" : "支付失败";
            return ret;
        }

        /// <summary>
        /// 扫码预下单：二维码内容由单号、金额和支付类型生成
        /// </summary>
        public PayQRCodeRet PreCreate()
        {
            PayQRCodeRet ret = new PayQRCodeRet();
            ret.IsSuccess = true;
            ret.TradeNo = tradeNo;
            ret.enCodeString = "stubpay:" + payType + ":" + tradeNo + ":" + payMoney;
            return ret;
        }

        /// <summary>
        /// 查询支付结果：tradeResult 1 已支付，0 未支付
        /// </summary>
        public QueryRet Query(string tradeNo)
        {
            QueryRet ret = new QueryRet();
            ret.TradeNo = tradeNo;
            ret.tradeResult = PayOnLineBiz.IsPaid(tradeNo) ? 1 : 0;
            ret.ChargeSource = ret.tradeResult == 1 ? payType.ToString() : null;
            ret.Message = ret.tradeResult == 1 ? "已支付" : "未支付";
            return ret;
        }

        /// <summary>
        /// 撤销交易
        /// </summary>
        public PayOnLineRet Cancel(string tradeNo)
        {
            PayOnLineBiz.CancelTrade(tradeNo);
            PayOnLineRet ret = new PayOnLineRet();
            ret.TradeNo = tradeNo;
            ret.IsSuccess = true;
            ret.Message = "已撤销";
            return ret;
        }
    }
}
