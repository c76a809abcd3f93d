namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 停车场
    /// </summary>
    public class tc_parkinglotinfo
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int RecordId { get; set; }

        /// <summary>
        /// 上级停车场ID，0为顶级
        /// </summary>
        public int ParentId { get; set; }
    }
}
