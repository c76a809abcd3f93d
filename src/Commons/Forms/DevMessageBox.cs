using Util;

namespace Commons.Forms
{
    /// <summary>
    /// 提示信息（无窗口，写入日志）
    /// </summary>
    public static class DevMessageBox
    {
        /// <summary>
        /// 提示信息写入日志
        /// </summary>
        public static void Info(string message)
        {
            LogFile.WriteLogMessage(message);
        }
    }
}
