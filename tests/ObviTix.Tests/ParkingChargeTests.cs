/*
 * Checks the receivable fee under charge rule 901, written before each test, for a car that
 * entered yesterday at 08:00.
 */
using System;
using PakingVideo_ParkingCharge;
using Xunit;
using static ObviTix.Tests.ProgramFixture;

namespace ObviTix.Tests
{
    /// <summary>
    /// 收费规则的免费时间与每日封顶（首段与后续段见 P2、U1）：免费 15 分钟，首 60 分钟 5 元，之后每 30 分钟 2 元，每日封顶 20 元。
    /// </summary>
    public class ParkingChargeTests
    {
        public ParkingChargeTests()
        {
            // Replace overwrites a rule 901 left behind by an earlier run.
            Sql("replace into tc_chargerule(ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney) values(901,'test',15,60,5,30,2,20)");
            JiSCost.Init();
        }

        [Theory]
        [InlineData(10, 0)]     // 免费时间内
        [InlineData(1200, 20)]  // 当日封顶
        public void Fee_FreeTimeAndDayCap(int minutes, int expected)
        {
            string carCode = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime inTime = DateTime.Today.AddDays(-1).AddHours(8);
            Sql("insert into tc_usercrdtm_in(CarCode,Crdtm,Serial,ChargeRuleID) values('" + carCode + "','" + inTime.ToString("yyyy-MM-dd HH:mm:ss") + "','',901)");

            var model = new RALNONO_Parking.BLL.tc_usercrdtm_in().GetModelByCarCode(carCode);
            // Without the cap, 1200 minutes would cost 5 for the first hour plus 2 for each of the
            // 38 later half-hours, 81 in all, so 20 comes from the day cap.
            Assert.Equal((decimal)expected, new ParkingChargeClass().GetReceivableAmount(model, inTime.AddMinutes(minutes), 0));
        }
    }
}
