using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ObviTix.Stubs;
using Util;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// M1–M7: the mobile cloud platform (stand-in on 9200) and the CarParkEntrance image service (stand-in on 9210).
    /// </summary>
    [Collection("Program")]
    public class MobilePlatformTests
    {
        private const string ParkId = "1";

        private static T Wait<T>(Func<T> get, int ms = 8000) where T : class
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            T v;
            while ((v = get()) == null && DateTime.Now < end) Thread.Sleep(50);
            return v;
        }

        private static bool WaitTrue(Func<bool> cond, int ms = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond() && DateTime.Now < end) Thread.Sleep(50);
            return cond();
        }

        private static MobileRecord Entry(string recordId)
        {
            MobileRecord r;
            return MobilePlatformServer.Entries.TryGetValue(ParkId + "/" + recordId, out r) ? r : null;
        }

        private static MobileRecord Exit(string recordId)
        {
            MobileRecord r;
            return MobilePlatformServer.Exits.TryGetValue(ParkId + "/" + recordId, out r) ? r : null;
        }

        private static void LoggedIn()
        {
            Assert.True(MobilePlatformServer.WaitLoggedIn(15000) && WaitTrue(() => !string.IsNullOrEmpty(Send_MobileServerMessage.LoginKey)));
        }

        /// <summary>The platform stand-in goes down (the program sees its link close) and comes back.</summary>
        private static void PlatformDown()
        {
            MobilePlatformServer.Stop();
            Assert.True(WaitTrue(() => Send_MobileServerMessage.SendSocket == null));
        }

        private static object Scalar(string sql)
        {
            DataTable t = ProgramFixture.Rows(sql);
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        // M1
        [Fact]
        public void LogsInAndAnswersKeepAlive()
        {
            LoggedIn();
            MobileLogin login = MobilePlatformServer.Logins.Last(l => l.Accepted);
            Assert.Equal(new[] { "obvitix", "obvitix", "OBVITIX01" }, new[] { login.LoginName, login.Password, login.MachineCode });

            JObject answer = MobilePlatformServer.PushKeepAlive();
            Assert.Equal(ParkId, (string)answer["parkId"]);
            Assert.True(MobilePlatformServer.Keys.ContainsKey((string)answer["key"]));
        }

        // M1: a header of five fields (no serial) is dropped; the link stays up
        [Fact]
        public void ShortHeaderKeepsLink()
        {
            LoggedIn();
            int logins = MobilePlatformServer.Logins.Count;
            Assert.True(MobilePlatformServer.SendRaw("reformer-park&KeepAlive&request&content-type:application/json&content-length:2\r\n\r\n{}"));
            Thread.Sleep(300);
            Assert.NotNull(MobilePlatformServer.PushKeepAlive());
            Assert.Equal(logins, MobilePlatformServer.Logins.Count);
        }

        // M2 (and ProcessChargeInfoSuccess → central service request 14)
        [Fact]
        public void PushedPaymentWritesChargeRow()
        {
            LoggedIn();
            string plate = "I7PAY01";
            DateTime inTime = new DateTime(2026, 3, 1, 8, 0, 0), payTime = new DateTime(2026, 3, 1, 10, 30, 0);
            ProgramFixture.Sql("insert into tc_usercrdtm_in(CarCode,Crdtm,ChargeRuleID) values ('" + plate + "','2026-03-01 08:00:00',0)");

            JObject answer = MobilePlatformServer.PushPayment(plate, 1250, 2000, payTime, inTime);
            Assert.Equal("0", (string)answer["result"]);

            DataTable rows = ProgramFixture.Rows("select RealChargeAmount,ReceivableAmount,ReductionAmount,ReductionName,ChargeType,InTime,LastOutTime from tc_chargerecordinfo where CarCode='" + plate + "'");
            Assert.Equal(1, rows.Rows.Count);
            DataRow r = rows.Rows[0];
            Assert.Equal(new object[] { 12.50m, 20.00m, 7.50m, "手机app减免", 4, inTime, payTime },
                new object[] { r["RealChargeAmount"], r["ReceivableAmount"], r["ReductionAmount"], r["ReductionName"], Convert.ToInt32(r["ChargeType"]), r["InTime"], r["LastOutTime"] });

            Assert.True(WaitTrue(() => CentralService.Requests.Any(q => q.Order == CentralService.Req_ChargeInfoSuccess
                && q.Body == plate + "&2026-03-01 08:00:00&2026-03-01 10:30:00")));
        }

        // M3
        [Fact]
        public void PushedRecognitionChangesPlate()
        {
            LoggedIn();
            string oldPlate = "I7OLD01", newPlate = "I7NEW01";
            ProgramFixture.Sql("insert into tc_usercrdtm(CarCode,Crdtm,IsOut) values ('" + oldPlate + "','2026-03-02 09:00:00',0)");
            int id = Convert.ToInt32(Scalar("select RecordID from tc_usercrdtm where CarCode='" + oldPlate + "'"));
            ProgramFixture.Sql("insert into tc_usercrdtm_in(CarCode,Crdtm) values ('" + oldPlate + "','2026-03-02 09:00:00')");
            ProgramFixture.Sql("insert into tc_usercrdtm_in(CarCode,Crdtm) values ('" + newPlate + "','2026-03-01 07:00:00')");
            ProgramFixture.Sql("insert into tc_userinfo(CarCode,ChargeRuleID) values ('" + newPlate + "',3)");

            JObject answer = MobilePlatformServer.PushRecognition(id.ToString(), newPlate);
            Assert.Equal("0", (string)answer["result"]);

            Assert.Equal(newPlate, Scalar("select CarCode from tc_usercrdtm where RecordID=" + id));
            DataTable inRows = ProgramFixture.Rows("select Crdtm,ChargeRuleID from tc_usercrdtm_in where CarCode='" + newPlate + "'");
            Assert.Equal(1, inRows.Rows.Count);
            Assert.Equal(new DateTime(2026, 3, 2, 9, 0, 0), inRows.Rows[0]["Crdtm"]);
            Assert.Equal(3, Convert.ToInt32(inRows.Rows[0]["ChargeRuleID"]));
            // the older entry of the new plate is archived
            Assert.NotNull(Scalar("select RecordID from tc_alarminrecord where CarCode='" + newPlate + "' and Crdtm='2026-03-01 07:00:00'"));
        }

        // M4
        [Fact]
        public void DevicePayNoticeReachesPM15As0x80()
        {
            LoggedIn();
            using (TcpClient pm15 = new TcpClient("127.0.0.1", 9015))
            {
                NetworkStream s = pm15.GetStream();
                s.ReadTimeout = 8000;
                // any frame registers the kiosk: "PM15", id 7005 (0x1B5D), length 11, command 0x7E, CRC
                byte[] frame = { 0x50, 0x4D, 0x31, 0x35, 0x1B, 0x5D, 0x00, 0x0B, 0x7E, 0, 0 };
                int crc = StringToByte.GetCRC16(frame, 9);
                frame[9] = (byte)(crc >> 8); frame[10] = (byte)crc;
                s.Write(frame, 0, frame.Length);
                Assert.True(WaitTrue(() => Receive_PM15ClientMessage.ClientSockets.ContainsKey("7005")));

                JObject answer = MobilePlatformServer.PushDevicePayNotice("7005", "1", 12.50m, "1", "T7I400", "12345678");
                Assert.Equal("0", (string)answer["result"]);

                byte[] got = new byte[89];
                int n = 0;
                while (n < got.Length) { int k = s.Read(got, n, got.Length - n); Assert.True(k > 0); n += k; }
                Assert.Equal(new byte[] { 0x50, 0x4D, 0x31, 0x35, 0x1B, 0x5D, 0x00, 0x59, 0x80, 0x01 }, got.Take(10));
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0x12, 0x34, 0x56, 0x78 }, got.Skip(10).Take(8));
                Assert.Equal("T7I400", System.Text.Encoding.ASCII.GetString(got, 18, 64).TrimEnd('\0'));
                Assert.Equal(new byte[] { 0, 0, 0x04, 0xE2, 0x01 }, got.Skip(82).Take(5));
                crc = StringToByte.GetCRC16(got, 87);
                Assert.Equal(new[] { (byte)(crc >> 8), (byte)crc }, got.Skip(87));
            }
        }

        // M5: entry and exit reach the platform, each frame with its own serial number
        [Fact]
        public void EntryAndExitReachPlatform()
        {
            LoggedIn();
            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7501, "I7IN501", "2026-03-03 08:01:02", "\\Photos\\20260303080102_7501.jpg"));
            MobileRecord e = Wait(() => Entry("7501"));
            Assert.NotNull(e);
            Assert.Equal(new[] { "I7IN501", "2026-03-03 08:01:02", "20260303080102_7501.jpg" }, new[] { e.LicensePlateNumber, e.InOutTime, e.ImgName });

            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("1", 7501, "I7IN501", "2026-03-03 09:01:02", ""));
            MobileRecord x = Wait(() => Exit("7501"));
            Assert.NotNull(x);
            Assert.Equal(new[] { "I7IN501", "2026-03-03 09:01:02", "" }, new[] { x.LicensePlateNumber, x.InOutTime, x.ImgName });

            int[] serials = MobilePlatformServer.Frames.Where(f => f.Incoming && f.Type == "request" && f.Body != null && (string)f.Body["record_id"] == "7501")
                .Select(f => f.Serial).ToArray();
            Assert.Equal(2, serials.Distinct().Count());
        }

        // M5: queued while the platform is down, resent when it is back (one pass of the retry loop)
        [Fact]
        public void RecordQueuedWhilePlatformDownIsResent()
        {
            LoggedIn();
            PlatformDown();
            try
            {
                Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7502, "I7Q502", "2026-03-04 08:00:00", "\\Photos\\q7502.jpg"));
                Assert.True(WaitTrue(() => Scalar("select count(*) from tc_notuploadinoutrecords where InOutRecordID=7502 and `InOut`=0 and ParkingID='1' and licensePlateNumber='I7Q502' and InOutTime='2026-03-04 08:00:00'").ToString() == "1"));
            }
            finally
            {
                MobilePlatformServer.Start();
            }
            Assert.True(Send_MobileServerMessage.StartSocketConnect());
            Send_MobileServerMessage.UplaodAgainParkingRecords();

            MobileRecord e = Entry("7502");
            Assert.NotNull(e);
            Assert.Equal(new[] { "I7Q502", "2026-03-04 08:00:00", "q7502.jpg" }, new[] { e.LicensePlateNumber, e.InOutTime, e.ImgName });
            Assert.Equal("0", Scalar("select count(*) from tc_notuploadinoutrecords where InOutRecordID=7502").ToString());
        }

        // M6
        [Fact]
        public void EditPlateFreeSpacesPreOrderAndClear()
        {
            LoggedIn();
            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7601, "I7E601", "2026-03-05 08:00:00", "\\Photos\\e7601.jpg"));
            Assert.NotNull(Wait(() => Entry("7601")));

            Assert.True(Send_MobileServerMessage.EditServerCarCode(new EditServerCarCode { record_id = "7601", inTime = "2026-03-05 08:00:00", licensePlateNumber = "I7E602" }));
            Assert.Equal("I7E602", Entry("7601").LicensePlateNumber);

            Assert.True(Send_MobileServerMessage.SetParkingNumber(new ParkingNumberInfo { emptyNum = 37 }));
            Assert.Equal(37, MobilePlatformServer.EmptyParkingNum[ParkId]);

            string content = "", tradeNo = "";
            Send_MobileServerMessage.GetPayCodeInfo("7006", "1", 12.50m, "12345678", ref content, ref tradeNo);
            MobilePreOrder order = MobilePlatformServer.PreOrders[tradeNo];
            Assert.Equal(new[] { order.ContentQrCode, "7006", "12345678" }, new[] { content, order.DeviceId, order.DevicePaySerialNumber });
            Assert.Equal(12.50m, order.Cost);

            Assert.True(Send_MobileServerMessage.ClearServerRecords());
            Assert.Null(Entry("7601"));
        }

        // M7: an entry image reaches the SOAP service
        [Fact]
        public void EntryImageReachesService()
        {
            byte[] jpg = { 0xFF, 0xD8, 0xFF, 0xE0, 7, 7, 0x01, 0xFF, 0xD9 };
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Photos"));
            File.WriteAllBytes(Path.Combine(Application.StartupPath, "Photos", "i7_7701.jpg"), jpg);

            UpLoadInOutInfoToMobileService.UpLoadInOutImages("0", "\\Photos\\i7_7701.jpg", 7701);
            CarParkEntranceImage img = Wait(() => CarParkEntranceServer.Images.FirstOrDefault(i => i.Id == 7701));
            Assert.NotNull(img);
            Assert.Equal(new object[] { "i7_7701.jpg", "entrance", jpg }, new object[] { img.FileName, img.InOut, img.Bytes });
        }

        // M7: queued while the service is down, resent when it is back (one pass of the retry loop)
        [Fact]
        public void ImageQueuedWhileServiceDownIsResent()
        {
            byte[] jpg = { 0xFF, 0xD8, 7, 7, 0x02, 0xFF, 0xD9 };
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Photos"));
            File.WriteAllBytes(Path.Combine(Application.StartupPath, "Photos", "i7_7702.jpg"), jpg);

            CarParkEntranceServer.Stop();
            try
            {
                UpLoadInOutInfoToMobileService.UpLoadInOutImages("0", "\\Photos\\i7_7702.jpg", 7702);
                Assert.True(WaitTrue(() => Scalar("select count(*) from tc_notuploadimagerecords where InOutRecordID=7702 and `InOut`=0 and ImgName='\\\\Photos\\\\i7_7702.jpg'").ToString() == "1"));
            }
            finally
            {
                CarParkEntranceServer.Start();
            }
            if (string.IsNullOrEmpty(UpLoadInOutInfoToMobileService.LoginKeyWebservice))
                UpLoadInOutInfoToMobileService.StartCarParkingEntrance();
            UpLoadInOutInfoToMobileService.UploadAgainParkingImage();

            CarParkEntranceImage img = CarParkEntranceServer.Images.FirstOrDefault(i => i.Id == 7702);
            Assert.NotNull(img);
            Assert.Equal(jpg, img.Bytes);
            Assert.Equal("0", Scalar("select count(*) from tc_notuploadimagerecords where InOutRecordID=7702").ToString());
            Assert.False(UpLoadInOutInfoToMobileService.UploadingAgainImage);
        }
    }
}
