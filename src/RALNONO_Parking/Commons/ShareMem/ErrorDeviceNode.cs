using System;

namespace RALNONO_Parking.Commons.ShareMem
{
    /// <summary>
    /// 故障设备
    /// </summary>
    [Serializable]
    public class ErrorDeviceNode
    {
        /// <summary>
        /// 设备IP
        /// </summary>
        public string stationip { get; set; }

        /// <summary>
        /// 设备端口
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 运行状态
        /// </summary>
        public int runstate { get; set; }
    }
}
