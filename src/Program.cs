using System;
using System.Threading;
using Util;

namespace ObviTix
{
    public static class Program
    {
        static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 读取配置，启动各监听与定时任务（各自的线程）
        /// </summary>
        public static void Start()
        {
            LogFile.WriteLogMessage("ObviTix 通讯服务启动");
            Run(new Receive_PM15ClientMessage().StartListen_Client);
        }

        /// <summary>
        /// 在后台线程上运行
        /// </summary>
        static void Run(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
