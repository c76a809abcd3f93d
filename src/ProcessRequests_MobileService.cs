/*
 * Turns decoded handheld-terminal requests into parking actions: operator login, fetching charge
 * rules, saving a charge record, reading prompt text, and formatting stay duration. Request fields
 * are read from a hex string at fixed character offsets, two characters per byte, and text fields
 * are hex-encoded `Encoding.Default` bytes with NUL padding trimmed. `Save_ChargeMoney` checks
 * `Is_Charge` for a duplicate before finding the entry record and saving through
 * `ParkingChargeClass`. Replies built here, such as the charge-rule frame, use a 4-hex-digit byte
 * length, the payload, and a complemented CRC16.
 */
using System;
using System.Text;
using RALNONO_Parking.Model;
using Util;
using System.Data;
using RALNONO_Parking.Commons;
using RALNONO_Parking.BLL;
using System.Net.Sockets;
using PakingVideo_ParkingCharge;

namespace ObviTix
{
    public class ProcessRequests_MobileService
    {
        private ParkingChargeClass charge = new ParkingChargeClass();
        private Query_ChargeRule query_charge = new Query_ChargeRule();
        private pb_sysParam sysParam = new pb_sysParam();
        private RALNONO_Parking.BLL.pb_station bll_station = new RALNONO_Parking.BLL.pb_station();
        private RALNONO_Parking.BLL.tc_usercrdtm_in bll_UserCrdtmIn = new RALNONO_Parking.BLL.tc_usercrdtm_in();
        #region 用户登陆
        public bool User_Login(string data,out int MobileNo)
        {
            bool ret = false;
            // Offsets count hex characters: chars 0–1 are the function code, 2–5 the terminal
            // number and 6–9 the operator code, each a 16-bit hex value.
            MobileNo = Convert.ToInt32(data.Substring(2, 4),16);
            int UserCode = Convert.ToInt32(data.Substring(6, 4),16);
            // The 20 hex characters hold a 10-byte operator name, decoded with the system default
            // code page and stripped of NUL padding.
            string UserName = Encoding.Default.GetString(StringToByte.strToToHexByte(data.Substring(10, 20)));
            UserName = UserName.Trim('\0');
            RALNONO_Parking.BLL.pb_operator m_operator = new RALNONO_Parking.BLL.pb_operator();
            ret = m_operator.UserLogin(UserCode, UserName);
            return ret;
        }
        #endregion
        #region 查询所有收费规则
        public string Query_ChargeRule()
        {
            string reslut = string.Empty;
            string strResult = query_charge.Get_ChargeRule();
            // When no rules are returned the result stays empty, and the caller sends a "0200"
            // failure reply instead.
            if (strResult != "")
            {
                // The length field is the byte count in 4 hex digits, e.g. 300 hex characters are
                // 150 bytes, giving "0096".
                string datalength = (strResult.Length / 2).ToString("x").PadLeft(4, '0');
                byte[] dataBytes = StringToByte.strToToHexByte(strResult);
                string strCRCData = StringToByte.GetCRC16(dataBytes, dataBytes.Length).ToString("x").PadLeft(4, '0');
                int iCRCData = Convert.ToInt32(strCRCData, 16);
                // The CRC is bitwise complemented and the last 4 hex digits kept, e.g. 0x1234
                // becomes ffffedcb and the field is "EDCB"; this matches `Send_MobileResult`.
                iCRCData = ~iCRCData;
                string strCrc = iCRCData.ToString("x");
                string iCRCDataC = strCrc.Substring(strCrc.Length - 4, 4).ToUpper();
                reslut = datalength + strResult + iCRCDataC;
            }
            return reslut;
        }
        #endregion
        #region 保存收费记录
        public bool Save_ChargeMoney(string data,int MobileNo)
        {
            bool ret = false;
            try
            {
                string strType = string.Empty;
                // Char 2–3 is a one-byte ASCII type code: "L", "C" or "T" mean a card serial, "X"
                // means a plate number; any other code leaves both keys empty.
                string type = Encoding.Default.GetString(StringToByte.strToToHexByte(data.Substring(2, 2)));
                string SerialNo = string.Empty;
                string CarCode = string.Empty;
                int UserCode = 0;
                string UserName = string.Empty;
                switch (type)
                {

                    case "L":
                    case "C":
                    case "T":
                        strType = "1";
                        // For card types the 16 hex characters are kept as an upper-cased serial
                        // string, not decoded to text.
                        SerialNo = data.Substring(4, 16).ToUpper();
                        UserCode = Convert.ToInt32(data.Substring(20, 4), 16);
                        break;
                    case "X":
                        strType = "2";
                        string PlateNo = Encoding.Default.GetString(StringToByte.strToToHexByte(data.Substring(4, 20)));
                        CarCode = PlateNo.Trim('\0');
                        break;
                }

                // Fields from offset 24 on are read for every type, and the operator code here
                // replaces the one read inside the switch.
                string CardSerial = data.Substring(24, 16).ToUpper();
                UserCode = Convert.ToInt32(data.Substring(40, 4), 16);
                string strUserName = Encoding.Default.GetString(StringToByte.strToToHexByte(data.Substring(44, 20)));
                UserName = strUserName.Trim('\0');
                // Amounts are in cents as 32-bit hex, e.g. "000003E8" is 1000, giving 10.00.
                double ChargeMoney = Convert.ToInt32(data.Substring(64, 8), 16) / 100.0;
                double PactMoney = Convert.ToInt32(data.Substring(72, 8), 16) / 100.0;
                // Times are 20-byte text fields sent as hex and must be in a form
                // `Convert.ToDateTime` accepts, or the save throws and is logged.
                string InTime = data.Substring(80, 40).Trim('\0');
                InTime = Encoding.Default.GetString(StringToByte.strToToHexByte(InTime)).Trim('\0');
                string ChargeDate = data.Substring(120, 40).Trim('\0');
                ChargeDate = Encoding.Default.GetString(StringToByte.strToToHexByte(ChargeDate)).Trim('\0');

                // Rule and rule-detail IDs are one byte each at chars 160–163, so a request needs
                // at least 164 hex characters.
                int RuleID = Convert.ToInt32(data.Substring(160, 2), 16);
                int RuleDetailID = Convert.ToInt32(data.Substring(162, 2), 16);
                #region  判断是否已收费
                bool isCharge = false;
                // A record already saved for the same key and charge time counts as success, so a
                // resent request returns true without saving a second time.
                if (SerialNo != string.Empty)
                {
                    isCharge = Is_Charge(strType, SerialNo, ChargeDate);
                    if (isCharge)
                    {
                        LogFile.WriteLogMessage("手持机收费，卡号:" + SerialNo + "已经收费,不重复保存。");
                        return true;
                    }

                }

                if (CarCode != string.Empty)
                {
                    isCharge = Is_Charge(strType, CarCode, ChargeDate);

                    if (isCharge)
                    {
                        LogFile.WriteLogMessage("手持机收费，车牌号:" + CarCode + "已经收费,不重复保存。");
                        return true;
                    }
                }
                #endregion
                int ChargeRuleID = 0;
                int parkingID = 0;
                int ChannelID = 0;
                // Card requests look up the entry record by serial; plate requests use plate and
                // entry time. When nothing is found, rule, lot and channel stay 0 and the plate
                // stays as sent.
                RALNONO_Parking.Model.tc_usercrdtm_in inModel = SerialNo != string.Empty ? bll_UserCrdtmIn.GetModelBySerial(SerialNo) : bll_UserCrdtmIn.GetModelByCarCode(CarCode, Convert.ToDateTime(InTime));

                if (inModel != null)
                {
                    ChargeRuleID = inModel.ChargeRuleID;
                    parkingID = inModel.ParkingLotID;
                    ChannelID = inModel.ChannelID;
                    CarCode = inModel.CarCode;
                }
                ParkingChargeClass chargeClass = new ParkingChargeClass();
                ChargeClassModelEx chargeModel = new ChargeClassModelEx();
                chargeModel.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                chargeModel.InvoiceType = 2;
               
                // Saves as a temporary-vehicle charge: the first amount is charge minus the
                // contract amount, and stay time runs from entry to the current clock, not to the
                // sent charge time.
                bool result = ret = chargeClass.Save_BusinessByCarCode((int)CardType.临时车, Convert.ToDecimal(ChargeMoney) - Convert.ToDecimal(PactMoney), Convert.ToDecimal(PactMoney), "", Convert.ToDateTime(ChargeDate), CarCode, UserCode, 3, ChannelID, parkingID, Convert.ToDateTime(InTime), RuleID, Get_StopTime(DateTime.Now, Convert.ToDateTime(InTime)), CardSerial, Convert.ToDecimal(ChargeMoney), new Decimal(0), new Decimal(0), chargeModel, "");
                if (result)
                {
                    string msg = string.Format("卡号:{0},管理员:{1},管理员名称:{2},收费金额:{3},入场时间:{4},收费时间:{5}", SerialNo, UserCode, UserName, ChargeMoney, InTime, ChargeDate);
                    LogFile.WriteLogMessage("手持机保存收费信息成功，" + msg);
                }
                else
                {
                    LogFile.WriteLogMessage("手持机保存收费信息失败。");
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("保存手持机收费记录失败," + ex.ToString());
            }

            // Stays false when saving fails or any parse or database step throws.
            return ret;

        }
        #endregion
        #region 获得手持机提示信息
        public string Get_MobileInfo(int strType)
        {
            string ret = string.Empty;
            tc_mobileinfo bll_mobileinfo = new tc_mobileinfo();
            string Info = string.Empty;
            DataSet ds = bll_mobileinfo.GetList("");
            // Only the first row of the prompt table is used; a type other than 0 or 1, or no
            // rows, yields an empty string.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                switch (strType)
                {
                    case 0:
                        Info = ds.Tables[0].Rows[0]["MainInfo"].ToString();
                        break;
                    case 1:
                        Info = ds.Tables[0].Rows[0]["ChargeInfo"].ToString();
                        break;
                }
            }
            // The text is encoded with the system default code page and returned as a hex string,
            // so the caller can frame it directly.
            byte[] btByte = Encoding.Default.GetBytes(Info);
            ret = StringToByte.byteToHexStr(btByte, btByte.Length);
            return ret;
        }

