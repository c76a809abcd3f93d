/*
 * Buffers vehicle entries and exits that have not yet reached the mobile platform. Add records the
 * parking id, in/out record id, time, plate, image name and direction. GetModelList reads rows
 * back with an optional filter, a required order and an optional row cap, and Delete removes one
 * row by RecordID. Rows stay in the table until deleted, so every listing returns them again until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 未上传手机平台的进出记录
    /// </summary>
    public class tc_notuploadinoutrecords
    {
        /// <summary>
        /// 增加一条未上传记录（InOut：0进场，1出场）
        /// </summary>
        public void Add(string ParkingID, int InOutRecordID, DateTime InOutTime, string licensePlateNumber, string ImgName, int InOut)
        {
            string strSql = "insert into tc_notuploadinoutrecords(ParkingID,InOutRecordID,InOutTime,licensePlateNumber,ImgName,`InOut`)"
                + " values (@ParkingID,@InOutRecordID,@InOutTime,@licensePlateNumber,@ImgName,@InOut)";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@ParkingID", ParkingID),
                new MySqlParameter("@InOutRecordID", InOutRecordID),
                new MySqlParameter("@InOutTime", InOutTime),
                new MySqlParameter("@licensePlateNumber", licensePlateNumber),
                new MySqlParameter("@ImgName", ImgName),
                new MySqlParameter("@InOut", InOut));
        }

        /// <summary>
        /// 获得前几行数据（Top 为 0 时不限）
        /// </summary>
        public List<Model.tc_notuploadinoutrecords> GetModelList(int Top, string strWhere, string filedOrder)
        {
            string strSql = "select RecordID,ParkingID,InOutRecordID,InOutTime,licensePlateNumber,ImgName,`InOut` from tc_notuploadinoutrecords";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            // The clauses are built in the order where, order by, limit, which is the order MySQL
            // requires. For example, Top 10 yields "order by" plus filedOrder followed by "limit
            // @Top", with @Top bound to 10.
            strSql += " order by " + filedOrder;
            if (Top > 0)
            {
                strSql += " limit @Top";
            }
            List<Model.tc_notuploadinoutrecords> modelList = new List<Model.tc_notuploadinoutrecords>();
            // The @Top parameter is always sent, even when Top is 0 and the SQL text has no
            // placeholder for it.
            foreach (DataRow row in DbHelperMySQL.Query(strSql, new MySqlParameter("@Top", Top)).Tables[0].Rows)
            {
                Model.tc_notuploadinoutrecords model = new Model.tc_notuploadinoutrecords();
                model.RecordID = Convert.ToInt32(row["RecordID"]);
                model.ParkingID = row["ParkingID"].ToString();
                // Unlike the image queue, InOutRecordID is converted here without a NULL check.
                // Every integer and date column in this table must therefore hold a value.
                model.InOutRecordID = Convert.ToInt32(row["InOutRecordID"]);
                model.InOutTime = Convert.ToDateTime(row["InOutTime"]);
                model.licensePlateNumber = row["licensePlateNumber"].ToString();
                model.ImgName = row["ImgName"].ToString();
                model.InOut = Convert.ToInt32(row["InOut"]);
                modelList.Add(model);
            }
            return modelList;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public void Delete(int RecordID)
        {
            string strSql = "delete from tc_notuploadinoutrecords where RecordID=@RecordID";
            DbHelperMySQL.ExecuteSql(strSql, new MySqlParameter("@RecordID", RecordID));
        }
    }
}
