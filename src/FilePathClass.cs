/*
 * Holds the paths of three ini files beside the executable, each computed once when the class is
 * first used.
 */
using System;
using System.Windows.Forms;

namespace ObviTix
{
    public class FilePathClass
    {



        public static string MobileFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileServer.ini");
        public static string ParkingInfoPlatformFilePath = Application.StartupPath+"\\ParkingInfoPlatform.ini";
        public static string HzDataFilePath = Application.StartupPath + "\\HzData.ini";
    }

}
