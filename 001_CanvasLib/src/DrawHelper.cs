/*
 * Creates the WPF figures that shapes are drawn with and places them on a canvas by absolute
 * coordinates. The four Draw*Window methods differ only in header brush and all go through
 * DrawWindow. DrawWindow adds the body, header band, icon and title, then the delete cross and
 * help mark when they apply, in that order, so later elements lie on top. Decorative paths are not
 * hit-testable so mouse input reaches what lies beneath, while the cross and the insert circle
 * take the hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CanvasLib
{
    /// <summary>
    /// Builds the plain WPF figures the shapes and the canvas are drawn with, and adds them to a canvas.
    /// </summary>
    public static class DrawHelper
    {
        public static Color Color_ActiveLine = Color.FromRgb(0x1E, 0x64, 0xC8);
        public static Color Color_InactiveLine = Color.FromRgb(0x80, 0x80, 0x80);

        /// <summary>
        /// A comma-separated WPF font family is a fallback list: the first installed family in it
        /// is used for the glyphs.
        /// </summary>
        static readonly FontFamily font = new FontFamily("Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif");

        /// <summary>
        /// Adds the element once; an element already on the canvas is left where it is.
        /// </summary>
        public static void AddToCanvas(this Canvas ctx, UIElement element)
        {
            // The Contains check lets a caller pass the same element on every redraw without
            // adding it twice.
            if (ctx != null && element != null && !ctx.Children.Contains(element))
                ctx.Children.Add(element);
        }

        public static Rectangle GetRectangle(double height, double width, Brush stroke, Brush fill, double strokeThickness)
        {
            // Negative sizes are clamped to 0 because WPF rejects a negative Width or Height.
            return new Rectangle()
            {
                Height = height < 0 ? 0 : height,
                Width = width < 0 ? 0 : width,
                Stroke = stroke,
                Fill = fill,
                StrokeThickness = strokeThickness
            };
        }

        static Path GetPolygon(Brush fill, Brush stroke, params Point[] points)
        {
            // The figure starts at points[0], so at least one point is needed, and IsClosed draws
            // the last edge back to it. A null fill also turns filling off.
            PathFigure f = new PathFigure() { StartPoint = points[0], IsClosed = true, IsFilled = fill != null };
            for (int i = 1; i < points.Length; i++)
                f.Segments.Add(new LineSegment(points[i], true));
            PathGeometry g = new PathGeometry();
            g.Figures.Add(f);
            return new Path() { Data = g, Fill = fill, Stroke = stroke, StrokeThickness = 1, IsHitTestVisible = false };
        }

        /// <summary>
        /// A small arrow head pointing right with its tip at the given point.
        /// </summary>
        public static Path GetArrow(double tipX, double tipY)
        {
            // For a tip at (100, 50) the other corners are (94, 46) and (94, 54), giving a head 6
            // long and 8 high.
            return GetPolygon(Brushes.Gray, null, new Point(tipX, tipY), new Point(tipX - 6, tipY - 4), new Point(tipX - 6, tipY + 4));
        }

        /// <summary>
        /// A triangle pointing down, size wide, whose top right corner is at (x, y + 1).
        /// </summary>
        public static Path GetContainerArrow(double x, double y, Color color, double size)
        {
            // With x = 20, y = 10 and size 9 the corners are (12, 11), (20, 11) and (16, 17).
            return GetPolygon(new SolidColorBrush(color), null, new Point(x - size + 1, y + 1), new Point(x, y + 1), new Point(x - (size - 1) / 2, y + size - 2));
        }

        public static Path GetPathLine(Point from, Point to, Color color)
        {
            return new Path() { Data = new LineGeometry(from, to), Stroke = new SolidColorBrush(color), StrokeThickness = 1, IsHitTestVisible = false };
        }

        /// <summary>
        /// A rhomb inside the size square whose top left corner is (x, y).
        /// </summary>
        public static Path GetRhomb(double x, double y, double size)
        {
            double h = size / 2;
            // With size 10 at (0, 0) the corners are (5, 0), (10, 5), (5, 10) and (0, 5), the
            // midpoints of the square's sides.
            return GetPolygon(Brushes.White, Brushes.Black, new Point(x + h, y), new Point(x + size, y + h), new Point(x + h, y + size), new Point(x, y + h));
        }

        /// <summary>
        /// The box of one slot; a glowed slot (a valid end for the line being dragged) is filled green.
        /// </summary>
        public static Rectangle GetSmallSlotArea(DrawSlotArea slot, double width, double height)
        {
            return GetRectangle(height, width, Brushes.Gray, slot.IsGlowed ? Brushes.LightGreen : Brushes.White, 0.5);
        }

        public static TextBlock GetHeaderLabel(Shape shape, string title)
        {
            return new TextBlock()
            {
                Text = title,
                FontSize = 10,
                FontFamily = font,
                Width = System.Math.Max(0, shape.width - 40),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
        }

        /// <summary>
        /// Body, header band with the title and, on the focused shape, the delete cross and the help mark
        /// where Shape.ContainDeliter and ContainHelpBtn look for them.
        /// </summary>
        static void DrawWindow(Shape shape, string title, Brush header, double headHeight, bool withHeaderLine)
        {
            Canvas ctx = shape.ctx;
            // A focused shape gets a thicker royal-blue border; otherwise the border is dark grey
            // and 1 wide.
            Rectangle body = GetRectangle(shape.height, shape.width, shape.InFocus ? Brushes.RoyalBlue : Brushes.DarkGray, Brushes.White, shape.InFocus ? 1.5 : 1);
            Canvas.SetLeft(body, shape.x);
            Canvas.SetTop(body, shape.y);
            AddToCanvas(ctx, body);

            // Every caller in this class passes true, so the header band is always drawn over the
            // top of the body.
            if (withHeaderLine)
            {
                Rectangle head = GetRectangle(headHeight, shape.width, null, header, 0);
                Canvas.SetLeft(head, shape.x);
                Canvas.SetTop(head, shape.y);
                AddToCanvas(ctx, head);
            }

            double left = shape.x + 5;
            if (shape.header_icon != null)
            {
                // The icon is forced to 16 by 16, and the title moves 18 right to clear it. With x
                // = 100 the icon sits at 105 and the title at 123.
                shape.header_icon.Width = 16;
                shape.header_icon.Height = 16;
                Canvas.SetLeft(shape.header_icon, left);
                Canvas.SetTop(shape.header_icon, shape.y + 2);
                AddToCanvas(ctx, shape.header_icon);
                left += 18;
            }

            TextBlock t = GetHeaderLabel(shape, title);
            t.FontWeight = shape.InFocus ? FontWeights.Bold : FontWeights.Normal;
            t.Cursor = Cursors.SizeAll;
            Canvas.SetLeft(t, left);
            // This centres text about 13 high in the header: a 20 high header puts it at y + 3.5.
            Canvas.SetTop(t, shape.y + (headHeight - 13) / 2);
            AddToCanvas(ctx, t);

            // The right edge stays clear of the resize border. With x = 100, width 200 and a
            // border of 5, right is 292, the cross spans 284 to 292 and right becomes 282.
            double right = shape.x + shape.width - shape.resizeBorderSize - 3;
            if (shape.InFocus && shape.AllowDelete)
            {
                AddToCanvas(ctx, GetCross(right - 8, shape.y + 3, 8));
                right -= 10;
            }
            // The help mark appears only when the catalogue gives a help link. It shifts left when
            // the cross is shown, so with right = 282 it sits at 275.
            if (!string.IsNullOrEmpty(EShapeTypes.GetHelpLink(shape)))
            {
                TextBlock help = new TextBlock() { Text = "?", FontSize = 9, FontFamily = font, Cursor = Cursors.Hand };
                Canvas.SetLeft(help, right - 7);
                Canvas.SetTop(help, shape.y + 2);
                AddToCanvas(ctx, help);
            }
        }

        internal static Path GetCross(double x, double y, double size)
        {
            GeometryGroup g = new GeometryGroup();
            g.Children.Add(new LineGeometry(new Point(x, y), new Point(x + size, y + size)));
            g.Children.Add(new LineGeometry(new Point(x + size, y), new Point(x, y + size)));
            // The cross keeps hit testing and the hand cursor so it can be clicked.
            return new Path() { Data = g, Stroke = Brushes.DimGray, StrokeThickness = 1.5, Cursor = Cursors.Hand };
        }

        public static void DrawShapeWindow(Shape shape, string title)
        {
            DrawWindow(shape, title, Brushes.Gainsboro, shape._head_height, true);
        }

        public static void DrawSimpleShapeWindow(Shape shape, string title)
        {
            DrawWindow(shape, title, Brushes.WhiteSmoke, shape._head_height, true);
        }

        public static void DrawContainerShapeWindow(Shape shape, string title)
        {
            DrawWindow(shape, title, Brushes.LightSteelBlue, shape._head_height, true);
        }

        public static void DrawFormaterShapeWindow(Shape shape, string title)
        {
            DrawWindow(shape, title, Brushes.LightYellow, shape._head_height, true);
        }

        /// <summary>
        /// Dashed frame around the shape part whose expression is open in the script bar.
        /// </summary>
        public static void DrawExpressionEditFrame(Canvas ctx, double top, double left, double height, double width)
        {
            Rectangle r = GetRectangle(height, width, Brushes.Orange, null, 1.5);
            // The dash pattern is in stroke widths: 4 drawn and 2 blank, that is 6 and 3 pixels at
            // 1.5.
            r.StrokeDashArray = new DoubleCollection(new double[] { 4, 2 });
            // With no fill and no hit testing, clicks pass through the frame to the shape part it
            // marks.
            r.IsHitTestVisible = false;
            Canvas.SetTop(r, top);
            Canvas.SetLeft(r, left);
            AddToCanvas(ctx, r);
        }

        /// <summary>
        /// The "+" mark centred on (x, y) where Shape.ContainSlotInserter inserts a slot.
        /// </summary>
        public static void DrawInsertButton(Shape shape, double x, double y)
        {
            Ellipse e = new Ellipse() { Width = 8, Height = 8, Fill = Brushes.White, Stroke = Brushes.Gray, StrokeThickness = 0.5, Cursor = Cursors.Hand };
            // Offsetting by half the 8-pixel size centres the circle on (x, y).
            Canvas.SetLeft(e, x - 4);
            Canvas.SetTop(e, y - 4);
            AddToCanvas(shape.ctx, e);
            GeometryGroup g = new GeometryGroup();
            g.Children.Add(new LineGeometry(new Point(x - 2.5, y), new Point(x + 2.5, y)));
            g.Children.Add(new LineGeometry(new Point(x, y - 2.5), new Point(x, y + 2.5)));
            // Only the circle takes clicks; the plus sign lets them through to it.
            AddToCanvas(shape.ctx, new Path() { Data = g, Stroke = Brushes.Gray, StrokeThickness = 1, IsHitTestVisible = false });
        }
    }
}
