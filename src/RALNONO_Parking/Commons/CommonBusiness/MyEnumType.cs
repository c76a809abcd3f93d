namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 业务枚举
    /// </summary>
    public static class MyEnumType
    {
        /// <summary>
        /// 优惠方式（tc_Charge_JM.discount_key、行呗优惠券 discount_key）
        /// </summary>
        public enum ActivityReliefType
        {
            /// <summary>
            /// 全部免费
            /// </summary>
            全部免费 = 1,
            /// <summary>
            /// 按时间优惠，优惠值单位：分钟
            /// </summary>
            按时间优惠 = 2,
            /// <summary>
            /// 按折扣优惠，优惠值/100 为折数（如 800 即 8 折）
            /// </summary>
            按折扣优惠 = 3,
            /// <summary>
            /// 按金额优惠，优惠值单位：分
            /// </summary>
            按金额优惠 = 4
        }
    }
}
