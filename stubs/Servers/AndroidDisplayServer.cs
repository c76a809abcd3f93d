// Stand-in for the Android pay display (Send_AndroidMessage, TCP port 8090, fixed in the program): keeps each message and confirms an image message with 01 + its car id; Start also puts the cmd.exe and adb stand-ins (stubbin/) on PATH.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;

namespace ObviTix.Stubs
{
    /// <summary>
    /// The display on 127.0.0.1:8090 (the program sends to ConfigInfo.PadShowIp:8090). A message whose first
    /// 4 bytes are a BCD length of 1031 or more is a display frame (length, command, plate, in-time, now, amount,
    /// discount text, entry photo) and is read to that length; any other is an image message (plate 10, in-time 7,
    /// car id 4 BCD, image length 4 BCD, image), read to its image length and answered 01 + the car id.
    /// Each message is kept in Messages. The program's connect probe (no bytes) is ignored.
    /// </summary>
    public static class AndroidDisplayServer
    {
        /// <summary>Port written in the program (Send_AndroidMessage.SendMessage).</summary>
        public const int DefaultPort = 8090;

        public static int Port => server.Port;
        /// <summary>Every message received, in order.</summary>
        public static ConcurrentQueue<byte[]> Messages { get; private set; } = new ConcurrentQueue<byte[]>();
        /// <summary>Folder of the cmd.exe and adb stand-ins (they write cmd_calls.txt and adb_calls.txt there).</summary>
        public static readonly string StubBinDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubbin");

        private static readonly StandIn server = new StandIn();

        /// <summary>Starts listening on 127.0.0.1:port and puts StubBinDir first on this process's PATH; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "AndroidDisplayServer", s => StandIn.Background("AndroidDisplayServer.Client", () => Serve(s)),
                () => Environment.SetEnvironmentVariable("PATH", StubBinDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH")));
        }

        /// <summary>BCD bytes as a number; -1 if a nibble is not a digit.</summary>
        private static long Bcd(byte[] b, int offset, int count)
        {
            long v = 0;
            for (int i = offset; i < offset + count; i++)
            {
                int hi = b[i] >> 4, lo = b[i] & 0x0F;
                if (hi > 9 || lo > 9) return -1;
                v = v * 100 + hi * 10 + lo;
            }
            return v;
        }

        private static void Serve(Socket s)
        {
            try
            {
                using (NetworkStream stream = new NetworkStream(s, true))
                {
                    while (true)
                    {
                        byte[] head = new byte[4];
                        if (!StandIn.ReadExactly(stream, head, 0)) return;
                        long length = Bcd(head, 0, 4);
                        if (length >= 1031)
                        {
                            byte[] frame = new byte[length];
                            Array.Copy(head, frame, 4);
                            if (!StandIn.ReadExactly(stream, frame, 4)) return;
                            Messages.Enqueue(frame);
                            continue;
                        }
                        byte[] fields = new byte[25];
                        Array.Copy(head, fields, 4);
                        if (!StandIn.ReadExactly(stream, fields, 4)) return;
                        long imageLength = Bcd(fields, 21, 4);
                        if (imageLength < 0) return;
                        byte[] message = new byte[25 + imageLength];
                        Array.Copy(fields, message, 25);
                        if (!StandIn.ReadExactly(stream, message, 25)) return;
                        Messages.Enqueue(message);
                        stream.Write(new byte[] { 0x01, fields[17], fields[18], fields[19], fields[20] }, 0, 5);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                s.Close();
            }
        }
    }
}
