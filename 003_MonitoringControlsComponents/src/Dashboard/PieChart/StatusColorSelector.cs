using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace MonitoringControls.Components.Dashboard.PieChart
{
    /// <summary>
    /// The colour of a status of the dashboard (AssetClass.ClassDescr); as a converter it gives the
    /// legend's colour of an AssetClass.
    /// </summary>
    public class StatusColorSelector : IColorSelector, IValueConverter
    {
        public Brush SelectBrush(object item, int index)
        {
            switch ((item as AssetClass)?.ClassDescr)
            {
                case "SUCCESS": return Brushes.LimeGreen;
                case "FAILED": return Brushes.Red;
                case "ACK": return Brushes.RoyalBlue;
                case "NACK": return Brushes.Orange;
                default: return Brushes.Gray;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SelectBrush(value, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
