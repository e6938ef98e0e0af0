/*
 * Picks the icon for a tree row in a WPF binding. A TreeViewItem with no child items gets a method
 * image loaded from a component resource. Parent items, null and any non-TreeViewItem value get
 * null, so no image is shown.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SolmeNex.ExecuteAndValidateExpression
{
    public class FunctionImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null || item.Items.Count > 0)
            {
                return null;
            }
            return new BitmapImage(new Uri("/EagleEditor;component/Images/methpub_obj.png", UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; writing back throws.
            throw new NotImplementedException();
        }
    }
}
