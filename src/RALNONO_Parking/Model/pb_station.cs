// PLACEHOLDER: replaced by the tables helper's version
namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 站点 pb_station
    /// </summary>
    public class pb_station
    {
    }
}
