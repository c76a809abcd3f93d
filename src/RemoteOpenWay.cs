/*
 * Opens a parking gate remotely and returns the result code, 0 meaning success. OpenGate first
 * gathers a plate number, trigger time and image for the channel. It takes them from a trigger
 * record if one is under five minutes old; otherwise it takes a fresh camera snapshot. It then
 * asks the channel's ticket box to open the gate and falls back to the channel's recognition
 * camera when that call does not return 0. The static camera objects are shared by every call to
 * this class.
 */
using RALNONO_Parking.Commons;
using RALNONO_Parking.Commons.VideoRecognition;
using RALNONO_Parking.Model;
using System;
using System.Threading;
using Util;

namespace ObviTix
{
    /// <summary>
    /// 远程遥控开闸
    /// </summary>
    public class RemoteOpenWay
    {
        /// <summary>
        /// Static instances shared by all calls, so snapshot and gate commands for every camera of
        /// a brand go through the same object.
        /// </summary>
        static RALNONO_Parking.BLL.tc_cartriggerrecords bll_Trigger = new RALNONO_Parking.BLL.tc_cartriggerrecords();
        static Dahua_Camera camera_dahua = new Dahua_Camera();
        static NewIdentify_Camera new_Camera = new NewIdentify_Camera();
        static CameraE cameraE = new CameraE();

