// Stand-in for the outside Xceed.Wpf.DataGrid library: the row that shows one item, a cell a column.
using System.Collections.Generic;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class Row : ListBoxItem
    {
        public List<Cell> Cells { get; } = new List<Cell>();

        internal void Build(DataGridControl grid, object item)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            Cells.Clear();
            foreach (Column column in grid.Columns)
            {
                var cell = new Cell(column, item);
                cell.GotKeyboardFocus += (s, e) => { grid.CurrentColumn = column; grid.CurrentItem = item; };
                Cells.Add(cell);
                panel.Children.Add(cell);
            }
            Content = panel;
        }
    }
}
