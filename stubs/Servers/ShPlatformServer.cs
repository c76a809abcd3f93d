// Stand-in for the Shanghai parking-info platform's binary TCP service (Send_ParkingInfoPlatformMessage): AA A5 frames sent as ASCII hex text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ObviTix.Stubs
{
    /// <summary>
    /// One AA A5 frame: AA A5 len, 10 header bytes (3..12), command (13), len data bytes (14..), 3 trailing bytes;
    /// total = 17 + len. On the wire each byte is two ASCII hex digits.
    /// </summary>
    public class ShFrame
    {
        public DateTime Time;
        /// <summary>True for a frame the stand-in received, false for one it sent.</summary>
        public bool Incoming;
        /// <summary>The whole frame.</summary>
        public byte[] Bytes;
        public byte Command;
        public byte[] Data;
        /// <summary>The hex text as it went over the wire.</summary>
        public string Hex;
    }

    /// <summary>
    /// The platform on 127.0.0.1 (port 9300 by default). It checks each frame the way the program's own
    /// receive code does (AA A5, byte 2 = total − 17; the program checks no sum) and that the command is one
    /// the program sends (0x81 entry, 0x82 exit, 0x83 spaces, 0x84 state, 0x85 clock answer), keeps it, and
    /// answers with command (cmd − 0x80) and data [cmd − 0x80, status]: the program wakes its waiter under
    /// data[0] + 0x80 and takes 01 00 / 02 00 / 03 00 / 04 00 as accepted (any 2 bytes for 0x85).
    /// Status is 00, or 01 when the frame carries no data. Frames that fail a check are kept in Rejected, unanswered.
    /// </summary>
    public static class ShPlatformServer
    {
        public const int DefaultPort = 9300;

        public static int Port => server.Port;
        /// <summary>Every well-formed frame received and every frame sent, in order.</summary>
        public static ConcurrentQueue<ShFrame> Frames { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>Well-formed frames received with 0x81 (entry records).</summary>
        public static ConcurrentQueue<ShFrame> InRecords { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>Well-formed frames received with 0x82 (exit records).</summary>
        public static ConcurrentQueue<ShFrame> OutRecords { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>Well-formed frames received with 0x83 (free spaces).</summary>
        public static ConcurrentQueue<ShFrame> SpaceNums { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>Well-formed frames received with 0x84 (system state).</summary>
        public static ConcurrentQueue<ShFrame> SysStates { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>The program's 0x85 frames (its clock after a 0x05 command).</summary>
        public static ConcurrentQueue<ShFrame> ClockAnswers { get; private set; } = new ConcurrentQueue<ShFrame>();
        /// <summary>Text received that failed a check (hex text as received).</summary>
        public static ConcurrentQueue<string> Rejected { get; private set; } = new ConcurrentQueue<string>();

        /// <summary>Pause before answering (none: the program registers its waiter before it sends).</summary>
        public static int ReplyDelayMs = 0;
        /// <summary>When above 0, each frame's hex text goes out in two writes 100 ms apart, the first of this many characters.</summary>
        public static int SplitReplyAt = 0;
        /// <summary>Least gap between two frames sent on one connection: the program takes each read as one frame.</summary>
        public static int SendGapMs = 100;

        private static readonly StandIn server = new StandIn();
        private static readonly StandInConnections<Connection> connections = new StandInConnections<Connection>();
        /// <summary>Header bytes 3..12 of the last frame received, used for frames the platform starts.</summary>
        private static byte[] lastHeader = new byte[10];

        /// <summary>True while the program holds a connection.</summary>
        public static bool Connected => connections.Connected;

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Tcp(port, "ShPlatformServer", s => connections.Accept(s, "ShPlatformServer.Receive", ReceiveLoop));
        }

        /// <summary>Stops listening and closes the program's connection.</summary>
        public static void Stop()
        {
            server.Stop(connections.CloseAll);
        }

        /// <summary>Forgets every frame kept.</summary>
        public static void Reset()
        {
            Frames = new ConcurrentQueue<ShFrame>();
            InRecords = new ConcurrentQueue<ShFrame>();
            OutRecords = new ConcurrentQueue<ShFrame>();
            SpaceNums = new ConcurrentQueue<ShFrame>();
            SysStates = new ConcurrentQueue<ShFrame>();
            ClockAnswers = new ConcurrentQueue<ShFrame>();
            Rejected = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Sends the clock command 0x05 (data: year − 2000, month, day, hour, minute, second) to the connected
        /// program. The program sets its clock and answers 0x85 some 30 s later (see ClockAnswers, WaitClockAnswer).
        /// Returns the frame sent, or null when no program is connected.
        /// </summary>
        public static ShFrame SendClockCommand(DateTime time)
        {
            Connection c = connections.Current;
            if (c == null || !c.Open) return null;
            byte[] data = { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second };
            return c.SendFrame(BuildFrame(lastHeader, 0x05, data));
        }

        /// <summary>Waits for a 0x85 frame received after the call began; null when none came in time.</summary>
        public static ShFrame WaitClockAnswer(int timeoutMs)
        {
            DateTime since = DateTime.Now;
            DateTime end = since.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                ShFrame f = ClockAnswers.LastOrDefault(x => x.Time >= since);
                if (f != null) return f;
                Thread.Sleep(100);
            }
            return ClockAnswers.LastOrDefault(x => x.Time >= since);
        }

        /// <summary>
        /// Builds a frame: AA A5 len, header (10 bytes), command, data, then 3 trailing bytes: the 8-bit sum
        /// of bytes 2 to the end of the data, 00, 00 (the program checks none of them).
        /// </summary>
        public static byte[] BuildFrame(byte[] header, byte command, byte[] data)
        {
            List<byte> f = new List<byte> { 0xAA, 0xA5, (byte)data.Length };
            f.AddRange(header.Take(10));
            while (f.Count < 13) f.Add(0);
            f.Add(command);
            f.AddRange(data);
            byte sum = 0;
            for (int i = 2; i < f.Count; i++) sum += f[i];
            f.Add(sum);
            f.Add(0);
            f.Add(0);
            return f.ToArray();
        }

        #region connection and framing

        private class Connection : StandInConnection
        {
            public ShFrame SendFrame(byte[] frame)
            {
                string hex = ToHex(frame);
                byte[] bytes = Encoding.ASCII.GetBytes(hex);
                lock (SendLock)
                {
                    WaitGap(SendGapMs);
                    int split = SplitReplyAt;
                    if (split > 0 && split < bytes.Length)
                    {
                        Sock.Send(bytes, 0, split, SocketFlags.None);
                        Thread.Sleep(100);
                        Sock.Send(bytes, split, bytes.Length - split, SocketFlags.None);
                    }
                    else
                    {
                        Sock.Send(bytes);
                    }
                    LastSend = DateTime.Now;
                }
                ShFrame f = new ShFrame { Time = DateTime.Now, Incoming = false, Bytes = frame, Command = frame[13], Data = frame.Skip(14).Take(frame[2]).ToArray(), Hex = hex };
                Frames.Enqueue(f);
                return f;
            }
        }

        private static string ToHex(byte[] b)
        {
            return string.Concat(b.Select(x => x.ToString("X2")));
        }

        private static void ReceiveLoop(Connection c)
        {
            StringBuilder text = new StringBuilder();
            byte[] chunk = new byte[4096];
            while (true)
            {
                int n = c.Sock.Receive(chunk);
                if (n <= 0) break;
                text.Append(Encoding.ASCII.GetString(chunk, 0, n));
                byte[] frame;
                while ((frame = TakeFrame(text)) != null)
                {
                    Handle(c, frame);
                }
            }
        }

        private static bool IsHex(char ch)
        {
            return (ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'F') || (ch >= 'a' && ch <= 'f');
        }

        /// <summary>
        /// Cuts one whole frame off the front of the hex text; null when it needs more. Text that does not
        /// start with AAA5 or is not hex goes to Rejected up to the next AAA5.
        /// </summary>
        private static byte[] TakeFrame(StringBuilder text)
        {
            while (true)
            {
                if (text.Length < 6) return null;
                string s = text.ToString();
                bool startOk = string.Compare(s, 0, "AAA5", 0, 4, StringComparison.OrdinalIgnoreCase) == 0 && IsHex(s[4]) && IsHex(s[5]);
                if (!startOk)
                {
                    int next = s.IndexOf("AAA5", 1, StringComparison.OrdinalIgnoreCase);
                    Rejected.Enqueue(next < 0 ? s : s.Substring(0, next));
                    text.Remove(0, next < 0 ? s.Length : next);
                    continue;
                }
                int len = Convert.ToByte(s.Substring(4, 2), 16);
                int chars = (17 + len) * 2;
                if (s.Length < chars) return null;
                string hex = s.Substring(0, chars);
                if (!hex.All(IsHex))
                {
                    Rejected.Enqueue(hex);
                    text.Remove(0, chars);
                    continue;
                }
                text.Remove(0, chars);
                byte[] frame = new byte[17 + len];
                for (int i = 0; i < frame.Length; i++) frame[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                return frame;
            }
        }

        private static void Handle(Connection c, byte[] frame)
        {
            byte cmd = frame[13];
            ConcurrentQueue<ShFrame> kept;
            switch (cmd)
            {
                case 0x81: kept = InRecords; break;
                case 0x82: kept = OutRecords; break;
                case 0x83: kept = SpaceNums; break;
                case 0x84: kept = SysStates; break;
                case 0x85: kept = ClockAnswers; break;
                default: Rejected.Enqueue(ToHex(frame)); return;
            }
            byte[] data = frame.Skip(14).Take(frame[2]).ToArray();
            ShFrame f = new ShFrame { Time = DateTime.Now, Incoming = true, Bytes = frame, Command = cmd, Data = data, Hex = ToHex(frame) };
            Frames.Enqueue(f);
            kept.Enqueue(f);
            byte[] header = frame.Skip(3).Take(10).ToArray();
            lastHeader = header;

            byte answered = (byte)(cmd - 0x80);
            byte status = (byte)(data.Length > 0 ? 0x00 : 0x01);
            Thread.Sleep(ReplyDelayMs);
            c.SendFrame(BuildFrame(header, answered, new byte[] { answered, status }));
        }

        #endregion
    }
}
