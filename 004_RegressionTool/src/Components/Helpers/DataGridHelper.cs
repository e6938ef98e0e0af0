using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Helpers
{
    /// <summary>Attached properties of the comparison grids: the HeaderItem a column shows, and the model's columns a grid shows.</summary>
    public static class DataGridHelper
    {
        public static readonly DependencyProperty Tag = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(DataGridHelper));

        public static readonly DependencyProperty Columns = DependencyProperty.RegisterAttached("Columns", typeof(ObservableCollection<DataGridColumn>), typeof(DataGridHelper), new PropertyMetadata(null, OnColumnsChanged));

        public static void SetColumns(DependencyObject grid, ObservableCollection<DataGridColumn> value) => grid.SetValue(Columns, value);

        public static ObservableCollection<DataGridColumn> GetColumns(DependencyObject grid) => (ObservableCollection<DataGridColumn>)grid.GetValue(Columns);

        // The grid's own Columns cannot be bound, so they follow the bound collection: a new collection replaces them, and its changes are copied while it is the bound one.
        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            var columns = e.NewValue as ObservableCollection<DataGridColumn>;
            if (columns != null)
                columns.CollectionChanged += (s, a) => { if (GetColumns(grid) == s) Copy(grid, columns); };
            Copy(grid, columns);
        }

        private static void Copy(DataGrid grid, ObservableCollection<DataGridColumn> columns)
        {
            grid.Columns.Clear();
            if (columns != null)
                foreach (var column in columns)
                    grid.Columns.Add(column);
        }
    }
}
