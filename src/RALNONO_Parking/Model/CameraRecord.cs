using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 视频相机（车位相机）记录
    /// </summary>
    public class CameraRecord
    {
        /// <summary>
        /// 车牌号
        /// </summary>
        public string LicensePlateNumber { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }

        /// <summary>
        /// 车行区名称
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 图片名称
        /// </summary>
        public string ImgName { get; set; }

        /// <summary>
        /// 节点ID
        /// </summary>
        public int NodeID { get; set; }

        /// <summary>
        /// 泊位号
        /// </summary>
        public string ParkingNo { get; set; }

        /// <summary>
        /// 泊位（无泊位号时为 null）
        /// </summary>
        public Parking Parking { get; set; }
    }
}
