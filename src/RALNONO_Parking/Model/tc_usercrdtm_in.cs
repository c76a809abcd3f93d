using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 场内车辆（入场记录） tc_usercrdtm_in
    /// </summary>
    public class tc_usercrdtm_in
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
        /// 入场时间
        /// </summary>
        public DateTime Crdtm { get; set; }
        /// <summary>
        /// 卡号/入场小票号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 入场通道编号
        /// </summary>
        public int ChannelID { get; set; }
        /// <summary>
        /// 停车场编号
        /// </summary>
        public int ParkingLotID { get; set; }
        /// <summary>
        /// 收费规则编号（tc_chargerule.ChargeRuleID）
        /// </summary>
        public int ChargeRuleID { get; set; }
        /// <summary>
        /// 入场图片路径
        /// </summary>
        public string ImagePath { get; set; }
    }
}
