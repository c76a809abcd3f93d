using Util;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 分类日志：各写入 Util.LogFile 下各自前缀的文件
    /// </summary>
    public static class LogFileCode
    {
        /// <summary>
        /// 收费机日志 Sfj_yyyyMMdd.txt
        /// </summary>
        public static void WriteSfjLogMessage(string message)
        {
            LogFile.Write("Sfj", message);
        }

        /// <summary>
        /// 收费机错误日志 SfjError_yyyyMMdd.txt
        /// </summary>
        public static void WriteSfjErrorLogMessage(string message)
        {
            LogFile.Write("SfjError", message);
        }

        /// <summary>
        /// 上海停车信息平台（DT）日志 SH_yyyyMMdd.txt
        /// </summary>
        public static void WriteSHLogMessage(string message)
        {
            LogFile.Write("SH", message);
        }

        /// <summary>
        /// 上海停车信息平台（采集器）日志 SHCJQ_yyyyMMdd.txt
        /// </summary>
        public static void WriteSHCJQLogMessage(string message)
        {
            LogFile.Write("SHCJQ", message);
        }

        /// <summary>
        /// Http 补传日志 HttpData_yyyyMMdd.txt
        /// </summary>
        public static void WriteHttpDataLogMessage(string message)
        {
            LogFile.Write("HttpData", message);
        }

        /// <summary>
        /// 用户操作日志 UserAction_yyyyMMdd.txt：操作员ID、类型、内容
        /// </summary>
        public static void Write_UserActionLogs(int operatorID, string message, EnumActionType actionType)
        {
            LogFile.Write("UserAction", operatorID + " " + actionType + " " + message);
        }
    }
}
