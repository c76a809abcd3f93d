/*
 * Serialisable online-device entry that sorts by device type.
 */
using System;

namespace RALNONO_Parking.Commons.ShareMem
{
    /// <summary>
    /// 在线设备
    /// </summary>
    [Serializable]
    public class OnlineDeviceNode : IComparable<OnlineDeviceNode>
    {
        /// <summary>
        /// 设备类型（首字母为类型代码）
        /// </summary>
        public string devicetype { get; set; }

        /// <summary>
        /// 按设备类型排序
        /// </summary>
        public int CompareTo(OnlineDeviceNode other)
        {
            // The comparison is ordinal and case-sensitive. A null devicetype sorts first, but a
            // null other throws NullReferenceException.
            return string.CompareOrdinal(devicetype, other.devicetype);
        }
    }
}
