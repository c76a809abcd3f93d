/*
 * Turns binary request bodies from self-service payment terminals into database lookups, fee
 * calculations and payment actions, and packs every answer into a byte array of fixed-width,
 * zero-padded fields. One instance carries session state between calls. A count request fills
 * AllURecords and a later page request slices it. A fee query (ChargeCarFromFeeByCarcode,
 * ChargeCarFromFeeByCode, ChargeCarFromFeeBySeries) calls ReInit to store the current in-park
 * record, the amount due and a fresh ReliefOnline, and the payment, relief, QR-code and invoice
 * handlers check what they receive against that stored record. Images move in two steps each way,
 * a total call followed by offset-based chunk calls, and heartbeats turn device status bytes into
 * alarm rows and refresh the shared static ConnectInfo table.
 */
using RALNONO_Parking.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALNONO_Parking.Model;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using PakingVideo_ParkingCharge;
using System.ServiceModel;
using System.Data;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using WxAliLib;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using RALNONO_Parking.Commons.CommonData;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.CommonInterface;
using RALNONO_Parking.Commons.CommonBusiness;
using ObviTix.Entity;
using Util;

namespace ObviTix
{
    /// <summary>
    /// Handlers read state that earlier handlers left behind: the search list, the current record,
    /// the amounts and the image buffers. A request sequence therefore only works when all of its
    /// calls reach the same instance. Nothing in this class locks that per-instance state, so
    /// concurrent calls on one instance can interleave their changes; only ConnectInfo and
    /// OrderSucessList are static and shared across instances.
    /// </summary>
    public class ProcessRequets__PM15TcpService
    {
        #region 字段

        /// <summary>
        /// 图片流
        /// </summary>
        public Image[] CarNumberImages = null;

        /// <summary>
        /// Whole image file loaded by DownImageTotal. DownImageDetail hands it out in chunks
        /// starting at imageIndex, and it stays null when DownImageTotal found no file.
        /// </summary>
        private byte[] imageByte = null;
        /// <summary>
        /// Offset of the next image byte DownImageDetail will send. DownImageTotal resets it to
        /// zero, and each chunk advances it by the chunk length.
        /// </summary>
        private int imageIndex = 0;


        /// <summary>
        /// Maps car code followed by the 14-digit entry time (yyyyMMddHHmmss) to a stored image
        /// name. BindCarImage fills it for every page served, Init clears it when a new search
        /// starts, and DownImageTotal reads it to build the file path. A page must therefore be
        /// fetched before its images can be downloaded.
        /// </summary>
        private ConcurrentDictionary<string, string> imgNamesHt = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Name of the image being uploaded, taken from the 16-byte field in UpdateImageTotal.
        /// ByteToImageFile uses it to pick the folder and file name once the last chunk arrives.
        /// </summary>
        private string UpdateImageName = string.Empty;
        /// <summary>
        /// Upload buffer sized by UpdateImageTotal to the announced total length. UpdateImageDetail
        /// copies each chunk into it at the chunk's own offset, and a new UpdateImageTotal call
        /// discards any partly filled buffer.
        /// </summary>
        private byte[] UpdateImageBytes = null;
        /// <summary>
        /// Counts consecutive heartbeats whose rebuilt alarm text equals the previous text. When it
        /// reaches 50 the alarm is broadcast again and the count restarts at zero, so a lasting
        /// fault is repeated roughly every fifty heartbeats instead of on every one.
        /// </summary>
        public int sameHeartbeatMessageTimes = 0;

        /// <summary>
        /// 心跳报警信息
        /// </summary>
        public string heartbeatMessage_now = string.Empty;

        /// <summary>
        /// 收费机连接信息
        /// </summary>
        public static ConcurrentDictionary<string, MachineConnectInfo> ConnectInfo = new ConcurrentDictionary<string, MachineConnectInfo>();

        /// <summary>
        /// Station helper. Get_DeviceIDByStationNo maps a terminal number to the device ID stored
        /// with charge records, and GetModelList supplies the station name and channel for alarms.
        /// </summary>
        RALNONO_Parking.BLL.pb_station bll_station = new RALNONO_Parking.BLL.pb_station();

        /// <summary>
        /// Charge-record helper used to find earlier records by evidence and charge time, both when
        /// choosing a payment source in Save_ChargeRecord and when DoInvoice looks for records to
        /// invoice.
        /// </summary>
        RALNONO_Parking.BLL.tc_chargerecordinfo bll_business = new RALNONO_Parking.BLL.tc_chargerecordinfo();

        /// <summary>
        /// In-park record helper. Save_ChargeRecord looks the record up by serial when a barcode or
        /// card serial arrived, and by plate otherwise.
        /// </summary>
        RALNONO_Parking.BLL.tc_usercrdtm_in bll_UserCrdtmIn = new RALNONO_Parking.BLL.tc_usercrdtm_in();

        /// <summary>
        /// Supplies the entry record ID that Save_ChargeRecord passes along when it saves a
        /// non-cash payment.
        /// </summary>
        RALNONO_Parking.BLL.tc_usercrdtm bllusercrdtm = new RALNONO_Parking.BLL.tc_usercrdtm();

        /// <summary>
        /// 自助机标签名和记录集合
        /// </summary>
        public Collection<UserCrdtm_In> AllURecords;

        /// <summary>
        /// 记录集合
        /// </summary>
        public List<UserCrdtm_In> URecords;


        /// <summary>
        /// Shared instance that writes business records (Save_BusinessByCarCode,
        /// Save_NotCashPayInfo, AddBillDataRecord). The fee-query handlers do not use it for the
        /// fee itself; they create their own local ParkingChargeClass for each calculation.
        /// </summary>
        ParkingChargeClass charge = new ParkingChargeClass();
        /// <summary>
        /// Time of the last fee query, cut to whole seconds. Later handlers use it as the pay time,
        /// as the base for stop-time and trade numbers, and as the fallback when a received time
        /// cannot be parsed. It keeps its default value until a fee-query handler has run on this
        /// instance.
        /// </summary>
        DateTime lastOutTime = new DateTime();
        /// <summary>
        /// Amount due from the last fee query, clamped at zero and stored through ReInit.
        /// Save_ChargeRecord compares it with cash plus discount to spot a partial payment, and
        /// WxALiPay compares it with paid plus relief before logging a mismatch.
        /// </summary>
        decimal ReceivableAmount = 0;
        decimal ReductionMoney = 0;
        decimal PaidMoney = 0;
        /// <summary>
        /// Set by ReInit from the total-received value of the last fee calculation. ConfirmValidJM
        /// answers 1 only while it is above zero.
        /// </summary>
        decimal CurrentReceivedAmount = 0m;
        decimal CurrentUsedReceivedAmount = 0m;
        /// <summary>
        /// In-park record found by the last fee query, or null when none was found.
        /// Save_ChargeRecord, CaluteReduceMoney, WxALiPay, GetPayCode and GetInvoiceQRCodeUrl only
        /// go ahead when the evidence they receive matches it, so a fee query must come before any
        /// of them.
        /// </summary>
        RALNONO_Parking.Model.tc_usercrdtm_in modelusercrdtm_in = null;

        /// <summary>
        /// Relief state for the current record, rebuilt by every ReInit from the record and the
        /// amounts. It supplies relief names and totals, and SaveReliefRecord writes its rows after
        /// a successful charge.
        /// </summary>
        ReliefOnline reliefOnline = null;

        /// <summary>
        /// 支付宝 支付信息
        /// </summary>
        public PayMessage PayMessage_Ali = new PayMessage();

        /// <summary>
        /// 微信 支付信息
        /// </summary>
        public PayMessage PayMessage_Wx = new PayMessage();

        /// <summary>
        /// 银商 支付信息
        /// </summary>
        public PayMessage PayMessage_YinShang = new PayMessage();

        // 预约结果集合
        public static ConcurrentDictionary<string, bool> OrderSucessList = new ConcurrentDictionary<string, bool>();

        #endregion 字段

        #region TCPIP通讯解析

        /// <summary>
        /// Called at the start of both search-count handlers. Without it, image names and records
        /// from an earlier search would remain, and a later page or image request could pick up
        /// entries that no longer belong to the list.
        /// </summary>
        void Init()
        {
            //图片名称集合
            imgNamesHt.Clear();
            AllURecords = new Collection<UserCrdtm_In>();
        }

