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

        /// <summary>
        /// Record number to "every comment of the record is filled in", from the comments with
        /// their left and right line numbers.
        /// </summary>
        public static Dictionary<int, bool> CommentedRecords(IEnumerable<Tuple<string, HeaderItem, int?, int?>> allComments, int leftRecordCount)
        {
            var totalRecords = new Dictionary<int, bool>();
            foreach (var x in allComments)
            {
                // Gives every record one key across both files. Left numbers are used as-is, and
                // right-only numbers are shifted past the left file. For example, with RecordCount
                // 50 and right number 3, the key is 53.
                var id = x.Item3.HasValue ? x.Item3.Value : leftRecordCount + x.Item4.Value;

                if (totalRecords.ContainsKey(id))
                {
                    // A record counts as commented only if every comment entry for it is
                    // non-empty. One empty entry makes the whole record uncommented.
                    totalRecords[id] = totalRecords[id] && !string.IsNullOrEmpty(x.Item1);
                }
                else
                {
                    totalRecords[id] = !string.IsNullOrEmpty(x.Item1);
                }
            }
            return totalRecords;
        }
    }
}
