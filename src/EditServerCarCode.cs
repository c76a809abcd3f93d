/*
 * Holds the fields of a plate edit request: park code, entry record id, entry time, plate and key,
 * all strings over private fields with no validation.
 */
using System;

namespace ObviTix
{
    [Serializable()]
    public class EditServerCarCode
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

        /// <summary>
        /// The id is a string, so the zero case below is a text value such as "0"; nothing here
        /// tests it, and a consumer must decide how null or empty ids are treated.
        /// </summary>
        private string record_idP;

        /// <summary>
        /// 入场记录Id,  为 0 表示场内无此记录,则保存（车牌，图像）直接保存web入场记录；
        ///非 0 表示场内有此记录，则修改车牌 
        /// </summary>
        public string record_id
        {
            get { return record_idP; }
            set { record_idP = value; }
        }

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
        /// 车牌
        /// </summary>
        public string licensePlateNumber
        {
            get { return licensePlateNumberP; }
            set { licensePlateNumberP = value; }
        }

        /// <summary>
        /// Stored as given; this class does not compute or check it.
        /// </summary>
        private string keyP;

        /// <summary>
        /// MD5 Key
        /// </summary>
        public string key 
        {
            get { return keyP; }
            set { keyP = value; }
        }
    }
}
