/*
 * Builds and navigates the paged row list of the tag-value comparison grid, where each page is an
 * ObservableCollection of ListItem rows built from a left and a right TagvalueParser. Left-only
 * records come first across pages, then right records; the right records first fill whatever room
 * is left on the last left page. Each page change clears the grid's filters and calls
 * BuildViewForPage, and the page bounds come from RECORDS_PER_PAGE, leftPagesCount,
 * rightPagesCount and leftLastPageNumberOfRecords. While a page is built, the shared maps
 * mappingOfDisplayIndexes and commentsMappings are updated, and ScrollIntoViewWithPagination
 * relies on the 1-based overall positions stored there. The other handlers step to the next or
 * previous mismatch row, reorder the columns, change the page size and open a single-row view.
 */
using SolmeNex.Core;
using static RegressionTool.MismatchesProfileParser;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaskDialogInterop;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;
using Data = RegressionTool.Utils.Data;
using DataType = RegressionTool.Utils.DataType;
using Regex = System.Text.RegularExpressions.Regex;
using RTViewModel = RegressionTool.Components.ViewModel.RTViewModel;


namespace RegressionTool.Components
{
    public partial class TagValueComparisonGridDialog : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// This functions creates observable collection with listItems for specified page
        /// </summary>
        /// <param name="leftParser">It is TagValueParser for left table</param>
        /// <param name="rightParser"> It is TagValueParser for right table</param>
        /// <param name="pageNumber">It is a page which should be shown</param>
        /// <returns></returns>
        private ObservableCollection<ListItem> BuildItems(TagvalueParser leftParser, TagvalueParser rightParser, int pageNumber)
        {
            var result = new ObservableCollection<ListItem>();


            // The left-only slice for this page spans indexes RECORDS_PER_PAGE * pageNumber
            // through the end of that page, capped by the number of left-only records; on later
            // pages the start passes the cap and the loop does not run.
            var i = RECORDS_PER_PAGE * pageNumber;
            // For example, with 100 per page and 250 left-only records, page 2 covers indexes 200
            // to min(250, 300) - 1 = 249, and page 3 starts at 300 > 249, so it adds no left rows.
            var maximumI = Math.Min(filteredLeftOnlyRecordIDs.Count, RECORDS_PER_PAGE * (pageNumber + 1)) - 1;
            #region LeftPart
            for (; i <= maximumI; i++)
            {
                var actualLeftRecordID = filteredLeftOnlyRecordIDsList[i];
                var isDuplicateRow = leftDuplicateRecordsIDs.Contains(actualLeftRecordID);
                var hasdNonUniqueJoins = leftNonUniqueJoins.Contains(actualLeftRecordID);
                // missingMismatches is keyed by the record ID as a string, so the ID is
                // concatenated onto an empty string before the lookup.
                var hasMissesInRow = missingMismatches.ContainsKey("" + actualLeftRecordID);

                // Record IDs are 0-based, so the displayed left number is ID + 1; left-only rows
                // have no right number.
                var listItem = new ListItem(result, leftNumber: actualLeftRecordID + 1, rightNumber: null, true, false,
                                            isDuplicate: isDuplicateRow, isNonUniqueJoin: hasdNonUniqueJoins,
                                                                                       isUnmatched: false, isMatchedWithinTolerance: false, actualLeftRecordID + 1);
                bool f1 = GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet;
                bool? f2 = IsContainsPKColumns;
                
                // The row is locked when live worksheets are unsupported, or when
                // IsContainsPKColumns is explicitly false; a null or true value leaves it
                // editable.
                if (!f1 || ((f2.HasValue && f2.GetValueOrDefault()) ? false : f2.HasValue))
                {
                    listItem.setLockRecordForEditing(true, "");
                }
                result.Add(listItem);
                var leftRated = leftParser.GetRecord(actualLeftRecordID);
                foreach (var leftKey in leftRated.Keys)
                {
                    var item = new HeaderItem(leftKey, GetMappedElement(leftKey, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder);
                    // The cell state is chosen by priority: recorded misses give MISSING with a
                    // DIFFERENCE mark, then duplicate, then non-unique join, and otherwise plain
                    // MISSING.
                    listItem.AddItem(state: hasMissesInRow ? PartState.MISSING : isDuplicateRow ? PartState.DUPLICATE : hasdNonUniqueJoins ? PartState.NON_UNIQUE_JOIN : PartState.MISSING,
                                     specialState: hasMissesInRow ? PartSpecialState.DIFFERENCE : PartSpecialState.NONE, item, leftRated[leftKey], "", isMatchedWithinTolerance: false,
                                     keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);
                }
            }


            #endregion

            #region RightPart
            // Right records start on the last left page, which they share with the remaining
            // left-only rows, and continue on every page after it.
            if (pageNumber >= leftPagesCount - 1)
            {
                // With 100 per page, leftPagesCount 3 and leftLastPageNumberOfRecords 50, page 2
                // takes right indexes 0 to 49 and page 3 starts at (3 - 3) * 100 + 100 - 50 = 50.
                var pageRightIndex = pageNumber == leftPagesCount - 1 ? 0 : (pageNumber - leftPagesCount) * RECORDS_PER_PAGE + RECORDS_PER_PAGE - leftLastPageNumberOfRecords;
                i = pageRightIndex;

                var maximumRightI = (pageNumber - leftPagesCount + 1) * RECORDS_PER_PAGE + RECORDS_PER_PAGE - leftLastPageNumberOfRecords;
                // Continuing that example, page 3 ends at min(count, 1 * 100 + 100 - 50) - 1 =
                // 149, so it shows right indexes 50 to 149 and fills a full page.
                maximumRightI = Math.Min(filteredRightRecordIDs.Count, maximumRightI) - 1;

                for (; i <= maximumRightI; i++)
                {
                    var actualRightRecordID = filteredRightRecordIDsList[i];
                    var isDuplicatedRow = rightDuplicateRecordsIDs.Contains(actualRightRecordID);
                    var isNonUnique = rightNonUniqueJoins.Contains(actualRightRecordID);
                    // A key that is just the record ID marks a difference for the whole row;
                    // per-cell differences use "ID:header" keys, checked further down.
                    var hasDifference = diffsByPath.ContainsKey("" + actualRightRecordID);
                    // When calculateStatusInOldWay is set, the unmatched and within-tolerance row
                    // flags are never set.
                    var isUnmatched = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(actualRightRecordID);
                    var isMatchedWithinTolerance = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(actualRightRecordID);
                    int? leftLineNumber = null;

                    // A left partner is looked up only for rows without a whole-row difference;
                    // the stored mapping is 0-based, so 1 is added for display.
                    if (!hasDifference && lineMappingPresents && lineMappings.ContainsKey(actualRightRecordID))
                    {
                        leftLineNumber = lineMappings[actualRightRecordID] + 1;
                        
                    }

                    // The last argument is the 1-based left line number when there is one,
                    // otherwise the left record count plus the 1-based right number, so unpaired
                    // right rows get values above every left line number.
                    var listItem = new ListItem(result, leftNumber: leftLineNumber, rightNumber: actualRightRecordID + 1, !hasDifference, true,
                                                isDuplicate: isDuplicatedRow, isNonUniqueJoin: isNonUnique, isUnmatched: isUnmatched, isMatchedWithinTolerance: isMatchedWithinTolerance,
                                                leftLineNumber.HasValue ? leftLineNumber.Value : leftParser.RecordCount + actualRightRecordID + 1);

                    bool f1 = GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet;
                    bool? f2 = IsContainsPKColumns;

                    // Same lock rule as for left-only rows.
                    if (!f1 || ((f2.HasValue && f2.GetValueOrDefault()) ? false : f2.HasValue))
                    {
                        listItem.setLockRecordForEditing(true, "");
                    }

                    result.Add(listItem);

                    // leftLineNumber is 1-based, so 1 is subtracted to fetch the left record;
                    // leftRated stays null for right rows with no left partner.
                    var leftRated = leftLineNumber.HasValue ? leftParser.GetRecord(leftLineNumber.Value - 1) : null;
                    var rightRated = rightParser.GetRecord(actualRightRecordID);

                    foreach (var rightKey in rightRated.Keys)
                    {
                        // With mappings, the left header is the mapped name, or the same name when
                        // the left side has that element and does not map it elsewhere, or null;
                        // without mappings both sides use the right key.
                        var item = new HeaderItem(isMappingPresents
                            ? rightToLeftMappings.ContainsKey(rightKey) ? rightToLeftMappings[rightKey]
                                : leftDataTypes.ContainsKey(rightKey) && !leftToRightMappings.ContainsKey(rightKey) ? rightKey
                                    : null
                            : rightKey, rightKey,
                            leftElementsOrder, rightElementsOrder);
                        // Duplicate and non-unique-join rows show only right values, and this
                        // check comes before any difference handling.
                        if (isDuplicatedRow || isNonUnique)
                        {
                            listItem.AddItem(state: isDuplicatedRow ? PartState.DUPLICATE : PartState.NON_UNIQUE_JOIN, specialState: PartSpecialState.NONE, item,
                                             originalValue: "", rightRated[item.RightHeader], isMatchedWithinTolerance: false,
                                             keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);
                        }
                        else if (hasDifference)
                        {
                            // A whole-row difference shows every right field as EXTRA with an
                            // empty left value.
                            listItem.AddItem(PartState.EXTRA, PartSpecialState.DIFFERENCE, item, "",
                                             rightRated[item.RightHeader], isMatchedWithinTolerance: false,
                                             keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);
                        }
                        else if (diffsByPath.ContainsKey(actualRightRecordID + ":" + item.RightHeader))
                        {

                            var isPresent = PartState.REGULAR;
                            var specialState = PartSpecialState.NONE;
                            // Per-cell differences are keyed as "recordID:rightHeader", e.g.
                            // "7:Price" for right record 7.
                            var diff = diffsByPath[actualRightRecordID + ":" + item.RightHeader];
                            string leftValue = "";

                            // An EXTRA difference has no left value to show; any other type is
                            // shown as DIFFERENCE with the left value when the left record and
                            // header exist.
                            switch (diff.differenceType)
                            {
                                case Utils.DifferenceType.EXTRA:
                                    isPresent = PartState.EXTRA;
                                    break;
                                default:
                                    isPresent = PartState.DIFFERENCE;
                                    leftValue = leftRated != null && item.LeftHeader != null ? leftRated[item.LeftHeader] : "";
                                    break;
                            }

                            // The classification decides the cell mark: known issue as ERROR,
                            // IGNORE and TRIAGE as themselves, and any other value as DIFFERENCE.
                            switch (diff.classificationType)
                            {
                                case Utils.ClassificationType.KNOWN_ISSUE:
                                    specialState = PartSpecialState.ERROR;
                                    break;
                                case Utils.ClassificationType.IGNORE:
                                    specialState = PartSpecialState.IGNORE;
                                    break;
                                case Utils.ClassificationType.TRIAGE:
                                    specialState = PartSpecialState.TRIAGE;
                                    break;
                                default:
                                    specialState = PartSpecialState.DIFFERENCE;
                                    break;
                            }

                            listItem.AddItem(state: isPresent, specialState: specialState, item, leftValue,
                                                      rightRated[item.RightHeader], isMatchedWithinTolerance: false,
                                                      keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);

                            continue;
                        }
                        else
                        {
                            // The row-level flag has already been passed to the ListItem, so
                            // reassigning it here only affects the cells added from now on; values
                            // missing on either side are shown as empty strings.
                            isMatchedWithinTolerance = pathsToDifferencesWithinTolerance.Contains(actualRightRecordID + ":" + item.RightHeader);
                            listItem.AddItem(PartState.REGULAR, PartSpecialState.NONE, item,
                                                          leftRated != null && item.LeftHeader != null && leftRated.ContainsKey(item.LeftHeader) ? leftRated[item.LeftHeader] : "",
                                                          rightRated != null && item.RightHeader != null && rightRated.ContainsKey(item.RightHeader) ? rightRated[item.RightHeader] : "",
                                                          isMatchedWithinTolerance,
                                                          keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);
                        }
                    }

                    // Fields the right record lacks but the left has are stored per row and added
                    // as MISSING cells with an empty right value.
                    if (missesByRow.ContainsKey(actualRightRecordID))
                    {
                        foreach (var differenceDescriptionWithPath in missesByRow[actualRightRecordID])
                        {
                            var path = differenceDescriptionWithPath.Key;
                            var item = new HeaderItem(path, GetMappedElement(path, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder);
                            var diff = differenceDescriptionWithPath.Value;
                            // Without a left partner the left value is shown as an empty string.
                            var leftValue = leftRated != null ? leftRated[path] : "";

                            var isPresent = PartState.MISSING;
                            var specialState = PartSpecialState.NONE;

                            switch (diff.classificationType)
                            {
                                case Utils.ClassificationType.KNOWN_ISSUE:
                                    specialState = PartSpecialState.ERROR;
                                    break;
                                case Utils.ClassificationType.IGNORE:
                                    specialState = PartSpecialState.IGNORE;
                                    break;
                                case Utils.ClassificationType.TRIAGE:
                                    specialState = PartSpecialState.TRIAGE;
                                    break;
                                default:
                                    specialState = PartSpecialState.DIFFERENCE;
                                    break;
                            }

                            listItem.AddItem(state: isPresent, specialState: specialState, item, leftValue,
                                                      "", isMatchedWithinTolerance: false,
                                                      keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);

                        }
                    }

                    // Left fields that no right key or recorded miss has already covered are added
                    // as regular cells, so the paired row also shows fields present only on the
                    // left.
                    if (leftRated != null)
                    {
                        foreach (var key in leftRated.Keys)
                        {
                            var item = new HeaderItem(key, GetMappedElement(key, leftToRightMappings, rightMappedElements), leftElementsOrder, rightElementsOrder);
                            // Items is keyed by HeaderItem, so a field already added from the
                            // right side is not added again.
                            if (!listItem.Items.ContainsKey(item))
                            {
                                listItem.AddItem(state: PartState.REGULAR, specialState: PartSpecialState.NONE, item, leftRated[key],
                                                             rightRated != null && item.RightHeader != null && rightRated.ContainsKey(item.RightHeader) ? rightRated[item.RightHeader] : "",
                                                             isMatchedWithinTolerance: false,
                                                             keyTags, compareTags, showTags, isCompareAndShowPresent, leftDataTypes, rightDataTypes, addLeftAndRightOnlyMismatchesToShowAndCompare: false);
                            }
                        }
                    }
                }
            }


            #endregion

            int curRecordIndex = 1;
            // Overall positions are 1-based across pages: start is the number of rows on all
            // earlier pages.
            int start = RECORDS_PER_PAGE * (pageNumber);
            var ss = 0;
            foreach (var item1 in result)
            {
                item1.applyMismatchesProfile(comparisonID, currentProfile);
                item1.LinksToComment = DelimitedComparisonMultiRowDialog.UpdateConsolidatedCommentColumn(item1);
                ss = start + curRecordIndex;
                // For example, with 100 per page, the third row of page 2 is mapped to 200 + 3 =
                // 203; ScrollIntoViewWithPagination reverses this.
                mappingOfDisplayIndexes[item1.DisplayIndex] = ss;
                foreach (var each in item1.CommentsMapping)
                {
                    // commentsMappings groups rows by comment key; for each key, the first
                    // HeaderItem recorded for a display index is kept and later ones are skipped.
                    if (commentsMappings.ContainsKey(each.Key))
                    {
                        if (!commentsMappings[each.Key].ContainsKey(item1.DisplayIndex))
                        {
                            commentsMappings[each.Key].Add(item1.DisplayIndex, each.Value);
                        }
                    }
                    else
                    {
                        var commentMapping = new Dictionary<int, HeaderItem>();
                        commentMapping.Add(item1.DisplayIndex, each.Value);
                        commentsMappings.Add(each.Key, commentMapping);
                    }
                }

                curRecordIndex++;
            }
            return result;
        }

        /// <summary>
        /// Whenever user clicks on the next button , NextPageClick() function make us to schedules asynchronous opertaion user can work and it makes our UI responsive.
        /// </summary>
        private void NextPageClick(object sender, RoutedEventArgs e)
        {
            // Pages are numbered from 0 and the total counts left and right pages together.
            int pagesCount = leftPagesCount + rightPagesCount;
            if (curPageNumber == pagesCount - 1)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "Last page reached",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Pages",
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
            else
            {
                // Filters are cleared before the new page is built so they are not carried over to
                // rows of another page.
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(curPageNumber + 1);
            }
        }

        private void PrevPageClick(object sender, RoutedEventArgs e)
        {
            // Page 0 is the first page, so going back from it only shows a notice.
            if (curPageNumber == 0)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "First page reached",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Pages",
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
            else
            {
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(curPageNumber - 1);
            }
        }

        private void FirstPageClick(object sender, RoutedEventArgs e)
        {
            // Jumping to the first page needs no bounds check.
            paramsDataGrid.ClearFiltersForCurrentPage(false);
            BuildViewForPage(0);
        }

        private void LastPageClick(object sender, RoutedEventArgs e)
        {
            paramsDataGrid.ClearFiltersForCurrentPage(false);
            // The last page index is the combined page count minus one.
            var pagesCount = leftPagesCount + rightPagesCount;
            BuildViewForPage(pagesCount - 1);
        }

        private void GoToPage_Click(object sender, RoutedEventArgs e)
        {
            int pagesCount = leftPagesCount + rightPagesCount;
            // The control works with 1-based page numbers, so the current 0-based page is shown
            // plus one.
            GoToPageControl myControl = new GoToPageControl(curPageNumber + 1, pagesCount, "PageNumber");

            var popupShowConfig = new PopupShowConfig()
            {
                caption = "Go to Page",
                content = myControl,
                isResizable = false,
                isMovable = false,
                isAlwaysInCenter = true,
                isWithScroller = false,
                initialHeight = 170,
                initialWidth = 320,
            };

            // The handler is attached before the popup opens, and it converts the chosen 1-based
            // page back to a 0-based index.
            myControl.PageWasSelected += (object s, GoToPageControl.RoutedEventArgsForSelPage arg) =>
            {
                paramsDataGrid.ClearFiltersForCurrentPage(false);
                BuildViewForPage(arg.ChooseNumber - 1);
            };
            PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, popupShowConfig);
        }

        private void paramsDataGrid_DG_OnCheckInAllCheckedOutRecords()
        {
            CheckInRecords(checkInInBackground: true);
        }

        private void paramsDataGrid_DG_PART_RestoreFileOrder_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only menu items are handled; the item's header text decides which order is used.
            if (!(sender is MenuItem item)) return;

            var isFileOrder = item.Header.ToString().Contains("File Order"); // order by the original header order in the file
            SortedDictionary<int, DataGridColumn> sorted = new SortedDictionary<int, DataGridColumn>();
            foreach (DataGridColumn column in dc.DataGridMultiRowModel.Columns)
            {
                // Columns without a HeaderItem tag are skipped, so they are not part of the
                // rebuilt column collection.
                if (!(column?.GetValue(DataGridHelper.Tag) is HeaderItem header)) continue;

                var name = column.Header.ToString();
                // Each header rank owns four slots, keeping a header's columns together in the
                // order left or other, right, diff, comment; rank 5 gives keys 20, 21, 22 and 23.
                var c = (isFileOrder ? header.OriginalRank : header.OrderedRank) * 4;
                sorted[
                    c +
                        (name.StartsWith("Comment") ? 3 :
                         name.StartsWith("DIFF") ? 2 :
                         name.StartsWith("RIGHT") || name.StartsWith("DISPLAY_RIGHT") ? 1 : 0)
                ] = column;
            }

            // The sorted values replace the whole column collection, and a column whose key
            // repeats an earlier one replaces it in the sorted map.
            dc.DataGridMultiRowModel.Columns = new ObservableCollection<DataGridColumn>(sorted.Values);
        }

