/*
 * Converter that stripes ListView rows. It finds the row's 1-based position the same way
 * IndexConverter does, then returns the parameter colour for even positions and white for odd
 * ones. The first row is therefore white and the second is shaded.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolmeNex.Forms.Export
{
    public class StripyColorConverter : IValueConverter
    {
        public static StripyColorConverter Instance = new StripyColorConverter();

        #region IValueConverter Members

        public Object Convert(Object value, Type TargetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string sColor = parameter as string;
            // This grey is the fallback when ConverterParameter is missing or is not a colour. The
            // parameter is hex without the leading '#', e.g. "DDEEFF". If parsing throws, the
            // empty catch leaves backColor unchanged.
            SolidColorBrush backColor = new BrushConverter().ConvertFromString("#FFEEEEEE") as SolidColorBrush;
            try
            {
                backColor = new BrushConverter().ConvertFromString("#" + sColor) as SolidColorBrush;
            }
            catch { }
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            //try to return the index+1
            int index = listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
            if (index % 2 == 0)
                return backColor;
            else
                return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
