using System;
using System.Configuration;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 服务端信息，取自 App.config 的 AppSettings（键名同字段名）
    /// </summary>
    public static class ModelInfo
    {
        /// <summary>
        /// 服务端 IP
        /// </summary>
        public static string ServiceIP = ConfigurationManager.AppSettings["ServiceIP"];

        /// <summary>
        /// 班次时间，格式 HH:mm-HH:mm|HH:mm-HH:mm
        /// </summary>
        public static string DutyTime = ConfigurationManager.AppSettings["DutyTime"];

        /// <summary>
        /// 票箱请求本机处理（不发服务端）
        /// </summary>
        public static bool GService = Convert.ToBoolean(ConfigurationManager.AppSettings["GService"]);
    }
}
