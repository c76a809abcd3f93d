using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 未上传手机平台的纠正车牌记录
    /// </summary>
    public class tc_notuploadcorrectcarcode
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
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string licensePlateNumber { get; set; }
    }
}
