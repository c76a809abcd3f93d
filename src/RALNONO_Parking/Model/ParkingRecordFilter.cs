using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 场内车辆记录查询条件
    /// </summary>
    public class ParkingRecordFilter
    {
        /// <summary>
        /// 车牌（LIKE 匹配串，按给定内容使用）
        /// </summary>
        public string CarNumber { get; set; }

        /// <summary>
        /// 入场时间起
        /// </summary>
        public DateTime? BeginInTime { get; set; }

        /// <summary>
        /// 入场时间止
        /// </summary>
        public DateTime? EndInTime { get; set; }
    }
}
