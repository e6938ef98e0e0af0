using System;
using System.Globalization;
using System.Windows.Data;

namespace SolmeNex.Converters
{
    /// <summary>Passes a flag on as it is, or inverted when the parameter is "False" (e.g. IsReadOnly to IsEnabled).</summary>
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = value is bool b && b;
            return bool.TryParse(parameter as string, out bool keep) && !keep ? !flag : flag;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
