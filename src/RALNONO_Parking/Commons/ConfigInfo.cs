using System;
using System.Configuration;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 系统配置，取自 App.config 的 AppSettings（键名同字段名）
    /// </summary>
    public static class ConfigInfo
    {
        /// <summary>
        /// 服务端 TCP 端口
        /// </summary>
        public static int SerciceTcpPort = Convert.ToInt32(ConfigurationManager.AppSettings["SerciceTcpPort"]);

        /// <summary>
        /// 接收服务端推送的本机端口
        /// </summary>
        public static int ClientTcpPort = Convert.ToInt32(ConfigurationManager.AppSettings["ClientTcpPort"]);

        /// <summary>
        /// 上传图片 webservice 地址
        /// </summary>
        public static string UpLoadImageWebServiceIP = ConfigurationManager.AppSettings["UpLoadImageWebServiceIP"];

        /// <summary>
        /// 收费记录默认开发票
        /// </summary>
        public static bool IsDefultInvoice = Convert.ToBoolean(ConfigurationManager.AppSettings["IsDefultInvoice"]);

        /// <summary>
        /// 缴费后离场时间（分钟）
        /// </summary>
        public static int LeaveTime = Convert.ToInt32(ConfigurationManager.AppSettings["LeaveTime"]);

        /// <summary>
        /// 使用银商支付
        /// </summary>
        public static bool UseYinShangPay = Convert.ToBoolean(ConfigurationManager.AppSettings["UseYinShangPay"]);

        /// <summary>
        /// 票箱二维码地址前缀
        /// </summary>
        public static string BoxQRCodeAddress = ConfigurationManager.AppSettings["BoxQRCodeAddress"];

        /// <summary>
        /// 本地优惠码前缀（停车场唯一标识）
        /// </summary>
        public static string ParkUniqueID = ConfigurationManager.AppSettings["ParkUniqueID"];

        /// <summary>
        /// 减免最长时间（分钟），0 为不限
        /// </summary>
        public static int ReductionMaxTime = Convert.ToInt32(ConfigurationManager.AppSettings["ReductionMaxTime"]);

        /// <summary>
        /// LED 滚动速度
        /// </summary>
        public static int LedRollingSpeed = Convert.ToInt32(ConfigurationManager.AppSettings["LedRollingSpeed"]);

        /// <summary>
        /// 安卓收费屏 IP
        /// </summary>
        public static string PadShowIp = ConfigurationManager.AppSettings["PadShowIp"];

        /// <summary>
        /// 远程开闸后上传图片
        /// </summary>
        public static bool IsUpLoadImage = Convert.ToBoolean(ConfigurationManager.AppSettings["IsUpLoadImage"]);

        /// <summary>
        /// 优惠码锁定时间（秒）
        /// </summary>
        public static int DiscountLockTime = Convert.ToInt32(ConfigurationManager.AppSettings["DiscountLockTime"]);

        /// <summary>
        /// 公共参数
        /// </summary>
        public static PublicParam publicParam = new PublicParam
        {
            qrcode_main_url = ConfigurationManager.AppSettings["qrcode_main_url"],
            xb_main_url = ConfigurationManager.AppSettings["xb_main_url"],
            xb_create_qrcode = ConfigurationManager.AppSettings["xb_create_qrcode"],
            xb_get_openid = ConfigurationManager.AppSettings["xb_get_openid"]
        };

        /// <summary>
        /// 加密狗校验结果，仅由服务端应答设置，默认未通过
        /// </summary>
        public static bool IsCheckDogOk = false;

        /// <summary>
        /// 服务端应答的天数
        /// </summary>
        public static int days;

        /// <summary>
        /// 服务端应答的次数
        /// </summary>
        public static int count;

        /// <summary>
        /// 配置中的本机 GUID
        /// </summary>
        public static string GetGUID()
        {
            return ConfigurationManager.AppSettings["GUID"];
        }

        /// <summary>
        /// 监控客户端 IP（接收心跳报警、手机缴费推送）
        /// </summary>
        public static string MonitorClientIP = ConfigurationManager.AppSettings["MonitorClientIP"];

        /// <summary>
        /// 监控客户端 TCP 端口
        /// </summary>
        public static int MonitorClientPort = Convert.ToInt32(ConfigurationManager.AppSettings["MonitorClientPort"]);
    }
}
