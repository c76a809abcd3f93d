/*
 * Declares managed bindings to the native TOCSSocket.dll: a byte-sized command enum, device-type
 * and error-code enums, callback delegate signatures, and extern entry points for device discovery
 * and configuration, communication control, LED screens with their sensors, and TB stations. The
 * TOCSSocket class has no fields, so any state lives inside the native library. Managed code gets
 * callbacks only through the delegates handed to FindDevice, RegisterFunctions and SetLedFunction.
 * No DllImport sets a CharSet, so strings and chars use the default CharSet.Ansi. StringBuilder
 * arguments are buffers the library writes into, and out parameters return values through
 * pointers.
 */
namespace ObviTix {

    using System.Runtime.InteropServices;

    using System;

    using System.Text;

	/// <summary>
	/// Backed by byte, so each member converts to one byte without loss. Each send_ code is its
	/// receive_ counterpart with the high bit set, for example send_InRecord 0x81 = 0x80 |
	/// receive_InRecord 0x01.
	/// </summary>
	public enum ShCommand :byte
	{
		send_InRecord=0x81,
		send_OutRecord=0x82,
		send_SpaceNum=0x83,
		send_SysState=0x84,
		send_CheckTime=0x85,
		receive_InRecord=0x01,
		receive_OutRecord=0x02,
		receive_SpaceNum=0x03,
		receive_SysState=0x04,
		receive_CheckTime=0x05
	}

    /// <summary>
    /// Static and without fields, so it cannot be instantiated. Each extern goes straight to the
    /// native export of the same name.
    /// </summary>
    public static class TOCSSocket
    {
        /// <summary>
        /// Members take implicit values in declaration order, from DEV_UNKNOWN 0 to DEV_LED 15, so
        /// inserting a member renumbers every member after it.
        /// </summary>
        public enum DeviceType
        {
            DEV_UNKNOWN,
            DEV_WARNING,
            DEV_M,
            DEV_Q,
            DEV_R,
            DEV_MJ,
            DEV_XC,
            DEV_XD,
            DEV_KQ,
            DEV_TC,
            DEV_IDTK,
            DEV_ICTK,
            DEV_VI,
            DEV_O,
            DEV_AC,
            DEV_LED,

            /// <summary>
            /// Fixed at 0x0F00 (3840), well clear of 0 to 15, so it cannot coincide with a listed
            /// member.
            /// </summary>
            NEW_DEV_OFFSET = 0x0F00
        }

