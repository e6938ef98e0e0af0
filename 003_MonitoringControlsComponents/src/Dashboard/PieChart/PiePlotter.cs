/*
 * Draws AssetClass totals as a pie on a canvas, redrawing everything whenever the size, Data or
 * the selection changes. Slices start at the top and run clockwise, each sweeping its share of the
 * sum of all totals. Items without a positive total get no slice, but still advance the index
 * passed to ColorSelector. The selected item's slice is shifted outward along its middle angle,
 * and clicking a slice raises SliceClicked with its item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MonitoringControls.Components.Dashboard.PieChart
{
    /// <summary>
    /// Draws the pie of the AssetClass totals, one slice an item with a total, coloured by ColorSelector.
    /// The selected slice is drawn moved out of the pie; a click on a slice raises SliceClicked.
    /// </summary>
    public class PiePlotter : Canvas
    {
        /// <summary>
        /// Never null: the Data setter replaces null with an empty list.
        /// </summary>
        List<AssetClass> data = new List<AssetClass>();
        /// <summary>
        /// Compared by reference in Draw; an item not in data highlights nothing.
        /// </summary>
        AssetClass selected;

        public IColorSelector ColorSelector { get; set; }
        public event Action<AssetClass> SliceClicked;

        public PiePlotter()
        {
            // Drawing depends on ActualWidth and ActualHeight, so it runs again on every resize.
            SizeChanged += (s, e) => Draw();
        }

        public List<AssetClass> Data
        {
            get { return data; }
            set { data = value ?? new List<AssetClass>(); Draw(); }
        }

        public void Select(AssetClass item)
        {
            selected = item;
            Draw();
        }

        public void ClearSelection()
        {
            Select(null);
        }

        void Draw()
        {
            Children.Clear();
            double total = data.Sum(x => x.Total);
            // The 6-pixel margin leaves room for the 5-pixel shift of the selected slice; a 200 by
            // 120 canvas gives r = 54.
            double r = Math.Min(ActualWidth, ActualHeight) / 2 - 6;
            // With no positive total, or no room, the canvas stays empty.
            if (total <= 0 || r <= 0) return;
            Point c = new Point(ActualWidth / 2, ActualHeight / 2);
            // -π/2 points straight up, since y grows downward on screen.
            double angle = -Math.PI / 2;
            for (int i = 0; i < data.Count; i++)
            {
                AssetClass item = data[i];
                if (item.Total <= 0) continue;
                // Totals 3 and 1 give sweeps of 3π/2 and π/2.
                double sweep = 2 * Math.PI * item.Total / total;
                double mid = angle + sweep / 2;
                Point o = item == selected ? new Point(c.X + 5 * Math.Cos(mid), c.Y + 5 * Math.Sin(mid)) : c;
                Geometry g;
                // A single slice covering the whole pie would start and end its arc at the same
                // point, which draws nothing, so a full circle is used instead.
                if (sweep >= 2 * Math.PI - 1e-9)
                    g = new EllipseGeometry(o, r, r);
                else
                {
                    var fig = new PathFigure { StartPoint = o, IsClosed = true };
                    fig.Segments.Add(new LineSegment(new Point(o.X + r * Math.Cos(angle), o.Y + r * Math.Sin(angle)), true));
                    // isLargeArc must be set when the sweep passes half a turn, or the arc would
                    // take the short way round.
                    fig.Segments.Add(new ArcSegment(new Point(o.X + r * Math.Cos(angle + sweep), o.Y + r * Math.Sin(angle + sweep)), new Size(r, r), 0, sweep > Math.PI, SweepDirection.Clockwise, true));
                    g = new PathGeometry(new[] { fig });
                }
                // Without a ColorSelector, or when it returns null, the slice is gray.
                var slice = new Path { Data = g, Fill = ColorSelector?.SelectBrush(item, i) ?? Brushes.Gray, Stroke = Brushes.White, ToolTip = item.Class + ": " + item.Total };
                // item is declared inside the loop body, so each slice reports its own item.
                slice.MouseLeftButtonUp += (s, e) => SliceClicked?.Invoke(item);
                Children.Add(slice);
                angle += sweep;
            }
        }
    }
}
