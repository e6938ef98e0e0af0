/*
 * Compares the ToString text of a bound value with the first part of a '|'-separated parameter,
 * and a second part of "1" negates the result. Every markup use shares one instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RegressionTool.Components.Converters
{
    // value to convert + parameter => true ( value == param or value != param )
    // value to convert + parameterWithNegate => false ( value == param or value != param )

    // e.g.
    // <ListBoxItem IsSelected="{Binding SelectedStyle, Converter={converters:StringParameterToBoolConverter}, ConverterParameter=Simple, Mode=TwoWay}">
    public class StringParameterToBoolConverter : MarkupExtension, IValueConverter
    {
        private static StringParameterToBoolConverter _instance;


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string parameter gives null.
            var parameters = (parameter as string)?.Split('|');
            if (parameters == null || parameters.Length == 0)
            {
                return null;
            }

            // When the value's text is "Simple", the parameters "Simple", "Simple|" and "Simple|0"
            // all give true, and "Simple|1" gives false. Any other flag, such as "Simple|2", falls
            // through to default, which is null here.
            if (parameters.Length == 1 || string.IsNullOrEmpty(parameters[1]) || parameters[1] == "0")
            {
                return value.ToString() == parameters[0];
            }
            else if (parameters[1] == "1")
            {
                return value.ToString() != parameters[0];
            }

            return default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StringParameterToBoolConverter());
        }
    }
}
