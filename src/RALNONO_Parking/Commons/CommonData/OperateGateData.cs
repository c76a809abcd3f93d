namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 道闸控制信息（JSON 报文）
    /// </summary>
    public class OperateGateData
    {
        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 开闸类型
        /// </summary>
        public OpenGateType OpenGateType { get; set; }

        /// <summary>
        /// 开闸人（0 为当前登录操作员）
        /// </summary>
        public int OperatorID { get; set; }

        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }
    }
}
