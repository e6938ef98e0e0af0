/*
 * Applies the same leaf test as FunctionImageSourceConverter. A TreeViewItem with no child items
 * yields Visible. Parent items, null and any other value yield Collapsed, so the bound element
 * takes no layout space on those rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolmeNex.ExecuteAndValidateExpression
{
    public class FunctionImageVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null || item.Items.Count > 0)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
