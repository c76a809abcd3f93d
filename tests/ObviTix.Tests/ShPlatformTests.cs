/*
 * Exercises the parking-info platform uploads against local servers: binary frames, DT JSON
 * requests and web-service calls. Each test makes its payload unique with random bytes or a
 * marker. That lets it find its own frames in the servers' received lists and its own rows in
 * tc_notuploadshinoutrecords, where uploads that could not be delivered wait. Outage tests stop a
 * server and check the upload was queued. They restart it in finally, so later tests in the
 * collection still have a server, and then wait for the queue to drain. Log checks read only text
 * written after an offset taken before the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ObviTix.Stubs;
using Util;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// SH1–SH5: the Shanghai parking-info platform (binary and DT) and the SH data web service.
    /// </summary>
    [Collection("Program")]
    public class ShPlatformTests
    {
        /// <summary>
        /// Shared by every test in the class; frame data, station numbers and ids all draw from it.
        /// </summary>
        static readonly Random rnd = new Random();

        /// <summary>AA A5 len, 10 header bytes, cmd, data, sum, 55 AA; data made unique by random bytes.</summary>
        static byte[] Frame(byte cmd, int length)
        {
            byte[] data = new byte[length];
            rnd.NextBytes(data);
            // The length byte holds only the data length, so length must stay under 256;
            // Frame(0x81, 12) gives 3 + 10 + 1 + 12 + 3 = 29 bytes.
            List<byte> f = new List<byte> { 0xAA, 0xA5, (byte)length };
            f.AddRange(new byte[10]);
            f.Add(cmd);
            f.AddRange(data);
            byte sum = 0;
            // The checksum adds every byte from the length byte through the data, skipping AA A5;
            // byte addition wraps, so it is the sum modulo 256.
            for (int i = 2; i < f.Count; i++) sum += f[i];
            f.Add(sum);
            f.Add(0x55);
            f.Add(0xAA);
            return f.ToArray();
        }

        static string Hex(byte[] b)
        {
            return StringToByte.byteToHexStr(b, b.Length);
        }

        static int Queued(string like)
        {
            // A LIKE match on the hex, so any queued row whose SerialData contains the frame
            // counts.
            return Rows("select RecordID from tc_notuploadshinoutrecords where SerialData like '%" + like + "%'").Rows.Count;
        }

        static string LogFileName()
        {
            // Names today's log, so an offset taken just before midnight would point into the
            // previous day's file.
            return Path.Combine(LogFile.LogPath, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        }

        static long LogLength()
        {
            // FileInfo.Length throws if the program has written no log today.
            return new FileInfo(LogFileName()).Length;
        }

        /// <summary>The program's log written since offset.</summary>
        static string LogSince(long offset)
        {
            // FileShare.ReadWrite lets the file open while the program still holds it for writing.
            using (FileStream fs = new FileStream(LogFileName(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(fs, Encoding.UTF8).ReadToEnd();
            }
        }

        [Fact]
        public void SH1_EntryAndExitFrames_AreAcknowledged_NotQueued()
        {
            // The checks follow the uploads without waiting, so they rely on each upload having
            // finished its exchange when it returns.
            byte[] entry = Frame(0x81, 12), exit = Frame(0x82, 16);
            Send_ParkingInfoPlatformMessage.UpLoadInRecords(entry);
            Send_ParkingInfoPlatformMessage.UpLoadOutRecords(exit);

            Assert.Contains(ShPlatformServer.InRecords, f => f.Hex == Hex(entry));
            Assert.Contains(ShPlatformServer.OutRecords, f => f.Hex == Hex(exit));
            Assert.Equal(0, Queued(Hex(entry)) + Queued(Hex(exit)));
        }

        [Fact]
        public void SH1_PlatformDown_RecordsQueued_ResentWhenBack()
        {
            byte[] entry = Frame(0x81, 12), exit = Frame(0x82, 16);
            long log = LogLength();
            ShPlatformServer.Stop();
            try
            {
                // Waits until the link is dropped, so the uploads go down the failure path rather
                // than onto a dead socket.
                Assert.True(WaitFor(() => Send_ParkingInfoPlatformMessage.SendSocket == null, 5000));
                Send_ParkingInfoPlatformMessage.UpLoadInRecords(entry);
                Send_ParkingInfoPlatformMessage.UpLoadOutRecords(exit);
                Assert.Equal(1, Queued(Hex(entry)));
                Assert.Equal(1, Queued(Hex(exit)));
            }
            finally
            {
                ShPlatformServer.Start(ShPlatformServer.DefaultPort);
            }

            // Allows up to 20 seconds for the resend to empty the queue.
            Assert.True(WaitFor(() => Queued(Hex(entry)) + Queued(Hex(exit)) == 0, 20000));
            Assert.Contains(ShPlatformServer.InRecords, f => f.Hex == Hex(entry));
            Assert.Contains(ShPlatformServer.OutRecords, f => f.Hex == Hex(exit));
            // the resent exit's 02 00 counts as success
            Assert.Contains("重新上传车辆进出信息成功！数据内容：0200", LogSince(log));
        }

        [Fact]
        public void SH2_SpaceCountAndState_AreAcknowledged()
        {
            byte[] spaces = Frame(0x83, 6), state = Frame(0x84, 4);
            long log = LogLength();
            Send_ParkingInfoPlatformMessage.UpLoadSpaceNumRecords(spaces);
            Send_ParkingInfoPlatformMessage.UpLoadSysStateRecords(state);

            Assert.Contains(ShPlatformServer.SpaceNums, f => f.Hex == Hex(spaces));
            Assert.Contains(ShPlatformServer.SysStates, f => f.Hex == Hex(state));
            string text = LogSince(log);
            Assert.Contains("车位信息上传成功！返回：0300", text);
            Assert.Contains("系统状态信息上传成功！返回：0400", text);
        }

        [Fact]
        public void SH2_ReplySplitOverTwoReads_IsTakenAndLinkKept()
        {
            Send_ParkingInfoPlatformMessage.UpLoadSpaceNumRecords(Frame(0x83, 6));   // connected
            // The socket from the first, connected upload; finding the same object afterwards
            // shows no reconnect happened.
            System.Net.Sockets.Socket link = Send_ParkingInfoPlatformMessage.SendSocket;
            long log = LogLength();
            // Makes the server deliver its reply in two pieces; it is reset in finally so other
            // tests get whole replies.
            ShPlatformServer.SplitReplyAt = 10;
            try
            {
                Send_ParkingInfoPlatformMessage.UpLoadSpaceNumRecords(Frame(0x83, 6));
            }
            finally
            {
                ShPlatformServer.SplitReplyAt = 0;
            }
            Assert.Contains("车位信息上传成功！返回：0300", LogSince(log));
            Assert.Same(link, Send_ParkingInfoPlatformMessage.SendSocket);
        }

        [Fact]
        public void SH3_ClockCommand_SetsClock_PushesTicketBoxes_Answers0x85()
        {
            // A random number keeps the station new on each run, so its line in tocs_calls.txt can
            // only come from this test.
            string stationNo = "SH8" + rnd.Next(100000, 999999);
            Sql("insert into pb_station(StationNo,StationName,StationType) values ('" + stationNo + "','sh8','B')");
            // Days stop at 28 so every month gives a valid date.
            DateTime time = new DateTime(2031, rnd.Next(1, 13), rnd.Next(1, 29), rnd.Next(0, 24), rnd.Next(0, 60), rnd.Next(0, 60));
            // The server can only send the command once the program is connected to it.
            Assert.True(WaitFor(() => ShPlatformServer.Connected, 10000));

            Assert.NotNull(ShPlatformServer.SendClockCommand(time));

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string localTime = Path.Combine(dir, "localtime.txt"), calls = Path.Combine(dir, "tocs_calls.txt");
            Assert.True(WaitFor(() => File.Exists(localTime) && File.ReadAllText(localTime).Contains(time.ToString("yyyy-MM-dd HH:mm:ss")), 5000));
            // Each recorded call is tab-separated: name, station type B, station number, then
            // further fields.
            Assert.True(WaitFor(() => File.Exists(calls) && File.ReadAllText(calls).Contains("TOCS_TB_SetDateTime\tB\t" + stationNo + "\t"), 5000));
            // The 0x85 answer gets up to 45 seconds and must carry 6 data bytes.
            ShFrame answer = ShPlatformServer.WaitClockAnswer(45000);
            Assert.NotNull(answer);
            Assert.Equal(6, answer.Data.Length);
        }

        [Fact]
        public void SH4_EachDTRequestClass_IsSentAndAnswered()
        {
            // The marker plus each code goes into that request's uid or batchCode, so
            // Json.Contains(m + code) ties every received request to its code.
            string m = "SH8" + Guid.NewGuid().ToString("N").Substring(0, 10);
            CommRequest comm = Send_ParkingInfoPlatformMessageDT.GetCommRequest();
            object[] requests =
            {
                new ShDTUpLoadInRecordRequest { seqno = 1, commRequest = comm, uid = m + "131", businessLogList = new List<InRecordBusinessLogList> { new InRecordBusinessLogList() } },
                new ShDTUpLoadOutRecordRequest { seqno = 2, commRequest = comm, uid = m + "132", businessLogList = new List<OutRecordBusinessLogList> { new OutRecordBusinessLogList() } },
                new ShDTUpLoadInOutRecordRequest { seqno = 3, commRequest = comm, uid = m + "141", commParkingRecord = new List<CommParkingRecord> { new CommParkingRecord() } },
                new ShDTUpLoadTrafficCardChargeRequest { seqno = 4, commRequest = comm, uid = m + "151", commTradeRecord = new List<CommTradeRecord> { new CommTradeRecord() } },
                new ShDTUpLoadInvoiceRequest { seqno = 5, commRequest = comm, uid = m + "321", printLogList = new PrintLogList() },
                new ShDTPlatformSignRequest { seqno = 6, commRequest = comm, batchCode = m + "012" },
            };
            // Codes pair with requests by index, so both arrays must keep the same order.
            string[] codes = { "131", "132", "141", "151", "321", "012" };
            for (int i = 0; i < requests.Length; i++)
            {
                Send_ParkingInfoPlatformMessageDT.UpLoadRecords(new object[] { codes[i], JSONConvert.GetJson(requests[i]) });
            }

            foreach (string code in codes)
            {
                Assert.Contains(ShPlatformDTServer.Requests, r => r.Code == code && r.Accepted && r.Json.Contains(m + code));
            }
            // None of the requests may be left in the queue.
            Assert.Equal(0, Queued(m));
        }

        [Fact]
        public void SH4_DTServiceDown_RequestQueued_ResentWhenBack()
        {
            string m = "SH8" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string json = JSONConvert.GetJson(new ShDTUpLoadInRecordRequest { seqno = 7, commRequest = Send_ParkingInfoPlatformMessageDT.GetCommRequest(), uid = m });
            ShPlatformDTServer.Stop();
            try
            {
                Send_ParkingInfoPlatformMessageDT.UpLoadRecords(new object[] { "131", json });
                // The outage must leave exactly one row with Flag=1 and command 131 holding this
                // request's marker.
                Assert.Equal(1, Rows("select RecordID from tc_notuploadshinoutrecords where Flag=1 and Command='131' and SerialData like '%" + m + "%'").Rows.Count);
            }
            finally
            {
                ShPlatformDTServer.Start(ShPlatformDTServer.DefaultPort);
            }

            Assert.True(WaitFor(() => Queued(m) == 0, 20000));
            // The resent JSON must equal the original exactly.
            Assert.Contains(ShPlatformDTServer.Requests, r => r.Code == "131" && r.Accepted && r.Json == json);
        }

        [Fact]
        public void SH5_WebServiceCalls_ReachTheService()
        {
            // The id is sent as InOutRecordId in the first call and as OperatorId in the others,
            // which is how the calls are counted below.
            int id = rnd.Next(100000, 999999);
            string batch = "SH8" + id;
            new ClientUpLoadSHData(id, "1", "I", "2024-01-02 03:04:05", "0", "0", "0", "Cash").UpLoadInOutRecord();
            ClientUpLoadSHData.UpLoadLogin(id, batch);
            ClientUpLoadSHData.UpLoadTrafficCardChargeDT(id, batch, "77", 1, 2, 3, 4);

            string sid = id.ToString();
            // The key falls back to OperatorId when InOutRecordId is absent; exactly three
            // accepted calls must carry this id within 30 seconds.
            Assert.True(WaitFor(() => ShDataWebServiceServer.Calls.Count(c => c.Accepted && (c.Args.ContainsKey("InOutRecordId") ? c.Args["InOutRecordId"] : c.Args["OperatorId"]) == sid) == 3, 30000));
            Assert.Contains(ShDataWebServiceServer.Calls, c => c.Operation == "Process_InOutRecords" && c.Args["InOutRecordId"] == sid && c.Args["payType"] == "Cash");
            Assert.Contains(ShDataWebServiceServer.Calls, c => c.Operation == "LoginDT" && c.Args["OperatorId"] == sid && c.Args["batchCode"] == batch);
            // consumeCardRecordsId 4 is the last argument passed to UpLoadTrafficCardChargeDT.
            Assert.Contains(ShDataWebServiceServer.Calls, c => c.Operation == "UpLoadTrafficCardChargeDT" && c.Args["batchCode"] == batch && c.Args["consumeCardRecordsId"] == "4");
        }
    }
}
