/*
 * Drives a networked voice player over TCP: it reads audio files from disk, joins them into one
 * byte array, and sends a short command frame that starts with 0x1B 0x0D and a command byte. After
 * the frame is sent, a background thread reads the device's replies and answers each packet
 * request with a 1031-byte frame cut from the audio. The static ClientSockets map, keyed by IP
 * text, holds the socket and the WhileParamer flag for each device. The sending code and the
 * receive thread both change that entry, and a new send clears the flag to end the previous
 * receive loop. Amounts of money or days become Chinese numeral text, and each character maps to
 * an audio file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Threading;
using System.IO;
using Util;

namespace ObviTix
{
    /// <summary>
    /// Only the static ClientSockets map is shared between calls; packetSize belongs to each
    /// instance and must stay 1024 to match the hard-coded packet size in GetDownloadVoiceDate.
    /// </summary>
    public class Send_RV150PlayVoideMessage
    {
        /// <summary>
        /// 相应报文包大小
        /// </summary>
        public int packetSize = 1024;

        /// <summary>
        /// 保存所有的客户端
        /// </summary>
        public static ConcurrentDictionary<string, RV150ClientSocketInfo> ClientSockets = new ConcurrentDictionary<string, RV150ClientSocketInfo>();


        /// <summary>
        /// 发送播放语音数据
        /// </summary>
        /// <param name="Ip"></param>
        /// <param name="port"></param>
        /// <param name="SendDate"></param>
        public bool Send_RV150ClientRequestTcp(string Ip, int port, byte[] SendDate, byte[] VoiceDate)
        {
            // Tears down any earlier connection to the same IP before a new one is opened, so that
            // only one receive loop per device keeps running.
            bool isSuccess = false;
            try
            {

                //判断上次发送的语音连接对象是否存在，存在就关闭
                if (ClientSockets.ContainsKey(Ip))
                {
                    // Clearing WhileParamer happens only when the old socket is still connected;
                    // an entry whose socket is already closed keeps its flag unchanged.
                    if (ClientSockets[Ip].clientSocket != null && ClientSockets[Ip].clientSocket.Connected)
                    {
                        ClientSockets[Ip].clientSocket.Close();
                        ClientSockets[Ip].clientSocket.Dispose();
                        ClientSockets[Ip].WhileParamer = false;
                        Util.LogFile.WriteLogMessage("【RV150】断开上次连接，重新连接发送");
                    }
                }
                // Errors inside Send_ClientRequestTcp are caught and logged there, so this returns
                // false instead of throwing.
                isSuccess = Send_ClientRequestTcp(Ip, port, SendDate, VoiceDate);
            }
            catch (Exception ex) {
                Util.LogFile.WriteErrorLogMessage("RV150屏发送语音文件异常：" + ex.ToString());
            }
            return isSuccess;
        
        }

        /// <summary>
        /// 发送播放语音数据
        /// </summary>
        /// <param name="Ip"></param>
        /// <param name="port"></param>
        /// <param name="SendDate"></param>
        public bool Send_ClientRequestTcp(string Ip, int port, byte[] SendDate, byte[] VoiceDate)
        {
            // Opens a fresh socket, records it in ClientSockets, starts the receive thread, and
            // then writes the command frame; returns true only after Send has run.
            bool isSuccess = false;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IPAddress iP = IPAddress.Parse(Ip);
                //创建IP地址和端口号对象
                IPEndPoint point = new IPEndPoint(iP, port);


                // With a 5000 ms receive timeout, a Receive call in the reader thread throws
                // SocketException when the device is silent that long, which ends that loop
                // through its catch block.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);//设置接收超时时间

                //使用socket套接字对象去连接远程主机
                socket.Connect(point);
                if (socket.Connected)
                {
                    if (ClientSockets.ContainsKey(Ip))
                    {
                        try
                        {
                            //判断上次发送的连接对象是否存在，存在就关闭
                            if (ClientSockets[Ip].clientSocket != null)
                            {
                                Socket previousSocket = ClientSockets[Ip].clientSocket;
                                // An older socket still connected to a different remote port is
                                // closed; if it is disconnected or has no endpoint, the entry's
                                // reference is cleared instead.
                                if (previousSocket != null && previousSocket.Connected && previousSocket.RemoteEndPoint != null)
                                {
                                    //同一个连接的话  不关闭
                                    if (((IPEndPoint)previousSocket.RemoteEndPoint).Port != ((IPEndPoint)socket.RemoteEndPoint).Port)
                                    {
                                        previousSocket.Close();
                                        previousSocket.Dispose();
                                    }
                                }
                                else
                                {
                                    ClientSockets[Ip].clientSocket = null;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogFile.WriteErrorLogMessage(string.Format("LED ip:{0} 屏关闭失效连接异常:{1}", iP, ex));
                        }
                        // Whatever happened to the old socket, the map entry now points at the new
                        // one, and the receive thread uses this entry's WhileParamer flag.
                        ClientSockets[Ip].clientSocket = socket;
                    }
                    else
                    {
                        RV150ClientSocketInfo info = new RV150ClientSocketInfo();
                        info.clientSocket = socket;
                        ClientSockets[Ip] = info;
                    }
                    // The receive thread gets its own socket-and-audio pair, so that packet
                    // requests are answered from the audio given to this call, not from whatever
                    // the map later holds.
                    RV150SocketInfo socketInfo = new RV150SocketInfo();
                    socketInfo.clientSocket = socket;
                    socketInfo.VoiceBuffer = VoiceDate;
                    // The reader thread starts before the frame is written, so it is already
                    // listening when the device answers; IsBackground keeps it from holding the
                    // process open.
                    new Thread(new ParameterizedThreadStart(ReceiveServiceDate)) { IsBackground = true }.Start(socketInfo);
                    socket.Send(SendDate, SendDate.Length, SocketFlags.None);
                    isSuccess = true;
                    // SendDate[2] is the command byte of the frame, for example 0 for play or 2
                    // for stop.
                    LogFile.WriteLogMessage("开始向客户端RV150发送数据请求,命令号:" + SendDate[2] + "；客户端IP：端口：" + point.ToString());
                }
                else
                {
                    LogFile.WriteLogMessage("向客户端RV150发送数据请求，连接断开，命令号：" + SendDate[2] + ";客户端IP：" + point.ToString());
                }
            }
            catch (SocketException sockE)
            {
                LogFile.WriteErrorLogMessage("客户端socket套接字错误," + sockE.ToString());
                // Socket failures and other failures both close the new socket and return false;
                // only the log text differs.
                socket.Close();
                isSuccess = false;
            }
            catch (Exception ee)
            {
                LogFile.WriteErrorLogMessage("客户端发送抓拍图片失败，服务IP:" + Ip + " | " + ee.ToString());
                socket.Close();
                isSuccess = false;
            }
            return isSuccess;
        }


        /// <summary>
        /// 不停的接收RV150返回的内容
        /// </summary>
        /// <param name="soc"></param>
        public void ReceiveServiceDate(object obj)
        {
            // Runs on its own thread once per connection and loops while the map entry's
            // WhileParamer is true. Each Receive result is treated as one whole reply frame, and
            // the socket is closed in finally when the loop ends.
            RV150SocketInfo sokObj = (RV150SocketInfo)obj;
            try
            {
                if (sokObj.clientSocket.Connected)
                {
                    EndPoint point = sokObj.clientSocket.RemoteEndPoint;  //获取连接对象的 远程IP和端口
                    IPEndPoint endpoint = (IPEndPoint)point;
                    // The IP text read back from the remote endpoint is the key used for every
                    // ClientSockets lookup below.
                    string Ip = endpoint.Address.ToString();
                    string duankou = endpoint.Port.ToString();

                    // Setting the flag here overrides the false that Send_RV150ClientRequestTcp
                    // may have written for an earlier connection to the same IP.
                    ClientSockets[Ip].WhileParamer = true;
                    while (ClientSockets[Ip].WhileParamer)
                    {
                        // Buffers are made fresh on each pass, so bytes from one Receive are never
                        // joined with the next one.
                        byte[] receiveBuffer = new byte[65536];
                        List<byte> buf = new List<byte>();

                        if (sokObj.clientSocket == null)
                        {
                            LogFile.WriteLogMessage("Led 接收的Socket的Ip：" + Ip + " 端口：" + duankou + "的连接不存在");
                            break;
                        }
                        if (!sokObj.clientSocket.Connected)
                        {
                            LogFile.WriteLogMessage("Led 接收的Socket的Ip：" + Ip + " 端口：" + duankou + "的连接已断开");  //服务端断开
                            break;
                        }
                        int size = sokObj.clientSocket.Receive(receiveBuffer, receiveBuffer.Length, SocketFlags.None);
                        // A zero-byte read means the device closed the connection, so the loop
                        // stops.
                        if (size == 0)
                        {
                            LogFile.WriteLogMessage("Led 接收的Socket的Ip：" + Ip + " 端口：" + duankou + "接收不到数据直接跳出循环");
                            break;
                        }

                        for (int j = 0; j < size; j++)
                        {
                            buf.Add(receiveBuffer[j]);
                        }
                        //解析数据  
                        if (buf[0].ToString("X").PadLeft(2, '0') == "1B" && buf[1].ToString("X").PadLeft(2, '0') == "0D")
                        {
                            // Replies that do not start with 0x1B 0x0D are skipped by the else
                            // branch; otherwise the third byte picks the command.
                            switch (buf[2])  //根据不同的指令处理不同的业务 16进制
                            {
                                //播放
                                case 0X00:
                                    // A result byte whose hex text is "30" counts as success; for
                                    // a play reply this only logs, and the loop keeps waiting for
                                    // packet requests.
                                    if (buf[3].ToString("X") == "30")
                                    {
                                        LogFile.WriteLogMessage("接收RV150语音播放请求数据包的参数：" + buf[2] + ",执行结果" + buf[3].ToString("X") + ",Ip:" + Ip + "语音数据长度：" + sokObj.VoiceBuffer.Length);

                                    }
                                    break;

                                //请求数据包
                                case 0X01:
                                    //发送数据包
                                    string packetIndex = "0000";
                                    if (buf != null && buf.ToArray().Length >= 5)
                                    {
                                        // The helper turns the first five received bytes into hex
                                        // text, and characters 6 to 9 of that text become the
                                        // four-hex-digit packet index; when fewer than five bytes
                                        // arrive, nothing is sent and the index stays "0000".
                                        string byteResult = Util.StringToByte.byteToHexStr(buf.ToArray(), 5);
                                        if (!string.IsNullOrEmpty(byteResult))
                                        {
                                            packetIndex = byteResult.Substring(6, 4);    //请求第零 的语音的数据包
                                        }
                                        SendVoiceDate(sokObj.clientSocket, sokObj.VoiceBuffer, packetIndex);
                                    }
                                    //计算最后一次包的索引，如果满足，就关闭循坏
                                    int LastIndex = Convert.ToInt32(packetIndex, 16);  //16进制转10进制
                                    // The packet count rounds up; for example, 2500 bytes with
                                    // packetSize 1024 gives 2 full packets plus 452 left over, so
                                    // the count is 3.
                                    int singelCount = sokObj.VoiceBuffer.Length / packetSize;
                                    if (sokObj.VoiceBuffer.Length % packetSize != 0)
                                        singelCount++;
                                    // In that example, a request for index "0002" gives 2 + 1 ==
                                    // 3, so the loop ends after that last packet is sent.
                                    if ((LastIndex + 1) == singelCount)
                                    {
                                        ClientSockets[Ip].WhileParamer = false;
                                        LogFile.WriteLogMessage("最后一次接收RV150请求语音数据包索引index：" + packetIndex + ",Ip:" + Ip);
                                    }
                                    else
                                    {
                                        if (packetIndex == "0000")
                                        {
                                            LogFile.WriteLogMessage("第一次接收RV150请求语音数据包索引index：" + packetIndex + ",Ip:" + Ip);
                                        }
                                    }
                                    break;

                                //停止播放结果  
                                case 2:

                                    // A successful stop reply ends this receive loop.
                                    if (buf[3].ToString("X") == "30")
                                    {
                                        ClientSockets[Ip].WhileParamer = false;
                                        LogFile.WriteLogMessage("接收RV150语音的停止播放语音结果命令：" + buf[2] + ",停止RV150播放语音执行结果：" + buf[3] + ",Ip:" + Ip);
                                    }
                                    break;

                                //暂停播放结果
                                case 3:

                                    // A successful pause reply also ends the loop, so no later
                                    // packet requests on this connection are answered.
                                    if (buf[3].ToString("X") == "30")
                                    {
                                        ClientSockets[Ip].WhileParamer = false;
                                        LogFile.WriteLogMessage("接收RV150语音的暂停播放语音结果命令：" + buf[2] + ",暂停RV150播放语音执行结果：" + buf[3] + ",Ip:" + Ip);
                                    }
                                    break;

                                //继续播放结果
                                case 4:

                                    if (buf[3].ToString("X") == "30")
                                    {
                                        // A successful continue reply keeps the loop running so
                                        // that packet requests go on being served.
                                        ClientSockets[Ip].WhileParamer = true;
                                        LogFile.WriteLogMessage("接收RV150语音的继续播放语音结果命令：" + buf[2] + ",继续RV150播放语音执行结果：" + buf[3] + ",Ip:" + Ip);
                                    }
                                    break;

                                //停止播放无效值
                                default:
                                    // Any other command byte ends the loop.
                                    ClientSockets[Ip].WhileParamer = false;
                                    break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    LogFile.WriteLogMessage("收到客户端:" + Ip + ":" + duankou +
                      "\n");

                } 
            }
            catch (Exception ex) {
                // This catch also receives the SocketException thrown by the 5000 ms receive
                // timeout, and the KeyNotFoundException thrown when the IP has no map entry.
                LogFile.WriteErrorLogMessage("接收客户端RV150条屏返回异常：" + ex.ToString());
            }
            finally
            {
                if (sokObj.clientSocket != null)
                {
                    // The socket is closed here on every exit path.
                    sokObj.clientSocket.Close();
                }
            }
        }

        /// <summary>
        /// Plays one file: the whole file is read, a play frame that carries its length is built,
        /// and the audio is handed on for later packet requests. A missing file or an empty IP,
        /// path or file sends nothing.
        /// </summary>
        public void RV150PlayVoide(string Ip, int port, string VoicePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(Ip) &&!string.IsNullOrEmpty(VoicePath))
                {
                    if(File.Exists(VoicePath))
                    {
                        byte[] VoiceDate=File.ReadAllBytes(VoicePath);    //读取语音文件为二进制字节流                                       
                        if (VoiceDate!=null&&VoiceDate.Length>0)
                        {
                            byte[] SendDate = GetReplayDate(VoiceDate.Length);
                            bool isSuccess = Send_RV150ClientRequestTcp(Ip, port, SendDate, VoiceDate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150播放语音异常：" + ex.ToString());
            }
        }


        /// <summary>
        /// 传入语音文件的路径，，返回语音文件的二进制流
        /// </summary>
        /// <param name="VoicePath"></param>
        public static byte[] GetRV150PlayVoide(string VoicePath)
        {
            // Returns an empty array, never null, when the path is empty, the file is missing, or
            // reading it fails.
            byte[] VoiceDate = new byte[0];
            try
            {
                if (!string.IsNullOrEmpty(VoicePath) )
                {
                    if (File.Exists(VoicePath))
                    {
                        VoiceDate = File.ReadAllBytes(VoicePath);    //读取语音文件为二进制字节流                                       
                      
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150播放语音异常：" + ex.ToString());
            }
            return VoiceDate;
        }

        /// <summary>
        /// 创建多个语音的播放
        /// </summary>
        /// <param name="listPath"></param>
        public void RV150PlayVoide(string IP, int port, List<string> listPath)
        {
            // Plays several files as one joined stream; when no file yields any bytes, nothing is
            // sent.
            try
            {
                byte[] VoiceDate = GetAllVoideDate(listPath);        //获取语音文件的路径列表，，，返回字节流数组，索引每一个语音文件
                if (VoiceDate.Length > 0)
                {
                    byte[] SendDate = GetReplayDate(VoiceDate.Length);
                    bool isSuccess = Send_RV150ClientRequestTcp(IP, port, SendDate, VoiceDate.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150播放多个语音文件异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取所有的播放语音，  要求是有序的，，不然播放就不是按照预期播放
        /// </summary>
        /// <returns></returns>
        public static byte[] GetAllVoideDate(List<string> listPath)
        {
            // Joins files in list order in two passes, first adding up the lengths and then
            // copying each file after the previous one. For example, files of 1000 and 1500 bytes
            // give 2500 bytes, with the second file starting at offset 1000.
            byte[] VoiceDate = new byte[0];
            try
            {
                List<byte[]> listByte = new List<byte[]>();
                int totalLen = 0;
                int offset = 0; //保存当前语音文件的下标
                byte[] byteV;
                foreach (string item in listPath)
                {
                    // Missing or empty files are skipped, so the others still play in their order.
                    if (System.IO.File.Exists(item))
                    {
                        byteV = GetRV150PlayVoide(item);
                        if (byteV != null && byteV.Length > 0)
                        {
                            listByte.Add(byteV);
                            totalLen += byteV.Length;
                        }
                    }
                }
                // If an exception stops the copy partway, the array is still returned, with zeros
                // where copying did not reach.
                VoiceDate = new byte[totalLen];
                foreach (byte[] item in listByte)
                {
                    Array.Copy(item, 0, VoiceDate, offset, item.Length);
                    offset += item.Length;
                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150播放语音拼接异常：" + ex.ToString());
            }
            return VoiceDate;
        }

        /// <summary>
        /// 获取播放语音后返回的 的字节流
        /// </summary>
        /// <returns></returns>
        public static byte[] GetReplayDate(int DataLength)
        {
            // If the hex helper throws, the result is a 1024-byte array of zeros instead of the
            // frame.
            byte[] ForCarSouder = new byte[1024];
            try
            {
                //0x1B|0x0D|指令（1位）|请求语音数据包的索引（4）|内容长度（2位） 
                //指令   ： 00（播放语音）  01（请求语音数据包）  02（停止播放）  
                //请求语音数据包的索引为四位字符串，合并一个数据包的长度为1024，所以<=1024，如果最后一次包不满1024字节就不予发送了。
                string byteString = "1B 0D 00";
                // The total audio length goes in as 8 hex digits; for example, 5000 bytes becomes
                // "00001388", giving the text "1B 0D 0000001388".
                byteString += DataLength.ToString("X").PadLeft(8, '0');
                ForCarSouder = Util.StringToByte.strToToHexByte(byteString);
            }
            catch (Exception)
            {
                LogFile.WriteErrorLogMessage("一体屏获取收费金额的语音数据失败！");
            }
            return ForCarSouder;
        }

        /// <summary>
        /// 获取播放语音后返回的 的字节流
        /// </summary>
        /// <returns></returns>
        public byte[] GetDownloadVoiceDate(string index, int DateLength, byte[] VoiceDate)
        {
            // Builds one data packet of 1031 bytes: a 7-byte header and up to 1024 audio bytes. A
            // final packet that is not full is padded with zeros, because the whole buffer is
            // always sent.
            byte[] ForCarSouder = new byte[1031];
            try
            {
                //0x1B|0x0D|指令（1位）|请求语音数据包的索引（4）|内容长度（2位） 
                //指令   ： 00（播放语音）  01（请求语音数据包）  02（停止播放）  
                //请求语音数据包的索引为四位字符串，合并一个数据包的长度为1024，所以<=1024，如果最后一次包不满1024字节就不予发送了
                string byteString = "1B 0D 01";
                // The header text holds the command 01, the four-hex-digit index as received, and
                // the length as 4 hex digits; SendVoiceDate always passes 1024, which gives
                // "0400".
                byteString = byteString + index + DateLength.ToString("X").PadLeft(4, '0');
                byte[] headBuffer = Util.StringToByte.strToToHexByte(byteString);   //先获取头部
                Array.Copy(headBuffer, 0, ForCarSouder, 0, 7);
                int beginIndex = Convert.ToInt32(index, 16);   //获取起始索引
                // Index "0002" maps to offset 2048; with 2500 bytes of audio, 452 bytes remain,
                // and only those are copied.
                int LaengthPacket = VoiceDate.Length - beginIndex * 1024;
                if (LaengthPacket >= 1024)
                    LaengthPacket = 1024;
                // An index past the end of the audio makes the copy length negative, so Array.Copy
                // throws; the empty catch then returns the buffer with only its header filled.
                Array.Copy(VoiceDate, beginIndex * 1024, ForCarSouder, 7, LaengthPacket);
            }
            catch (Exception)
            {
            }
            return ForCarSouder;
        }

        /// <summary>
        /// 发送播放语音数据 循环发送
        /// </summary>
        /// <param name="soc"></param>
        /// <param name="VoiceDate"></param>
        /// <param name="index"></param>
        public bool SendVoiceDate(Socket soc, byte[] VoiceDate, string index)
        {
            //发送语音数据包
            byte[] playDate = new byte[packetSize + 7];
            // Returns true once Send has been called on a connected socket; an empty index or a
            // disconnected socket returns false without sending anything.
            bool isSuccess = false;
            try
            {
                if (!string.IsNullOrEmpty(index))
                {
                    playDate = GetDownloadVoiceDate(index, 1024, VoiceDate);
                    if (soc.Connected)
                    {
                        soc.Send(playDate, playDate.Length, SocketFlags.None);
                        isSuccess = true;
                    }
                    else
                    {
                        LogFile.WriteLogMessage("发送数据包时socket断开：需要重新连接");
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("循环发送播放数据异常：" + ex.ToString());
            }
            return isSuccess;
        }


        /// <summary>
        /// 停止播放语音
        /// </summary>
        public void StopVoice(string Ip, int port)
        {
            // Sends the stop frame on a new connection with no audio, so any packet request that
            // arrives on that connection is answered from an empty buffer.
            try
            {
                byte[] VoiceDate = new byte[0];
                bool isSuccess = Send_RV150ClientRequestTcp(Ip, port, GetStopVoiceDate(), VoiceDate);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150停止播放语音异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取停止播放语音数据包 后返回的 的字节流
        /// </summary>
        /// <returns></returns>
        public static byte[] GetStopVoiceDate()
        {
            // The stop frame is just the three bytes 1B 0D 02, with no index or length field.
            byte[] ForCarSouder = new byte[1024];
            try
            {
                //0x1B|0x0D|指令（1位）
                //指令   ： 00（播放语音）  01（请求语音数据包）  02（停止播放）  03（暂停播放）  04（继续播放）
                //请求语音数据包的索引为四位字符串，合并一个数据包的长度为1024，所以<=1024，如果最后一次包不满1024字节就不予发送了
                string byteString = "1B 0D 02";
                ForCarSouder = Util.StringToByte.strToToHexByte(byteString);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150停止播放语音异常：" + ex.ToString());
            }
            return ForCarSouder;
        }

        /// <summary>
        /// 暂停播放语音
        /// </summary>
        public void OnPlayVoice(string Ip, int port)
        {
            // Despite the method name, this sends command 03, which the comments in these frames
            // list as pause; the new connection carries no audio.
            try
            {
                byte[] VoiceDate = new byte[0];
                bool isSuccess = Send_RV150ClientRequestTcp(Ip, port, GetOnVoiceDate(), VoiceDate);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("暂停播放语音异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取暂停播放语音数据包 后返回的 的字节流
        /// </summary>
        /// <returns></returns>
        public static byte[] GetOnVoiceDate()
        {
            // Builds the 1B 0D 03 frame; if the helper throws, a zeroed 1024-byte array is
            // returned.
            byte[] ForCarSouder = new byte[1024];
            try
            {
                //0x1B|0x0D|指令（1位）
                //指令   ： 00（播放语音）  01（请求语音数据包）  02（停止播放）  03（暂停播放）  04（继续播放）
                //请求语音数据包的索引为四位字符串，合并一个数据包的长度为1024，所以<=1024，如果最后一次包不满1024字节就不予发送了
                string byteString = "1B 0D 03";
                ForCarSouder = Util.StringToByte.strToToHexByte(byteString);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150停止播放语音异常：" + ex.ToString());
            }
            return ForCarSouder;
        }

        /// <summary>
        /// 继续播放语音
        /// </summary>
        public void ContinueVoice(string Ip, int port, List<string> listPath)
        {
            // The continue frame goes out with the joined audio, because the device may ask for
            // packets afterwards; when no file yields any bytes, nothing is sent.
            try
            {
                byte[] VoiceDate = GetAllVoideDate(listPath);        //获取语音文件的路径列表，，，返回字节流数组，索引每一个语音文件

                if (VoiceDate.Length > 0)
                    Send_RV150ClientRequestTcp(Ip, port, GetContinueVoiceDate(), VoiceDate);      //继续播放命令要带上语音
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150停止播放语音异常：" + ex.ToString());
            }
        }


        /// <summary>
        /// 继续播放语音
        /// </summary>
        public static byte[] GetContinueVoiceDate()
        {
            // Builds the 1B 0D 04 frame that the receive loop's case 4 answers to.
            byte[] ForCarSouder = new byte[1024];
            try
            {
                //0x1B|0x0D|指令（1位）
                //指令   ： 00（播放语音）  01（请求语音数据包）  02（停止播放）  03（暂停播放）  04（继续播放）
                //请求语音数据包的索引为四位字符串，合并一个数据包的长度为1024，所以<=1024，如果最后一次包不满1024字节就不予发送了
                string byteString = "1B 0D 04";
                ForCarSouder = Util.StringToByte.strToToHexByte(byteString);
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("RV150停止播放语音命令拼接异常：" + ex.ToString());
            }
            return ForCarSouder;
        }


        /// <summary>
        /// 获取播放语音文件的路径
        /// </summary>
        /// <param name="VoideName"></param>
        /// <returns></returns>
        public static string GetPlayVoidPath(string VoideName)
        {
            // The file name is added under the RV150VideoFile folder of the program's startup
            // directory; an empty startup path is returned as it is.
            string result = Application.StartupPath;
            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result = result + @"\RV150VideoFile\" + VoideName;

                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("获取播放语音文件的路径异常;" + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// 获取播放语音文件的路径
        /// </summary>
        /// <param name="VoideName"></param>
        /// <returns></returns>
        public static List<string> GetPlayVoidPathList(string VoideName, string VoideNameFTwo = "", string VoideNameFThree = "", decimal ChargeAmount = 0,
            string VoideNameOne = "", string VoideNameTwo = "", string VoideNameThree = "", string VoideNameFour = "", decimal ValidityDaty = 0, string VoideNameFive = "")
        {
            // The order of the list is the playback order: the three lead names, then the spoken
            // charge with 元, then four more names, then the validity with 天, then the last name.
            // Empty names and zero amounts are left out.
            List<string> listResult = new List<string>();
            string startPath = Application.StartupPath + @"\RV150VideoFile\";
            try
            {
                if (!string.IsNullOrEmpty(VoideName))
                {
                    listResult.Add(startPath + VoideName);

                }
                if (!string.IsNullOrEmpty(VoideNameFTwo))
                {
                    listResult.Add(startPath + VoideNameFTwo);
                }
                if (!string.IsNullOrEmpty(VoideNameFThree))
                {
                    listResult.Add(startPath + VoideNameFThree);
                }
                if (ChargeAmount != 0)
                {
                    List<string> tempList = ReadRMBAmount(ChargeAmount, "元");
                    listResult.AddRange(tempList);
                }

                if (!string.IsNullOrEmpty(VoideNameOne))
                {
                    listResult.Add(startPath + VoideNameOne);

                }
                if (!string.IsNullOrEmpty(VoideNameTwo))
                {
                    listResult.Add(startPath + VoideNameTwo);
                }
                if (!string.IsNullOrEmpty(VoideNameThree))
                {
                    listResult.Add(startPath + VoideNameThree);
                }
                if (!string.IsNullOrEmpty(VoideNameFour))
                {
                    listResult.Add(startPath + VoideNameFour);
                }
                if (ValidityDaty != 0)
                {
                    List<string> tempList = ReadRMBAmount(ValidityDaty, "天");
                    listResult.AddRange(tempList);
                }
                if (!string.IsNullOrEmpty(VoideNameFive))
                {
                    listResult.Add(startPath + VoideNameFive);
                }

            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("获取播放语音文件的路径列表异常：" + ex.ToString());
            }

            return listResult;
        }


        /// <summary>
        /// 获取播放语音文件的路径
        /// </summary>
        /// <param name="moneyAmount"></param>
        /// <returns></returns>
        public static List<string> ReadRMBAmount(decimal moneyAmount, string MoneyAndDay)
        {
            // Turns an amount into numeral text and then gives one file path for each character,
            // in reading order; an empty conversion is replaced by "零元".
            List<string> result = new List<string>();
            try
            {
                string tempPath = "";

                String sAmount = getRMB(moneyAmount);
                if (sAmount == string.Empty)
                    sAmount = "零元";
                for (int x = 0; x < sAmount.Length; x++)
                {
                    tempPath = checkandplaySound(sAmount[x], MoneyAndDay);
                    if (!string.IsNullOrEmpty(tempPath))
                        result.Add(tempPath);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("获取多个播放语音文件的路径异常：" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 单价收费，，，精确到2位小数点，，后续不管
        /// </summary>
        /// <param name="moneyAmount"></param>
        /// <returns></returns>
        public static string getRMB(decimal moneyAmount)
        {
            // The amount is formatted with a custom pattern in which letters mark unit positions,
            // runs of zeros are collapsed by the regex, and each resulting character is replaced
            // by the entry in the lookup string at its code offset from '-'.
            string pattern = moneyAmount.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");
            //把连续的零缩简化或消除
            string isZero = Regex.Replace(pattern, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            //替换为大写
            string rmb = Regex.Replace(isZero, ".", m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬億兆京垓秭穰"[m.Value[0] - '-'].ToString());
            return rmb;
        }


        /// <summary>
        /// 要读入的金额汉字
        /// </summary>
        /// <param name="soundflag"></param>
        /// <param name="MoneyAndDay">天或者元</param>
        /// <returns></returns>
        public static string checkandplaySound(char soundflag, string MoneyAndDay)
        {
            // Matches one numeral or unit character to a fixed file name in the RV150VideoFile
            // folder. The 元 character picks its file from MoneyAndDay, so the same text can be
            // read as money or as days. A character with no case, or 元 with another MoneyAndDay,
            // returns the bare startup directory.
            string result = Application.StartupPath;
            string filename = string.Empty;
            switch (soundflag)
            {
                case '壹':
                    filename = "1.mp3";

                    break;
                case '贰':
                    filename = "2.mp3";

                    break;
                case '叁':
                    filename = "3.mp3";

                    break;
                case '肆':
                    filename = "4.mp3";

                    break;
                case '伍':
                    filename = "5.mp3";

                    break;
                case '陆':
                    filename = "6.mp3";

                    break;
                case '柒':
                    filename = "7.mp3";

                    break;
                case '捌':
                    filename = "8.mp3";

                    break;
                case '玖':
                    filename = "9.mp3";

                    break;
                case '拾':
                    filename = "13.mp3";

                    break;
                case '佰':
                    filename = "12.mp3";

                    break;
                case '仟':
                    filename = "11.mp3";

                    break;
                case '萬':
                    filename = "10.mp3";

                    break;

                case '億':
                    filename = "亿.mp3";

                    break;
                case '元':
                    if(MoneyAndDay=="元")
                        filename = "14.mp3";                               //元
                    else if (MoneyAndDay == "天")
                        filename = "21.mp3";  
                    break;
                case '角':
                    filename = "15.mp3";

                    break;
                case '分':
                    filename = "16.mp3";

                    break;
                case '整':
                    filename = "整.mp3";

                    break;
                case '零':
                    filename = "0.mp3";

                    break;
            }

            if (!string.IsNullOrEmpty(filename))
                result = result + @"\RV150VideoFile\" + filename;



            return result;
        }
    }


    /// <summary>
    /// Pairs one connection with the audio it serves, and is passed to a single receive thread as
    /// its start argument.
    /// </summary>
    public class RV150SocketInfo
    {
        /// <summary>
        /// 声明客户端socket
        /// </summary>
        Socket _clientSocket;
        /// <summary>
        /// 语音数据
        /// </summary>
        byte[] _VoiceBuffer;

        /// <summary>
        /// 声明客户端socket
        /// </summary>
        public Socket clientSocket
        {
            get { return _clientSocket; }
            set { _clientSocket = value; }
        }
        /// <summary>
        /// 语音数据
        /// </summary>
        public byte[] VoiceBuffer
        {
            get { return _VoiceBuffer; }
            set { _VoiceBuffer = value; }
        }
    }

    /// <summary>
    /// Holds each device's entry in the static ClientSockets map: its current socket and the flag
    /// that keeps its receive loop running.
    /// </summary>
    public class RV150ClientSocketInfo
    {
        /// <summary>
        /// 声明客户端socket
        /// </summary>
        Socket _clientSocket;
        /// <summary>
        /// 声明接收缓冲区
        /// </summary>
        byte[] _receiveBuffer;

        /// <summary>
        /// The receive loop starts by setting this to true; the sending code, the stop or pause
        /// replies, and the end of the audio set it back to false.
        /// </summary>
        public bool WhileParamer = true;
        /// <summary>
        /// 声明客户端socket
        /// </summary>
        public Socket clientSocket
        {
            get { return _clientSocket; }
            set { _clientSocket = value; }
        }
        /// <summary>
        /// 声明接收缓冲区
        /// </summary>
        public byte[] receiveBuffer
        {
            get { return _receiveBuffer; }
            set { _receiveBuffer = value; }
        }
    }
}
