using System;

namespace ObviTix
{
    /// <summary>
    /// 校时信息（上海停车信息平台命令 0x85）。
    /// 数据 6 字节：年-2000、月、日、时、分、秒，与平台下发的校时指令 0x05 相同。
    /// </summary>
    public class ShDateTime : chCommand
    {
        private DateTime _datetime;

        public DateTime datetime
        {
            get { return _datetime; }
            set { _datetime = value; }
        }

        /// <summary>
        /// 命令号
        /// </summary>
        public byte shcommand()
        {
            return 0x85;
        }
    }
}