        /// <summary>
        /// 搜索车辆-内部 获取记录总数
        /// </summary>
        /// <param name="carNumber">车牌</param>
        /// <param name="beginDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>搜索记录的个数</returns>
        public byte[] SearchCarFromInnerTotalCount(string carNumber, DateTime? beginDate, DateTime? endDate)
        {
            // Two-byte reply holding the number of matches. The matching records themselves stay
            // in AllURecords, where SearchCarFromFee later takes one page at a time.
            byte[] data = new byte[2];
            try
            {
                // Must run first: it replaces AllURecords with an empty collection before the
                // three sources are appended.
                Init();

                ParkingRecordFilter filter = new ParkingRecordFilter();

                // Turns the plate pattern into a LIKE-style text, so '*' in the terminal's input
                // works as a wildcard. An empty pattern gives an empty string.
                filter.CarNumber = BuildInnerCarNumber(carNumber);
                if (beginDate.HasValue)
                    filter.BeginInTime = beginDate;
                if (endDate.HasValue)
                    filter.EndInTime = endDate;

                // Running 1-based number across all three sources. It is only provisional, because
                // the list is renumbered after the sort below.
                int index = 1;
                //视频识别区域车场记录
                Collection<AreaVideoRecord> ars = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindByFilterAreaVideoRecord(filter);
                // A null result from any source is skipped rather than treated as an error, so
                // missing data from one source still lets the others appear.
                if (ars != null)
                {
                    foreach (AreaVideoRecord ar in ars)
                    {
                        UserCrdtm_In b = new UserCrdtm_In();
                        b.CarCode = ar.LicensePlateNumber;
                        b.CrdTm =Convert.ToDateTime(ar.InTime);
                        b.AreaName = ar.AreaName;
                        b.orderId = index;
                        // Area and camera records carry an image name. BindCarImage later
                        // registers it under the car code plus entry time so that DownImageTotal
                        // can find the file.
                        b.CarImage = ar.ImgName;
                        AllURecords.Add(b);
                        index++;
                    }
                }

                //泊车机入场记录
                if (string.IsNullOrEmpty(filter.CarNumber) && filter.BeginInTime.HasValue)
                {
                    // Stop-sign records are only added when no plate pattern was given but a start
                    // date was, that is, for a date-only search. The filter's end date, if any,
                    // also applies.
                    Collection<TerminalStopSignRecord> tssrs = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindtByFilterTerminalStopSignRecord(filter);
                    if (tssrs != null)
                    {
                        foreach (TerminalStopSignRecord tssr in tssrs)
                        {
                            UserCrdtm_In b = new UserCrdtm_In();

                            // The stop-sign number is used as the car code for these rows, and no
                            // image name is set. SearchCarFromFee later sends it in the 16-byte
                            // plate slot.
                            b.CarCode = tssr.StopSignNumber;
                            b.CrdTm = Convert.ToDateTime(tssr.InTime);
                            b.AreaName = tssr.AreaName;
                            b.orderId = index;
                            AllURecords.Add(b);
                            index++;
                        }
                    }
                }
                //视频相机记录
                Collection<CameraRecord> crs = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindByFilterCameraRecord(filter, string.Empty);
                // Camera records are appended last. Because the list is sorted afterwards, the
                // order of the sources only decides ties between equal entry times.
                if (crs != null)
                {
                    foreach (CameraRecord cr in crs)
                    {
                        UserCrdtm_In b = new UserCrdtm_In();
                        b.CarCode = cr.LicensePlateNumber;
                        b.CrdTm = Convert.ToDateTime(cr.InTime);
                        b.AreaName = cr.AreaName;
                        // ParkingNo is copied only when the camera record has a Parking object.
                        // Otherwise it stays null, and SearchCarFromFee sends zeros in the parking
                        // slot.
                        if (cr.Parking != null)
                            b.ParkingNo = cr.Parking.ParkingNo;
                        b.orderId = index;
                        b.CarImage = cr.ImgName;
                        AllURecords.Add(b);
                        index++;
                    }
                }

                // Newest entry first. LINQ ordering is stable, so records with the same entry time
                // keep the order in which the sources were appended.
                AllURecords = new Collection<UserCrdtm_In>(AllURecords.OrderByDescending(b => b.CrdTm).ToList());
                // orderId becomes the 1-based position after sorting. SearchCarFromFee selects a
                // page by comparing orderId with page boundaries, so this renumbering has to
                // happen before any page request.
                for (int i = 0; i < AllURecords.Count; i++)
                    AllURecords[i].orderId = i + 1;//分页按排序后的序号取
                // The count is written as at least four hex digits and packed into the two reply
                // bytes, so 300 records give the text 012C. Counts above 65535 need more digits
                // than the two-byte field holds.
                data = StringToByte.strToToHexByte(AllURecords.Count.ToString("X2").PadLeft(4, '0'));
            }
            catch (Exception err)
            {
                // The exception is rethrown wrapped, keeping the original message and inner
                // exception. No reply is built here, so the caller decides what the terminal
                // receives.
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// 搜索车辆-从Fee数据库 获取记录总数
        /// </summary>
        /// <param name="numbers">车牌明文</param>
        /// <param name="beginDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>搜索记录的个数</returns>
        public byte[] SearchCarFromFeeTotalCount(string numbers, DateTime? beginDate, DateTime? endDate)
        {
            // Same two-byte count reply as the inner search, but the records come from the fee
            // database through a WHERE clause rather than from the three parking-record sources.
            byte[] data = new byte[2];
            try
            {
                Init();
                // The clause uses either the plate pattern or, when there is none, the date range;
                // never both.
                string where = BuildFeeDbSqlWhere(numbers, beginDate, endDate);
                // The returned collection replaces AllURecords as a whole. No renumbering happens
                // here, so paging in SearchCarFromFee relies on the orderId values that
                // SearchCarFormFee assigns.
                AllURecords = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.SearchCarFormFee(where);

                // Same count encoding as the inner search: four hex digits in two bytes, so 12
                // records give 000C.
                data = StringToByte.strToToHexByte(AllURecords.Count.ToString("X2").PadLeft(4, '0'));
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// Every kept character is followed by %, and '*' is dropped. For example 'A*12' becomes
        /// 'A%1%2%'. No leading % is added, unlike BuildFeeDbSqlWhere. Null or empty input returns
        /// an empty string, which the stop-sign branch of the inner search reads as "no plate
        /// given".
        /// </summary>
        private string BuildInnerCarNumber(string numbers)
        {
            string where = "";
            if (!string.IsNullOrEmpty(numbers))
            {
                foreach (char c in numbers)
                {
                    if (c == '*')
                        continue;
                    where += c + "%";
                }
            }
            return where;
        }

        /// <summary>
        /// Builds a SQL condition text. It always excludes rows whose CarCode is the no-plate
        /// marker text or starts with openid. It then adds a plate pattern, or, when no pattern is
        /// given and a start date exists, a CrdTm BETWEEN range. The dates are written with the
        /// default DateTime ToString, so their text follows the current culture settings.
        /// </summary>
        private string BuildFeeDbSqlWhere(string numbers, DateTime? beginDate, DateTime? endDate)
        {

            string where = " (CarCode != '无车牌' and CarCode NOT like 'openid%') ";


            // Pattern form: a leading %, then each character followed by %, with '*' skipped and a
            // single quote doubled. For example A'1 becomes LIKE '%A%''%1%'.
            if (!string.IsNullOrEmpty(numbers))
            {
                where += " AND CarCode LIKE '%";
                foreach (char c in numbers)
                {
                    if (c == '*')
                        continue;
                    where += (c == '\'' ? "''" : c.ToString()) + "%";
                }
                where += "'";
            }
            else if (beginDate.HasValue)
            {
                where += " AND CrdTm between '" + beginDate + "' AND '" + endDate + "'";
            }

            return where;

        }



        /// <summary>
        /// 搜索车辆-从付费系统数据库
        /// </summary>
        /// <param name="recvData">数据内容</param>
        /// <param name="Command">数据长度</param>
        /// <returns>搜索记录集合部分</returns>
        public byte[] SearchCarFromFee(byte[] recvData, int Command)
        {
            // Builds one page of the list in AllURecords. The reply holds the two echoed order
            // bytes, a one-byte record count, and then fixed-size records. Each record is 35 bytes
            // (plate 16, time 7, region 4, parking 8), or 67 bytes when Command is 56, which adds
            // a 32-byte area name.
            byte[] data = null;
            try
            {
                // Number of records actually placed on this page. It can be lower than the
                // requested page size on the last page, or zero.
                int pageCount = 0; //每次的明细统计数量

                int temp = 0;
                byte[] searchOrder = new byte[2];

                // The request starts with two order bytes that are echoed back unchanged, followed
                // by one byte that gives the page size.
                Array.Copy(recvData, temp, searchOrder, 0, searchOrder.Length);
                temp += searchOrder.Length;

                byte[] perGroupSize = new byte[1];
                Array.Copy(recvData, temp, perGroupSize, 0, perGroupSize.Length);
                // Both fields are read as hexadecimal numbers. Bytes 00 14 give 20, and 0A gives a
                // page size of 10.
                int orderCount = Convert.ToInt32(StringToByte.byteToHexStr(searchOrder, searchOrder.Length), 16);
                int pageSize = Convert.ToInt32(StringToByte.byteToHexStr(perGroupSize, perGroupSize.Length), 16);
                // Page number is orderCount divided by pageSize, rounded up. For example, 20 and
                // 10 give 2, and 21 and 10 give 3. A page size of zero throws here, and the error
                // is rethrown below.
                int pageIndex=  orderCount / pageSize + (orderCount % pageSize > 0 ? 1 : 0); ;

                // First allocation sized for a full page. It is replaced below once the real
                // number of selected records is known.
                if (Command == 56)
                {
                    data = new byte[3 + 67 * pageSize];
                }
                else
                {
                    data = new byte[3 + 35 * pageSize];
                }

                // Keeps records whose orderId lies above pageIndex*pageSize and at most
                // (pageIndex+1)*pageSize. With orderCount 20 and pageSize 10, pageIndex is 2 and
                // ids 21 to 30 are taken.
                List<UserCrdtm_In> tmp = (from c in AllURecords where (c.orderId > pageIndex * pageSize && c.orderId <= (pageIndex + 1) * pageSize) select c).ToList();

                // URecords holds only this page. BindCarImage reads it right after this line, and
                // it stays available as a public field.
                URecords = tmp;//截取后的本页记录集合
                pageCount = URecords.Count;

                // Registers this page's image names before the reply is built, so that
                // DownImageTotal calls for these rows can find their files.
                BindCarImage(pageCount);

                // Final size uses the number of records actually selected, so a short or empty
                // page gives a shorter reply: for example, 3 records with Command 56 give 3 + 3*67
                // = 204 bytes.
                if (Command == 56)
                {
                    data = new byte[3 + 67 * pageCount];
                }
                else
                {
                    data = new byte[3 + 35 * pageCount];
                }

                temp = 0;
                // Order bytes are echoed first so the terminal can match the reply to its request.
                searchOrder.CopyTo(data, temp);
                temp += searchOrder.Length;

                byte[] searchResult = new byte[1];
                // The count always fits one byte, because it never exceeds pageSize, which itself
                // came from one byte.
                searchResult = StringToByte.strToToHexByte(pageCount.ToString("x2").PadLeft(2, '0'));
                searchResult.CopyTo(data, temp);
                temp += searchResult.Length;

                foreach (UserCrdtm_In ui in URecords)
                {
                    // Plate text goes into a zero-filled 16-byte slot. Encoding.Default output
                    // longer than 16 bytes makes CopyTo throw, and the outer catch then rethrows
                    // for the whole page.
                    byte[] NameBytes = new byte[16];
                    byte[] GransBytes = Encoding.Default.GetBytes(ui.CarCode);
                    GransBytes.CopyTo(NameBytes, 0);
                    NameBytes.CopyTo(data, temp);
                    temp += NameBytes.Length;

                    byte[] DateTime = new byte[7];
                    // Entry time as 14 digits in yyyyMMddHHmmss form, packed two digits per byte
                    // into 7 bytes.
                    DateTime = StringToByte.strToToHexByte(Convert.ToDateTime(ui.CrdTm).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                    DateTime.CopyTo(data, temp);
                    temp += DateTime.Length;
                    // Offset just past this record's trailing fields: 12 bytes (region 4 plus
                    // parking 8), or 44 bytes when Command is 56 because of the extra 32-byte
                    // area. The catch below jumps here.
                    int recordEnd = temp + (Command == 56 ? 44 : 12);//本条记录车行区、车位号（及区域）之后的位置
                    try
                    {
                        // A record without an area name gets its area and parking number from the
                        // latest camera or area-video record for that car. The no-plate marker
                        // skips this lookup and goes to the else branch, which leaves the fields
                        // empty.
                        if (ui.CarCode != "无车牌" && ui.AreaName == null)
                        {
                            string AreaName = string.Empty;
                            string ParkingNumber = string.Empty;
                            int Floor = 1;
                            // Floor is returned but not sent. The area may come from either record
                            // type, while the parking number only comes from a camera record.
                            GetParkingNoInfo(ui.CarCode, out AreaName, out ParkingNumber, out Floor);

                            byte[] Region = new byte[4];
                            if (!string.IsNullOrEmpty(AreaName))
                            {
                                // With Command 56 the 4-byte region stays zero and the full name
                                // goes into the 32-byte field written below instead.
                                if (Command != 56)
                                {//新的终端3.0 不需要只发4个字节的车行区
                                    byte[] tmpRegion = Encoding.Default.GetBytes(AreaName);
                                    tmpRegion.CopyTo(Region, 0);
                                }

                            }
                            // The region slot is written even when it is empty, so every record
                            // keeps its fixed length and the terminal can read them at fixed
                            // steps.
                            Region.CopyTo(data, temp);
                            temp += Region.Length;

                            byte[] ParkingNo = new byte[8];
                            if (!string.IsNullOrEmpty(ParkingNumber))
                            {
                                byte[] tmpParkingNo = Encoding.Default.GetBytes(ParkingNumber);
                                tmpParkingNo.CopyTo(ParkingNo, 0);
                            }
                            ParkingNo.CopyTo(data, temp);
                            temp += ParkingNo.Length;

                            // Only the 67-byte layout has this trailing 32-byte area-name field.
                            if (Command == 56)
                            {
                                byte[] Areabyte = new byte[32];
                                if (!string.IsNullOrEmpty(AreaName))
                                {
                                    byte[] tmpAreabyte = Encoding.Default.GetBytes(AreaName);
                                    tmpAreabyte.CopyTo(Areabyte, 0);
                                }
                                Areabyte.CopyTo(data, temp);
                                temp += Areabyte.Length;
                            }

                        }
                        else
                        {
                            // Either the record already carries an area name, or its plate is the
                            // no-plate marker. The values come from the record itself, and for the
                            // marker all three fields stay zero.
                            byte[] Region = new byte[4];
                            // Both conditions are needed: a no-plate row with an area name still
                            // sends an empty region.
                            if (ui.AreaName != null && ui.CarCode != "无车牌")
                            {
                                if (Command != 56)
                                {//新的终端3.0 不需要只发4个字节的车行区
                                    byte[] tmpRegion = Encoding.Default.GetBytes(ui.AreaName.ToString());
                                    tmpRegion.CopyTo(Region, 0);
                                }

                            }
                            Region.CopyTo(data, temp);
                            temp += Region.Length;

                            byte[] ParkingNo = new byte[8];
                            if (ui.ParkingNo != null && ui.CarCode != "无车牌")
                            {
                                byte[] ParkingInfo = Encoding.Default.GetBytes(ui.ParkingNo.ToString());
                                ParkingInfo.CopyTo(ParkingNo, 0);
                            }
                            ParkingNo.CopyTo(data, temp);
                            temp += ParkingNo.Length;

                            if (Command == 56)
                            {
                                byte[] Areabyte = new byte[32];
                                if (ui.AreaName != null && ui.CarCode != "无车牌")
                                {
                                    byte[] tmpAreabyte = Encoding.Default.GetBytes(ui.AreaName.ToString());
                                    tmpAreabyte.CopyTo(Areabyte, 0);
                                }
                                Areabyte.CopyTo(data, temp);
                                temp += Areabyte.Length;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If a field cannot be written, for example a 5-byte area name into the
                        // 4-byte region, the rest of this record stays zero. temp then jumps to
                        // recordEnd so the next record still starts at its own fixed offset.
                        temp = recordEnd;//字段写不下时留空，下一条记录仍从自己的位置开始
                    }
                }

            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// 查询内部车辆 返回指定车的信息
        /// </summary>
        /// <param name="DeviceNo">设备编号</param>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromInnerByCarcode(string DeviceNo, byte[] recvData, int Command)
        {
            // Location-only reply for an in-park car. It is 84 bytes, or 148 when Command is 58,
            // which adds two 32-byte area names. The fee fields in the middle are sent as zeros by
            // this handler.
            byte[] data = null;
            if (Command == 58)
            {
                data = new byte[148];
            }
            else
            {
                data = new byte[84];
            }
            try
            {

                // Request byte 0 is skipped. The plate follows in 16 bytes, with zero padding and
                // surrounding spaces removed.
                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[16];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);
                string CarCode = Encoding.Default.GetString(CardBytes);
                CarCode = CarCode.Replace("\0", "").Trim();
                temp += CardBytes.Length;

                byte[] tmpInTime = new byte[7];
                Array.Copy(recvData, temp, tmpInTime, 0, tmpInTime.Length);
                string queryDateTimeStr = StringToByte.byteToHexStr(tmpInTime, tmpInTime.Length);
                // The 7-byte time must read as a valid yyyyMMddHHmmss value. Otherwise ParseExact
                // throws and the whole call is rethrown without a reply.
                DateTime queryDateTime = DateTime.ParseExact(queryDateTimeStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);

                // A camera record is preferred. The area-video lookup only runs when no camera
                // record exists.
                CameraRecord cr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindCameraRecordByCarNumber(CarCode);
                AreaVideoRecord ar = new AreaVideoRecord();//视频航线的记录
                // ar starts as an empty object, so when a camera record was found ar is non-null
                // but unused. Every branch below tests cr before ar.
                if (cr == null)
                    ar = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindAreaVideoRecordByCarNumber(CarCode);
                // Station is the area node whose record ID equals the terminal number. A DeviceNo
                // that is not a whole number makes Convert.ToInt32 throw.
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                // The vehicle's node comes from whichever record was found. Without any record,
                // node stays null and its fields below are sent as zeros.
                if (cr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(cr.NodeID);
                else if (ar != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(ar.NodeId));

                //卡、条码、账单号
                temp = 0;
                // Output is written from offset 0, with temp tracking the next free byte. The
                // plate comes from the camera record or, failing that, the area-video record.
                byte[] nameBytes = new byte[16];

                if (cr != null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(cr.LicensePlateNumber);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                else if (ar != null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(ar.LicensePlateNumber);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                // With Command 58 the 4-byte area slots stay zero, and the full names go into the
                // 32-byte fields at the end of the reply.
                if (Command != 58)
                {
                    //出入口区
                    if (cr != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(cr.AreaName);
                        NameBytes.CopyTo(areaBytes, 0);
                    }
                    else if (ar != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(ar.AreaName);
                        NameBytes.CopyTo(areaBytes, 0);
                    }
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                // Both the node and its Area must exist; otherwise the type byte stays zero.
                if (node != null && node.Area != null)
                {
                    // ModelName must be numeric text. It is sent as one byte, so '12' becomes 0C,
                    // and non-numeric text throws.
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2").PadLeft(2, '0'));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                // The first position slot carries the terminal station's coordinates, and the
                // second slot further down carries the vehicle node's coordinates.
                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    // Each coordinate is multiplied by 10000, truncated, and sent as 8 hex digits
                    // in 4 bytes. For example 1.23456 becomes 12345, which is 00003039. A negative
                    // value gives the two's-complement digits.
                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Command != 58)
                {
                    if (Station != null && Station.Area != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                        NameBytes.CopyTo(outAreaBytes, 0);
                    }
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];
                if (Station != null && Station.Area != null)
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2").PadLeft(2, '0'));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                // Vehicle node coordinates, encoded the same way as the station's; the slot stays
                // zero when no node was found.
                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                // The parking number only comes from a camera record. Area-video records leave
                // this 8-byte slot zero.
                byte[] stopSignNumberBytes = new byte[8];
                if (cr != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(cr.ParkingNo);
                    NameBytes.CopyTo(stopSignNumberBytes, 0);
                }
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                // Entry time from whichever record was found, packed into 7 bytes. The slot stays
                // zero when neither exists.
                byte[] inTimeBytes = new byte[7];
                if (cr != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(cr.InTime).ToString("yyyyMMddHHmmss"));
                else if (ar != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(ar.InTime).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                // From here to the optional area names, every fee field (query time, rule, two
                // amounts, pay style, the Makle byte, two durations, inspection byte) is written
                // as zeros. The bytes are still written so the layout matches the fee variant of
                // this reply.
                byte[] queryTimeBytes = new byte[7];
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                Maklebytes.CopyTo(data, temp);
                temp += Maklebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;

                // Command 58 adds full area names: where the car is (from its record) and where
                // the terminal is (from the station's area).
                if (Command == 58)
                {
                    byte[] inSAreaBytes = new byte[32];
                    if (cr != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(cr.AreaName);
                        NameBytes.CopyTo(inSAreaBytes, 0);
                    }
                    else if (ar != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(ar.AreaName);
                        NameBytes.CopyTo(inSAreaBytes, 0);
                    }
                    inSAreaBytes.CopyTo(data, temp);
                    temp += inSAreaBytes.Length;

                    byte[] outSAreaBytes = new byte[32];
                    if (Station != null && Station.Area != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                        NameBytes.CopyTo(outSAreaBytes, 0);
                    }
                    outSAreaBytes.CopyTo(data, temp);
                    temp += outSAreaBytes.Length;
                }

            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// 查询从付费系统 返回指定车的信息
        /// </summary>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromFeeByCarcode(string DeviceNo, byte[] recvData, int Command)
        {
            // Same layout as the inner car-code query plus two trailing bytes (leave flag and
            // leave minutes): 86 bytes, or 150 with Command 58. Here the fee fields are filled
            // from a fee calculation, and the result becomes the session state used by the later
            // payment and relief handlers.
            byte[] data = null;
            if (Command == 58)
            {
                data = new byte[150];
            }
            else
            {
                data = new byte[86];
            }
            try
            {
                // Request layout matches the inner query: byte 0 skipped, then a 16-byte plate and
                // the 7-byte query time.
                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[16];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);
                string CarCode = Encoding.Default.GetString(CardBytes);
                CarCode = CarCode.Replace("\0", "").Trim();
                temp += CardBytes.Length;

                byte[] tmpInTime = new byte[7];
                Array.Copy(recvData, temp, tmpInTime, 0, tmpInTime.Length);
                string queryDateTimeStr = StringToByte.byteToHexStr(tmpInTime, tmpInTime.Length);
                DateTime queryDateTime = DateTime.ParseExact(queryDateTimeStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);

                CameraRecord cr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindCameraRecordByCarNumber(CarCode);
                AreaVideoRecord ar = new AreaVideoRecord();//视频航线的记录
                if (cr == null)
                    ar = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindAreaVideoRecordByCarNumber(CarCode);
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                if (cr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(cr.NodeID);
                else if (ar != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(ar.NodeId));//站点

                RALNONO_Parking.BLL.tc_usercrdtm_in ucin = new RALNONO_Parking.BLL.tc_usercrdtm_in();
                // The in-park record is found by plate together with the query time sent by the
                // terminal. A null result still goes through ReInit below, which clears the
                // previous car's state.
                RALNONO_Parking.Model.tc_usercrdtm_in model = ucin.GetModelByCarCode(CarCode,queryDateTime);

                ParkingChargeClass parkingCharge = new ParkingChargeClass();

                // Current time rounded down to whole seconds by a format round trip. It becomes
                // lastOutTime, the pay time that later payment, relief and invoice handlers rely
                // on.
                lastOutTime = DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                decimal totalChargeAmount = 0.0m;
                decimal ReceivableAmount = 0.0m;
                decimal freeAmount = 0.0m;
                int ChargeTypeId = 0;
                decimal ExemptionDuration = 0.0m;
                decimal ReductionDuration = 0.0m;
                decimal CardTimeDuration = 0.0m;
                decimal FreeChargeTimeDuration = 0.0m;
                decimal FreeBalanceDuration = 0.0m;
                int isLeaveNow = 1;
                // Default leave minutes when nothing is due or no checkout time exists.
                int TempLeaveTime = ConfigInfo.LeaveTime;
                List<DateTime> canCheckOutTimeList = new List<DateTime>();
                decimal TotalReceivedAmount = 0m;
                decimal currentUsedReceivedAmount = 0m;
                DateTime calcDateTime = lastOutTime;
                int DeviceSysID = bll_station.Get_DeviceIDByStationNo(DeviceNo);
                // Without a matching record no calculation runs: all amounts stay zero and all
                // durations and lists keep their initial values.
                if (model != null)
                    ReceivableAmount = parkingCharge.GetReceivableAmountByPM15(model, calcDateTime, ref totalChargeAmount, ref freeAmount, ref ChargeTypeId, ref ExemptionDuration, ref ReductionDuration, ref CardTimeDuration, ref canCheckOutTimeList, ref FreeChargeTimeDuration, ref FreeBalanceDuration, ref currentUsedReceivedAmount, ref TotalReceivedAmount, 0);

                // A negative result is clamped to zero before it is stored and sent, so the
                // terminal never receives a negative amount due.
                ReceivableAmount = ReceivableAmount < 0 ? 0 : ReceivableAmount;
                // ReInit replaces the session state even when model is null. The hisChargeMoney
                // argument is the sum of the two free durations, and the total received amount
                // becomes CurrentReceivedAmount for ConfirmValidJM.
                ReInit(model, ReceivableAmount, FreeChargeTimeDuration + FreeBalanceDuration, lastOutTime, TotalReceivedAmount, currentUsedReceivedAmount);

                // Only when nothing is due and at least one checkout time exists. The last
                // checkout time in the list starts the leave window.
                if ((canCheckOutTimeList != null) && (canCheckOutTimeList.Count > 0) && (ReceivableAmount <= 0))
                {
                    TimeSpan ts = lastOutTime - DateTime.Parse(canCheckOutTimeList[canCheckOutTimeList.Count - 1].ToString("yyyy-MM-dd HH:mm:ss"));
                    if (ts.TotalMinutes <= ConfigInfo.LeaveTime)
                    {
                        isLeaveNow = 0;
                        // Minutes left in the window, rounded up. With LeaveTime 15 and 6.5
                        // minutes elapsed this gives ceil(8.5) = 9. Past the window the full
                        // LeaveTime is sent. In both cases isLeaveNow becomes 0; otherwise it
                        // stays 1.
                        TempLeaveTime = (int)Math.Ceiling(ConfigInfo.LeaveTime-ts.TotalMinutes);
                    }
                    else
                    {
                        isLeaveNow = 0;
                        TempLeaveTime = ConfigInfo.LeaveTime;
                    }
                }

                //车牌、卡号
                temp = 0;
                byte[] nameBytes = new byte[16];

                // The plate comes from the in-park record, not from the request, so an unmatched
                // query sends an all-zero plate.
                if (model != null&&model.CarCode!=null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(model.CarCode);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                if (Command != 58)
                {
                    //出入口区
                    if (cr != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(cr.AreaName);
                        NameBytes.CopyTo(areaBytes, 0);
                    }
                    else if (ar != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(ar.AreaName);
                        NameBytes.CopyTo(areaBytes, 0);
                    }
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                if (node != null && node.Area != null)
                {
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2").PadLeft(2, '0'));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Command != 58)
                {
                    if (Station != null && Station.Area != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                        NameBytes.CopyTo(outAreaBytes, 0);
                    }
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];

                // Unlike the inner variant, an empty ModelName is skipped here instead of throwing
                // in Convert.ToInt32.
                if (Station != null && Station.Area != null && !string.IsNullOrEmpty(Station.Area.ModelName))
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2").PadLeft(2, '0'));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                byte[] stopSignNumberBytes = new byte[8];
                if (cr != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(cr.ParkingNo);
                    NameBytes.CopyTo(stopSignNumberBytes, 0);
                }
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                // Entry time comes from the in-park record's Crdtm, the same time the fee was
                // calculated from.
                byte[] inTimeBytes = new byte[7];
                if (model != null)
                    inTimeBytes = StringToByte.strToToHexByte(model.Crdtm.ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                byte[] queryTimeBytes = new byte[7];
                // The query-time slot carries lastOutTime, the moment the fee was calculated,
                // rather than the time the terminal sent.
                queryTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(lastOutTime).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                if (model != null)
                {
                    // A rule ID above 1000 cannot fit the one-byte field, so 155 is sent instead.
                    // Smaller IDs must stay within 0 to 255.
                    int ChargeTypeID = model.ChargeRuleID > 1000 ? 155 : model.ChargeRuleID;
                    regulationIDbytes = StringToByte.strToToHexByte(ChargeTypeID.ToString("x2").PadLeft(2, '0'));
                }
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                // Amounts are sent as hundredths in 8 hex digits with the sign removed. For
                // example 12.34 gives 1234 = 000004D2, and -5.00 gives 500. The cast truncates, so
                // 12.345 also gives 1234.
                ToBePaidbytes = StringToByte.strToToHexByte((int)(100 * totalChargeAmount) >= 0 ? ((int)(100 * totalChargeAmount)).ToString("x2").PadLeft(8, '0') : ((int)(100 * totalChargeAmount) * -1).ToString("x2").PadLeft(8, '0'));
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                // This second amount slot carries the clamped amount due, the same value stored in
                // ReceivableAmount.
                ConvenientRefundbytes = StringToByte.strToToHexByte((int)(100 * ReceivableAmount) >= 0 ? ((int)(100 * ReceivableAmount)).ToString("x2").PadLeft(8, '0') : ((int)(100 * ReceivableAmount) * -1).ToString("x2").PadLeft(8, '0'));
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                // Durations are truncated to whole numbers. One-byte slots hold 0 to 255, and the
                // 4-byte slots below take 8 hex digits.
                PayStylebytes = StringToByte.strToToHexByte(((int)ExemptionDuration).ToString("x2").PadLeft(2, '0'));
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                // Charge type ID from the fee calculation, in one byte.
                Maklebytes = StringToByte.strToToHexByte(ChargeTypeId.ToString("x2").PadLeft(2, '0'));
                Maklebytes.CopyTo(data, temp);
                temp += Maklebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes = StringToByte.strToToHexByte(((int)ReductionDuration).ToString("x2").PadLeft(8, '0'));
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes = StringToByte.strToToHexByte(((int)CardTimeDuration).ToString("x2").PadLeft(8, '0'));
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes = StringToByte.strToToHexByte(((int)FreeChargeTimeDuration).ToString("x2").PadLeft(2, '0'));
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;

                byte[] Backdoorbytes = new byte[1];
                // Leave flag: 0 when the leave-window branch above ran, 1 otherwise.
                Backdoorbytes[0] = (byte)isLeaveNow;
                Backdoorbytes.CopyTo(data, temp);
                temp += Backdoorbytes.Length;

                byte[] Substantialbytes = new byte[1];
                // Casting to byte keeps only the low 8 bits, so a LeaveTime of 300 would be sent
                // as 44.
                Substantialbytes[0] = (byte)TempLeaveTime;
                Substantialbytes.CopyTo(data, temp);
                temp += Substantialbytes.Length;

                // Same optional full area names as in the inner variant, which is why the 150-byte
                // reply is exactly 64 bytes longer.
                if (Command == 58)
                {
                    byte[] inSAreaBytes = new byte[32];
                    if (cr != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(cr.AreaName);
                        NameBytes.CopyTo(inSAreaBytes, 0);
                    }
                    else if (ar != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(ar.AreaName);
                        NameBytes.CopyTo(inSAreaBytes, 0);
                    }
                    inSAreaBytes.CopyTo(data, temp);
                    temp += inSAreaBytes.Length;

                    byte[] outSAreaBytes = new byte[32];
                    if (Station != null && Station.Area != null)
                    {
                        byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                        NameBytes.CopyTo(outSAreaBytes, 0);
                    }
                    outSAreaBytes.CopyTo(data, temp);
                    temp += outSAreaBytes.Length;
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }


        /// <summary>
        /// 绑定本页的图片名称(集中所有页面状态，打包处理图片传输，减少数据库I/O，提升效率)
        /// </summary>
        /// <param name="recordsCount">本页的记录个数</param>
        private void BindCarImage(int recordsCount)
        {
            // Only the first name seen for a key is stored, so a page fetched again does not
            // overwrite it. Records without an image get an empty string. The key is the car code
            // followed by the entry time in yyyyMMddHHmmss form, which is the same text
            // DownImageTotal builds from the car code and time the terminal sends back.
            try
            {
                if (URecords.Count > 0)
                {
                    for (int i = 0; i < URecords.Count; i++)
                    {
                        // An existing entry, even an empty one, blocks later updates until Init
                        // clears the map.
                        if (!imgNamesHt.ContainsKey(URecords[i].CarCode + URecords[i].CrdTm.ToString("yyyyMMddHHmmss")))
                        {
                            if (!string.IsNullOrEmpty(URecords[i].CarImage))
                            {
                                imgNamesHt[URecords[i].CarCode + URecords[i].CrdTm.ToString("yyyyMMddHHmmss")] = URecords[i].CarImage;
                            }
                            else
                                imgNamesHt[URecords[i].CarCode + URecords[i].CrdTm.ToString("yyyyMMddHHmmss")] = "";
                             
                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
        }

        /// <summary>
        /// 保存收费机中实际缴费记录
        /// </summary>
        /// <param name="StationNo">终端编号</param>
        /// <param name="recvData">接收数据</param>
        /// <returns></returns>
        public byte[] Save_ChargeRecord(string StationNo, byte[] recvData)
        {
            // One-byte reply: 1 when the last save call reported success, 0 otherwise, including
            // when parsing throws.
            byte[] dataBuff = new byte[1];

            bool res = false;

            try
            {
                string cardCode = string.Empty;
                string barCode = string.Empty;
                string CarCode = string.Empty;

                bool isEvidence = false;
                string PayNo = string.Empty;
                int PayForType = 0;
                string ShouldPay = string.Empty;
                string Discount = string.Empty;
                string SurePay = string.Empty;
                string Charge = string.Empty;
                string NotChargePay = string.Empty;

                DateTime InTime = DateTime.Now;
                DateTime ChargeTime = DateTime.Now;
                int ChargeType = 0;
                string Source = string.Empty;
                string NotCashPay = string.Empty; //非现金金额
                int temp = 0;

                // The first byte selects the evidence layout. T means a 32-byte decimal barcode. X
                // means a 16-byte plate plus 16 skipped bytes. L or C means an 8-byte card serial
                // plus 2 and 22 skipped bytes. Any other letter reads no evidence, and parsing
                // continues right after this byte.
                byte[] evidenceBytes = new byte[1];
                Array.Copy(recvData, temp, evidenceBytes, 0, evidenceBytes.Length);
                cardCode = Encoding.Default.GetString(evidenceBytes);
                temp += evidenceBytes.Length;

                // The barcode and card paths set isEvidence. The plate path leaves barCode empty,
                // so the record is later looked up by plate.
                if (cardCode == "T")
                {
                    isEvidence = true;
                    byte[] codeBytes = new byte[32];
                    Array.Copy(recvData, temp, codeBytes, 0, codeBytes.Length);
                    barCode = Encoding.Default.GetString(codeBytes).Replace("\0", "").Trim();
                    // Decimal barcode text becomes a 16-digit uppercase hex serial, for example
                    // 255 becomes 00000000000000FF. Non-numeric text, or a value above the UInt64
                    // range, throws, and the reply is 0.
                    barCode = Convert.ToUInt64(barCode).ToString("x2").PadLeft(16, '0').ToUpper();
                    temp += codeBytes.Length;
                }
                else if (cardCode == "X")
                {
                    //卡号
                    byte[] InCardNumberBytes = new byte[16];
                    // The plate is the first 16 bytes. The second 16-byte block is only skipped.
                    Array.Copy(recvData, temp, InCardNumberBytes, 0, InCardNumberBytes.Length);
                    CarCode = Encoding.Default.GetString(InCardNumberBytes).Replace("\0", "").Trim();
                    temp += InCardNumberBytes.Length;

                    byte[] OutCardNumberBytes = new byte[16];
                    Array.Copy(recvData, temp, OutCardNumberBytes, 0, OutCardNumberBytes.Length);
                    temp += OutCardNumberBytes.Length;
                }

                else if (cardCode == "L" || cardCode == "C")
                {
                    isEvidence = true;
                    //卡号
                    byte[] serialBytes = new byte[8];
                    Array.Copy(recvData, temp, serialBytes, 0, serialBytes.Length);
                    // The card serial is the hex text of the 8 bytes, uppercased, matching the
                    // serial form used for barcodes.
                    barCode = StringToByte.byteToHexStr(serialBytes, serialBytes.Length).ToUpper();
                    temp += serialBytes.Length;

                    byte[] tbyte = new byte[2];
                    Array.Copy(recvData, temp, tbyte, 0, tbyte.Length);
                    temp += tbyte.Length;

                    // Skipped bytes keep the following fields at the offsets the terminal uses.
                    byte[] OutCardNumberBytes = new byte[22];
                    Array.Copy(recvData, temp, OutCardNumberBytes, 0, OutCardNumberBytes.Length);
                    temp += OutCardNumberBytes.Length;
                }

                byte[] PayIDBytes = new byte[32];
                Array.Copy(recvData, temp, PayIDBytes, 0, PayIDBytes.Length);
                // The pay number arrives as decimal text and is stored as 16 uppercase hex digits.
                // An empty field stays empty.
                PayNo = Encoding.Default.GetString(PayIDBytes).Replace("\0", "").Trim();

                if (!string.IsNullOrEmpty(PayNo))
                    PayNo = Convert.ToUInt64(PayNo).ToString("X2").PadLeft(16, '0');
                temp += PayIDBytes.Length;

                //缴费类型
                //PayType
                byte[] inGranTypebye = new byte[1];
                Array.Copy(recvData, temp, inGranTypebye, 0, inGranTypebye.Length);
                // PayForType is the raw byte value. It only matters for choosing a payment source
                // when a non-cash amount is present.
                PayForType = inGranTypebye[0];
                temp += inGranTypebye.Length;

                //金额、减免、实缴、找零、未找零
                byte[] ShouldPayBytes = new byte[4];
                Array.Copy(recvData, temp, ShouldPayBytes, 0, ShouldPayBytes.Length);
                // Amounts are 4-byte hex counts of hundredths, turned into text through a float
                // division. For example 000005DC is 1500, which gives "15". The text is parsed
                // back to decimal below.
                int tempPayFor = Convert.ToInt32(StringToByte.byteToHexStr(ShouldPayBytes, ShouldPayBytes.Length), 16);
                ShouldPay = (tempPayFor / 100f).ToString();
                temp += ShouldPayBytes.Length;

                byte[] DiscountBytes = new byte[4];
                Array.Copy(recvData, temp, DiscountBytes, 0, DiscountBytes.Length);
                int tempDiscount = Convert.ToInt32(StringToByte.byteToHexStr(DiscountBytes, DiscountBytes.Length), 16);
                Discount = (tempDiscount / 100f).ToString();
                temp += DiscountBytes.Length;

                byte[] SurePayBytes = new byte[4];
                Array.Copy(recvData, temp, SurePayBytes, 0, SurePayBytes.Length);
                int tempSurePay = Convert.ToInt32(StringToByte.byteToHexStr(SurePayBytes, SurePayBytes.Length), 16);
                SurePay = (tempSurePay / 100f).ToString();
                temp += SurePayBytes.Length;

                // 10 unused bytes between paid amount and change.
                byte[] chargeBytes = new byte[10];
                Array.Copy(recvData, temp, chargeBytes, 0, chargeBytes.Length);
                temp += chargeBytes.Length;

                byte[] tmpBytes = new byte[4];
                Array.Copy(recvData, temp, tmpBytes, 0, tmpBytes.Length);
                int temptmp = Convert.ToInt32(StringToByte.byteToHexStr(tmpBytes, tmpBytes.Length), 16);
                Charge = (temptmp / 100f).ToString();
                temp += tmpBytes.Length;

                // Another 10 bytes are skipped before the unreturned-change amount.
                byte[] tmpchargeBytes = new byte[10];
                Array.Copy(recvData, temp, tmpchargeBytes, 0, tmpchargeBytes.Length);
                temp += tmpchargeBytes.Length;

                byte[] notchargeBytes = new byte[4];
                Array.Copy(recvData, temp, notchargeBytes, 0, notchargeBytes.Length);
                int tempnotCharge = Convert.ToInt32(StringToByte.byteToHexStr(notchargeBytes, notchargeBytes.Length), 16);
                NotChargePay = (tempnotCharge / 100f).ToString();
                temp += notchargeBytes.Length;
                //入场时间
                byte[] inTimeBytes = new byte[7];
                Array.Copy(recvData, temp, inTimeBytes, 0, inTimeBytes.Length);
                string str_inTime = StringToByte.byteToHexStr(inTimeBytes, inTimeBytes.Length);
                // An unparsable entry time falls back to the current time instead of failing the
                // whole save.
                try
                {
                    InTime = DateTime.ParseExact(str_inTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch
                {
                    InTime = DateTime.Now;
                }

                temp += inTimeBytes.Length;
                //出场时间
                byte[] chargeTimeBytes = new byte[7];
                Array.Copy(recvData, temp, chargeTimeBytes, 0, chargeTimeBytes.Length);
                string str_chargeTime = StringToByte.byteToHexStr(chargeTimeBytes, chargeTimeBytes.Length);
                // An unparsable charge time falls back to lastOutTime from the last fee query.
                try
                {
                    ChargeTime = DateTime.ParseExact(str_chargeTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch
                {
                    ChargeTime = lastOutTime;
                }
                temp += chargeTimeBytes.Length;
                //收款方式
                byte[] ChargeTypeBytes = new byte[1];
                Array.Copy(recvData, temp, ChargeTypeBytes, 0, ChargeTypeBytes.Length);
                // Read here as the payment-method byte, but it is replaced by the record's
                // ChargeRuleID when a record is found.
                ChargeType = Convert.ToInt32(ChargeTypeBytes[0]);

                temp += ChargeTypeBytes.Length;
                // 支付宝外部交易号/微信外部交易号
                byte[] SourceBytes = new byte[64];
                // External trade number from the payment service, up to 64 bytes, zero padding
                // removed.
                Array.Copy(recvData, temp, SourceBytes, 0, SourceBytes.Length);
                Source = Encoding.Default.GetString(SourceBytes).Replace("\0", "").Trim();
                temp += SourceBytes.Length;

                //非现金金额
                byte[] notCashPayBytes = new byte[4];
                Array.Copy(recvData, temp, notCashPayBytes, 0, notCashPayBytes.Length);
                int tempNotCashPay = Convert.ToInt32(StringToByte.byteToHexStr(notCashPayBytes, notCashPayBytes.Length), 16);
                NotCashPay = (tempNotCashPay / 100f).ToString();

                int ParkingLotID = 0;
                int ChannelID = 0;
                bool IsCurrentRecord = false;
                bool IsExexuteSuccess = true;
                bool IsPartPay = false;

                // Cash paid plus discount, the part covered at the terminal. For example SurePay
                // 15 and Discount 5 give 20.
                decimal curNotChargePay = decimal.Parse(SurePay) + decimal.Parse(Discount);
                int DeviceSysID = bll_station.Get_DeviceIDByStationNo(StationNo);
                RALNONO_Parking.Model.tc_usercrdtm_in model = null;

                // The barcode or card serial identifies the record when present; otherwise the
                // plate does.
                if (!string.IsNullOrEmpty(barCode))
                    model = bll_UserCrdtmIn.GetModelBySerial(barCode);
                else
                    model = bll_UserCrdtmIn.GetModelByCarCode(CarCode);

                if (model != null)
                {
                    ParkingLotID = model.ParkingLotID;
                    ChannelID = model.ChannelID;
                    // The record's rule ID overwrites the ChargeType read from the request. An
                    // empty plate is filled from the record.
                    ChargeType = model.ChargeRuleID;
                    if (string.IsNullOrEmpty(CarCode))
                        CarCode = model.CarCode;
                    // A payment only counts as current when both serial and plate match the record
                    // kept by the last fee query. A resend for an older visit fails this test.
                    if (modelusercrdtm_in != null && modelusercrdtm_in.Serial == model.Serial && modelusercrdtm_in.CarCode == model.CarCode)
                    {
                        IsCurrentRecord = true;
                    }
                }

                // Relief is saved only for the current record and a full payment. With
                // ReceivableAmount 20, SurePay 15 and Discount 0, 20 > 15 marks a partial payment,
                // and its cash record is dated one second earlier.
                if (!IsCurrentRecord)
                {
                    IsExexuteSuccess = false;
                    LogFileCode.WriteSfjLogMessage(string.Format("车牌号:{0},进场时间:{1}，历史记录重传不保存减免", CarCode, InTime));
                }
                else if (ReceivableAmount > curNotChargePay)
                {
                    IsExexuteSuccess = false;
                    IsPartPay = true;
                    LogFileCode.WriteSfjLogMessage(string.Format("车牌号:{0},进场时间:{1}，部分缴费不保存当前减免，需要修改现金缴费时间减1秒", CarCode, InTime));
                }

                string tempStrjm = string.Empty;
                // Relief names are built only when relief will be saved, a relief state exists and
                // a discount was reported. Otherwise tempStrjm stays empty.
                if (IsExexuteSuccess && reliefOnline != null && decimal.Parse(Discount) > 0)
                {
                    reliefOnline.BuildReductionName(ref tempStrjm);
                }

                ChargeClassModelEx cm = null;
                int businessID = 0;
                // No non-cash part: one record for the cash kept, which is paid minus change minus
                // unreturned change. For example 20 - 3 - 0 = 17.
                if (decimal.Parse(NotCashPay) <= 0)
                {
                    // The one-second shift on partial payments keeps this record's ChargeDate
                    // apart from the one a later full payment writes.
                    DateTime payTime1 = (IsPartPay ? ChargeTime.AddSeconds(-1) : ChargeTime);
                    cm = new ChargeClassModelEx();
                    cm.IsInner = true;
                    cm.DeviceId = DeviceSysID;
                    cm.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                    cm.InvoiceType = 2;
                    // The last argument passes the barcode or serial; it is empty on the plate
                    // path.
                    res = charge.Save_BusinessByCarCode((int)CardType.临时车,
                        decimal.Parse(SurePay) - decimal.Parse(Charge) - decimal.Parse(NotChargePay), decimal.Parse(Discount), tempStrjm,
                         payTime1, CarCode, 999998, 2, ChannelID, ParkingLotID, InTime,
                         ChargeType, PublicClass.Get_StopTime(payTime1, InTime), PayNo, curNotChargePay, decimal.Parse(Charge), decimal.Parse(NotChargePay), cm, barCode);
                    businessID = cm.BusinessId;
                }
                else
                {
                    string tmpChargeSource = "";
                    // For a non-cash payment, a ChargeSource already stored on an earlier type-2
                    // record for the same evidence and charge time takes priority over the
                    // request's PayForType.
                    List<RALNONO_Parking.Model.tc_chargerecordinfo> oldPayRecordList = bll_business.GetModelListByChargeDate(barCode, CarCode, ChargeTime);
                    if (oldPayRecordList != null)
                    {
                        RALNONO_Parking.Model.tc_chargerecordinfo tmpCR = oldPayRecordList.Find((m) => m.ChargeType == 2 && m.ChargeSource != "0");
                        if (tmpCR != null)
                        {
                            tmpChargeSource = tmpCR.ChargeSource;
                        }
                    }

                    // Only when no earlier source was found does PayForType decide it.
                    if (string.IsNullOrEmpty(tmpChargeSource))
                    {
                        // Terminal and POS variants share a source: 1 and 4 give 6; 2 and 5 give
                        // 2; 3 and 6 give 3; 7 and 9 give 7; 8 and 10 give 8; 11 and 12 give 9; 13
                        // and any other value give 1.
                        switch (PayForType)
                        {
                            case 1: //现金（收费机现金收入）  
                            case 4: //现金(收银系统人工操作) 
                                tmpChargeSource = "6";
                                break;
                            case 2: //刷卡支付(自助机支付宝支付)  
                            case 5: //刷卡(收银系统POS机) 
                                tmpChargeSource = "2";
                                break;
                            case 3: //微信支付(自助机微信支付)   
                            case 6://微信(POS机微信)   
                                tmpChargeSource = "3";
                                break;
                            case 7: //银联闪付卡(自助机闪付卡支付) 
                            case 9: //闪付(收银系统POS机操作) 
                                tmpChargeSource = "7";
                                break;
                            case 8: //现金卡     
                            case 10: //现金卡(收银系统POS机) 
                                tmpChargeSource = "8";
                                break;
                            case 11: //会员卡 
                            case 12: //会员卡(收银系统POS机) 
                                tmpChargeSource = "9";
                                break;
                            case 13://银联内嵌
                                tmpChargeSource = "1";
                                break;
                            default://现金
                                tmpChargeSource = "1";
                                break;
                        }
                    }

                    int PayRecordId = 0;
                    int CheckID = 0;
                    // The non-cash payment is saved first. A failure is only logged and leaves
                    // PayRecordId at 0 for the business records below.
                    try
                    {
                        CheckID = bllusercrdtm.Get_InIDByCarCodeAndTime(CarCode, InTime);
                        PayRecordId = charge.Save_NotCashPayInfo(CarCode, InTime, Source, Math.Round(Convert.ToDecimal(NotCashPay), 2), Convert.ToInt32(tmpChargeSource), CheckID, 999998, ChargeTime, "", true);
                    }
                    catch (Exception ex)
                    {
                        Util.LogFile.WriteErrorLogMessage("根据封装的账单信息(账单)保存收费记录：保存非现金缴费记录异常" + ex.ToString());                        
                    }

                    // Part not covered by discount or non-cash payment. With ShouldPay 30,
                    // Discount 5 and NotCashPay 20, 5 remains, and it is saved as a separate cash
                    // record one second before the charge time.
                    decimal createRefundAmount = decimal.Parse(ShouldPay) - decimal.Parse(Discount) - decimal.Parse(NotCashPay);
                    if (createRefundAmount > 0)
                    {
                        cm = new ChargeClassModelEx();
                        cm.IsInner = true;
                        cm.DeviceId = DeviceSysID;
                        cm.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                        cm.InvoiceType = 2;
                        // The cash record carries no discount or relief names. Its received amount
                        // adds back change and unreturned change.
                        res = charge.Save_BusinessByCarCode((int)CardType.临时车, createRefundAmount, 0, "", ChargeTime.AddSeconds(-1), CarCode, 999998, 2, ChannelID,
                            ParkingLotID, InTime, ChargeType, PublicClass.Get_StopTime(lastOutTime, InTime), PayNo,
                            createRefundAmount + decimal.Parse(Charge) + decimal.Parse(NotChargePay), decimal.Parse(Charge), decimal.Parse(NotChargePay), cm, barCode);

                        // The second record holds the non-cash amount with the discount, relief
                        // names, source and payment ID. Its BusinessId is the one used for relief
                        // rows.
                        cm = new ChargeClassModelEx();
                        cm.IsInner = true;
                        cm.ChargeSource = tmpChargeSource;
                        cm.DeviceId = DeviceSysID;
                        cm.PayRecordId = PayRecordId;
                        cm.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                        cm.InvoiceType = 2;
                        res = charge.Save_BusinessByCarCode((int)CardType.临时车, decimal.Parse(NotCashPay), decimal.Parse(Discount), tempStrjm, ChargeTime,
                            CarCode, 999998, 2, ChannelID, ParkingLotID, InTime, ChargeType,
                            PublicClass.Get_StopTime(lastOutTime, InTime), PayNo, decimal.Parse(NotCashPay) + decimal.Parse(Discount),
                            0, 0, cm, barCode);

                        businessID = cm.BusinessId;
                    }
                    else
                    {
                        // Nothing left to pay in cash, so a single non-cash record also carries
                        // the change fields.
                        cm = new ChargeClassModelEx();
                        cm.IsInner = true;
                        cm.ChargeSource = tmpChargeSource;
                        cm.DeviceId = DeviceSysID;
                        cm.PayRecordId = PayRecordId;
                        cm.InvoiceStatus = ConfigInfo.IsDefultInvoice ? 1 : 0;
                        cm.InvoiceType = 2;
                        res = charge.Save_BusinessByCarCode((int)CardType.临时车, decimal.Parse(NotCashPay), decimal.Parse(Discount), tempStrjm, ChargeTime,
                            CarCode, 999998, 2, ChannelID, ParkingLotID, InTime, ChargeType,
                            PublicClass.Get_StopTime(lastOutTime, InTime), PayNo, decimal.Parse(NotCashPay) + decimal.Parse(Discount),
                            decimal.Parse(Charge), decimal.Parse(NotChargePay), cm, barCode);

                        businessID = cm.BusinessId;
                    }
                }

                // Relief rows are written at most once, and only when the last save succeeded, the
                // payment belongs to the current record and was complete, and the save did not
                // find an existing record.
                if (res && IsExexuteSuccess == true && !cm.isExistsRecord)
                {
                    SaveReliefRecord(businessID, DeviceSysID);
                }

                string str = string.Format(
                      "车牌号:{0},进场时间:{1}, 应收金额：{2},减免金额：{3},实收金额:{4},找零金额:{5},未找零金额:{6},收费时间:{7},出场小票:{8},非现金金额：{9},卡号：{10},支付方式：{11}",
                      CarCode, InTime, ShouldPay, decimal.Parse(Discount), decimal.Parse(SurePay), Charge,
                    NotChargePay, ChargeTime, PayNo, decimal.Parse(NotCashPay), barCode, PayForType);
                if (res)
                {
                    Util.LogFile.WriteLogMessage("保存自助收费机收费成功,终端编号:" + StationNo + str);
                }
                else
                    Util.LogFile.WriteLogMessage("保存自助收费机收费失败,终端编号:" + StationNo + str);
            }
            catch (Exception err)
            {
                // Any exception is logged, and res stays as it was, so the reply reports whether a
                // save had already succeeded before the failure.
                LogFileCode.WriteSfjErrorLogMessage("保存自助收费机收费失败，" + err.ToString());
            }
            // 1 or 0 written as two hex digits and packed into the single reply byte.
            dataBuff = StringToByte.strToToHexByte((res ? 1 : 0).ToString("X2").PadLeft(2, '0'));
            return dataBuff;

        }

        /// <summary>
        /// 计算封锁减免金额
        /// </summary>
        /// <param name="StationNo">终端编号</param>
        /// <param name="recvData">接收数据</param>
        /// <returns></returns>
        public byte[] CaluteReduceMoney(string StationNo, byte[] recvData)
        {
            // 13-byte reply: a status byte followed by three 4-byte values.
            byte[] dataBuff = new byte[13];

            #region 设置指定条码的减免
            try
            {
                int temp = 0;
                byte[] bodyByte = new byte[1];
                Array.Copy(recvData, temp, bodyByte, 0, bodyByte.Length);
                // The first byte gives the total body length as a plain number. It sizes the
                // trailing field below.
                int bodylength = int.Parse(bodyByte[0].ToString());
                temp += bodyByte.Length;
                //获得缴费机终端ID
                byte[] DeviceNo1 = new byte[8];
                Array.Copy(recvData, temp, DeviceNo1, 0, DeviceNo1.Length);
                // Terminal ID as hex text of 8 bytes, followed by the card number as hex text of
                // 16 bytes.
                string DeviceNo = StringToByte.byteToHexStr(DeviceNo1, DeviceNo1.Length);
                temp += DeviceNo1.Length;
                //获得卡号
                byte[] CardNo1 = new byte[16];
                Array.Copy(recvData, temp, CardNo1, 0, CardNo1.Length);
                string CardNo = StringToByte.byteToHexStr(CardNo1, CardNo1.Length);
                temp += CardNo1.Length;
                //获得条码
                byte[] BarCode1 = new byte[32];
                Array.Copy(recvData, temp, BarCode1, 0, BarCode1.Length);
                // A decimal barcode becomes 16 uppercase hex digits. Text that is not numeric
                // throws and leaves the reply all zero.
                string BarCode = Encoding.Default.GetString(BarCode1).TrimEnd((char)0);
                if (!string.IsNullOrEmpty(BarCode))
                    BarCode = Convert.ToUInt64(BarCode).ToString("x2").PadLeft(16, '0').ToUpper();
                temp += BarCode1.Length;
                //实体卡套票
                byte[] CardType1 = new byte[16];
                Array.Copy(recvData, temp, CardType1, 0, CardType1.Length);
                string CardType = Encoding.Default.GetString(CardType1);
                if (!string.IsNullOrEmpty(CardType))
                    CardType = CardType.Replace("\0", "").Trim();
                temp += CardType1.Length;
                //获得出场时间
                byte[] OutTime1 = new byte[7];
                Array.Copy(recvData, temp, OutTime1, 0, OutTime1.Length);
                string OutTime = StringToByte.byteToHexStr(OutTime1, OutTime1.Length);
                // An invalid exit time throws here, and the reply stays all zero.
                DateTime dt = DateTime.ParseExact(OutTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                temp += OutTime1.Length;
                //获取优惠券类型
                byte[] type1 = new byte[1];
                Array.Copy(recvData, temp, type1, 0, type1.Length);
                string type = Encoding.Default.GetString(type1).TrimEnd((char)0);
                temp += type1.Length;

                // The trailing field runs from the current offset, 81 bytes in, up to bodylength.
                // With bodylength 90 it is 9 bytes. A bodylength below 81 gives a negative size,
                // which throws.
                byte[] EncryptionStr1 = new byte[bodylength - temp];
                Array.Copy(recvData, temp, EncryptionStr1, 0, EncryptionStr1.Length);
                string EncryptionStr = String.Empty;
                // Type P carries decimal text, converted to 16 hex digits. Any other type is taken
                // as the hex text of its bytes.
                if (type == "P")
                {
                    string str = System.Text.Encoding.Default.GetString(EncryptionStr1);
                    EncryptionStr = str.TrimEnd((char)0);
                    if (!string.IsNullOrEmpty(EncryptionStr))
                        EncryptionStr = Convert.ToUInt64(EncryptionStr).ToString("x2").PadLeft(16, '0').ToUpper();
                }
                else
                {
                    EncryptionStr = StringToByte.byteToHexStr(EncryptionStr1, EncryptionStr1.Length);
                }

                // The reply is built from these fixed values, not from the parsed fields: status
                // 0, then 15, 1000 and 0.
                int reliefStatus = 0;//判断操作的减免的状态

                decimal TOTALMinutes = decimal.Parse("15"); //减免（小时）时长
                decimal TOTALMoney = decimal.Parse("1000"); //减免金额
                decimal paidMoney = decimal.Parse("0"); //已缴金额

                temp = 0;

                byte[] statusBytes = new byte[1];
                statusBytes = StringToByte.strToToHexByte(reliefStatus.ToString("x2").PadLeft(2, '0'));
                statusBytes.CopyTo(dataBuff, temp);
                temp += statusBytes.Length;

                byte[] MinutesBytes = new byte[4];
                // Written as 8 hex digits each: 15 is 0000000F, 1000 is 000003E8, 0 is 00000000.
                MinutesBytes = StringToByte.strToToHexByte(((int)TOTALMinutes).ToString("x2").PadLeft(8, '0'));
                MinutesBytes.CopyTo(dataBuff, temp);
                temp += MinutesBytes.Length;

                byte[] MoneyBytes = new byte[4];
                MoneyBytes = StringToByte.strToToHexByte(((int)TOTALMoney).ToString("x2").PadLeft(8, '0'));
                MoneyBytes.CopyTo(dataBuff, temp);
                temp += MoneyBytes.Length;

                byte[] PaidMoneyBytes = new byte[4];
                PaidMoneyBytes = StringToByte.strToToHexByte(((int)paidMoney).ToString("x2").PadLeft(8, '0'));
                PaidMoneyBytes.CopyTo(dataBuff, temp);
                temp += PaidMoneyBytes.Length;
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("条码减免查询失败，" + err.ToString());
            }
            #endregion
            return dataBuff;

        }
        /// <summary>
        /// 计算封锁减免金额
        /// </summary>
        /// <param name="StationNo">终端编号</param>
        /// <param name="recvData">接收数据</param>
        /// <returns></returns>
        public byte[] CaluteReduceMoney(string StationNo, byte[] recvData, int flag)
        {
            // 18-byte reply: the echoed bank-type byte, a status byte, then four 4-byte values.
            // These are relief minutes, relief money in hundredths, and two totals that stay zero.
            byte[] dataBuff = new byte[18];
            int minutes = 0;
            #region 设置指定条码的减免
            try
            {
                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                // The type letter decides how the 32-byte evidence below is read: T barcode, L or
                // C card, X plate with entry time.
                string type = Encoding.Default.GetString(typeBytes).TrimEnd((char)0);
                temp += typeBytes.Length;
                //获得凭证
                byte[] BarCode1 = new byte[32];
                Array.Copy(recvData, temp, BarCode1, 0, BarCode1.Length);
                string orgDeviceId = StringToByte.byteToHexStr(BarCode1, BarCode1.Length);
                temp += BarCode1.Length;
                //实体卡套票
                byte[] CardType1 = new byte[1];
                Array.Copy(recvData, temp, CardType1, 0, CardType1.Length);
                // Only BankType P leads to a relief lookup below. Its byte is also echoed first in
                // the reply.
                string BankType = Encoding.Default.GetString(CardType1).TrimEnd((char)0);
                temp += CardType1.Length;
                //获得加密字段长度
                byte[] _encryFieldLength = new byte[1];
                Array.Copy(recvData, temp, _encryFieldLength, 0, _encryFieldLength.Length);
                // The length byte is read as hex and sizes the field that follows. A length past
                // the end of the request makes Array.Copy throw.
                int encryFieldLength = Convert.ToInt32(StringToByte.byteToHexStr(_encryFieldLength, _encryFieldLength.Length), 16);
                temp += _encryFieldLength.Length;
                //加密字段
                byte[] EncryptionStr1 = new byte[encryFieldLength];
                Array.Copy(recvData, temp, EncryptionStr1, 0, EncryptionStr1.Length);
                string EncryptionStr = String.Empty;
                // Status 4 is the reply code whenever no relief lookup runs or its result code is
                // not listed below.
                int reliefStatus = 4;//判断减免的响应类型

                decimal jmMinutes = 0;//减免时间
                decimal jmMoney = 0;//减免现金                
                decimal totalMinutes = 0;
                decimal totalMoney = 0;

                string BarCode = "";
                string CardNo = "";
                string CarCode = "";
                bool canExcute = false;

                switch (type)
                {
                    case "T":
                        {
                            // The barcode must equal the current record's Serial after conversion
                            // to 16 hex digits. Both outcomes also write a fixed log line.
                            string ProcessBarCode = Encoding.Default.GetString(BarCode1);
                            BarCode = ProcessBarCode.TrimEnd((char)0);
                            if (!string.IsNullOrEmpty(BarCode))
                                BarCode = Convert.ToUInt64(BarCode).ToString("x2").PadLeft(16, '0').ToUpper();
                            LogFileCode.WriteSfjLogMessage("接收减免凭证：条码：" + BarCode);
                            if (modelusercrdtm_in != null && modelusercrdtm_in.Serial == BarCode)
                                canExcute = true;
                            else
                            {
                                LogFileCode.WriteSfjLogMessage("场内信息与收到条码凭证不一致！");
                            }
                            LogFileCode.WriteSfjLogMessage("3.0系统不支持入场凭证为纸票");
                            break;
                        }
                    case "L":
                    case "C":
                        {
                            // Card evidence is the hex text of the first 8 of the 32 bytes,
                            // compared with the current record's Serial.
                            byte[] CardNo1 = new byte[8];
                            Array.Copy(BarCode1, 0, CardNo1, 0, CardNo1.Length);
                            CardNo = StringToByte.byteToHexStr(CardNo1, CardNo1.Length);
                            LogFileCode.WriteSfjLogMessage("接收减免凭证：卡号：" + CardNo);
                            if (modelusercrdtm_in != null && modelusercrdtm_in.Serial == CardNo)
                                canExcute = true;
                            else
                            {
                                LogFileCode.WriteSfjLogMessage("场内信息与收到卡号凭证不一致！");
                            }
                            LogFileCode.WriteSfjLogMessage("3.0系统不支持入场凭证为卡片");
                            break;
                        }
                    case "X":
                        {
                            // Plate evidence is a 16-byte plate followed by a 7-byte entry time
                            // inside the 32-byte field. The time is only logged; the match uses
                            // the plate, and a relief state must exist.
                            byte[] carCodeBytes = new byte[16];
                            Array.Copy(BarCode1, 0, carCodeBytes, 0, carCodeBytes.Length);
                            CarCode = Encoding.Default.GetString(carCodeBytes);
                            if (!string.IsNullOrEmpty(CarCode))
                                CarCode = CarCode.Replace("\0", "").Trim();

                            byte[] inTimeBytes = new byte[7];
                            Array.Copy(BarCode1, 16, inTimeBytes, 0, inTimeBytes.Length);
                            string inTimeHex = StringToByte.byteToHexStr(inTimeBytes, inTimeBytes.Length);
                            // An invalid entry time throws, and the reply then stays all zero,
                            // including the status byte.
                            DateTime InTime = DateTime.ParseExact(inTimeHex, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                            LogFileCode.WriteSfjLogMessage("接收减免凭证：车牌号：" + CarCode + ";入场时间：" + InTime);
                            // The plate is compared as received, after removing zero padding and
                            // spaces.
                            if (modelusercrdtm_in != null && modelusercrdtm_in.CarCode == CarCode)
                            {
                                if (reliefOnline != null)
                                {
                                    canExcute = true;
                                }
                                else
                                {
                                    LogFileCode.WriteSfjLogMessage("场内减免实体类reliefOnline为null！车牌号码：" + modelusercrdtm_in.CarCode + ";入场时间：" + modelusercrdtm_in.Crdtm);
                                }
                            }
                            else
                            {
                                LogFileCode.WriteSfjLogMessage("场内信息与收到车牌号凭证不一致！");
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                if (canExcute)
                {
                    string resultCode = "";
                    // Only BankType P calls Process_BarCode. For other types resultCode stays
                    // empty, no case below matches, and the status stays 4.
                    if (BankType == "P")
                    {
                        EncryptionStr = Encoding.Default.GetString(EncryptionStr1).TrimEnd((char)0);
                        string RealBarCode = EncryptionStr;
                        string errorStr = "";
                        resultCode = reliefOnline.Process_BarCode(EncryptionStr, out RealBarCode, out errorStr);
                    }
                    LogFileCode.WriteSfjLogMessage(EncryptionStr + ";errcode:" + DisCountBarCodeAbstractClass.GetErrorCode(resultCode));

                    // Result codes fold into reply statuses 0 to 6. Any code not listed keeps
                    // status 4.
                    switch (resultCode)
                    {
                        case "00":
                            reliefStatus = 0;
                            break;
                        case "04":
                        case "203":
                        case "206":
                        case "299":
                            reliefStatus = 1;
                            break;
                        case "02":
                        case "05":
                        case "07":
                        case "104":
                        case "106":
                        case "201":
                        case "202":
                            reliefStatus = 2;
                            break;
                        case "03":
                        case "204":
                        case "205":
                            reliefStatus = 3;
                            break;
                        case "-1":
                        case "01":
                        case "99":
                        case "207":
                            reliefStatus = 4;
                            break;
                        case "103":
                        case "208":
                            reliefStatus = 5;
                            break;
                        case "06":
                            reliefStatus = 6;
                            break;
                    }

                    if (reliefStatus == 0)
                    {
                        // Relief granted is how much the running totals grew across RefreshTime.
                        // If totalJMTime was 1.5 before and 3.5 after, 2 is granted; if a total
                        // fell, 0 is granted.
                        decimal oldMinutes = reliefOnline.totalJMTime;
                        decimal oldMoney = reliefOnline.totalJMMoney;
                        reliefOnline.RefreshTime();//更新自助系统账户，如果有不合法减免则剔除
                        jmMinutes = oldMinutes <= reliefOnline.totalJMTime ? reliefOnline.totalJMTime - oldMinutes : 0;
                        jmMoney = oldMoney <= reliefOnline.totalJMMoney ? reliefOnline.totalJMMoney - oldMoney : 0;
                        LogFileCode.WriteSfjLogMessage("减免号：" + EncryptionStr + ";减免小时：" + jmMinutes + ";减免金额：" + jmMoney);
                    }
                }
                temp = 0;
                // The reply starts with the bank-type byte from the request.
                byte[] FlagBytes = CardType1;
                FlagBytes.CopyTo(dataBuff, temp);
                temp += FlagBytes.Length;

                byte[] statusBytes = new byte[1];
                statusBytes = StringToByte.strToToHexByte(reliefStatus.ToString("x2").PadLeft(2, '0'));
                statusBytes.CopyTo(dataBuff, temp);
                temp += statusBytes.Length;

                byte[] MinutesBytes = new byte[4];

                // jmMinutes is multiplied by 60 and truncated: 2.5 gives 150, sent as 00000096.
                minutes = (int)(jmMinutes * 60);
                MinutesBytes = StringToByte.strToToHexByte(minutes.ToString("x2").PadLeft(8, '0'));
                MinutesBytes.CopyTo(dataBuff, temp);
                temp += MinutesBytes.Length;

                byte[] JmMoneyBytes = new byte[4];
                // Money in hundredths, truncated: 12.34 gives 1234, sent as 000004D2.
                int jmmoney = (int)(jmMoney * 100);
                JmMoneyBytes = StringToByte.strToToHexByte(jmmoney.ToString("x2").PadLeft(8, '0'));
                JmMoneyBytes.CopyTo(dataBuff, temp);
                temp += JmMoneyBytes.Length;

                byte[] Tota1Bytes = new byte[4];
                // Both totals are never changed above, so these two slots are sent as zeros.
                int total1 = (int)totalMinutes;
                Tota1Bytes = StringToByte.strToToHexByte(total1.ToString("x2").PadLeft(8, '0'));
                Tota1Bytes.CopyTo(dataBuff, temp);
                temp += Tota1Bytes.Length;

                byte[] Total2Bytes = new byte[4];
                int total2 = (int)totalMoney;
                Total2Bytes = StringToByte.strToToHexByte(total2.ToString("x2").PadLeft(8, '0'));
                Total2Bytes.CopyTo(dataBuff, temp);
                temp += Total2Bytes.Length;
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("条码减免查询失败，" + err.ToString());
            }
            #endregion
            return dataBuff;

        }

        /// <summary>
        /// 查询是否可减免
        /// </summary>
        /// <param name="StationNo">终端编号</param>
        /// <param name="recvData">接收数据</param>
        /// <returns></returns>
        public byte[] ConfirmValidJM(string StationNo, byte[] recvData)
        {
            // One-byte answer taken from session state only: 1 when CurrentReceivedAmount from the
            // last fee query is above zero, else 0. The flag and evidence parsed below do not
            // affect the result.
            byte[] dataBuff = new byte[1];
            #region 设置指定条码的减免
            try
            {
                int temp = 0;
                byte[] FlagBytes = new byte[1];
                Array.Copy(recvData, temp, FlagBytes, 0, FlagBytes.Length);
                string type = Encoding.Default.GetString(FlagBytes).TrimEnd((char)0);
                temp += FlagBytes.Length;
                //获得凭证
                byte[] evidenceBytes = new byte[32];
                Array.Copy(recvData, temp, evidenceBytes, 0, evidenceBytes.Length);
                string EncryptionStr = StringToByte.byteToHexStr(evidenceBytes, evidenceBytes.Length);
                temp += evidenceBytes.Length;

                // If the request is too short, Array.Copy throws first and the byte stays 0.
                dataBuff[0] = (byte)(CurrentReceivedAmount <= 0 ? 0 : 1);
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("自助机查询是否可减免异常，" + err.ToString());
            }
            #endregion
            return dataBuff;
        }


        /// <summary>
        /// 处理心跳和报警同步服务
        /// </summary>
        /// <param name="recvData"></param>
        public byte[] Process_HeartbeatSynchronous(string StationNo, byte[] recvData)
        {
            // Reads ten one-byte statuses in order: power, door, note acceptor, note changer, coin
            // acceptor, coin changer, printer, ticket scanner, card reader, POS. Each abnormal
            // status is recorded as an alarm, and the reply is the server's current time.
            byte[] data = new byte[7];
            try
            {
                // The previous text is kept to detect a repeat, and the current text is rebuilt
                // from scratch on every heartbeat.
                string beforeHeartbeatMessage = heartbeatMessage_now;
                heartbeatMessage_now = string.Empty;

                string warnDesc = string.Empty;
                int temp = 0;
                // Each status is the raw byte value. The parsers below give 0 or any value they do
                // not recognise an empty description, meaning no alarm.
                byte[] outPowerBytes = new byte[1];
                Array.Copy(recvData, temp, outPowerBytes, 0, outPowerBytes.Length);
                int outPower = outPowerBytes[0];
                temp += outPowerBytes.Length;
                byte[] doorBytes = new byte[1];
                Array.Copy(recvData, temp, doorBytes, 0, doorBytes.Length);
                int door = doorBytes[0];
                temp += doorBytes.Length;
                byte[] notesChargeBytes = new byte[1];
                Array.Copy(recvData, temp, notesChargeBytes, 0, notesChargeBytes.Length);
                int notesCharge = notesChargeBytes[0];
                temp += notesChargeBytes.Length;
                byte[] notesChargtBytes = new byte[1];
                Array.Copy(recvData, temp, notesChargtBytes, 0, notesChargtBytes.Length);
                int notesChargt = notesChargtBytes[0];
                temp += notesChargtBytes.Length;
                byte[] COINSChargeBytes = new byte[1];
                Array.Copy(recvData, temp, COINSChargeBytes, 0, COINSChargeBytes.Length);
                int COINSCharge = COINSChargeBytes[0];
                temp += COINSChargeBytes.Length;
                byte[] COINSChargtBytes = new byte[1];
                Array.Copy(recvData, temp, COINSChargtBytes, 0, COINSChargtBytes.Length);
                int COINSChargt = COINSChargtBytes[0];
                temp += COINSChargtBytes.Length;
                byte[] printerBytes = new byte[1];
                Array.Copy(recvData, temp, printerBytes, 0, printerBytes.Length);
                int printer = printerBytes[0];
                temp += printerBytes.Length;
                byte[] ticketScannerBytes = new byte[1];
                Array.Copy(recvData, temp, ticketScannerBytes, 0, ticketScannerBytes.Length);
                int ticketScanner = ticketScannerBytes[0];
                temp += ticketScannerBytes.Length;
                byte[] consumeCardScannerBytes = new byte[1];
                Array.Copy(recvData, temp, consumeCardScannerBytes, 0, consumeCardScannerBytes.Length);
                int consumeCardScanner = consumeCardScannerBytes[0];
                temp += consumeCardScannerBytes.Length;
                byte[] POSBytes = new byte[1];
                Array.Copy(recvData, temp, POSBytes, 0, POSBytes.Length);
                int POS = POSBytes[0];
                temp += POSBytes.Length;

                int AlarmType = 99;
                string StationName = string.Empty;
                int ChannelID = 0;

                // A single quote in the terminal number is doubled before it goes into the filter.
                // An unknown terminal only logs, and alarms are then saved with channel 0 and no
                // station name.
                List<RALNONO_Parking.Model.pb_station> stationList = bll_station.GetModelList("StationNo='" + StationNo.Replace("'", "''") + "'");
                if (stationList != null && stationList.Count > 0)
                {
                    StationName = stationList[0].StationName;
                    ChannelID = stationList[0].ChannelID;
                }
                else
                {
                    LogFileCode.WriteSfjLogMessage("没有找到对应的缴费机编号," + StationNo);
                }

                // The station name is prefixed only before the first alarm, so two alarms give
                // Name(a)(b).
                bool hasAlarmHappend = false;
                // Any non-zero power byte raises alarm type 156.
                if (outPower != 0)
                {
                    warnDesc = "自助缴费终端:已断电";
                    Save_SystemAlarm(ChannelID, StationNo, 156, warnDesc);
                    heartbeatMessage_now +=  (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";

                    hasAlarmHappend = true;
                }

                // The door parser also returns the alarm type; AlarmType is reused for every
                // parser.
                string str_Door = Get_DoorState(door, out AlarmType);
                if (!string.IsNullOrEmpty(str_Door))
                {
                    warnDesc = "自助缴费终端:" + str_Door;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                string str_NotesCharge = Get_NotesChargeState(notesCharge, out AlarmType);
                if (!string.IsNullOrEmpty(str_NotesCharge))
                {
                    warnDesc = "自助缴费终端:" + str_NotesCharge;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                string str_NotesChargt = Get_NotesChargtState(notesChargt, out AlarmType);
                if (!string.IsNullOrEmpty(str_NotesChargt))
                {
                    warnDesc = "自助缴费终端:" + str_NotesChargt;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                
                string str_COINSCharge = Get_COINSChargeState(COINSCharge, out AlarmType);
                if (!string.IsNullOrEmpty(str_COINSCharge))
                {
                    warnDesc = "自助缴费终端:" + str_COINSCharge;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }


                string str_COINSChargt = Get_COINSChargtState(COINSChargt, out AlarmType);
                if (!string.IsNullOrEmpty(str_COINSChargt))
                {
                    warnDesc = "自助缴费终端:" + str_COINSChargt;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                string str_printer = Get_PrinterState(printer, out AlarmType);
                if (!string.IsNullOrEmpty(str_printer))
                {
                    warnDesc = "自助缴费终端:" + str_printer;
                    Save_SystemAlarm(ChannelID, StationNo, AlarmType, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                // The scanner, card reader and POS bytes raise types 153, 154 and 155 for any
                // non-zero value.
                if (ticketScanner != 0)
                {
                    warnDesc = "自助缴费终端:条码扫描器错误";
                    Save_SystemAlarm(ChannelID, StationNo, 153, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                if (consumeCardScanner != 0)
                {
                    warnDesc = "自助缴费终端:读卡器错误";
                    Save_SystemAlarm(ChannelID, StationNo, 154, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                if (POS != 0)
                {
                    warnDesc = "自助缴费终端:POS机错误";
                    Save_SystemAlarm(ChannelID, StationNo, 155, warnDesc);
                    heartbeatMessage_now += (hasAlarmHappend ? "" : StationName) + "(" + warnDesc + ")";
                    hasAlarmHappend = true;
                }

                // ConnectInfo is static, so every instance updates the same table of terminals
                // keyed by StationNo.
                if (ConnectInfo == null)
                {
                    ConnectInfo = new ConcurrentDictionary<string, MachineConnectInfo>();
                }


                // The lock keeps the read and write of one entry together against other code that
                // locks the same object. EventTime records the moment of the last heartbeat.
                lock (ConnectInfo)
                {
                    if (ConnectInfo.ContainsKey(StationNo))
                    {
                        MachineConnectInfo NewMachine = ConnectInfo[StationNo];
                        NewMachine.EventTime = DateTime.Now;
                        ConnectInfo[StationNo] = NewMachine;
                    }
                    else
                    {
                        MachineConnectInfo NewMachine = new MachineConnectInfo();
                        NewMachine.EventTime = DateTime.Now;
                        NewMachine.StationNo = StationNo;
                        ConnectInfo[StationNo] = NewMachine;
                    }
                }

                // Alarm text is broadcast when it changes, or after 50 unchanged repeats. The send
                // runs on a background thread, so the reply does not wait for it.
                if (!string.IsNullOrEmpty(heartbeatMessage_now))
                {
                    // The counter restarts after each broadcast, so an unchanged alarm goes out
                    // again on the 51st identical heartbeat.
                    if (heartbeatMessage_now != beforeHeartbeatMessage || sameHeartbeatMessageTimes >= 50)
                    {
                        LogFileCode.WriteSfjLogMessage(StationNo + ":收费机报警发送：" + heartbeatMessage_now);

                        //大屏幕发送报警消息  
                        Send_ClientMessage sendClientMessage = new Send_ClientMessage();
                        // A background thread does not keep the process alive on shutdown. The
                        // text is passed as the thread's start argument.
                        System.Threading.Thread disScreenThread = new System.Threading.Thread(sendClientMessage.Send_Client_HeartbeatThread)
                        {
                            IsBackground = true
                        };
                        disScreenThread.Start(heartbeatMessage_now);

                        sameHeartbeatMessageTimes = 0;
                    }
                    else
                    {
                        sameHeartbeatMessageTimes++;
                    }
                }
                else
                {
                    // A heartbeat without alarms resets the repeat counter.
                    sameHeartbeatMessageTimes = 0;
                }

            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("处理自助收费机心跳失败," + err.ToString());
            }
            // The reply is the current time in 7 bytes, sent even when processing failed.
            data = StringToByte.strToToHexByte(DateTime.Now.ToString("yyyyMMddHHmmss"));
            return data;
        }

        /// <summary>
        /// 保存心跳报警
        /// </summary>
        /// <param name="StationNo">终端编号</param>
        /// <param name="AlarmDesc">报警描述</param>
        private void Save_SystemAlarm(int ChannelID, string StationNo, int WarnType, string AlarmDesc)
        {
            // Deduplicates per station and alarm type: if a row of the same type exists from the
            // last 5 minutes, nothing is written. Errors are only logged, so a failed alarm never
            // fails the heartbeat.
            try
            {
                RALNONO_Parking.BLL.tc_systemalarm bll = new RALNONO_Parking.BLL.tc_systemalarm();
                RALNONO_Parking.Model.tc_systemalarm model = new RALNONO_Parking.Model.tc_systemalarm();

                DateTime NowTime = System.DateTime.Now;

                // The filter and ordering are written as SQL text, with quotes in the station
                // number doubled. LIMIT 1 only needs one row to decide.
                DataSet ds = bll.GetList("StationNo='" + StationNo.Replace("'", "''") + "' and AlarmType='" + WarnType + "' and AlarmDate>='" + NowTime.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss") + "' order by AlarmDate desc LIMIT 1" );
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    //5分钟内存在同种报警，不做处理 
                }
                else
                {
                    model.ChannleID = ChannelID;
                    model.StationNo = StationNo;
                    model.AlarmType = WarnType;
                    model.AlarmDesc = AlarmDesc;
                    model.AlarmDate = NowTime;

                    bll.Add(model);
                }
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("保存心跳报警记录失败，" + err.ToString());
            }
        }

        /// <summary>
        /// 解析机箱门开关状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="door_state"></param>
        /// <returns></returns>
        private string Get_DoorState(int door_state, out int AlarmType)
        {
            // Door byte written as 8 binary digits; the top bit a and the two low bits c and d
            // decide the result.
            AlarmType = 99;
            // For example 0x81 is 10000001, so a=1, c=0 and d=1, which gives type 150.
            string str = Convert.ToString(door_state, 2).PadLeft(8, '0');
            string a = str.Substring(0, 1);
            string c = str.Substring(6, 1);
            string d = str.Substring(7, 1);
            // a=1 with c=1 gives 149, a=1 with d=1 gives 150, a=0 with c=1 gives 151, a=0 with d=1
            // gives 152. When both c and d are set, the c case wins.
            if (a == "1" && c == "1")
            {
                AlarmType = 149;
                return "管理员,纸币钱箱开门";
            }
            else if (a == "1" && d == "1")
            {
                AlarmType = 150;
                return "管理员,自助机开门";
            }
            else if (a == "0" && c == "1")
            {
                AlarmType = 151;
                return "非法开门,纸币钱箱开门";
            }
            else if (a == "0" && d == "1")
            {
                AlarmType = 152;
                return "非法开门,自助机开门";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 解析纸币收钱机报警状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="notesCharge_state"></param>
        /// <returns></returns>
        private string Get_NotesChargeState(int notesCharge_state, out int AlarmType)
        {
            // Fixed mapping from status byte to alarm type: 65→122, 66→123, 67→124, 68→125,
            // 69→126, 70→127, 74→129, 255→130. Any other value keeps 99 and returns an empty
            // string, which the heartbeat treats as no alarm.
            AlarmType = 99;
            if (notesCharge_state == 65)
            {
                AlarmType = 122;
                return "纸币机收钱机复位吐币";
            }
            else if (notesCharge_state == 66)
            {
                AlarmType = 123;
                return "纸币机收钱机复位吞币";
            }
            else if (notesCharge_state == 67)
            {
                AlarmType = 124;
                return "纸币机收钱机钱箱已满";
            }
            else if (notesCharge_state == 68)
            {
                AlarmType = 125;
                return "纸币机收钱机钱箱被打开";
            }
            else if (notesCharge_state == 69)
            {
                AlarmType = 126;
                return "纸币机收钱机接收通道纸币堵塞";
            }
            else if (notesCharge_state == 70)
            {
                AlarmType = 127;
                return "纸币机收钱机存储通道纸币堵塞";
            }
            else if (notesCharge_state == 74)
            {
                AlarmType = 129;
                return "纸币机收钱机硬件错误";
            }
            else if (notesCharge_state == 255)
            {
                AlarmType = 130;
                return "纸币机收钱机设备掉线";
            }
            else return string.Empty;

        }

        /// <summary>
        /// 解析纸币找零机报警状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="notesChargt_state"></param>
        /// <returns></returns>
        private string Get_NotesChargtState(int notesChargt_state, out int AlarmType)
        {
            // Mapping: 17→131, 18→132, 64→133, 65→134, 66→135, 67→136, 68→137, 69→138, 74→139,
            // 200→140, 240→141, 255→142. Any other value returns an empty string.
            AlarmType = 99;
            if (notesChargt_state == 17)
            {
                AlarmType = 131;
                return "纸币找零机钱箱为空";
            }
            else if (notesChargt_state == 18)
            {
                AlarmType = 132;
                return "纸币找零机钱箱已满";
            }
            else if (notesChargt_state == 64)
            {
                AlarmType = 133;
                return "纸币找零机钱箱纸币堵塞";
            }
            else if (notesChargt_state == 65)
            {
                AlarmType = 134;
                return "纸币找零机钱箱被打开";
            }
            else if (notesChargt_state == 66)
            {
                AlarmType = 135;
                return "纸币找零机钱箱电机出错";
            }
            else if (notesChargt_state == 67)
            {
                AlarmType = 136;
                return "纸币找零机钱箱存储器出错";
            }
            else if (notesChargt_state == 68)
            {
                AlarmType = 137;
                return "纸币找零机钱箱找零出错";
            }
            else if (notesChargt_state == 69)
            {
                AlarmType = 138;
                return "纸币找零机钱箱被取出";
            }
            else if (notesChargt_state == 74)
            {
                AlarmType = 139;
                return "纸币找零机钱箱硬件错误";
            }
            else if (notesChargt_state == 200)
            {
                AlarmType = 140;
                return "纸币找零机钱箱币种设置错误";
            }
            else if (notesChargt_state == 240)
            {
                AlarmType = 141;
                return "纸币找零机严重错误";
            }
            else if (notesChargt_state == 255)
            {
                AlarmType = 142;
                return "纸币找零机设备掉线";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 解析硬币收钱机报警状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="COINSCharge_state"></param>
        /// <returns></returns>
        private string Get_COINSChargeState(int COINSCharge_state, out int AlarmType)
        {
            // Only 255 raises an alarm (type 143). Every other byte counts as normal.
            AlarmType = 99;
            if (COINSCharge_state == 255)
            {
                AlarmType = 143;
                return "硬币收钱机通讯故障";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 解析硬币找零机报警状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="COINSChargt_state"></param>
        /// <returns></returns>
        private string Get_COINSChargtState(int COINSChargt_state, out int AlarmType)
        {
            // Mapping: 255→144, 17→145, 18→146, 22→157, 64→158. Any other value returns an empty
            // string.
            AlarmType = 99;
            if (COINSChargt_state == 255)
            {
                AlarmType = 144;
                return "硬币找零机通讯故障";
            }
            else if (COINSChargt_state == 17)
            {
                AlarmType = 145;
                return "硬币找零机钱箱为空";
            }
            else if (COINSChargt_state == 18)
            {
                AlarmType = 146;
                return "硬币找零机钱箱已满";
            }
            else if (COINSChargt_state == 22)
            {
                AlarmType = 157;
                return "硬币找零机硬币量低";
            }
            else if (COINSChargt_state == 64)
            {
                AlarmType = 158;
                return "硬币找零机堵塞";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 解析打印机报警状态，并返回状态编号，99表示正常状态
        /// </summary>
        /// <param name="printer_state"></param>
        private string Get_PrinterState(int printer_state, out int AlarmType)
        {
            // Mapping: 17→147, 2→148, 3→159. Any other value, including 0, returns an empty
            // string.
            AlarmType = 99;
            if (printer_state == 17)
            {
                AlarmType = 147;
                return "打印机通讯故障";
            }
            else if (printer_state == 2)
            {
                AlarmType = 148;
                return "打印机少纸";
            }
            else if (printer_state == 3)
            {
                AlarmType = 159;
                return "打印机缺纸";
            }
            else return string.Empty;
        }

        /// <summary>
        /// 下载图片总大小
        /// </summary>
        /// <param name="recvData">接收数据</param>
        /// <returns>下载图片总大小</returns>
        public byte[] DownImageTotal(byte[] recvData)
        {
            // 38-byte reply: an exists flag, a finish flag (always 0 here), the echoed 16-byte
            // plate, 7-byte time and 9-byte photo field, then a 4-byte image length.
            byte[] data = new byte[38];
            try
            {
                // Resets the download state first, so DownImageDetail starts from byte 0. When no
                // file is found, imageByte stays null and DownImageDetail returns null.
                imageIndex = 0;
                imageByte = null;
                int temp = 1;

                byte[] CarNumberBytes = new byte[16];
                Array.Copy(recvData, temp, CarNumberBytes, 0, CarNumberBytes.Length);
                string Carcode = Encoding.Default.GetString(CarNumberBytes).Replace("\0", "").Trim();
                temp += CarNumberBytes.Length;

                byte[] tmpInTimeBytes = new byte[7];
                Array.Copy(recvData, temp, tmpInTimeBytes, 0, tmpInTimeBytes.Length);
                // The time bytes carry the digits, so their hex text is the yyyyMMddHHmmss string
                // that BindCarImage used in the key.
                string InTime = StringToByte.byteToHexStr(tmpInTimeBytes, tmpInTimeBytes.Length);
                temp += tmpInTimeBytes.Length;

                byte[] tmpPhotosBytes = new byte[9];
                Array.Copy(recvData, temp, tmpPhotosBytes, 0, tmpPhotosBytes.Length);

                string filePath = string.Empty;
                string key = Carcode + InTime;
                // A name containing Capture_Images is joined directly to PhotoPath; other names go
                // under ImageCarNumber. The car must have been on a page served since the last
                // Init.
                if (imgNamesHt.ContainsKey(Carcode + InTime))
                {
                    if (imgNamesHt[Carcode + InTime].ToString().IndexOf("Capture_Images") != -1)
                        filePath = TerminalInformation.PhotoPath + imgNamesHt[Carcode + InTime].ToString();
                    else
                    {
                        filePath = TerminalInformation.PhotoPath + "\\ImageCarNumber" + imgNamesHt[Carcode + InTime].ToString();
                    }
                }


                // File.Exists is false for missing files and for directories, and both lead to the
                // exists flag 0.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    imageByte = FileClass.Read_File(filePath);
                    temp = 0;
                    byte[] exsitByte = new byte[1];
                    exsitByte = StringToByte.strToToHexByte((1).ToString("X2").PadLeft(2, '0'));
                    exsitByte.CopyTo(data, temp);
                    temp += exsitByte.Length;

                    byte[] FinishByte = new byte[1];
                    FinishByte = StringToByte.strToToHexByte((0).ToString("X2").PadLeft(2, '0'));
                    FinishByte.CopyTo(data, temp);
                    temp += FinishByte.Length;

                    CarNumberBytes.CopyTo(data, temp);
                    temp += CarNumberBytes.Length;

                    tmpInTimeBytes.CopyTo(data, temp);
                    temp += tmpInTimeBytes.Length;

                    tmpPhotosBytes.CopyTo(data, temp);
                    temp += tmpPhotosBytes.Length;

                    byte[] imageBytesLength = new byte[4];
                    // Image length as 8 hex digits in 4 bytes: 50000 bytes gives 0000C350.
                    imageBytesLength = StringToByte.strToToHexByte(imageByte.Length.ToString("X2").PadLeft(8, '0'));
                    imageBytesLength.CopyTo(data, temp);

                    string log = string.Format("自助机发送车牌图片，车牌号:{0}",Carcode);
                    Util.LogFile.WriteLogMessage(log);
                }
                else
                {
                    // Not found: exists flag 0, the echoed request fields, and a zero length.
                    temp = 0;
                    byte[] exsitByte = new byte[1];
                    exsitByte = StringToByte.strToToHexByte((0).ToString("X2").PadLeft(2, '0'));
                    exsitByte.CopyTo(data, temp);
                    temp += exsitByte.Length;

                    byte[] FinishByte = new byte[1];
                    FinishByte = StringToByte.strToToHexByte((0).ToString("X2").PadLeft(2, '0'));
                    FinishByte.CopyTo(data, temp);
                    temp += FinishByte.Length;

                    CarNumberBytes.CopyTo(data, temp);
                    temp += CarNumberBytes.Length;

                    tmpInTimeBytes.CopyTo(data, temp);
                    temp += tmpInTimeBytes.Length;

                    tmpPhotosBytes.CopyTo(data, temp);
                    temp += tmpPhotosBytes.Length;

                    byte[] imageBytesLength = new byte[4];
                    imageBytesLength.CopyTo(data, temp);
                }
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("下载图片总大小失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 分段下载图片内容
        /// </summary>
        /// <returns>分段下载图片内容</returns>
        public byte[] DownImageDetail()
        {
            // Returns null when no image is loaded or on error.
            byte[] data = null;
            try
            {
                // DownImageTotal must have loaded a file first; otherwise the method does nothing
                // and returns null.
                if (imageByte != null)
                {
                    int imageBytesLength = 1024;   //每次下载图片长度 默认为按1024字节下载
                    int remainBytesLength = imageByte.Length - imageIndex;
                    // Chunks are 1024 bytes, but a remainder under 1124 is sent whole. For 2100
                    // bytes the chunks are 1024 then 1076. For 3000 bytes they are 1024, 1024 then
                    // 952.
                    int currentImageBytesLength = remainBytesLength > imageBytesLength ? (remainBytesLength < imageBytesLength + 100 ? remainBytesLength : imageBytesLength) : remainBytesLength;
                    byte[] currentImageBytes = new byte[currentImageBytesLength];
                    Array.Copy(imageByte, imageIndex, currentImageBytes, 0, currentImageBytesLength);

                    // 7-byte header: 4-byte offset, 2-byte length, 1-byte finish flag. A chunk is
                    // at most 1123 bytes, so its length fits the 2-byte field.
                    data = new byte[currentImageBytesLength + 7];

                    int temp = 0;
                    byte[] imageIndexBytes = new byte[4];
                    imageIndexBytes = StringToByte.strToToHexByte(imageIndex.ToString("X2").PadLeft(8, '0'));
                    imageIndexBytes.CopyTo(data, temp);
                    temp += imageIndexBytes.Length;

                    byte[] currentImageBytesLengthByte = new byte[2];
                    currentImageBytesLengthByte = StringToByte.strToToHexByte(currentImageBytesLength.ToString("X2").PadLeft(4, '0'));
                    currentImageBytesLengthByte.CopyTo(data, temp);
                    temp += currentImageBytesLengthByte.Length;

                    // The offset advances before the flag is set, so the flag is 1 on the chunk
                    // that reaches the end. Calls after that send an empty chunk with the flag
                    // still 1.
                    imageIndex += currentImageBytesLength;
                    byte[] isFinishByte = new byte[1];
                    isFinishByte = StringToByte.strToToHexByte((imageIndex == imageByte.Length ? 1 : 0).ToString("X2").PadLeft(2, '0'));
                    isFinishByte.CopyTo(data, temp);
                    temp += isFinishByte.Length;

                    currentImageBytes.CopyTo(data, temp);
                }
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("分段下载图片明细失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 上传图片总长度
        /// </summary>
        /// <param name="recvData">接收数据</param>
        /// <returns>上传图片总长度</returns>
        public byte[] UpdateImageTotal(byte[] recvData)
        {
            // 2-byte reply: 1 followed by the echoed type byte. The request gives a type byte, a
            // 16-byte file name and a 4-byte total length.
            byte[] data = new byte[2];
            try
            {
                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, 0, typeBytes, 0, typeBytes.Length);
                string type = StringToByte.byteToHexStr(typeBytes, typeBytes.Length);
                temp += typeBytes.Length;

                byte[] imageNameBytes = new byte[16];
                Array.Copy(recvData, temp, imageNameBytes, 0, imageNameBytes.Length);
                UpdateImageName = Encoding.Default.GetString(imageNameBytes).Replace("\0", "").Trim();
                temp += imageNameBytes.Length;


                byte[] imageBytesBytes = new byte[4];
                Array.Copy(recvData, temp, imageBytesBytes, 0, imageBytesBytes.Length);
                // Eight hex digits are read as a 32-bit value. A length with the top bit set
                // becomes negative, the allocation below throws, and the reply stays two zero
                // bytes.
                int imageBytesLength = Convert.ToInt32(StringToByte.byteToHexStr(imageBytesBytes, imageBytesBytes.Length), 16);
                // A new buffer replaces any earlier, partly received upload.
                UpdateImageBytes = new byte[imageBytesLength];

                temp = 0;
                byte[] FinishBytes = new byte[1];
                FinishBytes = StringToByte.strToToHexByte((1).ToString("X2").PadLeft(2, '0'));
                FinishBytes.CopyTo(data, temp);
                temp += FinishBytes.Length;

                typeBytes.CopyTo(data, temp);
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("上传车牌图片长度到服务出错，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 上传图片内容
        /// </summary>
        /// <param name="recvData">接收数据</param>
        /// <returns>上传图片内容</returns>
        public byte[] UpdateImageDetail(byte[] recvData)
        {
            // Each chunk carries a 4-byte offset, a 2-byte length, a 1-byte last flag, and then
            // the data.
            byte[] data = null;
            try
            {
                if (UpdateImageBytes != null)
                {
                    int temp = 0;
                    byte[] iamgeStartBytes = new byte[4];
                    Array.Copy(recvData, temp, iamgeStartBytes, 0, iamgeStartBytes.Length);
                    // The offset is where this chunk goes inside the buffer, so chunks may arrive
                    // in any order as long as the last flag comes on the final one.
                    int iamgeStart = Convert.ToInt32(StringToByte.byteToHexStr(iamgeStartBytes, iamgeStartBytes.Length), 16);
                    temp += iamgeStartBytes.Length;

                    byte[] bytesLigthBytes = new byte[2];
                    Array.Copy(recvData, temp, bytesLigthBytes, 0, bytesLigthBytes.Length);
                    int bytesLigth = Convert.ToInt32(StringToByte.byteToHexStr(bytesLigthBytes, bytesLigthBytes.Length), 16);
                    temp += bytesLigthBytes.Length;


                    byte[] isLasetBytes = new byte[1];
                    Array.Copy(recvData, temp, isLasetBytes, 0, isLasetBytes.Length);
                    int isLaset = Convert.ToInt32(StringToByte.byteToHexStr(isLasetBytes, isLasetBytes.Length), 16);
                    temp += isLasetBytes.Length;

                    byte[] imageBytes = new byte[bytesLigth];
                    Array.Copy(recvData, temp, imageBytes, 0, imageBytes.Length);

                    // A zero-length chunk writes nothing and returns null. The same happens when
                    // no buffer exists or the copy throws, for example when offset plus length
                    // runs past the buffer.
                    if (bytesLigth != 0)
                    {
                        // The file is written as soon as a chunk with last flag 1 arrives, whether
                        // or not every earlier chunk has been received.
                        imageBytes.CopyTo(UpdateImageBytes, iamgeStart);
                        if (isLaset == 1)
                        {
                            ByteToImageFile(UpdateImageBytes, UpdateImageName);
                            data = new byte[1];
                            data = StringToByte.strToToHexByte((1).ToString("X2").PadLeft(2, '0'));
                        }
                        else
                        {
                            data = new byte[1];
                            data = StringToByte.strToToHexByte((1).ToString("X2").PadLeft(2, '0'));
                        }

                    }
                }
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("上传车牌图片内容到服务出错，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 字节转图片
        /// </summary>
        /// <param name="streamByte">图片字节</param>
        /// <param name="fileName">图片文件名称</param>
        public void ByteToImageFile(byte[] streamByte, string fileName)
        {
            // The last character of the name picks the folder: A gives AdministratorOperatorImage,
            // anything else CosumeOperatorImage. The first 8 characters name a subfolder, and the
            // name without its last character becomes the .jpg name, so 12345678abcA is saved as
            // AdministratorOperatorImage\12345678\12345678abc.jpg. Names shorter than 8 characters
            // throw at Substring.
            string type = fileName.Substring(fileName.Length - 1);
            string cacrName = fileName.Substring(0, fileName.Length - 1);
            string thePath = string.Empty;
            string dirPath = fileName.Substring(0, 8);
            string baseDir = string.Empty;

            if (type == "A")
            {
                baseDir = Application.StartupPath + "\\AdministratorOperatorImage";
            }
            else
            {
                baseDir = Application.StartupPath + "\\CosumeOperatorImage";
            }
            thePath = baseDir + "\\" + dirPath;
            string fileAllPath = thePath + "\\" + cacrName + ".jpg";
            // Both the folder and the full path must resolve inside baseDir. A name with ..
            // segments or a rooted part that points elsewhere throws ArgumentException before
            // anything is created.
            if (!IsUnderFolder(baseDir, thePath) || !IsUnderFolder(baseDir, fileAllPath))
            {
                throw new ArgumentException("图片文件名称无效：" + fileName, "fileName");
            }
            // The dated subfolder is created on first use; later files reuse it.
            if (!Directory.Exists(thePath))
            {
                Directory.CreateDirectory(thePath);
            }
            FileClass.Write_File(fileAllPath, streamByte);
        }

        /// <summary>
        /// Replaces backslashes with the platform separator, resolves both paths to full paths, and
        /// checks for a case-insensitive prefix match.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            // A separator is appended to the root, so a sibling folder such as baseDirX does not
            // count as inside baseDir.
            string root = Path.GetFullPath(baseDir.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            // A path equal to baseDir itself gets no trailing separator and therefore does not
            // pass.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 微信支付宝刷卡支付
        /// </summary>
        /// <param name="StationNo">终端ID</param>
        /// <param name="recvData">数据内容</param>
        /// <returns>.微信支付宝结果</returns>
        public byte[] WxALiPay(string StationNo, byte[] recvData)
        {

            // 14-byte reply: status (0 success, 1 failure), pay type, the echoed 8-byte sequence,
            // and the 4-byte amount.
            byte[] data = new byte[14];
            try
            {

                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                // The type letter decides how the 32-byte evidence is read below.
                string processFlag = Encoding.Default.GetString(typeBytes);
                string type = processFlag.TrimEnd((char)0);
                temp += typeBytes.Length;

                byte[] _evidenceNoBytes = new byte[32];
                Array.Copy(recvData, temp, _evidenceNoBytes, 0, _evidenceNoBytes.Length);
                string evidenceNo = StringToByte.byteToHexStr(_evidenceNoBytes, _evidenceNoBytes.Length);
                temp += _evidenceNoBytes.Length;

                byte[] txZfLXBytes = new byte[1];
                Array.Copy(recvData, temp, txZfLXBytes, 0, txZfLXBytes.Length);
                int txZfLX = txZfLXBytes[0];
                temp += txZfLXBytes.Length;

                byte[] txMMBytes = new byte[8];
                Array.Copy(recvData, temp, txMMBytes, 0, txMMBytes.Length);
                // Sequence number as 16 hex digits; its raw bytes are echoed unchanged in the
                // reply.
                string txMM = StringToByte.byteToHexStr(txMMBytes, txMMBytes.Length).PadLeft(16, '0');
                temp += txMMBytes.Length;

                byte[] txJEBytes = new byte[4];
                Array.Copy(recvData, temp, txJEBytes, 0, txJEBytes.Length);
                // Amount in hundredths: 000005DC is 1500, sent on as "15".
                string txJE = ((Convert.ToInt32(StringToByte.byteToHexStr(txJEBytes, txJEBytes.Length), 16)) * 1.0 / 100).ToString();
                temp += txJEBytes.Length;

                byte[] txCdBtyes = new byte[1];
                Array.Copy(recvData, temp, txCdBtyes, 0, txCdBtyes.Length);
                int txCd = txCdBtyes[0];
                temp += txCdBtyes.Length;

                // The payment code's length comes from a one-byte field, and the code follows with
                // zero padding trimmed.
                byte[] txMbBtyes = new byte[txCd];
                Array.Copy(recvData, temp, txMbBtyes, 0, txMbBtyes.Length);
                string txMb = Encoding.Default.GetString(txMbBtyes);
                txMb = txMb.TrimEnd((char)0);

                var status = 1;

                //获取授权码
                bool canExcute = false;
                string authorizationCode = "";
                // Type T: the evidence is a decimal barcode converted to 16 hex digits. This path
                // sets canExcute without comparing the barcode with the current record.
                if (type == "T")
                {
                    string txt1 = Encoding.Default.GetString(_evidenceNoBytes);
                    authorizationCode = txt1.TrimEnd((char)0);
                    if (!string.IsNullOrEmpty(authorizationCode))
                    {
                        authorizationCode = Convert.ToUInt64(authorizationCode).ToString("x2").PadLeft(16, '0').ToUpper();
                    }
                    LogFileCode.WriteSfjLogMessage("自助机微信支付宝刷卡时，接收条码：" + authorizationCode);
                    
                    canExcute = true;
                }
                else
                {
                    //3.0 不支持条码，卡号
                    byte[] _evidenceNoBytes2 = new byte[8];
                    // Other types use the hex text of the first 8 bytes, which must equal the
                    // current record's Serial.
                    Array.Copy(_evidenceNoBytes, 0, _evidenceNoBytes2, 0, _evidenceNoBytes2.Length);
                    authorizationCode = StringToByte.byteToHexStr(_evidenceNoBytes2, _evidenceNoBytes2.Length);
                    LogFileCode.WriteSfjLogMessage("自助机微信支付宝刷卡时，接收卡号：" + authorizationCode);

                    // Without a current record, or on a mismatch, no payment is attempted and the
                    // reply status stays 1.
                    if (modelusercrdtm_in != null && authorizationCode == modelusercrdtm_in.Serial)
                    {
                        canExcute = true;
                    }
                    else
                    {
                        LogFileCode.WriteSfjLogMessage("自助机微信支付宝刷卡时，场内信息与收到凭证不一致！");
                    }
                }

                if (canExcute)
                {
                    // The current record is read here, so a type T request with no current record
                    // throws, and the catch answers with status 1.
                    LogFileCode.WriteSfjLogMessage(string.Format("自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}，付款金额：{2}元,手机付款码：{3},卡号：{4},车牌号：{5}", StationNo, txZfLX, txJE, txMb, modelusercrdtm_in.Serial != null ? modelusercrdtm_in.Serial : "", modelusercrdtm_in.CarCode != null ? modelusercrdtm_in.CarCode : ""));

                    int DeviceSysID = bll_station.Get_DeviceIDByStationNo(StationNo);

                    var outPaySource = "0";
                    //支付宝支付交易方式
                    if (ConfigInfo.UseYinShangPay)
                    {
                        // With UseYinShangPay set, every request is handled as type 1.
                        txZfLX = int.Parse("1");
                    }
                    // Pay type to source code: 1→1, 2→7, 3→8. Any other type leaves 0.
                    switch (txZfLX)
                    {
                        case 1:
                            outPaySource = "1";
                            break;
                        case 2:
                            outPaySource = "7";
                            break;
                        case 3:
                            outPaySource = "8";
                            break;
                    }

                    // The trade number is built from lastOutTime and the terminal number.
                    string outpayTradeNo = PayOnLineBiz.BuildTradeNo(lastOutTime, 2, StationNo);
                    PayOnLineClass payOnlineClass = PayOnLineBiz.CreatePayClientInstance(int.Parse(outPaySource), 999998.ToString(),
                        txJE, txMb, OperateDataClass.GetDisPlayCarCode(modelusercrdtm_in.CarCode),"",modelusercrdtm_in.Crdtm.ToString("yyyy-MM-dd HH:mm:ss"), outpayTradeNo, lastOutTime.ToString("yyyy-MM-dd HH:mm:ss"),StationNo);

                    //调用银联付款
                    if (payOnlineClass != null)
                    {
                        // Pay runs synchronously, so the reply waits for the payment result.
                        PayOnLineRet payOnLineRet = payOnlineClass.Pay();
                        if (payOnLineRet != null && payOnLineRet.IsSuccess)
                        {
                            // A source reported by the payment service replaces the requested one,
                            // and chargeSourceToPayType turns it back into the pay type sent in
                            // the reply.
                            if (!string.IsNullOrEmpty(payOnLineRet.ChargeSource))
                            {
                                txZfLX = chargeSourceToPayType(payOnLineRet.ChargeSource);
                                outPaySource = payOnLineRet.ChargeSource;
                            }

                            status = 0;
                            decimal dec_txJE = decimal.Parse(txJE);
                            decimal dec_jmJE = (reliefOnline != null ? reliefOnline.totalJMMoney : 0);
                            // A mismatch between amount due and paid-plus-relief is only logged;
                            // it does not change the status.
                            if (ReceivableAmount != (dec_txJE + dec_jmJE))
                            {
                                LogFileCode.WriteSfjLogMessage(string.Format("tips：自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}支付成功，因应收不等于实收+减免！应收：{2},实收：{3}，减免：{4}", StationNo, txZfLX, ReceivableAmount, dec_txJE, dec_jmJE));
                            }

                            // The bill amount is paid plus relief. The record is saved right after
                            // payment, and a failed save is only logged, so the reply still
                            // reports success.
                            BillData billData = new BillData(modelusercrdtm_in.UserName, modelusercrdtm_in.Serial, modelusercrdtm_in.CarCode, modelusercrdtm_in.Crdtm, modelusercrdtm_in.ChargeRuleID, lastOutTime, null, dec_txJE + dec_jmJE, dec_txJE, dec_jmJE, reliefOnline != null ? reliefOnline.MallConsumerReliefModelList : null);
                            SureChargeData sureChargeData = new SureChargeData(999998, 2, DeviceSysID, modelusercrdtm_in.ChannelID, modelusercrdtm_in.ParkingLotID, 0, dec_txJE, payOnLineRet.TradeNo, int.Parse(outPaySource));
                            bool saveRecordResult = charge.AddBillDataRecord(billData, ref sureChargeData);

                            if (saveRecordResult)
                            {
                                LogFileCode.WriteSfjLogMessage(string.Format("自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}支付成功，先行保存收费记录！卡号：{2},车牌号：{3},进场时间：{4}，支付金额：{5}元", StationNo, txZfLX, modelusercrdtm_in.Serial, modelusercrdtm_in.CarCode, modelusercrdtm_in.Crdtm, dec_txJE));
                            }
                            else
                            {
                                LogFileCode.WriteSfjLogMessage(string.Format("自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}保存收费记录失败！卡号：{2},车牌号：{3},进场时间：{4}，支付金额：{5}元", StationNo, txZfLX, modelusercrdtm_in.Serial, modelusercrdtm_in.CarCode, modelusercrdtm_in.Crdtm, dec_txJE));
                            }

                        }
                        else
                        {
                            status = 1;
                            LogFileCode.WriteSfjLogMessage(string.Format("自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}支付失败！", StationNo, txZfLX));
                        }
                    }
                    else
                    {
                        status = 1;
                        LogFileCode.WriteSfjLogMessage(string.Format("自助机{0}微信/支付宝刷卡支付，支付类型（自助机传来的）：{1}支付失败！未知的支付类型！", StationNo, txZfLX));
                    }


                }

                // The reply is written on every path that gets this far, including when no payment
                // was attempted.
                temp = 0;
                byte[] statusBytes = new byte[1];
                statusBytes[0] = (byte)status;
                Array.Copy(statusBytes, 0, data, temp, statusBytes.Length);
                temp += statusBytes.Length;

                // Pay type after any remapping by the payment service, one byte.
                data[1] = (byte)txZfLX;
                temp += 1;

                Array.Copy(txMMBytes, 0, data, temp, txMMBytes.Length);
                temp += txMMBytes.Length;

                Array.Copy(txJEBytes, 0, data, temp, txJEBytes.Length);
                temp += txJEBytes.Length;
            }
            catch (Exception err)
            {
                // Any exception sets status 1. Bytes already written stay in place.
                data[0] = 1;
                LogFileCode.WriteSfjErrorLogMessage("微信支付宝刷卡支付请求失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// Source code to pay type: "1"→13, "2" or "7"→2, "3" or "8"→3, anything else 0. This runs
        /// the mapping in WxALiPay in reverse for the sources it produces.
        /// </summary>
        public static int chargeSourceToPayType(string chargeSource)
        {
            int zx_payType = 0;
            switch (chargeSource)
            {
                case "1":
                    zx_payType = 13;
                    break;
                case "2":
                case "7":
                    zx_payType = 2;
                    break;
                case "3":
                case "8":
                    zx_payType = 3;
                    break;
            }
            return zx_payType;
        }

        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">缴费金额</param>
        /// <returns>.支付宝微信支付二维码编码</returns>
        public byte[] GetPayCode(string DeviceNo, byte[] recvData)
        {
            // Reply: the type byte, the echoed 8-byte sequence, a 1-byte code length, and the QR
            // content. Null if anything throws.
            byte[] data = null;
            try
            {

                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                // The type is the byte's decimal text, so byte 2 gives "2".
                string type = typeBytes[0].ToString();
                temp += typeBytes.Length;

                byte[] MMBytes = new byte[8];
                Array.Copy(recvData, temp, MMBytes, 0, MMBytes.Length);
                string MM = StringToByte.byteToHexStr(MMBytes, MMBytes.Length).PadLeft(16, '0');
                temp += MMBytes.Length;

                byte[] JEBytes = new byte[4];
                Array.Copy(recvData, temp, JEBytes, 0, JEBytes.Length);
                // Amount in hundredths: 1550 gives pay "15.5".
                string JE = (Convert.ToInt32(StringToByte.byteToHexStr(JEBytes, JEBytes.Length), 16)).ToString();
                temp += JEBytes.Length;

                string PayCodeStr = string.Empty;
                string TradeNoStr = string.Empty;
                // pay is compared as text with the cached Money below, so the same amount must
                // format the same way to reuse a code.
                string pay = (decimal.Parse(JE) / 100).ToString();

                PayMessage payMessage = new PayMessage();

                var outPaySource = "0";

                //支付宝支付交易方式
                if (ConfigInfo.UseYinShangPay)
                {
                    // With UseYinShangPay set, every type is handled as "1".
                    type = "1";
                }

                // Types 1, 2 and 3 select the stored YinShang, Ali or Wx message. Any other type
                // uses a fresh PayMessage that is not kept.
                switch (type)
                {
                    case "1":
                        outPaySource = "1";
                        payMessage = PayMessage_YinShang;
                        break;
                    case "2":
                        outPaySource = "2";
                        payMessage = PayMessage_Ali;
                        break;
                    case "3":
                        outPaySource = "3";
                        payMessage = PayMessage_Wx;
                        break;
                }

                // The sequence number is stored on the message on every call, including when a
                // cached code is reused.
                payMessage.paySerialNumber = MM;
                // A new code is requested only when a current record exists and the stored
                // message's status is false or its amount differs. Otherwise the cached content is
                // sent again.
                if (modelusercrdtm_in != null && ((payMessage.status == false) || (pay != payMessage.Money)))
                {
                    #region 计算金额费用
                    string outpayTradeNo = PayOnLineBiz.BuildTradeNo(lastOutTime, 2, DeviceNo);

                    // Up to two attempts, stopping early once both the code and the trade number
                    // are set.
                    int maxtryCount = 2;
                    //调用银联付款
                    do
                    {
                        PayOnLineClass payOnlineClass = PayOnLineBiz.CreatePayClientInstance(int.Parse(outPaySource),
                            "0", pay,
                            !string.IsNullOrEmpty(modelusercrdtm_in.Serial) ? modelusercrdtm_in.Serial : "",
                            OperateDataClass.GetDisPlayCarCode(modelusercrdtm_in.CarCode), "", 
                            modelusercrdtm_in.Crdtm.ToString("yyyy-MM-dd HH:mm:ss"), outpayTradeNo,
                            lastOutTime.ToString("yyyy-MM-dd HH:mm:ss"), DeviceNo);

                        if (payOnlineClass != null)
                        {
                            // A successful precreate stores content, trade number and amount on
                            // the message, which is what later calls compare against.
                            PayQRCodeRet payOnLineRet = payOnlineClass.PreCreate();
                            if (payOnLineRet != null && payOnLineRet.IsSuccess)
                            {
                                payMessage.payCodeContent = PayCodeStr = payOnLineRet.enCodeString; ;
                                payMessage.tradeNo = TradeNoStr = payOnLineRet.TradeNo;
                                payMessage.Money = pay;

                                ChargeMachinePayInfo args = new ChargeMachinePayInfo();
                                args.modeltc_usercrdtm_in_recordID = modelusercrdtm_in.RecordID;
                                args.serial = modelusercrdtm_in.Serial;
                                args.carCode = modelusercrdtm_in.CarCode;
                                args.inTime = modelusercrdtm_in.Crdtm;
                                args.tradeNo = TradeNoStr;
                                args.chargeSourse = outPaySource;
                                args.processRequets__PM15TcpService = this;
                                args.StationNo = DeviceNo;
                                args.payType = type;
                                args.payMoney = pay;
                                args.reliefOnline = reliefOnline;
                                args.payTime = lastOutTime;
                                args.ChannelID = modelusercrdtm_in.ChannelID;
                                args.ChargeRuleID = modelusercrdtm_in.ChargeRuleID;
                                args.ParkingLotID = modelusercrdtm_in.ParkingLotID;

                                //异步查询扫码支付结果
                                ProcessPM15PayCode processPM15PayCode = new ProcessPM15PayCode();
                                // Each successful precreate queues a background poll with the
                                // session values, including this instance, so the result is
                                // handled after this reply has gone out.
                                ThreadPool.QueueUserWorkItem(processPM15PayCode.ThreadProcessPayCode, args);
                            }
                        }
                        maxtryCount--;
                    } while (maxtryCount > 0 && (string.IsNullOrEmpty(PayCodeStr) || string.IsNullOrEmpty(TradeNoStr)));

                    Util.LogFile.WriteLogMessage("车牌号：" + modelusercrdtm_in.CarCode + "进场时间：" + modelusercrdtm_in.Crdtm + "获取二维码，PayCodeContent：" + PayCodeStr + ";outTradeNo:" + TradeNoStr);
                    #endregion
                }
                else
                {
                    // Cached content is sent when no new code was needed, which is also the case
                    // when no current record exists.
                    PayCodeStr = payMessage.payCodeContent;
                }
               
                // The size is 10 plus the string length. The length byte holds at most 255, and
                // Encoding.Default output longer than the string overflows the buffer, which
                // throws.
                data = new byte[10 + PayCodeStr.Length];
                temp = 0;
                typeBytes.CopyTo(data, temp);
                temp += typeBytes.Length;

                MMBytes.CopyTo(data, temp);
                temp += MMBytes.Length;

                byte[] len = new byte[1];
                // The length is written as two hex digits into one byte: a 120-character code
                // gives 78.
                len = StringToByte.strToToHexByte(PayCodeStr.Length.ToString("X2").PadLeft(2, '0'));
                len.CopyTo(data, temp);
                temp += len.Length;

                byte[] PayCodeBytes = Encoding.Default.GetBytes(PayCodeStr);
                PayCodeBytes.CopyTo(data, temp);
                temp += PayCodeBytes.Length;
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("扫码支付请求失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 获取扫码支付查询结果
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">.缴费金额</param>
        /// <returns>.支付结果</returns>
        public byte[] GetPayCodeResult(string DeviceNo, byte[] recvData)
        {
            // Sets PaySuccessList for this terminal: true only when the first byte is 1, and false
            // for any other value or on error. data is never assigned, so the method always
            // returns null.
            byte[] data = null;
            try
            {

                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                string type = typeBytes[0].ToString();

                // The byte's decimal text is compared, so only a byte with value 1 counts as
                // success.
                if (type == "1")
                {
                    Send_MobileServerMessage.PaySuccessList[DeviceNo] = true;    //扫码支付成功
                }
                else
                {

                    Send_MobileServerMessage.PaySuccessList[DeviceNo] = false;
                    LogFileCode.WriteSfjLogMessage("终端号：" + DeviceNo + "扫码支付结果失败");
                }
            }
            catch (Exception err)
            {
                Send_MobileServerMessage.PaySuccessList[DeviceNo] = false;
                LogFileCode.WriteSfjErrorLogMessage("扫码支付结果异常，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 获取自助机支付二维码
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">.缴费金额</param>
        /// <returns>.支付宝二维码编码</returns>
        public byte[] GetRealPayCode(string DeviceNo, byte[] recvData)
        {
            // Reads a length byte and that many bytes of scanned text. It removes the configured
            // BoxQRCodeAddress or, without it, everything up to the first space, and replies with
            // a length byte followed by the result.
            byte[] data = null;
            try
            {
                int temp = 0;
                byte[] contendLenBytes = new byte[1];
                Array.Copy(recvData, temp, contendLenBytes, 0, contendLenBytes.Length);
                string contendLen = contendLenBytes[0].ToString();
                temp += contendLenBytes.Length;


                // The length is the byte's value, so 0 to 255 bytes are read.
                byte[] contendBytes = new byte[Convert.ToInt32(contendLen)];
                Array.Copy(recvData, temp, contendBytes, 0, contendBytes.Length);


                string contend = Encoding.Default.GetString(contendBytes);
                contend = contend.Trim();
                temp += contendBytes.Length;


                string barCode = contend;

                // The prefix branch only applies when an address is configured and the text starts
                // with it.
                if (!string.IsNullOrEmpty(ConfigInfo.BoxQRCodeAddress) && contend.StartsWith(ConfigInfo.BoxQRCodeAddress))
                {
                    // Replace removes every occurrence of the address, not only the leading one.
                    barCode = contend.Replace(ConfigInfo.BoxQRCodeAddress, "");
                }
                else
                {
                    // Without a space IndexOf gives -1, so firstIndex is 0 and the whole text is
                    // kept. For example "abc 123" gives "123", and "a b c" gives "b c".
                    int firstIndex = contend.IndexOf(' ') + 1;
                    int lastIndex = contend.LastIndexOf(' ');
                    barCode = contend.Substring(firstIndex, contend.Length - firstIndex);

                }


                temp = 0;
                // One length byte plus the result. Multi-byte characters would need more room than
                // this size allows and throw on copy.
                data = new byte[barCode.Length + 1];
                byte[] tmpByte = new byte[1];
                tmpByte = StringToByte.strToToHexByte((barCode.Length).ToString("X2").PadLeft(2, '0'));
                tmpByte.CopyTo(data, temp);
                temp += tmpByte.Length;

                byte[] BarCodeBytes = Encoding.Default.GetBytes(barCode);
                BarCodeBytes.CopyTo(data, temp);
                temp += BarCodeBytes.Length;
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("条码解码失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 获取闪付卡参数
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">.缴费金额</param>
        /// <returns>.卡参数</returns>
        public byte[] GetCardInfo(string DeviceNo, byte[] recvData)
        {
            // 17-byte reply: a byte holding 6, then the 16-byte cardParam text.
            byte[] data = new byte[17];
            try
            {
                int temp = 6;
                string cardParam = string.Empty;
                RALNONO_Parking.BLL.pb_sysParam commonBll = new RALNONO_Parking.BLL.pb_sysParam();
                cardParam = "0000000000000000";

                int temp1 = 0;
                byte[] tmpByte = new byte[1];
                // The number 6 is written as two hex digits, 06, into the first byte.
                tmpByte = StringToByte.strToToHexByte(temp.ToString("X2").PadLeft(2, '0'));
                tmpByte.CopyTo(data, temp1);
                temp1 += tmpByte.Length;
                
                byte[] cardParamBytes = new byte[16];
                if (!string.IsNullOrEmpty(cardParam))
                {
                    byte[] FlagBytes = Encoding.Default.GetBytes(cardParam);
                    FlagBytes.CopyTo(cardParamBytes, 0);
                }
                cardParamBytes.CopyTo(data, temp1);
                temp1 += cardParamBytes.Length;
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("卡参数下载失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 保存闪付卡缴费记录
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">.传入参数</param>
        /// <returns>.保存结果</returns>
        public byte[] SaveFlashCardChargeInfo(string DeviceNo, byte[] recvData)
        {
            // Parses the fixed fields and inserts one row. The reply is 1 on success and 0 on
            // failure or error.
            byte[] data = new byte[1];
            try
            {
                string CarCode = string.Empty;
                DateTime InTime = DateTime.Now;
                string ShopCode = string.Empty;
                string StationNo = string.Empty;
                string PayCode = string.Empty;
                string BankCode = string.Empty;
                string PayType = string.Empty;
                string BatchCode = string.Empty;
                DateTime ChargeDate = DateTime.Now;
                decimal ChargeMount = 0;

                int temp = 0;
                byte[] tmpCarCode = new byte[16];
                Array.Copy(recvData, temp, tmpCarCode, 0, tmpCarCode.Length);
                CarCode = Encoding.Default.GetString(tmpCarCode);
                CarCode = CarCode.Replace("\0", "").Trim();
                temp += tmpCarCode.Length;


                byte[] tmpInTimeBytes = new byte[7];
                Array.Copy(recvData, temp, tmpInTimeBytes, 0, tmpInTimeBytes.Length);
                string str_inTime = StringToByte.byteToHexStr(tmpInTimeBytes, tmpInTimeBytes.Length);
                // Entry time from 7 bytes; an invalid value throws and the reply becomes 0.
                InTime = DateTime.ParseExact(str_inTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                temp += tmpInTimeBytes.Length;

                byte[] tmpShopCodeBytes = new byte[15];
                Array.Copy(recvData, temp, tmpShopCodeBytes, 0, tmpShopCodeBytes.Length);
                ShopCode = StringToByte.byteToHexStr(tmpShopCodeBytes, tmpShopCodeBytes.Length);
                temp += tmpShopCodeBytes.Length;

                byte[] tmpStationNoBytes = new byte[8];
                Array.Copy(recvData, temp, tmpStationNoBytes, 0, tmpStationNoBytes.Length);
                StationNo = StringToByte.byteToHexStr(tmpStationNoBytes, tmpStationNoBytes.Length);
                temp += tmpStationNoBytes.Length;

                byte[] tmpPayCodeBytes = new byte[12];
                Array.Copy(recvData, temp, tmpPayCodeBytes, 0, tmpPayCodeBytes.Length);
                PayCode = StringToByte.byteToHexStr(tmpPayCodeBytes, tmpPayCodeBytes.Length);
                temp += tmpPayCodeBytes.Length;

                byte[] tmpBankCodeBytes = new byte[20];
                Array.Copy(recvData, temp, tmpBankCodeBytes, 0, tmpBankCodeBytes.Length);
                BankCode = StringToByte.byteToHexStr(tmpBankCodeBytes, tmpBankCodeBytes.Length);
                temp += tmpBankCodeBytes.Length;

                byte[] tmpPayTypeBytes = new byte[2];
                Array.Copy(recvData, temp, tmpPayTypeBytes, 0, tmpPayTypeBytes.Length);
                PayType = StringToByte.byteToHexStr(tmpPayTypeBytes, tmpPayTypeBytes.Length);
                temp += tmpPayTypeBytes.Length;

                byte[] tmpBatchCodeBytes = new byte[6];
                Array.Copy(recvData, temp, tmpBatchCodeBytes, 0, tmpBatchCodeBytes.Length);
                BatchCode = StringToByte.byteToHexStr(tmpBatchCodeBytes, tmpBatchCodeBytes.Length);
                temp += tmpBatchCodeBytes.Length;

                byte[] tmpChargeDateBytes = new byte[14];
                Array.Copy(recvData, temp, tmpChargeDateBytes, 0, tmpChargeDateBytes.Length);
                string tmpDateTimeStr = Encoding.Default.GetString(tmpChargeDateBytes);
                // The charge date arrives as 14 characters of text, not as packed digits like the
                // entry time.
                ChargeDate = DateTime.ParseExact(tmpDateTimeStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                temp += tmpChargeDateBytes.Length;

                byte[] tmpChargeMountBytes = new byte[12];
                Array.Copy(recvData, temp, tmpChargeMountBytes, 0, tmpChargeMountBytes.Length);
                // The 12 bytes' 24-character hex text is read as a decimal number, so it only
                // parses when every digit is 0 to 9.
                ChargeMount = Convert.ToDecimal(StringToByte.byteToHexStr(tmpChargeMountBytes, tmpChargeMountBytes.Length));
                temp += tmpChargeMountBytes.Length;

                RALNONO_Parking.BLL.tc_flashcardchargeinfo bll = new RALNONO_Parking.BLL.tc_flashcardchargeinfo();
                RALNONO_Parking.Model.tc_flashcardchargeinfo model = new RALNONO_Parking.Model.tc_flashcardchargeinfo();

                model.CarCode = CarCode;
                model.InTm = InTime;
                model.ShopCode = ShopCode;
                model.StationNo = StationNo;
                model.PayCode = PayCode;
                model.BankCode = BankCode;
                model.PayType = PayType;
                model.BatchCode = BatchCode;
                model.ChargeDate = ChargeDate;
                model.ChargeMount = ChargeMount;

                temp = 0;


                // The returned flag from Add decides the reply byte directly.
                if (bll.Add(model))
                {
                    byte[] FlagBytes = new byte[1];
                    FlagBytes = StringToByte.strToToHexByte((1).ToString("X2").PadLeft(2, '0'));
                    FlagBytes.CopyTo(data, temp);
                    temp += FlagBytes.Length;
                }
                else
                {
                    byte[] FlagBytes = new byte[1];
                    FlagBytes = StringToByte.strToToHexByte((0).ToString("X2").PadLeft(2, '0'));
                    FlagBytes.CopyTo(data, temp);
                    temp += FlagBytes.Length;
                }
            }
            catch (Exception err)
            {
                // On any exception the reply byte is set to 0 explicitly before the error is
                // logged.
                byte[] FlagBytes = new byte[1];
                FlagBytes = StringToByte.strToToHexByte((0).ToString("X2").PadLeft(2, '0'));
                FlagBytes.CopyTo(data, 0);
                LogFileCode.WriteSfjErrorLogMessage("保存闪付卡缴费记录失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 获取硬币取钱预约
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">数据内容</param>
        /// <returns>预约结果</returns>
        public byte[] GetOrderInfo(string DeviceNo, byte[] recvData)
        {
            // Records the first byte's result for this terminal in the static OrderSucessList
            // (true for 1, false otherwise or on error). data is never assigned, so the method
            // returns null.
            byte[] data = null;
            try
            {
                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                string type = typeBytes[0].ToString();
                if (type == "1")
                    OrderSucessList[DeviceNo] = true;
                else
                    OrderSucessList[DeviceNo] = false;
            }
            catch (Exception err)
            {
                OrderSucessList[DeviceNo] = false;
                LogFileCode.WriteSfjErrorLogMessage("硬币取钱预约失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 获取车行区和泊位号
        /// </summary>
        /// <param name="CarCode">车牌</param>
        /// <param name="AreaName">车行区</param>
        /// <param name="ParkingNo">泊位号</param>
        /// <param name="Floor">楼层</param>
        public void GetParkingNoInfo(string CarCode, out string AreaName, out string ParkingNo, out int Floor)
        {
            // The out values are set first, so callers always get defaults: empty area, empty
            // parking number and Floor 1. Exceptions from the lookups are rethrown wrapped.
            try
            {
                AreaName = string.Empty;
                ParkingNo = string.Empty;
                Floor = 1;
                CameraRecord cr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindCameraRecordByCarNumber(CarCode);
                AreaVideoRecord ar = new AreaVideoRecord();//视频航线的记录
                if (cr == null)
                    ar = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindAreaVideoRecordByCarNumber(CarCode);
                if (cr != null)
                {
                    AreaName = cr.AreaName;
                }
                else if (ar != null)
                {
                    AreaName = ar.AreaName;
                }
                // The area comes from a camera record or, failing that, an area-video record. The
                // parking number comes only from a camera record.
                if (cr != null)
                {
                    ParkingNo = cr.ParkingNo;
                }
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
        }


        /// <summary>
        /// 保存减免记录
        /// </summary>
        public void SaveReliefRecord(int BusinessId, int DeviceSysID)
        {
            // Writes relief rows for a business record, using lastOutTime as their time. It is
            // skipped when the ID is not positive or no relief state exists, and errors are only
            // logged.
            try
            {
                if (BusinessId > 0 && reliefOnline != null)
                {
                    reliefOnline.SaveJMRecord(lastOutTime, BusinessId, DeviceSysID);
                }
            }
            catch (Exception e)
            {
                Util.LogFile.WriteErrorLogMessage("保存收费减免记录以及附表异常" + e.ToString());
            }
        }

        /// <summary>
        /// Resets all per-car session state in one place: the current record, the amounts, a new
        /// ReliefOnline built from the record and amounts, and empty payment messages.
        /// </summary>
        public void ReInit(RALNONO_Parking.Model.tc_usercrdtm_in model, decimal receivableAmount, decimal hisChargeMoney, DateTime payTime, decimal currentReceivedAmount, decimal currentUsedReceivedAmount)
        {
            modelusercrdtm_in = model;
            ReceivableAmount = receivableAmount;
            ReductionMoney = 0;
            PaidMoney = ReceivableAmount;
            CurrentReceivedAmount = currentReceivedAmount;
            CurrentUsedReceivedAmount = currentUsedReceivedAmount;
            reliefOnline = new ReliefOnline(model, receivableAmount, hisChargeMoney, payTime, 999998, 0);
            // New payment messages mean GetPayCode cannot reuse a QR code cached for the previous
            // car.
            PayMessage_Ali = new PayMessage();
            PayMessage_Wx = new PayMessage();
            PayMessage_YinShang = new PayMessage();
        }

        #region 车牌条码


        /// <summary>
        /// 查询内部车辆 返回指定车的信息
        /// </summary>
        /// <param name="DeviceNo">设备编号</param>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromInnerByCode(string DeviceNo, byte[] recvData)
        {
            // 84-byte location-only reply for a stop-sign number. The fee fields stay zero.
            byte[] data = new byte[84];
            try
            {
                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[32];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);

                // The 32 request bytes after byte 0 are used as their hex text for the lookup.
                string StopSignNumber = StringToByte.byteToHexStr(CardBytes, CardBytes.Length);
                TerminalStopSignRecord tssr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindStopSignRecordBySignNumber(StopSignNumber);
                // Station and node are found as in the car-code variants; DeviceNo must be
                // numeric.
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                if (tssr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(tssr.NodeID);

                //卡、条码、账单号
                temp = 0;
                byte[] nameBytes = new byte[16];

                if (tssr != null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(tssr.StopSignNumber);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                if (tssr != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(tssr.AreaName);
                    NameBytes.CopyTo(areaBytes, 0);
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                if (node != null && node.Area != null)
                {
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2"));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Station != null && Station.Area != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                    NameBytes.CopyTo(outAreaBytes, 0);
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];
                if (Station != null && Station.Area != null)
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2"));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                // The parking-number slot is sent empty in this variant.
                byte[] stopSignNumberBytes = new byte[8];
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                byte[] inTimeBytes = new byte[7];
                if (tssr != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(tssr.InTime).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                byte[] queryTimeBytes = new byte[7];
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                Maklebytes.CopyTo(data, temp);
                temp += Maklebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// 查询从付费系统 返回指定车的信息
        /// </summary>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromFeeByCode(string DeviceNo, byte[] recvData)
        {
            // Fee query by barcode. Decimal text becomes the 16-digit hex serial used to find both
            // the stop-sign record and the in-park record, and the result becomes session state
            // through ReInit. The reply is 84 bytes, without the two leave bytes of the car-code
            // variant.
            byte[] data = new byte[84];
            try
            {
                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[32];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);
                string StopSignNumber1 = Encoding.Default.GetString(CardBytes);
                string StopSignNumber = StopSignNumber1.TrimEnd((char)0);
                // Non-numeric text, or a value above the UInt64 range, throws and is rethrown
                // wrapped.
                StopSignNumber = Convert.ToUInt64(StopSignNumber).ToString("x2").PadLeft(16, '0').ToUpper();
                TerminalStopSignRecord tssr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindStopSignRecordBySignNumber(StopSignNumber);
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                if (tssr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(tssr.NodeID);

                RALNONO_Parking.BLL.tc_usercrdtm_in ucin = new RALNONO_Parking.BLL.tc_usercrdtm_in();
                // The in-park record is found by serial here, not by plate and time.
                RALNONO_Parking.Model.tc_usercrdtm_in model = ucin.GetModelBySerial(StopSignNumber);

                ParkingChargeClass parkingCharge = new ParkingChargeClass();

                lastOutTime = DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                decimal totalChargeAmount = 0.0m;
                decimal ReceivableAmount = 0.0m;
                decimal freeAmount = 0.0m;
                int ChargeTypeId = 0;
                decimal ExemptionDuration = 0.0m;
                decimal ReductionDuration = 0.0m;
                decimal CardTimeDuration = 0.0m;
                decimal FreeChargeTimeDuration = 0.0m;
                decimal FreeBalanceDuration = 0.0m;
                int TempLeaveTime = ConfigInfo.LeaveTime;
                List<DateTime> canCheckOutTimeList = new List<DateTime>();
                decimal TotalReceivedAmount = 0m;
                decimal currentUsedReceivedAmount = 0m;
                DateTime calcDateTime = lastOutTime;
                int DeviceSysID = bll_station.Get_DeviceIDByStationNo(DeviceNo);
                if (model != null)
                    ReceivableAmount = parkingCharge.GetReceivableAmountByPM15(model, calcDateTime, ref totalChargeAmount, ref freeAmount, ref ChargeTypeId, ref ExemptionDuration, ref ReductionDuration, ref CardTimeDuration, ref canCheckOutTimeList, ref FreeChargeTimeDuration, ref FreeBalanceDuration, ref currentUsedReceivedAmount, ref TotalReceivedAmount, 0);
                ReceivableAmount = ReceivableAmount < 0 ? 0 : ReceivableAmount;
                // As in the other fee queries, ReInit runs even without a record and clears the
                // previous session.
                ReInit(model, ReceivableAmount, FreeChargeTimeDuration + FreeBalanceDuration, lastOutTime, TotalReceivedAmount, currentUsedReceivedAmount);

                // The leave window is computed the same way as in the car-code variant, but this
                // reply has no slot for it.
                if ((canCheckOutTimeList != null) && (canCheckOutTimeList.Count > 0) && (ReceivableAmount <= 0))
                {
                    TimeSpan ts = lastOutTime - DateTime.Parse(canCheckOutTimeList[canCheckOutTimeList.Count - 1].ToString("yyyy-MM-dd HH:mm:ss"));
                    if (ts.TotalMinutes <= ConfigInfo.LeaveTime)
                    {
                        TempLeaveTime = (int)Math.Ceiling(ConfigInfo.LeaveTime - ts.TotalMinutes);
                    }
                    else
                    {
                        TempLeaveTime = ConfigInfo.LeaveTime;
                    }
                }
                //卡、条码、账单号
                temp = 0;
                byte[] nameBytes = new byte[16];

                if (model != null && model.CarCode != null)
                {
                    // The plate is sent in its display form from GetDisPlayCarCode.
                    byte[] GransBytes = Encoding.Default.GetBytes(OperateDataClass.GetDisPlayCarCode(model.CarCode));
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                if (tssr != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(tssr.AreaName);
                    NameBytes.CopyTo(areaBytes, 0);
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                if (node != null && node.Area != null)
                {
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2"));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Station != null && Station.Area != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                    NameBytes.CopyTo(outAreaBytes, 0);
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];
                if (Station != null && Station.Area != null)
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2"));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                byte[] stopSignNumberBytes = new byte[8];
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                byte[] inTimeBytes = new byte[7];
                if (model != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(model.Crdtm).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                byte[] queryTimeBytes = new byte[7];
                // The query-time slot uses a fresh DateTime.Now, not lastOutTime.
                queryTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(DateTime.Now).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                // The rule ID is sent as is in one byte, so it must lie within 0 to 255.
                if (model != null)
                    regulationIDbytes = StringToByte.strToToHexByte(model.ChargeRuleID.ToString("x2").PadLeft(2, '0'));
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                ToBePaidbytes = StringToByte.strToToHexByte((int)(100 * totalChargeAmount) >= 0 ? ((int)(100 * totalChargeAmount)).ToString("x2").PadLeft(8, '0') : ((int)(100 * totalChargeAmount) * -1).ToString("x2").PadLeft(8, '0'));
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                ConvenientRefundbytes = StringToByte.strToToHexByte((int)(100 * ReceivableAmount) >= 0 ? ((int)(100 * ReceivableAmount)).ToString("x2").PadLeft(8, '0') : ((int)(100 * ReceivableAmount) * -1).ToString("x2").PadLeft(8, '0'));
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                PayStylebytes = StringToByte.strToToHexByte(((int)ExemptionDuration).ToString("x2").PadLeft(2, '0'));
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                Maklebytes = StringToByte.strToToHexByte(ChargeTypeId.ToString("x2").PadLeft(2, '0'));
                Maklebytes.CopyTo(data, temp);
                temp += Maklebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes = StringToByte.strToToHexByte(((int)ReductionDuration).ToString("x2").PadLeft(8, '0'));
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes = StringToByte.strToToHexByte(((int)CardTimeDuration).ToString("x2").PadLeft(8, '0'));
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes = StringToByte.strToToHexByte(((int)FreeChargeTimeDuration).ToString("x2").PadLeft(2, '0'));
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        #endregion

        #region 内部 车牌明文

        /// <summary>
        /// 查询内部车辆 返回指定车的信息
        /// </summary>
        /// <param name="DeviceNo">设备编号</param>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromInnerBySeries(string DeviceNo, byte[] recvData)
        {
            // 84-byte location reply for an 8-byte card serial. The serial's hex text is the
            // stop-sign number, and the fee fields stay zero.
            byte[] data = new byte[84];

            try
            {

                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[8];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);

                // The 8 bytes after byte 0 become 16 hex characters.
                string str_StopSignNumber = StringToByte.byteToHexStr(CardBytes, CardBytes.Length);
                temp += CardBytes.Length;

                byte[] CarCode1 = new byte[16];
                Array.Copy(recvData, temp, CarCode1, 0, CarCode1.Length);

                string CarCode = StringToByte.byteToHexStr(CarCode1, CarCode1.Length);


                // Only the stop-sign record is looked up; no fee is calculated.
                TerminalStopSignRecord tssr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindStopSignRecordBySignNumber(str_StopSignNumber);
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                if (tssr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(tssr.NodeID);

                //卡、条码、账单号
                temp = 0;
                byte[] nameBytes = new byte[16];
                if (tssr != null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(tssr.StopSignNumber);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                if (tssr != null && tssr.AreaName != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(tssr.AreaName);
                    NameBytes.CopyTo(areaBytes, 0);
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                if (node != null && node.Area != null)
                {
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2"));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Station != null && Station.Area != null)
                {
                    byte[] NameBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                    NameBytes.CopyTo(outAreaBytes, 0);
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];
                if (Station != null && Station.Area != null)
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2"));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                byte[] stopSignNumberBytes = new byte[8];
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                byte[] inTimeBytes = new byte[7];
                if (tssr != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(tssr.InTime).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                byte[] queryTimeBytes = new byte[7];
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                Maklebytes.CopyTo(data, temp);
                temp += Maklebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        /// <summary>
        /// 查询从付费系统 返回指定车的信息
        /// </summary>
        /// <param name="recvData">接收的数据</param>
        /// <returns>计费查询命令</returns>
        public byte[] ChargeCarFromFeeBySeries(string DeviceNo, byte[] recvData)
        {
            // Fee query by 8-byte card serial. The hex text finds the stop-sign and in-park
            // records, the result is stored with ReInit, and the 86-byte reply ends with the leave
            // flag and leave minutes.
            byte[] data = new byte[86];
            try
            {
                int temp = 1;
                AreaNode node = null;//节点
                byte[] CardBytes = new byte[8];
                Array.Copy(recvData, temp, CardBytes, 0, CardBytes.Length);
                // The stop-sign number and the in-park serial are both this 16-character hex text.
                string StopSignNumber = StringToByte.byteToHexStr(CardBytes, CardBytes.Length);
                byte[] carcode1 = new byte[16];
                Array.Copy(recvData, temp, carcode1, 0, carcode1.Length);
                string carcode = StringToByte.byteToHexStr(carcode1, carcode1.Length);


                TerminalStopSignRecord tssr = RALNONO_Parking.BLL.tc_ParkingRecord.Instance.FindStopSignRecordBySignNumber(StopSignNumber);
                AreaNode Station = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(Convert.ToInt32(DeviceNo));//站点
                if (tssr != null)
                    node = RALNONO_Parking.BLL.tc_AreaNode.Instance.FindByRecordId(tssr.NodeID);

                RALNONO_Parking.BLL.tc_usercrdtm_in ucin = new RALNONO_Parking.BLL.tc_usercrdtm_in();
                // A serial with no in-park record leaves every amount at zero.
                RALNONO_Parking.Model.tc_usercrdtm_in model = ucin.GetModelBySerial(StopSignNumber);

                ParkingChargeClass parkingCharge = new ParkingChargeClass();

                lastOutTime = DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                decimal totalChargeAmount = 0.0m;
                decimal ReceivableAmount = 0.0m;
                decimal freeAmount = 0.0m;
                int ChargeTypeId = 0;
                decimal ExemptionDuration = 0.0m;
                decimal ReductionDuration = 0.0m;
                decimal CardTimeDuration = 0.0m;
                decimal FreeChargeTimeDuration = 0.0m;
                decimal FreeBalanceDuration = 0.0m;
                int isLeaveNow = 1;
                int TempLeaveTime = ConfigInfo.LeaveTime;
                List<DateTime> canCheckOutTimeList = new List<DateTime>();
                decimal TotalReceivedAmount = 0m;
                decimal currentUsedReceivedAmount = 0m;
                DateTime calcDateTime = lastOutTime;
                if (model != null)
                    ReceivableAmount = parkingCharge.GetReceivableAmountByPM15(model, calcDateTime, ref totalChargeAmount, ref freeAmount, ref ChargeTypeId, ref ExemptionDuration, ref ReductionDuration, ref CardTimeDuration, ref canCheckOutTimeList, ref FreeChargeTimeDuration, ref FreeBalanceDuration, ref currentUsedReceivedAmount, ref TotalReceivedAmount, 0);
                ReceivableAmount = ReceivableAmount < 0 ? 0 : ReceivableAmount;


                int DeviceSysID = bll_station.Get_DeviceIDByStationNo(DeviceNo);
                // ReInit runs after the clamp, so the stored amount due is never negative.
                ReInit(model, ReceivableAmount, FreeChargeTimeDuration + FreeBalanceDuration, lastOutTime, TotalReceivedAmount, currentUsedReceivedAmount);

                if ((canCheckOutTimeList != null) && (canCheckOutTimeList.Count > 0) && (ReceivableAmount <= 0))
                {
                    TimeSpan ts = lastOutTime - DateTime.Parse(canCheckOutTimeList[canCheckOutTimeList.Count - 1].ToString("yyyy-MM-dd HH:mm:ss"));
                    if (ts.TotalMinutes <= ConfigInfo.LeaveTime)
                    {
                        isLeaveNow = 0;

                        TempLeaveTime = (int)Math.Ceiling(ConfigInfo.LeaveTime - ts.TotalMinutes);
                    }
                    else
                    {
                        isLeaveNow = 0;
                        TempLeaveTime = ConfigInfo.LeaveTime;
                    }
                }
                //卡、条码、账单号
                temp = 0;
                byte[] nameBytes = new byte[16];
                if (model != null && model.CarCode != null)
                {
                    byte[] GransBytes = Encoding.Default.GetBytes(model.CarCode);
                    GransBytes.CopyTo(nameBytes, 0);
                }
                nameBytes.CopyTo(data, temp);
                temp += nameBytes.Length;

                byte[] areaBytes = new byte[4];
                if (tssr != null && tssr.AreaName != null)
                {
                    byte[] arrayBytes = Encoding.Default.GetBytes(tssr.AreaName);
                    arrayBytes.CopyTo(areaBytes, 0);
                }
                areaBytes.CopyTo(data, temp);
                temp += areaBytes.Length;

                byte[] inNodeTypeBytes = new byte[1];
                if (node != null && node.Area != null)
                {
                    inNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(node.Area.ModelName).ToString("x2"));
                }
                inNodeTypeBytes.CopyTo(data, temp);
                temp += inNodeTypeBytes.Length;

                byte[] inNodePositionBytes = new byte[8];
                if (Station != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(Station.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(Station.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(inNodePositionBytes, 0);
                    YBytes.CopyTo(inNodePositionBytes, 4);
                }
                inNodePositionBytes.CopyTo(data, temp);
                temp += inNodePositionBytes.Length;

                byte[] outAreaBytes = new byte[4];
                if (Station != null && Station.Area != null)
                {
                    byte[] arrayBytes = Encoding.Default.GetBytes(Station.Area.AreaName);
                    arrayBytes.CopyTo(outAreaBytes, 0);
                }
                outAreaBytes.CopyTo(data, temp);
                temp += outAreaBytes.Length;

                byte[] outNodeTypeBytes = new byte[1];
                if (Station != null && Station.Area != null)
                {
                    outNodeTypeBytes = StringToByte.strToToHexByte(Convert.ToInt32(Station.Area.ModelName).ToString("x2"));
                }
                outNodeTypeBytes.CopyTo(data, temp);
                temp += outNodeTypeBytes.Length;

                byte[] outNodePositionBytes = new byte[8];
                if (node != null)
                {
                    byte[] XBytes = new byte[4];
                    byte[] YBytes = new byte[4];

                    XBytes = StringToByte.strToToHexByte(((int)(node.PositionX * 10000)).ToString("x2").PadLeft(8, '0'));
                    YBytes = StringToByte.strToToHexByte(((int)(node.PositionY * 10000)).ToString("x2").PadLeft(8, '0'));

                    XBytes.CopyTo(outNodePositionBytes, 0);
                    YBytes.CopyTo(outNodePositionBytes, 4);
                }
                outNodePositionBytes.CopyTo(data, temp);
                temp += outNodePositionBytes.Length;

                byte[] stopSignNumberBytes = new byte[8];
                stopSignNumberBytes.CopyTo(data, temp);
                temp += stopSignNumberBytes.Length;

                byte[] inTimeBytes = new byte[7];
                if (model != null)
                    inTimeBytes = StringToByte.strToToHexByte(Convert.ToDateTime(model.Crdtm).ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                inTimeBytes.CopyTo(data, temp);
                temp += inTimeBytes.Length;

                byte[] queryTimeBytes = new byte[7];
                queryTimeBytes = StringToByte.strToToHexByte(lastOutTime.ToString("yyyyMMddHHmmss"));//yyMMddHHmmss
                queryTimeBytes.CopyTo(data, temp);
                temp += queryTimeBytes.Length;

                byte[] regulationIDbytes = new byte[1];
                if (model != null)
                    regulationIDbytes = StringToByte.strToToHexByte(model.ChargeRuleID.ToString("x2").PadLeft(2, '0'));
                regulationIDbytes.CopyTo(data, temp);
                temp += regulationIDbytes.Length;

                byte[] ToBePaidbytes = new byte[4];
                ToBePaidbytes = StringToByte.strToToHexByte(((int)(100 * totalChargeAmount)).ToString("x2").PadLeft(8, '0'));
                ToBePaidbytes.CopyTo(data, temp);
                temp += ToBePaidbytes.Length;

                byte[] ConvenientRefundbytes = new byte[4];
                ConvenientRefundbytes = StringToByte.strToToHexByte(((int)(100 * ReceivableAmount)).ToString("x2").PadLeft(8, '0'));
                ConvenientRefundbytes.CopyTo(data, temp);
                temp += ConvenientRefundbytes.Length;

                byte[] PayStylebytes = new byte[1];
                PayStylebytes = StringToByte.strToToHexByte(((int)ExemptionDuration).ToString("x2").PadLeft(2, '0'));
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Maklebytes = new byte[1];
                PayStylebytes = StringToByte.strToToHexByte(ChargeTypeId.ToString("x2").PadLeft(2, '0'));
                PayStylebytes.CopyTo(data, temp);
                temp += PayStylebytes.Length;

                byte[] Delaybytes = new byte[4];
                Delaybytes = StringToByte.strToToHexByte(((int)ReductionDuration).ToString("x2").PadLeft(8, '0'));
                Delaybytes.CopyTo(data, temp);
                temp += Delaybytes.Length;

                byte[] Frequencybytes = new byte[4];
                Frequencybytes = StringToByte.strToToHexByte(((int)CardTimeDuration).ToString("x2").PadLeft(8, '0'));
                Frequencybytes.CopyTo(data, temp);
                temp += Frequencybytes.Length;

                byte[] Inspectionbytes = new byte[1];
                Inspectionbytes = StringToByte.strToToHexByte(((int)FreeChargeTimeDuration).ToString("x2").PadLeft(2, '0'));
                Inspectionbytes.CopyTo(data, temp);
                temp += Inspectionbytes.Length;

                // Same two trailing bytes as the car-code fee query: the leave flag, then the
                // minutes cast to a byte.
                byte[] Backdoorbytes = new byte[1];
                Backdoorbytes[0] = (byte)isLeaveNow;
                Backdoorbytes.CopyTo(data, temp);
                temp += Backdoorbytes.Length;

                byte[] Substantialbytes = new byte[1];
                Substantialbytes[0] = (byte)TempLeaveTime;
                Substantialbytes.CopyTo(data, temp);
                temp += Substantialbytes.Length;
            }
            catch (Exception err)
            {
                throw new Exception(err.Message, err);
            }
            return data;
        }

        #endregion 内部 车牌明文

        /// <summary>
        /// 获取是否为长租用户
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">车牌、场内外标记</param>
        /// <returns>剩余时间、剩余次数、欠费金额</returns>
        public byte[] GetLongUserValidity(string DeviceNo, byte[] recvData)
        {
            // 7-byte reply: a flag, a count, the 4-byte remaining time, and a timing-charge flag.
            // Null only if an exception occurs before the reply is built.
            byte[] data = null;
            try
            {
                int temp = 0;
                byte[] typeBytes = new byte[1];
                Array.Copy(recvData, temp, typeBytes, 0, typeBytes.Length);
                string processFlag = Encoding.Default.GetString(typeBytes);
                string type = processFlag.TrimEnd((char)0);
                temp += typeBytes.Length;

                byte[] _evidenceNoBytes = new byte[32];
                Array.Copy(recvData, temp, _evidenceNoBytes, 0, _evidenceNoBytes.Length);
                string evidenceNo = StringToByte.byteToHexStr(_evidenceNoBytes, _evidenceNoBytes.Length);
                temp += _evidenceNoBytes.Length;

                string carCode = string.Empty;

                // Only type P reads a plate. C and T only log, which leaves the plate empty and
                // every reply field 0.
                switch (type)
                {
               
                    case "P":
                        {
                            // The plate is the first 16 of the 32 evidence bytes, with zero
                            // padding and spaces removed.
                            byte[] data_CarCode = new byte[16];
                            Array.Copy(_evidenceNoBytes, 0, data_CarCode, 0, data_CarCode.Length);
                            carCode = Encoding.Default.GetString(data_CarCode);
                            if (!string.IsNullOrEmpty(carCode))
                                carCode = carCode.Replace("\0", "").Trim();
                            break;

                        }
                    case "C":
                        {
                            LogFileCode.WriteSfjLogMessage("3.0系统不支持入场凭证为纸票");
                            break;
                        }
                    case "T":
                        {
                            LogFileCode.WriteSfjLogMessage("3.0系统不支持入场凭证为卡片");
                            break;
                        }
                }

                int writeFlag = 0;
                int responseLength = 0;
                int remainTime = 0;
                int TimingCharge = 0;

                // An empty plate skips every lookup and is logged as an error.
                if (carCode != string.Empty)
                {
                    ValidationGateClass vgClass = new ValidationGateClass();
                    RALNONO_Parking.BLL.tc_userinfo bll_userinfo = new RALNONO_Parking.BLL.tc_userinfo();
                    // The flag is 1 only for a plate with a user record.
                    RALNONO_Parking.Model.tc_userinfo userInfomodel = bll_userinfo.GetModelByCarCode(carCode);
                    if (userInfomodel != null)
                    {
                        writeFlag = 1;
                    }
                    if (writeFlag == 1)
                    {
                        // Remaining time is fetched only for such users. EachIssue_IsValidity
                        // returning true clears the flag back to 0.
                        remainTime = ValidationGateClass.GetLongUserInfor(carCode);//总时间
                        //现在车辆的剩余时间
                        if (vgClass.EachIssue_IsValidity(carCode))
                        {
                            writeFlag = 0;
                        }
                        // One is added to the remaining time; without a user record it stays 0.
                        remainTime = remainTime + 1;
                        if (userInfomodel != null)
                        {
                            //长租列表中删除已出场车辆
                            List<RALNONO_Parking.Model.tc_usercrdtm_in> listmodeluserIn = vgClass.GetLongUserCrdtm_in_List(userInfomodel);
                            // TimingCharge is 1 when this plate's in-park entry has a rule ID
                            // above 1000.
                            RALNONO_Parking.Model.tc_usercrdtm_in dbUserInModel = listmodeluserIn.Find(b => b.CarCode == carCode);
                            if (dbUserInModel != null)
                            {
                                if (dbUserInModel.ChargeRuleID > 1000)
                                    TimingCharge = 1;
                            }
                            // The count sent is the user's other in-park records, that is the list
                            // minus entries with this plate. It must stay within one byte.
                            listmodeluserIn.RemoveAll(b => b.CarCode == carCode);
                            responseLength = listmodeluserIn.Count;
                        }
                    }
                }
                else
                {
                    Util.LogFile.WriteErrorLogMessage("接受的车牌参数为空：" + carCode);
                }

                // The reply is built even for an empty plate, so the terminal always gets 7 bytes
                // unless an exception is thrown first.
                data = new byte[7];
                temp = 0;
                byte[] writeFlagBytes = new byte[1];
                writeFlagBytes = StringToByte.strToToHexByte(writeFlag.ToString("X2").PadLeft(2, '0'));
                writeFlagBytes.CopyTo(data, temp);
                temp += writeFlagBytes.Length;

                byte[] responseLengthBytes = new byte[1];
                responseLengthBytes = StringToByte.strToToHexByte(responseLength.ToString("X2").PadLeft(2, '0'));
                responseLengthBytes.CopyTo(data, temp);
                temp += responseLengthBytes.Length;

                byte[] remainTimeBytes = new byte[4];
                remainTimeBytes = StringToByte.strToToHexByte(remainTime.ToString("X2").PadLeft(8, '0'));
                remainTimeBytes.CopyTo(data, temp);
                temp += remainTimeBytes.Length;

                byte[] timingChargeBytes = new byte[1];
                timingChargeBytes = StringToByte.strToToHexByte(TimingCharge.ToString("X2").PadLeft(2, '0'));
                timingChargeBytes.CopyTo(data, temp);
                temp += timingChargeBytes.Length;

            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("硬币取钱预约失败，" + err.ToString());
            }
            return data;
        }

        #region   开发发票




        /// <summary>
        /// 获取读取发票二维码地址
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">发票类型</param>
        /// <returns>车牌、场内外标记</returns>
        public byte[] GetInvoiceQRCodeUrl(string DeviceNo, byte[] recvData, int Command)
        {
            // Command 61 sends the configured main QR URL in a 129-byte reply. Command 63 sends a
            // code built from the current record's plate and entry time in 1000 bytes. Any other
            // command gets a single zero byte.
            byte[] data = null;
            try
            {
                string InvoiceQRCode = "";
                
                // The buffer sizes cap the text at 128 and 999 bytes.
                if (Command == 61)
                {
                    data = new byte[129];
                    InvoiceQRCode = ConfigInfo.publicParam.qrcode_main_url;
                }
                else if(Command==63)
                {
                    data = new byte[1000];
                    // A code is only built when a current record with a plate exists; otherwise
                    // byte 0 stays 0.
                    if (modelusercrdtm_in != null && !string.IsNullOrEmpty(modelusercrdtm_in.CarCode))
                    {
                        InvoiceQRCode = OperateDataClass.BuildInvoiceQRCode(modelusercrdtm_in.CarCode, modelusercrdtm_in.Crdtm);
                        LogFileCode.WriteSfjLogMessage("获取电子发票二维码地址：" + InvoiceQRCode);
                    }
                    else
                    {
                        LogFileCode.WriteSfjLogMessage("获取电子发票二维码地址失败，场内实体或者车牌号为空！！！");
                    }
                }
                else
                {
                    data = new byte[1];
                }

                // Byte 0 is 1 when text is present, and the text follows from byte 1. Text longer
                // than the buffer makes CopyTo throw after byte 0 is already 1.
                int offset = 0;
                bool hasQRCode = !string.IsNullOrEmpty(InvoiceQRCode);
                if (hasQRCode)
                {
                    data[0] = 1;//交易成功
                    offset++;
                    byte[] tmpInvoiceQRCode = Encoding.Default.GetBytes(InvoiceQRCode);
                    tmpInvoiceQRCode.CopyTo(data, offset);
                    offset += tmpInvoiceQRCode.Length;
                }
                else
                {
                    data[0] = 0;
                }
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("获取电子发票二维码地址失败，" + err.ToString());
            }
            return data;
        }

        /// <summary>
        /// 开发票
        /// </summary>
        /// <param name="DeviceNo">终端ID</param>
        /// <param name="recvData">车牌/闪付卡号/闪付账单号</param>
        /// <returns>开票结果</returns>
        public byte[] DoInvoice(string DeviceNo, byte[] recvData)
        {
            // Finds the charge record by evidence and pay time and adds an electronic invoice row
            // (InvoiceType 1, not uploaded). The reply is 1 when the last add succeeded.
            byte[] data = new byte[1];
            bool result = false;
            try
            {
                string evidenceTpye = string.Empty;
                string carCode = string.Empty;
                string serial = string.Empty;

                bool isEvidence = false;

                DateTime payTime = DateTime.Now;

                // The device ID narrows the second lookup below to records from this terminal.
                int DeviceId = bll_station.Get_DeviceIDByStationNo(DeviceNo);

                int Offset = 0;
                byte[] evidenceBytes = new byte[1];
                Array.Copy(recvData, Offset, evidenceBytes, 0, evidenceBytes.Length);
                evidenceTpye = Encoding.Default.GetString(evidenceBytes);
                Offset += evidenceBytes.Length;

                // The evidence layout is the same as in Save_ChargeRecord: T barcode, X plate, L
                // or C card serial.
                if (evidenceTpye == "T")
                {
                    isEvidence = true;
                    byte[] codeBytes = new byte[32];
                    Array.Copy(recvData, Offset, codeBytes, 0, codeBytes.Length);
                    serial = Encoding.Default.GetString(codeBytes).Replace("\0", "").Trim();
                    serial = Convert.ToUInt64(serial).ToString("x2").PadLeft(16, '0').ToUpper();
                    Offset += codeBytes.Length;
                }
                else if (evidenceTpye == "X")
                {
                    //卡号
                    byte[] InCardNumberBytes = new byte[16];
                    Array.Copy(recvData, Offset, InCardNumberBytes, 0, InCardNumberBytes.Length);
                    carCode = Encoding.Default.GetString(InCardNumberBytes).Replace("\0", "").Trim();
                    Offset += InCardNumberBytes.Length;

                    byte[] OutCardNumberBytes = new byte[16];
                    Array.Copy(recvData, Offset, OutCardNumberBytes, 0, OutCardNumberBytes.Length);
                    Offset += OutCardNumberBytes.Length;


                }

                else if (evidenceTpye == "L" || evidenceTpye == "C")
                {
                    isEvidence = true;
                    //卡号
                    byte[] serialBytes = new byte[8];
                    Array.Copy(recvData, Offset, serialBytes, 0, serialBytes.Length);
                    serial = StringToByte.byteToHexStr(serialBytes, serialBytes.Length).ToUpper();
                    Offset += serialBytes.Length;

                    byte[] tbyte = new byte[2];
                    Array.Copy(recvData, Offset, tbyte, 0, tbyte.Length);
                    Offset += tbyte.Length;

                    byte[] OutCardNumberBytes = new byte[22];
                    Array.Copy(recvData, Offset, OutCardNumberBytes, 0, OutCardNumberBytes.Length);
                    Offset += OutCardNumberBytes.Length;
                }

                byte[] chargeDateBytes = new byte[7];
                Array.Copy(recvData, Offset, chargeDateBytes, 0, chargeDateBytes.Length);
                string str_chargeTime = StringToByte.byteToHexStr(chargeDateBytes, chargeDateBytes.Length);
                try
                {
                    payTime = DateTime.ParseExact(str_chargeTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch
                {
                    // An unparsable pay time falls back to lastOutTime.
                    payTime = lastOutTime;
                }
                Offset += chargeDateBytes.Length;

                #region 开电子发票结果保存
                List<RALNONO_Parking.Model.tc_chargerecordinfo> ci = new List<RALNONO_Parking.Model.tc_chargerecordinfo>();
                List<RALNONO_Parking.Model.tc_chargerecordinfo> ci_1 = new List<RALNONO_Parking.Model.tc_chargerecordinfo>();
                // The barcode and card paths match on Serial; the plate path matches on CarCode.
                if (isEvidence)
                {
                    ci = bll_business.GetModelList(" Serial = '" + serial + "' and ChargeDate = '" + payTime.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                    if (ci != null && ci.Count > 0)
                    {
                        // If the first record already has InvoiceStatus 1, it gets no new row.
                        if (ci[0].InvoiceStatus == 1)
                        {
                            result = false;
                        }
                        else
                        {
                            RALNONO_Parking.Model.tc_electronicinvoice invoice = new RALNONO_Parking.Model.tc_electronicinvoice()
                            {
                                BusinessId = ci[0].RecordId,
                                CarCode = ci[0].CarCode,
                                Crdtm = ci[0].InTime,
                                InvoiceStatus = 0,
                                InvoiceType = 1,
                                IsUpLoad = false,
                            };
                            result = new RALNONO_Parking.BLL.tc_electronicinvoice().Add(invoice);
                        }

                        // A record one second earlier from this device matches the cash record
                        // Save_ChargeRecord dates one second before the charge time. It gets its
                        // own invoice row, and that result replaces the first. This lookup runs
                        // even when the first record was already invoiced.
                        ci_1 = bll_business.GetModelList(" Serial = '" + serial + "' and ChargeDate = '" + payTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss") + "' and DeviceId = " + DeviceId + " ");
                        if (ci_1 != null && ci_1.Count > 0)
                        {
                            var invoice = new RALNONO_Parking.Model.tc_electronicinvoice()
                            {
                                BusinessId = ci_1[0].RecordId,
                                CarCode = ci_1[0].CarCode,
                                Crdtm = ci_1[0].InTime,
                                InvoiceStatus = 0,
                                InvoiceType = 1,
                                IsUpLoad = false,
                            };
                            result = new RALNONO_Parking.BLL.tc_electronicinvoice().Add(invoice);
                        }
                    }
                }

                else
                {
                    // Quotes in the plate are doubled before it goes into the filter text; the
                    // rest of this path mirrors the serial path.
                    ci = bll_business.GetModelList(" CarCode = '" + carCode.Replace("'", "''") + "' and ChargeDate = '" + payTime.ToString("yyyy-MM-dd HH:mm:ss") + "' ");
                    if (ci != null && ci.Count > 0)
                    {
                        if (ci[0].InvoiceStatus == 1)
                        {
                            result = false;
                        }
                        else
                        {
                            var invoice = new RALNONO_Parking.Model.tc_electronicinvoice()
                            {
                                BusinessId = ci[0].RecordId,
                                CarCode = ci[0].CarCode,
                                Crdtm = ci[0].InTime,
                                InvoiceStatus = 0,
                                InvoiceType = 1,
                                IsUpLoad = false,
                            };
                            result = new RALNONO_Parking.BLL.tc_electronicinvoice().Add(invoice);
                        }

                        ci_1 = bll_business.GetModelList(" CarCode = '" + carCode.Replace("'", "''") + "' and ChargeDate = '" + payTime.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss") + "' and DeviceId = " + DeviceId + " ");
                        if (ci_1 != null && ci_1.Count > 0)
                        {
                            var invoice = new RALNONO_Parking.Model.tc_electronicinvoice()
                            {
                                BusinessId = ci_1[0].RecordId,
                                CarCode = ci_1[0].CarCode,
                                Crdtm = ci_1[0].InTime,
                                InvoiceStatus = 0,
                                InvoiceType = 1,
                                IsUpLoad = false,
                            };
                            result = new RALNONO_Parking.BLL.tc_electronicinvoice().Add(invoice);
                        }
                    }
                }


                #endregion
            }
            catch (Exception err)
            {
                LogFileCode.WriteSfjErrorLogMessage("开发票失败，" + err.ToString());
            }

            // Result written as two hex digits into the single reply byte, 01 or 00.
            data = StringToByte.strToToHexByte((result ? 1 : 0).ToString("X2").PadLeft(2, '0'));
            return data;
        }

        #endregion 开发发票
        #endregion TCPIP通讯解析
    }
}
