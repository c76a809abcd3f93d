using System;
using System.IO;
using System.Text;
using ObviTix;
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

        [Fact]
        public void GetCRC16_OfPM15Header_IsXmodem()
        {
            // "PM15", CarparkID 0001, length 000B, cmd 04; python: binascii.crc_hqx(frame, 0) == 0xCB38
            byte[] frame = StringToByte.strToToHexByte("504D31350001000B04");
            Assert.Equal(0xCB38, StringToByte.GetCRC16(frame, frame.Length));
        }

        [Fact]
        public void HexString_RoundTrips()
        {
            byte[] bytes = StringToByte.strToToHexByte("00FF1A7B");
            Assert.Equal(new byte[] { 0x00, 0xFF, 0x1A, 0x7B }, bytes);
            Assert.Equal("00FF1A7B", StringToByte.byteToHexStr(bytes, bytes.Length));
        }

        [Fact]
        public void Ini_WriteThenRead_GivesValue()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            FileClass.WritePrivateProfileString("MobileServer", "TcpSerialNumber", "12", file);
            StringBuilder sb = new StringBuilder();
            FileClass.GetPrivateProfileString("MobileServer", "TcpSerialNumber", "读取失败", sb, 100, file);
            Assert.Equal("12", sb.ToString());
            File.Delete(file);
        }

        [Fact]
        public void Ini_MissingKey_GivesDefault()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            FileClass.WritePrivateProfileString("LoginInfo", "loginName", "t", file);
            StringBuilder sb = new StringBuilder();
            FileClass.GetPrivateProfileString("LoginInfo", "password", "读取失败", sb, 100, file);
            Assert.Equal("读取失败", sb.ToString());
            File.Delete(file);
        }

        [Fact]
        public void GetJson_CarriesPropertyNames()
        {
            LoginInfo model = new LoginInfo();
            model.loginName = "u1";
            model.password = "p1";
            model.machineCode = "m1";
            string json = JSONConvert.GetJson(model);
            Assert.Equal("{\"loginName\":\"u1\",\"password\":\"p1\",\"machineCode\":\"m1\"}", json);
        }
    }
}
