/*
 * Copies an entry record into tc_alarminrecord, writing its plate, time, serial, user, channel,
 * lot and charge rule.
 */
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
        /// 把一条入场记录另存为异常入场记录（tc_alarminrecord）
        /// </summary>
        public static void Save_AlarmInRecord(RALNONO_Parking.Model.tc_usercrdtm_in model)
        {
            // The source model's RecordID and ImagePath are not copied, and the source row in
            // tc_usercrdtm_in is left in place. Nothing is returned.
            DbHelperMySQL.ExecuteSql("insert into tc_alarminrecord(CarCode,Crdtm,Serial,UserName,ChannelID,ParkingLotID,ChargeRuleID) values(@CarCode,@Crdtm,@Serial,@UserName,@ChannelID,@ParkingLotID,@ChargeRuleID)",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@UserName", model.UserName),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID));
        }
    }
}
