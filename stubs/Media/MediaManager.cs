// Stand-in for the media library that supplies device images and converts bitmaps for WPF.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using NationalInstruments.SystemApi;

namespace NationalInstruments.Internal.Media
{
    public static class MediaManager
    {
        /// <summary>
        /// Converts a GDI+ bitmap to a frozen WPF bitmap through a PNG in memory.
        /// </summary>
        public static BitmapSource GetBitmapSourceFromBitmap(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }

        /// <summary>
        /// The ID of the device's image. There is no image catalogue here, so every device gets
        /// the generic device image.
        /// </summary>
        public static string GetDeviceImageId(PropertyBag bag)
        {
            return "GenericDevice";
        }
    }
}
