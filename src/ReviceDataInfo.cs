using System.Threading;

namespace ObviTix
{
    /// <summary>
    /// 接收数据类
    /// </summary>
    public class ReviceDataInfo
    {
        /// <summary>
        /// 接收到数据后修改的线程
        /// </summary>
        public AutoResetEvent Received;
        /// <summary>
        /// 读取json数据
        /// </summary>
        public string jsonData;

    }
}
