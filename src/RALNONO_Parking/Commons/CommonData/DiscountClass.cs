namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 行呗优惠券信息（服务端返回的 JSON）
    /// </summary>
    public class DiscountClass
    {
        /// <summary>
        /// 优惠类型
        /// </summary>
        public int discount_type { get; set; }
        /// <summary>
        /// 优惠名称
        /// </summary>
        public string discount_name { get; set; }
        /// <summary>
        /// 优惠券码
        /// </summary>
        public string discount_code { get; set; }
        /// <summary>
        /// 优惠标识
        /// </summary>
        public int discount_key { get; set; }
        /// <summary>
        /// 优惠值
        /// </summary>
        public int discount_value { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string mch_id { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string mch_name { get; set; }
        /// <summary>
        /// 卡券编号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡券名称
        /// </summary>
        public string card_name { get; set; }
    }
}
