/*
 * Asks a remote service for a no-plate vehicle QR code and later polls it for the openid tied to
 * that code, matching the two by sending the same GUID as "uuid" in each JSON POST.
 * GetNoPlateQRCode and GetOpenID each build a body such as {"uuid":"abc"}, post it through one
 * shared Send_ServiceMessage instance and read the reply's "errorcode" and "data" fields.
 * StartGetOpenIDThread calls GetOpenID on a background task until it returns a value, hands that
 * value to showOpenIDEvent and stops. Both request methods log their request and reply, swallow
 * exceptions and return an empty string on any failure.
 */
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using Util;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ObviTix
{
    /// <summary>
    /// 无牌车通信接口
    /// </summary>
    public class NoPlateLongUser
    {
        /// <summary>
        /// 获取到openid时触发
        /// </summary>
        public event Action<string> showOpenIDEvent;

        /// <summary>
        /// 唯一标识
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 使用配置中的GUID构造
        /// </summary>
        public NoPlateLongUser() : this(ConfigInfo.GetGUID())
        {
        }

        /// <summary>
        /// One sender instance is shared by both request methods and by the polling task.
        /// </summary>
        private Send_ServiceMessage send_ServiceMessage = new Send_ServiceMessage();

        /// <summary>
        /// 使用指定的GUID构造
        /// </summary>
        /// <param name="GUID"></param>
        public NoPlateLongUser(string GUID)
        {
            // The GUID is sent as "uuid" in both requests, so the openid reply only matches when
            // the same instance, or the same GUID, made the QR code.
            this.GUID = GUID;
        }

        /// <summary>
        /// 开启微信获取openid线程
        /// </summary>
        /// <param name="intervalTime">轮询间隔(毫秒)</param>
        public void StartGetOpenIDThread(int intervalTime)
        {
            // The task runs only while showOpenIDEvent has subscribers, so subscribe before
            // calling; with none, the loop exits at once.
            Task.Factory.StartNew(() =>
            {
                while (showOpenIDEvent != null)
                {
                    try
                    {
                        // Sleeps before each request, so the first poll happens intervalTime ms
                        // after the start, not immediately.
                        Thread.Sleep(intervalTime);
                        string openID = GetOpenID();
                        if (!string.IsNullOrEmpty(openID))
                        {
                            // The event is checked again because handlers may have been removed
                            // since the loop condition was read.
                            if (showOpenIDEvent != null)
                            {
                                showOpenIDEvent(openID);
                            }
                            // Ends the task after the first openid, so each call raises the event
                            // at most once.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and the loop keeps polling.
                        LogFile.WriteErrorLogMessage("发送获取openid线程,异常" + ex.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// 获取二维码图片,返回原数据
        /// </summary>
        /// <returns></returns>
        public string GetNoPlateQRCode()
        {
            string returnStr = "";

            try
            {
                string url = ConfigInfo.publicParam.xb_create_qrcode;
                //发送数据   
                //无牌车获取二维码
                string content = "{\"uuid\":\"" + GUID + "\"}";
                // Both timeouts are in milliseconds, 10000 ms = 10 s each.
                int connectionTimeout = 10000;
                int timeout = 10000;
                string userAgent = "";
                string accept = "application/json;charset=utf-8";
                LogFile.WriteLogMessage("发送请求，获取无牌车二维码，数据：" + content);
                string message = send_ServiceMessage.SendPOST(url, content, connectionTimeout, timeout, userAgent, accept);
                LogFile.WriteLogMessage("接收请求，获取无牌车二维码，数据：" + message);

                // An empty or null reply gives "" and is logged only by the line above.
                if (string.IsNullOrEmpty(message))
                {
                    return returnStr;
                }

                JSONObject jo = JSONConvert.DeserializeObject(message) as JSONObject;
                if (jo.ContainsKey("errorcode"))
                {
                    string errorCode = jo["errorcode"].ToString();

                    //请求成功
                    if (errorCode == "0")
                    {
                        // Returns the "data" field as a string, unchanged, for the caller to
                        // decode.
                        returnStr = jo["data"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("发送获取无牌车二维码,异常" + ex.ToString());
            }
            // "" means failure, whether from a bad errorcode, a missing key or an exception.
            return returnStr;
        }

        /// <summary>
        /// 获取openid
        /// </summary>
        /// <returns></returns>
        public string GetOpenID()
        {
            string returnStr = "";

            try
            {
                string url = ConfigInfo.publicParam.xb_get_openid;
                //发送数据   
                //获取openid
                string content = "{\"uuid\":\"" + GUID + "\"}";
                int connectionTimeout = 10000;
                int timeout = 10000;
                string userAgent = "";
                string accept = "application/json;charset=utf-8";
                LogFile.WriteLogMessage("发送请求，获取openid，数据：" + content);
                string message = send_ServiceMessage.SendPOST(url, content, connectionTimeout, timeout, userAgent, accept);
                LogFile.WriteLogMessage("接收请求，获取openid，数据：" + message);

                if (string.IsNullOrEmpty(message))
                {
                    return returnStr;
                }

                JSONObject jo = JSONConvert.DeserializeObject(message) as JSONObject;
                if (jo.ContainsKey("errorcode"))
                {
                    string errorCode = jo["errorcode"].ToString();

                    //请求成功
                    if (errorCode == "0")
                    {
                        // On success, "data" is read as an array and only its first element is
                        // used.
                        JSONArray ja = (JSONArray)jo["data"];
                        if (ja.Count > 0)
                        {
                            JSONObject child = (JSONObject)ja[0];

                            // The openid is returned only when the element's uuid equals this
                            // GUID; otherwise the result stays "", which the polling loop treats
                            // as "not yet".
                            if (child["uuid"].ToString() == this.GUID)
                            {
                                returnStr = child["openId"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("发送获取openid,异常" + ex.ToString());
            }
            return returnStr;
        }
    }
}
