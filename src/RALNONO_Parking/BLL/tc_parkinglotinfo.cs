/*
 * Lists parking lots, returning each lot's RecordId together with its ParentId. An empty or blank
 * filter returns every lot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.BLL
{
    /// <summary>
    /// 停车场
    /// </summary>
    public class tc_parkinglotinfo
    {
        /// <summary>
        /// 按条件获得停车场列表
        /// </summary>
        public List<Model.tc_parkinglotinfo> GetModelList(string strWhere)
        {
            string strSql = "select RecordId,ParentId from tc_parkinglotinfo";
            if (strWhere.Trim() != "")
            {
                strSql += " where " + strWhere;
            }
            List<Model.tc_parkinglotinfo> modelList = new List<Model.tc_parkinglotinfo>();
            foreach (DataRow row in DbHelperMySQL.Query(strSql).Tables[0].Rows)
            {
                Model.tc_parkinglotinfo model = new Model.tc_parkinglotinfo();
                model.RecordId = Convert.ToInt32(row["RecordId"]);
                // Both ids are read with Convert.ToInt32, so every row needs a non-NULL RecordId
                // and ParentId or the whole call throws.
                model.ParentId = Convert.ToInt32(row["ParentId"]);
                modelList.Add(model);
            }
            return modelList;
        }
    }
}
