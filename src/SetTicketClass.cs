/*
 * Holds one display and ticket-box command as a flat set of settings: device identity, in, stay
 * and exit display modes, LED text, arrow and number flags, ticket-box LED lines, a rotation
 * interval and a voice file. Every field except Interval is a string, so mode codes, bit flags and
 * counts travel as text, and none of the documented value ranges is enforced here. Unset string
 * fields are null and Interval is 0, so code that builds or reads these commands must apply the
 * documented limits itself.
 */
using System;

namespace ObviTix
{
    [Serializable()]
    public class SetTicketClass
    {
        private string CommandTypeP;
        /// <summary>
        /// 报文类型
        /// </summary>
        public string CommandType
        {
            get { return CommandTypeP; }
            set { CommandTypeP = value; }
        }

        private string StationNoP;
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string StationNo
        {
            get { return StationNoP; }
            set { StationNoP = value; }
        }

        private string StationTypeP;
        /// <summary>
        /// 设备类型
        /// </summary>
        public string StationType
        {
            get { return StationTypeP; }
            set { StationTypeP = value; }
        }

        private string ILedidP;
        /// <summary>
        /// 设备ID
        /// </summary>
        public string ILedid
        {
            get { return ILedidP; }
            set { ILedidP = value; }
        }

        private string ISectorP;
        /// <summary>
        /// 进入分区（保留）
        /// </summary>
        public string ISector
        {
            get { return ISectorP; }
            set { ISectorP = value; }
        }

        /// <summary>
        /// Stored as text, so any value besides the three listed modes is accepted unchanged.
        /// </summary>
        private string IInModeP;
        /// <summary>
        /// 三种状态：Nor-Normal，Gat-Gate Open，Err-Error
        /// 显示模式
        /// </summary>
        public string IInMode
        {
            get { return IInModeP; }
            set { IInModeP = value; }
        }

        /// <summary>
        /// The two modes are written as binary digit pairs inside a string; nothing converts them
        /// to numbers.
        /// </summary>
        private string IStayModeP;
        /// <summary>
        /// 两种状态：b'00'-进场时间及已停时长，b'01'-空车位
        /// </summary>
        public string IStayMode
        {
            get { return IStayModeP; }
            set { IStayModeP = value; }
        }

        private string IStayTmP;
        /// <summary>
        /// 已停时间
        /// </summary>
        public string IStayTm
        {
            get { return IStayTmP; }
            set { IStayTmP = value; }
        }

        private string IExitModeP;
        /// <summary>
        /// 载入离开模式，根据模式载入相应的内容
        /// </summary>
        public string IExitMode
        {
            get { return IExitModeP; }
            set { IExitModeP = value; }
        }

        private string StrLedTextP;
        /// <summary>
        /// 显示第二行文字
        /// </summary>
        public string StrLedText
        {
            get { return StrLedTextP; }
            set { StrLedTextP = value; }
        }

        /// <summary>
        /// A string, not a bool, so the refresh bit is whatever text the caller writes, and nothing
        /// here clears it after a refresh.
        /// </summary>
        private string BUpdateLedP;
        /// <summary>
        /// 软件需控制此bit为1刷新
        /// </summary>
        public string BUpdateLed
        {
            get { return BUpdateLedP; }
            set { BUpdateLedP = value; }
        }

        private string ShowModeP;
        /// <summary>
        /// 进入,离开或其他模式
        /// </summary>
        public string ShowMode
        {
            get { return ShowModeP; }
            set { ShowModeP = value; }
        }

        private string ArrowP;
        /// <summary>
        /// 箭头
        /// </summary>
        public string Arrow
        {
            get { return ArrowP; }
            set { ArrowP = value; }
        }

        /// <summary>
        /// Held as a string, so the stated maximum holds only if the caller formats the count
        /// within it.
        /// </summary>
        private string ShowLedNumberP;
        /// <summary>
        /// 剩余空位数,最大数值显示为"9989"。
        /// </summary>
        public string ShowLedNumber
        {
            get { return ShowLedNumberP; }
            set { ShowLedNumberP = value; }
        }

