/*
 * Small shared helpers: turning a stored plate into display text, building the invoice QR code
 * URL, and asking the database whether a reduction kind is visible.
 */
using System;
using System.Web;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 数据处理公共方法
    /// </summary>
    public static class OperateDataClass
    {
        /// <summary>
        /// 显示用车牌：无牌车（微信 openid 登记）显示为“无车牌”
        /// </summary>
        public static string GetDisPlayCarCode(string carCode)
        {
            // The prefix test ignores case, so "OpenID" also matches. A null plate is returned as
            // null.
            if (carCode != null && carCode.StartsWith("openid", StringComparison.OrdinalIgnoreCase))
                return "无车牌";
            return carCode;
        }

        /// <summary>
        /// 生成电子发票二维码地址：发票地址?carCode=车牌&amp;inTime=入场时间(yyyyMMddHHmmss)
        /// </summary>
        public static string BuildInvoiceQRCode(string carCode, DateTime inTime)
        {
            // UrlEncode escapes characters in the plate. inTime is written as 14 digits on a
            // 24-hour clock, so a time of 14:05:09 ends the string in 140509.
            return ConfigInfo.publicParam.qrcode_main_url + "?carCode=" + HttpUtility.UrlEncode(carCode) + "&inTime=" + inTime.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// 该减免类别是否可见（tc_Charge_JM 中有该类别且标为可见的减免方式）
        /// </summary>
        public static bool IsJMParamVisible(int JMKind)
        {
            // count(1) always returns one row, so obj holds the count, and any value above 0 means
            // at least one visible row exists.
            object obj = DbHelperMySQL.GetSingle("select count(1) from tc_Charge_JM where JMKind=@JMKind and IsVisible=1", new MySqlParameter("@JMKind", JMKind));
            return Convert.ToInt32(obj) > 0;
        }
    }
}
