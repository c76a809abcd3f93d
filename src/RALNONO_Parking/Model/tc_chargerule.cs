namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 收费规则 tc_chargerule
    /// </summary>
    public class tc_chargerule
    {
        /// <summary>
        /// 收费规则编号
        /// </summary>
        public int ChargeRuleID { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>
        public string RuleName { get; set; }
        /// <summary>
        /// 免费分钟数（停车不超过此时长不收费）
        /// </summary>
        public int FreeMinutes { get; set; }
        /// <summary>
        /// 首段分钟数
        /// </summary>
        public int FirstMinutes { get; set; }
        /// <summary>
        /// 首段金额
        /// </summary>
        public decimal FirstMoney { get; set; }
        /// <summary>
        /// 之后每段分钟数
        /// </summary>
        public int UnitMinutes { get; set; }
        /// <summary>
        /// 之后每段金额
        /// </summary>
        public decimal UnitMoney { get; set; }
        /// <summary>
        /// 每 24 小时封顶金额（0 不封顶）
        /// </summary>
        public decimal DayMaxMoney { get; set; }
    }
}
