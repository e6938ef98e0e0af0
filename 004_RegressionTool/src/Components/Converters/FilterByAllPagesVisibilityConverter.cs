/*
 * Chooses the visibility of header elements from a DataGridViewModel's item count. With the
 * "button" parameter, the element shows only while ListItems is empty; with any other parameter,
 * it shows only while ListItems has items. It returns null until both the view model and the
 * column header are bound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using RegressionTool.Components.ViewModel;

namespace RegressionTool.Components.Converters
{
    public class FilterByAllPagesVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var viewModel = values[0] as DataGridViewModel;
            var columnHeader = values[1] as DataGridColumnHeader;

            if (viewModel == null || columnHeader == null)
            {
                return null;
            }

            string columnHeaderContent = columnHeader.Content.ToString();
            // The parameter must be set, and the comparison is case-sensitive, so "Button" counts
            // as not a button.
            bool isButton = parameter.ToString().Equals("button");

            if (viewModel.ListItems.Count > 0)
            {
                return isButton ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return isButton ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
