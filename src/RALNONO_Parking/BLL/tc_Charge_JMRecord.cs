/*
 * Checks tc_Charge_JMRecord for reduction records that already use a bar code, and inserts new
 * reduction records. IsExistByBarCode offers either an exact or a substring match on JMNumber. Add
 * binds every field of the model as a named parameter.
 */
using System;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 减免记录 tc_Charge_JMRecord
    /// </summary>
    public class tc_Charge_JMRecord
    {
        /// <summary>
        /// 是否已有使用该条码的减免记录
        /// </summary>
        /// <param name="barCode">条码</param>
        /// <param name="isLike">true：减免号中包含该条码即算；false：减免号与条码相同</param>
        public bool IsExistByBarCode(string barCode, bool isLike)
        {
            // With isLike, the pattern is built in SQL by wrapping the parameter in %. For
            // example, barCode "123" matches JMNumber "A123B". Any % or _ inside barCode still act
            // as wildcards.
            string strSql = isLike
                ? "select count(1) from tc_Charge_JMRecord where JMNumber like concat('%',@JMNumber,'%')"
                : "select count(1) from tc_Charge_JMRecord where JMNumber=@JMNumber";
            object obj = DbHelperMySQL.GetSingle(strSql, new MySqlParameter("@JMNumber", barCode));
            // count(1) yields a single number. Anything above zero means the code already appears
            // in a record.
            return Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 增加一条减免记录
        /// </summary>
        public void Add(RALNONO_Parking.Model.tc_Charge_JMRecord model)
        {
            // The column list, value list and parameters follow the same order, so a new column
            // needs an entry in all three. No generated id is read back.
            DbHelperMySQL.ExecuteSql("insert into tc_Charge_JMRecord(ChargeRecordID,CarCode,Serial,InTime,JMTypeID,JMKind,JMTypeName,JMNumber,JMTime,JMMoney,ChargeMoney,DiscountRoleID,DeptID,DiscountDataSource,OperatorID,OperatorDate,DeviceId)"
                + " values(@ChargeRecordID,@CarCode,@Serial,@InTime,@JMTypeID,@JMKind,@JMTypeName,@JMNumber,@JMTime,@JMMoney,@ChargeMoney,@DiscountRoleID,@DeptID,@DiscountDataSource,@OperatorID,@OperatorDate,@DeviceId)",
                new MySqlParameter("@ChargeRecordID", model.ChargeRecordID),
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@InTime", model.InTime),
                new MySqlParameter("@JMTypeID", model.JMTypeID),
                new MySqlParameter("@JMKind", model.JMKind),
                new MySqlParameter("@JMTypeName", model.JMTypeName),
                new MySqlParameter("@JMNumber", model.JMNumber),
                new MySqlParameter("@JMTime", model.JMTime),
                new MySqlParameter("@JMMoney", model.JMMoney),
                new MySqlParameter("@ChargeMoney", model.ChargeMoney),
                new MySqlParameter("@DiscountRoleID", model.DiscountRoleID),
                new MySqlParameter("@DeptID", model.DeptID),
                new MySqlParameter("@DiscountDataSource", model.DiscountDataSource),
                new MySqlParameter("@OperatorID", model.OperatorID),
                new MySqlParameter("@OperatorDate", model.OperatorDate),
                new MySqlParameter("@DeviceId", model.DeviceId));
        }
    }
}
