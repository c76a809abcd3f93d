/*
 * Loads images without keeping the file open and scales them to fit inside a box while keeping the
 * aspect ratio.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace Util
{
    /// <summary>
    /// 图片读取与缩放
    /// </summary>
    public static class ImageInfo
    {
        /// <summary>
        /// 读取图片（先读入内存，不占用文件）
        /// </summary>
        public static Image GetImage(string filePath)
        {
            // The MemoryStream stays open because the Image reads from it for its whole lifetime;
            // the file itself is released at once.
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath)));
        }

        /// <summary>
        /// 按原宽高比缩放到不超过 width×height
        /// </summary>
        public static Bitmap SizeImageWithOldPercent(Image image, int width, int height)
        {
            // The smaller ratio makes both sides fit: 400×200 into 100×100 gives 0.25, so 100×50.
            // Smaller images are enlarged. Max(1, …) stops a 1000×1 image's height from truncating
            // to 0.
            double percent = System.Math.Min((double)width / image.Width, (double)height / image.Height);
            int newWidth = System.Math.Max(1, (int)(image.Width * percent));
            int newHeight = System.Math.Max(1, (int)(image.Height * percent));
            Bitmap bitmap = new Bitmap(newWidth, newHeight);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, newWidth, newHeight);
            }
            return bitmap;
        }
    }
}
