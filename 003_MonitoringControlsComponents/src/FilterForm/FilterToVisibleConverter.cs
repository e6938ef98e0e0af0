/*
 * Converts a filter view model into a Visibility that shows an element only when filter items are
 * set, usable inline in XAML as a markup extension.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MonitoringControls.Components.FilterForm
{
    public class FilterToVisibleConverter : MarkupExtension, IValueConverter
    {
        private static FilterToVisibleConverter _instance;

        /// <summary>
        /// Null gives null; a value that is not the view model, or one with no FilterItems, gives
        /// Hidden, which unlike Collapsed keeps the element's layout space. One or more items give
        /// Visible.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                    return null;
            var e = value as ActivityFilterViewModel;
            if (e == null)
                return Visibility.Hidden;

            Visibility ret = Visibility.Hidden;
           
            if(e.FilterItems.Count>0)
            {
                ret = Visibility.Visible;
            }
            
            return ret;
        }

        /// <summary>
        /// Only one-way bindings work; a binding that writes back ends up here and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Hands out one lazily created static instance for every XAML use.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new FilterToVisibleConverter());
        }
    }
}
