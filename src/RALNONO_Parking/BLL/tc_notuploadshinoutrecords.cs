/*
 * Keeps messages for the parking-information platform that are still to be sent. Each row holds
 * serial data, a command, the time it was added and a flag. Add appends one row, GetModelList
 * returns a filtered, ordered batch capped by Top, and Delete removes a row by RecordID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 未上传停车信息平台的数据
    /// </summary>
    public class tc_notuploadshinoutrecords
    {
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public void Add(Model.tc_notuploadshinoutrecords model)
        {
            // The model's four fields are bound as given. RecordID is not inserted, so its value
            // comes from the table itself.
            string strSql = "insert into tc_notuploadshinoutrecords(SerialData,Command,AddDate,Flag) values (@SerialData,@Command,@AddDate,@Flag)";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@SerialData", model.SerialData),
                new MySqlParameter("@Command", model.Command),
                new MySqlParameter("@AddDate", model.AddDate),
                new MySqlParameter("@Flag", model.Flag));
        }

        /// <summary>
        /// 获得前几行数据（Top 为 0 时不限）
        /// </summary>
        public List<Model.tc_notuploadshinoutrecords> GetModelList(int Top, string strWhere, string filedOrder)
        {
            string strSql = "select RecordID,SerialData,Command,AddDate,Flag from tc_notuploadshinoutrecords";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            // Top 0 leaves the limit off and returns every matching row. Top 5 with filedOrder
            // "AddDate" returns the five rows with the earliest AddDate, because order by sorts
            // ascending unless told otherwise.
            strSql += " order by " + filedOrder;
            if (Top > 0)
            {
                strSql += " limit @Top";
            }
            List<Model.tc_notuploadshinoutrecords> modelList = new List<Model.tc_notuploadshinoutrecords>();
            foreach (DataRow row in DbHelperMySQL.Query(strSql, new MySqlParameter("@Top", Top)).Tables[0].Rows)
            {
                Model.tc_notuploadshinoutrecords model = new Model.tc_notuploadshinoutrecords();
                model.RecordID = Convert.ToInt32(row["RecordID"]);
                model.SerialData = row["SerialData"].ToString();
                model.Command = row["Command"].ToString();
                model.AddDate = Convert.ToDateTime(row["AddDate"]);
                // Flag and AddDate both go through Convert, so a NULL in either column throws
                // instead of giving a default.
                model.Flag = Convert.ToInt32(row["Flag"]);
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public void Delete(int RecordID)
        {
            string strSql = "delete from tc_notuploadshinoutrecords where RecordID=@RecordID";
            DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RecordID", RecordID));
        }
    }
}
