namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 泊位
    /// </summary>
    public class Parking
    {
        /// <summary>
        /// 泊位号
        /// </summary>
        public string ParkingNo { get; set; }
    }
}
