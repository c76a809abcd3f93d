// Stand-in for the CarParkEntrance (停车助手) image web service that CarParkEntranceService.CarParkEntranceClient calls over SOAP 1.1 (BasicHttpBinding).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ObviTix.Stubs
{
    /// <summary>One SOAP call received and what was answered.</summary>
    public class CarParkEntranceCall
    {
        public DateTime Time;
        public string Path;
        public string SoapAction;
        public string ContentType;
        /// <summary>Local name of the body element (getVersion, setLoginInfo, uploadParkingEntranceImges, sayIloveyou).</summary>
        public string Operation;
        /// <summary>The operation's child elements by local name (arg0 …); null for xsi:nil.</summary>
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        /// <summary>The value returned in &lt;return&gt;, or the fault text.</summary>
        public string Return;
        public bool Fault;
    }

    /// <summary>A setLoginInfo call: the three (encrypted) strings and the key handed out ("" when refused).</summary>
    public class CarParkEntranceLogin
    {
        public DateTime Time;
        public string Arg0;
        public string Arg1;
        public string Arg2;
        public string Key;
    }

    /// <summary>An image stored by uploadParkingEntranceImges.</summary>
    public class CarParkEntranceImage
    {
        public DateTime Time;
        public int Id;
        public string FileName;
        /// <summary>"entrance" or "exit".</summary>
        public string InOut;
        public byte[] Bytes;
        public string Key;
    }

    /// <summary>
    /// The service on http://127.0.0.1:9210/ (any path below it; the program's endpoint address can be
    /// http://127.0.0.1:9210/CarParkEntrance). Request body element in namespace http://webservice.parking.example/,
    /// its arguments arg0.. unqualified; the answer is &lt;ns2:{op}Response xmlns:ns2="…"&gt;&lt;return&gt;…&lt;/return&gt;.
    /// setLoginInfo(arg0,arg1,arg2) returns a key when all three are non-empty, else "".
    /// uploadParkingEntranceImges(arg0 id, arg1 file name, arg2 "entrance"|"exit", arg3 base64, arg4 key) returns
    /// 1 stored, −10 unknown key (the program logs in again), 0 otherwise. getVersion returns Version; sayIloveyou a greeting.
    /// Anything else gets a SOAP fault (HTTP 500).
    /// </summary>
    public static class CarParkEntranceServer
    {
        public const int DefaultPort = 9210;
        public const string ContractNamespace = "http://webservice.parking.example/";

        public static int Port => server.Port;
        /// <summary>What getVersion answers.</summary>
        public static string Version = "1.0";
        /// <summary>Every call, in order.</summary>
        public static ConcurrentQueue<CarParkEntranceCall> Calls { get; private set; } = new ConcurrentQueue<CarParkEntranceCall>();
        public static ConcurrentQueue<CarParkEntranceLogin> Logins { get; private set; } = new ConcurrentQueue<CarParkEntranceLogin>();
        /// <summary>Keys handed out by setLoginInfo.</summary>
        public static ConcurrentDictionary<string, CarParkEntranceLogin> Keys { get; private set; } = new ConcurrentDictionary<string, CarParkEntranceLogin>();
        /// <summary>Images stored, in order.</summary>
        public static ConcurrentQueue<CarParkEntranceImage> Images { get; private set; } = new ConcurrentQueue<CarParkEntranceImage>();

        private static readonly StandIn server = new StandIn();
        private static int keyCounter;

        /// <summary>Starts listening on http://127.0.0.1:port/; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Http(port, "CarParkEntranceServer", Serve);
        }

        public static void Stop()
        {
            server.Stop();
        }

        /// <summary>Forgets every call, login, key and image.</summary>
        public static void Reset()
        {
            Calls = new ConcurrentQueue<CarParkEntranceCall>();
            Logins = new ConcurrentQueue<CarParkEntranceLogin>();
            Keys = new ConcurrentDictionary<string, CarParkEntranceLogin>();
            Images = new ConcurrentQueue<CarParkEntranceImage>();
        }

        private static void Serve(HttpListenerContext ctx)
        {
            CarParkEntranceCall call = new CarParkEntranceCall
            {
                Time = DateTime.Now,
                Path = ctx.Request.Url.AbsolutePath,
                SoapAction = ctx.Request.Headers["SOAPAction"],
                ContentType = ctx.Request.ContentType
            };
            string reply;
            int status = 200;
            try
            {
                XElement op = StandIn.SoapOperation(StandIn.Text(ctx), call.Args, "no SOAP Body");
                call.Operation = op.Name.LocalName;
                if (op.Name.NamespaceName != ContractNamespace)
                    throw new InvalidDataException("body element not in namespace " + ContractNamespace);
                string ret = Answer(call);
                call.Return = ret;
                reply = "<S:Envelope xmlns:S=\"" + StandIn.SoapNs + "\"><S:Body><ns2:" + call.Operation + "Response xmlns:ns2=\"" + ContractNamespace + "\">"
                    + (ret == null ? "" : "<return>" + System.Security.SecurityElement.Escape(ret) + "</return>")
                    + "</ns2:" + call.Operation + "Response></S:Body></S:Envelope>";
            }
            catch (Exception ex)
            {
                status = 500;
                call.Fault = true;
                call.Return = ex.Message;
                reply = "<S:Envelope xmlns:S=\"" + StandIn.SoapNs + "\"><S:Body><S:Fault><faultcode>S:Client</faultcode><faultstring>"
                    + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></S:Fault></S:Body></S:Envelope>";
            }
            Calls.Enqueue(call);
            StandIn.Reply(ctx, status, "text/xml; charset=utf-8", reply);
        }

        private static string Arg(CarParkEntranceCall call, string name)
        {
            string v;
            return call.Args.TryGetValue(name, out v) ? v : null;
        }

        private static string Answer(CarParkEntranceCall call)
        {
            switch (call.Operation)
            {
                case "getVersion":
                    return Version;
                case "sayIloveyou":
                    return "I love you too";
                case "setLoginInfo":
                    {
                        CarParkEntranceLogin login = new CarParkEntranceLogin
                        {
                            Time = DateTime.Now,
                            Arg0 = Arg(call, "arg0"),
                            Arg1 = Arg(call, "arg1"),
                            Arg2 = Arg(call, "arg2"),
                            Key = ""
                        };
                        if (!string.IsNullOrEmpty(login.Arg0) && !string.IsNullOrEmpty(login.Arg1) && !string.IsNullOrEmpty(login.Arg2))
                        {
                            string seed = login.Arg0 + "|" + login.Arg1 + "|" + login.Arg2 + "|" + Interlocked.Increment(ref keyCounter);
                            using (MD5 md5 = MD5.Create())
                                login.Key = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(seed)).Select(x => x.ToString("x2")));
                            Keys[login.Key] = login;
                        }
                        Logins.Enqueue(login);
                        return login.Key;
                    }
                case "uploadParkingEntranceImges":
                    {
                        string key = Arg(call, "arg4");
                        if (string.IsNullOrEmpty(key) || !Keys.ContainsKey(key)) return "-10";
                        int id;
                        string name = Arg(call, "arg1");
                        string inOut = Arg(call, "arg2");
                        byte[] bytes;
                        try { bytes = Convert.FromBase64String(Arg(call, "arg3") ?? ""); }
                        catch (FormatException) { bytes = null; }
                        if (!int.TryParse(Arg(call, "arg0"), out id) || string.IsNullOrEmpty(name)
                            || (inOut != "entrance" && inOut != "exit") || bytes == null || bytes.Length == 0)
                            return "0";
                        Images.Enqueue(new CarParkEntranceImage { Time = DateTime.Now, Id = id, FileName = name, InOut = inOut, Bytes = bytes, Key = key });
                        return "1";
                    }
                default:
                    throw new InvalidDataException("unknown operation " + call.Operation);
            }
        }
    }
}
