/*
 * Polls the online payment service for one pay station's scan-to-pay trade, records a confirmed
 * payment as a charge bill, and reports the result back to the station over its socket.
 * ThreadProcessPayCode runs for one ChargeMachinePayInfo: it loads the entry record once by record
 * ID, stores it on the pay info, then queries the trade on a timed schedule for up to ten minutes.
 * On payment it calls DoQueryResult, which builds the bill from that stored record and then calls
 * SendPayCodeResult only if the station's pending pay message still carries the same trade number.
 * Every third round the loop also checks whether anything is still owed, and cancels the trade and
 * stops when the record is missing or the amount is zero.
 */
using RALNONO_Parking.Model;
using Parking_UploadDataToYouCaiService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using RALNONO_Parking.BLL;
using System.Data;
using Util;

namespace ObviTix
{
    /// <summary>
    /// 处理PM 1.5自助机扫码支付的线程与方法
    /// </summary> 
    public class ProcessPM15PayCode
    {
        /// <summary>
        /// 处理 扫码支付 线程方法
        /// </summary>
        /// <param name="o"></param>
        public void ThreadProcessPayCode(Object o)
        {
            ObviTix.Entity.ChargeMachinePayInfo chargeMachinePayInfo = o as ObviTix.Entity.ChargeMachinePayInfo;
            // The whole run sits in one try, so any exception outside the per-query catch ends
            // polling for this trade and is logged with its trade number.
            try
            {
                int TotalSeconds = 60 * 10; // 轮询查询 总时长 ，单位：秒
                int queryCountSeconds = 0; // 轮询查询 已经轮询 总时长 ，单位：秒
                bool isContinueQuery = true; // 是否持续查询 true：是 false：否
                int queryCount = 0;
                // The record is read once and also stored on the pay info, because DoQueryResult
                // builds the bill from chargeMachinePayInfo.modeltc_usercrdtm_in; the receivable
                // checks below reuse this same snapshot instead of rereading it.
                RALNONO_Parking.Model.tc_usercrdtm_in queryModel = chargeMachinePayInfo.modeltc_usercrdtm_in = blltc_usercrdtm_in.GetModel(chargeMachinePayInfo.modeltc_usercrdtm_in_recordID);
                // The loop ends after 600 accumulated seconds of waiting, on a confirmed payment,
                // or at the break after a cancellation check.
                while (queryCountSeconds < TotalSeconds && isContinueQuery)
                {
                    // The 3-second default matters only from 300 seconds on. Traced: two waits of
                    // 5 reach 10 s, then 2-second waits run up to 120 s, and 3-second waits
                    // follow.
                    int waitCountSeconds = 3; // 轮询查询 单次间隔时长 ，单位：秒

                    if (queryCountSeconds < 10) // 10秒以内，间隔 5秒
                    {
                        waitCountSeconds = 5;
                    }
                    else if (queryCountSeconds < 120) // 2分钟以内，间隔 2秒
                    {
                        waitCountSeconds = 2;
                    }
                    else if (queryCountSeconds < 300) // 5分钟以内，间隔 3秒
                    {
                        waitCountSeconds = 3;
                    }
                    // The total is advanced before the sleep, so the round whose sleep reaches 600
                    // s still queries once before the loop condition stops it.
                    queryCountSeconds += waitCountSeconds;
                    // queryCount drives the every-third-round check below, which runs on rounds 3,
                    // 6, 9 and so on.
                    queryCount++;

                    System.Threading.Thread.Sleep(waitCountSeconds * 1000); // 多少秒后，开始查询
                    // A new query client is made each round from the station's charge source and
                    // pay time. If it is null, the round skips the query but can still reach the
                    // cancellation check, where Cancel and Query are then skipped by the
                    // null-conditional calls.
                    WxAliLib.PayOnLineClass payOnLine = WxAliLib.PayOnLineBiz.CreateQueryClientInstance(int.Parse(chargeMachinePayInfo.chargeSourse), chargeMachinePayInfo.payTime); // 查询支付结果
                    if (payOnLine != null)
                    {
                        // Any exception from the query or from DoQueryResult is swallowed here, so
                        // the loop simply tries again on the next round.
                        try
                        {
                            WxAliLib.QueryRet tradeInfo = payOnLine.Query(chargeMachinePayInfo.tradeNo); // 查询支付结果

                            int queryStatus = tradeInfo.tradeResult;
                            // Only tradeResult 1 counts as paid; any other status keeps polling
                            // until time runs out or the cancellation check fires.
                            if (queryStatus == 1) // 支付 成功
                            {
                                DoQueryResult(chargeMachinePayInfo, true, tradeInfo.ChargeSource); // 处理查询支付结果

                                isContinueQuery = false; // 是否持续查询 true：是 false：否;                            
                            }
                        }
                        catch { }
                    }

                    // Skipped once payment is confirmed, so a trade just found paid is not
                    // cancelled in the same round.
                    if (queryCount % 3 == 0 && isContinueQuery != false) // 检查进场车费用是否为空
                    {
                        // GetReceivableAmount is given the snapshot and the station's pay time. A
                        // missing record or an amount of zero or less means there is nothing left
                        // to collect through this trade.
                        if (queryModel == null || charge.GetReceivableAmount(queryModel, chargeMachinePayInfo.payTime, 0) <= 0)
                        {
                            // 撤销扫码交易
                            WxAliLib.PayOnLineRet retCancelInfo = payOnLine?.Cancel(chargeMachinePayInfo.tradeNo);
                            // Both branches log whether the reason was a missing record or a zero
                            // amount; only the successful-cancel branch includes the service's
                            // message.
                            if (retCancelInfo != null && retCancelInfo.IsSuccess)
                            {
                                if (queryModel == null)
                                    Util.LogFile.WriteLogMessage(string.Format("车牌：{0} 场内实体为空，取消轮询订单，并撤单：{1} 信息：{2}", chargeMachinePayInfo.carCode, chargeMachinePayInfo.tradeNo, retCancelInfo.Message));
                                else
                                    Util.LogFile.WriteLogMessage(string.Format("车牌：{0} 支付金额为零，取消轮询订单，并撤单：{1} 信息：{2}", chargeMachinePayInfo.carCode, chargeMachinePayInfo.tradeNo, retCancelInfo.Message));
                            }
                            else
                            {
                                if (queryModel == null)
                                    Util.LogFile.WriteLogMessage(string.Format("车牌：{0} 场内实体为空，取消轮询订单：{1}", chargeMachinePayInfo.carCode, chargeMachinePayInfo.tradeNo));
                                else
                                    Util.LogFile.WriteLogMessage(string.Format("车牌：{0} 支付金额为零，取消轮询订单：{1}", chargeMachinePayInfo.carCode, chargeMachinePayInfo.tradeNo));
                                // 撤单失败（如刚好已支付）时再查一次，已支付的照常保存收费记录并通知自助机
                                WxAliLib.QueryRet lastTradeInfo = payOnLine?.Query(chargeMachinePayInfo.tradeNo);
                                if (lastTradeInfo != null && lastTradeInfo.tradeResult == 1)
                                    DoQueryResult(chargeMachinePayInfo, true, lastTradeInfo.ChargeSource);
                            }
                            // The loop ends whether or not the cancel succeeded. A failed cancel
                            // is followed by one last query, so a trade paid meanwhile is still
                            // saved and reported to the pay station.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("自助机线程处理支付宝微信扫码请求异常，单号：" + chargeMachinePayInfo.tradeNo + ";" + ex.ToString());
            }
        }


        /// <summary>
        /// Shared by every call on this instance; ThreadProcessPayCode uses it only for the
        /// receivable check.
        /// </summary>
        PakingVideo_ParkingCharge.ParkingChargeClass charge = new PakingVideo_ParkingCharge.ParkingChargeClass();

        /// <summary>
        /// Business-layer accessor used to load the entry record at the start of each polling run.
        /// </summary>
        private RALNONO_Parking.BLL.tc_usercrdtm_in blltc_usercrdtm_in = new RALNONO_Parking.BLL.tc_usercrdtm_in();

        /// <summary>
        /// 处理查询支付结果（保存收费记录）,并发送 扫码支付结果 通知自助机
        /// </summary>
        /// <param name="chargeMachinePayInfo"></param>
        /// <param name="isSuccess"></param>
        /// <param name="realChargeSource">实际支付方式, 为空就使用 自助机 传过来的支付方式</param>
        public void DoQueryResult(ObviTix.Entity.ChargeMachinePayInfo chargeMachinePayInfo, bool isSuccess, string realChargeSource)
        {
            // payType starts from the station-sent value, or 0 when that does not parse. A
            // non-empty realChargeSource from the payment service replaces both payType and the
            // charge source used for the bill.
            int payType = 0;
            int.TryParse(chargeMachinePayInfo.payType, out payType);

            string chargeSourse = chargeMachinePayInfo.chargeSourse;// 自助机 传过来的支付方式

            if (!string.IsNullOrEmpty(realChargeSource)) // 实际支付方式 有值时 ，使用该值
            {
                payType = ProcessRequets__PM15TcpService.chargeSourceToPayType(realChargeSource);
                chargeSourse = realChargeSource;
            }

            // When isSuccess is false no bill is saved, but the notification below still runs and
            // reports result 1.
            if (isSuccess) // 表示支付成功，保留档案1.5的收费流水记录，并发送 扫码支付结果 通知自助机
            {
                try
                {
                    RALNONO_Parking.BLL.tc_usercrdtm bllTcCrdtm = new RALNONO_Parking.BLL.tc_usercrdtm();

                    RALNONO_Parking.BLL.pb_station bllPbStation = new RALNONO_Parking.BLL.pb_station();
                    PakingVideo_ParkingCharge.ParkingChargeClass pklclass = new PakingVideo_ParkingCharge.ParkingChargeClass();
                    // payMoney must parse as a decimal; if it does not, the catch below skips the
                    // bill and the notification still runs.
                    decimal payAmount = decimal.Parse(chargeMachinePayInfo.payMoney);
                    // The bill total is the paid amount plus online relief: payMoney 8.50 with
                    // totalJMMoney 2 gives a receivable of 10.50, paid 8.50, relief 2. Without
                    // relief info the relief is 0.
                    decimal jmmoney = chargeMachinePayInfo.reliefOnline != null ? chargeMachinePayInfo.reliefOnline.totalJMMoney : 0m;
                    var DeviceId = bllPbStation.Get_DeviceIDByStationNo(chargeMachinePayInfo.StationNo);//同步PM1设备ID
                    var billData = new RALNONO_Parking.Commons.CommonData.BillData(chargeMachinePayInfo.modeltc_usercrdtm_in.UserName, chargeMachinePayInfo.modeltc_usercrdtm_in.Serial, chargeMachinePayInfo.modeltc_usercrdtm_in.CarCode,
                                    chargeMachinePayInfo.modeltc_usercrdtm_in.Crdtm, chargeMachinePayInfo.modeltc_usercrdtm_in.ChargeRuleID, chargeMachinePayInfo.payTime, null, payAmount + jmmoney, payAmount, jmmoney, chargeMachinePayInfo.reliefOnline?.MallConsumerReliefModelList);
                    // The charge source passed here is the possibly replaced value, so it must
                    // parse as an integer.
                    var sureChargeData = new RALNONO_Parking.Commons.CommonData.SureChargeData(999998, 2, DeviceId, chargeMachinePayInfo.modeltc_usercrdtm_in.ChannelID, chargeMachinePayInfo.modeltc_usercrdtm_in.ParkingLotID, 0, payAmount, chargeMachinePayInfo.tradeNo, int.Parse(chargeSourse));
                    // The outcome of the save is written to both the charge-station log and the
                    // general log; a failed save is only logged and does not stop the
                    // notification.
                    if (pklclass.AddBillDataRecord(billData, ref sureChargeData))
                    {
                        string strLogFormat = "自助机{0}微信/支付宝扫码支付，支付类型(自助机传来的)：{1}支付成功，先行保存收费记录！卡号：{2},车牌号：{3},进场时间：{4}，支付金额：{5}元, tradeNo:{6}";
                        RALNONO_Parking.Commons.LogFileCode.WriteSfjLogMessage(string.Format(strLogFormat, chargeMachinePayInfo.StationNo, chargeMachinePayInfo.payType, chargeMachinePayInfo.modeltc_usercrdtm_in.Serial, chargeMachinePayInfo.modeltc_usercrdtm_in.CarCode, chargeMachinePayInfo.modeltc_usercrdtm_in.Crdtm, payAmount, chargeMachinePayInfo.tradeNo));

                        LogFile.WriteLogMessage(string.Format(strLogFormat, chargeMachinePayInfo.StationNo, chargeMachinePayInfo.payType, chargeMachinePayInfo.modeltc_usercrdtm_in.Serial, chargeMachinePayInfo.modeltc_usercrdtm_in.CarCode, chargeMachinePayInfo.modeltc_usercrdtm_in.Crdtm, payAmount, chargeMachinePayInfo.tradeNo));
                    }
                    else
                    {
                        string strLogFormat = "自助机{0}微信/支付宝扫码支付，支付类型(自助机传来的)：{1}保存收费记录失败！卡号：{2},车牌号：{3},进场时间：{4}，支付金额：{5}元, tradeNo:{6}";
                        RALNONO_Parking.Commons.LogFileCode.WriteSfjLogMessage(string.Format(strLogFormat, chargeMachinePayInfo.StationNo, chargeMachinePayInfo.payType, chargeMachinePayInfo.modeltc_usercrdtm_in.Serial, chargeMachinePayInfo.modeltc_usercrdtm_in.CarCode, chargeMachinePayInfo.modeltc_usercrdtm_in.Crdtm, payAmount, chargeMachinePayInfo.tradeNo));

                        LogFile.WriteLogMessage(string.Format(strLogFormat, chargeMachinePayInfo.StationNo, chargeMachinePayInfo.payType, chargeMachinePayInfo.modeltc_usercrdtm_in.Serial, chargeMachinePayInfo.modeltc_usercrdtm_in.CarCode, chargeMachinePayInfo.modeltc_usercrdtm_in.Crdtm, payAmount, chargeMachinePayInfo.tradeNo));
                    }
                }
                catch (Exception ex)
                {
                    LogFile.WriteLogMessage(string.Concat("处理自助机支付信息结果异常", chargeMachinePayInfo.StationNo, ";", chargeMachinePayInfo.carCode, ";",
                        chargeMachinePayInfo.inTime, ";", chargeMachinePayInfo.payMoney, "元", ex.ToString()));
                }
            }

            try
            {
                PayMessage payMsg = new PayMessage();
                // The pending message is chosen by the station-sent charge source, not the
                // replaced one: 1, 2 and 3 pick the YinShang, Ali and Wx messages, and any other
                // value leaves the freshly constructed instance in place.
                switch (chargeMachinePayInfo.chargeSourse)
                {
                    case "1":
                        payMsg = chargeMachinePayInfo.processRequets__PM15TcpService.PayMessage_YinShang;
                        break;
                    case "2":
                        payMsg = chargeMachinePayInfo.processRequets__PM15TcpService.PayMessage_Ali;
                        break;
                    case "3":
                        payMsg = chargeMachinePayInfo.processRequets__PM15TcpService.PayMessage_Wx;
                        break;
                }

                LogFile.WriteLogMessage("**********订单号判断之前" + payMsg.tradeNo + " " + chargeMachinePayInfo.tradeNo);
                // The result goes out only when the chosen pending message carries this same trade
                // number; otherwise nothing is sent.
                if (payMsg.tradeNo == chargeMachinePayInfo.tradeNo)
                {
                    LogFile.WriteLogMessage("**********订单号判断之后" + payMsg.tradeNo + " " + chargeMachinePayInfo.tradeNo);
                    string stationNo = chargeMachinePayInfo.StationNo;
                    int paytype = payType;
                    // Converted to fen for the wire: payMoney 12.34 becomes 1234, passed on as the
                    // string "1234".
                    string payMoney = Convert.ToInt32(Convert.ToDecimal(chargeMachinePayInfo.payMoney) * 100).ToString();
                    // Wire code 0 means success and 1 means failure.
                    string payResult = isSuccess ? "0" : "1";
                    string tradeNo = chargeMachinePayInfo.tradeNo;
                    string paySerialNumber = payMsg.paySerialNumber;
                    SendPayCodeResult(stationNo, paytype, payMoney, payResult, tradeNo, paySerialNumber);
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("自助机处理查询支付结果异常：" + chargeMachinePayInfo.StationNo + ex.ToString());
            }
        }

        /// <summary>
        /// 发送扫码支付结果
        /// </summary>
        /// <param name="stationNo"></param>
        /// <param name="payType">支付方式：1 银商，2 支付宝，3 微信   ，Model.PayType</param>
        /// <param name="payMoney"></param>
        /// <param name="payResult">支付结果，0：成功，1：失败</param>
        /// <param name="tradeNo"></param>
        /// <param name="paySerialNumber">流水号</param>
        public bool SendPayCodeResult(string stationNo, int payType, string payMoney, string payResult, string tradeNo, string paySerialNumber)
        {
            // Returns true only when the station acknowledges within about five seconds. It
            // returns false when the station is not registered, when its socket is missing or
            // disconnected, or when no acknowledgement arrives.
            bool result = false;
            if (Receive_PM15ClientMessage.ClientSockets[stationNo] != null)
            {
                byte[] returndatamsg = new byte[6];

                //终端socket
                Socket clientSocket = Receive_PM15ClientMessage.ClientSockets[stationNo].clientSocket;
                // The station's receive buffer serves as the frame template, and its last byte is
                // overwritten with command 0x80; this changes the stored buffer itself.
                byte[] receivebytes = Receive_PM15ClientMessage.ClientSockets[stationNo].receiveBuffer;
                byte[] commandNO = new byte[1];
                commandNO = StringToByte.strToToHexByte("80");//扫码支付结果 命令号:80
                commandNO.CopyTo(receivebytes, receivebytes.Length - 1);

                //send 命令
                byte[] data = new byte[78]; //命令
                int offset = 0;

                //payType
                byte[] bPayType = new byte[] { (byte)payType };
                bPayType.CopyTo(data, offset);
                offset += bPayType.Length;

                //paySerialNumber
                byte[] _paySerialNumber = new byte[8];
                // The serial number is left-padded with '0' to 16 hex digits, which the converter
                // turns into the 8 bytes of this field.
                _paySerialNumber = StringToByte.strToToHexByte(paySerialNumber.PadLeft(16, '0'));
                _paySerialNumber.CopyTo(data, offset);
                offset += _paySerialNumber.Length;

                //tradeNo
                byte[] _tradeNo_pre = new byte[64];
                // The trade number is encoded with the default code page and zero-filled to 64
                // bytes. A null or empty one leaves the field zero-filled, and one longer than 64
                // bytes makes CopyTo throw, which DoQueryResult's catch logs.
                if (!string.IsNullOrEmpty(tradeNo))
                {
                    byte[] _tradeNo = Encoding.Default.GetBytes(tradeNo);
                    _tradeNo.CopyTo(_tradeNo_pre, 0);
                }
                _tradeNo_pre.CopyTo(data, offset);
                offset += _tradeNo_pre.Length;

                //payMoney
                byte[] _payMoney = new byte[4];
                // The amount in fen is sent as 8 hex digits, big-endian: 1234 becomes "000004d2",
                // which gives the bytes 00 00 04 D2.
                _payMoney = StringToByte.strToToHexByte(Convert.ToInt32(payMoney).ToString("x2").PadLeft(8, '0'));//单位为分
                _payMoney.CopyTo(data, offset);
                offset += _payMoney.Length;

                //payResult
                byte[] _payResult = new byte[1];
                // "0" pads to "00" and "1" to "01", giving one byte.
                _payResult = StringToByte.strToToHexByte(payResult.PadLeft(2, '0'));//0：成功，1：失败
                _payResult.CopyTo(data, offset);
                offset += payResult.Length;


                if (data != null && clientSocket != null && clientSocket.Connected)
                {
                    // The flag is cleared before sending, so the wait below succeeds only once it
                    // is set true again after this send.
                    Send_MobileServerMessage.PaySuccessList[stationNo] = false;
                    EndPoint sender = clientSocket.RemoteEndPoint;
                    IPEndPoint point = (IPEndPoint)sender;
                    // GetReturnData is given the station buffer, which now carries 0x80 in its
                    // last byte, together with the 78-byte body, and its result is what gets sent.
                    returndatamsg = Receive_PM15ClientMessage.GetReturnData(receivebytes, data);
                    clientSocket.SendTo(returndatamsg, returndatamsg.Length, SocketFlags.None, sender);
                    string strhexdata = StringToByte.byteToHexStr(returndatamsg.ToArray(), returndatamsg.Length);
                    string strshowlog = string.Format("返回扫码支付结果ip:{0}，命令号:{1}，内容:{2}", point.ToString(), "0x80", strhexdata);
                    LogFile.WriteLogMessage(strshowlog);

                    // The flag is polled ten times at 500 ms intervals, so the station has about
                    // five seconds to acknowledge.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(500);

                        if (Send_MobileServerMessage.PaySuccessList.ContainsKey(stationNo) && Send_MobileServerMessage.PaySuccessList[stationNo])//接收到自助机返回停车状态
                        {
                            result = true;
                            break;
                        }
                    }
                }
                else
                {
                    LogFile.WriteLogMessage("**********返回数据到自助机,未找到终端编号:" + stationNo);
                }
            }
            else
            {
                LogFile.WriteLogMessage("**********发送缴费机,未找到终端编号:" + stationNo);
            }

            return result;
        }
    }
}
