/*
 * Runs a TCP listener that accepts connections from the central server, reassembles each incoming
 * command and routes it to whichever static event or delegate the rest of the program has hooked
 * up. StartListen_Servier blocks in an accept loop and hands every connection to
 * DealInquire_Client on a thread-pool thread. A command is one order byte, a zero-padded decimal
 * length field, a UTF-8 payload and the marker "<Data_EOF>". The length field is three digits for
 * GetMessage and five for GetNewMessage. Bytes are gathered until the marker shows up. Only the
 * OperateGate and upSaleTable orders write a reply back on the same socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.CommonData;
using Parking_UploadDataToYouCaiService;
using Util;
using RALNONO_Parking.BLL;
using PakingVideo_ParkingCharge;

namespace ObviTix
{
    /// <summary>
    /// 接受服务端的消息
    /// </summary>
    public class Receive_ServerMessage
    {
        #region 变量定义
        /// <summary>
        /// 服务端发送心跳行为
        /// </summary>
        /// <param name="heartbeatMessage"></param>
        public delegate void SendHeartbeatMessagedelegate(string heartbeatMessage);
        /// <summary>
        /// Raised directly when a heartbeat order arrives with a non-empty payload. A handler has
        /// to be subscribed first, since the raise has no null check.
        /// </summary>
        public static event SendHeartbeatMessagedelegate SendHeartbeatMessagega;
        /// <summary>
        /// 发送出入口方向-17接口
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="inOrOut"></param>
        /// <param name="channelID"></param>
        /// <param name="showIndex"></param>
        public delegate void SendInOrOutdelegate(string serial, int inOrOut, int channelID, int showIndex);
        /// <summary>
        /// Raised with the four '&amp;'-separated fields of a SendWhiteShowInOut payload. Like the
        /// heartbeat event, it is raised without a null check.
        /// </summary>
        public static event SendInOrOutdelegate SendInOrOutEvent;
        /// <summary>
        /// 处理缴费成功的逻辑
        /// </summary>
        public static Action<string, DateTime, DateTime> ProcessChargeInfoSuccess = null;
        /// <summary>
        /// 系统告警
        /// </summary>
        public static Action<string, string> ProcessAlertSystemWarning = null;
        /// <summary>
        /// 二次触发方法
        /// </summary>
        public static Action<object> ProcessReTriggerCarCode = null;
        /// <summary>
        /// 定时收取缴费信息
        /// </summary>
        /// <returns></returns>
        public static Action<CarChargeData> ProcessCarChargeData = null;
        /// <summary>
        /// 入场推送
        /// </summary>
        public static Action<TriggerCarCodeInData> ProcessCarIn = null;
        /// <summary>
        /// 处理道闸控制
        /// </summary>
        public static Func<OperateGateData, bool> ProcessOperateGateData = null;
        /// <summary>
        /// 客户端是否侦听 Socket
        /// </summary>
        public static bool Is_Start_Clint = false;
        /// <summary>
        /// 服务端接收远距离卡
        /// </summary>
        public static Action ProcessRemoteCard = null;
        /// <summary>
        /// 无人值守优财后付费信息
        /// </summary>
        public static Action<YouCaiPayAfterMessageToClient> ProcessYouCaiPayAfterMessage = null; 
        #endregion

        /// <summary>
        /// 客户端启动侦听服务端的链接
        /// </summary>
        public void StartListen_Servier()
        {
            // HostIP appears only in log text; the socket itself binds to every local IPv4
            // interface.
            string HostIP = Host.GetHostIP();
            IPEndPoint LocalPoint = new IPEndPoint(IPAddress.Any, ConfigInfo.ClientTcpPort);
            string LogInfo = string.Format("客户端监听ip：{0},端口:{1}", HostIP, ConfigInfo.ClientTcpPort);
            LogFile.WriteLogMessage(LogInfo);
            // The listening socket stays open for the life of the accept loop and is closed only
            // when that loop throws.
            Socket client_server_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                client_server_Socket.Bind(LocalPoint);
                // Set once the bind succeeds; nothing in this class ever sets it back to false.
                Is_Start_Clint = true;
                // Accept blocks, so the calling thread stays occupied for as long as the listener
                // runs. Each accepted socket is handed off at once so the next connection can be
                // accepted.
                while (true)
                {
                    // 并发侦听多个请求队列
                    client_server_Socket.Listen(100);
                    Socket clientSocket = client_server_Socket.Accept();
                    //启动线程
                    WaitCallback callback = new WaitCallback(DealInquire_Client);
                    //把请求加入线程池
                    ThreadPool.QueueUserWorkItem(callback, clientSocket);

                }
            }
            catch (Exception ex)
            {
                // Reached when Bind fails, for example because the port is already in use. The
                // exception is only logged and the method returns.
                string Loginfo = "侦听服务端请求失败,客户监听ip：" + HostIP + " | " + ex.ToString();
                LogFile.WriteLogMessage(Loginfo);
                client_server_Socket.Close();
            }
        }

        /// <summary>
        /// 侦听服务端的请求
        /// </summary>
        /// <param name="objSocket"></param>
        public void DealInquire_Client(object objSocket)
        {
            // One call serves one accepted connection. It loops over Receive until the peer
            // closes, a foreign address sends a full command, or "<OK_EOF>" arrives, and the
            // finally block disposes the socket.
            Socket clientSocket = (Socket)objSocket;
            // A 64 KiB read buffer. Bytes from successive reads are appended to DataList, so a
            // command split over several reads is rebuilt before parsing.
            byte[] data = new byte[65536];
            List<byte> DataList = new List<byte>();
            string message = "";
            bool GateStatus = false;
            // Reply bytes for the current command; left empty for orders that send nothing back.
            List<byte> SendClientBuff = new List<byte>();
            try
            {
                while (true)
                {
                    if (clientSocket == null)
                    {
                        break;
                    }
                    else
                    {
                        //发来的IP地址
                        EndPoint point = clientSocket.RemoteEndPoint;
                        // The sender's address is compared with ModelInfo.ServiceIP once a full
                        // command has arrived.
                        IPEndPoint ip = (IPEndPoint)point;
                        string serverIP = ip.Address.ToString();
                        string serverPort = ip.Port.ToString();
                        // Blocks until data arrives. A return of 0 means the peer closed its side,
                        // which ends the loop.
                        int ContentLength = clientSocket.Receive(data, data.Length, SocketFlags.None);

                        if (ContentLength == 0)
                            break;
                        for (int i = 0; i < ContentLength; i++)
                        {
                            DataList.Add(data[i]);
                        }

                        try
                        {
                            // The whole accumulated buffer is decoded on every read to look for
                            // the end marker. Until "<Data_EOF>" appears nothing is dispatched,
                            // and the buffer is treated as a single command.
                            message = Encoding.UTF8.GetString(DataList.ToArray());
                            if (message.IndexOf("<Data_EOF>") > -1)
                            {
                                string operatename = string.Empty;
                                //只执行服务端（ServiceIP）发来的命令
                                if (serverIP != ModelInfo.ServiceIP)
                                {
                                    // This break leaves the receive loop, not just the if. A
                                    // connection from any other address is dropped once its first
                                    // full command arrives, and that command is not executed.
                                    break;
                                }
                                // The first byte selects the order. Each payload reader below
                                // parses the length field starting at offset 1.
                                switch (DataList[0])
                                {
                                    case (byte)Order.SendHeartbeatMessage:
                                        operatename = "心跳报警信息";
                                        string heartbeatMessage = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(heartbeatMessage))
                                            SendHeartbeatMessagega(heartbeatMessage);
                                        break;
                                    case (byte)Order.ProcessChargeInfoSuccess:
                                        operatename = "手机缴费信息";
                                        // Payload is the plate, start time and end time joined by
                                        // '&'. A missing field or an unparsable time throws and is
                                        // logged by the catch below.
                                        string chargeMessage = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(chargeMessage))
                                        {
                                            var arry = chargeMessage.Split('&');
                                            string carcode = arry[0];
                                            DateTime startime = DateTime.Parse(arry[1]);
                                            DateTime endTime = DateTime.Parse(arry[2]);
                                            ProcessChargeInfoSuccess(carcode, startime, endTime);
                                        }
                                        break;
                                    // Payload is flag&days&count. Only a flag of "0" sets
                                    // IsCheckDogOk, and this code never sets it back to false.
                                    // Days and count are stored whatever the flag is.
                                    case (byte)Order.ProcessCheckDogOk:
                                        operatename = "定时检测加密狗";
                                        // Inside a switch section this break only ends the
                                        // section.
                                        if (serverIP != ModelInfo.ServiceIP)
                                        {
                                            break;
                                        }
                                        string checkresult = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(checkresult))
                                        {
                                            var arr = checkresult.Split('&');
                                            if (arr[0] == "0")
                                            {
                                                ConfigInfo.IsCheckDogOk = true;
                                                LogFile.WriteLogMessage("检测加密狗返回，IsCheckOk" + arr[0]);
                                            }
                                            ConfigInfo.days = int.Parse(arr[1]);
                                            ConfigInfo.count = int.Parse(arr[2]);
                                        }
                                        break;
                                    case (byte)Order.SendChargeInfo:
                                        operatename = "出场缴费信息";
                                        // JSON-carrying orders use the five-digit length field.
                                        // The handler is checked before deserializing, so with no
                                        // subscriber the payload is ignored.
                                        string sendChargeMessage = GetNewMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(sendChargeMessage))
                                        {
                                            if (ProcessCarChargeData != null)
                                            {
                                                CarChargeData chargeData = JSONConvert.Newtonsoft_JsonDeserialize<CarChargeData>(sendChargeMessage);
                                                ProcessCarChargeData(chargeData);
                                            }
                                        }
                                        break;
                                    case (byte)Order.SendCarData:
                                        operatename = "无人值守车辆进场信息，客户端显示进出记录";
                                        // Same pattern as SendChargeInfo, deserialized to
                                        // TriggerCarCodeInData.
                                        string sendCarMessage = GetNewMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(sendCarMessage))
                                        {
                                            if (ProcessCarIn != null)
                                            {
                                                TriggerCarCodeInData carInData = JSONConvert.Newtonsoft_JsonDeserialize<TriggerCarCodeInData>(sendCarMessage);
                                                ProcessCarIn(carInData);
                                            }
                                        }
                                        break;
                                    case (byte)Order.SendWhiteShowInOut:
                                        operatename = "实时监控界面显示票箱卡号对应的车辆信息";
                                        string inOutMessage = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(inOutMessage))
                                        {
                                            // Payload is serial&inOrOut&channelID&showIndex. The
                                            // last three must be integers or int.Parse throws.
                                            var arry = inOutMessage.Split('&');
                                            string serial = arry[0];
                                            int inOrOut = int.Parse(arry[1]);
                                            int channelID = int.Parse(arry[2]);
                                            int showIndex = int.Parse(arry[3]);
                                            SendInOrOutEvent(serial, inOrOut, channelID, showIndex);
                                        }
                                        break;
                                    case (byte)Order.ProcessReTriggerCarCode:
                                        operatename = "处理二次触发请求";
                                        string reTriggerCarCode = GetNewMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(reTriggerCarCode))
                                        {
                                            if (ProcessReTriggerCarCode != null)
                                            {
                                                // The raw payload string is passed to the handler as
                                                // an object, not parsed here.
                                                ProcessReTriggerCarCode(reTriggerCarCode);
                                            }
                                        }
                                        break;
                                    case (byte)Order.OperateGate:
                                        operatename = "处理道闸控制请求";
                                        // The gate reply is built by ReceiveOperateGate and sent
                                        // after the log line below.
                                        SendClientBuff = ReceiveOperateGate(DataList.ToArray());
                                        break;
                                    case (byte)Order.ProcessYouCaiPayAfterMessage:
                                        operatename = "无人值守发送优财后付费提示信息到客户端显示";
                                        string msg = GetNewMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(msg))
                                        {
                                            if (ProcessYouCaiPayAfterMessage != null)
                                            {
                                                YouCaiPayAfterMessageToClient clientmsg = JSONConvert.Newtonsoft_JsonDeserialize<YouCaiPayAfterMessageToClient>(msg);
                                                ProcessYouCaiPayAfterMessage(clientmsg);
                                            }
                                        }
                                        break;
                                    case (byte)Order.ProcessAlertSystemWarning:
                                        operatename = "特殊异常发送告警信息到客户端显示";
                                        string alertWarning = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(alertWarning))
                                        {
                                            if (ProcessAlertSystemWarning != null)
                                            {
                                                // The content is only the text between the first and
                                                // second '&', so an '&' inside the content cuts it
                                                // short.
                                                string title = alertWarning.Split('&')[0];
                                                string content = alertWarning.Split('&')[1];
                                                LogFile.WriteLogMessage("接收到服务端告警信息，标题：" + title + "信息：" + content);
                                                ProcessAlertSystemWarning(title, content);
                                            }
                                        }
                                        break;
                                    case (byte)Order.ProcessRemoteCard:
                                        operatename = "远距离卡";
                                        string txtBoxNoTemp = GetMessage(DataList.ToArray());
                                        if (!string.IsNullOrEmpty(txtBoxNoTemp))
                                        {
                                            // ProcessRemoteCard takes no arguments. The payload
                                            // must still hold at least three '&'-separated fields,
                                            // or the split indexing throws before the call.
                                            string txtBoxNo = txtBoxNoTemp.Split('&')[0];
                                            string msgType = txtBoxNoTemp.Split('&')[1];
                                            string timeStamp= txtBoxNoTemp.Split('&')[2];
                                            ProcessRemoteCard();
                                        }
                                        break;
                                    case (byte)Order.upSaleTable:
                                        // The reply to a cache update is this single order byte,
                                        // with no length field or end marker.
                                        SendClientBuff.Add((byte)Order.upSaleTable);

                                        operatename = "更新对应表的缓存";
                                        //放开全的表，包含价格
                                        string tabeName = GetMessage(DataList.ToArray());
                                        // The payload is a table name. After that table's cache is
                                        // refreshed, a change to tc_chargerule or pb_holidayinfo
                                        // also reruns JiSCost.Init.
                                        TableDataCache.UpdateTableCacle(tabeName);
                                        if (tabeName == "tc_chargerule" || tabeName=="pb_holidayinfo")
                                        {
                                            JiSCost.Init();
                                        }
                                        break;
                                }
                                // Logged for every order byte. An order not matched above leaves
                                // operatename empty and sends nothing.
                                LogFile.WriteLogMessage("收到:" + serverIP + ":" + serverPort + "\n" + operatename + "\n" + DataList[0]);
                                if (SendClientBuff.Count > 0)
                                {
                                    clientSocket.Send(SendClientBuff.ToArray());
                                } 
                                //清空已处理的命令，同一连接上的下一条命令重新接收
                                DataList.Clear();
                                // Clearing both buffers lets the same connection carry another
                                // command. The decoded message is kept, so the end-marker test
                                // below still sees this one.
                                SendClientBuff.Clear();
                            }
                            // Checked after dispatch, so a buffer with both markers is executed
                            // before the connection closes. "<OK_EOF>" without "<Data_EOF>" closes
                            // the connection without dispatching anything.
                            if (message.IndexOf("<OK_EOF>") > -1 || GateStatus)
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A parsing or handler failure drops only the current command; the
                            // loop keeps reading from the same connection.
                            LogFile.WriteErrorLogMessage("接收服务端数据失败：" + e.ToString());
                            DataList.Clear();
                            SendClientBuff.Clear();
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Reached when Receive or RemoteEndPoint throws, for example when the peer resets
                // the connection.
                LogFile.WriteErrorLogMessage("监听服务端请求失败," + ex.ToString());
            }
            finally
            {
                // Disposing closes the connection on every exit path, including the
                // foreign-address break.
                if (clientSocket != null)
                {
                    clientSocket.Dispose();
                    clientSocket = null;
                }
            }
        }

        /// <summary>
        /// 读取缓存数据(定长3位)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetMessage(byte[] data)
        {
            // Three-digit length field, used by the orders with plain-text payloads.
            return GetMessage(data, 3);
        }

        public string GetNewMessage(byte[] data)
        {
            // Five-digit length field, used by the JSON-carrying and gate orders.
            return GetMessage(data, 5);
        }


        /// <summary>
        /// Frame layout is an order byte, then dataLength ASCII digits giving the payload size in
        /// bytes, then the payload. Example with dataLength 3: an order byte, then '0','1','2',
        /// then 12 payload bytes returns those 12 bytes as text.
        /// </summary>
        public string GetMessage(byte[] data, int dataLength)
        {
            string type = data[0].ToString();
            // A non-numeric length field throws FormatException. A length running past the end of
            // the buffer throws ArgumentOutOfRangeException. Both are caught in
            // DealInquire_Client.
            int length = int.Parse(Encoding.UTF8.GetString(data, 1, dataLength));
            // The length counts bytes, not characters, so multi-byte UTF-8 text is measured
            // correctly. The trailing "<Data_EOF>" lies past it and is left out.
            string temp = Encoding.UTF8.GetString(data, 1 + dataLength, length);
            // Trailing NUL padding is stripped from the payload.
            return temp.Trim('\0');
        }

        /// <summary>
        /// 返回ok回复内容（定长5位）
        /// </summary>
        /// <param name="RequestType"></param>
        /// <param name="status"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public List<byte> Get_NewResponse_Message(byte RequestType, byte status, string Message)
        {
            // Five-digit length field, matching GetNewMessage on the reading side.
            return Get_Response_Message(RequestType, status, Message, 5);
        }

        /// <summary>
        /// 返回ok回复内容
        /// </summary>
        /// <param name="RequestType"></param>
        /// <param name="status"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public List<byte> Get_Response_Message(byte RequestType, byte status, string Message, int dataLength)
        {
            // Reply layout is order byte, status byte, length field, UTF-8 message, then
            // "<OK_EOF>". Example: status 1 and message "ok" with width 5 give the order byte, 1,
            // '0','0','0','0','2','o','k', then the marker.
            List<byte> replyBuffer = new List<byte>();
            replyBuffer.Add(RequestType);
            replyBuffer.Add(status);
            if (Message != string.Empty)
            {
                byte[] messageBytes = Encoding.UTF8.GetBytes(Message.ToString());
                // The length is the UTF-8 byte count. A count with more digits than dataLength is
                // written in full, since PadLeft never truncates.
                string lengthText = messageBytes.Length.ToString().PadLeft(dataLength, '0');
                byte[] data = Encoding.UTF8.GetBytes(lengthText);
                for (int i = 0; i < data.Length; i++)
                {
                    replyBuffer.Add(data[i]);
                }
                for (int i = 0; i < messageBytes.Length; i++)
                {
                    replyBuffer.Add(messageBytes[i]);
                }
            }
            else
            {
                // An empty message still gets an all-zero length field such as "00000", so the
                // reader parses a length of 0.
                replyBuffer.AddRange(Encoding.UTF8.GetBytes("".PadLeft(dataLength, '0')));
            }
            byte[] end = Encoding.UTF8.GetBytes("<OK_EOF>");
            for (int i = 0; i < end.Length; i++)
            {
                replyBuffer.Add(end[i]);
            }
            return replyBuffer;
        }

        /// <summary>
        /// 处理道闸控制命令
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<byte> ReceiveOperateGate(byte[] data)
        {
            // Status starts at 0 and becomes 1 only when the gate handler returns true.
            List<byte> sendBuff = new List<byte>();
            byte type = data[0];
            byte status = 0;//0:失败;1:成功
            try
            {
                string gateJson = "";
                // The request uses the five-digit length field and carries OperateGateData as
                // JSON.
                string acceptMessage = GetNewMessage(data);
                LogFile.WriteLogMessage("接收客户端道闸控制17请求:" + acceptMessage);
                if (!string.IsNullOrEmpty(acceptMessage))
                {
                    OperateGateData gateInfo = JSONConvert.Newtonsoft_JsonDeserialize<OperateGateData>(acceptMessage);

                    if (ProcessOperateGateData != null)
                    {
                        if (ProcessOperateGateData(gateInfo))
                            status = 1;

                        // The reply echoes gateInfo as it stands after the handler ran. With no
                        // handler subscribed, gateJson stays empty and the reply carries a zero
                        // length.
                        gateJson = JSONConvert.Newtonsoft_GetJson(gateInfo);
                    }
                }
                LogFile.WriteLogMessage("返回客户端道闸控制17:" + gateJson);
                sendBuff = Get_NewResponse_Message(type, status, gateJson);
            }
            catch(Exception ex)
            {
                // On failure the reply is only the order byte and status, with no length field or
                // "<OK_EOF>".
                sendBuff = new List<byte> { type, status };
                LogFile.WriteErrorLogMessage("道闸控制异常，"+ex.ToString());
            }
            return sendBuff;
        }
    }
}
