/*
 * Maps a tab name to its header image in a WPF binding. "star_calc_tab" gets a calculator image
 * and "express_tab" gets a check image. Null, empty or any other name yields null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SolmeNex.ExecuteAndValidateExpression
{
    public class TabsImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage image = null;
            // This is a direct cast: a null value passes through as null, but a non-string value
            // throws InvalidCastException before the checks below.
            string tabName = (string)value;

            if (string.IsNullOrEmpty(tabName))
            {
                return image;
            }

            if (tabName == "star_calc_tab")
            {
                image = new BitmapImage(new Uri("/EagleEditor;component/Images/Calculator_blue.png", UriKind.Relative));
            }
            else if (tabName == "express_tab")
            {
                image = new BitmapImage(new Uri("/EagleEditor;component/Images/Check.png", UriKind.Relative));
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; writing back throws.
            throw new NotImplementedException();
        }
    }
}
