/*
 * Holds two WPF binding converters that the comparison grid dialog's data templates use.
 * HeaderToValueConverter finds the DelimitedItem a row holds for a header column. It returns that
 * item's text or its brush, depending on the binding's target type, so one converter can serve
 * both a label's content and its color. CommentsToToolTipConverter combines bound comment strings
 * into a two-line tooltip. Both converters work one way only.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RegressionTool.Components.Helpers;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.View;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;

using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;

namespace RegressionTool.Components
{
    public partial class TagValueComparisonGridDialog : System.Windows.Controls.UserControl, IMultiComparisonResultsDialog
    {
        #region Converters for DataTemplate

        /// <summary>
        /// The binding parameter is read as an object array of {property name, HeaderItem}, and the
        /// property name picks which value of the cell is returned.
        /// </summary>
        public class HeaderToValueConverter : System.Windows.Data.IValueConverter
        {
            Dictionary<String, Utils.Data> leftDataTypes;
            Dictionary<String, Utils.Data> rightDataTypes;

            public HeaderToValueConverter(Dictionary<String, Utils.Data> leftDataTypes, Dictionary<String, Utils.Data> rightDataTypes)
            {
                this.leftDataTypes = leftDataTypes;
                this.rightDataTypes = rightDataTypes;
            }


            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                ListItem listItem = value as ListItem;
                var param = parameter as object[];
                var propertyName = param[0] as String;
                var headerItem = param[1] as HeaderItem;

                // If the bound value is not a ListItem, or the second parameter element is not a
                // HeaderItem, the result is null and the binding shows nothing.
                if (listItem == null || headerItem == null)
                {
                    return null;
                }

                // Return empty if current line doesn't contain attribute
                if (!listItem.Items.ContainsKey(headerItem))
                {
                    // A row that lacks this column counts as agreeing: the DIFF column reads
                    // "match" and every other column gets an empty string, even when a brush was
                    // requested.
                    return propertyName == "DIFF" ? "match" : String.Empty;
                }

                // Return text for label
                if (targetType == typeof(string))
                {
                    // For text requests, DIFF shows the diff message, LEFT and DISPLAY_LEFT show
                    // the original value, and all other names show the reporting value.
                    DelimitedItem delimItem = listItem.Items[headerItem];

                    if (propertyName.Equals("DIFF"))
                    {
                        return delimItem.DiffMessage;
                    }
                    else if (propertyName.Equals("LEFT") || propertyName.Equals("DISPLAY_LEFT"))
                    {
                        return delimItem.OriginalValue;
                    }
                    else if (propertyName.Equals("PK"))
                    {
                        // The key column prefers the original value and falls back to the
                        // reporting one; for example, original "" and reporting "42" gives "42".
                        return String.IsNullOrEmpty(delimItem.OriginalValue) ? delimItem.ReportingValue : delimItem.OriginalValue;
                    }

                    return delimItem.ReportingValue;
                }

                // Return color for label
                if (propertyName.Equals("PK") ||
                    propertyName.StartsWith("DISPLAY_LEFT") ||
                    propertyName.StartsWith("DISPLAY_RIGHT"))
                {
                    // For non-text requests, key and display columns always get a transparent
                    // brush, so they are never tinted.
                    return new SolidColorBrush(Colors.Transparent);
                }

                // All other columns use the cell's own reporting color.
                return listItem.Items[headerItem].ReportingContentColor;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Cells are read-only, so writing a value back through this binding throws.
                throw new NotSupportedException();
            }
        }

        public class CommentsToToolTipConverter : System.Windows.Data.IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // With fewer than three bound values, no tooltip is produced.
                if (values.Length < 3) return null;

                // Any value that is null, empty or not a string becomes an empty string, so the
                // tooltip never contains "null".
                String commentLeft = String.IsNullOrEmpty(values[0] as String) ? String.Empty : values[0] as String;
                String commentRight = String.IsNullOrEmpty(values[1] as String) ? String.Empty : values[1] as String;
                String commentManual = String.IsNullOrEmpty(values[2] as String) ? String.Empty : values[2] as String;

                StringBuilder tooltipBuilder = new StringBuilder();
                // For example, the values "old", "x" and "new" give "Current comment: new", then a
                // newline, then "Prior comment: old".
                tooltipBuilder.AppendLine($@"Current comment: {commentManual}");
                tooltipBuilder.Append($@"Prior comment: {commentLeft}");

                return tooltipBuilder.ToString();
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
