/*
 * Drives the self-service pay-station UDP protocol end to end. Each test writes the rows a request
 * needs and sends a hex frame through Udp. It then checks the hex reply together with the rows,
 * alarms or files the program left. Terminal E1 frames carry a four-byte head of terminal,
 * fragment id and length. The partial- and full-plate search replies instead start with a two-byte
 * length. The constructor recreates station 225 before every test, so lookups for terminal E1 find
 * exactly one row.
 */
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ObviTix.Stubs;
using RALNONO_Parking.Commons;
using Util;
using Xunit;
using static ObviTix.Tests.PayStationWire;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// Self-service pay stations over UDP (U1–U6): [terminal][fragment id:2][len][type][…], replies head + data + CRC.
    /// Station 0xE1 = pb_station StationNo '225', channel 7225.
    /// </summary>
    [Collection("Program")]
    public class SelfServiceUdpTests
    {
        private const string Terminal = "E1";

        public SelfServiceUdpTests()
        {
            InsertRule();
            // Deleting first keeps the station unique when an earlier run left its row behind.
            Sql("delete from pb_station where StationNo='225'");
            Sql("insert into pb_station(StationNo,StationName,StationType,ChannelID) values('225','自助机225','S',7225)");
        }

        [Fact]
        public void U1_FeeQuery_ByPlate()
        {
            string plate = NewPlate("U1");
            DateTime inTime = InsertEntry(plate);

            // The expected data length 0x13 is 19 bytes: type, length and status 1 each, in-time
            // 7, three 2-byte amounts, then 00, rule and leave time 1 each.
            string data = Data(Udp(Terminal + "0000" + "11" + "01" + "00" + PlateHex(plate)), 4);

            // type, length 0x13, normal, in-time digits, total 9, paid 0, reduced 0, 00, rule, leave time
            Assert.Equal("011300" + inTime.ToString("yyyyMMddHHmmss") + "0009" + "0000" + "0000" + "00" + RuleID.ToString("X2") + ConfigInfo.LeaveTime.ToString("X2"), data, ignoreCase: true);
        }

        [Fact]
        public void U1_UnknownPlate_AnswersNotFound()
        {
            string reply = Udp(Terminal + "0000" + "11" + "01" + "00" + PlateHex(NewPlate("NO")));

            // The head length 07 covers the four head bytes plus the three data bytes 01 03 01.
            Assert.Equal(Terminal + "000007", reply.Substring(0, 8));
            Assert.Equal("010301", Data(reply, 4));
        }

        [Fact]
        public void U2_ChargeRecordUpload_SavesAndMovesEntryOut()
        {
            string plate = NewPlate("U2");
            DateTime inTime = InsertEntry(plate);
            DateTime payTime = DateTime.Now;
            // The lambda lets the second upload reuse the same frame with another plate and charge
            // time; the amounts 0009, 000A and 0001 follow the two times.
            Func<string, DateTime, string> frame = (carCode, chargeTime) => Terminal + "0000" + "2C" + "02" + "28" + PlateHex(carCode) + "0000000000001234"
                + chargeTime.ToString("yyyyMMddHHmmss") + payTime.ToString("yyyyMMddHHmmss") + "0009" + "000A" + "0001";

            Assert.Equal("0200", Data(Udp(frame(plate, inTime)), 4));

            DataRow row = Rows("select r.*, s.RecordID StationRecordID from tc_chargerecordinfo r, pb_station s where s.StationNo='225' and r.CarCode='" + plate + "'").Rows[0];
            Assert.Equal(2, Convert.ToInt32(row["ChargeType"]));
            Assert.Equal(9m, Convert.ToDecimal(row["ReceivableAmount"]));
            Assert.Equal(8m, Convert.ToDecimal(row["RealChargeAmount"]));
            Assert.Equal(RuleID, Convert.ToInt32(row["ChargeRuleID"]));
            // The stored ChannelID is the station's RecordID from the join, not its channel 7225.
            Assert.Equal(row["StationRecordID"].ToString(), row["ChannelID"].ToString());
            Assert.Equal("0000000000001234", row["PayNo"]);
            // A paid upload moves the car out: its entry row is gone and one tc_usercrdtm row has
            // IsOut=1.
            Assert.Equal(0, Rows("select * from tc_usercrdtm_in where CarCode='" + plate + "'").Rows.Count);
            Assert.Equal(1, Rows("select * from tc_usercrdtm where IsOut=1 and CarCode='" + plate + "'").Rows.Count);

            // the station's charge time in the frame: the record keeps the entry's own in-time and the car goes out
            string plate2 = NewPlate("U2");
            DateTime inTime2 = InsertEntry(plate2);
            Assert.Equal("0200", Data(Udp(frame(plate2, payTime)), 4));
            Assert.Equal(inTime2, Convert.ToDateTime(Rows("select InTime from tc_chargerecordinfo where CarCode='" + plate2 + "'").Rows[0][0]));
            Assert.Equal(0, Rows("select * from tc_usercrdtm_in where CarCode='" + plate2 + "'").Rows.Count);
        }

        [Fact]
        public void U3_EventUpload_AlarmAndDoorRecord()
        {
            // The range keeps the number positive and eight hex digits long; the door record
            // stores it left-padded with zeros to 16.
            string number = new Random().Next(0x10000, 0x7FFFFFFF).ToString("X8");
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Event 01 must raise the door alarm and event 04 must write the door record, both
            // sent with the same time and number.
            Assert.Equal("0300", Data(Udp(Terminal + "0000" + "13" + "03" + "01" + time + number), 4));
            Assert.Equal("0300", Data(Udp(Terminal + "0000" + "13" + "03" + "04" + time + number), 4));

            Assert.Equal(1, Rows("select * from tc_systemalarm where AlarmType=113 and ChannleID=7225 and AlarmDesc='非法开门' and AlarmDate>now()-interval 1 minute").Rows.Count);
            DataRow door = Rows("select * from tc_chargemachineopendoorrecords where Serial='" + number.PadLeft(16, '0') + "'").Rows[0];
            Assert.Equal(4, Convert.ToInt32(door["OPenType"]));
            Assert.Equal("正常开门", door["Description"]);
            // StationNo 225 is the terminal byte E1 read as a number.
            Assert.Equal(225, Convert.ToInt32(door["StationNo"]));
        }

        [Fact]
        public void U4_Heartbeat_AlarmsClockAndMonitorPush()
        {
            // door open, printer offline (bit 1)
            string data = Data(Udp(Terminal + "0000" + "0D" + "04" + "00" + "01" + "00" + "02" + "00" + "00" + "00" + "00"), 4);

            Assert.StartsWith("0402", data);
            // After 04 02 the reply carries the program's clock as 14 digits, which must be at
            // most 2 seconds ahead of now and at most 5 seconds behind.
            DateTime clock = DateTime.ParseExact(data.Substring(4), "yyyyMMddHHmmss", null);
            Assert.InRange((DateTime.Now - clock).TotalSeconds, -2, 5);
            DataTable alarms = Rows("select AlarmType from tc_systemalarm where StationNo='225' and ChannleID=7225 and AlarmDate>now()-interval 1 minute");
            Assert.Contains(alarms.Rows.Cast<DataRow>(), r => Convert.ToInt32(r[0]) == 101);
            Assert.Contains(alarms.Rows.Cast<DataRow>(), r => Convert.ToInt32(r[0]) == 103);

            // pushed to the monitoring client (stand-in): order 30, the alarm text
            Assert.True(WaitFor(() => MonitorClientServer.Frames.Any(f => f.Order == (byte)Order.SendHeartbeatMessage && f.Content == "自助机225(自助缴费终端:打印机离线)")));
        }

        [Fact]
        public void U5_PartialPlateSearch_ExportsPlateImage()
        {
            // Five random uppercase hex characters make a tail unlikely to match an earlier car,
            // so the partial search finds one entry.
            string tail = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
            string plate = "京Z" + tail;
            Directory.CreateDirectory(TerminalInformation.PhotoPath);
            // An 800 by 600 image under the name the entry points to gives the program a picture
            // to export.
            using (Bitmap bmp = new Bitmap(800, 600))
                bmp.Save(TerminalInformation.PhotoPath + "/i3_" + tail + ".jpg", ImageFormat.Jpeg);
            DateTime inTime = InsertEntry(plate, imagePath: "/i3_" + tail + ".jpg");

            string reply = Udp("00" + "06" + "06" + StringToByte.Get_StrTo16No(tail));

            string data = Data(reply, 2);
            // The two-byte head is the data length in bytes.
            Assert.Equal((data.Length / 2).ToString("X4"), reply.Substring(0, 4));
            Assert.Equal(Time7(inTime) + PlateHex(plate), data, ignoreCase: true);
            string exported = ConfigurationManager.AppSettings["FtpDirectoryPath"] + @"\PlateNo\" + plate + ".jpg";
            // The exported picture is half the source size in each dimension, 400 by 300.
            using (Image image = Image.FromFile(exported))
                Assert.Equal(new Size(400, 300), image.Size);
        }

        [Fact]
        public void U6_FullPlateFeeQuery()
        {
            string plate = NewPlate("U6");
            DateTime inTime = InsertEntry(plate);
            // A previous charge of 3 yuan is written so the reply's paid field has something to
            // report.
            Sql(string.Format("insert into tc_chargerecordinfo(CarCode,InTime,ChargeDate,RealChargeAmount) values('{0}','{1:yyyy-MM-dd HH:mm:ss}',now(),3)", plate, inTime));

            string reply = Udp("00" + "0B" + "08" + PlateHex(plate));

            string data = Data(reply, 2);
            // 0x13 is 19 data bytes: in-time 7, current time 7, rule 1, total 2 and paid 2.
            Assert.Equal("0013", reply.Substring(0, 4));
            Assert.Equal(Time7(inTime), data.Substring(0, 14));
            // The second time is the program's current time, allowed from 2 seconds ahead to 5
            // seconds behind.
            Assert.InRange((DateTime.Now - ParseTime7(data.Substring(14, 14))).TotalSeconds, -2, 5);
            // rule, total 900 fen, paid 300 fen
            Assert.Equal(RuleID.ToString("X2") + "0384" + "012C", data.Substring(28), ignoreCase: true);
        }
    }
}
