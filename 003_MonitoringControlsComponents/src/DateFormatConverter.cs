/*
 * Converts a date string to a DateTime for display and a DateTime back to a yyyy/MM/dd string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace MonitoringControls.Components
{
    public class DateFormatConverter : MarkupExtension, IValueConverter
    {
        DateFormatConverter _instance;

        #region IValueConverter Members
        public object Convert(object values, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            var d = values as string;
            if(!string.IsNullOrEmpty(d))
            {
                try
                {
                    // DateTime.Parse here uses the thread's current culture, not the culture
                    // argument. A string that fails to parse yields the default DateTime instead
                    // of an error.
                    return DateTime.Parse(d);
                }
                catch
                {
                    return new DateTime();
                }
            }
            else
            {
                // A null, empty or non-string source yields null.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetTypes, object parameter,System.Globalization.CultureInfo culture)
        {
            var dt = value as DateTime?;
            // A null or non-DateTime value becomes an empty string.
            if (dt != null)
            {
                return dt.Value.ToString("yyyy/MM/dd");
            }
            else
                return "";
        }
        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each XAML use of the extension creates and reuses its own converter.
            return _instance ?? (_instance = new DateFormatConverter());
        }
    }   
}
