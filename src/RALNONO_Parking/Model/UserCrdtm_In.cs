using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 自助机查车记录
    /// </summary>
    public class UserCrdtm_In
    {
        /// <summary>
        /// 车牌号
        /// </summary>
        public string CarCode { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime CrdTm { get; set; }

        /// <summary>
        /// 序号（从 1 开始）
        /// </summary>
        public int orderId { get; set; }

        /// <summary>
        /// 车辆图片
        /// </summary>
        public string CarImage { get; set; }

        /// <summary>
        /// 车行区名称
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 泊位号
        /// </summary>
        public string ParkingNo { get; set; }
    }
}
