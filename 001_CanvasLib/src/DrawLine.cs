/*
 * Draws one connection between two points on a drawing canvas as two Paths that share the same
 * geometry. A wide transparent stroke underneath catches mouse clicks, and a thin coloured stroke
 * on top shows the line. The canvas is used as an IDrawingCanvas throughout, supplying the line
 * style, the connection endpoints, click handling and the properties window. A line is built
 * either from two points or from CustomSerializationInfo, whose keys must match the names
 * GetObjectData writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using CanvasLib.Controls.ScriptBar;
using CanvasLib.Helpers;
using CanvasLib.Objects;
using SolmeNex.Serialization;
using SolmeNex.Interfaces;

namespace CanvasLib
{
    public class DrawLine
    {
        protected Canvas ctx;

        /// <summary>
        /// In straight mode, draw rounds these in place, so their stored values change after the
        /// first draw.
        /// </summary>
        public Point fromPoint, toPoint;

        public int fromIDX, toIDX;

        protected struct simple_line_t
        {
            public Point fromPoint, toPoint;
        }

        protected List<simple_line_t> simple_lines = new List<simple_line_t>();

        /// <summary>
        /// When set, draw uses the active colour, but a selected line is still drawn red.
        /// </summary>
        public bool HL = false;

        protected bool selected = false;

        /// <summary>
        /// The setter calls Selected on every assignment, even when the value does not change.
        /// </summary>
        public bool IsSelected
        {
            get { return selected; }
            set {
                selected = value;
                Selected(value);
            }
        }

        public bool isCyclic = false;

        /// <summary>
        /// It is not serialized, but draw forces it to true for artefact lines, so a reloaded
        /// artefact line is dashed again on its next draw.
        /// </summary>
        public bool isDotted = false;

        public bool IsReadOnly = false;

        public bool infocus = false;

        /// <summary>
        /// draw sets it false when realDraw is false and true otherwise, and it is saved with the
        /// line.
        /// </summary>
        protected bool _isvisible = true;

        public bool isArtefactLine = false;

        protected Path final_line_path = new Path();
        protected Path final_line_path_bg = new Path();
        /// <summary>
        /// The keys must match those in GetObjectData, and InitHandlers must run so the later
        /// handler attach and detach calls have a delegate.
        /// </summary>
        public DrawLine(Canvas ctx, CustomSerializationInfo info)
        {
            this.ctx = ctx;


            fromIDX = info.GetInt32("fromIDX");
            toIDX = info.GetInt32("toIDX");

            fromPoint = new Point(info.GetDouble("fromPointX"), info.GetDouble("fromPointY"));
            toPoint = new Point(info.GetDouble("toPointX"), info.GetDouble("toPointY"));
            isCyclic = info.GetBool("isCyclic");
            this._isvisible = info.GetBool("_isvisible");
            this.isArtefactLine = info.GetBool("isArtefactLine");
            InitHandlers();
        }

        public virtual void GetObjectData(CustomSerializationInfo info)
        {

            // Stores the runtime type's full name, so a subclass can be told apart when the data
            // is read back.
            info.Add("InternalType", GetType().FullName);
            info.Add("fromPointX", fromPoint.X);
            info.Add("fromPointY", fromPoint.Y);
            info.Add("toPointX", toPoint.X);
            info.Add("toPointY", toPoint.Y);


            info.Add("fromIDX", fromIDX);
            info.Add("toIDX", toIDX);
            info.Add("isCyclic", isCyclic);
            info.Add("_isvisible", _isvisible);
            info.Add("isArtefactLine", isArtefactLine);
        }


        public DrawLine(Canvas ctx, Point from, Point to, int fromIDX = 0, int toIDX = 0)
        {
            this.ctx = ctx;
            fromPoint = from;
            toPoint = to;
            this.fromIDX = fromIDX;
            this.toIDX = toIDX;
            InitHandlers();
        }

        /// <summary>
        /// The delegate is kept in a field so draw can detach the exact instance it attached; a
        /// fresh lambda on each call would never match.
        /// </summary>
        protected MouseButtonEventHandler LineClickHandler = null;

        protected void InitHandlers()
        {
            LineClickHandler = (object s, MouseButtonEventArgs ev) =>
            {
                if (ctx != null)
                {
                    (ctx as IDrawingCanvas).OnDrawLineClick(this);
                    // Marking the event handled stops it from bubbling on to the canvas once the
                    // click has been passed to OnDrawLineClick.
                    ev.Handled = true;
                }
            };
        }

        /// <summary>
        /// Draw current line into canvas
        /// </summary>
        /// <param name="floatingSegmentCount">segments in flowing line, 128 - lowpower, 256 normal, 512 fast, 1024 very fast but memory consuming</param>
        public void draw(bool realDraw = true, int floatingSegmentCount = 256)
        {

            // Detaching first keeps repeated draw calls from stacking several click handlers on
            // the same Paths.
            final_line_path.MouseDown -= LineClickHandler;
            final_line_path_bg.MouseDown -= LineClickHandler;

            if (!realDraw)
            {
                // This only marks the line hidden and does not take its Paths off the canvas;
                // Remove does that.
                _isvisible = false;
                return;
            }
            if(isArtefactLine)
                isDotted = true;
            _isvisible = true;
            Color c;
            if (HL)
                c = DrawHelper.Color_ActiveLine;
            else
                c = DrawHelper.Color_InactiveLine;

            if (IsSelected)
                c = Colors.Red;

            simple_lines.Clear();

            if ((ctx as IDrawingCanvas).LinesType == eLineType.xStraight)
            {
                // Rounding and then adding 0.5 puts the thin stroke on a pixel centre; for
                // example, 10.3 becomes 10.5.
                fromPoint.X = Math.Round(fromPoint.X, 0) + 0.5;
                fromPoint.Y = Math.Round(fromPoint.Y, 0) + 0.5;
                toPoint.X = Math.Round(toPoint.X, 0) + 0.5;
                toPoint.Y = Math.Round(toPoint.Y, 0) + 0.5;

                PathFigure pathFigure = new PathFigure();


                pathFigure.StartPoint = fromPoint;
                pathFigure.Segments.Add(new LineSegment(toPoint, true));



                PathGeometry pathGeometry = new PathGeometry();
                pathGeometry.Figures.Add(pathFigure);


                final_line_path_bg.Data = pathGeometry;
                // A Transparent brush still takes part in hit testing in WPF, so this 15-wide
                // stroke widens the clickable area around the visible line.
                final_line_path_bg.Stroke = Brushes.Transparent;
                final_line_path_bg.StrokeThickness = 15;
                final_line_path_bg.MouseDown += LineClickHandler;
                // The background is added before the visible path so that it sits underneath it.
                DrawHelper.AddToCanvas(ctx, final_line_path_bg);

                final_line_path.Data = pathGeometry;
                final_line_path.Stroke = new SolidColorBrush(c);
                final_line_path.StrokeThickness = 0.5;

                if (isDotted)
                {
                    // WPF multiplies dash values by StrokeThickness, so with a thickness of 0.5
                    // this gives 5-unit dashes with 5-unit gaps.
                    final_line_path.StrokeDashArray = new DoubleCollection() { 10, 10 };
                    final_line_path.StrokeDashCap = PenLineCap.Round;
                }
                final_line_path.MouseDown += LineClickHandler;
                DrawHelper.AddToCanvas(ctx, final_line_path);

            }else if ((ctx as IDrawingCanvas).LinesType == eLineType.xStagger)
            {
                connection_t con = (ctx as IDrawingCanvas).getConnection(this);

                Rect r1;
                
                // A real shape's bounds are used as the obstacle. Otherwise a 15 by 30 box ending
                // at the start point is used; for fromPoint (100,50) that is x 85–100 and y 35–65.
                if(con.fromObj is Shape && !(con.fromObj is DrawDropzone))
                    r1 = new Rect(new Point(con.fromObj.x, con.fromObj.y), new Size((con.fromObj as Shape).width, (con.fromObj as Shape).height));
                else
                {
                    r1 = new Rect(new Point(fromPoint.X - 15, fromPoint.Y - 15), new Point(fromPoint.X, fromPoint.Y + 15));
                }


                Rect r2;
                if (con.toObj is Shape && !(con.toObj is DrawDropzone))
                    r2 = new Rect(new Point(con.toObj.x, con.toObj.y), new Size((con.toObj as Shape).width, (con.toObj as Shape).height));
                else
                    r2 = new Rect(new Point(toPoint.X, toPoint.Y - 15), new Point(toPoint.X + 15, toPoint.Y + 15));

                // The two rectangles and the segment count go to FlowingLineCalculator, and the
                // resulting group is shared by both Paths.
                GeometryGroup geometry = FlowingLineCalculator.GetLine(fromPoint, toPoint, r1, r2, floatingSegmentCount);

                final_line_path_bg.Data = geometry;
                final_line_path_bg.Stroke = Brushes.Transparent;
                final_line_path_bg.StrokeThickness = 10;
                final_line_path_bg.MouseDown += LineClickHandler;
                DrawHelper.AddToCanvas(ctx, final_line_path_bg);

                final_line_path.Data = geometry;
                final_line_path.Stroke = new SolidColorBrush(c);
                final_line_path.StrokeThickness = 0.5;

                if (isDotted)
                {
                    final_line_path.StrokeDashArray = new DoubleCollection() { 10, 10 };
                    final_line_path.StrokeDashCap = PenLineCap.Round;
                }

                final_line_path.MouseDown += LineClickHandler;
                DrawHelper.AddToCanvas(ctx, final_line_path);

            }
        }
        public void highLight()
        {
            HL = true;
        }

        /// <summary>
        /// Only selecting does anything: it puts this line's panel into the properties window and
        /// gives the canvas a new script editor gasket. Deselecting changes nothing.
        /// </summary>
        protected virtual void Selected(bool value)
        {
            if (value)
            {
                (ctx as IDrawingCanvas).props_win_content.Content = this.GetPropertiesPanel();
                (ctx as IDrawingCanvas).SetScriptGasket(new ScriptEditorGasket());
            }
        }

        public virtual void SetKeyboardFocus()
        {

            // A Path is not focusable by default, so Keyboard.Focus would not take it without
            // this.
            final_line_path.Focusable = true;
            Keyboard.Focus(final_line_path);

        }

        protected StackPanel GetPropertiesPanel()
        {
            StackPanel tmp = new StackPanel();
            tmp.Children.Add(PropsHelper.GetHeader("Connection"));

            connection_t cc = (ctx as IDrawingCanvas).getConnection(this);

            List<List<FrameworkElement>> props = new List<List<FrameworkElement>>();
            // The null-conditional gives a null value when a connection end has no object, instead
            // of throwing.
            props.Add(PropsHelper.GetPropLine("Sender", cc.fromObj?.title));
            props.Add(PropsHelper.GetPropLine("Receiver", cc.toObj?.title));

            tmp.Children.Add(PropsHelper.GetPropGrid(props, false));

            return tmp;
        }

        /// <summary>
        /// Both Paths are taken off the canvas, but their click handlers are not detached here.
        /// </summary>
        public void Remove()
        {
            if (ctx == null)
                return;
            if (final_line_path != null)
                ctx.Children.Remove(final_line_path);
            if (final_line_path_bg != null)
                ctx.Children.Remove(final_line_path_bg);
        }
    }
}
