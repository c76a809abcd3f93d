using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 未上传停车信息平台的数据
    /// </summary>
    public class tc_notuploadshinoutrecords
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 上传数据
        /// </summary>
        public string SerialData { get; set; }

        /// <summary>
        /// 命令
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddDate { get; set; }

        /// <summary>
        /// 标志：0二进制平台，1DT平台
        /// </summary>
        public int Flag { get; set; }
    }
}
