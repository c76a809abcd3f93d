using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 视频识别区域车场记录
    /// </summary>
    public class AreaVideoRecord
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
        public int NodeId { get; set; }
    }
}
