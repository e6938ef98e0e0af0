/*
 * Value converter that returns a copy of the bound object by writing it to XAML and parsing that
 * text back, yielding a new object tree rather than the original instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Controls;
using System.IO;
using System.Xml;

using SolmeNex.Core;

namespace MonitoringControls.Components.TabControl
{
    class CloneTabHeader : IValueConverter
    {
        public static CloneTabHeader Instance = new CloneTabHeader();

        public object Convert(object value,
                              Type targetType,
                               object parameter,
                              System.Globalization.CultureInfo culture)
        {
            String xaml = XamlWriter.Save(value);
            return XamlReader.Load(new XmlTextReader(new StringReader(xaml)));
        }

        public object ConvertBack(object value,
                                        Type targetType,
                                        object parameter,
                                        System.Globalization.CultureInfo culture)
        {
            // Reverse conversion is not supported, so bindings that use this converter must be
            // one-way.
            throw new NotSupportedException(ErrorInfo.getInstance().GetExceptionMessage(4));   //ConvertBack is not supported
        }
    }
}
