// Stands in for the central service (ModelInfo.ServiceIP:ConfigInfo.SerciceTcpPort, here 127.0.0.1:9100): framed requests of Send_ServiceMessage/CaptureImagesInfo, protobuf ticket-box requests of Send_TicketBoxTcpService, and pushes to the program's Receive_ServerMessage listener. Wire protocol only; licence answers always refuse.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Google.Protobuf;
using Newtonsoft.Json.Linq;

namespace ObviTix.Stubs
{
    /// <summary>Plain stand-in for the central service: keeps what it receives and answers each request in the program's framing.</summary>
    public static class CentralService
    {
        #region Named constants

        /// <summary>TCP port of the stand-in (the program's ConfigInfo.SerciceTcpPort).</summary>
        public const int Port = 9100;
        /// <summary>Default push port of the program (ConfigInfo.ClientTcpPort, Receive_ServerMessage).</summary>
        public const int ProgramPushPort = 9101;

        // Request bytes: Send_ServiceMessage writes them as literals (Get_RequestMessage("n", ...)),
        // so these values come from src; the Order enum names the pushes below.
        public const byte Req_UpLoadImage = 1;                    // UpLoad_Image (CaptureImagesInfo.GetImageByte "1")
        public const byte Req_DownLoadImage = 2;                  // DownLoad_Image
        public const byte Req_CheckDog = 3;                       // CheckDog               (licence: always refused)
        public const byte Req_UploadInOutRecords = 4;             // UploadInOutRecordsToService
        public const byte Req_UploadInOutImage = 5;               // UploadInOutImageToService
        public const byte Req_SendServerCarCode = 6;              // SendServerCarCode
        public const byte Req_ClearServerData = 7;                // ClearServerData
        public const byte Req_SetParkingNumber = 8;               // SetParkingNumber
        public const byte Req_QueryDogSerial = 9;                 // Query_DogSerial        (licence: always refused)
        public const byte Req_RegisterDog = 10;                   // Register_Dog           (licence: always refused)
        public const byte Req_PM15OrderInfo = 11;                 // PM15_OrderInfo
        public const byte Req_ChargeInfoSuccess = 14;             // SendChargeInfoSuccessInfo
        public const byte Req_CarParkInfoQRCode = 15;             // GetCarParkInfoQRCode
        public const byte Req_CarOutBill = 16;                    // SendCarOutBillToServer
        public const byte Req_OperateGate = 17;                   // SendOperateGateToServer
        public const byte Req_HttpPost = 18;                      // SendPOST (the service performs the POST)
        public const byte Req_QueryXBDiscount = 19;               // SendQueryXBDiscount
        public const byte Req_ReTriggerCarCode = 20;              // SendReTriggerCarCodeToServer
        public const byte Req_QueryArrearsCar = 21;               // SendQueryArrearsCar
        public const byte Req_GetVipInfo = 75;                    // GetVipInfo
        public const byte Req_UpdateTableCache = 100;             // UpdateTableCacle
        public const byte Req_YouCaiRecords = 101;                // UploadInOutRecordsToYouCaiService
        public const byte Req_YouCaiPay = 103;                    // SendYouCaiPayInfo
        public const byte Req_YouCaiQueryPay = 104;               // SendYouCaiQureyPayInfo
        public const byte Req_ConnectionString = 105;             // GetConnectionStringByHeart
        public const byte Req_NonSecretPay = 106;                 // SendNonSecretPay
        public const byte Req_GetTradeNo = 111;                   // GetTradeNo
        public const byte Req_OnLinePay = 112;                    // OnLinPay
        public const byte Req_OnLinePayQuery = 113;               // OnLinePayQuery

