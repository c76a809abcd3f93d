/*
 * Queries vehicles in the lot from three sources (AreaVideoRecord, TerminalStopSignRecord and
 * CameraRecord) and from the fee system's tc_usercrdtm_in table, through one shared instance. The
 * filter-based finders start from "where 1=1" and append the conditions and parameters that
 * BuildFilterWhere adds to the list they pass in. The by-number finders return only the newest row
 * by InTime. Each table has its own DataRowTo… mapper, so the column names in each select must
 * match the names its mapper reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using MySqlConnector;
using RALNONO_Parking.DBUtility;
using RALNONO_Parking.Model;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 场内车辆记录（视频识别区域、泊车机、视频相机）及付费系统场内记录查询
    /// </summary>
    public class tc_ParkingRecord
    {
        /// <summary>
        /// Built once when the class loads. The class keeps no fields, so sharing it across callers
        /// carries no state.
        /// </summary>
        private static readonly tc_ParkingRecord instance = new tc_ParkingRecord();

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static tc_ParkingRecord Instance
        {
            get { return instance; }
        }

        #region 按条件查询

        /// <summary>
        /// 按条件查询视频识别区域车场记录
        /// </summary>
        public Collection<AreaVideoRecord> FindByFilterAreaVideoRecord(ParkingRecordFilter filter)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // "where 1=1" lets BuildFilterWhere put " and " before every condition without
            // checking whether it is the first. The parms list must exist before the call, because
            // BuildFilterWhere adds to it.
            string strSql = "select LicensePlateNumber,InTime,AreaName,ImgName,NodeId from AreaVideoRecord where 1=1" + BuildFilterWhere(filter, "LicensePlateNumber", parms);
            DataSet ds = DbHelperMySQL.Query(strSql, parms.ToArray());
            Collection<AreaVideoRecord> list = new Collection<AreaVideoRecord>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(DataRowToAreaVideoRecord(row));
            return list;
        }

        /// <summary>
        /// 按条件查询泊车机入场记录
        /// </summary>
        public Collection<TerminalStopSignRecord> FindtByFilterTerminalStopSignRecord(ParkingRecordFilter filter)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            // Uses the same filter as the area query, but the car-number condition is applied to
            // StopSignNumber.
            string strSql = "select StopSignNumber,InTime,AreaName,NodeID from TerminalStopSignRecord where 1=1" + BuildFilterWhere(filter, "StopSignNumber", parms);
            DataSet ds = DbHelperMySQL.Query(strSql, parms.ToArray());
            Collection<TerminalStopSignRecord> list = new Collection<TerminalStopSignRecord>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(DataRowToTerminalStopSignRecord(row));
            return list;
        }

        /// <summary>
        /// 按条件查询视频相机记录
        /// </summary>
        /// <param name="filter">查询条件</param>
        /// <param name="parkingNo">泊位号，空串表示不限</param>
        public Collection<CameraRecord> FindByFilterCameraRecord(ParkingRecordFilter filter, string parkingNo)
        {
            List<MySqlParameter> parms = new List<MySqlParameter>();
            string strSql = "select LicensePlateNumber,InTime,AreaName,ImgName,NodeID,ParkingNo from CameraRecord where 1=1" + BuildFilterWhere(filter, "LicensePlateNumber", parms);
            // ParkingNo is added after the shared filter, so its parameter follows the ones
            // BuildFilterWhere added. A null or empty value means any parking space.
            if (!string.IsNullOrEmpty(parkingNo))
            {
                strSql += " and ParkingNo=@ParkingNo";
                parms.Add(new MySqlParameter("@ParkingNo", parkingNo));
            }
            DataSet ds = DbHelperMySQL.Query(strSql, parms.ToArray());
            Collection<CameraRecord> list = new Collection<CameraRecord>();
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add(DataRowToCameraRecord(row));
            return list;
        }

        /// <summary>
        /// 从付费系统场内记录(tc_usercrdtm_in)查车，按入场时间倒序，orderId 从 1 起编号
        /// </summary>
        /// <param name="strWhere">查询条件（按给定内容使用）</param>
        public Collection<UserCrdtm_In> SearchCarFormFee(string strWhere)
        {
            // strWhere must be a non-empty condition, because the statement always contains
            // "where". The newest entries come first.
            string strSql = "select CarCode,Crdtm from tc_usercrdtm_in where " + strWhere + " order by Crdtm desc";
            DataSet ds = DbHelperMySQL.Query(strSql);
            Collection<UserCrdtm_In> list = new Collection<UserCrdtm_In>();
            // orderId is the row's position in the returned order. For example, the newest entry
            // gets 1 and the next gets 2. It is not a database key.
            int index = 1;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                UserCrdtm_In model = new UserCrdtm_In();
                model.CarCode = row["CarCode"].ToString();
                model.CrdTm = Convert.ToDateTime(row["Crdtm"]);
                model.orderId = index;
                list.Add(model);
                index++;
            }
            return list;
        }

        #endregion

        #region 按车牌/停车标识查询

        /// <summary>
        /// 按车牌取最近一条视频相机记录，无记录时返回 null
        /// </summary>
        public CameraRecord FindCameraRecordByCarNumber(string carNumber)
        {
            // "order by InTime desc limit 1" picks the most recent entry when a plate has several
            // rows.
            string strSql = "select LicensePlateNumber,InTime,AreaName,ImgName,NodeID,ParkingNo from CameraRecord where LicensePlateNumber=@CarNumber order by InTime desc limit 1";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@CarNumber", carNumber));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToCameraRecord(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 按车牌取最近一条视频识别区域记录，无记录时返回 null
        /// </summary>
        public AreaVideoRecord FindAreaVideoRecordByCarNumber(string carNumber)
        {
            string strSql = "select LicensePlateNumber,InTime,AreaName,ImgName,NodeId from AreaVideoRecord where LicensePlateNumber=@CarNumber order by InTime desc limit 1";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@CarNumber", carNumber));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToAreaVideoRecord(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 按停车标识号取最近一条泊车机入场记录，无记录时返回 null
        /// </summary>
        public TerminalStopSignRecord FindStopSignRecordBySignNumber(string signNumber)
        {
            // Matches the sign number exactly, unlike the LIKE match that BuildFilterWhere uses.
            string strSql = "select StopSignNumber,InTime,AreaName,NodeID from TerminalStopSignRecord where StopSignNumber=@StopSignNumber order by InTime desc limit 1";
            DataSet ds = DbHelperMySQL.Query(strSql, new MySqlParameter("@StopSignNumber", signNumber));
            if (ds.Tables[0].Rows.Count == 0)
                return null;
            return DataRowToTerminalStopSignRecord(ds.Tables[0].Rows[0]);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 由查询条件生成 and 条件（车牌按 LIKE 匹配串使用）
        /// </summary>
        private string BuildFilterWhere(ParkingRecordFilter filter, string numberColumn, List<MySqlParameter> parms)
        {
            string where = "";
            // The car number is bound unchanged to LIKE, so plain text matches only itself and the
            // caller supplies any % or _. For example, "%123" finds numbers ending in 123. The
            // parameter names are fixed, so one statement can use this helper only once.
            if (!string.IsNullOrEmpty(filter.CarNumber))
            {
                where += " and " + numberColumn + " like @CarNumber";
                parms.Add(new MySqlParameter("@CarNumber", filter.CarNumber));
            }
            // Both time bounds are inclusive, and either may be missing, which leaves that side of
            // the range open.
            if (filter.BeginInTime.HasValue)
            {
                where += " and InTime>=@BeginInTime";
                parms.Add(new MySqlParameter("@BeginInTime", filter.BeginInTime.Value));
            }
            if (filter.EndInTime.HasValue)
            {
                where += " and InTime<=@EndInTime";
                parms.Add(new MySqlParameter("@EndInTime", filter.EndInTime.Value));
            }
            return where;
        }

        private AreaVideoRecord DataRowToAreaVideoRecord(DataRow row)
        {
            AreaVideoRecord model = new AreaVideoRecord();
            model.LicensePlateNumber = row["LicensePlateNumber"].ToString();
            model.InTime = Convert.ToDateTime(row["InTime"]);
            model.AreaName = row["AreaName"].ToString();
            model.ImgName = row["ImgName"].ToString();
            // NodeId is converted without a null check, so a row with a null NodeId throws.
            model.NodeId = Convert.ToInt32(row["NodeId"]);
            return model;
        }

        private TerminalStopSignRecord DataRowToTerminalStopSignRecord(DataRow row)
        {
            TerminalStopSignRecord model = new TerminalStopSignRecord();
            model.StopSignNumber = row["StopSignNumber"].ToString();
            model.InTime = Convert.ToDateTime(row["InTime"]);
            model.AreaName = row["AreaName"].ToString();
            model.NodeID = Convert.ToInt32(row["NodeID"]);
            return model;
        }

        private CameraRecord DataRowToCameraRecord(DataRow row)
        {
            CameraRecord model = new CameraRecord();
            model.LicensePlateNumber = row["LicensePlateNumber"].ToString();
            model.InTime = Convert.ToDateTime(row["InTime"]);
            model.AreaName = row["AreaName"].ToString();
            model.ImgName = row["ImgName"].ToString();
            model.NodeID = Convert.ToInt32(row["NodeID"]);
            model.ParkingNo = row["ParkingNo"].ToString();
            // An empty ParkingNo leaves Parking null. Otherwise the attached Parking carries only
            // the number, and no other fields are loaded.
            if (!string.IsNullOrEmpty(model.ParkingNo))
            {
                model.Parking = new Parking();
                model.Parking.ParkingNo = model.ParkingNo;
            }
            return model;
        }

        #endregion
    }
}
