/*
 * Two helpers used by the charge code: a readable stay length for charge records, and writing a
 * system alarm row stamped with the current local time.
 */
using System;

namespace PakingVideo_ParkingCharge
{
    /// <summary>
    /// 收费公用方法
    /// </summary>
    public static class PublicClass
    {
        /// <summary>
        /// 停车时长文字，如 "1天2小时5分钟"、"2小时5分钟"、"45分钟"、"30秒"
        /// </summary>
        public static string Get_StopTime(DateTime outTime, DateTime inTime)
        {
            // Duration makes a reversed pair of times give the same text.
            TimeSpan stopTime = outTime.Subtract(inTime).Duration();
            // Lower units are shown even when zero, so exactly one day gives "1天0小时0分钟". Seconds
            // appear only for stays under a minute.
            if (stopTime.Days > 0)
                return stopTime.Days + "天" + stopTime.Hours + "小时" + stopTime.Minutes + "分钟";
            if (stopTime.Hours > 0)
                return stopTime.Hours + "小时" + stopTime.Minutes + "分钟";
            if (stopTime.Minutes > 0)
                return stopTime.Minutes + "分钟";
            return stopTime.Seconds + "秒";
        }

        /// <summary>
        /// 保存系统报警（tc_systemalarm）
        /// </summary>
        public static void Save_SystemAlarm(int ChannelID, string StationNo, int AlarmType, string AlarmDesc)
        {
            RALNONO_Parking.Model.tc_systemalarm model = new RALNONO_Parking.Model.tc_systemalarm();
            model.ChannleID = ChannelID;
            model.StationNo = StationNo;
            model.AlarmType = AlarmType;
            model.AlarmDesc = AlarmDesc;
            model.AlarmDate = DateTime.Now;
            new RALNONO_Parking.BLL.tc_systemalarm().Add(model);
        }
    }
}
