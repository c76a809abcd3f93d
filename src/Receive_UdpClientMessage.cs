/*
 * Runs a blocking UDP server loop that reads each datagram and turns it into hex text. It picks a
 * request type out of fixed positions and hands the request to ProcessRequests_UdpService or
 * Process_QueryCarCode. Each handler returns reply text in hex; the loop then builds a header for
 * that type, and Send_UdpServerResult appends a checksum and sends the frame back to the sender.
 * Heartbeats also start a client heartbeat on the thread pool when their payload changes, and the
 * static lastHeartbeatData tracks that payload. ListenRequest_Upd loops without end, so it holds
 * its calling thread for as long as the socket keeps receiving.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Util;
using RALNONO_Parking.Commons;
using System.Threading;

namespace ObviTix
{
    /// <summary>
    ///  Udp协议接收客户端消息，查询车牌费用、卡号等
    /// </summary>
    public class Receive_UdpClientMessage
    {
        /// <summary>
        /// One processor instance serves every request this listener handles.
        /// </summary>
        private ProcessRequests_UdpService processRequest_udp=new ProcessRequests_UdpService(); 

        /// <summary>
        /// 监听
        /// </summary>
        public void ListenRequest_Upd()
        {
            byte[] RecData = new byte[1024];
            
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, Host.Get_ServicePort_Udp());
            Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress lets the bind succeed even when another socket already holds the same
            // port.
            serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            serverSocket.Bind(endPoint);

            string strLog = string.Format("udp服务器名称{0},端口{1}", Dns.GetHostName(), Host.Get_ServicePort_Udp());
            LogFile.WriteLogMessage(strLog);

            //等待客户机连接
            LogFile.WriteLogMessage("udp服务等待连接...");
            // ReceiveFrom overwrites Remote with each sender's address, and every reply goes to
            // whatever Remote holds at that moment.
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
            EndPoint Remote = ipep;
            bool requestHandled = false;
            try
            {
                while (true)
                {
                    RecData = new byte[1024];
                    int recv = 0;
                    try
                    {
                         // Only the first recv bytes of the 1024-byte buffer are turned into hex
                         // text below.
                         recv = serverSocket.ReceiveFrom(RecData, ref Remote);
                    }
                    catch 
                    {
                        // A receive error skips that datagram and keeps listening instead of
                        // ending the loop.
                        continue;
                    }
                    string RecievedData = StringToByte.byteToHexStr(RecData, recv);
                    string Recieved_Msg = string.Format("消息请求来自客户端ip:{0}，内容:{1}", Remote.ToString(), RecievedData);
                    LogFile.WriteLogMessage(Recieved_Msg);

                    // Text shorter than two characters has no field to read, so it is dropped
                    // without a reply.
                    if (RecievedData.Length < 2) continue;
                    //服务器接收发送报文
                    try
                    {
                        // Fields are taken by position from the hex text: TimeNo and FragmentId
                        // are echoed in most reply headers, and the type normally sits at position
                        // 5.
                        string TimeNo = StringToByte.Get_NewTetx(RecievedData, 1, 1);
                        string FragmentId = StringToByte.Get_NewTetx(RecievedData, 2, 2);
                        string strType = StringToByte.Get_NewTetx(RecievedData, 5, 1);
                        string headLength = string.Empty;
                        string strResult = string.Empty;
                        string strResultIssuc = string.Empty;
                        bool issucess = false;

                        // When FragmentId parsed as hex is anything but 0, the type is read from
                        // position 3 instead.
                        if (Convert.ToInt32(FragmentId, 16) != 0)
                        {
                            strType = StringToByte.Get_NewTetx(RecievedData, 3, 1);
                        }
                            
                        switch (strType)
                        {
                            case "01":
                                //查询停车费用
                                strResult = processRequest_udp.Get_ParkingCharge(RecievedData);
                                // A reply longer than six characters gets length byte 0x17 in its
                                // header, otherwise 0x07; either is written as two lowercase hex
                                // digits after TimeNo and FragmentId.
                                if (strResult.Length > 6)
                                {
                                    //存在报文
                                    headLength = TimeNo + FragmentId + (0x17).ToString("x").PadLeft(2, '0');
                                }
                                else
                                {
                                    headLength = TimeNo + FragmentId + (0x07).ToString("x").PadLeft(2, '0');
                                }
                                break;
                            case "02":
                                //下载充值记录反馈
                                issucess = processRequest_udp.Save_ChargeRecord(TimeNo, RecievedData);
                                // The reply is a fixed status code, "0200" when saving succeeded
                                // and "0201" when it failed, under a header whose length byte is
                                // 0x06.
                                headLength = TimeNo + FragmentId + (0x06).ToString("x").PadLeft(2, '0');
                                if (issucess)
                                {
                                    strResult = "0200";
                                }
                                else
                                {
                                    strResult = "0201";
                                }
                                break;
                            case "03":
                                //下载事件反馈
                                issucess = processRequest_udp.Process_UpLoadEvent(RecievedData, TimeNo);
                                headLength = TimeNo + FragmentId + (0x06).ToString("x").PadLeft(2, '0');
                                if (issucess)
                                {
                                    strResult = "0300";
                                }
                                else
                                {
                                    strResult = "0301";
                                }
                                break;
                            case "04":
                                //心跳+同步
                                strResult = processRequest_udp.Process_HeartbeatSynchronous(TimeNo, RecievedData);
                                // (0x0D).ToString("x") gives "d", which PadLeft turns into "0d".
                                headLength = TimeNo + FragmentId + (0x0D).ToString("x").PadLeft(2, '0');

                                strResultIssuc = StringToByte.Get_NewTetx(RecievedData, 6, 8);
                                // Only a heartbeat whose field at position 6 differs from the last
                                // one seen triggers Send_Client_Heartbeat. That call runs on the
                                // thread pool so the reply below is not held up. The first
                                // heartbeat with a non-empty field always differs from the initial
                                // empty string.
                                if (lastHeartbeatData!=strResultIssuc)
                                {
                                    lastHeartbeatData = strResultIssuc;
                                    ThreadPool.QueueUserWorkItem((b) =>
                                    {
                                        Send_ClientMessage mes = new Send_ClientMessage();
                                        mes.Send_Client_Heartbeat();
                                    });
                                }
                                break;
                            // Type 05 has no handler, so strResult stays empty and no reply is
                            // sent.
                            case "05":
                                //同步
                                break;
                            case "06":
                                //根据车牌号码查询信息
                                string carcode_fragment = StringToByte.Get_NewTetx(RecievedData, 4, 5);
                                strResult = Process_QueryCarCode.Get_CarCodeInfo(carcode_fragment, 1);//全天
                                if (strResult != string.Empty)
                                {
                                    // This header is only the reply's byte count as four hex
                                    // digits, without TimeNo or FragmentId: a 6-character reply
                                    // counts 3 bytes and gives "0003".
                                    int i=strResult.Length / 2;
                                    headLength = i.ToString("x").PadLeft(4, '0');
                                }
                                break;
                            case "08":
                                //根据卡号查询
                                string tmCarCode;
                                string tmSearchType;
                                // Everything from character index 4 to the end is taken as the
                                // card number, and the search type is fixed at "0".
                                tmCarCode = RecievedData.Substring(4, RecievedData.Length - 4);
                                tmSearchType = "0";
                                strResult = Process_QueryCarCode.Query_CarCodeChargeInfo(tmCarCode,tmSearchType);
                                if (tmCarCode != string.Empty)
                                {
                                    int i=strResult.Length/2;
                                    headLength = i.ToString("x").PadLeft(4, '0');
                                }
                                break;
                        }

                        // Unknown types and type 05 leave strResult empty and get no reply.
                        if (strResult != string.Empty)
                        {
                            //向客户端发回答复
                            Send_UdpServerResult(serverSocket, Remote, headLength, strResult);
                        }
                        // Set after the first request handled without an exception and never
                        // reset.
                        requestHandled = true;
                    }
                    catch (Exception ex)
                    {
                        LogFile.WriteErrorLogMessage("udp监听服务返回数据处理失败，" + ex.ToString());

                        // requestHandled is set after the first request handled without error; from then on
                        // no one-byte zero reply is sent on failure.
                        if (requestHandled == false)
                        {
                            byte[] bit = new byte[1];
                            bit[0] = 0;
                            if (serverSocket.Connected)
                            { 
                                serverSocket.SendTo(bit, bit.Length, SocketFlags.None, Remote);
                            }
                        }
                    }
                    }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions outside the inner handler, such as from hex
                // conversion or logging; the method then returns and listening ends.
                LogFile.WriteErrorLogMessage("udp监听服务接收数据失败，" + ex.ToString());

                if (requestHandled == false)
                {
                    byte[] bit = new byte[1];
                    bit[0] = 0;
                    serverSocket.SendTo(bit, bit.Length, SocketFlags.None, Remote);
                }
            }
        }
        /// <summary>
        /// Static, so all listener instances share it and it keeps its value between calls.
        /// </summary>
        public static string lastHeartbeatData = string.Empty;

        /// <summary>
        /// Builds the frame as head, then data, then checksum, all as hex strings, and sends it to
        /// Remote as bytes.
        /// </summary>
        private void Send_UdpServerResult(Socket soc,EndPoint Remote,string head,string data)
        {
            byte[] RecData = StringToByte.strToToHexByte(data);
            //crc效验
            string crc = StringToByte.GetCRC16(RecData, RecData.Length).ToString("x").PadLeft(4, '0');
            int crcValue = Convert.ToInt32(crc, 16);//16进制转化成10进制数
            // Inverting the int sets its upper bits as well: 0x1234 becomes 0xFFFFEDCB, and for
            // any non-negative CRC the result is negative and prints as eight hex digits. Taking
            // the last four, "EDCB", therefore yields the one's complement of the 16-bit CRC.
            crcValue = ~crcValue;//取反
            string value = crcValue.ToString("x");
            string retValue = value.Substring(value.Length - 4, 4).ToUpper();
            string returnvalue = head + data + retValue;//Total Message
            LogFile.WriteLogMessage("udp服务返回值：" + returnvalue);
            byte[] sendData = StringToByte.strToToHexByte(returnvalue);
            soc.SendTo(sendData, sendData.Length, SocketFlags.None, Remote);
        }

    }
}
