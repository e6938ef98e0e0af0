/*
 * Shows an element when any bound boolean is true, or any is false under the "Inverse" parameter.
 * Unresolved sources return UnsetValue, non-boolean values throw, and one shared instance serves
 * as a markup extension.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class MultiBoolToVisibilityOrConverter : MarkupExtension, IMultiValueConverter
    {
        private static MultiBoolToVisibilityOrConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new MultiBoolToVisibilityOrConverter());
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Any(x => x == DependencyProperty.UnsetValue)) { return DependencyProperty.UnsetValue; }
            if (values.Any(x => x.GetType() != typeof(bool))) { throw new Exception("MultiBoolToVisibilityConverter accept only boolean values"); }

            // Mixed input such as [true, false] is Visible in both modes, and an empty array is
            // Collapsed in both, because Any is false for no elements.
            return parameter?.ToString() != "Inverse" && values.Any(x => (bool)x) || parameter?.ToString() == "Inverse" && values.Any(x => !(bool)x) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
        #endregion
    }

}
