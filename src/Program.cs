using System;
using System.Threading;
using Util;

namespace ObviTix
{
    public static class Program
    {
        static void Main()
        {
            Start();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 读取配置，启动各监听与定时任务（各自的线程）
        /// </summary>
        public static void Start()
        {
            LogFile.WriteLogMessage("ObviTix 通讯服务启动");
            // 服务端推送：道闸控制交给 RemoteOpenWay（票箱优先，失败时相机）
            Receive_ServerMessage.ProcessOperateGateData = gate =>
            {
                RALNONO_Parking.Model.tc_cartriggerrecords trigger = null;
                return RemoteOpenWay.OpenGate(new RALNONO_Parking.BLL.tc_channel().GetModel(gate.ChannelID), gate.OpenGateType, ref trigger, gate.OperatorID, gate.Reason) == 0;
            };
            Run(new Receive_ServerMessage().StartListen_Servier);
            UpLoadHttpDataService.TimingUpLoadHttpData();
        }

        /// <summary>
        /// 在后台线程上运行
        /// </summary>
        static void Run(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
