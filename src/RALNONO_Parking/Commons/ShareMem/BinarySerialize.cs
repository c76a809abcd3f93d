/*
 * Deserialises a byte buffer into T with BinaryFormatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RALNONO_Parking.Commons.ShareMem
{
    /// <summary>
    /// 二进制序列化（BinaryFormatter）
    /// </summary>
    public class BinarySerialize<T>
    {
        /// <summary>
        /// 反序列化；数据不是有效的 T（如共享内存尚未写入）时返回 default(T)
        /// </summary>
        public T DeSerialize(byte[] data)
        {
            // Every exception, including one from a null buffer, is swallowed, so callers cannot
            // tell invalid data from a stored default(T).
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    return (T)new BinaryFormatter().Deserialize(ms);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
