/*
 * Two converters read the comparison ListItem behind a DataGrid cell and look up the entry for the
 * cell's column. SplitHeader splits the column header into a kind and a field name, and the lookup
 * key is the field name with "[0]" appended. HeaderToValueConverterXml returns the diff message,
 * the original text or the reporting text for string targets, and the reporting color for any
 * other target. TextToolTipRedConverterXml builds a tooltip from the entry's exception status and
 * comment. Both use SplitHeader, so they parse headers the same way.
 */
using RegressionTool.XMLGridComparison;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.XPath;

namespace RegressionTool.Components.Converters
{
    public class HeaderToValueConverterXml : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cell = (value as DataGridCell);
            // The row item is reached through the cell's ContentPresenter. A row whose content is
            // not a ListItem yields null.
            var cellText = (cell.Content as ContentPresenter).Content as XMLGridComparisonDialogFull.ListItem;
            if (cellText == null) return null;
            var linkItem = cellText.Items;
            var colName = (value as DataGridCell).Column.Header as string;
            // For example, the header "LEFT_Price" gives the kind "LEFT" and the key "Price[0]".
            // For "RIGHT_Unit_Price", only the second part is used, giving "Unit[0]".
            string[] name = SplitHeader(colName);
            string column = name[0];
            string rows = name[1] + "[" + 0 + "]";
            if (linkItem == null || rows == null)
            {
                return null;
            }

            if (!linkItem.ContainsKey(rows))
            {
                // A field missing from the item gives an empty string rather than null.
                return string.Empty;
            }
            else
            {
                // Text bindings get text. Any other target, such as a brush property, gets
                // ReportingContentColor.
                if (targetType == typeof(string))
                {
                    var item = linkItem[rows];
                    if (column.Equals("DIFF"))
                    {
                        return item.DiffMessage;
                    }
                    else if (column.Equals("LEFT") || column.Equals("DISPLAY_LEFT"))
                    {
                        return item.OriginalContentText;
                    }
                    else if (column.Equals("PK"))
                    {
                        // For PK, the reporting text is used when the original text is null or
                        // empty.
                        return string.IsNullOrEmpty(item.OriginalContentText) ? item.ReportingContentText : item.OriginalContentText;
                    }
                    else
                    {
                        // Every other kind, including RIGHT and DISPLAY_RIGHT, shows the reporting
                        // text.
                        return item.ReportingContentText;
                    }
                }
                else
                {
                    return linkItem[rows].ReportingContentColor;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The display kinds keep their own underscore, e.g. "DISPLAY_RIGHT_Price" gives
        /// "DISPLAY_RIGHT" and "Price".
        /// </summary>
        internal static string[] SplitHeader(string colName)
        {
            // The display prefixes are matched before the plain split because splitting
            // "DISPLAY_LEFT_Price" on '_' would give "DISPLAY", "LEFT" and "Price". Any other
            // header is split at every underscore.
            foreach (var kind in new[] { "DISPLAY_LEFT", "DISPLAY_RIGHT" })
            {
                if (colName.StartsWith(kind + "_")) return new[] { kind, colName.Substring(kind.Length + 1) };
            }
            return colName.Split('_');
        }

    }

    public class TextToolTipRedConverterXml : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder tooltipText = new StringBuilder();
            var cell = (value as DataGridCell);
            var cellText = (cell.Content as ContentPresenter).Content as XMLGridComparisonDialogFull.ListItem;
            if (cellText == null) return null;
            var linkItem = cellText.Items;
            var colName = (value as DataGridCell).Column.Header as string;
            string[] name = HeaderToValueConverterXml.SplitHeader(colName);
            string column = name[0];
            string rows = name[1] + "[" + 0 + "]";
            if (linkItem == null || rows == null)
            {
                return null;
            }

            if (!linkItem.ContainsKey(rows))
            {
                return string.Empty;
            }
            else
            {
                var item = linkItem[rows];
                // Only indexes 1 to 3 add a status line. Any other index leaves just the comment
                // line, so index 0 with the comment "ok" gives "Comment: ok".
                switch (item.EntryTypeIndex)
                {
                    case 1:
                        {
                            tooltipText.Append("Exception Status: Ignore" + '\n');
                            break;
                        }
                    case 2:
                        {
                            tooltipText.Append("Exception Status: Triage" + '\n');
                            break;
                        }
                    case 3:
                        {
                            tooltipText.Append("Exception Status: Error" + '\n');
                            break;
                        }
                }

                tooltipText.Append("Comment: " + item.Comment);
                return tooltipText.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
