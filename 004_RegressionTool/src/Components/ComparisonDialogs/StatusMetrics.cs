using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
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
        /// Loads the statuses of the unmatched records when none are loaded or the outdated
        /// warning shows, then fills both status grids and hides the warning.
        /// </summary>
        public static void ShowStatuses(DataGrid exceptionGrid, DataGrid approvalGrid, UIElement warning, ref Dictionary<int, string> exceptionStatuses, ref Dictionary<int, string> approvalStatuses, Func<Dictionary<int, string>> loadExceptionStatuses, Func<Dictionary<int, string>> loadApprovalStatuses)
        {
            // May run off the UI thread, so the warning is read through the dispatcher.
            if (exceptionStatuses == null || Application.Current.Dispatcher.Invoke(() => warning.Visibility == Visibility.Visible))
            {
                exceptionStatuses = loadExceptionStatuses();
                approvalStatuses = loadApprovalStatuses();
            }
            var exceptionItems = ForExceptionStatuses(exceptionStatuses.Values);
            var approvalItems = ForCounts("Approved Records", "Unapproved Records", "Percentage Approved", approvalStatuses.Values.Count(x => x == "Y"), approvalStatuses.Count, true);
            Application.Current.Dispatcher.Invoke(() =>
            {
                exceptionGrid.ItemsSource = exceptionItems;
                approvalGrid.ItemsSource = approvalItems;
                warning.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Fills the comment status grid from record number to "every comment of the record is
        /// filled in", and hides the outdated warning.
        /// </summary>
        public static void ShowComments(DataGrid commentsGrid, UIElement warning, Dictionary<int, bool> commentedRecords)
        {
            var items = ForCounts("Records Commented", "Records Uncommented", "Percentage Commented", commentedRecords.Count(x => x.Value), commentedRecords.Count, false);
            Application.Current.Dispatcher.Invoke(() =>
            {
                commentsGrid.ItemsSource = items;
                warning.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Fills the summary grids from the comparison's dashboardMetrics in the run summary;
        /// false when the summary has none.
        /// </summary>
        public static bool ShowSummary(string summaryText, string testCaseId, string comparisonID, string leftFileName, string rightFileName, int leftNonUniqueJoinsCount, int rightNonUniqueJoinsCount, DataGridView paramsDataGrid, DataGrid parametersSumColumnDataGrid, DataGrid parametersSumDataGrid)
        {
            if (!summaryText.Contains("dashboardMetrics"))
            {
                return false;
            }
            JObject summaryObj = JObject.Parse(summaryText);
            JObject comparisonObject = Utils.getSummaryObjectForComparison(summaryObj, testCaseId, comparisonID, leftFileName, rightFileName);
            JObject dashboard = (JObject)comparisonObject["dashboardMetrics"];
            ObservableCollection<SumColumnsParameter> columnMetrics = paramsDataGrid.GetColumnsMetrics(dashboard);
            parametersSumColumnDataGrid.ItemsSource = columnMetrics;
            parametersSumDataGrid.ItemsSource = paramsDataGrid.getFileMetrics(comparisonObject, dashboard, leftNonUniqueJoinsCount, rightNonUniqueJoinsCount, columnMetrics[0].Unmatched);
            // Sorting by Level and then by match percentage ascending puts the worst-matching
            // columns first within each level.
            parametersSumColumnDataGrid.Items.SortDescriptions.Add(new SortDescription("Level", ListSortDirection.Ascending));
            parametersSumColumnDataGrid.Items.SortDescriptions.Add(new SortDescription("PercentMatchedFloat", ListSortDirection.Ascending));
            return true;
        }

    }
}
