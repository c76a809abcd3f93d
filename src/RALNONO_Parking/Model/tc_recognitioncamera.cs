// PLACEHOLDER: replaced by the tables helper's version
namespace RALNONO_Parking.Model
{
    /// <summary>
    /// 识别相机 tc_recognitioncamera
    /// </summary>
    public class tc_recognitioncamera
    {
    }
}
