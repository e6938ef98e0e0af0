/*
 * Draws a small black square over the bottom right corner of the selected cell of a DataGridView's
 * parameters grid. IncludeAdorner subscribes to SelectedCellsChanged. On each change it first
 * removes every handle through ClearAdorner, then adds a new FillHandleAdorner only when exactly
 * one cell is selected. ClearAdorner finds cells by walking the grid's visual tree with FindCells.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RegressionTool.Components.View;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// The small square drawn at the bottom right corner of the selected cell of a comparison grid.
    /// </summary>
    public class FillHandleAdorner : Adorner
    {
        private const double Size = 6;

        public FillHandleAdorner(UIElement cell) : base(cell)
        {
            // The adorner ignores hit testing, so mouse input reaches the cell underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            // The square is centred on the corner, half inside the cell. For a 100 by 20 cell it
            // spans 97 to 103 across and 17 to 23 down.
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(size.Width - Size / 2, size.Height - Size / 2, Size, Size));
        }

        /// <summary>Shows the handle on the grid's selected cell from now on.</summary>
        public static void IncludeAdorner(DataGridView view)
        {
            DataGrid dataGrid = view.parametersDataGrid;
            dataGrid.SelectedCellsChanged += (sender, e) =>
            {
                // Old handles are removed before the selection is checked. Selecting several
                // cells, or none, therefore leaves no handle.
                ClearAdorner(dataGrid);
                if (dataGrid.SelectedCells.Count != 1)
                    return;
                DataGridCellInfo info = dataGrid.SelectedCells[0];
                FrameworkElement content = info.Column?.GetCellContent(info.Item);
                // Nothing is drawn when no cell content is found for the item, or when the
                // content's parent is not a DataGridCell.
                DataGridCell cell = content?.Parent as DataGridCell;
                AdornerLayer layer = cell != null ? AdornerLayer.GetAdornerLayer(cell) : null;
                layer?.Add(new FillHandleAdorner(cell));
            };
        }

        /// <summary>Removes the handles drawn over the grid's cells.</summary>
        public static void ClearAdorner(DataGrid dataGrid)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(dataGrid);
            if (layer == null)
                return;
            // Only FillHandleAdorner instances are removed; other adorners on the cells stay.
            foreach (DataGridCell cell in FindCells(dataGrid))
                foreach (Adorner adorner in layer.GetAdorners(cell) ?? new Adorner[0])
                    if (adorner is FillHandleAdorner)
                        layer.Remove(adorner);
        }

        private static System.Collections.Generic.IEnumerable<DataGridCell> FindCells(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is DataGridCell cell)
                    yield return cell;
                // The search continues inside each child, including below a found cell, so nested
                // cells are found too.
                foreach (DataGridCell inner in FindCells(child))
                    yield return inner;
            }
        }
    }
}
