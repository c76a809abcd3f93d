// Stand-in for the monitoring client (ConfigInfo.MonitorClientIP:MonitorClientPort, here 127.0.0.1:9102) that Send_ClientMessage pushes to: keeps the order and content of each frame; the client answers nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace ObviTix.Stubs
{
    /// <summary>One frame pushed to the monitoring client.</summary>
    public sealed class MonitorFrame
    {
        public byte Order;
        public string Content;
    }

    /// <summary>
    /// The monitoring client on 127.0.0.1 (TCP port 9102 by default). The program connects, sends frames
    /// [order][3-digit length][UTF-8 content]&lt;Data_EOF&gt; (Send_ServiceMessage.Get_RequestMessage) and closes;
    /// each well-formed frame is kept in Frames.
    /// </summary>
    public static class MonitorClientServer
    {
        public const int DefaultPort = 9102;

        /// <summary>The frames received, in order.</summary>
        public static ConcurrentQueue<MonitorFrame> Frames { get; } = new ConcurrentQueue<MonitorFrame>();

        private static readonly StandIn server = new StandIn();
        private static readonly byte[] Eof = Encoding.ASCII.GetBytes("<Data_EOF>");

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "MonitorClientServer", s => StandIn.Background("MonitorClientServer.Client", () => Serve(s)));
        }

        private static void Serve(Socket s)
        {
            using (NetworkStream stream = new NetworkStream(s, true))
            {
                try
                {
                    byte[] head = new byte[4];
                    while (StandIn.ReadExactly(stream, head))
                    {
                        byte[] content = new byte[int.Parse(Encoding.ASCII.GetString(head, 1, 3))];
                        byte[] eof = new byte[Eof.Length];
                        if (!StandIn.ReadExactly(stream, content) || !StandIn.ReadExactly(stream, eof) || !eof.SequenceEqual(Eof))
                            return;
                        Frames.Enqueue(new MonitorFrame { Order = head[0], Content = Encoding.UTF8.GetString(content) });
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is FormatException)
                {
                    Console.WriteLine("MonitorClientServer: " + ex.Message);
                }
            }
        }
    }
}
