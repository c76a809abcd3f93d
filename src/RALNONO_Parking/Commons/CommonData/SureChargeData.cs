namespace RALNONO_Parking.Commons.CommonData
{
    /// <summary>
    /// 确认收费数据：收费方式、设备、通道与非现金支付信息
    /// </summary>
    public class SureChargeData
    {
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int OperatorID { get; set; }
        /// <summary>
        /// 收费方式：2 缴费机，3 手持机，4 手机app
        /// </summary>
        public int ChargeType { get; set; }
        /// <summary>
        /// 设备编号
        /// </summary>
        public int DeviceID { get; set; }
        /// <summary>
        /// 通道编号
        /// </summary>
        public int ChannelID { get; set; }
        /// <summary>
        /// 停车场编号
        /// </summary>
        public int ParkingLotID { get; set; }
        /// <summary>
        /// 1：缴费后按出场处理；0：场内缴费，车辆仍在场内
        /// </summary>
        public int IsOut { get; set; }
        /// <summary>
        /// 非现金实收金额
        /// </summary>
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// 支付单号
        /// </summary>
        public string TradeNo { get; set; }
        /// <summary>
        /// 支付来源
        /// </summary>
        public int ChargeSource { get; set; }

        public SureChargeData(int OperatorID, int ChargeType, int DeviceID, int ChannelID, int ParkingLotID, int IsOut, decimal PaidAmount, string TradeNo, int ChargeSource)
        {
            this.OperatorID = OperatorID;
            this.ChargeType = ChargeType;
            this.DeviceID = DeviceID;
            this.ChannelID = ChannelID;
            this.ParkingLotID = ParkingLotID;
            this.IsOut = IsOut;
            this.PaidAmount = PaidAmount;
            this.TradeNo = TradeNo;
            this.ChargeSource = ChargeSource;
        }
    }
}
