/*
 * Checks an operator's login by counting pb_operator rows that match both number and password,
 * passed as MySQL parameters.
 */
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 操作员
    /// </summary>
    public class pb_operator
    {
        /// <summary>
        /// 操作员登录：操作员编号与密码相符时返回 true
        /// </summary>
        public bool UserLogin(int OperatorID, string Password)
        {
            string strSql = "select count(1) from pb_operator where OperatorID=@OperatorID and Password=@Password";
            object obj = DbHelperMySQL.GetSingle(strSql,
                new MySqlParameter("@OperatorID", OperatorID),
                new MySqlParameter("@Password", Password));
            // A null result or a count of zero means the login fails.
            return obj != null && System.Convert.ToInt32(obj) > 0;
        }
    }
}
