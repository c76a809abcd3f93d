namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 当前登录操作员信息
    /// </summary>
    public static class OperatorInfo
    {
    }
}
