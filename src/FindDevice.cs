/*
 * Polls a shared-memory block once a second and turns it into static HTML table rows and a
 * per-category device count string. The block is deserialized into an OnlineDeviceList, which
 * lists online devices and faulty devices. A separate network discovery hands three static
 * delegates to TOCSSocket.FindDevice. These fill two MAC-keyed dictionaries (found for TCP-style
 * reports, foundEx for UDP-style ones) and set a completion flag. SaveDevice then configures a MAC
 * from those dictionaries through the matching TOCSSocket call and reboots the device on success.
 * All state is static and shared, and Find_Device must clear it before a discovery so the
 * callbacks start from empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.Net.Sockets;
using RALNONO_Parking.Commons.ShareMem;
using RALNONO_Parking.Commons;

namespace ObviTix
{
    public class FindDevice
    {
        /// <summary>
        /// Rows of the form
        /// &lt;tr&gt;&lt;td&gt;&lt;img/&gt;&lt;/td&gt;&lt;td&gt;devicetype&lt;/td&gt;&lt;/tr&gt;,
        /// one per online device. Each pass resets this to empty before rebuilding it, so a reader
        /// on another thread can briefly see no rows.
        /// </summary>
        public static string online_device_tbody = "";
        /// <summary>
        /// Object-literal text with eight counters, e.g. {all_count:'全部 3', mj_count:'门禁 2', ...
        /// other_count:'其他 1'}, rebuilt on every pass.
        /// </summary>
        public static string online_device_count = "";
        /// <summary>
        /// Holds "0" when there are no faulty devices, otherwise rows of station IP, port and run
        /// state; readers must treat "0" as a sentinel rather than HTML.
        /// </summary>
        public static string error_device_tbody = "";

        public static ShareMem share = new ShareMem();
        /// <summary>
        /// Reused buffer sized to the whole shared block; every pass reads all ShareMem.MemSize
        /// bytes into it.
        /// </summary>
        public static byte[] byReadFromShareMem = new byte[ShareMem.MemSize];

        /// <summary>
        /// Turns the buffer into an OnlineDeviceList; a null result makes the pass publish only the
        /// zeroed defaults.
        /// </summary>
        static BinarySerialize<OnlineDeviceList> serial = new BinarySerialize<OnlineDeviceList>();
        /// <summary>
        /// Never returns because the loop has no exit, so a caller has to run it on its own thread.
        /// </summary>
        public static void get_connected_device_list()
        {
            int total = 0;  // 总的在线设备数
            int mj_sum = 0; // 门禁控制器
            int kq_sum = 0; // 考勤机
            int xf_sum = 0; // 消费机
            int tc_sum = 0; // 停车系统设备
            int tk_sum = 0; // 梯控设备
            int vi_sum = 0; // 访客控制器
            int other = 0;  // 其他类型设备
            StringBuilder tmpsb = new StringBuilder();
            while (true)
            {
                DateTime now = DateTime.Now;
                // Forces a collection only during the first three seconds of each hour; with the
                // one-second sleep this can fire on two or three consecutive passes.
                if (now.Minute == 0 && now.Second < 3)
                    System.GC.Collect();
                total = 0;
                mj_sum = 0;
                kq_sum = 0;
                xf_sum = 0;
                tc_sum = 0;
                tk_sum = 0;
                vi_sum = 0;
                other = 0;
                // Defaults are published before reading, so if deserialization yields null,
                // readers see zero counts, no rows and no faulty devices.
                error_device_tbody = "0";
                online_device_tbody = "";//每次刷新都清空在线设备信息。

                string tmpstr = "{";
                string fmtstr = "all_count:'全部 {0}', mj_count:'门禁 {1}', kq_count:'考勤 {2}', xf_count:'消费 {3}', tc_count:'停车 {4}', tk_count:'梯控 {5}', vi_count:'访客 {6}',other_count:'其他 {7}'";
                // Every counter is still zero here, so this publishes the all-zero count string.
                online_device_count = tmpstr + string.Format(fmtstr
                    , new object[] { total, mj_sum, kq_sum, xf_sum, tc_sum, tk_sum, vi_sum, other }) + "}";

                OnlineDeviceList odl;
                share.Read(ref byReadFromShareMem, 0, ShareMem.MemSize);
                odl = serial.DeSerialize(byReadFromShareMem);
                if (odl != null)
                {
                    // The builder is reused across passes and cleared before each table is built.
                    tmpsb.Length = 0;
                    // Copies the dictionary values and sorts them with OnlineDeviceNode's own
                    // ordering, so rows appear in that order rather than dictionary order.
                    List<OnlineDeviceNode> tmplist = new List<OnlineDeviceNode>(odl.onlinedevs.Values);
                    tmplist.Sort();

                    string img = "";
                    foreach (OnlineDeviceNode node in tmplist)
                    {
                        total++;
                        // Only the first character of devicetype picks the icon and category, so
                        // devicetype must be non-empty.
                        switch (node.devicetype[0])
                        {
                            case 'A':
                                img = "imgs/mj.gif";
                                mj_sum++;
                                break;
                            case 'K':
                                img = "imgs/kq.gif";
                                kq_sum++;
                                break;
                            case 'T':
                                img = "imgs/tc.gif";
                                tc_sum++;
                                break;
                            // 'X' gets an icon but no category counter, so it ends up in the
                            // derived "other" count.
                            case 'X':
                                img = "imgs/ac.gif";
                                break;
                            // 'C' and 'D' both count as consumption devices, with different icons.
                            case 'C':
                                img = "imgs/xc.gif";
                                xf_sum++;
                                break;
                            case 'D':
                                img = "imgs/xd.gif";
                                xf_sum++;
                                break;
                            case 'V':
                                img = "imgs/vi.gif";
                                vi_sum++;
                                break;
                            case 'H':
                                img = "imgs/ic_tk.gif";
                                tk_sum++;
                                break;
                            case 'G':
                                img = "imgs/id_tk.gif";
                                tk_sum++;
                                break;
                            // 'O' is counted with 'H' and 'G' under the elevator total.
                            case 'O':
                                img = "imgs/o.gif";
                                tk_sum++;
                                break;
                            // 'M' has no counter of its own and lands in "other".
                            case 'M':
                                img = "imgs/m.gif";
                                break;
                            case 'R':
                                img = "imgs/m.gif";
                                // 'R' still gets a table row, but the decrement cancels the
                                // total++ above, so it is counted nowhere.
                                total--;
                                break;
                            default:
                                // Unknown letters produce a row with an empty img src and are
                                // counted in "other".
                                img = "";
                                break;
                        }
                        tmpsb.Append(string.Format("<tr><td><img src='{0}' /></td><td>{1}</td></tr>", img, node.devicetype));
                    }
                    // Derived count, e.g. nodes A, A, X, M, R give total 4 and mj 2, so other = 4
                    // - 2 = 2 (X and M).
                    other = total - mj_sum - kq_sum - xf_sum - tc_sum - tk_sum - vi_sum;
                    tmpstr = "{";
                    fmtstr = "all_count:'全部 {0}', mj_count:'门禁 {1}', kq_count:'考勤 {2}', xf_count:'消费 {3}', tc_count:'停车 {4}', tk_count:'梯控 {5}', vi_count:'访客 {6}',other_count:'其他 {7}'";
                    online_device_count = tmpstr + string.Format(fmtstr
                        , new object[] { total, mj_sum, kq_sum, xf_sum, tc_sum, tk_sum, vi_sum, (other < 0 ? 0 : other) }) + "}";
                    online_device_tbody = tmpsb.ToString();
                    // Cleared again so the same builder can collect the faulty-device rows.
                    tmpsb.Length = 0;
                    // 故障设备
                    foreach (KeyValuePair<string, ErrorDeviceNode> item in odl.errordevs)
                    {
                        tmpsb.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>"
                            , item.Value.stationip, item.Value.port, item.Value.runstate));
                    }
                    // Keeps the "0" sentinel when the error dictionary is empty, even though the
                    // builder would give an empty string.
                    if (odl.errordevs.Count == 0) error_device_tbody = "0";
                    else error_device_tbody = tmpsb.ToString();
                }
                // Sets the one-second poll interval; published values can lag the shared memory by
                // about this much.
                System.Threading.Thread.Sleep(1000);
            }//while
        }

        /// <summary>
        /// The three callbacks live in static fields so the same delegate instances stay referenced
        /// for as long as the class is loaded.
        /// </summary>
        static TOCSSocket.FoundDev foundf = new TOCSSocket.FoundDev(found);
        static TOCSSocket.FoundClose closef = new TOCSSocket.FoundClose(foundclose);
        static TOCSSocket.FoundDevEx foundfEx = new TOCSSocket.FoundDevEx(foundEx);
        /// <summary>
        /// One record built by found from a TCP-style discovery report; img and description are
        /// derived from iType.
        /// </summary>
        public struct FOUND_DEVICE_STRUCT
        {
            public string MAC;       // MAC
            public string IP;     // IP
            public string HostIP;   // 主机IP
            public string Submask;     // 子网掩码
            public string Gateway;     // 网关
            public string pDNS;       // 首选DNS
            public string bDNS;       // 备用DNS
            public string SysKey;     // 授权密钥
            public string ProxyDevNo;  // 上级设备编号
            public string DevNo;
            public string Serial;     // 产线序列号
            public string Ver;        // 设备版本号
            public string description;  // 设备类型描述
            public string img;          // 设备图标
            public string devType;      // 设备类型数字

            public int iType;      // 设备类型整数
            public int devport;    // 设备口号
            public int hostport;

            /// <summary>
            /// False for every record found creates; it separates these records from the UDP ones.
            /// </summary>
            public bool isUdpDevice;// 是否是udp升级方式设备
        }

        /// <summary>
        /// Record built by foundEx; the p-prefixed and b-prefixed fields take foundEx's pHost* and
        /// bHost* arguments.
        /// </summary>
        public struct FOUND_DEVICE_UDP_STRUCT
        {
            public string devIP;     // IP
            public string devNo;     // 设备编号
            public string devType;   // 设备类型
            public string pDNS;      // 首选DNS
            public string bDNS;      // 备用DNS
            public string pType;
            public string pIP;
            public string bType;
            public string bIP;
            public string pNo;
            public string bNo;
            public string mac;       // MAC
            public string serial;     // 产线序列号
            public string SubMask;      // 子网掩码
            public string Gateway;     // 网关
            public string img;          // 设备图标
            public string description;  // 设备类型描述
            public string ver;
            
            public int iType;      // 设备类型整数
            public int devPort;
            public int pPort;
            public int bPort;

            public bool isUdpDevice;// 是否是udp升级方式设备
        }
        /// <summary>
        /// Keyed by MAC string; the first report for a MAC wins and later reports of a stored MAC
        /// are ignored.
        /// </summary>
        public static Dictionary<string, FOUND_DEVICE_UDP_STRUCT> found_device_udp_list = new Dictionary<string, FOUND_DEVICE_UDP_STRUCT>();
        public static Dictionary<string, FOUND_DEVICE_STRUCT> found_device_list = new Dictionary<string, FOUND_DEVICE_STRUCT>();
        /// <summary>
        /// Set true by foundclose and reset to false by Find_Device, so callers can poll it to tell
        /// when discovery has ended.
        /// </summary>
        public static bool is_success = false;
        /// <summary>
        /// Set to null by Find_Device and created lazily on the first kept device, so it stays null
        /// when nothing matching was found.
        /// </summary>
        public static List<string> list_mac = new List<string>();
        public static List<string> list_udp_mac = new List<string>();

        /// <summary>
        /// Returns at once after starting discovery on a background thread, which does not keep the
        /// process alive; completion is signalled through is_success.
        /// </summary>
        public void Thread_FindDevice()
        {
            Thread th = new Thread(new ThreadStart(Find_Device));
            th.IsBackground = true;
            th.Start();
        }

        public void Find_Device()
        {
            // Resetting comes first because found and foundEx add into these collections as soon
            // as discovery starts.
            list_mac = null;
            list_udp_mac = null;
            is_success = false;
            found_device_list.Clear();
            found_device_udp_list.Clear();
            TOCSSocket.FindDevice(foundf, foundfEx, closef);
        }

        /// <summary>
        /// Ignores MACs already stored, then derives the icon and description from iType, but only
        /// stores types 15 to 18.
        /// </summary>
        public static void found(string MAC, string IP, string HostIP, string Submask, string Gateway,
                                    string pDNS    ,  string bDNS     ,  string SysKey   ,  string ProxyDevNo,
		                             string DevNo      ,  string Serial   ,  int iType, string Ver)
        {
            FOUND_DEVICE_STRUCT fds;

            if (!found_device_list.ContainsKey(MAC))
            {
                fds = new FOUND_DEVICE_STRUCT();
                fds.MAC = MAC;
                fds.IP = IP;
                fds.HostIP = HostIP;
                fds.Submask = Submask;
                fds.Gateway = Gateway;
                fds.pDNS = pDNS;
                fds.bDNS = bDNS;
                fds.SysKey = SysKey;
                fds.ProxyDevNo = ProxyDevNo;
                fds.DevNo = DevNo;
                fds.Serial = Serial;
                fds.iType = iType;
                fds.Ver = Ver;
                fds.isUdpDevice = false;// 扫描到的是tcp设备
                // Type 9 splits on Ver's first character: 'P' gives devType "P", anything else
                // gives "T". Ver must be non-empty for this case.
                switch (fds.iType)
                {
                    case 5: fds.img = @"imgs\mj.gif";
                        fds.description = "门禁控制器"; break;
                    case 8: fds.img = @"imgs\kq.gif";
                        fds.description = "考勤机"; break;
                    case 9: fds.img = @"imgs\tc.gif";
                        if (fds.Ver[0] == 'P')
                        {
                            fds.devType = "P";
                            fds.description = "场内控制器";
                        }
                        else
                        {
                            fds.description = "通道控制器";
                            fds.devType = "T";
                        }
                        break;
                    case 14: fds.img = @"imgs\ac.gif";
                        fds.description = "区域控制器"; break;
                    case 6: fds.img = @"imgs\xc.gif";
                        fds.description = "IC消费机"; break;
                    case 7: fds.img = @"imgs\xd.gif";
                        fds.description = "ID消费机"; break;
                    case 12: fds.img = @"imgs\vi.gif";
                        fds.description = "访客控制器"; break;
                    case 11: fds.img = @"imgs\ic_tk.gif";
                        fds.description = "IC电梯控制器"; break;
                    case 10: fds.img = @"imgs\id_tk.gif";
                        fds.description = "ID电梯控制器"; break;
                    case 13: fds.img = @"imgs\o.gif";
                        fds.description = "调度型电梯"; break;
                    // Types 15 to 18 get a devType letter and a description but no icon.
                    case 15: fds.description = "udp条屏"; fds.devType = "L"; break;
                    case 16: fds.description = "入口控制机"; fds.devType = "B"; break;
                    case 17: fds.description = "出口控制机"; fds.devType = "E"; break;
                    case 18: fds.description = "通用控制机"; fds.devType = "D"; break;
                    default: fds.img = ""; fds.description = "未知控制器"; break;
                }

                // Other types are classified but discarded. Because nothing is stored for them, a
                // repeat report of the same MAC is processed again.
                if (fds.iType == 15 || fds.iType == 16 || fds.iType == 17 || fds.iType == 18)
                {
                    if (list_mac == null)
                    {
                        list_mac = new List<string>();
                    }
                    list_mac.Add(MAC);
                    found_device_list[MAC] = fds;
                }
            }

        }

        /// <summary>
        /// Marks discovery as finished; callers watching is_success rely on this being called.
        /// </summary>
        public static void foundclose()
        {
            Console.WriteLine("found close ");
            is_success = true;
        }

        /// <summary>
        /// UDP-style counterpart of found: it deduplicates by MAC, fills the wider record and
        /// stores only the kinds checked at the end.
        /// </summary>
        public static void foundEx(string MAC, string DevIP, int DevPort,
                                   string Submask, string Gateway,
                                   string pDNS, string bDNS,
                                     char pType, string pHostNo, string pHostIP, int pHostPort,
                                     char bType, string bHostNo, string bHostIP, int bHostPort,
                                     string DevNo, string Serial,
                                     char DevType, int iDevType, string Version)
        {
            Console.WriteLine("{0},{1},{2},{3},{4},{5},{6}", MAC, DevIP, pHostIP, "", DevNo, Serial,  Version);
            FOUND_DEVICE_UDP_STRUCT fdus;
            if (!found_device_udp_list.ContainsKey(MAC.ToString()))
            {
                fdus = new FOUND_DEVICE_UDP_STRUCT();
                fdus.mac = MAC.ToString();
                fdus.devIP = DevIP.ToString();
                fdus.devPort = DevPort;
                fdus.devNo = DevNo.ToString();
                // A 'T' type letter is stored as "L", the same letter found gives to iType 15.
                if (DevType.ToString() == "T") { fdus.devType = "L";}
                else {fdus.devType = DevType.ToString();}
                fdus.SubMask = Submask.ToString();
                fdus.Gateway = Gateway.ToString();

                fdus.pDNS = pDNS.ToString();
                fdus.pNo = pHostNo.ToString();
                fdus.pPort = pHostPort;
                fdus.pType = pType.ToString();
                fdus.pIP = pHostIP.ToString();
                // Assigns pPort a second time with the same value; bPort is set separately below.
                fdus.pPort = pHostPort;

                fdus.bDNS = bDNS.ToString();
                fdus.bNo = bHostNo.ToString();
                fdus.bPort = bHostPort;
                fdus.bType = bType.ToString();
                fdus.bIP = bHostIP.ToString();

                fdus.serial = Serial.ToString();
                fdus.ver = Version.ToString();
                // Subtracting NEW_DEV_OFFSET lets the same 5 to 18 numbering as found drive the
                // switch below.
                iDevType -= (int)TOCSSocket.DeviceType.NEW_DEV_OFFSET;
                fdus.iType = iDevType;

                 fdus.isUdpDevice = true;//扫描到的是udp设备
                switch (iDevType)
                {
                    case 5: fdus.img = @"imgs\mj.gif";
                        fdus.description = "门禁控制器"; break;
                    case 8: fdus.img = @"imgs\kq.gif";
                        fdus.description = "考勤机"; break;
                    case 9: fdus.img = @"imgs\tc.gif";
                        fdus.description = "通道控制器"; break;
                    case 14: fdus.img = @"imgs\ac.gif";
                        fdus.description = "区域控制器"; break;
                    case 6: fdus.img = @"imgs\xc.gif";
                        fdus.description = "IC消费机"; break;
                    case 7: fdus.img = @"imgs\xd.gif";
                        fdus.description = "ID消费机"; break;
                    case 12: fdus.img = @"imgs\vi.gif";
                        fdus.description = "访客控制器"; break;
                    case 11: fdus.img = @"imgs\ic_tk.gif";
                        fdus.description = "IC电梯控制器"; break;
                    case 10: fdus.img = @"imgs\id_tk.gif";
                        fdus.description = "ID电梯控制器"; break;
                    case 13: fdus.img = @"imgs\o.gif";
                        fdus.description = "调度型电梯"; break;
                    case 15: fdus.description = "udp条屏"; break;
                    case 16: fdus.description = "进口控制机"; break;
                    case 17: fdus.description = "出口控制机"; break;
                    case 18: fdus.description = "通用控制机"; fdus.devType = "D"; break;
                    default:
                        // An unmatched number with type letter 'b' is still recognised as a device
                        // and stored. Other unmatched numbers get an empty icon.
                        if (DevType == 'b') { fdus.description = "新条屏"; fdus.devType = "b"; }
                        else{ fdus.img = ""; fdus.description = "未知控制器";}
                        break;
                }
                // Unlike found, type 9 is kept here as well, along with 'b' and 15 to 18.
                if (DevType == 'b' || iDevType == 9 || iDevType == 15 || iDevType == 16 || iDevType == 17 || iDevType == 18)
                {
                    if (list_udp_mac == null)
                    {
                        list_udp_mac = new List<string>();
                    }
                    list_udp_mac.Add(MAC);
                    found_device_udp_list[MAC.ToString()] = fdus;
                }
            }
        }

        // 返回 -1 输入参数有误， 配置失败返回1， 操作成功返回0
        public static int  SaveDevice(string mac, string ip, int devport,
            string hostip, int hostport, string submask, string gateway, string pdns, string bdns,
            string syskey, string hostno, string devno, string serial)
        {
            // Starts as 1 so that a failed configuration call leaves the "configuration failed"
            // result.
            int ret = 1;
            FOUND_DEVICE_STRUCT tmpfindDevInfo=new FOUND_DEVICE_STRUCT();
            FOUND_DEVICE_UDP_STRUCT tmpfindDevInfo_udp = new FOUND_DEVICE_UDP_STRUCT();
            bool udp = false;

            // The TCP list is checked first, so a MAC present in both dictionaries takes the TCP
            // path.
            if (found_device_list.ContainsKey(mac))
            {
                tmpfindDevInfo = found_device_list[mac];
                udp = false;
            }
            else if (found_device_udp_list.ContainsKey(mac))
            {
                tmpfindDevInfo_udp = found_device_udp_list[mac];
                udp = true;
            }
            else
            {
                // MACs not seen by the last discovery are rejected before any network call.
                return -1;
            }

            if (udp)
            {
                
                // The same host number, IP and port are sent for both the p and b hosts, each with
                // type 'P'; syskey and serial are not used on this path.
                if (TOCSSocket.ConfigDeviceEx(mac, devno, ip, devport, submask, gateway, pdns, bdns,
                        'P', hostno, hostip, hostport,
                        'P', hostno, hostip, hostport) == 0)
                {
                    ret = 0;
                }
            }
            else
            {
                // devport and hostport are not passed on this path, and both calls count only a
                // zero return as success.
                if (TOCSSocket.ConfigureDevice(mac, ip, hostip, submask, gateway, pdns, bdns, syskey,
                    hostno, devno, serial) == 0)
                {
                    ret = 0;
                }
            }


            if (ret == 0)
            {
                // Reboots only after a successful configuration; the reboot result does not change
                // the returned value.
                TOCSSocket.RebootDevice(mac);
            }

            return ret;
        }

        /// <summary>
        /// Maps a TOCSSocket device type index to the one-letter code that get_connected_device_list
        /// switches on; any unlisted index falls back to 'A', the access controller.
        /// </summary>
        public static char getDeviceTypeByIndex(int index)
        {
            // Any int can be cast here, and values with no matching case reach the default branch.
            TOCSSocket.DeviceType type = (TOCSSocket.DeviceType)index;
            switch (type)
            {
                case TOCSSocket.DeviceType.DEV_MJ: return 'A';
                case TOCSSocket.DeviceType.DEV_XD: return 'D';
                case TOCSSocket.DeviceType.DEV_XC: return 'C';
                case TOCSSocket.DeviceType.DEV_IDTK: return 'G';
                case TOCSSocket.DeviceType.DEV_ICTK: return 'H';
                case TOCSSocket.DeviceType.DEV_KQ: return 'K';
                case TOCSSocket.DeviceType.DEV_TC: return 'T';
                case TOCSSocket.DeviceType.DEV_VI: return 'V';
                case TOCSSocket.DeviceType.DEV_O: return 'O';
                case TOCSSocket.DeviceType.DEV_AC: return 'X';
                default: return 'A';
            }
        }
    }
}
