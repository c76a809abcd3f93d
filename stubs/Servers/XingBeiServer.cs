// Stands in for the XingBei (行呗) cloud's no-plate WeChat sign-in endpoints (ConfigInfo.publicParam.xb_create_qrcode and xb_get_openid, here http://127.0.0.1:9110/xb/createQrcode and /xb/getOpenId), which the central service POSTs to for NoPlateLongUser (request 18). Keeps every POST, the QR codes it made and the sign-ins a test makes; answers from them.
using System;
using System.Collections.Concurrent;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObviTix.Stubs
{
    /// <summary>
    /// POST {"uuid":"…"} to /xb/createQrcode → {"errorcode":"0","data":"&lt;QR text&gt;"} (the code is kept for that uuid);
    /// POST {"uuid":"…"} to /xb/getOpenId → {"errorcode":"0","data":[{"uuid":"…","openId":"…"}]} once a user has signed in
    /// on that code (<see cref="SignIn"/>), else data []. A body without a uuid gets errorcode "1"; other paths 404.
    /// </summary>
    public static class XingBeiServer
    {
        public const int DefaultPort = 9110;

        /// <summary>One POST received.</summary>
        public sealed class Call
        {
            public DateTime Time { get; } = DateTime.Now;
            public string Path { get; set; }
            public string ContentType { get; set; }
            public string Body { get; set; }
        }

        /// <summary>Every POST, in order.</summary>
        public static readonly ConcurrentQueue<Call> Calls = new ConcurrentQueue<Call>();
        /// <summary>QR text made for each uuid.</summary>
        public static readonly ConcurrentDictionary<string, string> QRCodes = new ConcurrentDictionary<string, string>();
        /// <summary>Open id of the WeChat user signed in on each uuid's code.</summary>
        public static readonly ConcurrentDictionary<string, string> OpenIds = new ConcurrentDictionary<string, string>();

        private static readonly StandIn server = new StandIn();

        /// <summary>Starts listening on http://127.0.0.1:port/ (once).</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Http(port, "XingBeiServer", Serve);
        }

        /// <summary>A WeChat user scans the code made for uuid (a test's own call); false when no code was made for it.</summary>
        public static bool SignIn(string uuid, string openId)
        {
            if (!QRCodes.ContainsKey(uuid)) return false;
            OpenIds[uuid] = openId;
            return true;
        }

        private static void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string reply;
            try
            {
                string body = StandIn.Text(ctx);
                string path = ctx.Request.Url.AbsolutePath;
                Calls.Enqueue(new Call { Path = path, ContentType = ctx.Request.ContentType, Body = body });
                string uuid = null;
                try { uuid = (string)JObject.Parse(body)["uuid"]; }
                catch (JsonException) { }
                if (path != "/xb/createQrcode" && path != "/xb/getOpenId")
                {
                    status = 404;
                    reply = "";
                }
                else if (string.IsNullOrEmpty(uuid))
                    reply = new JObject(new JProperty("errorcode", "1"), new JProperty("errmsg", "uuid required")).ToString(Formatting.None);
                else if (path == "/xb/createQrcode")
                {
                    string qr = QRCodes.GetOrAdd(uuid, u => "http://127.0.0.1:" + ctx.Request.Url.Port + "/xb/qr?uuid=" + Uri.EscapeDataString(u));
                    reply = new JObject(new JProperty("errorcode", "0"), new JProperty("data", qr)).ToString(Formatting.None);
                }
                else
                {
                    var data = new JArray();
                    if (OpenIds.TryGetValue(uuid, out var openId))
                        data.Add(new JObject(new JProperty("uuid", uuid), new JProperty("openId", openId)));
                    reply = new JObject(new JProperty("errorcode", "0"), new JProperty("data", data)).ToString(Formatting.None);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = ex.Message;
            }
            StandIn.Reply(ctx, status, "application/json;charset=utf-8", reply);
        }
    }
}
