/*
 * Produces display text for a ListItem. The parameter "Consolidated Comments" builds one line per
 * LinksToComment entry, listing the display texts of the linked fields. Any other parameter is
 * passed as the field name to GetFilteredValue.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;

namespace RegressionTool.Components.Converters
{
    public class ItemToConsolidatedCommentsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ListItem;
            if (item == null)
            {
                return null;
            }
            if (parameter.ToString() == "Consolidated Comments")
            {
                var consolidatedComment = new StringBuilder();
                foreach (var issue in item.LinksToComment)
                {
                    // For example, a key "Issue A" whose links show "Price" and "Qty" gives "Issue
                    // A : Fields Impact : Price,Qty;" followed by a line break.
                    consolidatedComment.AppendLine(issue.Key + " : Fields Impact : " + string.Join(",", issue.Value.Select(link => link.DisplayText)) + ";");
                }

                return consolidatedComment.ToString();
            }
            else
            return item.GetFilteredValue(parameter.ToString(), null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
