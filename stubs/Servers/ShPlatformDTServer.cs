// Stand-in for the Shanghai parking-info platform's direct ("DT") JSON service (Send_ParkingInfoPlatformMessageDT): TCP frames of len(4, little-endian) 00 + UTF-8 JSON.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ObviTix.Stubs
{
    /// <summary>One DT request and the answer given.</summary>
    public class ShDTRequest
    {
        public DateTime Time;
        /// <summary>The JSON body as received.</summary>
        public string Json;
        /// <summary>The body parsed; null if it is not a JSON object.</summary>
        public JObject Body;
        /// <summary>The request's "code" (131 entry, 132 exit, 141, 151, 321, 012 …).</summary>
        public string Code;
        public bool Accepted;
        /// <summary>The JSON answered.</summary>
        public string Answer;
    }

    /// <summary>
    /// The DT service on 127.0.0.1 (port 9301 by default), TCP as the program speaks it (not HTTP): each frame
    /// is the body length as 4 bytes little-endian, one 00 byte, then the UTF-8 JSON; one connection may carry
    /// several frames (the program's retry pass). Each request is kept and answered in the same framing with
    /// {"seqno","code","uid" as received, "commResponse":{"result":"1"|"0","message"}}: "1" when the body is a
    /// JSON object with a numeric seqno, a non-empty code and a commRequest object with a clientId, else "0".
    /// A header whose fifth byte is not 00 or whose length is negative closes the connection.
    /// </summary>
    public static class ShPlatformDTServer
    {
        public const int DefaultPort = 9301;
        /// <summary>The program reads one reply of at most this many bytes.</summary>
        public const int ProgramReadSize = 1024;

        public static int Port => server.Port;
        /// <summary>Every request received, in order.</summary>
        public static ConcurrentQueue<ShDTRequest> Requests { get; private set; } = new ConcurrentQueue<ShDTRequest>();
        /// <summary>Headers that failed the check (hex).</summary>
        public static ConcurrentQueue<string> Rejected { get; private set; } = new ConcurrentQueue<string>();

        private static readonly StandIn server = new StandIn();
        private static readonly ConcurrentDictionary<Socket, bool> clients = new ConcurrentDictionary<Socket, bool>();

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "ShPlatformDTServer", s =>
            {
                clients[s] = true;
                StandIn.Background("ShPlatformDTServer.Client", () => Serve(s));
            });
        }

        /// <summary>Stops listening and closes open connections.</summary>
        public static void Stop()
        {
            server.Stop(() => { foreach (Socket s in clients.Keys) { try { s.Close(); } catch { } } });
        }

        /// <summary>Forgets every request kept.</summary>
        public static void Reset()
        {
            Requests = new ConcurrentQueue<ShDTRequest>();
            Rejected = new ConcurrentQueue<string>();
        }

        /// <summary>Frames a JSON body as the program does: length (4 bytes, little-endian), 00, UTF-8 JSON.</summary>
        public static byte[] BuildFrame(string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] frame = new byte[body.Length + 5];
            frame[0] = (byte)body.Length;
            frame[1] = (byte)(body.Length >> 8);
            frame[2] = (byte)(body.Length >> 16);
            frame[3] = (byte)(body.Length >> 24);
            frame[4] = 0;
            Array.Copy(body, 0, frame, 5, body.Length);
            return frame;
        }

        private static void Serve(Socket s)
        {
            try
            {
                using (NetworkStream stream = new NetworkStream(s, true))
                {
                    byte[] header = new byte[5];
                    while (StandIn.ReadExactly(stream, header))
                    {
                        int length = header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
                        if (header[4] != 0 || length < 0 || length > 16 * 1024 * 1024)
                        {
                            Rejected.Enqueue(BitConverter.ToString(header).Replace("-", ""));
                            return;
                        }
                        byte[] body = new byte[length];
                        if (!StandIn.ReadExactly(stream, body)) return;
                        ShDTRequest r = Answer(Encoding.UTF8.GetString(body));
                        Requests.Enqueue(r);
                        byte[] reply = BuildFrame(r.Answer);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch { }
            finally
            {
                bool b;
                clients.TryRemove(s, out b);
                try { s.Close(); } catch { }
            }
        }

        private static ShDTRequest Answer(string json)
        {
            ShDTRequest r = new ShDTRequest { Time = DateTime.Now, Json = json };
            try { r.Body = JObject.Parse(json); } catch { }
            string message;
            JObject b = r.Body;
            if (b == null)
            {
                message = "body is not a JSON object";
            }
            else
            {
                r.Code = b["code"]?.Type == JTokenType.String ? (string)b["code"] : null;
                JObject comm = b["commRequest"] as JObject;
                if (b["seqno"]?.Type != JTokenType.Integer) message = "seqno missing or not a number";
                else if (string.IsNullOrEmpty(r.Code)) message = "code missing";
                else if (comm == null) message = "commRequest missing";
                else if (string.IsNullOrEmpty((string)comm["clientId"])) message = "commRequest.clientId missing";
                else message = "ok";
            }
            r.Accepted = message == "ok";
            JObject answer = new JObject();
            if (b != null)
            {
                if (b["seqno"] != null) answer["seqno"] = b["seqno"];
                if (b["uid"] != null) answer["uid"] = b["uid"];
            }
            answer["code"] = r.Code ?? "";
            answer["commResponse"] = new JObject { ["result"] = r.Accepted ? "1" : "0", ["message"] = message };
            r.Answer = answer.ToString(Newtonsoft.Json.Formatting.None);
            return r;
        }
    }
}
