using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using static RegressionTool.MismatchesProfileParser;
using static RegressionTool.CommentsLibrary;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components
{
    /// <summary>
    /// The state of the paged tag/value grid and the members the other pieces call on it. The
    /// pages show the left-only records first, then every right record with its mapped left one.
    /// </summary>
    public partial class TagValueComparisonGridDialog
    {
        /// <summary>
        /// Raised with the comparison ID and true after a successful apply.
        /// </summary>
        public event Action<string, bool> onApplyPressed;
        public event DelimitedComparisonMultiRowDialog.ActionRef<string, MismatchesProfile> onApplyLatestProfile;

        private string runCorrelationID, testCaseId, comparisonID, summaryPath, leftFileName, rightFileName;
        private MismatchesProfile currentProfile, newMismatchesProfile;
        private RTViewModel dc;
        private TagvalueParser leftParser, rightParser;
        private int curPageNumber, leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords;
        private bool? IsContainsPKColumns;
        private System.Timers.Timer checkOutTimer;
        private int сheckoutExpirationTime, сheckoutConfirmationTime;

        /// <summary>
        /// Opens the comparison from its details file, which holds the record mappings and the
        /// differences; the definitions give the separators, types and key, compare and show tags.
        /// </summary>
        public TagValueComparisonGridDialog(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, string comparisonDetailsFilePath, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
        {
            InitializeComponent();
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);
            dc = DataContext as RTViewModel;
            // False turns on the "Unmatched" and "Matched within tolerance" statuses in
            // GetStatusValues.
            calculateStatusInOldWay = false;
            this.runCorrelationID = runCorrelationID;
            this.testCaseId = testCaseId;
            this.comparisonID = comparisonID;
            this.summaryPath = summaryPath;
            this.currentProfile = currentProfile;
            this.newMismatchesProfile = newMismatchesProfile;
            this.startWithMismatchesOnly = startWithMismatchesOnly;
            leftFileName = new FileInfo(leftFilePath).Name;
            rightFileName = new FileInfo(rightFilePath).Name;
            paramsDataGrid.canUserApprove = canUserApprove;

            // lineMappings maps right record IDs to left ones. Its values are the mapped left
            // records, and the reverse mapping is discarded.
            Utils.getComparisonResultsDetails(comparisonDetailsFilePath, testCaseId, comparisonID, leftFileName, rightFileName, false, out lineMappings, out _, out diffsByPath, out missingMismatches, out unmatchedRecordsIDs, out matchedWithinToleranceRecordsIDs, out pathsToDifferencesWithinTolerance, out leftOnlyRecordsIDs, out rightOnlyRecordsIDs, out leftDuplicateRecordsIDs, out rightDuplicateRecordsIDs, out leftNonUniqueJoins, out rightNonUniqueJoins, out _, out _);
            // GetStatusValues shows a left row for a right record only when this is set.
            lineMappingPresents = true;
            // loadResults treats every left record not in this set as left only.
            mappedLeftRecordIDs.UnionWith(lineMappings.Values);
            // A missing value is keyed "record:tag", for example "12:Price".
            foreach (var miss in missingMismatches.Where(x => x.Key.Contains(':')))
            {
                // The row is the text before the last colon and must parse as an int, or int.Parse
                // throws. The tag is the text after it.
                int separator = miss.Key.LastIndexOf(':');
                int row = int.Parse(miss.Key.Substring(0, separator));
                if (!missesByRow.ContainsKey(row))
                {
                    missesByRow[row] = new List<KeyValuePair<string, Utils.DifferenceDescription>>();
                }
                missesByRow[row].Add(new KeyValuePair<string, Utils.DifferenceDescription>(miss.Key.Substring(separator + 1), miss.Value));
            }
            // This must run before the parsers are made, because it supplies the separators they
            // are given.
            readDefinitions(leftDatasetDefinitionPath, rightDatasetDefinitionPath, matchingDefinitionPath);
            leftParser = new TagvalueParser(leftFilePath, leftRecordSeparator, leftColumnSeparator, leftTagvalueSeparator);
            rightParser = new TagvalueParser(rightFilePath, rightRecordSeparator, rightColumnSeparator, rightTagvalueSeparator);
            // This needs missesByRow filled by the loop above.
            DelimitedComparisonMultiRowDialog.getDiffsAmdMissedMismachesToResordIds(diffsByPath, missesByRow, diffsMismatchesToRecordIds, missedMismatchesToResordIds);
            checkOutTimer = new System.Timers.Timer();
            checkOutTimer.Elapsed += OnTimedEvent;
        }

        public void loadResults()
        {
            // Handlers can replace currentProfile through the ref before the summary and grid use
            // it.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            // Without dashboard metrics the summary is hidden and the results are shown.
            ComparisonSummary.IsChecked = PagedGrid.ShowSummary(File.ReadAllText(summaryPath), testCaseId, comparisonID, leftFileName, rightFileName, leftNonUniqueJoins.Count, rightNonUniqueJoins.Count, paramsDataGrid, parametersSumColumnDataGrid, parametersSumDataGrid);
            ComparisonResult.IsChecked = ComparisonSummary.IsChecked != true;
            // A height of 0 hides the summary row when the summary is not checked.
            grid_Main.RowDefinitions[0].Height = ComparisonSummary.IsChecked == true ? GridLength.Auto : new GridLength(0);
            // The records must be marked up before RecordCount is read below.
            leftParser.CreateRecordsMarkup();
            rightParser.CreateRecordsMarkup();
            // The data records between the header and the footer rows that no right record maps to.
            for (int i = leftHeaderRowsCount; i < leftParser.RecordCount - leftFooterRowsCount; i++)
            {
                if (!mappedLeftRecordIDs.Contains(i))
                {
                    leftOnlyRecordsIDs.Add(i);
                }
            }
            // The grid binds to ListItems, so BuildViewForPage only has to refill the model.
            System.Windows.Data.BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("ListItems") { Source = dc.DataGridMultiRowModel });
            // Mismatches Only starts with the default filter, Full with every record.
            ViewChanged(startWithMismatchesOnly);
            parametersCommentsStatus.ItemsSource = Utils.GetEmptyCommentsStatusView();
            // The status counts read every record, so they are made in the background.
            asyncWorker.DoWork += (sender, e) =>
            {
                // This runs on the worker's thread, not the UI thread.
                refreshAprExcStatuses();
                refreshCommentMetrics();
            };
            // BackgroundWorker throws InvalidOperationException if it is still busy, so this must
            // not run again before the first run ends.
            asyncWorker.RunWorkerAsync();
        }

        private void BuildViewForPage(int pageNumber)
        {
            curPageNumber = pageNumber;
            IsContainsPKColumns = PagedGrid.ShowPage(dc.DataGridMultiRowModel, paramsDataGrid, BuildItems(leftParser, rightParser, pageNumber), Resources, leftDataTypes, rightDataTypes, leftElementsOrder, rightElementsOrder, userCheckedOutRecords, otherUsersCheckedOutRecords);
            // pageNumber is zero-based. Page 2 of 4 left and 3 right pages shows "Page: 3 / 7".
            LabelPageNumber.Content = "Page: " + (pageNumber + 1) + " / " + (leftPagesCount + rightPagesCount);
        }

        /// <summary>
        /// Left-only records take the first pages and right records the pages after them.
        /// </summary>
        private void CalculateNumberOfPages() => PageLayout.CalculateNumberOfPages(filteredLeftOnlyRecordIDs.Count, filteredRightRecordIDs.Count, RECORDS_PER_PAGE, out leftPagesCount, out rightPagesCount, out leftLastPageNumberOfRecords);

        private List<HeaderItem> getPKHeadersList() => PagedGrid.PKHeaders(paramsDataGrid);

        public DataGridView FindDataGridView() => paramsDataGrid;

        private void CopyCommentAcrossColumn(object sender, RoutedEventArgs e) => PagedGrid.CopyCommentAcrossColumn(sender, paramsDataGrid);

        public IEnumerable<string> GetAvailableValuesForColumn(string columnName, HeaderItem headerItem) => GetAllPKValues(headerItem);

        public void ViewChanged() => ViewChanged(GlobalConfigs.toolbarInfo.IsMismatchesOnly);

        private void ViewChanged(bool mismatchesOnly)
        {
            // Remembers the chosen mode, which later calls read.
            startWithMismatchesOnly = mismatchesOnly;
            // The default filter reads the statuses of all records.
            ResetFilteredRecords();
            (startWithMismatchesOnly ? (Action)SetDefaultFilter : ClearFilters)();
        }

        /// <summary>
        /// Without filters: every left-only record and every right data record (header and footer
        /// rows excluded).
        /// </summary>
        private void ResetFilteredRecords()
        {
            filteredLeftOnlyRecordIDs = new SortedSet<int>(leftOnlyRecordsIDs);
            // Right data IDs run from the header count over the rows between header and footer.
            // With 100 records, 1 header and 2 footer rows, the IDs are 1 to 97. Math.Max keeps
            // the count from going negative, which Enumerable.Range would reject.
            filteredRightRecordIDs = new SortedSet<int>(Enumerable.Range(rightHeaderRowsCount, Math.Max(0, rightParser.RecordCount - rightFooterRowsCount - rightHeaderRowsCount)));
            // The lists mirror the sets so records can be taken by position. They must be rebuilt
            // whenever the sets change.
            filteredLeftOnlyRecordIDsList = filteredLeftOnlyRecordIDs.ToList();
            filteredRightRecordIDsList = filteredRightRecordIDs.ToList();
        }

        private void NewApplyFilter(ColumnFilter filter)
        {
            // The right IDs come first in the outputs, then the left-only ones.
            PagedGrid.FilterRecords(GetColumnValues(filter.ColumnName, filter.ColumnHeaderItem), filter, out filteredRightRecordIDs, out filteredLeftOnlyRecordIDs);
            filteredLeftOnlyRecordIDsList = filteredLeftOnlyRecordIDs.ToList();
            filteredRightRecordIDsList = filteredRightRecordIDs.ToList();
        }

        private void ApplyFilterAcrossAllPages(ColumnFilter filter)
        {
            NewApplyFilter(filter);
            CalculateNumberOfPages();
            BuildViewForPage(0);
        }

        private void AddAndApplyFilterAcrossAllPages(ColumnFilter filter) => PagedGrid.AddAndApplyFilter(FilterAcrossAllPages, filter, ApplyFilterAcrossAllPages, ReapplyAllFilters);

        private void ShowAllValues(ColumnFilterModel model) => PagedGrid.ShowAllValues(FilterAcrossAllPages, model, () => GetColumnValues(model.GetColumnHeader(), model.GetHeaderItem()), ResetFilteredRecords, NewApplyFilter);

        private void SetDefaultFilter() => PagedGrid.SetDefaultFilter(paramsDataGrid, FilterAcrossAllPages, ApplyFilterAcrossAllPages);

        public void ClearFilters()
        {
            ResetFilteredRecords();
            CalculateNumberOfPages();
            BuildViewForPage(0);
            // The stored filters are cleared after the page is rebuilt without them.
            FilterAcrossAllPages.ClearFilters();
        }

        /// <summary>
        /// Applies every remaining filter again, starting from all records.
        /// </summary>
        private void ReapplyAllFilters()
        {
            // Each filter reads the column values of the records left by the previous ones, so the
            // sets are reset first and the filters narrow them in turn.
            ResetFilteredRecords();
            foreach (ColumnFilter filter in FilterAcrossAllPages.Filters)
            {
                NewApplyFilter(filter);
            }
            CalculateNumberOfPages();
            BuildViewForPage(0);
        }

        public void RemoveFilterAcrossAllPages(ColumnFilterModel model) => PagedGrid.RemoveFilterAcrossAllPages(paramsDataGrid, FilterAcrossAllPages, model, ClearFilter);

        public bool ClearFilter(string columnName) => PagedGrid.ClearFilter(FilterAcrossAllPages, columnName, ReapplyAllFilters, ClearFilters);

        /// <summary>
        /// Fixed column names are matched first, then prefixes in this order. Any other column
        /// gives null.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetColumnValues(string columnName, HeaderItem headerItem)
        {
            switch (columnName)
            {
                case "Status": return GetStatusValues();
                case "L Row#": return GetLeftRowValues();
                case "R Row#": return GetRightRowValues();
                case "Exception Status": return GetApprovalStatusValues(GetExceptionStatus);
                case "Approval Status": return GetApprovalStatusValues();
            }
            return columnName.StartsWith("LEFT") ? GetLeftValues(headerItem) : columnName.StartsWith("RIGHT") ? GetRightValues(headerItem)
                : columnName.StartsWith("DIFF") ? GetDiffValues(headerItem) : columnName.StartsWith("Comment") ? GetCommentValues(headerItem)
                : columnName.StartsWith("PK") ? GetPKValues(headerItem) : null;
        }

        /// <summary>
        /// The Status column of every filtered record, as BuildItems gives it: a right record with
        /// a difference of the whole record is right only.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetStatusValues()
        {
            // Left-only rows give a 1-based left row and no right row. "Duplicate" outranks
            // "Non-unique join", which outranks "Left only".
            var list = filteredLeftOnlyRecordIDsList.Select(id => Tuple.Create(leftDuplicateRecordsIDs.Contains(id) ? "Duplicate" : leftNonUniqueJoins.Contains(id) ? "Non-unique join" : "Left only", (int?)(id + 1), (int?)null)).ToList();
            foreach (int id in filteredRightRecordIDsList)
            {
                // A difference keyed by the bare right ID is a difference of the whole record.
                bool hasDifference = diffsByPath.ContainsKey(id.ToString());
                // A left row is given only when the record has no whole-record difference and has
                // a mapping. Left IDs are shown 1-based.
                int? leftLine = !hasDifference && lineMappingPresents && lineMappings.ContainsKey(id) ? (int?)(lineMappings[id] + 1) : null;
                // The first matching status wins: duplicate, non-unique join, right only,
                // unmatched, within tolerance, then matched.
                string status = rightDuplicateRecordsIDs.Contains(id) ? "Duplicate" : rightNonUniqueJoins.Contains(id) ? "Non-unique join" : hasDifference ? "Right only"
                    : !calculateStatusInOldWay && unmatchedRecordsIDs.Contains(id) ? "Unmatched" : !calculateStatusInOldWay && matchedWithinToleranceRecordsIDs.Contains(id) ? "Matched within tolerance" : "Matched";
                list.Add(Tuple.Create(status, leftLine, (int?)(id + 1)));
            }
            return list;
        }

        /// <summary>
        /// Both status dictionaries are replaced through ref with the freshly counted records.
        /// </summary>
        private void refreshAprExcStatuses() => PagedGrid.ShowStatuses(parametersExceptionStatus, parametersApprovalStatus, dpExcAprStatusWarning, ref allExceptionStatusRecords, ref allApprovalStatusRecords, GetExceptionStatusOnlyUnmatchedRecords, GetApprovalStatusValuesOnlyUnmatchedRecords);

        private void refreshCommentMetrics(Dictionary<int, bool> commentedRecords) => PagedGrid.ShowComments(parametersCommentsStatus, dpCommentStatusWarning, commentedRecords);

        private void BtnRefreshMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => refreshAprExcStatuses();

        /// <summary>
        /// Counts the commented records from every comment of the comparison.
        /// </summary>
        private void refreshCommentMetrics() => refreshCommentMetrics(StatusMetrics.CommentedRecords(GetAllCommentValues(out _, out _), leftParser.RecordCount));

        private void BtnRefreshCommentMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => refreshCommentMetrics();

        private void Hyperlink_Click(object sender, RoutedEventArgs e) => PagedGrid.CommentLinkClick(sender, paramsDataGrid);

        /// <summary>
        /// A comment edited in the single-row view makes the comment statistics outdated.
        /// </summary>
        public void updateCommentStatus(ListItem itm, HeaderItem header) => PagedGrid.MarkCommentsOutdated(ref isOutdated, dpCommentStatusWarning);

        /// <summary>
        /// This runs on a thread-pool thread when the check-out timer elapses.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e) => LiveWorksheetCheckOut.Expired(checkOutTimer, expression, сheckoutExpirationTime, сheckoutConfirmationTime, startCheckOutTimer, CheckInRecords);

        private void startCheckOutTimer() => LiveWorksheetCheckOut.StartTimer(checkOutTimer, out сheckoutExpirationTime, out сheckoutConfirmationTime);

        public bool CkeckOut(string expression, out string error) => LiveWorksheetCheckOut.CheckOut(runCorrelationID, testCaseId, comparisonID, expression, userCheckedOutRecords, otherUsersCheckedOutRecords, paramsDataGrid, startCheckOutTimer, out error);

        public void CheckOutSelectedRecords() => LiveWorksheetCheckOut.CheckOutSelectedRecords(paramsDataGrid, expression, CheckInRecords, CkeckOut);

        public void checkOutRecord(ListItem itm, DataGrid dg) => LiveWorksheetCheckOut.CheckOutRecord(itm, dg, expression, CheckInRecords, CkeckOut);

        public void CheckOutRecordsByExpressionEditor() => LiveWorksheetCheckOut.CheckOutByExpressionEditor(getPKHeadersList(), expression, CkeckOut, edited => expression = edited);

        public void CheckInRecords(bool checkInInBackground = true) => LiveWorksheetCheckOut.CheckIn(runCorrelationID, testCaseId, comparisonID, checkInInBackground, checkOutTimer, expression, userCheckedOutRecords, () => BuildViewForPage(curPageNumber));

        public CommentsLibraryEntry GetCurrentCommentsLibraryEntry() => currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);

        public Dictionary<long, Dictionary<int, HeaderItem>> GetCommentsMapping() => commentsMappings;

        public void UpdateMappings() => PagedGrid.AddCommentsMappings(commentsMappings, dc.DataGridMultiRowModel.ListItems);

        public void HyperlinkClick(int displayIndex, HeaderItem headerItem)
        {
            int row = mappingOfDisplayIndexes[displayIndex];
            // row is 1-based. Rows 1 to RECORDS_PER_PAGE lie on page 0.
            int page = (row - 1) / RECORDS_PER_PAGE;
            if (page != curPageNumber)
            {
                BuildViewForPage(page);
            }
            ScrollIntoViewWithPagination(page, row, headerItem);
        }

        public void ApplyMismatchesProfileToAllRecords() => PagedGrid.ApplyProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile);

        public void ApplyLatestProfile(bool reportSuccess = true)
        {
            // The latest profile is fetched first so it is the one applied to the rows.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            PagedGrid.ApplyLatestProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile, reportSuccess);
        }

        /// <summary>
        /// The button passes true, so a failed apply is thrown rather than reported.
        /// </summary>
        private void ApplyClick(object sender, RoutedEventArgs e) => onApplyClicked(true);

        public void onApplyClicked(bool throwException = false)
        {
            if (PagedGrid.Apply(currentProfile, comparisonID, paramsDataGrid, allApprovalStatusRecords, allExceptionStatusRecords, newMismatchesProfile, throwException))
            {
                onApplyPressed?.Invoke(comparisonID, true);
            }
        }
    }
}
