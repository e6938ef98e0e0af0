/*
 * Converts a double fraction to a whole-number percent string for one-way bindings; ConvertBack is
 * not supported. Instance gives a shared object to reuse.
 */
using System;
using System.Windows.Data;

namespace MonitoringControls.Components.EJMComponents
{
    public class PercentFormatter : IValueConverter
    {
        public static PercentFormatter Instance = new PercentFormatter();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var dValue = (double)value;
            // For example, 0.256 becomes 25.6, then 26, then "26%". Math.Round rounds halves to
            // even, so 0.125 gives 12. The unboxing cast throws unless value is a boxed double.
            dValue = Math.Round(dValue * 100.0d, 0);

            return dValue.ToString() + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("This method should never be called");
        }
    }
}
