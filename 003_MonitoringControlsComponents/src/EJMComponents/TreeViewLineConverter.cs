/*
 * Tells a tree view item binding whether the item is the last child of its parent ItemsControl,
 * returning true only for the final index; ConvertBack always returns false.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MonitoringControls.Components.EJMComponents
{
    public class TreeViewLineConverter : MarkupExtension, IValueConverter
    {
        private static TreeViewLineConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a TreeViewItem that already sits inside an ItemsControl; other values fail
            // this cast.
            TreeViewItem item = (TreeViewItem)value;

            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(item);

            // Example: in a parent with 3 items, index 2 gives true, indices 0 and 1 give false.
            return parent.ItemContainerGenerator.IndexFromContainer(item) == parent.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new TreeViewLineConverter());
        }
    }
}
