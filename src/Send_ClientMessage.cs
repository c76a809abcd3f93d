/*
 * Sends one message to the monitoring client per call. Each public method builds the text and
 * frames it with Send_ServiceMessage.Get_RequestMessage, using an Order value as the command
 * number. It then opens a new TCP connection to ConfigInfo.MonitorClientIP and MonitorClientPort
 * to send the frame.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using RALNONO_Parking.Commons;
using Util;

namespace ObviTix
{
    /// <summary>
    /// 向监控客户端推送消息（心跳报警、手机缴费），报文同服务端推送：命令号 + 3 位长度 + 内容 + &lt;Data_EOF&gt;
    /// </summary>
    public class Send_ClientMessage
    {
        /// <summary>
        /// 发送自助缴费机心跳报警信息
        /// </summary>
        public void Send_Client_Heartbeat()
        {
            Send_Client_HeartbeatThread(ProcessRequests_UdpService.heartbeatMessage);
        }

        /// <summary>
        /// 发送收费机心跳报警信息（线程入口，参数为报警内容）
        /// </summary>
        /// <param name="heartbeatMessage"></param>
        public void Send_Client_HeartbeatThread(object heartbeatMessage)
        {
            // A null argument throws here, before the try, and the byte command is sent as its
            // decimal digits.
            Send_ClientRequest((byte)Order.SendHeartbeatMessage, heartbeatMessage.ToString());
        }

        /// <summary>
        /// 发送手机缴费信息：车牌&amp;入场时间&amp;缴费时间
        /// </summary>
        public void Send_Client_MobileChargeInfo(string CarCode, DateTime InTime, DateTime PayTime)
        {
            // Fields are joined with &, and times use a 24-hour format with seconds.
            string message = CarCode + "&" + InTime.ToString("yyyy-MM-dd HH:mm:ss") + "&" + PayTime.ToString("yyyy-MM-dd HH:mm:ss");
            Send_ClientRequest((byte)Order.ProcessChargeInfoSuccess, message);
        }

        /// <summary>
        /// 连接监控客户端，发送一帧后关闭
        /// </summary>
        private void Send_ClientRequest(byte RequestType, string Message)
        {
            List<byte> list = new Send_ServiceMessage().Get_RequestMessage(RequestType.ToString(), Message);
            // Connect and send failures are only logged, so callers never learn that sending
            // failed. Framing errors happen outside the try and propagate.
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(ConfigInfo.MonitorClientIP, ConfigInfo.MonitorClientPort);
                    socket.Send(list.ToArray());
                    socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("向监控客户端发送消息失败，" + ex.ToString());
            }
        }
    }
}
