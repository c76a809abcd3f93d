namespace Parking_UploadDataToYouCaiService
{
    /// <summary>
    /// 上传优财的进出记录数据（JSON 报文）
    /// </summary>
    public class SendDataToYouCai
    {
    }
}
