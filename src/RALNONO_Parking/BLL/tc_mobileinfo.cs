/*
 * Reads the handheld prompt texts for the main and charge screens and returns the raw DataSet, so
 * callers pick the columns themselves.
 */
using System.Data;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 手持机提示信息
    /// </summary>
    public class tc_mobileinfo
    {
        /// <summary>
        /// 按条件获得提示信息（MainInfo 主界面，ChargeInfo 收费界面）
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            string strSql = "select MainInfo,ChargeInfo from tc_mobileinfo";
            // strWhere must not be null, since Trim is called on it. A blank string counts as no
            // filter.
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            return DbHelperMySQL.Query(strSql);
        }
    }
}
