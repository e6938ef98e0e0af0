using System;
using System.Globalization;
using System.Windows.Data;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;

namespace RegressionTool.Components.Converters
{
    /// <summary>
    /// For a row of the single-record view: the difference text when a string is asked for,
    /// otherwise the row's colour.
    /// </summary>
    public class ItemToDiffAndColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DelimitedItem item = value as DelimitedItem;
            if (item == null)
                return null;
            return targetType == typeof(string) ? (object)item.DiffMessage : item.ReportingContentColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
