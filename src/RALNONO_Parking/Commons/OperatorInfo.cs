namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 当前登录操作员信息
    /// </summary>
    public static class OperatorInfo
    {
        /// <summary>
        /// 当前登录的操作员（未登录时为编号 0 的空操作员）
        /// </summary>
        public static RALNONO_Parking.Model.pb_operator Model_operator = new RALNONO_Parking.Model.pb_operator();
    }
}
