using System;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PakingVideo_ParkingCharge;
using RALNONO_Parking.Commons.CommonBusiness;
using Util;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// PM15 pay station: discount vouchers (cmd 12, 28), scan-to-pay (cmd 16, push 0x80, ack 128), phone payment code (cmd 18).
    /// Fee rule 961: 5 yuan per started hour; every car here entered 630 minutes ago, so 55 yuan is due.
    /// </summary>
    [Collection("Program")]
    public class PM15PaymentTests
    {
        private const int Port = 9015;
        private static readonly Random random = new Random();

        public PM15PaymentTests()
        {
            Sql("replace into tc_chargerule(ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney) values(961,'pm15pay',0,60,5,60,5,0)");
            JiSCost.Init();
            // legacy coupon: rule code 7301, 2 hours (tc_Charge_JM row of kind 优惠券 with JMTime 2)
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9601," + (int)JM_Type.优惠券 + ",'券2小时',2,0,null)");
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9601,'7301','商场券',1,1,0,9601)");
            // new coupon: rule 9602, 3 yuan off
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9602," + (int)JM_Type.优惠券 + ",'3元券',null," + (int)MyEnumType.ActivityReliefType.按金额优惠 + ",300)");
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9602,'N9602','新券',1,1,0,9602)");
        }

        [Fact]
        public void Cmd12_EachCouponKind_ReducesTheFee()
        {
            using (var st = new Station(6101))
            {
                string plate = ParkCar(st, "");
                string xb = "XB" + Digits(10);
                ObviTix.Stubs.CentralService.XBDiscounts[xb] = "{\"discount_type\":1,\"discount_name\":\"XB1小时\",\"discount_code\":\"" + xb
                    + "\",\"discount_key\":2,\"discount_value\":60,\"mch_id\":\"m1\",\"mch_name\":\"shop\",\"card_id\":\"c1\",\"card_name\":\"card\"}";

                // reply: P | status | added minutes | added cents (2 h of 5 yuan/h; 3 yuan; the third hour)
                Assert.Equal(new[] { 0, 120, 1000 }, Coupon(st, plate, LegacyCoupon()));
                Assert.Equal(new[] { 0, 0, 300 }, Coupon(st, plate, NewCoupon()));
                Assert.Equal(new[] { 0, 60, 500 }, Coupon(st, plate, "http://127.0.0.1:9400/xb/discount?discountCode=" + xb));
            }
        }

        [Fact]
        public void Cmd12_UsedOrBadCode_Refused()
        {
            using (var st = new Station(6102))
            {
                string plate = ParkCar(st, "");
                string legacy = LegacyCoupon();
                string stored = NewCoupon();
                Sql("insert into tc_Charge_JMRecord(JMNumber) values('" + stored + "')");

                Assert.Equal(0, Coupon(st, plate, legacy)[0]);
                Assert.Equal(2, Coupon(st, plate, legacy)[0]);                                   // 201 used in this payment
                Assert.Equal(2, Coupon(st, plate, stored)[0]);                                   // 202 already in a relief record
                Assert.Equal(1, Coupon(st, plate, legacy.Substring(0, 30) + (legacy[30] == '0' ? "11" : "00"))[0]); // 203 check digits
            }
        }

        [Fact]
        public void Cmd12_Legacy9999Coupon_GrantsRuleAmountUnderTheCap()
        {
            // time 9999 stands for the rule's amount (1 hour); a 3-hour cap must not raise it to the cap
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9603," + (int)JM_Type.优惠券 + ",'规则时长券',9999,0,null)");
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9603,'7303','规则券',1,1,1,9603)");
            int cap = RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime;
            RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime = 3;
            try
            {
                using (var st = new Station(6106))
                {
                    string plate = ParkCar(st, "");
                    Assert.Equal(new[] { 0, 60, 500 }, Coupon(st, plate, LegacyCoupon("7303", "9999")));
                }
            }
            finally
            {
                RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime = cap;
            }
        }

        [Fact]
        public void Cmd16_PaidTrade_BookedPushedAcknowledged()
        {
            using (var st = new Station(6103))
            {
                string plate = ParkCar(st, "");
                string trade = QrTrade(st);

                WxAliLib.PayOnLineBiz.MarkPaid(trade);
                byte[] push = st.ReadFrame(20000);
                Assert.Equal(0x80, push[8]);
                Assert.Equal(2, push[9]);                                                        // Alipay
                Assert.Equal(trade, Encoding.ASCII.GetString(push, 18, 64).TrimEnd('\0'));
                Assert.Equal(5500, BigEndian(push, 82));
                Assert.Equal(0, push[86]);                                                       // paid

                DataTable bill = Rows("select RealChargeAmount,ChargeSource from tc_chargerecordinfo where PayNo='" + trade + "'");
                Assert.Equal(55m, Convert.ToDecimal(bill.Rows[0][0]));
                Assert.Equal("2", bill.Rows[0][1].ToString());

                st.Send(128, new byte[] { 1 }, false);
                Assert.True(WaitFor(() => Send_MobileServerMessage.PaySuccessList.TryGetValue("6103", out bool ok) && ok, 3000));

                FeeEnquiry(st, plate);
                Assert.Equal(1, st.Send(28, new byte[33], true)[0]);                              // payment now received
            }
        }

        [Fact]
        public void Cmd16_NothingDue_PollingCancelsUnpaidTrade()
        {
            using (var st = new Station(6104))
            {
                string plate = ParkCar(st, "");
                string trade = QrTrade(st);
                Sql("insert into tc_chargerecordinfo(CarCode,Serial,InTime,ChargeDate,RealChargeAmount) select CarCode,Serial,Crdtm,now(),55 from tc_usercrdtm_in where CarCode='" + plate + "'");

                Thread.Sleep(15000);                                                             // third round (12 s) finds nothing due
                WxAliLib.PayOnLineBiz.MarkPaid(trade);
                Assert.Equal(0, WxAliLib.PayOnLineBiz.CreateQueryClientInstance(2, DateTime.Now).Query(trade).tradeResult);
                Assert.Equal(0, Rows("select 1 from tc_chargerecordinfo where PayNo='" + trade + "'").Rows.Count);
            }
        }

        [Fact]
        public void Cmd18_PhoneCode_FailsUnpaid_BooksPaid()
        {
            using (var st = new Station(6105))
            {
                string serial = "00000000" + Digits(8);
                DateTime before = DateTime.Now.AddSeconds(-1);
                ParkCar(st, serial);
                DateTime after = DateTime.Now;

                byte[] body = new byte[1 + 32 + 1 + 8 + 4 + 1 + 18];
                body[0] = (byte)'C';
                StringToByte.strToToHexByte(serial).CopyTo(body, 1);
                body[33] = 3;                                                                    // WeChat
                StringToByte.strToToHexByte("0000000000000042").CopyTo(body, 34);
                body[44] = 0x15; body[45] = 0x7C;                                                // 55.00 yuan
                body[46] = 18;
                Encoding.ASCII.GetBytes("134567890123456789").CopyTo(body, 47);

                byte[] reply = st.Send(18, body, true);
                Assert.Equal(1, reply[0]);                                                       // not paid
                Assert.Equal(0, Rows("select 1 from tc_chargerecordinfo where Serial='" + serial + "'").Rows.Count);

                for (DateTime t = before; t <= after.AddSeconds(1); t = t.AddSeconds(1))
                    WxAliLib.PayOnLineBiz.MarkPaid(WxAliLib.PayOnLineBiz.BuildTradeNo(DateTime.Parse(t.ToString("yyyy-MM-dd HH:mm:ss")), 2, "6105"));
                reply = st.Send(18, body, true);
                Assert.Equal(new byte[] { 0, 3 }, reply.Take(2).ToArray());
                Assert.Equal(55m, Convert.ToDecimal(Rows("select RealChargeAmount from tc_chargerecordinfo where Serial='" + serial + "'").Rows[0][0]));
            }
        }

        #region helpers

        /// <summary>Stores a car 630 minutes in the lot under rule 961 and sends the fee enquiry (cmd 10) that opens the payment session.</summary>
        private static string ParkCar(Station st, string serial)
        {
            string plate = "PP" + Digits(6);
            DateTime inTime = DateTime.Parse(DateTime.Now.AddMinutes(-630).ToString("yyyy-MM-dd HH:mm:ss"));
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm,Serial,ChargeRuleID) values('" + plate + "','" + inTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + serial + "',961)");
            FeeEnquiry(st, plate);
            return plate;
        }

        private static void FeeEnquiry(Station st, string plate)
        {
            DateTime inTime = Convert.ToDateTime(Rows("select Crdtm from tc_usercrdtm_in where CarCode='" + plate + "'").Rows[0][0]);
            byte[] body = new byte[1 + 16 + 7];
            Encoding.ASCII.GetBytes(plate).CopyTo(body, 1);
            StringToByte.strToToHexByte(inTime.ToString("yyyyMMddHHmmss")).CopyTo(body, 17);
            st.Send(10, body, true);
        }

        /// <summary>cmd 12 with plate evidence; returns status, added minutes, added cents.</summary>
        private static int[] Coupon(Station st, string plate, string code)
        {
            DateTime inTime = Convert.ToDateTime(Rows("select Crdtm from tc_usercrdtm_in where CarCode='" + plate + "'").Rows[0][0]);
            byte[] c = Encoding.ASCII.GetBytes(code);
            byte[] body = new byte[1 + 32 + 1 + 1 + c.Length];
            body[0] = (byte)'X';
            Encoding.ASCII.GetBytes(plate).CopyTo(body, 1);
            StringToByte.strToToHexByte(inTime.ToString("yyyyMMddHHmmss")).CopyTo(body, 17);
            body[33] = (byte)'P';
            body[34] = (byte)c.Length;
            c.CopyTo(body, 35);
            byte[] r = st.Send(12, body, true);
            Assert.Equal((byte)'P', r[0]);
            return new[] { (int)r[1], BigEndian(r, 2), BigEndian(r, 6) };
        }

        /// <summary>cmd 16 (Alipay, 55 yuan); returns the trade number inside the QR text.</summary>
        private static string QrTrade(Station st)
        {
            byte[] body = new byte[13];
            body[0] = 2;
            StringToByte.strToToHexByte("0000000000000017").CopyTo(body, 1);
            body[11] = 0x15; body[12] = 0x7C;
            byte[] r = st.Send(16, body, true);
            Assert.Equal(body.Take(9).ToArray(), r.Take(9).ToArray());
            string qr = Encoding.ASCII.GetString(r, 10, r[9]);
            Assert.StartsWith("stubpay:", qr);
            return qr.Split(':')[2];
        }

        /// <summary>A legacy 32-digit coupon (default: rule 7301 for 2 hours), with its check digits.</summary>
        private static string LegacyCoupon(string rule = "7301", string hours = "0002")
        {
            string code = rule + hours + Digits(6) + "0000" + "9999" + "0000" + "2359";
            int x = code.Aggregate(0, (a, ch) => a ^ (ch - '0'));
            x = x >= 10 ? x - 10 : x;
            int y = x ^ 9;
            y = y >= 10 ? y - 10 : y;
            return code + x + y;
        }

        /// <summary>A new-style coupon of rule 9602: ParkUniqueID + rule id (6) + serial + 16-char check.</summary>
        private static string NewCoupon()
        {
            string head = "OBX009602" + Digits(6);
            return head + OperateDiscountClass.GetTCQParam(head);
        }

        private static string Digits(int n)
        {
            lock (random)
                return new string(Enumerable.Range(0, n).Select(i => (char)('0' + random.Next(10))).ToArray());
        }

        private static int BigEndian(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        private static bool WaitFor(Func<bool> done, int ms)
        {
            for (int i = 0; i < ms / 100; i++, Thread.Sleep(100))
                if (done())
                    return true;
            return done();
        }

        /// <summary>One PM15 pay station connection with its own CarparkID.</summary>
        private sealed class Station : IDisposable
        {
            private readonly ushort id;
            private readonly TcpClient client = new TcpClient("127.0.0.1", Port);

            public Station(ushort id)
            {
                this.id = id;
            }

            /// <summary>Sends a frame; with a reply expected, returns the reply body.</summary>
            public byte[] Send(byte cmd, byte[] body, bool reply)
            {
                int len = 11 + body.Length;
                byte[] f = new byte[len];
                Encoding.ASCII.GetBytes("PM15").CopyTo(f, 0);
                f[4] = (byte)(id >> 8); f[5] = (byte)id;
                f[6] = (byte)(len >> 8); f[7] = (byte)len;
                f[8] = cmd;
                body.CopyTo(f, 9);
                int crc = StringToByte.GetCRC16(f, len - 2);
                f[len - 2] = (byte)(crc >> 8); f[len - 1] = (byte)crc;
                client.GetStream().Write(f, 0, len);
                if (!reply)
                    return null;
                byte[] r = ReadFrame(10000);
                Assert.Equal(cmd, r[8]);
                return r.Skip(9).Take(r.Length - 11).ToArray();
            }

            /// <summary>Reads one whole frame.</summary>
            public byte[] ReadFrame(int timeoutMs)
            {
                client.ReceiveTimeout = timeoutMs;
                byte[] head = Read(8);
                byte[] rest = Read(((head[6] << 8) | head[7]) - 8);
                return head.Concat(rest).ToArray();
            }

            private byte[] Read(int n)
            {
                byte[] b = new byte[n];
                for (int got = 0; got < n;)
                {
                    int k = client.GetStream().Read(b, got, n - got);
                    if (k == 0)
                        throw new InvalidOperationException("closed");
                    got += k;
                }
                return b;
            }

            public void Dispose()
            {
                client.Close();
            }
        }

        #endregion
    }
}
