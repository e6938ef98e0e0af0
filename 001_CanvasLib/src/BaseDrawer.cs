using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CanvasLib
{
    /// <summary>
    /// Element that renders one shape's body in the shape's own coordinates. It is placed on the canvas
    /// at the shape's position and is as large as the shape.
    /// </summary>
    public class BaseDrawer : FrameworkElement
    {
        protected Shape parent;
        protected Pen pen_border = new Pen(Brushes.DarkGray, 1);
        protected Brush brush_bg = Brushes.White;
        protected Brush brush_bg_header = Brushes.Gainsboro;
        public static readonly Brush brush_border = Brushes.DarkGray;
        protected Brush brush_title_out_of_focus = Brushes.Black;
        protected Typeface titleTypeFace = new Typeface("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif");
        public FormattedText titleFormattedText;
        protected Stopwatch sWatch = new Stopwatch();

        protected static ImageSource img_monitor_wait = MonitorMark(Brushes.Orange);
        protected static ImageSource img_monitor_success = MonitorMark(Brushes.Green);
        protected static ImageSource img_monitor_failed = MonitorMark(Brushes.Red);

        public BaseDrawer(Shape sh)
        {
            parent = sh;
        }

        static ImageSource MonitorMark(Brush fill)
        {
            var img = new DrawingImage(new GeometryDrawing(fill, new Pen(Brushes.White, 2), new EllipseGeometry(new Point(12, 12), 10, 10)));
            img.Freeze();
            return img;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Max(0, parent.width), Math.Max(0, parent.height));
        }

        /// <summary>
        /// Fills the whole area so that mouse hits land on the drawer and reach the canvas handlers.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Math.Max(0, parent.width), Math.Max(0, parent.height)));
        }

        /// <summary>
        /// Shows the resize cursor over the right and bottom borders and the lower right grip.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            double b = parent.resizeBorderSize;
            bool right = p.X >= parent.width - b, bottom = p.Y >= parent.height - b;
            if ((p.X >= parent.width - 18 && p.Y >= parent.height - 18) || (right && bottom)) Cursor = Cursors.SizeNWSE;
            else if (right) Cursor = Cursors.SizeWE;
            else if (bottom) Cursor = Cursors.SizeNS;
            else Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// An arrow head pointing right with its tip at (dx, dy).
        /// </summary>
        protected DrawingVisual CreateArrow(double dx, double dy)
        {
            DrawingVisual v = new DrawingVisual();
            using (DrawingContext dc = v.RenderOpen())
            {
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext c = g.Open())
                {
                    c.BeginFigure(new Point(dx, dy), true, true);
                    c.LineTo(new Point(dx - 6, dy - 4), true, false);
                    c.LineTo(new Point(dx - 6, dy + 4), true, false);
                }
                dc.DrawGeometry(Brushes.Gray, null, g);
            }
            return v;
        }

        /// <summary>
        /// The delete cross, 7 units wide, centred on (dx, dy).
        /// </summary>
        protected DrawingVisual CreateCross(double dx, double dy)
        {
            DrawingVisual v = new DrawingVisual();
            using (DrawingContext dc = v.RenderOpen())
            {
                Pen p = new Pen(Brushes.DimGray, 1.5);
                dc.DrawLine(p, new Point(dx - 3.5, dy - 3.5), new Point(dx + 3.5, dy + 3.5));
                dc.DrawLine(p, new Point(dx + 3.5, dy - 3.5), new Point(dx - 3.5, dy + 3.5));
            }
            return v;
        }

        public static BitmapImage BitmapFromBase(string base64)
        {
            byte[] data = Convert.FromBase64String(base64);
            using (var ms = new MemoryStream(data))
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = ms;
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();
                return img;
            }
        }
    }
}
