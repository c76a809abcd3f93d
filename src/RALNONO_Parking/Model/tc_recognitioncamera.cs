namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 识别器（相机）
    /// </summary>
    public class tc_recognitioncamera
    {
        /// <summary>
        /// 识别器ID
        /// </summary>
        public int CameraID { get; set; }

        /// <summary>
        /// 相机品牌类型
        /// </summary>
        public int CameraBrandType { get; set; }
    }
}