        private void DynamicPageSize_Click(object sender, RoutedEventArgs e)
        {
            // The control is reused in per-page mode, starting from the current page size.
            GoToPageControl myControl = new GoToPageControl(RECORDS_PER_PAGE, 0, "PerPage");

            var popupShowConfig = new PopupShowConfig()
            {
                caption = "Change Number of Records per Page",
                content = myControl,
                isResizable = false,
                isMovable = false,
                isAlwaysInCenter = true,
                isWithScroller = false,
                initialHeight = 170,
                initialWidth = 320,
            };

            myControl.PageWasSelected += (object s, GoToPageControl.RoutedEventArgsForSelPage arg) =>
            {
                // The new size takes effect only after the user confirms with Yes.
                TaskDialogResult dialogResult = TaskDialog.Show(new TaskDialogOptions
                {
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Confirmation",
                    Content = "Changing a number of records per page can be time consuming.\nDo you want to proceed?",
                    CommonButtons = TaskDialogCommonButtons.YesNo,
                    AllowDialogCancellation = false,
                    MainIcon = VistaTaskDialogIcon.Warning,
                });


                if (dialogResult.Result == TaskDialogSimpleResult.Yes)
                {
                    paramsDataGrid.ClearFiltersForCurrentPage(false);
                    // The new size is stored before CalculateNumberOfPages runs and before page 0
                    // is built, so both see the new value.
                    RECORDS_PER_PAGE = arg.ChooseNumber;
                    CalculateNumberOfPages();
                    BuildViewForPage(0);
                    LabelPerPage.Content = $"Per page: {arg.ChooseNumber}";
                }
            };

            PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, popupShowConfig);
        }

        private void NextMismatchRowClick(object sender, RoutedEventArgs e)
        {
            ShowMismatchInList(paramsDataGrid.getSelectedIndex(), isForwardDirection: true);
        }

        private void PrevMismatchRowClick(object sender, RoutedEventArgs e)
        {
            ShowMismatchInList(paramsDataGrid.getSelectedIndex(), isForwardDirection: false);
        }

        /// <summary>
        /// Finds the next or previous visible row whose sort status is neither "Matched" nor
        /// "Matched within tolerance", then selects all its cells and scrolls to it.
        /// </summary>
        private void ShowMismatchInList(int currentDisplayIndex, bool isForwardDirection)
        {
            var items = paramsDataGrid.parametersDataGrid.Items;
            int step = isForwardDirection ? 1 : -1;
            var count = items.Count;

            int startConsiderationIndex = 1;

            // With no selection, the start is set just outside the list, so a forward search
            // begins at row 0 and a backward one at the last row.
            if (currentDisplayIndex == -1)
            {
                startConsiderationIndex = isForwardDirection ? -1 : count;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    // The selected index is compared with DisplayIndex minus one; if no row
                    // matches, the start stays at 1.
                    if ((items[i] as ListItem).DisplayIndex == currentDisplayIndex + 1)
                    {
                        startConsiderationIndex = i;
                        break;
                    }
                }
            }

            var isFound = false;

            // The loop begins one step past the start, so the current row itself is never picked.
            for (int i = startConsiderationIndex + step; isForwardDirection ? i < count : i >= 0; i = i + step)
            {
                var item = items[i] as ListItem;
                if (item.SortParam != "Matched" &&
                    item.SortParam != "Matched within tolerance" &&
                    item.RecordVisibility == Visibility.Visible)
                {
                    // All cells of the found row are selected, which highlights the whole row.
                    paramsDataGrid.parametersDataGrid.SelectedCells.Clear();
                    foreach (var cl in paramsDataGrid.parametersDataGrid.Columns)
                    {
                        paramsDataGrid.parametersDataGrid.SelectedCells.Add(new DataGridCellInfo(items[i], cl));
                    }

                    paramsDataGrid.parametersDataGrid.ScrollIntoView(items[i]);
                    isFound = true;
                    break;
                }
            }

            // When the search reaches the end of the list in its direction, a notice is shown
            // instead.
            if (!isFound)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = isForwardDirection ? "End of the list is reached" : "Start of the list is reached",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Mismatches Found",
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroller = sender as ScrollViewer;
            // Scrolls by the raw wheel delta: a delta of 120 moves the view 120 units up, and a
            // negative delta moves it down.
            scroller.ScrollToVerticalOffset(scroller.VerticalOffset - e.Delta);
            // Marking the event handled stops the wheel event from also reaching the controls
            // inside the scroller.
            e.Handled = true;
        }

        /// <summary>
        /// Scrolls to a row given its 1-based overall position from mappingOfDisplayIndexes and to
        /// the last column tagged with the given header.
        /// </summary>
        private void ScrollIntoViewWithPagination(int numberOfPage, int displayIndexOfRow, HeaderItem headerItem)
        {
            // The page is rebuilt only to find the row's display index, and rebuilding also
            // re-applies the profile and updates the shared mappings.
            var items = BuildItems(leftParser, rightParser, numberOfPage);
            var start = RECORDS_PER_PAGE * (numberOfPage);
            // The overall position is turned back into a page index: position 203 on page 2 with
            // 100 per page gives 203 - 200 - 1 = 2.
            var item = items[displayIndexOfRow - start - 1];
            var row = dc.DataGridMultiRowModel.ListItems.Where(x => x.DisplayIndex == item.DisplayIndex).FirstOrDefault();
            // The row shown in the grid is found by its display index, since the rebuilt items are
            // separate objects from the ones in the grid.
            paramsDataGrid.parametersDataGrid.ScrollIntoView(row, paramsDataGrid.parametersDataGrid.Columns.Where(x => (x.GetValue(DataGridHelper.Tag) as HeaderItem) == headerItem).Last());
        }


        /// <summary>
        /// PagedGrid decides which clicked row to open and calls OpenSinglRow for it.
        /// </summary>
        private void OpenSingleRowView(object sender, MouseButtonEventArgs e) => PagedGrid.OpenSingleRowView(sender, e, paramsDataGrid, OpenSinglRow);

        /// <summary>
        /// The comparison ID, the current profile and the apply, comment and check-out callbacks
        /// are passed on so that the single-row view can act on this dialog.
        /// </summary>
        private void OpenSinglRow(ListItem clickedItem) => PagedGrid.OpenSingleRow(clickedItem, comparisonID, paramsDataGrid, currentProfile, onApplyClicked, updateCommentStatus, checkOutRecord);

        /// <summary>
        /// Closing is handled entirely by PagedGrid.
        /// </summary>
        public void OnCloseWindow(object target, ExecutedRoutedEventArgs e) => PagedGrid.CloseSingleRow(target, e);
    }
}
