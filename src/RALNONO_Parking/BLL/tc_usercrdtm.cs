/*
 * Maintains entry and exit history rows in tc_usercrdtm. Add inserts a row and returns its new
 * key, and Update rewrites every column of the row named by RecordID. GetModel loads one row back
 * into a model. Get_InIDByCarCodeAndTime finds the key of a row with IsOut 0 by plate and exact
 * entry time.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 进出场记录 tc_usercrdtm
    /// </summary>
    public class tc_usercrdtm
    {
        /// <summary>
        /// 增加一条记录，返回记录编号
        /// </summary>
        public int Add(Model.tc_usercrdtm model)
        {
            // The trailing select last_insert_id() runs in the same batch, so GetSingle returns
            // the key generated by this insert.
            object obj = DbHelperMySQL.GetSingle("insert into tc_usercrdtm(CarCode,Crdtm,IsOut,Serial,UserName,ChannelID,ParkingLotID,ChargeRuleID) values(@CarCode,@Crdtm,@IsOut,@Serial,@UserName,@ChannelID,@ParkingLotID,@ChargeRuleID); select last_insert_id();",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@IsOut", model.IsOut),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@UserName", model.UserName),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID));
            // Convert.ToInt32 maps a null result to 0. This is the same outcome that
            // tc_notcashpayinfo.Add gets with its explicit null check.
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        public bool Update(Model.tc_usercrdtm model)
        {
            // Every column is overwritten from the model, so any field the caller left unset is
            // written back with the model's default value. True means the update reported at least
            // one affected row.
            return DbHelperMySQL.ExecuteSql("update tc_usercrdtm set CarCode=@CarCode,Crdtm=@Crdtm,IsOut=@IsOut,Serial=@Serial,UserName=@UserName,ChannelID=@ChannelID,ParkingLotID=@ParkingLotID,ChargeRuleID=@ChargeRuleID where RecordID=@RecordID",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@IsOut", model.IsOut),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@UserName", model.UserName),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID),
                new MySqlParameter("@RecordID", model.RecordID)) > 0;
        }

        /// <summary>
        /// 按记录编号取实体
        /// </summary>
        public Model.tc_usercrdtm GetModel(int RecordID)
        {
            DataSet ds = DbHelperMySQL.Query("select RecordID,CarCode,Crdtm,IsOut,Serial,UserName,ChannelID,ParkingLotID,ChargeRuleID from tc_usercrdtm where RecordID=@RecordID", new MySqlParameter("@RecordID", RecordID));
            // An unknown RecordID yields null, so callers must check the result before using the
            // model.
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            DataRow row = ds.Tables[0].Rows[0];
            Model.tc_usercrdtm model = new Model.tc_usercrdtm();
            model.RecordID = Convert.ToInt32(row["RecordID"]);
            model.CarCode = row["CarCode"].ToString();
            model.Crdtm = Convert.ToDateTime(row["Crdtm"]);
            model.IsOut = Convert.ToInt32(row["IsOut"]);
            model.Serial = row["Serial"].ToString();
            model.UserName = row["UserName"].ToString();
            model.ChannelID = Convert.ToInt32(row["ChannelID"]);
            model.ParkingLotID = Convert.ToInt32(row["ParkingLotID"]);
            model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
            return model;
        }

        /// <summary>
        /// 按车牌号和入场时间取入场记录编号（无记录为 0）
        /// </summary>
        public int Get_InIDByCarCodeAndTime(string CarCode, DateTime InTime)
        {
            // Crdtm must equal InTime exactly and IsOut must be 0, and limit 1 reads only the
            // first match. When nothing matches the method returns 0; for example, a plate whose
            // only rows have IsOut 1 gives 0.
            object obj = DbHelperMySQL.GetSingle("select RecordID from tc_usercrdtm where CarCode=@CarCode and Crdtm=@Crdtm and IsOut=0 limit 1",
                new MySqlParameter("@CarCode", CarCode), new MySqlParameter("@Crdtm", InTime));
            return obj == null ? 0 : Convert.ToInt32(obj);
        }
    }
}
