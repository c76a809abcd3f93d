using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// 上海停车信息平台(直传)公共应答
    /// </summary>
    [DataContract]
    public class CommResponse
    {
        /// <summary>
        /// "1" 为成功
        /// </summary>
        [DataMember(Order = 0)]
        public string result { get; set; }
    }
}
