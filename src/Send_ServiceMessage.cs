/*
 * Sends numbered command requests from this client to a TCP service at ModelInfo.ServiceIP and
 * ConfigInfo.SerciceTcpPort, opening one new connection per request, and decodes each reply. Most
 * public methods turn their input into a delimited string or JSON. They frame it with
 * Get_RequestMessage (3-digit length field) or Get_NewRequestMessage (5-digit length field) and
 * pass the bytes to a Send_ServiceRequest or Send_NewServiceRequest overload. All of those
 * overloads end in one core method, which reads until an end marker and parses the reply by its
 * first byte, reading the reply's length field with the same width the request used. Results come
 * back through out or ref parameters, return values, the instance fields daty and count that most
 * calls overwrite, and the static DogSerial that only a type-9 reply sets. GetVipInfo alone uses a
 * separate string-returning sender that has its own reply layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using RALNONO_Parking.Commons;
using Util;
using System.Data;
using System.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Parking_UploadDataToYouCaiService;
using CommonData = RALNONO_Parking.Commons.CommonData;

namespace ObviTix
{
    /// <summary>
    /// Instances carry the public daty and count fields, so every call on one instance writes to
    /// them, including the task started by SendCarOutBillToServer_Thread.
    /// </summary>
    public class Send_ServiceMessage
    {

        #region 向服务发送请求数据

        /// <summary>
        /// 数据为空请求本地数据使用此常量
        /// </summary>
        public const string STR_NULLOREMPTY = "error";

        #region 上传抓拍图片

        /// <summary>
        /// 转移到程序文件夹的图片名称
        /// </summary>
        /// <param name="FilePathName"></param>
        public void UpLoad_Image(object FilePathName)
        {
            // Failures in building the packet or reading the name are logged here; socket failures
            // do not reach this catch, because the core sender absorbs them and returns false.
            try
            {
                // Path and name are joined by plain concatenation with no separator added, so
                // PhotoPath must end with its own separator or the name must start with one.
                string path = TerminalInformation.PhotoPath + FilePathName;
                if (System.IO.File.Exists(path))
                {
                    CaptureImagesInfo captureImages = new CaptureImagesInfo();
                    // The packet for command 1 is built from the name by
                    // CaptureImagesInfo.GetImageByte, not by Get_RequestMessage.
                    List<byte> list = captureImages.GetImageByte("1", FilePathName.ToString());
                    int State = 0;
                    // Sent with the default 10 s receive timeout; isUpOk and State are never read,
                    // and daty and count are overwritten.
                    bool isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
                }
                else
                {
                    // A missing file is only logged, and nothing is sent.
                    LogFile.WriteLogMessage("没有找到对应的上传抓拍图片");
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteLogMessage("上传抓拍图片失败," + ex.ToString());
            }
        }

        #endregion

        #region 向服务请求下载图片

        /// <summary>
        /// 向服务请求下载抓拍图片
        /// </summary>
        /// <param name="FilePathName"></param>
        /// <returns></returns>
        public bool DownLoad_Image(object FilePathName)
        {
            bool isDown = false;
            // An empty name returns false before any connection is opened; a null argument throws
            // at ToString, since this method has no try block.
            if (FilePathName.ToString()==""||FilePathName.ToString()==null)
            {
                return false;
            }
            // Command 2 uses the 3-digit length framing.
            List<byte> list = Get_RequestMessage("2", FilePathName.ToString());
            int State = 0;
            // True means the exchange finished; if the reply ended with <Data_EOF>, the core
            // sender has also handed it to CaptureImagesInfo.Save_Image.
            isDown = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            return isDown;
        }
        #endregion

        #region 检测加密狗

        /// <summary>
        /// 检测加密狗
        /// </summary>
        /// <returns></returns>
        public bool CheckDog(out int State, out int Daty, out int Count, int isLoagin)
        {
            bool isOk = false;
            // isLoagin is sent as decimal text, so 1 goes out as byte 3, the digits "001", the
            // digit "1" and the end marker.
            List<byte> list = Get_RequestMessage("3", isLoagin.ToString());
            // These zeros are replaced at once, because the core sender first sets State, Daty and
            // Count to -1; a failed connection therefore leaves all three at -1.
            State = 0;
            Daty = 0;
            Count = 0;
            // For a type-3 reply the core sender fills State from byte 1 and fills Daty and Count
            // from the bytes after it; true only means the exchange completed, and State is not
            // checked here.
            isOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out Daty, out Count);
            return isOk;
        }


        #region 查询加密狗编号
        /// <summary>
        /// Static and shared by every instance; only a type-9 reply writes it, using the 10 bytes
        /// at offsets 10 to 19.
        /// </summary>
        public static string DogSerial = "";
        /// <summary>
        /// 查询加密狗编号
        /// </summary>
        /// <param name="Serial"></param>
        /// <returns></returns>
        public bool Query_DogSerial(out string Serial)
        {
            bool isOK = false;
            int State = 0;
            // Command 9 has no body, so its packet is byte 9, "000" and <Data_EOF>, 14 bytes in
            // all.
            List<byte> list = Get_RequestMessage("9", "");
            isOK = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            // Read even when the request failed, so a failed query returns the serial stored by
            // the last type-9 reply, or "" if none has arrived.
            Serial = DogSerial;
            return isOK;
        }


        /// <summary>
        /// 加密狗注册
        /// </summary>
        /// <param name="State"></param>
        /// <param name="RegisterCode"></param>
        /// <returns></returns>
        public bool Register_Dog(out int State, string RegisterCode)
        {
            bool isOK = false;
            State = 0;
            // Command 10; State is byte 1 of a type-10 reply and stays -1 if the exchange fails
            // before that point.
            List<byte> list = Get_RequestMessage("10", RegisterCode);
            isOK = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            return isOK;
        }
        #endregion

        #endregion

        #region 上传出入口记录

        /// <summary>
        /// 上传出入口记录
        /// </summary>
        /// <param name="UpLoadInRecordsInfo"></param>
        public void UploadInOutRecordsToService(object UpLoadInRecordsInfo)
        {
            bool isUpOk = false;
            // The body is whatever ToString returns for the argument, so callers pass finished
            // text; a null argument throws here to the caller.
            List<byte> list = Get_RequestMessage("4", UpLoadInRecordsInfo.ToString());
            int State = 0;
            // The result is discarded, and a failed upload is neither retried nor logged beyond
            // the core sender's own error entry.
            isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
        }

        #endregion

        #region 上传出入口图片
        /// <summary>
        /// 上传出入口图片
        /// </summary>
        /// <param name="UpLoadInRecordsInfo"></param>
        public void UploadInOutImageToService(object UpLoadInRecordsInfo)
        {
            bool isUpOk = false;
            // Same pattern as command 4, but sent as command 5.
            List<byte> list = Get_RequestMessage("5", UpLoadInRecordsInfo.ToString());
            int State = 0;
            isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP,list.ToArray(), out State, out daty, out count);
        }
        #endregion

        #region 发送服务端搜索方式输入车牌

        /// <summary>
        /// 发送服务端搜索方式输入车牌
        /// </summary>
        /// <param name="UpLoadInRecordsInfo"></param>
        /// <returns></returns>
        public bool SendServerCarCode(object UpLoadInRecordsInfo)
        {
            // A direct cast, so an argument of any other type throws InvalidCastException to the
            // caller.
            EditServerCarCode editCarCode = (EditServerCarCode)UpLoadInRecordsInfo;

            string TranString = JSONConvert.GetJson<EditServerCarCode>(editCarCode);

            // Removes every "k__BackingField" and every angle bracket from the whole JSON text,
            // turning a key such as "<Name>k__BackingField" into "Name"; angle brackets inside
            // values are removed too.
            TranString = TranString.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");

            bool isUpOk = false;
            List<byte> list = Get_RequestMessage("6", TranString);

            int State = 0;
            // Returns exchange success only; the reply's State byte is not checked.
            isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            return isUpOk;
        }
        #endregion

        #region 手动清理所有已通行数据和图片发送请求至服务

        /// <summary>
        /// 手动清理所有已通行数据和图片
        /// </summary>
        /// <param name="State"></param>
        /// <returns></returns>
        public bool ClearServerData(out int State)
        {
            bool isOK = false;
            // Command 7 with an empty body; State comes from byte 1 of a type-7 reply.
            List<byte> list = Get_RequestMessage("7","");
            State = 0;
            isOK = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            return isOK;
        }
        #endregion

        #region 发送设置停车泊位序号请求

        /// <summary>
        /// 发送设置泊位序号和场号
        /// </summary>
        /// <param name="UpLoadInRecordsInfo"></param>
        /// <returns></returns>
        public bool SetParkingNumber(object UpLoadInRecordsInfo)
        {
            // The cast and JSON cleanup follow SendServerCarCode, and the body goes out as command
            // 8.
            ParkingNumberInfo info = (ParkingNumberInfo)UpLoadInRecordsInfo;

            string Json = JSONConvert.GetJson<ParkingNumberInfo>(info);

            Json = Json.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");

            bool isUpOk = false;
            List<byte> list = Get_RequestMessage("8", Json);

            int State = 0;
            isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            return isUpOk;
        }
        #endregion

        #region 上传PM1.5信息
        /// <summary>
        /// 上传PM1.5信息
        /// </summary>
        /// <param name="UpLoadOrderInfo"></param>
        /// <returns></returns>
        public bool PM15_OrderInfo(object UpLoadOrderInfo)
        {
            OrderInfo info = (OrderInfo)UpLoadOrderInfo;

            string Json = Util.JSONConvert.GetJson<OrderInfo>(info);

            Json = Json.Replace("k__BackingField", "").Replace("<", "").Replace(">", "");

            bool isUpOk = false;
            // Command 11; a reply of this type sets only State.
            List<byte> list = Get_RequestMessage("11", Json);

            int State = 0;
            // The transport result is ignored, and success means State is exactly 1; a failed
            // exchange leaves State at -1 and so also returns false.
            Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            if (State == 1)
                isUpOk = true;
            return isUpOk;
        }
        #endregion

        #region 发送驻场校验成功后将指定车牌的已缴费未出场信息清除
        /// <summary>
        /// 发送驻场校验成功后将指定车牌的已缴费未出场信息清除
        /// </summary>
        /// <param name="carCode"></param>
        /// <param name="inTime"></param>
        public void SendChargeInfoSuccessInfo(string carCode, DateTime inTime, DateTime lastOutTime)
        {
            try
            {
                // The body is carCode, inTime and lastOutTime joined by '&', with both times in
                // yyyy-MM-dd HH:mm:ss format.
                string message = carCode + "&" + inTime.ToString("yyyy-MM-dd HH:mm:ss") + "&" + lastOutTime.ToString("yyyy-MM-dd HH:mm:ss");
                List<byte> list = Get_RequestMessage("14", message);

                int State = 0;
                // The outcome is unused, and any exception from formatting or framing is swallowed
                // by the empty catch.
                Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            }
            catch
            {
            }
        }
        #endregion

        #region 获取二维码
        public bool GetCarParkInfoQRCode(string car_park_name,out string QRCode)
        {
            bool isUpOk = false;
            QRCode = "";
            // Command 15 uses the 5-digit framing, and the reply's length field is read with the
            // same width.
            List<byte> list = Get_NewRequestMessage("15", car_park_name);

            int State = 0;
            string msg = "";
            isUpOk = Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out msg);
            // QRCode is set only when the exchange worked and State is 1, but the method returns
            // the exchange result alone, so true can come with an empty QRCode.
            if (isUpOk && State == 1)
            {
                QRCode = msg;
            }
            return isUpOk;
        }
        #endregion

        #region 服务出场计费信息
        /// <summary>
        /// 服务出场计费信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool SendCarOutBillToServer(CommonData.CarChargeData model)
        {
            bool isUpOk = false;
            try
            {
                // Command 16 sends the charge data as JSON with 5-digit framing; the reply's State
                // and body are discarded.
                string jsonString = JSONConvert.Newtonsoft_GetJson(model);
                List<byte> list = Get_NewRequestMessage("16", jsonString);
                int State = 0;
                string msg = "";
                isUpOk = Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out msg);
            }
            catch (Exception ex)
            {
                // Exceptions from serialization or framing are logged and give false.
                LogFile.WriteErrorLogMessage("发送车辆出场信息至服务异常" + ex.ToString());
            }

            return isUpOk;
        }
        /// <summary>
        /// 服务出场计费(线程化)
        /// </summary>
        /// <param name="model"></param>
        public void SendCarOutBillToServer_Thread(CommonData.CarChargeData model)
        {
            // Starts the send on a task and returns at once; the bool result is dropped, and the
            // task writes this instance's daty and count when it runs.
            Task.Factory.StartNew(() => { SendCarOutBillToServer(model); });
            return;
        }
        #endregion

        #region 服务道闸控制
        /// <summary>
        /// 发送道闸控制请求至服务
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool SendOperateGateToServer(ref CommonData.OperateGateData model)
        {
            bool isUpOk = false;
            try
            {
                string jsonString = JSONConvert.Newtonsoft_GetJson(model);
                List<byte> list = Get_NewRequestMessage("17", jsonString);
                int State = 0;
                string msg = "";
                // The request JSON is logged before sending.
                LogFile.WriteLogMessage("发送道闸控制请求至服务17:" + jsonString);
                if (Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out msg))
                {
                    // Only State 1 counts as success; other values give false even though the
                    // exchange itself worked.
                    isUpOk = (State == 1);
                    // A non-blank reply body replaces the caller's model through ref whatever the
                    // State; a body that deserializes to null leaves the original. If
                    // deserialization throws, the catch logs it and isUpOk keeps the value set
                    // above.
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        CommonData.OperateGateData modelTemp = JSONConvert.Newtonsoft_JsonDeserialize<CommonData.OperateGateData>(msg);
                        if (modelTemp != null)
                        {
                            model = modelTemp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("发送道闸控制请求至服务异常" + ex.ToString());
            }
            return isUpOk;
        }
        #endregion

        #region POST请求转发

        /// <summary>
        /// 服务发送请求POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dataStr"></param>
        /// <param name="timeOut"></param>
        /// <param name="RecviceWritetimeOut"></param>
        /// <param name="headers"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        public string SendPOST(string url, string dataStr, int timeOut, int RecviceWritetimeOut, string headers, string ContentType)
        {
            string resultStr = "";
            try
            {
                // URL, body, both timeouts, headers and content type are packed into an
                // HttpPostInfo and sent as JSON under command 18.
                var httpPostInfo = new HttpPostInfo(url, dataStr, timeOut, RecviceWritetimeOut, headers, ContentType);
                string jsonString = JSONConvert.Newtonsoft_GetJson(httpPostInfo);
                List<byte> list = Get_NewRequestMessage("18", jsonString);
                int State = 0;
                string msg = "";
                // The exchange result and State are ignored; the caller receives the reply body
                // unchanged, or "" when the exchange or an earlier step fails.
                Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out msg);
                resultStr = msg;
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("透传POST请求18,异常" + ex.ToString());
            }

            return resultStr;
        }
        #endregion

        #region 行呗优惠券查询请求
        /// <summary>
        /// 查询行呗优惠券信息
        /// </summary>
        /// <param name="carCode"></param>
        /// <param name="inTime"></param>
        /// <param name="discountCode"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public CommonData.DiscountClass SendQueryXBDiscount(string carCode, DateTime inTime, string discountCode, out string errMsg)
        {
            CommonData.DiscountClass model = null;
            // This preset failure text is replaced only when the service answers with a State
            // other than 1, and it is not cleared on success, so a null return, not errMsg, marks
            // failure.
            errMsg = "查询失败";
            try
            {
                // The body is carCode, inTime in yyyy-MM-dd HH:mm:ss format and discountCode,
                // joined by ';'.
                string queryText = carCode + ";" +
                            inTime.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                            discountCode;

                List<byte> list = Get_NewRequestMessage("19", queryText);
                int State = 0;
                string resultStr = "";
                bool bRet = Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out resultStr);
                
                if (bRet)
                {
                    if (State == 1)
                    {
                        // With State 1 the body is parsed as a DiscountClass; a malformed body
                        // throws into the catch, and the method returns null.
                        model = JSONConvert.Newtonsoft_JsonDeserialize<CommonData.DiscountClass>(resultStr);
                    }
                    else
                    {
                        // Any other State passes the body through as the error text, which is ""
                        // when the reply carried no body.
                        errMsg = resultStr;
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.WriteErrorLogMessage("行呗优惠券查询请求19,异常" + e.ToString());
            }

            return model;
        }

        #endregion

        #region 二次触发车牌处理请求
        /// <summary>
        /// 请求二次车牌触发处理
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SendReTriggerCarCodeToServer(CommonData.ReTriggerCarCodeData data)
        {
            bool result = false;
            try
            {
                string jsonString = JSONConvert.Newtonsoft_GetJson(data);
                List<byte> list = Get_NewRequestMessage("20", jsonString);
                int State = 0;
                string msg = "";
                // Returns exchange success only; State and the body are not examined.
                result = Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out msg);
            }
            catch (Exception e)
            {
                LogFile.WriteErrorLogMessage("发送处理二次触发请求20,异常" + e.ToString());
            }

            return result;
        }
        #endregion

        #region 查询欠费

        /// <summary>
        /// 查询欠费
        /// </summary>
        /// <param name="carCode">车牌号，多个车牌用逗号分隔</param>
        /// <param name="cur_page">当前页码，小于0-1</param>
        /// <param name="page_size">页大小，小于等于0-10</param>
        /// <returns>返回欠费信息列表</returns>
        public List<CommonData.ArrearData> SendQueryArrearsCar(string carCode, int? cur_page, int? page_size)
        {
            List<CommonData.ArrearData> result = null;
            try
            {
                // Builds the body: for example, carCode "A1,B2", cur_page 2 and page_size null
                // give {"plate_numbers":"A1,B2","cur_page":"2"}. Paging values are sent as strings
                // and are left out when null.
                var jObj = new JObject(new JProperty("plate_numbers", carCode));
                if (cur_page.HasValue) { jObj.Add("cur_page", cur_page.Value.ToString()); }
                if (page_size.HasValue) { jObj.Add("page_size", page_size.Value.ToString()); }
                List<byte> list = Get_NewRequestMessage("21", JsonConvert.SerializeObject(jObj));
                int State = 0;
                string resultStr = "";
                var isOk = Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out resultStr);
                // Returns null unless the exchange worked, State is 1 and there is a body; the
                // body must be a JSON array of ArrearData or the catch returns null.
                if (isOk && 1 == State && !string.IsNullOrEmpty(resultStr))
                {
                    LogFile.WriteLogMessage("查询欠费21:接收:" + resultStr);
                    result = JsonConvert.DeserializeObject<List<CommonData.ArrearData>>(resultStr);
                }
                
            }
            catch (Exception e)
            {
                LogFile.WriteErrorLogMessage("查询欠费21,异常" + e.ToString());
            }
            return result;
        }

        #endregion

        #region 支付宝微信刷卡支付

        /// <summary>
        /// 获取支付宝微信订单
        /// </summary>
        /// <param name="payTime"></param>
        /// <param name="stationType"></param>
        /// <param name="stationNo"></param>
        /// <returns></returns>
        public string GetTradeNo(DateTime payTime, int stationType, string stationNo)
        {
            string tradeNo = "";
            try
            {
                var tradeRequest = new JObject();
                // payTime is added as a DateTime token, so its text form is chosen by the JSON
                // serialization rather than by a fixed format string, as the other requests do.
                tradeRequest.Add(new JProperty("payTime", payTime));
                tradeRequest.Add(new JProperty("stationType", stationType));
                tradeRequest.Add(new JProperty("stationNo", stationNo));

                string tranString = JSONConvert.Newtonsoft_GetJson(tradeRequest);
                // Command 111 with 5-digit framing; the overload used drops Daty and Count and
                // keeps the 10 s default timeout.
                List<byte> list = Get_NewRequestMessage("111", tranString);

                int State = 0;
                string msg = "";
                LogFile.WriteLogMessage("发送服务器,获取支付宝微信订单:" + tranString);
                // State is not checked, and any reply body is parsed as a JSON object.
                if (Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out msg))
                {
                    LogFile.WriteLogMessage("接收服务器,获取支付宝微信订单:" + msg);
                    // An empty or non-JSON body throws here, and the catch returns ""; a missing
                    // tradeNo key also yields "".
                    JObject jsonObj = JObject.Parse(msg);
                    tradeNo = jsonObj["tradeNo"] != null ? jsonObj["tradeNo"].Value<string>() : "";

                }
            }
            catch (Exception ex)
            {
                LogFile.WriteErrorLogMessage("获取支付宝微信订单,异常" + ex.ToString());
            }

            return tradeNo;
        }

        /// <summary>
        /// 支付宝微信支付
        /// </summary>
        /// <param name="PayType">支付方式 2 支付宝 3 微信</param>
        /// <param name="OperatorId">操作员ID</param>
        /// <param name="PayMoney">支付金额</param>
        /// <param name="CarCode">车牌号</param>
        /// <param name="PayCode">人工付款时的账单</param>
        /// <param name="InTime">入场时间</param>
        /// <param name="tradeNo">订单号</param>
        /// <param name="Serial">唯一序列号</param>
        /// <param name="payTime">支付时间</param>
        /// <param name="stationNo">终端编号：01或02</param>
        /// <returns></returns>
        public WxAliLib.PayOnLineRet OnLinPay(int PayType, int OperatorId, decimal PayMoney, string CarCode, string PayCode, DateTime InTime, string tradeNo, string Serial, DateTime payTime, string stationNo)
        {
            WxAliLib.PayOnLineRet payResult = new WxAliLib.PayOnLineRet();
            // Preset so the caller still sees the requested trade number when the exchange fails.
            payResult.TradeNo = tradeNo;
            try
            {

                WxAliLib.PayOnlineParameter pay = new WxAliLib.PayOnlineParameter();
                pay.PayType = PayType;
                pay.OperatorId = OperatorId;
                pay.PayMoney = PayMoney;
                pay.CarCode = CarCode;
                pay.PayCode = PayCode;
                // Both times are sent as yyyy-MM-dd HH:mm:ss text, not as JSON dates.
                pay.InTime = InTime.ToString("yyyy-MM-dd HH:mm:ss");
                pay.tradeNo = tradeNo;
                pay.Serial = Serial;
                pay.payTime = payTime.ToString("yyyy-MM-dd HH:mm:ss");
                pay.stationNo = stationNo;


                string tranString = JSONConvert.Newtonsoft_GetJson(pay);
                List<byte> list = Get_NewRequestMessage("112", tranString);
                int State = 0;
                string msg = "";
                LogFile.WriteLogMessage("发送服务器,支付宝微信支付:" + tranString);
                // Uses a receive timeout of 120000 ms, two minutes, instead of the 10 s default
                // that most commands use.
                if (Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out msg,120000))
                {
                    // The deserialized reply replaces the object as a whole, so the TradeNo preset
                    // above is kept only if the server echoes it. An empty body keeps the preset
                    // object, which is not successful.
                    payResult = JSONConvert.Newtonsoft_JsonDeserialize<WxAliLib.PayOnLineRet>(msg) ?? payResult;
                    LogFile.WriteLogMessage("接收服务器,支付宝微信支付:" + msg);
                }
                else
                {
                     // On a transport failure IsSuccess is false, and a message is set only for
                     // PayType 2 or 3; other types leave Message untouched here.
                     payResult.IsSuccess = false ;
                    if (PayType == 2)
                        payResult.Message = "支付宝支付失败，无法连接服务器！";
                    else if (PayType == 3)
                        payResult.Message = "微信支付失败，无法连接服务器！";
                }

            }
            catch (Exception ex)
            {
                // An exception clears TradeNo, unlike a transport failure, and is logged only for
                // PayType 2 or 3; other types get neither a message nor a log entry.
                payResult.TradeNo = string.Empty;
                payResult.IsSuccess = false;
                if (PayType == 2)
                {
                    payResult.Message = "支付宝支付异常！";
                    LogFile.WriteLogMessage(payResult.Message + ex.ToString());
                }
                else if (PayType == 3)
                {
                    payResult.Message = "微信支付异常！";
                    LogFile.WriteLogMessage(payResult.Message + ex.ToString());
                }
            }
            return payResult;
        }

        /// <summary>
        /// Asks the service, under command 113, for the outcome of an earlier payment named by
        /// tradeNo; only PayType, tradeNo and payTime are filled in the parameter object.
        /// </summary>
        public WxAliLib.QueryRet OnLinePayQuery(int PayType, string tradeNo, DateTime payTime)
        {
            WxAliLib.QueryRet queryResult = new WxAliLib.QueryRet();
            queryResult.TradeNo = tradeNo;
            try
            {

                WxAliLib.PayOnlineParameter pay = new WxAliLib.PayOnlineParameter();
                pay.PayType = PayType;
                pay.tradeNo = tradeNo;
                pay.payTime = payTime.ToString("yyyy-MM-dd HH:mm:ss");


                string tranString = JSONConvert.Newtonsoft_GetJson(pay);
                List<byte> list = Get_NewRequestMessage("113", tranString);
                
                int State = 0;
                string msg = "";
                LogFile.WriteLogMessage("发送服务器,支付宝微信刷卡查询查询:" + tranString);
                // Receive timeout of 60000 ms; a body that deserializes to null keeps the preset
                // result, including its TradeNo.
                if (Send_NewServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out msg, 60000))
                {
                    queryResult = JSONConvert.Newtonsoft_JsonDeserialize<WxAliLib.QueryRet>(msg) ?? queryResult;
                    LogFile.WriteLogMessage("接收服务器,支付宝微信刷卡查询查询:" + msg);
                }
                else
                {
                    // tradeResult 2 is set both on a transport failure and on an exception, with
                    // text saying the payment still has to be queried; TradeNo is kept on both
                    // paths.
                    queryResult.tradeResult = 2;
                    if (PayType == 2)
                        queryResult.Message = "支付宝支付仍需查询，无法连接服务器！";
                    else if (PayType == 3)
                        queryResult.Message = "微信支支付需查询，无法连接服务器！";
                }

            }
            catch (Exception ex)
            {                
                // Same marking as the transport failure; PayType values other than 2 and 3 get no
                // message and no log entry.
                queryResult.tradeResult = 2;
                if (PayType == 2)
                {
                    queryResult.Message = "支付宝支付异常！";
                    LogFile.WriteLogMessage(queryResult.Message + ex.ToString());
                }
                else if (PayType == 3)
                {
                    queryResult.Message = "微信支付异常！";
                    LogFile.WriteLogMessage(queryResult.Message + ex.ToString());
                }
            }
            return queryResult;
        }
        #endregion
        #region 请求数据包

        /// <summary>
        /// 获取请求数据包
        /// </summary>
        /// <param name="RequestType">请求类型</param>
        /// <param name="Message">请求内容</param>
        /// <returns></returns>
        public List<byte> Get_RequestMessage(string RequestType,string Message)
        {
            //默认数据长度是固定的三位数
            return Get_RequestMessage(RequestType, Message, 3);
        }
        /// 获取新的请求数据包
        public List<byte> Get_NewRequestMessage(string RequestType, string Message)
        {
            //新请求的数据长度为五位数
            return Get_RequestMessage(RequestType, Message, 5);
        }

        //带有数据长度的请求
        public List<byte> Get_RequestMessage(string RequestType, string Message,int dataLength)
        {
            // Packet layout: one command byte, then the UTF-8 byte count of Message as zero-padded
            // decimal digits of width dataLength, then the UTF-8 bytes of Message, then the
            // 10-byte marker <Data_EOF>. RequestType is parsed with Byte.Parse, so it must be a
            // decimal number from 0 to 255, or the parse throws to the caller.
            List<byte> list = new List<byte>();

            //添加命令指令
            list.Add(Byte.Parse(RequestType));

            // Only the exact empty string takes the else branch; a null Message fails at ToString
            // below.
            if (Message != string.Empty)
            {
                //注意：此处将消息内容字符串转换成二进制数组一定要使用、UTF8
                //要不然对方解析就会出问题

                byte[] messgaebyte = System.Text.Encoding.UTF8.GetBytes(Message.ToString());

                // The length counts bytes, not characters: "车A" is 4 UTF-8 bytes, giving "004" at
                // width 3 or "00004" at width 5. PadLeft never truncates, so at width 3 a body of
                // 1000 bytes or more gets a field of four or more digits.
                string menageontent = messgaebyte.Length.ToString().PadLeft(dataLength, '0');

                byte[] messgaelenth = System.Text.Encoding.UTF8.GetBytes(menageontent);

                for (int count = 0; count < messgaelenth.Length; count++)
                {
                    list.Add(messgaelenth[count]);
                }

                for (int count = 0; count < messgaebyte.Length; count++)
                {
                    list.Add(messgaebyte[count]);
                }
            }
            else
            {
                // An empty body is sent as the zero field alone, "000" or "00000", followed by no
                // body bytes.
                string menageontent = "0".PadLeft(dataLength, '0');

                list.AddRange(Encoding.UTF8.GetBytes(menageontent));
            }

            #region 添加结尾判断符
            // The same marker text is what the core sender's receive loop looks for in replies.
            string eof = "<Data_EOF>";

            byte[] Eof = System.Text.Encoding.UTF8.GetBytes(eof);

            for (int count = 0; count < Eof.Length; count++)
            {
                list.Add(Eof[count]);
            }
            #endregion

            return list;
        }
        #endregion

        #region Send_ServiceRequest 向服务端发送请求


        /// <summary>
        /// Old-framing overload that drops the reply body.
        /// </summary>
        private bool Send_ServiceRequest(string IpAddress, byte[] sendbuffer, out int State, out int Daty, out int Count, int timeOut = 10000)
        {
            string receiveStr = "";
            return Send_ServiceRequest(IpAddress, sendbuffer, out State, out Daty, out Count, out receiveStr, timeOut);
        }

        /// <summary>
        /// Old-framing overload that returns State and the body but drops Daty and Count.
        /// </summary>
        private bool Send_ServiceRequest(string IpAddress, byte[] sendbuffer, out int State, out string msg, int timeOut = 10000)
        {
            int Daty = 0;
            int Count = 0;
            return Send_ServiceRequest(IpAddress, sendbuffer, out State, out Daty, out Count, out msg, timeOut);
        }

        /// <summary>
        /// Fixes the length-field width at 3 when reading the reply, the width Get_RequestMessage
        /// uses.
        /// </summary>
        private bool Send_ServiceRequest(string IpAddress, byte[] sendbuffer, out int State, out int Daty, out int Count, out string msg, int timeOut = 10000)
        {
            return Send_ServiceRequest(IpAddress, sendbuffer, 3, out State, out Daty, out Count, out msg, timeOut);
        }

        /// <summary>
        /// New-framing overload that returns State and the body; the payment requests call it with
        /// their longer timeouts.
        /// </summary>
        private bool Send_NewServiceRequest(string IpAddress, byte[] sendbuffer, out int State, out string msg, int timeOut = 10000)
        {
            int Daty = 0;
            int Count = 0;
            return Send_NewServiceRequest(IpAddress, sendbuffer, out State, out Daty, out Count, out msg, timeOut);
        }

        private bool Send_NewServiceRequest(string IpAddress, byte[] sendbuffer, out int State, out int Daty, out int Count, out string msg, int timeOut = 10000)
        {
            // Fixes the width at 5, the width Get_NewRequestMessage uses, so replies to
            // new-framing requests are read with 5-digit length fields.
            return Send_ServiceRequest(IpAddress, sendbuffer, 5, out State, out Daty, out Count, out msg, timeOut);
        }

        /// <summary>
        /// 向服务端发送请求。
        /// </summary>
        /// <param name="IpAddress">IP</param>
        /// <param name="sendbuffer">发送内容</param>
        /// <param name="State">返回值，发送状态</param>
        /// <param name="Daty">返回值，数据</param>
        /// <param name="Count">返回值，图片张数</param>
        /// <returns></returns>
        private bool Send_ServiceRequest(string IpAddress, byte[] sendbuffer,int dataLength, out int State, out int Daty, out int Count, out string msg, int timeOut = 10000)
        {
            // Every out value starts at -1 or "", so a failure before the reply is parsed leaves
            // these values in place; the method returns true once the receive loop ends, and false
            // on any exception.
            State = -1;
            Daty = -1;
            Count = -1;
            msg = "";
            bool returnBol = false;
            // A fresh IPv4 TCP socket is made for each call and disposed in finally; no connection
            // is reused.
            System.Net.Sockets.Socket sender = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                // IpAddress must be a literal address; a host name makes Parse throw, and the call
                // returns false.
                IPAddress ipAddr = IPAddress.Parse(IpAddress);

                IPEndPoint localEndPoint = new IPEndPoint(ipAddr, ConfigInfo.SerciceTcpPort);

                // Only receives are given a timeout: a receive that waits longer than timeOut
                // milliseconds throws SocketException, which ends the call with false. No timeout
                // is set here for Connect or Send.
                sender.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, timeOut);

                sender.Connect(localEndPoint);

                // The whole request goes out in one Send call.
                sender.Send(sendbuffer, sendbuffer.Length, SocketFlags.None);

                LogFile.WriteLogMessage(string.Format("发送服务端{0}:{1}数据请求:{2}", IpAddress, ConfigInfo.SerciceTcpPort, sendbuffer[0]));

                if (sender.Connected)
                {
                    // A 64 KiB scratch buffer for each Receive; it is later replaced by the exact
                    // reply bytes.
                    Byte[] buffer = new Byte[0x10000];

                    List<byte> list = new List<byte>();

                    string receiveStr = string.Empty;
                    bool recviceAllData = false;
                    // Reads until a marker appears or the peer closes. The whole accumulated list
                    // is decoded on each pass, so a marker split across two reads is still found.
                    while (true)
                    {
                        if (sender == null)
                        {
                            break;
                        }
                        //每次接收缓存大小个字节数
                        int count = sender.Receive(buffer, buffer.Length, SocketFlags.None);

                        //如果对方网络上已经关闭那么就退出
                        if (count == 0)
                            break;

                        //将收到的信息写入到集合中
                        for (int Messagecount = 0; Messagecount < count; Messagecount++)
                        {
                            list.Add(buffer[Messagecount]);
                        }

                        //判断结尾符
                        receiveStr += System.Text.Encoding.UTF8.GetString(list.ToArray());
                        // <Data_EOF> is tested first: such a reply is acknowledged by sending
                        // <OK_EOF> back and is later treated as image data, while a reply
                        // containing <OK_EOF> is an ordinary command reply.
                        if (receiveStr.IndexOf("<Data_EOF>") > -1)
                        {
                            //收到传送结束标志
                            sender.Send(Encoding.UTF8.GetBytes("<OK_EOF>"));
                            recviceAllData = true;
                            break;
                        }
                        else if (receiveStr.IndexOf("<OK_EOF>") > -1)
                        {
                            //收到所有数据返回标志
                            break;
                        }
                    }
                    // Also reached when the peer closed without sending a marker; an empty reply
                    // then fails at list[0] below, and the catch turns the result into false.
                    returnBol = true;
                    buffer = list.ToArray();
                    // Replies ended by <OK_EOF> are decoded by their first byte, the reply type;
                    // replies ended by <Data_EOF> are handed whole, marker included, to
                    // CaptureImagesInfo.Save_Image.
                    if (!recviceAllData)
                    {
                        //判断命令类型
                        switch (list[0])
                        {
                            #region 检测加密狗 3
                            case 3:
                                State = list[1];
                                // ToInt32 reads the first 4 bytes of each slice, so Daty comes
                                // from bytes 2..5 and Count from bytes 6..9.
                                byte[] datymax = buffer.Skip<byte>(2).Take<byte>(5).ToArray<byte>();
                                byte[] countmax = buffer.Skip<byte>(6).Take<byte>(9).ToArray<byte>();
                                // BitConverter reads in the machine's byte order; a reply shorter
                                // than 10 bytes makes ToInt32 throw, and the call returns false.
                                Daty = BitConverter.ToInt32(datymax, 0);
                                Count = BitConverter.ToInt32(countmax, 0);
                                break;
                            #endregion
                            #region 获取后台服务是否启动成功 7

                            case 7:
                                State = list[1];
                                break;
                            #endregion
                            #region 查询服务端加密狗编号 9
                            case 9:
                                State = list[1];
                                // The serial is exactly 10 bytes at offsets 10 to 19, decoded as
                                // UTF-8; a shorter reply throws, and DogSerial keeps its old
                                // value.
                                DogSerial = Encoding.UTF8.GetString(buffer, 10, 10);
                                break;

                            #endregion
                            #region 加密狗注册 10
                            case 10:
                                State = list[1];
                                break;
                            #endregion
                            #region 上传PM1.5信息 11
                            case 11:
                                State = list[1];
                                break;
                            #endregion
                            #region 验证是否为成功获取会员卡信息
                            case 102:
                                State = list[1];
                                break;
                            #endregion
                            #region 获取服务端二维码
                            case 103:
                                {
                                    State = list[1];
                                    // Layout is [type][State][length digits][body]: at width 3,
                                    // the reply [103][1]"005"hello<OK_EOF> gives State 1 and msg
                                    // "hello". Unlike the default case, a malformed length here
                                    // throws out of the switch, and the call returns false.
                                    int menageontentConten = int.Parse(Encoding.UTF8.GetString(buffer, 2, dataLength));
                                    msg = Encoding.UTF8.GetString(buffer, 2 + dataLength, menageontentConten);
                                    break;
                                }
                            #endregion
                            #region 远程发送地感状态
                            case 104:
                                {
                                    State = list[1];
                                    break;
                                }
                            #endregion
                            #region 服务端返回的字符串信息
                            case 105:
                                {
                                    // Type 105 has no State byte and no length field: the body is
                                    // everything between the type byte and the 8-byte <OK_EOF>, so
                                    // [105]"abc"<OK_EOF> (12 bytes) gives 12-1-8 = 3 and msg
                                    // "abc", while State stays -1.
                                    byte[] Eof = Encoding.UTF8.GetBytes("<OK_EOF>");
                                    int menageontentConten = list.ToArray().Length - 1 - Eof.Length;
                                    msg = Encoding.UTF8.GetString(buffer, 1, menageontentConten);
                                    break;
                                }
                            #endregion
                            default:
                                #region 不需要返回处理
                                try
                                {
                                    // Same layout as type 103, but all errors are swallowed: a
                                    // one-byte reply leaves State at -1, and a bad length field
                                    // leaves msg empty.
                                    State = list[1];
                                    // At width 5 the reply [20][1]"00000"<OK_EOF> passes this
                                    // check (7 <= 15), parses length 0, and gives State 1 with msg
                                    // "".
                                    if ((2 + dataLength) <= buffer.Length)
                                    {
                                        var menageontent = int.Parse(Encoding.UTF8.GetString(buffer, 2, dataLength));
                                        if (menageontent > 0)
                                        {
                                            msg = Encoding.UTF8.GetString(buffer, 2 + dataLength, menageontent); 
                                        }
                                    }
                                }
                                catch { }
                                #endregion 不需要返回处理
                                break;
                        }
                    }
                    else
                    {
                        // Image replies skip the switch, so State, Daty and Count stay -1 while
                        // the call still returns true.
                        new CaptureImagesInfo().Save_Image(list.ToArray());
                    }
                    // For request type 105, the connection-string request, the logged body is
                    // replaced by asterisks.
                    LogFile.WriteLogMessage(string.Format("收到服务端{0}:{1}数据返回:命令号{2}-->数据内容{3}", IpAddress, ConfigInfo.SerciceTcpPort, list[0], sendbuffer[0] == 105 ? "******" : msg));
                }
            }
            catch (SocketException e)
            {
                // Socket errors, including a receive timeout and a refused connection, are logged
                // and give false.
                LogFile.WriteErrorLogMessage("发送服务端数据socket套接字错误," + e.ToString());
                returnBol = false;
            }
            catch (Exception e)
            {
                LogFile.WriteErrorLogMessage("发送服务端数据异常,服务端IP:" + IpAddress + " | " + e.ToString());
                returnBol = false;
            }
            finally
            {
                if (sender != null)
                {
                    // Dispose closes the socket without a Shutdown call, unlike the
                    // string-returning sender below.
                    sender.Dispose();
                    sender = null;
                }
            }

            return returnBol;

        }

        #region 获取会员卡信息
        /// <summary>
        /// 获取会员卡信息
        /// </summary>
        /// <param name="cardCode"></param>
        /// <returns></returns>
        public string GetVipInfo(string cardCode)
        {
            string resultStr = "";
            try
            {
                LogFile.WriteLogMessage("客户端向服务发起获取会员卡信息请求，卡号：" + cardCode);
                // Command 75 with the card number as body and 3-digit framing, sent through the
                // string-returning sender.
                List<byte> list = Get_RequestMessage("75", cardCode);
                string resiceStr = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray());
                LogFile.WriteLogMessage("客户端收到服务返回会员卡信息请求，卡号：" + cardCode + ";内容：" + resiceStr);
                // A reply equal to STR_NULLOREMPTY becomes ""; the sender itself returns "" on any
                // failure, so "" stands for both no data and no answer.
                if (resiceStr != STR_NULLOREMPTY)
                    resultStr = resiceStr;
            }
            catch (Exception e)
            {
                LogFile.WriteErrorLogMessage("客户端向服务获取云猴自动放行接口处理异常" + e.ToString());
            }
            return resultStr;
        }
        #endregion

        /// <summary>
        /// 向服务端发送请求。
        /// </summary>
        /// <param name="IpAddress">IP</param>
        /// <param name="sendbuffer">发送内容</param>
        /// <returns></returns>
        private string Send_ServiceRequest(string IpAddress, byte[] sendbuffer)
        {
            // Returns the reply body, or "" on any error; there is no State and there are no out
            // values.
            string recviceStr = string.Empty;
            System.Net.Sockets.Socket sender = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                IPAddress ipAddr = IPAddress.Parse(IpAddress);

                IPEndPoint localEndPoint = new IPEndPoint(ipAddr, ConfigInfo.SerciceTcpPort);

                // Uses a fixed 10 s receive timeout.
                sender.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10000);

                sender.Connect(localEndPoint);

                sender.Send(sendbuffer, sendbuffer.Length, SocketFlags.None);

                LogFile.WriteLogMessage("向服务端发送数据请求:" + sendbuffer[0]);

                if (sender.Connected)
                {
                    Byte[] buffer = new Byte[0x10000];

                    List<byte> list = new List<byte>();

                string receiveStr = string.Empty;
                // Unlike the core sender, only <OK_EOF> ends the loop early, and no
                // acknowledgement is sent back.
                while (true)
                {
                    if (sender == null)
                    {
                        break;
                    }

                    //每次接收缓存大小个字节数
                    int count = sender.Receive(buffer, buffer.Length, SocketFlags.None);

                    //如果对方网络上已经关闭那么就退出
                    if (count == 0)
                        break;

                    //将收到的信息写入到集合中
                    for (int Messagecount = 0; Messagecount < count; Messagecount++)
                    {
                        list.Add(buffer[Messagecount]);
                    }

                    //判断结尾符
                    receiveStr += System.Text.Encoding.UTF8.GetString(list.ToArray());
                    if (receiveStr.IndexOf("<OK_EOF>") > -1)
                    {
                        break;
                    }
                }

                byte[] bytes = list.ToArray();
                // The reply layout differs from the core sender: [type][3 length digits][body],
                // with no State byte. For example, [75]"005"hello<OK_EOF> gives "hello". A short
                // or malformed reply throws, and the method returns "".
                int dataLength = int.Parse(Encoding.UTF8.GetString(bytes, 1, 3));
                recviceStr = Encoding.UTF8.GetString(bytes, 4, dataLength);
                EndPoint iep = sender.RemoteEndPoint;
                IPEndPoint ip = (IPEndPoint)iep;
                string clientIP = ip.Address.ToString();
                string clientPort = ip.Port.ToString();
                LogFile.WriteLogMessage("收到:" + clientIP + ":" + clientPort + "\n" + list[0] + ";" + recviceStr);
                }
            }
            catch (SocketException e)
            {
                LogFile.WriteLogMessage("客户端socket套接字错误," + e.ToString());
            }
            catch (Exception e)
            {
                LogFile.WriteLogMessage("客户端发送服务请求失败，服务IP:" + IpAddress + " | " + e.ToString());
            }
            finally
            {
                if (sender != null)
                {
                    // Shutdown runs before Dispose only while the socket still reports a
                    // connection.
                    if (sender.Connected)
                        sender.Shutdown(SocketShutdown.Both);
                    sender.Dispose();
                    sender = null;
                }
            }
            return recviceStr;
        }

        #region 向服务发送通知更新数据表缓存
        /// <summary>
        /// 更新数据表缓存
        /// </summary>
        /// <param name="tableName">表名</param>
        public void UpdateTableCacle(object tableName)
        {
            // Command 100 with the table name as body; the same packet is reused on every try.
            List<byte> list = Get_RequestMessage("100", tableName.ToString());
            int State = 0;

            // Up to four attempts, with a 1 s pause after each failure including the last; if all
            // four fail, the caller is blocked for about 4 s plus the connect and receive time of
            // each attempt.
            for (int i = 0; i < 4; i++)
            {
                bool isOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
                LogFile.WriteLogMessage("【【更新缓存】】发送服务更新对应表缓存消息，返回"+ isOk+ "发送tableName："+ tableName);
                if (isOk)
                    break;
                System.Threading.Thread.Sleep(1000);
            }
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// 发送服务端数据请求返回数据设置为-1条
        /// </summary>
        public int daty = -1;
        /// <summary>
        /// 发送服务端数据请求返回数据设置为-1张
        /// </summary>
        public int count = -1;

        #region 上传出入口记录

        /// <summary>
        /// 上传出入口记录
        /// </summary>
        /// <param name="UpLoadInRecordsInfos"></param>
        public void UploadInOutRecordsToYouCaiService(object UpLoadInRecordsInfos)
        {
            bool isUpOk = false;
            // A null argument casts to null and is skipped by the check below; an object of any
            // other type throws InvalidCastException.
            SendDataToYouCai tempSendDataToYouCai = (SendDataToYouCai)UpLoadInRecordsInfos;
            if (tempSendDataToYouCai != null)
            {
                //序列化
                string tranString = JsonConvert.SerializeObject(tempSendDataToYouCai);
                // Serialized with Newtonsoft defaults, without the k__BackingField cleanup used on
                // the JSONConvert paths, and sent as command 101; the result is not used.
                List<byte> list = Get_RequestMessage("101", tranString.ToString());
                int State = 0;
                isUpOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            }
        }

        #endregion
        /// <summary>
        /// 发送有才车场费用
        /// </summary>
        /// <returns></returns>
        public bool SendYouCaiPayInfo(string aountNo, string CarCode, DateTime InTime, DateTime OutTime, string PayType, int amount, out string resMessage)
        {
            bool isUpOk = false;
            // Fields are joined by '@'; both DateTime values use the current culture's default
            // ToString format, not the fixed yyyy-MM-dd HH:mm:ss used elsewhere.
            string payInfo = aountNo + "@" + CarCode + "@" + InTime.ToString() + "@" + OutTime + "@" + PayType + "@" + amount;
            List<byte> list = Get_RequestMessage("103", payInfo);

            int State = 0;
            // A type-103 reply carries State and a length-prefixed message read at width 3, which
            // lands in resMessage; the return value depends only on State being 1.
            bool isOk=Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out resMessage);
            if (State == 1)
                isUpOk = true;
            return isUpOk;
        }

        /// <summary>
        /// 发送有才车场费用查询接口
        /// </summary>
        /// <returns></returns>
        public bool SendYouCaiQureyPayInfo(string acountNo, string CarCode, DateTime InTime, decimal ReceivableAmount, int ParkingLoteID)
        {
            bool isUpOk = false;
            // Same '@' format as SendYouCaiPayInfo, with the amount as decimal text in the current
            // culture, sent under command 104.
            string queryInfo = acountNo + "@" + CarCode + "@" + InTime.ToString() + "@" + ReceivableAmount + "@" + ParkingLoteID;
            List<byte> list = Get_RequestMessage("104", queryInfo);

            int State = 0;
            bool isOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            // Type-104 replies set only State, and true requires State 1.
            if (State == 1)
                isUpOk = true;
            return isUpOk;
        }

        /// <summary>
        /// 向服务器请求数据库链接字符串
        /// </summary>
        /// <returns></returns>
        public bool GetConnectionStringByHeart()
        {
            bool result = false;
            try
            {
                #region 优先检验appSetting是否有数据库信息
                // A ConnectionString key in appSettings takes priority: it is stored in the static
                // DbHelperMySQL.connectionString, and the service is not contacted.
                if (ConfigurationManager.AppSettings["ConnectionString"] != null)
                {
                    RALNONO_Parking.DBUtility.DbHelperMySQL.connectionString = ConfigurationManager.AppSettings["ConnectionString"];
                    return true;
                }
                #endregion

                int State = 0;
                // Command 105 with an empty body; a type-105 reply yields its raw body, and
                // because the request type is 105 the body is kept out of the log.
                List<byte> list = Get_RequestMessage("105", "");
                // A failed request gives "": the method returns false and keeps the stored string.
                string connectionString;
                Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count, out connectionString);
                if (!string.IsNullOrEmpty(connectionString))
                {
                    // Stores the received text in the static DbHelperMySQL.connectionString.
                    RALNONO_Parking.DBUtility.DbHelperMySQL.connectionString = connectionString;
                    result = true;
                }
                else
                    result = false;
            }
            catch (Exception e)
            {
                // An exception is logged, and result stays false.
                LogFile.WriteErrorLogMessage("获取数据库连接字符串异常" + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// 非秘密支付接口
        /// </summary>
        /// <param name="nonSecretPay"></param>
        /// <returns></returns>
        public bool SendNonSecretPay(CommonData.NonSecretPay nonSecretPay)
        {
            bool isUpOk = false;
            string payJson = Newtonsoft.Json.JsonConvert.SerializeObject(nonSecretPay);
            // A Newtonsoft JSON body under command 106 with 3-digit framing; a type-106 reply goes
            // through the default parse, and only State 1 returns true.
            List<byte> list = Get_RequestMessage("106", payJson);
            int State = 0;
            bool isOk = Send_ServiceRequest(ModelInfo.ServiceIP, list.ToArray(), out State, out daty, out count);
            if (State == 1)
                isUpOk = true;
            return isUpOk;
        }
    }
}
