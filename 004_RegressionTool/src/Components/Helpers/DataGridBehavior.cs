/*
 * Attached property that numbers a DataGrid's rows in their headers. Setting DisplayRowNumber to
 * true hooks the grid's LoadingRow and UnloadingRow events to SetRowNumber, and setting it to
 * false unhooks them. The property has no effect on an element that is not a DataGrid.
 */
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Helpers
{
    /// <summary>Attached property that shows each row's 1-based number in its row header.</summary>
    public static class DataGridBehavior
    {
        public static readonly DependencyProperty DisplayRowNumberProperty = DependencyProperty.RegisterAttached(
            "DisplayRowNumber", typeof(bool), typeof(DataGridBehavior), new FrameworkPropertyMetadata(false, OnDisplayRowNumberChanged));

        public static bool GetDisplayRowNumber(DependencyObject target)
        {
            return (bool)target.GetValue(DisplayRowNumberProperty);
        }

        public static void SetDisplayRowNumber(DependencyObject target, bool value)
        {
            target.SetValue(DisplayRowNumberProperty, value);
        }

        private static void OnDisplayRowNumberChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = target as DataGrid;
            if (dataGrid == null)
                return;
            // Handlers are always removed before any are added, so setting true twice never
            // numbers a row twice, and setting false leaves none attached.
            dataGrid.LoadingRow -= SetRowNumber;
            dataGrid.UnloadingRow -= SetRowNumber;
            if ((bool)e.NewValue)
            {
                dataGrid.LoadingRow += SetRowNumber;
                dataGrid.UnloadingRow += SetRowNumber;
            }
        }

        private static void SetRowNumber(object sender, DataGridRowEventArgs e)
        {
            // The header is the row's current index plus one, so index 0 shows "1" and index 41
            // shows "42".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
