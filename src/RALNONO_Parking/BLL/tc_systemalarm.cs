/*
 * Writes and reads system alarms. Add inserts one alarm with its channel, station, type,
 * description and time, and GetList returns the matching alarms as a raw DataSet.
 */
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 系统报警 tc_systemalarm
    /// </summary>
    public class tc_systemalarm
    {
        /// <summary>
        /// 增加一条报警
        /// </summary>
        public void Add(Model.tc_systemalarm model)
        {
            // The affected-row count from ExecuteSql is discarded, so callers get no indication of
            // whether the row was stored.
            DbHelperMySQL.ExecuteSql("insert into tc_systemalarm(ChannleID,StationNo,AlarmType,AlarmDesc,AlarmDate) values(@ChannleID,@StationNo,@AlarmType,@AlarmDesc,@AlarmDate)",
                new MySqlParameter("@ChannleID", model.ChannleID),
                new MySqlParameter("@StationNo", model.StationNo),
                new MySqlParameter("@AlarmType", model.AlarmType),
                new MySqlParameter("@AlarmDesc", model.AlarmDesc),
                new MySqlParameter("@AlarmDate", model.AlarmDate));
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            // The where keyword is added only for a non-blank strWhere, so an empty string lists
            // every alarm. RecordID is returned here even though Add never sets it.
            return DbHelperMySQL.Query("select RecordID,ChannleID,StationNo,AlarmType,AlarmDesc,AlarmDate from tc_systemalarm" + (strWhere.Trim() != "" ? " where " + strWhere : ""));
        }
    }
}
