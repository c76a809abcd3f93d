/*
 * Runs the TCP server for handheld terminals: one blocking accept loop hands each connection to a
 * thread-pool worker. The worker keeps a per-connection byte buffer and a login flag, decodes
 * framed requests, and dispatches on a one-byte function code. Work is passed to
 * `ProcessRequests_MobileService` or `Process_QueryCarCode`, and replies are sent through
 * `Send_MobileResult`. Every frame, in either direction, is a 2-byte length, the payload, and a
 * 2-byte complemented CRC16 over the payload.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Util;
using System.Threading;
using RALNONO_Parking.Commons;

namespace ObviTix
{
    public class Receive_MoblieClientMessage
    {

        /// <summary>
        /// One processor instance is shared by all connection workers on the pool.
        /// </summary>
        ProcessRequests_MobileService process_mobile = new ProcessRequests_MobileService();

        #region 接收手持机请求
        public void Listen_MobileClient()
        {

            string localHost = Host.GetHostIP();
            IPAddress ip = IPAddress.Parse(localHost);
            // Binds to all IPv4 interfaces on the configured port; the host address is only used
            // in log messages.
            IPEndPoint iep = new IPEndPoint(IPAddress.Any, Host.Get_MobileService_Port());

            string strLog = string.Format("ACS服务监听手持机ip：{0},端口:{1}", localHost, Host.Get_MobileService_Port().ToString());
            LogFile.WriteLogMessage(strLog);
            Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                listenSocket.Bind(iep);

                while (true)
                {
                    try
                    {
                        // `Listen` is called again on each pass before `Accept`, with a backlog of
                        // 100.
                        listenSocket.Listen(100);
                        Socket acceptSoc = listenSocket.Accept();
                        WaitCallback wc = new WaitCallback(this.DealInquire_MobileClient);
                        // Each accepted socket goes to the pool, so a slow terminal does not block
                        // new connections; socket errors on accept are logged and the loop
                        // continues.
                        ThreadPool.QueueUserWorkItem(wc, acceptSoc);
                    }
                    catch (SocketException ex)
                    {
                        LogFile.WriteErrorLogMessage(DateTime.Now.ToString() + "接收手持机连接失败," + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "侦听手持机请求失败,通信服务IP：" + localHost + " | " + ex.ToString();
                LogFile.WriteErrorLogMessage(DateTime.Now.ToString() + msg);              
            }
        }
        #region 处理手持机请求
        private void DealInquire_MobileClient(Object acceptedSocket)
        {
            Socket client = (Socket)acceptedSocket;
            Byte[] buf = new Byte[65536];
            List<Byte> receivedBytes = new List<byte>();
            // Login state lives per connection: it starts false and only a function "01" request
            // changes it.
            int LogOnMobileNo = 0;
            bool IsLogOn = false;
            try
            {
                while (true)
                {
                    if (client == null || !client.Connected)
                    {
                        break;
                    }
                    // A zero-byte receive means the peer closed the connection, which ends the
                    // loop.
                    int len = client.Receive(buf);
                    if (len == 0)
                    {
                        break;
                    }
                    for (int i = 0; i < len; i++)
                    {
                        receivedBytes.Add(buf[i]);
                    }
                    // The whole buffer is re-encoded as hex on each receive, so a frame split
                    // across several reads is parsed once all its bytes have arrived.
                    string resutl = StringToByte.byteToHexStr(receivedBytes.ToArray(), receivedBytes.Count);
                    IPEndPoint clientipe = (IPEndPoint)client.RemoteEndPoint;
                    string remoteIp = clientipe.Address.ToString();
                    string Port = clientipe.Port.ToString();
                    string strlog = string.Format("消息请求来自手持机客户端ip:{0}，内容:{1}", remoteIp, resutl);
                    LogFile.WriteLogMessage(strlog);

                    // Fewer than 3 bytes ends the worker, and the `finally` block closes the
                    // socket.
                    if (resutl.Length < 6)
                        return;
                    // The first 2 bytes give the payload length in bytes, e.g. "0005" means 10 hex
                    // characters must follow before the frame is processed.
                    int datalength = Convert.ToInt32(resutl.Substring(0, 4), 16);
                    // An incomplete frame keeps the buffered bytes and waits for more data.
                    if (resutl.Length < 4 + datalength * 2)
                        continue;

                    // Only the payload is taken; the trailing CRC from the terminal is not
                    // checked.
                    string strFunctionRet = resutl.Substring(4, datalength * 2);
                    string strFunction = strFunctionRet.Substring(0, 2).PadLeft(2, '0');
                    switch (strFunction)
                    {
                        case "01":
                            // The assignment updates the login flag on every attempt, so a failed
                            // re-login clears an earlier success.
                            if (IsLogOn = process_mobile.User_Login(strFunctionRet, out LogOnMobileNo))
                            {
                                strFunctionRet = "0101";
                            }
                            else
                            {
                                strFunctionRet = "0100";
                            }
                            // The "0002" length fits the 2-byte reply: function code plus a 01
                            // (success) or 00 (failure) status byte.
                            Send_MobileResult(client, "0002", strFunctionRet);
                            break;
                        case "02":
                            string strResult = process_mobile.Query_ChargeRule();
                            LogFile.WriteLogMessage("返回手持机值：" + strResult);
                            if (strResult != string.Empty)
                            {
                                // The rule reply already has its length and CRC, so it is sent
                                // as-is without `Send_MobileResult`.
                                byte[] replyBytes = StringToByte.strToToHexByte(strResult);
                                client.Send(replyBytes);
                            }
                            else
                            {
                                strFunctionRet = "0200";
                                Send_MobileResult(client, "0002", strFunctionRet);
                            }
                            break;
                        case "03":
                            // Saving needs a logged-in connection; without one the reply is "0300"
                            // and nothing is saved.
                            strFunctionRet = IsLogOn && process_mobile.Save_ChargeMoney(strFunctionRet, LogOnMobileNo) ? "0301" : "0300";
                            Send_MobileResult(client, "0002", strFunctionRet);
                            break;
                        case "07":
                            // The time payload is 7 bytes, which matches the "0007" length.
                            strFunctionRet = Get_DateTimeFormart(System.DateTime.Now);
                            Send_MobileResult(client, "0007", strFunctionRet);

                            break;
                        case "08":
                            // The second byte picks the prompt: 00 main text, 01 charge text; any
                            // other value sends no reply.
                            string strtype = strFunctionRet.Substring(2, 2).PadLeft(2, '0');
                            if (strtype == "00")
                            {
                                strFunctionRet = process_mobile.Get_MobileInfo(0);
                            }
                            else if (strtype == "01")
                            {
                                strFunctionRet = process_mobile.Get_MobileInfo(1);
                            }
                            else
                            {
                                strFunctionRet = string.Empty;
                            }
                            if (strFunctionRet != string.Empty)
                            {
                                // The reply length is the prompt's byte count in 4 hex digits.
                                string strDataLength = (strFunctionRet.Length / 2).ToString("x").PadLeft(4, '0');
                                Send_MobileResult(client, strDataLength, strFunctionRet);
                            }
                            break;
                        case "09":
                            // Plate and charge queries need a login; an empty result, including
                            // when logged out, sends no reply.
                            strFunctionRet = IsLogOn ? Process_QueryCarCode.Get_CarCodeInfo(strFunctionRet.Substring(2, 10), 0) : string.Empty;
                            if (strFunctionRet != string.Empty)
                            {
                                string strDataLength = (strFunctionRet.Length / 2).ToString("x").PadLeft(4, '0');
                                Send_MobileResult(client, strDataLength, strFunctionRet);
                            }
                            break;
                        case "10":
                            strFunctionRet = IsLogOn ? Process_QueryCarCode.Query_BarcodeChargeInfo(strFunctionRet, "1") : string.Empty;
                            if (strFunctionRet != string.Empty)
                            {
                                string strDataLength = (strFunctionRet.Length / 2).ToString("x").PadLeft(4, '0');
                                Send_MobileResult(client, strDataLength, strFunctionRet);
                            }
                            break;
                        case "11":
                            strFunctionRet = IsLogOn ? Process_QueryCarCode.Query_CarCodeChargeInfo(strFunctionRet, "1") : string.Empty;
                            if (strFunctionRet != string.Empty)
                            {
                                string strDataLength = (strFunctionRet.Length / 2).ToString("x").PadLeft(4, '0');
                                Send_MobileResult(client, strDataLength, strFunctionRet);
                            }
                            break;

                    }

                    // The buffer is cleared after each handled frame, so any bytes that followed
                    // the frame in the same read are discarded with it.
                    receivedBytes = new List<byte>();
                }
            }
            catch (Exception ex)
            {
                string strex = "监听手持机请求失败," + ex.ToString();
                LogFile.WriteErrorLogMessage(strex);
            }
            finally
            {
                // The socket is always closed here, whether the loop ended by disconnect, short
                // data or an exception.
                client.Close();
            }

        }


        #endregion
        #region 返回手持结果
        private void Send_MobileResult(Socket soc, string length, string data)
        {
            // The CRC covers the payload only, not the length prefix, and is complemented so that
            // only its last 4 hex digits are sent.
            byte[] dataBytes = StringToByte.strToToHexByte(data);
            string strCRCData = StringToByte.GetCRC16(dataBytes, dataBytes.Length).ToString("x").PadLeft(4, '0');
            int iCRCData = Convert.ToInt32(strCRCData, 16);
            iCRCData = ~iCRCData;
            string strCrc = iCRCData.ToString("x");
            string iCRCDataC = strCrc.Substring(strCrc.Length - 4, 4).ToUpper();
            // The length is supplied by the caller and not checked against the payload size.
            string strResult = length + data + iCRCDataC;
            byte[] sendBytes = StringToByte.strToToHexByte(strResult);
            soc.Send(sendBytes);
            LogFile.WriteLogMessage("返回手持机值：" + strResult);

        }
        #endregion
        #endregion

        #region 获得系统当前时间(共７字节   年2byte 月　日　时　分　秒　　各１byte  两位数　　）
        public static string Get_DateTimeFormart(System.DateTime dt)
        {
            string ret = string.Empty;
            // Each part is hex: year in 4 digits, the rest in 2, e.g. 13:05:09 gives "0d0509" for
            // the final three bytes.
            string year = dt.Year.ToString("x").PadLeft(4, '0');

            string month = dt.Month.ToString("x").PadLeft(2, '0');

            string day = dt.Day.ToString("x").PadLeft(2, '0');

            string hour = dt.Hour.ToString("x").PadLeft(2, '0');

            string Minute = dt.Minute.ToString("x").PadLeft(2, '0');

            string Second = dt.Second.ToString("x").PadLeft(2, '0');

            ret = year + month + day + hour + Minute + Second;
            return ret;
        }
        #endregion
    }
}
