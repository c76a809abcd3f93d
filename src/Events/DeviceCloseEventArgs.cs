/*
 * Event data that carries a DevicePropertys. It is either passed in whole, or built from an
 * endpoint alone with type 'X' and id 0. It is set once at construction and is read-only after
 * that.
 */
using System;
using System.Net;
using ObviTix.Entity;

namespace ObviTix.Events
{
    public class DeviceCloseEventArgs : EventArgs, IDeviceEventArgs
    {
        private DevicePropertys devicePropertys=null;
        public DeviceCloseEventArgs(IPEndPoint ipEndPoint)
        {
            devicePropertys = new DevicePropertys('X', 0, ipEndPoint);
        }
        public DeviceCloseEventArgs(DevicePropertys devicePropertys)
        {
            this.devicePropertys = devicePropertys;
        }
        public DevicePropertys DevicePropertys
        {
            get { return this.devicePropertys; }
        }
    }
}
