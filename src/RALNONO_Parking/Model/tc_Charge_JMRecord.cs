using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 减免记录 tc_Charge_JMRecord
    /// </summary>
    public class tc_Charge_JMRecord
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int RecordID { get; set; }
        /// <summary>
        /// 收费记录编号（tc_chargerecordinfo.RecordId）
        /// </summary>
        public int ChargeRecordID { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }
        /// <summary>
        /// 卡号/入场小票号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }
        /// <summary>
        /// 减免方式ID
        /// </summary>
        public int JMTypeID { get; set; }
        /// <summary>
        /// 减免类别
        /// </summary>
        public int JMKind { get; set; }
        /// <summary>
        /// 减免名称
        /// </summary>
        public string JMTypeName { get; set; }
        /// <summary>
        /// 减免号（优惠券条码）
        /// </summary>
        public string JMNumber { get; set; }
        /// <summary>
        /// 减免时间（小时）
        /// </summary>
        public decimal JMTime { get; set; }
        /// <summary>
        /// 减免金额
        /// </summary>
        public decimal JMMoney { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal ChargeMoney { get; set; }
        /// <summary>
        /// 优惠规则ID
        /// </summary>
        public int DiscountRoleID { get; set; }
        /// <summary>
        /// 部门ID
        /// </summary>
        public int DeptID { get; set; }
        /// <summary>
        /// 优惠来源：空或 "0" 本地，"1" 行呗
        /// </summary>
        public string DiscountDataSource { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int OperatorID { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperatorDate { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceId { get; set; }
    }
}
