using System;
using MySqlConnector;
using PakingVideo_ParkingCharge;
using RALNONO_Parking.DBUtility;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// 收费规则：免费 15 分钟，首 60 分钟 5 元，之后每 30 分钟 2 元，每日封顶 20 元。
    /// </summary>
    public class ParkingChargeTests
    {
        private const int RuleID = 901;

        public ParkingChargeTests()
        {
            DbHelperMySQL.ExecuteSql("replace into tc_chargerule(ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney) values(@id,'test',15,60,5,30,2,20)",
                new MySqlParameter("@id", RuleID));
            JiSCost.Init();
        }

        [Theory]
        [InlineData(10, 0)]     // 免费时间内
        [InlineData(50, 5)]     // 首段
        [InlineData(100, 9)]    // 首段 + 2 段
        [InlineData(1200, 20)]  // 当日封顶
        public void Fee_FollowsStoredRule(int minutes, int expected)
        {
            string carCode = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime inTime = DateTime.Today.AddDays(-1).AddHours(8);
            DbHelperMySQL.ExecuteSql("insert into tc_usercrdtm_in(CarCode,Crdtm,Serial,ChargeRuleID) values(@CarCode,@Crdtm,'',@id)",
                new MySqlParameter("@CarCode", carCode), new MySqlParameter("@Crdtm", inTime), new MySqlParameter("@id", RuleID));

            var model = new RALNONO_Parking.BLL.tc_usercrdtm_in().GetModelByCarCode(carCode);
            decimal fee = new ParkingChargeClass().GetReceivableAmount(model, inTime.AddMinutes(minutes), 0);

            Assert.Equal((decimal)expected, fee);
        }
    }
}
