/*
 * Turns a double width into a pixel GridLength for binding, mapping NaN (such as an unset Width)
 * to zero, and converts back by returning the GridLength's Value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace XPanels
{
    public class WithToGridWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            GridLength width = new GridLength(0);
            // The unboxing cast throws if value is not a boxed double.
            if (!Double.IsNaN((double)value))
            {
                width = new GridLength((double)value);
            }
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = 0;
            width = ((GridLength)value).Value;
            return width;
        }
    }
}
