namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 用户操作类型
    /// </summary>
    public enum EnumActionType
    {
        远程操作
    }
}
