using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 闪付卡收费记录
    /// </summary>
    public class tc_flashcardchargeinfo
    {
        /// <summary>
        /// 车牌号码
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTm { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string ShopCode { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string StationNo { get; set; }

        /// <summary>
        /// 支付凭证号
        /// </summary>
        public string PayCode { get; set; }

        /// <summary>
        /// 银行卡号
        /// </summary>
        public string BankCode { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        public string PayType { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchCode { get; set; }

        /// <summary>
        /// 收费时间
        /// </summary>
        public DateTime ChargeDate { get; set; }

        /// <summary>
        /// 收费金额
        /// </summary>
        public decimal ChargeMount { get; set; }
    }
}
