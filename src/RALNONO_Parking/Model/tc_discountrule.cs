using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 优惠规则 tc_discountrule
    /// </summary>
    public class tc_discountrule
    {
        /// <summary>
        /// 规则ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 规则名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 部门ID
        /// </summary>
        public int? deptid { get; set; }

        /// <summary>
        /// 1：长期有效；其他：在有效期内有效
        /// </summary>
        public int valid { get; set; }

        /// <summary>
        /// 优惠数量
        /// </summary>
        public int? amounts { get; set; }

        /// <summary>
        /// 减免方式ID
        /// </summary>
        public int? JMTypeId { get; set; }

        /// <summary>
        /// 有效期起
        /// </summary>
        public DateTime validbegintime { get; set; }

        /// <summary>
        /// 有效期止
        /// </summary>
        public DateTime validendtime { get; set; }
    }
}
