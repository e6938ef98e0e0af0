/*
 * Holds the fields and the constructor of the paged JSON comparison dialog, plus the members other
 * pieces call on it. The constructor reads the comparison details file into record mappings,
 * difference sets and record ID sets, reads the dataset and matching definitions, and creates one
 * JSONParser per file. Most members pass this state to PagedGrid, PageLayout or
 * LiveWorksheetCheckOut. BuildViewForPage is the single place a page is shown, and both check-in
 * and HyperlinkClick rebuild through it. InitializeComponent must run first, because the grid and
 * labels used later come from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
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
    /// The state of the paged JSON grid and the members the other pieces call on it.
    /// </summary>
    public partial class JSONGridComparisonDialog
    {
        public event DelimitedComparisonMultiRowDialog.ActionRef<string, MismatchesProfile> onApplyLatestProfile;

        private string runCorrelationID, testCaseId, comparisonID, summaryPath, leftFileName, rightFileName;
        private MismatchesProfile currentProfile, newMismatchesProfile;
        private bool startWithMismatchesOnly, calculateStatusInOldWay, isOutdated, isDirty, onlyWithMismatch, checkBoxStateTaken = true;
        private RTViewModel dc;

        private JSONParser leftJSONParser, rightJSONParser;
        /// <summary>
        /// Filled by ReadDataset in the constructor; they stay empty when any definition path is
        /// missing.
        /// </summary>
        private Dictionary<string, Utils.Data> leftDataTypes = new Dictionary<string, Utils.Data>();
        private Dictionary<string, Utils.Data> rightDataTypes = new Dictionary<string, Utils.Data>();
        /// <summary>
        /// Filled by ReadMatching; they stay empty under the same condition as the data types.
        /// </summary>
        private HashSet<string> keyTags = new HashSet<string>(), compareTags = new HashSet<string>(), showTags = new HashSet<string>();

        /// <summary>
        /// Record ID mappings between the two files, read from the details file. Their keys also
        /// seed the mapped ID sets.
        /// </summary>
        private Dictionary<int, int> leftToRightRecordsMapping, rightToLeftRecordsMapping;
        private Dictionary<string, Utils.DifferenceDescription> diffsByPath, missingMismatches;
        private HashSet<string> pathsToDifferencesWithinTolerance;
        private ISet<int> unmatchedRecordsIDs, matchedWithinToleranceRecordsIDs, leftDuplicateRecordsIDs, rightDuplicateRecordsIDs, leftNonUniqueJoins, rightNonUniqueJoins;
        private ISet<int> mappedLeftRecordsIDs, mappedRightRecordsIDs;
        private SortedSet<int> leftOnlyRecordIDs, rightOnlyRecordIDs;
        /// <summary>
        /// CalculateNumberOfPages counts pages from these two sets.
        /// </summary>
        private SortedSet<int> filteredLeftRecordIDs, filteredRightOnlyRecordIDs;
        private List<int> filteredLeftRecordIDsList, filteredRightOnlyRecordIDsList;

        /// <summary>
        /// Records per page. HyperlinkClick uses it to place row 1000 on page 0 and row 1001 on
        /// page 1.
        /// </summary>
        private int RECORDS_PER_PAGE = 1000;
        private int curPageNumber, leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords;
        /// <summary>
        /// Null until the first page is shown, then the result of PagedGrid.ShowPage.
        /// </summary>
        private bool? IsContainsPKColumns;
        /// <summary>
        /// The filter AddAndApplyFilterAcrossAllPages applies. The grid's
        /// DG_ApplyFilterAcrossAllPages event feeds it.
        /// </summary>
        private MultiColumnFilter FilterAcrossAllPages = new MultiColumnFilter();
        private string curHeaderNameWithFilter;
        private HeaderItem curHeaderWithFilter;
        private HashSet<HeaderItem> visibleColumns = new HashSet<HeaderItem>();
        /// <summary>
        /// Maps a display index to a 1-based row number across all pages, as HyperlinkClick reads
        /// it.
        /// </summary>
        private Dictionary<int, int> mappingOfDisplayIndexes = new Dictionary<int, int>();
        /// <summary>
        /// Refreshed from the current list items by UpdateMappings.
        /// </summary>
        private Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings = new Dictionary<long, Dictionary<int, HeaderItem>>();
        private Dictionary<HeaderItem, SortedSet<int>> mismatchesToResordIds = new Dictionary<HeaderItem, SortedSet<int>>();
        private List<Tuple<string, HeaderItem, int?, int?>> allComments;
        private Dictionary<int, string> allApprovalStatusRecords, allExceptionStatusRecords;
        private BackgroundWorker asyncWorker = new BackgroundWorker();

        /// <summary>
        /// Records checked out by this user and by others. Both are passed to ShowPage on each
        /// rebuild.
        /// </summary>
        private Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        private Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        private Forms.Expression expression = new Forms.Expression();
        private System.Timers.Timer checkOutTimer = new System.Timers.Timer();
        private int сheckoutExpirationTime, сheckoutConfirmationTime;

        /// <summary>
        /// Opens the comparison of two JSON files from its details file. The record path of each
        /// side comes from its dataset definition (xpathRecord); records are parsed in loadResults.
        /// </summary>
        public JSONGridComparisonDialog(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, string comparisonDetailsFilePath, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
        {
            InitializeComponent();
            // IncludeAdorner needs the grid that InitializeComponent creates.
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);
            // dc is null unless the DataContext is an RTViewModel.
            dc = DataContext as RTViewModel;
            this.runCorrelationID = runCorrelationID;
            this.testCaseId = testCaseId;
            this.comparisonID = comparisonID;
            this.summaryPath = summaryPath;
            this.currentProfile = currentProfile;
            this.newMismatchesProfile = newMismatchesProfile;
            this.startWithMismatchesOnly = startWithMismatchesOnly;
            // Only the file names are kept; getComparisonResultsDetails takes them as arguments.
            leftFileName = new FileInfo(leftFilePath).Name;
            rightFileName = new FileInfo(rightFilePath).Name;
            paramsDataGrid.canUserApprove = canUserApprove;
            paramsDataGrid.DG_ApplyFilterAcrossAllPages += AddAndApplyFilterAcrossAllPages;

            // Records are driven by the left file, so unmatched and within-tolerance IDs are left IDs.
            Utils.getComparisonResultsDetails(comparisonDetailsFilePath, testCaseId, comparisonID, leftFileName, rightFileName, true, out rightToLeftRecordsMapping, out leftToRightRecordsMapping, out diffsByPath, out missingMismatches, out unmatchedRecordsIDs, out matchedWithinToleranceRecordsIDs, out pathsToDifferencesWithinTolerance, out leftOnlyRecordIDs, out rightOnlyRecordIDs, out leftDuplicateRecordsIDs, out rightDuplicateRecordsIDs, out leftNonUniqueJoins, out rightNonUniqueJoins, out _, out _);
            // The key sets are copied into hash sets for lookups by record ID.
            mappedLeftRecordsIDs = new HashSet<int>(leftToRightRecordsMapping.Keys);
            mappedRightRecordsIDs = new HashSet<int>(rightToLeftRecordsMapping.Keys);

            string leftRecordPath = string.Empty, rightRecordPath = string.Empty;
            // All three definition paths are needed. Otherwise both record paths stay empty, the
            // tag sets stay empty, and the parsers get an empty record path.
            if (!string.IsNullOrEmpty(leftDatasetDefinitionPath) && !string.IsNullOrEmpty(rightDatasetDefinitionPath) && !string.IsNullOrEmpty(matchingDefinitionPath))
            {
                // A dataset without xpathRecord gives an empty record path rather than null.
                leftRecordPath = (string)ComparisonDefinitions.ReadDataset(leftDatasetDefinitionPath, leftDataTypes)["xpathRecord"] ?? string.Empty;
                rightRecordPath = (string)ComparisonDefinitions.ReadDataset(rightDatasetDefinitionPath, rightDataTypes)["xpathRecord"] ?? string.Empty;
                ComparisonDefinitions.ReadMatching(matchingDefinitionPath, keyTags, compareTags, showTags);
            }
            leftJSONParser = new JSONParser(leftFilePath, leftRecordPath);
            rightJSONParser = new JSONParser(rightFilePath, rightRecordPath);
            // The timer handler is attached once here; CheckInRecords receives the same timer.
            checkOutTimer.Elapsed += OnTimedEvent;
        }

        public void Dispose()
        {
            checkOutTimer.Dispose();
            asyncWorker.Dispose();
        }

        public DataGridView FindDataGridView() => paramsDataGrid;

        private void CopyCommentAcrossColumn(object sender, RoutedEventArgs e) => PagedGrid.CopyCommentAcrossColumn(sender, paramsDataGrid);

        /// <summary>
        /// Writes leftPagesCount, rightPagesCount and leftLastPageNumberOfRecords from the filtered
        /// set sizes.
        /// </summary>
        private void CalculateNumberOfPages() => PageLayout.CalculateNumberOfPages(filteredLeftRecordIDs.Count, filteredRightOnlyRecordIDs.Count, RECORDS_PER_PAGE, out leftPagesCount, out rightPagesCount, out leftLastPageNumberOfRecords);

        private void BuildViewForPage(int pageNumber)
        {
            curPageNumber = pageNumber;
            // Records the page as current before building it, then shows the page built from both
            // parsers with the current checked-out records.
            IsContainsPKColumns = PagedGrid.ShowPage(dc.DataGridMultiRowModel, paramsDataGrid, BuildItems(leftJSONParser, rightJSONParser, pageNumber), Resources, leftDataTypes, rightDataTypes, null, null, userCheckedOutRecords, otherUsersCheckedOutRecords);
            // The label is 1-based over all pages: page 0 with 3 left and 2 right pages shows
            // "Page: 1 / 5".
            LabelPageNumber.Content = "Page: " + (pageNumber + 1) + " / " + (leftPagesCount + rightPagesCount);
            // Edits made before the rebuild leave the comment statistics outdated.
            if (isDirty)
            {
                isOutdated = true;
                dpCommentStatusWarning.Visibility = Visibility.Visible;
                isDirty = false;
            }
        }

        /// <summary>
        /// After check-in, LiveWorksheetCheckOut gets a callback that rebuilds the current page so
        /// the checked-out marks refresh.
        /// </summary>
        public void CheckInRecords(bool checkInInBackground = true) => LiveWorksheetCheckOut.CheckIn(runCorrelationID, testCaseId, comparisonID, checkInInBackground, checkOutTimer, expression, userCheckedOutRecords, () => BuildViewForPage(curPageNumber));

        /// <summary>
        /// The callback stores the edited expression, so the next check-out starts from it.
        /// </summary>
        public void CheckOutRecordsByExpressionEditor() => LiveWorksheetCheckOut.CheckOutByExpressionEditor(getPKHeadersList(), expression, CkeckOut, edited => expression = edited);

        /// <summary>
        /// columnName is not used; the values are all primary key values of the header's column.
        /// </summary>
        public IEnumerable<string> GetAvailableValuesForColumn(string columnName, HeaderItem headerItem) => GetAllPKValues(headerItem);

        public CommentsLibraryEntry GetCurrentCommentsLibraryEntry() => currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);

        public Dictionary<long, Dictionary<int, HeaderItem>> GetCommentsMapping() => commentsMappings;

        public void UpdateMappings() => PagedGrid.AddCommentsMappings(commentsMappings, dc.DataGridMultiRowModel.ListItems);

        /// <summary>
        /// Shows the record with the given display index, on whatever page it lies, at the column of
        /// the header.
        /// </summary>
        public void HyperlinkClick(int displayIndex, HeaderItem headerItem)
        {
            // An index missing from the mapping makes the dictionary indexer throw
            // KeyNotFoundException.
            int row = mappingOfDisplayIndexes[displayIndex];
            // Row numbers are 1-based. With 1000 records a page, row 2500 lies on page 2.
            int page = (row - 1) / RECORDS_PER_PAGE;
            if (page != curPageNumber)
            {
                // The page is rebuilt only when the row lies on another page; the scroll happens
                // either way.
                BuildViewForPage(page);
            }
            ScrollIntoViewWithPagination(page, row, headerItem);
        }

        public void ApplyMismatchesProfileToAllRecords() => PagedGrid.ApplyProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile);

        /// <summary>
        /// Writes the grid's statuses and comments into the profile and raises onApplyPressed; a
        /// failure is thrown when throwException is set, otherwise reported.
        /// </summary>
        public void onApplyClicked(bool throwException = false)
        {
            // onApplyPressed is raised only when PagedGrid.Apply reports success.
            if (PagedGrid.Apply(currentProfile, comparisonID, paramsDataGrid, allApprovalStatusRecords, allExceptionStatusRecords, newMismatchesProfile, throwException))
            {
                onApplyPressed?.Invoke(comparisonID, true);
            }
        }
    }
}
