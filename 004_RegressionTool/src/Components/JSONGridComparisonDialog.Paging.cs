/*
 * Pages the JSON comparison grid and filters it. BuildItems turns one page number into grid rows:
 * left records fill the first leftPagesCount pages, and right-only records fill the rest of the
 * last left page and the pages after it. The navigation handlers (first, previous, next, go-to,
 * page size) clear the current page's filters and then call BuildViewForPage with the new
 * zero-based page. The filter methods register across-all-pages filters on the Status, approval
 * and exception columns. State shared between these methods includes RECORDS_PER_PAGE,
 * curPageNumber, the two page counts, the filtered record ID lists, mappingOfDisplayIndexes and
 * commentsMappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SolmeNex.Core;
using TaskDialogInterop;
using RegressionTool.Components.Helpers;
using System.Collections.ObjectModel;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Controls;
using static RegressionTool.Components.Helpers.DataGridHelper;

namespace RegressionTool.Components
{
    public partial class JSONGridComparisonDialog :  UserControl, ComparisonResultsDialog, IMultiComparisonResultsDialog, IDisposable
    {

        /// <summary>
        /// Sets up a Status filter that keeps only rows whose status is a mismatch kind. Before
        /// applying it, the method builds the items of every page so it can collect into
        /// visibleColumns each compared column whose DiffMessage is neither "match" nor "0". This
        /// costs one BuildItems call per page, and those calls also fill mappingOfDisplayIndexes
        /// and commentsMappings.
        /// </summary>
        private void SetDefaultFilter()
        {

            var valuesToFilter = new HashSet<string> { 
                "Duplicate", "Non-unique join",
                "Left only", "Right only", "Unmatched", "Matched within tolerance"
            };

            // Stored across-all-pages filters are dropped first, so the Status filter built here
            // is the only stored filter afterwards.
            FilterAcrossAllPages.ClearFilters();
            ColumnFilter columnFilter = new ColumnFilter(valuesToFilter, "Status");
            paramsDataGrid.PreparationForFiltering();
            paramsDataGrid.ColumnsWithFilters["Status"] = FilterType.AcrossAllPages;
            FilterAcrossAllPages.AddFilter(columnFilter);
            // The total page count is the left pages plus the right-only pages, which is the same
            // range the navigation handlers use.
            for (int j = 0; j < leftPagesCount + rightPagesCount; j++)
            {
                var items = BuildItems(leftJSONParser, rightJSONParser, j);
                foreach (var listItem in items)
                {
                    foreach (var item in listItem.Items)
                    {
                        // A column counts as differing if any row on any page reports a difference
                        // for it.
                        if (item.Value.IsToCompare && item.Value.DiffMessage != "match" && item.Value.DiffMessage != "0")
                        {
                            visibleColumns.Add(item.Key);
                        }
                    }
                }
            }
            // Applied only after visibleColumns is filled, so that the filtered view can use the
            // columns that differ.
            ApplyFilterAcrossAllPages(columnFilter, true);
        }

        /// <summary>
        /// Order matters here: the filtered records are reset and the page count is recalculated
        /// before page 0 is rebuilt. Building from stale counts would index past the end of the
        /// unfiltered lists.
        /// </summary>
        public void ClearFilters()
        {
            curHeaderWithFilter = null;
            curHeaderNameWithFilter = null;
            ResetFilteredRecords();
            CalculateNumberOfPages();
            BuildViewForPage(0);
            FilterAcrossAllPages.ClearFilters();
        }

        /// <summary>
        /// Hands the stored filter set, a callback that applies one filter, and ReapplyAllFilters
        /// to PagedGrid, which adds the new filter and applies it.
        /// </summary>
        private void AddAndApplyFilterAcrossAllPages(ColumnFilter columnFilter) => PagedGrid.AddAndApplyFilter(FilterAcrossAllPages, columnFilter, filter => ApplyFilterAcrossAllPages(filter), ReapplyAllFilters);

        public event Action<string, bool> onApplyPressed;

        /// <summary>
        /// Elapsed handler for the check-out timer. It passes the timer, the expression, the
        /// expiration and confirmation settings and CheckInRecords to
        /// LiveWorksheetCheckOut.Expired, which decides what happens when the check-out runs out.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e) => LiveWorksheetCheckOut.Expired(checkOutTimer, expression, сheckoutExpirationTime, сheckoutConfirmationTime, startCheckOutTimer, CheckInRecords);

        /// <summary>
        /// Builds the rows of one zero-based page. Left records come first, in filtered order, and
        /// their right partners are found through leftToRightRecordsMapping. Right-only records
        /// start on the last left page. Each row then gets the mismatch profile and its comment
        /// links, and is registered in the display-index and comment maps.
        /// </summary>
        private ObservableCollection<ComparisonDialogHelper.ListItem> BuildItems(JSONParser leftParser, JSONParser rightParser, int pageNumber)
        {
            var items = new ObservableCollection<ComparisonDialogHelper.ListItem>();

            // Left slice of the page. With 100 per page and 250 filtered left records, page 2
            // covers indices 200 to 249. On pages past the left records the start index is above
            // the end index, so the loop does not run.
            int leftCurrentRecord = RECORDS_PER_PAGE * pageNumber;
            int leftEndRecord = Math.Min(filteredLeftRecordIDs.Count, RECORDS_PER_PAGE * (pageNumber + 1)) - 1;
            for (int i = leftCurrentRecord; i <= leftEndRecord; i++)
            {
                int leftRecordId = filteredLeftRecordIDsList[i];
                bool leftRecordIdIsDuplicate = leftDuplicateRecordsIDs.Contains(leftRecordId);
                bool leftRecordIdIsNonUniqueJoin = leftNonUniqueJoins.Contains(leftRecordId);
                bool leftRecordIdIsOnly = leftOnlyRecordIDs.Contains(leftRecordId);
                // When calculateStatusInOldWay is set, the unmatched and matched-within-tolerance
                // flags are forced to false whatever the sets contain.
                bool leftRecordIdIsUnmatched = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(leftRecordId);
                bool leftRecordIdIsMatchedWithinTolerance = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(leftRecordId);

                Dictionary<string, string> leftRecord = leftParser.GetParsedRecord(leftRecordId);

                // A left-only record has no partner. -1 marks this, and the right side becomes an
                // empty dictionary, so every leaf path is treated as present only on the left.
                int rightRecordId = leftRecordIdIsOnly ? -1 : leftToRightRecordsMapping[leftRecordId];
                Dictionary<string, string> rightRecord = (rightRecordId != -1) ? rightParser.GetParsedRecord(rightRecordId) : new Dictionary<string, string>();

                // Record numbers shown to the user are 1-based, and the right number is null for a
                // left-only record. The display index of a left row is its 1-based left record
                // number.
                var listItem = new ComparisonDialogHelper.ListItem(items, leftRecordId + 1, leftRecordIdIsOnly ? default(int?) : (rightRecordId + 1), true, !leftRecordIdIsOnly,
                                                                   leftRecordIdIsDuplicate, leftRecordIdIsNonUniqueJoin, leftRecordIdIsUnmatched, leftRecordIdIsMatchedWithinTolerance, leftRecordId + 1);
                // Rows are locked for editing unless live worksheets are supported and the data
                // has primary-key columns.
                if (!GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet || IsContainsPKColumns == false)
                {
                    listItem.setLockRecordForEditing(true);
                }
                items.Add(listItem);

                // Get nodes that are leaf nodes in left record
                var leftRecordLeafNodeXPaths = leftRecord.Keys
                    .Where(leftXPath => !rightRecord.Keys
                        .Any(rightXPath => rightXPath != leftXPath && rightXPath.StartsWith(leftXPath)));

                // Get nodes that are leaf nodes in right record
                var rightRecordLeafNodeXPaths = rightRecord.Keys
                    .Where(rightXPath => !leftRecord.Keys
                        .Any(leftXPath => leftXPath != rightXPath && leftXPath.StartsWith(rightXPath)));

                // A path counts as a leaf if the other record has no different key that starts
                // with it. For example, if the left record has "a/b" and the right record has
                // "a/b/c", only "a/b/c" survives. The HashSet removes paths that appear on both
                // sides.
                var allLeafNodeXPaths = new HashSet<string>(leftRecordLeafNodeXPaths.Union(rightRecordLeafNodeXPaths));

                foreach (var xPath in allLeafNodeXPaths)
                {
                    string xPathLeft = xPath;
                    string xPathRight = xPath;

                    bool leftRecordContainsPath = leftRecord.ContainsKey(xPathLeft);
                    bool rightRecordContainsPath = rightRecord.ContainsKey(xPathRight);

                    bool withinTolerance = false;
                    // Status starts from the record-level flags, in this priority: duplicate, then
                    // non-unique join, then left-only (shown as MISSING), otherwise REGULAR. A
                    // difference found below can override it.
                    DelimitedComparisonMultiRowDialog.PartState status = leftRecordIdIsDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE
                                                                             : leftRecordIdIsNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN
                                                                             : leftRecordIdIsOnly ? DelimitedComparisonMultiRowDialog.PartState.MISSING
                                                                             : DelimitedComparisonMultiRowDialog.PartState.REGULAR;

                    // DIFFERENCE is the starting special state only for a plain left-only record.
                    // Duplicates, non-unique joins and paired records start with NONE.
                    DelimitedComparisonMultiRowDialog.PartSpecialState specialStatus = (leftRecordIdIsDuplicate || leftRecordIdIsNonUniqueJoin || !leftRecordIdIsOnly)
                                                                                       ? DelimitedComparisonMultiRowDialog.PartSpecialState.NONE
                                                                                       : DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE;
                    Utils.DifferenceDescription diffDescr = null;
                    // Difference lookup only runs for paired records that are not duplicates or
                    // non-unique joins, because the keys are built from the right record ID.
                    if (!leftRecordIdIsOnly && !leftRecordIdIsDuplicate && !leftRecordIdIsNonUniqueJoin)
                    {
                        string[] xPathElems = xPathRight.Split('/');
                        // Walks from the full path up through its ancestors, and the nearest match
                        // wins. For right record 7 and "root/a/b", it tries "7:root/a/b", then
                        // "7:root/a", then "7:root".
                        for (int xIndex = xPathElems.Length; xIndex > 0; xIndex--)
                        {
                            string xElem = String.Join("/", xPathElems, 0, xIndex);
                            // At each level diffsByPath is checked before missingMismatches, so a
                            // recorded difference takes precedence over a missing mismatch on the
                            // same key.
                            if (diffsByPath.TryGetValue(rightRecordId + ":" + xElem, out diffDescr) ||
                                missingMismatches.TryGetValue(rightRecordId + ":" + xElem, out diffDescr))
                            {
                                break;
                            }
                        }
                    }
                    if (diffDescr != null)
                    {
                        // EXTRA and DIFF map directly, and every other difference type is shown as
                        // MISSING.
                        switch (diffDescr.differenceType)
                        {
                            case Utils.DifferenceType.EXTRA:
                                status = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
                                break;
                            case Utils.DifferenceType.DIFF:
                                status = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
                                break;
                            default:
                                status = DelimitedComparisonMultiRowDialog.PartState.MISSING;
                                break;
                        }

                        // The classification sets the highlight: a known issue shows as ERROR,
                        // ignore and triage keep their own states, and anything else is a plain
                        // DIFFERENCE.
                        switch (diffDescr.classificationType)
                        {
                            case Utils.ClassificationType.KNOWN_ISSUE:
                                specialStatus = DelimitedComparisonMultiRowDialog.PartSpecialState.ERROR;
                                break;
                            case Utils.ClassificationType.IGNORE:
                                specialStatus = DelimitedComparisonMultiRowDialog.PartSpecialState.IGNORE;
                                break;
                            case Utils.ClassificationType.TRIAGE:
                                specialStatus = DelimitedComparisonMultiRowDialog.PartSpecialState.TRIAGE;
                                break;
                            default:
                                specialStatus = DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE;
                                break;
                        }
                    }

                    else if (!leftRecordIdIsOnly
                              && !leftRecordIdIsDuplicate
                              && !leftRecordIdIsNonUniqueJoin
                              && pathsToDifferencesWithinTolerance.Contains((rightRecordId + ":" + xPath)))
                    {
                        // Within tolerance is only checked when no difference was found. Unlike
                        // the lookup above, it needs the exact path, not an ancestor.
                        withinTolerance = true;
                    }
                    // The display header drops the index brackets, while the HeaderItem keeps the
                    // raw path in its other slots so that cells stay tied to the exact node.
                    string formattedXpath = ConvertXPathToPath(xPath);
                    // A side that lacks the path gets an empty string, so a one-sided leaf shows
                    // as blank on the other side.
                    listItem.AddItem(status, specialStatus, new HeaderItem(xPath, xPath, xPath, xPath, formattedXpath, formattedXpath, xPath, xPath, xPath, xPath), leftRecordContainsPath ? leftRecord[xPath] : string.Empty,
                        rightRecordContainsPath ? rightRecord[xPath] : string.Empty, withinTolerance, keyTags, compareTags, showTags, true, leftDataTypes, rightDataTypes, true);
                }
            }

            // Right-only records begin on the last left page, filling whatever space the left
            // records left on it.
            if (pageNumber >= leftPagesCount - 1)
            {
                // Worked example with 100 per page, 3 left pages and 40 records on the last left
                // page. Page 2 takes right-only indices 0 to 59 (end = 0*100 + 100 - 40 = 60).
                // Page 3 takes 60 to 159, and page 4 takes 160 to 259. If the last left page is
                // full, page 2 gets an end of 0 and therefore no right-only rows.
                int rightCurrentRecord = pageNumber == leftPagesCount - 1 ? 0 : ((pageNumber - leftPagesCount) * RECORDS_PER_PAGE + RECORDS_PER_PAGE - leftLastPageNumberOfRecords);
                int rightEndRecord = (pageNumber - leftPagesCount + 1) * RECORDS_PER_PAGE + RECORDS_PER_PAGE - leftLastPageNumberOfRecords;
                // Clamped to the number of filtered right-only records, so the last page can be
                // short.
                rightEndRecord = Math.Min(filteredRightOnlyRecordIDs.Count, rightEndRecord) - 1;
                for (int i = rightCurrentRecord; i <= rightEndRecord; i++)
                {
                    int rightRecordId = filteredRightOnlyRecordIDsList[i];
                    bool rightRecordIdIsDuplicate = rightDuplicateRecordsIDs.Contains(rightRecordId);
                    bool rightRecordIdIsNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordId);
                    // A right-only row has no left number. Its display index is offset by the left
                    // record count, so it follows all left rows: with 500 left records, right
                    // record 0 gets display index 501.
                    var listItem = new ComparisonDialogHelper.ListItem(items, default(int?), rightRecordId + 1, false, true,
                                                                       rightRecordIdIsDuplicate, rightRecordIdIsNonUniqueJoin, false, false, leftJSONParser.RecordCount + rightRecordId + 1);
                    if (!GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet || IsContainsPKColumns == false)
                    {
                        listItem.setLockRecordForEditing(true);
                    }
                    items.Add(listItem);

                    Dictionary<string, string> rightRecord = rightParser.GetParsedRecord(rightRecordId);
                    // Every key of the right record becomes a cell, not just the leaves, because
                    // there is no left record to compare against. The left value is always empty
                    // here.
                    foreach (string xPath in rightRecord.Keys)
                    {
                        string formattedXpath = ConvertXPathToPath(xPath);
                        listItem.AddItem((rightRecordIdIsDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : rightRecordIdIsNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.EXTRA),
                                            (rightRecordIdIsDuplicate || rightRecordIdIsNonUniqueJoin) ? DelimitedComparisonMultiRowDialog.PartSpecialState.NONE : DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE, new HeaderItem(xPath, xPath, xPath, xPath, formattedXpath, formattedXpath, xPath, xPath, xPath, xPath),
                                            string.Empty, rightRecord[xPath], false, keyTags, compareTags, showTags, true, leftDataTypes, rightDataTypes, true);
                    }
                }
            }

            // 1-based running row number for the page. With 100 per page, page 2 starts at 201.
            int current = 1 + RECORDS_PER_PAGE * pageNumber;
            int currentDisplayIndex = 0;


            foreach (ComparisonDialogHelper.ListItem listItem in items)
            {
                // The mismatch profile is applied before the comment links are computed, so the
                // links can see the profile's state.
                listItem.applyMismatchesProfile(comparisonID, this.currentProfile);
                listItem.LinksToComment = UpdateConsolidatedCommentColumn(listItem);
                currentDisplayIndex = current;
                    // A display index that is already mapped keeps its earlier position, so
                    // building the same page again, or all pages, does not overwrite it.
                    if (!mappingOfDisplayIndexes.ContainsKey(listItem.DisplayIndex))
                    {
                        mappingOfDisplayIndexes.Add(listItem.DisplayIndex, currentDisplayIndex);
                    }

                    // commentsMappings is keyed first by the comment-mapping key and then by
                    // display index. The inner dictionary is created when a key is first seen, and
                    // an existing display index entry is left as it is.
                    foreach (var notesIndexItem in listItem.CommentsMapping)
                    {
                        if (commentsMappings.ContainsKey(notesIndexItem.Key))
                        {
                            if (!commentsMappings[notesIndexItem.Key].ContainsKey(listItem.DisplayIndex))
                            {
                                commentsMappings[notesIndexItem.Key].Add(listItem.DisplayIndex, notesIndexItem.Value);
                            }
                        }
                        else
                        {
                            var d = new Dictionary<int, HeaderItem>();
                            d.Add(listItem.DisplayIndex, notesIndexItem.Value);
                            commentsMappings.Add(notesIndexItem.Key, d);
                        }

                    }

                current++;
            }
            return items;

        }

        /// <summary>
        /// Removes index brackets from each path segment. For example, "root/items[2]/name" becomes
        /// "root/items/name". Empty segments are kept, so a leading slash survives.
        /// </summary>
        private string ConvertXPathToPath(string xPath)
        {
            return string.Join("/",
                               xPath.Split('/')
                                    .Select(xPathPart => string.IsNullOrEmpty(xPathPart)
                                                         || !xPathPart.Contains('[')
                                                           ? xPathPart
                                                           : xPathPart.Substring(0, xPathPart.IndexOf('['))));
        }



        private void NextMismatchRowClick(object sender, RoutedEventArgs e)
        {
            // Searches for the next mismatch starting from the selected row.
            ShowMismatchInList(paramsDataGrid.getSelectedIndex(), true);
        }

        /// <summary>
        /// The popup works with 1-based page numbers: it is seeded with curPageNumber + 1, and the
        /// chosen page is converted back with -1. The maximum includes the right-only pages.
        /// </summary>
        private void GoToPage_Click(object sender, RoutedEventArgs e)
        {
            Action<int> open = (int PageNamber) =>
            {
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(PageNamber - 1);
            };
            int maxPages = leftPagesCount + rightPagesCount;
            var page = new GoToPageControl(curPageNumber + 1, maxPages, "PageNumber");
            var popupShowConfiguration = new PopupShowConfig {
                caption = "Go to Page",
                content = page,
                isResizable = false,
                isMovable = false,
                isAlwaysInCenter = true,
                isWithScroller = false,
                initialHeight = 170,
                initialWidth = 320
            };
            // The handler is attached before the popup is shown, so a selection made in the popup
            // reaches open.
            page.PageWasSelected += (s, arg) => { open(arg.ChooseNumber); };
            PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, popupShowConfiguration);
        }

        /// <summary>
        /// Puts the grid columns back into file order. Each tagged column gets the key
        /// OriginalRank*4 plus a slot: 0 for left, 1 for RIGHT or DISPLAY_RIGHT, 2 for DIFF, 3 for
        /// Comment. Rank 5 therefore yields keys 20 to 23. Columns without a HeaderItem tag are not
        /// carried into the rebuilt list.
        /// </summary>
        private void paramsDataGrid_DG_PART_RestoreFileOrder_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            
            var ControlSource = sender as MenuItem;
            if (ControlSource == null)
            {
                return;
            }
            var headerItems = new SortedDictionary<int, DataGridColumn>();
             
            foreach (var col in dc.DataGridMultiRowModel.Columns)
            {

                // skip if header is not HeaderItem type
                var headerItem = col?.GetValue(DataGridHelper.Tag) as HeaderItem;
                if (headerItem == null)
                    continue;

              
                string headerName = col.Header.ToString();
                int index = headerItem.OriginalRank*4;
                headerItems[index + (headerName.StartsWith("Comment") ? 3 : 
                    headerName.StartsWith("DIFF") ? 2 : 
                    headerName.StartsWith("RIGHT")||headerName.StartsWith("DISPLAY_RIGHT") ? 1 :  0)] = col;
                
            }
            // The SortedDictionary values come out in key order, which is what restores the file
            // order.
            dc.DataGridMultiRowModel.Columns = new ObservableCollection<DataGridColumn>(headerItems.Values);
        }

        /// <summary>
        /// Lets the user choose a new number of records per page. The GoToPageControl is seeded
        /// with the current size and a maximum of 0 in "PerPage" mode. A confirmation dialog runs
        /// before the change is applied.
        /// </summary>
        private void DynamicPageSize_Click(object sender, RoutedEventArgs e)
        {
            Action<int> open = (int NumberOfRows) =>
            {
                TaskDialogResult res = TaskDialog.Show(
                    new TaskDialogOptions
                    {
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Confirmation",
                        Content = "Changing a number of records per page can be time consuming.\nDo you want to proceed?",
                        CommonButtons = TaskDialogCommonButtons.YesNo,
                        AllowDialogCancellation = false,
                        MainIcon = VistaTaskDialogIcon.Warning
                    }
                );
                if (res.Result == TaskDialogSimpleResult.Yes)
                {
                    
                    paramsDataGrid.ClearFiltersForCurrentPage(false);
                    // The page size must be changed before CalculateNumberOfPages runs, because
                    // the page counts and BuildItems' slices all depend on it. The view then
                    // restarts at page 0.
                    RECORDS_PER_PAGE = NumberOfRows;
                    CalculateNumberOfPages();
                    BuildViewForPage(0);
                    LabelPerPage.Content = "Per page: " + NumberOfRows;
                }
            };
            var page = new GoToPageControl(RECORDS_PER_PAGE, 0, "PerPage");
            var popupShowConfiguration = new PopupShowConfig
            {
                caption = "Change Number of Records per Page",
                content = page,
                isResizable = false,
                isMovable = false,
                isAlwaysInCenter = true,
                isWithScroller = false,
                initialHeight = 170,
                initialWidth = 320
            };
            page.PageWasSelected += (s, arg) => { open(arg.ChooseNumber); };
            PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, popupShowConfiguration);
        }

        /// <summary>
        /// Syncs the "only with mismatches" checkbox inside the first menu item's template with
        /// onlyWithMismatch. If the menu structure is not as expected, it returns without changing
        /// anything.
        /// </summary>
        private void paramsDataGrid_DG_RootContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var ControlSource = sender as MenuItem;
  
            if (ControlSource == null) return;
            var item2 = ControlSource.Items[0] as MenuItem;
            if (item2 == null) return;

            var onlyMismaches = (item2.Template.FindName("PART_ContainMismatch", item2) as CheckBox);
            if (onlyMismaches == null) return;

            onlyMismaches.IsChecked = this.onlyWithMismatch;
        }

        private void NextPageClick(object sender, RoutedEventArgs e)
        {
            int maxPages = leftPagesCount + rightPagesCount;
            // The last valid index is maxPages - 1. Reaching it shows an information dialog
            // instead of moving.
            if (curPageNumber == maxPages - 1)
            {
                TaskDialog.Show(
                    new TaskDialogOptions
                    {
                        CustomButtons = new[] { "&OK" },
                        Content = "Last page reached",
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "No More Pages",
                        MainIcon = VistaTaskDialogIcon.Information
                    }
                );
            }
            else
            {
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(curPageNumber + 1);
            }
        }

        private void PrevPageClick(object sender, RoutedEventArgs e)
        {
            // Page 0 is the lower bound, and reaching it shows an information dialog.
            if (curPageNumber == 0)
            {
                TaskDialog.Show(
                    new TaskDialogOptions
                    {
                        CustomButtons = new[] { "&OK" },
                        Content = "First page reached",
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "No More Pages",
                        MainIcon = VistaTaskDialogIcon.Information
                    }
                );
            }
            else
            {
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(curPageNumber - 1);
            }
        }

        private void FirstPageClick(object sender, RoutedEventArgs e)
        {
            // No bounds check is needed, because page 0 always exists as a target.
            paramsDataGrid.ClearFiltersForCurrentPage(false);
            BuildViewForPage(0);
        }

        /// <summary>
        /// The hyperlink's Tag text picks the action. "Uncommented" jumps to the first uncommented
        /// cell that is still visible. Any other label becomes an across-all-pages filter on the
        /// Approval Status or Exception Status column.
        /// </summary>
        private void Hyperlink_Click_ApprovalExceptionStatus(object sender, RoutedEventArgs e)
        {
            var ControlSource = sender as Hyperlink;
            if (ControlSource == null)
                return;
            string content = (sender as Hyperlink).Tag.ToString();
            if (content.Contains("Uncommented"))
            {
                int displayIndex = 0;
                // Item3 is the 1-based left record number and Item4 is the 1-based right record
                // number, so each is reduced by 1 before it is looked up in the filtered ID lists.
                Tuple<string, HeaderItem, int?, int?> comment = allComments?.Where(x => string.IsNullOrEmpty(x.Item1) &&
                                                                        (x.Item3.HasValue ? filteredLeftRecordIDsList.Contains(x.Item3.Value - 1)
                                                                                          : filteredRightOnlyRecordIDsList.Contains(x.Item4.Value - 1))).FirstOrDefault();
                if (comment == null)
                {
                    DialogService.ReportWarning("Comment is not visible due to filter settings", "");
                    return;
                }
                else
                {
                    // Rebuilds the display index the same way BuildItems does: a left row uses its
                    // number directly, and a right-only row is offset by the left record count.
                    displayIndex = comment.Item3.HasValue ? comment.Item3.Value //Left-records start from 1, so we don't increment
                                                          : leftJSONParser.RecordCount + comment.Item4.Value;
                }
                // 1-based position in the combined filtered order, with left records first and
                // right-only records after them.
                int orderIndex = comment.Item3.HasValue ? filteredLeftRecordIDsList.IndexOf(comment.Item3.Value - 1) + 1 : filteredLeftRecordIDs.Count
                                                                                          + filteredRightOnlyRecordIDsList.IndexOf(comment.Item4.Value - 1) + 1;
                // Converts the 1-based position to a zero-based page. With 100 per page, position
                // 100 gives page 0, 101 gives page 1 and 250 gives page 2.
                int targetPage = orderIndex / RECORDS_PER_PAGE - ((orderIndex % RECORDS_PER_PAGE) > 0 ? 0 : 1); 
                if (curPageNumber != targetPage)
                {
                    this.BuildViewForPage(targetPage);
                }
                else
                {
                    // On the current page, only the page's own filters are cleared (passing true),
                    // which is enough to make the row visible.
                    paramsDataGrid.ClearFiltersForCurrentPage(true);
                }
                ComparisonDialogHelper.ListItem targetRow = (dc.DataGridMultiRowModel.ListItems.Where(x => x.DisplayIndex == displayIndex)).FirstOrDefault();
                targetRow.InSelect = true;
                // Scrolls to the Comment column of the HeaderItem the comment belongs to, not just
                // to the row.
                paramsDataGrid.parametersDataGrid.ScrollIntoView(targetRow, paramsDataGrid.parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == comment.Item2 && x.Header.ToString().StartsWith("Comment")).First());
                ComparisonResult.IsChecked = true;
  
            }
            else
            {
                // Only the approval labels contain "approved" once lowercased, so "Approved
                // Records" and "Unapproved Records" target Approval Status and the others target
                // Exception Status.
                string column = content.ToLower().Contains("approved") ? "Approval Status" : "Exception Status";
                // Maps the labels to the stored values: entry type names, or Y and N for approval.
                // A label not listed here is used as it is.
                switch (content)
                {
                    case "Resolved": content = MismatchesProfileParser.EntryType.RESOLVED.ToString(); break;
                    case "Ignore": content = MismatchesProfileParser.EntryType.IGNORE.ToString(); break;
                    case "Known Issue": content = MismatchesProfileParser.EntryType.KNOWN_ISSUE.ToString(); break;
                    case "Triage": content = MismatchesProfileParser.EntryType.TRIAGE.ToString(); break;
                    case "Not Reviewed": content = MismatchesProfileParser.EntryType.NOT_REVIEWED.ToString(); break;
                    case "Approved Records": content = "Y"; break;
                    case "Unapproved Records": content = "N"; break;
                }
                paramsDataGrid.PreparationForFiltering(FilterType.AcrossAllPages, column);
                // Existing filters are cleared before the new column filter is registered, so only
                // this column filter and the Status filter below remain.
                ClearFilters();
                paramsDataGrid.ColumnsWithFilters[column] = FilterType.AcrossAllPages;
                ApplyFilterAcrossAllPages(new ColumnFilter(new List<string> { content }, column), false);
                paramsDataGrid.ColumnsWithFilters["Status"] = FilterType.AcrossAllPages;
                // Unlike the default filter, this status list leaves out "Matched within
                // tolerance".
                var valuesToFilter = new HashSet<string> { "Duplicate", "Non-unique join",
                                                            "Left only", "Right only", "Unmatched" };
                ApplyFilterAcrossAllPages(new ColumnFilter(valuesToFilter, "Status"));
                ComparisonResult.IsChecked = true;
            }

        }

        private void BtnRefreshCommentMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Runs only after the user confirms. A failure during the refresh is reported in a
                // dialog instead of being passed up to the event source.
                if (DialogService.YesNoDialogResult("Updating the comments statistics may take some time.\nDo you want to continue?", "Confirmation", VistaTaskDialogIcon.Information))
                    refreshCommentMetrics(false);

            }
            catch (Exception exception)
            {
                DialogService.ReportException("Failed to refresh comment status", exception);
            }
        }
    }
}
