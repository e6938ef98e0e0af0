/*
 * Value converter that can be used directly as a XAML markup extension. It turns a boolean binding
 * into Italic for true and Normal for false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MonitoringControls.Components.EJMComponents
{
    public class ItemFontStyleDecorationConverter : MarkupExtension, IValueConverter
    {
        private static ItemFontStyleDecorationConverter _instance;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a Boolean.
            Boolean IsStreamIn = (Boolean)value;
            if (IsStreamIn)
                return FontStyles.Italic;
            else
                return FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a two-way binding that writes back would throw here.
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use shares one lazily created instance.
            return _instance ?? (_instance = new ItemFontStyleDecorationConverter());
        }
    }
}
