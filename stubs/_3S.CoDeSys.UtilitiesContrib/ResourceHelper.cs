// Stand-in for the outside library's ResourceHelper: loads bitmaps and icons that an assembly
// carries as manifest resources.
using System;
using System.Drawing;
using System.IO;

namespace _3S.CoDeSys.UtilitiesContrib
{
    public static class ResourceHelper
    {
        /// <summary>Loads the bitmap stored under the resource name in the type's assembly.</summary>
        public static Bitmap LoadBitmap(Type type, string stResourceName)
        {
            // A bitmap needs its stream as long as it lives, so a copy is returned.
            using (Stream stream = OpenResource(type, stResourceName))
            using (Bitmap original = new Bitmap(stream))
            {
                return new Bitmap(original);
            }
        }

        /// <summary>As LoadBitmap; the colour of the pixel at ptTransparent becomes transparent.</summary>
        public static Bitmap LoadBitmap(Type type, string stResourceName, Point ptTransparent)
        {
            Bitmap bitmap = LoadBitmap(type, stResourceName);
            bitmap.MakeTransparent(bitmap.GetPixel(ptTransparent.X, ptTransparent.Y));
            return bitmap;
        }

        /// <summary>Loads the icon stored under the resource name in the type's assembly.</summary>
        public static Icon LoadIcon(Type type, string stResourceName)
        {
            using (Stream stream = OpenResource(type, stResourceName))
            {
                return new Icon(stream);
            }
        }

        private static Stream OpenResource(Type type, string stResourceName)
        {
            Stream stream = type.Assembly.GetManifestResourceStream(stResourceName);
            if (stream == null)
                throw new ArgumentException("Resource not found: " + stResourceName, "stResourceName");
            return stream;
        }
    }
}
