using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 车辆触发记录
    /// </summary>
    public class tc_cartriggerrecords
    {
        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// 车辆图片
        /// </summary>
        public string CarImage { get; set; }

        /// <summary>
        /// 触发时间
        /// </summary>
        public DateTime? TriggerDate { get; set; }
    }
}
