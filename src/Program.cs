/*
 * Starts the communication service: Start launches each listener, device monitor and timed job on
 * its own background thread and sets the shared hooks they rely on. Main then blocks forever.
 * Handlers such as the gate delegate and the charge-success callback are assigned before the
 * threads that use them are started.
 */
using System;
using System.Configuration;
using System.Threading;
using Util;

namespace ObviTix
{
    public static class Program
    {
        static void Main()
        {
            Start();
            // All work runs on background threads, which would end with the process if Main
            // returned.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 读取配置，启动各监听与定时任务（各自的线程）
        /// </summary>
        public static void Start()
        {
            LogFile.WriteLogMessage("ObviTix 通讯服务启动");
            Run(new Receive_UdpClientMessage().ListenRequest_Upd);
            Run(new Receive_MoblieClientMessage().Listen_MobileClient);
            Run(new Receive_PM15ClientMessage().StartListen_Client);
            // 设备 SDK：初始化，注册 UdpMain 的连接回调，开始通讯；在线设备监视
            TOCSSocket.TOCS_Init(1, 1);
            TOCSSocket.RegisterFunctions(UdpMain.on_register, UdpMain.on_accept, UdpMain.on_close);
            TOCSSocket.StartComm();
            Run(FindDevice.get_connected_device_list);
            // 上海停车信息平台（二进制与直传）：参数、超时，断开保存记录的重新上传
            Send_ParkingInfoPlatformMessage.GetParamInfo();
            Send_ParkingInfoPlatformMessage.ReadConfig();
            Send_ParkingInfoPlatformMessageDT.GetParamInfo();
            Send_ParkingInfoPlatformMessageDT.ReadConfig();
            Run(UploadAgainShRecords);
            // 服务端推送：道闸控制交给 RemoteOpenWay（票箱优先，失败时相机）
            Receive_ServerMessage.ProcessOperateGateData = gate =>
            {
                RALNONO_Parking.Model.tc_cartriggerrecords trigger = null;
                // The trigger record produced by OpenGate is discarded; the push reports success
                // only when OpenGate returns 0.
                return RemoteOpenWay.OpenGate(new RALNONO_Parking.BLL.tc_channel().GetModel(gate.ChannelID), gate.OpenGateType, ref trigger, gate.OperatorID, gate.Reason) == 0;
            };
            Run(new Receive_ServerMessage().StartListen_Servier);
            UpLoadHttpDataService.TimingUpLoadHttpData();
            Send_MobileServerMessage.GetParamInfo();
            Send_MobileServerMessage.ProcessChargeInfoSuccess = new Send_ServiceMessage().SendChargeInfoSuccessInfo;
            Run(() => Send_MobileServerMessage.StartSocketConnect());
            // The interval settings are read and parsed inside each thread's start delegate, not
            // during Start itself.
            Run(() => Send_MobileServerMessage.TimingCheckConnect(int.Parse(ConfigurationManager.AppSettings["MobileCheckConnectTime"])));
            Run(() => UpLoadInOutInfoToMobileService.TimingUpLoadParkingImageRecords(int.Parse(ConfigurationManager.AppSettings["UploadMobileIntervalTime"])));
        }

        /// <summary>
        /// 每 5 秒：连接停车信息平台（接收其指令）并重新上传断开保存的记录，再重新上传直传记录
        /// </summary>
        static void UploadAgainShRecords()
        {
            // The loop never exits. The binary platform's stored records are re-sent only after a
            // successful connect, while direct-upload records are retried on every pass.
            while (true)
            {
                if (Send_ParkingInfoPlatformMessage.StartSocketConnect())
                {
                    Send_ParkingInfoPlatformMessage.UploadAgainParkingRecords();
                }
                Send_ParkingInfoPlatformMessageDT.UploadAgainParkingRecords();
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// 在后台线程上运行
        /// </summary>
        static void Run(ThreadStart start)
        {
            Thread thread = new Thread(start);
            // Background threads do not keep the process alive, hence the endless sleep in Main.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
