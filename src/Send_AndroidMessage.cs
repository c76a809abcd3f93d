/*
 * Builds byte messages for an Android fee display at a parking exit and sends them over TCP,
 * logging each send and each reply. Get_SendMessage lays out a fixed 1031-byte record of command,
 * plate, times, amount and discount text, followed by an optional entry photo. Get_MoreSendInfo
 * builds a separate photo record with a 25-byte header. SendMessage connects either to a
 * configured display address or to a local port that Send_AndroidServer first forwards to the
 * device with adb. It then sends the bytes and hands the socket to ReceiveData on a background
 * thread, which raises TransferFinished when a reply starts with 0x01.
 */
using RALNONO_Parking.Commons;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Util;
using System.IO;

namespace ObviTix
{
    public class Send_AndroidMessage
    {
        #region 委托事件
        public delegate void TransferFinishedHandler(int CarID);
        /// <summary>
        /// Raised by ReceiveData with the number parsed from a display reply whose first byte is
        /// 0x01, so subscribers run on that background receiving thread.
        /// </summary>
        public static event TransferFinishedHandler TransferFinished;

        #endregion
      

        /// <summary>
        /// 发送屏幕数据
        /// </summary>
        /// <param name="sendByte"></param>
        public static void Send_AndroidServer(byte[] sendByte)
        {
           
            // The adb forward command maps local port 8001 to port 8090 on the attached device,
            // which is the local endpoint SendMessage falls back to when no display IP is
            // configured; it is written before SendMessage is called so the forward is requested
            // first.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.ErrorDialog = false;
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            p.Start();
            
            p.StandardInput.WriteLine("adb forward tcp:8001 tcp:8090");
            
            SendMessage(sendByte);
            // Closing standard input ends the cmd session so that WaitForExit can return.
            p.StandardInput.Close();
            p.WaitForExit();
            p.Close();
        }

