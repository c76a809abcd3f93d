namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 车行区节点（站点）
    /// </summary>
    public class AreaNode
    {
        /// <summary>
        /// X 坐标
        /// </summary>
        public double PositionX { get; set; }

        /// <summary>
        /// Y 坐标
        /// </summary>
        public double PositionY { get; set; }

        /// <summary>
        /// 所属车行区（无对应车行区时为 null）
        /// </summary>
        public Area Area { get; set; }
    }
}
