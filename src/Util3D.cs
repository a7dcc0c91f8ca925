namespace Lanviro.BRANOVEL
{
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Bitmap = System.Drawing.Bitmap;
    using ImageFormat = System.Drawing.Imaging.ImageFormat;

    /// <summary>
    /// Helpers shared by the 3D contents
    /// </summary>
    public static class Util3D
    {
        /// <summary>
        /// Converts a System.Drawing bitmap into a WPF image source of the same pixels
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static ImageSource UseBitmapForWPF(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
        }
    }
}
