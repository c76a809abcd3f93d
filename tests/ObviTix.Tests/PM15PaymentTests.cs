/*
 * Runs the PM15 pay station's payment commands against the running program, one TCP connection per
 * test. The constructor writes fee rule 961 and three coupon rules before every test. Each test
 * then opens a payment session through ParkCar, which stores an entry row and sends the fee
 * enquiry. It sends coupon (12), scan-to-pay (16) or phone code (18) frames through Ask and checks
 * the reply bytes and the tc_chargerecordinfo rows. A trade counts as paid only after the test
 * itself calls PayOnLineBiz.MarkPaid, and never once it has been cancelled.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PakingVideo_ParkingCharge;
using RALNONO_Parking.Commons.CommonBusiness;
using Xunit;
using static ObviTix.Tests.PM15Wire;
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
        /// <summary>
        /// Shared by every test instance; Digits locks on it because Random is not thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// xUnit builds a new instance for each test, so these rows are rewritten before every
        /// test; "replace into" keeps reruns on the same ids.
        /// </summary>
        public PM15PaymentTests()
        {
            // 60 minutes for 5 yuan, then 5 yuan per further 60, no daily cap: 630 minutes is the
            // first hour plus 570 minutes, so 5 + 10 × 5 = 55 yuan.
            Sql("replace into tc_chargerule(ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney) values(961,'pm15pay',0,60,5,60,5,0)");
            JiSCost.Init();
            // legacy coupon: rule code 7301, 2 hours
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9601," + (int)JM_Type.优惠券 + ",'券2小时',2,0,null)");
            // Links code 7301, the first four digits of LegacyCoupon's default code, to JM type
            // 9601, whose JMTime is 2 hours.
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9601,'7301','商场券',1,1,0,9601)");
            // new coupon: rule 9602, 3 yuan off
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9602," + (int)JM_Type.优惠券 + ",'3元券',null," + (int)MyEnumType.ActivityReliefType.按金额优惠 + ",300)");
            // The 300 with the amount key is what cmd 12 reports as 300 added cents for NewCoupon.
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9602,'N9602','新券',1,1,0,9602)");
        }

        [Fact]
        public void P5_Cmd12_EachCouponKind_ReducesTheFee()
        {
            using (TcpClient st = Connect())
            {
                string plate = ParkCar(st, 6101, "");
                string xb = "XB" + Digits(10);
                // Registers this code's discount under the same key that the URL at the end of the
                // test carries as discountCode.
                ObviTix.Stubs.CentralService.XBDiscounts[xb] = "{\"discount_type\":1,\"discount_name\":\"XB1小时\",\"discount_code\":\"" + xb
                    + "\",\"discount_key\":2,\"discount_value\":60,\"mch_id\":\"m1\",\"mch_name\":\"shop\",\"card_id\":\"c1\",\"card_name\":\"card\"}";

                // status, added minutes, added cents (2 h of 5 yuan/h; 3 yuan; the third hour)
                Assert.Equal(new[] { 0, 120, 1000 }, Coupon(st, 6101, plate, LegacyCoupon()));
                // Coupons add up in one session: after 2 hours and 3 yuan, the 60-minute XB
                // discount buys the third hour, 500 cents.
                Assert.Equal(new[] { 0, 0, 300 }, Coupon(st, 6101, plate, NewCoupon()));
                Assert.Equal(new[] { 0, 60, 500 }, Coupon(st, 6101, plate, "http://127.0.0.1:9400/xb/discount?discountCode=" + xb));
            }
        }

        [Fact]
        public void P5_Cmd12_UsedOrBadCode_Refused()
        {
            using (TcpClient st = Connect())
            {
                string plate = ParkCar(st, 6102, "");
                string legacy = LegacyCoupon();
                string stored = NewCoupon();
                // Recording the code before it is ever sent makes it count as used.
                Sql("insert into tc_Charge_JMRecord(JMNumber) values('" + stored + "')");

                Assert.Equal(0, Coupon(st, 6102, plate, legacy)[0]);
                // The same code sent twice in one session gives status 2 the second time.
                Assert.Equal(2, Coupon(st, 6102, plate, legacy)[0]);                                   // 201 used in this payment
                Assert.Equal(2, Coupon(st, 6102, plate, stored)[0]);                                   // 202 already in a relief record
                // Characters 30 and 31 are the check digits; putting "11" where the first is '0',
                // and "00" otherwise, always changes the first one, so the check fails.
                Assert.Equal(1, Coupon(st, 6102, plate, legacy.Substring(0, 30) + (legacy[30] == '0' ? "11" : "00"))[0]); // 203 check digits
            }
        }

        [Fact]
        public void P5_Cmd12_Legacy9999Coupon_GrantsRuleAmountUnderTheCap()
        {
            // time 9999 stands for the rule's amount (1 hour); a 3-hour cap must not raise it to the cap
            Sql("replace into tc_Charge_JM(JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value) values(9603," + (int)JM_Type.优惠券 + ",'规则时长券',9999,0,null)");
            Sql("replace into tc_discountrule(id,code,name,deptid,valid,amounts,JMTypeId) values(9603,'7303','规则券',1,1,1,9603)");
            // ReductionMaxTime is static and shared by the collection, so the old cap is restored
            // in finally.
            int cap = RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime;
            RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime = 3;
            try
            {
                // Arguments are evaluated left to right, so ParkCar opens the session before the
                // coupon is built and sent.
                using (TcpClient st = Connect())
                    Assert.Equal(new[] { 0, 60, 500 }, Coupon(st, 6106, ParkCar(st, 6106, ""), LegacyCoupon("7303", "9999")));
            }
            finally
            {
                RALNONO_Parking.Commons.ConfigInfo.ReductionMaxTime = cap;
            }
        }

        [Fact]
        public void P6_Cmd16_PaidTrade_BookedPushedAcknowledged_ThenCmd28Confirms()
        {
            using (TcpClient st = Connect())
            {
                string plate = ParkCar(st, 6103, "");
                string trade = QrTrade(st, 6103);

                // Marking the trade paid is what makes the program send the unsolicited 0x80 frame
                // read next.
                WxAliLib.PayOnLineBiz.MarkPaid(trade);
                byte[] push = ReadFrame(st);
                Assert.Equal(0x80, push[8]);
                Assert.Equal(2, push[9]);                                                        // Alipay
                // The trade number is NUL-padded to 64 bytes at offset 18, the amount in cents
                // follows at 82 and the status byte at 86.
                Assert.Equal(trade, Encoding.ASCII.GetString(push, 18, 64).TrimEnd('\0'));
                Assert.Equal(5500, U32(push, 82));
                Assert.Equal(0, push[86]);                                                       // paid

                var bill = Rows("select RealChargeAmount,ChargeSource from tc_chargerecordinfo where PayNo='" + trade + "'").Rows[0];
                Assert.Equal(55m, Convert.ToDecimal(bill[0]));
                // "2" matches payType.ToString() of the payment client for Alipay.
                Assert.Equal("2", bill[1].ToString());

                // The station's ack, cmd 128 with 1, is what sets this station's entry in
                // PaySuccessList.
                Send(st, 6103, 128, new byte[] { 1 });
                Assert.True(WaitFor(() => Send_MobileServerMessage.PaySuccessList.TryGetValue("6103", out bool ok) && ok, 3000));

                FeeEnquiry(st, 6103, plate);
                // A fresh fee enquiry is sent first so that cmd 28 asks about a current session.
                Assert.Equal(1, Ask(st, 6103, 28, new byte[33])[0]);                             // payment now received
            }
        }

        [Fact]
        public void P6_Cmd16_NothingDue_PollingCancelsUnpaidTrade()
        {
            using (TcpClient st = Connect())
            {
                string plate = ParkCar(st, 6104, "");
                string trade = QrTrade(st, 6104);
                // A charge record of 55 yuan for this car leaves nothing due, so the program's
                // polling cancels the open trade.
                Sql("insert into tc_chargerecordinfo(CarCode,Serial,InTime,ChargeDate,RealChargeAmount) select CarCode,Serial,Crdtm,now(),55 from tc_usercrdtm_in where CarCode='" + plate + "'");

                Thread.Sleep(15000);                                                             // third round (12 s) finds nothing due
                // Marked after the cancel, the trade still reads unpaid, because IsPaid ignores
                // cancelled numbers.
                WxAliLib.PayOnLineBiz.MarkPaid(trade);
                Assert.Equal(0, WxAliLib.PayOnLineBiz.CreateQueryClientInstance(2, DateTime.Now).Query(trade).tradeResult);
                Assert.Equal(0, Rows("select 1 from tc_chargerecordinfo where PayNo='" + trade + "'").Rows.Count);
            }
        }

        [Fact]
        public void P7_Cmd18_PhoneCode_FailsWithoutSessionOrUnpaid_BooksPaid()
        {
            using (TcpClient st = Connect())
            {
                // Station 6107 never sent a fee enquiry, so there is no session and the status is
                // 1.
                Assert.Equal(1, Ask(st, 6107, 18, Cat("T", Text("6107000001", 32), 1, new byte[8], U32(500), 6, "123456"))[0]);

                string serial = "00000000" + Digits(8);
                // The program's trade number holds the time to the second, so the test brackets
                // ParkCar with a window one second wider.
                DateTime before = DateTime.Now.AddSeconds(-1);
                ParkCar(st, 6105, serial);
                DateTime after = DateTime.Now;
                // card serial, WeChat (3), 55.00 yuan, 18-digit payment code
                byte[] body = Cat("C", Util.StringToByte.strToToHexByte(serial), new byte[24], 3, Util.StringToByte.strToToHexByte("0000000000000042"),
                    U32(5500), 18, "134567890123456789");

                Assert.Equal(1, Ask(st, 6105, 18, body)[0]);                                     // not paid
                Assert.Equal(0, Rows("select 1 from tc_chargerecordinfo where Serial='" + serial + "'").Rows.Count);

                // Marks every whole-second trade number for type 2 and station 6105 in the window;
                // for example, 14:05:09 gives a number ending in "1405092" followed by "6105".
                for (DateTime t = before; t <= after.AddSeconds(1); t = t.AddSeconds(1))
                    WxAliLib.PayOnLineBiz.MarkPaid(WxAliLib.PayOnLineBiz.BuildTradeNo(DateTime.Parse(t.ToString("yyyy-MM-dd HH:mm:ss")), 2, "6105"));
                // Status 0 with pay type 3, WeChat as requested, once one of the marked numbers is
                // found paid.
                Assert.Equal(new byte[] { 0, 3 }, Ask(st, 6105, 18, body).Take(2).ToArray());
                Assert.Equal(55m, Convert.ToDecimal(Rows("select RealChargeAmount from tc_chargerecordinfo where Serial='" + serial + "'").Rows[0][0]));
            }
        }

        /// <summary>Stores a car 630 minutes in the lot under rule 961 and sends the fee enquiry (cmd 10) that opens the payment session.</summary>
        private static string ParkCar(TcpClient st, int station, string serial)
        {
            // Entry time comes from the database's now(), so Evidence reads it back rather than
            // using the test's clock.
            string plate = "PP" + Digits(6);
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm,Serial,ChargeRuleID) values('" + plate + "',now() - interval 630 minute,'" + serial + "',961)");
            FeeEnquiry(st, station, plate);
            return plate;
        }

        /// <summary>Plate (16) and entry time (BCD 7), as the station sends them.</summary>
        private static byte[] Evidence(string plate)
        {
            // The BCD time must match the stored Crdtm for the program to find the car.
            return Cat(Text(plate, 16), Bcd(Convert.ToDateTime(Rows("select Crdtm from tc_usercrdtm_in where CarCode='" + plate + "'").Rows[0][0])));
        }

        private static void FeeEnquiry(TcpClient st, int station, string plate)
        {
            // The leading 0 byte precedes the evidence; the reply is not checked, since only the
            // session this opens is needed.
            Ask(st, station, 10, Cat(0, Evidence(plate)));
        }

        /// <summary>cmd 12 with plate evidence; returns status, added minutes, added cents.</summary>
        private static int[] Coupon(TcpClient st, int station, string plate, string code)
        {
            // Body: 'X', evidence, 9 zero bytes, 'P', code length and code; the reply echoes 'P',
            // then the status at 1, minutes at 2 and cents at 6.
            byte[] r = Ask(st, station, 12, Cat("X", Evidence(plate), new byte[9], "P", code.Length, code));
            Assert.Equal((byte)'P', r[0]);
            return new[] { (int)r[1], U32(r, 2), U32(r, 6) };
        }

        /// <summary>cmd 16 (Alipay, 55 yuan); returns the trade number inside the QR text.</summary>
        private static string QrTrade(TcpClient st, int station)
        {
            // Pay type 2 (Alipay), an 8-byte card number from 16 hex digits, then 5500 cents.
            byte[] body = Cat(2, Util.StringToByte.strToToHexByte("0000000000000017"), U32(5500));
            byte[] r = Ask(st, station, 16, body);
            Assert.Equal(body.Take(9).ToArray(), r.Take(9).ToArray());
            // The reply repeats the 9 request bytes, then gives the QR text's length at 9 and the
            // text from 10 on.
            string qr = Encoding.ASCII.GetString(r, 10, r[9]);
            Assert.StartsWith("stubpay:", qr);
            // PreCreate builds "stubpay:type:trade:money", so the third field is the trade number.
            return qr.Split(':')[2];
        }

        /// <summary>A legacy 32-digit coupon (default: rule 7301 for 2 hours), with its check digits.</summary>
        private static string LegacyCoupon(string rule = "7301", string hours = "0002")
        {
            string code = rule + hours + Digits(6) + "0000" + "9999" + "0000" + "2359";
            // The XOR of all 30 digit values can reach 15, so 10 is taken off values of 10 and
            // above; for example, x = 12 becomes 2, then y = 2 ^ 9 = 11 becomes 1, giving "21".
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
            // The check is made by the program's own OperateDiscountClass, so it matches what the
            // program verifies.
            return head + OperateDiscountClass.GetTCQParam(head);
        }

        private static string Digits(int n)
        {
            // The lock keeps parallel callers from corrupting the shared Random.
            lock (random)
                return new string(Enumerable.Range(0, n).Select(i => (char)('0' + random.Next(10))).ToArray());
        }
    }
}
