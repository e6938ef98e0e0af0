/*
 * Chooses the filter button icon for an activity filter view model. When the model holds at least
 * one filter item, it shows the clear-all-filters image; otherwise it shows the custom-filter
 * image. It is used from XAML as a markup extension that hands back one shared converter instance,
 * and it converts one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using MonitoringControls.Components.FilterForm;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Get filter button image.
    /// </summary>
    public class FilterToIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and reused by every later XAML use.
        /// </summary>
        private static FilterToIconConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            ActivityFilterViewModel input = value as ActivityFilterViewModel;

            BitmapImage img = null;
            // A value that is not an ActivityFilterViewModel, or one with zero filter items, falls
            // to the custom-filter icon.
            if (input != null && input.FilterItems.Count > 0)
            {
                img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/ClearAllFilters_24.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                img = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/CustomFilter_24.png", UriKind.RelativeOrAbsolute));
            }
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new FilterToIconConverter());
        }
    }
}
