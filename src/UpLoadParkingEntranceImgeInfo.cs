/*
 * Holds a text in/out flag, an image path and an int id as public fields.
 */
namespace ObviTix
{
    public class UpLoadParkingEntranceImgeInfo
    {
        public string IsIn;
        public string ImagePath;
        public int InOutID;
    }
}
