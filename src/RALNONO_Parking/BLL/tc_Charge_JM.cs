/*
 * Reads reduction types from tc_Charge_JM, either one by JMTypeId or a filtered list, and maps
 * every row through DataRowToModel. The SelectColumns constant and the mapper name the same
 * columns, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 减免方式 tc_Charge_JM
    /// </summary>
    public class tc_Charge_JM
    {
        /// <summary>
        /// Ends at the table name, so callers can append a where clause directly.
        /// </summary>
        private const string SelectColumns = "select JMTypeId,JMKind,JMTypeName,JMTime,discount_key,discount_value from tc_Charge_JM";

        /// <summary>
        /// 得到一个对象实体，无记录时返回 null
        /// </summary>
        public RALNONO_Parking.Model.tc_Charge_JM GetModel(int JMTypeId)
        {
            DataSet ds = DbHelperMySQL.Query(SelectColumns + " where JMTypeId=@JMTypeId", new MySqlParameter("@JMTypeId", JMTypeId));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToModel(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        /// <param name="strWhere">查询条件（按给定内容使用）</param>
        public List<RALNONO_Parking.Model.tc_Charge_JM> GetModelList(string strWhere)
        {
            string strSql = SelectColumns;
            // A blank strWhere returns all rows. Otherwise strWhere is placed into the SQL as
            // given, and a null strWhere throws on Trim.
            if (strWhere.Trim() != "")
                strSql += " where " + strWhere;
            DataSet ds = DbHelperMySQL.Query(strSql);
            List<RALNONO_Parking.Model.tc_Charge_JM> list = new List<RALNONO_Parking.Model.tc_Charge_JM>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(DataRowToModel(row));
            return list;
        }

        private RALNONO_Parking.Model.tc_Charge_JM DataRowToModel(DataRow row)
        {
            RALNONO_Parking.Model.tc_Charge_JM model = new RALNONO_Parking.Model.tc_Charge_JM();
            model.JMTypeId = Convert.ToInt32(row["JMTypeId"]);
            // Nullable columns (JMKind, JMTime, discount_value) are copied only when present and
            // otherwise keep the model's defaults. JMTypeId and discount_key are converted
            // unconditionally, so a null in either throws.
            if (row["JMKind"] != DBNull.Value)
                model.JMKind = Convert.ToInt32(row["JMKind"]);
            model.JMTypeName = row["JMTypeName"].ToString();
            if (row["JMTime"] != DBNull.Value)
                model.JMTime = Convert.ToDecimal(row["JMTime"]);
            model.discount_key = Convert.ToInt32(row["discount_key"]);
            if (row["discount_value"] != DBNull.Value)
                model.discount_value = Convert.ToDecimal(row["discount_value"]);
            return model;
        }
    }
}
