/*
 * Holds plate corrections that have not reached the mobile platform. GetModelList reads the
 * pending rows into models and Delete removes one by RecordID. A row that has been listed and then
 * deleted no longer appears in the next listing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 未上传手机平台的纠正车牌记录
    /// </summary>
    public class tc_notuploadcorrectcarcode
    {
        /// <summary>
        /// 按条件获得数据列表
        /// </summary>
        public List<Model.tc_notuploadcorrectcarcode> GetModelList(string strWhere)
        {
            string strSql = "select RecordID,ParkingID,InOutRecordID,InTime,licensePlateNumber from tc_notuploadcorrectcarcode";
            // A null strWhere throws when Trim is called on it. An empty or blank one selects
            // every row.
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            List<Model.tc_notuploadcorrectcarcode> modelList = new List<Model.tc_notuploadcorrectcarcode>();
            // Each row becomes one model. A NULL in RecordID, InOutRecordID or InTime makes
            // Convert throw, while NULL text columns become empty strings through ToString.
            foreach (DataRow row in DbHelperMySQL.Query(strSql).Tables[0].Rows)
            {
                Model.tc_notuploadcorrectcarcode model = new Model.tc_notuploadcorrectcarcode();
                model.RecordID = Convert.ToInt32(row["RecordID"]);
                model.ParkingID = row["ParkingID"].ToString();
                model.InOutRecordID = Convert.ToInt32(row["InOutRecordID"]);
                model.InTime = Convert.ToDateTime(row["InTime"]);
                model.licensePlateNumber = row["licensePlateNumber"].ToString();
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public void Delete(int RecordID)
        {
            string strSql = "delete from tc_notuploadcorrectcarcode where RecordID=@RecordID";
            DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RecordID", RecordID));
        }
    }
}
