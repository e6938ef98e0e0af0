/*
 * Supplies a WPF multi-binding converter that splits an available width evenly among the items of
 * an EJMProcessGridItem collection. It also acts as a markup extension that hands out one shared
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using MonitoringControls.Components.EJMComponents;
using System.Collections.ObjectModel;

namespace MonitoringControls.Components
{
    public class ItemsToWidthConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] value,
                              Type targetType,
                              object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // value[0] is the total width and value[1] the item collection.
            double total = (double)value[0];
            var items = value[1] as ObservableCollection<EJMProcessGridItem>;

            // NaN is returned when there is no width or no matching collection; WPF treats a NaN
            // width as automatic sizing.
            if (total == 0 || items == null) 
                return double.NaN;
            else
                return total / items.Count - 12;
        }

        static ItemsToWidthConverter _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The instance is created on first use and returned to every later markup use.
            return _instance ?? (_instance = new ItemsToWidthConverter());
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            // Width is only computed from the items; there is no conversion back to the sources.
            return null;
        }
    }
}
