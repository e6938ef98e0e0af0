using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Work on the rows of the page a paged grid dialog shows.
    /// </summary>
    public static class PagedGrid
    {
        /// <summary>
        /// Adds the comments of the given rows to the mapping of comment ID to display index to
        /// the commented column.
        /// </summary>
        public static void AddCommentsMappings(Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings, IEnumerable<ListItem> items)
        {
            foreach (var item in items)
            {
                foreach (var mapping in item.CommentsMapping)
                {
                    if (!commentsMappings.ContainsKey(mapping.Key))
                    {
                        commentsMappings[mapping.Key] = new Dictionary<int, HeaderItem>();
                    }
                    commentsMappings[mapping.Key][item.DisplayIndex] = mapping.Value;
                }
            }
        }

        /// <summary>
        /// Applies the profile's statuses and comments to the rows and rebuilds their comment links.
        /// </summary>
        public static void ApplyProfile(IEnumerable<ListItem> items, string comparisonID, MismatchesProfileParser.MismatchesProfile currentProfile)
        {
            foreach (ListItem item in items)
            {
                item.applyMismatchesProfile(comparisonID, currentProfile);
                item.LinksToComment = DelimitedComparisonMultiRowDialog.UpdateConsolidatedCommentColumn(item);
            }
        }

        /// <summary>
        /// Writes the rows' statuses and comments into the profile; false when the user cancels.
        /// A failure is thrown when throwException is set, otherwise reported.
        /// </summary>
        public static bool Apply(MismatchesProfileParser.MismatchesProfile currentProfile, string comparisonID, DataGridView grid, Dictionary<int, string> approvalStatuses, Dictionary<int, string> exceptionStatuses, MismatchesProfileParser.MismatchesProfile newMismatchesProfile, bool throwException)
        {
            try
            {
                return ComparisonDialogHelper.onApply(currentProfile, comparisonID, grid.parametersDataGrid, approvalStatuses, exceptionStatuses, newMismatchesProfile);
            }
            catch (Exception ex) when (!throwException)
            {
                DialogService.ReportException("Failed to apply changes", ex.Message, "");
                return false;
            }
        }

        /// <summary>
        /// The header items of the key (PK) columns of the grid.
        /// </summary>
        public static List<HeaderItem> PKHeaders(DataGridView grid)
        {
            return Application.Current.Dispatcher.Invoke(() => grid.parametersDataGrid.Columns.Where(x => x.Header.ToString().StartsWith("PK")).Select(x => x.GetValue(DataGridHelper.Tag) as HeaderItem).ToList());
        }

        /// <summary>
        /// Scrolls the shown page to the row with the display index, at the header's column.
        /// </summary>
        public static void ScrollTo(DataGridView grid, IEnumerable<ListItem> items, int displayIndex, HeaderItem headerItem)
        {
            grid.parametersDataGrid.ScrollIntoView(items.FirstOrDefault(x => x.DisplayIndex == displayIndex), grid.parametersDataGrid.Columns.LastOrDefault(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == headerItem));
        }
    }
}