        /// <summary>
        /// 创建发送到Android收费屏的内容
        /// </summary>
        /// <param name="Command">命令</param>
        /// <param name="CarCode">车牌号</param>
        /// <param name="InTime">入场时间</param>
        /// <param name="CurrentTime">出场时间</param>
        /// <param name="ReceivableAmount">应收金额</param>
        /// <param name="ImagePath">入场图片文件</param>
        /// <param name="RuleDesc">优惠信息</param>
        public static byte[] Get_SendMessage(int Command, string CarCode, DateTime InTime, DateTime CurrentTime, decimal ReceivableAmount, string ImagePath, string RuleDesc)
        {
            byte[] messageBytes = null;
            try
            {
                // The fixed part is 1031 bytes; a photo that can be read and is not empty is
                // appended after it, so a 5000-byte photo gives a total of 6031.
                int Length = 1031;//总长度
                byte[] InImage = new byte[0];
                if (File.Exists(ImagePath))
                {
                    InImage = FileClass.Read_File(ImagePath);
                    if (InImage != null && InImage.Length > 0)//图片存在
                    {
                        Length = InImage.Length + 1031;
                    }
                }

                messageBytes = new byte[Length];

                //长度1-4字节 总长度1031
                string Len = Length.ToString().PadLeft(8, '0');
                // The length goes through strToToHexByte as 8 decimal digits and fills bytes 0 to
                // 3, ahead of the command at index 4; for example, 6031 becomes "00006031".
                byte[] LenByte = StringToByte.strToToHexByte(Len);
                Array.Copy(LenByte, messageBytes, LenByte.Length);

                //1字节（0x03车辆出场）
                messageBytes[4] = (byte)Command;

                //车牌号码10个字节
                byte[] CC = Encoding.Default.GetBytes(CarCode);
                // Plate bytes start at index 5 and the entry time starts at 15, which leaves 10
                // bytes for the plate.
                Array.Copy(CC, 0, messageBytes, 5, CC.Length);

                //入场时间7个字节 (yyyyMMddHHmmss)
                byte[] InT = StringToByte.strToToHexByte(InTime.ToString("yyyyMMddHHmmss"));
                Array.Copy(InT, 0, messageBytes, 15, InT.Length);


                //当前时间7个字节 (yyyyMMddHHmmss)
                byte[] CT = StringToByte.strToToHexByte(CurrentTime.ToString("yyyyMMddHHmmss"));
                Array.Copy(CT, 0, messageBytes, 22, CT.Length);

                //应收金额
                byte[] Rece = StringToByte.strToToHexByte(((int)(ReceivableAmount * 100)).ToString().PadLeft(8, '0'));
                Array.Copy(Rece, 0, messageBytes, 29, Rece.Length);

                //优惠原因
                byte[] RuleD = Encoding.Default.GetBytes(RuleDesc);
                // Discount text starts at index 33 and has room up to index 1030, just before the
                // photo area.
                Array.Copy(RuleD, 0, messageBytes, 33, RuleD.Length);



                // Length only exceeds 1031 when a non-empty photo was read, so the photo copy runs
                // only in that case.
                if (Length > 1031)
                {
                    Array.Copy(InImage, 0, messageBytes, 1031, InImage.Length);
                }
            }
            catch (Exception ex)
            {
                messageBytes = null;
                LogFile.WriteErrorLogMessage("创建安卓收费屏发送内容失败，" + ex.ToString());
            }

            // Any failure while building the message is logged and null is returned, so no partly
            // filled array reaches the display.
            return messageBytes;
        }
        /// <summary>
        /// //发送数据给Android收费屏
        /// </summary>
        /// <param name="sendByte"></param>
        public static void SendMessage(byte[] sendByte)
        {
            Socket toServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            ManualResetEvent ClientMR = new ManualResetEvent(true);
            try
            {
                ClientMR.Reset();
                // With PadShowIp set, the display is reached directly on port 8090; otherwise the
                // adb-forwarded local port 8001 is used, and a larger value of 15000 is passed to
                // Host.SocketConnect.
                if (ConfigInfo.PadShowIp != null && ConfigInfo.PadShowIp != "")
                {
                    IPAddress ip = IPAddress.Parse(ConfigInfo.PadShowIp);
                    IPEndPoint ipEnd = new IPEndPoint(ip, 8090);
                    // Connect is called only when Host.SocketConnect returns true; otherwise a
                    // SocketException is thrown into the catch below, which logs it.
                    if (Host.SocketConnect(ipEnd, 3000))
                        toServerSocket.Connect(ipEnd);//安卓收费屏
                    else
                    {
                        toServerSocket.Close();
                        throw new SocketException();
                    }
                }
                else
                {
                    IPAddress ip = IPAddress.Parse("127.0.0.1");
                    IPEndPoint ipEnd = new IPEndPoint(ip, 8001);
                    if (Host.SocketConnect(ipEnd, 15000))
                        toServerSocket.Connect(ipEnd);//安卓收费屏
                    else
                    {
                        throw new SocketException();
                    }
                }

                // The receiving thread takes over the socket and closes it when the display ends
                // the connection or a receive fails.
                Thread t = new Thread(ReceiveData) { IsBackground = true };
                t.Start(toServerSocket);

                toServerSocket.Send(sendByte);

                byte[] inByte = new byte[Math.Min(sendByte.Length, 1031)];
                // Only the first 1031 bytes (the whole message when it is shorter) are logged, which
                // keeps the photo bytes of a long message out of the log.
                Array.Copy(sendByte, 0, inByte, 0, inByte.Length);
                string HexMsg = Util.StringToByte.byteToHexStr(inByte, inByte.Length);
                LogFile.WriteLogMessage("发送到安卓收费屏信息:" + HexMsg);

            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers of SendMessage and
                // Send_AndroidServer get no sign that the send failed.
                toServerSocket.Close();
                toServerSocket = null;
                LogFile.WriteErrorLogMessage("发送到安卓收费屏信息失败，" + ex.ToString());
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="objSocket"></param>
        public static void ReceiveData(object objSocket)
        {
            try
            {
                Socket toServerSocket = (Socket)objSocket;
                string ReceiveUpD = string.Empty;
                byte[] data = new byte[1024];
                int length = 0;
                // The loop ends when the display closes the connection and Receive returns 0; the
                // socket is then closed in the finally block.
                while ((length = toServerSocket.Receive(data)) != 0)//当服务器发送数据过来时,Receive判断就成立
                {
                    // Only the first ten bytes of the buffer are turned into hex text, both for
                    // the log and for the ID parse, whatever length was received.
                    ReceiveUpD = Util.StringToByte.byteToHexStr(data, 10);
                    LogFile.WriteLogMessage("接收安置收费屏返回信息：" + ReceiveUpD);
                    if (data[0] == 0x01)
                    {
                        // Characters 2 to 9 of that hex text are parsed as a decimal int and
                        // passed to TransferFinished subscribers; if the parse throws, the catch
                        // ends the loop and the socket is closed.
                        TransferFinished(int.Parse(ReceiveUpD.Substring(2, 8)));
                    }

                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("接收安卓收费屏返回信息失败，" + ex.ToString());
            }
            finally
            {
                ((Socket)objSocket).Close();
            }
        }


        /// <summary>
        /// 创建图片发送数据
        /// </summary>
        /// <returns></returns>
        public static byte[] Get_MoreSendInfo(string CarCoede, string ImagePath, int CarID, DateTime InTime)
        {
            // When Read_File returns null, this method returns null instead of a message.
            byte[] imageBytes = FileClass.Read_File(ImagePath);
            if (imageBytes == null)
                return null;

            // The header puts the plate at bytes 0 to 9, the entry time at 10 to 16, CarID as 8
            // digits at 17 to 20 and the photo length as 8 digits at 21 to 24, with the photo from
            // 25; a 2048-byte photo gives a 2073-byte message whose length field is "00002048".
            int MessageLen = imageBytes.Length + 25;
            byte[] Messages = new byte[MessageLen];

            byte[] CarCoedeByte = Encoding.Default.GetBytes(CarCoede);
            Array.Copy(CarCoedeByte, 0, Messages, 0, CarCoedeByte.Length);

            byte[] InTimeByte = StringToByte.strToToHexByte(InTime.ToString("yyyyMMddHHmmss"));
            Array.Copy(InTimeByte, 0, Messages, 10, InTimeByte.Length);

            byte[] CarIDByte = StringToByte.strToToHexByte(CarID.ToString().PadLeft(8, '0'));
            Array.Copy(CarIDByte, 0, Messages, 17, CarIDByte.Length);

            byte[] ImageLenByte = StringToByte.strToToHexByte(imageBytes.Length.ToString().PadLeft(8, '0'));
            Array.Copy(ImageLenByte, 0, Messages, 21, ImageLenByte.Length);

            Array.Copy(imageBytes, 0, Messages, 25, imageBytes.Length);

            return Messages;
        }
    }
}
