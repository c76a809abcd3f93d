/*
 * Checks that the running program wrote its start line to today's log and that three listening
 * ports accept connections, each within 5 seconds.
 */
using System;
using System.IO;
using Util;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void S1_Start_LogsItsStart_AndListens()
        {
            // If today's log file does not exist, ReadAllText throws and the test fails.
            string log = Path.Combine(LogFile.LogPath, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Contains("ObviTix 通讯服务启动", File.ReadAllText(log));
            // PM15 pay stations, handheld terminals, central-service pushes
            foreach (int port in new[] { 9015, 9017, 9101 })
                Assert.True(WaitFor(() => Accepts(port), 5000), "port " + port);
        }
    }
}
