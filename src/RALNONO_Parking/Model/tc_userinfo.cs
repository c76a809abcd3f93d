// PLACEHOLDER: replaced by the fee helper's version
namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 长期用户 tc_userinfo
    /// </summary>
    public class tc_userinfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
    }
}
