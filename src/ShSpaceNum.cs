/*
 * Carries three remaining-space counts as plain get/set properties over backing fields.
 */
namespace ObviTix
{
    /// <summary>
    /// 剩余车位数
    /// </summary>
    public class ShSpaceNum
    {
        private int _RemainTotalNum;
        private int _RemainLongUserTotalNum;
        private int _RemainTempUserTotalNum;

        /// <summary>
        /// No checks are made: any int, including a negative one, is stored, and unset counts read
        /// as 0.
        /// </summary>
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
    }
}
