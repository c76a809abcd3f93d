/*
 * Handles requests from the self-service pay station, each arriving as a hex string in which every
 * byte is two characters and fields are found by 1-based byte position through Get_NewTetx.
 * Get_ParkingCharge answers a fee query for a plate, and Save_ChargeRecord stores a completed
 * payment. Process_UpLoadEvent records alarms and door openings, and Process_HeartbeatSynchronous
 * turns a status report into alarms and a clock reply. Station numbers arrive as hex and are
 * converted to decimal text before any station lookup. The heartbeat writes to the two static
 * members, heartbeatMessage and ConnectInfo, which every instance of the class shares.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using ObviTix;
using Util;
using PakingVideo_ParkingCharge;

namespace ObviTix
{
    /// <summary>
    /// Each instance owns one fee calculator and its data-access objects; only the two static
    /// fields carry state from one request to the next.
    /// </summary>
    public class ProcessRequests_UdpService
    {
        /// <summary>
        /// 心跳信息
        /// </summary>
        public static string heartbeatMessage = string.Empty;
        /// <summary>
        /// 自助收费机连接信息
        /// </summary>
        public static Dictionary<string, MachineConnectInfo> ConnectInfo;
        /// <summary>
        /// Computes the amounts that Get_ParkingCharge reports and stores the payment in
        /// Save_ChargeRecord.
        /// </summary>
        ParkingChargeClass chargeClass = new ParkingChargeClass();
        RALNONO_Parking.BLL.tc_usercrdtm_in bll_UserCrdtmIn = new RALNONO_Parking.BLL.tc_usercrdtm_in();
        RALNONO_Parking.BLL.tc_chargerule bll_chargerule = new RALNONO_Parking.BLL.tc_chargerule();
        
        RALNONO_Parking.BLL.pb_sysParam bll_sysparam = new RALNONO_Parking.BLL.pb_sysParam();
        RALNONO_Parking.BLL.pb_station bll_station = new RALNONO_Parking.BLL.pb_station();

        #region 自助停车缴费机交互

        /// <summary>
        /// 全面超市到手持机交互收费
        /// </summary>
        /// <param name="data"></param>
        public string Get_ParkingCharge(string data)
        {
            string value = string.Empty;
            // Byte 5 is copied unchanged to the start of every reply; Get_NewTetx(data, 5, 1)
            // reads characters 8 and 9 of the string.
            string ProcessID = Get_NewTetx(data, 5, 1);
            // Byte 6 is parsed as hex, so "0A" gives 10 and selects the first branch.
            int RequestType = Convert.ToInt32(Get_NewTetx(data, 6, 1), 16);
            string TicketNo = string.Empty;
            string CarCode = string.Empty;
            bool IsCarCode = true;
            RALNONO_Parking.Model.tc_usercrdtm_in model = null;
            // Request type 0x0A never looks up a record, so model stays null and the else branch
            // further down rebuilds the same reply, ProcessID followed by "0301".
            if (RequestType == 0x0A)//输入:0x0A00010001 输出:0x0A001310160019000020130116115801
            {
                value = ProcessID + "0301";
            }
            else
            {
                IsCarCode = false;
                // Bytes 7 to 16 carry the plate as ten raw bytes, decoded with the system default
                // code page; NUL padding at the end is trimmed before the database lookup.
                string PlateNo = System.Text.Encoding.Default.GetString(StringToByte.strToToHexByte(Get_NewTetx(data, 7, 10)));
                CarCode = PlateNo.Trim(new char[] { '\0' });
                model = bll_UserCrdtmIn.GetModelByCarCode(CarCode);
            }
            DateTime InTime = DateTime.Now;
            //计算收费金额
            DateTime OutTime = DateTime.Now;
            // These start at zero and are filled by reference from the fee calculator; when no
            // record is found they are never sent.
            int RuleID = 0; decimal ShouldMoney = 0; decimal HadMoney = 0; decimal ReductionMoney = 0; decimal NewMoney = 0; int IsRuleID = -1; string State = string.Empty; bool IsHongDan = false;
            if (model != null)
            {
                // The entry time comes from the stored record, so the DateTime.Now default of
                // InTime is never sent.
                InTime = model.Crdtm;
                RuleID = model.ChargeRuleID;
                // IsCarCode is false on every path that sets model, so whenever a record exists
                // the fee is recalculated here at the current time.
                if (!IsCarCode)
                {
                    List<DateTime> Holiday = null; decimal DateSpacingOne = 0; decimal DateSpacingMoneyOne = 0; decimal DateSpacingMoneyMin = 0;
                    decimal FactMoney = chargeClass.GetReceivableAmount(model, DateTime.Now, ref ShouldMoney, ref HadMoney, ref ReductionMoney,ref NewMoney,ref IsRuleID,ref State,ref Holiday,ref DateSpacingOne, ref DateSpacingMoneyOne, ref DateSpacingMoneyMin, 0);
                }
                string ChargeMoney = string.Format("已收费用{0},总费用{1}，减免费用{2}，未找零{3}", HadMoney, ShouldMoney, ReductionMoney, NewMoney);
                LogFile.WriteLogMessage(ChargeMoney);
                string WorkType = "00";//0表示正常交易
                // Amounts are truncated to whole units and written as at least four lowercase hex
                // digits, e.g. 25.8 becomes 25 and then "0019"; a value of 65536 or more gives
                // five digits and lengthens the reply.
                string FactPay = ((int)ShouldMoney).ToString("x").PadLeft(4, '0');
                string NeedPay = ((int)HadMoney).ToString("x").PadLeft(4, '0');
                string ReducePay = ((int)ReductionMoney).ToString("x").PadLeft(4, '0');
                string CurrentPay = "00";
                string RuleType = RuleID.ToString("x").PadLeft(2, '0');
                // Reply layout: ProcessID, "13", "00", the entry time as fourteen decimal digits,
                // then ShouldMoney, HadMoney and ReductionMoney in that order (held in FactPay,
                // NeedPay and ReducePay), "00", the rule ID as two hex digits and
                // ConfigInfo.LeaveTime as two hex digits.
                value = ProcessID + 0x13.ToString("x").PadLeft(2, '0') + WorkType + InTime.ToString("yyyyMMddHHmmss") + FactPay + NeedPay + ReducePay + CurrentPay
                      + RuleType + ConfigInfo.LeaveTime.ToString("x").PadLeft(2, '0');
            }
            else
            {
                // Sent when no entry record matches the plate, and also for every 0x0A request.
                value = ProcessID + 0x03.ToString("x").PadLeft(2, '0') + "01";//没有找到卡号对应的缴费信息
            }
            return value;
        }
        /// <summary>
        /// 保存收费记录
        /// </summary>
        /// <param name="StationNo"></param>
        /// <param name="get_message"></param>
        public bool Save_ChargeRecord(string StationNo, string get_message)
        {
            bool IsSuccess = false;
            // Converted before the try, so a StationNo that is not valid hex throws to the caller
            // instead of being logged; "0A" becomes "10".
            StationNo = Convert.ToInt32(StationNo, 0x10).ToString();
            try
            {

                // Type 0x28 carries a ten-byte plate; any other type is read with the card layout,
                // which is two bytes shorter, so every later field starts two bytes earlier.
                int RequestType = Convert.ToInt32(Get_NewTetx(get_message, 6, 1), 16);//⑥ 0x02;类型标识:05:请求上传计费信息	
                string CarCode = string.Empty;
                bool IsCarCode = true;
                string TicketNo = string.Empty;
                string PaySerial = string.Empty;
                string ChargeTime = string.Empty;
                string ToBePaid = string.Empty;
                string Payed = string.Empty;
                string NotChanged = string.Empty;
                if (RequestType == 0x28) 
                {
                    IsCarCode = false;
                    // Same plate decoding as in Get_ParkingCharge; the fields after it are the
                    // ticket (bytes 17–24), charge time (25–31), pay serial (32–38) and the
                    // two-byte amounts at 39, 41 and 43.
                    string PlateNo = System.Text.Encoding.Default.GetString(StringToByte.strToToHexByte(Get_NewTetx(get_message, 7, 10)));
                    CarCode = PlateNo.Trim(new char[] {'\0'});
                    TicketNo = Get_NewTetx(get_message, 17, 8).PadLeft(16, '0');//⑩ 入场卡号
                    ChargeTime = Get_NewTetx(get_message, 25, 7);//⑬ 收费时间
                    PaySerial = Get_NewTetx(get_message, 32, 7);//⑪ 缴费流水号
                    ToBePaid = Get_NewTetx(get_message, 39, 2);//⑭ 应收费用
                    Payed = Get_NewTetx(get_message, 41, 2);//⑮ 实收费用
                    NotChanged = Get_NewTetx(get_message, 43, 2);
                }
                else
                {
                    // Card layout: card number in bytes 7–14, ticket 15–22, charge time 23–29, pay
                    // serial 30–36 and the amounts at 37, 39 and 41.
                    IsCarCode = true;
                    CarCode = Get_NewTetx(get_message, 7, 8).PadLeft(16, '0');//⑦ 入场卡号
                    TicketNo = Get_NewTetx(get_message, 15, 8).PadLeft(16, '0');//⑩ 入场卡号
                    ChargeTime = Get_NewTetx(get_message, 23, 7);//⑬ 收费时间
                    PaySerial = Get_NewTetx(get_message, 30, 7);//⑪ 缴费流水号
                    ToBePaid = Get_NewTetx(get_message, 37, 2);//⑭ 应收费用
                    Payed = Get_NewTetx(get_message, 39, 2);//⑮ 实收费用
                    NotChanged = Get_NewTetx(get_message, 41, 2);
                }

                
                RALNONO_Parking.Model.tc_usercrdtm_in model = null;
                int ChargeRuleID = 0;
                int Car_ParkingLotID = 0;
                int Car_ChannelID = 0;
                DateTime InTime = System.DateTime.Now;
                try
                {
                    // The seven-byte time field is taken as its fourteen hex characters, so it
                    // must hold the digits of yyyyMMddHHmmss directly; any other content falls
                    // back to the current time.
                    InTime = DateTime.ParseExact(ChargeTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch 
                {
                    InTime = System.DateTime.Now;
                }
                if (!IsCarCode) //没有刷卡的情况
                {
                    // For plate payments the stored entry time replaces the parsed charge time,
                    // and the rule, lot and channel come from the record; with no record they stay
                    // 0 and InTime keeps the parsed value.
                    model = bll_UserCrdtmIn.GetModelByCarCode(CarCode);
                    if (model != null)
                    {
                        InTime = model.Crdtm;
                        ChargeRuleID = model.ChargeRuleID;
                        Car_ParkingLotID = model.ParkingLotID;
                        Car_ChannelID = model.ChannelID;
                    }
                }
                DateTime OutTime = System.DateTime.Now;
                try
                {
                    // OutTime is parsed from the pay serial field with the same format and the
                    // same fallback to the current time.
                    OutTime = DateTime.ParseExact(PaySerial, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch
                {
                    OutTime = System.DateTime.Now;
                }
                // Each two-byte amount is hex, e.g. "01F4" becomes "500"; a field that is not hex
                // throws and is caught by the outer handler, so the method returns false.
                ToBePaid = Convert.ToInt32(ToBePaid,0x10).ToString();
                Payed = Convert.ToInt32(Payed,0x10).ToString();
                NotChanged = Convert.ToInt32(NotChanged,0x10).ToString();
                int RecordID = 0;
                //获取终端编号
                RALNONO_Parking.BLL.pb_station StationInfo = new RALNONO_Parking.BLL.pb_station();
                // Station lookup by decimal number; RecordID stays 0 when no station matches, and
                // the payment is still saved with that 0.
                List<RALNONO_Parking.Model.pb_station> StationInfoList = StationInfo.GetModelList("StationNo='" + StationNo + "'");
                if (StationInfoList == null || StationInfoList.Count == 0)
                {
                    LogFileCode.WriteSfjLogMessage("没有找到对应的缴费机编号," + StationNo);
                }
                if (StationInfoList != null && StationInfoList.Count != 0)
                    RecordID = StationInfoList[0].RecordID;
                // Only plate payments are saved; for card-layout messages IsSuccess stays false,
                // so the method logs a failure and returns false.
                if (!IsCarCode) //没有刷卡的情况
                { 
                    // Parking duration is measured up to now, not up to OutTime, and is passed as
                    // TimeSpan text.
                    TimeSpan ParkingTime =  DateTime.Now-InTime;
                    ChargeClassModelEx Model = new ChargeClassModelEx();
                    Model.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                    Model.InvoiceType = 2;
                    // The first amount is ToBePaid minus NotChanged, e.g. 500 and 100 give 400;
                    // the three raw amounts are also passed separately.
                    IsSuccess = chargeClass.Save_BusinessByCarCode((int)CardType.临时车,decimal.Parse(ToBePaid)-decimal.Parse(NotChanged), 0, "", OutTime, CarCode,
                                                                        0, 2, RecordID, Car_ParkingLotID, InTime,
                                                                        ChargeRuleID, ParkingTime.ToString(),TicketNo,
                                                                        decimal.Parse(ToBePaid),
                                                                        decimal.Parse(NotChanged), decimal.Parse(Payed),Model, "");
                    
                }
                string Log = string.Format("卡号:{0},进场时间:{1}, 已经付款：{2},找零金额:{3},未找零金额:{4},收费时间:{5},出场小票:{6}", CarCode, InTime,ToBePaid,NotChanged,Payed,OutTime,TicketNo);
                if (IsSuccess)
                {
                    LogFile.WriteLogMessage("保存自助收费机收费成功,终端编号:" + StationNo + Log);
                }
                else
                {
                    LogFile.WriteLogMessage("保存自助收费机收费失败,终端编号:" + StationNo + Log);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception inside the try, including a message too short for its fields or a
                // failed save, ends here and the method returns false.
                LogFile.WriteErrorLogMessage("保存自助收费机收费失败，" + ex.ToString());
            }
            return IsSuccess;
        }
        /// <summary>
        /// 处理自助收费机的事件上传
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Process_UpLoadEvent(string data,string StationNo)
        {
            bool IsSuccess = false;
            try
            {
                // Unlike Save_ChargeRecord, this conversion is inside the try, so a bad station
                // number is logged and the method returns false.
                StationNo = Convert.ToInt32(StationNo, 0x10).ToString();
                string ProcessID = Get_NewTetx(data, 5, 1);
                // The event code stays as its two hex characters and is matched as text against
                // the cases in Get_EventType.
                string EventType = Get_NewTetx(data, 6, 1);
                string EffectiveTime = Get_NewTetx(data, 7, 7);
                // Four bytes give eight hex characters, left-padded with zeros to sixteen.
                string EventNumber = Get_NewTetx(data, 14, 4).PadLeft(16, '0');
                if (EventType == "01")//报警
                {
                    // Code "01" is stored as a system alarm of type 113 on the station's channel;
                    // if the station is unknown the alarm is still added, without ChannleID being
                    // set.
                    RALNONO_Parking.BLL.tc_systemalarm bll_systemalarm = new RALNONO_Parking.BLL.tc_systemalarm();
                    RALNONO_Parking.Model.tc_systemalarm sysalarm = new RALNONO_Parking.Model.tc_systemalarm();
                    //根据终端编号，查找通道编号
                    System.Collections.Generic.List<RALNONO_Parking.Model.pb_station> StationInfoList = bll_station.GetModelList("StationNo='" + StationNo + "'");
                    if (StationInfoList != null && StationInfoList.Count != 0)
                    {
                        sysalarm.ChannleID = StationInfoList[0].ChannelID; 
                    }
                    else
                    {
                        LogFileCode.WriteSfjLogMessage("没有找到对应的缴费机编号," + StationNo);
                    }
                    //AE000203 続D10000 002001 20150305090714 0001
                    sysalarm.AlarmType = 113;
                    sysalarm.AlarmDesc = Get_EventType(EventType);
                    sysalarm.AlarmDate = System.DateTime.Now;
                    bll_systemalarm.Add(sysalarm);
                }
                else//开门操作
                {
                    // Every other code, including ones Get_EventType does not know, is stored as a
                    // door record.
                    RALNONO_Parking.Model.tc_chargemachineopendoorrecords OpenDoor=new RALNONO_Parking.Model.tc_chargemachineopendoorrecords();
                    RALNONO_Parking.BLL.tc_chargemachineopendoorrecords bll_Door=new RALNONO_Parking.BLL.tc_chargemachineopendoorrecords();
                     // int.Parse reads the hex text as decimal, so "04" gives 4, while a code
                     // containing a letter such as "0A" throws and the method returns false.
                     OpenDoor.OPenType = int.Parse(EventType);
                     OpenDoor.Description = Get_EventType(EventType);
                     OpenDoor.Serial = EventNumber;
                     OpenDoor.OpenDate = System.DateTime.Now;
                     // StationNo is already decimal text here, produced by the conversion at the
                     // top.
                     OpenDoor.StationNo = int.Parse(StationNo);
                     bll_Door.Add(OpenDoor);
                   
                }
                // True only when the record was added without an exception.
                IsSuccess = true;
            }
            catch (System.Exception ex)
            {
                LogFile.WriteErrorLogMessage("处理自助收费机开门上传事件失败，" + ex.ToString());
            }
            return IsSuccess;
        }
        /// <summary>
        /// 获取事件描述
        /// </summary>
        /// <param name="EventType"></param>
        /// <returns></returns>
        private string Get_EventType(string EventType)
        {
            string value=string.Empty;
            // Codes 00 to 04 map to fixed descriptions; any other code yields an empty
            // description, which is still stored.
            switch (EventType)
            {
                case "00":
                    value="配置已加载";
                    break;
                case "01":
                    value="非法开门";
                    break;
                case "02":
                    value="解除报警";
                    break;
                case "03":
                  value="进入管理员模式";
                  break;
                case "04":
                    value="正常开门";
                    break;
                default:
                    break;
            }
            return value;
        }
        /// <summary>
        /// 自助收费机心跳同步时钟
        /// </summary>
        /// <param name="StationNo"></param>
        /// <param name="data"></param>
        public string Process_HeartbeatSynchronous(string StationNo,string data)
        {
            // Cleared first so a heartbeat with no faults leaves it empty; each fault below
            // overwrites it, so with several faults only the last one in check order remains,
            // while every fault still gets its own alarm.
            heartbeatMessage = string.Empty;
            // Converted outside any try, so invalid hex here, or a data string too short for a
            // field below, throws to the caller.
            StationNo = Convert.ToInt32(StationNo,0x10).ToString();
            string StationDescription = string.Empty;
            //获取终端描述
            System.Collections.Generic.List<RALNONO_Parking.Model.pb_station> StationInfoList = bll_station.GetModelList("StationNo='"+StationNo+"'");
            int ChannelID = 0;
            if (StationInfoList != null && StationInfoList.Count != 0)
            {
                StationDescription = StationInfoList[0].StationName;
                ChannelID = StationInfoList[0].ChannelID;
            }
            else
            {
                LogFileCode.WriteSfjLogMessage("没有找到对应的缴费机编号,"+StationNo);
            }
            string ProcessID = Get_NewTetx(data, 5, 1);
            // Bytes 6 to 13 are status flags; for the single-state bytes only the exact text "01"
            // raises an alarm.
            string ACPowerOff = Get_NewTetx(data, 6, 1);
            if (ACPowerOff == "01")//断电
            {
                heartbeatMessage = "自助缴费终端:已断电";
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, 100, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            string OpenDoor = Get_NewTetx(data, 7, 1);
            if (OpenDoor == "01")//门打开
            {
                heartbeatMessage = "自助缴费终端:门被打开";
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, 101, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            string PrinterState = Get_NewTetx(data, 8, 1);
            // Byte 9 is a bit field decoded by Get_PrinterState, which returns an empty string
            // when none of the checked bits is set.
            string Printer_state = Get_NewTetx(data,9,1);
            int PrinterAlarmType=99;
            string PrinterStateInfo = Get_PrinterState(Printer_state,out PrinterAlarmType);
            if (!string.IsNullOrEmpty(PrinterStateInfo))
            {
                heartbeatMessage = "自助缴费终端:" + PrinterStateInfo;
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, PrinterAlarmType, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            string BillMachineState = Get_NewTetx(data,10,1);//纸币机
            if (BillMachineState == "01")
            {
                heartbeatMessage = "自助缴费终端:纸币机错误";
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, 108, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            string CoinMachineState = Get_NewTetx(data,11,1);//硬币机
            if (CoinMachineState == "01")
            {
                heartbeatMessage = "自助缴费终端:硬币机错误";
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, 109, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            string SpitMoneyMachine = Get_NewTetx(data,12,1);//吐币机
            if (SpitMoneyMachine == "01")
            {
                heartbeatMessage = "自助缴费终端:吐币机错误";
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, 110, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            // Byte 13 is a bit field decoded the same way by Get_SpitMoneyState.
            string SpitMoneyMachineState = Get_NewTetx(data,13,1);
            int SpitMoneyAlarmType=99;
            string SpitMoneyStateInfo = Get_SpitMoneyState(SpitMoneyMachineState,out SpitMoneyAlarmType);
            if (!string.IsNullOrEmpty(SpitMoneyStateInfo))
            {
                heartbeatMessage = "自助缴费终端:" + SpitMoneyStateInfo;
                PublicClass.Save_SystemAlarm(ChannelID, StationNo, SpitMoneyAlarmType, heartbeatMessage);
                heartbeatMessage = StationDescription + "(" + heartbeatMessage + ")";
            }
            
            try
            {
                #region 连接信息
                // Created on the first heartbeat that reaches this point.
                if (ConnectInfo == null)
                {
                    ConnectInfo = new Dictionary<string, MachineConnectInfo>();
                }
                lock (ConnectInfo)
                {
                    // An existing station only gets its EventTime refreshed; a new station gets an
                    // entry with both fields set.
                    if (ConnectInfo.ContainsKey(StationNo))
                    {
                        MachineConnectInfo machineInfo = ConnectInfo[StationNo];
                        machineInfo.EventTime = DateTime.Now;
                        ConnectInfo[StationNo] = machineInfo;
                    }
                    else
                    {
                        MachineConnectInfo machineInfo = new MachineConnectInfo();
                        machineInfo.EventTime = DateTime.Now;
                        machineInfo.StationNo = StationNo;
                        ConnectInfo[StationNo] = machineInfo;
                    }
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                LogFile.WriteErrorLogMessage("处理自助收费机心跳失败," + ex.ToString());
            }
            // The reply is the same for every station and status: "04", "02" and the current local
            // time as fourteen decimal digits.
            return "04" + int.Parse("2").ToString("x").PadLeft(2, '0') + DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        /// <summary>
        /// 获取打印机状态
        /// </summary>
        /// <param name="printer_state"></param>
        /// <returns></returns>
        private string Get_PrinterState(string printer_state,out int AlarmType)
        {
            // 99 remains the type when nothing is set; the caller then skips the alarm because the
            // returned text is empty.
            AlarmType = 99;
            // The hex byte becomes an eight-character binary string with index 0 as the most
            // significant bit, e.g. "06" gives "00000110".
            string StrState = Convert.ToString(long.Parse(Convert.ToInt32(printer_state, 0x10).ToString()), 2).PadLeft(8, '0');
            // Checks run in this order and the first set bit wins: index 6 (value 2) gives 103,
            // index 5 (4) gives 104, index 3 (16) gives 105, index 2 (32) gives 106 and index 1
            // (64) gives 107; with "06" both 2 and 4 are set and only 103 is reported. Bits of
            // value 1, 8 and 128 are never checked.
            if (StrState.Substring(6, 1) == "1")
            {
                AlarmType = 103;
                return "打印机离线"; 
            }
            else if (StrState.Substring(5, 1) == "1")
            {
                AlarmType = 104;
                return "打印机缺纸"; 
            }
            else if (StrState.Substring(3, 1) == "1")
            {
                AlarmType = 105;
                return "串口板A出错"; 
            }
            else if (StrState.Substring(2, 1) == "1")
            {
                AlarmType = 106;
                return "串口板B出错"; 
            }
            else if (StrState.Substring(1, 1) == "1")
            {
                AlarmType = 107;
                return "打印机通讯错误"; 
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取吐币机状态
        /// </summary>
        /// <param name="spitMoneyState"></param>
        /// <returns></returns>
        private string Get_SpitMoneyState(string spitMoneyState,out int AlarmType)
        {
            AlarmType = 99;
            string StrState = Convert.ToString(long.Parse(Convert.ToInt32(spitMoneyState, 0x10).ToString()), 2).PadLeft(8, '0');
            // Index 7 is the lowest bit (value 1) and gives 111, index 6 (value 2) gives 112; with
            // "03" both are set and only 111 is reported.
            if (StrState.Substring(7, 1) == "1")
            {
                AlarmType = 111;
                return "吐币机币不足";
            }
            else if (StrState.Substring(6, 1) == "1")
            {
                AlarmType = 112;
                return "吐币机币满"; 
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Positions are 1-based bytes of a hex string, two characters each: startIndex 7 with
        /// Length 10 returns characters 12 to 31. A message too short for the field throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string Get_NewTetx(string message, int startIndex, int Length)
        {
            string newText = string.Empty;
            newText = message.Substring((startIndex - 1) * 2, Length * 2);
            return newText;
        }
        #endregion

    }

    /// <summary>
    /// One entry per station in ConnectInfo; EventTime is the time of its latest heartbeat.
    /// </summary>
    public class MachineConnectInfo
    {
        public DateTime EventTime;
        public string StationNo = string.Empty;
    }
}
