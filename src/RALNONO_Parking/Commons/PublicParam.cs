namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 公共参数（外部地址）
    /// </summary>
    public class PublicParam
    {
        /// <summary>
        /// 电子发票二维码地址
        /// </summary>
        public string qrcode_main_url { get; set; }

        /// <summary>
        /// XB 优惠码地址前缀
        /// </summary>
        public string xb_main_url { get; set; }

        /// <summary>
        /// XB 无牌车获取二维码地址
        /// </summary>
        public string xb_create_qrcode { get; set; }

        /// <summary>
        /// XB 无牌车获取 openid 地址
        /// </summary>
        public string xb_get_openid { get; set; }
    }
}
