/*
 * Reads terminal stations from the pb_station table into Model.pb_station lists and writes their
 * RunState column. Both list queries use the Columns constant and DataTableToList, so the selected
 * columns and the fields the mapper reads must stay in step. Get_DeviceIDByStationNo looks up one
 * RecordID by station number. The two Edit_StationRunState overloads update RunState for one
 * station or for every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 工作站（收费机、票箱等终端）
    /// </summary>
    public class pb_station
    {
        /// <summary>
        /// Column list used by both list queries. DataTableToList reads each of these names, so
        /// adding or removing one here needs the same change there.
        /// </summary>
        private const string Columns = "RecordID,StationNo,StationName,StationType,ChannelID";

        /// <summary>
        /// 按条件获得终端列表
        /// </summary>
        public List<Model.pb_station> GetModelList(string strWhere)
        {
            string strSql = "select " + Columns + " from pb_station";
            // A blank or whitespace-only strWhere selects every row. A null strWhere throws on
            // Trim. Otherwise strWhere is appended to the SQL as given.
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            return DataTableToList(DbHelperMySQL.Query(strSql).Tables[0]);
        }

        /// <summary>
        /// 获得所有票箱终端（类型 B、D、E）
        /// </summary>
        public List<Model.pb_station> GetModelListByStation()
        {
            // The three types are bound as parameters, so the result holds only rows whose
            // StationType is exactly B, D or E.
            string strSql = "select " + Columns + " from pb_station where StationType in (@TypeB,@TypeD,@TypeE)";
            DataSet ds = DbHelperMySQL.Query(strSql,
                new MySqlParameter("@TypeB", "B"),
                new MySqlParameter("@TypeD", "D"),
                new MySqlParameter("@TypeE", "E"));
            return DataTableToList(ds.Tables[0]);
        }

        /// <summary>
        /// 根据终端编号获得设备ID（记录ID），没有时返回 0
        /// </summary>
        public int Get_DeviceIDByStationNo(string StationNo)
        {
            string strSql = "select RecordID from pb_station where StationNo=@StationNo limit 1";
            object obj = DbHelperMySQL.GetSingle(strSql, new MySqlParameter("@StationNo", StationNo));
            // No matching row gives 0 instead of throwing, so callers must treat 0 as "not found".
            return obj == null ? 0 : Convert.ToInt32(obj);
        }

        /// <summary>
        /// 修改指定终端的运行状态（0断线，1正常）
        /// </summary>
        public void Edit_StationRunState(string StationNo, string RunState)
        {
            // If no row has this StationNo, the statement changes no rows and reports nothing.
            string strSql = "update pb_station set RunState=@RunState where StationNo=@StationNo";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@RunState", RunState),
                new MySqlParameter("@StationNo", StationNo));
        }

        /// <summary>
        /// 修改所有终端的运行状态（0断线，1正常）
        /// </summary>
        public void Edit_StationRunState(string RunState)
        {
            // There is no where clause, so every terminal row gets the same RunState.
            string strSql = "update pb_station set RunState=@RunState";
            DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RunState", RunState));
        }

        private List<Model.pb_station> DataTableToList(DataTable dt)
        {
            List<Model.pb_station> modelList = new List<Model.pb_station>();
            foreach (DataRow row in dt.Rows)
            {
                Model.pb_station model = new Model.pb_station();
                model.RecordID = Convert.ToInt32(row["RecordID"]);
                model.StationNo = row["StationNo"].ToString();
                model.StationName = row["StationName"].ToString();
                model.StationType = row["StationType"].ToString();
                // A DBNull ChannelID turns into empty text, so ChannelID is set only when a value
                // exists and otherwise keeps the model's default.
                if (row["ChannelID"].ToString() != "")
                {
                    model.ChannelID = Convert.ToInt32(row["ChannelID"]);
                }
                modelList.Add(model);
            }
            return modelList;
        }
    }
}
