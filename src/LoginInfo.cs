/*
 * Holds an account name, password and machine code, each a plain string property over a private
 * field with no validation.
 */
using Newtonsoft.Json;
using System;

namespace ObviTix
{
    [Serializable()]
    public class LoginInfo
    {
        /// <summary>
        /// 帐号
        /// </summary>
        private string loginNameP;
        /// <summary>
        /// 帐号
        /// </summary>
        public string loginName
        {
            get { return loginNameP; }
            set { loginNameP = value; }
        }

        /// <summary>
        /// The password is held as given, with no hashing here, and is included whenever the object
        /// is serialized.
        /// </summary>
        private string passwordP;
        /// <summary>
        /// 密码
        /// </summary>
        public string password 
        {
            get { return passwordP; }
            set { passwordP = value; }
        }

        private string machineCodeP;
        /// <summary>
        /// 机器码
        /// </summary>
        public string machineCode
        {
            get { return machineCodeP; }
            set { machineCodeP = value; }
        }
    }
}
