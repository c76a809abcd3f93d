/*
 * Carries an entry image upload: park code, entry record id, the image as raw bytes, a name field
 * and a key.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class UpLoadInImage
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
        /// 入场记录Id
        /// </summary>
        public string record_id
        {
            get { return record_idP; }
            set { record_idP = value; }
        }
    

        /// <summary>
        /// A public field, not a property, holding the caller's array reference; it is separate
        /// from imgName, and nothing here fills one from the other.
        /// </summary>
        public  byte[] imgByte;

        private string imgNameP;
        /// <summary>
        /// 图片，字节流数据Base64 图源1小图
        /// </summary>
        public string imgName
        {
            get { return imgNameP; }
            set { imgNameP = value; }
        }

        private string loginKeyP;
        /// <summary>
        /// 字符，MD5校验
        /// </summary>
        public string loginKey
        {
            get { return loginKeyP; }
            set { loginKeyP = value; }
        }
    }
}
