using System;
using System.Net;
using System.Net.Sockets;
using PakingVideo_ParkingCharge;
using RALNONO_Parking.Commons;
using Util;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// Frames built by hand for the self-service UDP listener and the handheld TCP listener, and the rows they need.
    /// </summary>
    public static class PayStationWire
    {
        /// <summary>Rule: first 60 min 5 yuan, then 2 yuan per 30 min, no free time, no cap.</summary>
        public const int RuleID = 231;

        public static void InsertRule()
        {
            ProgramFixture.Sql("replace into tc_chargerule(ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney) values(" + RuleID + ",'i3',0,60,5,30,2,0)");
            JiSCost.Init();
        }

        /// <summary>Entry row 100 minutes ago (fee 9 yuan under the rule); returns its entry time.</summary>
        public static DateTime InsertEntry(string carCode, string serial = "", int channelID = 0, string imagePath = "")
        {
            DateTime now = DateTime.Now.AddMinutes(-100);
            DateTime inTime = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond);
            ProgramFixture.Sql(string.Format("insert into tc_usercrdtm_in(CarCode,Crdtm,Serial,ChannelID,ParkingLotID,ChargeRuleID,ImagePath) values('{0}','{1:yyyy-MM-dd HH:mm:ss}','{2}',{3},1,{4},'{5}')",
                carCode, inTime, serial, channelID, RuleID, imagePath));
            return inTime;
        }

        public static string NewPlate(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        }

        /// <summary>Plate as GBK bytes, NUL-padded to 10 bytes, as hex.</summary>
        public static string PlateHex(string carCode)
        {
            return GbkHex(carCode).PadRight(20, '0');
        }

        /// <summary>Text as GBK bytes (the ANSI code page of the lot's PC and its devices), as hex.</summary>
        public static string GbkHex(string text)
        {
            byte[] bytes = PM15Wire.Gbk.GetBytes(text);
            return StringToByte.byteToHexStr(bytes, bytes.Length);
        }

        /// <summary>7-byte time: year(2) month day hour minute second, binary.</summary>
        public static string Time7(DateTime dt)
        {
            return dt.Year.ToString("X4") + dt.Month.ToString("X2") + dt.Day.ToString("X2") + dt.Hour.ToString("X2") + dt.Minute.ToString("X2") + dt.Second.ToString("X2");
        }

        public static DateTime ParseTime7(string hex)
        {
            return new DateTime(Convert.ToInt32(hex.Substring(0, 4), 16), Convert.ToInt32(hex.Substring(4, 2), 16), Convert.ToInt32(hex.Substring(6, 2), 16),
                Convert.ToInt32(hex.Substring(8, 2), 16), Convert.ToInt32(hex.Substring(10, 2), 16), Convert.ToInt32(hex.Substring(12, 2), 16));
        }

        /// <summary>Sends one datagram to the UDP listener; the reply as hex, or null if none within the timeout.</summary>
        public static string Udp(string hex)
        {
            WaitListeners();
            using (UdpClient client = new UdpClient(0))
            {
                client.Client.ReceiveTimeout = 3000;
                byte[] data = StringToByte.strToToHexByte(hex + "0000");
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Host.Get_ServicePort_Udp()));
                try
                {
                    IPEndPoint from = null;
                    byte[] reply = client.Receive(ref from);
                    return StringToByte.byteToHexStr(reply, reply.Length);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Logs on first on the same connection (operator 9301 'i3pwd', unless logOn is false), then sends [len:2][data][CRC:2]
        /// to the handheld listener; the reply as hex, or null if none within the timeout.
        /// </summary>
        public static string Tcp(string dataHex, int timeout = 3000, bool logOn = true)
        {
            WaitListeners();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Host.Get_MobileService_Port());
                client.Client.ReceiveTimeout = timeout;
                byte[] buf = new byte[65536];
                if (logOn)
                {
                    Send(client.Client, "01" + "0001" + "2455" + StringToByte.Get_StrTo16No("i3pwd").PadRight(20, '0'));
                    client.Client.Receive(buf);
                }
                Send(client.Client, dataHex);
                try
                {
                    int len = client.Client.Receive(buf);
                    return StringToByte.byteToHexStr(buf, len);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        private static void Send(Socket socket, string dataHex)
        {
            byte[] data = StringToByte.strToToHexByte(dataHex);
            socket.Send(StringToByte.strToToHexByte(data.Length.ToString("X4") + dataHex + Crc(dataHex)));
        }

        /// <summary>The check value the listeners append: low 16 bits of ~CRC16(data).</summary>
        public static string Crc(string dataHex)
        {
            byte[] data = StringToByte.strToToHexByte(dataHex);
            return ((~StringToByte.GetCRC16(data, data.Length)) & 0xFFFF).ToString("X4");
        }

        /// <summary>Checks head + data + CRC and returns the data part.</summary>
        public static string Data(string reply, int headBytes)
        {
            Assert.NotNull(reply);
            string data = reply.Substring(headBytes * 2, reply.Length - headBytes * 2 - 4);
            Assert.Equal(Crc(data), reply.Substring(reply.Length - 4));
            return data;
        }

        private static bool ready;

        /// <summary>Waits until Program.Start's listeners accept (the handheld one starts right after the UDP one).</summary>
        private static void WaitListeners()
        {
            ready = ready || ProgramFixture.WaitFor(() => ProgramFixture.Accepts(Host.Get_MobileService_Port()), 5000);
        }
    }
}
