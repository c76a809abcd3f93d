// Stand-in for WxAliLib.PayOnLineBiz (WeChat/Alipay/UnionPay payment library): billing stand-in, trades stay unpaid unless a test marks them paid.
using System;
using System.Collections.Generic;

namespace WxAliLib
{
    /// <summary>
    /// 在线支付入口（替身）：生成单号、创建支付/查询客户端
    /// </summary>
    public static class PayOnLineBiz
    {
        /// <summary>
        /// 已被测试标记为已支付的单号
        /// </summary>
        internal static readonly HashSet<string> paidTrades = new HashSet<string>();

        /// <summary>
        /// 已撤销的单号
        /// </summary>
        internal static readonly HashSet<string> cancelledTrades = new HashSet<string>();

        /// <summary>
        /// 由时间、类型和终端号生成单号
        /// </summary>
        public static string BuildTradeNo(DateTime time, int type, string stationNo)
        {
            return time.ToString("yyyyMMddHHmmss") + type + stationNo;
        }

        /// <summary>
        /// 创建支付客户端（付款码支付 Pay / 扫码预下单 PreCreate）
        /// </summary>
        public static PayOnLineClass CreatePayClientInstance(int payType, string operatorId, string payMoney, string payCode, string carCode, string serial, string inTime, string tradeNo, string payTime, string stationNo)
        {
            return new PayOnLineClass(payType, payMoney, tradeNo);
        }

        /// <summary>
        /// 创建查询客户端（Query / Cancel）
        /// </summary>
        public static PayOnLineClass CreateQueryClientInstance(int payType, DateTime payTime)
        {
            return new PayOnLineClass(payType, null, null);
        }

        /// <summary>
        /// 仅供测试：把单号标记为已支付
        /// </summary>
        public static void MarkPaid(string tradeNo)
        {
            lock (paidTrades)
            {
                paidTrades.Add(tradeNo);
            }
        }

        /// <summary>
        /// 单号是否已支付（已撤销的不算）
        /// </summary>
        internal static bool IsPaid(string tradeNo)
        {
            lock (paidTrades)
            {
                return tradeNo != null && paidTrades.Contains(tradeNo) && !cancelledTrades.Contains(tradeNo);
            }
        }

        /// <summary>
        /// 撤销单号
        /// </summary>
        internal static void CancelTrade(string tradeNo)
        {
            lock (paidTrades)
            {
                cancelledTrades.Add(tradeNo);
            }
        }
    }
}
