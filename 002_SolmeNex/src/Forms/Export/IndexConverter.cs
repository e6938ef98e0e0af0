/*
 * WPF converter that numbers list rows. From a ListViewItem container it finds the owning
 * ListView, asks that ListView's ItemContainerGenerator for the container's index, and returns
 * index plus one as text, so the first row shows "1". The static Instance lets bindings share one
 * converter object.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace SolmeNex.Forms.Export
{
    public class IndexConverter : IValueConverter
    {
        public static IndexConverter Instance = new IndexConverter();

        #region IValueConverter Members

        public Object Convert(Object value, Type TargetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws InvalidCastException unless the bound value is the ListViewItem
            // container itself.
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            //try to return the index+1
            int index = listView.ItemContainerGenerator.IndexFromContainer(item) + 1;

            // IndexFromContainer returns -1 for a container the generator does not own, so such an
            // item shows as "0".
            return index.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
