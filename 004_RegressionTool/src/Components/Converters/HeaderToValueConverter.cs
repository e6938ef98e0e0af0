/*
 * Converters for comparison-grid cells whose meaning comes from their column header.
 * NameOfheaderConverter doubles the first underscore of a header text. HeaderToValueConverter
 * takes a DataGridCell and a dictionary from HeaderItem to DelimitedItem. It finds the column's
 * HeaderItem through the DataGridHelper.Tag attached property, then returns text, a brush or a
 * visibility for that item, based on the binding's target type and the header prefix before the
 * first underscore. HeaderToValueCommentConverter does the same lookup but only yields the prior
 * comment of Comment columns. A failed lookup yields a neutral value from EmptyValue instead of
 * throwing.
 */
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace RegressionTool.Components.Converters
{
    public class NameOfheaderConverter : MarkupExtension, IValueConverter
    {
        private static NameOfheaderConverter _instance;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first separator is doubled: "A_B_C" splits into three parts, the first
            // becomes "A_", and the join gives "A__B_C". A header with no underscore is returned
            // unchanged.
            var result = value.ToString().Split('_');
            if (result.ToList().Count == 1)
                return value;
            result[0] += "_";
            return String.Join("_", result);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new NameOfheaderConverter());
        }
    }

    public class HeaderToValueConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool addMainColumnOfSum = false;
            // Expects at least two bound values, the cell first and the dictionary second; any
            // other shape gives the empty value for the target type.
            if (!(value[0] is DataGridCell && value[1] is Dictionary<HeaderItem, ComparisonDialogHelper.DelimitedItem>))
            {
                return EmptyValue(targetType);
            }

            var cell = value[0] as DataGridCell;
            var dictionary = value[1] as Dictionary<HeaderItem, ComparisonDialogHelper.DelimitedItem>;
            var extColumn = cell.Column;
            var tempHeader = extColumn.Header as string;
            // The column type is the header text before the first underscore, so "DIFF_X" gives
            // "DIFF"; a header with no underscore is its own type.
            var extColumnType = tempHeader.Split('_')[0];
            // The HeaderItem stored on the column through the attached DataGridHelper.Tag property
            // is the dictionary key for this cell's values.
            var valueForItemTag = extColumn.GetValue(DataGridHelper.Tag) as HeaderItem;
            // default(HeaderItem) is null here, since the as cast requires HeaderItem to be a
            // reference type.
            if (dictionary == null || valueForItemTag == default(HeaderItem))
            {
                return EmptyValue(targetType);
            }
            if (!dictionary.ContainsKey(valueForItemTag))
            {
                return EmptyValue(targetType);
            }
            if (targetType == typeof(string))
            {
                var item = dictionary[valueForItemTag];
                // A header such as "DISPLAY_LEFT_X" splits to "DISPLAY", so it is matched on its
                // full prefix instead.
                switch (tempHeader.StartsWith("DISPLAY_LEFT") ? "DISPLAY_LEFT" : extColumnType)
                {
                    case "DIFF": return item.DiffMessage;
                    // A null display comment becomes an empty string, so the cell never receives
                    // null from this case.
                    case "Comment": return !string.IsNullOrEmpty(item.DisplayComment) ? item.DisplayComment : string.Empty;
                    case "LEFT":
                    case "DISPLAY_LEFT": return item.OriginalValue;
                    // Key columns show the original value and fall back to the reporting value
                    // only when the original is null or empty.
                    case "PK": return string.IsNullOrEmpty(item.OriginalValue) ? item.ReportingValue : item.OriginalValue;
                }
                // Every other column type, DISPLAY_RIGHT included, shows the reporting value.
                return item.ReportingValue;
            }
            else if (targetType == typeof(Brush))
            {
                // Key columns and DISPLAY_LEFT or DISPLAY_RIGHT columns are never coloured; all
                // others take the item's reporting colour.
                var isPk = extColumnType.Equals("PK") || tempHeader.StartsWith("DISPLAY_LEFT") || tempHeader.StartsWith("DISPLAY_RIGHT");
                return isPk ? new SolidColorBrush(Colors.Transparent) : dictionary[valueForItemTag].ReportingContentColor;
            }
            else if (targetType == typeof(Visibility))
            {
                // The || tests bind tighter than ?:, so this picks the same brush as the Brush
                // branch above.
                var isReportingValuePresent = extColumnType.Equals("PK") || tempHeader.StartsWith("DISPLAY_LEFT") || tempHeader.StartsWith("DISPLAY_RIGHT") ? new SolidColorBrush(Colors.Transparent) : dictionary[valueForItemTag].ReportingContentColor;
                // A null reporting colour counts as transparent; the element is shown only when
                // the item carries a non-transparent colour.
                if (Colors.Transparent.Equals(isReportingValuePresent?.Color ?? Colors.Transparent))
                    addMainColumnOfSum = false;
                else
                    addMainColumnOfSum = true;
                return addMainColumnOfSum ? Visibility.Visible : Visibility.Collapsed;
            }
            // Targets other than string, Brush and Visibility get an empty string.
            return EmptyValue(targetType);
        }

        /// <summary>
        /// Neutral fallbacks: Collapsed for Visibility, a transparent brush for Brush, and an empty
        /// string for every other target.
        /// </summary>
        private static object EmptyValue(Type targetType)
        {
            if (targetType == typeof(Visibility))
                return Visibility.Collapsed;
            else if (targetType == typeof(Brush))
                return new SolidColorBrush(Colors.Transparent);
            return String.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class HeaderToValueCommentConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value[0] is DataGridCell && value[1] is Dictionary<HeaderItem, ComparisonDialogHelper.DelimitedItem>))
            {
                return EmptyValue(targetType);
            }

            var cell = value[0] as DataGridCell;
            var dictionary = value[1] as Dictionary<HeaderItem, ComparisonDialogHelper.DelimitedItem>;
            var extColumn = cell.Column;
            var tempHeader = extColumn.Header as string;
            var extColumnType = tempHeader.Split('_')[0];
            var valueForItemTag = extColumn.GetValue(DataGridHelper.Tag) as HeaderItem;
            if (dictionary == null || valueForItemTag == default(HeaderItem))
            {
                return EmptyValue(targetType);
            }
            if (!dictionary.ContainsKey(valueForItemTag))
            {
                return EmptyValue(targetType);
            }
            // For every target except Visibility, Comment columns return the item's prior comment;
            // other columns and Visibility targets fall through to EmptyValue.
            if (targetType != typeof(Visibility))
            {
                var item = dictionary[valueForItemTag];
                switch (extColumnType)
                {
                    case "Comment": return item.PriorComment;
                }
            }
            return EmptyValue(targetType);
        }

        /// <summary>
        /// This EmptyValue has no Brush case, so a Brush target gets an empty string here.
        /// </summary>
        private static object EmptyValue(Type targetType)
        {
            if (targetType == typeof(Visibility))
                return Visibility.Collapsed;
            return String.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
