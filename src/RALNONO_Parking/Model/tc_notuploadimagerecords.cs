namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 未上传的进出图片
    /// </summary>
    public class tc_notuploadimagerecords
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 进出：0进场，1出场
        /// </summary>
        public int InOut { get; set; }

        /// <summary>
        /// 进出记录ID
        /// </summary>
        public int? InOutRecordID { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImgName { get; set; }
    }
}
