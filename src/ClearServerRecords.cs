/*
 * Holds a park code and a key as plain string properties over private fields, with no validation;
 * both stay null until set.
 */
using System;

namespace ObviTix
{
    [Serializable()]
    public class ClearServerRecords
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
