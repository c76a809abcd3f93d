// Stand-in for RALNONO_Parking.Commons.VideoRecognition.AbstractCamera (lane-camera library): keeps the gate commands it receives and answers success.
using System;
using System.Collections.Generic;

namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 相机基类（替身）
    /// </summary>
    public abstract class AbstractCamera
    {
        /// <summary>
        /// 所有替身相机收到的开闸指令，按收到顺序
        /// </summary>
        public static readonly List<GateCommand> ReceivedCommands = new List<GateCommand>();

        /// <summary>
        /// 相机是否已连接：替身总是已连接
        /// </summary>
        public virtual bool IsConnect(string cameraID)
        {
            return true;
        }

        /// <summary>
        /// 开关闸：记下指令，返回 0（成功）
        /// </summary>
        public virtual int OperateGate(string cameraID, OpenGateType openType, int channelID, string imagePath, int operatorID, string triggerCarcode, DateTime? triggerEvent, string reasons)
        {
            GateCommand command = new GateCommand();
            command.CameraKind = GetType().Name;
            command.CameraID = cameraID;
            command.OpenType = openType;
            command.ChannelID = channelID;
            command.ImagePath = imagePath;
            command.OperatorID = operatorID;
            command.TriggerCarcode = triggerCarcode;
            command.TriggerEvent = triggerEvent;
            command.Reasons = reasons;
            lock (ReceivedCommands)
            {
                ReceivedCommands.Add(command);
            }
            return 0;
        }
    }
}