        #endregion
        #region 收费重复判断
        private bool Is_Charge(string strType, string SerialOrCarCode, string ChargeDt)
        {
            bool ret = false;
            string strWhere = string.Empty;
            // Type "1" matches on card serial, anything else on plate; both compare the charge
            // time as text.
            if (strType == "1")
                strWhere = "Serial='" + SqlEscape(SerialOrCarCode) + "' and ChargeDate='" + SqlEscape(ChargeDt) + "'";
            else
                strWhere = "CarCode='" + SqlEscape(SerialOrCarCode) + "' and ChargeDate='" + SqlEscape(ChargeDt) + "'";
            RALNONO_Parking.BLL.tc_chargerecordinfo bll_chargeRecord = new RALNONO_Parking.BLL.tc_chargerecordinfo();
            DataSet ds = bll_chargeRecord.GetList(strWhere);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                ret = true;
            }
            return ret;
        }

        private static string SqlEscape(string value)
        {
            // Doubles single quotes so a value cannot end the quoted literal in the where clause;
            // null passes through.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
        #region 计算停车时长
        public string Get_StopTime(DateTime CurrentTime, DateTime InTime)
        {
            string retString = null;

            // `Duration` makes the gap absolute, so swapping the two times gives the same text.
            TimeSpan tsCurrent = new TimeSpan(CurrentTime.Ticks);
            TimeSpan tsIn = new TimeSpan(InTime.Ticks);
            //由收费时间和入口时间，获得时间间隔
            TimeSpan tsStopTime = tsCurrent.Subtract(tsIn).Duration();

            // Under a day the result drops zero units from the front: 3h0m gives "3小时0分钟", 0h5m
            // gives "5分钟", 0h0m42s gives "42秒"; over a day seconds are omitted.
            if (tsStopTime.Days == 0)
            {
                retString = tsStopTime.Hours.ToString() + "小时" + tsStopTime.Minutes.ToString() + "分钟";

                if (tsStopTime.Hours == 0)
                {
                    retString = tsStopTime.Minutes.ToString() + "分钟";
                    if (tsStopTime.Minutes == 0)
                    {
                        retString = tsStopTime.Seconds.ToString() + "秒";
                    }
                }

            }
            else
            {
                retString = tsStopTime.Days.ToString() + "天" + tsStopTime.Hours.ToString() + "小时" + tsStopTime.Minutes.ToString() + "分钟";
            }
            return retString;
        }
        #endregion

    }
}
