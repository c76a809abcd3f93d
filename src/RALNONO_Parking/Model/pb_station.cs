namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 工作站（收费机、票箱等终端）
    /// </summary>
    public class pb_station
    {
        /// <summary>
        /// 记录ID（设备ID）
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 终端编号
        /// </summary>
        public string StationNo { get; set; }

        /// <summary>
        /// 终端名称
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// 终端类型
        /// </summary>
        public string StationType { get; set; }

        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelID { get; set; }
    }
}
