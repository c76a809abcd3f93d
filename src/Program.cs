using System;
using System.Threading;
using Util;

namespace ObviTix
{
    static class Program
    {
        static void Main()
        {
            LogFile.WriteLogMessage("ObviTix 通讯服务启动");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
