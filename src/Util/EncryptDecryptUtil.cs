using System;
using System.Text;

namespace Util
{
    /// <summary>
    /// 登录信息编码
    /// </summary>
    public static class EncryptDecryptUtil
    {
        /// <summary>
        /// 字符串按 UTF-8 取字节后 Base64 编码（对端 Base64 解码即得原文）
        /// </summary>
        public static string EncryptString(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }
    }
}
