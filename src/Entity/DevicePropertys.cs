/*
 * Holds a device's type character, number and network endpoint, which are set only by the
 * constructor and are read-only outside the class through private setters.
 */
using System.Net;

namespace ObviTix.Entity
{
    /// <summary>
    /// 设备端属性
    /// </summary>
    public class DevicePropertys
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public char DevType { get; private set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DevId { get; private set; }
        /// <summary>
        /// 设备终结点
        /// </summary>
        public IPEndPoint IPEndPoint { get; private set; }

        /// <summary>
        /// Stores the arguments unchanged and unchecked; the endpoint object is shared by
        /// reference, not copied.
        /// </summary>
        public DevicePropertys(char devType, int devId, IPEndPoint ipEndPoint)
        {
            DevType = devType;
            DevId = devId;
            IPEndPoint = ipEndPoint;
        }
    }
}
