using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CanvasLib.CanvasObject
{
    /// <summary>
    /// Pointer helpers of DragNDrop: screen position of a mouse event, distance of two points and the
    /// drop spot under a point of the active window.
    /// </summary>
    public static class DragNDropExtensions
    {
        public static Point AbsolutePosition(this MouseEventArgs e)
        {
            Visual source = e.Source as Visual ?? Application.Current.MainWindow;
            return source.PointToScreen(e.GetPosition((IInputElement)source));
        }

        public static double Distance(this Point a, Point b)
        {
            return (a - b).Length;
        }

        /// <summary>
        /// The first element of type T at or above the topmost element under the point, or null.
        /// </summary>
        public static T FindElementBelow<T>(this Point p) where T : class
        {
            Window w = ActiveWindow();
            if (w == null) return null;
            HitTestResult hit = VisualTreeHelper.HitTest(w, p);
            for (DependencyObject d = hit == null ? null : hit.VisualHit; d != null; d = VisualTreeHelper.GetParent(d))
                if (d is T) return d as T;
            return null;
        }

        static Window ActiveWindow()
        {
            foreach (Window w in Application.Current.Windows)
                if (w.IsActive) return w;
            return Application.Current.MainWindow;
        }
    }
}
