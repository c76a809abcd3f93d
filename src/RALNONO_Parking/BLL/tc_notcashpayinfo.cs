/*
 * Inserts a non-cash payment record and returns the key that MySQL assigned to the new row.
 */
using System;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 非现金缴费记录 tc_notcashpayinfo
    /// </summary>
    public class tc_notcashpayinfo
    {
        /// <summary>
        /// 增加一条记录，返回记录编号
        /// </summary>
        public int Add(Model.tc_notcashpayinfo model)
        {
            // The insert and select last_insert_id() run as one batch on one connection. This
            // means the id read back belongs to this insert and not to a row added by another
            // session.
            object obj = DbHelperMySQL.GetSingle("insert into tc_notcashpayinfo(CarCode,InTime,TradeNo,PayAmount,ChargeSource,InID,OperatorID,PayTime,Remark,IsSuccess)"
                + " values(@CarCode,@InTime,@TradeNo,@PayAmount,@ChargeSource,@InID,@OperatorID,@PayTime,@Remark,@IsSuccess); select last_insert_id();",
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@InTime", model.InTime),
                new MySqlParameter("@TradeNo", model.TradeNo),
                new MySqlParameter("@PayAmount", model.PayAmount),
                new MySqlParameter("@ChargeSource", model.ChargeSource),
                new MySqlParameter("@InID", model.InID),
                new MySqlParameter("@OperatorID", model.OperatorID),
                new MySqlParameter("@PayTime", model.PayTime),
                new MySqlParameter("@Remark", model.Remark),
                new MySqlParameter("@IsSuccess", model.IsSuccess));
            // When the batch returns no scalar the method yields 0, so a result of 0 signals that
            // no id came back.
            return obj == null ? 0 : Convert.ToInt32(obj);
        }
    }
}
