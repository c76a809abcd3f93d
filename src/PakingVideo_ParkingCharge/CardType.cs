namespace PakingVideo_ParkingCharge
{
    /// <summary>
    /// 卡类型（存于 tc_chargerecordinfo.CardType）
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// 临时车
        /// </summary>
        临时车 = 0
    }
}
