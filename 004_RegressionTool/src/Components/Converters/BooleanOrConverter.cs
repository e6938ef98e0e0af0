/*
 * Computes a logical OR over the values of a multi-binding. While any input is still unset, it
 * passes UnsetValue on instead of a result. Every markup use shares one instance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class BooleanOrConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // empty values
            if (values.Any(x => x == DependencyProperty.UnsetValue))
                return DependencyProperty.UnsetValue;

            // Returns at the first true, so values after it are never type-checked. [false, true,
            // "x"] gives true, while [false, "x", true] throws. An empty array gives false.
            foreach (var val in values)
            {
                if (!(val is bool))
                {
                    throw new ApplicationException("BooleanOrConverter only accepts boolean as datatype");
                }

                if ((bool)val)
                {
                    return true;
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static BooleanOrConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new BooleanOrConverter());
        }
    }
}
