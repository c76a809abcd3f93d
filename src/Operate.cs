using System.Collections.Generic;

namespace ObviTix
{
    /// <summary>
    /// 上海停车信息平台报文打包。帧格式与 Send_ParkingInfoPlatformMessage.CheckReceiveMessage 校验的相同：
    /// 字节 0-1：0xAA 0xA5；字节 2：数据长度 n；字节 3-12：保留，填 0x00；字节 13：命令（shcommand()）；
    /// 字节 14..13+n：数据；随后 3 字节：校验和（字节 2..13+n 之和的低 8 位）、结束符 0x55 0xAA。总长 n+17。
    /// 目前只打包 ShDateTime（程序只用到它）。
    /// </summary>
    public class Operate<T> where T : chCommand
    {
        /// <summary>
        /// 打包成一帧
        /// </summary>
        public List<byte> Packets(T data)
        {
            ShDateTime sd = data as ShDateTime;
            List<byte> body = GetData(sd);
            List<byte> frame = new List<byte>();
            frame.Add(0xAA);
            frame.Add(0xA5);
            frame.Add((byte)body.Count);
            frame.AddRange(new byte[10]);
            frame.Add(data.shcommand());
            frame.AddRange(body);
            byte sum = 0;
            for (int i = 2; i < frame.Count; i++)
            {
                sum += frame[i];
            }
            frame.Add(sum);
            frame.Add(0x55);
            frame.Add(0xAA);
            return frame;
        }

        /// <summary>
        /// 数据部分
        /// </summary>
        private List<byte> GetData(ShDateTime sd)
        {
            List<byte> body = new List<byte>();
            body.Add((byte)(sd.datetime.Year - 2000));
            body.Add((byte)sd.datetime.Month);
            body.Add((byte)sd.datetime.Day);
            body.Add((byte)sd.datetime.Hour);
            body.Add((byte)sd.datetime.Minute);
            body.Add((byte)sd.datetime.Second);
            return body;
        }
    }
}
