/*
 * Works out the comment text stored for each compared record and applies column filters to the
 * JSON grid comparison. GetCommentValues and GetAllCommentValues walk left records, then
 * right-only records, and build a primary-key map for each. GetComment uses that map to find the
 * record's profile entry and pick its comment. NewApplyFilter rebuilds the filtered record sets
 * from column values. ShowAllValues, ApplyFilterAcrossAllPages and ReapplyAllFilters run it in
 * different orders and then recount pages. The filtered sets and their list copies are shared
 * state and are always replaced together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static RegressionTool.MismatchesProfileParser;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using static RegressionTool.Utils;

namespace RegressionTool.Components
{
	/// <summary>
	/// Interaction logic for JSONGridComparisonDialog.xaml
	/// </summary>

	public partial class JSONGridComparisonDialog : UserControl, IMultiComparisonResultsDialog
	{
        /// <summary>
        /// Builds one tuple per row in the current filter: the comment for headerItem, the 1-based
        /// left record number and the 1-based right record number. Left-side rows come first and
        /// right-only rows follow. The left loop uses the set's Count to bound an index into the
        /// list copy, so the two must hold the same records.
        /// </summary>
        private List<Tuple<String, int?, int?>> GetCommentValues(HeaderItem headerItem)
        {
            // The primary-key headers are taken once, and every row's key map is built from them.
            List<HeaderItem> headers = getPKHeadersList();
            // Sorted by HeaderItem, so the key map GetComment builds is in a fixed order for every
            // row.
            SortedDictionary<HeaderItem, String> headerWithPKValues = new SortedDictionary<HeaderItem, String>();
            List<Tuple<String, int?, int?>> commentValues = new List<Tuple<String, int?, int?>>();
            string leftPKValue = string.Empty;
            string comment = string.Empty;
            string leftValue = string.Empty;
            string rightValue = string.Empty;
            for (int i = 0; i < this.filteredLeftRecordIDs.Count; i++)
            {
                int recordNo = this.filteredLeftRecordIDsList[i];
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(recordNo);
                bool isNonUniqueJoin = this.leftNonUniqueJoins.Contains(recordNo);
                bool isLeftOnly = this.leftOnlyRecordIDs.Contains(recordNo);
                Dictionary<String, String> leftRecord = this.leftJSONParser.GetParsedRecord(recordNo);
                // -1 marks a left record with no partner in the right file. Later steps check for
                // -1 before touching the right record.
                int recordNumberInRightFile = isLeftOnly ? -1 : this.leftToRightRecordsMapping[recordNo];
                // An empty dictionary stands in for the right record, so its lookups simply fail
                // and no null check is needed.
                Dictionary<String, String> rightRecord = recordNumberInRightFile != -1 ? this.rightJSONParser.GetParsedRecord(recordNumberInRightFile) : new Dictionary<string, string>();

                // The dictionary is reused across rows, so it must be cleared:
                // SortedDictionary.Add throws on a key that is already present.
                headerWithPKValues.Clear();
                foreach (HeaderItem header in headers)
                {
                    leftPKValue = string.Empty;
                    if (!string.IsNullOrEmpty(header.LeftHeader))
                    {
                        // A key column is read from the left record when it has a left header. It
                        // falls back to the right record only when the header exists on the right
                        // side alone.
                        leftRecord.TryGetValue(header.LeftHeader, out leftPKValue);
                    }
                    else if (!string.IsNullOrEmpty(header.RightHeader) && recordNumberInRightFile != -1)
                    {
                        rightRecord.TryGetValue(header.RightHeader, out leftPKValue);
                    }
                    // TryGetValue leaves the out value null for a missing key, so the null is
                    // stored as an empty string.
                    headerWithPKValues.Add(header, leftPKValue ?? string.Empty);
                }

                // A column with no right physical header counts as absent from the right file. The
                // lookup below then goes to missingMismatches instead of diffsByPath.
                Boolean columnPresentsInRightFile = headerItem.RightPhysicalHeader != null ? rightRecord.ContainsKey(headerItem.RightPhysicalHeader) : false;
                // A record's whole-row state is chosen in priority order: duplicate, then
                // non-unique join, then left-only (EXTRA), and otherwise REGULAR.
                DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : isLeftOnly ? DelimitedComparisonMultiRowDialog.PartState.EXTRA : DelimitedComparisonMultiRowDialog.PartState.REGULAR;
                DifferenceDescription descr = null;
                String colPath = columnPresentsInRightFile ? headerItem.RightHeader : headerItem.LeftHeader;
                // Only matched regular records are searched for a per-column difference. Whole-row
                // states keep the state set just above.
                if (!isLeftOnly && !isDuplicate && !isNonUniqueJoin)
                {
                    // Searches from the full path down to shorter prefixes, keyed by right record
                    // number and path. For example, path "a/b/c" on right record 5 tries
                    // "5:a/b/c", then "5:a/b", then "5:a", and stops at the first hit.
                    String[] cols = colPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int numLength = cols.Length; numLength > 0; numLength--)
                    {
                        colPath = String.Join("/", cols, 0, numLength);
                        if ((columnPresentsInRightFile && this.diffsByPath.TryGetValue(recordNumberInRightFile + ":" + colPath, out descr)) ||
                             (!columnPresentsInRightFile && this.missingMismatches.TryGetValue(recordNumberInRightFile + ":" + colPath, out descr)))
                        {
                            break;
                        }
                    }
                }

                // A difference found on this column or on a parent path replaces REGULAR with
                // EXTRA, DIFFERENCE or MISSING. Any difference type other than EXTRA or DIFF
                // becomes MISSING.
                if (descr != null)
                {
                    switch (descr.differenceType)
                    {
                        case DifferenceType.EXTRA:
                            state = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
                            break;
                        case DifferenceType.DIFF:
                            state = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
                            break;
                        default:
                            state = DelimitedComparisonMultiRowDialog.PartState.MISSING;
                            break;
                    }
                }

                // Both values are reset to null, so a value missing on either side stays null
                // rather than keeping the previous row's value.
                leftValue = rightValue = null;
                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                }
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && recordNumberInRightFile != -1)
                {
                    rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                // If neither file has a value for this column, the comment is empty and the
                // profile is not looked up.
                comment = leftValue == null && rightValue == null ? string.Empty : GetComment(headerWithPKValues, state, headerItem, leftValue, rightValue);

                // Record numbers are shifted to 1-based. The right number is null for a left-only
                // record.
                commentValues.Add(new Tuple<string, int?, int?>(comment, recordNo + 1, isLeftOnly ? (int?)null : recordNumberInRightFile + 1));
            }

            // Right-only rows have no left record, so their key values and the column value come
            // from the right record alone.
            for (int i = 0; i < this.filteredRightOnlyRecordIDs.Count; i++)
            {
                int recordNo = this.filteredRightOnlyRecordIDsList[i];
                Dictionary<String, String> rightRecord = this.rightJSONParser.GetParsedRecord(recordNo);

                Boolean isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordNo);
                Boolean isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordNo);
                headerWithPKValues.Clear();
                foreach (HeaderItem header in headers)
                {
                    leftPKValue = string.Empty;
                    if (!string.IsNullOrEmpty(header.RightPhysicalHeader) && recordNo != -1)
                    {
                        rightRecord.TryGetValue(header.RightPhysicalHeader, out leftPKValue);
                    }
                    headerWithPKValues.Add(header, leftPKValue ?? string.Empty);
                }
                leftValue = rightValue = null;
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                // A right-only record that is neither duplicate nor non-unique join is reported as
                // MISSING.
                DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.MISSING;
                comment = leftValue == null && rightValue == null ? string.Empty : GetComment(headerWithPKValues, state, headerItem, leftValue, rightValue);

                commentValues.Add(new Tuple<string, int?, int?>(comment, (int?)null, recordNo + 1));
            }

            return commentValues;
        }

        /// <summary>
        /// Collects comments for every record and every comment column, not only the filtered page.
        /// Each tuple holds the comment, its header, the 1-based left number and the 1-based right
        /// number. It also fills approval and exception status keyed by display index. Left records
        /// use i + 1. Right-only records use the left record count plus recordNo + 1.
        /// </summary>
        private List<Tuple<String, HeaderItem, int?, int?>> GetAllCommentValues(out Dictionary<int, string> approvalStatusValues, out Dictionary<int, string> exceptionStatusValues)
        {
            List<HeaderItem> headers = getPKHeadersList();
            List<Tuple<String, HeaderItem, int?, int?>> commentValues = new List<Tuple<String, HeaderItem, int?, int?>>();
            approvalStatusValues = new Dictionary<int, string>();
            exceptionStatusValues = new Dictionary<int, string>();
            string leftPKValue = string.Empty;
            string comment = string.Empty;
            string leftValue = string.Empty;
            string rightValue = string.Empty;
            string approvalStatus = string.Empty;
            string exceptionStatus = string.Empty;
            SortedDictionary<HeaderItem, String> headerWithPKValues = new SortedDictionary<HeaderItem, String>();
            Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> decomposedLeftFileValues = new Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord>();
            Dictionary<ProfileEntry, ProfileEntry> decomposedProfileValues = new Dictionary<ProfileEntry, ProfileEntry>();

            // Every left record is visited here, whatever filter is active.
            int length = this.leftJSONParser.RecordCount;
            for (int i = 0; i < length; i++)
            {
                Boolean isDuplicate = this.leftDuplicateRecordsIDs.Contains(i);
                Boolean isNonUniqueJoin = this.leftNonUniqueJoins.Contains(i);
                Boolean isLeftOnly = this.leftOnlyRecordIDs.Contains(i);
                DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : isLeftOnly ? DelimitedComparisonMultiRowDialog.PartState.EXTRA : DelimitedComparisonMultiRowDialog.PartState.REGULAR;
                Dictionary<String, String> leftRecord = this.leftJSONParser.GetParsedRecord(i);
                int recordNumberInRightFile = isLeftOnly ? -1 : this.leftToRightRecordsMapping[i];
                Dictionary<String, String> rightRecord = recordNumberInRightFile != -1 ? this.rightJSONParser.GetParsedRecord(recordNumberInRightFile) : new Dictionary<string, string>();

                headerWithPKValues.Clear();
                foreach (HeaderItem header in headers)
                {
                    leftPKValue = string.Empty;
                    if (!string.IsNullOrEmpty(header.LeftHeader))
                    {
                        leftRecord.TryGetValue(header.LeftHeader, out leftPKValue);
                    }
                    else if (!string.IsNullOrEmpty(header.RightHeader) && recordNumberInRightFile != -1)
                    {
                        rightRecord.TryGetValue(header.RightHeader, out leftPKValue);
                    }
                    headerWithPKValues.Add(header, leftPKValue ?? string.Empty);
                }
                rightValue = string.Empty;
                leftValue = string.Empty;
                comment = string.Empty;

                // Only grid columns whose header starts with "Comment" and that carry a HeaderItem
                // tag are turned into entries.
                foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    Boolean isCommentColumn = false;
                    // Column properties are read through the dispatcher because WPF dependency
                    // objects may be read only on the thread that owns them. This lets the method
                    // run off the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    });
                    if (headerItem == null || !isCommentColumn)
                    {
                        continue;
                    }
                    // The values are reset per column, so a column missing from a record does not
                    // inherit the previous column's value.
                    leftValue = rightValue = null;
                    if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                    }
                    if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && recordNumberInRightFile != -1)
                    {
                        rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                    }

                    // A whole-row state gives one entry per record: the first comment column
                    // produces it and the loop stops.
                    if (isDuplicate || isNonUniqueJoin || isLeftOnly)
                    {
                        comment = GetComment(headerWithPKValues, state, headerItem, leftValue, rightValue);
                        commentValues.Add(new Tuple<String, HeaderItem, int?, int?>(comment, headerItem, i + 1, isLeftOnly ? (int?)null : recordNumberInRightFile + 1));
                        break;
                    }

                    // From here the column handling matches GetCommentValues. The difference is
                    // that an entry is added only when a difference description is found, so
                    // matched columns with no mismatch produce nothing.
                    Boolean columnPresentsInRightFile = headerItem.RightPhysicalHeader != null ? rightRecord.ContainsKey(headerItem.RightPhysicalHeader) : false;
                    DifferenceDescription descr = null;
                    String colPath = columnPresentsInRightFile ? headerItem.RightHeader : headerItem.LeftHeader;
                    if (!isLeftOnly && !isDuplicate && !isNonUniqueJoin)
                    {
                        String[] cols = colPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int numLength = cols.Length; numLength > 0; numLength--)
                        {
                            colPath = String.Join("/", cols, 0, numLength);
                            if ((columnPresentsInRightFile && this.diffsByPath.TryGetValue(recordNumberInRightFile + ":" + colPath, out descr)) ||
                                 (!columnPresentsInRightFile && this.missingMismatches.TryGetValue(recordNumberInRightFile + ":" + colPath, out descr)))
                            {
                                break;
                            }
                        }
                    }

                    // The state is assigned on the row's variable, so it stays changed for the
                    // later columns of the same record.
                    if (descr != null)
                    {
                        switch (descr.differenceType)
                        {
                            case DifferenceType.EXTRA:
                                state = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
                                break;
                            case DifferenceType.DIFF:
                                state = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
                                break;
                            default:
                                state = DelimitedComparisonMultiRowDialog.PartState.MISSING;
                                break;
                        }

                        comment = leftValue == null && rightValue == null ? string.Empty : GetComment(headerWithPKValues, state, headerItem, leftValue, rightValue);

                        commentValues.Add(new Tuple<String, HeaderItem, int?, int?>(comment, headerItem, i + 1, isLeftOnly ? (int?)null : recordNumberInRightFile + 1));
                    }
                }

                // When calculateStatusInOldWay is set, selection is ignored and only whole-row
                // states earn status entries. Otherwise records listed in unmatchedRecordsIDs also
                // get them.
                Boolean rowSelected = this.calculateStatusInOldWay ? false : this.unmatchedRecordsIDs.Contains(i);
                if ((isDuplicate || isNonUniqueJoin || isLeftOnly) || rowSelected)
                {

                    approvalStatus = GetApprovalStatus(headerWithPKValues);
                    // The key is the 1-based left record number. Dictionary.Add throws if the same
                    // key comes twice.
                    approvalStatusValues.Add(i + 1, approvalStatus);

                    exceptionStatus = GetExceptionStatus(headerWithPKValues);
                    exceptionStatusValues.Add(i + 1, exceptionStatus);
                    
                }
            }

            // Every right-only record is visited, whatever filter is active.
            foreach (int recordNo in this.rightOnlyRecordIDs)
            {
                Dictionary<String, String> rightRecord = this.rightJSONParser.GetParsedRecord(recordNo);

                Boolean isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordNo);
                Boolean isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordNo);
                DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.MISSING;
                // The state computed above is never REGULAR, so no record is skipped here.
                if (state == DelimitedComparisonMultiRowDialog.PartState.REGULAR)
                {
                    continue;
                }

                headerWithPKValues.Clear();
                foreach (HeaderItem header in headers)
                {
                    leftPKValue = string.Empty;
                    if (!string.IsNullOrEmpty(header.RightPhysicalHeader) && recordNo != -1)
                    {
                        rightRecord.TryGetValue(header.RightPhysicalHeader, out leftPKValue);
                    }
                    headerWithPKValues.Add(header, leftPKValue ?? string.Empty);
                }
                rightValue = string.Empty;
                leftValue = string.Empty;
                comment = string.Empty;
                // Left stays null for right-only rows, so a comment is looked up only when the
                // right record has a value.
                leftValue = rightValue = null;

                foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    Boolean isCommentColumn = false;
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
                        rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                    }

                    comment = leftValue == null && rightValue == null ? string.Empty : GetComment(headerWithPKValues, state, headerItem, leftValue, rightValue);

                    // A right-only record gets a single entry with a null left number, taken from
                    // the first comment column.
                    commentValues.Add(new Tuple<String, HeaderItem, int?, int?>(comment, headerItem, null, recordNo + 1));
                    break;
                }

                Boolean rowChanged = false;
                Boolean recordIsNotUnique = false;
                Boolean rowSelected=true;
                // As these locals are set, the condition holds for every right-only record, so
                // each one gets status entries.
                if ((isDuplicate || isNonUniqueJoin || rowChanged || recordIsNotUnique)||(!recordIsNotUnique && rowSelected)||(recordIsNotUnique && !rowSelected)|| rowChanged)
                {
                    approvalStatus = GetApprovalStatus(headerWithPKValues);
                    // The key places right-only records after all left records. For example, with
                    // 10 left records, right-only record 2 gets key 13.
                    approvalStatusValues.Add(leftJSONParser.RecordCount + recordNo + 1, approvalStatus);
                    exceptionStatus = GetExceptionStatus(headerWithPKValues);
                    exceptionStatusValues.Add(leftJSONParser.RecordCount + recordNo + 1, exceptionStatus);
                }
            }

            //Comment columns selected for comparison that are not in the regular state take the comment shown on the grid
            foreach (ComparisonDialogHelper.ListItem item in (paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<ComparisonDialogHelper.ListItem>))
            {
                foreach(ComparisonDialogHelper.DelimitedItem col in item.Items.Values)
                {
                    if(col.IsToCompare && col.State !=0) 
                    {
                        // A grid row's display index is matched against the left number, or
                        // against the left count plus the right number for right-only rows. For
                        // example, with 10 left records, a tuple with null left and right 3
                        // matches display index 13.
                        var itemToRemove= commentValues.Where(x => x.Item2==col.Header && (x.Item3 ?? (leftJSONParser.RecordCount + x.Item4)) == item.DisplayIndex).FirstOrDefault();

                        if (itemToRemove != null) {
                            commentValues.Remove(itemToRemove);
                        }
                        // Grid rows use 0 for an absent record number, which is turned back into
                        // null here.
                        commentValues.Add(new Tuple<String, HeaderItem, int?, int?>(col.DisplayComment, col.Header, item.LeftRecordNumber==0? (int?)null : item.LeftRecordNumber, item.RightRecordNumber == 0 ? (int?)null : item.RightRecordNumber));
                                
                        // A row missing from one file, or flagged duplicate or non-unique join,
                        // takes one comment only, so the remaining columns of that row are
                        // skipped.
                        if (!item.PresentsInLeftFile || !item.PresentsInRightFile || item.IsDuplicate || item.IsNonUniqueJoin)  break;
                    }
                }
            }

            //Sorted these comments by items.DisplayIndex same as on UI
            commentValues.Sort((a, b) => (a.Item3 ?? (leftJSONParser.RecordCount + a.Item4)).Value.CompareTo( 
            (b.Item3 ?? (leftJSONParser.RecordCount + b.Item4)).Value));                

            // The list is sorted by the same display-index key as above, so left records come
            // first and right-only records follow in order.
            return commentValues;
        }

        /// <summary>
        /// Looks up the comment stored in the current profile for one row. tmpEntry serves only as
        /// a lookup key built from the comparison ID and the row's key values, mapped by each key
        /// header's dataset name. A REGULAR state, or a row with no profile entry, gives an empty
        /// string.
        /// </summary>
        private string GetComment(SortedDictionary<HeaderItem, String> headerWithPKValues, DelimitedComparisonMultiRowDialog.PartState partState, HeaderItem headerItem, string originalValue, string reportingValue)
        {
            SortedDictionary<String, String> rowKeysMap = new SortedDictionary<String, String>();
            foreach (KeyValuePair<HeaderItem, String> entry in headerWithPKValues)
            {
                // The key map is rebuilt under dataset header names because the profile entries
                // are keyed by those names.
                rowKeysMap[entry.Key.LeftHeaderForDataset] = entry.Value;
            }

            ProfileEntry tmpEntry = new MismatchesProfileParser.ProfileEntry(MismatchesProfileParser.EntryType.NOT_REVIEWED, TargetType.ROW, this.comparisonID, rowKeysMap);

            ProfileEntry profileEntry = null;
            this.currentProfile.ProfileEntries.TryGetValue(tmpEntry, out profileEntry);
            String comment = string.Empty;
            if (profileEntry != null && partState != DelimitedComparisonMultiRowDialog.PartState.REGULAR)
            {
                // A whole-row state uses the first comment on the entry, or an empty string if the
                // entry has no comments.
                if (partState == DelimitedComparisonMultiRowDialog.PartState.EXTRA || partState == DelimitedComparisonMultiRowDialog.PartState.MISSING || partState == DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN || partState == DelimitedComparisonMultiRowDialog.PartState.DUPLICATE)
                {
                    comment = profileEntry.Comments.Count != 0 ? profileEntry.Comments.First().Value.CurrentCommentMessage : string.Empty;
                }
                else
                {
                    // With no value on either side, there is nothing to match a column comment
                    // against.
                    if (originalValue == null && reportingValue == null)
                    {
                        comment = string.Empty;
                    }
                    else
                    {

                        CommentsLibrary.CommentsLibraryEntry original = null;
                        CommentsLibrary.CommentsLibraryEntry reporting = null;
                        MismatchesProfileParser.NamePathType considerationType = MismatchesProfileParser.NamePathType.NAME;
                        MismatchesProfileParser.MismatchType type;
                        // The display state is mapped to the matching mismatch type. Any state not
                        // named here is treated as a non-unique join.
                        switch (partState)
                        {
                            case DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE:
                                type = MismatchesProfileParser.MismatchType.DIFF;
                                break;
                            case DelimitedComparisonMultiRowDialog.PartState.MISSING:
                                type = MismatchesProfileParser.MismatchType.MISSING;
                                break;
                            case DelimitedComparisonMultiRowDialog.PartState.EXTRA:
                                type = MismatchesProfileParser.MismatchType.EXTRA;
                                break;
                            case DelimitedComparisonMultiRowDialog.PartState.DUPLICATE:
                                type = MismatchesProfileParser.MismatchType.DUPLICATE;
                                break;
                            default:
                                type = MismatchesProfileParser.MismatchType.NON_UNIQUE_JOIN;
                                break;
                        }
                        // The Comment built here is used only as a lookup key. A MISSING column
                        // uses its left profile header. Other states use the right header and fall
                        // back to the left header when the right one is null.
                        Comment commentObject = new Comment(original, reporting, considerationType, type, partState == DelimitedComparisonMultiRowDialog.PartState.MISSING ? headerItem.LeftHeaderForMismatchesProfile : headerItem.RightHeaderForMismatchesProfile != null ? headerItem.RightHeaderForMismatchesProfile : headerItem.LeftHeaderForMismatchesProfile, string.Empty, string.Empty, originalValue, reportingValue);
                        Comment tmp = null;

                        // The stored comment is found by matching on header, mismatch type and
                        // both values. With no match the comment stays empty.
                        if (profileEntry.Comments.TryGetValue(commentObject, out tmp))
                        {
                            comment = tmp.CurrentCommentMessage;
                        }

                    }
                }
            }

            return comment;
        }

        /// <summary>
        /// Replaces the filtered sets with the records whose value passes this filter.
        /// GetColumnValues decides which rows are considered. The 1-based numbers are turned back
        /// into 0-based IDs.
        /// </summary>
        private void NewApplyFilter(ColumnFilter filter)
        {
            if (filter == null)
                return;

            List<Tuple<String, int?, int?>> comValues = GetColumnValues(filter.ColumnName, filter.ColumnHeaderItem);
            
            SortedSet<int> leftRecIds = new SortedSet<int>();
            SortedSet<int> rightRecIds = new SortedSet<int>();
            foreach (Tuple<String, int?, int?> comValue in comValues)
            {
                // A null record number becomes 0 - 1 = -1. So a row without a left number falls
                // through to the right-only set.
                int leftRecordNum = (comValue.Item2.HasValue ? comValue.Item2.Value : 0) - 1;
                int rightRecordNum = (comValue.Item3.HasValue ? comValue.Item3.Value : 0) - 1;
                if (filter.IsFiltered(comValue.Item1)) //For values present in left file
                {

                    if (leftRecordNum >= 0)
                    {
                        leftRecIds.Add(leftRecordNum);
                    }
                    else
                    {
                        rightRecIds.Add(rightRecordNum);
                    }
                }
            }

            // The sorted sets and their list copies are replaced together, so their contents stay
            // the same and index i in the list follows set order.
            this.filteredLeftRecordIDs = leftRecIds;
            this.filteredRightOnlyRecordIDs = rightRecIds;
            this.filteredLeftRecordIDsList = filteredLeftRecordIDs.ToList<int>();
            this.filteredRightOnlyRecordIDsList = filteredRightOnlyRecordIDs.ToList<int>();
        }

        /// <summary>
        /// Fills the filter popup with every value of a column, checking the values the column's
        /// existing filter keeps. The consolidated comments column is left unfilled.
        /// </summary>
        private void ShowAllValues(ColumnFilterModel model)
        {
            String columnHeader = model.GetColumnHeader();
            if (columnHeader == "Consolidated Comments")
            {
                return;
            }
            HeaderItem headerItem = model.GetHeaderItem();
            // The current filtered sets are saved so the grid's filter can be restored after the
            // other filters are reapplied.
            SortedSet<int> oldleft = this.filteredLeftRecordIDs;
            SortedSet<int> oldright = this.filteredRightOnlyRecordIDs;
            List<int> oldleftList = this.filteredLeftRecordIDsList;
            List<int> oldrightList = this.filteredRightOnlyRecordIDsList;

            // If this column already has a filter, the records are reset and every other filter is
            // reapplied. The popup then lists values as narrowed by those filters and not by its
            // own.
            if (this.FilterAcrossAllPages.ContainsFilter(columnHeader))
            {
                this.ResetFilteredRecords();
                CalculateNumberOfPages();
                ColumnFilter cfToSkip = this.FilterAcrossAllPages.GetColumnFilter(columnHeader);
                foreach (ColumnFilter columnFilter in this.FilterAcrossAllPages.Filters)
                {
                    if (columnFilter == cfToSkip)
                    {
                        continue;
                    }
                    NewApplyFilter(columnFilter);
                }

            }
            List<String> columnValues = GetColumnValues(model.GetColumnHeader(), model.GetHeaderItem()).Select(x => x.Item1).ToList<String>();

            if (!this.FilterAcrossAllPages.ContainsFilter(columnHeader))
            {


                foreach (String value in columnValues)
                {
                    // With no filter yet on this column, every value is added checked.
                    model.AddFilterItem(value, true, false, -1);
                }
            }
            else
            {
                ColumnFilter cf = this.FilterAcrossAllPages.GetColumnFilter(columnHeader);
                foreach (String value in columnValues)
                {
                    // A value is checked only if the existing filter keeps it.
                    model.AddFilterItem(value, cf.FilteredValues.Contains(value), false, -1);
                }
            }
            
            // The filtered sets and their list copies are put back to what they were before this
            // method ran, so the grid is unchanged.
            this.filteredLeftRecordIDs =  oldleft;
            this.filteredRightOnlyRecordIDs = oldright;
            this.filteredLeftRecordIDsList = oldleftList;
            this.filteredRightOnlyRecordIDsList = oldrightList;
            // Pages are recounted because the reapplied filters changed the sets and the counts in
            // between.
            CalculateNumberOfPages();
        }

        /// <summary>
        /// The filter is applied first, then pages are recounted from the new sets, then the view
        /// is rebuilt starting on the first page.
        /// </summary>
        private void ApplyFilterAcrossAllPages(ColumnFilter filter, bool buildViewAnyway = false)
        {
            NewApplyFilter(filter);
            CalculateNumberOfPages();
            this.BuildViewForPage(0);
        }

        /// <summary>
        /// Starts from the unfiltered record sets and applies each stored filter in turn. Pages are
        /// counted again after the filters and the view returns to page 0.
        /// </summary>
        private void ReapplyAllFilters()
        {
            this.ResetFilteredRecords();
            CalculateNumberOfPages();
            foreach (ColumnFilter columnFilter in this.FilterAcrossAllPages.Filters)
            {
                NewApplyFilter(columnFilter);
            }
            CalculateNumberOfPages();
            BuildViewForPage(0);
        }        
    }
}
