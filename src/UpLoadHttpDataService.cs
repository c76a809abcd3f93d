/*
 * Retries queued HTTP uploads stored in the tc_upload_httprequest table from a background thread.
 * Every five seconds UpLoadHttpData reads up to 10 rows added in the last month, newest first, and
 * POSTs each row's Data to its Url. A row is deleted when a non-empty response comes back, when it
 * lacks a record ID, URL or data, or when posting throws. Rows answered with an empty response
 * stay for the next pass, and rows older than a month are no longer picked up.
 */
using RALNONO_Parking.BLL;
using RALNONO_Parking.Commons;
using System;
using System.Threading;

namespace ObviTix
{
    public class UpLoadHttpDataService
    {
        /// <summary>
        /// Delay in milliseconds before each upload pass.
        /// </summary>
        private static int timeKick = 1000 * 5;

        /// <summary>
        /// 启动上传数据线程
        /// </summary>
        public static void TimingUpLoadHttpData()
        {
            // The loop never exits: exceptions are logged and the next pass follows after the
            // delay. IsBackground lets the process end without waiting for this thread.
            new Thread(new ThreadStart(delegate ()
            {
                while (true)
                {
                    try
                    {
                        Thread.Sleep(timeKick);
                        UpLoadHttpData();
                    }
                    catch (Exception ex)
                    {
                        LogFileCode.WriteHttpDataLogMessage("上传HttpData（线程、定时）,异常" + ex.ToString());
                    }
                }
            }))
            { IsBackground = true }.Start();
        }


        public static void UpLoadHttpData()
        {
            try
            {
                tc_upload_httprequest BLLTCUpload = new tc_upload_httprequest();
                // Only 10 rows are read per pass, so a larger backlog drains ten rows at a time,
                // every five seconds.
                var httpdata = BLLTCUpload.GetList(10, " AddDate>'" + (DateTime.Now.AddMonths(-1)).ToString("yyyy-MM-dd HH:mm:ss") + "'", "AddDate desc");
                if (httpdata != null && httpdata.Tables.Count > 0 && httpdata.Tables[0].Rows.Count > 0)
                {
                    for (int count = 0; count < httpdata.Tables[0].Rows.Count; count++)
                    {
                        bool isdelete = false;
                        // A missing or empty RecordID becomes 0, and the row is then treated as
                        // incomplete.
                        long RecordID = httpdata.Tables[0].Rows[count]["RecordID"] != null && httpdata.Tables[0].Rows[count]["RecordID"].ToString() != "" ? long.Parse(httpdata.Tables[0].Rows[count]["RecordID"].ToString()) : 0;
                        string url = httpdata.Tables[0].Rows[count]["Url"] != null ? httpdata.Tables[0].Rows[count]["Url"].ToString() : "";
                        string header = httpdata.Tables[0].Rows[count]["Headers"] != null ? httpdata.Tables[0].Rows[count]["Headers"].ToString() : "";
                        string contenttype = httpdata.Tables[0].Rows[count]["ContentType"] != null ? httpdata.Tables[0].Rows[count]["ContentType"].ToString() : "";
                        string data = httpdata.Tables[0].Rows[count]["Data"] != null ? httpdata.Tables[0].Rows[count]["Data"].ToString() : "";

                        try
                        {
                            if (RecordID > 0 && !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(data))
                            {
                                LogFileCode.WriteHttpDataLogMessage(string.Format("发送[上传HttpData],url:{0};data:{1}", url, data));

                                string result = Util.HttpPostInfo.Post(url, data);

                                LogFileCode.WriteHttpDataLogMessage(string.Format("接收[上传HttpData],data:{0}", result));

                                // An empty response counts as a failure and keeps the row for a
                                // retry.
                                isdelete = !string.IsNullOrEmpty(result);
                            }
                            else
                            {
                                isdelete = true;//数据不完整的一并删除
                            }
                        }
                        catch (Exception ex)
                        {
                            // A post that throws leads to deletion, so that row is not retried.
                            isdelete = true;
                            LogFileCode.WriteHttpDataLogMessage(string.Format("发送[上传HttpData],异常,url:{0};data:{1};ex:{2}", url, data, ex.ToString()));
                        }

                        if (isdelete)
                        {
                            var bllsucc = BLLTCUpload.Delete(RecordID);
                            LogFileCode.WriteHttpDataLogMessage(string.Format("删除[上传HttpData],{0},url:{1};data:{2}", bllsucc, url, data));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFileCode.WriteHttpDataLogMessage("上传HttpData,异常" + ex.ToString());
            }
        }
    }
}
