/*
 * Maps a step status code string to a status icon for bindings. "1" and "2" both give the au_fine
 * image and "3" gives au_bad. Null, empty or any other string gives null. A non-string value fails
 * the cast with InvalidCastException. ProvideValue hands every XAML use one cached instance.
 */
using System;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace MonitoringControls.Components.EJMComponents
{
    public class StatusToSourceConverterSteps : MarkupExtension, IValueConverter
    {
        private static StatusToSourceConverterSteps _instance;
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage bi = null;
            string status = (string)value;
            if (string.IsNullOrEmpty(status)) return bi;
            switch (status.ToUpper())
            {
                case "2":
                    bi = new BitmapImage(new Uri(@"/MonitoringControls;component/Icons/au_fine.png", UriKind.Relative));
                    break;
                case "1":
                    bi = new BitmapImage(new Uri(@"/MonitoringControls;component/Icons/au_fine.png", UriKind.Relative));
                    break;
                case "3":
                    bi = new BitmapImage(new Uri(@"/MonitoringControls;component/Icons/au_bad.png", UriKind.Relative));
                    break;
            }
            return bi;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StatusToSourceConverterSteps());
        }
    }
}
