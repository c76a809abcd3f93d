/*
 * Inserts one door-opening record from a self-service charge machine into
 * tc_chargemachineopendoorrecords, binding each model field to a named parameter.
 */
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 自助收费机开门记录
    /// </summary>
    public class tc_chargemachineopendoorrecords
    {
        /// <summary>
        /// 增加一条开门记录
        /// </summary>
        public void Add(Model.tc_chargemachineopendoorrecords model)
        {
            // Nothing is read back after the insert. The order of the columns and the values must
            // match so that each field lands in its column.
            string strSql = "insert into tc_chargemachineopendoorrecords(OPenType,Description,Serial,OpenDate,StationNo)"
                + " values (@OPenType,@Description,@Serial,@OpenDate,@StationNo)";
            DbHelperMySQL.ExecuteSql(strSql,
                new MySqlParameter("@OPenType", model.OPenType),
                new MySqlParameter("@Description", model.Description),
                new MySqlParameter("@Serial", model.Serial),
                new MySqlParameter("@OpenDate", model.OpenDate),
                new MySqlParameter("@StationNo", model.StationNo));
        }
    }
}
