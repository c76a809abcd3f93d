// Stand-in record for the lane-camera library: one gate command a stand-in camera received (kept in AbstractCamera.ReceivedCommands).
using System;

namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 相机收到的一条开闸指令
    /// </summary>
    public class GateCommand
    {
        /// <summary>
        /// 收到指令的相机类名
        /// </summary>
        public string CameraKind { get; set; }

        /// <summary>
        /// 相机编号
        /// </summary>
        public string CameraID { get; set; }

        /// <summary>
        /// 开闸类型
        /// </summary>
        public OpenGateType OpenType { get; set; }

        /// <summary>
        /// 通道号
        /// </summary>
        public int ChannelID { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public int OperatorID { get; set; }

        /// <summary>
        /// 触发车牌
        /// </summary>
        public string TriggerCarcode { get; set; }

        /// <summary>
        /// 触发时间
        /// </summary>
        public DateTime? TriggerEvent { get; set; }

        /// <summary>
        /// 原因
        /// </summary>
        public string Reasons { get; set; }
    }
}
