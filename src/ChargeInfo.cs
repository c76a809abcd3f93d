/*
 * Carries one parking charge request as string properties: park code, entry record id and time,
 * plate, image file name, payment content and time, and a key. Each property only reads or writes
 * its own private field, so no value is checked, parsed or computed here, and unset fields stay
 * null.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    /// <summary>
    /// The Serializable attribute lets formatters that honor it copy the private backing fields
    /// directly.
    /// </summary>
    [Serializable()]
    public class ChargeInfo
    {
        private string parkIdP;
        /// <summary>
        /// 停车场编码
        /// </summary>
        public string parkId
        {
            get { return parkIdP; }
            set { parkIdP = value; }
        }

        private string record_idP;

        /// <summary>
        /// 入场记录Id, 为 0 表示场内无此记录，即无车，按无牌车来收费，需要算出停车时间
        /// </summary>
        public string record_id
        {
            get { return record_idP; }
            set { record_idP = value; }
        }

        /// <summary>
        /// Times are kept as text with no format check, so code that parses inTime or paytime must
        /// handle null or malformed strings itself.
        /// </summary>
        private string inTimeP;
        /// <summary>
        /// 入场时间,格式YYYY-MM-DD HH24:MI:SS
        /// </summary>
        public string inTime
        {
            get { return inTimeP; }
            set { inTimeP = value; }
        }

        private string licensePlateNumberP;

        /// <summary>
        ///  车牌
        /// </summary>
        public string licensePlateNumber
        {
            get { return licensePlateNumberP; }
            set { licensePlateNumberP = value; }
        }

        private string imgNameP;
        /// <summary>
        /// 图源1小图  格式： "20180725147200_00001.jpg"
        /// </summary>
        public string imgName
        {
            get { return imgNameP; }
            set { imgNameP = value; }
        }

        private string payloadP;
        /// <summary>
        /// 支付内容
        /// </summary>
        public string payload
        {
            get { return payloadP; }
            set { payloadP = value; }
        }

        private string paytimeP;
        /// <summary>
        /// 支付时间,格式YYYY-MM-DD HH24:MI:SS
        /// </summary>
        public string paytime
        {
            get { return paytimeP; }
            set { paytimeP = value; }
        }

        /// <summary>
        /// The key is stored as given; this class neither computes nor verifies it.
        /// </summary>
        private string keyP;
        public string key
        {
            get { return keyP; }
            set { keyP = value; }
        }
    }
}
