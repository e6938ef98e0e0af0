using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CanvasLib
{
    /// <summary>
    /// Swaps the icon of the main window, for instance for a busy mark during a long load, and puts
    /// the previous one back.
    /// </summary>
    public static class ImageHelper
    {
        static ImageSource previousIcon;

        /// <summary>
        /// Shows the image at source (a pack URI or a file path), decoded at size pixels.
        /// </summary>
        public static void SetIcon(string source, int size)
        {
            Window w = Application.Current == null ? null : Application.Current.MainWindow;
            if (w == null || string.IsNullOrEmpty(source)) return;
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.UriSource = new Uri(source, UriKind.RelativeOrAbsolute);
            img.DecodePixelWidth = size;
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.EndInit();
            previousIcon = w.Icon;
            w.Icon = img;
        }

        /// <summary>
        /// Puts back the icon SetIcon replaced.
        /// </summary>
        public static void ChangeIcon()
        {
            Window w = Application.Current == null ? null : Application.Current.MainWindow;
            if (w != null) w.Icon = previousIcon;
        }
    }
}
