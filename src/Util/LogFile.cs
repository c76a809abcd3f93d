/*
 * Appends timestamped lines to one text file per prefix and day under LogPath. A shared lock makes
 * writers in the process take turns.
 */
using System;
using System.IO;

namespace Util
{
    /// <summary>
    /// 日志文件：按天写入程序目录下的 Log 文件夹
    /// </summary>
    public static class LogFile
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// LogPath is a public field, so callers can redirect later writes; the folder is created
        /// on every write if it is missing.
        /// </summary>
        public static string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void WriteLogMessage(string message)
        {
            Write("Log", message);
        }

        public static void WriteErrorLogMessage(string message)
        {
            Write("Error", message);
        }

        /// <summary>
        /// 写入 LogPath\前缀_yyyyMMdd.txt
        /// </summary>
        public static void Write(string prefix, string message)
        {
            lock (lockObj)
            {
                // Any failure, such as a locked file or missing rights, is swallowed: logging
                // never throws, and that message is lost.
                try
                {
                    Directory.CreateDirectory(LogPath);
                    string file = Path.Combine(LogPath, prefix + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
