/*
 * Maps a nullable bool to a Visibility, or to a black or transparent brush when the target is a
 * Brush, and maps a Visibility back to a bool. The "Inverse" parameter flips the mapping.
 * ProvideValue hands every XAML use one shared instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace RegressionTool.Components.Converters
{
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var nullableBool = value as bool?;

            // The Inverse check runs before the Brush check, so with "Inverse" the result is
            // always a Visibility, even for a Brush target. Null gives Collapsed in both modes.
            if (parameter?.ToString() == "Inverse")
            {
                return nullableBool == null
                            ? Visibility.Collapsed
                            : nullableBool.Value
                                ? Visibility.Collapsed
                                : Visibility.Visible;
            }

            // True gives black, while false and null both give transparent.
            if (targetType == typeof(Brush))
            {
                return nullableBool == null
                ? new SolidColorBrush(Colors.Transparent)
                : nullableBool.Value
                    ? (Brush)new SolidColorBrush(Colors.Black)
                    : new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                return nullableBool == null
                ? Visibility.Collapsed
                : nullableBool.Value
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter?.ToString() == "Inverse")
            {
                // Hidden and Collapsed both count as not visible. The cast throws if the value is
                // not a Visibility.
                return (Visibility)value != Visibility.Visible;
            }
            else
            {
                return (Visibility)value == Visibility.Visible;
            }
        }


        /// <summary>
        /// Created on the first ProvideValue call and then reused by every markup use.
        /// </summary>
        private static BoolToVisibilityConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new BoolToVisibilityConverter());
        }
    }
}
