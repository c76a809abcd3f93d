namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 车行区
    /// </summary>
    public class Area
    {
        /// <summary>
        /// 车行区名称
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 节点类型（数字串）
        /// </summary>
        public string ModelName { get; set; }
    }
}
