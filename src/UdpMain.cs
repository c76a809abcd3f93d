/*
 * Turns connection callbacks from the socket layer into static .NET events. The three readonly
 * delegate fields point at the callback methods so they can be passed to TOCSSocket. A register
 * callback first raises OnDeviceAccept and, unless a handler cancels it, then raises
 * OnDeviceRegister. A close callback raises OnDeviceClose. Every callback returns 0.
 */
using System;
using ObviTix.Events;
using System.Net;


namespace ObviTix
{
    /// <summary>
    /// 系统入口
    /// </summary>
    public class UdpMain
    {
        // 收到连接的通知委托
        public readonly static TOCSSocket.TRegisterFunction on_register = UdpLib_onRegister;
        public readonly static TOCSSocket.TAcceptFunction on_accept = UdpLib_onAccept;
        public readonly static TOCSSocket.TCloseFunction on_close = UdpLib_onClose;
        
        // 设备接入事件
        public static event EventHandler<DeviceAcceptEventArgs> OnDeviceAccept;

        /// <summary>
        /// 设备连接请求
        /// </summary>
        /// <param name="SockID"></param>
        /// <param name="RmtIP"></param>
        /// <param name="RmtPort"></param>
        /// <returns></returns>
        public static int UdpLib_onRegister(int SockID, string RmtIP, int RmtPort, char srcType, string stationNo)
        {
            // IPAddress.Parse throws on a malformed address, and that exception leaves the
            // callback before any event is raised.
            IPEndPoint epRemote = new IPEndPoint(IPAddress.Parse(RmtIP), RmtPort);
            
            DeviceAcceptEventArgs accept_e = new DeviceAcceptEventArgs(epRemote);
            if (OnDeviceAccept != null)
                OnDeviceAccept(null, accept_e);

            // All accept subscribers share one args object, so the last handler to set Cancel
            // decides whether registration is reported.
            if (!accept_e.Cancel)
            {
                // Convert.ToInt32 turns "12" into station 12; a non-numeric station number throws
                // here.
                DeviceRegisteEventArgs e = new DeviceRegisteEventArgs(srcType, Convert.ToInt32(stationNo), epRemote);
                if (OnDeviceRegister != null)
                    OnDeviceRegister(null, e);
            }

            return 0;
        }

        // 设备请求连接事件
        public static event EventHandler<DeviceRegisteEventArgs> OnDeviceRegister;

        /// <summary>
        /// 设备连接
        /// </summary>
        /// <param name="SockID"></param>
        /// <param name="RmtIP"></param>
        /// <param name="RmtPort"></param>
        /// <returns></returns>
        public static int UdpLib_onAccept(int SockID, string RmtIP, int RmtPort)
        {
            // An accept callback raises no event and only returns 0.
            return 0;
        }

        // 设备断开连接事件
        public static event EventHandler<DeviceCloseEventArgs> OnDeviceClose;

        public static int UdpLib_onClose(int SockID, string RmtIP, int RmtPort)
        {
            IPEndPoint epRemote = new IPEndPoint(IPAddress.Parse(RmtIP), RmtPort);
            DeviceCloseEventArgs e = new DeviceCloseEventArgs(epRemote);
            if (OnDeviceClose != null)
                OnDeviceClose(null, e);

            return 0;
        }

        int pcId;
        public int PCID
        {
            get { return pcId; }
        }

        /// <summary>
        /// Passes false so an override can tell finalization apart from an explicit Dispose call.
        /// </summary>
        ~UdpMain()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty here, so any cleanup comes only from overrides.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
