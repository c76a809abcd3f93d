/*
 * Serves a queue of stored HTTP requests. GetList returns up to Top rows with the URL, headers,
 * content type, body and add date. Delete removes one row by its long RecordID and reports whether
 * a row was removed.
 */
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 待上传的 HTTP 请求
    /// </summary>
    public class tc_upload_httprequest
    {
        /// <summary>
        /// 获得前几行数据（Top 为 0 时不限）
        /// </summary>
        public DataSet GetList(int Top, string strWhere, string filedOrder)
        {
            string strSql = "select RecordID,Url,Headers,ContentType,Data,AddDate from tc_upload_httprequest";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            strSql += " order by " + filedOrder;
            if (Top > 0)
            {
                strSql += " limit @Top";
            }
            return DbHelperMySQL.Query(strSql, new MySqlParameter("@Top", Top));
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(long RecordID)
        {
            string strSql = "delete from tc_upload_httprequest where RecordID=@RecordID";
            // Deleting an id that is already gone affects 0 rows, so a second Delete of the same
            // RecordID returns false.
            return DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RecordID", RecordID)) > 0;
        }
    }
}
