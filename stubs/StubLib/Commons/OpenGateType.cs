// Stand-in for RALNONO_Parking.Commons.OpenGateType (gate command kinds of the parking common library, passed to the lane cameras).
namespace RALNONO_Parking.Commons
{
    /// <summary>
    /// 开闸类型
    /// </summary>
    public enum OpenGateType
    {
        EntryGate,
        ExitGate,
        打开入口栏杆,
        打开出口栏杆,
        开对讲,
        AlarmOpenGate
    }
}
