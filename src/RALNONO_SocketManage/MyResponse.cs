using Google.Protobuf;

namespace RALNONO_SocketManage
{
    /// <summary>
    /// 票箱服务应答（protobuf 报文，线格式经 CodedInputStream 手写，不用 protoc）
    /// 应答在 TCP 上以 ASCII 十进制总长度开头，长度数字后的换行符 0x0A 即本报文第 1 字段的 tag，
    /// 所以服务端必须写出第 1 字段（即使为空串）。未知字段跳过。
    /// <code>
    /// message MyResponse {
    ///   optional string IsSuccess = 1;   // "1" 成功
    /// }
    /// </code>
    /// </summary>
    public class MyResponse
    {
        /// <summary>
        /// 是否成功，"1" 为成功
        /// </summary>
        public string IsSuccess { get; private set; }

        private MyResponse()
        {
            IsSuccess = "";
        }

        /// <summary>
        /// 创建应答构造器
        /// </summary>
        public static Builder CreateBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// 应答构造器
        /// </summary>
        public class Builder
        {
            private MyResponse result = new MyResponse();

            public string IsSuccess { set { result.IsSuccess = value; } }

            /// <summary>
            /// 生成应答
            /// </summary>
            public MyResponse Build()
            {
                MyResponse built = result;
                result = new MyResponse();
                return built;
            }
        }

        /// <summary>
        /// 从 protobuf 字节解析
        /// </summary>
        public static MyResponse ParseFrom(byte[] data)
        {
            MyResponse response = new MyResponse();
            CodedInputStream input = new CodedInputStream(data);
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if (tag == WireFormat.MakeTag(1, WireFormat.WireType.LengthDelimited))
                {
                    response.IsSuccess = input.ReadString();
                }
                else
                {
                    input.SkipLastField();
                }
            }
            return response;
        }

        /// <summary>
        /// 文本形式（日志用）
        /// </summary>
        public override string ToString()
        {
            return "IsSuccess: " + IsSuccess;
        }
    }
}
