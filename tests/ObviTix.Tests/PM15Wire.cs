/*
 * Builds, sends and reads PM15 frames over a TCP link to the local listener, and encodes and
 * decodes the body fields. Ask calls Send, which writes a Frame. It then reads one frame with
 * ReadFrame, whose length field tells how much to read, and returns only the reply's body. Text,
 * Bcd, U32 and Cat build and parse body fields, with strings in GBK. Every check is an xUnit
 * assertion, so a malformed reply fails the calling test at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using RALNONO_Parking.Commons;
using Util;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// PM15 frames: "PM15" | station 2 | length 2 | command 1 | body | CRC16, to and from the PM15 TCP listener.
    /// </summary>
    public static class PM15Wire
    {
        /// <summary>The stations' text encoding: the ANSI code page of the lot's Chinese Windows PC.</summary>
        public static readonly Encoding Gbk = Encoding.GetEncoding(936);

        public static TcpClient Connect()
        {
            TcpClient client = new TcpClient("127.0.0.1", Host.Get_PM15Sercice_Port());
            client.ReceiveTimeout = 20000;
            return client;
        }

        public static byte[] Frame(int station, int command, byte[] body, bool badCrc = false)
        {
            List<byte> f = new List<byte>(Encoding.ASCII.GetBytes("PM15"));
            // The length field counts the whole frame: 4 magic, 2 station, 2 length, 1 command and
            // 2 CRC bytes make the 11, so a 3-byte body gives 14.
            int length = 11 + body.Length;
            f.AddRange(new[] { (byte)(station >> 8), (byte)station, (byte)(length >> 8), (byte)length, (byte)command });
            f.AddRange(body);
            // The CRC covers everything written so far, magic included; XOR with a nonzero mask
            // always changes it, so badCrc sends a frame whose CRC cannot match.
            int crc = StringToByte.GetCRC16(f.ToArray(), f.Count) ^ (badCrc ? 0x5A5A : 0);
            f.Add((byte)(crc >> 8));
            f.Add((byte)crc);
            return f.ToArray();
        }

        public static void Send(TcpClient client, int station, int command, byte[] body)
        {
            byte[] frame = Frame(station, command, body);
            client.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>Reads one whole frame and checks its CRC.</summary>
        public static byte[] ReadFrame(TcpClient client)
        {
            byte[] head = Read(client, 8);
            Assert.Equal("PM15", Encoding.ASCII.GetString(head, 0, 4));
            // Rebuilds the length big-endian from bytes 6 and 7 and reads the rest; for a 14-byte
            // frame that is 6 more bytes.
            byte[] all = head.Concat(Read(client, (head[6] << 8 | head[7]) - 8)).ToArray();
            Assert.Equal(StringToByte.GetCRC16(all, all.Length - 2), all[all.Length - 2] << 8 | all[all.Length - 1]);
            return all;
        }

        /// <summary>Sends one frame and returns the body of the reply (same station and command).</summary>
        public static byte[] Ask(TcpClient client, int station, int command, byte[] body)
        {
            Send(client, station, command, body);
            byte[] r = ReadFrame(client);
            Assert.Equal(station, r[4] << 8 | r[5]);
            Assert.Equal(command, r[8]);
            // Drops the 9 header bytes and the 2 CRC bytes, leaving only the body.
            return r.Skip(9).Take(r.Length - 11).ToArray();
        }

        private static byte[] Read(TcpClient client, int count)
        {
            byte[] buffer = new byte[count];
            // Loops because one stream read may return fewer bytes than asked; a read of 0 means
            // the peer closed, which fails the test.
            for (int read = 0, n; read < count; read += n)
                Assert.True((n = client.GetStream().Read(buffer, read, count - read)) > 0, "connection closed");
            return buffer;
        }

        public static byte[] Text(string s, int size)
        {
            byte[] b = new byte[size];
            // Pads with zero bytes to the fixed field size; a string whose GBK bytes exceed size
            // makes CopyTo throw.
            Gbk.GetBytes(s).CopyTo(b, 0);
            return b;
        }

        public static string Text(byte[] b, int offset, int size)
        {
            return Gbk.GetString(b, offset, size).Replace("\0", "");
        }

        public static byte[] Bcd(DateTime t)
        {
            return StringToByte.strToToHexByte(t.ToString("yyyyMMddHHmmss"));
        }

        public static byte[] U32(int v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        public static int U32(byte[] b, int offset)
        {
            // A first byte of 0x80 or more gives a negative int.
            return b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3];
        }

        /// <summary>Concatenates byte arrays, strings (GBK) and single bytes.</summary>
        public static byte[] Cat(params object[] parts)
        {
            List<byte> list = new List<byte>();
            foreach (object p in parts)
            {
                if (p is byte[] bytes) list.AddRange(bytes);
                else if (p is string s) list.AddRange(Gbk.GetBytes(s));
                else list.Add(Convert.ToByte(p));
            }
            return list.ToArray();
        }
    }
}
