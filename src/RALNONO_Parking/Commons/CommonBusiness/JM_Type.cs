namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 减免类别（tc_Charge_JM.JMKind）
    /// </summary>
    public enum JM_Type
    {
        /// <summary>
        /// 优惠券
        /// </summary>
        优惠券 = 1
    }
}
