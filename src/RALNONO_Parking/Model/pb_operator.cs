namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 操作员
    /// </summary>
    public class pb_operator
    {
        /// <summary>
        /// 操作员编号
        /// </summary>
        public int OperatorID { get; set; }
    }
}
