namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 欠费信息（JSON 报文）
    /// </summary>
    public class ArrearData
    {
    }
}
