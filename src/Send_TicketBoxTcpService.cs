/*
 * Builds MyRequest messages, each tagged with a StrType code, for ticket-box LEDs, voice playback,
 * relays, barrier opening, lane mode and remote cards, and returns the MyResponse. Most builders
 * check ModelInfo.GService: when it is true, an in-process ProcessRequests_TicketBoxTcpService
 * handles the request directly. Otherwise, and for builders without that check, the request
 * travels over TCP through Send_ServiceRequest. The TCP path opens a fresh connection to
 * ModelInfo.ServiceIP for each request, sends the serialized request and reads one reply whose
 * first line declares its length; Get_Bytes then cuts out the body. Failures are logged and show
 * up as a null response, or as -1 from the int-returning wrappers.
 */
using RALNONO_SocketManage;
using Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace ObviTix
{
    public class Send_TicketBoxTcpService:Send_ServiceMessage
    {
        /// <summary>
        /// Handles requests locally whenever ModelInfo.GService is true; one instance serves all
        /// requests of this object.
        /// </summary>
        private ProcessRequests_TicketBoxTcpService processRequests_TicketBoxTcpService = new ProcessRequests_TicketBoxTcpService();

        #region 发送服务请求
        /// <summary>
        /// 发送服务请求
        /// </summary>
        public MyResponse Send_ServiceRequest(MyRequest myRequest)
        {
            // Stays null unless the private overload returns a parsed response; exceptions are
            // logged here rather than thrown, so callers only need a null check.
            MyResponse myResponse = null;
            try
            {
                myResponse = Send_ServiceRequest(ModelInfo.ServiceIP, myRequest);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("向ACS通信服务发送请求失败，" + ex.ToString());
            }
            return myResponse;
        }

        /// <summary>
        /// Opens a new TCP connection on each call and closes it in finally whatever the outcome;
        /// returns null on any failure, on an unreachable host or on a reply that cannot be parsed.
        /// </summary>
        private MyResponse Send_ServiceRequest(string str_ip, MyRequest myRequest)
        {
            MyResponse myResponse = null;
            //设置同步访问client
            Socket SocketClient = null;
            try
            {
                SocketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                //设备IP地址
                IPAddress ip = IPAddress.Parse(str_ip);

                //设备端口
                IPEndPoint ipEndpoint = new IPEndPoint(ip, ConfigInfo.SerciceTcpPort);
                // Sends wait up to 2 s and the single receive below up to 8 s; a timeout raises a
                // SocketException that is logged and yields null.
                SocketClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 2000);//设置2s的超时等待
                //设置接收的超时时间 
                SocketClient.ReceiveTimeout = 8000;

                // The connection is only attempted when Host.TestNetConnected(ip, 200, 3) returns
                // true; otherwise nothing is sent and null is returned.
                if (Host.TestNetConnected(str_ip, 200, 3))
                {
                    //转换字节流
                    byte[] bitData = myRequest.ToByteArray();

                    // Only one Receive call is made, so only the bytes delivered by that read, at
                    // most these 65536, are ever parsed.
                    byte[] receiveBuffer = new byte[65536];
                    //连接设备    
                    SocketClient.Connect(ipEndpoint);

                    //发送数据
                    if (SocketClient.Connected)
                    {
                        EndPoint endpoint = SocketClient.RemoteEndPoint;
                        IPEndPoint remotePoint = (IPEndPoint)endpoint;
                        string str_ip2 = remotePoint.Address.ToString();
                        string strport = remotePoint.Port.ToString();

                        SocketClient.Send(bitData, bitData.Length, 0);
                        LogFile.WriteLogMessage("发送服务请求" + str_ip2 + "：" + strport + "\n" + myRequest.ToString());

                        //接收数据
                        int len = SocketClient.Receive(receiveBuffer, receiveBuffer.Length, 0);
                        if (len != 0)
                        {
                            // The whole buffer is decoded, and the text before the first newline
                            // is taken as the declared length.
                            string lengthText = Encoding.UTF8.GetString(receiveBuffer).Split('\n')[0];
                            if (lengthText != "")
                            {
                                string[] lengthParts = lengthText.Split('\0');
                                int declaredLength;
                                // The reply is parsed only when that text is an integer no larger
                                // than the bytes received and splits into fewer than 1000 parts at
                                // zero characters. A prefix of "120", for example, needs at least
                                // 120 bytes in this read; otherwise the response stays null.
                                if (lengthParts.Length<1000 && int.TryParse(lengthText, out declaredLength) && declaredLength <= len)
                                {
                                    myResponse = MyResponse.ParseFrom(Get_Bytes(lengthText, receiveBuffer));
                                    LogFile.WriteLogMessage("收到服务返回" + str_ip2 + "：" + strport + "\n" + myResponse.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                LogFile.WriteErrorLogMessage("客户端请求发送失败，ACS服务IP:" + str_ip + " | " + ex.ToString());
            }
            catch (Exception ex)
            {
                string logMessage = "客户端请求发送失败，ACS服务IP:" + str_ip + " | " + ex.ToString();
                LogFile.WriteErrorLogMessage(logMessage);
            }
            finally
            {
                // Runs on every path, including the early exit when the host test fails.
                CloseSocket(SocketClient);
            }
            return myResponse;
        }

        /// <summary>
        /// Copies bytes from the index equal to the prefix's UTF-8 byte count up to, but not
        /// including, the declared length, capped at the buffer size. For "12" followed by a
        /// newline it copies indices 2 to 11, starting at the newline byte. int.Parse throws if the
        /// prefix is not numeric.
        /// </summary>
        public static byte[] Get_Bytes(string str_length,byte[] bytes)
        {
            List<byte> ListByte = new List<byte>();
            int strLength = System.Text.Encoding.UTF8.GetByteCount(str_length);
            int endIndex = Math.Min(int.Parse(str_length), bytes.Length);
            for (int i = strLength; i < endIndex; i++)
            {
                ListByte.Add(bytes[i]);
            }
            return ListByte.ToArray();
        }
        /// <summary>
        /// 关闭同步访问的socket
        /// </summary>
        private void CloseSocket(Socket SocketClient)
        {
            // Shutdown is only called on a connected socket, while Close and Dispose release it in
            // either case; a null socket, left when construction failed, is skipped.
            if (SocketClient != null)
            {
                if (SocketClient.Connected)
                    SocketClient.Shutdown(SocketShutdown.Both);
                SocketClient.Close();
                SocketClient.Dispose();
            }
            SocketClient = null;
        }
        #endregion

        #region 发送票箱Led屏显示
        /// <summary>
        /// 发送显示高清条屏
        /// </summary>
        public MyResponse TicketBoxLed_SendServiceRequest(string StationType, string StationNo, string Order, string Display1, string Text1, string Display2, string Text2)
        {
            // Type 34 with command 1 carries the order and two display/text pairs for the LED.
            MyResponse myResponse = null;
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = "34";
            myeSendRequest.CommandType = "1";
            myeSendRequest.StationNo = StationNo;
            myeSendRequest.StationType = StationType;
            //Led显示内容
            myeSendRequest.TicketBoxLedOrder = Order;
            myeSendRequest.TicketBoxLedDisplay1 = Display1;
            myeSendRequest.TicketBoxLedText1 = Text1;
            myeSendRequest.TicketBoxLedDisplay2 = Display2;
            myeSendRequest.TicketBoxLedText2 = Text2;

            MyRequest myRequest = myeSendRequest.Build();
            // With GService set, Set_LedSetup handles the request locally and no network call is
            // made.
            if (ModelInfo.GService)
            {
                myResponse = processRequests_TicketBoxTcpService.Set_LedSetup(myRequest);
            }
            else
            {
                myResponse = Send_ServiceRequest(myRequest);
            }
            return myResponse;
        }
        #endregion
        #region 发送语音播报

        /// <summary>
        /// 发送语音播报
        /// </summary>
        public MyResponse TicketBoxVoice_SendServiceRequest(string StationType,string StationNo, int Mode, string wav)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = "35";
            myeSendRequest.StationNo = StationNo;
            myeSendRequest.StationType = StationType.ToString();
            myeSendRequest.TicketBoxMode = Mode.ToString();
            myeSendRequest.TicketBoxWav = wav;

            MyRequest myRequest = myeSendRequest.Build();
            // Voice requests are likewise handled locally through PlayVoice_TicketBox when
            // GService is true.
            if (ModelInfo.GService)
                return processRequests_TicketBoxTcpService.PlayVoice_TicketBox(myRequest);
            else
                return Send_ServiceRequest(myRequest);
        }

        /// <summary>
        /// 发送语音播报
        /// </summary>
        public MyResponse FormatTicketBoxVoice_SendServiceRequest(string StationType, string StationNo)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = "36";
            myeSendRequest.StationNo = StationNo;
            myeSendRequest.StationType = StationType.ToString();

            MyRequest myRequest = myeSendRequest.Build();
            // Unlike the type 35 voice request, type 36 has no GService branch and always goes
            // over TCP.
            return Send_ServiceRequest(myRequest);
        }

        #endregion
        #region 往显示屏发数据
        /// <summary>
        /// 向显示屏发送指令
        /// </summary>
        public MyResponse TicketBoxLed_SendServiceRequest(string StationNo, string LedText, string IsIn,string CommandType)
        {
            // Type 39 sends LedText in ShowLedNumber and the in/out flag in Isin, always over TCP.
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = "39";
            myeSendRequest.CommandType = CommandType;
            myeSendRequest.StationNo = StationNo;
            myeSendRequest.ShowLedNumber = LedText;
            myeSendRequest.Isin = IsIn;
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion
        #region 发送显示空闲车位
        public MyResponse TicketBoxLedParkingLot_SendServiceRequest(string StationNo)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Type 81 sends only the station number, and the reply is returned as it arrives.
            myeSendRequest.StrType = "81";
            myeSendRequest.StationNo = StationNo;
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion
        #region 刷新led的时间
        /// <summary>
        /// 发送刷新时间指令
        /// </summary>
        public MyResponse TicketBoxLed_RefreshTime(string StationType, string StationNo)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Shares type 34 with the LED text request; CommandType 3 selects the time refresh.
            // CurrentTime here uses DateTime's default format, which depends on the current
            // culture, unlike the fixed pattern in the relay requests.
            myeSendRequest.StrType = "34";
            myeSendRequest.CommandType = "3";
            myeSendRequest.CurrentTime = DateTime.Now.ToString();
            myeSendRequest.StationNo = StationNo;
            myeSendRequest.StationType = StationType;
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion
        #region 获取生成远程卡
        /// <summary>
        /// 获取生成远程卡
        /// </summary>
        public MyResponse Get_RemoteCardSate()
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Type 55 carries no station or other field.
            myeSendRequest.StrType = "55";
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion
        #region 设置远程卡的状态
        /// <summary>
        /// 设置远程卡的状态
        /// </summary>
        /// <param name="is_remote_state">远程卡状态</param>
        public MyResponse Set_RemoteCardSate(bool is_remote_state, string StationNo)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Type 56 sets the remote card flag for one station.
            myeSendRequest.StrType = "56";
            myeSendRequest.IsRemoteCard = is_remote_state;
            myeSendRequest.StationNo = StationNo;
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion

        #region 控制继电器

        /// <summary>
        /// 控制继电器
        /// </summary>
        public MyResponse Controller_SendServiceRequest(string StrType, string StationType, string statioNo, string KeyParam, int Sector)
        {
            // StrType comes from the caller, so this one builder serves several relay commands;
            // only this overload sends KeyParam and Sector.
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = StrType;
            myeSendRequest.StationType = StationType;
            myeSendRequest.StationNo = statioNo;
            myeSendRequest.KeyParam = KeyParam;
            myeSendRequest.Sector = Sector;
            myeSendRequest.CurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }

        /// <summary>
        /// 控制继电器
        /// </summary>
        public MyResponse Controller_SendServiceRequest(string StrType, string StationType, string StatioNo)
        {
            // Same as the overload above, but KeyParam and Sector are left unset.
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = StrType;
            myeSendRequest.StationType = StationType;
            myeSendRequest.StationNo = StatioNo;
            myeSendRequest.CurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }

        #endregion

        #region 发送切换车道联机单机状态
        /// <summary>
        /// 发送切换车道联机单机状态
        /// </summary>
        public MyResponse Send_SwtichMode_ServiceRequest(string StationType, string StatioNo, int Online, int CheckRepeat)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Type 60 sends the Online and CheckRepeat values as given, with no range check.
            myeSendRequest.StrType = "60";
            myeSendRequest.StationType = StationType;
            myeSendRequest.StationNo = StatioNo;
            myeSendRequest.Online = Online;
            myeSendRequest.CheckRepeat = CheckRepeat;
            MyRequest myRequest = myeSendRequest.Build();
            return Send_ServiceRequest(myRequest);
        }
        #endregion
        #region 往显示屏发应收金额
        public MyResponse SendTicketBoxLedShowReceivableAmount(string stationNo, string meoney)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            // Type 71 puts the amount in the CarCode field.
            myeSendRequest.StrType = "71";
            myeSendRequest.StationNo = stationNo;
            myeSendRequest.CarCode = meoney;
            MyRequest myRequest = myeSendRequest.Build();
            MyResponse myResponse = null;
            if (ModelInfo.GService)
                myResponse = processRequests_TicketBoxTcpService.ProcessTicketBoxLedShowReceivableAmount(myRequest);
            else
                myResponse = Send_ServiceRequest(myRequest);
            return myResponse;
        }
        #endregion
        #region 用于管理系统远程开闸
        /// <summary>
        /// 向票箱处理服务发送远程开门信息
        /// </summary>
        public int TOCS_TB_OpenBarrier(string StationType, string StationNo, int Mode, string StationServerIp, string CarCode, int ChannelID, string ImagePath, int UserID,DateTime triggerTime)
        {
            // Returns 0 only for a response whose IsSuccess is "1"; a null response, any other
            // value or an exception gives -1.
            int r = -1;
            try
            {
                MyResponse Response = Send_ServiceTOCS_TB_OpenBarrier(StationType, StationNo, Mode, StationServerIp, CarCode, ChannelID, ImagePath, UserID, triggerTime);
                if (Response!=null && Response.IsSuccess == "1") r = 0;
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("票箱开闸失败！" + ex);
            }
            return r;
        }

        private MyResponse Send_ServiceTOCS_TB_OpenBarrier(string StationType, string StationNo, int Mode, string StationServerIp, string CarCode, int ChannelID, string ImagePath, int UserID,DateTime triggerTime)
        {
            MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
            myeSendRequest.StrType = "70";
            myeSendRequest.StationType = StationType;
            myeSendRequest.StationNo = StationNo;

            myeSendRequest.Mode = Mode.ToString();
            myeSendRequest.CarCode = CarCode;
            myeSendRequest.IChannelID = ChannelID.ToString();
            // ImagePath goes into ImageName, and the trigger time goes into SegTime1 as yyyy-MM-dd
            // HH:mm:ss.
            myeSendRequest.ImageName = ImagePath;
            myeSendRequest.OperatorId = UserID.ToString();
            myeSendRequest.SegTime1 = triggerTime.ToString("yyyy-MM-dd HH:mm:ss");
            MyRequest myRequest = myeSendRequest.Build();
            MyResponse myResponse = null;
            if (ModelInfo.GService)
                myResponse = processRequests_TicketBoxTcpService.TOCS_TB_OpenBarrier(myRequest);
            else
                myResponse = Send_ServiceRequest(myRequest);
            return myResponse;
        }

        
        public int Process_AlarmControlledGate(string StrType, string StationType, int ChannelID, int StationNo, string OperatorId, string ImageName, string TriggerCarcode, DateTime? TriggerEvent, string Reasons)
        {
            // Same 0/-1 mapping as TOCS_TB_OpenBarrier.
            int r = -1;
            try
            {
                MyResponse Response = Process_AlarmControl(StrType, StationType, ChannelID, StationNo, OperatorId, ImageName, TriggerCarcode, TriggerEvent, Reasons);
                if (Response != null && Response.IsSuccess == "1") r = 0;
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("处理发送报警控制器信息失败," + ex.ToString());
            }
            return r;
        }

        /// <summary>
        /// 处理发送报警控制信息
        /// </summary>
        private MyResponse Process_AlarmControl(string StrType, string StationType, int ChannelID, int StationNo, string OperatorId, string ImageName, string TriggerCarcode, DateTime? TriggerEvent, string Reasons)
        {
            MyResponse myResponse = null;
            try
            {
                MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
                myeSendRequest.StrType = StrType;
                myeSendRequest.StationType = StationType;
                myeSendRequest.ImageName = ImageName;
                myeSendRequest.IChannelID = ChannelID.ToString();
                myeSendRequest.StationNo = StationNo.ToString();
                myeSendRequest.OperatorId = OperatorId;
                myeSendRequest.CarCode = TriggerCarcode;
                // A missing TriggerEvent is sent as an empty SegTime1, and Reasons travels in
                // SegTime2.
                myeSendRequest.SegTime1 = TriggerEvent.HasValue ? TriggerEvent.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
                myeSendRequest.SegTime2 = Reasons;
                MyRequest myRequest = myeSendRequest.Build();
                if (ModelInfo.GService)
                    myResponse = processRequests_TicketBoxTcpService.ControlledGate(myRequest);
                else
                    myResponse = Send_ServiceRequest(myRequest);
            }
            catch (Exception ex)
            {
                // Errors are logged here and not rethrown, so the wrapper above sees a null
                // response and returns -1.
                LogFile.WriteErrorLogMessage("控制道闸失败," + ex.ToString());
            }

            return myResponse;
        }
        #endregion

        #region 发送给票箱发送非法卡刷卡
        /// <summary>
        /// 发送票箱间隔时间
        /// </summary>
        public MyResponse Send_GetCardInterval(pb_station model_station,int Interval)
        {
            MyResponse myResponse = null;
            try
            {
                // A null station sends nothing and returns null.
                if (model_station != null)
                {
                    MyRequest.Builder myeSendRequest = MyRequest.CreateBuilder();
                    myeSendRequest.StrType = "69";
                    myeSendRequest.StationType = model_station.StationType;
                    myeSendRequest.StationNo = model_station.StationNo;
                    myeSendRequest.Interval = Interval;
                    MyRequest myRequest = myeSendRequest.Build();
                    if (ModelInfo.GService)
                    {
                        myResponse = processRequests_TicketBoxTcpService.Set_SendTicketInterval(myRequest);
                    }
                    else
                    {
                        myResponse = Send_ServiceRequest(myRequest);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("发送票箱间隔时间失败" + ex.ToString());
            }
            return myResponse;
        }
        #endregion
        #region 发送条屏的车牌号码

        /// <summary>
        /// 发送条屏车牌号码
        /// </summary>
        public void Send_TicketLedCarCode(object obj_values)
        {
            try
            {
                // The argument's text must hold at least four parts separated by '@', as
                // StationType@StationNo@line1@line2, e.g. "1@05@ABC@DEF". Fewer parts throw an
                // index error that is caught and logged, and extra parts are ignored.
                string StationType = obj_values.ToString().Split('@')[0];
                string StationNo = obj_values.ToString().Split('@')[1];
                string ledWord1 = obj_values.ToString().Split('@')[2];
                string ledWord2 = obj_values.ToString().Split('@')[3];
                // Uses the same two display codes as the repeated-parking message below; the
                // response is discarded.
                TicketBoxLed_SendServiceRequest(StationType, StationNo, "0", "01006403EA60", ledWord1, "02006403EA60", ledWord2);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("发送条屏显示车牌号码" + ex.ToString());
            }
        }
        #endregion
        #region 发送票箱是重复停车出入场信息
        /// <summary>
        /// 发送重复停车
        /// </summary>
        public void SendRepeartParkingTicketBoxInfo(pb_station model_station,string isIn)
        {
            // Any isIn other than "0" takes the second branch. There is no null check here, so a
            // null model_station throws to the caller.
            if (isIn == "0")
            {
                TicketBoxLed_SendServiceRequest(model_station.StationType, model_station.StationNo, "0", "01006403EA60", "重复停车", "02006403EA60", "");
                // The 50 ms pause separates the LED request from the voice request; both responses
                // are discarded.
                Thread.Sleep(50);
                TicketBoxVoice_SendServiceRequest(model_station.StationType, model_station.StationNo, 0, "AgainSt");
            }
            else
            {
                // The text has a space on each side, and the second LED line is sent empty.
                TicketBoxLed_SendServiceRequest(model_station.StationType, model_station.StationNo, "0", "01006403EA60", " 未入场 ", "02006403EA60", "");
                Thread.Sleep(50);
                TicketBoxVoice_SendServiceRequest(model_station.StationType, model_station.StationNo, 0, "unin");
            }
        }
        #endregion
    }
}
