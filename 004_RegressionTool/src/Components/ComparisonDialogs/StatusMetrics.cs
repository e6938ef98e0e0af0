using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RegressionTool.Components.Helpers;
using EntryType = RegressionTool.MismatchesProfileParser.EntryType;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// The rows of the exception, approval and comment status grids of the paged grid dialogs.
    /// </summary>
    public static class StatusMetrics
    {
        private static readonly Tuple<string, EntryType>[] exceptionStatuses =
        {
            Tuple.Create("Resolved", EntryType.RESOLVED), Tuple.Create("Ignore", EntryType.IGNORE), Tuple.Create("Known Issue", EntryType.KNOWN_ISSUE),
            Tuple.Create("Triage", EntryType.TRIAGE), Tuple.Create("Not Reviewed", EntryType.NOT_REVIEWED)
        };

        /// <summary>
        /// One row a status with the number of records that carry it; a row is a link when the
        /// number is not 0.
        /// </summary>
        public static ObservableCollection<SumParameter> ForExceptionStatuses(IEnumerable<string> statuses)
        {
            var counts = statuses.GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
            return new ObservableCollection<SumParameter>(exceptionStatuses.Select(status =>
            {
                counts.TryGetValue(status.Item2.ToString(), out int count);
                return new SumParameter(status.Item1, count.ToString()) { IsHyperlink = count > 0 };
            }));
        }

        /// <summary>
        /// Done and not-done counts, the total and the percentage done with a dot as decimal
        /// separator, for example "66.67 %".
        /// </summary>
        public static ObservableCollection<SumParameter> ForCounts(string doneName, string notDoneName, string percentageName, int done, int total, bool doneIsLink)
        {
            return new ObservableCollection<SumParameter>
            {
                new SumParameter(doneName, done.ToString()) { IsHyperlink = doneIsLink && done > 0 },
                new SumParameter(notDoneName, (total - done).ToString()) { IsHyperlink = total - done > 0 },
                new SumParameter("Total", total.ToString()),
                new SumParameter(percentageName, string.Format("{0:0.00}", total == 0 ? 0.0 : (double)done / total * 100).Replace(",", ".") + " %")
            };
        }
    }
}
