/*
 * Loads every charge rule from tc_chargerule in ChargeRuleID order. It maps each row's free
 * minutes, first-period and per-unit prices and daily maximum into Model.tc_chargerule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 收费规则 tc_chargerule
    /// </summary>
    public class tc_chargerule
    {
        /// <summary>
        /// 获得全部收费规则（按规则编号排序）
        /// </summary>
        public List<Model.tc_chargerule> GetModelList()
        {
            // No filter or paging is applied, and an empty table gives an empty list. Every
            // numeric column is converted without a null check, so a null throws.
            DataSet ds = DbHelperMySQL.Query("select ChargeRuleID,RuleName,FreeMinutes,FirstMinutes,FirstMoney,UnitMinutes,UnitMoney,DayMaxMoney from tc_chargerule order by ChargeRuleID");
            List<Model.tc_chargerule> list = new List<Model.tc_chargerule>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Model.tc_chargerule model = new Model.tc_chargerule();
                model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
                model.RuleName = row["RuleName"].ToString();
                model.FreeMinutes = Convert.ToInt32(row["FreeMinutes"]);
                model.FirstMinutes = Convert.ToInt32(row["FirstMinutes"]);
                model.FirstMoney = Convert.ToDecimal(row["FirstMoney"]);
                model.UnitMinutes = Convert.ToInt32(row["UnitMinutes"]);
                model.UnitMoney = Convert.ToDecimal(row["UnitMoney"]);
                model.DayMaxMoney = Convert.ToDecimal(row["DayMaxMoney"]);
                list.Add(model);
            }
            return list;
        }
    }
}
