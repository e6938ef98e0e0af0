/*
 * Supplies nested types for the multi-row delimited comparison dialog: a WPF value converter, a
 * delegate that takes a ref argument, and two enums of row-part states. The converter looks up the
 * cell for a header in a list item. It returns that cell's text when the binding asks for a string
 * and its brush otherwise, so one converter can serve both the text and the colour bindings of a
 * column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Data = RegressionTool.Utils.Data;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using RegressionTool.Components.Helpers;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog
    {
        #region Content

        #region Conversion

        public class HeaderToValueConverter : IValueConverter
        {
            private Dictionary<string, Data> leftDataTypes;
            private Dictionary<string, Data> rightDataTypes;

            public HeaderToValueConverter(Dictionary<string, Data> leftDataTypes,
                Dictionary<string, Data> rightDataTypes)
            {
                this.leftDataTypes = leftDataTypes;
                this.rightDataTypes = rightDataTypes;
            }

            /// <summary>
            /// The parameter must be an object array holding the column name at index 0 and the
            /// HeaderItem at index 1. A null item or header yields null.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                ListItem item = value as ListItem;
                var objs = parameter as object[];
                var columnName = objs[0] as string;
                var headerItem = objs[1] as HeaderItem;

                if (item == null || headerItem == null)
                    return null;

                if (!item.Items.ContainsKey(headerItem))
                {
                    // A header absent from this row shows "match" in the DIFF column and empty
                    // text elsewhere, whatever type the binding targets.
                    return columnName == "DIFF" ? "match" : string.Empty;
                }

                if (targetType == typeof(string))
                {
                    var delimitedItem = item.Items[headerItem];

                    if (columnName.Equals("DIFF"))
                    {
                        return delimitedItem.DiffMessage;
                    }
                    else if (columnName.Equals("LEFT") || columnName.Equals("DISPLAY_LEFT"))
                    {
                        return delimitedItem.OriginalValue;
                    }
                    else if (columnName.Equals("PK"))
                    {
                        // PK shows the original value and falls back to the reporting value when
                        // the original is null or empty.
                        return string.IsNullOrEmpty(delimitedItem.OriginalValue) ? delimitedItem.ReportingValue : delimitedItem.OriginalValue;
                    }

                    // RIGHT and any other unlisted column show the reporting value.
                    return delimitedItem.ReportingValue;
                }

                // For non-string targets the display columns match by prefix, so a name such as
                // "DISPLAY_RIGHT_X" also gets a transparent brush, while the text branch matches
                // exact names only.
                if (columnName.Equals("PK") || columnName.StartsWith("DISPLAY_LEFT") || columnName.StartsWith("DISPLAY_RIGHT"))
                    return new SolidColorBrush(Colors.Transparent);

                return item.Items[headerItem].ReportingContentColor;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The conversion is one-way.
                throw new NotSupportedException();
            }
        }

        #endregion Conversion

        #region Delegates

        /// <summary>
        /// The second argument is passed by ref, so the callee can replace the caller's value.
        /// </summary>
        public delegate void ActionRef<T1, T2>(T1 arg1, ref T2 arg2);

        #endregion Delegates

        public enum PartSpecialState
        {
            /// <summary>
            /// NONE is zero, so it is the default value of this enum.
            /// </summary>
            NONE = 0,
            TRIAGE,
            IGNORE,
            ERROR,
            DIFFERENCE
        }

        public enum PartState
        {
            /// <summary>
            /// REGULAR is zero and therefore the default state.
            /// </summary>
            REGULAR = 0,
            MISSING,
            EXTRA,
            DIFFERENCE,
            DUPLICATE,
            NON_UNIQUE_JOIN
        }

        #endregion Content
    }
}
