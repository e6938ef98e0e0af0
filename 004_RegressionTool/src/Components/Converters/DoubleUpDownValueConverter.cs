/*
 * Lets a numeric up-down binding show infinite doubles as empty. Convert turns either infinity
 * into null, and ConvertBack turns null back into an infinity chosen by the converter parameter.
 * ProvideValue hands out one lazily created shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class DoubleUpDownValueConverter : MarkupExtension, IValueConverter
    {
        private static DoubleUpDownValueConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws.
            return double.IsInfinity((double)value) ? null : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A parameter of exactly "Positive" gives positive infinity, any other text gives
                // negative infinity, and a null parameter throws.
                return parameter.ToString() == "Positive" ? double.PositiveInfinity : double.NegativeInfinity;
            }
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DoubleUpDownValueConverter());
        }
    }
}