        /// <summary>
        /// Several names are aliases: PACKAGEOK equals ALLGOOD at 0, and UNREGED and OFFLINE equal
        /// GETOBJECTITEM at 8. Enum.ToString on a shared value can return any of its names, so
        /// compare these by value, not by name.
        /// </summary>
        public enum ErrorCode
        {
            CONST_ALLGOOD,
            CONST_ERROR_PACKAGEOK = CONST_ALLGOOD,
            /// <summary>
            /// Counting resumes after the alias, so PACKAGEHEAD is 1 and the run climbs one by one
            /// to RECEIVE at 23.
            /// </summary>
            CONST_ERROR_PACKAGEHEAD,
            CONST_ERROR_PACKAGEEND,
            CONST_ERROR_PACKAGELEN,
            CONST_ERROR_CMDTYPE,
            CONST_ERROR_GETSOURCEITEM,
            CONST_ERROR_SOURCETYPE,
            CONST_ERROR_SOURCESTATION,
            CONST_ERROR_GETOBJECTITEM,
            CONST_ERROR_UNREGED = CONST_ERROR_GETOBJECTITEM,
            CONST_ERROR_OFFLINE = CONST_ERROR_GETOBJECTITEM,
            /// <summary>
            /// The aliases above also hold 8, so counting continues at 9 here.
            /// </summary>
            CONST_ERROR_OBJECTTYPE,
            CONST_ERROR_OBJECTSTATION,
            CONST_ERROR_DUPLICATE,
            CONST_ERROR_DBCHECK,
            CONST_ERROR_DATA,
            CONST_ERROR_SYSKEY,
            CONST_ERROR_DIAGNOSES,
            CONST_ERROR_RECORD,
            CONST_ERROR_CARD,
            CONST_ERROR_BALANCE,
            CONST_ERROR_EXISTS,
            CONST_ERROR_UNPROCESS,
            CONST_ERROR_BUSY,
            CONST_ERROR_SEND,
            CONST_ERROR_RECEIVE,
            /// <summary>
            /// Pinned at 105, outside the running sequence.
            /// </summary>
            CONST_ERROR_XDNULL = 105,
            /// <summary>
            /// Set to 24, directly after RECEIVE's 23, so CALLBACK, FULL, HARDWARE and NOSUPPORT
            /// become 25 to 28. Moving these lines would change those values.
            /// </summary>
            CONST_ERROR_PARAM = 24,
            CONST_ERROR_CALLBACK,
            CONST_ERROR_FULL,
            CONST_ERROR_HARDWARE,
            CONST_ERROR_NOSUPPORT 
        }
        //
        // 摘要:
        //     发现设备事件
        //
        // 参数:
        //   MAC:
        //     设备硬件地址
        //
        //   DevIP:
        //     设备IP
        //
        //   HostIP:
        //     上级IP
        //
        //   Submask:
        //     子网掩码
        //
        //   Gateway:
        //     网关
        //
        //   pDNS:
        //     主DNS
        //
        //   bDNS:
        //     备DNS
        //
        //   SysKey:
        //     通信密钥
        //
        //   ProxyDevNo:
        //     父设备编号
        //
        //   DevNo:
        //     设备编号
        //
        //   Serial:
        //     序列号
        //
        //   DevType:
        //     设备类型
        //
        //   Version:
        //     版本信息
        public delegate void FoundDev(string MAC, string DevIP, string HostIP, string Submask, string Gateway, string pDNS, string bDNS, string SysKey, string ProxyDevNo, string DevNo, string Serial, int DevType, string Version);
        //
        // 摘要:
        //     发现设备事件关闭（发现设备结束）
        public delegate void FoundClose();

        //
        // 摘要:
        //     发现设备事件
        //
        // 参数:
        //   MAC:
        //     设备硬件地址
        //
        //   DevIP:
        //     设备IP
        //
        //   DevPort:
        //     设备端口
        //
        //   Submask:
        //     子网掩码
        //
        //   Gateway:
        //     网关
        //
        //   pDNS:
        //     主DNS
        //
        //   bDNS:
        //     备DNS
        //
        //   pType:
        //     主机通信方式
        //
        //   pHostNo:
        //     主机设备号
        //
        //   pHostIP:
        //     主机IP
        //
        //   pHostPort:
        //     主机端口
        //
        //   bType:
        //     备机通信方式
        //
        //   bHostNo:
        //     备机设备号
        //
        //   bHostIP:
        //     备机IP
        //
        //   bHostPort:
        //     备机端口
        //
        //   DevNo:
        //     设备编号
        //
        //   Serial:
        //     序列号
        //
        //   DevType:
        //     设备类型
        //
        //   iDevType:
        //     设备类型（触摸屏等设备使用）
        //
        //   Version:
        //     版本信息
        public delegate void FoundDevEx(string MAC, string DevIP, int DevPort, string Submask, string Gateway, string pDNS, string bDNS, char pType, string pHostNo, string pHostIP, int pHostPort, char bType, string bHostNo, string bHostIP, int bHostPort, string DevNo, string Serial, char DevType, int iDevType, string Version);

