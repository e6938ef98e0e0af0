/*
 * Combines several bound booleans with logical AND, negated when the parameter is "Inverse", and
 * serves one shared instance as a markup extension.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class MultiBoolAndConverter : MarkupExtension, IMultiValueConverter
    {
        private static MultiBoolAndConverter _instance;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new MultiBoolAndConverter());
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One unresolved source makes the whole result UnsetValue, so no value is computed
            // from partial input.
            if(values.Any(x=> x == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue ;

            // A null entry throws a NullReferenceException from GetType before this message is
            // reached.
            if(values.Any(x => x.GetType() != typeof(bool))) { throw new Exception("MultiBoolAndConverter accept only boolean values"); }
            if (parameter?.ToString() != "Inverse")
            {
                // Aggregate without a seed throws on an empty values array; [true, false] gives
                // false.
                return values.Select(x => (bool)x).Aggregate((x, y) => x && y);
            }
            else
            {
                // "Inverse" negates the whole AND, so [true, false] gives true and [true, true]
                // gives false.
                return !values.Select(x => (bool)x).Aggregate((x, y) => x && y);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
        #endregion
    }

}
