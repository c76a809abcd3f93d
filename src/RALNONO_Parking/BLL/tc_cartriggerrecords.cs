/*
 * Reads the newest vehicle trigger record for one channel from tc_cartriggerrecords and maps it
 * into Model.tc_cartriggerrecords. It sorts by TriggerDate descending and keeps only the first
 * row.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 车辆触发记录
    /// </summary>
    public class tc_cartriggerrecords
    {
        /// <summary>
        /// 获得通道最近一条触发记录，没有时返回 null
        /// </summary>
        public Model.tc_cartriggerrecords GetModelByChannelID(int ChannelID)
        {
            string strSql = "select ChannelID,CarCode,CarImage,TriggerDate from tc_cartriggerrecords"
                + " where ChannelID=@ChannelID order by TriggerDate desc limit 1";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@ChannelID", ChannelID));
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.tc_cartriggerrecords model = new Model.tc_cartriggerrecords();
            model.ChannelID = Convert.ToInt32(row["ChannelID"]);
            model.CarCode = row["CarCode"].ToString();
            model.CarImage = row["CarImage"].ToString();
            // A null TriggerDate gives empty text, so the model keeps its default date instead of
            // failing in ToDateTime.
            if (row["TriggerDate"].ToString() != "")
            {
                model.TriggerDate = Convert.ToDateTime(row["TriggerDate"]);
            }
            return model;
        }
    }
}
