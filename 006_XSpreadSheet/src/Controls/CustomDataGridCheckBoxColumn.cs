/*
 * Makes a checkbox column whose cells hold a live CheckBox that reports each check and uncheck
 * through HandleClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace XSpreadSheet.Controls
{
    public class CustomDataGridCheckBoxColumn : DataGridCheckBoxColumn
    {
        public object Owner = null;
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // The editing element is used for display too, so the box toggles without entering
            // edit mode.
            var output = base.GenerateEditingElement(cell, dataItem) as CheckBox;
            // Only cells generated while HandleClick has a subscriber get the handlers and
            // styling.
            if (HandleClick != null)
            {
                output.Checked += new RoutedEventHandler(HandleClick);
                output.Unchecked += new RoutedEventHandler(HandleClick);
                output.Focusable = false;
                output.RenderTransform = new ScaleTransform(0.9, 0.9);
                output.Margin = new Thickness(0, 1, 0, 0);
            }
            return output;
        }

        public event RoutedEventHandler HandleClick;
    }
}