        /// <summary>
        /// 控制闸开关
        /// </summary>
        /// <param name="model">通道</param>
        /// <param name="openType">开闸类型</param>
        /// <param name="model_trigger">触发登录记录</param>
        /// <param name="operatorID">开闸人</param>
        /// <param name="reason">原因</param>
        /// <returns></returns>
        public static int OpenGate(tc_channel model, OpenGateType openType, ref tc_cartriggerrecords model_trigger, int operatorID = 0, string reason = "")
        {
            // Stays -1 if an exception is thrown before either gate path returns.
            int ret = -1;

            try
            {
                // A zero operator ID means none was given, so the logged-in operator is used
                // instead.
                operatorID = operatorID == 0 ? OperatorInfo.Model_operator.OperatorID : operatorID;
                string imagePath = string.Empty;

                #region 取车牌、触发时间、图片

                string TriggerCarcode = "";
                DateTime? TriggerEvent = null;

                // The caller's ref variable is always replaced by the channel's latest trigger
                // record, even when that record is too old to be used below.
                model_trigger = bll_Trigger.GetModelByChannelID(model.ChannelID);
                // Only a trigger under 5 minutes old counts. For example, a trigger at 10:00 is
                // used at 10:04 but ignored at 10:06, which leaves the plate and time empty.
                if (model_trigger != null && (DateTime.Now - Convert.ToDateTime(model_trigger.TriggerDate)).TotalMinutes < 5)
                {
                    imagePath = model_trigger.CarImage;
                    TriggerCarcode = model_trigger.CarCode;
                    TriggerEvent = model_trigger.TriggerDate;
                    LogFile.WriteLogMessage("存在触发记录，从触发记录获取：" + imagePath);
                }

                // May be null when no cached camera matches the channel; SnapShot and
                // CameraOpenGate both handle that case.
                tc_recognitioncamera model_camera = TableDataCache.RecognitioncameraList.Find(b => b.CameraID == model.CameraID);
                // A snapshot is taken when there was no recent trigger, or when the recent trigger
                // stored no image.
                if (string.IsNullOrEmpty(imagePath))
                {
                    imagePath = SnapShot(model_camera);
                    LogFile.WriteLogMessage("触发记录未找到图片，相机抓拍获取：" + imagePath);
                }
                #endregion

                #region 遥控开闸

                // Any result other than 0, including the -1 from "no matching station", sends the
                // request to the camera path.
                ret = TicketBoxOpenGate(model, openType, imagePath, operatorID, TriggerCarcode, TriggerEvent, reason);
                if (ret != 0)
                {
                    ret = CameraOpenGate(model, openType, imagePath, model_camera, operatorID, TriggerCarcode, TriggerEvent, reason);

                    LogFile.WriteLogMessage("票箱开闸失败，相机开闸，返回：" + ret);
                }

                //写远程开闸日志
                LogFileCode.Write_UserActionLogs(OperatorInfo.Model_operator.OperatorID, "道闸控制事件，通道ID：" + model.ChannelID + ",OpenGateType:" + openType.ToString(), EnumActionType.远程操作);
                #endregion
            }
            catch (Exception exp)
            {
                // The exception is swallowed, so the caller sees whatever ret held when it was
                // thrown.
                LogFile.WriteErrorLogMessage("遥控开闸异常！" + exp.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 相机抓拍
        /// </summary>
        /// <param name="model_camera"></param>
        /// <returns></returns>
        private static string SnapShot(tc_recognitioncamera model_camera)
        {
            string imagePath = string.Empty;
            // Returns an empty path, so the gate command is sent without an image.
            if (model_camera == null)
            {
                return imagePath;
            }
            //抓拍
            if (model_camera.CameraBrandType == (int)CameraType.大华)
            {
                // Only this brand uses its own snapshot call. Every other brand goes through the
                // new-camera object in the else branch.
                if (camera_dahua.IsConnect(model_camera.CameraID.ToString()))
                {
                    imagePath = camera_dahua.SnapShot(model_camera.CameraID.ToString());
                }
                else
                {
                    LogFile.WriteLogMessage("相机未连，相机抓拍失败，CameraID：" + model_camera.CameraID.ToString());
                }
            }
            else
            {
                // Any brand that is not the one checked above is handled here, including brands
                // with their own object in CameraOpenGate.
                if (new_Camera.IsConnect(model_camera.CameraID.ToString()))
                {
                    imagePath = new_Camera.NoIdentifyCameraTrigger(model_camera.CameraID.ToString());
                }
                else
                {
                    LogFile.WriteLogMessage("相机未连，相机抓拍失败，CameraID：" + model_camera.CameraID.ToString());
                }
            }
            //写入上传资源服务器
            if (!string.IsNullOrEmpty(imagePath) && ConfigInfo.IsUpLoadImage)
            {
                Send_ServiceMessage SendService = new Send_ServiceMessage();
                // The upload runs on a background thread, so opening the gate does not wait for
                // it, and the thread does not keep the process alive on exit.
                Thread t = new Thread(new ParameterizedThreadStart(SendService.UpLoad_Image));
                t.IsBackground = true;
                t.Start(imagePath);
            }

            return imagePath;
        }

        /// <summary>
        /// 票箱开闸
        /// </summary>
        /// <param name="model"></param>
        /// <param name="openType"></param>
        /// <param name="imagePath"></param>
        /// <param name="operatorID"></param>
        /// <param name="TriggerCarcode"></param>
        /// <param name="TriggerEvent"></param>
        /// <param name="Reasons"></param>
        private static int TicketBoxOpenGate(tc_channel model, OpenGateType openType, string imagePath, int operatorID, string TriggerCarcode, DateTime? TriggerEvent, string Reasons)
        {
            // Returned unchanged when no station of type D, B or E is found for the channel, which
            // makes OpenGate fall back to the camera.
            int ret = -1;
            try
            {
                //1.遥控给指定的票箱
                pb_station model_station = TableDataCache.AllStationInfoList.Find(b => b.ChannelID == model.ChannelID && (b.StationType == "D" || b.StationType == "B" || b.StationType == "E"));
                // Find returns the first station that matches both the channel and one of the
                // three station types.
                if (model_station != null)
                {
                    string remote_openType = string.Empty;
                    // Maps the open type to the code string the ticket box expects. 开对讲 and any
                    // unlisted type leave the string empty, and the command is still sent.
                    switch (openType)
                    {
                        case OpenGateType.EntryGate:
                            remote_openType = "5";
                            break;
                        case OpenGateType.ExitGate:
                            remote_openType = "6";
                            break;
                        case OpenGateType.打开入口栏杆:
                            remote_openType = "100";
                            break;
                        case OpenGateType.打开出口栏杆:
                            remote_openType = "101";
                            break;
                        case OpenGateType.开对讲:
                            break;
                        case OpenGateType.AlarmOpenGate:
                            remote_openType = "4";
                            break;

                    }
                    Send_TicketBoxTcpService send = new Send_TicketBoxTcpService();
                    // A StationNo that is not numeric makes int.Parse throw; the catch below then
                    // returns -1.
                    ret = send.Process_AlarmControlledGate(remote_openType, model_station.StationType, model.ChannelID, int.Parse(model_station.StationNo), operatorID.ToString(), imagePath, TriggerCarcode, TriggerEvent, Reasons);

                    LogFile.WriteLogMessage("票箱遥控开关闸返回ret：" + ret);
                }
            }
            catch (Exception exp)
            {
                LogFile.WriteErrorLogMessage("优先票箱远程遥控开闸异常！" + exp.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 相机开闸
        /// </summary>
        /// <param name="model"></param>
        /// <param name="openType"></param>
        /// <param name="imagePath"></param>
        /// <param name="model_camera"></param>
        /// <param name="operatorID"></param>
        /// <param name="TriggerCarcode"></param>
        /// <param name="TriggerEvent"></param>
        /// <param name="Reasons"></param>
        private static int CameraOpenGate(tc_channel model, OpenGateType openType, string imagePath, tc_recognitioncamera model_camera, int operatorID, string TriggerCarcode, DateTime? TriggerEvent, string Reasons)
        {
            // Returned when there is no camera, the brand is unknown, the camera is not connected,
            // or an exception occurs.
            int ret = -1;
            try
            {
                if (model_camera != null)
                {
                    AbstractCamera camera = null;
                    // Chooses the shared instance for the camera's brand. An unmatched brand
                    // leaves camera null, so the method returns -1 without showing a message.
                    switch (model_camera.CameraBrandType)
                    {
                        case (int)CameraType.大华:
                            camera = camera_dahua;
                            break;
                        case (int)CameraType.新相机:
                            camera = new_Camera;
                            break;
                        case (int)CameraType.车商E版:
                            camera = cameraE;
                            break;
                    }
                    if (camera != null)
                    {
                        //判断识别器是否存在
                        if (camera.IsConnect(model_camera.CameraID.ToString()))
                        {
                            LogFile.WriteLogMessage("相机开关闸,通道号：" + model.ChannelID + ",开闸类型:" + openType);
                            // The camera's own result code becomes OpenGate's final result.
                            ret = camera.OperateGate(model_camera.CameraID.ToString(), openType, model.ChannelID, imagePath, operatorID, TriggerCarcode, TriggerEvent, Reasons);
                        }
                        else
                        {
                            // Shows a dialog instead of connecting, so the operator must connect
                            // the camera in the live-monitoring view first.
                            Commons.Forms.DevMessageBox.Info("请先在实时监控连接识别器");
                        }
                    }

                }
                else
                {
                    // Reached when the cached camera lookup in OpenGate found nothing for this
                    // channel.
                    Commons.Forms.DevMessageBox.Info("没有找到通道对应的识别器");
                }
            }
            catch (Exception exp)
            {
                LogFile.WriteErrorLogMessage("相机远程遥控开闸异常！" + exp.ToString());
            }
            return ret;
        }

    }
}
