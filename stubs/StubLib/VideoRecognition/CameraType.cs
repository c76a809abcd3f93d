// Stand-in for RALNONO_Parking.Commons.VideoRecognition.CameraType (camera brands of the lane-camera library; 大华 = 1 as RemoteOpenWay reads it).
namespace RALNONO_Parking.Commons.VideoRecognition
{
    /// <summary>
    /// 相机品牌
    /// </summary>
    public enum CameraType
    {
        大华 = 1,
        新相机 = 2,
        车商E版 = 3
    }
}
