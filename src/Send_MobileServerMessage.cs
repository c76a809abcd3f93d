using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Util;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Configuration;
using PakingVideo_ParkingCharge;
using RALNONO_Parking.Model;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using Newtonsoft.Json;

namespace ObviTix
{
    public class Send_MobileServerMessage
    {
        /// <summary>
        /// 登录帐号
        /// </summary>
        public static string loginName = string.Empty;
        /// <summary>
        /// 登录密码
        /// </summary>
        public static string loginPassword = string.Empty;
        /// <summary>
        /// 机器码
        /// </summary>
        public static string machineCode = string.Empty;
        /// <summary>
        /// 停车场ID
        /// </summary>
        public static string parkId = string.Empty;
        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public static string serverIP = string.Empty;
        /// <summary>
        /// 服务器端口
        /// </summary>
        public static int ServerPort;
        /// <summary>
        /// 服务器唯一单号
        /// </summary>
        public static string LoginKey;
        /// <summary>
        /// 发送Socket
        /// </summary>
        public static Socket SendSocket;
        /// <summary>
        /// 当前请求返回数据
        /// </summary>
        public static Dictionary<string, ReviceDataInfo> dicReviceData = new Dictionary<string, ReviceDataInfo>();
        /// <summary>
        /// 上传上一次失败记录
        /// </summary>
        public static bool UploadingAgainRecords = false;
        /// <summary>
        /// 处理手机端缴费成功，写入停车收费记录
        /// </summary>
        public static Action<string, DateTime, DateTime> ProcessChargeInfoSuccess = null;
        /// <summary>
        /// 上传上次纠正失败记录
        /// </summary>
        public static bool UploadingAgainCorrectCarcodes = false;
        /// <summary>
        /// 最后送心跳时间,当3次心跳都没响应时，重新开启连接
        /// </summary>
        public static DateTime UpKeepAliveDateTime;
        /// <summary>
        /// Per-device flag keyed by deviceId: GetPayCodeResult sets it to false before sending a
        /// pay result to the device and then polls it for up to about 5 seconds, treating true as
        /// the device's confirmation. As a ConcurrentDictionary it can be read by that polling
        /// thread while other threads write it.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, bool> PaySuccessList = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Serializes StartSocketConnect so that two callers cannot both see a dead socket and each
        /// create a socket, a receive thread and a login.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>
        /// 获取发送数据基本基础参数
        /// </summary>
        public static void GetParamInfo()
        {
            // Each value is read from the mobile settings file with "读取失败" as the default, so that
            // text or an empty value means the key is missing and the hard-coded fallback is used
            // instead. This must run before StartSocketConnect, since GetSendSocket uses serverIP
            // and ServerPort and the requests carry the login and parkId values.
            StringBuilder stringBuilder = new StringBuilder();

            FileClass.GetPrivateProfileString("LoginInfo", "loginName", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                loginName = stringBuilder.ToString();
            }
            else
            {
                loginName = "t";
            }

            stringBuilder = new StringBuilder();
            FileClass.GetPrivateProfileString("LoginInfo", "password", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                loginPassword = stringBuilder.ToString();
            }
            else
            {
                loginPassword = "t";
            }

            stringBuilder = new StringBuilder();
            FileClass.GetPrivateProfileString("LoginInfo", "machineCode", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                machineCode = stringBuilder.ToString();
            }
            else
            {
                machineCode = "t";
            }

            stringBuilder = new StringBuilder();
            FileClass.GetPrivateProfileString("LoginInfo", "parkId", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                parkId = stringBuilder.ToString();
            }
            else
            {
                parkId = "9";
            }

            stringBuilder = new StringBuilder();
            FileClass.GetPrivateProfileString("MobileServer", "ServerIP", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                serverIP = stringBuilder.ToString();
            }
            else
            {
                serverIP = "203.0.113.10";
            }

            stringBuilder = new StringBuilder();
            FileClass.GetPrivateProfileString("MobileServer", "ServerPort", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
            if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
            {
                // A non-numeric ServerPort throws a FormatException out of GetParamInfo; only a
                // missing or empty value falls back to the default port.
                ServerPort = int.Parse(stringBuilder.ToString());
            }
            else
            {
                ServerPort = 12788;
            }
        }

        #region —— 登录命令

        /// <summary>
        /// 登录命令
        /// </summary>
        public static void Login()
        {
            // Login works only on an already connected socket and never connects by itself.
            // StartSocketConnect calls it right after starting the receive thread, which must
            // already be running because the login reply reaches SendServerMessage only through
            // that thread; without it the wait would run out and LoginKey would stay empty.
            LoginInfo model = new LoginInfo();
            model.loginName = loginName;
            model.password = loginPassword;
            model.machineCode = machineCode;
            string strJson = JSONConvert.GetJson(model);
            // Removes the backing-field decoration from the serialized property names, so a key
            // such as "<loginName>k__BackingField" becomes "loginName"; most requests in this
            // class repeat this step right after GetJson.
            strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
            string strData = GetJsonDataFormat("login", "request", GetSerialNumber(), strJson);
            try
            {
                // With no connection the key is cleared, which makes the upload methods queue
                // their records locally instead of sending until a new login succeeds.
                if (SendSocket == null || !SendSocket.Connected)
                {
                    LoginKey = string.Empty;
                    LogFile.WriteLogMessage("无法连接手机平台，登录失败");
                    return;
                }
                else
                {
                    //缓存发送数据内容，并等待接收数据返回结果

                    LogFile.WriteLogMessage("准备登陆手机平台，" + LoginKey);
                    string result = SendServerMessage("login", strData);
                    LogFile.WriteLogMessage("登陆手机平台返回，" + result);
                    if (result != string.Empty)
                    {
                        // Any reply counts as platform activity, so the watchdog in
                        // TimingCheckConnect restarts its 180-second window.
                        UpKeepAliveDateTime = DateTime.Now;
                        // NUL characters are stripped before the JSON is parsed; the same step
                        // precedes every reply parse in this class.
                        result = result.Replace("\0", "");
                        JSONObject objResult = JSONConvert.DeserializeObject(result);
                        if (objResult["result"] != null)
                        {
                            // The "result" value of a login reply becomes the session key sent
                            // with later requests; if the reply lacks it, LoginKey keeps its
                            // previous value.
                            LoginKey = objResult["result"].ToString();
                            LogFile.WriteLogMessage("登录手机平台成功，" + LoginKey);
                        }
                    }
                }
            }
            catch
            {
                // Exceptions here are swallowed without logging, and LoginKey then stays as it
                // was.
                return;
            }
        }

        #endregion

        #region —— 入口命令

        /// <summary>
        /// 上传入口车辆信息
        /// </summary>
        /// <param name="objInRecords"></param>
        public static void UpLoadInRecords(object objInRecords)
        {
            // Takes object so it matches the ParameterizedThreadStart signature. Every path that
            // does not end in a "0" reply stores the record in the not-uploaded table with InOut 0
            // for UplaodAgainParkingRecords to resend later; exceptions, such as a record_id or
            // inTime that does not parse, are only logged and the record is then not stored.
            try
            {
                UpLoadInRecordsInfo model = (UpLoadInRecordsInfo)objInRecords;
                RALNONO_Parking.BLL.tc_notuploadinoutrecords bllUploadInfo = new RALNONO_Parking.BLL.tc_notuploadinoutrecords();

                string strJson = JSONConvert.GetJson(model);
                strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                string strData = GetJsonDataFormat("uploadEntranceInfo", "request", GetSerialNumber(), strJson);
                // After a reconnect StartSocketConnect has logged in again, so the JSON is rebuilt
                // with the new LoginKey and a fresh serial number; the serial number taken for the
                // first build is simply skipped.
                if (SendSocket == null || !SendSocket.Connected)
                {
                    LoginKey = string.Empty;
                    if (!StartSocketConnect())
                    {
                        // Saved with InOut flag 0, which UplaodAgainParkingRecords maps back to
                        // the uploadEntranceInfo command.
                        bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.inTime), model.licensePlateNumber, model.imgName, 0);
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送", serverIP + ":" + ServerPort, strData));

                        return;
                    }
                    model.key = LoginKey;
                    strJson = JSONConvert.GetJson(model);
                    strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                    strData = GetJsonDataFormat("uploadEntranceInfo", "request", GetSerialNumber(), strJson);
                }
                // An empty key means there is no session: a login is attempted if the socket is
                // up, but this record is queued rather than sent, and goes out on the next replay.
                if (string.IsNullOrEmpty(LoginKey))
                {
                    if (SendSocket != null && SendSocket.Connected)
                    {
                        Login();
                    }
                    bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.inTime), model.licensePlateNumber, model.imgName, 0);
                    return;
                }
                string result = SendServerMessage("uploadEntranceInfo", strData);
                if (result != string.Empty)
                {
                    UpKeepAliveDateTime = DateTime.Now;
                    result = result.Replace("\0", "");
                    JSONObject objResult = JSONConvert.DeserializeObject(result);
                    if (objResult["result"] != null)
                    {
                        // Result "0" is success; any other value queues the record, and "3" also
                        // runs Login, so a reply of 3 both stores the record and renews LoginKey
                        // for the next upload.
                        if (objResult["result"].ToString() != "0")
                        {
                            bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.inTime), model.licensePlateNumber, model.imgName, 0);
                        }

