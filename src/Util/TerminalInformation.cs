using System;
using System.Configuration;
using System.IO;

namespace Util
{
    /// <summary>
    /// 终端信息
    /// </summary>
    public static class TerminalInformation
    {
        /// <summary>
        /// 图片根目录，取自 App.config 的 AppSettings["PhotoPath"]（相对路径以程序目录为准）
        /// </summary>
        public static string PhotoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["PhotoPath"] ?? "");
    }
}
