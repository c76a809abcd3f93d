namespace ObviTix
{
    /// <summary>
    /// Free-space count report. emptyNum is an int, so it serializes as a JSON number, not a
    /// string.
    /// </summary>
    public class ParkingNumberInfo
    {
        /// <summary>
        /// 停车场编码
        /// </summary>
        private string parkIdP;
        /// <summary>
        /// 停车场编码
        /// </summary>
        public string parkId
        {
            get { return parkIdP; }
            set { parkIdP = value; }
        }

        /// <summary>
        /// MD5校验
        /// </summary>
        private string keyP;
        /// <summary>
        /// MD5校验
        /// </summary>
        public string key
        {
            get { return keyP; }
            set { keyP = value; }
        }
        /// <summary>
        /// 空位数量
        /// </summary>
        private int emptyNumP;
        /// <summary>
        /// 空位数量
        /// </summary>
        public int emptyNum
        {
            // Nothing here stops negative values.
            get { return emptyNumP; }
            set { emptyNumP = value; }
        }
    }
}
