/*
 * Caches two BLL table lists in static fields. Each property loads its list on first read, and
 * UpdateTableCacle replaces a list with a fresh query.
 */
using System.Collections.Generic;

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
                // The list is queried only while the field is null, so later reads return the same
                // list object.
                if (allStationInfoList == null)
                    allStationInfoList = new RALNONO_Parking.BLL.pb_station().GetModelList("");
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
                    recognitioncameraList = new RALNONO_Parking.BLL.tc_recognitioncamera().GetModelList("");
                return recognitioncameraList;
            }
        }

        /// <summary>
        /// 重新加载指定表的缓存（未缓存的表不处理）
        /// </summary>
        public static void UpdateTableCacle(string tableName)
        {
            // Trim and ToLower make " PB_Station " match, a null tableName throws, and unknown
            // names change nothing. A reload swaps the reference, so lists already handed out keep
            // their old contents.
            switch (tableName.Trim().ToLower())
            {
                case "pb_station":
                    allStationInfoList = new RALNONO_Parking.BLL.pb_station().GetModelList("");
                    break;
                case "tc_recognitioncamera":
                    recognitioncameraList = new RALNONO_Parking.BLL.tc_recognitioncamera().GetModelList("");
                    break;
            }
        }
    }
}
