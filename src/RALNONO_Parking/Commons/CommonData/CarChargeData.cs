namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 出场计费信息（JSON 报文）
    /// </summary>
    public class CarChargeData
    {
    }
}
