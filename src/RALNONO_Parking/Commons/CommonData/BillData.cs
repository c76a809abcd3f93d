/*
 * Holds one parking payment as plain settable properties, filled in one go by the constructor.
 * Nothing here computes or checks amounts: ReceivableAmount, PaidAmount and ReliefAmount are
 * stored as given and are not derived from ReliefList or from each other.
 */
using System;
using System.Collections.Generic;
using RALNONO_Parking.Commons.CommonBusiness;

namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 账单：一次停车的一笔缴费（车辆、金额、减免）
    /// </summary>
    public class BillData
    {
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 卡号/入场小票号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }
        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }
        /// <summary>
        /// 收费规则编号
        /// </summary>
        public int ChargeRuleID { get; set; }
        /// <summary>
        /// 缴费（计费截止）时间
        /// </summary>
        public DateTime OutTime { get; set; }
        /// <summary>
        /// 减免名称，为 null 时由减免信息生成
        /// </summary>
        public string ReductionName { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal ReceivableAmount { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// 减免金额
        /// </summary>
        public decimal ReliefAmount { get; set; }
        /// <summary>
        /// 减免信息（可为 null）
        /// </summary>
        public List<MallConsumerReliefModel> ReliefList { get; set; }

        /// <summary>
        /// Copies every argument into the property of the same name without validation. ReliefList
        /// keeps the caller's list reference, so later changes to that list show through this bill,
        /// and a null list stays null.
        /// </summary>
        public BillData(string UserName, string Serial, string CarCode, DateTime InTime, int ChargeRuleID, DateTime OutTime, string ReductionName,
            decimal ReceivableAmount, decimal PaidAmount, decimal ReliefAmount, List<MallConsumerReliefModel> ReliefList)
        {
            // this. is required because each parameter shadows the property of the same name.
            this.UserName = UserName;
            this.Serial = Serial;
            this.CarCode = CarCode;
            this.InTime = InTime;
            this.ChargeRuleID = ChargeRuleID;
            this.OutTime = OutTime;
            this.ReductionName = ReductionName;
            this.ReceivableAmount = ReceivableAmount;
            this.PaidAmount = PaidAmount;
            this.ReliefAmount = ReliefAmount;
            this.ReliefList = ReliefList;
        }
    }
}
