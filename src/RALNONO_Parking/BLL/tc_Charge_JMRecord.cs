using System;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 减免记录 tc_Charge_JMRecord
    /// </summary>
    public class tc_Charge_JMRecord
    {
        /// <summary>
        /// 是否已有使用该条码的减免记录
        /// </summary>
        /// <param name="barCode">条码</param>
        /// <param name="isLike">true：减免号中包含该条码即算；false：减免号与条码相同</param>
        public bool IsExistByBarCode(string barCode, bool isLike)
        {
            string strSql = isLike
                ? "select count(1) from tc_Charge_JMRecord where JMNumber like concat('%',@JMNumber,'%')"
                : "select count(1) from tc_Charge_JMRecord where JMNumber=@JMNumber";
            object obj = DbHelperMySQL.GetSingle(strSql, new MySqlParameter("@JMNumber", barCode));
            return Convert.ToInt32(obj) > 0;
        }
    }
}
