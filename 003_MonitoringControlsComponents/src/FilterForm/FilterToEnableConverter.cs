/*
 * Converts a filter view model into a bool that tells whether any filter items are set, and
 * doubles as a markup extension so XAML can use it inline.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MonitoringControls.Components.FilterForm
{
    public class FilterToEnableConverter : MarkupExtension, IValueConverter
    {
        private static FilterToEnableConverter _instance;

        /// <summary>
        /// Null gives null, and any value that is not the view model gives false; a view model with
        /// one or more FilterItems gives true, and an empty one gives false.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                    return null;
            ActivityFilterViewModel e = value as ActivityFilterViewModel;
            if (e == null)
                return false;

            bool ret = false;
           
            if (e.FilterItems.Count > 0)
            {
                ret = true;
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
            return _instance ?? (_instance = new FilterToEnableConverter());
        }
    }
}
