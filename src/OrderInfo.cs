/*
 * Describes one queued order: a station number, two times kept as strings and a decimal price,
 * each behind a plain property.
 */
using Newtonsoft.Json;
using System;
namespace ObviTix
{
    /// <summary>
    /// 请求队列数据类
    /// </summary>
    [Serializable()]
    public class OrderInfo
    {
        private string stationNoP;

        /// <summary>
        /// 请求队列的stationNo
        /// </summary>
        public string stationNo
        {
            get { return stationNoP; }
            set { stationNoP = value; }
        }

        /// <summary>
        /// Both times are free text and are never parsed or compared here, so nothing enforces that
        /// startTime comes before endTime.
        /// </summary>
        private string startTimeP;
        /// <summary>
        /// 平台下单时间
        /// </summary>
        public string startTime
        {
            get { return startTimeP; }
            set { startTimeP = value; }
        }
        /// <summary>
        /// 设备端下单时间
        /// </summary>
        private string endTimeP;
        /// <summary>
        /// 设备端下单时间
        /// </summary>
        public string endTime
        {
            get { return endTimeP; }
            set { endTimeP = value; }
        }

        /// <summary>
        /// maxPrice is decimal rather than string, so amounts are exact; it defaults to 0 when
        /// never set.
        /// </summary>
        private decimal maxPriceP;
        /// <summary>
        /// 原费用（预支付费用）
        /// </summary>
        public decimal maxPrice
        {
            get { return maxPriceP; }
            set { maxPriceP = value; }
        }
    }
}
