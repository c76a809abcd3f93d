/*
 * Carries one in-time record: a time, a user type string, a car code, and three remaining-count
 * fields that setSpace fills from an attached ShSpaceNum. Callers assign spaceNum, then call
 * setSpace to copy its counts into the flat fields; shcommand reports the fixed code 129 for this
 * record kind.
 */
using System;


namespace ObviTix
{
   public class ShUpLoadInRecord:chCommand
    {
        private DateTime _inTime;
        private string _userType;
        private ShSpaceNum _spaceNum;
        private int _RemainTotalNum;
        private int _RemainLongUserTotalNum;
        private int _RemainTempUserTotalNum;
        private String _carCode;


        public DateTime inTime
        {
            get { return _inTime; }
            set { _inTime = value; }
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


        /// <summary>
        /// Fixed code 129; ShUpLoadOutRecord returns 130, so the two record kinds are told apart by
        /// this byte.
        /// </summary>
        public byte shcommand() {
            return 129;
        }

        /// <summary>
        /// Copies the three counts at call time, so spaceNum must be assigned first, and later
        /// changes to spaceNum do not reach these fields until setSpace runs again.
        /// </summary>
        public void setSpace()
        {
            this.RemainTotalNum = spaceNum.RemainTotalNum;
            this.RemainLongUserTotalNum = spaceNum.RemainLongUserTotalNum;
            this.RemainTempUserTotalNum = spaceNum.RemainTempUserTotalNum;
        }
        
    }
}
