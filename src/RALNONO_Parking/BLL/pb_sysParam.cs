namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class pb_sysParam
    {
    }
}
