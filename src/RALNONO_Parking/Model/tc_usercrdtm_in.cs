// PLACEHOLDER: replaced by the fee helper's version
using System;

namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 场内记录 tc_usercrdtm_in
    /// </summary>
    public class tc_usercrdtm_in
    {
        public string CarCode { get; set; }
        public DateTime Crdtm { get; set; }
        public int ChargeRuleID { get; set; }
    }
}
