/*
 * Pairs a requester's IP address string with the raw bytes it sent, storing both as given with no
 * parsing.
 */
using System;

namespace ObviTix
{
    [Serializable()]
    public class ClientRequestInfo
    {
        private string ipaddressP;
        /// <summary>
        /// 请求端的ip
        /// </summary>
        public string IpAddress
        {
            get { return ipaddressP; }
            set { ipaddressP = value; }
        }
        /// <summary>
        /// 请求端的数据
        /// </summary>
        private byte[] sendbufferP;
        /// <summary>
        /// 请求端的数据
        /// </summary>
        public byte[] sendbuffer
        {
            get { return sendbufferP; }
            // The setter keeps the caller's array reference, so later changes to that array show
            // through here.
            set { sendbufferP = value; }
        }
    }

}