        // Push bytes: the values of the program's Order enum (src/RALNONO_Parking/Commons/Order.cs), on which
        // Receive_ServerMessage switches; OperateGate is 17, the same frame as request 17, relayed to the program.
        public const byte Push_SendHeartbeatMessage = 30;         // body "text", width 3
        public const byte Push_ProcessChargeInfoSuccess = 31;     // "car&start&end", width 3
        public const byte Push_ProcessCheckDogOk = 32;            // "flag&days&count", width 3 (licence: never flag "0")
        public const byte Push_SendChargeInfo = 33;               // CarChargeData JSON, width 5
        public const byte Push_SendCarData = 34;                  // TriggerCarCodeInData JSON, width 5
        public const byte Push_SendWhiteShowInOut = 35;           // "serial&inOrOut&channelID&showIndex", width 3
        public const byte Push_ProcessReTriggerCarCode = 36;      // string, width 5
        public const byte Push_OperateGate = 17;                  // OperateGateData JSON, width 5 (reply [cmd][status][5-digit len][JSON]<OK_EOF>)
        public const byte Push_ProcessYouCaiPayAfterMessage = 37; // JSON, width 5
        public const byte Push_ProcessAlertSystemWarning = 38;    // "title&msg", width 3
        public const byte Push_ProcessRemoteCard = 39;            // "box&type&time", width 3
        public const byte Push_upSaleTable = 40;                  // table name, width 3 (reply: 1 byte [cmd])

        // Protobuf field numbers of MyRequest/MyResponse (Send_TicketBoxTcpService; src/RALNONO_SocketManage lists them all).
        // MyResponse.IsSuccess must stay field 1 (string): its tag byte 0x0A is the '\n' that ends
        // the ASCII length prefix the program reads.
        public const int MyRequest_StrType = 1;
        public const int MyRequest_CommandType = 2;
        public const int MyRequest_StationNo = 3;
        public const int MyRequest_StationType = 4;
        public const int MyResponse_IsSuccess = 1;

        /// <summary>State byte of every licence answer (dongle check, serial, registration): neither 1 (success in Send_ServiceMessage) nor 0 (the "dongle OK" flag of ProcessCheckDogOk).</summary>
        public const byte DogRefusedState = 2;
        /// <summary>QueryRet.tradeResult for a trade that is not paid ("still to query"; 1 = paid).</summary>
        public const int TradeUnpaid = 2;
        public const int TradePaid = 1;

        #endregion

        /// <summary>Width of the ASCII length field of each request (Get_RequestMessage 3, Get_NewRequestMessage 5); the answer uses the same width.</summary>
        private static readonly Dictionary<byte, int> Widths = new Dictionary<byte, int>
        {
            { Req_UpLoadImage, 3 }, { Req_DownLoadImage, 3 }, { Req_CheckDog, 3 }, { Req_UploadInOutRecords, 3 },
            { Req_UploadInOutImage, 3 }, { Req_SendServerCarCode, 3 }, { Req_ClearServerData, 3 }, { Req_SetParkingNumber, 3 },
            { Req_QueryDogSerial, 3 }, { Req_RegisterDog, 3 }, { Req_PM15OrderInfo, 3 }, { Req_ChargeInfoSuccess, 3 },
            { Req_CarParkInfoQRCode, 5 }, { Req_CarOutBill, 5 }, { Req_OperateGate, 5 }, { Req_HttpPost, 5 },
            { Req_QueryXBDiscount, 5 }, { Req_ReTriggerCarCode, 5 }, { Req_QueryArrearsCar, 5 }, { Req_GetVipInfo, 3 },
            { Req_UpdateTableCache, 3 }, { Req_YouCaiRecords, 3 }, { Req_YouCaiPay, 3 }, { Req_YouCaiQueryPay, 3 },
            { Req_ConnectionString, 3 }, { Req_NonSecretPay, 3 }, { Req_GetTradeNo, 5 }, { Req_OnLinePay, 5 },
            { Req_OnLinePayQuery, 5 },
        };

        /// <summary>Width of the length field of each push (Receive_ServerMessage GetMessage 3 / GetNewMessage 5).</summary>
        private static readonly Dictionary<byte, int> PushWidths = new Dictionary<byte, int>
        {
            { Push_SendHeartbeatMessage, 3 }, { Push_ProcessChargeInfoSuccess, 3 }, { Push_ProcessCheckDogOk, 3 },
            { Push_SendChargeInfo, 5 }, { Push_SendCarData, 5 }, { Push_SendWhiteShowInOut, 3 },
            { Push_ProcessReTriggerCarCode, 5 }, { Push_OperateGate, 5 }, { Push_ProcessYouCaiPayAfterMessage, 5 },
            { Push_ProcessAlertSystemWarning, 3 }, { Push_ProcessRemoteCard, 3 }, { Push_upSaleTable, 3 },
        };

