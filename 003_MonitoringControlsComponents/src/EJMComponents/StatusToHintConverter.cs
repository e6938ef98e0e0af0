/*
 * Turns a process status into hint text for the tree view. The value may be an EJMProcessGridItem,
 * whose Status is read, or a plain status string. The status is matched case-insensitively to a
 * readable phrase. For grid items, notes about waiting for external data and failed children are
 * appended, unless the item waits for a fix, which replaces the whole text.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Get processes status for tree view.
    /// </summary>
    public class StatusToHintConverter : MarkupExtension, IValueConverter
    {
        private static StatusToHintConverter _instance;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, a value that is neither a grid item nor a string, or an empty status
            // gives an empty string rather than null.
            if (value == null) return "";
            EJMProcessGridItem input = value as EJMProcessGridItem;

            string status = null;
            if (input == null)
            {
                status = value as string;
            }
            else
            {
                status = input.Status;
            }

            if (string.IsNullOrEmpty(status)) return "";

            var s = status.ToUpper();
            switch (status.ToUpper())
            {
                case "ACK":
                    s = "In progress";
                    break;
                case "SUCCESS":
                    s = "Completed";
                    break;
                case "WARNING":
                    s = "Not all items passed.";
                    break;
                case "FAILED":
                    s = "Failed";
                    break;
                // Unknown statuses are shown upper-cased as they are, e.g. "pending" becomes
                // "PENDING".
                default:
                    s = status.ToUpper();
                    break;
            }

            
            if (input != null)
            {
                if (input.IsWaitData) s += " and wait for external data";

                // Example: a "success" item waiting for data with a failed child reads "Completed
                // and wait for external data, but contain some failed items."
                if (status.ToUpper() != "FAILED" && ((EJMProcessGridItem)value).ContainsFailedChilds())
                    s += ", but contain some failed items.";

                // Checked last, so it overrides every text built above.
                if (input.IsWaitForFix)
                {
                    s = "Some of the subprocesses are not displayed";
                }
            }

            return s;

        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new StatusToHintConverter());
        }
    }
}
