/*
 * Runs a TCP server for PM15 terminals and turns their byte stream into framed commands with
 * replies. StartListen_Client accepts connections and hands each socket to DealInquire_Client on a
 * pool thread. That method collects bytes, cuts complete frames, checks each frame's CRC and
 * passes it to Process_ReviceInfo. Process_ReviceInfo reads the carpark ID and command byte, keeps
 * the latest socket per carpark in ClientSockets, and dispatches to a per-carpark
 * ProcessRequets__PM15TcpService. GetReturnData wraps the reply in the same frame layout.
 * Separately, a 10-second timer marks stations online or offline from heartbeat times that the TCP
 * and UDP services share.
 */
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Util;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Ports;
using ObviTix;
using Commons.Forms;
using Newtonsoft.Json;
using System.Data.SqlClient;
using WxAliLib;

namespace ObviTix
{
    /// <summary>
    /// PM15的收发处理
    /// </summary>
    public class Receive_PM15ClientMessage
    {
        /// <summary>
        /// 所有PM15的Socket
        /// </summary>
        public static ConcurrentDictionary<string, ClientSocketInfo> ClientSockets = new ConcurrentDictionary<string, ClientSocketInfo>();

        public static string LastRecMessage;

        /// <summary>
        /// Used only by the timer handler to write each station's run state.
        /// </summary>
        private RALNONO_Parking.BLL.pb_station bll_station = new RALNONO_Parking.BLL.pb_station();

        /// <summary>
        /// One service object per carpark ID, created on first use and reused by every later
        /// connection and thread for that carpark.
        /// </summary>
        private static ConcurrentDictionary<string, ProcessRequets__PM15TcpService> InstanceList = new ConcurrentDictionary<string, ProcessRequets__PM15TcpService>();

        /// <summary>
        /// 服务器侦听客户端连接
        /// </summary>
        public void StartListen_Client()
        {
            // This thread only creates and starts the heartbeat timer, so station states get
            // refreshed whether or not any client ever connects.
            Thread th = new Thread(Check_ConenctState); th.IsBackground = true; th.Start();

            string ip = Host.GetHostIP().ToString();  //取本机的IP地址
            IPAddress ipAddress = IPAddress.Parse(ip);
            // Binds to every local interface on the configured port; the looked-up host IP above
            // goes only into the log lines.
            IPEndPoint localpoint = new IPEndPoint(IPAddress.Any, Host.Get_PM15Sercice_Port());

            string log = string.Format("ACS服务监听ip：{0},端口:{1}", ip, Host.Get_PM15Sercice_Port().ToString());
            LogFileCode.WriteSfjLogMessage(log);//记日志

            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                //socket绑定  

                sock.Bind(localpoint);//绑定IP和端口
                while (true)
                {
                    // Queues up to 100 pending connections; Accept below blocks until a client
                    // arrives.
                    sock.Listen(100);//在公共端口侦听连接请求，一次最多允许100个请求连接
                    Socket clientSocket = sock.Accept();//接收一个请求
                    WaitCallback process = new WaitCallback(DealInquire_Client);//处理一个请求就建一个实例
                    // Each accepted socket gets its own pool thread, so a slow or silent terminal
                    // does not hold up Accept for the others.
                    ThreadPool.QueueUserWorkItem(process, clientSocket);//开始一个线程处理客户请求
                }
            }
            catch (Exception ex1)
            {
                // Any failure in Bind or Accept leaves the loop, so after this log line the server
                // accepts no more connections.
                string msg = "侦听客户端请求失败,通信中心IP：" + ip + " | " + ex1.ToString();
                LogFileCode.WriteSfjLogMessage(msg);//记日志
            }
        }

