namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 道闸控制信息（JSON 报文）
    /// </summary>
    public class OperateGateData
    {
    }
}
