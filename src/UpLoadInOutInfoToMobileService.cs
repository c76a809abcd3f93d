/*
 * Hands parking entry and exit records, and their plate images, to background threads for upload
 * to a remote service, and resends failed image uploads on a timer. UpLoadInOutRecords builds a
 * record payload and passes it to Send_MobileServerMessage on a new thread. UpLoadInOutImages
 * starts UpLoadParkingEntranceImge on its own thread. That method checks the network with
 * ConnectWebService, logs in through StartCarParkingEntrance when the shared LoginKeyWebservice is
 * empty, sends the image as Base64 and stores failures through tc_notuploadimagerecords.
 * TimingUpLoadParkingImageRecords loops forever, and after each interval runs
 * UploadAgainParkingImage and the record and plate-correction retries of Send_MobileServerMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Util;
using RALNONO_Parking.Commons;
using RALNONO_Parking.BLL;
using RALNONO_Parking.Model;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace ObviTix
{
    /// <summary>
    /// All members are static, so the login key and the retry flag are shared by every thread this
    /// class starts and by the timer loop.
    /// </summary>
    public class UpLoadInOutInfoToMobileService
    {
        //停车助手校验key
        public static string LoginKeyWebservice;

        //上传图片时是否正在从未上传的表中取记录重新上传
        public static bool UploadingAgainImage = false;

        /// <summary>
        /// 上传进出记录信息
        /// </summary>
        /// <param name="IsInOut"></param>
        /// <param name="ImagePath"></param>
        /// <param name="InID"></param>
        /// <param name="CarCode"></param>
        /// <param name="InOrOutTime"></param>
        public static bool UpLoadInOutRecords(string IsInOut, int InID, string CarCode, string InOrOutTime, string ImagePath)
        {
            // Stays false if anything throws. It becomes true once the upload thread has been
            // started, which does not mean the upload succeeded.
            bool result = false;
            try
            {
                //进场
                if (IsInOut == "0")
                {
                    // An entry record needs a time, an image and a plate. Any empty one is logged
                    // and rejected before a thread is started.
                    if (InOrOutTime == "" || ImagePath == "" || CarCode == "")
                    {
                        LogFile.WriteLogMessage(string.Format("上传进进场记录到云平台为空,进出时间:{0},图片路径:{1},车牌号码:{2}", InOrOutTime, ImagePath, CarCode));
                        return false;
                    }
                    // Keeps the text after the last backslash, for example "\Images\20\a.jpg"
                    // gives pathLength 11 and Substring(11, 5) = "a.jpg". With no backslash,
                    // LastIndexOf returns -1, pathLength is 0 and the whole string is kept.
                    int pathLength = ImagePath.LastIndexOf('\\') + 1;
                    string fileName = ImagePath.Substring(pathLength, ImagePath.Length - pathLength);

                    UpLoadInRecordsInfo UpLoadInfo = new UpLoadInRecordsInfo();
                    UpLoadInfo.imgName = fileName;
                    // Parses the given time in the current culture and rewrites it as a 24-hour
                    // "yyyy-MM-dd HH:mm:ss" string. Text that cannot be parsed throws, lands in
                    // the catch, and the method returns false.
                    UpLoadInfo.inTime = DateTime.Parse(InOrOutTime).ToString("yyyy-MM-dd HH:mm:ss");
                    UpLoadInfo.licensePlateNumber = CarCode;
                    // Key and park id are read from Send_MobileServerMessage at the moment of this
                    // call, not when the thread runs.
                    UpLoadInfo.key = Send_MobileServerMessage.LoginKey;
                    UpLoadInfo.parkId = Send_MobileServerMessage.parkId;
                    UpLoadInfo.record_id = InID.ToString();

                    // The send runs on a background thread, so this method returns before it
                    // finishes, and the thread does not keep the process alive when the program
                    // exits.
                    Thread ThreadUpLoadInRecords = new Thread(new ParameterizedThreadStart(Send_MobileServerMessage.UpLoadInRecords));
                    ThreadUpLoadInRecords.IsBackground = true;
                    ThreadUpLoadInRecords.Start(UpLoadInfo);
                }
                else
                {
                    //出场
                    if (InOrOutTime == "" || CarCode == "")
                    {
                        LogFile.WriteLogMessage(string.Format("上传出场记录到云平台为空,进出时间:{0},,车牌号码:{1}", InOrOutTime, CarCode));
                        return false;
                    }
                    //进出场图片可能为空
                    string fileName = string.Empty;
                    // Exit images are optional, so an empty path leaves imgName as an empty string
                    // instead of rejecting the record.
                    if (ImagePath != "")
                    {
                        int pathLength = ImagePath.LastIndexOf('\\') + 1;
                        fileName = ImagePath.Substring(pathLength, ImagePath.Length - pathLength);
                    }
                    UpLoadOutRecordsInfo UpLoadInfo = new UpLoadOutRecordsInfo();
                    UpLoadInfo.imgName = fileName;
                    UpLoadInfo.outTime = DateTime.Parse(InOrOutTime).ToString("yyyy-MM-dd HH:mm:ss");
                    UpLoadInfo.licensePlateNumber = CarCode;
                    UpLoadInfo.key = Send_MobileServerMessage.LoginKey;
                    UpLoadInfo.parkId = Send_MobileServerMessage.parkId;
                    UpLoadInfo.record_id = InID.ToString();

                    Thread ThreadUpLoadOutRecords = new Thread(new ParameterizedThreadStart(Send_MobileServerMessage.UpLoadOutRecords));
                    ThreadUpLoadOutRecords.IsBackground = true;
                    ThreadUpLoadOutRecords.Start(UpLoadInfo);
                }
                // Both branches reach here only after their thread was started.
                result = true;
            }
            catch (Exception exp)
            {
                LogFile.WriteErrorLogMessage("上传进出记录到手机平台服务失败，" + exp.ToString());
            }

            return result;
        }

        /// <summary>
        ///  上传进出图片
        /// </summary>
        /// <param name="IsIn"></param>
        /// <param name="ImagePath"></param>
        /// <param name="InOutID"></param>
        public static void UpLoadInOutImages(string IsIn, string ImagePath, int InOutID)
        {
            string filePath = string.Empty;
            try
            {
                // An empty path returns before any thread is created, so nothing is stored for a
                // later retry.
                if (ImagePath == "")
                {
                    LogFile.WriteLogMessage(string.Format("上传进出图片到云平台图片路径为空"));
                    return;
                }

                // The stored path is appended directly to the program folder, so it is expected to
                // start with a backslash, for example "D:\Park" + "\Images\a.jpg".
                filePath = Application.StartupPath + ImagePath;
                // A missing file is only logged here. The thread still starts, and the worker logs
                // the missing file again without storing a retry row.
                if (!File.Exists(filePath))
                {
                    LogFile.WriteLogMessage(string.Format("上传进出图片到云平台图片路径不存在{0}", ImagePath));
                }

                UpLoadParkingEntranceImgeInfo UpLoadInfo = new UpLoadParkingEntranceImgeInfo();
                UpLoadInfo.IsIn = IsIn;
                UpLoadInfo.ImagePath = ImagePath;
                UpLoadInfo.InOutID = InOutID;

                Thread ThreadUpLoadRecords = new Thread(new ParameterizedThreadStart(UpLoadParkingEntranceImge));
                ThreadUpLoadRecords.IsBackground = true;
                ThreadUpLoadRecords.Start(UpLoadInfo);
            }
            catch (Exception exp)
            {
                LogFile.WriteErrorLogMessage("上传进出图片到手机平台服务失败，" + exp.ToString());
            }
        }

        /// <summary>
        /// 启动停车助手Webservice登录
        /// </summary>
        public static void StartCarParkingEntrance()
        {
            CarParkEntranceService.CarParkEntranceClient proxy = null;
            try
            {
                // When the service is unreachable, the key is cleared so the next caller knows to
                // log in again.
                if (!ConnectWebService())
                {
                    LoginKeyWebservice = string.Empty;
                    return;
                }
                proxy = new CarParkEntranceService.CarParkEntranceClient();

                // Each credential is encrypted with EncryptDecryptUtil before it is sent. The
                // returned key goes into the shared field, and an empty or null result only
                // produces a log line.
                LoginKeyWebservice = proxy.setLoginInfo(EncryptDecryptUtil.EncryptString(Send_MobileServerMessage.loginName),
                    EncryptDecryptUtil.EncryptString(Send_MobileServerMessage.loginPassword),
                    EncryptDecryptUtil.EncryptString(Send_MobileServerMessage.machineCode));
                if (string.IsNullOrEmpty(LoginKeyWebservice))
                {
                    LogFile.WriteLogMessage("获取停车助手webservice登录key失败");
                }
                else
                {
                    LogFile.WriteLogMessage("获取停车助手webservice登录key成功");
                }
                // Close runs only on the success path. The catch uses Abort instead, releasing the
                // client without a graceful close.
                proxy.Close();
            }
            catch (Exception exp)
            {
                if (proxy != null) proxy.Abort();
                LogFile.WriteErrorLogMessage("启动停车助手webservice登录失败," + exp.ToString());
            }
        }

        /// <summary>
        /// 检查上传图片webservice服务网络是否连通
        /// </summary>
        /// <returns></returns>
        public static bool ConnectWebService()
        {
            // Starts as true, so when no service address is configured the method only logs and
            // reports the service as reachable.
            bool Result = true;
            if (ConfigInfo.UpLoadImageWebServiceIP != "")
            {
                string ip = ConfigInfo.UpLoadImageWebServiceIP;
                try
                {

                    // Parsing only tests whether the setting is an IP literal. The parsed value is
                    // discarded, and a failure falls into the host-name branch.
                    IPAddress CheckIP = IPAddress.Parse(ip);
                }
                catch
                {
                    //ip格式为域名，解析获取其实际ip用Ping检查网络
                    IPHostEntry ipRes = Dns.GetHostEntry(ip);
                    // Uses the first resolved address. A failed lookup throws out of this method,
                    // because this catch block has no handler of its own, and the exception
                    // reaches the caller.
                    ip = ipRes.AddressList[0].ToString();
                }

                // The result of the network test alone decides the return value when an address is
                // configured.
                if (Host.TestNetConnected(ip, 200, 3))
                {
                    Result = true;
                }
                else
                {
                    Result = false;
                }

                if (Result == false)
                {
                    LogFile.WriteLogMessage("无法连接上传图片服务webservice," + ip);
                }
            }
            else
            {
                LogFile.WriteLogMessage("上传图片webservice服务ip为空");
            }

            return Result;
        }

        /// <summary>
        /// 上传进出图片
        /// </summary>
        /// <param name="objUpLoadInfo"></param>
        public static void UpLoadParkingEntranceImge(object objUpLoadInfo)
        {
            RALNONO_Parking.BLL.tc_notuploadimagerecords Notuploadimagerecordsbll = new RALNONO_Parking.BLL.tc_notuploadimagerecords();

            // The thread argument must be an UpLoadParkingEntranceImgeInfo. The cast happens
            // outside the try.
            UpLoadParkingEntranceImgeInfo UpLoadInfo = (UpLoadParkingEntranceImgeInfo)objUpLoadInfo;
            CarParkEntranceService.CarParkEntranceClient proxy = null;

            //发送图片信息
            try
            {
                //webservice不成功则保存到数据库
                if (!ConnectWebService())
                {
                    // Stores the image for the timer retry, with IsIn parsed to an int, so a
                    // non-numeric IsIn throws here.
                    Notuploadimagerecordsbll.Add(int.Parse(UpLoadInfo.IsIn), UpLoadInfo.InOutID, UpLoadInfo.ImagePath);
                    //未成功连接过一次则置为空重新获取
                    LoginKeyWebservice = string.Empty;
                    return;
                }
                //连接成功前面没有登录则先登录
                if (string.IsNullOrEmpty(LoginKeyWebservice))
                {
                    // Tries to get a key first. If that fails, the key stays empty and the entry
                    // branch below stores the row instead of sending.
                    StartCarParkingEntrance();
                }
                proxy = new CarParkEntranceService.CarParkEntranceClient();
                //获取图片名
                int pathLength = UpLoadInfo.ImagePath.LastIndexOf("\\") + 1;
                string FileName = UpLoadInfo.ImagePath.Substring(pathLength, UpLoadInfo.ImagePath.Length - pathLength);

                //Base64String编码后的图片
                string ImageBase64String = string.Empty;

                string filePath = Application.StartupPath + UpLoadInfo.ImagePath;
                // A file missing at send time is only logged, with no retry row. An existing file
                // is read whole and Base64-encoded, which grows it by about a third.
                if (File.Exists(filePath))
                {
                    byte[] imgBytesIn = FileClass.Read_File(filePath);
                    ImageBase64String = System.Convert.ToBase64String(imgBytesIn);

                    string inOut = string.Empty;
                    //进场
                    if (UpLoadInfo.IsIn == "0")
                    {
                        if (!string.IsNullOrEmpty(LoginKeyWebservice))
                        {
                            //进出状态，entrance入场，exit出场
                            inOut = "entrance";
                            int ResultOut = proxy.uploadParkingEntranceImges(UpLoadInfo.InOutID, FileName, inOut, ImageBase64String, LoginKeyWebservice);
                            LogFile.WriteLogMessage(string.Format("上传停车助手图片返回值:{0},进出状态:{1},图片路径:{2},进出记录ID:{3}", ResultOut
                                , UpLoadInfo.IsIn, UpLoadInfo.ImagePath, UpLoadInfo.InOutID));
                            // Any return other than 1 stores the image for retry. A return of -10
                            // also forces a fresh login so the next send gets a new key.
                            if (ResultOut != 1)
                            {
                                Notuploadimagerecordsbll.Add(int.Parse(UpLoadInfo.IsIn), UpLoadInfo.InOutID, UpLoadInfo.ImagePath);
                            }
                            if (ResultOut == -10)
                            {
                                StartCarParkingEntrance();
                            }
                        }
                        else
                        {
                            // Without a key, the image is stored and a login is attempted, so a
                            // later timer pass can send it.
                            Notuploadimagerecordsbll.Add(int.Parse(UpLoadInfo.IsIn), UpLoadInfo.InOutID, UpLoadInfo.ImagePath);
                            StartCarParkingEntrance();
                        }
                    }
                }
                else
                {
                    LogFile.WriteLogMessage("没有找到对应的车牌图片路径，" + filePath);
                }
                proxy.Close();
            }
            catch (Exception exp)
            {
                // Any exception, including a failed connectivity check or file read, stores the
                // image for retry before the client is aborted.
                Notuploadimagerecordsbll.Add(int.Parse(UpLoadInfo.IsIn), UpLoadInfo.InOutID, UpLoadInfo.ImagePath);
                LogFile.WriteErrorLogMessage("上传停车助手图片失败，" + exp.ToString());
                if (proxy != null) proxy.Abort();
            }
        }

        /// <summary>
        /// 上传未上传完成的记录
        /// </summary>
        public static void UploadAgainParkingImage()
        {
            // The flag is set before any work and cleared in the finally block, even on the early
            // return for an empty table. While it is set, the timer loop skips its image pass.
            UploadingAgainImage = true;
            CarParkEntranceService.CarParkEntranceClient proxy = null;
            try
            {
                proxy = new CarParkEntranceService.CarParkEntranceClient();
                RALNONO_Parking.BLL.tc_notuploadimagerecords Notuploadimagerecordsbll = new RALNONO_Parking.BLL.tc_notuploadimagerecords();
                // Fetches a batch of stored rows. A null or empty result ends the pass.
                List<RALNONO_Parking.Model.tc_notuploadimagerecords> listNotuploadimagerecords = Notuploadimagerecordsbll.GetModelList(100, "", "RecordID");
                if (listNotuploadimagerecords == null || listNotuploadimagerecords.Count == 0)
                {
                    return;
                }
                // For each row, entry images are resent and deleted only when the service returns
                // 1. Exit rows, and rows whose file is gone, are deleted without sending, so only
                // failed entry rows survive to the next pass.
                for (int i = 0; i < listNotuploadimagerecords.Count; i++)
                {
                    //获取图片名
                    int pathLength = listNotuploadimagerecords[i].ImgName.LastIndexOf("\\") + 1;
                    string FileName = listNotuploadimagerecords[i].ImgName.Substring(pathLength, listNotuploadimagerecords[i].ImgName.Length - pathLength);

                    //Base64String编码后的图片
                    string ImageBase64String = string.Empty;
                    string filePath = Application.StartupPath + listNotuploadimagerecords[i].ImgName;
                    if (File.Exists(filePath))
                    {
                        byte[] imgBytesIn = FileClass.Read_File(filePath);
                        ImageBase64String = System.Convert.ToBase64String(imgBytesIn);

                        string inOut = string.Empty;
                        //进场
                        if (listNotuploadimagerecords[i].InOut == 0)
                        {
                            //进出状态，entrance入场，exit出场
                            inOut = "entrance";
                            // Uses the shared key as it is, without checking it. A null
                            // InOutRecordID makes .Value throw, which ends the whole pass through
                            // the catch.
                            int ResultOut = proxy.uploadParkingEntranceImges(listNotuploadimagerecords[i].InOutRecordID.Value, FileName, inOut, ImageBase64String, LoginKeyWebservice);
                            LogFile.WriteLogMessage(string.Format("重新上传停车助手图片返回值:{0},进出状态:{1},图片路径:{2},进出记录ID:{3}", ResultOut
                                , listNotuploadimagerecords[i].InOut, listNotuploadimagerecords[i].ImgName, listNotuploadimagerecords[i].InOutRecordID));
                            if (ResultOut == 1)
                            {
                                Notuploadimagerecordsbll.Delete(listNotuploadimagerecords[i].RecordID);
                            }
                        }
                        else
                        {
                            Notuploadimagerecordsbll.Delete(listNotuploadimagerecords[i].RecordID);
                        }
                    }
                    else
                    {
                        Notuploadimagerecordsbll.Delete(listNotuploadimagerecords[i].RecordID);
                        LogFile.WriteLogMessage("重新上传没有找到对应的车牌图片路径，" + filePath);
                    }
                }
            }
            catch (Exception exp)
            {
                LogFile.WriteErrorLogMessage("重新上传停车助手图片失败," + exp.ToString());
            }
            finally
            {
                UploadingAgainImage = false;
                // The client is closed in finally on every path, including errors.
                if (proxy != null) proxy.Close();
            }
        }

        /// <summary>
        /// 定时重新上传手机端记录
        /// </summary>
        public static void TimingUpLoadParkingImageRecords(object objUploadMobileIntervalTime)
        {
            // The argument must be a boxed int of minutes, for example 5 gives a sleep of 5 * 60 *
            // 1000 = 300000 ms.
            int UploadMobileIntervalTime = (int)objUploadMobileIntervalTime;
            // The loop never ends on its own; it sleeps first, so nothing is retried until one
            // full interval after start. An exception ends only the current pass; the next pass
            // retries after the next interval.
            while (true)
            {
                try
                {
                    //重新上传
                    Thread.Sleep(UploadMobileIntervalTime * 60 * 1000);
                    //上一次未上传结束无需进行本次上传
                    if (!UploadingAgainImage)
                    {
                        // When no key is held, this pass only logs in, and stored images wait for
                        // the next interval.
                        if (ConnectWebService())
                        {
                            //未登录则登录
                            if (string.IsNullOrEmpty(LoginKeyWebservice))
                                StartCarParkingEntrance();
                            else
                                UploadAgainParkingImage();
                        }
                    }

                    //重新上传进出记录
                    if (!Send_MobileServerMessage.UploadingAgainRecords)
                    {
                        // Same pattern for stored records: check the socket, log in if there is no
                        // key, otherwise resend. The service's own flag skips the pass while a
                        // previous one is still running.
                        if (Send_MobileServerMessage.StartSocketConnect())
                        {
                            //未登录则登录
                            if (string.IsNullOrEmpty(Send_MobileServerMessage.LoginKey))
                                Send_MobileServerMessage.Login();
                            else
                                Send_MobileServerMessage.UplaodAgainParkingRecords();
                        }
                    }

                    //重新上传修正车牌
                    if (!Send_MobileServerMessage.UploadingAgainCorrectCarcodes)
                    {
                        // The socket check runs again for plate corrections, so each of the three
                        // retries is decided on its own.
                        if (Send_MobileServerMessage.StartSocketConnect())
                        {
                            //未登录则登录
                            if (string.IsNullOrEmpty(Send_MobileServerMessage.LoginKey))
                                Send_MobileServerMessage.Login();
                            else
                                Send_MobileServerMessage.UplaodAgainCorrectCarcodes();
                        }
                    }

                }
                catch (Exception exp)
                {
                    // Logging here keeps the loop alive, so the next interval tries again.
                    LogFile.WriteErrorLogMessage("定时重新上传图片和记录失败，" + exp.ToString());
                }
            }
        }
    }
}
