/*
 * Builds command frames for a networked display unit with voice output and sends them over TCP.
 * Most builders write hex text: a command prefix, the line number as two hex digits, a byte count,
 * then payload hex produced by StringToByte. The byte[] variants run that same text through
 * StringToByte.strToToHexByte. The voice builders join counts with the phrase codes from
 * GetPlayVoide and the amount hex from USBHidControlcs.ReadRMBAmount. SendClientMessage opens a
 * fresh connection for each frame, checks reachability first and logs the frame as hex.
 */
using System;
using Util;
using RALNONO_Parking.Model;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using RALNONO_Parking.BLL;
using PakingVideo_ParkingCharge;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.USBHIDControlcs;
using System.Net.NetworkInformation;
using WxAliLib;
namespace ObviTix
{
    public class Socket_SendLedMessage
    {
        RALNONO_Parking.BLL.tc_chargerule bll_chargeRule = new RALNONO_Parking.BLL.tc_chargerule();
        /// <summary>
        /// IPAddress.Parse runs before the try, so a malformed IP throws a FormatException to the
        /// caller. Only a zero-byte send sets the result to false; an unreachable host is logged
        /// and the method still returns true. Exceptions other than the two caught types propagate
        /// after the socket is closed.
        /// </summary>
        public static bool SendClientMessage(byte[] SendDate, string IP, int Port)
        {
            bool res = true;
            IPAddress ip = System.Net.IPAddress.Parse(IP);
            IPEndPoint point = new IPEndPoint(ip, Port);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // SendTimeout limits the synchronous Send only, not Connect.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                byte[] buffer = SendDate;
                int sendLength;
                // Connects only when Host.TestNetConnected reports the address reachable, so an
                // offline unit skips the connect attempt.
                if (RALNONO_Parking.Commons.Host.TestNetConnected(IP, 200, 3))
                {
                    socket.Connect(point);
                    sendLength = socket.Send(buffer, buffer.Length, SocketFlags.None);
                    if (sendLength == 0)
                    {
                        res = false;
                        LogFile.WriteLogMessage("发送一体屏数据失败！返回数据长度：" + sendLength);
                    }
                }
                else
                {
                    LogFile.WriteLogMessage("一体屏IP:" + IP + "不在网！");
                }
                // The frame is logged as hex whether or not it was sent, so the log shows every
                // attempted frame.
                String HexData = StringToByte.byteToHexStr(SendDate, SendDate.Length);
                LogFile.WriteLogMessage("##线程发送组合屏的数据参数Hex数据：" + HexData + " 条屏Ip：" + IP);
            }
            catch (ArgumentNullException e1)
            {
                LogFile.WriteLogMessage("发送一体屏数据超时！" + e1);
            }
            catch (SocketException e2)
            {
                LogFile.WriteLogMessage("发送一体屏数据失败！" + e2);
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            }
            return res;
        }
        /// <summary>
        /// 拼接普通显示的Socket数据
        /// </summary>
        /// <param name="SendStr"></param>
        /// <param name="Line"></param>
        /// <returns></returns>
        public static byte[] GetSendDate(String SendStr, int Line)
        {
            byte[] SendData = new byte[1024];
            byte[] SenBuffTemp = new byte[1000];
            String SendDateStr = "1B0100" + Line.ToString("X").PadLeft(2, '0');
            String SendXstrDate = "";
            SendXstrDate += StringToByte.Get_StrTo16No(SendStr);
            SenBuffTemp = StringToByte.strToToHexByte(SendXstrDate);
            // The byte count is taken from the converted payload, not from the text length; for
            // example a 4-byte payload adds "04". PadLeft only pads, so the count fits its
            // two-digit field only for payloads of up to 255 bytes.
            SendDateStr += SenBuffTemp.Length.ToString("X").PadLeft(2, '0');
            SendDateStr += SendXstrDate;
            SendData = StringToByte.strToToHexByte(SendDateStr);
            return SendData;
        }
        /// <summary>
        /// 拼接普通显示的字符串Hex数据
        /// </summary>
        /// <param name="SendStr"></param>
        /// <param name="Line"></param>
        /// <returns></returns>
        public static string GetHexStringDate(String SendStr, int Line)
        {
            byte[] SenBuffTemp = new byte[1000];
            String SendDateStr = "1B0100" + Line.ToString("X").PadLeft(2, '0');
            String SendXstrDate = "";
            SendXstrDate += StringToByte.Get_StrTo16No(SendStr);
            SenBuffTemp = StringToByte.strToToHexByte(SendXstrDate);
            SendDateStr += SenBuffTemp.Length.ToString("X").PadLeft(2, '0');
            SendDateStr += SendXstrDate;
            return SendDateStr;
        }
        /// <summary>
        /// Same layout as GetHexStringDate with the "1B0105" prefix in place of "1B0100".
        /// </summary>
        public static string GetHexStringSpicalShow(String SendStr, int Line)
        {
            byte[] SenBuffTemp = new byte[1000];
            String SendDateStr = "1B0105" + Line.ToString("X").PadLeft(2, '0');
            String SendXstrDate = "";
            SendXstrDate += StringToByte.Get_StrTo16No(SendStr);
            SenBuffTemp = StringToByte.strToToHexByte(SendXstrDate);
            SendDateStr += SenBuffTemp.Length.ToString("X").PadLeft(2, '0');
            SendDateStr += SendXstrDate;
            return SendDateStr;
        }
        /// <summary>
        /// 拼接待机标示
        /// </summary>
        /// <param name="SendStr"></param>
        /// <param name="Line"></param>
        /// <returns></returns>
        public static byte[] SetStandbyShow(String SendStr, int Line, String Color, string StandbyShow)
        {
            byte[] SendData = new byte[1024];
            byte[] SenBuffTemp = new byte[1000];
            String SendDateStr = "1B0700" + Line.ToString("X").PadLeft(2, '0');
            string StrColor = "00001E01" + Color;
            SenBuffTemp = StringToByte.strToToHexByte(StringToByte.Get_StrTo16No(SendStr));
            // Payloads longer than 8 bytes switch the color block from "00001E01" to "04001E01".
            if (SenBuffTemp.Length > 8) StrColor = "04001E01" + Color;
            string Str1 = StandbyShow + StrColor + SenBuffTemp.Length.ToString("X").PadLeft(4, '0') + StringToByte.Get_StrTo16No(SendStr);
            // The outer count is 9 plus the payload bytes in four hex digits, and the inner count
            // is the payload bytes alone; for example a 10-byte payload gives inner "000A" and
            // outer 19 = "0013".
            SendDateStr = SendDateStr + (9 + SenBuffTemp.Length).ToString("X").PadLeft(4, '0') + Str1;
            SendData = StringToByte.strToToHexByte(SendDateStr);
            return SendData;
        }
        //设置显示类型 0：单色，1：稀开疏闭，2：谕字横移
        public static byte[] SetShowModel(int type, int Line, String Color)
        {
            byte[] SendData = new byte[1024];
            byte[] SenBuffTemp = new byte[1000];
            String TypeStr1 = "1B0102" + Line.ToString("X").PadLeft(2, '0') + "0500000000" + Color;
            String TypeStr2 = "1B0102" + Line.ToString("X").PadLeft(2, '0') + "0504001E01" + Color;
            // Only 0 is tested, so 1, 2 or any other value selects TypeStr2.
            if (type == 0)
            {
                SendData = StringToByte.strToToHexByte(TypeStr1);
            }
            else
            {
                SendData = StringToByte.strToToHexByte(TypeStr2);
            }
            return SendData;
        }
        /// <summary>
        /// 设置显示类型
        /// </summary>
        /// <param name="type">0：单色，1：稀开疏闭，2：谕字横移</param>
        /// <param name="Line"></param>
        /// <param name="Color"></param>
        /// <returns></returns>
        public static string SetShowModelHex(int type, int Line, String Color)
        {
            byte[] SenBuffTemp = new byte[1000];
            String SendDateStr = "";
            String TypeStr1 = "1B0102" + Line.ToString("X").PadLeft(2, '0') + "0500000000" + Color;
            // Same as SetShowModel, except that the fixed "1E" is replaced by
            // ConfigInfo.LedRollingSpeed as two hex digits; a speed of 30 gives "1E" and
            // reproduces the fixed frame.
            String TypeStr2 = "1B0102" + Line.ToString("X").PadLeft(2, '0') + "050400" + ConfigInfo.LedRollingSpeed.ToString("X").PadLeft(2, '0') + "01" + Color;
            if (type == 0)
            {
                SendDateStr = TypeStr1;
            }
            else
            {
                SendDateStr = TypeStr2;
            }
            return SendDateStr;
        }
        /// <summary>
        /// 检测一体屏是否还在
        /// </summary>
        /// <returns></returns>
        public static byte[] SetCheckTime(int TimeFormat, int Line)
        {
            byte[] SendData = new byte[1024];
            byte[] SenBuffTemp = new byte[1000];
            try
            {
                String Str = "1B0502" + Line.ToString("X").PadLeft(2, '0') + "07";
                DateTime now = DateTime.Now;
                // The year takes four hex digits and month, day, hour, minute and second take two
                // each; for example minute 45 becomes "2D". The TimeFormat argument is not read.
                String Time = now.Year.ToString("X").PadLeft(4, '0') + now.Month.ToString("X").PadLeft(2, '0') + now.Day.ToString("X").PadLeft(2, '0') +
                    now.Hour.ToString("X").PadLeft(2, '0') + now.Minute.ToString("X").PadLeft(2, '0') + now.Second.ToString("X").PadLeft(2, '0');
                Str += Time;

                SendData = StringToByte.strToToHexByte(Str);

            }
            catch (Exception ex)
            {
                // On failure the caller gets the preallocated 1024-byte array, which is all zeros.
                LogFile.WriteLogMessage("一体屏获取校验时间的数据失败！");
            }
            return SendData;
        }
        /// <summary>
        /// 获取回放数据
        /// </summary>
        /// <returns></returns>
        public static String GetReplayDate(decimal ChargeMany)
        {
            String Str = "1B 02 00";
            try
            {
                String MnowStr = USBHidControlcs.ReadRMBAmount(ChargeMany);
                // The count is the amount bytes (hex length / 2) plus one for the phrase code; for
                // example an amount hex of "0102" gives 2 + 1 = 3, written "03". If ReadRMBAmount
                // throws, only "1B 02 00" is returned.
                Str = Str + (MnowStr.Length / 2 + 1).ToString("X").PadLeft(2, '0') + Socket_SendLedMessage.GetPlayVoide("请付款") + MnowStr;
            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("一体屏获取收费金额的语音数据失败！");
            }
            return Str;
        }
        /// <summary>
        /// 获取年卡回放数据
        /// </summary>
        /// <returns></returns>
        public static String GetReplayValidity(string PlayName, int ChargeMany)
        {
            // Two commands in a row: first a count of 01 with the code for PlayName, then a
            // counted block for the remaining validity.
            String Str = "1B020001";
            try
            {
                Str += GetPlayVoide(PlayName);
                Str += "1B 02 00";
                String MnowStr = USBHidControlcs.ReadRMBAmount(ChargeMany);
                // The Substring drops the amount's last byte, and the two phrase codes add two;
                // the content is therefore amount bytes - 1 + 2, which matches the count of amount
                // bytes + 1. An amount hex shorter than two characters throws, and the partly
                // built string is returned.
                Str = Str + (MnowStr.Length / 2 + 1).ToString("X").PadLeft(2, '0') + Socket_SendLedMessage.GetPlayVoide("有效期剩余") + MnowStr.Substring(0, MnowStr.Length - 2) + Socket_SendLedMessage.GetPlayVoide("天");
            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("一体屏获取收费金额的语音数据失败！");
            }
            return Str;
        }
        /// <summary>
        /// 获取年卡回放数据
        /// </summary>
        /// <returns></returns>
        public static String GetPlayHYGL(string PlayName)
        {
            String Str = "1B020001";
            try
            {
                // An unknown PlayName yields an empty code, leaving a count of 01 with no code
                // after it.
                Str += GetPlayVoide(PlayName);
            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("一体屏获取收费金额的语音数据失败！");
            }
            return Str;
        }
        /// <summary>
        /// 获取储值卡余额信息
        /// </summary>
        /// <param name="Balance"></param>
        /// <returns></returns>
        public static String GetBalanceInfo(decimal Balance)
        {
            String Str = "1B 02 00";
            try
            {
                String MnowStr = USBHidControlcs.ReadRMBAmount(Balance);
                // Same count rule as GetReplayDate, with the current-balance phrase code in front
                // of the amount.
                Str = Str + (MnowStr.Length / 2 + 1).ToString("X").PadLeft(2, '0') + Socket_SendLedMessage.GetPlayVoide("当前余额") + MnowStr;
            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("一体屏获取收费金额的语音数据失败！");
            }
            return Str;
        }
        /// <summary>
        /// 语音播放内容设置
        /// </summary>
        /// <param name="PlayContent"></param>
        /// <returns></returns>
        public static String GetPlayVoide(String PlayContent, bool isInt16 = true)
        {
            // An unmatched phrase returns this empty string; the match is exact and
            // case-sensitive.
            String PlayNumber = string.Empty;
            switch (PlayContent)
            {
                case "欢迎光临":
                    // Each isInt16 code is the same number written in hex that the other branch
                    // writes in decimal; for example "11" is 0x11 = 17 and "1E" is 0x1E = 30. The
                    // callers in this class use the default hex form.
                    if (isInt16)
                        PlayNumber = "11";
                    else
                        PlayNumber = "17";
                    break;
                case "请付款":
                    if (isInt16)
                        PlayNumber = "12";
                    else
                        PlayNumber = "18";
                    break;
                case "祝你一路顺风":
                    if (isInt16)
                        PlayNumber = "13";
                    else
                        PlayNumber = "19";
                    break;
                case "有效期剩余":
                    if (isInt16)
                        PlayNumber = "14";
                    else
                        PlayNumber = "20";
                    break;
                case "天":
                    if (isInt16)
                        PlayNumber = "15";
                    else
                        PlayNumber = "21";
                    break;
                case "禁止入内":
                    if (isInt16)
                        PlayNumber = "16";
                    else
                        PlayNumber = "22";
                    break;
                case "当前余额":
                    // The hex code "17" here equals the decimal code "17" given to the welcome
                    // phrase, so the two forms must not be mixed in one frame.
                    if (isInt16)
                        PlayNumber = "17";
                    else
                        PlayNumber = "23";
                    break;
                case "余额不足":
                    if (isInt16)
                        PlayNumber = "18";
                    else
                        PlayNumber = "24";
                    break;
                case "场内已停其它车辆":
                    if (isInt16)
                        PlayNumber = "19";
                    else
                        PlayNumber = "25";
                    break;
                case "无车牌禁止入内":
                    if (isInt16)
                        PlayNumber = "1A";
                    else
                        PlayNumber = "26";
                    break;
                case "车位已满":
                    if (isInt16)
                        PlayNumber = "1B";
                    else
                        PlayNumber = "27";
                    // Phrases from here on map to codes above 0x19, so the hex form needs letter
                    // digits such as "1B".
                    break;
                case "长期车过期":
                    if (isInt16)
                        PlayNumber = "1C";
                    else
                        PlayNumber = "28";
                    break;
                case "请联系工作人员":
                    if (isInt16)
                        PlayNumber = "1D";
                    else
                        PlayNumber = "29";
                    break;
                case "请稍候":
                    if (isInt16)
                        PlayNumber = "1E";
                    else
                        PlayNumber = "30";
                    // The last phrase takes the highest code in both forms, 0x1E and 30.
                    break;
            }
            return PlayNumber;
        }
    }
}
