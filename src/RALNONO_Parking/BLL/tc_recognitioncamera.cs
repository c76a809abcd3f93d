/*
 * Reads recognition cameras as pairs of id and brand type, optionally filtered by a where clause.
 * There is no order by, so the rows come back in whatever order MySQL returns them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 识别器（相机）
    /// </summary>
    public class tc_recognitioncamera
    {
        /// <summary>
        /// 按条件获得识别器列表
        /// </summary>
        public List<Model.tc_recognitioncamera> GetModelList(string strWhere)
        {
            string strSql = "select CameraID,CameraBrandType from tc_recognitioncamera";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            List<Model.tc_recognitioncamera> modelList = new List<Model.tc_recognitioncamera>();
            foreach (DataRow row in DbHelperMySQL.Query(strSql).Tables[0].Rows)
            {
                Model.tc_recognitioncamera model = new Model.tc_recognitioncamera();
                model.CameraID = Convert.ToInt32(row["CameraID"]);
                // Both columns are converted to int, so a NULL in either throws. An empty result
                // gives an empty list, not null.
                model.CameraBrandType = Convert.ToInt32(row["CameraBrandType"]);
                modelList.Add(model);
            }
            return modelList;
        }
    }
}
