/*
 * Loads discount rules from tc_discountrule, by id or by code, and maps the single matching row
 * with DataRowToModel. Both lookups return null when nothing matches.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 优惠规则 tc_discountrule
    /// </summary>
    public class tc_discountrule
    {
        private const string SelectColumns = "select id,name,deptid,valid,amounts,JMTypeId,validbegintime,validendtime from tc_discountrule";

        /// <summary>
        /// 得到一个对象实体，无记录时返回 null
        /// </summary>
        public RALNONO_Parking.Model.tc_discountrule GetModel(int id)
        {
            DataSet ds = DbHelperMySQL.Query(SelectColumns + " where id=@id", new MySqlParameter("@id", id));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToModel(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 按规则编码得到一个对象实体，无记录时返回 null
        /// </summary>
        public RALNONO_Parking.Model.tc_discountrule GetModelByCode(string code)
        {
            // "limit 1" returns just one of several rules that share a code, and with no order by,
            // which one is not fixed. The code column is only filtered on and is not copied into
            // the model.
            DataSet ds = DbHelperMySQL.Query(SelectColumns + " where code=@code limit 1", new MySqlParameter("@code", code));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToModel(ds.Tables[0].Rows[0]);
        }

        private RALNONO_Parking.Model.tc_discountrule DataRowToModel(DataRow row)
        {
            RALNONO_Parking.Model.tc_discountrule model = new RALNONO_Parking.Model.tc_discountrule();
            model.id = Convert.ToInt32(row["id"]);
            model.name = row["name"].ToString();
            // Nullable columns are copied only when not null and otherwise keep the model's
            // defaults. id and valid are converted directly, so a null in either throws, and name
            // becomes "" when null.
            if (row["deptid"] != DBNull.Value)
                model.deptid = Convert.ToInt32(row["deptid"]);
            model.valid = Convert.ToInt32(row["valid"]);
            if (row["amounts"] != DBNull.Value)
                model.amounts = Convert.ToInt32(row["amounts"]);
            if (row["JMTypeId"] != DBNull.Value)
                model.JMTypeId = Convert.ToInt32(row["JMTypeId"]);
            if (row["validbegintime"] != DBNull.Value)
                model.validbegintime = Convert.ToDateTime(row["validbegintime"]);
            if (row["validendtime"] != DBNull.Value)
                model.validendtime = Convert.ToDateTime(row["validendtime"]);
            return model;
        }
    }
}
