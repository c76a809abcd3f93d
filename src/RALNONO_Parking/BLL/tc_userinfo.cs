/*
 * Looks up a long-term user by plate. It returns the user's id, plate, charge rule and name, or
 * null when no row has that plate.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 长期用户 tc_userinfo
    /// </summary>
    public class tc_userinfo
    {
        /// <summary>
        /// 按车牌号取长期用户（无则为 null）
        /// </summary>
        public Model.tc_userinfo GetModelByCarCode(string CarCode)
        {
            // limit 1 returns only one user even if a plate appears more than once. There is no
            // order by, so which matching row comes back is not fixed.
            DataSet ds = DbHelperMySQL.Query("select RecordID,CarCode,ChargeRuleID,UserName from tc_userinfo where CarCode=@CarCode limit 1", new MySqlParameter("@CarCode", CarCode));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            DataRow row = ds.Tables[0].Rows[0];
            Model.tc_userinfo model = new Model.tc_userinfo();
            model.RecordID = Convert.ToInt32(row["RecordID"]);
            model.CarCode = row["CarCode"].ToString();
            model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
            model.UserName = row["UserName"].ToString();
            return model;
        }
    }
}
