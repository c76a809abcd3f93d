using System;
using System.Text;

namespace Util
{
    /// <summary>
    /// 十六进制字符串与字节的转换、CRC16 校验
    /// </summary>
    public static class StringToByte
    {
        /// <summary>
        /// 字节数组前 length 个字节转大写十六进制字符串（每字节两位）
        /// </summary>
        public static string byteToHexStr(byte[] bytes, int length)
        {
            StringBuilder sb = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 十六进制字符串转字节数组（每两位一个字节，空格忽略，如 "1B 0D 00"）
        /// </summary>
        public static byte[] strToToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// 字符串按 Encoding.Default 编码后转十六进制字符串
        /// </summary>
        public static string Get_StrTo16No(string str)
        {
            byte[] bytes = Encoding.Default.GetBytes(str);
            return byteToHexStr(bytes, bytes.Length);
        }

        /// <summary>
        /// 从十六进制字符串中取第 startIndex 个字节（从 1 开始）起 Length 个字节的十六进制文本
        /// </summary>
        public static string Get_NewTetx(string message, int startIndex, int Length)
        {
            return message.Substring((startIndex - 1) * 2, Length * 2);
        }

        /// <summary>
        /// CRC-16/XMODEM：多项式 0x1021，初值 0x0000，不反转，无结果异或；
        /// 帧中按高字节在前写入（即 Socket_NewLed 的 cal_crc16）
        /// </summary>
        public static int GetCRC16(byte[] data, int length)
        {
            return ObviTix.Socket_NewLed.cal_crc16(data, length);
        }
    }
}
