// Stand-in for the mobile cloud platform (手机平台/云平台) that Send_MobileServerMessage talks to over TCP with the reformer-park& framing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ObviTix.Stubs
{
    /// <summary>
    /// One frame as it went over the wire:
    /// reformer-park&amp;cmd&amp;request|response&amp;content-type:application/json&amp;content-length:N&amp;serial\r\n\r\n{json}
    /// </summary>
    public class MobileFrame
    {
        public DateTime Time;
        /// <summary>True for a frame the stand-in received, false for one it sent.</summary>
        public bool Incoming;
        public string Command;
        /// <summary>"request" or "response".</summary>
        public string Type;
        public int Serial;
        public string Json;
        /// <summary>The body parsed (unquoted names allowed, as the program's {result:0}); null if it does not parse.</summary>
        public JObject Body;
    }

    /// <summary>A login the platform answered.</summary>
    public class MobileLogin
    {
        public DateTime Time;
        public string LoginName;
        public string Password;
        public string MachineCode;
        /// <summary>Key handed out ("" when refused).</summary>
        public string Key;
        public bool Accepted;
    }

    /// <summary>An uploaded entry (uploadEntranceInfo) or exit (uploadExportInfo) record.</summary>
    public class MobileRecord
    {
        public DateTime Time;
        public bool IsIn;
        public string ParkId;
        public string RecordId;
        /// <summary>inTime for an entry, outTime for an exit, as sent.</summary>
        public string InOutTime;
        public string LicensePlateNumber;
        public string ImgName;
        public string Key;
    }

    /// <summary>A devicePreOrder the platform answered with a QR code.</summary>
    public class MobilePreOrder
    {
        public DateTime Time;
        public string ParkId;
        public string DeviceId;
        public string PayType;
        public decimal Cost;
        public string DevicePaySerialNumber;
        public string OutTradeNo;
        public string ContentQrCode;
    }

    /// <summary>
    /// The mobile cloud platform on 127.0.0.1 (port 9200 by default). It logs the program in, keeps what
    /// the program uploads and answers from it; a test pushes payment, recognition, devicePayNotice and
    /// KeepAlive to the connected program. Results: "0" done, "1" refused (malformed or unknown record),
    /// "3" unknown key (the program then logs in again).
    /// </summary>
    public static class MobilePlatformServer
    {
        public const int DefaultPort = 9200;
        /// <summary>The program reads at most 512 bytes per Receive and takes each read as one frame.</summary>
        public const int ProgramReadSize = 512;

        public static int Port => server.Port;
        /// <summary>Every frame received and sent, in order.</summary>
        public static ConcurrentQueue<MobileFrame> Frames { get; private set; } = new ConcurrentQueue<MobileFrame>();
        /// <summary>Every login request answered.</summary>
        public static ConcurrentQueue<MobileLogin> Logins { get; private set; } = new ConcurrentQueue<MobileLogin>();
        /// <summary>Keys handed out and still valid, with their login.</summary>
        public static ConcurrentDictionary<string, MobileLogin> Keys { get; private set; } = new ConcurrentDictionary<string, MobileLogin>();
        /// <summary>Entry records kept, keyed "parkId/record_id".</summary>
        public static ConcurrentDictionary<string, MobileRecord> Entries { get; private set; } = new ConcurrentDictionary<string, MobileRecord>();
        /// <summary>Exit records kept, keyed "parkId/record_id".</summary>
        public static ConcurrentDictionary<string, MobileRecord> Exits { get; private set; } = new ConcurrentDictionary<string, MobileRecord>();
        /// <summary>Every updateLicensePlateNumber body received.</summary>
        public static ConcurrentQueue<JObject> PlateCorrections { get; private set; } = new ConcurrentQueue<JObject>();
        /// <summary>Free spaces last reported per parkId (updateEmptyParkingNum).</summary>
        public static ConcurrentDictionary<string, int> EmptyParkingNum { get; private set; } = new ConcurrentDictionary<string, int>();
        /// <summary>Pre-orders answered, keyed by outTradeNo.</summary>
        public static ConcurrentDictionary<string, MobilePreOrder> PreOrders { get; private set; } = new ConcurrentDictionary<string, MobilePreOrder>();
        /// <summary>KeepAlive bodies the program answered with ({parkId,key}).</summary>
        public static ConcurrentQueue<JObject> KeepAliveAnswers { get; private set; } = new ConcurrentQueue<JObject>();

        /// <summary>Seconds between the platform's own KeepAlive pushes (0 = none); the program drops the link after 180 s without one.</summary>
        public static int KeepAliveSeconds = 60;
        /// <summary>Least gap between two frames sent on one connection, so the program's reads never join them.</summary>
        public static int SendGapMs = 100;

        private static readonly StandIn server = new StandIn();
        private static Timer keepAliveTimer;
        private static int serialCounter = 1000;
        private static int keyCounter;
        private static readonly StandInConnections<Connection> connections = new StandInConnections<Connection>();

        /// <summary>True while the program holds a connection.</summary>
        public static bool Connected => connections.Connected;

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "MobilePlatformServer", s => connections.Accept(s, "MobilePlatformServer.Receive", ReceiveLoop),
                () => keepAliveTimer = new Timer(_ => TimedKeepAlive(), null, 1000, 1000));
        }

        /// <summary>Stops listening and closes the program's connection.</summary>
        public static void Stop()
        {
            server.Stop(() =>
            {
                keepAliveTimer.Dispose();
                keepAliveTimer = null;
                connections.CloseAll();
            });
        }

        /// <summary>Forgets everything kept (frames, logins, keys, records).</summary>
        public static void Reset()
        {
            Frames = new ConcurrentQueue<MobileFrame>();
            Logins = new ConcurrentQueue<MobileLogin>();
            Keys = new ConcurrentDictionary<string, MobileLogin>();
            Entries = new ConcurrentDictionary<string, MobileRecord>();
            Exits = new ConcurrentDictionary<string, MobileRecord>();
            PlateCorrections = new ConcurrentQueue<JObject>();
            EmptyParkingNum = new ConcurrentDictionary<string, int>();
            PreOrders = new ConcurrentDictionary<string, MobilePreOrder>();
            KeepAliveAnswers = new ConcurrentQueue<JObject>();
        }

        /// <summary>Waits until the program is connected and logged in (a key handed out), or the time is up.</summary>
        public static bool WaitLoggedIn(int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if (Connected && Keys.Count > 0) return true;
                Thread.Sleep(50);
            }
            return Connected && Keys.Count > 0;
        }

        #region pushes to the program

        /// <summary>
        /// Pushes an app payment ("payment": payload and payAbles in cents, paytime, licensePlateNumber, inTime).
        /// Returns the program's answer body ({result:0} saved, {result:1} not), or null without an answer.
        /// </summary>
        public static JObject PushPayment(string licensePlateNumber, int payloadCents, int payAblesCents, DateTime payTime, DateTime inTime, int timeoutMs = 5000)
        {
            JObject body = new JObject
            {
                ["payload"] = payloadCents.ToString(CultureInfo.InvariantCulture),
                ["payAbles"] = payAblesCents.ToString(CultureInfo.InvariantCulture),
                ["paytime"] = payTime.ToString("yyyy-MM-dd HH:mm:ss"),
                ["licensePlateNumber"] = licensePlateNumber,
                ["inTime"] = inTime.ToString("yyyy-MM-dd HH:mm:ss")
            };
            return Push("payment", body, timeoutMs);
        }

        /// <summary>
        /// Pushes a plate correction ("recognition": record_id, recognitionNumber); when the program answers
        /// result 0, the kept entry with that record_id takes the new plate. Returns the program's answer body or null.
        /// </summary>
        public static JObject PushRecognition(string recordId, string recognitionNumber, int timeoutMs = 5000)
        {
            JObject body = new JObject { ["record_id"] = recordId, ["recognitionNumber"] = recognitionNumber };
            JObject answer = Push("recognition", body, timeoutMs);
            if (answer != null && (string)answer["result"] == "0")
            {
                foreach (MobileRecord r in Entries.Values.Where(e => e.RecordId == recordId))
                    r.LicensePlateNumber = recognitionNumber;
            }
            return answer;
        }

        /// <summary>
        /// Pushes a scan-to-pay result ("devicePayNotice": deviceId, payType, cost in yuan, tradeState, tradeNo,
        /// paySerialNumber). The program answers {result:0} at once and relays 0x80 to the kiosk.
        /// payType, tradeState and paySerialNumber go to the kiosk as hex digits, so give them as digits.
        /// </summary>
        public static JObject PushDevicePayNotice(string deviceId, string payType, decimal cost, string tradeState, string tradeNo, string paySerialNumber, int timeoutMs = 5000)
        {
            JObject body = new JObject
            {
                ["deviceId"] = deviceId,
                ["payType"] = payType,
                ["cost"] = cost.ToString("0.00", CultureInfo.InvariantCulture),
                ["tradeState"] = tradeState,
                ["tradeNo"] = tradeNo,
                ["paySerialNumber"] = paySerialNumber
            };
            return Push("devicePayNotice", body, timeoutMs);
        }

        /// <summary>Pushes devicePayNotice for a kept pre-order (its device, pay type, cost, serial and outTradeNo as tradeNo).</summary>
        public static JObject PushDevicePayNotice(string outTradeNo, string tradeState, int timeoutMs = 5000)
        {
            MobilePreOrder order;
            if (!PreOrders.TryGetValue(outTradeNo, out order)) return null;
            return PushDevicePayNotice(order.DeviceId, order.PayType, order.Cost, tradeState, order.OutTradeNo, order.DevicePaySerialNumber, timeoutMs);
        }

        /// <summary>Pushes KeepAlive (body {}); returns the program's answer ({parkId,key}) or null.</summary>
        public static JObject PushKeepAlive(int timeoutMs = 3000)
        {
            return Push("KeepAlive", new JObject(), timeoutMs);
        }

        /// <summary>Sends text as it is (UTF-8) to the connected program; false when it is not connected.</summary>
        public static bool SendRaw(string text)
        {
            Connection c = connections.Current;
            if (c == null || !c.Open) return false;
            lock (c.SendLock)
            {
                c.Sock.Send(Encoding.UTF8.GetBytes(text));
                c.LastSend = DateTime.Now;
            }
            return true;
        }

        /// <summary>Sends one request frame to the connected program and waits for its response of the same command and serial.</summary>
        private static JObject Push(string command, JObject body, int timeoutMs)
        {
            Connection c = connections.Current;
            if (c == null || !c.Open) return null;
            if (!c.PushGate.Wait(timeoutMs)) return null;
            try
            {
                int serial = Interlocked.Increment(ref serialCounter);
                Waiter w = new Waiter();
                string key = command + "#" + serial;
                c.Waiters[key] = w;
                try
                {
                    c.SendFrame(command, "request", serial, body.ToString(Newtonsoft.Json.Formatting.None));
                    if (!w.Done.Wait(timeoutMs)) return null;
                    return w.Frame.Body ?? new JObject();
                }
                finally
                {
                    Waiter removed;
                    c.Waiters.TryRemove(key, out removed);
                }
            }
            finally
            {
                c.PushGate.Release();
            }
        }

        private static DateTime lastKeepAlive = DateTime.Now;

        private static void TimedKeepAlive()
        {
            int every = KeepAliveSeconds;
            if (every <= 0 || (DateTime.Now - lastKeepAlive).TotalSeconds < every) return;
            lastKeepAlive = DateTime.Now;
            if (Connected)
            {
                try { PushKeepAlive(); } catch { }
            }
        }

        #endregion

        #region connection and framing

        private class Waiter
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
            public MobileFrame Frame;
        }

        private class Connection : StandInConnection
        {
            public readonly SemaphoreSlim PushGate = new SemaphoreSlim(1, 1);
            public readonly ConcurrentDictionary<string, Waiter> Waiters = new ConcurrentDictionary<string, Waiter>();

            public void SendFrame(string command, string type, int serial, string json)
            {
                string text = "reformer-park&" + command + "&" + type + "&content-type:application/json&content-length:"
                    + Encoding.UTF8.GetByteCount(json) + "&" + serial + "\r\n\r\n" + json;
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                lock (SendLock)
                {
                    WaitGap(SendGapMs);
                    Sock.Send(bytes);
                    LastSend = DateTime.Now;
                }
                Frames.Enqueue(new MobileFrame { Time = DateTime.Now, Incoming = false, Command = command, Type = type, Serial = serial, Json = json, Body = ParseBody(json) });
            }
        }

        private static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };

        private static void ReceiveLoop(Connection c)
        {
            List<byte> buffer = new List<byte>();
            byte[] chunk = new byte[4096];
            while (true)
            {
                int n = c.Sock.Receive(chunk);
                if (n <= 0) break;
                buffer.AddRange(chunk.Take(n));
                MobileFrame f;
                while ((f = TakeFrame(buffer)) != null)
                {
                    Frames.Enqueue(f);
                    Handle(c, f);
                }
            }
        }

        /// <summary>Cuts one whole frame off the front of the buffer; null when it needs more bytes. A bad header is dropped up to the next "reformer-park".</summary>
        private static MobileFrame TakeFrame(List<byte> buffer)
        {
            while (true)
            {
                int end = IndexOf(buffer, HeaderEnd, 0);
                if (end < 0) return null;
                string header = Encoding.UTF8.GetString(buffer.GetRange(0, end).ToArray());
                string[] parts = header.Split('&');
                int length, serial;
                bool ok = parts.Length == 6 && parts[0] == "reformer-park" && parts[1].Length > 0
                    && (parts[2] == "request" || parts[2] == "response")
                    && parts[3] == "content-type:application/json"
                    && parts[4].StartsWith("content-length:") && int.TryParse(parts[4].Substring(15), out length) && length >= 0
                    && int.TryParse(parts[5], out serial);
                if (!ok)
                {
                    Frames.Enqueue(new MobileFrame { Time = DateTime.Now, Incoming = true, Command = null, Type = "malformed", Json = header });
                    int next = IndexOf(buffer, Encoding.ASCII.GetBytes("reformer-park"), 1);
                    if (next < 0) { buffer.Clear(); return null; }
                    buffer.RemoveRange(0, next);
                    continue;
                }
                length = int.Parse(parts[4].Substring(15));
                serial = int.Parse(parts[5]);
                int start = end + 4;
                if (buffer.Count < start + length) return null;
                string json = Encoding.UTF8.GetString(buffer.GetRange(start, length).ToArray());
                buffer.RemoveRange(0, start + length);
                return new MobileFrame { Time = DateTime.Now, Incoming = true, Command = parts[1], Type = parts[2], Serial = serial, Json = json, Body = ParseBody(json) };
            }
        }

        private static int IndexOf(List<byte> buffer, byte[] what, int from)
        {
            for (int i = from; i <= buffer.Count - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && buffer[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        private static JObject ParseBody(string json)
        {
            try { return JObject.Parse(json); }
            catch { return null; }
        }

        #endregion

        #region answers

        private static void Handle(Connection c, MobileFrame f)
        {
            if (f.Type == "response")
            {
                if (f.Command == "KeepAlive" && f.Body != null) KeepAliveAnswers.Enqueue(f.Body);
                Waiter w;
                if (c.Waiters.TryGetValue(f.Command + "#" + f.Serial, out w))
                {
                    w.Frame = f;
                    w.Done.Set();
                }
                return;
            }
            JObject answer = Answer(f);
            c.SendFrame(f.Command, "response", f.Serial, answer.ToString(Newtonsoft.Json.Formatting.None));
        }

        private static JObject Answer(MobileFrame f)
        {
            JObject b = f.Body;
            if (b == null) return Result("1");
            switch (f.Command)
            {
                case "login": return AnswerLogin(b);
                case "uploadEntranceInfo": return AnswerRecord(b, true);
                case "uploadExportInfo": return AnswerRecord(b, false);
                case "updateLicensePlateNumber": return AnswerPlateCorrection(b);
                case "clearData": return AnswerClear(b);
                case "updateEmptyParkingNum": return AnswerEmptyNum(b);
                case "devicePreOrder": return AnswerPreOrder(b);
                case "KeepAlive": return KeyOk(b) ? Result("0") : Result("3");
                default: return Result("1");
            }
        }

        private static JObject Result(string result)
        {
            return new JObject { ["result"] = result };
        }

        /// <summary>
        /// A field by its name (the program's payload classes put their public property names on the wire;
        /// a private field name such as "nameP" is not taken).
        /// </summary>
        private static string Field(JObject b, string name)
        {
            JToken t = b[name];
            if (t == null || t.Type == JTokenType.Null) return null;
            return t.ToString();
        }

        private static bool KeyOk(JObject b)
        {
            string key = Field(b, "key");
            return !string.IsNullOrEmpty(key) && Keys.ContainsKey(key);
        }

        private static JObject AnswerLogin(JObject b)
        {
            MobileLogin login = new MobileLogin
            {
                Time = DateTime.Now,
                LoginName = Field(b, "loginName"),
                Password = Field(b, "password"),
                MachineCode = Field(b, "machineCode"),
                Key = ""
            };
            login.Accepted = !string.IsNullOrEmpty(login.LoginName) && !string.IsNullOrEmpty(login.Password) && !string.IsNullOrEmpty(login.MachineCode);
            if (login.Accepted)
            {
                string seed = login.LoginName + "|" + login.Password + "|" + login.MachineCode + "|" + Interlocked.Increment(ref keyCounter);
                using (MD5 md5 = MD5.Create())
                {
                    login.Key = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(seed)).Select(x => x.ToString("x2")));
                }
                Keys[login.Key] = login;
            }
            Logins.Enqueue(login);
            // The program keeps the reply's "result" as its key; an empty one leaves it logged out.
            return Result(login.Key);
        }

        private static JObject AnswerRecord(JObject b, bool isIn)
        {
            if (!KeyOk(b)) return Result("3");
            MobileRecord r = new MobileRecord
            {
                Time = DateTime.Now,
                IsIn = isIn,
                ParkId = Field(b, "parkId"),
                RecordId = Field(b, "record_id"),
                InOutTime = Field(b, isIn ? "inTime" : "outTime"),
                LicensePlateNumber = Field(b, "licensePlateNumber"),
                ImgName = Field(b, "imgName"),
                Key = Field(b, "key")
            };
            DateTime t;
            // inTime/outTime: "YYYY-MM-DD HH24:MI:SS" (UpLoadInRecordsInfo.inTime)
            if (string.IsNullOrEmpty(r.ParkId) || string.IsNullOrEmpty(r.RecordId) || r.LicensePlateNumber == null
                || !DateTime.TryParseExact(r.InOutTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                return Result("1");
            (isIn ? Entries : Exits)[r.ParkId + "/" + r.RecordId] = r;
            return Result("0");
        }

        private static JObject AnswerPlateCorrection(JObject b)
        {
            PlateCorrections.Enqueue(b);
            if (!KeyOk(b)) return Result("3");
            string plate = Field(b, "licensePlateNumber");
            MobileRecord r;
            if (string.IsNullOrEmpty(plate) || !Entries.TryGetValue(Field(b, "parkId") + "/" + Field(b, "record_id"), out r))
                return Result("1");
            r.LicensePlateNumber = plate;
            return Result("0");
        }

        private static JObject AnswerClear(JObject b)
        {
            if (!KeyOk(b)) return Result("3");
            string prefix = Field(b, "parkId") + "/";
            MobileRecord removed;
            foreach (string k in Entries.Keys.Where(k => k.StartsWith(prefix)).ToList()) Entries.TryRemove(k, out removed);
            foreach (string k in Exits.Keys.Where(k => k.StartsWith(prefix)).ToList()) Exits.TryRemove(k, out removed);
            return Result("0");
        }

        private static JObject AnswerEmptyNum(JObject b)
        {
            if (!KeyOk(b)) return Result("3");
            int n;
            string parkId = Field(b, "parkId");
            if (string.IsNullOrEmpty(parkId) || !int.TryParse(Field(b, "emptyNum"), out n)) return Result("1");
            EmptyParkingNum[parkId] = n;
            return Result("0");
        }

        private static JObject AnswerPreOrder(JObject b)
        {
            if (!KeyOk(b)) return Result("3");
            decimal cost;
            MobilePreOrder order = new MobilePreOrder
            {
                Time = DateTime.Now,
                ParkId = Field(b, "parkId"),
                DeviceId = Field(b, "deviceId"),
                PayType = Field(b, "payType"),
                DevicePaySerialNumber = Field(b, "devicePaySerialNumber")
            };
            if (string.IsNullOrEmpty(order.DeviceId) || string.IsNullOrEmpty(order.PayType)
                || !decimal.TryParse(Field(b, "cost"), NumberStyles.Number, CultureInfo.InvariantCulture, out cost) || cost <= 0)
                return Result("1");
            order.Cost = cost;
            order.OutTradeNo = DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref serialCounter);
            order.ContentQrCode = "http://127.0.0.1:" + Port + "/pay?outTradeNo=" + order.OutTradeNo + "&deviceId=" + Uri.EscapeDataString(order.DeviceId)
                + "&cost=" + cost.ToString("0.00", CultureInfo.InvariantCulture);
            PreOrders[order.OutTradeNo] = order;
            return new JObject { ["result"] = "0", ["contentQrCode"] = order.ContentQrCode, ["outTradeNo"] = order.OutTradeNo };
        }

        #endregion
    }
}
