/*
 * Tracks which discount code values are held by which key in tc_discountlock. DeleteByAddTime
 * drops entries older than a given age, and IsOtherCodeKeyUseCodeValue checks whether a different
 * key holds a value. Add records a new hold stamped with the current local time.
 */
using System;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 优惠码锁定 tc_discountlock（防止多窗口同时使用同一优惠码）
    /// </summary>
    public class tc_discountlock
    {
        /// <summary>
        /// 删除加入时间已超过指定秒数的记录
        /// </summary>
        public void DeleteByAddTime(int seconds)
        {
            // The cutoff is now minus the given seconds. For example, seconds 300 removes rows
            // added more than five minutes ago, and rows exactly at the cutoff stay.
            DbHelperMySQL.ExecuteSql("delete from tc_discountlock where AddTime<@AddTime", new MySqlParameter("@AddTime", DateTime.Now.AddSeconds(-seconds)));
        }

        /// <summary>
        /// 该优惠码是否已被其他键位使用
        /// </summary>
        public bool IsOtherCodeKeyUseCodeValue(string codeKey, string codeValue)
        {
            // Rows held by the same codeKey are excluded, so a key that re-checks its own value
            // gets false.
            object obj = DbHelperMySQL.GetSingle("select count(1) from tc_discountlock where CodeValue=@CodeValue and CodeKey<>@CodeKey",
                new MySqlParameter("@CodeValue", codeValue), new MySqlParameter("@CodeKey", codeKey));
            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 增加一条锁定记录
        /// </summary>
        public void Add(string codeKey, string codeValue)
        {
            DbHelperMySQL.ExecuteSql("insert into tc_discountlock(CodeKey,CodeValue,AddTime) values(@CodeKey,@CodeValue,@AddTime)",
                new MySqlParameter("@CodeKey", codeKey), new MySqlParameter("@CodeValue", codeValue), new MySqlParameter("@AddTime", DateTime.Now));
        }
    }
}
