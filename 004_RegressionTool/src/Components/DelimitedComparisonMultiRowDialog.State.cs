/*
 * Holds the paging, filter, profile and check-out state of the multi-row delimited comparison grid
 * and builds each page's rows from the two parsed files. Filters reduce two sorted ID sets,
 * left-only records and right records, whose list copies drive paging; page counts follow from
 * their sizes and RECORDS_PER_PAGE, and BuildItems turns one zero-based page number into grid
 * items. Filter changes, page-size changes and check-ins recount or rebuild through
 * BuildViewForPage. Most actions hand this state and callbacks to the PagedGrid and
 * LiveWorksheetCheckOut helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
    /// The state of the paged delimited grid and the members the other pieces call on it. The
    /// pages show the left-only records first, then every right record with its mapped left one.
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog
    {
        /// <summary>
        /// Raised after a successful Apply, with the comparison ID and true.
        /// </summary>
        public event Action<string, bool> onApplyPressed;
        /// <summary>
        /// Handlers get currentProfile by reference and may replace it; the caller then uses
        /// whatever profile they leave.
        /// </summary>
        public event ActionRef<string, MismatchesProfile> onApplyLatestProfile;

        private string runCorrelationID, testCaseId, comparisonID, summaryPath, leftFileName, rightFileName;
        private MismatchesProfile currentProfile, newMismatchesProfile;
        private RTViewModel dc;
        private DelimitedParser leftParser, rightParser;
        private IList<string> leftHeaders, rightHeaders;
        private HashSet<string> leftHeadersSet;
        /// <summary>
        /// curPageNumber is zero-based; leftLastPageNumberOfRecords is how many left-only records
        /// sit on the last left page, whose free rows the first right records fill.
        /// </summary>
        private int curPageNumber, leftPagesCount, rightPagesCount, leftLastPageNumberOfRecords;
        /// <summary>
        /// Only false locks records; null does not.
        /// </summary>
        private bool? IsContainsPKColumns;
        private string curHeaderNameWithFilter;
        private HeaderItem curHeaderWithFilter;
        private System.Timers.Timer checkOutTimer;
        /// <summary>
        /// Set by LiveWorksheetCheckOut.StartTimer and read again when the timer fires.
        /// </summary>
        private int сheckoutExpirationTime, сheckoutConfirmationTime;

        /// <summary>
        /// The fields of a record by column name; a missing trailing field reads as empty.
        /// </summary>
        private Dictionary<string, string> getRecordFromString(IList<string> record, IList<string> headers)
        {
            var result = new Dictionary<string, string>();
            for (int i = 0; i < headers.Count; i++)
            {
                // Fields beyond the headers are dropped: headers A, B, C and record ["1", "2"]
                // give A=1, B=2, C empty. A repeated header name keeps its last field.
                result[headers[i]] = i < record.Count ? record[i] : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// The right name of a left element: its mapping, else the same name unless that right
        /// element is mapped to another left one (then null).
        /// </summary>
        internal static string GetMappedElement(string leftElement, Dictionary<string, string> leftToRightMappings, HashSet<string> rightMappedElements) => leftToRightMappings.TryGetValue(leftElement, out string rightElement) ? rightElement : rightMappedElements.Contains(leftElement) ? null : leftElement;

        private static PartSpecialState SpecialStateOf(Utils.DifferenceDescription diff)
        {
            // KNOWN_ISSUE is shown as ERROR, IGNORE and TRIAGE keep their own states, and any
            // other classification is a plain DIFFERENCE.
            return diff.classificationType == Utils.ClassificationType.KNOWN_ISSUE ? PartSpecialState.ERROR
                : diff.classificationType == Utils.ClassificationType.IGNORE ? PartSpecialState.IGNORE
                : diff.classificationType == Utils.ClassificationType.TRIAGE ? PartSpecialState.TRIAGE : PartSpecialState.DIFFERENCE;
        }

        /// <summary>
        /// Builds the items of one zero-based page. Left-only records fill the left pages; right
        /// records, each with its mapped left record when there is one, follow, starting on the
        /// last left page. Every item then gets the profile, its comment links and a page position.
        /// </summary>
        private ObservableCollection<ListItem> BuildItems(DelimitedParser leftParser, DelimitedParser rightParser, int pageNumber)
        {
            var items = new ObservableCollection<ListItem>();
            // Records are locked for editing when the live worksheet is not supported or the file
            // is known to have no key columns.
            bool lockRecords = !GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet || IsContainsPKColumns == false;
            // Passes the page-wide tag and data-type state that every cell needs.
            Action<ListItem, PartState, PartSpecialState, HeaderItem, string, string, bool> add = (item, state, special, header, left, right, withinTolerance) =>
                item.AddItem(state, special, header, left, right, withinTolerance, keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes);

            // Page p takes left-only records from index p × RECORDS_PER_PAGE; on pages after the
            // left ones Skip passes the end of the list and yields none.
            foreach (int id in filteredLeftOnlyRecordIDsList.Skip(RECORDS_PER_PAGE * pageNumber).Take(RECORDS_PER_PAGE))
            {
                bool isDuplicate = leftDuplicateRecordsIDs.Contains(id), isNonUniqueJoin = leftNonUniqueJoins.Contains(id);
                // A left-only item has the left line id + 1 and no right line.
                var item = new ListItem(items, id + 1, null, true, false, isDuplicate, isNonUniqueJoin, false, false, id + 1);
                if (lockRecords) item.setLockRecordForEditing(true);
                items.Add(item);
                foreach (var field in getRecordFromString(leftParser.GetRecord(id), leftHeaders))
                {
                    // Every field of a left-only record shows as a MISSING difference, unless the
                    // record is a duplicate or non-unique join, which marks every field with that
                    // state and no special state.
                    add(item, isDuplicate ? PartState.DUPLICATE : isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.MISSING, isDuplicate || isNonUniqueJoin ? PartSpecialState.NONE : PartSpecialState.DIFFERENCE,
                        new HeaderItem(field.Key, GetMappedElement(field.Key, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder), field.Value, string.Empty, false);
                }
            }

            // The right records begin in the free rows of the last left page.
            if (pageNumber >= leftPagesCount - 1)
            {
                // Example, if the layout gives 3 left pages with 3 records on the last and
                // RECORDS_PER_PAGE is 10: page 2 takes right records 0 to 6, page 3 starts at (3 −
                // 3) × 10 + 10 − 3 = 7 and takes 10, page 4 starts at 17.
                int first = pageNumber == leftPagesCount - 1 ? 0 : (pageNumber - leftPagesCount) * RECORDS_PER_PAGE + RECORDS_PER_PAGE - leftLastPageNumberOfRecords;
                int count = pageNumber == leftPagesCount - 1 ? RECORDS_PER_PAGE - leftLastPageNumberOfRecords : RECORDS_PER_PAGE;
                foreach (int id in filteredRightRecordIDsList.Skip(first).Take(count))
                {
                    bool isDuplicate = rightDuplicateRecordsIDs.Contains(id), isNonUniqueJoin = rightNonUniqueJoins.Contains(id);
                    // A difference keyed by the bare record ID marks the whole right record as
                    // having no left match.
                    bool isRightOnly = diffsByPath.ContainsKey(id.ToString());
                    // A left partner is looked up only for a record that is neither right-only,
                    // duplicate nor non-unique join; the stored zero-based line becomes one-based.
                    int? leftLine = isRightOnly || isDuplicate || isNonUniqueJoin || !lineMappingPresents || !lineMappings.ContainsKey(id) ? null : (int?)(lineMappings[id] + 1);
                    // Without a left partner the display index comes after all left lines: with
                    // 100 left records, right ID 4 gets 105.
                    var item = new ListItem(items, leftLine, id + 1, leftLine.HasValue, true, isDuplicate, isNonUniqueJoin,
                        !calculateStatusInOldWay && unmatchedRecordsIDs.Contains(id), !calculateStatusInOldWay && matchedWithinToleranceRecordsIDs.Contains(id), leftLine ?? leftParser.RecordCount + id + 1);
                    if (lockRecords) item.setLockRecordForEditing(true);
                    items.Add(item);
                    // With no partner the left dictionary is empty, so every left value below
                    // reads as empty.
                    Dictionary<string, string> left = leftLine.HasValue ? getRecordFromString(leftParser.GetRecord(leftLine.Value - 1), leftHeaders) : new Dictionary<string, string>();
                    foreach (var field in getRecordFromString(rightParser.GetRecord(id), rightHeaders))
                    {
                        // With column mappings, a right column takes its mapped left name, else
                        // the same name if the left file has it and that left column is not mapped
                        // elsewhere, else no left column at all. Without mappings the names are
                        // taken as equal.
                        string leftName = isMappingPresents ? (rightToLeftMappings.TryGetValue(field.Key, out string mapped) ? mapped : leftHeadersSet.Contains(field.Key) && !leftToRightMappings.ContainsKey(field.Key) ? field.Key : null) : field.Key;
                        var header = new HeaderItem(leftName, field.Key, leftElementsOrder, rightElementsOrder);
                        string leftValue = leftName != null && left.TryGetValue(leftName, out string value) ? value : string.Empty;
                        if (isDuplicate || isNonUniqueJoin)
                        {
                            add(item, isDuplicate ? PartState.DUPLICATE : PartState.NON_UNIQUE_JOIN, PartSpecialState.NONE, header, string.Empty, field.Value, false);
                        }
                        else if (isRightOnly)
                        {
                            // A right-only record shows every field as an EXTRA difference.
                            add(item, PartState.EXTRA, PartSpecialState.DIFFERENCE, header, string.Empty, field.Value, false);
                        }
                        else if (diffsByPath.TryGetValue(id + ":" + field.Key, out Utils.DifferenceDescription diff))
                        {
                            // Differences are keyed "id:column"; an EXTRA difference shows no left
                            // value.
                            bool isExtra = diff.differenceType == Utils.DifferenceType.EXTRA;
                            add(item, isExtra ? PartState.EXTRA : PartState.DIFFERENCE, SpecialStateOf(diff), header, isExtra ? string.Empty : leftValue, field.Value, false);
                        }
                        else
                        {
                            // Fields without a difference are regular; the tolerance flag comes
                            // from the paths whose differences were within tolerance.
                            add(item, PartState.REGULAR, PartSpecialState.NONE, header, leftValue, field.Value, pathsToDifferencesWithinTolerance.Contains(id + ":" + field.Key));
                        }
                    }
                    // Fields of the left record that the right one lacks.
                    if (missesByRow.TryGetValue(id, out var misses))
                    {
                        // Misses are keyed by left column name; each one's classification picks
                        // the special state.
                        foreach (var miss in misses)
                        {
                            add(item, PartState.MISSING, SpecialStateOf(miss.Value), new HeaderItem(miss.Key, GetMappedElement(miss.Key, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder),
                                left.TryGetValue(miss.Key, out string value) ? value : string.Empty, string.Empty, false);
                        }
                    }
                    // Then every field of the paired left record is added as a REGULAR part with
                    // an empty right side.
                    foreach (var field in left)
                    {
                        add(item, PartState.REGULAR, PartSpecialState.NONE, new HeaderItem(field.Key, GetMappedElement(field.Key, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder), field.Value, string.Empty, false);
                    }
                }
            }

            // Positions count on from the page's first slot, so the third item of page 2 with 10
            // per page gets 23; HyperlinkClick reverses this with (23 − 1) / 10 = 2.
            int position = RECORDS_PER_PAGE * pageNumber;
            foreach (var item in items)
            {
                // The profile is applied before the comment column is refreshed, so the column
                // reads the applied state.
                item.applyMismatchesProfile(comparisonID, currentProfile);
                item.LinksToComment = UpdateConsolidatedCommentColumn(item);
                mappingOfDisplayIndexes[item.DisplayIndex] = ++position;
            }
            PagedGrid.AddCommentsMappings(commentsMappings, items);
            return items;
        }

        /// <summary>
        /// The page count is the left pages plus the right pages; GoToPage takes a zero-based page.
        /// </summary>
        private void FirstPageClick(object sender, RoutedEventArgs e) => PagedGrid.GoToPage(paramsDataGrid, 0, leftPagesCount + rightPagesCount, BuildViewForPage);

        private void PrevPageClick(object sender, RoutedEventArgs e) => PagedGrid.GoToPage(paramsDataGrid, curPageNumber - 1, leftPagesCount + rightPagesCount, BuildViewForPage);

        private void NextPageClick(object sender, RoutedEventArgs e) => PagedGrid.GoToPage(paramsDataGrid, curPageNumber + 1, leftPagesCount + rightPagesCount, BuildViewForPage);

        private void LastPageClick(object sender, RoutedEventArgs e) => PagedGrid.GoToPage(paramsDataGrid, leftPagesCount + rightPagesCount - 1, leftPagesCount + rightPagesCount, BuildViewForPage);

        /// <summary>
        /// The pop-up shows and returns one-based page numbers, so the callback subtracts 1.
        /// </summary>
        private void GoToPage_Click(object sender, RoutedEventArgs e) => PagedGrid.ChooseNumber(curPageNumber + 1, leftPagesCount + rightPagesCount, "PageNumber", page => PagedGrid.GoToPage(paramsDataGrid, page - 1, leftPagesCount + rightPagesCount, BuildViewForPage));

        /// <summary>
        /// A new page size counts the pages again and starts at the first page.
        /// </summary>
        private void DynamicPageSize_Click(object sender, RoutedEventArgs e) => PagedGrid.ChooseNumber(RECORDS_PER_PAGE, 0, "PerPage", perPage =>
        {
            // A maximum of 0 lets any page size of 1 or more through; nothing changes if the user
            // answers no.
            if (DialogService.YesNoDialogResult("Changing a number of records per page can be time consuming.\nDo you want to proceed?", "Confirmation", TaskDialogInterop.VistaTaskDialogIcon.Warning))
            {
                // Filters of the current page are cleared, then pages are counted again for the
                // new size before the first page is built.
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                RECORDS_PER_PAGE = perPage;
                CalculateNumberOfPages();
                BuildViewForPage(0);
                LabelPerPage.Content = "Per page: " + perPage;
            }
        });

        private void OpenSingleRowView(object sender, System.Windows.Input.MouseButtonEventArgs e) => PagedGrid.OpenSingleRowView(sender, e, paramsDataGrid, item => PagedGrid.OpenSingleRow(item, comparisonID, paramsDataGrid, currentProfile, onApplyClicked, updateCommentStatus, checkOutRecord));

        private void paramsDataGrid_DG_OnCheckInAllCheckedOutRecords() => CheckInRecords(checkInInBackground: true);

        /// <summary>
        /// "Refresh Comparison Data" takes the latest profile and shows the page again with it.
        /// </summary>
        private void RefreshComparisonData()
        {
            // The handler may swap in the latest profile, then the current page is rebuilt with
            // it.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            BuildViewForPage(curPageNumber);
        }

        /// <summary>
        /// Must run after the filtered sets change, because the counts come from their sizes.
        /// </summary>
        private void CalculateNumberOfPages() => PageLayout.CalculateNumberOfPages(filteredLeftOnlyRecordIDs.Count, filteredRightRecordIDs.Count, RECORDS_PER_PAGE, out leftPagesCount, out rightPagesCount, out leftLastPageNumberOfRecords);

        /// <summary>
        /// Without filters: every left-only record and every right data record (header and footer
        /// rows excluded).
        /// </summary>
        private void ResetFilteredRecords()
        {
            filteredLeftOnlyRecordIDs = new SortedSet<int>(leftOnlyRecordsIDs);
            // Right IDs skip the header rows at the top and the footer rows at the bottom: 105
            // records, 1 header and 2 footer rows give IDs 1 to 102. Math.Max keeps the count from
            // going negative when the file is shorter than its header and footer rows.
            filteredRightRecordIDs = new SortedSet<int>(Enumerable.Range(rightHeaderRowsCount, Math.Max(0, rightParser.RecordCount - rightFooterRowsCount - rightHeaderRowsCount)));
            // The list copies give the positional access that paging uses; they have to be
            // refreshed whenever the sets are replaced.
            filteredLeftOnlyRecordIDsList = filteredLeftOnlyRecordIDs.ToList();
            filteredRightRecordIDsList = filteredRightRecordIDs.ToList();
        }

        /// <summary>
        /// Keeps the records whose value in the filter's column passes it: a right record by its
        /// right line, a left-only record by its left line.
        /// </summary>
        private void NewApplyFilter(ColumnFilter filter)
        {
            // The column values cover only the records still filtered, so each new filter narrows
            // the current result.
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
            // The records are reset and the first page rebuilt before the filter list itself is
            // emptied.
            FilterAcrossAllPages.ClearFilters();
        }

        /// <summary>
        /// Applies every remaining filter again, starting from all records.
        /// </summary>
        private void ReapplyAllFilters()
        {
            ResetFilteredRecords();
            // Filters are applied in list order, each one narrowing what the one before left.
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
        /// A comment edited in the grid makes the comment statistics outdated.
        /// </summary>
        public void updateCommentStatus(ListItem itm, HeaderItem header) => PagedGrid.MarkCommentsOutdated(ref isOutdated, dpCommentStatusWarning);

        private List<Tuple<string, int?, int?>> GetColumnValues(string columnName, HeaderItem headerItem)
        {
            // Fixed columns are matched by exact name, data columns by name prefix; an unknown
            // column gives null.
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
        /// The Status column of every filtered record, in the order of the other column getters.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetStatusValues()
        {
            // Left-only tuples come first, holding the status, the left line and no right line;
            // right records follow, matching the page order.
            var list = filteredLeftOnlyRecordIDsList.Select(id => Tuple.Create(leftDuplicateRecordsIDs.Contains(id) ? "Duplicate" : leftNonUniqueJoins.Contains(id) ? "Non-unique join" : "Left only", (int?)(id + 1), (int?)null)).ToList();
            foreach (int id in filteredRightRecordIDsList)
            {
                bool isDuplicate = rightDuplicateRecordsIDs.Contains(id), isNonUniqueJoin = rightNonUniqueJoins.Contains(id);
                int? leftLine = isDuplicate || isNonUniqueJoin || !lineMappingPresents || !lineMappings.ContainsKey(id) ? null : (int?)(lineMappings[id] + 1);
                // Status precedence: duplicate, non-unique join, right only, unmatched, matched
                // within tolerance, matched; the unmatched and tolerance statuses need
                // calculateStatusInOldWay off.
                string status = isDuplicate ? "Duplicate" : isNonUniqueJoin ? "Non-unique join" : diffsByPath.ContainsKey(id.ToString()) ? "Right only"
                    : !calculateStatusInOldWay && unmatchedRecordsIDs.Contains(id) ? "Unmatched" : !calculateStatusInOldWay && matchedWithinToleranceRecordsIDs.Contains(id) ? "Matched within tolerance" : "Matched";
                list.Add(Tuple.Create(status, leftLine, (int?)(id + 1)));
            }
            return list;
        }

        /// <summary>
        /// The comment stored in the profile for a field of a record, found by the record's key
        /// values; a whole-record state takes the record's first comment.
        /// </summary>
        private string GetComment(SortedDictionary<HeaderItem, string> headerWithPKValues, PartState partState, HeaderItem headerItem, string originalValue, string reportingValue)
        {
            // The row is identified by its key columns' left dataset names and their values.
            var keys = new SortedDictionary<string, string>();
            foreach (var pk in headerWithPKValues)
            {
                keys[pk.Key.LeftHeaderForDataset] = pk.Value;
            }
            // The probe entry is built only to find the stored row entry of this comparison with
            // these key values.
            currentProfile.ProfileEntries.TryGetValue(new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, comparisonID, keys, null), out ProfileEntry entry);
            // A regular part never shows a comment, nor does a record with no profile entry.
            if (entry == null || partState == PartState.REGULAR)
            {
                return string.Empty;
            }
            if (partState != PartState.DIFFERENCE)
            {
                // Other whole-record states take the record's first stored comment.
                return entry.Comments.Count > 0 ? entry.Comments.First().Value.CurrentCommentMessage : string.Empty;
            }
            // A difference comment is matched by column name, the right name preferred, together
            // with both values.
            var key = new Comment(null, null, NamePathType.NAME, MismatchType.DIFF, headerItem.RightHeaderForMismatchesProfile ?? headerItem.LeftHeaderForMismatchesProfile, string.Empty, string.Empty, originalValue, reportingValue);
            return entry.Comments.TryGetValue(key, out Comment comment) ? comment.CurrentCommentMessage : string.Empty;
        }

        private List<HeaderItem> getPKHeadersList() => PagedGrid.PKHeaders(paramsDataGrid);

        private void GetSummaryView(string summaryText) => PagedGrid.ShowSummary(summaryText, testCaseId, comparisonID, leftFileName, rightFileName, leftNonUniqueJoins.Count, rightNonUniqueJoins.Count, paramsDataGrid, parametersSumColumnDataGrid, parametersSumDataGrid);

        public DataGridView FindDataGridView() => paramsDataGrid;

        private void CopyCommentAcrossColumn(object sender, RoutedEventArgs e) => PagedGrid.CopyCommentAcrossColumn(sender, paramsDataGrid);

        public IEnumerable<string> GetAvailableValuesForColumn(string columnName, HeaderItem headerItem) => GetAllPKValues(headerItem);

        public void ViewChanged()
        {
            // Filtering on mismatches depends on the toolbar setting read here.
            startWithMismatchesOnly = GlobalConfigs.toolbarInfo.IsMismatchesOnly;
            // The default filter reads the statuses of all records.
            ResetFilteredRecords();
            (startWithMismatchesOnly ? (Action)SetDefaultFilter : ClearFilters)();
        }

        /// <summary>
        /// The limits saved when the timer started decide whether the check-out is confirmed,
        /// renewed or checked in.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e) => LiveWorksheetCheckOut.Expired(checkOutTimer, expression, сheckoutExpirationTime, сheckoutConfirmationTime, startCheckOutTimer, CheckInRecords);

        private void startCheckOutTimer() => LiveWorksheetCheckOut.StartTimer(checkOutTimer, out сheckoutExpirationTime, out сheckoutConfirmationTime);

        public bool CkeckOut(string expression, out string error) => LiveWorksheetCheckOut.CheckOut(runCorrelationID, testCaseId, comparisonID, expression, userCheckedOutRecords, otherUsersCheckedOutRecords, paramsDataGrid, startCheckOutTimer, out error);

        public void CheckOutSelectedRecords() => LiveWorksheetCheckOut.CheckOutSelectedRecords(paramsDataGrid, expression, CheckInRecords, CkeckOut);

        public void CheckOutRecordsByExpressionEditor() => LiveWorksheetCheckOut.CheckOutByExpressionEditor(getPKHeadersList(), expression, CkeckOut, edited => expression = edited);

        /// <summary>
        /// Checking in rebuilds the current page so lock states are shown again.
        /// </summary>
        public void CheckInRecords(bool checkInInBackground = true) => LiveWorksheetCheckOut.CheckIn(runCorrelationID, testCaseId, comparisonID, checkInInBackground, checkOutTimer, expression, userCheckedOutRecords, () => BuildViewForPage(curPageNumber));

        public CommentsLibraryEntry GetCurrentCommentsLibraryEntry() => currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);

        public Dictionary<long, Dictionary<int, HeaderItem>> GetCommentsMapping() => commentsMappings;

        public void UpdateMappings() => PagedGrid.AddCommentsMappings(commentsMappings, dc.DataGridMultiRowModel.ListItems);

        public void HyperlinkClick(int displayIndex, HeaderItem headerItem)
        {
            // Only display indexes of pages already built are in the map; the one-based position
            // gives the page: 10 with 10 per page is page 0, 11 is page 1.
            int row = mappingOfDisplayIndexes[displayIndex];
            BuildViewForPage((row - 1) / RECORDS_PER_PAGE);
            PagedGrid.ScrollTo(paramsDataGrid, dc.DataGridMultiRowModel.ListItems, displayIndex, headerItem);
        }

        public void ApplyMismatchesProfileToAllRecords() => PagedGrid.ApplyProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile);

        public void ApplyLatestProfile(bool reportSuccess = true)
        {
            // The handler may replace the profile before it is applied to the items of the current
            // page.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            PagedGrid.ApplyLatestProfile(dc.DataGridMultiRowModel.ListItems, comparisonID, currentProfile, reportSuccess);
        }

        public void onApplyClicked(bool throwException = false)
        {
            // onApplyPressed is raised only when PagedGrid.Apply returns true.
            if (PagedGrid.Apply(currentProfile, comparisonID, paramsDataGrid, allApprovalStatusRecords, allExceptionStatusRecords, newMismatchesProfile, throwException))
            {
                onApplyPressed?.Invoke(comparisonID, true);
            }
        }
    }
}
