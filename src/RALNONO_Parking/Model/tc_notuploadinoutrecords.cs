using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 未上传手机平台的进出记录
    /// </summary>
    public class tc_notuploadinoutrecords
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 停车场编号
        /// </summary>
        public string ParkingID { get; set; }

        /// <summary>
        /// 进出记录ID
        /// </summary>
        public int InOutRecordID { get; set; }

        /// <summary>
        /// 进出时间
        /// </summary>
        public DateTime InOutTime { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string licensePlateNumber { get; set; }

        /// <summary>
        /// 图片名
        /// </summary>
        public string ImgName { get; set; }

        /// <summary>
        /// 进出：0进场，1出场
        /// </summary>
        public int InOut { get; set; }
    }
}
