// Stand-in for RALNONO_Parking.Commons.VideoRecognition.Dahua_Camera (大华 lane camera of the lane-camera library).
namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 大华相机（替身）
    /// </summary>
    public class Dahua_Camera : AbstractCamera
    {
        /// <summary>
        /// 抓拍：替身没有图像，返回空路径
        /// </summary>
        public string SnapShot(string cameraID)
        {
            return string.Empty;
        }
    }
}
