namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 通道
    /// </summary>
    public class tc_channel
    {
        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 识别器ID
        /// </summary>
        public int CameraID { get; set; }
    }
}
