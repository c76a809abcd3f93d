/*
 * Searches the network for devices through TOCSSocket and collects those of selected type codes.
 * It can also write new network settings to a device and reboot it. FindDevices locks and clears a
 * shared list, then starts the search with three callbacks. OnFoundDeviceEx appends each matching
 * result, and OnFoundClose releases one hold on that list's lock. ConfigDevice and ReBoot address
 * a device by its MAC.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALNONO_Parking.DBUtility;
using RALNONO_Parking.Model;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using ObviTix;

namespace Util
{
    public static class DeviceConfigUtil
    {
        /// <summary>
        /// Held in static readonly fields, so the same delegate instances are passed to every
        /// search and stay referenced for the life of the class.
        /// </summary>
        public static readonly TOCSSocket.FoundDev found = new TOCSSocket.FoundDev(OnFoundDevice);
        public static readonly TOCSSocket.FoundDevEx foundex = new TOCSSocket.FoundDevEx(OnFoundDeviceEx);
        public static readonly TOCSSocket.FoundClose foundclose = new TOCSSocket.FoundClose(OnFoundClose);
        /// <summary>
        /// Shared by all searches and also used as the lock object. FindDevices returns this same
        /// list, not a copy.
        /// </summary>
        private static List<DeviceModel> deviceList = new List<DeviceModel>();

        /// <summary>
        /// Basic-format results are ignored; only OnFoundDeviceEx records devices.
        /// </summary>
        public static void OnFoundDevice(string MAC, string DevIP, string HostIP, string Submask, string Gateway, string pDNS, string bDNS, string SysKey, string ProxyDevNo, string DevNo, string Serial, int DevType, string Version)
        {
        }

        public static void OnFoundDeviceEx(string MAC, string IPAddress, int Port, string SubnetMask, string DefaultGateway,
    string FirstDNS, string SecondDNS, char FirstSrvType, string FirstSrvNo, string FirstSrvIP, int FirstSrvPort,
    char SecondSrvType, string SecondSrvNo, string SecondSrvIP, int SecondSrvPort, string DevNo, string SerialNumber,
    char DeviceType, int iDevType, string Version)
        {
            // Devices whose type code is not one of these five characters are skipped.
            if (DeviceType == 'g' || DeviceType == 'b' || DeviceType == 'Z' || DeviceType == 'R' || DeviceType == 's')
            {
                DeviceModel mod = new DeviceModel();
                // DevNo and both server numbers must be numeric text, or Convert.ToInt32 throws
                // inside the callback.
                mod.DeviceNo = Convert.ToInt32(DevNo);
                mod.MAC = MAC;
                mod.DeviceType = DeviceType;
                mod.SerialNumber = SerialNumber;
                mod.IPAddress = IPAddress;
                mod.Port = Port;
                mod.SubnetMask = SubnetMask;
                mod.DefaultGateway = DefaultGateway;
                mod.FirstDNS = FirstDNS;
                mod.SecondDNS = SecondDNS;
                mod.FirstSrvType = FirstSrvType;
                mod.FirstSrvNo = Convert.ToInt32(FirstSrvNo);
                mod.FirstSrvIP = FirstSrvIP;
                mod.FirstSrvPort = FirstSrvPort;
                mod.SecondSrvType = SecondSrvType;
                mod.SecondSrvNo = Convert.ToInt32(SecondSrvNo);
                mod.SecondSrvIP = SecondSrvIP;
                mod.SecondSrvPort = SecondSrvPort;
                mod.DeviceIPAddress = IPAddress;
                mod.Version = Version;
                deviceList.Add(mod);
            }
        }

        public static void OnFoundClose()
        {
            // Releases one hold on deviceList, pairing with the Enter at the start of FindDevices.
            // Monitor.Exit throws SynchronizationLockException if the calling thread does not own
            // the lock.
            Monitor.Exit(deviceList);
        }
        public static List<DeviceModel> FindDevices()
        {
            Monitor.Enter(deviceList);
            deviceList.Clear();
            TOCSSocket.FindDevice(found, foundex, foundclose);
            // Monitor is reentrant for its owning thread. Whether this Enter waits for
            // OnFoundClose therefore depends on which thread TOCSSocket uses to call it.
            Monitor.Enter(deviceList);
            Monitor.Exit(deviceList);
            return deviceList;
        }

        public static bool ConfigDevice(DeviceModel device)
        {
            // Device and server numbers are sent as three-digit text, so device 7 becomes "007".
            int result = TOCSSocket.ConfigDeviceEx(device.MAC, device.DeviceNo.ToString("D3"), device.IPAddress, device.Port, device.SubnetMask, device.DefaultGateway, device.FirstDNS, device.SecondDNS, device.FirstSrvType, device.FirstSrvNo.ToString("D3"), device.FirstSrvIP, device.FirstSrvPort, device.SecondSrvType, device.SecondSrvNo.ToString("D3"), device.SecondSrvIP, device.SecondSrvPort);
            // A nonzero result stops before the reboot. True needs both the configuration call and
            // the reboot to return 0.
            if (result != 0) return false;
            result = TOCSSocket.RebootDeviceEx(device.MAC);
            return result == 0;
        }
        public static void ReBoot(string mac)
        {
            // The reboot result is discarded.
            TOCSSocket.RebootDeviceEx(mac);
        }
    }
}
