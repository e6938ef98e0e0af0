/*
 * Maps a bound value to a Visibility. A value whose text is "-1" shows the element and any other
 * value collapses it; the parameter "Inverse" swaps the two results.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool
{
    public sealed class EmptyValueConverter : MarkupExtension, IValueConverter
    {

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // XAML uses after the first reuse one shared instance, since the converter keeps no
            // per-use state.
            return _instance ?? (_instance = new EmptyValueConverter());
        }
        private static EmptyValueConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter?.ToString() == "Inverse")
            {
                // A null value gives a null string, so null never matches "-1".
                return value?.ToString() == "-1" ? Visibility.Collapsed : Visibility.Visible;
            }

            return value?.ToString() == "-1" ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
