namespace RALNONO_Parking.Commons.CommonBusiness
{
    /// <summary>
    /// 一条减免（优惠）信息
    /// </summary>
    public class MallConsumerReliefModel
    {
        /// <summary>
        /// 减免方式ID（tc_Charge_JM.JMTypeId）
        /// </summary>
        public int JMTypeID { get; set; }
        /// <summary>
        /// 减免类别（JM_Type）
        /// </summary>
        public int JMKind { get; set; }
        /// <summary>
        /// 减免名称
        /// </summary>
        public string JMTypeName { get; set; }
        /// <summary>
        /// 减免号（优惠券条码）
        /// </summary>
        public string JMNumber { get; set; }
        /// <summary>
        /// 减免时间（小时）
        /// </summary>
        public decimal JMTime { get; set; }
        /// <summary>
        /// 实际减免金额（计算所得）
        /// </summary>
        public decimal JMMoney { get; set; }
        /// <summary>
        /// 面额减免金额（元）
        /// </summary>
        public decimal JMMoneyLY { get; set; }
        /// <summary>
        /// 折扣（10 为不打折，8 为 8 折）
        /// </summary>
        public decimal JMDiscountRate { get; set; }
        /// <summary>
        /// 全部免费
        /// </summary>
        public bool isAllFree { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int JMOperatorID { get; set; }
        /// <summary>
        /// 设备（通道）编号
        /// </summary>
        public int DeviceSysID { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal ShoppingAmount { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public int CardTypeID { get; set; }
        /// <summary>
        /// 卡类别
        /// </summary>
        public int CardClassNm { get; set; }
        /// <summary>
        /// 优惠规则ID
        /// </summary>
        public int DiscountRoleID { get; set; }
        /// <summary>
        /// 优惠规则名称
        /// </summary>
        public string DiscountRoleName { get; set; }
        /// <summary>
        /// 部门ID
        /// </summary>
        public int DeptID { get; set; }
        /// <summary>
        /// 优惠来源：空或 "0" 本地，"1" 行呗
        /// </summary>
        public string DiscountDataSource { get; set; }

        public MallConsumerReliefModel()
        {
            JMDiscountRate = 10;
        }

        public MallConsumerReliefModel(int JMTypeID, int JMKind, string JMTypeName, string JMNumber, decimal JMTime, decimal JMMoney, decimal JMMoneyLY, decimal JMDiscountRate, bool isAllFree,
            int JMOperatorID, int DeviceSysID, int MallID, int ShopID, decimal ShoppingAmount, int CardTypeID, int CardClassNm, int DiscountRoleID, string DiscountRoleName, int DeptID)
        {
            this.JMTypeID = JMTypeID;
            this.JMKind = JMKind;
            this.JMTypeName = JMTypeName;
            this.JMNumber = JMNumber;
            this.JMTime = JMTime;
            this.JMMoney = JMMoney;
            this.JMMoneyLY = JMMoneyLY;
            this.JMDiscountRate = JMDiscountRate;
            this.isAllFree = isAllFree;
            this.JMOperatorID = JMOperatorID;
            this.DeviceSysID = DeviceSysID;
            this.ShoppingAmount = ShoppingAmount;
            this.CardTypeID = CardTypeID;
            this.CardClassNm = CardClassNm;
            this.DiscountRoleID = DiscountRoleID;
            this.DiscountRoleName = DiscountRoleName;
            this.DeptID = DeptID;
        }
    }
}