        /// <summary>Answer of each framed request; null = close without an answer.</summary>
        private static readonly Dictionary<byte, Func<Request, byte[]>> Handlers = new Dictionary<byte, Func<Request, byte[]>>
        {
            { Req_UpLoadImage, UpLoadImage },
            { Req_DownLoadImage, DownLoadImage },
            { Req_CheckDog, r => CheckDogRefused(r) },
            { Req_QueryDogSerial, r => DogSerialRefused(r) },
            { Req_RegisterDog, r => Answer(r, DogRefusedState, "") },
            { Req_UploadInOutRecords, r => Answer(r, 1, "") },
            { Req_UploadInOutImage, r => Answer(r, 1, "") },
            { Req_SendServerCarCode, r => Answer(r, 1, "") },
            { Req_ClearServerData, r => Answer(r, 1, "") },
            { Req_SetParkingNumber, r => Answer(r, 1, "") },
            { Req_PM15OrderInfo, r => Answer(r, 1, "") },
            { Req_ChargeInfoSuccess, r => Answer(r, 1, "") },
            { Req_CarParkInfoQRCode, r => Answer(r, 1, "http://127.0.0.1/carpark?name=" + Uri.EscapeDataString(r.Body)) },
            { Req_CarOutBill, r => Answer(r, 1, "") },
            { Req_OperateGate, r => Answer(r, 1, r.Body) },
            { Req_HttpPost, HttpPost },
            { Req_QueryXBDiscount, QueryXBDiscount },
            { Req_ReTriggerCarCode, r => Answer(r, 1, "") },
            { Req_QueryArrearsCar, r => Answer(r, 1, "[]") },
            { Req_GetVipInfo, VipInfo },
            { Req_UpdateTableCache, r => Answer(r, 1, "") },
            { Req_YouCaiRecords, r => Answer(r, 1, "") },
            { Req_YouCaiPay, r => Answer(r, 0, "未支付") },
            { Req_YouCaiQueryPay, r => Answer(r, 0, "") },
            { Req_ConnectionString, ConnectionStringAnswer },
            { Req_NonSecretPay, r => Answer(r, 0, "") },
            { Req_GetTradeNo, GetTradeNo },
            { Req_OnLinePay, OnLinePay },
            { Req_OnLinePayQuery, OnLinePayQuery },
        };

        /// <summary>One request received on the port.</summary>
        public sealed class Request
        {
            public DateTime Time { get; } = DateTime.Now;
            /// <summary>Every byte received.</summary>
            public byte[] Raw { get; set; }
            /// <summary>True for a protobuf MyRequest (ticket box), false for a framed request.</summary>
            public bool IsTicketBox { get; set; }
            /// <summary>Framed: the first byte (request type).</summary>
            public byte Order { get; set; }
            /// <summary>Framed: UTF-8 text between the length field and "&lt;Data_EOF&gt;" (image upload: the path).</summary>
            public string Body { get; set; }
            /// <summary>Image upload: the image bytes.</summary>
            public byte[] Image { get; set; }
            /// <summary>Ticket box: MyRequest fields by number (strings as text, varints in decimal).</summary>
            public Dictionary<int, string> Fields { get; } = new Dictionary<int, string>();
            public string StrType => Field(MyRequest_StrType);
            public string CommandType => Field(MyRequest_CommandType);
            public string StationNo => Field(MyRequest_StationNo);
            public string StationType => Field(MyRequest_StationType);
            public string Field(int number) => Fields.TryGetValue(number, out var v) ? v : null;
        }

