/*
 * Carries one out-time record: a time, a user type, a car code, three remaining counts, and stay
 * and charge fields. Two attached objects feed the flat fields: setSpace copies the counts from
 * spaceNum, and setTimeAndMoney copies stopSJ, money and payType from timeAndMoney. Each attached
 * object must be assigned before its copy method runs. shcommand returns the fixed code 130.
 */
using System;


namespace ObviTix
{
   public class ShUpLoadOutRecord:chCommand
    {
        private DateTime _outTime;
        private string _userType;
        private ShSpaceNum _spaceNum;
        private int _RemainTotalNum;
        private int _RemainLongUserTotalNum;
        private int _RemainTempUserTotalNum;
        private String _carCode;
        /// <summary>
        /// Source for stopSJ, money and payType; those fields keep their defaults (0, 0m and null)
        /// until setTimeAndMoney is called.
        /// </summary>
        private ShTimeAndMoney _timeAndMoney;
        private double _stopSJ;
        private decimal _money;
        private string _payType;


        public DateTime outTime
        {
            get { return _outTime; }
            set { _outTime = value; }
        }
        public string userType
        {
            get { return _userType; }
            set { _userType = value; }
        }
        public ShSpaceNum spaceNum
        {
            get { return _spaceNum; }
            set { _spaceNum = value; }
        }
        public int RemainTotalNum
        {
            get { return _RemainTotalNum; }
            set { _RemainTotalNum = value; }
        }
        public int RemainLongUserTotalNum
        {
            get { return _RemainLongUserTotalNum; }
            set { _RemainLongUserTotalNum = value; }
        }
        public int RemainTempUserTotalNum
        {
            get { return _RemainTempUserTotalNum; }
            set { _RemainTempUserTotalNum = value; }
        }

        public string carCode
        {
            get { return _carCode; }
            set { _carCode = value; }
        }
        public ShTimeAndMoney timeAndMoney
        {
            get { return _timeAndMoney; }
            set { _timeAndMoney = value; }
        }



        /// <summary>
        /// Fixed code 130, one above the 129 that ShUpLoadInRecord returns.
        /// </summary>
        public byte shcommand() {
            return 130;
        }

        public void setSpace()
        {
            this.RemainTotalNum = spaceNum.RemainTotalNum;
            this.RemainLongUserTotalNum = spaceNum.RemainLongUserTotalNum;
            this.RemainTempUserTotalNum = spaceNum.RemainTempUserTotalNum;
        }

        /// <summary>
        /// Takes a snapshot: reassigning timeAndMoney afterwards leaves these three fields
        /// unchanged until this method runs again.
        /// </summary>
        public void setTimeAndMoney()
        {
            this.stopSJ = timeAndMoney.stopSJ;
            this.money  = timeAndMoney.money;
            this.payType  = timeAndMoney.payType;
        }

        /// <summary>
        /// Can be set directly as well as through setTimeAndMoney; whichever write comes last wins.
        /// </summary>
        public double stopSJ
        {
            get { return _stopSJ; }
            set { _stopSJ = value; }
        }
        public decimal money
        {
            get { return _money; }
            set { _money = value; }
        }
        public string payType
        {
            get { return _payType; }
            set { _payType = value; }
        }
    }
}
