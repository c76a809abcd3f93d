/*
 * Reads and edits the rows of tc_usercrdtm_in. Every query starts from the shared selectSql column
 * list and ends in DataRowToModel, so all lookups fill the same nine fields. Single-record lookups
 * go through GetFirst, which returns null when nothing matches, while GetList and GetModelList
 * return every matching row. Update and Delete act on the one row chosen by RecordID and report
 * whether any row was affected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 场内车辆（入场记录） tc_usercrdtm_in
    /// </summary>
    public class tc_usercrdtm_in
    {
        /// <summary>
        /// Any change to this column list needs a matching change in DataRowToModel. That method
        /// reads each of these names and throws if a column is missing from the result.
        /// </summary>
        private const string selectSql = "select RecordID,CarCode,Crdtm,Serial,UserName,ChannelID,ParkingLotID,ChargeRuleID,ImagePath from tc_usercrdtm_in";

        /// <summary>
        /// 按记录编号取实体
        /// </summary>
        public Model.tc_usercrdtm_in GetModel(int RecordID)
        {
            return GetFirst(selectSql + " where RecordID=@RecordID", new MySqlParameter("@RecordID", RecordID));
        }

        /// <summary>
        /// 按车牌号取最近一条入场记录
        /// </summary>
        public Model.tc_usercrdtm_in GetModelByCarCode(string CarCode)
        {
            // Sorting by Crdtm descending and keeping one row picks the newest entry when a plate
            // has several. For example, rows at 08:00 and 09:30 return the 09:30 one.
            return GetFirst(selectSql + " where CarCode=@CarCode order by Crdtm desc limit 1", new MySqlParameter("@CarCode", CarCode));
        }

        /// <summary>
        /// 按车牌号和入场时间取入场记录
        /// </summary>
        public Model.tc_usercrdtm_in GetModelByCarCode(string CarCode, DateTime Crdtm)
        {
            // Crdtm must match exactly here, and there is no order by. If duplicate rows exist,
            // any one of them may be returned.
            return GetFirst(selectSql + " where CarCode=@CarCode and Crdtm=@Crdtm limit 1", new MySqlParameter("@CarCode", CarCode), new MySqlParameter("@Crdtm", Crdtm));
        }

        /// <summary>
        /// 按卡号/小票号取最近一条入场记录
        /// </summary>
        public Model.tc_usercrdtm_in GetModelBySerial(string Serial)
        {
            // Uses the same newest-first rule as the plate lookup, but keyed on Serial.
            return GetFirst(selectSql + " where Serial=@Serial order by Crdtm desc limit 1", new MySqlParameter("@Serial", Serial));
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            return DbHelperMySQL.Query(selectSql + (strWhere.Trim() != "" ? " where " + strWhere : ""));
        }

        /// <summary>
        /// 获得实体列表
        /// </summary>
        public List<Model.tc_usercrdtm_in> GetModelList(string strWhere)
        {
            List<Model.tc_usercrdtm_in> list = new List<Model.tc_usercrdtm_in>();
            // Goes through GetList so the filter rules are the same: a blank strWhere returns all
            // rows and a null one throws.
            foreach (DataRow row in GetList(strWhere).Tables[0].Rows)
            {
                list.Add(DataRowToModel(row));
            }
            return list;
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        public bool Update(Model.tc_usercrdtm_in model)
        {
            // All eight data columns are overwritten from the model, and the row is chosen by
            // model.RecordID. A model built by hand therefore needs the correct RecordID.
            return DbHelperMySQL.ExecuteSql("update tc_usercrdtm_in set CarCode=@CarCode,Crdtm=@Crdtm,Serial=@Serial,UserName=@UserName,ChannelID=@ChannelID,ParkingLotID=@ParkingLotID,ChargeRuleID=@ChargeRuleID,ImagePath=@ImagePath where RecordID=@RecordID",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@UserName", model.UserName),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID),
                new MySqlParameter("@ImagePath", model.ImagePath),
                new MySqlParameter("@RecordID", model.RecordID)) > 0;
        }

        /// <summary>
        /// 删除一条记录
        /// </summary>
        public bool Delete(int RecordID)
        {
            return DbHelperMySQL.ExecuteSql("delete from tc_usercrdtm_in where RecordID=@RecordID", new MySqlParameter("@RecordID", RecordID)) > 0;
        }

        private Model.tc_usercrdtm_in GetFirst(string sql, params MySqlParameter[] parms)
        {
            DataSet ds = DbHelperMySQL.Query(sql, parms);
            // No rows returns null. Otherwise only the first row is mapped, even if the query
            // returned more.
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToModel(ds.Tables[0].Rows[0]);
        }

        private Model.tc_usercrdtm_in DataRowToModel(DataRow row)
        {
            Model.tc_usercrdtm_in model = new Model.tc_usercrdtm_in();
            // Integer and date columns go through Convert and throw on NULL, while text columns
            // such as Serial and ImagePath become empty strings.
            model.RecordID = Convert.ToInt32(row["RecordID"]);
            model.CarCode = row["CarCode"].ToString();
            model.Crdtm = Convert.ToDateTime(row["Crdtm"]);
            model.Serial = row["Serial"].ToString();
            model.UserName = row["UserName"].ToString();
            model.ChannelID = Convert.ToInt32(row["ChannelID"]);
            model.ParkingLotID = Convert.ToInt32(row["ParkingLotID"]);
            model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
            model.ImagePath = row["ImagePath"].ToString();
            return model;
        }
    }
}