                        if (objResult["result"].ToString() == "3")
                        {
                            Login();
                        }
                    }
                }
                else
                {
                    // An empty result means no reply arrived within SendServerMessage's wait, or
                    // the send failed, so the record is queued.
                    bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.inTime), model.licensePlateNumber, model.imgName, 0);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("入口车辆信息上传失败," + ex.ToString());
            }
        }

        #endregion

        #region —— 出口命令

        /// <summary>
        /// 发送出口车辆信息
        /// </summary>
        /// <param name="objOutRecords"></param>
        public static void UpLoadOutRecords(object objOutRecords)
        {
            // Mirrors UpLoadInRecords for exits with the same connect, login and reply handling,
            // but records are stored with InOut flag 1 and outTime, which
            // UplaodAgainParkingRecords sends back as uploadExportInfo.
            try
            {
                RALNONO_Parking.BLL.tc_notuploadinoutrecords bllUploadInfo = new RALNONO_Parking.BLL.tc_notuploadinoutrecords();
                UpLoadOutRecordsInfo model = (UpLoadOutRecordsInfo)objOutRecords;
                string strJson = JSONConvert.GetJson(model);
                strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                string strData = GetJsonDataFormat("uploadExportInfo", "request", GetSerialNumber(), strJson);
                if (SendSocket == null || !SendSocket.Connected)
                {
                    LoginKey = string.Empty;
                    if (!StartSocketConnect())
                    {
                        bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.outTime), model.licensePlateNumber, model.imgName, 1);
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "断开连接发送", serverIP + ":" + ServerPort, strData));
                        return;
                    }
                    model.key = LoginKey;
                    strJson = JSONConvert.GetJson(model);
                    strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                    strData = GetJsonDataFormat("uploadExportInfo", "request", GetSerialNumber(), strJson);
                }
                if (string.IsNullOrEmpty(LoginKey))
                {
                    if (SendSocket != null && SendSocket.Connected)
                    {
                        Login();
                    }
                    bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.outTime), model.licensePlateNumber, model.imgName, 1);
                    return;
                }
                string result = SendServerMessage("uploadExportInfo", strData);
                if (result != string.Empty)
                {
                    UpKeepAliveDateTime = DateTime.Now;
                    result = result.Replace("\0", "");
                    JSONObject objResult = JSONConvert.DeserializeObject(result);
                    if (objResult["result"] != null)
                    {
                        if (objResult["result"].ToString() != "0")
                        {
                            bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.outTime), model.licensePlateNumber, model.imgName, 1);
                        }

                        if (objResult["result"].ToString() == "3")
                        {
                            Login();
                        }
                    }
                }
                else
                {
                    bllUploadInfo.Add(model.parkId, int.Parse(model.record_id), DateTime.Parse(model.outTime), model.licensePlateNumber, model.imgName, 1);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("出口车辆信息上传命令失败，" + ex.ToString());
            }
        }

        #endregion

        #region 修改车牌
        /// <summary>
        /// 更改云端数据库出口信息
        /// </summary>
        /// <param name="objEditInfo"></param>
        /// <returns></returns>
        public static bool EditServerCarCode(object objEditInfo)
        {
            // Returns true only when the platform replies "0". With no connection nothing is sent,
            // no reconnect is tried and nothing is queued, so the caller gets false; parkId and
            // LoginKey are written onto the passed model.
            bool blEdit = false;

            try
            {
                EditServerCarCode model = (EditServerCarCode)objEditInfo;

                model.parkId = parkId;
                model.key = LoginKey;
                string strJson = JSONConvert.GetJson(model);
                strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                string strData = GetJsonDataFormat("updateLicensePlateNumber", "request", GetSerialNumber(), strJson);
                if (SendSocket != null && SendSocket.Connected)
                {
                    string result = SendServerMessage("updateLicensePlateNumber", strData);
                    if (result != string.Empty)
                    {
                        UpKeepAliveDateTime = DateTime.Now;
                        result = result.Replace("\0", "");
                        JSONObject objResult = JSONConvert.DeserializeObject(result);
                        if (objResult["result"] != null)
                        {
                            if (objResult["result"].ToString() == "0")
                            {
                                blEdit = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("修改云端车牌号失败，" + ex.ToString());
            }
            return blEdit;
        }
        #endregion

        #region 清除云端记录
        /// <summary>
        /// 清除云端记录
        /// </summary>
        /// <returns></returns>
        public static bool ClearServerRecords()
        {
            // Unlike the upload methods this goes on to send even if the reconnect fails;
            // SendServerMessage then logs and returns an empty string, which gives false.
            bool blClear = false;
            ClearServerRecords model = new ClearServerRecords();
            model.parkId = parkId;
            model.key = LoginKey;
            if (SendSocket == null || !SendSocket.Connected)
            {
                LoginKey = string.Empty;
                if (StartSocketConnect())
                {
                    model.key = LoginKey;
                }
            }
            string strJson = JSONConvert.GetJson(model);
            strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
            string strData = GetJsonDataFormat("clearData", "request", GetSerialNumber(), strJson);
            string result = SendServerMessage("clearData", strData);
            if (result != "")
            {
                UpKeepAliveDateTime = DateTime.Now;
                result = result.Replace("\0", "");
                JSONObject objResult = JSONConvert.DeserializeObject(result);
                // True only for result "0"; a "3" reply drops the key, closes the socket and
                // reconnects, and the reconnect also logs in again.
                blClear = objResult["result"].ToString() == "0";
                if (objResult["result"].ToString() == "3")
                {
                    LoginKey = string.Empty;
                    SendSocket.Close();
                    StartSocketConnect();
                }
            }
            return blClear;
        }
        #endregion

        #region
        /// <summary>
        /// 获取发送号自增
        /// </summary>
        /// <returns></returns>
        private static int GetSerialNumber()
        {
            // Keeps a persistent counter in the mobile settings file: a stored 7 is read,
            // incremented, written back as 8 and returned as 8, while a missing or empty value
            // starts from 1, so the first number handed out is 2. When the settings file does not
            // exist nothing is written and every call returns 0. A non-numeric stored value makes
            // int.Parse throw to the caller.
            int intSNumber = 0;
            if (File.Exists(FilePathClass.MobileFilePath))
            {
                StringBuilder stringBuilder = new StringBuilder();
                FileClass.GetPrivateProfileString("MobileServer", "TcpSerialNumber", "读取失败", stringBuilder, 100, FilePathClass.MobileFilePath);
                if (stringBuilder.ToString() != "读取失败" && stringBuilder.ToString() != "")
                {
                    intSNumber = int.Parse(stringBuilder.ToString());
                }
                else
                {
                    intSNumber = 1;
                }
                intSNumber++;
                FileClass.WritePrivateProfileString("MobileServer", "TcpSerialNumber", intSNumber.ToString(), FilePathClass.MobileFilePath);

            }
            return intSNumber;
        }

        #endregion

        #region 组成Json传输数据格式
        /// <summary>
        /// 通信协议字节数组
        /// </summary>
        /// <param name="Command">命令</param>
        /// <param name="strType">类型</param>
        /// <param name="Pid">流水号</param>
        /// <param name="JsonData">Json数据</param>
        /// <returns></returns>
        public static string GetJsonDataFormat(string Command, string strType, int Pid, string JsonData)
        {
            // content-length counts UTF-8 bytes, not characters, so a body with multi-byte
            // characters reports more than its string length. Example: command login, type
            // request, Pid 5 and body {} give
            // reformer-park&login&request&content-type:application/json&content-length:2&5, then
            // two CRLF pairs, then {}. The receive loops read this layout back by splitting on
            // '&': field 1 is the command, field 4 the length and field 5 the serial number.
            int jsonLength = Encoding.UTF8.GetBytes(JsonData).Length;

            string strData = "reformer-park&" + Command + "&" + strType + "&content-type:" + "application/json"
                + "&content-length:" + jsonLength + "&" + Pid + "\r\n\r\n"
                + JsonData;

            return strData;
        }

        #endregion

        #region 服务端返回字节数组数据
        /// <summary>
        /// 返回发送传输数据
        /// </summary>
        /// <returns></returns>
        public static byte[] ReturnMessage(string Command, int Pid, bool IsScuess)
        {
            // Answers a platform-initiated command with a body of {result:0} on success or
            // {result:1} otherwise, each 10 bytes long, echoing the platform's Pid and using the
            // response type.
            string strResult = string.Empty;
            if (IsScuess)
            {
                strResult = "{result:0}";
            }
            else
            {
                strResult = "{result:1}";
            }
            int jsonLength = Encoding.UTF8.GetBytes(strResult).Length;

            string strData = "reformer-park&" + Command + "&response" + "&content-type:" + "application/json"
                + "&content-length:" + jsonLength + "&" + Pid + "\r\n\r\n"
                + strResult;
            byte[] byData = Encoding.UTF8.GetBytes(strData);
            return byData;
        }

        #endregion

        #region Socket连接

        /// <summary>
        /// 获取发送sokcet
        /// </summary>
        /// <returns></returns>
        public static bool GetSendSocket()
        {
            // Returns true at once for a live socket; otherwise it builds a new socket but
            // connects only after Host.TestNetConnected passes with the configured timeout. It
            // neither starts a receive thread nor logs in; StartSocketConnect and
            // StartSocketConnectByClient do that after it succeeds.
            bool connected = false;
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    return true;
                }
                else
                {
                    if (!string.IsNullOrEmpty(serverIP))
                    {
                        try
                        {
                            // The parse serves only as a test: if serverIP is not an IP address it
                            // is resolved through DNS and overwritten with the first address
                            // returned, so later calls skip the lookup.
                            IPAddress ipaddress = IPAddress.Parse(serverIP);
                        }
                        catch
                        {
                            //用域名
                            IPHostEntry iPHostEntry = Dns.GetHostEntry(serverIP);
                            serverIP = iPHostEntry.AddressList[0].ToString();
                        }
                    }
                    SendSocket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint serverpoint = new IPEndPoint(IPAddress.Parse(serverIP), ServerPort);
                    int intTimeout = 0;
                    try
                    {
                        // SocketConnectTime comes from the application settings; a missing or
                        // non-numeric setting falls back to 200.
                        intTimeout = int.Parse(ConfigurationManager.AppSettings["SocketConnectTime"].ToString());
                    }
                    catch
                    {
                        intTimeout = 200;
                    }
                    if (Host.TestNetConnected(serverIP, intTimeout, 3))
                    {
                        SendSocket.Connect(serverpoint);
                        connected = true;
                        LogFile.WriteLogMessage("连接手机平台成功，" + serverpoint);
                    }
                    else
                    {
                        SendSocket.Close();
                        LogFile.WriteLogMessage("无法连接手机平台服务,"+serverpoint);
                    }

                    // Reset on both success and failure, so the watchdog in TimingCheckConnect
                    // starts a fresh 180-second window instead of firing again at once.
                    UpKeepAliveDateTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // On any exception, including a failed DNS lookup or Connect, the socket is closed
                // and set to null so callers see no connection, and false is returned.
                if (SendSocket != null) SendSocket.Close();
                SendSocket = null;
                LogFile.WriteErrorLogMessage("获取发送socket失败，" + ex.ToString());
            }

            return connected;
        }

        /// <summary>
        /// 开启Socket连接，并返回是否连接成功
        /// </summary>
        /// <returns></returns>
        public static bool StartSocketConnect()
        {
            // The order matters: the socket connects, LoginKey is cleared, the receive thread
            // starts, and only then Login runs, because Login waits for its reply through that
            // thread. The return value reports the connection only; a failed login still returns
            // true with an empty LoginKey.
            bool connected = false;
            try
            {
                lock (objLock)
                {
                    if (SendSocket != null && SendSocket.Connected)
                    {
                        return true;
                    }

                    if (GetSendSocket())
                    {
                        LoginKey = string.Empty;
                        connected = true;

                        //开辟接收线程
                        Thread RecieveThread = new Thread(ReviceServerMessage);
                        RecieveThread.IsBackground = true;
                        RecieveThread.Start();

                        Login();
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("连接手机平台失败，" + ex.ToString());
            }
            return connected;
        }
        /// <summary>
        /// 开启Socket连接，无数据接收方法
        /// </summary>
        /// <returns></returns>
        public static bool StartSocketConnectByClient()
        {
            // Same sequence as StartSocketConnect but without objLock and with
            // ReviceServerMessageByClient as the receive loop, which handles devicePayNotice
            // inline instead of on a separate thread.
            bool connected = false;
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    return true;
                }

                if (GetSendSocket())
                {
                    LoginKey = string.Empty;
                    connected = true;

                    //开辟接收线程
                    Thread RecieveThread = new Thread(ReviceServerMessageByClient);
                    RecieveThread.IsBackground = true;
                    RecieveThread.Start();

                    Login();
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("连接手机平台失败，" + ex.ToString());
            }
            return connected;
        }

        /// <summary>
        /// 发送并并返回结果数据
        /// </summary>
        /// <param name="SendMessage"></param>
        /// <returns></returns>
        private static string SendServerMessage(string Command, string SendMessage)
        {
            // Only one request per command can wait at a time: the entry under Command is
            // replaced, so a second concurrent request with the same command takes over the slot.
            // The entry is registered before the send so that a fast reply cannot arrive before
            // anyone is waiting for it.
            string strResult = string.Empty;
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    //发送消息到手机平台
                    byte[] byData = Encoding.UTF8.GetBytes(SendMessage);
                    ReviceDataInfo itemInfo;
                    lock (dicReviceData)
                    {
                        itemInfo = new ReviceDataInfo();
                        itemInfo.Received = new AutoResetEvent(false);
                        dicReviceData[Command] = itemInfo;
                    }
                    // Writes are locked on the socket because the receive threads also write
                    // replies to it.
                    lock (SendSocket)
                    {
                        SendSocket.Send(byData, byData.Length, SocketFlags.None);
                    }

                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "发送手机平台", serverIP + ":" + ServerPort, SendMessage));

                    // Waits in five 300 ms slices, so at most about 1.5 seconds; after that an
                    // empty string is returned.
                    int timeOut = 5;
                    bool blrevice = false;
                    while (timeOut > 0)
                    {
                        blrevice = itemInfo.Received.WaitOne(300);
                        timeOut--;
                        if (blrevice)
                        {
                            lock (dicReviceData)
                            {
                                // The receive loop stores the JSON body in the entry before
                                // calling Set, so it is read here under the same lock.
                                strResult = dicReviceData[Command].jsonData;
                            }
                            itemInfo = null;
                            break;
                        }
                    }

                }
                else
                {
                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "连接断开发送", serverIP + ":" + ServerPort, SendMessage));
                }

            }
            catch (SocketException eSocket)
            {
                // Any failure clears LoginKey, so the next upload tries a new login and queues its
                // record instead of sending.
                LoginKey = string.Empty;
                LogFile.WriteLogMessage("手机服务断开，" + eSocket.ToString());
            }
            catch (Exception ex)
            {
                LoginKey = string.Empty;
                LogFile.WriteErrorLogMessage("发送手机请求失败，" + ex.ToString());
            }
            finally
            {
                // The entry is always removed, so a late reply for this command finds no waiter
                // and is treated by the receive loop as an unsolicited message.
                RemoveReviceData(Command);
            }
            return strResult;
        }

        #region
        /// <summary>
        /// 重新发送手机平台记录
        /// </summary>
        public static void UplaodAgainParkingRecords()
        {
            // The flag is set for the whole run and cleared in finally, which also runs on the
            // early return when nothing is pending. Each pending record is rebuilt with the
            // current parkId and LoginKey and sent with the same register, send and wait steps as
            // SendServerMessage, but with five 100 ms waits (about 0.5 seconds); only a "0" reply
            // deletes it, so anything else leaves it for the next run.
            UploadingAgainRecords = true;
            ReviceDataInfo itemInfo;
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    RALNONO_Parking.BLL.tc_notuploadinoutrecords bllUpload = new RALNONO_Parking.BLL.tc_notuploadinoutrecords();
                    // Reads a batch of pending entrance and exit records from the not-uploaded
                    // table.
                    List<RALNONO_Parking.Model.tc_notuploadinoutrecords> uploadList = bllUpload.GetModelList(100, "", "RecordID");
                    if (uploadList == null || uploadList.Count == 0)
                        return;
                    for (int index = 0; index < uploadList.Count; index++)
                    {
                        uploadList[index].ParkingID = parkId;

                        string Command = string.Empty;
                        // InOut 0 marks an entrance record queued by UpLoadInRecords; any other
                        // value is sent as an exit.
                        if (uploadList[index].InOut == 0)
                            Command = "uploadEntranceInfo";
                        else
                            Command = "uploadExportInfo";
                        string strData = GetUploadJsonDate(uploadList[index]);
                        string sendData = Send_MobileServerMessage.GetJsonDataFormat(Command, "request", Send_MobileServerMessage.GetSerialNumber(), strData);

                        byte[] byData = Encoding.UTF8.GetBytes(sendData);
                        lock (dicReviceData)
                        {
                            itemInfo = new ReviceDataInfo();
                            itemInfo.Received = new AutoResetEvent(false);
                            dicReviceData[Command] = itemInfo;
                        }
                        lock (SendSocket)
                        {
                            SendSocket.Send(byData, byData.Length, SocketFlags.None);
                        }

                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "重新发送手机平台记录", serverIP + ":" + ServerPort, sendData));

                        int timeOut = 5;
                        bool blrevice = false;
                        string recviceMessage = string.Empty;
                        while (timeOut > 0)
                        {
                            blrevice = itemInfo.Received.WaitOne(100);
                            timeOut--;
                            if (blrevice)
                            {
                                lock (dicReviceData)
                                {
                                    recviceMessage = dicReviceData[Command].jsonData;
                                }
                                itemInfo = null;
                                break;
                            }
                        }
                        if (recviceMessage != string.Empty)
                        {
                            recviceMessage = recviceMessage.Replace("\0", "");
                            JSONObject objResult = JSONConvert.DeserializeObject(recviceMessage);
                            if (objResult["result"] != null)
                            {
                                if (objResult["result"].ToString() == "0")
                                {
                                    bllUpload.Delete(uploadList[index].RecordID);
                                }
                            }
                        }
                        // Removed after each record, so the next record registers a fresh entry
                        // and a late reply falls through to the receive loop's unsolicited path.
                        RemoveReviceData(Command);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, a socket failure included, ends the whole run; records not yet
                // processed stay queued.
                LogFile.WriteErrorLogMessage("重新上传手机平台记录失败，" + ex.ToString());
            }
            finally
            {
                UploadingAgainRecords = false;
            }
        }
        #endregion
        #region
        /// <summary>
        /// 重新发送手机平台纠正车牌记录
        /// </summary>
        public static void UplaodAgainCorrectCarcodes()
        {
            // Same replay scheme as UplaodAgainParkingRecords, for queued plate corrections,
            // always as updateLicensePlateNumber with five 100 ms waits per record; a "0" reply
            // deletes the queued row and anything else keeps it.
            UploadingAgainCorrectCarcodes = true;
            ReviceDataInfo itemInfo;
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    RALNONO_Parking.BLL.tc_notuploadcorrectcarcode bllUpload = new RALNONO_Parking.BLL.tc_notuploadcorrectcarcode();
                    List<RALNONO_Parking.Model.tc_notuploadcorrectcarcode> uploadList = bllUpload.GetModelList("");
                    if (uploadList == null || uploadList.Count == 0)
                        return;
                    for (int index = 0; index < uploadList.Count; index++)
                    {
                        uploadList[index].ParkingID = parkId;

                        string Command = "updateLicensePlateNumber";
                        string strData = GetUploadCorrectcarcodeJsonDate(uploadList[index]);
                        string sendData = Send_MobileServerMessage.GetJsonDataFormat(Command, "request", Send_MobileServerMessage.GetSerialNumber(), strData);

                        byte[] byData = Encoding.UTF8.GetBytes(sendData);
                        lock (dicReviceData)
                        {
                            itemInfo = new ReviceDataInfo();
                            itemInfo.Received = new AutoResetEvent(false);
                            dicReviceData[Command] = itemInfo;
                        }
                        lock (SendSocket)
                        {
                            SendSocket.Send(byData, byData.Length, SocketFlags.None);
                        }
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "重新发送手机平台纠正车牌记录", serverIP + ":" + ServerPort, sendData));

                        int timeOut = 5;
                        bool blrevice = false;
                        string recviceMessage = string.Empty;
                        while (timeOut > 0)
                        {
                            blrevice = itemInfo.Received.WaitOne(100);
                            timeOut--;
                            if (blrevice)
                            {
                                lock (dicReviceData)
                                {
                                    recviceMessage = dicReviceData[Command].jsonData;
                                }
                                itemInfo = null;
                                break;
                            }
                        }
                        if (recviceMessage != string.Empty)
                        {
                            recviceMessage = recviceMessage.Replace("\0", "");
                            JSONObject objResult = JSONConvert.DeserializeObject(recviceMessage);
                            if (objResult["result"] != null)
                            {
                                if (objResult["result"].ToString() == "0")
                                {
                                    bllUpload.Delete(uploadList[index].RecordID);
                                }
                            }
                        }
                        RemoveReviceData(Command);
                    }
                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("重新上传手机平台记录失败，" + ex.ToString());
            }
            finally
            {
                UploadingAgainCorrectCarcodes = false;
            }
        }
        #endregion

        #region —— 获取上传入口Json数据
        /// <summary>
        /// 获取上传入口Json数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string GetUploadJsonDate(RALNONO_Parking.Model.tc_notuploadinoutrecords model)
        {
            // Turns a queued row back into the upload model of its direction: InOut 0 fills inTime
            // and anything else fills outTime, both formatted as yyyy-MM-dd HH:mm:ss, with the
            // current static parkId and LoginKey.
            string strJson = string.Empty;
            if (model.InOut == 0)
            {
                UpLoadInRecordsInfo objModel = new UpLoadInRecordsInfo();
                objModel.parkId = parkId;
                objModel.record_id = model.InOutRecordID.ToString();
                objModel.inTime = model.InOutTime.ToString("yyyy-MM-dd HH:mm:ss");
                objModel.licensePlateNumber = model.licensePlateNumber;
                objModel.imgName = model.ImgName;
                objModel.key = LoginKey;
                strJson = JSONConvert.GetJson(objModel);
            }
            else
            {
                UpLoadOutRecordsInfo objModel = new UpLoadOutRecordsInfo();
                objModel.parkId = parkId;
                objModel.record_id = model.InOutRecordID.ToString();
                objModel.outTime = model.InOutTime.ToString("yyyy-MM-dd HH:mm:ss");
                objModel.licensePlateNumber = model.licensePlateNumber;
                objModel.imgName = model.ImgName;
                objModel.key = LoginKey;
                strJson = JSONConvert.GetJson(objModel);
            }
            strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
            return strJson;
        }

        #endregion

        #region —— 获取上传纠正车牌Json数据
        /// <summary>
        /// 获取上传纠正车牌Json数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string GetUploadCorrectcarcodeJsonDate(RALNONO_Parking.Model.tc_notuploadcorrectcarcode model)
        {
            // Plate corrections reuse the entrance upload model: record_id, the entry time as
            // inTime and the corrected plate, with an empty image name.
            string strJson = string.Empty;
            {
                UpLoadInRecordsInfo objModel = new UpLoadInRecordsInfo();
                objModel.parkId = parkId;
                objModel.record_id = model.InOutRecordID.ToString();
                objModel.inTime = model.InTime.ToString("yyyy-MM-dd HH:mm:ss");
                objModel.licensePlateNumber = model.licensePlateNumber;
                objModel.imgName = "";
                objModel.key = LoginKey;
                strJson = JSONConvert.GetJson(objModel);
            }
            strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
            return strJson;
        }

        #endregion

        /// <summary>
        /// 客户端接收平台数据，此方法需要发送方法请求，才能接收数据，推送方式无效
        /// </summary>
        private static void ReviceServerMessageByClient()
        {
            // Runs on its own background thread until the socket closes or fails, and its finally
            // clears LoginKey and calls CloseSocket, which is how a dropped link becomes visible
            // to every sending method. Each pass treats one Receive of up to 512 bytes as one
            // whole packet, and the string buffer is cleared at the end of the pass, so nothing
            // carries over to the next receive.
            string receiveString = string.Empty;//临时接收数据缓冲区，接收超过512字节时存储后面垃圾数据
            //接收数据
            try
            {
                while (true)
                {
                    if (SendSocket == null || !SendSocket.Connected)
                    {
                        break;
                    }
                    LogFile.WriteLogMessage("等待接收手机平台返回数据..." + LoginKey);
                    byte[] bufferR = new byte[512];//实际缓冲区
                    // Receive blocks until data arrives; 0 bytes means the platform closed the
                    // connection.
                    int bytes = SendSocket.Receive(bufferR);
                    if (bytes == 0)
                    {
                        break;
                    }
                    receiveString += Encoding.UTF8.GetString(bufferR);//接收信息，放入缓冲区中
                    EndPoint point = SendSocket.RemoteEndPoint;
                    IPEndPoint ipep = (IPEndPoint)point;

                    #region 解析数据
                    //***************************
                    if (receiveString.Length < 13)
                        return;
                    // A string shorter than 13 characters ends the whole loop through return,
                    // closing the socket in finally. Packets that do not start with the
                    // reformer-park marker or have fewer than six '&' fields are skipped without a
                    // reply.
                    if (receiveString.Substring(0, 13) == "reformer-park" && receiveString.Split('&').Length >= 6)
                    {
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "接收", ipep, receiveString));
                        //接收数据包解析
                        string[] sArray = receiveString.Replace("\r\n\r\n", "@").Split('@');

                        // Header fields by index: 1 is the command, 4 the content-length and 5 the
                        // serial number; a non-numeric length or serial throws, which ends the
                        // loop and closes the connection.
                        int jsonLength = int.Parse(sArray[0].Split('&')[4].Replace("content-length:", ""));
                        string strCommand = sArray[0].Split('&')[1];
                        int intSend = int.Parse(sArray[0].Split('&')[5]);

                        //找到数据包中的json内容开始的索引位置
                        int index = receiveString.IndexOf("\r\n\r\n") + 4;
                        // IndexOf returns -1 when there is no blank line, giving index 3, which is
                        // rejected. The body must lie entirely inside this one receive: with 120
                        // bytes read and the body starting at 70, content-length may be at most
                        // 50, and anything larger discards the packet.
                        if (index < 4 || jsonLength < 0 || jsonLength > bytes - index)
                        {
                            LogFile.WriteLogMessage("接收手机平台数据长度无效，" + jsonLength);
                            receiveString = string.Empty;
                            continue;
                        }
                        Byte[] byteData = new Byte[jsonLength];
                        System.Array.Copy(bufferR, index, byteData, 0, byteData.Length);
                        string strJsonData = Encoding.UTF8.GetString(byteData);
                        //返回发送数据
                        byte[] byData = null;
                        // Platform-initiated commands produce a reply in byData; uploadImage is
                        // only logged, and an unknown command gets no reply. Here devicePayNotice
                        // runs GetPayCodeResult inline, so this loop stops receiving for up to
                        // about 5 seconds while it waits for the device.
                        switch (strCommand)
                        {
                            case "uploadImage":
                                UpKeepAliveDateTime = DateTime.Now;
                                LogFile.WriteLogMessage("请求客户端上传图片平台部决定暂时不处理");
                                break;
                            case "payment"://缴费命令
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = ProcessChargeInfo(intSend, strJsonData);
                                break;
                            case "KeepAlive"://心跳命令
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = ProcessHeartbeat(intSend);
                                break;
                            case "recognition":
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = EditCarCode(intSend, strJsonData);
                                break;
                            case "devicePayNotice":
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = GetPayCodeResult(intSend, strJsonData);
                                break;
                        }
                        //如果是其它方法发送后等待的回复结果
                        lock (dicReviceData)
                        {
                            // A pending request for the same command takes this packet as its
                            // reply and byData is not sent; the platform's own commands are
                            // answered only when nothing is waiting under their name.
                            if (dicReviceData.ContainsKey(strCommand))
                            {
                                ReviceDataInfo itemInfo = dicReviceData[strCommand];
                                itemInfo.jsonData = strJsonData;
                                itemInfo.Received.Set();
                            }
                            else
                            {
                                if (byData != null && SendSocket != null && SendSocket.Connected)
                                {
                                    //发送消息到手机平台
                                    lock (SendSocket)
                                    {
                                        SendSocket.Send(byData);
                                    }
                                    string strRestul = Encoding.UTF8.GetString(byData);
                                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "返回", serverIP + ":" + ServerPort, strRestul));
                                }
                            }
                        }
                    }
                    //***************************
                    #endregion

                    receiveString = string.Empty;
                }
            }
            catch (SocketException eSocket)
            {
                receiveString = string.Empty;
                LogFile.WriteErrorLogMessage("手机平台服务断开，" + eSocket.ToString());
            }
            catch (Exception ex)
            {
                receiveString = string.Empty;
                LogFile.WriteErrorLogMessage("接收手机服务返回失败，" + ex.ToString());
            }
            finally
            {
                // Whatever ended the loop, the session key is dropped and the socket closed, so
                // the next sender sees no connection and either reconnects or queues.
                LoginKey = string.Empty;
                CloseSocket();
            }
        }

        /// <summary>
        /// 线程循环接收数据
        /// </summary>
        private static void ReviceServerMessage()
        {
            // Same packet handling as ReviceServerMessageByClient; this is the loop
            // StartSocketConnect starts. It differs in two commands: uploadImage does not refresh
            // UpKeepAliveDateTime, and devicePayNotice is acknowledged at once with result 0 while
            // a separate thread forwards the result to the device.
            string receiveString = string.Empty;//临时接收数据缓冲区，接收超过512字节时存储后面垃圾数据
            //接收数据
            try
            {
                while (true)
                {
                    if (SendSocket == null || !SendSocket.Connected)
                    {
                        break;
                    }
                    LogFile.WriteLogMessage("等待接收手机平台返回数据..." + LoginKey);
                    byte[] bufferR = new byte[512];//实际缓冲区
                    int bytes = SendSocket.Receive(bufferR);
                    if (bytes == 0)
                    {
                        LogFile.WriteLogMessage("接收手机平台端数据长度为0，跳出循环接收数据");
                        break;
                    }
                    receiveString += Encoding.UTF8.GetString(bufferR);//接收信息，放入缓冲区中
                    EndPoint point = SendSocket.RemoteEndPoint;
                    IPEndPoint ipep = (IPEndPoint)point;

                    #region 解析数据
                    //***************************
                    if (receiveString.Length < 13)
                        return;
                    if (receiveString.Substring(0, 13) == "reformer-park" && receiveString.Split('&').Length >= 6)
                    {
                        LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "接收", ipep, receiveString));
                        //接收数据包解析
                        string[] sArray = receiveString.Replace("\r\n\r\n", "@").Split('@');

                        int jsonLength = int.Parse(sArray[0].Split('&')[4].Replace("content-length:", ""));
                        string strCommand = sArray[0].Split('&')[1];
                        int intSend = int.Parse(sArray[0].Split('&')[5]);

                        //找到数据包中的json内容开始的索引位置
                        int index = receiveString.IndexOf("\r\n\r\n") + 4;
                        if (index < 4 || jsonLength < 0 || jsonLength > bytes - index)
                        {
                            LogFile.WriteLogMessage("接收手机平台数据长度无效，" + jsonLength);
                            receiveString = string.Empty;
                            continue;
                        }
                        Byte[] byteData = new Byte[jsonLength];
                        System.Array.Copy(bufferR, index, byteData, 0, byteData.Length);
                        string strJsonData = Encoding.UTF8.GetString(byteData);
                        //返回发送数据
                        byte[] byData = null;
                        switch (strCommand)
                        {
                            case "uploadImage":
                                LogFile.WriteLogMessage("请求客户端上传图片平台部决定暂时不处理");
                                break;
                            case "payment"://缴费命令
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = ProcessChargeInfo(intSend, strJsonData);
                                break;
                            case "KeepAlive"://心跳命令
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = ProcessHeartbeat(intSend);
                                break;
                            case "recognition":
                                UpKeepAliveDateTime = DateTime.Now;
                                byData = EditCarCode(intSend, strJsonData);
                                break;
                            case "devicePayNotice":
                                UpKeepAliveDateTime = DateTime.Now;
                                // Pid and JSON travel as an object array because a thread start
                                // takes a single object; GetPayCodeResultThread unpacks them and
                                // discards GetPayCodeResult's reply.
                                object[] par = new object[] { intSend, strJsonData };
                                Thread PaySuccessTh = new Thread(GetPayCodeResultThread);
                                PaySuccessTh.IsBackground = true;
                                PaySuccessTh.Start(par);
                                byData = ReturnMessage("devicePayNotice", intSend, true);
                                break;
                        }
                        //如果是其它方法发送后等待的回复结果
                        lock (dicReviceData)
                        {
                            if (dicReviceData.ContainsKey(strCommand))
                            {
                                ReviceDataInfo itemInfo = dicReviceData[strCommand];
                                itemInfo.jsonData = strJsonData;
                                itemInfo.Received.Set();
                            }
                            else
                            {
                                if (byData != null && SendSocket != null && SendSocket.Connected)
                                {
                                    //发送消息到手机平台
                                    lock (SendSocket)
                                    {
                                        SendSocket.Send(byData);
                                    }
                                    string strRestul = Encoding.UTF8.GetString(byData);
                                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "返回", serverIP + ":" + ServerPort, strRestul));
                                }
                            }
                        }
                    }
                    //***************************
                    #endregion

                    receiveString = string.Empty;
                }
            }
            catch (SocketException eSocket)
            {
                receiveString = string.Empty;
                LogFile.WriteErrorLogMessage("手机平台服务断开，" + eSocket.ToString());
            }
            catch (Exception ex)
            {
                receiveString = string.Empty;
                LogFile.WriteErrorLogMessage("接收手机服务返回失败，" + ex.ToString());
            }
            finally
            {
                LoginKey = string.Empty;
                CloseSocket();
            }
        }

        /// <summary>
        /// 关闭Socket
        /// </summary>
        public static void CloseSocket()
        {
            // Shuts down only a socket that is still connected, then closes and disposes it.
            if (SendSocket != null)
            {
                if (SendSocket.Connected)
                    SendSocket.Shutdown(SocketShutdown.Both);
                SendSocket.Close();
                SendSocket.Dispose();
                LogFile.WriteLogMessage("关闭云平台通讯");
            }
            SendSocket = null;
            // Replaces the pending-request map instead of clearing it; a request still waiting
            // keeps its own event, is never signalled and times out, and its later lock and
            // removal act on the new map.
            dicReviceData = new Dictionary<string, ReviceDataInfo>();
        }

        /// <summary>
        /// 每隔几分钟连接云平台
        /// </summary>
        public static void TimingCheckConnect(object checkTime)
        {
            // checkTime is the number of seconds between checks, and 0 disables the watchdog.
            // Example with 30: every 30 seconds the gap since UpKeepAliveDateTime is logged, and a
            // gap of 190 seconds closes the socket and starts TimingConnect. The timestamp is
            // reset first and TimingConnect refreshes it on each attempt, so later checks do not
            // start a second reconnect thread.
            if ((int)checkTime == 0)
                return;
            while (true)
            {
                try
                {
                    Thread.Sleep((int)checkTime * 1000);
                    LogFile.WriteLogMessage(string.Format("检测手机心跳当前时间:{0},上一次时间:{1},时间差:{2}秒",
                        DateTime.Now, UpKeepAliveDateTime, (DateTime.Now - UpKeepAliveDateTime).TotalSeconds));
                    //如果180秒没收到平台的心跳，重新连接
                    if ((DateTime.Now - UpKeepAliveDateTime).TotalSeconds >= 180)
                    {
                        UpKeepAliveDateTime = DateTime.Now;
                        LogFile.WriteLogMessage("手机平台超过180秒没有心跳，断开重新建立连接...");
                        CloseSocket();
                        new Thread(TimingConnect) { IsBackground = true }.Start(checkTime);
                    }
                }
                catch (Exception ex)
                {
                    LogFile.WriteErrorLogMessage("定时检测手机平台连接失败," + ex.ToString());
                }

            }
        }

        /// <summary>
        /// 定时检测连接获取
        /// </summary>
        /// <param name="checkTime"></param>
        public static void TimingConnect(object checkTime)
        {
            // Retries StartSocketConnect every checkTime seconds until it succeeds, then ends;
            // each attempt refreshes UpKeepAliveDateTime so the watchdog stays quiet during the
            // retries. An exception is logged and the next attempt follows without the sleep.
            if ((int)checkTime == 0)
                return;
            while (true)
            {
                try
                {
                    UpKeepAliveDateTime = DateTime.Now;
                    if (StartSocketConnect())
                    {
                        LogFile.WriteLogMessage("重新连接手机平台成功...");
                        break;
                    }
                    else
                    {
                        LogFile.WriteLogMessage("重新连接手机平台失败...");
                        Thread.Sleep((int)checkTime * 1000);
                    }
                }
                catch (Exception ex)
                {
                    LogFile.WriteErrorLogMessage("定时连接手机平台失败," + ex.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// 移除队列数据
        /// </summary>
        /// <param name="Command"></param>
        private static void RemoveReviceData(string Command)
        {
            // Called after each wait ends, reply or not, so later replies for the command fall
            // through to the unsolicited path.
            lock (dicReviceData)
            {
                if (dicReviceData.ContainsKey(Command)) dicReviceData.Remove(Command);
            }
        }
        /// <summary>
        /// 发送手机平台心跳
        /// </summary>
        /// <param name="Pid"></param>
        /// <returns></returns>
        private static byte[] ProcessHeartbeat(int Pid)
        {
            // Answers a platform KeepAlive with parkId and the current LoginKey, reusing the
            // platform's Pid and the response type.
            HeartbeatClass heartClass = new HeartbeatClass();
            heartClass.parkId = parkId;
            heartClass.key = LoginKey;
            string strJson = JSONConvert.GetJson(heartClass);
            strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
            string strData = GetJsonDataFormat("KeepAlive", "response", Pid, strJson);
            byte[] byData = Encoding.UTF8.GetBytes(strData);
            return byData;
        }


        #region —— 处理手机端缴费信息
        /// <summary>
        /// 处理手机端缴费信息
        /// </summary>
        /// <param name="Pid"></param>
        /// <param name="strJson"></param>
        private static byte[] ProcessChargeInfo(int Pid, string strJson)
        {
            // Records a payment made in the mobile app as a charge for a temporary car and answers
            // the payment command with result 0 or 1 from the save. Amounts arrive in cents and
            // are divided by 100. Any exception, such as a missing field, is logged and null is
            // returned, so the receive loop sends no reply.
            byte[] returnByte = null;
            try
            {
                JSONObject objResult = JSONConvert.DeserializeObject(strJson);
                ParkingChargeClass bll = new ParkingChargeClass();

                decimal dcPayload = decimal.Parse(objResult["payload"].ToString()) / 100;//付款金额
                decimal dcPayables = decimal.Parse(objResult["payAbles"].ToString()) / 100;//应收金额
                DateTime dtPayTime = DateTime.Parse(objResult["paytime"].ToString());//付款时间
                string CarCode = objResult["licensePlateNumber"].ToString();//车牌号
                DateTime InTime = DateTime.Parse(objResult["inTime"].ToString());//入场时间
                DateTime OutTime = DateTime.Now;//出场时间
                int ruleid = 0;

                //停车场
                RALNONO_Parking.Model.tc_parkinglotinfo tc_Park = null;
                // Uses the first lot with ParentId=0; with none, lot id 0 is used in the charge
                // query and the save.
                List<RALNONO_Parking.Model.tc_parkinglotinfo> tc_ParkList = new RALNONO_Parking.BLL.tc_parkinglotinfo().GetModelList("ParentId=0");
                if (tc_ParkList != null && tc_ParkList.Count > 0)
                {
                    tc_Park = tc_ParkList[0];
                }

                //收费规则
                RALNONO_Parking.Model.tc_usercrdtm_in model_crdtm_in = new RALNONO_Parking.BLL.tc_usercrdtm_in().GetModelByCarCode(CarCode);
                if (model_crdtm_in != null)
                {
                    ruleid = model_crdtm_in.ChargeRuleID;
                }
                //查询是否已收费过，如果收费过，减除金额
                decimal dcDiscount = 0;//减免额
                decimal dcPayed = 0;//已付额
                decimal dcBalance = 0; //余额
                RALNONO_Parking.BLL.tc_chargerecordinfo bllCharge = new RALNONO_Parking.BLL.tc_chargerecordinfo();
                // Earlier charges for the same plate, lot and entry time are summed, skipping rows
                // whose paid and reduced amounts add up to zero.
                List<RALNONO_Parking.Model.tc_chargerecordinfo> listcharge = bllCharge.GetModelList("CarCode='" + CarCode.Replace("'", "''") + "' and ParkingLotID='" + (tc_Park == null ? 0 : tc_Park.RecordId) + "' and InTime='" + InTime + "'");
                if (listcharge != null && listcharge.Count > 0)
                {
                    foreach (var item in listcharge)
                    {
                        if ((item.RealChargeAmount + item.ReductionAmount) == 0)
                        {
                            continue;
                        }
                        dcPayed += item.RealChargeAmount;
                        dcDiscount += item.ReductionAmount;
                    }
                }
                // Example: payables 2000 and payload 1500 cents give 20.00 and 15.00; with 5.00
                // already paid and no reduction the balance is 20 - 5 - 0 - 15 = 0, and the
                // amount-due argument is 20 - 5 - 0 = 15, floored at 0 when earlier payments
                // exceed the payable amount.
                dcBalance = dcPayables - dcPayed - dcDiscount - dcPayload;
                ChargeClassModelEx chargemodelEx = new ChargeClassModelEx();
                chargemodelEx.IsInner = true;
                chargemodelEx.LastOutTime = dtPayTime;
                bool blSave = bll.Save_BusinessByCarCode((int)CardType.临时车, dcPayload, dcBalance, "手机app减免", OutTime, CarCode, 0, 4, 0,
                    tc_Park == null ? 0 : tc_Park.RecordId, InTime, ruleid, Get_StopTime(OutTime, InTime)
                    , "", dcPayables - dcPayed - dcDiscount < 0 ? 0 : dcPayables - dcPayed - dcDiscount, 0, 0, chargemodelEx, "");

                // The callback and the client notification run even when the save returned false.
                if (ProcessChargeInfoSuccess != null)
                {
                    ProcessChargeInfoSuccess(CarCode, InTime, dtPayTime);
                }

                Send_ClientMessage bllclient = new Send_ClientMessage();
                bllclient.Send_Client_MobileChargeInfo(CarCode, InTime, dtPayTime);
                returnByte = ReturnMessage("payment", Pid, blSave);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("处理手机收费信息失败，" + ex.ToString());
            }
            return returnByte;
        }
        /// <summary>
        /// Formats the absolute gap between two times: 2 days 3 hours 4 minutes gives 2天3小时4分钟, 1
        /// hour 5 minutes gives 1小时5分钟, 7 minutes gives 7分钟 and 45 seconds gives 45秒; seconds
        /// appear only when the gap is under a minute.
        /// </summary>
        private static string Get_StopTime(DateTime CurrentTime, DateTime InTime)
        {
            string TimeLong = null;
            System.TimeSpan CurrentTimeT = new System.TimeSpan(CurrentTime.Ticks);
            System.TimeSpan InTimeT = new System.TimeSpan(InTime.Ticks);
            System.TimeSpan _StopTimeT = CurrentTimeT.Subtract(InTimeT).Duration();     // 停车时长
            if (_StopTimeT.Days == 0)
            {
                TimeLong = _StopTimeT.Hours.ToString() + "小时" + _StopTimeT.Minutes.ToString() + "分钟";
                if (_StopTimeT.Hours == 0)
                {
                    TimeLong = _StopTimeT.Minutes.ToString() + "分钟";
                    if (_StopTimeT.Minutes == 0)
                    {
                        TimeLong = _StopTimeT.Seconds.ToString() + "秒";
                    }
                }
            }
            else
            {
                TimeLong = _StopTimeT.Days.ToString() + "天" + _StopTimeT.Hours.ToString() + "小时" + _StopTimeT.Minutes.ToString() + "分钟";
            }
            return TimeLong;
        }
        #endregion

        #region —— 处理手机端车辆识别结果修改
        /// <summary>
        /// 处理手机端车辆识别结果修改
        /// </summary>
        /// <param name="Pid"></param>
        /// <param name="strJson"></param>
        private static byte[] EditCarCode(int Pid, string strJson)
        {
            // Applies a plate correction pushed by the platform: record_id selects the recognition
            // record, whose plate is replaced, and the entrance record found by the old plate and
            // that record's Crdtm time is moved to the new plate. The reply reports the last
            // Update made, so it is false when the record is missing and otherwise follows the
            // entrance update when one exists.
            byte[] returnByte = null;
            try
            {
                bool blEdit = false;
                JSONObject objResult = JSONConvert.DeserializeObject(strJson);
                int CrdtmId = int.Parse(objResult["record_id"].ToString());
                string strNewCarCode = objResult["recognitionNumber"].ToString();
                RALNONO_Parking.BLL.tc_usercrdtm bllCrdtm = new RALNONO_Parking.BLL.tc_usercrdtm();
                RALNONO_Parking.Model.tc_usercrdtm modelCrdtm = bllCrdtm.GetModel(CrdtmId);
                if (modelCrdtm != null)
                {
                    string strOldCode = modelCrdtm.CarCode;
                    modelCrdtm.CarCode = strNewCarCode;
                    blEdit = bllCrdtm.Update(modelCrdtm);
                    //更新入口记录
                    RALNONO_Parking.BLL.tc_usercrdtm_in bllInOut = new RALNONO_Parking.BLL.tc_usercrdtm_in();
                    RALNONO_Parking.Model.tc_usercrdtm_in modelEntrances = bllInOut.GetModelByCarCode(strOldCode, modelCrdtm.Crdtm);
                    if (modelEntrances != null)
                    {
                        // The new plate also sets the charge rule: a user registered under it
                        // supplies the rule, while an empty plate or an unknown user keeps the old
                        // one.
                        modelEntrances.CarCode = strNewCarCode;
                        //更新收费规则
                        if (!string.IsNullOrEmpty(strNewCarCode))
                        {
                            RALNONO_Parking.BLL.tc_userinfo bllUser = new RALNONO_Parking.BLL.tc_userinfo();
                            RALNONO_Parking.Model.tc_userinfo modelUser = bllUser.GetModelByCarCode(strNewCarCode);
                            if (modelUser != null)
                                modelEntrances.ChargeRuleID = modelUser.ChargeRuleID;
                        }
                        blEdit = bllInOut.Update(modelEntrances);
                        //如果不是无车牌进入时，清除相同车牌多余的入口记录（特殊情况）
                        if (strNewCarCode != "无车牌")
                        {
                            // Unless the new plate is 无车牌, every entrance record now carrying it
                            // (upper-cased for the query) is listed by ascending Crdtm, and all
                            // but the last are saved as alarm records and deleted; with three
                            // matches only the newest remains.
                            List<RALNONO_Parking.Model.tc_usercrdtm_in> modelEntrancesList = bllInOut.GetModelList("CarCode='" + strNewCarCode.ToUpper().Replace("'", "''") + "' order by Crdtm asc");
                            if (modelEntrancesList != null && modelEntrancesList.Count > 1)
                            {
                                for (int index = 0; index < modelEntrancesList.Count - 1; index++)
                                {
                                    RALNONO_Parking.Commons.CarInOutRecords.Save_AlarmInRecord(modelEntrancesList[index]);
                                    bllInOut.Delete(modelEntrancesList[index].RecordID);
                                }
                            }
                        }
                    }
                }
                //修改数据成功返回
                returnByte = ReturnMessage("recognition", Pid, blEdit);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("处理手机修改车牌号失败，" + ex.ToString());
            }
            return returnByte;
        }
        #endregion

        #region
        /// <summary>
        /// 设置停车场余位数
        /// </summary>
        /// <param name="objParkingNumberInfo"></param>
        /// <returns></returns>
        public static bool SetParkingNumber(object objParkingNumberInfo)
        {
            // Sends the free-space count only on a live connection, without reconnecting or
            // queuing; returns true only for a "0" reply.
            bool blSetParkingNumber = false;

            try
            {
                ParkingNumberInfo model = (ParkingNumberInfo)objParkingNumberInfo;

                model.parkId = parkId;
                model.key = LoginKey;
                string strJson = JSONConvert.GetJson(model);

                string strData = GetJsonDataFormat("updateEmptyParkingNum", "request", GetSerialNumber(), strJson);
                if (SendSocket != null && SendSocket.Connected)
                {
                    string result = SendServerMessage("updateEmptyParkingNum", strData);
                    if (result != string.Empty)
                    {
                        UpKeepAliveDateTime = DateTime.Now;
                        result = result.Replace("\0", "");
                        JSONObject objResult = JSONConvert.DeserializeObject(result);
                        if (objResult["result"] != null)
                        {
                            if (objResult["result"].ToString() == "0")
                            {
                                blSetParkingNumber = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("更新云端停车场余位数失败，" + ex.ToString());
            }
            return blSetParkingNumber;
        }
        #endregion

        #region
        /// <summary>
        /// 获取自助机扫码支付二维码
        /// </summary>
        /// <param name="stationNo">出口站口号</param>
        /// <returns></returns>
        public static void GetPayCodeInfo(string stationNo, string PayType, decimal PayMoney, string SerialNumber,
            ref string PayCodeContent, ref string outTradeNo)
        {
            // Requests a pay code for a self-service station. PayCodeContent and outTradeNo are
            // set only by a "0" reply arriving within five 100 ms waits; otherwise the caller's
            // values are left unchanged, which is how a caller can tell that no code was obtained.
            // With no connection nothing is sent.
            try
            {
                if (SendSocket != null && SendSocket.Connected)
                {
                    string Command = "devicePreOrder";

                    PayCodeInfo model = new PayCodeInfo();
                    model.parkId = parkId;
                    model.key = LoginKey;
                    model.payType = PayType;
                    model.cost = PayMoney;
                    model.deviceId = stationNo;
                    model.devicePaySerialNumber = SerialNumber;
                    string strJson = JSONConvert.GetJson(model);
                    strJson = strJson.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");
                    string strData = GetJsonDataFormat(Command, "request", GetSerialNumber(), strJson);

                    byte[] byData = Encoding.UTF8.GetBytes(strData);
                    ReviceDataInfo itemInfo;
                    lock (dicReviceData)
                    {
                        itemInfo = new ReviceDataInfo();
                        itemInfo.Received = new AutoResetEvent(false);
                        dicReviceData[Command] = itemInfo;
                    }
                    SendSocket.Send(byData, byData.Length, SocketFlags.None);

                    LogFile.WriteLogMessage(string.Format("{0} {1} \n{2}", "重新发送手机平台记录", serverIP + ":" + ServerPort, strData));

                    int timeOut = 5;
                    bool blrevice = false;
                    string recviceMessage = string.Empty;
                    while (timeOut > 0)
                    {
                        blrevice = itemInfo.Received.WaitOne(100);
                        timeOut--;
                        if (blrevice)
                        {
                            lock (dicReviceData)
                            {
                                recviceMessage = dicReviceData[Command].jsonData;
                            }
                            itemInfo = null;
                            break;
                        }
                    }
                    if (recviceMessage != string.Empty)
                    {
                        recviceMessage = recviceMessage.Replace("\0", "");
                        JSONObject objResult = JSONConvert.DeserializeObject(recviceMessage);
                        if (objResult["result"] != null)
                        {
                            if (objResult["result"].ToString() == "0")
                            {
                                PayCodeContent = objResult["contentQrCode"].ToString();
                                outTradeNo = objResult["outTradeNo"].ToString();
                            }
                        }
                    }
                    RemoveReviceData(Command);
                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("重新上传手机平台记录失败，" + ex.ToString());
            }
            finally
            {
                UploadingAgainRecords = false;
            }
        }
        #endregion

        #region —— 返回自助机扫码支付结果6-15 Socket平台

        /// <summary>
        /// Thread entry for devicePayNotice in ReviceServerMessage: unpacks the Pid and JSON pair,
        /// runs GetPayCodeResult and discards its reply, since the platform was already answered.
        /// </summary>
        public static void GetPayCodeResultThread(object obj)
        {
            try
            {
                object[] par = obj as object[];
                int intSend = Convert.ToInt32(par[0]);
                string strJsonData = par[1].ToString();
                GetPayCodeResult(intSend, strJsonData);
                LogFile.WriteLogMessage("线程发送自助机扫码支付结果;Pid=" + intSend);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("线程处理自助机扫码支付结果异常！" + ex.ToString());
            }
        }

        /// <summary>
        /// 返回自助机扫码支付结果
        /// </summary>
        /// <param name="Pid"></param>
        /// <param name="strJson"></param>
        public static byte[] GetPayCodeResult(int Pid, string strJson)
        {
            // Forwards a platform pay result to the self-service device registered under deviceId
            // in Receive_PM15ClientMessage.ClientSockets, then waits for that device to confirm
            // through PaySuccessList.
            byte[] returnByte = null;
            try
            {
                byte[] byData = new byte[6];
                JSONObject objResult = JSONConvert.DeserializeObject(strJson);
                string deviceId = objResult["deviceId"].ToString();//自助机Id
                string payType = objResult["payType"].ToString();//支付类型
                // cost arrives as a decimal amount and is turned into whole cents, so 1.5 becomes
                // 150.
                string cost = Convert.ToInt32((Convert.ToDecimal(objResult["cost"]) * 100)).ToString();
                string result = objResult["tradeState"].ToString();
                string tradeNo = objResult["tradeNo"].ToString();
                string paySerialNumber = objResult["paySerialNumber"].ToString();
                if (Receive_PM15ClientMessage.ClientSockets[deviceId] != null)
                {
                    Socket clientSocket = Receive_PM15ClientMessage.ClientSockets[deviceId].clientSocket;
                    //命令号
                    byte[] F0 = Receive_PM15ClientMessage.ClientSockets[deviceId].receiveBuffer;
                    byte[] F1 = new byte[1];
                    F1 = StringToByte.strToToHexByte("80");
                    F1.CopyTo(F0, F0.Length - 1);
                    // Payload layout, 78 bytes in total: pay type 1 byte, pay serial number 8
                    // bytes, trade number 64 bytes zero-padded, cost 4 bytes and trade state 1
                    // byte.
                    byte[] data = new byte[78];
                    int j = 0;
                    //支付类型
                    byte[] F9 = new byte[1];
                    // Each hex field is left-padded to two characters per byte of its slot: 2 for
                    // pay type and trade state, 16 for the serial number and 8 for cost.
                    F9 = StringToByte.strToToHexByte(payType.PadLeft(2, '0'));
                    F9.CopyTo(data, j);
                    j += F9.Length;
                    //设置流水号
                    byte[] F3 = new byte[8];
                    F3 = StringToByte.strToToHexByte(paySerialNumber.PadLeft(16, '0'));
                    F3.CopyTo(data, j);
                    j += F3.Length;
                    //第三方订单号
                    byte[] F5 = new byte[64];
                    if (!string.IsNullOrEmpty(tradeNo))
                    {
                        // tradeNo is encoded with the system default code page and copied into the
                        // start of the zeroed 64-byte field; an empty trade number leaves the
                        // field all zeros.
                        byte[] F4 = Encoding.Default.GetBytes(tradeNo);
                        F4.CopyTo(F5, 0);
                    }
                    F5.CopyTo(data, j);
                    j += F5.Length;
                    //通行费
                    byte[] F6 = new byte[4];
                    // cost 150 becomes hex 96, padded to 00000096, so the four bytes are 00 00 00
                    // 96, most significant first.
                    F6 = StringToByte.strToToHexByte((Convert.ToInt32(cost).ToString("x2").PadLeft(8, '0')));
                    F6.CopyTo(data, j);
                    j += F6.Length;
                    //交易状态
                    byte[] F8 = new byte[1];
                    F8 = StringToByte.strToToHexByte(result.PadLeft(2, '0'));
                    F8.CopyTo(data, j);
                    j += result.Length;
                    //发送数据
                    if (data != null && clientSocket != null && clientSocket.Connected)
                    {
                        // The flag is cleared before sending, so only a confirmation that arrives
                        // after this send counts.
                        PaySuccessList[deviceId] = false;
                        EndPoint point = clientSocket.RemoteEndPoint;
                        IPEndPoint ipep = (IPEndPoint)point;
                        byte[] value = Receive_PM15ClientMessage.GetReturnData(F0, data);
                        clientSocket.SendTo(value, value.Length, SocketFlags.None, point);
                        string strbyte = StringToByte.byteToHexStr(value.ToArray(), value.Length);
                        string message = string.Format("返回扫码支付结果ip:{0}，命令号:{1}，内容:{2}", ipep.ToString(), "0x80", strbyte);
                        LogFile.WriteLogMessage(message);

                        // Polls ten times at 500 ms, about 5 seconds, and returns a success reply
                        // as soon as the flag turns true, otherwise a failure reply follows. With
                        // no usable client socket the failure reply is returned without waiting,
                        // and when ClientSockets yields null for deviceId the result is null.
                        for (int i = 0; i < 10; i++)
                        {
                            Thread.Sleep(500);
                            if (PaySuccessList.ContainsKey(deviceId) && PaySuccessList[deviceId] == true)
                            {
                                returnByte = ReturnMessage("devicePayNotice", Pid, true);
                                return returnByte;
                            }
                        }
                        //完结返回通知信息
                    }
                    returnByte = ReturnMessage("devicePayNotice", Pid, false);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("返回扫码支付结果失败，" + ex.ToString());
            }
            return returnByte;
        }

        #endregion
    }
}
