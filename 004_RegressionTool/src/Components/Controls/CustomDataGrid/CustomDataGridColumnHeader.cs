/*
 * A column header that opens its own ContextMenu just below itself when clicked, with its default
 * style looked up under this type.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RegressionTool.Components.Controls.CustomDataGrid
{
    /// <summary>
    /// CustomDataGridColumnHeader
    /// </summary>
    public class CustomDataGridColumnHeader : DataGridColumnHeader
    {
        /// <summary>
        /// OnApplyTemplate override
        /// Containg datagrid's columnheaders's content parts
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The handler is attached once the template is applied.
            Click += Header_Click;
        }

        static CustomDataGridColumnHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomDataGridColumnHeader), new FrameworkPropertyMetadata(typeof(CustomDataGridColumnHeader)));
        }

        private void Header_Click(object sender, RoutedEventArgs e)
        {
            // A header without a ContextMenu does nothing extra on click.
            if (ContextMenu != null)
            {
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                ContextMenu.PlacementTarget = this;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
