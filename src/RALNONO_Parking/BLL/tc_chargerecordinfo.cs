/*
 * Writes and reads charge records in tc_chargerecordinfo. Add inserts one record and returns its
 * new RecordId. The read methods all build on selectSql and DataTableToList, either with a
 * caller's where text or with parameterised lookups for one charge time or one parking stay.
 * Because selectSql, the insert list in Add and DataTableToList name the same columns, a column
 * change must be made in all three.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 收费记录 tc_chargerecordinfo
    /// </summary>
    public class tc_chargerecordinfo
    {
        /// <summary>
        /// Ends at the table name, so a where clause can be appended directly.
        /// </summary>
        private const string selectSql = "select RecordId,CarCode,Serial,InTime,ChargeDate,CardType,ChargeType,ChargeSource,ReceivableAmount,RealChargeAmount,ReductionAmount,ReductionName,ChangeAmount,NotChangeAmount,OperatorID,ChannelID,ParkingLotID,ChargeRuleID,StopTime,PayNo,DeviceId,PayRecordId,InvoiceStatus,InvoiceType,LastOutTime from tc_chargerecordinfo";

        /// <summary>
        /// 增加一条记录，返回记录编号
        /// </summary>
        public int Add(Model.tc_chargerecordinfo model)
        {
            // The insert and "select last_insert_id()" are sent as one command. last_insert_id()
            // gives the auto-increment id assigned by this connection's insert, and that value is
            // what Add returns.
            object obj = DbHelperMySQL.GetSingle("insert into tc_chargerecordinfo(CarCode,Serial,InTime,ChargeDate,CardType,ChargeType,ChargeSource,ReceivableAmount,RealChargeAmount,ReductionAmount,ReductionName,ChangeAmount,NotChangeAmount,OperatorID,ChannelID,ParkingLotID,ChargeRuleID,StopTime,PayNo,DeviceId,PayRecordId,InvoiceStatus,InvoiceType,LastOutTime)"
                + " values(@CarCode,@Serial,@InTime,@ChargeDate,@CardType,@ChargeType,@ChargeSource,@ReceivableAmount,@RealChargeAmount,@ReductionAmount,@ReductionName,@ChangeAmount,@NotChangeAmount,@OperatorID,@ChannelID,@ParkingLotID,@ChargeRuleID,@StopTime,@PayNo,@DeviceId,@PayRecordId,@InvoiceStatus,@InvoiceType,@LastOutTime); select last_insert_id();",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@InTime", model.InTime),
                new MySqlParameter("@ChargeDate", model.ChargeDate),
                new MySqlParameter("@CardType", model.CardType),
                new MySqlParameter("@ChargeType", model.ChargeType),
                new MySqlParameter("@ChargeSource", model.ChargeSource),
                new MySqlParameter("@ReceivableAmount", model.ReceivableAmount),
                new MySqlParameter("@RealChargeAmount", model.RealChargeAmount),
                new MySqlParameter("@ReductionAmount", model.ReductionAmount),
                new MySqlParameter("@ReductionName", model.ReductionName),
                new MySqlParameter("@ChangeAmount", model.ChangeAmount),
                new MySqlParameter("@NotChangeAmount", model.NotChangeAmount),
                new MySqlParameter("@OperatorID", model.OperatorID),
                new MySqlParameter("@ChannelID", model.ChannelID),
                new MySqlParameter("@ParkingLotID", model.ParkingLotID),
                new MySqlParameter("@ChargeRuleID", model.ChargeRuleID),
                new MySqlParameter("@StopTime", model.StopTime),
                new MySqlParameter("@PayNo", model.PayNo),
                new MySqlParameter("@DeviceId", model.DeviceId),
                new MySqlParameter("@PayRecordId", model.PayRecordId),
                new MySqlParameter("@InvoiceStatus", model.InvoiceStatus),
                new MySqlParameter("@InvoiceType", model.InvoiceType),
                new MySqlParameter("@LastOutTime", model.LastOutTime));
            // Convert.ToInt32 narrows the id, so an id above Int32.MaxValue throws
            // OverflowException.
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            // A blank strWhere returns every record. Otherwise strWhere is appended as written,
            // and a null throws on Trim.
            return DbHelperMySQL.Query(selectSql + (strWhere.Trim() != "" ? " where " + strWhere : ""));
        }

        /// <summary>
        /// 获得实体列表
        /// </summary>
        public List<Model.tc_chargerecordinfo> GetModelList(string strWhere)
        {
            return DataTableToList(GetList(strWhere).Tables[0]);
        }

        /// <summary>
        /// 同一收费时间的收费记录（按卡号/小票号或车牌号）
        /// </summary>
        public List<Model.tc_chargerecordinfo> GetModelListByChargeDate(string Serial, string CarCode, DateTime ChargeDate)
        {
            // Matches rows with exactly this ChargeDate whose CarCode is equal, or whose Serial is
            // equal when a serial is given. A null Serial becomes '', which the @Serial<>'' test
            // turns off, so rows with an empty Serial are not matched through it. For example,
            // Serial null and CarCode "A1" returns only A1's rows at that time.
            DataSet ds = DbHelperMySQL.Query(selectSql + " where ChargeDate=@ChargeDate and (CarCode=@CarCode or (@Serial<>'' and Serial=@Serial))",
                new MySqlParameter("@ChargeDate", ChargeDate), new MySqlParameter("@CarCode", CarCode), new MySqlParameter("@Serial", Serial ?? ""));
            return DataTableToList(ds.Tables[0]);
        }

        /// <summary>
        /// 一次停车（车牌号+入场时间）的全部收费记录，按收费时间排序
        /// </summary>
        public List<Model.tc_chargerecordinfo> GetModelListByInTime(string CarCode, DateTime InTime)
        {
            // A stay is identified by plate plus exact InTime. "order by ChargeDate" lists that
            // stay's charges oldest first.
            DataSet ds = DbHelperMySQL.Query(selectSql + " where CarCode=@CarCode and InTime=@InTime order by ChargeDate",
                new MySqlParameter("@CarCode", CarCode), new MySqlParameter("@InTime", InTime));
            return DataTableToList(ds.Tables[0]);
        }

        private List<Model.tc_chargerecordinfo> DataTableToList(DataTable dt)
        {
            List<Model.tc_chargerecordinfo> list = new List<Model.tc_chargerecordinfo>();
            foreach (DataRow row in dt.Rows)
            {
                Model.tc_chargerecordinfo model = new Model.tc_chargerecordinfo();
                // Every numeric and date column except LastOutTime is converted without a null
                // check, so a null in any of them throws. String columns become "" when null, and
                // LastOutTime keeps the model default.
                model.RecordId = Convert.ToInt32(row["RecordId"]);
                model.CarCode = row["CarCode"].ToString();
                model.Serial = row["Serial"].ToString();
                model.InTime = Convert.ToDateTime(row["InTime"]);
                model.ChargeDate = Convert.ToDateTime(row["ChargeDate"]);
                model.CardType = Convert.ToInt32(row["CardType"]);
                model.ChargeType = Convert.ToInt32(row["ChargeType"]);
                model.ChargeSource = row["ChargeSource"].ToString();
                model.ReceivableAmount = Convert.ToDecimal(row["ReceivableAmount"]);
                model.RealChargeAmount = Convert.ToDecimal(row["RealChargeAmount"]);
                model.ReductionAmount = Convert.ToDecimal(row["ReductionAmount"]);
                model.ReductionName = row["ReductionName"].ToString();
                model.ChangeAmount = Convert.ToDecimal(row["ChangeAmount"]);
                model.NotChangeAmount = Convert.ToDecimal(row["NotChangeAmount"]);
                model.OperatorID = Convert.ToInt32(row["OperatorID"]);
                model.ChannelID = Convert.ToInt32(row["ChannelID"]);
                model.ParkingLotID = Convert.ToInt32(row["ParkingLotID"]);
                model.ChargeRuleID = Convert.ToInt32(row["ChargeRuleID"]);
                model.StopTime = row["StopTime"].ToString();
                model.PayNo = row["PayNo"].ToString();
                model.DeviceId = Convert.ToInt32(row["DeviceId"]);
                model.PayRecordId = Convert.ToInt32(row["PayRecordId"]);
                model.InvoiceStatus = Convert.ToInt32(row["InvoiceStatus"]);
                model.InvoiceType = Convert.ToInt32(row["InvoiceType"]);
                if (row["LastOutTime"] != DBNull.Value)
                    model.LastOutTime = Convert.ToDateTime(row["LastOutTime"]);
                list.Add(model);
            }
            return list;
        }
    }
}