        /// <summary>Every request received, in order (thread-safe).</summary>
        public static readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        /// <summary>Images uploaded (request 1), by the path they were sent under; request 2 serves them back.</summary>
        public static readonly ConcurrentDictionary<string, byte[]> Images = new ConcurrentDictionary<string, byte[]>();
        /// <summary>Trades created by request 111, with paid state; only MarkPaid pays one.</summary>
        public static readonly ConcurrentDictionary<string, bool> Trades = new ConcurrentDictionary<string, bool>();
        /// <summary>XB coupons a test offers (coupon code → DiscountClass JSON); request 19 answers from it.</summary>
        public static readonly ConcurrentDictionary<string, string> XBDiscounts = new ConcurrentDictionary<string, string>();
        /// <summary>Answer to request 105.</summary>
        public static string ConnectionString = "Server=127.0.0.1;Port=3306;Database=parking;Uid=obvitix;Pwd=obvitix;CharSet=utf8mb4;SslMode=None;AllowPublicKeyRetrieval=true";

        private static readonly StandIn server = new StandIn();
        private static int tradeSeq;

        /// <summary>Starts listening on 127.0.0.1:9100 (once).</summary>
        public static void Start()
        {
            server.Tcp(Port, "CentralService", s => ThreadPool.QueueUserWorkItem(_ => Serve(s)), backlog: 100);
        }

        /// <summary>Marks a trade paid (a test's own call; nothing else pays a trade).</summary>
        public static void MarkPaid(string tradeNo)
        {
            Trades[tradeNo] = true;
        }

