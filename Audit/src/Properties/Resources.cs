/*
 * The main window's door, window and car images. The product's bitmaps are not part of the
 * sources, so each property gives a blank transparent placeholder of the icon size, drawn in code.
 */
using System.Drawing;

namespace Audit.Properties
{
    internal static class Resources
    {
        internal static Bitmap FrontLeftDoor => Blank();
        internal static Bitmap FrontRightDoor => Blank();
        internal static Bitmap RearLeftDoor => Blank();
        internal static Bitmap RearRightDoor => Blank();
        internal static Bitmap FrontLeftWindow => Blank();
        internal static Bitmap FrontRightWindow => Blank();
        internal static Bitmap RearLeftWindow => Blank();
        internal static Bitmap RearRightWindow => Blank();
        internal static Bitmap Trunk => Blank();
        internal static Bitmap NoDoor => Blank();
        internal static Bitmap carbutton => Blank();

        private static Bitmap Blank()
        {
            var bitmap = new Bitmap(64, 64);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Transparent);
            }
            return bitmap;
        }
    }
}
