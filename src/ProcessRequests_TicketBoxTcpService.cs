/*
 * Serves ticket-box commands locally: each public method builds a call into the TOCSSocket device
 * library and hands it to GetResponse. GetResponse runs the call, turns a return of 0 into success
 * and logs any exception. Because StationType and Mode are parsed inside each lambda, malformed
 * request values end up as a logged failure rather than an escaped exception.
 */
using System;
using RALNONO_SocketManage;
using RALNONO_Parking.Commons;
using RALNONO_Parking.Model;
using Util;

namespace ObviTix
{
    /// <summary>
    /// 本机处理票箱请求（ModelInfo.GService 为 true 时本程序即票箱服务，经 TOCSSocket 设备库直接控制票箱）
    /// </summary>
    public class ProcessRequests_TicketBoxTcpService
    {
        /// <summary>
        /// 票箱条屏显示两行文字（34）
        /// </summary>
        public MyResponse Set_LedSetup(MyRequest myRequest)
        {
            // char.Parse needs StationType to be exactly one character; anything else throws
            // inside GetResponse.
            return GetResponse(myRequest, () => TOCSSocket.TOCS_TB_ShowLed(char.Parse(myRequest.StationType), myRequest.StationNo, myRequest.TicketBoxLedOrder, myRequest.TicketBoxLedDisplay1, myRequest.TicketBoxLedText1, myRequest.TicketBoxLedDisplay2, myRequest.TicketBoxLedText2));
        }

        /// <summary>
        /// 票箱语音播报（35）
        /// </summary>
        public MyResponse PlayVoice_TicketBox(MyRequest myRequest)
        {
            // TicketBoxMode must parse as an integer; a bad value fails the same way.
            return GetResponse(myRequest, () => TOCSSocket.TOCS_TB_PlayVoice(char.Parse(myRequest.StationType), myRequest.StationNo, int.Parse(myRequest.TicketBoxMode), myRequest.TicketBoxWav));
        }

        /// <summary>
        /// 票箱显示应收金额（71，金额在 CarCode 中；请求只带票箱编号，类型取自站点缓存）
        /// </summary>
        public MyResponse ProcessTicketBoxLedShowReceivableAmount(MyRequest myRequest)
        {
            return GetResponse(myRequest, () =>
            {
                // Only this command takes the station type from the cached station list. An
                // unknown station number returns −1 and so reports failure without calling the
                // device.
                pb_station model_station = TableDataCache.AllStationInfoList.Find(b => b.StationNo == myRequest.StationNo);
                return model_station == null ? -1 : TOCSSocket.TOCS_TB_ShowAmount(char.Parse(model_station.StationType), myRequest.StationNo, myRequest.CarCode);
            });
        }

        /// <summary>
        /// 票箱开闸（70）
        /// </summary>
        public MyResponse TOCS_TB_OpenBarrier(MyRequest myRequest)
        {
            return GetResponse(myRequest, () => TOCSSocket.TOCS_TB_OpenBarrier(char.Parse(myRequest.StationType), myRequest.StationNo, int.Parse(myRequest.Mode)));
        }

        /// <summary>
        /// 遥控道闸（命令即 StrType）
        /// </summary>
        public MyResponse ControlledGate(MyRequest myRequest)
        {
            return GetResponse(myRequest, () => TOCSSocket.TOCS_TB_ControlGate(char.Parse(myRequest.StationType), myRequest.StationNo, myRequest.StrType));
        }

        /// <summary>
        /// 设置票箱发卡间隔（69）
        /// </summary>
        public MyResponse Set_SendTicketInterval(MyRequest myRequest)
        {
            return GetResponse(myRequest, () => TOCSSocket.TOCS_TB_SetCardInterval(char.Parse(myRequest.StationType), myRequest.StationNo, myRequest.Interval));
        }

        /// <summary>
        /// 执行设备库调用，返回 0 时 IsSuccess 为 "1"，否则 "0"
        /// </summary>
        private MyResponse GetResponse(MyRequest myRequest, Func<int> call)
        {
            MyResponse.Builder builder = MyResponse.CreateBuilder();
            // Starts as failure, so both a nonzero device result and an exception leave "0".
            builder.IsSuccess = "0";
            try
            {
                if (call() == 0)
                    builder.IsSuccess = "1";
            }
            catch (Exception ex)
            {
                // The request's text is written to the error log together with the exception.
                LogFile.WriteErrorLogMessage("本机处理票箱请求失败，" + myRequest.ToString() + ex.ToString());
            }
            return builder.Build();
        }
    }
}
