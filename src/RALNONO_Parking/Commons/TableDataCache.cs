using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using RALNONO_Parking.DBUtility;

namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 常用表数据缓存（首次读取时加载，收到更新通知时重新加载）
    /// </summary>
    public static class TableDataCache
    {
        private static List<RALNONO_Parking.Model.pb_station> allStationInfoList;
        private static List<RALNONO_Parking.Model.tc_recognitioncamera> recognitioncameraList;

        /// <summary>
        /// 全部站点 pb_station
        /// </summary>
        public static List<RALNONO_Parking.Model.pb_station> AllStationInfoList
        {
            get
            {
                if (allStationInfoList == null)
                    allStationInfoList = LoadTable<RALNONO_Parking.Model.pb_station>("pb_station");
                return allStationInfoList;
            }
        }

        /// <summary>
        /// 识别相机 tc_recognitioncamera
        /// </summary>
        public static List<RALNONO_Parking.Model.tc_recognitioncamera> RecognitioncameraList
        {
            get
            {
                if (recognitioncameraList == null)
                    recognitioncameraList = LoadTable<RALNONO_Parking.Model.tc_recognitioncamera>("tc_recognitioncamera");
                return recognitioncameraList;
            }
        }

        /// <summary>
        /// 重新加载指定表的缓存（未缓存的表不处理）
        /// </summary>
        public static void UpdateTableCacle(string tableName)
        {
            switch (tableName.Trim().ToLower())
            {
                case "pb_station":
                    allStationInfoList = LoadTable<RALNONO_Parking.Model.pb_station>("pb_station");
                    break;
                case "tc_recognitioncamera":
                    recognitioncameraList = LoadTable<RALNONO_Parking.Model.tc_recognitioncamera>("tc_recognitioncamera");
                    break;
            }
        }

        /// <summary>
        /// 读取整表，按列名填入同名属性
        /// </summary>
        private static List<T> LoadTable<T>(string tableName) where T : new()
        {
            DataSet ds = DbHelperMySQL.Query("select * from " + tableName);
            List<T> list = new List<T>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                T model = new T();
                foreach (DataColumn col in ds.Tables[0].Columns)
                {
                    PropertyInfo prop = typeof(T).GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (prop == null || !prop.CanWrite || row[col] == DBNull.Value)
                        continue;
                    Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    prop.SetValue(model, Convert.ChangeType(row[col], type), null);
                }
                list.Add(model);
            }
            return list;
        }
    }
}
