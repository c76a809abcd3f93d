using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// 上海停车信息平台(直传)应答
    /// </summary>
    [DataContract]
    public class ShDTResponse
    {
        /// <summary>
        /// 命令号
        /// </summary>
        [DataMember(Order = 1)]
        public string code { get; set; }

        /// <summary>
        /// 公共应答
        /// </summary>
        [DataMember(Order = 2)]
        public CommResponse commResponse { get; set; }
    }
}
