/*
 * Tests the upload client for the mobile platform and the entrance-image service against
 * in-process servers that keep logins, frames, records and images in static collections. Most
 * tests first wait for the client to be logged in. They then either push a request from the server
 * side and check the database rows it produces, or call the client and check what the server
 * stored. The outage tests stop a server, check that the record is queued in a tc_notupload table,
 * restart the server, and reconnect. They then run one resend pass directly and expect the queue
 * row to be gone. Servers are restarted in finally blocks because later tests in the shared
 * collection need them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using ObviTix.Stubs;
using Xunit;
using static ObviTix.Tests.PM15Wire;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// M1–M7: the mobile cloud platform (stand-in on 9200) and the CarParkEntrance image service (stand-in on 9210).
    /// </summary>
    [Collection("Program")]
    public class MobilePlatformTests
    {
        /// <summary>
        /// The servers key records as "parkId/recordId", so this ID is part of every lookup.
        /// </summary>
        private const string ParkId = "1";

        private static MobileRecord Entry(string recordId)
        {
            // Returns null when the server holds no record under that key, which the clear test
            // relies on.
            return MobilePlatformServer.Entries.TryGetValue(ParkId + "/" + recordId, out MobileRecord r) ? r : null;
        }

        private static void LoggedIn()
        {
            // The server must have accepted a login, and the client must have stored its LoginKey;
            // either alone is not enough to send.
            Assert.True(MobilePlatformServer.WaitLoggedIn(15000) && WaitFor(() => !string.IsNullOrEmpty(Send_MobileServerMessage.LoginKey), 8000));
        }

        private static object Scalar(string sql)
        {
            // Gives the first cell of the first row, or null for an empty result.
            var t = Rows(sql);
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        [Fact]
        public void M1_LogsInAndAnswersKeepAlive()
        {
            LoggedIn();
            // Last is used because each reconnect in other tests adds another login entry.
            MobileLogin login = MobilePlatformServer.Logins.Last(l => l.Accepted);
            Assert.Equal(new[] { "obvitix", "obvitix", "OBVITIX01" }, new[] { login.LoginName, login.Password, login.MachineCode });

            // The keep-alive answer must carry this park's ID and a key the server itself issued.
            JObject answer = MobilePlatformServer.PushKeepAlive();
            Assert.Equal(ParkId, (string)answer["parkId"]);
            Assert.True(MobilePlatformServer.Keys.ContainsKey((string)answer["key"]));
        }

        /// <summary>A header of five fields (no serial) is dropped; the link stays up.</summary>
        [Fact]
        public void M1_ShortHeader_KeepsLink()
        {
            LoggedIn();
            int logins = MobilePlatformServer.Logins.Count;
            // The header has five &-separated fields and no serial number.
            Assert.True(MobilePlatformServer.SendRaw("reformer-park&KeepAlive&request&content-type:application/json&content-length:2\r\n\r\n{}"));
            // Gives the client time to read and drop the bad frame before the link is checked.
            Thread.Sleep(300);
            Assert.NotNull(MobilePlatformServer.PushKeepAlive());
            // An unchanged login count shows the client kept the connection instead of
            // reconnecting.
            Assert.Equal(logins, MobilePlatformServer.Logins.Count);
        }

        /// <summary>Books only what is still due after an earlier charge of the stay; also ProcessChargeInfoSuccess → central service request 14, and the notice to the monitoring client.</summary>
        [Fact]
        public void M2_PushedPayment_WritesChargeRow()
        {
            LoggedIn();
            string plate = "I7PAY01";
            DateTime inTime = new DateTime(2026, 3, 1, 8, 0, 0), payTime = new DateTime(2026, 3, 1, 10, 30, 0);
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm,ChargeRuleID) values ('" + plate + "','2026-03-01 08:00:00',0)");
            // An earlier charge of 5 with a reduction of 2 and ChargeType 2 already exists for
            // this stay.
            Sql("insert into tc_chargerecordinfo(CarCode,InTime,ChargeDate,RealChargeAmount,ReductionAmount,ChargeType) values ('" + plate + "','2026-03-01 08:00:00','2026-03-01 09:00:00',5,2,2)");

            // The amount 1300 is booked as 13.00.
            JObject answer = MobilePlatformServer.PushPayment(plate, 1300, 2000, payTime, inTime);
            // A result of "0" in the answer means the push was accepted.
            Assert.Equal("0", (string)answer["result"]);

            // Only the ChargeType 4 row written for the pushed payment is selected; the earlier
            // row is left out.
            var rows = Rows("select RealChargeAmount,ReceivableAmount,ReductionAmount,ReductionName,ChargeType,InTime,LastOutTime from tc_chargerecordinfo where ChargeType=4 and CarCode='" + plate + "'");
            Assert.Equal(1, rows.Rows.Count);
            var r = rows.Rows[0];
            // The payment time becomes LastOutTime, and the reduction is 0 under the name shown.
            Assert.Equal(new object[] { 13.00m, 13.00m, 0.00m, "手机app减免", 4, inTime, payTime },
                new object[] { r["RealChargeAmount"], r["ReceivableAmount"], r["ReductionAmount"], r["ReductionName"], Convert.ToInt32(r["ChargeType"]), r["InTime"], r["LastOutTime"] });

            // The notice is plate&entry time&payment time, with both times in yyyy-MM-dd HH:mm:ss.
            string notice = plate + "&2026-03-01 08:00:00&2026-03-01 10:30:00";
            Assert.True(WaitFor(() => CentralService.Requests.Any(q => q.Order == CentralService.Req_ChargeInfoSuccess && q.Body == notice)));
            Assert.True(WaitFor(() => MonitorClientServer.Frames.Any(f => f.Order == (byte)RALNONO_Parking.Commons.Order.ProcessChargeInfoSuccess && f.Content == notice)));
        }

        [Fact]
        public void M3_PushedRecognition_ChangesPlate()
        {
            LoggedIn();
            string oldPlate = "I7OLD01", newPlate = "I7NEW01";
            // The old plate's entry gets a RecordID, which the recognition push refers to.
            Sql("insert into tc_usercrdtm(CarCode,Crdtm,IsOut) values ('" + oldPlate + "','2026-03-02 09:00:00',0)");
            int id = Convert.ToInt32(Scalar("select RecordID from tc_usercrdtm where CarCode='" + oldPlate + "'"));
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm) values ('" + oldPlate + "','2026-03-02 09:00:00')");
            // The new plate already has an older entry of its own, and a user row with rule 3.
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm) values ('" + newPlate + "','2026-03-01 07:00:00')");
            Sql("insert into tc_userinfo(CarCode,ChargeRuleID) values ('" + newPlate + "',3)");

            JObject answer = MobilePlatformServer.PushRecognition(id.ToString(), newPlate);
            Assert.Equal("0", (string)answer["result"]);

            // The entry record keeps its RecordID and only its plate changes.
            Assert.Equal(newPlate, Scalar("select CarCode from tc_usercrdtm where RecordID=" + id));
            var inRows = Rows("select Crdtm,ChargeRuleID from tc_usercrdtm_in where CarCode='" + newPlate + "'");
            // Only one entry row is left for the new plate. It carries the old plate's entry time
            // and rule 3 from tc_userinfo.
            Assert.Equal(1, inRows.Rows.Count);
            Assert.Equal(new DateTime(2026, 3, 2, 9, 0, 0), inRows.Rows[0]["Crdtm"]);
            Assert.Equal(3, Convert.ToInt32(inRows.Rows[0]["ChargeRuleID"]));
            // the older entry of the new plate is archived
            Assert.NotNull(Scalar("select RecordID from tc_alarminrecord where CarCode='" + newPlate + "' and Crdtm='2026-03-01 07:00:00'"));
        }

        [Fact]
        public void M4_DevicePayNotice_ReachesPM15As0x80()
        {
            LoggedIn();
            using (TcpClient pm15 = Connect())
            {
                Send(pm15, 7005, 0x7E, new byte[0]);                                  // any frame registers the kiosk
                // The notice can only be delivered after the kiosk appears under its device ID
                // "7005".
                Assert.True(WaitFor(() => Receive_PM15ClientMessage.ClientSockets.ContainsKey("7005"), 8000));

                JObject answer = MobilePlatformServer.PushDevicePayNotice("7005", "1", 12.50m, "1", "T7I400", "12345678");
                Assert.Equal("0", (string)answer["result"]);

                // Offsets count from the start of the frame.
                byte[] got = ReadFrame(pm15);
                // The payment command 0x80 is followed by the serial "12345678" as the four BCD
                // bytes 12 34 56 78.
                Assert.Equal(new byte[] { 0x1B, 0x5D, 0x00, 0x59, 0x80, 0x01, 0, 0, 0, 0, 0x12, 0x34, 0x56, 0x78 }, got.Skip(4).Take(14));
                // The 64-byte text field is null-padded, so trailing zeros are trimmed before
                // comparing.
                Assert.Equal("T7I400", Encoding.ASCII.GetString(got, 18, 64).TrimEnd('\0'));
                // 0x04E2 is 1250 fen, the 12.50 that was pushed.
                Assert.Equal(new byte[] { 0, 0, 0x04, 0xE2, 0x01 }, got.Skip(82).Take(5));
            }
        }

        /// <summary>Entry and exit reach the platform, each frame with its own serial number.</summary>
        [Fact]
        public void M5_EntryAndExit_ReachPlatform()
        {
            LoggedIn();
            // "0" marks an entry; the image path reaches the platform as the file name only.
            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7501, "I7IN501", "2026-03-03 08:01:02", "\\Photos\\20260303080102_7501.jpg"));
            Assert.True(WaitFor(() => Entry("7501") != null, 8000));
            MobileRecord e = Entry("7501");
            Assert.Equal(new[] { "I7IN501", "2026-03-03 08:01:02", "20260303080102_7501.jpg" }, new[] { e.LicensePlateNumber, e.InOutTime, e.ImgName });

            // "1" marks an exit, here sent without an image.
            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("1", 7501, "I7IN501", "2026-03-03 09:01:02", ""));
            Assert.True(WaitFor(() => MobilePlatformServer.Exits.ContainsKey(ParkId + "/7501"), 8000));
            MobileRecord x = MobilePlatformServer.Exits[ParkId + "/7501"];
            Assert.Equal(new[] { "I7IN501", "2026-03-03 09:01:02", "" }, new[] { x.LicensePlateNumber, x.InOutTime, x.ImgName });

            // Both the entry and the exit request for record 7501 are collected from the frames
            // the server received.
            int[] serials = MobilePlatformServer.Frames.Where(f => f.Incoming && f.Type == "request" && f.Body != null && (string)f.Body["record_id"] == "7501")
                .Select(f => f.Serial).ToArray();
            // Two distinct values mean each frame got its own serial number.
            Assert.Equal(2, serials.Distinct().Count());
        }

        /// <summary>Queued while the platform is down, resent when it is back (one pass of the retry loop).</summary>
        [Fact]
        public void M5_RecordQueuedWhilePlatformDown_IsResent()
        {
            LoggedIn();
            MobilePlatformServer.Stop();
            try
            {
                // The client clears SendSocket once it notices the link is down; the upload below
                // relies on that state.
                Assert.True(WaitFor(() => Send_MobileServerMessage.SendSocket == null, 8000));
                // The upload still returns true while the platform is down.
                Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7502, "I7Q502", "2026-03-04 08:00:00", "\\Photos\\q7502.jpg"));
                // The record is queued with all its fields, which the resend pass needs.
                Assert.True(WaitFor(() => Scalar("select count(*) from tc_notuploadinoutrecords where InOutRecordID=7502 and `InOut`=0 and ParkingID='1' and licensePlateNumber='I7Q502' and InOutTime='2026-03-04 08:00:00'").ToString() == "1", 8000));
            }
            finally
            {
                // Restarted in finally so later tests always find the platform running.
                MobilePlatformServer.Start();
            }
            // Reconnects explicitly instead of waiting for the client's own reconnect.
            Assert.True(Send_MobileServerMessage.StartSocketConnect());
            // Runs one resend pass in this thread, so its results can be checked right after it
            // returns.
            Send_MobileServerMessage.UplaodAgainParkingRecords();

            MobileRecord e = Entry("7502");
            Assert.NotNull(e);
            Assert.Equal(new[] { "I7Q502", "2026-03-04 08:00:00", "q7502.jpg" }, new[] { e.LicensePlateNumber, e.InOutTime, e.ImgName });
            // A record that was resent is removed from the queue.
            Assert.Equal("0", Scalar("select count(*) from tc_notuploadinoutrecords where InOutRecordID=7502").ToString());
        }

        [Fact]
        public void M6_EditPlate_FreeSpaces_PreOrder_Clear()
        {
            LoggedIn();
            Assert.True(UpLoadInOutInfoToMobileService.UpLoadInOutRecords("0", 7601, "I7E601", "2026-03-05 08:00:00", "\\Photos\\e7601.jpg"));
            Assert.True(WaitFor(() => Entry("7601") != null, 8000));

            // The edit must change the plate of the record the server already holds.
            Assert.True(Send_MobileServerMessage.EditServerCarCode(new EditServerCarCode { record_id = "7601", inTime = "2026-03-05 08:00:00", licensePlateNumber = "I7E602" }));
            Assert.Equal("I7E602", Entry("7601").LicensePlateNumber);

            // The server keeps the free-space count per park.
            Assert.True(Send_MobileServerMessage.SetParkingNumber(new ParkingNumberInfo { emptyNum = 37 }));
            Assert.Equal(37, MobilePlatformServer.EmptyParkingNum[ParkId]);

            string content = "", tradeNo = "";
            // The QR content and trade number are returned by ref; the server stores the pre-order
            // under that trade number.
            Send_MobileServerMessage.GetPayCodeInfo("7006", "1", 12.50m, "12345678", ref content, ref tradeNo);
            MobilePreOrder order = MobilePlatformServer.PreOrders[tradeNo];
            Assert.Equal(new[] { order.ContentQrCode, "7006", "12345678" }, new[] { content, order.DeviceId, order.DevicePaySerialNumber });
            Assert.Equal(12.50m, order.Cost);

            // Clearing removes every record the platform holds for this park.
            Assert.True(Send_MobileServerMessage.ClearServerRecords());
            Assert.Null(Entry("7601"));

            // no reply while the platform is down is no success
            MobilePlatformServer.Stop();
            try
            {
                Assert.True(WaitFor(() => Send_MobileServerMessage.SendSocket == null, 8000));
                // With no reply from the platform, clearing returns false.
                Assert.False(Send_MobileServerMessage.ClearServerRecords());
            }
            finally
            {
                MobilePlatformServer.Start();
            }
            // Leaves the client connected for later tests.
            Assert.True(Send_MobileServerMessage.StartSocketConnect());
        }

        [Fact]
        public void M7_EntryImage_ReachesService()
        {
            // The bytes start with the JPEG FF D8 marker and end with FF D9; only the bytes are
            // compared.
            byte[] jpg = { 0xFF, 0xD8, 0xFF, 0xE0, 7, 7, 0x01, 0xFF, 0xD9 };
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Photos"));
            File.WriteAllBytes(Path.Combine(Application.StartupPath, "Photos", "i7_7701.jpg"), jpg);

            // The image path is relative to the startup path. "0" is sent to the service as
            // "entrance".
            UpLoadInOutInfoToMobileService.UpLoadInOutImages("0", "\\Photos\\i7_7701.jpg", 7701);
            Assert.True(WaitFor(() => CarParkEntranceServer.Images.Any(i => i.Id == 7701), 8000));
            CarParkEntranceImage img = CarParkEntranceServer.Images.First(i => i.Id == 7701);
            Assert.Equal(new object[] { "i7_7701.jpg", "entrance", jpg }, new object[] { img.FileName, img.InOut, img.Bytes });
        }

        /// <summary>Queued while the service is down, resent when it is back (one pass of the retry loop).</summary>
        [Fact]
        public void M7_ImageQueuedWhileServiceDown_IsResent()
        {
            byte[] jpg = { 0xFF, 0xD8, 7, 7, 0x02, 0xFF, 0xD9 };
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Photos"));
            File.WriteAllBytes(Path.Combine(Application.StartupPath, "Photos", "i7_7702.jpg"), jpg);

            // The service is stopped before the upload so the image has to be queued.
            CarParkEntranceServer.Stop();
            try
            {
                UpLoadInOutInfoToMobileService.UpLoadInOutImages("0", "\\Photos\\i7_7702.jpg", 7702);
                // The doubled backslashes in the SQL literal are escapes for the single
                // backslashes of the stored path.
                Assert.True(WaitFor(() => Scalar("select count(*) from tc_notuploadimagerecords where InOutRecordID=7702 and `InOut`=0 and ImgName='\\\\Photos\\\\i7_7702.jpg'").ToString() == "1", 8000));
            }
            finally
            {
                CarParkEntranceServer.Start();
            }
            // Logs in to the image service only if no key is held yet, since the resend needs one.
            if (string.IsNullOrEmpty(UpLoadInOutInfoToMobileService.LoginKeyWebservice))
                UpLoadInOutInfoToMobileService.StartCarParkingEntrance();
            // Runs one resend pass in this thread.
            UpLoadInOutInfoToMobileService.UploadAgainParkingImage();

            CarParkEntranceImage img = CarParkEntranceServer.Images.FirstOrDefault(i => i.Id == 7702);
            Assert.NotNull(img);
            Assert.Equal(jpg, img.Bytes);
            Assert.Equal("0", Scalar("select count(*) from tc_notuploadimagerecords where InOutRecordID=7702").ToString());
            // The flag is cleared once the pass ends, so a later pass is not blocked by it.
            Assert.False(UpLoadInOutInfoToMobileService.UploadingAgainImage);

            // a pass that fails (the service's host name does not resolve) does not end the retry loop
            string ip = RALNONO_Parking.Commons.ConfigInfo.UpLoadImageWebServiceIP;
            // Hosts under .invalid never resolve, so every pass of the loop fails.
            RALNONO_Parking.Commons.ConfigInfo.UpLoadImageWebServiceIP = "nohost.invalid";
            Thread loop = new Thread(() => UpLoadInOutInfoToMobileService.TimingUpLoadParkingImageRecords(0)) { IsBackground = true };
            try
            {
                loop.Start();
                // The loop must still be running after a second, which shows a failed pass does
                // not end it.
                Assert.False(WaitFor(() => !loop.IsAlive, 1000));
            }
            finally
            {
                // The loop never ends by itself, so it is aborted. The host name is then restored
                // for later tests.
                loop.Abort();
                loop.Join(5000);
                RALNONO_Parking.Commons.ConfigInfo.UpLoadImageWebServiceIP = ip;
            }
        }
    }
}