        //
        // 摘要:
        //     注册设备
        //
        // 参数:
        //   SockID:
        //     设备端设备标识
        //
        //   RmtIP:
        //     设备IP地址
        //
        //   RmtPort:
        //     设备端口
        //
        //   srcType:
        //     设备类型
        //
        //   stationNo:
        //     设备号
        public delegate int TRegisterFunction(int SockID, string RmtIP, int RmtPort, char srcType, string stationNo);
        //
        // 摘要:
        //     有新设备加入时，通知给SDK的回调函数，SDK内部不处理，由用户在自己的程序里处理。
        //
        // 参数:
        //   SockID:
        //     设备端Socket标识
        //
        //   RmtIP:
        //     设备IP
        //
        //   RmtPort:
        //     设备端口
        //
        // 返回结果:
        //     未指定
        public delegate int TAcceptFunction(int SockID, string RmtIP, int RmtPort);
        //
        // 摘要:
        //     有设备连接断开时调用
        //
        // 参数:
        //   SockID:
        //     设备端Socket标识
        //
        //   RmtIP:
        //     设备IP
        //
        //   RmtPort:
        //     设备端口
        //
        // 返回结果:
        //     未指定
        public delegate int TCloseFunction(int SockID, string RmtIP, int RmtPort);
        //
        // 摘要:
        //     当大屏的车位状态发生变化时调用这个回叫函数
        //
        // 参数:
        //   Station:
        //     大屏设备站号
        //
        //   Port:
        //     传感器端口号
        //
        //   szState:
        //     车位使用状态，“Y”表示使用，“N”表示空闲
        //
        //   datetime:
        //     状态变化时间，长度十四个字符，格式为：yyyyMMddHHmmss
        public delegate int TLED_CarChanged(string Station, int Port,string szState,string datetime);
        /// <summary>
        /// The three delegates become native function pointers. Keep each one referenced from
        /// managed code for as long as the library may call it; otherwise the garbage collector can
        /// reclaim it while the library still holds the pointer.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "FindDevice")]
        public static extern void FindDevice(FoundDev found, FoundDevEx foundex, FoundClose foundclose);
        /// <summary>
        /// Both reboot calls address the device by its MAC string, and only this one returns a
        /// status.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "RebootDeviceEx")]
        public static extern int RebootDeviceEx(string mac);
        [DllImport("TOCSSocket.dll", EntryPoint = "RebootDevice")]
        public static extern void RebootDevice(string mac);
        /// <summary>
        /// Arguments are positional and mostly follow FoundDev's order, with HostNo where FoundDev
        /// reports ProxyDevNo. No device type or version is sent.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "ConfigureDevice")]
        public static extern int ConfigureDevice(string MAC, string IP, string HostIP, string Submask, string Gateway, string pDNS, string bDNS, string SysKey, string HostNo, string DevNo, string Serial);
        /// <summary>
        /// The order differs from FoundDevEx: DevNo comes second here instead of after bHostPort,
        /// and Serial, DevType, iDevType and Version are absent. Forwarding discovered values
        /// therefore needs care with positions. pType and bType cross as single ANSI bytes.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "ConfigDeviceEx")]
        public static extern int ConfigDeviceEx(string MAC, string DevNo, string DevIP, int DevPort, string Submask, string Gateway, string pDNS, string bDNS, char pType, string pHostNo, string pHostIP, int pHostPort, char bType, string bHostNo, string bHostIP, int bHostPort);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_Init")]
        public static extern int TOCS_Init(int DllVersin, int minVersion);
        /// <summary>
        /// No managed range check runs before the port number reaches the library, here or in
        /// SetUdpPort.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "SetTcpPort")]
        public static extern int SetTcpPort(int port);
        [DllImport("TOCSSocket.dll", EntryPoint = "SetUdpPort")]
        public static extern int SetUdpPort(int Port);
        /// <summary>
        /// Installs the register, accept and close callbacks. As with FindDevice, hold each
        /// delegate in a long-lived field, because the native pointer does not keep it alive.
        /// TRegisterFunction's srcType arrives as a one-byte ANSI character.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "RegisterFunctions")]
        public static extern int RegisterFunctions(TRegisterFunction regf, TAcceptFunction acceptf, TCloseFunction closef);
        /// <summary>
        /// The station number is an int here, while the LED and TB calls identify stations by
        /// string.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "SetLocalSystem")]
        public static extern int SetLocalSystem(int iStationNo, string cSysKey);
        /// <summary>
        /// bool is marshaled as a four-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "LinkLog")]
        public static extern int LinkLog(bool GenerateLog, string LogFileName);
        [DllImport("TOCSSocket.dll", EntryPoint = "StartComm")]
        public static extern int StartComm();
        [DllImport("TOCSSocket.dll", EntryPoint = "StopComm")]
        public static extern int StopComm();
        /// <summary>
        /// The text is converted to the ANSI code page, so characters that code page cannot
        /// represent are replaced in transit.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "LogtoFile")]
        public static extern int LogtoFile(string log);
        /// <summary>
        /// Registers the car-changed callback. Its arguments arrive as ANSI strings plus an int,
        /// and the delegate must stay referenced while it is registered.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "SetLedFunction")]
        public static extern int SetLedFunction(TLED_CarChanged Ledfunc);
        /// <summary>
        /// devType and Version are output buffers. Give each StringBuilder enough Capacity before
        /// the call, because the marshaler passes a buffer of that size and copies back only up to
        /// the terminating null.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetDeviceInfo")]
        public static extern int TOCS_LED_GetDeviceInfo(string Station, StringBuilder devType, StringBuilder Version);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_CheckOnline")]
        public static extern int TOCS_LED_CheckOnline(string Station);
        /// <summary>
        /// Returns seven clock fields through out parameters, in the same order
        /// TOCS_LED_SetDateTime takes them, so a reading can be written back field by field.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetMachTime")]
        public static extern int TOCS_LED_GetMachTime(string Station, out int Year, out int Mon, out int Day, out int Hour, out int Min, out int Sec, out int Week);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_SetDateTime")]
        public static extern int TOCS_LED_SetDateTime(string Station, int Year, int Mon, int Day, int Hour, int Min, int Sec, int Weekday);
        /// <summary>
        /// Takes the same seven fields as the LED version, but addressed by StationType plus
        /// StationNo.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_SetDateTime")]
        public static extern int TOCS_TB_SetDateTime(char StationType, string StationNo, int Year, int Month, int Day, int Hour, int Minute, int Second, int Week);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Reboot")]
        public static extern int TOCS_LED_Reboot(string Station);
        /// <summary>
        /// FSNR is written into the caller's StringBuilder, which must be sized beforehand like the
        /// other buffer outputs.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetFSNR")]
        public static extern int TOCS_LED_GetFSNR(string Station, StringBuilder FSNR);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Format")]
        public static extern int TOCS_LED_Format(string Station);
        /// <summary>
        /// Read half of an id pair. TOCS_LED_SetLedId writes the same value as a plain int.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetLedId")]
        public static extern int TOCS_LED_GetLedId(string Station, out int LedId);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_SetLedId")]
        public static extern int TOCS_LED_SetLedId(string Station, int LedId);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_ShowFull")]
        public static extern int TOCS_LED_ShowFull(string Station, int ArrowFlash);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_ShowText")]
        public static extern int TOCS_LED_ShowText(string Station, int ShowMode, int Arrow, int Number, int ArrowFlash, int NumberFlash);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetSensorOnline")]
        public static extern int TOCS_LED_GetSensorOnline(string Station, int Port, out int State);
        /// <summary>
        /// Unlike the int states of the online and sensor queries, the parking state comes back as
        /// text in a caller-sized buffer.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_GetParkState")]
        public static extern int TOCS_LED_GetParkState(string Station, int Port, StringBuilder szState);
        /// <summary>
        /// Sends data with no reply buffer. TransferEx below also fills rcvData.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Transfer")]
        public static extern int TOCS_LED_Transfer(string Station, int Port, string data);
        /// <summary>
        /// rcvData must already have enough Capacity for the whole reply, or the copy back is cut
        /// short.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_TransferEx")]
        public static extern int TOCS_LED_TransferEx(string Station, int Port, string data, StringBuilder rcvData);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_Default")]
        public static extern int TOCS_LED_Sensor_Default(string Station, int Port, int SensorId);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetFSNR")]
        public static extern int TOCS_LED_Sensor_GetFSNR(string Station, int Port, int SensorId, StringBuilder FSNR, StringBuilder Version);
        /// <summary>
        /// Looks up by FSNR: FSNR is an input string here and SensorId is the output.
        /// TOCS_LED_Sensor_Check returns both, through an out int and a buffer.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetId")]
        public static extern int TOCS_LED_Sensor_GetId(string Station, int Port, out int SensorId, string FSNR);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_SetId")]
        public static extern int TOCS_LED_Sensor_SetId(string Station, int Port, int SensorId, string FSNR);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_Check")]
        public static extern int TOCS_LED_Sensor_Check(string Station, int Port, out int SensorId, StringBuilder FSNR);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetState")]
        public static extern int TOCS_LED_Sensor_GetState(string Station, int Port, int SensorId, out int State);
        /// <summary>
        /// Set half of a pair with TOCS_LED_Sensor_GetPreserve, and both use an int Mode per
        /// sensor.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_SetPreserve")]
        public static extern int TOCS_LED_Sensor_SetPreserve(string Station, int Port, int SensorId, int Mode);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetPreserve")]
        public static extern int TOCS_LED_Sensor_GetPreserve(string Station, int Port, int SensorId, out int Mode);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_CloseLight")]
        public static extern int TOCS_LED_Sensor_CloseLight(string Station, int Port, int SensorId, int Mode);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_SetLight")]
        public static extern int TOCS_LED_Sensor_SetLight(string Station, int Port, int SensorId, int Light, int State, int Begin, int Stay);
        /// <summary>
        /// Mirrors TOCS_LED_Sensor_GetParam, which returns the same two ints through out
        /// parameters.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_SetParam")]
        public static extern int TOCS_LED_Sensor_SetParam(string Station, int Port, int SensorId, int Filter, int PreserveLight);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetParam")]
        public static extern int TOCS_LED_Sensor_GetParam(string Station, int Port, int SensorId, out int Filter, out int PreserveLight);
        /// <summary>
        /// Distance is read as an int here, while the base distance is set and read as a double, so
        /// comparing the two needs a conversion.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetDistance")]
        public static extern int TOCS_LED_Sensor_GetDistance(string Station, int Port, int SensorId, out int Distance);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_SetBaseDistance")]
        public static extern int TOCS_LED_Sensor_SetBaseDistance(string Station, int Port, int SensorId, double Distance);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_LED_Sensor_GetBaseDistance")]
        public static extern int TOCS_LED_Sensor_GetBaseDistance(string Station, int Port, int SensorId, out double Distance);
        /// <summary>
        /// 票箱（StationType + StationNo 寻址）：条屏两行文字、语音、应收金额、开闸、遥控道闸、发卡间隔。返回 0 为成功
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_ShowLed")]
        public static extern int TOCS_TB_ShowLed(char StationType, string StationNo, string Order, string Display1, string Text1, string Display2, string Text2);
        /// <summary>
        /// Like every TB call, it is addressed by StationType, sent as one ANSI byte, plus the
        /// StationNo string. Wav is passed as text.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_PlayVoice")]
        public static extern int TOCS_TB_PlayVoice(char StationType, string StationNo, int Mode, string Wav);
        /// <summary>
        /// Amount crosses as a string, so the caller chooses its formatting, such as the number of
        /// decimal places.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_ShowAmount")]
        public static extern int TOCS_TB_ShowAmount(char StationType, string StationNo, string Amount);
        /// <summary>
        /// Mode is an int here, while TOCS_TB_ControlGate below sends a string Command.
        /// </summary>
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_OpenBarrier")]
        public static extern int TOCS_TB_OpenBarrier(char StationType, string StationNo, int Mode);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_ControlGate")]
        public static extern int TOCS_TB_ControlGate(char StationType, string StationNo, string Command);
        [DllImport("TOCSSocket.dll", EntryPoint = "TOCS_TB_SetCardInterval")]
        public static extern int TOCS_TB_SetCardInterval(char StationType, string StationNo, int Interval);
    }
}