        /// <summary>
        /// Sends one push to the program's listener: [order][ASCII length, width 3 or 5 by order][UTF-8 body]"&lt;Data_EOF&gt;",
        /// then closes its sending side and returns every byte the program answered before it closed (empty when it answers nothing).
        /// A ProcessCheckDogOk push with flag "0" (dongle OK) is never sent. <paramref name="from"/>: the local address to send from (default any).
        /// </summary>
        public static byte[] Push(byte order, string body, string host = "127.0.0.1", int port = ProgramPushPort, string from = null)
        {
            using (var client = from == null ? new TcpClient() : new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
            {
                client.Connect(host, port);
                Socket s = client.Client;
                s.ReceiveTimeout = 5000;
                s.Send(Frame(order, body));
                s.Shutdown(SocketShutdown.Send);
                var reply = new List<byte>();
                var buf = new byte[65536];
                try
                {
                    int n;
                    while ((n = s.Receive(buf)) > 0)
                        reply.AddRange(buf.Take(n));
                }
                catch (SocketException) { }
                return reply.ToArray();
            }
        }

        /// <summary>Sends pushes the program answers one after another on one connection, each after the answer to the one before; returns each answer.</summary>
        public static List<byte[]> PushOnOneConnection(params (byte order, string body)[] pushes)
        {
            var replies = new List<byte[]>();
            using (var client = new TcpClient("127.0.0.1", ProgramPushPort))
            {
                client.Client.ReceiveTimeout = 5000;
                var buf = new byte[65536];
                foreach (var p in pushes)
                {
                    client.Client.Send(Frame(p.order, p.body));
                    replies.Add(buf.Take(client.Client.Receive(buf)).ToArray());
                }
            }
            return replies;
        }

        /// <summary>[order][ASCII length, width 3 or 5 by order][UTF-8 body]"&lt;Data_EOF&gt;"; never a ProcessCheckDogOk with flag "0".</summary>
        private static byte[] Frame(byte order, string body)
        {
            if (order == Push_ProcessCheckDogOk && body.Split('&')[0] == "0")
                throw new InvalidOperationException("licence: the stand-in never reports the dongle as OK");
            int width = PushWidths.TryGetValue(order, out var w) ? w : 3;
            var frame = new List<byte> { order };
            byte[] b = Encoding.UTF8.GetBytes(body);
            frame.AddRange(Encoding.ASCII.GetBytes(b.Length.ToString().PadLeft(width, '0')));
            frame.AddRange(b);
            frame.AddRange(Encoding.UTF8.GetBytes("<Data_EOF>"));
            return frame.ToArray();
        }

        private static void Serve(Socket s)
        {
            try
            {
                s.ReceiveTimeout = 30000;
                var data = new List<byte>();
                var buf = new byte[65536];
                int n = s.Receive(buf);
                data.AddRange(buf.Take(n));
                while (n > 0 && data.Count < 4 && s.Poll(200000, SelectMode.SelectRead) && (n = s.Receive(buf)) > 0)
                    data.AddRange(buf.Take(n));
                if (data.Count == 0)
                    return;
                byte[] reply;
                // A framed request has ASCII digits right after its first byte; a protobuf MyRequest has a tag there.
                bool framed = data.Count >= 4 && data.Skip(1).Take(3).All(c => c >= '0' && c <= '9');
                if (framed)
                {
                    while (!EndsWith(data, "<Data_EOF>") && (n = s.Receive(buf)) > 0)
                        data.AddRange(buf.Take(n));
                    var r = ParseFramed(data.ToArray());
                    Requests.Enqueue(r);
                    reply = Handlers.TryGetValue(r.Order, out var h) ? h(r) : null;
                }
                else
                {
                    while (s.Poll(100000, SelectMode.SelectRead) && (n = s.Receive(buf)) > 0)
                        data.AddRange(buf.Take(n));
                    var r = ParseMyRequest(data.ToArray());
                    Requests.Enqueue(r);
                    reply = TicketBoxAnswer(r);
                }
                if (reply == null)
                    return;
                s.Send(reply);
                // After a file the program answers "<OK_EOF>" (Send_ServiceMessage); wait for it.
                if (EndsWith(reply.ToList(), "<Data_EOF>"))
                {
                    var ack = new List<byte>();
                    while (!EndsWith(ack, "<OK_EOF>") && (n = s.Receive(buf)) > 0)
                        ack.AddRange(buf.Take(n));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CentralService: " + ex.Message);
            }
            finally
            {
                s.Close();
            }
        }

        private static bool EndsWith(List<byte> data, string eof)
        {
            byte[] e = Encoding.ASCII.GetBytes(eof);
            if (data.Count < e.Length)
                return false;
            for (int i = 0; i < e.Length; i++)
                if (data[data.Count - e.Length + i] != e[i])
                    return false;
            return true;
        }

        #region Framed requests

        private static Request ParseFramed(byte[] raw)
        {
            var r = new Request { Raw = raw, Order = raw[0] };
            int end = EndsWith(raw.ToList(), "<Data_EOF>") ? raw.Length - 10 : raw.Length;
            if (r.Order == Req_UpLoadImage)
            {
                // [1][3-digit path length][path][image bytes]<Data_EOF> (CaptureImagesInfo.GetImageByte)
                int len = int.Parse(Encoding.ASCII.GetString(raw, 1, 3));
                r.Body = Encoding.UTF8.GetString(raw, 4, len).Trim('\0');
                r.Image = raw.Skip(4 + len).Take(end - 4 - len).ToArray();
            }
            else
            {
                // [type][ASCII length, width 3 or 5][UTF-8 body]<Data_EOF> (Get_RequestMessage)
                int width = Widths.TryGetValue(r.Order, out var w) ? w : 3;
                r.Body = Encoding.UTF8.GetString(raw, 1 + width, Math.Max(0, end - 1 - width));
            }
            return r;
        }

        /// <summary>[type][state][ASCII length, width of the request][UTF-8 body]&lt;OK_EOF&gt; (the layout of Receive_ServerMessage.Get_Response_Message, parsed by Send_ServiceMessage's default case).</summary>
        private static byte[] Answer(Request r, byte state, string body)
        {
            int width = Widths.TryGetValue(r.Order, out var w) ? w : 3;
            byte[] b = Encoding.UTF8.GetBytes(body ?? "");
            var list = new List<byte> { r.Order, state };
            list.AddRange(Encoding.ASCII.GetBytes(b.Length.ToString().PadLeft(width, '0')));
            list.AddRange(b);
            list.AddRange(Encoding.ASCII.GetBytes("<OK_EOF>"));
            return list.ToArray();
        }

        private static byte[] UpLoadImage(Request r)
        {
            Images[r.Body] = r.Image;
            return Answer(r, 1, "");
        }

        /// <summary>[2][3-digit path length][path][image bytes]&lt;Data_EOF&gt; (CaptureImagesInfo.Save_Image); an unknown image gets no answer, like ServiceProcessClientDownLoadImage's empty list.</summary>
        private static byte[] DownLoadImage(Request r)
        {
            if (!Images.TryGetValue(r.Body, out var image))
                return null;
            byte[] path = Encoding.UTF8.GetBytes(r.Body);
            var list = new List<byte> { r.Order };
            list.AddRange(Encoding.ASCII.GetBytes(path.Length.ToString().PadLeft(3, '0')));
            list.AddRange(path);
            list.AddRange(image);
            list.AddRange(Encoding.ASCII.GetBytes("<Data_EOF>"));
            return list.ToArray();
        }

        /// <summary>Licence: [3][refused][Int32 days = 0][Int32 count = 0]&lt;OK_EOF&gt;, always.</summary>
        private static byte[] CheckDogRefused(Request r)
        {
            var list = new List<byte> { r.Order, DogRefusedState };
            list.AddRange(BitConverter.GetBytes(0));
            list.AddRange(BitConverter.GetBytes(0));
            list.AddRange(Encoding.ASCII.GetBytes("<OK_EOF>"));
            return list.ToArray();
        }

        /// <summary>Licence: [9][refused][8 zero bytes][10 zero bytes = no serial]&lt;OK_EOF&gt;, always.</summary>
        private static byte[] DogSerialRefused(Request r)
        {
            var list = new List<byte> { r.Order, DogRefusedState };
            list.AddRange(new byte[18]);
            list.AddRange(Encoding.ASCII.GetBytes("<OK_EOF>"));
            return list.ToArray();
        }

        /// <summary>[75][3-digit length][body]&lt;OK_EOF&gt; with no state byte; "error" (STR_NULLOREMPTY) = no card info.</summary>
        private static byte[] VipInfo(Request r)
        {
            byte[] b = Encoding.UTF8.GetBytes("error");
            var list = new List<byte> { r.Order };
            list.AddRange(Encoding.ASCII.GetBytes(b.Length.ToString().PadLeft(3, '0')));
            list.AddRange(b);
            list.AddRange(Encoding.ASCII.GetBytes("<OK_EOF>"));
            return list.ToArray();
        }

        /// <summary>[105][connection string]&lt;OK_EOF&gt; with no state or length.</summary>
        private static byte[] ConnectionStringAnswer(Request r)
        {
            var list = new List<byte> { r.Order };
            list.AddRange(Encoding.UTF8.GetBytes(ConnectionString));
            list.AddRange(Encoding.ASCII.GetBytes("<OK_EOF>"));
            return list.ToArray();
        }

        /// <summary>A property of a request's JSON, matched ignoring case; null when absent.</summary>
        private static string Prop(JObject o, string name)
        {
            JToken t = o.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        /// <summary>The service performs the POST (only to this machine) and answers the response body; state 0 and empty body when it cannot.</summary>
        private static byte[] HttpPost(Request r)
        {
            try
            {
                JObject o = JObject.Parse(r.Body);
                var uri = new Uri(Prop(o, "url"));
                if (!uri.IsLoopback)
                    return Answer(r, 0, "");
                var web = (HttpWebRequest)WebRequest.Create(uri);
                web.Method = "POST";
                web.ContentType = Prop(o, "ContentType") ?? "application/json;charset=utf-8";
                int timeOut;
                if (int.TryParse(Prop(o, "timeOut"), out timeOut) && timeOut > 0)
                    web.Timeout = timeOut;
                byte[] data = Encoding.UTF8.GetBytes(Prop(o, "dataStr") ?? "");
                using (Stream st = web.GetRequestStream())
                    st.Write(data, 0, data.Length);
                using (var resp = (HttpWebResponse)web.GetResponse())
                using (var rd = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    return Answer(r, 1, rd.ReadToEnd());
            }
            catch (Exception)
            {
                return Answer(r, 0, "");
            }
        }

        /// <summary>Body "car;time;code": state 1 with the coupon JSON a test put in XBDiscounts, else state 0 with the error text.</summary>
        private static byte[] QueryXBDiscount(Request r)
        {
            string[] parts = r.Body.Split(';');
            string code = parts.Length > 2 ? parts[2] : "";
            return XBDiscounts.TryGetValue(code, out var json) ? Answer(r, 1, json) : Answer(r, 0, "优惠券不存在");
        }

        private static JObject ParseJson(string body)
        {
            try { return JObject.Parse(body); }
            catch (Exception) { return new JObject(); }
        }

        /// <summary>Body {payTime,stationType,stationNo}: a new unpaid trade, answer {"tradeNo":...}.</summary>
        private static byte[] GetTradeNo(Request r)
        {
            JObject o = ParseJson(r.Body);
            string tradeNo = "T" + DateTime.Now.ToString("yyyyMMddHHmmss") + (Prop(o, "stationNo") ?? "") + Interlocked.Increment(ref tradeSeq).ToString("D4");
            Trades[tradeNo] = false;
            return Answer(r, 1, new JObject(new JProperty("tradeNo", tradeNo)).ToString(Newtonsoft.Json.Formatting.None));
        }

        private static bool IsPaid(string tradeNo)
        {
            return tradeNo != null && Trades.TryGetValue(tradeNo, out var paid) && paid;
        }

        /// <summary>PayOnLineRet JSON: payments fail unless a test marked the trade paid; a trade request 111 did not create gets an empty body.</summary>
        private static byte[] OnLinePay(Request r)
        {
            string tradeNo = Prop(ParseJson(r.Body), "tradeNo");
            if (tradeNo == null || !Trades.ContainsKey(tradeNo))
                return Answer(r, 1, "");
            bool paid = IsPaid(tradeNo);
            var ret = new JObject(new JProperty("TradeNo", tradeNo ?? ""), new JProperty("IsSuccess", paid), new JProperty("Message", paid ? "已支付" : "未支付"));
            return Answer(r, 1, ret.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>QueryRet JSON: tradeResult 2 (unpaid) unless a test marked the trade paid (1); a trade request 111 did not create gets an empty body.</summary>
        private static byte[] OnLinePayQuery(Request r)
        {
            string tradeNo = Prop(ParseJson(r.Body), "tradeNo");
            if (tradeNo == null || !Trades.ContainsKey(tradeNo))
                return Answer(r, 1, "");
            bool paid = IsPaid(tradeNo);
            var ret = new JObject(new JProperty("TradeNo", tradeNo ?? ""), new JProperty("tradeResult", paid ? TradePaid : TradeUnpaid), new JProperty("Message", paid ? "已支付" : "未支付"));
            return Answer(r, 1, ret.ToString(Newtonsoft.Json.Formatting.None));
        }

        #endregion

        #region Ticket-box requests (protobuf)

        private static Request ParseMyRequest(byte[] raw)
        {
            var r = new Request { Raw = raw, IsTicketBox = true };
            try
            {
                var input = new CodedInputStream(raw);
                uint tag;
                while ((tag = input.ReadTag()) != 0)
                {
                    int number = WireFormat.GetTagFieldNumber(tag);
                    switch (WireFormat.GetTagWireType(tag))
                    {
                        case WireFormat.WireType.LengthDelimited:
                            r.Fields[number] = input.ReadString();
                            break;
                        case WireFormat.WireType.Varint:
                            r.Fields[number] = input.ReadInt64().ToString();
                            break;
                        default:
                            input.SkipLastField();
                            break;
                    }
                }
            }
            catch (InvalidProtocolBufferException)
            {
            }
            return r;
        }

        /// <summary>[ASCII decimal N][MyResponse{IsSuccess="1"}], N = digits + protobuf bytes (Send_TicketBoxTcpService.Get_Bytes).</summary>
        private static byte[] TicketBoxAnswer(Request r)
        {
            var ms = new MemoryStream();
            var output = new CodedOutputStream(ms);
            output.WriteTag(MyResponse_IsSuccess, WireFormat.WireType.LengthDelimited);
            output.WriteString("1");
            output.Flush();
            byte[] payload = ms.ToArray();
            int digits = (payload.Length + 1).ToString().Length;
            if ((payload.Length + digits).ToString().Length != digits)
                digits++;
            byte[] prefix = Encoding.ASCII.GetBytes((payload.Length + digits).ToString());
            return prefix.Concat(payload).ToArray();
        }

        #endregion
    }
}
