namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 车辆进场信息（JSON 报文）
    /// </summary>
    public class TriggerCarCodeInData
    {
    }
}
