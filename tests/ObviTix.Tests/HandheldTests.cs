/*
 * Drives the handheld terminal's TCP service with hex-string frames sent through the fixture's Tcp
 * helper, and checks the data part of each reply with Data. Tcp returns null when no reply arrives
 * within the given time; logOn: false skips the logon that the save tests need. The constructor
 * puts the fixture's charge rule and operator 9301 in place before every test, because xUnit
 * builds a new instance per test. Save and fee requests are checked both on the wire and in the
 * charge tables, using entries created by InsertEntry.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using RALNONO_Parking.Commons;
using Util;
using Xunit;
using static ObviTix.Tests.PayStationWire;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// Handheld terminals over TCP (H1–H7): [len:2][cmd][…][CRC:2], replies [len:2][data][CRC:2].
    /// </summary>
    [Collection("Program")]
    public class HandheldTests
    {
        /// <summary>
        /// Runs before each test. "replace into" keeps the operator insert from failing when the
        /// row already exists.
        /// </summary>
        public HandheldTests()
        {
            InsertRule();
            Sql("replace into pb_operator(OperatorID,Password) values(9301,'i3pwd')");
        }

        /// <summary>
        /// Right-pads the hex from Get_StrTo16No with '0' to bytes*2 characters. For example,
        /// "i3pwd" with 10 gives its 10 hex characters followed by ten zeros. Longer text is not
        /// truncated.
        /// </summary>
        private static string Ascii(string text, int bytes)
        {
            return StringToByte.Get_StrTo16No(text).PadRight(bytes * 2, '0');
        }

        [Fact]
        public void H1_Login()
        {
            // Command 01 with operator, code and the 10-byte password field; a correct password is
            // answered with 0101.
            Assert.Equal("0101", Data(Tcp("01" + "0001" + "2455" + Ascii("i3pwd", 10)), 2));
        }

        [Fact]
        public void H2_ChargeRules()
        {
            // Command 02 carries no body.
            string reply = Tcp("02");

            string data = Data(reply, 2);
            // The first four hex characters of the reply give the data length in bytes, so 40 data
            // bytes would read "0028".
            Assert.Equal((data.Length / 2).ToString("X4"), reply.Substring(0, 4));
            Assert.StartsWith("02", data);
            // rule 231: free 0, first 60 min 500 fen, then 30 min 200 fen, no cap, name "i3"
            Assert.Contains(("E7" + "0000" + "003C" + "000001F4" + "001E" + "000000C8" + "00000000" + Ascii("i3", 20)).ToUpper(), data.ToUpper());
        }

        /// <summary>
        /// typeAndId is 58 with a plate or 4C with a card serial. The amounts are in fen: 0x384 is
        /// 900 (9.00) and 0x64 is 100 (1.00). The rule ID is written as two hex digits.
        /// </summary>
        private static string SaveFrame(string typeAndId, string inTime, DateTime chargeDate)
        {
            // card serial, operator 9301, name, charge 9.00, reduction 1.00, in-time, charge time, rule, rule detail
            return "03" + typeAndId + "0000000000005678" + "2455" + Ascii("i3pwd", 10) + "00000384" + "00000064"
                + Ascii(inTime, 20) + Ascii(chargeDate.ToString("yyyy-MM-dd HH:mm:ss"), 20) + RuleID.ToString("X2") + "00";
        }

        [Fact]
        public void H3_SaveCharge_ByPlate()
        {
            string plate = NewPlate("H3");
            // The entry is made on channel 31, so the saved charge must take its channel from this
            // entry.
            DateTime inTime = InsertEntry(plate, channelID: 31);
            // not logged on in this session: refused, nothing saved
            Assert.Equal("0300", Data(Tcp(SaveFrame("58" + PlateHex(plate), inTime.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now), logOn: false), 2));
            // The refused frame must not leave a charge row behind.
            Assert.Equal(0, Rows("select * from tc_chargerecordinfo where CarCode='" + plate + "'").Rows.Count);

            // The same frame sent after a logon is accepted with 0301.
            Assert.Equal("0301", Data(Tcp(SaveFrame("58" + PlateHex(plate), inTime.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now)), 2));

            DataRow row = Rows("select * from tc_chargerecordinfo where CarCode='" + plate + "'").Rows[0];
            // Handheld charges are saved with ChargeType 3.
            Assert.Equal(3, Convert.ToInt32(row["ChargeType"]));
            Assert.Equal(9m, Convert.ToDecimal(row["ReceivableAmount"]));
            // The real amount is 9.00 minus the 1.00 reduction, which gives 8.
            Assert.Equal(8m, Convert.ToDecimal(row["RealChargeAmount"]));
            Assert.Equal(1m, Convert.ToDecimal(row["ReductionAmount"]));
            Assert.Equal(9301, Convert.ToInt32(row["OperatorID"]));
            Assert.Equal(31, Convert.ToInt32(row["ChannelID"]));
            Assert.Equal("0000000000005678", row["PayNo"]);
            // A saved charge removes the entry row for this plate.
            Assert.Equal(0, Rows("select * from tc_usercrdtm_in where CarCode='" + plate + "'").Rows.Count);
        }

        [Fact]
        public void H3_SaveCharge_ByCard_FindsTheEntryBySerial()
        {
            string plate = NewPlate("H3C");
            string serial = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
            // The entry holds both plate and serial, on channel 32.
            DateTime inTime = InsertEntry(plate, serial, 32);

            // This frame has no plate, so the charge row can only get its plate and channel 32 by
            // finding the entry through the serial.
            Assert.Equal("0301", Data(Tcp(SaveFrame("4C" + serial + "2455", inTime.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now)), 2));

            DataRow row = Rows("select * from tc_chargerecordinfo where CarCode='" + plate + "'").Rows[0];
            Assert.Equal(32, Convert.ToInt32(row["ChannelID"]));
            Assert.Equal(1, Convert.ToInt32(row["ParkingLotID"]));
        }

        [Fact]
        public void H4_TimeSync()
        {
            // Command 07 asks for the current time.
            string reply = Tcp("07");

            // The length field 0007 means seven data bytes, one time value.
            Assert.Equal("0007", reply.Substring(0, 4));
            // The time must be close to the local clock, allowing 2 seconds ahead and 5 behind.
            Assert.InRange((DateTime.Now - ParseTime7(Data(reply, 2))).TotalSeconds, -2, 5);
        }

        [Fact]
        public void H5_PromptText()
        {
            // The table is emptied first, so the single row inserted here is the one both prompts
            // come from.
            Sql("delete from tc_mobileinfo");
            Sql("insert into tc_mobileinfo(MainInfo,ChargeInfo) values('欢迎使用','请出示小票')");

            // Index 00 returns the main text and index 01 the charge text, each encoded as GBK
            // hex.
            Assert.Equal(GbkHex("欢迎使用"), Data(Tcp("0800"), 2));
            Assert.Equal(GbkHex("请出示小票"), Data(Tcp("0801"), 2));
        }

        [Fact]
        public void H6_FuzzyPlateSearch()
        {
            // A random five-character tail keeps the plate unique, so the fuzzy search matches
            // only this entry.
            string tail = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
            string plate = "沪K" + tail;
            DateTime inTime = InsertEntry(plate);

            // Searching by the tail alone returns the seven-byte entry time followed by the full
            // plate.
            Assert.Equal(Time7(inTime) + PlateHex(plate), Data(Tcp("09" + StringToByte.Get_StrTo16No(tail)), 2), ignoreCase: true);
        }

        [Fact]
        public void H7_FeeByBarcodeAndByPlate()
        {
            string plate = NewPlate("H7");
            string serial = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpper();
            DateTime inTime = InsertEntry(plate, serial);
            // A payment of 3 already recorded for this stay must be subtracted from the amount
            // due.
            Sql(string.Format("insert into tc_chargerecordinfo(CarCode,InTime,ChargeDate,RealChargeAmount) values('{0}','{1:yyyy-MM-dd HH:mm:ss}',now(),3)", plate, inTime));
            // Without a logon the fee query gets no reply within 1500 ms.
            Assert.Null(Tcp("10" + serial, 1500, logOn: false));

            // Command 10 looks the stay up by barcode and command 11 by plate; both must give the
            // same answer.
            foreach (string request in new[] { "10" + serial, "11" + PlateHex(plate) })
            {
                string data = Data(Tcp(request), 2);
                // The first 14 hex characters hold the entry time and the next 14 hold the current
                // time.
                Assert.Equal(Time7(inTime), data.Substring(0, 14));
                Assert.InRange((DateTime.Now - ParseTime7(data.Substring(14, 14))).TotalSeconds, -2, 5);
                // rule, still due 9 - 3 = 6.00, paid shown as 0
                Assert.Equal(RuleID.ToString("X2") + "0258" + "0000", data.Substring(28), ignoreCase: true);
            }
        }

        [Fact]
        public void Handheld_WrongInputs_GetTheCodesOwnAnswer()
        {
            // A wrong password is answered with 0100.
            Assert.Equal("0100", Data(Tcp("01" + "0001" + "2455" + Ascii("wrong", 10)), 2));
            // An entry time that cannot be parsed makes the save fail with 0300.
            Assert.Equal("0300", Data(Tcp(SaveFrame("58" + PlateHex(NewPlate("NO")), "not a time", DateTime.Now)), 2));
            // Prompt index 02 has no text, so there is no reply at all.
            Assert.Null(Tcp("0802", 1500));
            // A plate with no entry gets no reply either.
            Assert.Null(Tcp("11" + PlateHex(NewPlate("NO")), 1500));
            // a frame too short to read: the listener closes the connection
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Host.Get_MobileService_Port());
                // With a receive timeout, a connection that is not closed makes Receive throw
                // instead of hanging the test.
                client.Client.ReceiveTimeout = 3000;
                client.Client.Send(new byte[] { 0, 1 });
                // Receive returns 0 only when the listener has closed the connection after the
                // two-byte frame.
                Assert.Equal(0, client.Client.Receive(new byte[16]));
            }
        }
    }
}
