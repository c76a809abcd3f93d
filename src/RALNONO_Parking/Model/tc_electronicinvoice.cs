using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 电子发票
    /// </summary>
    public class tc_electronicinvoice
    {
        /// <summary>
        /// 收费记录ID
        /// </summary>
        public int BusinessId { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime Crdtm { get; set; }

        /// <summary>
        /// 开票状态
        /// </summary>
        public int InvoiceStatus { get; set; }

        /// <summary>
        /// 发票类型
        /// </summary>
        public int InvoiceType { get; set; }

        /// <summary>
        /// 是否已上传
        /// </summary>
        public bool IsUpLoad { get; set; }
    }
}
