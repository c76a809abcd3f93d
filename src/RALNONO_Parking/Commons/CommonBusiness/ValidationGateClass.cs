/*
 * Reads long-term user validity and on-site records from MySQL through DbHelperMySQL. Each method
 * issues one parameterised query keyed by plate or user name, and the methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 长期用户有效期校验
    /// </summary>
    public class ValidationGateClass
    {
        /// <summary>
        /// 长期用户剩余天数（有效期止日期减今天；无该车牌的用户时为 0）
        /// </summary>
        public static int GetLongUserInfor(string carCode)
        {
            object obj = DbHelperMySQL.GetSingle("select EndDate from tc_userinfo where CarCode=@CarCode limit 1", new MySqlParameter("@CarCode", carCode));
            // GetSingle returns null both for no matching row and for a NULL EndDate. Both
            // therefore give 0, the same as a user whose end date is today.
            if (obj == null)
                return 0;
            // The time of day is dropped on both sides, so an end date ten days ahead gives 10 and
            // an expired one gives a negative count.
            return (Convert.ToDateTime(obj).Date - DateTime.Today).Days;
        }

        /// <summary>
        /// 长期用户当前是否在有效期内
        /// </summary>
        public bool EachIssue_IsValidity(string carCode)
        {
            // Both bounds are inclusive and are compared with the current time, including the time
            // of day. count(1) never returns NULL, so the conversion always gets a number.
            object obj = DbHelperMySQL.GetSingle("select count(1) from tc_userinfo where CarCode=@CarCode and BeginDate<=@Now and EndDate>=@Now",
                new MySqlParameter("@CarCode", carCode), new MySqlParameter("@Now", DateTime.Now));
            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 该长期用户（同一用户名）在场内的记录
        /// </summary>
        public List<RALNONO_Parking.Model.tc_usercrdtm_in> GetLongUserCrdtm_in_List(RALNONO_Parking.Model.tc_userinfo userInfo)
        {
            DataSet ds = DbHelperMySQL.Query("select CarCode,Crdtm,ChargeRuleID from tc_usercrdtm_in where UserName=@UserName",
                new MySqlParameter("@UserName", userInfo.UserName));
            List<RALNONO_Parking.Model.tc_usercrdtm_in> list = new List<RALNONO_Parking.Model.tc_usercrdtm_in>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                RALNONO_Parking.Model.tc_usercrdtm_in model = new RALNONO_Parking.Model.tc_usercrdtm_in();
                model.CarCode = row["CarCode"].ToString();
                model.Crdtm = Convert.ToDateTime(row["Crdtm"]);
                model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
                list.Add(model);
            }
            return list;
        }
    }
}
