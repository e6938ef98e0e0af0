/*
 * Declares the dialog's nested types: a private two-state run outcome, and an event-argument class
 * that bundles a correlation id, a date range and a time zone index.
 */
using System;
using System.Windows.Controls;

namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for EMLRegressionRegionDialog.xaml
    /// </summary>
    public partial class EMLRegressionRegionDialog : UserControl
    {
        /// <summary>
        /// Private, so only members of this dialog class can refer to it.
        /// </summary>
        private enum RunStatus
        {
            COMPLETED,
            CANCELLED
        }

        public class FilterEventArgs : EventArgs
        {
            public string CorrId { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public int TimeZoneIndex { get; set; }
            /// <summary>
            /// Stores each argument exactly as given, with no validation, and the public setters
            /// let the values change after construction.
            /// </summary>
            public FilterEventArgs(string corrId, DateTime fromDate, DateTime toDate, int timeZoneIndex)
            {
                CorrId = corrId;
                FromDate = fromDate;
                ToDate = toDate;
                TimeZoneIndex = timeZoneIndex;
            }
        }
    }
}
