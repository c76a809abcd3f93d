/*
 * Stores one flash-card charge per call. Add maps the model's ten charge fields, from plate and
 * entry time through batch code, charge date and amount, onto named parameters for a single
 * insert.
 */
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 闪付卡收费记录
    /// </summary>
    public class tc_flashcardchargeinfo
    {
        /// <summary>
        /// 增加一条闪付卡收费记录
        /// </summary>
        public bool Add(Model.tc_flashcardchargeinfo model)
        {
            string strSql = "insert into tc_flashcardchargeinfo(CarCode,InTm,ShopCode,StationNo,PayCode,BankCode,PayType,BatchCode,ChargeDate,ChargeMount)"
                + " values (@CarCode,@InTm,@ShopCode,@StationNo,@PayCode,@BankCode,@PayType,@BatchCode,@ChargeDate,@ChargeMount)";
            // The result is true only when the database reports at least one affected row. Values
            // are passed as the model holds them, so no field is checked or converted here.
            return DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@InTm", model.InTm),
                new MySqlParameter("@ShopCode", model.ShopCode),
                new MySqlParameter("@StationNo", model.StationNo),
                new MySqlParameter("@PayCode", model.PayCode),
                new MySqlParameter("@BankCode", model.BankCode),
                new MySqlParameter("@PayType", model.PayType),
                new MySqlParameter("@BatchCode", model.BatchCode),
                new MySqlParameter("@ChargeDate", model.ChargeDate),
                new MySqlParameter("@ChargeMount", model.ChargeMount)) > 0;
        }
    }
}
