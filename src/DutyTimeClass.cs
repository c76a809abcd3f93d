/*
 * Finds the duty shift that contains the current moment and returns its start and end as full
 * date-times. The shifts come from ModelInfo.DutyTime: ranges are separated by '|', and each range
 * splits at '-' into a start and an end time. A range whose end is not after its start is read as
 * crossing midnight.
 */
using System;
using Util;
using RALNONO_Parking.Commons;
using RALNONO_Parking.BLL;

namespace ObviTix
{
    /// <summary>
    /// 班次时间设置
    /// </summary>
    public class DutyTimeClass
    {
        /// <summary>
        /// 设置班次时间
        /// </summary>
        /// <param name="startime">班次开始时间</param>
        /// <param name="endtime">班次结束时间</param>
        /// <returns>找到的状态</returns>
        public static bool SetDutyTime(out DateTime startime, out DateTime endtime)
        {
            // Both outputs default to the current time, so callers still get values when false is
            // returned.
            startime = DateTime.Now;
            endtime = DateTime.Now;
            try
            {
                if (!string.IsNullOrEmpty(ModelInfo.DutyTime))
                {
                    // Ranges are tried in order and the first one containing now wins. A time-only
                    // string such as "08:00" parses to today's date at that time.
                    string[] arr = ModelInfo.DutyTime.Split('|');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        string item = arr[i];
                        string[] item_arr = item.Split('-');

                        DateTime start_time = DateTime.Parse(item_arr[0]);
                        DateTime end_time = DateTime.Parse(item_arr[1]);

                        // Same-day shift, for example "08:00-20:00". It matches only strictly
                        // between its ends, so exactly 08:00 falls through to the next range.
                        if (start_time < end_time) //当天的开始时间没有超过结束时间
                        {
                            if (start_time < DateTime.Now && DateTime.Now < end_time)
                            {
                                startime = start_time;
                                endtime = end_time;
                                return true;
                            }
                        }
                        else
                        {
                            // Example with "20:00-08:00": at 23:00 the hour is 23, which is at
                            // least 20, so the shift runs from 20:00 today to 08:00 tomorrow. At
                            // 03:00 the hour is below 20, so the else branch gives 20:00 yesterday
                            // to 08:00 today. During hour 0 the first test fails, so that branch
                            // is always the one taken.
                            if (DateTime.Now.Hour > 0 && DateTime.Now.Hour >= start_time.Hour) //当前时间大于0小于开始时间就该获取昨天开始的班次 (app.config班次设置是当前开始时间)
                            {
                                if (start_time < DateTime.Now && DateTime.Now < end_time.AddDays(1))
                                {
                                    startime = start_time;
                                    endtime = end_time.AddDays(1);
                                    return true;
                                }
                            }
                            else
                            {
                                if (start_time.AddDays(-1) < DateTime.Now && DateTime.Now < end_time)
                                {
                                    startime = start_time.AddDays(-1);
                                    endtime = end_time;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A range without '-' or with an unparsable time throws. Later ranges are then not
                // tried and the method returns false.
                LogFile.WriteErrorLogMessage("设置当班时间异常！" + ex);
            }
            return false;
        }
    }
}
