/*
 * Holds one exit record for upload: park code, exit record id, exit time, plate, image file name
 * and key, all strings over private fields. Nothing is validated or computed, so callers must
 * supply text already in the documented formats.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class UpLoadOutRecordsInfo
    {
        private string parkIdP;
        /// <summary>
        ///停车场编码
        /// </summary>
        public string parkId
        {
            get { return parkIdP; }
            set { parkIdP = value; }
        }

        /// <summary>
        /// A separate string; nothing here links it to any entry record id.
        /// </summary>
        private string record_idP;

        /// <summary>
        /// 出场记录Id
        /// </summary>
        public string record_id
        {
            get { return record_idP; }
            set { record_idP = value; }
        }

        /// <summary>
        /// The exit time is text and is never compared with an entry time, so an exit earlier than
        /// entry passes through.
        /// </summary>
        private string outTimeP;
        /// <summary>
        /// 出场时间 格式（YYYY-MM-DD HH24:MI:SS）
        /// </summary>
        public string outTime
        {
            get { return outTimeP; }
            set { outTimeP = value; }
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
        /// Only the name of the second-source image is kept, not its bytes.
        /// </summary>
        private string imgNameP;
        /// <summary>
        /// 图像 图源2 格式 20180725151200_00002.jpg
        /// </summary>
        public string imgName
        {
            get { return imgNameP; }
            set { imgNameP = value; }
        }

        private string keyP;
        /// <summary>
        /// MD5校验
        /// </summary>
        public string key
        {
            get { return keyP; }
            set { keyP = value; }
        }
    }
}
