/*
 * Records electronic invoice requests. Add copies six fields of the invoice model into named
 * parameters and inserts one row into tc_electronicinvoice.
 */
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 电子发票
    /// </summary>
    public class tc_electronicinvoice
    {
        /// <summary>
        /// 增加一条开票记录
        /// </summary>
        public bool Add(Model.tc_electronicinvoice model)
        {
            string strSql = "insert into tc_electronicinvoice(BusinessId,CarCode,Crdtm,InvoiceStatus,InvoiceType,IsUpLoad)"
                + " values (@BusinessId,@CarCode,@Crdtm,@InvoiceStatus,@InvoiceType,@IsUpLoad)";
            // ExecuteSql returns the number of affected rows, so a stored single-row insert gives
            // 1 and true, and nothing inserted gives false.
            return DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@BusinessId", model.BusinessId),
                new MySqlParameter("@CarCode", model.CarCode),
                new MySqlParameter("@Crdtm", model.Crdtm),
                new MySqlParameter("@InvoiceStatus", model.InvoiceStatus),
                new MySqlParameter("@InvoiceType", model.InvoiceType),
                new MySqlParameter("@IsUpLoad", model.IsUpLoad)) > 0;
        }
    }
}
