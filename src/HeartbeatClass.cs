/*
 * Carries only a park code and a check key as plain string properties over private fields; with no
 * defaults, both start as null.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class HeartbeatClass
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
        /// 校验码
        /// </summary>
        public string key
        {
            get { return keyP; }
            set { keyP = value; }
        }
    }
}
