/*
 * Sends parking records to a remote platform over TCP as length-prefixed JSON frames, and keeps
 * failed sends in a database table so they can be sent again. GetParamInfo fills the shared static
 * settings from an INI file, including the server address and port that every send uses, so it has
 * to run before any upload; GetCommRequest copies the identity fields from those statics.
 * UpLoadRecords frames one JSON string with GetSendBytes and sends it on a new connection; on any
 * failure it hands the frame to AddNotUploadShInOutRecords. UploadAgainParkingRecords later reads
 * those stored rows, rebuilds their frames and sends them one after another on a single
 * connection. ReadConfig reads one timeout value from the application's .config file through
 * Get_ConfigValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using System.Net;
using Util;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Xml;
using RALNONO_Parking.Commons;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Model;

namespace ObviTix
{
    public class Send_ParkingInfoPlatformMessageDT
    {
        /// <summary>
        /// 包头长度
        /// </summary>
        private const int HeadLength = 5;
        /// <summary>
        /// 接收缓冲区长度
        /// </summary>
        private const int BuffLength = 1024;
        /// <summary>
        /// 客户端标识
        /// </summary>
        public static string clientId = "";
        /// <summary>
        /// TSN号（地磁号）
        /// </summary>
        public static string tsn ="";
        /// <summary>
        /// Sim号
        /// </summary>
        public static string sim = "";

        /// <summary>
        /// 工作密钥
        /// </summary>
        public static string psam ="";
        /// <summary>
        /// 系统版本
        /// </summary>
        public static string sysVer = "";
        /// <summary>
        /// App版本
        /// </summary>
        public static string appVer = "";

        /// <summary>
        /// 停车平台唯一标识
        /// </summary>
        public static string parkingSpotId = "";
        /// <summary>
        /// 平台唯一标识
        /// </summary>
        public static string platformId = "";
        /// <summary>
        /// 停车场经度
        /// </summary>
        public static string longi = "";
        /// <summary>
        /// 停车场纬度
        /// </summary>
        public static string lati = "";
        /// <summary>
        /// 停车场名称
        /// </summary>
        public static string name = "";
        /// <summary>
        /// 停车场地址
        /// </summary>
        public static string address = "";
        /// <summary>
        /// 停车场营业时间
        /// </summary>
        public static string opentime = "";
        /// <summary>
        /// 停车场收费标准
        /// </summary>
        public static string price = "";
        /// <summary>
        /// 上海停车平台IP
        /// </summary>
        public static string ServerIP = "";
        /// <summary>
        /// 上海停车平台Port
        /// </summary>
        public static int ServerPort;
        /// <summary>
        /// 上海停车平台数据库
        /// </summary>
        public static RALNONO_Parking.BLL.tc_notuploadshinoutrecords bll_NotUploadShInOutRecords = new RALNONO_Parking.BLL.tc_notuploadshinoutrecords();

        /// <summary>
        /// True while UploadAgainParkingRecords runs; its finally block resets it even when the
        /// pass throws.
        /// </summary>
        public static bool UploadingAgainRecords = false;

        /// <summary>
        /// Set by ReadConfig, which falls back to 2000 on any failure; the sockets in this class
        /// set their own receive timeout of 5000.
        /// </summary>
        public static int TimeOutSHDT = 2000;
        /// <summary>
        /// 获取ini文件参数
        /// </summary>
        public static void GetParamInfo()
        {
            // Every key is read the same way: the default "读取失败" marks a missing key, and that
            // marker or an empty value selects the fallback written in the else branch.
            System.Text.StringBuilder temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "clientId", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                clientId = temp.ToString();
            }
            else
            {
                // clientId and platformId fall back to the same fixed value, while most other
                // fields fall back to an empty string.
                clientId = "demo-client";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "tsn", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                tsn = temp.ToString();
            }
            else
            {
                tsn = "";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "sim", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                sim = temp.ToString();
            }
            else
            {
                sim = "";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "psam", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                psam = temp.ToString();
            }
            else
            {
                psam = "";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "sysVer", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                sysVer = temp.ToString();
            }
            else
            {
                sysVer = "";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "appVer", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                appVer = temp.ToString();
            }
            else
            {
                // appVer falls back to "1.0" rather than to an empty string.
                appVer = "1.0";
            }

            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "parkingSpotId", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                parkingSpotId = temp.ToString();
            }
            else
            {
                parkingSpotId = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "platformId", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                platformId = temp.ToString();
            }
            else
            {
                platformId = "demo-client";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "longi", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                longi = temp.ToString();
            }
            else
            {
                longi = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "lati", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                lati = temp.ToString();
            }
            else
            {
                lati = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "name", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                name = temp.ToString();
            }
            else
            {
                name = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "address", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                address = temp.ToString();
            }
            else
            {
                address = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "opentime", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                opentime = temp.ToString();
            }
            else
            {
                opentime = "";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("SetInfoDT", "price", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                price = temp.ToString();
            }
            else
            {
                price = "";
            }
            temp = new System.Text.StringBuilder();
            // The server address is read from a separate section, ServerInfoDT; the identity and
            // parking-lot fields come from SetInfoDT.
            FileClass.GetPrivateProfileString("ServerInfoDT", "ServerIP", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                ServerIP = temp.ToString();
            }
            else
            {
                ServerIP = "203.0.113.39";
            }
            temp = new System.Text.StringBuilder();
            FileClass.GetPrivateProfileString("ServerInfoDT", "ServerPort", "读取失败", temp, 100, FilePathClass.ParkingInfoPlatformFilePath);
            if (temp.ToString() != "读取失败" && temp.ToString() != "")
            {
                // int.Parse throws on a non-numeric value. Because this key is read last, all
                // other fields are already set when that happens, and the exception leaves this
                // method.
                ServerPort = int.Parse(temp.ToString());
            }
            else
            {
                ServerPort = 12600;
            }
        }
        /// <summary>
        /// 返回公共请求
        /// </summary>
        /// <returns></returns>
        public static CommRequest GetCommRequest()
        {
            // Copies the identity statics as they are at call time. The result reflects whatever
            // GetParamInfo last loaded, or empty strings if it has not run.
            CommRequest jCommRequest = new CommRequest()
            {
                clientId = clientId,
                tsn = tsn,
                sim = sim,
                psam = psam,
                sysVer = sysVer,
                appVer = appVer
            };
            return jCommRequest;
        }
        /// <summary>
        /// 重新上传停车信息平台(直传)
        /// </summary>
        public static void UploadAgainParkingRecords()
        {
            UploadingAgainRecords = true;
            string result = "";
            Socket SocketClient = null;
            try
            {
                //创建连接客户端的Socket
                SocketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //定义目的IP和端口号
                IPEndPoint iPEnd = new IPEndPoint(IPAddress.Parse(ServerIP), ServerPort);
                // Each Receive below waits at most 5000 ms. A timeout throws a SocketException,
                // which the catch logs; the pass then ends and the remaining rows stay in the
                // table.
                SocketClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                // IPAddress.Parse and Connect throw when ServerIP is empty or the server can't be
                // reached; no rows are read from the table in that case.
                SocketClient.Connect(iPEnd);
                string strWhere = " Flag=1 ";
                // Fetches stored frames with Flag=1, the flag AddNotUploadShInOutRecords sets,
                // passing a count of 10 and ordering by ascending RecordID.
                List<RALNONO_Parking.Model.tc_notuploadshinoutrecords> records = bll_NotUploadShInOutRecords.GetModelList(10, strWhere, "RecordID asc");
                if (records != null && records.Count > 0)
                {
                    for (int i = 0; i < records.Count; i++)
                    {
                        string data = records[i].SerialData;
                        // The stored form is the header as hex text followed by the JSON text, and
                        // the first 10 characters turn back into the 5 header bytes. A SerialData
                        // shorter than 10 characters makes Substring throw, which ends the whole
                        // pass through the catch.
                        string headerStr = data.Substring(0, 10);//取前10个字符串
                        byte[] header = StringToByte.strToToHexByte(headerStr);
                        string JsonStr = data.Substring(10, data.Length - 10);//取10-后面所有字符串
                        byte[] Json = System.Text.Encoding.UTF8.GetBytes(JsonStr);
                        // A row whose header doesn't convert to exactly 5 bytes can't be framed,
                        // so it is deleted and the loop moves on to the next row.
                        if (header.Length != HeadLength)
                        {
                            bll_NotUploadShInOutRecords.Delete(records[i].RecordID);
                            continue;
                        }
                        // The stored header is reused as it is rather than rebuilt with
                        // GetSendBytes, and the JSON is re-encoded from its UTF-8 text.
                        byte[] sendDate = new byte[header.Length + Json.Length];
                        Array.Copy(header, 0, sendDate, 0, HeadLength);
                        Array.Copy(Json, 0, sendDate, HeadLength, Json.Length);
                        string command = records[i].Command;
                        // The connection is only checked here, never reopened inside the loop;
                        // once it drops, the loop stops and the remaining rows wait for the next
                        // pass.
                        if (SocketClient != null && SocketClient.Connected)
                        {
                            LogFileCode.WriteSHLogMessage(string.Format("{0} {1} \n{2}", "发送停车信息平台", ServerIP + ":" + ServerPort, JsonStr));
                            SocketClient.Send(sendDate, sendDate.Length, 0);
                            byte[] buff = new byte[BuffLength];
                            // One Receive returns whatever has arrived, up to 1024 bytes; zero
                            // means the server closed the connection.
                            int responseLength = SocketClient.Receive(buff);
                            if (responseLength > 0)
                            {
                                byte[] bodyLengthBytes = new byte[4];
                                Array.Copy(buff, 0, bodyLengthBytes, 0, bodyLengthBytes.Length);
                                // The reply uses the same frame layout: bytes 0-3 hold the body
                                // length in the machine's byte order, byte 4 is skipped, and the
                                // body starts at offset 5. Example: a 40-byte body needs at least
                                // 45 received bytes.
                                int bodyLength = BitConverter.ToInt32(bodyLengthBytes, 0);
                                if (responseLength >= bodyLength + HeadLength)
                                {
                                    byte[] responseByte = new byte[bodyLength];
                                    Array.Copy(buff, HeadLength, responseByte, 0, responseByte.Length);
                                    result = System.Text.Encoding.UTF8.GetString(responseByte);
                                    LogFileCode.WriteSHLogMessage("接收请求：" + result);
                                    // A reply that doesn't deserialize, or has no commResponse,
                                    // takes the failure branch and is logged with an empty command
                                    // code.
                                    ShDTResponse jResponse = JSONConvert.JsonDeserialize<ShDTResponse>(result);
                                    if (jResponse != null && jResponse.commResponse != null && jResponse.commResponse.result == "1")
                                    {
                                        LogFileCode.WriteSHLogMessage("命令号为" + jResponse.code + "的信息重新上传成功！返回：" + result);
                                    }
                                    else
                                    {
                                        LogFileCode.WriteSHLogMessage("命令号为" + (jResponse != null ? jResponse.code : "") + "的信息重新上传失败！返回：" + result);
                                    }
                                    // The row is deleted after any complete reply, whether the
                                    // platform reported success or failure, so a rejected record
                                    // is not sent again.
                                    bll_NotUploadShInOutRecords.Delete(records[i].RecordID);
                                }
                                else//数据回传不完整
                                {
                                    // An incomplete reply stops the pass without deleting this
                                    // row, so the row is sent again on the next pass.
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                LogFileCode.WriteSHLogMessage("重新上传停车信息平台记录(直传)异常，" + ex.ToString());
            }
            finally
            {
                // The flag is cleared before the socket is closed, so it resets even when the
                // connection setup threw.
                UploadingAgainRecords = false;
                CloseSocket(SocketClient);
            }
        }

        /// <summary>
        /// Accepts null, so callers' finally blocks can call it when the Socket was never created.
        /// Shutdown is attempted only on a connected socket; Close and Dispose always run.
        /// </summary>
        private static void CloseSocket(Socket SocketClient)
        {
            if (SocketClient != null)
            {
                if (SocketClient.Connected)
                {
                    SocketClient.Shutdown(SocketShutdown.Both);
                }

                    SocketClient.Close();

                    SocketClient.Dispose();

            }
            SocketClient = null;
        }
        /// <summary>
        /// 保存数据到数据库（待上传）
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sendDate"></param>
        /// <returns></returns>
        private static bool AddNotUploadShInOutRecords(string command, byte[] sendDate)
        {
            // Only the commands listed below are kept for resending. For any other command nothing
            // is stored, yet true is still returned; false comes back only when building or saving
            // the row throws.
            try
            {
                //011收费确认，131出场确认
                if (command == "011" || command == "131"|| command == "132" || command == "141" || command == "151")
                {
                    RALNONO_Parking.Model.tc_notuploadshinoutrecords model = new RALNONO_Parking.Model.tc_notuploadshinoutrecords();
                    System.DateTime currentTime = System.DateTime.Now;
                    model.AddDate = currentTime;
                    // Splits the frame at HeadLength. A sendDate shorter than 5 bytes makes the
                    // copies throw, which the catch below handles. Example: a 45-byte frame gives
                    // a 5-byte header and 40 JSON bytes.
                    byte[] header = new byte[HeadLength];
                    Array.Copy(sendDate, 0, header, 0, HeadLength);
                    byte[] JsonData = new byte[sendDate.Length - HeadLength];
                    Array.Copy(sendDate, HeadLength, JsonData, 0, JsonData.Length);
                    // The header is stored as hex text and the body as UTF-8 text in one string,
                    // the format that UploadAgainParkingRecords reads back by taking the first 10
                    // characters.
                    model.SerialData = StringToByte.byteToHexStr(header, header.Length) + System.Text.Encoding.UTF8.GetString(JsonData);
                    model.Command = command;
                    // Flag 1 is the value the resend pass filters on.
                    model.Flag = 1;
                    bll_NotUploadShInOutRecords.Add(model);
                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("保存上传停车信息平台数据失败！" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 上传入场记录(直传)
        /// </summary>
        /// <param name="objInRecords"></param>
        public static void UpLoadRecords(object objInRecords)
        {
            // Starts false, so every path that doesn't reach a result of "1" ends by saving the
            // frame in the finally block.
            bool UpLoadSuccess = false;
            // The single object argument must be an object array whose item 0 is the command code
            // and item 1 is the JSON text. Any other shape throws here, before the try, so nothing
            // is logged or saved.
            object[] par = objInRecords as object[];
            string command = (string)par[0];
            string strSend = (string)par[1];
            // The frame is built before connecting so that the same bytes can be saved for
            // resending if the send fails.
            byte[] sendDate = GetSendBytes(System.Text.Encoding.UTF8.GetBytes(strSend));
            string response = "";
            Socket SocketClient = null;
            try
            {
                //创建连接客户端的Socket
                SocketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //定义目的IP和端口号
                IPEndPoint iPEnd = new IPEndPoint(IPAddress.Parse(ServerIP), ServerPort);
                // Each call opens its own connection and closes it in finally; calls share only
                // the static settings and the table helper.
                SocketClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                SocketClient.Connect(iPEnd);
                if (SocketClient != null && SocketClient.Connected)
                {
                    LogFileCode.WriteSHLogMessage(string.Format("{0} {1} \n{2}", "发送停车信息平台", ServerIP + ":" + ServerPort, strSend));
                    SocketClient.Send(sendDate, sendDate.Length, 0);
                    byte[] buff = new byte[BuffLength];
                    int responseLength = SocketClient.Receive(buff);
                    if (responseLength > 0)
                    {
                        byte[] bodyLengthBytes = new byte[4];
                        Array.Copy(buff, 0, bodyLengthBytes, 0, bodyLengthBytes.Length);
                        // The reply layout is the same as in the resend pass: a 4-byte length, one
                        // skipped byte, and the body from offset 5. A reply shorter than its
                        // declared length counts as a failure.
                        int bodyLength = BitConverter.ToInt32(bodyLengthBytes, 0);
                        if (responseLength >= bodyLength + HeadLength)
                        {
                            byte[] responseByte = new byte[bodyLength];
                            Array.Copy(buff, HeadLength, responseByte, 0, responseByte.Length);
                            response = System.Text.Encoding.UTF8.GetString(responseByte);
                            LogFileCode.WriteSHLogMessage("接收请求：" + response);
                            ShDTResponse jResponse = JSONConvert.JsonDeserialize<ShDTResponse>(response);
                            // Only a reply whose commResponse.result is "1" counts as success. Any
                            // other reply, a partial read, a timeout or an exception leaves
                            // UpLoadSuccess false.
                            if (jResponse != null && jResponse.commResponse != null && jResponse.commResponse.result == "1")
                            {
                                LogFileCode.WriteSHLogMessage("命令号为" + jResponse.code + "的信息上传成功！返回：" + response);
                                UpLoadSuccess = true;
                            }
                        }
                        else
                        {
                            UpLoadSuccess = false;
                        }
                    }
                    else
                    {
                        UpLoadSuccess = false;
                    }
                }
                else
                {
                    UpLoadSuccess = false;
                }

            }
            catch (Exception ex)
            {
                UpLoadSuccess = false;
                LogFile.WriteErrorLogMessage("直传数据异常！" + ex.ToString());
            }
            finally
            {
                // Every failure, including an exception, is logged with whatever reply text was
                // read, and the frame is passed to AddNotUploadShInOutRecords, which keeps it only
                // for the listed commands.
                if (!UpLoadSuccess)
                {
                    LogFileCode.WriteSHLogMessage("上传上海停车平台信息（直传）失败！返回：" + response);
                    AddNotUploadShInOutRecords(command, sendDate);
                }
                CloseSocket(SocketClient);
            }
        }
        /// <summary>
        /// 返回组合的字节
        /// </summary>
        /// <param name="jsonByte"></param>
        /// <returns></returns>
        public static byte[] GetSendBytes(byte[] jsonByte)
        {
            // In the frame, bytes 0-3 hold the JSON length from BitConverter in the machine's byte
            // order, byte 4 is 0, and the JSON follows. Example: 300 JSON bytes give a 305-byte
            // frame whose first four bytes on a little-endian machine are 2C 01 00 00.
            byte[] frameBytes = new byte[jsonByte.Length + HeadLength];
            try
            {
                //Body字段长度的字节转换
                byte[] jsonLength = BitConverter.GetBytes(jsonByte.Length);
                Array.Copy(jsonLength, 0, frameBytes, 0, jsonLength.Length);
                // BitConverter gives 4 bytes for an int, so this index is 4, the last header byte.
                frameBytes[jsonLength.Length] = 0X00;
                Array.Copy(jsonByte, 0, frameBytes, HeadLength, jsonByte.Length);
            }
            catch
            {

            }
            return frameBytes;
        }
        
        /// <summary>
        /// 读取配置文件
        /// </summary>
        public static void ReadConfig()
        {
            try
            {
                // Any failure, whether a missing config file, a missing key or a non-numeric
                // value, lands in the catch and restores 2000.
                TimeOutSHDT = int.Parse(Get_ConfigValue("TimeOutSHDT"));
            }
            catch
            {
                TimeOutSHDT = 2000;
            }
        }
        /// <summary>
        ///  获取配置文件指定Key的Value值
        /// </summary>
        /// <param name="AppKey">Key名称</param>
        /// <returns>返回key值</returns>
        public static string Get_ConfigValue(string AppKey)
        {
            string strValue = string.Empty;
            // Reads the .config file next to the executable, whose name is the executable's path
            // with .config appended.
            string m_ExePath = Application.ExecutablePath + ".config";
            XmlDocument doc = new XmlDocument();
            doc.Load(m_ExePath);
            // Finds the add element under appSettings whose key attribute equals AppKey. When
            // there is none, SelectSingleNode returns null and the member access throws, which
            // ReadConfig's catch turns into its fallback value.
            strValue = doc.SelectSingleNode("//appSettings//add[@key='" + AppKey + "']").Attributes["value"].Value;
            return strValue;


        }
    }
}
