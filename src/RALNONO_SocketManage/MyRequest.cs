/*
 * Encodes a ticket-box request in protobuf wire format by hand. Values live in an object array
 * indexed by field number, where null means unset. The nested Builder writes into a private
 * instance through typed setters, and Build hands that instance over. ToByteArray walks fields 1
 * to 27 and picks each wire type from the stored value's runtime type, a few getters read selected
 * fields back, and ToString renders the set fields for logs.
 */
using System.IO;
using System.Text;
using Google.Protobuf;

namespace RALNONO_SocketManage
{
    /// <summary>
    /// 票箱服务请求（protobuf 报文，线格式经 CodedOutputStream 手写，不用 protoc）
    /// 只写入设置过的字段，按字段号从小到大写出；string 为长度定界，int32/bool 为 varint。
    /// <code>
    /// message MyRequest {
    ///   optional string StrType              = 1;
    ///   optional string CommandType          = 2;
    ///   optional string StationNo            = 3;
    ///   optional string StationType          = 4;
    ///   optional string TicketBoxLedOrder    = 5;
    ///   optional string TicketBoxLedDisplay1 = 6;
    ///   optional string TicketBoxLedText1    = 7;
    ///   optional string TicketBoxLedDisplay2 = 8;
    ///   optional string TicketBoxLedText2    = 9;
    ///   optional string TicketBoxMode        = 10;
    ///   optional string TicketBoxWav         = 11;
    ///   optional string ShowLedNumber        = 12;
    ///   optional string Isin                 = 13;
    ///   optional string CurrentTime          = 14;
    ///   optional bool   IsRemoteCard         = 15;
    ///   optional string KeyParam             = 16;
    ///   optional int32  Sector               = 17;
    ///   optional int32  Online               = 18;
    ///   optional int32  CheckRepeat          = 19;
    ///   optional string CarCode              = 20;
    ///   optional string Mode                 = 21;
    ///   optional string IChannelID           = 22;
    ///   optional string ImageName            = 23;
    ///   optional string OperatorId           = 24;
    ///   optional string SegTime1             = 25;
    ///   optional string SegTime2             = 26;
    ///   optional int32  Interval             = 27;
    /// }
    /// </code>
    /// </summary>
    public class MyRequest
    {
        /// <summary>
        /// FieldCount equals the highest field number. The arrays have FieldCount + 1 slots so that
        /// an index equals its field number, and slot 0 stays unused.
        /// </summary>
        private const int FieldCount = 27;
        /// <summary>
        /// Names[i] is the name of field i and is read only by ToString; the leading null fills
        /// slot 0.
        /// </summary>
        private static readonly string[] Names = { null,
            "StrType", "CommandType", "StationNo", "StationType", "TicketBoxLedOrder", "TicketBoxLedDisplay1",
            "TicketBoxLedText1", "TicketBoxLedDisplay2", "TicketBoxLedText2", "TicketBoxMode", "TicketBoxWav",
            "ShowLedNumber", "Isin", "CurrentTime", "IsRemoteCard", "KeyParam", "Sector", "Online", "CheckRepeat",
            "CarCode", "Mode", "IChannelID", "ImageName", "OperatorId", "SegTime1", "SegTime2", "Interval" };
        /// <summary>
        /// Each slot holds a boxed string, int or bool, or null when unset. Setting a string
        /// property to null clears the field.
        /// </summary>
        private readonly object[] fields = new object[FieldCount + 1];

        /// <summary>
        /// Private, so instances come only from the Builder.
        /// </summary>
        private MyRequest()
        {
        }

        #region 字段读取（本机处理票箱请求时使用）
        /// <summary>
        /// Getters return null for unset fields, and only some fields have a getter.
        /// </summary>
        public string StrType { get { return fields[1] as string; } }
        public string StationNo { get { return fields[3] as string; } }
        public string StationType { get { return fields[4] as string; } }
        public string TicketBoxLedOrder { get { return fields[5] as string; } }
        public string TicketBoxLedDisplay1 { get { return fields[6] as string; } }
        public string TicketBoxLedText1 { get { return fields[7] as string; } }
        public string TicketBoxLedDisplay2 { get { return fields[8] as string; } }
        public string TicketBoxLedText2 { get { return fields[9] as string; } }
        public string TicketBoxMode { get { return fields[10] as string; } }
        public string TicketBoxWav { get { return fields[11] as string; } }
        public string CarCode { get { return fields[20] as string; } }
        public string Mode { get { return fields[21] as string; } }
        /// <summary>
        /// An unset Interval reads as 0, the same as an explicit 0, although only the explicit 0 is
        /// written to the wire.
        /// </summary>
        public int Interval { get { return fields[27] is int ? (int)fields[27] : 0; } }
        #endregion

