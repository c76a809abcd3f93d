using System.Runtime.Serialization;

namespace ObviTix
{
    /// <summary>
    /// 上海停车信息平台(直传)停车记录
    /// </summary>
    [DataContract]
    public class CommParkingRecord
    {
    }
}
