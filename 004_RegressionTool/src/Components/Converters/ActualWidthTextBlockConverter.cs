/*
 * Gives a grid column a width of 20 pixels when the first bound width is smaller than the second,
 * and 0 pixels otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RegressionTool.Components.Converters
{
    public class ActualWidthTextBlockConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed double, such as a binding that has not resolved yet,
            // becomes null here and leads to the 0-pixel result. For example, 100 and 120 give 20
            // pixels, while 120 and 120 give 0.
            double? width = values[0] as double?;
            double? actualWidth = values[1] as double?;

            if (!width.HasValue || !actualWidth.HasValue)
                return new GridLength(0, GridUnitType.Pixel);

            return (width < actualWidth && width.HasValue && actualWidth.HasValue) ? new GridLength(20, GridUnitType.Pixel) : new GridLength(0, GridUnitType.Pixel);
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
