/*
 * Event data that carries a DevicePropertys for a device. It is either passed in whole, or built
 * from a type character, an id and an endpoint. It is set once in the constructor and exposed
 * read-only.
 */
using System;
using System.Net;
using ObviTix.Entity;

namespace ObviTix.Events
{
    public class DeviceRegisteEventArgs : EventArgs,IDeviceEventArgs
    {
        private DevicePropertys devicePropertys = null;
        public DeviceRegisteEventArgs(char devType, int devId, IPEndPoint ipEndPoint)
        {
            devicePropertys = new DevicePropertys(devType, devId, ipEndPoint);
        }
        public DeviceRegisteEventArgs(DevicePropertys devicePropertys)
        {
            this.devicePropertys = devicePropertys;
        }
        public DevicePropertys DevicePropertys
        {
            get { return this.devicePropertys; }
        }
    }
}
