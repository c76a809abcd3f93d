// Stand-in for the RV150 voice player (Send_RV150PlayVoideMessage, TCP): answers play/stop/pause/resume commands (1B 0D cmd …) with 1B 0D cmd 30, asks for the audio of a play command packet by packet (1B 0D 01 idx) and keeps the audio it was sent.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ObviTix.Stubs
{
    /// <summary>One command received by the stand-in player.</summary>
    public class RV150Command
    {
        public DateTime Time;
        /// <summary>00 play, 02 stop, 03 pause, 04 resume.</summary>
        public byte Command;
        /// <summary>The command bytes as received.</summary>
        public byte[] Bytes;
        /// <summary>Play: the audio length announced (4 bytes, big-endian).</summary>
        public int Length;
        /// <summary>Play: the audio received through the packet requests (Length bytes when complete).</summary>
        public byte[] Audio;
        /// <summary>Play: every packet came back with the right header.</summary>
        public bool Complete;
    }

    /// <summary>
    /// The player on 127.0.0.1 (TCP port 9412 by default; the program is given IP and port by its caller). The
    /// program sends one command per connection. Play (1B 0D 00 + length, 4 bytes big-endian) is answered
    /// 1B 0D 00 30, then packets 0, 1, … are requested one at a time with 1B 0D 01 idx(2 bytes); each answer is
    /// 1B 0D 01 idx 04 00 + 1024 bytes, of which the bytes up to the announced length are kept. Stop (02),
    /// pause (03) and resume (04) are answered 1B 0D cmd 30. Each command is kept in Commands when its
    /// connection ends.
    /// </summary>
    public static class RV150Server
    {
        public const int DefaultPort = 9412;
        /// <summary>Audio bytes per packet.</summary>
        public const int PacketSize = 1024;

        public static int Port => server.Port;
        /// <summary>Every command received, in order.</summary>
        public static ConcurrentQueue<RV150Command> Commands { get; private set; } = new ConcurrentQueue<RV150Command>();

        private static readonly StandIn server = new StandIn();

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "RV150Server", s => StandIn.Background("RV150Server.Client", () => Serve(s)));
        }

        private static void Serve(Socket s)
        {
            s.NoDelay = true;
            s.ReceiveTimeout = 10000;
            RV150Command c = null;
            try
            {
                using (NetworkStream stream = new NetworkStream(s, true))
                {
                    byte[] head = new byte[3];
                    if (!StandIn.ReadExactly(stream, head) || head[0] != 0x1B || head[1] != 0x0D) return;
                    c = new RV150Command { Time = DateTime.Now, Command = head[2], Bytes = head };
                    if (c.Command == 0x00)
                    {
                        byte[] len = new byte[4];
                        if (!StandIn.ReadExactly(stream, len)) return;
                        c.Bytes = new byte[] { head[0], head[1], head[2], len[0], len[1], len[2], len[3] };
                        c.Length = (len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3];
                        stream.Write(new byte[] { 0x1B, 0x0D, 0x00, 0x30 }, 0, 4);
                        Thread.Sleep(100); // the program reads each answer on its own
                        MemoryStream audio = new MemoryStream();
                        int packets = (c.Length + PacketSize - 1) / PacketSize;
                        bool ok = true;
                        for (int i = 0; i < packets; i++)
                        {
                            stream.Write(new byte[] { 0x1B, 0x0D, 0x01, (byte)(i >> 8), (byte)i }, 0, 5);
                            byte[] packet = new byte[7 + PacketSize];
                            if (!StandIn.ReadExactly(stream, packet)) { ok = false; break; }
                            ok &= packet[0] == 0x1B && packet[1] == 0x0D && packet[2] == 0x01 && packet[3] == (byte)(i >> 8) && packet[4] == (byte)i
                                && packet[5] == 0x04 && packet[6] == 0x00;
                            audio.Write(packet, 7, Math.Min(PacketSize, c.Length - i * PacketSize));
                        }
                        c.Audio = audio.ToArray();
                        c.Complete = ok && c.Audio.Length == c.Length;
                    }
                    else
                    {
                        stream.Write(new byte[] { 0x1B, 0x0D, head[2], 0x30 }, 0, 4);
                    }
                    byte[] rest = new byte[1];
                    while (stream.Read(rest, 0, 1) > 0) { }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                s.Close();
                if (c != null) Commands.Enqueue(c);
            }
        }
    }
}