        /// <summary>
        /// 创建请求构造器
        /// </summary>
        public static Builder CreateBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// 序列化为 protobuf 字节
        /// </summary>
        public byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                CodedOutputStream output = new CodedOutputStream(ms);
                // Ascending field order gives a fixed byte layout. Only null is skipped, so 0,
                // false and empty strings are still written.
                for (int i = 1; i <= FieldCount; i++)
                {
                    object value = fields[i];
                    if (value is string)
                    {
                        // The tag is (field << 3) | wire type: field 1 with the string "A" gives
                        // 0x0A, then length 0x01, then 0x41.
                        output.WriteTag(i, WireFormat.WireType.LengthDelimited);
                        output.WriteString((string)value);
                    }
                    else if (value is int)
                    {
                        // Field 17 Sector = 5 gives tag 136, written as the varint 0x88 0x01 and
                        // followed by 0x05. A negative int32 takes ten bytes.
                        output.WriteTag(i, WireFormat.WireType.Varint);
                        output.WriteInt32((int)value);
                    }
                    else if (value is bool)
                    {
                        output.WriteTag(i, WireFormat.WireType.Varint);
                        // true is written as 1 and false as 0.
                        output.WriteBool((bool)value);
                    }
                }
                // CodedOutputStream buffers internally, so without Flush, ToArray would miss the
                // last bytes.
                output.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 文本形式（日志用）：每个已设置字段一行 "字段名: 值"
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= FieldCount; i++)
            {
                if (fields[i] != null)
                {
                    // Values go through object.ToString, so a bool prints as True or False, and an
                    // empty request returns an empty string.
                    sb.Append(Names[i]).Append(": ").Append(fields[i]).Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 请求构造器
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Setters write straight into this instance; only Build detaches it.
            /// </summary>
            private MyRequest result = new MyRequest();

            /// <summary>
            /// Setters are write-only. Each stores the value boxed under its field number, and its
            /// C# type decides the wire type later.
            /// </summary>
            public string StrType { set { result.fields[1] = value; } }
            public string CommandType { set { result.fields[2] = value; } }
            public string StationNo { set { result.fields[3] = value; } }
            public string StationType { set { result.fields[4] = value; } }
            public string TicketBoxLedOrder { set { result.fields[5] = value; } }
            public string TicketBoxLedDisplay1 { set { result.fields[6] = value; } }
            public string TicketBoxLedText1 { set { result.fields[7] = value; } }
            public string TicketBoxLedDisplay2 { set { result.fields[8] = value; } }
            public string TicketBoxLedText2 { set { result.fields[9] = value; } }
            public string TicketBoxMode { set { result.fields[10] = value; } }
            public string TicketBoxWav { set { result.fields[11] = value; } }
            public string ShowLedNumber { set { result.fields[12] = value; } }
            public string Isin { set { result.fields[13] = value; } }
            public string CurrentTime { set { result.fields[14] = value; } }
            public bool IsRemoteCard { set { result.fields[15] = value; } }
            public string KeyParam { set { result.fields[16] = value; } }
            public int Sector { set { result.fields[17] = value; } }
            public int Online { set { result.fields[18] = value; } }
            public int CheckRepeat { set { result.fields[19] = value; } }
            public string CarCode { set { result.fields[20] = value; } }
            public string Mode { set { result.fields[21] = value; } }
            public string IChannelID { set { result.fields[22] = value; } }
            public string ImageName { set { result.fields[23] = value; } }
            public string OperatorId { set { result.fields[24] = value; } }
            public string SegTime1 { set { result.fields[25] = value; } }
            public string SegTime2 { set { result.fields[26] = value; } }
            public int Interval { set { result.fields[27] = value; } }

            /// <summary>
            /// 生成请求
            /// </summary>
            public MyRequest Build()
            {
                // Because a new instance is swapped in, later setter calls on this builder do not
                // change the returned request. Building again without setting anything yields an
                // empty request.
                MyRequest built = result;
                result = new MyRequest();
                return built;
            }
        }
    }
}