        /// <summary>
        /// Both flash flags are strings, so their on and off values are whatever text the sender
        /// and device agree on.
        /// </summary>
        private string ArrowFlashP;
        /// <summary>
        /// 箭头闪烁
        /// </summary>
        public string ArrowFlash
        {
            get { return ArrowFlashP; }
            set { ArrowFlashP = value; }
        }

        private string NumberFlashP;
        /// <summary>
        /// 数字闪烁
        /// </summary>
        public string NumberFlash
        {
            get { return NumberFlashP; }
            set { NumberFlashP = value; }
        }

        /// <summary>
        /// One string listing the content items; this class does not split it into the Text1 and
        /// Text2 fields.
        /// </summary>
        private string TicketBoxLedOrderP;
        /// <summary>
        /// 车牌，停车证码，缴费金额
        /// </summary>
        public string TicketBoxLedOrder
        {
            get { return TicketBoxLedOrderP; }
            set { TicketBoxLedOrderP = value; }
        }

        private string TicketBoxLedDisplay1P;
        /// <summary>
        /// 轮播:交替显示 常亮:常亮 闪烁:闪烁
        /// </summary>
        public string TicketBoxLedDisplay1
        {
            get { return TicketBoxLedDisplay1P; }
            set { TicketBoxLedDisplay1P = value; }
        }

        private string TicketBoxLedText1P;
        /// <summary>
        /// 票箱模块车牌
        /// </summary>
        public string TicketBoxLedText1
        {
            get { return TicketBoxLedText1P; }
            set { TicketBoxLedText1P = value; }
        }

        /// <summary>
        /// Like TicketBoxLedDisplay1, a plain string whose allowed values are not checked.
        /// </summary>
        private string TicketBoxLedDisplay2P;
        public string TicketBoxLedDisplay2
        {
            get { return TicketBoxLedDisplay2P; }
            set { TicketBoxLedDisplay2P = value; }
        }
        private string TicketBoxLedText2P;
        /// <summary>
        /// 票箱模块停车证码
        /// </summary>
        public string TicketBoxLedText2
        {
            get { return TicketBoxLedText2P; }
            set { TicketBoxLedText2P = value; }
        }

        /// <summary>
        /// Text with no format enforced; nothing here fills it from the clock, so it stays null
        /// until set.
        /// </summary>
        private string CurrentTimeP;
        public string CurrentTime
        {
            get { return CurrentTimeP; }
            set { CurrentTimeP = value; }
        }

        private string INewLedidP;
        public string INewLedid
        {
            get { return INewLedidP; }
            set { INewLedidP = value; }
        }

        /// <summary>
        /// The only int field; it defaults to 0, outside the stated 1 to 9 range, so a command sent
        /// without setting it carries 0.
        /// </summary>
        private int IntervalP;
        /// <summary>
        /// 轮播时间，在交替显示下生效（单位：秒）取值范围：1-9秒
        /// </summary>
        public int Interval
        {
            get { return IntervalP; }
            set { IntervalP = value; }
        }

        /// <summary>
        /// A string, so "0" and "1" are read as text by whatever consumes it, and other values pass
        /// through.
        /// </summary>
        private string TicketBoxModeP;
        /// <summary>
        /// 票箱模块模式: 0-正常模式 1-空车位模式
        /// </summary>
        public string TicketBoxMode
        {
            get { return TicketBoxModeP; }
            set { TicketBoxModeP = value; }
        }

        /// <summary>
        /// The file name is stored as given; the special syntax in the remark is not parsed or
        /// checked here.
        /// </summary>
        private string TicketBoxWavP;
        /// <summary>
        /// 自定义语音,播报在进离场出票后，如XXX欢迎光临停车！xxx欢迎下次光临！（无声语音包文件名FH_WS，下发开车： FH_WS#02-FH_WS）
        /// </summary>
        public string TicketBoxWav
        {
            get { return TicketBoxWavP; }
            set { TicketBoxWavP = value; }
        }
    }
}
