/*
 * Combines two bound booleans into one: the result is true only when the key is enabled
 * (values[0]) and the column is a key (values[1]).
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace XPanels.Controls
{
    public class DBKeyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean isKeyEnabled = false;
            Boolean isKey = false;
            // A value that is not a Boolean, such as an unset binding, or fewer than two values,
            // makes the cast or the index fail, and the result is false.
            try
            {
                isKeyEnabled = (Boolean)values[0];
                isKey = (Boolean)values[1];
            }
            catch (Exception)
            {
                return false;
            }
            return isKeyEnabled ? isKey : false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion works one way only.
            throw new NotSupportedException();
        }
    }
}
