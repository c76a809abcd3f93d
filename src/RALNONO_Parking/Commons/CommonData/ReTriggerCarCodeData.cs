namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 二次触发车牌信息（JSON 报文）
    /// </summary>
    public class ReTriggerCarCodeData
    {
    }
}
