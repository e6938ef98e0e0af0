/*
 * Two one-way WPF binding converters for layout: a number becomes a rectangle of twice its height,
 * and a flag becomes a zero or automatic row height; ConvertBack throws in both.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RegressionTool.Components.Workbench
{
    public class ColumnViewportConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double v = System.Convert.ToDouble(value); // INDEX-20500  - ODL Integration. On first time when tabs of prepare request page are opened - value is null.
            // Null converts to 0, so the rectangle has no height; 1.5 gives width 1 and height 3.
            return new Rect(0.0, 0.0, 1.0, 2 * v);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Source shouldn't be updated");
        }

        #endregion
    }

    public class Bool2RowHeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A true parameter inverts the mapping: normally true gives Auto and false gives 0,
            // and inverted, true gives 0.
            return (parameter != null) && ((bool)parameter) ?
                (((bool)value) ? new GridLength(0) : GridLength.Auto) :
                (((bool)value) ? GridLength.Auto : new GridLength(0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
