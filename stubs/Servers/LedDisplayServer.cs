// Stand-in for the combined LED/voice display ("一体屏", Socket_SendLedMessage.SendClientMessage, TCP): keeps the bytes of each connection; the display answers nothing.
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;

namespace ObviTix.Stubs
{
    /// <summary>
    /// The display on 127.0.0.1 (TCP port 9411 by default; the program is given IP and port by its caller).
    /// The program connects, sends one packet of display/voice commands (1B 01 … text, 1B 02 00 count codes
    /// voice, 1B 05 02 clock, 1B 07 00 standby …) and closes; the bytes of each connection are kept in Received.
    /// </summary>
    public static class LedDisplayServer
    {
        public const int DefaultPort = 9411;

        public static int Port => server.Port;
        /// <summary>The bytes of each connection that sent any, in order.</summary>
        public static ConcurrentQueue<byte[]> Received { get; private set; } = new ConcurrentQueue<byte[]>();

        private static readonly StandIn server = new StandIn();

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "LedDisplayServer", s => StandIn.Background("LedDisplayServer.Client", () => Serve(s)));
        }

        private static void Serve(Socket s)
        {
            MemoryStream all = new MemoryStream();
            try
            {
                byte[] buffer = new byte[4096];
                int n;
                while ((n = s.Receive(buffer)) > 0)
                    all.Write(buffer, 0, n);
            }
            catch (SocketException) { }
            finally
            {
                s.Close();
                if (all.Length > 0) Received.Enqueue(all.ToArray());
            }
        }
    }
}
