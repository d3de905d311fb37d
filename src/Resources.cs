/*
 * Builds the program's images from resources embedded under the NationalInstruments.Devmon.Images
 * prefix; every read of a property opens a new stream and builds a new image.
 */
using System.Drawing;
using System.IO;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// The program's own images, embedded from the Images folder.
    /// </summary>
    internal static class Resources
    {
        public static Bitmap ApplicationIcon
        {
            get { return new Bitmap(Open("ApplicationIcon.png")); }
        }

        public static Bitmap DeviceImageCircle
        {
            get { return new Bitmap(Open("DeviceImageCircle.png")); }
        }

        public static Icon TrayIcon
        {
            get { return new Icon(Open("TrayIcon.ico")); }
        }

        private static Stream Open(string fileName)
        {
            // An unknown file name gives a null stream, and the image constructor then throws.
            return typeof(Resources).Assembly.GetManifestResourceStream("NationalInstruments.Devmon.Images." + fileName);
        }
    }
}
