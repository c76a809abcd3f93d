/*
 * Drives the device-side code against local servers that log or capture whatever reaches them, and
 * checks what arrived. Discovery and configuration are checked through tab-separated lines
 * appended to a calls file. The socket listener is checked through its register and close events,
 * the online-device monitor through a memory-mapped file, and each screen or voice unit through
 * frames its server keeps. Most deliveries are asynchronous, so assertions poll with WaitFor. The
 * class shares the "Program" xUnit collection, so its tests run one at a time in one process.
 * Every test therefore counts what was there before it started and restores any static state it
 * changes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using ObviTix.Entity;
using ObviTix.Events;
using ObviTix.Stubs;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.ShareMem;
using RALNONO_Parking.Model;
using Util;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// 设备：TOCSSocket SDK（发现、配置、连接回调）、在线设备监视、LED 屏、一体屏、RV150 语音、安卓收费屏、班次。
    /// </summary>
    [Collection("Program")]
    public class DeviceTests
    {
        private const string Ip = "127.0.0.1";
        /// <summary>
        /// Resolved against the test assembly's base directory; each recorded SDK call is one line
        /// of tab-separated fields, the call name first.
        /// </summary>
        private static readonly string CallsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tocs_calls.txt");

        /// <summary>SDK 替身记录的调用（从第 skip 行起）</summary>
        private static string[] Calls(int skip = 0)
        {
            // A missing file reads as empty, so a test's starting count is 0 before any call is
            // recorded. Skipping the starting count leaves only the lines added since: for
            // example, before = 10 returns the file's eleventh line onward.
            return File.Exists(CallsFile) ? File.ReadAllLines(CallsFile).Skip(skip).ToArray() : new string[0];
        }

        [Fact]
        public void D1_DeviceConfigUtil_FindsDevicesAndConfiguresOne()
        {
            // Taken before the call so that recorded lines from earlier tests cannot satisfy the
            // assertions below.
            int before = Calls().Length;
            List<DeviceModel> found = DeviceConfigUtil.FindDevices();
            // The MACs are sorted before comparing, so the test does not depend on the order in
            // which devices answer discovery.
            Assert.Equal(new[] { "00-11-22-33-44-02", "00-11-22-33-44-03" }, found.Select(d => d.MAC).OrderBy(m => m));

            DeviceModel dev = found.First(d => d.MAC == "00-11-22-33-44-02");
            Assert.Equal('g', dev.DeviceType);
            Assert.Equal(2, dev.DeviceNo);
            // Changed before configuring so that the recorded ConfigDeviceEx line must carry the
            // new address, not the discovered one.
            dev.IPAddress = "127.0.0.52";
            Assert.True(DeviceConfigUtil.ConfigDevice(dev));

            string[] calls = Calls(before);
            // The whole line must match field for field, so any change to field order or
            // formatting in ConfigDevice breaks it. DeviceNo 2 is written as the three-digit
            // "002".
            Assert.Contains("ConfigDeviceEx\t00-11-22-33-44-02\t002\t127.0.0.52\t5000\t255.0.0.0\t127.0.0.1\t127.0.0.1\t127.0.0.1\tP\t001\t127.0.0.1\t9400\tP\t001\t127.0.0.1\t9400", calls);
            // A reboot is recorded only as part of a successful configuration; the failure test
            // below checks the opposite.
            Assert.Contains("RebootDeviceEx\t00-11-22-33-44-02", calls);
        }

        [Fact]
        public void D1_FindDevice_KeepsParkingDevicesAndSavesTcpDevice()
        {
            int before = Calls().Length;
            // Find_Device leaves its results in static fields, so the assertions read the state
            // this call left behind.
            new FindDevice().Find_Device();
            Assert.True(FindDevice.is_success);
            // Only the 01 device is kept in found_device_list, with devType "B". The other two
            // land in the UDP list instead.
            Assert.Equal(new[] { "00-11-22-33-44-01" }, FindDevice.found_device_list.Keys);
            Assert.Equal("B", FindDevice.found_device_list["00-11-22-33-44-01"].devType);
            Assert.Equal(new[] { "00-11-22-33-44-02", "00-11-22-33-44-03" }, FindDevice.found_device_udp_list.Keys.OrderBy(m => m));

            // A return of 0 is success; the failure test below shows 1 for a device gone offline
            // and -1 for a MAC never discovered.
            int ret = FindDevice.SaveDevice("00-11-22-33-44-01", "127.0.0.61", 0, "127.0.0.1", 9400, "255.0.0.0", "127.0.0.1",
                "127.0.0.1", "127.0.0.1", "0000", "001", "001", "SN0001");

            Assert.Equal(0, ret);
            string[] calls = Calls(before);
            // The 0 and 9400 arguments do not appear in the recorded ConfigureDevice line. The
            // remaining arguments keep their order.
            Assert.Contains("ConfigureDevice\t00-11-22-33-44-01\t127.0.0.61\t127.0.0.1\t255.0.0.0\t127.0.0.1\t127.0.0.1\t127.0.0.1\t0000\t001\t001\tSN0001", calls);
            Assert.Contains("RebootDevice\t00-11-22-33-44-01", calls);
        }

        /// <summary>配置失败（SDK 返回错误）时报失败、不重启；未发现的 MAC 为 -1</summary>
        [Fact]
        public void D1_ConfigurationFailure_IsReported()
        {
            int before = Calls().Length;
            // This MAC was never discovered, so ConfigDevice returns false and no reboot may be
            // recorded for it.
            Assert.False(DeviceConfigUtil.ConfigDevice(new DeviceModel { MAC = "00-11-22-33-44-98", IPAddress = "127.0.0.98" }));
            Assert.DoesNotContain("RebootDeviceEx\t00-11-22-33-44-98", Calls(before));

            string devices = Path.GetTempFileName();
            // A one-line DEV list is written to a temporary file, and the TOCSSOCKET_DEVICES
            // variable points discovery at it, so that ...99 is found once.
            File.WriteAllText(devices, "DEV,00-11-22-33-44-99,127.0.0.99,127.0.0.1,255.0.0.0,127.0.0.1,127.0.0.1,127.0.0.1,0000,000,099,SN0099,18,V1.0\n");
            Environment.SetEnvironmentVariable("TOCSSOCKET_DEVICES", devices);
            try
            {
                new FindDevice().Find_Device();
            }
            finally
            {
                // The variable is cleared and the file deleted even if discovery throws, so later
                // discovery in the shared process does not see this device.
                Environment.SetEnvironmentVariable("TOCSSOCKET_DEVICES", null);
                File.Delete(devices);
            }
            // 设备已不在（SDK 答 CONST_ERROR_OFFLINE）
            Assert.Equal(1, FindDevice.SaveDevice("00-11-22-33-44-99", "127.0.0.99", 0, "127.0.0.1", 9400, "255.0.0.0", "127.0.0.1",
                "127.0.0.1", "127.0.0.1", "0000", "001", "099", "SN0099"));
            // A failed save (return 1) must not be followed by a reboot of that device.
            Assert.DoesNotContain("RebootDevice\t00-11-22-33-44-99", Calls(before));
            // A MAC that discovery never reported gives -1, which keeps it apart from a known
            // device that failed (1).
            Assert.Equal(-1, FindDevice.SaveDevice("00-11-22-33-44-97", "127.0.0.97", 0, "127.0.0.1", 9400, "255.0.0.0", "127.0.0.1",
                "127.0.0.1", "127.0.0.1", "0000", "001", "097", "SN0097"));
        }

        /// <summary>设备连上 SDK 端口并报站号 → 注册事件；断开 → 断开事件</summary>
        [Fact]
        public void D2_DeviceConnecting_RaisesRegisterAndClose()
        {
            DevicePropertys registered = null, closed = null;
            // The register handler only reacts to station 37, so registrations from other
            // connections in the shared process cannot complete this test.
            EventHandler<DeviceRegisteEventArgs> onRegister = (s, e) => { if (e.DevicePropertys.DevId == 37) registered = e.DevicePropertys; };
            // The close handler accepts any device, so the later wait also checks the port to pick
            // out this connection.
            EventHandler<DeviceCloseEventArgs> onClose = (s, e) => closed = e.DevicePropertys;
            // These events are static. The handlers are removed in finally so they do not outlive
            // the test.
            UdpMain.OnDeviceRegister += onRegister;
            UdpMain.OnDeviceClose += onClose;
            try
            {
                int localPort;
                // Port 9400 is the SDK listening port that the program opens.
                using (TcpClient device = new TcpClient(Ip, 9400))
                {
                    // The client's local port is what the listener sees as the device endpoint; it
                    // is used to match both events to this connection.
                    localPort = ((System.Net.IPEndPoint)device.Client.LocalEndPoint).Port;
                    // A newline-terminated line with a type letter and a station number; the
                    // expected result is DevType 'T' and DevId 37.
                    byte[] line = Encoding.ASCII.GetBytes("T 37\n");
                    device.GetStream().Write(line, 0, line.Length);
                    // The wait happens inside the using block, so the socket is still open when
                    // registration is checked.
                    Assert.True(WaitFor(() => registered != null));
                }
                Assert.Equal('T', registered.DevType);
                Assert.Equal(localPort, registered.IPEndPoint.Port);
                // Disposing the client closes the socket, which must raise the close event with
                // the same endpoint port.
                Assert.True(WaitFor(() => closed != null && closed.IPEndPoint.Port == localPort));
            }
            finally
            {
                UdpMain.OnDeviceRegister -= onRegister;
                UdpMain.OnDeviceClose -= onClose;
            }
        }

        [Fact]
        public void D3_OnlineDeviceMonitor_ReadsSharedMemory()
        {
            // Two online devices and one error device are enough to fill the device rows, the
            // per-type counts and the error table.
            OnlineDeviceList list = new OnlineDeviceList();
            list.onlinedevs["1"] = new OnlineDeviceNode { devicetype = "T01" };
            list.onlinedevs["2"] = new OnlineDeviceNode { devicetype = "A02" };
            list.errordevs["3"] = new ErrorDeviceNode { stationip = "127.0.0.33", port = 5000, runstate = 2 };
            MemoryStream ms = new MemoryStream();
            // The serialized bytes are written from offset 0 of the mapped file, where the monitor
            // reads and deserializes them.
            new BinaryFormatter().Serialize(ms, list);
            WriteShareMem(ms.ToArray());
            try
            {
                // Polls until the monitor's next read has rebuilt its HTML from the new data.
                Assert.True(WaitFor(() => FindDevice.online_device_tbody.Contains("T01")));
                // The A02 row comes before T01 even though T01 was added first. The A type gets
                // the mj image and T gets the tc image.
                Assert.Equal("<tr><td><img src='imgs/mj.gif' /></td><td>A02</td></tr><tr><td><img src='imgs/tc.gif' /></td><td>T01</td></tr>",
                    FindDevice.online_device_tbody);
                // The counts follow the same split: one device counted under 门禁, one under 停车, and
                // two in total.
                Assert.Contains("all_count:'全部 2', mj_count:'门禁 1', kq_count:'考勤 0', xf_count:'消费 0', tc_count:'停车 1'", FindDevice.online_device_count);
                // Each error device becomes one row of IP, port and runstate, in that order.
                Assert.Equal("<tr><td>127.0.0.33</td><td>5000</td><td>2</td></tr>", FindDevice.error_device_tbody);
            }
            finally
            {
                // A zero-filled buffer of the full MemSize overwrites the whole region, so this
                // list does not stay visible to later tests.
                WriteShareMem(new byte[ShareMem.MemSize]);
            }
        }

        /// <summary>
        /// Writes from the start of the file without truncating it, so any bytes beyond data.Length
        /// keep their old values.
        /// </summary>
        private static void WriteShareMem(byte[] data)
        {
            // FileShare.ReadWrite lets this open succeed while the program keeps its own handle on
            // the same file.
            using (FileStream fs = new FileStream(ShareMem.MapFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                fs.Write(data, 0, data.Length);
        }

        /// <summary>新协议 LED 屏各命令；车牌按 GBK 编码，8 字节静态显示，不足 8 字节的按字节补足 8 位</summary>
        [Fact]
        public void D4_NewLed_CommandsReachScreen()
        {
            // The server keeps every frame it receives, so the frames from this test are picked
            // out by station 41–43 further down.
            int port = NewLedServer.DefaultPort;
            // Each call returns 0 on success. Station 41 uses type 'b' and stations 42 and 43 use
            // type 's'.
            Assert.Equal(0, Socket_NewLed.led_check_online('b', 41, Ip, port));
            Assert.Equal(0, Socket_NewLed.led_reboot('b', 41, Ip, port));
            Assert.Equal(0, Socket_NewLed.led_set_shownumber('b', 41, Ip, port, 300, 1, 2, 1234, 3));
            Assert.Equal(0, Socket_NewLed.led_set_balance('b', 41, Ip, port, 10, 1, 5000));
            Assert.Equal(0, Socket_NewLed.led_set_carcode('s', 42, Ip, port, 5, "沪A12345"));
            Assert.Equal(0, Socket_NewLed.led_set_yuwei(42, Ip, port, 12));
            // This plate is shorter than the 8-byte display field, which exercises the padding.
            Assert.Equal(0, Socket_NewLed.led_set_carcode('s', 43, Ip, port, 5, "沪A12"));

            // Frames from other tests or earlier runs carry other stations, so the filter is what
            // keeps the expected sequence exact.
            NewLedFrame[] frames = NewLedServer.Frames.Where(f => f.Station >= 41 && f.Station <= 43).ToArray();
            // Every frame must pass the server's own validity check before its fields are
            // compared.
            Assert.All(frames, f => Assert.True(f.Valid));
            // The frames are compared in call order as type, command in hex, and body in hex. The
            // arguments 300 and 1234 appear as 012C and 04D2, and 10 and 5000 as 000A and 1388,
            // each a big-endian field. The value 12 is sent as the text 余位0012, zero-padded to
            // four digits. The short plate's 8-byte field starts with three 0x20 spaces, so it is
            // padded on the left.
            Assert.Equal(new[] { "b E7 ", "b 03 012C0102000004D203030303", "b 0B 000A0100001388", "s A5 00200601000002000508" + "BBA6413132333435",
                    "s A5 052018010000" + string.Concat(Enumerable.Repeat("02FFFF", 7)) + "08" + PayStationWire.GbkHex("余位0012"), "s A5 00200601000002000508" + "202020BBA6413132" },
                frames.Select(f => f.Type + " " + f.Command.ToString("X2") + " " + Hex(f.Body)));
        }

        /// <summary>一体屏组合帧（文字、显示方式、语音报金额）</summary>
        [Fact]
        public void D5_LedDisplay_CombinedFramesReachDisplay()
        {
            // The result is a hex string with spaces between bytes; the spaces are removed before
            // comparing.
            string voice = Socket_SendLedMessage.GetReplayDate(12.5m);
            Assert.Equal("1B020007" + "12" + "010D020E050F", voice.Replace(" ", ""));  // 请付款 壹拾贰元伍角
            // Three parts are joined into one buffer: the text frame, the show-mode frame, and the
            // voice bytes converted from hex.
            byte[] packet = Socket_SendLedMessage.GetSendDate("欢迎光临", 1)
                .Concat(Socket_SendLedMessage.SetShowModel(1, 1, "01"))
                .Concat(StringToByte.strToToHexByte(voice)).ToArray();

            Assert.Equal("1B01000108BBB6D3ADB9E2C1D9", Hex(packet.Take(13).ToArray()));  // 第 1 行，8 字节 GBK 文字
            // Returns true once the buffer is sent to the display port.
            Assert.True(Socket_SendLedMessage.SendClientMessage(packet, Ip, LedDisplayServer.DefaultPort));

            // The server must have received exactly this buffer in one piece, so splitting the
            // send would fail this check.
            Assert.True(WaitFor(() => LedDisplayServer.Received.Any(r => r.SequenceEqual(packet))));
        }

        /// <summary>RV150 播放提示音与金额（逐包应答设备请求）</summary>
        [Fact]
        public void D6_RV150_PlaysPromptAndAmount()
        {
            // Voice files are looked up in RV150VideoFile under the application startup path, so
            // they are created there.
            string dir = Path.Combine(Application.StartupPath, "RV150VideoFile");
            Directory.CreateDirectory(dir);
            // The order of this array is the order the path list must produce for the prompt
            // followed by the amount 12.5.
            string[] files = { "qfk.mp3", "1.mp3", "13.mp3", "2.mp3", "14.mp3", "5.mp3", "15.mp3" };  // 请付款 壹拾贰元伍角
            List<byte> expected = new List<byte>();
            for (int i = 0; i < files.Length; i++)
            {
                // Each file is 700 bytes, and the content differs by i, so the comparison also
                // checks the order the files are sent in. Seven files of 700 bytes give the 4900
                // length waited for below.
                byte[] audio = Enumerable.Range(0, 700).Select(b => (byte)(b * 7 + i)).ToArray();
                File.WriteAllBytes(Path.Combine(dir, files[i]), audio);
                expected.AddRange(audio);
            }

            // Builds the file list for the prompt and the amount; RV150PlayVoide then sends it,
            // answering the device's requests packet by packet.
            List<string> paths = Send_RV150PlayVoideMessage.GetPlayVoidPathList("qfk.mp3", ChargeAmount: 12.5m);
            new Send_RV150PlayVoideMessage().RV150PlayVoide(Ip, RV150Server.DefaultPort, paths);

            // Ten seconds are allowed because the audio goes out in several request-and-answer
            // round trips.
            Assert.True(WaitFor(() => RV150Server.Commands.Any(c => c.Command == 0 && c.Length == 4900), 10000));
            // Last is used because Commands keeps entries from every run, and an earlier play of
            // the same length may already be there.
            RV150Command play = RV150Server.Commands.Last(c => c.Command == 0 && c.Length == 4900);
            Assert.True(play.Complete);
            // The audio received must equal the seven files joined in array order.
            Assert.Equal(expected.ToArray(), play.Audio);
        }

        [Fact]
        public void D6_RV150_Stop_ReportsSuccess()
        {
            // Commands only grows, so success is measured as a rise in the count of command 2 over
            // this starting value.
            int before = RV150Server.Commands.Count(c => c.Command == 2);
            // An empty second buffer sends only the stop command, and true is expected from the
            // send.
            Assert.True(new Send_RV150PlayVoideMessage().Send_RV150ClientRequestTcp(Ip, RV150Server.DefaultPort, Send_RV150PlayVoideMessage.GetStopVoiceDate(), new byte[0]));
            Assert.True(WaitFor(() => RV150Server.Commands.Count(c => c.Command == 2) > before));
        }

        /// <summary>安卓收费屏：adb 端口转发后经 TCP 送达</summary>
        [Fact]
        public void D7_AndroidDisplay_MessageReachesDisplay()
        {
            string cmdCalls = Path.Combine(AndroidDisplayServer.StubBinDir, "cmd_calls.txt");
            string adbCalls = Path.Combine(AndroidDisplayServer.StubBinDir, "adb_calls.txt");
            // Both logs are deleted so that only this send's calls can appear in them. File.Delete
            // does not throw when a file is absent.
            File.Delete(cmdCalls);
            File.Delete(adbCalls);
            byte[] message = Send_AndroidMessage.Get_SendMessage(3, "沪A12345", new DateTime(2024, 3, 5, 8, 0, 0), new DateTime(2024, 3, 5, 10, 30, 0), 12.5m, "", "会员九折");
            Assert.Equal("0000103103" + "BBA6413132333435" + "0000", Hex(message.Take(15).ToArray()));  // 长度 1031（BCD）、命令 03、车牌（GBK，10 字节）

            // The send first runs the port forward through the cmd.exe found in the bin directory,
            // then sends over TCP.
            Send_AndroidMessage.Send_AndroidServer(message);
            // CmdShells scans /proc, so this check finds no cmd.exe from the forward still running
            // once the send returns.
            Assert.Empty(CmdShells());  // 转发用的 cmd.exe 已结束

            Assert.True(WaitFor(() => AndroidDisplayServer.Messages.Any(m => m.SequenceEqual(message))));
            // The adb log is written by a separate process, so the test polls until the forward
            // line appears.
            Assert.True(WaitFor(() => File.Exists(adbCalls) && File.ReadAllText(adbCalls).Contains("forward tcp:8001 tcp:8090")));
            // The cmd log must hold the full command line, which shows the forward went through
            // cmd.exe.
            Assert.Contains("adb forward tcp:8001 tcp:8090", File.ReadAllLines(cmdCalls));
        }

        /// <summary>安卓屏确认图片传送完毕 → TransferFinished(车辆 ID)</summary>
        [Fact]
        public void D7_AndroidDisplay_ConfirmationRaisesTransferFinished()
        {
            // A 2000-byte blank image is enough to build a full transfer message.
            string image = Path.GetTempFileName();
            File.WriteAllBytes(image, new byte[2000]);
            int finished = 0;
            // The handler keeps the last vehicle ID reported, so each wait below checks that its
            // own transfer was confirmed.
            Send_AndroidMessage.TransferFinishedHandler handler = id => finished = id;
            Send_AndroidMessage.TransferFinished += handler;
            try
            {
                Send_AndroidMessage.SendMessage(Send_AndroidMessage.Get_MoreSendInfo("沪A12345", image, 4711, new DateTime(2024, 3, 5, 8, 0, 0)));
                Assert.True(WaitFor(() => finished == 4711));

                // Rewrites the same file smaller, so the second transfer covers the short-message
                // path.
                File.WriteAllBytes(image, new byte[400]);  // 不足 1031 字节的消息
                Send_AndroidMessage.SendMessage(Send_AndroidMessage.Get_MoreSendInfo("沪A12345", image, 77, new DateTime(2024, 3, 5, 8, 0, 0)));
                Assert.True(WaitFor(() => finished == 77));
            }
            finally
            {
                Send_AndroidMessage.TransferFinished -= handler;
                File.Delete(image);
            }
        }

        /// <summary>当前班次：日班与夜班（夜班开始的第一个小时内也能找到）</summary>
        [Fact]
        public void O2_DutyShift_FoundForDayAndOvernightShift()
        {
            // DutyTime is static and shared by all tests, so it is restored in finally.
            string saved = ModelInfo.DutyTime;
            try
            {
                DateTime start, end;
                // A shift covering the whole day must be found at any time of day.
                ModelInfo.DutyTime = "00:00-23:59";
                Assert.True(DutyTimeClass.SetDutyTime(out start, out end));
                Assert.Equal(DateTime.Today, start);
                Assert.Equal(DateTime.Today.AddHours(23).AddMinutes(59), end);

                DateTime now = DateTime.Now;
                // At hour 0, now.Hour - 1 would give -1, so a fixed shift from yesterday 20:00 to
                // 01:00 is used instead.
                if (now.Hour == 0)  // 零点后：前一天开始的夜班
                {
                    ModelInfo.DutyTime = "20:00-01:00";
                    Assert.True(DutyTimeClass.SetDutyTime(out start, out end));
                    Assert.Equal(DateTime.Today.AddDays(-1).AddHours(20), start);
                    Assert.Equal(DateTime.Today.AddHours(1), end);
                }
                else  // 本小时开始、次日结束的夜班，当前在其第一个小时内
                {
                    // At 14:xx, for example, the string is "14:00-13:00". That is a shift starting
                    // today at 14:00 and ending tomorrow at 13:00, and it holds the current time
                    // because now is within its first hour.
                    ModelInfo.DutyTime = string.Format("{0:00}:00-{1:00}:00", now.Hour, now.Hour - 1);
                    Assert.True(DutyTimeClass.SetDutyTime(out start, out end));
                    Assert.Equal(DateTime.Today.AddHours(now.Hour), start);
                    Assert.Equal(DateTime.Today.AddDays(1).AddHours(now.Hour - 1), end);
                }
            }
            finally
            {
                ModelInfo.DutyTime = saved;
            }
        }

        /// <summary>仍在运行的 cmd.exe 替身（/proc 中命令行含其路径）</summary>
        private static string[] CmdShells()
        {
            // The path is compared against each process's command line, so only the cmd.exe from
            // the bin directory counts.
            string cmd = Path.Combine(AndroidDisplayServer.StubBinDir, "cmd.exe");
            // Only directories named with a digit in /proc are processes; the others are skipped.
            return Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])).Where(d =>
            {
                // A process can exit between listing and reading, so a read failure counts as no
                // match.
                try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(cmd); }
                catch (Exception) { return false; }
            }).ToArray();
        }

        private static string Hex(byte[] bytes)
        {
            // A null array gives an empty string, so a frame with no body prints with nothing
            // after its command.
            return bytes == null ? "" : StringToByte.byteToHexStr(bytes, bytes.Length);
        }
    }
}
