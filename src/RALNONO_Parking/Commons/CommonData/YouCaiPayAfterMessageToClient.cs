namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 优财后付费提示信息（JSON 报文）
    /// </summary>
    public class YouCaiPayAfterMessageToClient
    {
    }
}
