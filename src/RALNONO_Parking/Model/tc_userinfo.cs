namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 长期用户 tc_userinfo
    /// </summary>
    public class tc_userinfo
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int RecordID { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }
        /// <summary>
        /// 收费规则编号
        /// </summary>
        public int ChargeRuleID { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
    }
}
