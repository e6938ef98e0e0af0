/*
 * Draws a shape grid's resize outline and decides whether mouse moves reach the base drawer.
 * drawResizer strokes transparent rectangles sized from the parent's width, height and border
 * size; OnMouseMove forwards only for deletable shapes outside five join or include-interface
 * subtypes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using SolmeNex.Interfaces;

namespace CanvasLib
{
    public partial class ShapeGrid : Shape , IDataSourceFormSource
    {
        /// <summary>
        /// left is an alias of IN, so both share the value 0.
        /// </summary>
        public enum x_content_direction { IN, OUT, BOTH, left = IN }

        private partial class Drawer : BaseDrawer  
        {
            protected void drawResizer(DrawingContext dc)
            {
                double b = parent.resizeBorderSize;
                // A fixed 18-by-18 square in the bottom-right corner, independent of b.
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(parent.width - 18, parent.height - 18, 18, 18)); // resizer
                // Edge strips of thickness b stop b short of each end to leave the corners free;
                // with width 100 and b 5 the top strip spans x 5 to 95.
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(b, 0, parent.width - 2 * b, b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(b, parent.height - b, parent.width - 2 * b, b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(0, b, b, parent.height - 2 * b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(parent.width - b, b, b, parent.height - 2 * b));
                // The four b-by-b corner squares fill the gaps left by the strips.
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(0, 0, b, b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(parent.width - b, 0, b, b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(0, parent.height - b, b, b));
                dc.DrawRectangle(Brushes.Transparent, pen_border, new Rect(parent.width - b, parent.height - b, b, b));
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                // Excluded subtypes and non-deletable shapes skip base handling and just show an
                // arrow cursor.
                if (parent.type != EShapeTypes.SubType.xTranslatorJoinDataSet && parent.type != EShapeTypes.SubType.xTranslatorJoinKeys &&
                    parent.type != EShapeTypes.SubType.xTranslatorJoinResult &&
                    parent.type != EShapeTypes.SubType.xIncludeInterfaceIn && parent.type != EShapeTypes.SubType.xIncludeInterfaceOut && parent.AllowDelete) base.OnMouseMove(e);
                else this.Cursor = Cursors.Arrow;
            }
        }
    }
}
