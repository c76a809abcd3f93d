/*
 * Builds UDP command frames for LED display boards, sends one request per command and takes at
 * most one reply datagram. The public led_* methods check the board type ('b' or 's'), pack their
 * values into a body, and hand it to processcommand. processcommand adds a header with a rolling
 * sequence number, appends a CRC-16 and waits briefly for the reply. The return value is either
 * the board's status byte or a local code. led_set_yuwei goes through led_set_customize, which
 * uses the same command 0xA5 as led_set_carcode.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Util;

namespace ObviTix
{
	public class Socket_NewLed
	{
		//接收缓冲区

		private const int BUF_SIZE = 1024;

		/// <summary>
		/// Shared by all calls and advanced on every read of iorder.
		/// </summary>
		static int _iorder = 0;

		public static int iorder
		{
			get
			{
				// Each read returns the next sequence number in 1 to 65535. After 65535 it wraps
				// to 1, so 0 is never returned and the value always fits Buf[3] and Buf[4].
				_iorder++;

				if (_iorder > 65535) _iorder = 1;

				return _iorder;
			}
			private set { }
		}
        /// <summary>
        /// 测试屏设备是否在线
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="station">站点名,0为全局保重.退出等操作</param>
        public static int led_check_online(char Type, int Station, string ipAddress, int sendPort)
        {
            //调用线程后返回的数据
            byte[] recvdata;

            //发送命令行
            var returntype = processcommand(Type, Station, ipAddress, sendPort, 0xE2, null, out recvdata);

            // processcommand returns 0 for 0xE2 as soon as the ping succeeds, without sending
            // anything. The result therefore reflects reachability: 0 means it answered, 3 means
            // no ping reply, 2 means no address.
            return returntype;
        }

        /// <summary>
        /// 重置设备
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="station">站点名,0为全局保重.退出等操作</param>
        public static int led_reboot(char Type, int Station, string ipAddress, int sendPort)
        {
            byte[] recvdata;
            // The outcome of processcommand is discarded, so this method always returns 0.
            processcommand(Type, Station, ipAddress, sendPort, 231, null, out recvdata, 0);
            return 0;
        }

		/// <summary>
		/// 设置箭头余额
		/// </summary>
		/// <param name="Type"></param>
		/// <param name="station">站点名,0为全局保重.退出等操作</param>
		public static int led_set_shownumber(char Type, int Station, string ipAddress, int sendPort,
			int displaytime, int arrow, int arrow_flash_time,
			int number, int number_flash_time)
		{
			// Only 'b' boards accept this command; other types return -2 and nothing is sent.
			if (Type != 'b')
				return -2;

			// The body holds the display time as 2 bytes big-endian, then arrow, arrow flash time,
			// the number as 4 bytes big-endian, and number_flash_time in each of the last four
			// bytes. For example, displaytime 300 gives 01 2C.
			byte[] body = new byte[12];

			body[0] = (byte)((displaytime >> 8) & 0xFF);

			body[1] = (byte)(displaytime & 0xFF);

			body[2] = (byte)arrow;

			body[3] = (byte)arrow_flash_time;

			body[4] = (byte)((number >> 24) & 0xFF);

			body[5] = (byte)((number >> 16) & 0xFF);

			body[6] = (byte)((number >> 8) & 0xFF);

			body[7] = (byte)(number & 0xFF);

			body[8] = (byte)number_flash_time;

			body[9] = (byte)number_flash_time;

			body[10] = (byte)number_flash_time;
			body[11] = (byte)number_flash_time;


			byte[] recvdata;
            //调用线程后返回的数据
            var returntype = processcommand(Type, Station, ipAddress, sendPort, 0x03, body, out recvdata);

			return returntype;
		}

		/// <summary>
		/// 设置显示余额
		/// </summary>
		/// <param name="Type"></param>
		/// <param name="station">站点名,0为全局保重.退出等操作</param>
		public static int led_set_balance(char Type, int Station, string ipAddress, int sendPort, int displaytime, int unit, int balance)
		{
			if (Type != 'b')
				return -2;

			// The seven bytes are display time 2, unit 1 and balance 4, all big-endian; balance
			// 1000 becomes 00 00 03 E8.
			byte[] body = new byte[7];

			body[0] = (byte)((displaytime >> 8) & 0xFF);

			body[1] = (byte)(displaytime & 0xFF);

			body[2] = (byte)unit;

			body[3] = (byte)((balance >> 24) & 0xFF);
			body[4] = (byte)((balance >> 16) & 0xFF);
			body[5] = (byte)((balance >> 8) & 0xFF);
			body[6] = (byte)(balance & 0xFF);

			byte[] recvdata;

            //调用线程后返回的数据
            var returntype = processcommand(Type, Station, ipAddress, sendPort, 0x0B, body, out recvdata);

			return returntype;
		}


        /// <summary>
        /// 设置显示车牌（车牌屏动画效果“居中穿梭”）
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="station">站点名,0为全局保重.退出等操作</param>
        public static int led_set_carcode(char Type, int Station, string ipAddress, int sendPort, int showtime, string carcode)
		{
			if (Type != 's')
				return -2;
			int returntype = 0;
			// Empty or null text sends nothing and returns 0.
			if (!string.IsNullOrEmpty(carcode))
			{
				// Length is counted in bytes of the default code page, not in characters, because
				// the board receives the encoded bytes.
				int byteCount = Encoding.Default.GetByteCount(carcode);

				// Text under 8 bytes is left-padded with spaces to 8 bytes, so it sits right-aligned on
				// the eight blocks.
				if (byteCount < 8)//8: 车牌屏 8个灯带，超过8要用动画移动处理 动画灯的数量与显示时长 有关，显示时间越久，动画循环所需灯的数量越多
				{	
					// PadLeft takes a character count, so adding 8 - byteCount spaces yields
					// exactly 8 bytes: "AB12" (4 bytes) becomes "    AB12".
					carcode = carcode.PadLeft(carcode.Length + 8 - byteCount, ' ');
				}
				byte[] cntext = Encoding.Default.GetBytes(carcode);

				string blocka = string.Empty;

				// After padding the text is never shorter than 8 bytes. Exactly 8 takes the static
				// branch, where the decimal count "8" reads the same as hex; longer text takes the
				// scrolling branch.
				if (cntext.Length > 8)
				{
					// Scrolling forces the show time to 15, which is sent as "000f", and the byte
					// count goes out in hex, so 10 bytes becomes "0A".
					showtime = 15;
                    //使用z此模式动画流动,自动循环播放:新彩条屏协议-车牌屏单行显示字数超8字以上支持:3206 3屏8字左右显示4s/1.1.3.14版
                    blocka = "00200601" + "003206" + showtime.ToString("x2").PadLeft(4, '0') + cntext.Length.ToString("X2").PadLeft(2, '0');
				}
				else
				{
                    //8个灯带内纯静态,如显示15字以上,则车牌小于八位数显示会错位
                    blocka = "00200601" + "000002" + showtime.ToString("x2").PadLeft(4, '0') + cntext.Length.ToString().PadLeft(2, '0');
				}

				//16进制取文字显示
				string texthex = StringToByte.byteToHexStr(cntext, cntext.Length);

				//合并发送文字
				var body = StringToByte.strToToHexByte(blocka + texthex);

				byte[] recvdata;
				//调用线程后返回的数据
				returntype = processcommand(Type, Station, ipAddress, sendPort, 0xA5, body, out recvdata);
			}
			return returntype;
		}


        /// <summary>
        /// 设置余位信息
        /// </summary>
        /// <param name="Station"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public static int led_set_yuwei(int Station, string ipAddress, int sendPort, int number)
        {
            try
            {
                string[] sliedinfo;

                string txt = "";
                // Numbers above 9999 are shown as they are with the second effect set. Smaller
                // ones are zero-padded to four digits, so 42 is shown as the label followed by
                // 0042.
                if (number > 9999)
                {
                    sliedinfo = new string[] { "010000", "07FFFF", "07FFFF", "07FFFF", "07FFFF", "07FFFF", "07FFFF", "07FFFF" };
                    txt = "余位" + number.ToString();
                }
                else
                {
                    sliedinfo = new string[] { "010000", "02FFFF", "02FFFF", "02FFFF", "02FFFF", "02FFFF", "02FFFF", "02FFFF" };
                    txt = "余位" + number.ToString().PadLeft(4, '0');
                }
                // Always sent to an 's' board with index 5 and colour code "20". The catch turns
                // any exception, including led_set_customize's own, into -1.
                return led_set_customize('s', Station, ipAddress, sendPort, 5, "20", sliedinfo, txt);//黄绿色，超长滚动，静态
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// 发送自定义效果给（车牌屏）终端
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="Station"></param>
        /// <param name="index">该信息投放的地方:1:主机发送停车状态/进出提示状态等系统状态;5:其他状态余位/费用等</param>
        /// <param name="colorType">获取效果颜色设置</param>
        /// <param name="displayList">设置显示列表</param>
        /// <param name="text">显示的文字内容</param>
        /// <returns></returns>
        private static int led_set_customize(char Type, int Station, string ipAddress, int sendPort, int index, string color,string[] displayList, string text)
        {
            if (Type != 's')
                return -2;
            // One to eight effect entries are allowed; any other count throws before anything is
            // sent.
            if (displayList == null || displayList.Length <= 0 || displayList.Length > 8)
            {
                throw new Exception("车牌屏传入显示效果参数异常");
            }
            int returntype = 0;
            // Empty or null text sends nothing and returns 0.
            if (!string.IsNullOrEmpty(text))
            {
                //显示效果描述
                string displaystr = "";
                for (int i = 0; i < displayList.Length; i++)
                {
                    displaystr += displayList[i];
                }

                //输出文本
                byte[] cntext = Encoding.Default.GetBytes(text);

                // The block holds the index as two hex digits, the colour string, the effect byte
                // count, the effect entries and the text byte count, followed by the text bytes in
                // hex. Each entry is three bytes, so 8 entries give 24, written as "18".
                string blocka = index.ToString("X2") + color + ((displayList.Length * 3).ToString("X2")) + displaystr + cntext.Length.ToString("X2").PadLeft(2, '0');

                //16进制取文字显示
                string texthex = StringToByte.byteToHexStr(cntext, cntext.Length);

                //合并发送文字
                var body = StringToByte.strToToHexByte(blocka + texthex);

                byte[] recvdata;
                //调用线程后返回的数据
                returntype = processcommand(Type, Station, ipAddress, sendPort, 0xA5, body, out recvdata);
            }
            return returntype;
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="Station"></param>
        /// <param name="Command"></param>
        /// <param name="data"></param>
        /// <param name="wait"></param>
        /// <returns>-3超时 0 确认正确 >0错误</returns>
        public static int processcommand(char Type, int Station, string ipAddress, int sendPort, int Command, byte[] data, out byte[] recvdata, int wait = 5)
		{
			// The frame is laid out as 0x01, total length 2 bytes, sequence 2 bytes, four fixed
			// bytes, board type, station 2 bytes, the letters ABCD, command, body length, body,
			// and finally the CRC of everything before it. The body must fit in the 1024-byte
			// buffer minus 20 bytes.
			byte[] Buf = new byte[BUF_SIZE];

			recvdata = null;

            if(string.IsNullOrEmpty(ipAddress)||ipAddress=="")
            {
                // An empty address returns 2 without pinging.
                return 2;
            }
			int len = 0;

			Buf[0] = 0x01;

			Buf[1] = 0;

			Buf[2] = 0;

			var index = iorder;

			Buf[3] = (byte)((index >> 8) & 0xFF);

			Buf[4] = (byte)(index & 0xFF);

			Buf[5] = 0x01;

			Buf[6] = 0x50;

			Buf[7] = 0;

			Buf[8] = 0x01;

			Buf[9] = (byte)Type;

			Buf[10] = (byte)((Station >> 8) & 0xFF);

			Buf[11] = (byte)(Station & 0xFF);

			Buf[12] = (byte)'A';

			Buf[13] = (byte)'B';

			Buf[14] = (byte)'C';

			Buf[15] = (byte)'D';

			Buf[16] = (byte)Command;

			if (data != null)
			{
				System.Array.Copy(data, 0, Buf, 18, data.Count());

				len = 18 + data.Count();

				// Only the low 8 bits of the body length fit in this byte.
				Buf[17] = (byte)data.Count();
			}
			else
			{
				len = 18;

				Buf[17] = 0;
			}

			// The length field also counts the two CRC bytes: with no body, len is 18 and the
			// field is 00 14.
			int newl = len + 2;

			Buf[1] = (byte)((newl >> 8) & 0xFF);

			Buf[2] = (byte)(newl & 0xFF);

			// The CRC covers bytes 0 to len-1, so the length field has to be written before it is
			// computed.
			ushort crc = cal_crc16(Buf, len);

			Buf[len] = (byte)((crc >> 8) & 0xFF);

			Buf[len + 1] = (byte)(crc & 0xFF);

			recvdata = null;

			// The value 3 is returned unchanged when the ping fails or when an empty datagram
			// arrives.
			int returntype = 3;

			recvdata = new byte[BUF_SIZE];

			//调用类库提供的socket套接字

			Socket newsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			//设定socket套接字的接受消息等待时间

			newsocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 500);

			// If no reply arrives within the 500 ms receive timeout, ReceiveFrom throws a
			// SocketException, which gives -2; any other exception gives -1.
			try
			{
				bool ping = RALNONO_Parking.Commons.Host.PingIP(ipAddress);

				if (!ping) return returntype;

                if (Command == 0xE2) return 0;

				var remote = new IPEndPoint(IPAddress.Parse(ipAddress), sendPort);

				//向设备发送udp协议

				EndPoint ep = remote;

				newsocket.SendTo(Buf, len + 2, SocketFlags.None, remote);

				debug_udp_msg("发出", Buf, len + 2, remote);

				// recvdata[18] is a byte, so returntype is never negative here, and the loop ends
				// on the first non-empty datagram.
				while (true)
				{
					recvdata = new byte[BUF_SIZE];

					int recvlen = newsocket.ReceiveFrom(recvdata, ref ep);

					if (recvlen == 0)
					{
						break;
					}
					if (recvlen > 0)
					{
						debug_udp_msg("收到", recvdata, recvlen, (IPEndPoint)ep);

						// Byte 18 of the reply is the board's status, with 0 meaning accepted.
						returntype = recvdata[18];

						// With status 0 and a reply length byte above 1, the bytes from offset 19
						// are returned. They are a fixed 1003 bytes taken from the 1024-byte
						// buffer, whatever recvlen was.
						if (returntype == 0 && recvdata[17] > 1)
						{ 
							byte[] received = recvdata;

							recvdata = new byte[received.Length - 18 - 3];

							System.Array.Copy(received, 19,
								recvdata, 0, received.Length - 18 - 3);
						}

						if (returntype >= 0)
							break;
					}
				}
			}
			catch (SocketException ex)
			{
				Util.LogFile.WriteLogMessage("发送新条屏通讯异常：错误码：" + ex.ErrorCode.ToString()+ex.ToString());

				returntype = -2;
			}
            catch (Exception ex)
            {
                Util.LogFile.WriteLogMessage("发送新条屏协议异常"+ex.ToString());

                returntype = -1;
            }
            finally
			{
				// The socket is closed on every path, including the early returns inside the try.
				if (newsocket != null)
				{
					newsocket.Close();
					newsocket.Dispose();
					newsocket = null;
				}
			}

			return returntype;
		}

		static void debug_udp_msg(string memo, byte[] data, int length, IPEndPoint remote)
		{
			// Logs the first length bytes as uppercase hex, together with the direction label and
			// the remote end point.
			var all_net_content = new StringBuilder(data.Length * 2);

			for (int i = 0; i < length; i++)
			{
				all_net_content.AppendFormat("{0:X2}", data[i]);
			}
			string msg = string.Format("{0} {1} \n{2}", memo, remote, all_net_content.ToString());

			Util.LogFile.WriteLogMessage(msg);
		}

		/// <summary>
		/// CRC计算函数
		/// </summary>
		/// <param name="ptr"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static ushort cal_crc16(byte[] ptr, int len)
		{
			// CRC-16 with polynomial 0x1021, starting from 0 and taking bits most significant
			// first. Each bit XORs in the polynomial when exactly one of the bit shifted out of
			// crc and the data bit is set. A len of 0 returns 0.
			uint i;

			ushort crc = 0x0000;

			int j = 0;

			while (len-- != 0)
			{
				for (i = 0x80; i != 0; i /= 2)
				{
					if ((crc & 0x8000) != 0)

					{
						// crc * 2 is computed as an int and cast back to ushort on assignment,
						// which drops bit 16 and so acts as a left shift by one.
						crc *= 2;

						crc ^= 0x1021;
					}
					else crc *= 2;

					if ((ptr[j] & i) != 0) crc ^= 0x1021;
				}

				j++;
			}

			return crc;
		}
	}
}
