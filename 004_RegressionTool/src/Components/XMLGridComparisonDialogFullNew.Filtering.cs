/*
 * Gathers the mismatch comments and the approval and exception statuses of a left/right record
 * comparison, and filters the compared records across all pages of a paged grid.
 * GetAllCommentValues walks each mismatched left record and each right-only record, reads
 * primary-key and comment fields from the two paged readers, and looks stored comments up through
 * GetComment. It then lets the comments held in the grid take the place of the collected ones.
 * Filtering works on shared state: the sorted sets filteredLeftRecordIDs and
 * filteredRightOnlyRecordIDs and their list copies, which ResetFilteredRecords fills and
 * NewApplyFilter replaces. After each change to these sets the code calls CalculateNumberOfPages
 * before BuildViewForPage.
 */
using static RegressionTool.CommentsLibrary;
using static RegressionTool.Utils;
using RegressionTool.Components.ComparisonDialogs;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using static RegressionTool.MismatchesProfileParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;
using System.Windows.Input;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for XMLGridComparisonDialogFullNew.xaml
    /// </summary>
    public partial class XMLGridComparisonDialogFullNew : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Returns one tuple per comment: the comment text, its column header, the 1-based left
        /// record number (null for right-only records) and the 1-based right record number (null
        /// for left-only records). The out dictionaries are keyed by a display index: left record N
        /// maps to N+1, and the right-only record at position P maps to the left record count + P +
        /// 1. For example, with 10 left records, right-only position 3 gets key 14.
        /// </summary>
        private List<Tuple<string, HeaderItem, int?, int?>> GetAllCommentValues(out Dictionary<int, string> approvalStatusValues, out Dictionary<int, string> exceptionStatusValues)
        {
            var headersList = getPKHeadersList();
            // Reused for every record and cleared at the start of each one. Add would throw if
            // headersList held the same header twice.
            SortedDictionary<HeaderItem, string> pkValuesDictionary = new SortedDictionary<HeaderItem, string>();

            List<Tuple<string, HeaderItem, int?, int?>> commentMessages = new List<Tuple<string, HeaderItem, int?, int?>>();

            approvalStatusValues = new Dictionary<int, string>();
            exceptionStatusValues = new Dictionary<int, string>();

            string commentMessage = string.Empty;
            string rightPKValue = string.Empty;
            string left_comment = string.Empty;
            string right_comment = string.Empty;
            string approvalStatusValue = string.Empty;
            string exceptionStatusValue = string.Empty;


            // Left records with mismatches

            for (int leftRecordID = 0, rec_count = leftPagedXMLReader.RecordCount; leftRecordID < rec_count; leftRecordID++)
            {
                // A record is handled only if it is unmatched, left-only, a left duplicate, part
                // of a non-unique join, or matched within tolerance. This is the same test
                // ResetFilteredRecords applies under startWithMismatchesOnly.
                if (!(unmatchedRecordsIDs.Contains(leftRecordID) || leftOnlyRecordIDs.Contains(leftRecordID) || leftDuplicateRecordsIDs.Contains(leftRecordID) || leftNonUniqueJoins.Contains(leftRecordID)) && !matchedWithinToleranceRecordsIDs.Contains(leftRecordID))
                {
                    continue;
                }

                int recordNumber = leftRecordID;

                var isDuplicateLeft = leftDuplicateRecordsIDs.Contains(recordNumber);
                var isNonUniqueJoin = leftNonUniqueJoins.Contains(recordNumber);
                var isLeftOnly = leftOnlyRecordIDs.Contains(recordNumber);
                var leftDict = leftPagedXMLReader.GetParsedRecord(recordNumber);
                // Left-only records have no partner, so -1 marks the absent right side and an
                // empty dictionary is used so that right-side lookups find nothing.
                var rightRecordPosition = !isLeftOnly ? leftToRightRecordsMapping[recordNumber] : -1;
                var rightDict = rightRecordPosition != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordPosition) : new Dictionary<string, string>();


                pkValuesDictionary.Clear();

                foreach (var header in headersList)
                {
                    // A key value from the left record wins. The right record is read only for
                    // headers with no left physical column, and a missing field is stored as an
                    // empty string.
                    rightPKValue = String.Empty;
                    
                    if (!string.IsNullOrEmpty(header.LeftPhysicalHeader))
                    {
                         leftDict.TryGetValue(header.LeftPhysicalHeader, out rightPKValue);
                    }
                    else if (!string.IsNullOrEmpty(header.RightPhysicalHeader))
                    {
                        if (rightRecordPosition != -1)
                        {
                            rightDict.TryGetValue(header.RightPhysicalHeader, out rightPKValue);
                        }
                       
                    }

                    pkValuesDictionary.Add(header, rightPKValue ?? string.Empty);
                }

                // Sets the row-level state by precedence: a duplicate outranks a non-unique join,
                // which outranks left-only. Any other record starts as REGULAR and may be refined
                // per column below.
                DelimitedComparisonMultiRowDialog.PartState mismatchType = isDuplicateLeft ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : isLeftOnly ? DelimitedComparisonMultiRowDialog.PartState.MISSING : DelimitedComparisonMultiRowDialog.PartState.REGULAR;
                foreach (var column in this.paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    // Grid columns belong to the UI thread, so the tag and header are read through
                    // the dispatcher. Only columns whose header text starts with "Comment" and
                    // whose tag is a HeaderItem are used.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    });
                    if (headerItem == null || !isCommentColumn)
                    {
                        continue;
                    }

                    // Reset for each column so that, when a lookup is skipped for an empty
                    // physical header, no value from a previous column or record carries over.
                    left_comment = null;
                    right_comment = null;

                    if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                    {
                         leftDict.TryGetValue(headerItem.LeftPhysicalHeader, out left_comment);
                    }

                    if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                    {
                        if (rightRecordPosition != -1)
                        {
                            rightDict.TryGetValue(headerItem.RightPhysicalHeader, out right_comment);
                        }
                       
                    }

                    // Whole-row mismatches get exactly one entry, taken from the first comment
                    // column, and the loop stops there. The stored-comment lookup is skipped when
                    // neither side has a value for the column.
                    if (isDuplicateLeft || isNonUniqueJoin || isLeftOnly)
                    {
                        commentMessage = left_comment == null && right_comment == null ? string.Empty : GetComment(pkValuesDictionary, mismatchType, headerItem, left_comment, right_comment);
                        commentMessages.Add(new Tuple<string, HeaderItem, int?, int?>(commentMessage, headerItem, recordNumber + 1, isLeftOnly ? (int?)null : rightRecordPosition + 1));
                        break;
                    }

                    // True whenever the right record has this column. In that case diffsByPath is
                    // searched with the right header's path; otherwise missingMismatches is
                    // searched with the left header's path.
                    bool isOnlyInRight = headerItem.RightPhysicalHeader != null && rightDict.ContainsKey(headerItem.RightPhysicalHeader);
                    DifferenceDescription description = null;
                    string complexName = isOnlyInRight ? headerItem.RightHeader : headerItem.LeftHeader;

                    if (!isLeftOnly && !isDuplicateLeft && !isNonUniqueJoin)
                    {
                        // Tries the longest path prefix first, so the most specific recorded
                        // difference wins. For example, "a/b/c" tries "a/b/c", then "a/b", then
                        // "a". Keys join the right record position and the path, as in "5:a/b".
                        var splitted = complexName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = splitted.Length; i > 0; i--)
                        {
                            string complexName_ = string.Join("/", splitted, 0, i);
                            if (isOnlyInRight && diffsByPath.TryGetValue(rightRecordPosition + ":" + complexName_, out description) || (!isOnlyInRight && missingMismatches.TryGetValue(rightRecordPosition + ":" + complexName_, out description)))
                            {
                                break;
                            }
                        }
                    }

                    // Columns with no recorded difference produce no entry. DIFF maps to
                    // DIFFERENCE, EXTRA maps to EXTRA, and any other type maps to MISSING.
                    if (description != null)
                    {
                        switch (description.differenceType)
                        {
                            case DifferenceType.EXTRA:
                                mismatchType = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
                                break;
                            case DifferenceType.DIFF:
                                mismatchType = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
                                break;
                            default:
                                mismatchType = DelimitedComparisonMultiRowDialog.PartState.MISSING;
                                break;
                        }

                        commentMessage = left_comment == null && right_comment == null ? string.Empty : GetComment(pkValuesDictionary, mismatchType, headerItem, left_comment, right_comment);
                        commentMessages.Add(new Tuple<string, HeaderItem, int?, int?>(commentMessage, headerItem, recordNumber + 1, isLeftOnly ? (int?)null : rightRecordPosition + 1));
                    }
                }

                // A status entry is written for duplicates, non-unique joins and left-only
                // records. Unmatched records also get one unless calculateStatusInOldWay is set.
                // Records matched within tolerance that are not also unmatched get none.
                var compareMatch = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(recordNumber) : false;
                var presentsInLeft = true;
                var presentsInRight = !isLeftOnly;
                if ((isDuplicateLeft || isNonUniqueJoin) || (presentsInLeft && !presentsInRight) || (!presentsInLeft && presentsInRight) || compareMatch)
                {
                    approvalStatusValue = GetApprovalStatus(pkValuesDictionary);
                    approvalStatusValues.Add(recordNumber + 1, approvalStatusValue);

                    exceptionStatusValue = GetExceptionStatus(pkValuesDictionary);
                    exceptionStatusValues.Add(recordNumber + 1, exceptionStatusValue);
                }
            }

            //Right only records

            foreach (var rightRecordPosition in rightOnlyRecordIDs)
            {
                // Right-only records have no left side, so key values and comments are read from
                // the right record alone. The state is DUPLICATE, NON_UNIQUE_JOIN, or otherwise
                // EXTRA.
                var rightRecordNumber = rightRecordPosition;
                var rightDict = rightPagedXMLReader.GetParsedRecord(rightRecordNumber);
                var isDuplicateRight = rightDuplicateRecordsIDs.Contains(rightRecordNumber);
                var isNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordNumber);
                var mismatchType = isDuplicateRight ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.EXTRA;

                if (mismatchType == DelimitedComparisonMultiRowDialog.PartState.REGULAR)
                {
                    continue;
                }

                pkValuesDictionary.Clear();

                foreach (var header in headersList)
                {
                    rightPKValue = String.Empty;

                    if (!string.IsNullOrEmpty(header.RightPhysicalHeader))
                    {
                        if (rightRecordNumber != -1)
                        {
                            rightDict.TryGetValue(header.RightPhysicalHeader, out rightPKValue);
                        }

                    }

                    pkValuesDictionary.Add(header, rightPKValue ?? string.Empty);
                }

                // Reset once per record, before the column loop. These records have no left side,
                // so left_comment stays null.
                left_comment = right_comment = null;

                // As in the left loop, only the first comment column with a HeaderItem tag is
                // used. This gives one entry per right-only record, with a null left number.
                foreach (var column in this.paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    });
                    if (headerItem == null || !isCommentColumn)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                    {
                        rightDict.TryGetValue(headerItem.RightPhysicalHeader, out right_comment);
                    }

                    // When the right record lacks the column, or the column has no right physical
                    // header, right_comment stays null and the comment is empty.
                    commentMessage = right_comment == null ? string.Empty : GetComment(pkValuesDictionary, mismatchType, headerItem, left_comment, right_comment);
                    commentMessages.Add(new Tuple<string, HeaderItem, int?, int?>(commentMessage, headerItem, null, rightRecordNumber + 1));
                    break;
                }

                var compareMatch = false;
                var presentsInLeft = false;
                var presentsInRight = true;
                // Here presentsInLeft is false and presentsInRight is true, so every right-only
                // record gets an approval and an exception status, keyed after all left records.
                if ((isDuplicateRight || isNonUniqueJoin) || (presentsInLeft && !presentsInRight) || (!presentsInLeft && presentsInRight) || compareMatch)
                {
                    approvalStatusValue = GetApprovalStatus(pkValuesDictionary);
                    approvalStatusValues.Add(leftPagedXMLReader.RecordCount + rightRecordPosition + 1, approvalStatusValue);

                    exceptionStatusValue = GetExceptionStatus(pkValuesDictionary);
                    exceptionStatusValues.Add(leftPagedXMLReader.RecordCount + rightRecordPosition + 1, exceptionStatusValue);
                }

            }

            // Comments currently shown in the grid replace the collected ones; the grid is read
            // through the dispatcher, as this may run in the background.
            foreach (var data in System.Windows.Application.Current.Dispatcher.Invoke(() => paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<ListItem>))
            {
                // Items not marked for comparison, or in REGULAR state, keep the comment collected
                // above.
                foreach (var item in data.Items.Values.ToList())
                {
                    if (!item.IsToCompare)
                    {
                        continue;
                    }

                    if (item.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR)
                    {
                        continue;
                    }

                    // Matches on the same header and on the row's DisplayIndex, using the same
                    // index as the status keys: the left number, or the left record count plus the
                    // right number for right-only entries.
                    var commetFromCommentMessages = commentMessages.Where(x =>
                        (x.Item2 == item.Header && data.DisplayIndex == (x.Item3 ?? leftPagedXMLReader.RecordCount + x.Item4)))
                        .FirstOrDefault();

                    if (commetFromCommentMessages != null)
                    {
                        commentMessages.Remove(commetFromCommentMessages);
                    }

                    // The grid's comment is appended even when no collected entry matched. A
                    // record number of 0 in the grid means that side is absent, so it becomes
                    // null.
                    commentMessages.Add(new Tuple<string, HeaderItem, int?, int?>(item.DisplayComment, item.Header, data.LeftRecordNumber == 0 ? (int?)null : data.LeftRecordNumber, data.RightRecordNumber == 0 ? (int?)null : data.RightRecordNumber));

                    // One-sided, duplicate and non-unique-join rows keep a single comment, as in
                    // the loops above, so only their first qualifying item is taken.
                    if (!data.PresentsInLeftFile || !data.PresentsInRightFile || data.IsDuplicate || data.IsNonUniqueJoin)
                    {
                        break;
                    }


                }

            }


            // Orders entries by the same display index used for matching, so right-only entries
            // follow all left ones. List.Sort is not stable, so entries of one record may change
            // order among themselves.
            commentMessages.Sort(delegate (Tuple<string, HeaderItem, int?, int?> a, Tuple<string, HeaderItem, int?, int?> b) { return (a.Item3 ?? leftPagedXMLReader.RecordCount + a.Item4).Value.CompareTo((b.Item3 ?? leftPagedXMLReader.RecordCount + b.Item4).Value); });
            return commentMessages;
        }

        /// <summary>
        /// Returns the current comment stored in currentProfile for the record identified by its
        /// key values, or an empty string. originalValue and reportingValue are the column's left
        /// and right field values.
        /// </summary>
        private string GetComment(SortedDictionary<HeaderItem, string> headerWithPKValues, DelimitedComparisonMultiRowDialog.PartState partState, HeaderItem headerItem, string originalValue, string reportingValue)
        {
            // Re-keys the key values by LeftHeaderForDataset. If two headers share that name, the
            // later one in sorted order overwrites the earlier.
            var pkValuesEntry = new SortedDictionary<string, string>();
            foreach (var entry in headerWithPKValues)
            {
                pkValuesEntry[entry.Key.LeftHeaderForDataset] = entry.Value;
            }

            // This NOT_REVIEWED row entry for the current comparison is used only as the key for
            // TryGetValue. Which stored entry it matches is decided by ProfileEntry's own
            // equality.
            ProfileEntry toCompare = new ProfileEntry(MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, pkValuesEntry, null);
            ProfileEntry existing = null;
            currentProfile.ProfileEntries.TryGetValue(toCompare, out existing);

            string currentComment = string.Empty;
            if (existing != null && partState != DelimitedComparisonMultiRowDialog.PartState.REGULAR)
            {    
                // Whole-row states take the first comment stored on the row entry. Among the
                // states passed by the callers in this class, only DIFFERENCE reaches the
                // field-level lookup below.
                if (partState == DelimitedComparisonMultiRowDialog.PartState.EXTRA || partState == DelimitedComparisonMultiRowDialog.PartState.MISSING || partState == DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN || partState == DelimitedComparisonMultiRowDialog.PartState.DUPLICATE)
                {
                    currentComment = existing.Comments.Count > 0 ? existing.Comments.First().Value.CurrentCommentMessage : string.Empty;
                }
                else
                {
                    if (originalValue == null && reportingValue == null)
                    {
                        currentComment = string.Empty;
                    }
                    else
                    {
                        // Builds a field-level key. MISSING names the left header; other states
                        // name the right header, falling back to the left. The key also carries
                        // both field values.
                        var comment = new Comment(null, null, NamePathType.NAME, partState == DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE ? MismatchType.DIFF : partState == DelimitedComparisonMultiRowDialog.PartState.MISSING ? MismatchType.MISSING : partState == DelimitedComparisonMultiRowDialog.PartState.EXTRA ? MismatchType.EXTRA : partState == DelimitedComparisonMultiRowDialog.PartState.DUPLICATE ? MismatchType.DUPLICATE : MismatchType.NON_UNIQUE_JOIN, partState == DelimitedComparisonMultiRowDialog.PartState.MISSING ? headerItem.LeftHeaderForMismatchesProfile : headerItem.RightHeaderForMismatchesProfile != null ? headerItem.RightHeaderForMismatchesProfile : headerItem.LeftHeaderForMismatchesProfile, string.Empty, string.Empty, originalValue, reportingValue);
                        Comment fromProfile = null;
                        if (existing.Comments.TryGetValue(comment, out fromProfile))
                        {
                            currentComment = fromProfile.CurrentCommentMessage;
                        }
                    }
                }
           }

            return currentComment;
        }

        /// <summary>
        /// Applies one filter across all pages
        /// </summary>
        private void NewApplyFilter(ColumnFilter filter)
        {
            // A null filter leaves the filtered sets untouched.
            if (filter == null) return;

            // Each tuple holds the column value and the 1-based left and right record numbers,
            // with null where a side is absent.
            List<Tuple<string, int?, int?>> results = GetColumnValues(filter.ColumnName, filter.ColumnHeaderItem); // all values in a column across all pages

            SortedSet<int> leftRecordIDs = new SortedSet<int>();
            SortedSet<int> rightOnlyRecordIDs = new SortedSet<int>();            

            foreach (Tuple<string, int?, int?> value in results)
            {
                // Converts to 0-based indexes, with -1 for an absent side. For example, ("x", 4,
                // 7) gives left index 3 and right index 6, while ("x", null, 2) gives -1 and 1.
                int leftRecordIndex = (value.Item2.HasValue ? value.Item2.Value : 0) - 1;
                int rightOnlyRecordIndex = (value.Item3.HasValue ? value.Item3.Value : 0) - 1;

                // check if we should add it to the filtered records
                if (filter.IsFiltered(value.Item1))
                {
                    // A row with a left record is always filtered by its left index. Only rows
                    // without one go into the right-only set.
                    if (leftRecordIndex >= 0)
                    {
                        leftRecordIDs.Add(leftRecordIndex);
                    }
                    else
                    {
                        rightOnlyRecordIDs.Add(rightOnlyRecordIndex);
                    }
                }
            }

            // New sets replace the previous ones rather than being changed in place, which
            // ShowAllValues relies on when it saves and restores them. The list copies are rebuilt
            // for paging.
            filteredLeftRecordIDs = leftRecordIDs;
            filteredRightOnlyRecordIDs = rightOnlyRecordIDs;

            filteredLeftRecordIDsList = filteredLeftRecordIDs.ToList();
            filteredRightOnlyRecordIDsList = filteredRightOnlyRecordIDs.ToList();

        }





        /// <summary>
        /// Shows all values in a popup box
        /// </summary>
        private void ShowAllValues(ColumnFilterModel model)
        {
            // Fills the column's filter dropdown with every value across all pages and checks the
            // selected ones. The filter result is left as it was found.
            string columnHeader = model.GetColumnHeader();

            if (columnHeader == "Consolidated Comments")
            {
                return;
            }

            // Saves references to the current result. NewApplyFilter and ResetFilteredRecords
            // assign new objects, so these saved sets stay intact while the other filters are
            // rerun below.
            SortedSet<int> leftRecordIDs = filteredLeftRecordIDs;
            SortedSet<int> rightOnlyRecordIDs = filteredRightOnlyRecordIDs;
            var leftRecordIDsList = filteredLeftRecordIDsList;
            var rightOnlyRecordIDsList = filteredRightOnlyRecordIDsList;



            // For a column that already has a filter, its own filter is left out, so the dropdown
            // can offer values that filter hid while the other filters still apply.
            if (FilterAcrossAllPages.ContainsFilter(columnHeader))
            {
                // reset records with filters to refilter from scratch, else the dropdown wont re-populate
                ResetFilteredRecords();
                CalculateNumberOfPages();

                // reset ALL filters because we need to pass them again but skip the one we are modifying
                ColumnFilter thisColumnFilter = FilterAcrossAllPages.GetColumnFilter(columnHeader);

                foreach (ColumnFilter filter in FilterAcrossAllPages.Filters)
                {
                    // Compared by reference, so only the exact instance registered for this column
                    // is skipped.
                    if (filter != thisColumnFilter)
                    {
                        NewApplyFilter(filter);
                    }
                }
            }

           

            // Only the values are kept; the record numbers are dropped.
            var columnValues = GetColumnValues(model.GetColumnHeader(), model.GetHeaderItem()).Select(x => x.Item1).ToList();

            if (!FilterAcrossAllPages.ContainsFilter(columnHeader))
            {
                // all values are selected by default
                foreach (string value in columnValues)
                {
                    model.AddFilterItem(value, true, false);
                }
            }
            else
            {
                ColumnFilter columnFilter = FilterAcrossAllPages.GetColumnFilter(columnHeader);

                foreach (string value in columnValues)
                {
                    // With a filter on this column, a value is checked only if that filter's
                    // FilteredValues contains it.
                    model.AddFilterItem(value, columnFilter.FilteredValues.Contains(value), false);
                }
            }

            

            // Restores the saved sets together with filteredLeftRecordIDsList and
            // filteredRightOnlyRecordIDsList, so paging uses the saved filter result.
            filteredLeftRecordIDs = leftRecordIDs;
            filteredRightOnlyRecordIDs = rightOnlyRecordIDs;
            filteredLeftRecordIDsList = leftRecordIDsList;
            filteredRightOnlyRecordIDsList = rightOnlyRecordIDsList;
            // Recomputes the page count from the restored lists; the view itself is not rebuilt
            // here.
            CalculateNumberOfPages();
        }




        /// <summary>
        /// Applies a filter across all pages
        /// </summary>
        private void ApplyFilterAcrossAllPages(ColumnFilter filter)
        {
            // The page count is computed from the new filtered lists before the first page is
            // built.
            NewApplyFilter(filter);
            CalculateNumberOfPages();
            BuildViewForPage(0);
        }

        /// <summary>
        /// Reloads entire dataset and reapply all filters
        /// </summary>
        private void ReapplyAllFilters()
        {
            // reset records with filters to refilter from scratch.
            ResetFilteredRecords();
            CalculateNumberOfPages();

            // reapply filters
            foreach (ColumnFilter filter in FilterAcrossAllPages.Filters)
            {
                // Filters run one after another in the registry's order, and each call replaces
                // the filtered sets.
                NewApplyFilter(filter);
            }

            // reset records with filters again to show filtered records
            CalculateNumberOfPages();
            BuildViewForPage(0);
        }

        private void SetDefaultFilter()
        {
            // These six Status values are the ones the default filter selects.
            HashSet<string> filteredValues = new HashSet<string>()
            {
                "Duplicate",
                "Non-unique join",
                "Left only",
                "Right only",
                "Unmatched",
                "Matched within tolerance"
            };

            // Replaces any existing filters with a single filter on Status.
            FilterAcrossAllPages.ClearFilters();
            ColumnFilter onlyMismatchesFilter = new ColumnFilter(filteredValues, "Status", null);

            paramsDataGrid.PreparationForFiltering();
            // Registers the Status column as filtered across all pages before the filter is added
            // and applied.
            paramsDataGrid.ColumnsWithFilters["Status"] = RegressionTool.Components.View.FilterType.AcrossAllPages;

            FilterAcrossAllPages.AddFilter(onlyMismatchesFilter, false);
            ApplyFilterAcrossAllPages(onlyMismatchesFilter);
        }

        public void ClearFilters()
        {
            // Shows every record again (or, under startWithMismatchesOnly, every mismatched one)
            // from page 0, then empties the filter registry.
            ResetFilteredRecords();
            CalculateNumberOfPages();
            BuildViewForPage(0);
            FilterAcrossAllPages.ClearFilters();
        }

        /// <summary>
        /// Passes the registry, ApplyFilterAcrossAllPages and ReapplyAllFilters to
        /// PagedGrid.AddAndApplyFilter.
        /// </summary>
        private void AddAndApplyFilterAcrossAllPages(ColumnFilter columnFilter) => PagedGrid.AddAndApplyFilter(FilterAcrossAllPages, columnFilter, ApplyFilterAcrossAllPages, ReapplyAllFilters);

        /// <summary>
        /// Clears filteredRecordIDs and fills it with all records
        /// </summary>
        private void ResetFilteredRecords()
        {
            // Fresh sets are created rather than cleared, so references saved by ShowAllValues
            // keep their old contents.
            filteredLeftRecordIDs = new SortedSet<int>();
            filteredRightOnlyRecordIDs = new SortedSet<int>();

            for (int i = 0, cnt = leftPagedXMLReader.RecordCount; i < cnt; i++)
            {
                // Under startWithMismatchesOnly, a left record is kept only if it passes the same
                // mismatch test GetAllCommentValues uses. Right-only records are always included.
                if (startWithMismatchesOnly)
                {
                    if (!(unmatchedRecordsIDs.Contains(i) || leftOnlyRecordIDs.Contains(i) || leftDuplicateRecordsIDs.Contains(i) || leftNonUniqueJoins.Contains(i)) && !matchedWithinToleranceRecordsIDs.Contains(i))
                    {
                        continue;
                    }
                }

                filteredLeftRecordIDs.Add(i);
            }

            foreach (int x in rightOnlyRecordIDs)
            {
                filteredRightOnlyRecordIDs.Add(x);
            }

            // The list copies give paging indexed access and are rebuilt here whenever the sets
            // are replaced.
            filteredLeftRecordIDsList = filteredLeftRecordIDs.ToList();
            filteredRightOnlyRecordIDsList = filteredRightOnlyRecordIDs.ToList();
        }

    }
}
