/*
 * Shows an element only when every bound boolean matches the mode: all true normally, all false
 * with the "Inverse" parameter. ProvideValue serves one lazily created shared instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class MultiBoolToVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        private static MultiBoolToVisibilityConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new MultiBoolToVisibilityConverter());
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A source that has not resolved yet gives no result.
            if (values.Any(x => x == DependencyProperty.UnsetValue)) { return DependencyProperty.UnsetValue; }

            // Any other value that is not a bool throws, and a null value throws a
            // NullReferenceException.
            if (values.Any(x => x.GetType() != typeof(bool))) { throw new Exception("MultiBoolToVisibilityConverter accept only boolean values"); }

            // && binds tighter than ||, so each mode is tested as its own pair. "Inverse" is not
            // the negation of the normal result: [true, false] is Collapsed in both modes, and an
            // empty array is Visible in both, because All is true for no elements.
            return parameter?.ToString() != "Inverse" && values.All(x => (bool)x) || parameter?.ToString() == "Inverse" && values.All(x => !(bool)x) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
        #endregion
    }

}
