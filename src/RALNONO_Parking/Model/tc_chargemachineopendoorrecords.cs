using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 自助收费机开门记录
    /// </summary>
    public class tc_chargemachineopendoorrecords
    {
        /// <summary>
        /// 开门类型
        /// </summary>
        public int OPenType { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 事件编号
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// 开门时间
        /// </summary>
        public DateTime OpenDate { get; set; }

        /// <summary>
        /// 终端编号
        /// </summary>
        public int StationNo { get; set; }
    }
}
