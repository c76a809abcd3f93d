namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 免密支付信息（JSON 报文）
    /// </summary>
    public class NonSecretPay
    {
    }
}
