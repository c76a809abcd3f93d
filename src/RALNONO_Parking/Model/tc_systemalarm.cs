using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 系统报警 tc_systemalarm
    /// </summary>
    public class tc_systemalarm
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int RecordID { get; set; }
        /// <summary>
        /// 通道编号
        /// </summary>
        public int ChannleID { get; set; }
        /// <summary>
        /// 终端编号
        /// </summary>
        public string StationNo { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        public int AlarmType { get; set; }
        /// <summary>
        /// 报警描述
        /// </summary>
        public string AlarmDesc { get; set; }
        /// <summary>
        /// 报警时间
        /// </summary>
        public DateTime AlarmDate { get; set; }
    }
}
