/*
 * Carries the six string fields of a common request, each marked as a data member with a fixed
 * Order from 0 to 5, so serialized output keeps this sequence.
 */
using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// 上海停车信息平台(直传)公共请求
    /// </summary>
    [DataContract]
    public class CommRequest
    {
        [DataMember(Order = 0)]
        public string clientId { get; set; }

        [DataMember(Order = 1)]
        public string tsn { get; set; }

        [DataMember(Order = 2)]
        public string sim { get; set; }

        [DataMember(Order = 3)]
        public string psam { get; set; }

        [DataMember(Order = 4)]
        public string sysVer { get; set; }

        [DataMember(Order = 5)]
        public string appVer { get; set; }
    }
}
