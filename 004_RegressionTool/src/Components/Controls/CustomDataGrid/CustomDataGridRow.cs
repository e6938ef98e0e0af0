/*
 * A grid row that runs the parent grid's RowDoubleClickCommand with its own data item as the
 * parameter when double-clicked. Nothing runs unless ParentGrid is set on the row, for example
 * through a style binding.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace RegressionTool.Components.Controls.CustomDataGrid
{
    /// <summary>
    /// CustomDataGridRow
    /// </summary>
    public class CustomDataGridRow : DataGridRow
    {
        /// <summary>
        /// OnApplyTemplate override
        /// Hooks the row's double click
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The double-click handler is attached after the template is applied.
            MouseDoubleClick += CustomDataGridRow_MouseDoubleClick;
        }

        private void CustomDataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If ParentGrid or its command is null, the double click is ignored and no exception
            // is thrown.
            ParentGrid?.RowDoubleClickCommand?.Execute(this.DataContext);
        }

        public static readonly DependencyProperty ParentGridProperty = DependencyProperty.Register("ParentGrid", typeof(DataGrid), typeof(CustomDataGridRow), new PropertyMetadata(null));

        static CustomDataGridRow()
        {
            // Makes WPF look up a default style keyed to CustomDataGridRow rather than the
            // DataGridRow style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGridRow), new FrameworkPropertyMetadata(typeof(CustomDataGridRow)));
        }

        /// <summary>
        /// Gets or sets ParentGrid value
        /// </summary>
        public CustomDataGrid ParentGrid
        {
            get { return (CustomDataGrid)GetValue(ParentGridProperty); }
            set { SetValue(ParentGridProperty, value); }
        }
    }
}
