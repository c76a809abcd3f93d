using System;
using System.IO;
using Util;
using Xunit;

namespace ObviTix.Tests
{
    public class UtilTests
    {
        [Fact]
        public void LogFile_AppendsDatedLine()
        {
            LogFile.WriteLogMessage("test-line");
            string file = Path.Combine(LogFile.LogPath, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.Contains("test-line", File.ReadAllText(file));
        }
    }
}
