namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 减免方式 tc_Charge_JM
    /// </summary>
    public class tc_Charge_JM
    {
        /// <summary>
        /// 减免方式ID
        /// </summary>
        public int JMTypeId { get; set; }

        /// <summary>
        /// 减免类别
        /// </summary>
        public int? JMKind { get; set; }

        /// <summary>
        /// 减免名称
        /// </summary>
        public string JMTypeName { get; set; }

        /// <summary>
        /// 减免时间
        /// </summary>
        public decimal? JMTime { get; set; }

        /// <summary>
        /// 优惠方式（全部免费、按时间、按折扣、按金额）
        /// </summary>
        public int discount_key { get; set; }

        /// <summary>
        /// 优惠值
        /// </summary>
        public decimal? discount_value { get; set; }
    }
}
