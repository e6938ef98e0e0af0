/*
 * Turns a SumColumnsParameter into either a Visibility or a left-indent Thickness for a summary
 * row; the binding's target type picks which, and only the column headed "Consolidated matches"
 * counts as a non-main column.
 */
using RegressionTool.Components.Helpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RegressionTool.Components.Converters
{
    public class LevelToMarginConverter : IValueConverter
    {
        public int LeftMargin { get; set; }
        public int OtherMargin { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var columnParams = value as SumColumnsParameter;
            var level = columnParams.Level;
            bool isMainColumn = !columnParams.ColumnHeader.Equals("Consolidated matches");
            if (targetType == typeof(Visibility))
            {
                bool isWithoutMismatches = parameter.ToString().Equals("WithoutMismatches");
                // Non-main columns show only the "WithoutMismatches" element. Main columns at
                // level 0 or TOP show only the other element, and at deeper levels only the
                // "WithoutMismatches" one. A null parameter throws.
                return !isMainColumn ? (isWithoutMismatches ? Visibility.Visible : Visibility.Collapsed)
                    : level == 0 || level == Dashboard.Level.TOP ?
                          (isWithoutMismatches ? Visibility.Collapsed : Visibility.Visible) :
                          (isWithoutMismatches ? Visibility.Visible : Visibility.Collapsed);
            }
            // The else branch is the whole product plus 3: a main column at level 2 gets 15*2+3 =
            // 33, a non-main one 10*2+3 = 23, and TOTAL gets 0. The other three sides are always
            // 2.
            return new Thickness(level == Dashboard.Level.TOTAL ? 0 : (isMainColumn ? 15 : 10) * level + 3, 2, 2, 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
