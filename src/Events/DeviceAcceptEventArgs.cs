/*
 * Carries the endpoint or device properties of an incoming client connection to event handlers,
 * which can refuse the connection through the inherited Cancel flag.
 */
using System.ComponentModel;
using System.Net;
using ObviTix.Entity;

namespace ObviTix.Events
{
    /// <summary>
    /// 设备端用于初始化客户端连接的事件参数类
    /// </summary>
    public class DeviceAcceptEventArgs : CancelEventArgs, IDeviceEventArgs
    {
        private DevicePropertys devicePropertys = null;
        /// <summary>
        /// 创造用于设备端初始化服务端连接的事件参数对象
        /// </summary>
        /// <param name="ipEndPoint">客户端的终结点信息</param>
        public DeviceAcceptEventArgs(IPEndPoint ipEndPoint)
        {
            // Wraps the bare endpoint in a DevicePropertys built with the fixed values 'X' and 0.
            devicePropertys = new DevicePropertys('X', 0, ipEndPoint);
        }

        public DeviceAcceptEventArgs(DevicePropertys devicePropertys)
        { 
            // The object is stored as given; a null passed here is returned unchanged by the
            // property.
            this.devicePropertys=devicePropertys;
        }
       
        /// <summary>
        /// 获取设备端属性
        /// </summary>
        public DevicePropertys DevicePropertys
        {
            get
            {
                return devicePropertys;
            }
        }
    }
}
