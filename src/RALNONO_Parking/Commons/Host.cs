/*
 * Gives the local IPv4 address, reads listening ports from configuration and probes reachability
 * by ping or TCP connect. Every member is static and keeps no state. Each probe blocks the caller
 * until it succeeds or its timeouts run out.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 本机地址、监听端口（取自 App.config 的 AppSettings）与网络连通检测
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// 本机第一个 IPv4 地址，没有则 127.0.0.1
        /// </summary>
        public static string GetHostIP()
        {
            // Addresses are taken in the order DNS returns them, and IPv6 ones are skipped.
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip.ToString();
            }
            return "127.0.0.1";
        }

        /// <summary>
        /// 收费机（PM15）TCP 监听端口，AppSettings["PM15ServicePort"]
        /// </summary>
        public static int Get_PM15Sercice_Port()
        {
            // A missing key gives null, which Convert.ToInt32 turns into 0, while a non-numeric
            // value throws FormatException. The other port readers behave the same way.
            return Convert.ToInt32(ConfigurationManager.AppSettings["PM15ServicePort"]);
        }

        /// <summary>
        /// 自助缴费机 UDP 监听端口，AppSettings["UdpServicePort"]
        /// </summary>
        public static int Get_ServicePort_Udp()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["UdpServicePort"]);
        }

        /// <summary>
        /// 手持机 TCP 监听端口，AppSettings["MobileServicePort"]
        /// </summary>
        public static int Get_MobileService_Port()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["MobileServicePort"]);
        }

        /// <summary>
        /// ping 最多 times 次（每次超时 timeOut 毫秒），有一次通即返回 true
        /// </summary>
        public static bool TestNetConnected(string ip, int timeOut, int times)
        {
            using (Ping ping = new Ping())
            {
                // A times value of 0 or less returns false without pinging. Otherwise the call can
                // block for up to times × timeOut ms; for example, 3 tries of 1000 ms take about 3
                // s.
                for (int i = 0; i < times; i++)
                {
                    // A PingException counts as a failed try, while other exceptions propagate.
                    try
                    {
                        if (ping.Send(ip, timeOut).Status == IPStatus.Success)
                            return true;
                    }
                    catch (PingException)
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// ping 一次
        /// </summary>
        public static bool PingIP(string ip)
        {
            return TestNetConnected(ip, 1000, 1);
        }

        /// <summary>
        /// 在 timeOut 毫秒内能否建立 TCP 连接（连上即关闭）
        /// </summary>
        public static bool SocketConnect(IPEndPoint endPoint, int timeOut)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    IAsyncResult result = socket.BeginConnect(endPoint, null, null);
                    // The wait handle also signals when the connect fails, so Connected must be
                    // checked. On timeout, the pending connect is abandoned when the socket is
                    // disposed.
                    if (result.AsyncWaitHandle.WaitOne(timeOut) && socket.Connected)
                    {
                        socket.EndConnect(result);
                        return true;
                    }
                }
                catch (SocketException)
                {
                }
                return false;
            }
        }
    }
}
