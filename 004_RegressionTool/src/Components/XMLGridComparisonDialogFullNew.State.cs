/*
 * Holds the state of a paged grid that compares two XML files record by record, and the members
 * that other parts of the dialog call. Either constructor first runs initialize, then gathers the
 * record mappings, differences and left-only or right-only sets, and finally runs openFiles to
 * read the record paths and create a paged XML reader for each side. loadResults must be called
 * next. It applies the latest profile, shows the summary, builds the page markup, completes the
 * one-sided record sets, works out the page counts and builds a page, then starts the status and
 * comment counts in the background. Most other members hand this class's fields to the PagedGrid,
 * PageLayout and LiveWorksheetCheckOut helpers.
 */
using System;
using System.Collections.Generic;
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
    /// The state of the paged XML grid and the members the other pieces call on it.
    /// </summary>
    public partial class XMLGridComparisonDialogFullNew
    {
        /// <summary>
        /// Raised when the results load and in ApplyLatestProfile. A handler can replace
        /// currentProfile through the ref parameter before the grid uses it.
        /// </summary>
        public event DelimitedComparisonMultiRowDialog.ActionRef<string, MismatchesProfile> onApplyLatestProfile;

        private string runCorrelationID, testCaseId, comparisonID, summaryPath, leftFileName, rightFileName;
        private MismatchesProfile currentProfile, newMismatchesProfile;
        private bool startWithMismatchesOnly, calculateStatusInOldWay, isOutdated, isDirty, hideMatchedColumns, checkBoxStateTaken = true;
        private RTViewModel dc;

        /// <summary>
        /// One reader per side, created in openFiles. loadResults calls CreatePagesMarkup on each
        /// before it reads RecordCount.
        /// </summary>
        private XMLParser leftPagedXMLReader, rightPagedXMLReader;
        /// <summary>
        /// Each holds the record path with its outer slashes trimmed, and stays empty when no
        /// dataset definitions are read.
        /// </summary>
        private string leftMessageNodePathPrefix = string.Empty, rightMessageNodePathPrefix = string.Empty;
        private Dictionary<string, Utils.Data> leftDataTypes = new Dictionary<string, Utils.Data>();
        private Dictionary<string, Utils.Data> rightDataTypes = new Dictionary<string, Utils.Data>();
        private HashSet<string> keyTags = new HashSet<string>(), compareTags = new HashSet<string>(), showTags = new HashSet<string>();

        /// <summary>
        /// These maps are keyed by record index on each side. An index missing from its side's map
        /// is counted as left-only or right-only in loadResults.
        /// </summary>
        private Dictionary<int, int> leftToRightRecordsMapping, rightToLeftRecordsMapping;
        private Dictionary<string, Utils.DifferenceDescription> diffsByPath, missingMismatches;
        private HashSet<string> pathsToDifferencesWithinTolerance;
        private ISet<int> unmatchedRecordsIDs, matchedWithinToleranceRecordsIDs, leftDuplicateRecordsIDs, rightDuplicateRecordsIDs, leftNonUniqueJoins, rightNonUniqueJoins;
        private SortedSet<int> leftOnlyRecordIDs, rightOnlyRecordIDs;
        /// <summary>
        /// These hold the records that remain after filtering: left records and right-only records.
        /// CalculateNumberOfPages works out the page counts from their sizes.
        /// </summary>
        private SortedSet<int> filteredLeftRecordIDs, filteredRightOnlyRecordIDs;
        private List<int> filteredLeftRecordIDsList, filteredRightOnlyRecordIDsList;
        /// <summary>
        /// Per right record, the left sub-element instances (XPath with index) mapped to right ones.
        /// Every mapped left instance is in mappedSubElements, and its path without indexes in
        /// repeatableSubElements.
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> subElementsMappings;
        private HashSet<string> mappedSubElements = new HashSet<string>(), repeatableSubElements = new HashSet<string>();

        /// <summary>
        /// HyperlinkClick turns a 1-based row into page (row - 1) / 1000, so row 1000 is on page 0
        /// and row 1001 is on page 1.
        /// </summary>
        private int RECORDS_PER_PAGE = 1000;
        private int curPageNumber, leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords;
        private bool? IsContainsPKColumns;
        private MultiColumnFilter FilterAcrossAllPages = new MultiColumnFilter();
        private HashSet<HeaderItem> notFullyMatchedColumns = new HashSet<HeaderItem>();
        private Dictionary<int, int> mappingOfDisplayIndexes = new Dictionary<int, int>();
        private Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings = new Dictionary<long, Dictionary<int, HeaderItem>>();
        private Dictionary<HeaderItem, SortedSet<int>> mismatchesToResordIds = new Dictionary<HeaderItem, SortedSet<int>>();
        private Dictionary<int, string> allApprovalStatusRecords, allExceptionStatusRecords;
        /// <summary>
        /// Runs the approval, exception and comment counts that loadResults starts.
        /// </summary>
        private BackgroundWorker asyncWorker = new BackgroundWorker();

        private Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        private Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
        private Forms.Expression expression = new Forms.Expression();
        /// <summary>
        /// initialize hooks its Elapsed event to OnTimedEvent, and startCheckOutTimer hands it to
        /// LiveWorksheetCheckOut.StartTimer.
        /// </summary>
        private System.Timers.Timer checkOutTimer = new System.Timers.Timer();
        /// <summary>
        /// Set through out parameters by LiveWorksheetCheckOut.StartTimer.
        /// </summary>
        private int сheckoutExpirationTime, сheckoutConfirmationTime;

        /// <summary>
        /// Opens the comparison of two XML files from its details file. The record path of each
        /// side comes from its dataset definition (xpathRecord); records are parsed in loadResults.
        /// </summary>
        public XMLGridComparisonDialogFullNew(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, string comparisonDetailsFilePath, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
        {
            // initialize must run first: it creates the controls and sets leftFileName and
            // rightFileName, which the details lookup below reads.
            initialize(runCorrelationID, testCaseId, comparisonID, leftFilePath, rightFilePath, summaryPath, currentProfile, newMismatchesProfile, startWithMismatchesOnly, canUserApprove);
            // A details file never uses the old status calculation.
            calculateStatusInOldWay = false;
            // Fills every mapping and record set in one call. The renameXIDs flag it returns is
            // passed on to the XML readers in openFiles.
            Utils.getComparisonResultsDetails(comparisonDetailsFilePath, testCaseId, comparisonID, leftFileName, rightFileName, true, out rightToLeftRecordsMapping, out leftToRightRecordsMapping, out diffsByPath, out missingMismatches, out unmatchedRecordsIDs, out matchedWithinToleranceRecordsIDs, out pathsToDifferencesWithinTolerance, out leftOnlyRecordIDs, out rightOnlyRecordIDs, out leftDuplicateRecordsIDs, out rightDuplicateRecordsIDs, out leftNonUniqueJoins, out rightNonUniqueJoins, out subElementsMappings, out bool renameXIDs);
            // A left instance mapped in several records is stored only once, because both targets
            // are sets.
            foreach (string leftSubElement in subElementsMappings.Values.SelectMany(x => x.Keys))
            {
                mappedSubElements.Add(leftSubElement);
                repeatableSubElements.Add(convertXPathToPath(leftSubElement));
            }
            openFiles(leftFilePath, rightFilePath, leftDatasetDefinitionPath, rightDatasetDefinitionPath, matchingDefinitionPath, renameXIDs);
        }

        /// <summary>
        /// Opens the comparison from a result element of the older comparison engine, which lists
        /// the differences and the record mappings itself.
        /// </summary>
        public XMLGridComparisonDialogFullNew(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, System.Xml.XmlElement comparisonResult, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
        {
            initialize(runCorrelationID, testCaseId, comparisonID, leftFilePath, rightFilePath, summaryPath, currentProfile, newMismatchesProfile, startWithMismatchesOnly, canUserApprove);
            // Differences, missing mismatches and in-tolerance paths are read from the result
            // element itself.
            diffsByPath = Utils.getDifferencesFromTestElement(comparisonResult, out missingMismatches, out pathsToDifferencesWithinTolerance, true);
            // These collections start empty and are passed to ReadComparisonResult below as its
            // arguments.
            rightToLeftRecordsMapping = new Dictionary<int, int>();
            unmatchedRecordsIDs = new HashSet<int>();
            matchedWithinToleranceRecordsIDs = new HashSet<int>();
            leftDuplicateRecordsIDs = new HashSet<int>();
            rightDuplicateRecordsIDs = new HashSet<int>();
            leftNonUniqueJoins = new HashSet<int>();
            rightNonUniqueJoins = new HashSet<int>();
            // When ReadComparisonResult returns false, status is worked out the old way.
            calculateStatusInOldWay = !ComparisonDefinitions.ReadComparisonResult(comparisonResult, rightToLeftRecordsMapping, leftDuplicateRecordsIDs, rightDuplicateRecordsIDs, leftNonUniqueJoins, rightNonUniqueJoins, unmatchedRecordsIDs, matchedWithinToleranceRecordsIDs);
            // Inverts the right-to-left map. If one left record is the value of two right records,
            // ToDictionary throws on the duplicate key.
            leftToRightRecordsMapping = rightToLeftRecordsMapping.ToDictionary(x => x.Value, x => x.Key);
            // The records that no mapping names are found once the files are parsed, in loadResults.
            leftOnlyRecordIDs = new SortedSet<int>();
            rightOnlyRecordIDs = new SortedSet<int>();
            // With no sub-element mappings, mappedSubElements and repeatableSubElements stay empty
            // for this source.
            subElementsMappings = new Dictionary<int, Dictionary<string, string>>();
            // XIDs are never renamed for a result element.
            openFiles(leftFilePath, rightFilePath, leftDatasetDefinitionPath, rightDatasetDefinitionPath, matchingDefinitionPath, false);
        }

        private void initialize(string runCorrelationID, string testCaseId, string comparisonID, string leftFilePath, string rightFilePath, string summaryPath, MismatchesProfile currentProfile, MismatchesProfile newMismatchesProfile, bool startWithMismatchesOnly, bool canUserApprove)
        {
            // InitializeComponent must come first, because it creates paramsDataGrid and the other
            // controls used below. If the DataContext is not an RTViewModel, dc is null, and
            // members that read dc.DataGridMultiRowModel would then throw.
            InitializeComponent();
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);
            dc = DataContext as RTViewModel;
            this.runCorrelationID = runCorrelationID;
            this.testCaseId = testCaseId;
            this.comparisonID = comparisonID;
            this.summaryPath = summaryPath;
            this.currentProfile = currentProfile;
            this.newMismatchesProfile = newMismatchesProfile;
            this.startWithMismatchesOnly = startWithMismatchesOnly;
            // Only the bare file name is kept; the details lookup and the summary use it.
            leftFileName = new FileInfo(leftFilePath).Name;
            rightFileName = new FileInfo(rightFilePath).Name;
            paramsDataGrid.canUserApprove = canUserApprove;
            // The handler is added once per dialog, since initialize runs once from either
            // constructor.
            checkOutTimer.Elapsed += OnTimedEvent;
        }

        private void openFiles(string leftFilePath, string rightFilePath, string leftDatasetDefinitionPath, string rightDatasetDefinitionPath, string matchingDefinitionPath, bool renameXIDs)
        {
            string leftRecordPath = string.Empty, rightRecordPath = string.Empty;
            // The definitions are read only when all three paths are given. Otherwise both record
            // paths stay empty, and the tag sets and data type maps stay empty too.
            if (!string.IsNullOrEmpty(leftDatasetDefinitionPath) && !string.IsNullOrEmpty(rightDatasetDefinitionPath) && !string.IsNullOrEmpty(matchingDefinitionPath))
            {
                // leftDataTypes is passed in to receive this side's data types. A null xpathRecord
                // setting becomes an empty path.
                leftRecordPath = (string)ComparisonDefinitions.ReadDataset(leftDatasetDefinitionPath, leftDataTypes)["xpathRecord"] ?? string.Empty;
                rightRecordPath = (string)ComparisonDefinitions.ReadDataset(rightDatasetDefinitionPath, rightDataTypes)["xpathRecord"] ?? string.Empty;
                ComparisonDefinitions.ReadMatching(matchingDefinitionPath, keyTags, compareTags, showTags);
            }
            // The profile paths of a field are "/" + record path + "/" + field path.
            leftMessageNodePathPrefix = leftRecordPath.Trim('/');
            rightMessageNodePathPrefix = rightRecordPath.Trim('/');
            leftPagedXMLReader = new XMLParser(leftFilePath, leftRecordPath, renameXIDs);
            rightPagedXMLReader = new XMLParser(rightFilePath, rightRecordPath, renameXIDs);
        }

        public void loadResults()
        {
            // A handler can swap currentProfile here, before the summary and grid are built.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            // Without dashboard metrics the summary is hidden and the results are shown.
            ComparisonSummary.IsChecked = PagedGrid.ShowSummary(File.ReadAllText(summaryPath), testCaseId, comparisonID, leftFileName, rightFileName, leftNonUniqueJoins.Count, rightNonUniqueJoins.Count, paramsDataGrid, parametersSumColumnDataGrid, parametersSumDataGrid);
            ComparisonResult.IsChecked = ComparisonSummary.IsChecked != true;
            grid_Main.RowDefinitions[0].Height = ComparisonSummary.IsChecked == true ? GridLength.Auto : new GridLength(0);
            leftPagedXMLReader.CreatePagesMarkup();
            rightPagedXMLReader.CreatePagesMarkup();
            // Adds every index from 0 to RecordCount - 1 that the map lacks. With 5 left records
            // and 0, 1 and 3 mapped, records 2 and 4 become left-only. UnionWith keeps any IDs
            // that the details file already supplied.
            leftOnlyRecordIDs.UnionWith(Enumerable.Range(0, leftPagedXMLReader.RecordCount).Where(x => !leftToRightRecordsMapping.ContainsKey(x)));
            rightOnlyRecordIDs.UnionWith(Enumerable.Range(0, rightPagedXMLReader.RecordCount).Where(x => !rightToLeftRecordsMapping.ContainsKey(x)));
            // The filtered sets must be reset before CalculateNumberOfPages reads their sizes.
            ResetFilteredRecords();
            CalculateNumberOfPages();
            // Either the default mismatches-only filter is applied, or page 0 is built without a
            // filter.
            if (startWithMismatchesOnly)
            {
                SetDefaultFilter();
            }
            else
            {
                BuildViewForPage(0);
            }
            // Empty comment metrics are shown until the background count finishes.
            parametersCommentsStatus.ItemsSource = Utils.GetEmptyCommentsStatusView();
            // The status counts read every record, so they are made in the background.
            asyncWorker.DoWork += (sender, e) =>
            {
                refreshAprExcStatuses();
                refreshCommentMetrics();
            };
            asyncWorker.RunWorkerAsync();
        }

        public DataGridView FindDataGridView() => paramsDataGrid;

        private void CopyCommentAcrossColumn(object sender, RoutedEventArgs e) => PagedGrid.CopyCommentAcrossColumn(sender, paramsDataGrid);

        /// <summary>
        /// The page counts come from the filtered left and right-only counts, together with the
        /// size of the last left page.
        /// </summary>
        private void CalculateNumberOfPages() => PageLayout.CalculateNumberOfPages(filteredLeftRecordIDs.Count, filteredRightOnlyRecordIDs.Count, RECORDS_PER_PAGE, out leftPagesCount, out rightPagesCount, out leftLastPageNumberOfRecords);

        private List<HeaderItem> getPKHeadersList() => PagedGrid.PKHeaders(paramsDataGrid);

        /// <summary>
        /// The values of a grid column over all filtered records, by the column's header text.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetColumnValues(string columnName, HeaderItem headerItem)
        {
            // The five fixed column titles are matched exactly. Other titles are matched by
            // prefix, tested in the order shown, and any title that matches none of them gives
            // null.
            switch (columnName)
            {
                case "Status": return GetStatusValues();
                case "L Row#": return GetLeftRowValues();
                case "R Row#": return GetRightRowValues();
                case "Exception Status": return GetExceptionStatusValues();
                case "Approval Status": return GetApprovalStatusValues();
            }
            return columnName.StartsWith("LEFT") || columnName.StartsWith("DISPLAY_LEFT") ? GetLeftValues(headerItem)
                : columnName.StartsWith("RIGHT") || columnName.StartsWith("DISPLAY_RIGHT") ? GetRightValues(headerItem)
                : columnName.StartsWith("DIFF") ? GetDiffValues(headerItem)
                : columnName.StartsWith("Comment") ? GetCommentValues(headerItem)
                : columnName.StartsWith("PK") ? GetPKValues(headerItem) : null;
        }

        /// <summary>
        /// Every column offers the primary-key values of headerItem, whatever columnName holds.
        /// </summary>
        public IEnumerable<string> GetAvailableValuesForColumn(string columnName, HeaderItem headerItem) => GetAllPKValues(headerItem);

        /// <summary>
        /// The two status maps are passed by ref so that ShowStatuses can replace them;
        /// onApplyClicked later hands them to PagedGrid.Apply.
        /// </summary>
        private void refreshAprExcStatuses() => PagedGrid.ShowStatuses(parametersExceptionStatus, parametersApprovalStatus, dpExcAprStatusWarning, ref allExceptionStatusRecords, ref allApprovalStatusRecords, GetExceptionStatusOnlyUnmatchedRecords, GetApprovalStatusValuesOnlyUnmatchedRecords);

        private void refreshCommentMetrics(Dictionary<int, bool> commentedRecords) => PagedGrid.ShowComments(parametersCommentsStatus, dpCommentStatusWarning, commentedRecords);

        private void BtnRefreshMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => refreshAprExcStatuses();

        /// <summary>
        /// Counts the commented records from every comment of the comparison.
        /// </summary>
        private void refreshCommentMetrics() => refreshCommentMetrics(StatusMetrics.CommentedRecords(GetAllCommentValues(out _, out _), leftPagedXMLReader.RecordCount));

        private void BtnRefreshCommentMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => refreshCommentMetrics();

        private void Hyperlink_Click(object sender, RoutedEventArgs e) => PagedGrid.CommentLinkClick(sender, paramsDataGrid);

        /// <summary>
        /// A comment edited in the single-row view makes the comment statistics outdated.
        /// </summary>
        public void updateCommentStatus(ListItem itm, HeaderItem header) => PagedGrid.MarkCommentsOutdated(ref isOutdated, dpCommentStatusWarning);

        public void RemoveFilterAcrossAllPages(ColumnFilterModel model) => PagedGrid.RemoveFilterAcrossAllPages(paramsDataGrid, FilterAcrossAllPages, model, ClearFilter);

        public bool ClearFilter(string columnName) => PagedGrid.ClearFilter(FilterAcrossAllPages, columnName, ReapplyAllFilters, ClearFilters);

        public void ViewChanged()
        {
            // Stores the toolbar setting, then applies the default filter when it is on or clears
            // all filters when it is off.
            startWithMismatchesOnly = GlobalConfigs.toolbarInfo.IsMismatchesOnly;
            (startWithMismatchesOnly ? (Action)SetDefaultFilter : ClearFilters)();
        }

        private void startCheckOutTimer() => LiveWorksheetCheckOut.StartTimer(checkOutTimer, out сheckoutExpirationTime, out сheckoutConfirmationTime);

        /// <summary>
        /// The result and error come from LiveWorksheetCheckOut.CheckOut, and startCheckOutTimer is
        /// handed over as a callback.
        /// </summary>
        public bool CkeckOut(string expression, out string error) => LiveWorksheetCheckOut.CheckOut(runCorrelationID, testCaseId, comparisonID, expression, userCheckedOutRecords, otherUsersCheckedOutRecords, paramsDataGrid, startCheckOutTimer, out error);

        /// <summary>
        /// CheckInRecords and CkeckOut are passed as callbacks, so selected records go through the
        /// same check-out and check-in steps as a single record.
        /// </summary>
        public void CheckOutSelectedRecords() => LiveWorksheetCheckOut.CheckOutSelectedRecords(paramsDataGrid, expression, CheckInRecords, CkeckOut);

        public void checkOutRecord(ListItem itm, DataGrid dg) => LiveWorksheetCheckOut.CheckOutRecord(itm, dg, expression, CheckInRecords, CkeckOut);

        /// <summary>
        /// The edited expression is stored back through the callback, so later check-outs and
        /// check-ins use it.
        /// </summary>
        public void CheckOutRecordsByExpressionEditor() => LiveWorksheetCheckOut.CheckOutByExpressionEditor(getPKHeadersList(), expression, CkeckOut, edited => expression = edited);

        /// <summary>
        /// The callback rebuilds the current page after check-in.
        /// </summary>
        public void CheckInRecords(bool checkInInBackground = true) => LiveWorksheetCheckOut.CheckIn(runCorrelationID, testCaseId, comparisonID, checkInInBackground, checkOutTimer, expression, userCheckedOutRecords, () => BuildViewForPage(curPageNumber));

        public CommentsLibraryEntry GetCurrentCommentsLibraryEntry() => currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);

        public Dictionary<long, Dictionary<int, HeaderItem>> GetCommentsMapping() => commentsMappings;

        public void UpdateMappings() => PagedGrid.AddCommentsMappings(commentsMappings, dc.DataGridMultiRowModel.ListItems);

        public void HyperlinkClick(int displayIndex, HeaderItem headerItem)
        {
            // mappingOfDisplayIndexes turns a display index into a 1-based row. That row's page is
            // built before scrolling, so row 2500 loads page 2.
            int row = mappingOfDisplayIndexes[displayIndex];
            BuildViewForPage((row - 1) / RECORDS_PER_PAGE);
            PagedGrid.ScrollTo(paramsDataGrid, dc.DataGridMultiRowModel.ListItems, displayIndex, headerItem);
        }

        /// <summary>
        /// Applies currentProfile as it stands, without raising onApplyLatestProfile.
        /// </summary>
        public void ApplyMismatchesProfileToAllRecords() => PagedGrid.ApplyProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile);

        public void ApplyLatestProfile(bool reportSuccess = true)
        {
            // The event can swap currentProfile first, so the grid receives the latest profile.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            PagedGrid.ApplyLatestProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile, reportSuccess);
        }

        private void ApplyClick(object sender, RoutedEventArgs e) => onApplyClicked(true);

        public void onApplyClicked(bool throwException = false)
        {
            // onApplyPressed fires only when PagedGrid.Apply returns true. The Apply button passes
            // true for throwException.
            if (PagedGrid.Apply(currentProfile, comparisonID, paramsDataGrid, allApprovalStatusRecords, allExceptionStatusRecords, newMismatchesProfile, throwException))
            {
                onApplyPressed?.Invoke(comparisonID, true);
            }
        }
    }
}
