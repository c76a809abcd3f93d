using System;
using System.Collections.Generic;

namespace RALNONO_Parking.Commons.ShareMem
{
    /// <summary>
    /// 共享内存中的在线设备及故障设备列表
    /// </summary>
    [Serializable]
    public class OnlineDeviceList
    {
        /// <summary>
        /// 在线设备
        /// </summary>
        public Dictionary<string, OnlineDeviceNode> onlinedevs { get; set; } = new Dictionary<string, OnlineDeviceNode>();

        /// <summary>
        /// 故障设备
        /// </summary>
        public Dictionary<string, ErrorDeviceNode> errordevs { get; set; } = new Dictionary<string, ErrorDeviceNode>();
    }
}
