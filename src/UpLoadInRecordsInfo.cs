/*
 * Holds one entry record for upload: park code, record id, entry time, plate, image file name and
 * key, all strings over private fields. Nothing is validated, formatted or computed, so callers
 * must supply text already in the documented formats.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class UpLoadInRecordsInfo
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
        /// The id is text, so it is stored and sent as a string rather than a number.
        /// </summary>
        private string record_idP;
       
        /// <summary>
        /// 入场记录Id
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
        /// Only the file name is held here, not the image data.
        /// </summary>
        private string imgNameP;
        /// <summary>
        /// 图源1小图 格式 20180725145200_00001.jpg
        /// </summary>
        public string imgName
        {
            get { return imgNameP; }
            set { imgNameP = value; }
        }

        /// <summary>
        /// Stored as given and not computed from the other fields in this class.
        /// </summary>
        private string keyP;
        /// <summary>
        /// 字符，MD5校验
        /// </summary>
        public string key 
        { 
            get { return keyP; }
            set { keyP = value; }
        }

    }
}
