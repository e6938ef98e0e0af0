/*
 * Maps an event status string to a status icon for a grid image column. It also acts as a XAML
 * markup extension, so markup can use it directly and get one shared converter instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Used for ejm grid view image source
    /// </summary>
    public class EventStatusToSourceConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and reused by every later call.
        /// </summary>
        private static EventStatusToSourceConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage retval = null;
            var status = (string)value;
            // A null or empty status yields no image.
            if (string.IsNullOrEmpty(status))
                return retval;
            // Only "1", "2" and "3" match. "1" and "2" share the fine icon, "3" gets the bad icon,
            // and any other status returns null.
            switch (status.ToUpper())
            {
                case "2":
                    retval = new BitmapImage(new Uri("/MonitoringControls;component/Icons/au_fine.png", UriKind.Relative));
                    break;
                case "1":
                    retval = new BitmapImage(new Uri("/MonitoringControls;component/Icons/au_fine.png", UriKind.Relative));
                    break;
                case "3":
                    retval = new BitmapImage(new Uri("/MonitoringControls;component/Icons/au_bad.png", UriKind.Relative));
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Converting back is not supported, so the converter only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new EventStatusToSourceConverter());
        }
    }
}
