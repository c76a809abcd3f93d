/*
 * Loads one channel's ID and CameraID from tc_channel by ChannelID, and returns null when no row
 * matches.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 通道
    /// </summary>
    public class tc_channel
    {
        /// <summary>
        /// 按通道ID获得通道，没有时返回 null
        /// </summary>
        public Model.tc_channel GetModel(int ChannelID)
        {
            string strSql = "select ChannelID,CameraID from tc_channel where ChannelID=@ChannelID";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@ChannelID", ChannelID));
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            Model.tc_channel model = new Model.tc_channel();
            model.ChannelID = Convert.ToInt32(row["ChannelID"]);
            // CameraID is converted without a null check, so a channel row with a null camera
            // throws here.
            model.CameraID = Convert.ToInt32(row["CameraID"]);
            return model;
        }
    }
}
