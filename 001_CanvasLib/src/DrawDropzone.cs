/*
 * A connection's loose end positioned by its centre point: move jumps straight to the pointer,
 * both attach points return that same centre, and hit testing and drawing use a circle of RADIUS
 * around it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CanvasLib
{
    /// <summary>
    /// The loose end of a connection being dragged: a small circle that follows the pointer. Its line
    /// attaches to its centre on both sides.
    /// </summary>
    public class DrawDropzone : DrawObject
    {
        const double RADIUS = 5;

        public DrawDropzone(Canvas ctx, double x, double y)
            : base(ctx, x, y)
        {
        }

        public override void move(Point p)
        {
            x = p.X;
            y = p.Y;
        }

        /// <summary>
        /// The rectangle is ignored, so the point is taken as is, with no clamping to any bounds.
        /// </summary>
        public override void move(Point p, Rect rect)
        {
            move(p);
        }

        public override Point GetInPoint()
        {
            return new Point(x, y);
        }

        public override Point GetOutPoint()
        {
            return new Point(x, y);
        }

        public override bool ContainsFull(double mx, double my)
        {
            // A distance test, edge included: a pointer at (x + 3, y + 4) is exactly 5 away and
            // still hits.
            return (new Point(mx, my) - new Point(x, y)).Length <= RADIUS;
        }

        public override void draw()
        {
            Ellipse e = new Ellipse()
            {
                Width = RADIUS * 2,
                Height = RADIUS * 2,
                Fill = InFocus ? Brushes.LightGreen : Brushes.White,
                Stroke = Brushes.Gray,
                IsHitTestVisible = false
            };
            // x and y are the centre, so the ellipse's top left sits RADIUS up and left of them.
            Canvas.SetLeft(e, x - RADIUS);
            Canvas.SetTop(e, y - RADIUS);
            DrawHelper.AddToCanvas(ctx, e);
        }

        protected override void FocusSet(bool value)
        {
        }
    }
}
