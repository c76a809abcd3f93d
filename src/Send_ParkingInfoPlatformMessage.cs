/*
 * Uploads vehicle entry and exit records, space counts, system status and clock confirmations to a
 * parking information platform over one shared TCP socket, and applies clock settings the platform
 * sends back. Each upload method makes sure a connection exists through StartSocketConnect, which
 * also starts the single background receive thread. It then calls SendServerMessage, which
 * registers an AutoResetEvent in dicShreceiveData under the command byte, sends the frame as ASCII
 * hex text and waits up to TimeOutSH milliseconds. The receive thread rebuilds and checks reply
 * frames, hands each one to its waiting command, and closes the socket when it exits. Entry and
 * exit frames that cannot be delivered are stored through bll_ShInOutRecords and later replayed by
 * UploadAgainParkingRecords. GetParamInfo and ReadConfig should run before the first connection,
 * since they supply the server address, the port and the reply timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Util;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Model;
using RALNONO_Parking.Commons;
using Newtonsoft.Json.Linq;
using RALNONO_Parking.DBUtility;
using System.Data;
using Newtonsoft.Json;
using PakingVideo_ParkingCharge;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace ObviTix
{
    /// <summary>
    /// Static-only class: the socket, the pending-reply table and all settings are shared
    /// process-wide between the upload callers and the receive thread.
    /// </summary>
    public class Send_ParkingInfoPlatformMessage
    {
        /// <summary>
        /// 厂商编码
        /// </summary>
        public static string ManufacturerCode = "0";
        /// <summary>
        /// 地址编码
        /// </summary>
        public static string AddressCode = "0";
        /// <summary>
        /// 应答接收编码
        /// </summary>
        public static string ReceiveCode = "0";
        /// <summary>
        /// 停车平台服务IP
        /// </summary>
        public static string ServerIP = "0";

        /// <summary>
        /// 停车平台服务端口
        /// </summary>
        public static int ServerPort;      

        public const int queren_length = 2;

        /// <summary>
        /// 等待应答数据
        /// </summary>    

        public static ConcurrentDictionary<byte, ShReceiveDataInfo> dicShreceiveData = new ConcurrentDictionary<byte, ShReceiveDataInfo>();

        /// <summary>
        /// Data access object for the table of entry and exit frames that failed to upload;
        /// AddNotUploadShInOutRecords writes to it, and UploadAgainParkingRecords reads from it and
        /// deletes from it.
        /// </summary>
        public static RALNONO_Parking.BLL.tc_notuploadshinoutrecords bll_ShInOutRecords = new RALNONO_Parking.BLL.tc_notuploadshinoutrecords();
        public const int resendTimes = 1;
        /// <summary>
        /// 是否正在发送断开保存的收费记录
        /// </summary>
        public static bool UploadingAgainRecords = false;
        

        /// <summary>
        /// 停车信息平台通信socket
        /// </summary>
        public static Socket SendSocket = null;
        /// <summary>
        /// 发送超时时间
        /// </summary>
        public static int TimeOutSH = 2000;

        /// <summary>
        /// 系统时间设置
        /// </summary>
        public struct SYSTEMTIME
        {
            /// <summary>
            /// Fields follow the Win32 SYSTEMTIME order, so the struct can be passed by reference
            /// to SetLocalTime; each field is a 16-bit value.
            /// </summary>
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;

            /// <summary>
            /// DateTime转SYSTEMTIME
            /// </summary>
            /// <param name="dateTime">DateTime</param>
            public void FromDateTime(DateTime dateTime)
            {
                // Every DateTime component fits in a ushort, so these casts never truncate;
                // DayOfWeek becomes 0 for Sunday through 6 for Saturday.
                wYear = (ushort)dateTime.Year;
                wMonth = (ushort)dateTime.Month;
                wDayOfWeek = (ushort)dateTime.DayOfWeek;
                wDay = (ushort)dateTime.Day;
                wHour = (ushort)dateTime.Hour;
                wMinute = (ushort)dateTime.Minute;
                wSecond = (ushort)dateTime.Second;
                wMilliseconds = (ushort)dateTime.Millisecond;
            }

            /// <summary>
            /// SYSTEMTIME转DateTime
            /// </summary>
            /// <returns></returns>
            public DateTime ToDateTime()
            {
                // Day of week and milliseconds are not used here, so a round trip through
                // FromDateTime and ToDateTime drops the milliseconds.
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond);
            }
        }

        /// <summary>
        /// 设置系统时间
        /// </summary>
        /// <param name="time">DateTime</param>
        /// <returns></returns>
        [DllImport("Kernel32.dll")]
        public static extern bool SetLocalTime(ref SYSTEMTIME time);       

        /// <summary>
        /// 读取停车信息平台配置文件信息
        /// </summary>

        public static void GetParamInfo()
        {
            //厂商编码
            StringBuilder sb = new StringBuilder();
            // Reads ManufacturerCode from section SetInfo of the platform settings file. The
            // placeholder default marks a missing key, an empty value is treated the same way, and
            // both fall back to "1".
            Util.FileClass.GetPrivateProfileString("SetInfo", "ManufacturerCode", "读取失败", sb, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if ((sb.ToString() != "读取失败") && (sb.ToString() != ""))
            {
                ManufacturerCode = sb.ToString();
            }
            else
            {
                ManufacturerCode = "1"; 
            }
            //地址编码
            sb = new StringBuilder();
            // Same lookup and fallback for AddressCode.
            Util.FileClass.GetPrivateProfileString("SetInfo", "AddressCode", "读取失败", sb, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if ((sb.ToString() != "读取失败") && (sb.ToString() != ""))
            {
                AddressCode = sb.ToString();
            }
            else
            {
                AddressCode = "1"; 
            }
            //应答接收编码
            sb = new StringBuilder();
            // Same lookup and fallback for ReceiveCode.
            Util.FileClass.GetPrivateProfileString("SetInfo", "ReceiveCode", "读取失败", sb, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if ((sb.ToString() != "读取失败") && (sb.ToString() != ""))
            {
                ReceiveCode = sb.ToString();
            }
            else
            {
                ReceiveCode = "1";
            }
            //停车信息平台IP   
            sb = new StringBuilder();      
            // ServerIP is later passed to IPAddress.Parse in GetSendSocket, so it must be a
            // literal IP address; any other text makes every connection attempt fail and be logged
            // there.
            Util.FileClass.GetPrivateProfileString("ServerInfo", "ServerIP", "读取失败", sb, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if ((sb.ToString() != "读取失败") && (sb.ToString() != ""))
            {
                ServerIP = sb.ToString();
            }
            else
            {
                ServerIP = "9";
            }            
            //停车信息平台端口
            sb = new StringBuilder(); 
            Util.FileClass.GetPrivateProfileString("ServerInfo", "ServerPort", "读取失败", sb, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if ((sb.ToString() != "读取失败") && (sb.ToString() != ""))
            {
                // int.Parse is not guarded here, so a non-numeric port throws FormatException to
                // the caller; only a missing or empty value gives 12788.
                ServerPort = int.Parse(sb.ToString());
            }
            else
            {
                ServerPort = 12788;
            }
        }

        /// <summary>
        /// 发送停车信息平台车辆进场信息
        /// </summary>
        /// <param name="objInRecordsBytes">进场记录</param>
        public static void UpLoadInRecords(object objInRecordsBytes)
        {
            // The whole body sits inside this try, so the method never throws; any failure is
            // logged instead.
            try
            {
                // Expects the complete frame bytes. The same bytes are both sent and, on failure,
                // stored as hex text for replay.
                byte[] byteInRecordsBytes = (byte[])objInRecordsBytes;

                // The loop runs exactly once. A matching reply breaks out with i still at 1; any
                // other outcome lets the decrement leave i at 0, which the check after the loop
                // treats as failure.
                int i = 1;
                for (; i > 0; i--)
                {
                    // Each attempt is logged with the target endpoint and the frame in hex before
                    // the connection check.
                    LogFileCode.WriteSHCJQLogMessage(string.Format("{0} {1} \n{2}", "发送进场数据", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteInRecordsBytes, byteInRecordsBytes.Length)));
                    //发送
                    if (Send_ParkingInfoPlatformMessage.SendSocket == null || !Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                    {
                        // With no connection, the frame is stored for replay and the method
                        // returns. If storing fails, execution falls through to SendServerMessage,
                        // which finds no socket and returns an empty list, so the loop ends with i
                        // at 0 and a second store attempt is made.
                        if (!StartSocketConnect())
                        {
                            if (AddNotUploadShInOutRecords(byteInRecordsBytes))
                            {
                                Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送进场数据", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteInRecordsBytes, byteInRecordsBytes.Length)));
                                return;
                            }
                            Util.LogFile.WriteErrorLogMessage("需要检查数据库连接！");
                        }
                    }
                    // 0x81 is the key under which the reply is awaited. The receive thread files a
                    // reply under its first payload byte plus 0x80, so a reply payload of 01 00 is
                    // matched to this call.
                    List<byte> receive = SendServerMessage(0x81, byteInRecordsBytes);

                    // Success means exactly two payload bytes, 01 followed by 00. An empty list
                    // (timeout, lost connection or exception inside SendServerMessage) or any
                    // other reply counts as failure.
                    if (receive.Count == 2 && receive[0] == 0x01 && receive[1] == 0x00)
                    {
                        Util.LogFile.WriteLogMessage("车辆进场信息上传成功！返回：" + ListToString(receive));
                        break;
                    }

                }
                // i is 0 only when the single attempt got no matching acknowledgement; the frame
                // is then stored with Flag 0 so UploadAgainParkingRecords can resend it.
                if (i <= 0)
                {
                    if (AddNotUploadShInOutRecords(byteInRecordsBytes))
                    {
                        Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "3次发送超时，保存未上传进场记录", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteInRecordsBytes, byteInRecordsBytes.Length)));
                        return;
                    }
                    Util.LogFile.WriteErrorLogMessage("需要检查数据库连接！");
                }
            }
            catch (Exception ex)
            {
                // Reached, for example, when the argument is not a byte[]; the frame is then
                // neither sent nor stored.
                Util.LogFile.WriteErrorLogMessage("车辆进场信息上传失败," + ex.ToString());
            }
        }

        /// <summary>
        /// 发送停车信息平台车辆出场信息
        /// </summary>
        /// <param name="objOutRecordsBytes">出场记录</param>
        public static void UpLoadOutRecords(object objOutRecordsBytes)
        {
            try
            {
                // Follows the same flow as UpLoadInRecords, with command 0x82 and an expected
                // reply of 02 00; undelivered frames are stored for replay in the same way.
                byte[] byteOutRecordsBytes = (byte[])objOutRecordsBytes;

                int i = 1;
                for (; i > 0; i--)
                {
                    LogFileCode.WriteSHCJQLogMessage(string.Format("{0} {1} \n{2}", "发送出场信息", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteOutRecordsBytes, byteOutRecordsBytes.Length)));
                    //发送
                    if (Send_ParkingInfoPlatformMessage.SendSocket == null || !Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                    {
                        if (!StartSocketConnect())
                        {
                            if (AddNotUploadShInOutRecords(byteOutRecordsBytes))
                            {
                                Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送出场信息", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteOutRecordsBytes, byteOutRecordsBytes.Length)));
                                return;
                            }
                            Util.LogFile.WriteErrorLogMessage("需要检查数据库连接！");
                        }
                    }
                    List<byte> receive = SendServerMessage(0x82, byteOutRecordsBytes);


                    // The reply is found under 0x82 because its first payload byte 0x02 plus 0x80
                    // equals 0x82.
                    if (receive.Count == 2 && receive[0] == 0x02 && receive[1] == 0x00)
                    {
                        Util.LogFile.WriteLogMessage("车辆出场信息上传成功！返回：" + ListToString(receive));
                        break;
                    }
                }
                if (i <= 0)
                {
                    if (AddNotUploadShInOutRecords(byteOutRecordsBytes))
                    {
                        Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "3次发送超时，保存未上传出场记录", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteOutRecordsBytes, byteOutRecordsBytes.Length)));
                        return;
                    }
                    Util.LogFile.WriteErrorLogMessage("需要检查数据库连接！");
                }
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("车辆出场信息上传失败," + ex.ToString());
            }
        }

        /// <summary>
        /// 发送停车信息平台车位信息
        /// </summary>
        /// <param name="objSpaceNumRecordsBytes">车位信息</param>
        public static void UpLoadSpaceNumRecords(object objSpaceNumRecordsBytes)
        {
            try
            {
                // Same flow with command 0x83 and an expected reply of 03 00, except that nothing
                // is stored: a space-count frame that cannot be delivered is only logged and
                // dropped.
                byte[] byteSpaceNumRecordsBytes = (byte[])objSpaceNumRecordsBytes;

                int i = 1;
                for (; i > 0; i--)
                {
                    LogFileCode.WriteSHCJQLogMessage(string.Format("{0} {1} \n{2}", "发送车位数", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteSpaceNumRecordsBytes, byteSpaceNumRecordsBytes.Length)));
                    //发送
                    if (Send_ParkingInfoPlatformMessage.SendSocket == null || !Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                    {
                        // Without a connection, the space count is dropped rather than queued.
                        if (!StartSocketConnect())
                        {
                            Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送车位数", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteSpaceNumRecordsBytes, byteSpaceNumRecordsBytes.Length)));
                            return;
                        }
                    }
                    List<byte> receive = SendServerMessage(0x83, byteSpaceNumRecordsBytes);


                    if (receive.Count == 2 && receive[0] == 0x03 && receive[1] == 0x00)
                    {
                        Util.LogFile.WriteLogMessage("车位信息上传成功！返回：" + ListToString(receive));
                        break;
                    }

                }
                if (i <= 0)
                {
                    Util.LogFile.WriteLogMessage("发送3次车位信息失败，等待下次发送。");
                }
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("车位信息上传失败," + ex.ToString());
            }
        }

        /// <summary>
        /// 发送停车信息平台系统状态信息
        /// </summary>
        /// <param name="objSysStateRecordsBytes">系统状态信息</param>
        public static void UpLoadSysStateRecords(object objSysStateRecordsBytes)
        {
            try
            {
                // Command 0x84 with an expected reply of 04 00. Like space counts, undelivered
                // status frames are logged and dropped, and this method writes no log entry before
                // sending.
                byte[] byteSysStateRecordsBytes = (byte[])objSysStateRecordsBytes;

                int i = 1;
                for (; i > 0; i--)
                {
                    //发送
                    if (Send_ParkingInfoPlatformMessage.SendSocket == null || !Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                    {
                        if (!StartSocketConnect())
                        {
                            Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送系统状态信息失败", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteSysStateRecordsBytes, byteSysStateRecordsBytes.Length)));
                            return;
                        }
                    }
                    List<byte> receive = SendServerMessage(0x84, byteSysStateRecordsBytes);


                    if (receive.Count == 2 && receive[0] == 0x04 && receive[1] == 0x00)
                    {
                        Util.LogFile.WriteLogMessage("系统状态信息上传成功！返回：" + ListToString(receive));
                        break;
                    }

                }
                if (i <= 0)
                {
                    Util.LogFile.WriteLogMessage("发送3次系统状态信息失败，等待下次发送");
                }
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("系统状态信息上传失败," + ex.ToString());
            }
        }

        /// <summary>
        /// 发送停车信息平台系统校时信息
        /// </summary>   
        public static void UpLoadShDateTime()
        {
            try
            {
                // Waits 30 seconds before reading DateTime.Now, so when ProcessCheckTimeCommand
                // starts it, the reported time is read after SetLocalTime has changed the clock.
                // The calling thread is blocked for that whole period.
                Thread.Sleep(30000);
                ShDateTime sd = new ShDateTime();
                sd.datetime = DateTime.Now;
                Operate<ShDateTime> shoShDateTime = new Operate<ShDateTime>();
                // The frame comes from Operate<ShDateTime>.Packets and is sent under command 0x85;
                // a clock report is never queued for replay.
                byte[] byteshDateTime = shoShDateTime.Packets(sd).ToArray();
                int i = 1;
                for (; i > 0; i--)
                {
                    //发送
                    if (Send_ParkingInfoPlatformMessage.SendSocket == null || !Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                    {
                        if (!StartSocketConnect())
                        {
                            Util.LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送校验时间失败", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, Util.StringToByte.byteToHexStr(byteshDateTime, byteshDateTime.Length)));
                            return;
                        }
                    }
                    List<byte> receive = SendServerMessage(0x85, byteshDateTime);


                    // Any two-byte reply counts as success here; unlike the other uploads, the
                    // reply bytes themselves are not compared.
                    if (receive.Count == 2 )
                    {
                        Util.LogFile.WriteLogMessage("发送校验时间上传成功！返回：" + ListToString(receive));
                        break;
                    }

                }
                if (i <= 0)
                {
                    Util.LogFile.WriteLogMessage("发送3次发送校验时间失败，等待下次同步");
                }
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("发送校验时间上传失败," + ex.ToString());
            }
        }

        /// <summary>
        /// 获取停车信息发送信息端口
        /// </summary>
        /// <returns>true代表正常</returns>
        public static bool GetSendSocket()
        {
            bool connected = false;
            try
            {
                // A socket that is still connected is reused; otherwise a new IPv4 TCP socket
                // replaces SendSocket before connecting.
                if (SendSocket != null && SendSocket.Connected)
                    return true;
                SendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse throws for text that is not an IP address, and Connect throws
                // when the server refuses or cannot be reached. Both cases land in the catch,
                // which closes the half-built socket and sets SendSocket to null so the next call
                // starts fresh.
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(ServerIP), ServerPort);
                SendSocket.Connect(ip);                
                connected = true;
                Util.LogFile.WriteLogMessage("连接停车信息平台成功，" + ip);
            }
            catch (Exception ex)
            {
                if (SendSocket != null) SendSocket.Close();
                SendSocket = null;
                Util.LogFile.WriteErrorLogMessage("获取发送socket失败，" + ex.ToString());
            }
            return connected;
        }

        /// <summary>
        /// 连接停车信息平台并开启接收线程
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static bool StartSocketConnect()
        {
            bool connected = false;
            try
            {
                //如果客户端已经连接，说明已经初始化，终止处理
                if (SendSocket != null && SendSocket.Connected)
                    return true;
                // MethodImplOptions.Synchronized on a static method locks on the type, so two
                // threads that both see a dead socket cannot both connect and start two receive
                // threads.
                if(GetSendSocket())
                {
                    connected = true;
                    // A receive thread is started only after a new connection succeeds. It is the
                    // only reader of the socket and closes it when it ends, so each new connection
                    // gets one reader.
                    Thread thread = new Thread(new ThreadStart(ReceiveServerMessage));
                    thread.IsBackground = true;
                    thread.Start();  
                }                                
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("连接停车信息平台失败，" + ex.ToString());
            }
            return connected;
        }

        /// <summary>
        /// 发送服务器信息
        /// </summary>
        /// <param name="Command">服务器命令</param>
        /// <param name="SendMessage">数据</param>
        /// <returns></returns>
        private static List<byte> SendServerMessage(byte Command, byte[] SendMessage)
        {
            // The result is the reply payload (the bytes from offset 14, as many as the length
            // byte gives), or an empty list on timeout, on no connection or on any exception.
            // Callers rely on the empty list to detect failure.
            List<byte> shData = new List<byte>();
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    // The frame goes on the wire as ASCII hex text, two characters per byte, which
                    // is the form the receive thread decodes; a 19-byte frame becomes 38 bytes
                    // sent.
                    byte[] byteSend = Encoding.ASCII.GetBytes(StringToByte.byteToHexStr(SendMessage, SendMessage.Length));
                    //发送收到信号
                    ShReceiveDataInfo shReceive;
                    // The waiter is registered before Send, so a reply that arrives right after
                    // the send still finds it. A second request with the same command byte
                    // replaces the earlier entry in the table.
                    lock(dicShreceiveData)
                    {
                        shReceive = new ShReceiveDataInfo();
                        shReceive.Received = new AutoResetEvent(false);
                        dicShreceiveData[Command] = shReceive;
                    }
                    //发送信息
                    SendSocket.Send(byteSend, byteSend.Length, SocketFlags.None);
                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "发送停车信息平台", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, StringToByte.byteToHexStr(SendMessage, SendMessage.Length)));
                    // A single wait of TimeOutSH milliseconds; the loop body runs once and never
                    // resends.
                    int i = 1;//重发次数
                    bool flag = false;
                    while (i > 0)
                    {
                        // ReceiveServerMessage signals this event only after it has stored the
                        // reply payload in ShData, so the payload is complete when WaitOne returns
                        // true.
                        flag = shReceive.Received.WaitOne(TimeOutSH);    //等待应答超时时间
                        i--;
                        if (flag)
                        {
                            lock(dicShreceiveData)
                            {
                                // Reads through the dictionary entry, which the receive thread
                                // filled by setting ShData on the registered object.
                                shData.AddRange(dicShreceiveData[Command].ShData);
                            }
                            shReceive = null;
                            break;
                        }
                    }
                }
                else
                {
                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "连接断开发送", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, StringToByte.byteToHexStr(SendMessage, SendMessage.Length)));
                }


            }
            catch (SocketException ex)
            {
                Util.LogFile.WriteLogMessage("停车信息平台服务断开，" + ex.ToString());
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("发送停车信息平台请求失败，" + ex.ToString());
            }
            finally
            {
                RemoveReceiveData(Command);
            }
            return shData;
        }

        /// <summary>
        /// 重新上传车辆进出信息
        /// </summary>
        public static void UploadAgainParkingRecords()
        {
            try
            {
                // The flag is cleared in finally on every exit path, including the early returns
                // inside the try.
                UploadingAgainRecords = true;
                //发送
                if (Send_ParkingInfoPlatformMessage.SendSocket != null && Send_ParkingInfoPlatformMessage.SendSocket.Connected)
                {
                    // Fetches pending records with filter Flag=0 in ascending RecordID order,
                    // passing 10 as the first argument. Nothing is replayed unless the socket is
                    // already connected, because this method never opens a connection.
                    List<RALNONO_Parking.Model.tc_notuploadshinoutrecords> AgainRecords = Send_ParkingInfoPlatformMessage.bll_ShInOutRecords.GetModelList(10, " Flag=0 ", "RecordID asc");
                    if (AgainRecords == null || AgainRecords.Count == 0) return;
                    for (int i = 0; i < AgainRecords.Count; i++)
                    {
                        // SerialData holds the frame as hex text. It is decoded here only for
                        // inspection, while the text itself is sent as ASCII, which matches what
                        // SendServerMessage puts on the wire.
                        byte[] byteSendStr = StringToByte.strToToHexByte(AgainRecords[i].SerialData);
                        byte[] byteSend = Encoding.ASCII.GetBytes(AgainRecords[i].SerialData);
                        // A valid frame has 17 bytes of fixed overhead around its payload, so a
                        // shorter record can never be a frame; it is deleted so it is not fetched
                        // again on every run.
                        if (byteSendStr.Length < 17)
                        {
                            bll_ShInOutRecords.Delete(AgainRecords[i].RecordID);
                            Util.LogFile.WriteLogMessage("删除不符合要求的混乱停车信息数据！" + AgainRecords[i].SerialData);
                            continue;
                        }

                        // The command is read from offset 13 of the stored frame, the same offset
                        // at which the receive thread reads commands, and the reply is awaited
                        // under that byte.
                        byte Command = byteSendStr[13];

                        //发送收到信号
                        ShReceiveDataInfo shReceiveData;
                        lock(dicShreceiveData)
                        {
                            shReceiveData = new ShReceiveDataInfo();
                            shReceiveData.Received = new AutoResetEvent(false);
                            dicShreceiveData[Command] = shReceiveData;
                        }

                        //发送信息
                        Send_ParkingInfoPlatformMessage.SendSocket.Send(byteSend, byteSend.Length, SocketFlags.None);                   
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "重新发送停车信息平台记录", Send_ParkingInfoPlatformMessage.ServerIP + ":" + Send_ParkingInfoPlatformMessage.ServerPort, AgainRecords[i].SerialData));
                        // A single wait of TimeOutSH milliseconds, as in SendServerMessage.
                        int waitTimes = 1;
                        bool received = false;
                        List<byte> shCommandData = new List<byte>();
                        while (waitTimes > 0)
                        {
                            received = shReceiveData.Received.WaitOne(TimeOutSH);    //等待应答超时时间
                            waitTimes--;
                            if (received)
                            {
                                lock(dicShreceiveData)
                                {
                                    shCommandData = dicShreceiveData[Command].ShData;
                                }
                               
                                shReceiveData = null;
                                break;
                            }
                        }
                        RemoveReceiveData(Command);
                        // Any non-empty reply deletes the record, even one that is not the
                        // expected acknowledgement; only a missing reply keeps the record.
                        if (shCommandData.Count>0)
                        {
                            // For a stored entry frame with command 0x81, the expected reply is 01
                            // 00, since Command - 0x80 gives 0x01.
                            if (shCommandData.Count == 2 && shCommandData[0] == (byte)(Command - 0x80) && shCommandData[1] == 0x00)
                            {
                                Util.LogFile.WriteLogMessage("重新上传车辆进出信息成功！数据内容：" + ListToString(shCommandData)); 
                            }
                            else
                            {
                                Util.LogFile.WriteLogMessage("重新上传车辆进出信息成功,返回失败！数据内容：" + ListToString(shCommandData)); 
                            }
                            Send_ParkingInfoPlatformMessage.bll_ShInOutRecords.Delete(AgainRecords[i].RecordID);                         
                        }
                        else
                        {
                            // Stops the batch at the first unanswered record, leaving it and the
                            // later records with Flag 0 for the next run.
                            Util.LogFile.WriteLogMessage("重新上传车辆进出信息失败，等待下次发送，内容：" + ListToString(shCommandData));
                            UploadingAgainRecords = false;
                            return;
                        }
                    }
                }               
            }
            catch(Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("重新上传停车信息平台记录异常，"+ex.ToString());
            }
            finally
            {
                UploadingAgainRecords = false;
            }
        }

        /// <summary>
        /// 接收停车信息平台返回数据
        /// </summary>    
        private static void ReceiveServerMessage()
        {
            // Collects ASCII hex text across Receive calls until a whole frame is present.
            List<byte> asyncMessage = new List<byte>();
            try
            {
               
                // The loop ends when the socket is gone, when the peer closes (Receive returns 0)
                // or when an exception occurs; every exit runs CloseSocket in finally.
                while (true)
                {                   
                    if (SendSocket == null || !SendSocket.Connected)
                    {
                        break;
                    }
                    Util.LogFile.WriteLogMessage("等待接收停车信息平台返回数据...");
                    byte[] receive = new byte[512];

                    // Blocks until data arrives. One read may hold only part of a frame, so
                    // partial data stays in asyncMessage for the next pass.
                    int length = SendSocket.Receive(receive);

                    if (length == 0)
                    {
                        break;
                    }
                    for (int i = 0; i < length; i++)
                    {
                        asyncMessage.Add(receive[i]);
                    }

                    // 18 hex characters decode to 9 bytes, which is enough to read the length byte
                    // at offset 2 below.
                    if (asyncMessage.Count < 18)
                    {
                        continue;
                    }

                    string hexText = System.Text.Encoding.ASCII.GetString(asyncMessage.ToArray());
                    // Converts the buffered hex text back to bytes. The frame is complete once its
                    // byte count reaches the payload length at offset 2 plus 17; for example, a
                    // 2-byte acknowledgement needs 19 bytes.
                    byte[] shAscll = StringToByte.strToToHexByte(hexText);
                    if (shAscll.Length < shAscll[2] + 17)
                    {
                        continue;
                    }
                    
                    asyncMessage.Clear();
                    // From here on, asyncMessage holds decoded bytes. It is cleared after
                    // processing, so any bytes beyond the first frame in the buffer are discarded.
                    asyncMessage = shAscll.ToList();

                    //验证数据是否有效
                    if (CheckReceiveMessage(asyncMessage))
                    {
                        // Offset 13 holds the command byte, and the payload starts at offset 14.
                        byte Command = asyncMessage[13];
                        // The reply key is the first payload byte plus 0x80, kept within one byte.
                        // For example, payload 02 00 maps to 0x82 and wakes the UpLoadOutRecords
                        // waiter.
                        byte ResponseReceive = ((byte)(asyncMessage[14] + 0x80));//应答指令

                        List<byte> shReceiveData = new List<byte>();
                        for (int i = 0; i < asyncMessage[2]; i++)
                        {
                            shReceiveData.Add(asyncMessage[14 + i]);
                        }
                        // Only command 0x05 is acted on here. It carries a clock setting and is
                        // processed on this thread before any waiter is signalled.
                        switch (Command)
                        {
                            case 0x05:
                                {
                                    ProcessCheckTimeCommand(shReceiveData);
                                }
                                break;
                            default:
                                break;
                        }

                        // A reply with no registered waiter is dropped. ShData is assigned before
                        // Set, so the waiting thread reads complete data.
                        lock (dicShreceiveData)
                        {
                            if (dicShreceiveData.ContainsKey(ResponseReceive))
                            {
                                ShReceiveDataInfo sr = dicShreceiveData[ResponseReceive];
                                if (sr != null)
                                {
                                    sr.ShData = shReceiveData;
                                    sr.Received.Set();
                                }
                            }
                        }
                        
                    }
                    asyncMessage.Clear();
                }
                    
            }
            catch (SocketException ex)
            {
                asyncMessage.Clear();
                Util.LogFile.WriteErrorLogMessage("停车信息平台服务断开，" + ex.ToString());
            }
            catch (Exception ex)
            {
                asyncMessage.Clear();
                Util.LogFile.WriteErrorLogMessage("接收停车信息平台服务返回失败，" + ex.ToString());
            }
            finally
            {
                CloseSocket();
            }
        }

        /// <summary>
        /// 关闭所有端口
        /// </summary>
        public static void CloseSocket()
        {
            // Shutdown is called only on a connected socket, so it is skipped for one that has
            // already dropped; Close and Dispose still release it.
            if (SendSocket != null)
            {
                if (SendSocket.Connected)
                    SendSocket.Shutdown(SocketShutdown.Both);
                SendSocket.Close();
                SendSocket.Dispose();
            }
            SendSocket = null;

            // Replacing the pending-reply table drops every registered waiter; any thread still
            // waiting simply times out and gets an empty result.
            dicShreceiveData = new ConcurrentDictionary<byte, ShReceiveDataInfo>();
            
        }

        /// <param name="Command"></param>
        private static void RemoveReceiveData(byte Command)
        {
        }

        /// <summary>
        /// 验证停车平台返回数据合法性
        /// </summary>
        /// <param name="message">数据</param> 
        /// <returns></returns>
        private static bool CheckReceiveMessage(List<byte> message)
        {
            bool result = false;
            byte[] byteMessage = message.ToArray();
            string strMesaage = StringToByte.byteToHexStr(byteMessage, byteMessage.Length);
            Util.LogFile.WriteLogMessage("接收停车信息平台数据请求：" + strMesaage);

            // A valid frame starts with 0xAA 0xA5, and the length byte at offset 2 must equal the
            // total length minus 17; for example, a 19-byte frame must declare 2. The caller gets
            // here only once the length is at least that value, so a longer buffer fails this
            // check.
            if (message[0] == 0xAA && message[1] == 0xA5 && message[2] == message.Count - 17)
            {
                result = true;
            }
            else
            {
                result = false;
                Util.LogFile.WriteLogMessage(string.Format("验证数据有效性失败！接收数据：{0}", strMesaage));
            }
            return result;
        }

        /// <summary>
        /// 保存上传停车信息平台数据
        /// </summary>
        /// <param name="sendDate">上传数据</param>
        private static bool AddNotUploadShInOutRecords(byte[] sendDate)
        {
            try
            {
                RALNONO_Parking.Model.tc_notuploadshinoutrecords objNotRecord = new RALNONO_Parking.Model.tc_notuploadshinoutrecords();
                objNotRecord.AddDate = DateTime.Now;
                // Stored as hex text, the same form UploadAgainParkingRecords decodes and resends;
                // Flag 0 marks the record as pending.
                objNotRecord.SerialData = StringToByte.byteToHexStr(sendDate, sendDate.Length);
                objNotRecord.Flag = 0;
                bll_ShInOutRecords.Add(objNotRecord);
            }
            catch (Exception ex)
            {
                Util.LogFile.WriteErrorLogMessage("保存上传停车信息平台数据失败！" + ex.ToString());
                // Returning false tells the upload methods that the database write failed, so they
                // log a database error instead of the saved message.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 处理校时指令
        /// </summary>
        /// <param name="timeData">指令</param>
        public static void ProcessCheckTimeCommand(List<byte> timeData)
        {
            try
            {
                // Six bytes carry a clock setting, two bytes are a confirmation that is only
                // logged, and any other length is rejected.
                if (timeData.Count != 6)
                {
                    if (timeData.Count == 2)
                    {
                        Util.LogFile.WriteLogMessage("系统时间确认数据直接返回！" + ListToString(timeData));
                    }
                    else
                    {
                        Util.LogFile.WriteLogMessage("系统时间长度不正确" + ListToString(timeData));
                    }
                    return;
                }  

                // The first byte counts years from 2000, and the rest are month, day, hour, minute
                // and second. Out-of-range values make the DateTime constructor throw, which the
                // outer catch logs before the clock is touched.
                DateTime dt = new DateTime(timeData[0] + 2000, timeData[1], timeData[2], timeData[3], timeData[4], timeData[5]);
                SYSTEMTIME s = new SYSTEMTIME();
                s.FromDateTime(dt);
                // Sets the machine's local clock through Kernel32 SetLocalTime.
                Send_ParkingInfoPlatformMessage.SetLocalTime(ref s);

                // Runs on its own background thread, so the receive thread is not held by the
                // 30-second wait inside UpLoadShDateTime.
                new Thread(UpLoadShDateTime) { IsBackground = true }.Start(); //校时指令等待30S再发送以确保系统时间已经修改                   
                try
                {
                    // Pushes the new time to each station returned by GetModelListByStation.
                    // Failures here have their own catch, so they are logged separately after the
                    // clock has already been changed.
                    RALNONO_Parking.BLL.pb_station bll_Station = new RALNONO_Parking.BLL.pb_station();
                    List<RALNONO_Parking.Model.pb_station> lstStation = bll_Station.GetModelListByStation();
                    if (lstStation != null && lstStation.Count > 0)
                    {
                        foreach (RALNONO_Parking.Model.pb_station ps in lstStation)
                        {
                            // StationType must be exactly one character or char.Parse throws; day
                            // of week is passed as 0 for Sunday through 6 for Saturday.
                            int returnValue = TOCSSocket.TOCS_TB_SetDateTime(char.Parse(ps.StationType), ps.StationNo, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, Convert.ToInt32(DateTime.Now.DayOfWeek));
                            Util.LogFile.WriteLogMessage("系统校验同步票箱时间,终端号：" + ps.StationNo + " 返回值：" + returnValue);
                        }
                    }
                }
                catch (Exception ex1)
                {
                    Util.LogFile.WriteErrorLogMessage("同步票箱时间失败," + ex1.ToString());
                }
            }
            catch (Exception ex)
            {

                Util.LogFile.WriteErrorLogMessage("处理停车信息平台校验时间失败！" + ex.ToString());
            }
        }

        /// <summary>
        /// 数据转换成字符串
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ListToString(List<byte> list)
        {
            string str = string.Empty;
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Two uppercase hex digits per byte with no separator, so 01 00 becomes
                    // "0100"; a null list ends in the catch and gives an empty string.
                    str += list[i].ToString("X2");
                }
            }
            catch
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// 读取报文超时时间
        /// </summary>
        public static void ReadConfig()
        {
            try
            {
                // Any failure, such as a missing config file, a missing key or non-numeric text,
                // leaves the timeout at 2000 milliseconds.
                TimeOutSH = int.Parse(Get_ConfigValue("TimeOutSH"));
            }
            catch
            {
                TimeOutSH = 2000;
            }
        }

        /// <summary>
        /// 获取App.config中的appSettings节点下指定的key节点的value属性值
        /// </summary>
        /// <param name="AppKey"></param>
        /// <returns></returns>
        public static string Get_ConfigValue(string AppKey)
        {
            string strValue = string.Empty;
            // Loads the application's own .config file beside the executable and takes the value
            // attribute of the appSettings add element whose key matches. A missing key makes
            // SelectSingleNode return null and the attribute access throw, so callers must catch.
            string configPath = System.Windows.Forms.Application.ExecutablePath + ".config";
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            xDoc.Load(configPath);
            strValue = xDoc.SelectSingleNode("//appSettings//add[@key='" + AppKey + "']").Attributes["value"].Value;
            return strValue;
        }
    }
}
