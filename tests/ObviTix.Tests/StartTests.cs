using System;
using System.IO;
using System.Net.Sockets;
using Util;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// S1: the start logs itself and leaves every TCP listener of the program accepting.
    /// </summary>
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void Start_LogsItsStart_AndListens()
        {
            string log = Path.Combine(LogFile.LogPath, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Contains("ObviTix 通讯服务启动", File.ReadAllText(log));
            // PM15 pay stations, handheld terminals, central-service pushes
            foreach (int port in new[] { 9015, 9017, 9101 })
                Connect(port);
        }

        private static void Connect(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    if (i == 50) throw;
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }
}
