/*
 * Bundles a Socket with a byte buffer in one object. Nothing here creates, sizes or closes either,
 * so the owner must set both before use and dispose the socket itself.
 */
using System.Net.Sockets;

namespace ObviTix
{
    /// <summary>
    /// 发送服务端的socket信息类
    /// </summary>
    public class ClientSocketInfo
    {
        private Socket clientSocketP;
        /// <summary>
        /// 服务端的信息类
        /// </summary>
        public Socket clientSocket 
        {
            get { return clientSocketP; }
            set { clientSocketP = value; }
        }
        /// <summary>
        /// 数据缓存
        /// </summary>
        private byte[] receiveBufferP;
        /// <summary>
        /// 数据缓存
        /// </summary>
        public byte[] receiveBuffer 
        {
            get { return receiveBufferP; }
            set { receiveBufferP = value; }
        }

    }
}
