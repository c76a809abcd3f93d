/*
 * Queues entry and exit images that still need uploading. Add stores the direction flag, the
 * owning in/out record id and the image file name. GetModelList reads back a batch in the caller's
 * order, and Delete drops a row by its RecordID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 未上传的进出图片
    /// </summary>
    public class tc_notuploadimagerecords
    {
        /// <summary>
        /// 增加一条未上传图片记录
        /// </summary>
        public void Add(int InOut, int InOutRecordID, string ImgName)
        {
            // InOut is wrapped in backticks because INOUT is a reserved word in MySQL and would
            // otherwise not parse as a column name.
            string strSql = "insert into tc_notuploadimagerecords(`InOut`,InOutRecordID,ImgName) values (@InOut,@InOutRecordID,@ImgName)";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@InOut", InOut),
                new MySqlParameter("@InOutRecordID", InOutRecordID),
                new MySqlParameter("@ImgName", ImgName));
        }

        /// <summary>
        /// 获得前几行数据（Top 为 0 时不限）
        /// </summary>
        public List<Model.tc_notuploadimagerecords> GetModelList(int Top, string strWhere, string filedOrder)
        {
            string strSql = "select RecordID,`InOut`,InOutRecordID,ImgName from tc_notuploadimagerecords";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            // filedOrder is appended on every call, so callers must pass a column expression such
            // as RecordID. A Top above 0 adds a limit: Top 50 returns at most 50 rows, while 0 or
            // less returns all rows.
            strSql += " order by " + filedOrder;
            if (Top > 0)
            {
                strSql += " limit @Top";
            }
            List<Model.tc_notuploadimagerecords> modelList = new List<Model.tc_notuploadimagerecords>();
            foreach (DataRow row in DbHelperMySQL.Query(strSql, new MySqlParameter("@Top", Top)).Tables[0].Rows)
            {
                Model.tc_notuploadimagerecords model = new Model.tc_notuploadimagerecords();
                model.RecordID = Convert.ToInt32(row["RecordID"]);
                model.InOut = Convert.ToInt32(row["InOut"]);
                // A NULL InOutRecordID reads as an empty string, so the field is skipped and keeps
                // its default instead of making Convert throw.
                if (row["InOutRecordID"].ToString() != "")
                {
                    model.InOutRecordID = Convert.ToInt32(row["InOutRecordID"]);
                }
                model.ImgName = row["ImgName"].ToString();
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public void Delete(int RecordID)
        {
            string strSql = "delete from tc_notuploadimagerecords where RecordID=@RecordID";
            DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RecordID", RecordID));
        }
    }
}
