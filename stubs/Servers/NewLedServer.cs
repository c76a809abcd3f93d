// Stand-in for the "new protocol" LED screens (Socket_NewLed, UDP): frames 01 len(2) seq(2) 01 50 00 01 type station(2) "ABCD" cmd bodylen body CRC-16/XMODEM(2, big-endian); each frame is kept and answered with a status frame.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ObviTix.Stubs
{
    /// <summary>One frame received by a stand-in LED screen.</summary>
    public class NewLedFrame
    {
        public DateTime Time;
        /// <summary>The datagram as received.</summary>
        public byte[] Bytes;
        /// <summary>Header (01 … 01 50 00 01 … "ABCD"), length field and CRC are right.</summary>
        public bool Valid;
        public int Sequence;
        /// <summary>Screen type: 's' plate screen, 'b' number/arrow screen.</summary>
        public char Type;
        public int Station;
        public byte Command;
        public byte[] Body;
    }

    /// <summary>
    /// LED screens on 127.0.0.1 (UDP port 9410 by default; the program is given IP and port by its caller).
    /// Every datagram is kept in Frames and answered with the same header, command, data length 1 and a status
    /// byte at offset 18: 00 when the frame is valid, 01 otherwise, then the CRC.
    /// </summary>
    public static class NewLedServer
    {
        public const int DefaultPort = 9410;

        public static int Port { get; private set; }
        /// <summary>Every frame received, in order.</summary>
        public static ConcurrentQueue<NewLedFrame> Frames { get; private set; } = new ConcurrentQueue<NewLedFrame>();

        private static readonly object startLock = new object();
        private static UdpClient udp;

        /// <summary>Starts listening on 127.0.0.1:port; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            lock (startLock)
            {
                if (udp != null) return;
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                Port = port;
                new Thread(() => Serve(udp)) { IsBackground = true, Name = "NewLedServer" }.Start();
            }
        }

        /// <summary>CRC-16/XMODEM (polynomial 1021, start 0), as the screens check it.</summary>
        public static ushort Crc16(byte[] data, int length)
        {
            int crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i] << 8;
                for (int j = 0; j < 8; j++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return (ushort)crc;
        }

        private static void Serve(UdpClient u)
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] d;
                try { d = u.Receive(ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                NewLedFrame f = Parse(d);
                Frames.Enqueue(f);
                if (d.Length < 18) continue;
                byte[] reply = new byte[21];
                Array.Copy(d, reply, 17);
                reply[1] = 0;
                reply[2] = 21;
                reply[17] = 1;
                reply[18] = (byte)(f.Valid ? 0 : 1);
                ushort crc = Crc16(reply, 19);
                reply[19] = (byte)(crc >> 8);
                reply[20] = (byte)crc;
                try { u.Send(reply, reply.Length, from); } catch (SocketException) { }
            }
        }

        private static NewLedFrame Parse(byte[] d)
        {
            NewLedFrame f = new NewLedFrame { Time = DateTime.Now, Bytes = d };
            if (d.Length < 20) return f;
            f.Sequence = (d[3] << 8) | d[4];
            f.Type = (char)d[9];
            f.Station = (d[10] << 8) | d[11];
            f.Command = d[16];
            int bodyLength = Math.Min(d[17], d.Length - 20);
            f.Body = new byte[bodyLength];
            Array.Copy(d, 18, f.Body, 0, bodyLength);
            ushort crc = Crc16(d, d.Length - 2);
            f.Valid = d[0] == 0x01 && ((d[1] << 8) | d[2]) == d.Length && d[5] == 0x01 && d[6] == 0x50 && d[7] == 0 && d[8] == 0x01
                && d[12] == 'A' && d[13] == 'B' && d[14] == 'C' && d[15] == 'D' && d[17] == d.Length - 20
                && d[d.Length - 2] == (byte)(crc >> 8) && d[d.Length - 1] == (byte)crc;
            return f;
        }
    }
}
