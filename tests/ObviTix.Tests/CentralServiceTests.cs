/*
 * Drives the program's client and listener code against a test-side central service, a ticket-box
 * endpoint and a third-party server. Outgoing calls are checked by searching
 * CentralService.Requests for the order byte and part of the body. Pushes are checked by the
 * replies CentralService.Push returns and by the handlers they reach. Gate openings are checked by
 * the commands the camera class records. Every key, plate and station number carries Id, a
 * time-of-day stamp, so a test finds its own records among those other tests and runs leave in the
 * shared lists and database. Tests that swap static handlers or flags restore them in finally
 * blocks, because the Program collection shares that state.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ObviTix.Stubs;
using Parking_UploadDataToYouCaiService;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.CommonData;
using RALNONO_Parking.Commons.VideoRecognition;
using RALNONO_SocketManage;
using Util;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// C1–C5, O1: requests to the central service, its pushes, ticket boxes, remote gate, no-plate sign-in, HTTP replay.
    /// </summary>
    [Collection("Program")]
    public class CentralServiceTests
    {
        /// <summary>
        /// HHmmssfff gives nine digits, such as 153012345. Substring(5) keeps the last four (2345)
        /// for plates like 沪C12345, and Substring(6) keeps the milliseconds (345) for station
        /// numbers like 9345.
        /// </summary>
        private static readonly string Id = DateTime.Now.ToString("HHmmssfff");

        /// <summary>
        /// Raising the pool minimum lets several push connections be served at once, instead of
        /// waiting for the pool to add threads.
        /// </summary>
        static CentralServiceTests()
        {
            // the push listener serves each connection on a pool thread
            ThreadPool.SetMinThreads(16, 16);
        }

        /// <summary>
        /// Returns the latest recorded non-ticket-box request with that order byte whose body
        /// contains the given part, or null, which the callers' NotNull checks catch.
        /// </summary>
        private static CentralService.Request Received(byte order, string bodyPart)
        {
            return CentralService.Requests.LastOrDefault(r => !r.IsTicketBox && r.Order == order && r.Body != null && r.Body.Contains(bodyPart));
        }

        [Fact]
        public void C1_RecordAndDataRequests_ReachTheServiceAndAnswersParse()
        {
            var send = new Send_ServiceMessage();
            string car = "沪C1" + Id.Substring(5);
            Assert.True(send.SendServerCarCode(new EditServerCarCode { parkId = "P1", record_id = "0", inTime = "2024-01-02 03:04:05", licensePlateNumber = car, key = "k" }));
            send.UploadInOutRecordsToService("in-" + Id);
            send.UploadInOutImageToService("img-" + Id);
            // The service's answer must carry a cleared count of exactly 1.
            Assert.True(send.ClearServerData(out int cleared) && cleared == 1);
            Assert.True(send.SetParkingNumber(new ParkingNumberInfo { parkId = "P" + Id, key = "k", emptyNum = 12 }));
            Assert.True(send.PM15_OrderInfo(new OrderInfo { stationNo = "S" + Id, startTime = "a", endTime = "b", maxPrice = 5 }));
            send.SendChargeInfoSuccessInfo(car, new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 1, 2, 4, 0, 0));
            Assert.True(send.SendCarOutBillToServer(new CarChargeData()));
            var gate = new OperateGateData { ChannelID = 77, Reason = "r" + Id };
            Assert.True(send.SendOperateGateToServer(ref gate));
            // The gate data goes by ref, and its Reason must come back unchanged from the reply.
            Assert.Equal("r" + Id, gate.Reason);
            Assert.True(send.SendReTriggerCarCodeToServer(new ReTriggerCarCodeData()));
            send.UpdateTableCacle("tbl" + Id);
            send.UploadInOutRecordsToYouCaiService(new SendDataToYouCai());
            Assert.False(send.SendNonSecretPay(new NonSecretPay()));

            // Order numbers expected below: 6 plate, 4 records, 5 image, 8 free spaces, 11 order
            // info, 14 charge success, 17 gate, 100 cache, 101 YouCai.
            Assert.Contains("\"licensePlateNumber\":\"" + car + "\"", Received(6, car).Body);
            Assert.NotNull(Received(4, "in-" + Id));
            Assert.NotNull(Received(5, "img-" + Id));
            Assert.Contains("\"emptyNum\":12", Received(8, "P" + Id).Body);
            Assert.NotNull(Received(11, "S" + Id));
            // Order 14 carries plain text, not JSON: the plate, entry time and exit time joined
            // with '&' in yyyy-MM-dd HH:mm:ss.
            Assert.Equal(car + "&2024-01-02 03:04:05&2024-01-02 04:00:00", Received(14, car).Body);
            Assert.NotNull(Received(17, "r" + Id));
            Assert.NotNull(Received(100, "tbl" + Id));
            // This check does not use Id, so a 101 request from any earlier test also satisfies
            // it.
            Assert.Contains(CentralService.Requests, r => r.Order == 101);
            // the connection string comes from App.config; request 105 is not sent then
            Assert.True(send.GetConnectionStringByHeart());
        }

        [Fact]
        public void C1_QueriesAndPayments_AnswersParse_DongleRefused()
        {
            var send = new Send_ServiceMessage();
            Assert.True(send.GetCarParkInfoQRCode("park" + Id, out string qr));
            Assert.Equal("http://127.0.0.1/carpark?name=park" + Id, qr);
            // Coupons are served from CentralService.XBDiscounts by code; an unknown code gives
            // null together with the service's error text.
            CentralService.XBDiscounts["X" + Id] = "{\"discount_name\":\"满减" + Id + "\",\"discount_value\":300}";
            DiscountClass coupon = send.SendQueryXBDiscount("沪A1", DateTime.Now, "X" + Id, out string err);
            Assert.Equal(300, coupon.discount_value);
            Assert.Null(send.SendQueryXBDiscount("沪A1", DateTime.Now, "none" + Id, out err));
            Assert.Equal("优惠券不存在", err);
            Assert.Empty(send.SendQueryArrearsCar("沪A1", 1, 10));
            Assert.Equal("", send.GetVipInfo("card" + Id));
            Assert.False(send.SendYouCaiPayInfo("acct", "沪A1", DateTime.Now, DateTime.Now, "1", 100, out string payMsg));
            Assert.Equal("未支付", payMsg);
            Assert.False(send.SendYouCaiQureyPayInfo("acct", "沪A1", DateTime.Now, 1m, 1));

            // OnLinPay fails until the trade is marked paid. OnLinePayQuery reports 2 before
            // CentralService.MarkPaid and 1 after it.
            string tradeNo = send.GetTradeNo(DateTime.Now, 1, "01");
            Assert.StartsWith("T", tradeNo);
            Assert.False(send.OnLinPay(3, 1, 1m, "沪A1", "", DateTime.Now, tradeNo, "s" + Id, DateTime.Now, "01").IsSuccess);
            Assert.Equal(2, send.OnLinePayQuery(3, tradeNo, DateTime.Now).tradeResult);
            CentralService.MarkPaid(tradeNo);
            Assert.Equal(1, send.OnLinePayQuery(3, tradeNo, DateTime.Now).tradeResult);
            // a reply with an empty body: a result that is not paid
            Assert.False(send.OnLinPay(3, 1, 1m, "沪A1", "", DateTime.Now, "none" + Id, "s" + Id, DateTime.Now, "01").IsSuccess);
            Assert.NotEqual(1, send.OnLinePayQuery(3, "none" + Id, DateTime.Now).tradeResult);

            // licence: the service refuses each dongle call
            Assert.True(send.CheckDog(out int state, out int days, out int count, 1));
            // The dongle calls themselves return true; the refusal shows only as a state other
            // than 1 and zero days.
            Assert.NotEqual(1, state);
            Assert.Equal(0, days);
            Assert.True(send.Query_DogSerial(out string serial));
            // The serial is compared after trimming NUL characters, so any padding NULs do not
            // count.
            Assert.Equal("", serial.Trim('\0'));
            Assert.True(send.Register_Dog(out state, "code" + Id));
            Assert.NotEqual(1, state);
        }

        [Fact]
        public void C1_ReplyLongerThanOneRead_IsParsedWhole()
        {
            // a coupon of 70000 bytes arrives over more than one 64 KB Receive
            string name = new string('券', 23000) + Id;
            // 23000 copies of '券' take 69000 UTF-8 bytes (3 each), which is more than one
            // 65536-byte read.
            CentralService.XBDiscounts["L" + Id] = "{\"discount_name\":\"" + name + "\",\"discount_value\":7}";
            DiscountClass coupon = new Send_ServiceMessage().SendQueryXBDiscount("沪A1", DateTime.Now, "L" + Id, out string err);
            // Equality of the whole name shows the reply was put back together before parsing, not
            // cut at the first read.
            Assert.Equal(name, coupon.discount_name);
        }

        [Fact]
        public void C1_ImageUploadsAndDownloads()
        {
            string rel = "/i5/" + Id + ".jpg";
            string local = TerminalInformation.PhotoPath + rel;
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            // 5000 bytes cycling 0–255 through the byte cast, so any shift or truncation breaks
            // the comparison.
            byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(local, image);
            // The upload is keyed by the relative path, which is how CentralService.Images stores
            // it.
            new Send_ServiceMessage().UpLoad_Image(rel);
            Assert.Equal(image, CentralService.Images[rel]);

            // Deleting the local copy first ensures the bytes read back come from the download.
            File.Delete(local);
            Assert.True(new Send_ServiceMessage().DownLoad_Image(rel));
            Assert.Equal(image, File.ReadAllBytes(local));
        }

        [Fact]
        public void C2_EachPush_ReachesItsHandler_AndGetsItsReply()
        {
            var got = new ConcurrentQueue<string>();
            // The events are joined with += and left with -= in finally. The Process fields hold
            // single delegates, so they are assigned here and cleared to null later.
            Receive_ServerMessage.SendHeartbeatMessagedelegate beat = m => got.Enqueue("beat:" + m);
            Receive_ServerMessage.SendInOrOutdelegate inOut = (s, io, ch, ix) => got.Enqueue("inout:" + s + io + ch + ix);
            Receive_ServerMessage.SendHeartbeatMessagega += beat;
            Receive_ServerMessage.SendInOrOutEvent += inOut;
            Receive_ServerMessage.ProcessChargeInfoSuccess = (c, a, b) => got.Enqueue("paid:" + c + a.Hour + b.Hour);
            Receive_ServerMessage.ProcessCarChargeData = d => got.Enqueue("charge:" + (d != null));
            Receive_ServerMessage.ProcessCarIn = d => got.Enqueue("in:" + (d != null));
            Receive_ServerMessage.ProcessReTriggerCarCode = o => got.Enqueue("retrigger:" + o);
            Receive_ServerMessage.ProcessYouCaiPayAfterMessage = m => got.Enqueue("youcai:" + (m != null));
            Receive_ServerMessage.ProcessAlertSystemWarning = (t, m) => got.Enqueue("alert:" + t + m);
            Receive_ServerMessage.ProcessRemoteCard = () => got.Enqueue("card");
            try
            {
                // Every push except upSaleTable expects an empty reply; upSaleTable answers with
                // the single byte 40.
                Assert.Empty(CentralService.Push(CentralService.Push_SendHeartbeatMessage, "hb" + Id));
                // The handler gets the plate and the two times, so the expected "paid:沪P189" is
                // 沪P1 followed by hours 8 and 9.
                Assert.Empty(CentralService.Push(CentralService.Push_ProcessChargeInfoSuccess, "沪P1&2024-01-01 08:00:00&2024-01-01 09:00:00"));
                Assert.Empty(CentralService.Push(CentralService.Push_SendChargeInfo, "{}"));
                Assert.Empty(CentralService.Push(CentralService.Push_SendCarData, "{}"));
                // "S1&1&2&3" splits into the four handler arguments and comes back as
                // "inout:S1123".
                Assert.Empty(CentralService.Push(CentralService.Push_SendWhiteShowInOut, "S1&1&2&3"));
                Assert.Empty(CentralService.Push(CentralService.Push_ProcessReTriggerCarCode, "rt" + Id));
                Assert.Empty(CentralService.Push(CentralService.Push_ProcessYouCaiPayAfterMessage, "{}"));
                Assert.Empty(CentralService.Push(CentralService.Push_ProcessAlertSystemWarning, "T&M"));
                Assert.Empty(CentralService.Push(CentralService.Push_ProcessRemoteCard, "1&2&3"));
                Assert.Equal(new byte[] { 40 }, CentralService.Push(CentralService.Push_upSaleTable, "pb_station"));
                // licence: a refused check leaves the dongle not OK
                CentralService.Push(CentralService.Push_ProcessCheckDogOk, "1&5&7");
                Assert.True(ConfigInfo.days == 5 && ConfigInfo.count == 7 && !ConfigInfo.IsCheckDogOk);

                // The exact order requires each handler to have run before the next push is
                // answered.
                Assert.Equal(new[] { "beat:hb" + Id, "paid:沪P189", "charge:True", "in:True", "inout:S1123", "retrigger:rt" + Id, "youcai:True", "alert:TM", "card" }, got.ToArray());
            }
            finally
            {
                // Restoring the static handlers keeps later tests in the collection from feeding
                // this queue.
                Receive_ServerMessage.SendHeartbeatMessagega -= beat;
                Receive_ServerMessage.SendInOrOutEvent -= inOut;
                Receive_ServerMessage.ProcessChargeInfoSuccess = null;
                Receive_ServerMessage.ProcessCarChargeData = null;
                Receive_ServerMessage.ProcessCarIn = null;
                Receive_ServerMessage.ProcessReTriggerCarCode = null;
                Receive_ServerMessage.ProcessYouCaiPayAfterMessage = null;
                Receive_ServerMessage.ProcessAlertSystemWarning = null;
                Receive_ServerMessage.ProcessRemoteCard = null;
            }
        }

        [Fact]
        public void C2_OperateGatePush_OpensThroughRemoteOpenWay_AndRepliesStatus()
        {
            // The rows go straight into the database, and the camera cache is then refreshed so
            // the push lookup sees brand 3 for camera 9511.
            Sql("insert into tc_channel (ChannelID, CameraID) values (9511, 9511)");
            Sql("insert into tc_recognitioncamera (CameraID, CameraBrandType) values (9511, 3)");
            TableDataCache.UpdateTableCacle("tc_recognitioncamera");
            byte[] reply = CentralService.Push(CentralService.Push_OperateGate, "{\"ChannelID\":9511,\"OpenGateType\":1,\"OperatorID\":4,\"Reason\":\"push" + Id + "\"}");
            // [17][status 1][5-digit length][JSON]<OK_EOF>
            Assert.Equal(new byte[] { 17, 1 }, reply.Take(2).ToArray());
            Assert.EndsWith("\"Reason\":\"push" + Id + "\"}<OK_EOF>", Encoding.UTF8.GetString(reply));
            // The gate must reach a camera object of kind CameraE carrying the pushed ChannelID
            // and Reason.
            Assert.Contains(AbstractCamera.ReceivedCommands.ToArray(), c => c.ChannelID == 9511 && c.Reasons == "push" + Id && c.CameraKind == "CameraE");

            // a second command on the same connection is dispatched and answered on its own
            var replies = CentralService.PushOnOneConnection((CentralService.Push_upSaleTable, "pb_station"), (CentralService.Push_OperateGate, "{\"ChannelID\":9511,\"OpenGateType\":1,\"Reason\":\"again" + Id + "\"}"));
            // Replies come back in command order: the 40 byte for the table update first, then the
            // gate status message.
            Assert.Equal(new byte[] { 40 }, replies[0]);
            Assert.EndsWith("\"Reason\":\"again" + Id + "\"}<OK_EOF>", Encoding.UTF8.GetString(replies[1]));

            // a host other than the central service (ServiceIP) opens nothing
            Assert.Empty(CentralService.Push(CentralService.Push_OperateGate, "{\"ChannelID\":9511,\"OpenGateType\":1,\"Reason\":\"other" + Id + "\"}", from: "127.0.0.2"));
            // No camera command with that Reason was recorded, so the refused push reached no
            // camera.
            Assert.DoesNotContain(AbstractCamera.ReceivedCommands.ToArray(), c => c.Reasons == "other" + Id);
        }

        [Fact]
        public void C3_TicketBoxRequest_RoundTripsAsProtobuf()
        {
            // The recorded request is found by field 7 holding "L"+Id, and must be of type 34 for
            // station type E.
            MyResponse led = new Send_TicketBoxTcpService().TicketBoxLed_SendServiceRequest("E", "9" + Id.Substring(6), "0", "01006403EA60", "L" + Id, "02006403EA60", "");
            Assert.Equal("1", led.IsSuccess);
            CentralService.Request r = CentralService.Requests.Last(q => q.IsTicketBox && q.Field(7) == "L" + Id);
            Assert.Equal("34", r.StrType);
            Assert.Equal("E", r.StationType);

            // GService: this program is the ticket-box service and drives the box through the device SDK
            string calls = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tocs_calls.txt");
            // GService is set only around this call and reset in finally, so other tests keep the
            // path through the service.
            ModelInfo.GService = true;
            try
            {
                Assert.Equal(0, new Send_TicketBoxTcpService().TOCS_TB_OpenBarrier("B", "9" + Id.Substring(6), 2, "", "沪G1", 3, "", 1, DateTime.Now));
            }
            finally
            {
                ModelInfo.GService = false;
            }
            // Assert.Contains on the lines needs one line exactly equal to the call name, B, the
            // station number and 2, separated by tabs.
            Assert.Contains("TOCS_TB_OpenBarrier\tB\t9" + Id.Substring(6) + "\t2", File.ReadAllLines(calls));
        }

        [Fact]
        public void C4_OpenGate_ThroughTicketBox_ElseThroughCamera()
        {
            // Lane 9501 gets a ticket-box station of type E and lane 9502 gets none. Each lane
            // gets a recent trigger record, whose plate and image the open call picks up.
            Sql("insert into tc_channel (ChannelID, CameraID) values (9501, 9501), (9502, 9502)");
            Sql("insert into tc_recognitioncamera (CameraID, CameraBrandType) values (9501, 2), (9502, 1)");
            Sql("insert into pb_station (StationNo, StationType, ChannelID) values ('9501', 'E', 9501)");
            Sql("insert into tc_cartriggerrecords (ChannelID, CarCode, CarImage, TriggerDate) values (9501, '沪O" + Id.Substring(5) + "', 'a.jpg', now()), (9502, '沪Q" + Id.Substring(5) + "', 'b.jpg', now())");
            TableDataCache.UpdateTableCacle("pb_station");
            TableDataCache.UpdateTableCacle("tc_recognitioncamera");

            RALNONO_Parking.Model.tc_cartriggerrecords trigger = null;
            // With a ticket box on the lane, the opening goes out as a ticket-box request of type
            // 6 carrying the trigger plate in field 20.
            Assert.Equal(0, RemoteOpenWay.OpenGate(new RALNONO_Parking.Model.tc_channel { ChannelID = 9501, CameraID = 9501 }, OpenGateType.ExitGate, ref trigger, 8, "box"));
            CentralService.Request r = CentralService.Requests.Last(q => q.IsTicketBox && q.StationNo == "9501");
            Assert.Equal("6", r.StrType);
            Assert.Equal("沪O" + Id.Substring(5), r.Field(20));

            // no ticket box on the lane: the camera opens it
            Assert.Equal(0, RemoteOpenWay.OpenGate(new RALNONO_Parking.Model.tc_channel { ChannelID = 9502, CameraID = 9502 }, OpenGateType.EntryGate, ref trigger, 8, "cam"));
            // Camera brand 1 is expected to open through a Dahua_Camera carrying the last
            // trigger's plate and image.
            Assert.Contains(AbstractCamera.ReceivedCommands.ToArray(), c => c.ChannelID == 9502 && c.CameraKind == "Dahua_Camera" && c.TriggerCarcode == "沪Q" + Id.Substring(5) && c.ImagePath == "b.jpg");
        }

        [Fact]
        public void C5_NoPlateUser_GetsQRCodeAndOpenId()
        {
            string uuid = "np-" + Id;
            var user = new NoPlateLongUser(uuid);
            // The QR link embeds the uuid, and before any sign-in GetOpenID returns an empty
            // string.
            Assert.Equal("http://127.0.0.1:9110/xb/qr?uuid=" + uuid, user.GetNoPlateQRCode());
            Assert.Equal("", user.GetOpenID());

            string openId = null;
            user.showOpenIDEvent += id => openId = id;
            // The handler is attached before the thread starts. After the sign-in on the test
            // server, openId is awaited with WaitFor instead of being read at once.
            user.StartGetOpenIDThread(100);
            Assert.True(XingBeiServer.SignIn(uuid, "oid-" + Id));
            Assert.True(WaitFor(() => openId != null));
            Assert.Equal("oid-" + Id, openId);
        }

        [Fact]
        public void O1_QueuedHttpRow_IsReplayedAndDeleted()
        {
            string uuid = "replay-" + Id;
            // Only the row is inserted here: the program itself must post its Data to the test
            // server's createQrcode URL and then delete the row.
            Sql("insert into tc_upload_httprequest (Url, Headers, ContentType, Data, AddDate) values ('http://127.0.0.1:9110/xb/createQrcode', '', 'application/json', '{\"uuid\":\"" + uuid + "\"}', now())");
            Assert.True(WaitFor(() => XingBeiServer.QRCodes.ContainsKey(uuid)));
            // The uuid inside Data picks out this run's row, so the deletion is checked for that
            // row alone.
            Assert.True(WaitFor(() => Rows("select RecordID from tc_upload_httprequest where Data like '%" + uuid + "%'").Rows.Count == 0));
        }
    }
}
