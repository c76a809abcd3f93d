// Stand-in for RALNONO_Parking.Commons.VideoRecognition.CameraE (车商E版 lane camera of the lane-camera library).
namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 车商E版相机（替身）
    /// </summary>
    public class CameraE : AbstractCamera
    {
    }
}
