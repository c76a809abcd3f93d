// Starts the stand-in servers (each file of this folder says what it stands in for) on 127.0.0.1.
using System;
using System.Threading;

namespace ObviTix.Stubs
{
    public static class Program
    {
        public static void Main()
        {
            StartAll();
            Console.WriteLine("stand-ins running");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts every stand-in server; tests call it too.</summary>
        public static void StartAll()
        {
            CentralService.Start();
            MobilePlatformServer.Start(MobilePlatformServer.DefaultPort);
            CarParkEntranceServer.Start(CarParkEntranceServer.DefaultPort);
            ShPlatformServer.Start(ShPlatformServer.DefaultPort);
            ShPlatformDTServer.Start(ShPlatformDTServer.DefaultPort);
            ShDataWebServiceServer.Start(ShDataWebServiceServer.DefaultPort);
            NewLedServer.Start(NewLedServer.DefaultPort);
            LedDisplayServer.Start(LedDisplayServer.DefaultPort);
            RV150Server.Start(RV150Server.DefaultPort);
            AndroidDisplayServer.Start(AndroidDisplayServer.DefaultPort);
            XingBeiServer.Start(XingBeiServer.DefaultPort);
            MonitorClientServer.Start(MonitorClientServer.DefaultPort);
        }
    }
}
