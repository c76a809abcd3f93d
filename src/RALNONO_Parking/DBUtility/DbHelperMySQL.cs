/*
 * Runs parameterised MySQL statements, each call on its own connection built from the configured
 * string and disposed on return. Query fills a DataSet, ExecuteSql returns the affected row count
 * and GetSingle returns one value.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace RALNONO_Parking.DBUtility
{
    /// <summary>
    /// MySQL 数据访问基础类
    /// </summary>
    public static class DbHelperMySQL
    {
        /// <summary>
        /// 数据库连接字符串，取自 App.config 的 AppSettings["ConnectionString"]
        /// </summary>
        public static string connectionString = ConfigurationManager.AppSettings["ConnectionString"];

        /// <summary>
        /// 执行查询语句，返回 DataSet
        /// </summary>
        public static DataSet Query(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
            {
                // With no parameters, params gives an empty array, so AddRange adds nothing.
                cmd.Parameters.AddRange(cmdParms);
                DataSet ds = new DataSet();
                // The connection is not opened here; Fill opens and closes it itself. The table is
                // named "ds", and callers read it as Tables[0].
                new MySqlDataAdapter(cmd).Fill(ds, "ds");
                return ds;
            }
        }

        /// <summary>
        /// 执行 SQL 语句，返回影响的记录数
        /// </summary>
        public static int ExecuteSql(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
            {
                cmd.Parameters.AddRange(cmdParms);
                connection.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列（无结果时为 null）
        /// </summary>
        public static object GetSingle(string SQLString, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connection))
            {
                cmd.Parameters.AddRange(cmdParms);
                connection.Open();
                object obj = cmd.ExecuteScalar();
                // DBNull becomes null, so callers see null both for no row and for a NULL value.
                return (obj == null || obj == DBNull.Value) ? null : obj;
            }
        }
    }
}
