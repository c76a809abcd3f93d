namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 搜索到的设备及其网络参数
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceNo { get; set; }

        /// <summary>
        /// MAC 地址
        /// </summary>
        public string MAC { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public char DeviceType { get; set; }

        /// <summary>
        /// 产线序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// IP 地址
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 子网掩码
        /// </summary>
        public string SubnetMask { get; set; }

        /// <summary>
        /// 默认网关
        /// </summary>
        public string DefaultGateway { get; set; }

        /// <summary>
        /// 首选 DNS
        /// </summary>
        public string FirstDNS { get; set; }

        /// <summary>
        /// 备用 DNS
        /// </summary>
        public string SecondDNS { get; set; }

        /// <summary>
        /// 主服务器类型
        /// </summary>
        public char FirstSrvType { get; set; }

        /// <summary>
        /// 主服务器编号
        /// </summary>
        public int FirstSrvNo { get; set; }

        /// <summary>
        /// 主服务器 IP
        /// </summary>
        public string FirstSrvIP { get; set; }

        /// <summary>
        /// 主服务器端口
        /// </summary>
        public int FirstSrvPort { get; set; }

        /// <summary>
        /// 备用服务器类型
        /// </summary>
        public char SecondSrvType { get; set; }

        /// <summary>
        /// 备用服务器编号
        /// </summary>
        public int SecondSrvNo { get; set; }

        /// <summary>
        /// 备用服务器 IP
        /// </summary>
        public string SecondSrvIP { get; set; }

        /// <summary>
        /// 备用服务器端口
        /// </summary>
        public int SecondSrvPort { get; set; }

        /// <summary>
        /// 搜索时设备上报的 IP 地址
        /// </summary>
        public string DeviceIPAddress { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }
    }
}
