/*
 * Looks up one AreaNode row by RecordId, joined with its Area, and maps it to Model.AreaNode. It
 * does this through one shared instance of a class that holds no state.
 */
using System;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 车行区节点
    /// </summary>
    public class tc_AreaNode
    {
        /// <summary>
        /// Created once when the class initializes. There are no instance fields, so sharing it
        /// carries no state between callers.
        /// </summary>
        private static readonly tc_AreaNode instance = new tc_AreaNode();

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static tc_AreaNode Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 按节点ID取节点及其车行区，无记录时返回 null
        /// </summary>
        public RALNONO_Parking.Model.AreaNode FindByRecordId(int recordId)
        {
            // The left join keeps the node even when its AreaID matches no Area row. In that case
            // the a.* columns come back null.
            string strSql = "select n.PositionX,n.PositionY,a.AreaID,a.AreaName,a.ModelName from AreaNode n left join Area a on a.AreaID=n.AreaID where n.RecordId=@RecordId";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@RecordId", recordId));
            if (ds.Tables[0].Rows.Count == 0)
                return null;

            DataRow row = ds.Tables[0].Rows[0];
            RALNONO_Parking.Model.AreaNode model = new RALNONO_Parking.Model.AreaNode();
            model.PositionX = Convert.ToDouble(row["PositionX"]);
            model.PositionY = Convert.ToDouble(row["PositionY"]);
            // A null AreaID means no matching area, so model.Area stays unset. AreaID itself is
            // only tested and is not copied into the model.
            if (row["AreaID"] != DBNull.Value)
            {
                model.Area = new RALNONO_Parking.Model.Area();
                model.Area.AreaName = row["AreaName"].ToString();
                model.Area.ModelName = row["ModelName"].ToString();
            }
            return model;
        }
    }
}
