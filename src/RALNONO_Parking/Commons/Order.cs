namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 服务端推送给客户端的命令号（报文第 1 字节，Receive_ServerMessage 按 (byte)Order.X 分发）。
    /// 避开客户端发往服务端的请求号（1-11、14-21、75、100-106、111-113）；
    /// OperateGate 取 17：与请求 17（SendOperateGateToServer）是同一道闸控制报文，服务端转发给客户端。
    /// </summary>
    public enum Order : byte
    {
        /// <summary>
        /// 心跳报警信息（3 位长度）
        /// </summary>
        SendHeartbeatMessage = 30,
        /// <summary>
        /// 手机缴费信息（3 位长度）
        /// </summary>
        ProcessChargeInfoSuccess = 31,
        /// <summary>
        /// 定时检测加密狗（3 位长度）
        /// </summary>
        ProcessCheckDogOk = 32,
        /// <summary>
        /// 出场缴费信息（5 位长度）
        /// </summary>
        SendChargeInfo = 33,
        /// <summary>
        /// 无人值守车辆进场信息（5 位长度）
        /// </summary>
        SendCarData = 34,
        /// <summary>
        /// 票箱卡号对应的车辆进出信息（3 位长度）
        /// </summary>
        SendWhiteShowInOut = 35,
        /// <summary>
        /// 二次触发请求（5 位长度）
        /// </summary>
        ProcessReTriggerCarCode = 36,
        /// <summary>
        /// 道闸控制（5 位长度）
        /// </summary>
        OperateGate = 17,
        /// <summary>
        /// 优财后付费提示信息（5 位长度）
        /// </summary>
        ProcessYouCaiPayAfterMessage = 37,
        /// <summary>
        /// 告警信息（3 位长度）
        /// </summary>
        ProcessAlertSystemWarning = 38,
        /// <summary>
        /// 远距离卡（3 位长度）
        /// </summary>
        ProcessRemoteCard = 39,
        /// <summary>
        /// 更新表缓存（3 位长度）
        /// </summary>
        upSaleTable = 40
    }
}
