// Stand-in for RALNONO_Parking.Commons.VideoRecognition.NewIdentify_Camera (新相机 lane camera of the lane-camera library).
namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 新相机（替身）
    /// </summary>
    public class NewIdentify_Camera : AbstractCamera
    {
        /// <summary>
        /// 无识别触发抓拍：替身没有图像，返回空路径
        /// </summary>
        public string NoIdentifyCameraTrigger(string cameraID)
        {
            return string.Empty;
        }
    }
}
