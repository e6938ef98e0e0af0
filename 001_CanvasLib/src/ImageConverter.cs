using System;
using System.Windows.Media;

namespace CanvasLib
{
    public static class ImageConverter
    {
        /// <summary>
        /// The image held by a base64 string; null for an empty one.
        /// </summary>
        public static ImageSource GetImage(string base64)
        {
            if (string.IsNullOrEmpty(base64)) return null;
            return BaseDrawer.BitmapFromBase(base64);
        }
    }
}
