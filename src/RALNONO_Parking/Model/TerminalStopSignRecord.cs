using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 泊车机入场记录（停车标识）
    /// </summary>
    public class TerminalStopSignRecord
    {
        /// <summary>
        /// 停车标识号
        /// </summary>
        public string StopSignNumber { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public DateTime InTime { get; set; }

        /// <summary>
        /// 车行区名称
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 节点ID
        /// </summary>
        public int NodeID { get; set; }
    }
}
