/*
 * Links a bool, for example a radio button's checked state, to an enum property. Convert returns
 * true when the bound value equals the member named by the parameter. ConvertBack writes that
 * member when the bool is true. Every markup use shares one instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    public class ParameterizedEnumBooleanConverter : MarkupExtension, IValueConverter
    {
        private static ParameterizedEnumBooleanConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new ParameterizedEnumBooleanConverter());
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = parameter as string;
            
            if (str == null) return DependencyProperty.UnsetValue;

            // A value with no defined member, such as a cast number or a combination of flags,
            // gives UnsetValue.
            if (!Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

            // Enum.Parse accepts a member name or numeric text, matched case-sensitively, and
            // throws if the parameter matches neither.
            var parameterValue = Enum.Parse(value.GetType(), str);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = parameter as string;
            
            var toBool = (bool)value;

            // An unchecked box leaves the source as it is.
            if (!toBool) return Binding.DoNothing;

            // A missing parameter maps to the enum's zero value, or unset if the target can't
            // parse "0".
            if (str == null)
            {
                try
                {
                    return Enum.Parse(targetType, "0");
                }
                catch (Exception)
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            // targetType must be the enum type. The parameter is parsed the same way as in
            // Convert, so checking the control restores the member it shows as checked.
            return Enum.Parse(targetType, str);
        }
    }
}
