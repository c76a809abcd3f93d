using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 车辆进出记录处理
    /// </summary>
    public static class CarInOutRecords
    {
        /// <summary>
        /// 入场记录转存为异常入场记录（tc_usercrdtm_in_alarm）
        /// </summary>
        public static void Save_AlarmInRecord(Model.tc_usercrdtm_in model)
        {
            string strSql = "insert into tc_usercrdtm_in_alarm(RecordID,CarCode,Crdtm,Serial,UserName,ChannelID,ParkingLotID,ChargeRuleID,ImagePath)"
                + " values (@RecordID,@CarCode,@Crdtm,@Serial,@UserName,@ChannelID,@ParkingLotID,@ChargeRuleID,@ImagePath)";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@RecordID", model.RecordID),
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@UserName", model.UserName),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID),
                new MySqlParameter("@ImagePath", model.ImagePath));
        }
    }
}