        /// <summary>
        /// 处理客户端的请求数据
        /// </summary>
        /// <param name="objSocket"></param>
        private void DealInquire_Client(object objSocket)
        {
            // Per-connection reassembly buffer of 10 KB; priorReceivedLength counts how many of
            // its bytes are still unprocessed, and a frame may arrive split over several reads.
            Byte[] bufferCompleteData = new byte[1024 * 10];
            //增加接受数据的容量 后面才能正常接收变更时间类的数据
            Int32 priorReceivedLength = 0;//先前接收数据总长度
            Socket clisock = (Socket)objSocket; //转成socket回话连接

            #region 单次接收数据获取
            // A single Receive can return up to 64 KB, more than the reassembly buffer holds; the
            // overflow check below handles that case.
            Byte[] rvData = new Byte[1024 * 64];//定义接收数据容器
            List<byte> _byteData = new List<Byte>();

            EndPoint point = clisock.RemoteEndPoint;
            IPEndPoint ipe = (IPEndPoint)point;
            string RemoteIP = ipe.Address.ToString();//设获取客户端IP地址 
            string RemotePort = ipe.Port.ToString();//设获取客户端端口号
            //从客户端获取数据
            LogFileCode.WriteSfjLogMessage("设备" + ipe + "连接成功...");
            #endregion

            try
            {
                while (true)
                {
                    //此时 该Socket实例为 收费机的socket连接
                    if (clisock == null || !clisock.Connected)
                    {
                        // Leaving the loop by any path reaches the finally block, which closes the
                        // socket.
                        break;
                    }
                    // Blocks until data arrives; a return of 0 means the peer closed the
                    // connection in an orderly way.
                    int bufferRevLength = clisock.Receive(rvData, rvData.Length, SocketFlags.None);//接收数据
                    //收到信息长度为零 ，也就是断开到客户端的连接
                    if (bufferRevLength == 0)
                    {
                        break;//停止接收 退出循环
                    }
                    else
                    {
                        for (int i = 0; i < bufferRevLength; i++)
                        {
                            _byteData.Add(rvData[i]);
                        }

                        // Hex dump of just this read, used for the log and again in the CRC error
                        // message.
                        string strRec_1 = StringToByte.byteToHexStr(_byteData.ToArray(), _byteData.Count);
                        //log接收数据
                        string log_rev = string.Format("消息请求来自客户端ip:{0}，内容:{1}", ipe.ToString(), strRec_1);
                        LogFileCode.WriteSfjLogMessage(log_rev);

                        // With 9 KB already waiting, an 2 KB read would give 11 KB, more than the
                        // 10 KB buffer, so the connection is dropped rather than overwrite memory.
                        if (priorReceivedLength + _byteData.Count > bufferCompleteData.Length)
                        {
                            LogFileCode.WriteSfjErrorLogMessage("PM15接收数据超出缓冲区容量,数据总长度" + (priorReceivedLength + _byteData.Count) + " 设备" + ipe);
                            break;
                        }

                        lock (bufferCompleteData)
                        {
                            //每次读完都做具体的处理
                            Array.Copy(_byteData.ToArray(), 0, bufferCompleteData, priorReceivedLength, _byteData.Count);
                        }
                        priorReceivedLength += _byteData.Count;

                        //每次读完都清空一次数据
                        _byteData = new List<byte>();

                        #region 处理完整命令
                        //如果收到的字符数不少于11 就处理当前数据
                        while (priorReceivedLength >= 11)
                        {
                            // The smallest possible frame is 11 bytes: 4 header, 2 carpark ID, 2
                            // length, 1 command and 2 CRC, which is why the loop needs at least 11
                            // bytes.
                            Int32 lengthIndex = 0; Int32 frameStartIndex = 0;
                            // Searches for the first place where the four fixed header bytes
                            // occur; if they are never found, both indexes stay 0 and the length
                            // is read from bytes 6 and 7 of the buffer.
                            for (int tempIndex = 0; tempIndex < priorReceivedLength; tempIndex++)
                            {
                                if (tempIndex + 3 < priorReceivedLength)
                                {
                                    //找开头
                                    if (bufferCompleteData[tempIndex] == 0x50 && bufferCompleteData[tempIndex + 1] == 0x4D && bufferCompleteData[tempIndex + 2] == 0x31 && bufferCompleteData[tempIndex + 3] == 0x35)
                                    {
                                        frameStartIndex = tempIndex;
                                        lengthIndex = tempIndex + 6;//从帧头起 第7位开始取值
                                        break;
                                    }
                                }
                            }
                            //从第七位开始取长度（从0开始数->6、7位）
                            byte[] tempByteLength = new byte[2];//这是一帧数据长度
                            // The two length bytes must already have arrived; if not, leave the
                            // loop and wait for the next read.
                            if (lengthIndex + tempByteLength.Length > priorReceivedLength)
                            {
                                break;//长度字段还未收全 就下次加数据再来处理
                            }
                            Array.Copy(bufferCompleteData, lengthIndex, tempByteLength, 0, tempByteLength.Length);
                            // The two length bytes are read high byte first: 0x00 0x0D gives hex
                            // "000D", which is 13, the total frame length including header and
                            // CRC.
                            Int32 commandDataLength = Convert.ToInt32(StringToByte.byteToHexStr(tempByteLength, tempByteLength.Length), 16);

                            // A length below the minimum frame or beyond the buffer cannot be
                            // framed, so the method returns and the finally block closes the
                            // connection.
                            if (commandDataLength < 11 || commandDataLength > bufferCompleteData.Length)
                            {
                                LogFileCode.WriteSfjErrorLogMessage("PM15数据长度错误" + commandDataLength + " 设备" + ipe);
                                return;
                            }

                            //防止同时发送数据粘贴成一包
                            if (priorReceivedLength - frameStartIndex < commandDataLength)
                            {
                                // Breaking here keeps the partial frame in the buffer so the next
                                // read can complete it.
                                LogFileCode.WriteSfjLogMessage("PM15收到的数据还不够一包的长度,包还不完整,下次现处理。");
                                break;//不够一包的长度 就下次加数据再来处理
                            }

                            //取出整条指令
                            byte[] completeCommand = new byte[commandDataLength];

                            //命令开头在缓冲区的位置 需要重新计算下
                            Array.Copy(bufferCompleteData, frameStartIndex, completeCommand, 0, commandDataLength);

                            //修改下次命令开始读取的位置
                            int k = 0;
                            lock (bufferCompleteData)
                            {
                                // Shifts whatever follows the frame to the front of the buffer and
                                // drops the frame and any bytes before it. Example: 30 bytes held,
                                // frame at 0 with length 20, so 10 bytes move to positions 0 to 9
                                // and the count becomes 10.
                                for (int m = frameStartIndex + commandDataLength; m < priorReceivedLength; m++, k++)
                                    bufferCompleteData[k] = bufferCompleteData[m];
                            }
                            priorReceivedLength = k;

                            // The CRC covers every byte of the frame except its own last two
                            // bytes.
                            byte[] commandWithoutCrc = new byte[completeCommand.Length - 2];//这是去除CRC校验码的一帧数据
                            Array.Copy(completeCommand, 0, commandWithoutCrc, 0, commandWithoutCrc.Length);
                            //计算CRC16校验码
                            string CRC16 = StringToByte.GetCRC16(commandWithoutCrc, commandWithoutCrc.Length).ToString("X2").PadLeft(4, '0');
                            byte[] crcBytes = StringToByte.strToToHexByte(CRC16);

                            //取收到的CRC校验码
                            byte[] recCrcBytes = new byte[2];
                            Array.Copy(completeCommand, completeCommand.Length - 2, recCrcBytes, 0, recCrcBytes.Length);

                            // The frame has already been removed from the buffer, and on a
                            // mismatch the method returns, so the finally block closes the whole
                            // connection.
                            if (crcBytes[0] != recCrcBytes[0] || crcBytes[1] != recCrcBytes[1])
                            {
                                //计算命令与代码的CRC校验码不相同的请求扔掉 不做处理 
                                LogFileCode.WriteSfjLogMessage("crc校验错误" + strRec_1
                                    + " 数据总长度" + completeCommand.Length + " 设备" + ipe);

                                completeCommand = new byte[commandDataLength];//开始读取命令
                                return;
                            }
                            // A failure while handling one command is only logged; the loop keeps
                            // going with any frames still in the buffer and with later reads.
                            try
                            {
                                //像Socket接收数据那样解析并一直保持接收新的命令
                                Process_ReviceInfo(clisock, completeCommand);
                            }
                            catch (Exception ex)
                            {
                                LogFileCode.WriteSfjErrorLogMessage("处理请求PM15失败，" + ex.ToString());
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (SocketException ex)
            {
                // Socket errors, such as a reset by the terminal, end this connection only; the
                // finally block still closes the socket.
                LogFileCode.WriteSfjErrorLogMessage("监听客户端请求失败," + ex.ToString());
            }
            catch (Exception ex)
            {
                LogFileCode.WriteSfjErrorLogMessage("监听客户端请求失败," + ex.ToString());
            }
            finally
            {
                //ACS服务器端,关闭一个连接的socket
                CloseSocket(clisock);
            }
        }

        /// <summary>
        /// 处理PM15接收过来的消息
        /// </summary>
        /// <param name="soc"></param>
        /// <param name="bufferCompleteData"></param>
        private void Process_ReviceInfo(Socket soc, Byte[] bufferCompleteData)
        {
            // Reads the remote port, which the code below compares with the socket already stored
            // for this carpark.
            EndPoint point = soc.RemoteEndPoint;
            IPEndPoint ipe = (IPEndPoint)point;

            #region 数据提取
            //复制报文过来，不知道为啥直接用的话容易取不到值
            Byte[] baseData = new Byte[9];
            // The first 9 bytes (header, carpark ID, length, command) are kept because the reply
            // reuses them as its own header.
            Array.Copy(bufferCompleteData, 0, baseData, 0, baseData.Length);

            byte[] usernobyte = new byte[2];
            Array.Copy(bufferCompleteData, 4, usernobyte, 0, usernobyte.Length);
            // Bytes 4 and 5 form a big-endian number used as the key for both dictionaries: 0x00
            // 0x1F gives "001F", which becomes "31".
            string CarparkID = Convert.ToInt32(StringToByte.byteToHexStr(usernobyte, usernobyte.Length), 16).ToString();

            // The payload is everything between the 9 header bytes and the 2 CRC bytes; an 11-byte
            // frame gives an empty payload.
            Byte[] revData = new Byte[bufferCompleteData.Length - 11];//11帧的总长度
            Array.Copy(bufferCompleteData, 9, revData, 0, revData.Length);
            #endregion
            
            #region 封装连接的SOCKET
            // ClientSockets每次连接都记录下来 key=>场区Id value=>socket
            if (ClientSockets.ContainsKey(CarparkID))
            {
                try
                {
                    // A socket already stored for the carpark from a different remote port means
                    // the terminal has reconnected, so the old socket is closed first.
                    Socket _tmpSocket = ClientSockets[CarparkID].clientSocket;
                    //查看Socket是否存在且连接上 端口号不同则关掉之前的连接
                    if (_tmpSocket != null && _tmpSocket.RemoteEndPoint != null)
                    {
                        if (((IPEndPoint)_tmpSocket.RemoteEndPoint).Port != ipe.Port)
                        {
                            //必须先close后dispose
                            _tmpSocket.Close(); _tmpSocket.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error while closing the previous socket is logged, and the current socket
                    // is still stored below.
                    Util.LogFile.WriteErrorLogMessage("缴费机" + CarparkID + "关闭上一个Socket,异常" + ex.ToString());
                }
            }

            // The stored socket is replaced only if it is missing or no longer connected; the
            // close above makes the old one count as disconnected, while a socket from the same
            // port is kept.
            if (!ClientSockets.ContainsKey(CarparkID)
                || ClientSockets[CarparkID].clientSocket == null
                || !ClientSockets[CarparkID].clientSocket.Connected)
            {
                //第一次连接或者之前的连接已关闭 记录本次的通信对象
                ClientSocketInfo cSockInfo = new ClientSocketInfo();
                cSockInfo.clientSocket = soc;
                // The stored header is the same array that GetReturnData later changes when it
                // writes the reply length into it.
                cSockInfo.receiveBuffer = baseData;

                ClientSockets[CarparkID] = cSockInfo;
            }
            #endregion
           
            #region 初始化对象实例 处理收到的消息
            //每一个区场ID创建一个对象实例去处理对应的请求
            ProcessRequets__PM15TcpService service;
            if (InstanceList.ContainsKey(CarparkID))
            {
                service = InstanceList[CarparkID];
            }
            else
            {
                service = new ProcessRequets__PM15TcpService();
                InstanceList[CarparkID] = service;
            }

            Byte[] sendData = null;//返回的数据
            Byte[] sendBytes = null;//发送的数据
            bool resultSend = true;

            // Byte 8 of the frame selects the handler; every handler gets the payload without the
            // header and CRC.
            int command = baseData[8];
            // For commands 6, 7, 9, 10 and 11 the first payload byte chooses the lookup: 0 calls
            // the Fee methods, any other value calls the Inner methods.
            int SearchType = 0;//卡还是车牌查询 卡[0] 车牌1（每个请求各自一份，连接之间不共用）
            switch (command)
            {
                #region PM15扩展协议版UDP通讯

                case 1://车辆进出验证
                    {
                        //老的PM15处理
                        sendData = service.GetCardInfo(CarparkID, revData);
                        break;
                    }
                case 2:  //补传
                    {
                        sendData = service.SaveFlashCardChargeInfo(CarparkID, revData);
                        break;
                    }
                case 3://对账
                    {
                        //保存PM15的收费记录
                        sendData = service.Save_ChargeRecord(CarparkID, revData);
                        break;
                    }
                case 4://心跳
                    {
                        sendData = service.Process_HeartbeatSynchronous(CarparkID, revData);

                        string heartLog = StringToByte.byteToHexStr(revData, revData.Length);

                        break;
                    }
                case 5://差异总数量
                    {
                        // A payload longer than one byte with type byte 0 asks for the total
                        // count; a single-byte payload with type 1 asks for the detail. Any other
                        // combination leaves sendData null, so no reply is sent.
                        if (revData.Length > 1)
                        {
                            Int32 pos = 0;
                            //图片类型
                            Byte[] bytetype = new Byte[1];
                            Array.Copy(revData, 0, bytetype, 0, bytetype.Length);
                            var Type = bytetype[0].ToString();
                            pos += bytetype.Length;

                            if (Type == "0")
                            {
                                //车辆进场图片总变更数量
                                sendData = service.DownImageTotal(revData);
                            }
                        }
                        else
                        {
                            // An empty payload makes this copy throw; the caller's try block logs
                            // the error.
                            Byte[] bytetype = new Byte[1];
                            Array.Copy(revData, 0, bytetype, 0, bytetype.Length);
                            var Type = bytetype[0].ToString();

                            if (Type == "1")
                            {
                                //车辆进场图片变更明细
                                sendData = service.DownImageDetail();
                            }
                        }

                        break;
                    }
                case 6:
                    {
                        SearchType = revData[0];

                        // After the type byte, the next 5 bytes are read as text in the system's
                        // default encoding, with NUL padding and spaces removed.
                        Byte[] Cardnobyte = new Byte[5];
                        Array.Copy(revData, 1, Cardnobyte, 0, Cardnobyte.Length);
                        //本次请求数据
                        string searchContent = System.Text.Encoding.Default.GetString(Cardnobyte).Replace("\0", "").Trim();

                        if (SearchType == 0)
                            sendData = service.SearchCarFromFeeTotalCount(searchContent, null, null);
                        else
                            sendData = service.SearchCarFromInnerTotalCount(searchContent, null, null);

                        break;
                    }

                case 7:
                    {
                        SearchType = revData[0];//查询类型

                        // Payload layout: type byte, 4 date bytes, 2 start-time bytes, 2 end-time
                        // bytes. Both times share the same date bytes.
                        Int32 pos = 1;
                        Byte[] Cardnobyte = new Byte[4];
                        Array.Copy(revData, pos, Cardnobyte, 0, Cardnobyte.Length);
                        pos += Cardnobyte.Length;
                        Byte[] stime = new Byte[2];
                        Array.Copy(revData, pos, stime, 0, stime.Length);
                        pos += stime.Length;
                        Byte[] etime = new Byte[2];
                        Array.Copy(revData, pos, etime, 0, etime.Length);

                        Byte[] stimeall = new Byte[6];
                        Cardnobyte.CopyTo(stimeall, 0);
                        stime.CopyTo(stimeall, Cardnobyte.Length);
                        Byte[] etimeall = new Byte[6];
                        Cardnobyte.CopyTo(etimeall, 0);
                        etime.CopyTo(etimeall, Cardnobyte.Length);

                        // Each byte becomes two hex digits that are read as decimal digits, so the
                        // 6 bytes must form a 12-digit yyyyMMddHHmm text; if they do not,
                        // ParseExact throws and the caller logs the error.
                        string sTime = StringToByte.byteToHexStr(stimeall, stimeall.Length);
                        DateTime StartTime = DateTime.ParseExact(sTime, "yyyyMMddHHmm", CultureInfo.CurrentCulture);
                        string sEnd = StringToByte.byteToHexStr(etimeall, etimeall.Length);
                        DateTime EndTime = DateTime.ParseExact(sEnd, "yyyyMMddHHmm", CultureInfo.CurrentCulture);


                        if (SearchType == 0)
                            sendData = service.SearchCarFromFeeTotalCount(null, StartTime, EndTime);
                        else
                            sendData = service.SearchCarFromInnerTotalCount(null, StartTime, EndTime);

                        break;
                    }

                case 8:
                // The newer protocol uses a different command number for the same query; the
                // command is passed on so the service can tell which one it got.
                case 56://扩展车场模块2.0收费机
                    {
                        //查询场内车车牌图片
                        sendData = service.SearchCarFromFee(revData, command);

                        break;
                    }
                case 9://扫码请求收费信息
                    {
                        SearchType = revData[0];

                        if (SearchType == 0)
                            sendData = service.ChargeCarFromFeeByCode(CarparkID, revData);
                        else
                            sendData = service.ChargeCarFromInnerByCode(CarparkID, revData);
                        break;
                    }
                case 10:
                case 58://扩展车场模块2.0车牌查询收费类型
                    {
                        SearchType = revData[0];

                        if (SearchType == 0)
                            sendData = service.ChargeCarFromFeeByCarcode(CarparkID, revData, command);
                        else
                            sendData = service.ChargeCarFromInnerByCarcode(CarparkID, revData, command);
                        break;
                    }
                case 11:
                    {
                        SearchType = revData[0];

                        if (SearchType == 0)
                            sendData = service.ChargeCarFromFeeBySeries(CarparkID, revData);
                        else
                            sendData = service.ChargeCarFromInnerBySeries(CarparkID, revData);
                        break;
                    }
                case 12:
                    {
                        // The final argument is always 0 for this command.
                        sendData = service.CaluteReduceMoney(CarparkID, revData, 0);
                        break;
                    }
                case 28://确认减免
                    {
                        sendData = service.ConfirmValidJM(CarparkID, revData);
                        break;
                    }
                // Leaving sendData null here means this command never gets a reply.
                case 14://远程开闸
                    {
                        //不需要处理
                        break;
                    }
                case 15://车辆进场图片变更响应
                    {
                        //不是完整的分段（起始4+长度2+结束1+数据）才是图片头
                        if (revData.Length < 22 && revData.Length != 7 + revData[4] * 256 + revData[5])
                        {
                            Int32 pos = 0;
                            Byte[] bytetype = new Byte[1];
                            Array.Copy(revData, 0, bytetype, 0, bytetype.Length);
                            var Type = bytetype[0].ToString();
                            pos += bytetype.Length;

                            if (Type == "0")
                            {
                                //比较变少的图片编号，更新部分
                                sendData = service.UpdateImageTotal(revData);
                            }
                        }
                        else
                        {
                            //更新单笔图片编号
                            sendData = service.UpdateImageDetail(revData);
                        }

                        break;
                    }
                case 16://条码
                    {
                        sendData = service.GetPayCode(CarparkID, revData);
                        break;
                    }
                case 128://条码支付结果
                    {
                        sendData = service.GetPayCodeResult(CarparkID, revData);
                        break;
                    }
                case 17://新版实时停车缴费
                    {
                        sendData = service.GetRealPayCode(CarparkID, revData);
                        break;
                    }
                case 18://微信支付宝
                    {
                        sendData = service.WxALiPay(CarparkID, revData);
                        break;
                    }
                case 129://微信支付宝订单号查询
                    {
                        sendData = service.GetOrderInfo(CarparkID, revData);
                        break;
                    }
                case 60://长期用户有效期查询
                    {
                        sendData = service.GetLongUserValidity(CarparkID, revData);
                        break;
                    }
                // Both invoice commands go to the same method, which receives the command number
                // to tell them apart.
                case 61://微信支付宝发票开具
                case 63://微信支付宝发票开具
                    {
                        sendData = service.GetInvoiceQRCodeUrl(CarparkID, revData, command);
                        break;
                    }
                default:
                    {
                        // Unknown commands leave sendData null, so no reply is built and nothing
                        // is sent.
                        resultSend = false;
                        break;
                    }

                    #endregion

            }

            #region 返回客户端
            // A null result from a handler means no reply is sent, and a closed socket gets
            // nothing written to it.
            if (sendData != null && soc != null && soc.Connected)
            {
                sendBytes = GetReturnData(baseData, sendData);
                if (resultSend)
                {
                    soc.Send(sendBytes);//返回消息到客户端只给一个客户段返回消息
                    string rev = StringToByte.byteToHexStr(sendBytes.ToArray(), sendBytes.Length);

                    // Replies to command 5 are sent but not logged.
                    if (command != 5)
                    {
                        string log_snd = string.Format("返回消息到客户端ip:{0}，命令号:{1}，内容:{2}", ipe.ToString(), command, rev);
                        LogFileCode.WriteSfjLogMessage(log_snd);
                    }
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// 关闭socket
        /// </summary>
        /// <param name="soc"></param>
        private void CloseSocket(Socket soc)
        {
            // Waits 200 ms before closing, so an outgoing reply has a moment to leave first.
            Thread.Sleep(200);
            // A reset connection already reports Connected as false, so only null is checked, and
            // a dropped socket is still closed and disposed.
            if (soc != null)//连接被重置后Connected已为false，也要关闭释放
            {
                soc.Close();
                soc.Dispose();
            }
            // Only clears the local parameter; the caller's variable and the entry in
            // ClientSockets keep their reference.
            soc = null;
        }


        #region 数据处理

        /// <summary>
        /// PM15扩展版协议UDP包类型 转TCP
        /// </summary>
        /// <returns></returns>
        public static byte[] GetReturnData(byte[] baseData, byte[] revData)
        {
            // 11 bytes of frame overhead (9 header bytes plus 2 CRC bytes) plus the reply data: a
            // 3-byte reply gives 14, written as "000E" in the length field.
            int length = 11;
            if (revData != null)
                length = length + revData.Length;

            byte[] returnData1 = new byte[length];
            byte[] returnBytes = new byte[length - 2];

            //按照预定协议重新构造返回的包 包前两位是2字节长度
            byte[] lengthData = new byte[2];
            // The length goes into bytes 6 and 7 of the caller's header array, which changes that
            // array in place.
            lengthData = StringToByte.strToToHexByte(length.ToString("X2").PadLeft(4, '0'));

            //设置返回的长度
            lengthData.CopyTo(baseData, 6);

            //拼接返回数据
            baseData.CopyTo(returnBytes, 0);
            // The reply data starts right after the 9 copied header bytes, keeping the request's
            // header, carpark ID and command byte.
            revData.CopyTo(returnBytes, 9);

            // The CRC covers the header and data, is formatted as four hex digits, and is appended
            // as the last two bytes.
            string CRC16 = StringToByte.GetCRC16(returnBytes, returnBytes.Length).ToString("x").PadLeft(4, '0');
            byte[] crcBytes = StringToByte.strToToHexByte(CRC16);

            returnBytes.CopyTo(returnData1, 0);
            crcBytes.CopyTo(returnData1, returnBytes.Length);

            return returnData1;
        }

        #endregion


        #region 程序断开检测,后台长期线程
        /// <summary>
        /// The timer fires on a pool thread every 10 seconds and keeps running after the calling
        /// thread ends.
        /// </summary>
        public void Check_ConenctState()
        {
            System.Timers.Timer aTimer = new System.Timers.Timer(1000*10);
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(Scan_CheckConnectState_Elapsed);
            // 每过10秒激活一次
            aTimer.Start();
        }

        /// <summary>
        /// Heartbeat times from the TCP service and the UDP service are copied under each
        /// dictionary's lock, so the loop works on a snapshot and does not hold either lock.
        /// </summary>
        private void Scan_CheckConnectState_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                //PM15(TCP)与自助缴费机(UDP)的心跳都在这里判定
                List<MachineConnectInfo> connectInfos = new List<MachineConnectInfo>();
                if (ProcessRequets__PM15TcpService.ConnectInfo != null)
                    lock (ProcessRequets__PM15TcpService.ConnectInfo) connectInfos.AddRange(ProcessRequets__PM15TcpService.ConnectInfo.Values);
                if (ProcessRequests_UdpService.ConnectInfo != null)
                    lock (ProcessRequests_UdpService.ConnectInfo) connectInfos.AddRange(ProcessRequests_UdpService.ConnectInfo.Values);
                if (connectInfos.Count > 0)
                {
                    {
                        foreach (MachineConnectInfo conInfo in connectInfos)
                        {
                            string stationNo = conInfo.StationNo;//工作站号
                            DateTime EventTime = conInfo.EventTime;//大于30s无心跳判定断线操作
                            TimeSpan span = DateTime.Now - EventTime;

                            // A machine whose last heartbeat is more than 30 seconds old is marked
                            // "0", otherwise "1"; with a 10-second timer a lost heartbeat shows up
                            // after 30 to 40 seconds.
                            if (span.TotalSeconds > 30)
                            {
                                bll_station.Edit_StationRunState(stationNo, "0");//断线
                            }
                            else
                            {
                                bll_station.Edit_StationRunState(stationNo, "1");//正常
                            }
                        }
                    }
                }
                else
                {
                    //所有通道均掉线了
                    bll_station.Edit_StationRunState("0");//断线
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the timer keeps firing, so the next tick tries again.
                Util.LogFile.WriteErrorLogMessage("处理收费机心跳失败," + ex.ToString());
            }
        }
        #endregion
    }
}
