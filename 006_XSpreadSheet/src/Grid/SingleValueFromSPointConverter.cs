using System;
using System.Globalization;
using System.Windows.Data;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// Gives one coordinate of an SPoint as a double, for binding a scroll bar to the canvas:
    /// the column for SPointInfo.column, the row for SPointInfo.row.
    /// </summary>
    public class SingleValueFromSPointConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is SPoint)) return 0d;
            SPoint point = (SPoint)value;
            return (SPointInfo)parameter == SPointInfo.column ? (double)point.column : (double)point.row;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
