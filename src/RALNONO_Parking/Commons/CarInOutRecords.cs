namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 车辆进出记录处理
    /// </summary>
    public static class CarInOutRecords
    {
    }
}
