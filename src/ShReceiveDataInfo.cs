using System.Collections.Generic;
using System.Threading;

namespace ObviTix
{
    /// <summary>
    /// 等待停车信息平台应答的数据
    /// </summary>
    public class ShReceiveDataInfo
    {
        /// <summary>
        /// 收到应答信号
        /// </summary>
        public AutoResetEvent Received { get; set; }
        /// <summary>
        /// 应答数据
        /// </summary>
        public List<byte> ShData { get; set; }
    }
}
