/*
 * Supplies the column data and row statuses for a results grid that compares two delimited files
 * row by row. Each list getter first walks the filtered left-only record IDs and then the filtered
 * right record IDs, always in that order, so the Nth tuple of every column describes the same grid
 * row. A right row is tied to a left row through lineMappings, but only when the row is neither a
 * duplicate nor a non-unique join. When that link exists, key-column values are read from the
 * linked left row. Row approval and exception status come from looking up a row entry in
 * currentProfile, keyed by the row's key-column values. The OnlyUnmatchedRecords variants scan the
 * full record sets instead of the filtered lists and return dictionaries keyed by line number.
 */
using System;
using RegressionTool.Components.Parsers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RegressionTool.Components.Helpers;
using System.Timers;
using static RegressionTool.Utils;
using System.Collections.Generic;
using static RegressionTool.MismatchesProfileParser;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace RegressionTool.Components
{
    /// <inheritdoc cref="IMultiComparisonResultsDialog" />
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Builds a map from line number to saved exception status for every left-only record and
        /// for each right data row that is a duplicate, a non-unique join, present in the diffs or
        /// unmatched. Left-only lines keep their one-based number. Right rows use the linked left
        /// line when there is one, or a number past the end of the left file.
        /// </summary>
        Dictionary<int, string> GetExceptionStatusOnlyUnmatchedRecords()
        {
            var headerItemList = getPKHeadersList();
            var exceptionStatus = new Dictionary<int, string>();
            // Shared scratch slot for each key-column value; it is reset to empty before every
            // header so a skipped lookup never carries over the previous column's value.
            string tempValue = string.Empty;
            string columnValue;
            //Check LeftOnly
            foreach (int recordID in this.leftOnlyRecordsIDs)
            {
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.leftNonUniqueJoins.Contains(recordID);
                bool isPresentInDiffs = false;
                bool isUnmatched = true;
                bool isInUnmatchedTemporarily = false;

                // The flags here are fixed: isUnmatched is true and isInUnmatchedTemporarily is
                // false. That makes the second conjunct false, so the negated left part is true
                // and the test passes for every left-only record, whatever its duplicate or join
                // flags are.
                if (!((!isDuplicate && !isNonUniqueJoin && !isPresentInDiffs)
                        && (!isUnmatched || (isUnmatched && isInUnmatchedTemporarily)))
                        || (!isUnmatched && isInUnmatchedTemporarily))
                {
                    // Splits the raw left record into a header-to-value map, so key columns can be
                    // read by name rather than by position.
                    var columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                    SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();
                    foreach (var headerItem in headerItemList)
                    {
                        tempValue = string.Empty;
                        if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                        {
                            // TryGetValue writes null into tempValue when the header is absent
                            // from the record. A missing column therefore gives null, while a
                            // blank LeftHeader leaves the empty string.
                            columnValueByHeader.TryGetValue(headerItem.LeftHeader, out tempValue);
                        }
                        // SortedDictionary.Add throws if headerItemList holds the same HeaderItem
                        // twice, as judged by its comparer.
                        headerWithPKValues.Add(headerItem, tempValue);
                    }
                    columnValue = GetExceptionStatus(headerWithPKValues);
                    exceptionStatus.Add(recordID + 1, columnValue);
                }
            }

            //Check RightOnly
            for (int i = this.rightHeaderRowsCount, to = this.rightParser.RecordCount - this.rightFooterRowsCount; i < to; i++)
            {
                // The loop runs from rightHeaderRowsCount up to RecordCount minus
                // rightFooterRowsCount, which skips header and footer rows. With 2 header rows, 1
                // footer row and 10 records, indexes 2 through 8 are checked.
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(i);
                // diffsByPath is keyed by the zero-based row index as a string, so row 7 is looked
                // up as "7".
                bool isPresentInDiffs = this.diffsByPath.ContainsKey(i.ToString());
                // When calculateStatusInOldWay is set, membership in unmatchedRecordsIDs is
                // ignored and only duplicates, non-unique joins and diffs select a row.
                bool isUnmatched = calculateStatusInOldWay ? false : this.unmatchedRecordsIDs.Contains(i);
                if (isDuplicate || isNonUniqueJoin || isPresentInDiffs || isUnmatched)
                {
                    Dictionary<string, string> columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(i), this.rightHeaders);
                    tempValue = string.Empty;
                    // lineMappings holds a zero-based left index, and it is turned into a
                    // one-based line here. Duplicates, non-unique joins, a missing mapping table
                    // or an unmapped row all give null.
                    int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                            || !this.lineMappings.ContainsKey(i))) ? null : (int?)(this.lineMappings[i] + 1);
                    // Subtracts the 1 again to fetch the linked left record; this map stays null
                    // when there is no link, and it is only read under the lineMapping check
                    // below.
                    var leftRowValueByHeader = (lineMapping != null) ? this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders) : null;
                    SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

                    foreach (var headerItem in headerItemList)
                    {
                        tempValue = string.Empty;
                        // Key values come from the linked left row when the header has a left name
                        // and a link exists. Otherwise they fall back to the right row's value
                        // under RightHeader, which also covers a left-named header on an unlinked
                        // row.
                        if (!string.IsNullOrEmpty(headerItem.LeftHeader) && (lineMapping != null))
                        {
                            leftRowValueByHeader.TryGetValue(headerItem.LeftHeader, out tempValue);
                        }
                        else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                        {
                            columnValueByHeader.TryGetValue(headerItem.RightHeader, out tempValue);
                        }
                        headerWithPKValues.Add(headerItem, tempValue);
                    }
                    columnValue = GetExceptionStatus(headerWithPKValues);
                    // An unlinked right row gets a key past all left lines. With 10 left records,
                    // right index 3 becomes 10 + 3 + 1 = 14, so it cannot collide with a left-only
                    // line number.
                    exceptionStatus.Add(lineMapping != null ? lineMapping.Value : leftParser.RecordCount + i + 1, columnValue);
                }
            }
            return exceptionStatus;
        }

        /// <summary>
        /// Turns a row's key values into the text of its saved entry type, for the Exception Status
        /// column.
        /// </summary>
        string GetExceptionStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> lookupMap = new SortedDictionary<string, string>();
            foreach (KeyValuePair<HeaderItem, string> headerWithPKValue in headerWithPKValues)
            {
                // The profile key uses each header's LeftHeaderForDataset name. The indexer
                // overwrites, so two headers sharing that name keep only the later value in sorted
                // header order.
                lookupMap[headerWithPKValue.Key.LeftHeaderForDataset] = headerWithPKValue.Value;
            }
            // A probe entry is built from comparisonID and the key-value map and used only to find
            // a matching stored entry. TryGetValue leaves x null when nothing matches.
            var profileEntry = new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, comparisonID, lookupMap, null);
            ProfileEntry x = null;
            this.currentProfile.ProfileEntries.TryGetValue(profileEntry, out x);
            // A missing entry reads as NOT_REVIEWED. Every other type is shown as saved.
            return (x == null ? EntryType.NOT_REVIEWED : x.EntryType).ToString();
        }

        /// <summary>
        /// Returns one tuple per filtered row, left-only rows first and then right rows, in the
        /// same order as the other column getters. Each tuple holds (approval "Y"/"N", left line or
        /// null, right line or null), with both line numbers one-based. With getStatus the value is
        /// that status of the row's key values instead (the Exception Status column).
        /// </summary>
        List<Tuple<string, int?, int?>> GetApprovalStatusValues(Func<SortedDictionary<HeaderItem, string>, string> getStatus = null)
        {
            // Without a delegate, each row's value is its approval flag from GetApprovalStatus;
            // GetExceptionStatus can be passed instead.
            getStatus = getStatus ?? GetApprovalStatus;
            var headerItemList = getPKHeadersList();
            var list = new List<Tuple<string, int?, int?>>();

            //LeftOnly
            string TempValue = string.Empty;
            string columnValue;
            // One dictionary is reused and cleared for every row, so getStatus must read it during
            // the call and not keep the reference.
            var headerWithPKValues = new SortedDictionary<HeaderItem, string>();
            int index = 0, recordID;
            Dictionary<string, string> columnValueByHeader;
            // The loop bound comes from filteredLeftOnlyRecordIDs while the ID comes from
            // filteredLeftOnlyRecordIDsList, so both must hold the same number of entries in the
            // same order.
            for (; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                recordID = filteredLeftOnlyRecordIDsList[index];
                columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                headerWithPKValues.Clear();
                foreach (var headerItem in headerItemList)
                {
                    TempValue = string.Empty;
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                    {
                        // A header missing from the record stores null for that key, not an empty
                        // string.
                        columnValueByHeader.TryGetValue(headerItem.LeftHeader, out TempValue);
                    }
                    headerWithPKValues.Add(headerItem, TempValue);
                }
                columnValue = getStatus(headerWithPKValues);
                // Left-only rows carry their one-based left line and no right line.
                list.Add(new Tuple<string, int?, int?>(columnValue, (recordID + 1), null));
            }

            //RightOnly
            int? lineMapping;
            // The same pairing rule applies here: the loop is bounded by filteredRightRecordIDs
            // and the ID is read from filteredRightRecordIDsList.
            for (index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int i = filteredRightRecordIDsList[index];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(i);
                columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(i), this.rightHeaders);
                TempValue = string.Empty;
                // The link is dropped for duplicates and non-unique joins even when a mapping
                // exists, so those rows always read their keys from the right file.
                lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents || !this.lineMappings.ContainsKey(i))) ? null : (int?)(this.lineMappings[i] + 1);
                Dictionary<string, string> leftRowValueByHeader = (lineMapping != null) ? this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders) : null;
                headerWithPKValues.Clear();
                foreach (var headerItem in headerItemList)
                {
                    TempValue = string.Empty;
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader) && (lineMapping != null))
                    {
                        leftRowValueByHeader.TryGetValue(headerItem.LeftHeader, out TempValue);
                    }
                    else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                    {
                        columnValueByHeader.TryGetValue(headerItem.RightHeader, out TempValue);
                    }
                    headerWithPKValues.Add(headerItem, TempValue);
                }
                columnValue = getStatus(headerWithPKValues);
                // Right rows carry the linked one-based left line, or null, plus their own
                // one-based right line.
                list.Add(new Tuple<string, int?, int?>(columnValue, lineMapping, (i + 1)));
            }
            return list;
        }

        /// <summary>
        /// Builds the same selection and line-number keys as
        /// GetExceptionStatusOnlyUnmatchedRecords, but each value is the "Y"/"N" approval flag. The
        /// two methods must stay in step if either selection rule changes.
        /// </summary>
        Dictionary<int, string> GetApprovalStatusValuesOnlyUnmatchedRecords()
        {
            var headerItemList = getPKHeadersList();
            var approvalStatus = new Dictionary<int, string>();
            string tempValue = string.Empty;
            string columnValue;
            //LeftOnly
            foreach (int recordID in this.leftOnlyRecordsIDs)
            {
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.leftNonUniqueJoins.Contains(recordID);
                bool isPresentInDiffs = false;
                bool isUnmatched = true;
                bool isInUnmatchedTemporarily = false;

                // With isUnmatched fixed at true and isInUnmatchedTemporarily at false, this
                // condition is true for every left-only record.
                if (!((!isDuplicate && !isNonUniqueJoin && !isPresentInDiffs)
                        && (!isUnmatched || (isUnmatched && isInUnmatchedTemporarily)))
                        || (!isUnmatched && isInUnmatchedTemporarily))
                {
                    var columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                    SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();
                    foreach (var headerItem in headerItemList)
                    {
                        tempValue = string.Empty;
                        if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                        {
                            columnValueByHeader.TryGetValue(headerItem.LeftHeader, out tempValue);
                        }
                        headerWithPKValues.Add(headerItem, tempValue);
                    }
                    columnValue = GetApprovalStatus(headerWithPKValues);
                    // The zero-based record ID becomes a one-based line key. Add throws on a
                    // repeat.
                    approvalStatus.Add(recordID + 1, columnValue);
                }
            }

            //RightOnly
            for (int i = this.rightHeaderRowsCount, to = this.rightParser.RecordCount - this.rightFooterRowsCount; i < to; i++)
            {
                // Only data rows between the header and footer rows are scanned, using the same
                // bounds as the exception-status variant.
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(i);
                bool isPresentInDiffs = this.diffsByPath.ContainsKey(i.ToString());
                // unmatchedRecordsIDs is consulted only when calculateStatusInOldWay is false.
                bool isUnmatched = calculateStatusInOldWay ? false : this.unmatchedRecordsIDs.Contains(i);

                if (isDuplicate || isNonUniqueJoin || isPresentInDiffs || isUnmatched)
                {
                    Dictionary<string, string> columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(i), this.rightHeaders);
                    tempValue = string.Empty;
                    int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                            || !this.lineMappings.ContainsKey(i))) ? null : (int?)this.lineMappings[i] + 1;
                    var leftRowValueByHeader = (lineMapping != null) ? this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders) : null;
                    SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

                    foreach (var headerItem in headerItemList)
                    {
                        tempValue = string.Empty;
                        if (!string.IsNullOrEmpty(headerItem.LeftHeader) && (lineMapping != null))
                        {
                            leftRowValueByHeader.TryGetValue(headerItem.LeftHeader, out tempValue);
                        }
                        else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                        {
                            columnValueByHeader.TryGetValue(headerItem.RightHeader, out tempValue);
                        }
                        headerWithPKValues.Add(headerItem, tempValue);
                    }
                    columnValue = GetApprovalStatus(headerWithPKValues);
                    // Unlinked rows go past the left line count, for example 10 left records and
                    // right index 0 give key 11.
                    approvalStatus.Add(lineMapping != null ? lineMapping.Value : leftParser.RecordCount + i + 1, columnValue);
                }
            }
            return approvalStatus;
        }

        /// <summary>
        /// Looks up the row's profile entry the same way GetExceptionStatus does, but reduces it to
        /// an approval flag.
        /// </summary>
        string GetApprovalStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> lookupMap = new SortedDictionary<string, string>();
            foreach (KeyValuePair<HeaderItem, string> headerWithPKValue in headerWithPKValues)
            {
                // Key names come from LeftHeaderForDataset, even for values that were read from
                // the right file.
                lookupMap[headerWithPKValue.Key.LeftHeaderForDataset] = headerWithPKValue.Value;
            }
            
            var profileEntry = new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, comparisonID, lookupMap, null);
            ProfileEntry x = null;
            this.currentProfile.ProfileEntries.TryGetValue(profileEntry, out x);
            // "Y" needs a found entry, a non-null ApprovalStatus and IsApproved all to be true.
            // Anything else, including no entry, gives "N".
            return (x != null && x.ApprovalStatus != null && x.ApprovalStatus.IsApproved) ? "Y" : "N";
        }

        /// <summary>
        /// Produces the left line-number column as text, in the grid's row order.
        /// </summary>
        List<Tuple<string, int?, int?>> GetLeftRowValues()
        {
            var list = new List<Tuple<string, int?, int?>>();
            //LeftOnly
            int index = 0;
            for (; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[index];
                // A left-only record shows its own one-based line, so record 0 shows "1".
                list.Add(new Tuple<string, int?, int?>((recordID + 1).ToString(), (recordID + 1), null));
            }

            //RightOnly
            int? lineMapping;
            for (index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int i = filteredRightRecordIDsList[index];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(i);
                lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents || !this.lineMappings.ContainsKey(i))) ? null : (int?)this.lineMappings[i] + 1;
                // A right row shows its linked left line. When there is no link it shows "0" and
                // the tuple's left line is null.
                list.Add(new Tuple<string, int?, int?>(lineMapping.HasValue ? lineMapping.ToString() : "0", lineMapping, (i + 1)));
            }
            return list;
        }



        /// <summary>
        /// Always returns an empty list, so this column gets no per-row values.
        /// </summary>
        List<Tuple<string, int?, int?>> GetCheckedOutByUserValues()
        {
            return new List<Tuple<string, int?, int?>>();
        }

        /// <summary>
        /// Produces the right line-number column as text, mirroring GetLeftRowValues.
        /// </summary>
        List<Tuple<string, int?, int?>> GetRightRowValues()
        {
            var list = new List<Tuple<string, int?, int?>>();

            //LeftOnly
            int index = 0;
            for (; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[index];
                // Left-only rows have no right line and show "0".
                list.Add(new Tuple<string, int?, int?>("0", (recordID + 1), null));
            }

            //RightOnly
            int? lineMapping;
            for (index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int i = filteredRightRecordIDsList[index];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(i);
                lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents || !this.lineMappings.ContainsKey(i))) ? null : (int?)this.lineMappings[i] + 1;
                // The right line is the zero-based index plus one, shown whether or not the row is
                // linked.
                list.Add(new Tuple<string, int?, int?>((i + 1).ToString(), lineMapping, (i + 1)));
            }
            return list;
        }

        /// <summary>
        /// This method will return the column value based on the column type. For right side, will return empty if value is not present in the left side
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        List<Tuple<string, int?, int?>> GetLeftValues(HeaderItem headerItem)
        {
            // Left-only rows come first and then right rows, matching the order of every other
            // column getter.
            var list = new List<Tuple<string, int?, int?>>();

            string columnValue;

            //LeftOnly
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[i];
                Dictionary<string, string> columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                columnValue = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    // A header absent from the record sets columnValue to null.
                    columnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                list.Add(new Tuple<string, int?, int?>(columnValue, (recordID + 1), null));
            }

            //RightOnly
            for (int i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                columnValue = string.Empty;
                int? lineMapping = null;
                // Only a right row with a usable link shows a left value. Duplicates, non-unique
                // joins and unmapped rows keep the empty string.
                if (!isDuplicate && !isNonUniqueJoin && lineMappingPresents && this.lineMappings.ContainsKey(recordID))
                {
                    lineMapping = this.lineMappings[recordID] + 1;
                    var tempRecordColumnValueByHeader = this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders);
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                    {
                        tempRecordColumnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                    }
                }
                // The tuple keeps the linked left line, which stays null when the conditions above
                // fail.
                list.Add(new Tuple<string, int?, int?>(columnValue, lineMapping, (recordID + 1)));
            }
            return list;
        }

        /// <summary>
        /// This method will return the column value based on the column type unique.
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        SortedSet<string> GetAllLeftValues(HeaderItem headerItem)
        {
            // Collects the distinct left values for the column across the filtered rows. SortedSet
            // keeps them ordered by the default string comparer.
            SortedSet<string> set = new SortedSet<string>();
            string columnValue;
            //LeftOnly
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[i];
                Dictionary<string, string> columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                columnValue = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                // Null values (a missing column) and empty values are dropped, so the set never
                // holds an empty entry.
                if (!set.Contains(columnValue) && !string.IsNullOrEmpty(columnValue))
                {
                    set.Add(columnValue);
                }
            }
            //RightOnly
            for (int i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                columnValue = string.Empty;
                int? lineMapping = null;
                // Right rows add a value only through a usable link to a left row, as in
                // GetLeftValues.
                if (!isDuplicate && !isNonUniqueJoin && lineMappingPresents && this.lineMappings.ContainsKey(recordID))
                {
                    lineMapping = this.lineMappings[recordID] + 1;
                    var tempRecordColumnValueByHeader = this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders);
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                    {
                        tempRecordColumnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                    }
                }
                // Unlinked right rows leave columnValue empty, so this check skips them.
                if (!set.Contains(columnValue) && !string.IsNullOrEmpty(columnValue))
                {
                    set.Add(columnValue);
                }
            }
            return set;
        }
        
        /// <summary>
        /// This method will return the column value based on the column type. For left side, will return empty if value is not present in the right side
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        List<Tuple<string, int?, int?>> GetRightValues(HeaderItem headerItem)
        {
            var list = new List<Tuple<string, int?, int?>>();

            string columnValue;

            //LeftOnly
            int i = 0;
            for (; i < filteredLeftOnlyRecordIDs.Count; i++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[i];
                // Left-only rows have no right-side value and get an empty string, keeping the row
                // count aligned with the other columns.
                list.Add(new Tuple<string, int?, int?>(string.Empty, (recordID + 1), null));
            }

            //RightOnly
            for (i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                columnValue = string.Empty;
                // The link is computed only so the tuple can report the left line. The value
                // itself always comes from the right record.
                int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                        || !this.lineMappings.ContainsKey(recordID))) ? null : (int?)this.lineMappings[recordID] + 1;
                var columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(recordID), this.rightHeaders);
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    // A blank RightHeader leaves the empty string, while a header absent from the
                    // record yields null.
                    columnValueByHeader.TryGetValue(headerItem.RightHeader, out columnValue);
                }
                // Each right row carries its linked left line, or null, and its one-based right
                // line.
                list.Add(new Tuple<string, int?, int?>(columnValue, lineMapping, (recordID + 1)));
            }
            return list;
        }

        /// <summary>
        /// This method will return the column value based on the column type unique.
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        SortedSet<string> GetAllRightValues(HeaderItem headerItem)
        {
            // Only right rows are scanned. Left-only rows contribute nothing here, because they
            // have no right-side value.
            SortedSet<string> set = new SortedSet<string>();
            string columnValue;
            //RightOnly
            for (int i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                columnValue = string.Empty;
                int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                        || !this.lineMappings.ContainsKey(recordID))) ? null : (int?)this.lineMappings[recordID] + 1;
                // The value is read straight from the right record under RightHeader.
                var columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(recordID), this.rightHeaders);
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.RightHeader, out columnValue);
                }
                // Null and empty values are excluded, and duplicates collapse into one entry.
                if (!set.Contains(columnValue) && !string.IsNullOrEmpty(columnValue))
                {
                    set.Add(columnValue);
                }
            }
            return set;
        }

        /// <summary>
        /// This method will return the column value based on the column type. 
        /// Left side will come from leftParser, right side will come from rightParser.
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        List<Tuple<string, int?, int?>> GetPKValues(HeaderItem headerItem)
        {
            // Produces a key column. For a right row with a usable link and a left header name,
            // the value comes from the linked left row, not from the right file.
            var list = new List<Tuple<string, int?, int?>>();

            string columnValue = string.Empty;
            //LeftOnly
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[i];
                columnValue = string.Empty;
                // Left-only rows read the key from their own record by LeftHeader.
                var columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                list.Add(new Tuple<string, int?, int?>(columnValue, (recordID + 1), null));
            }

            //RightOnly
            for (int i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                var columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(recordID), this.rightHeaders);
                columnValue = string.Empty;
                // The same link rule as the status methods, so the values shown here match the key
                // values used for the profile lookup.
                int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                        || !this.lineMappings.ContainsKey(recordID))) ? null : (int?)this.lineMappings[recordID] + 1;
                var leftValueByHeader = (lineMapping != null) ? this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders) : null;
                // Reading from the left row first, and falling back to RightHeader, mirrors how
                // GetApprovalStatus builds its key. This keeps the displayed keys and the stored
                // keys in agreement.
                if (!string.IsNullOrEmpty(headerItem.LeftHeader) && (lineMapping != null))
                {
                    leftValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.RightHeader, out columnValue);
                }
                // A missing header on either side yields null, and an unusable header pair leaves
                // the empty string.
                list.Add(new Tuple<string, int?, int?>(columnValue, lineMapping, (recordID + 1)));
            }
            return list;
        }

        /// <summary>
        /// This method will return the column value based on the column type unique. 
        /// Left side values will come from leftParser, right side values will come from rightParser.
        /// </summary>
        /// <param name="headerItem"></param>
        /// <returns></returns>
        SortedSet<string> GetAllPKValues(HeaderItem headerItem)
        {
            // Collects the distinct key values using the same source rules as GetPKValues, for
            // both left-only and right rows.
            SortedSet<string> set = new SortedSet<string>();
            string columnValue = string.Empty;
            //LeftOnly
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++)
            {
                int recordID = filteredLeftOnlyRecordIDsList[i];
                columnValue = string.Empty;
                var columnValueByHeader = getRecordFromString(this.leftParser.GetRecord(recordID), this.leftHeaders);
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                if (!set.Contains(columnValue) && !string.IsNullOrEmpty(columnValue))
                {
                    set.Add(columnValue);
                }
            }

            //RightOnly
            for (int i = 0; i < filteredRightRecordIDs.Count; i++)
            {
                int recordID = filteredRightRecordIDsList[i];
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(recordID);
                bool isNonUniqueJoin = this.rightNonUniqueJoins.Contains(recordID);
                var columnValueByHeader = getRecordFromString(this.rightParser.GetRecord(recordID), this.rightHeaders);
                columnValue = string.Empty;
                int? lineMapping = ((isDuplicate || isNonUniqueJoin || !lineMappingPresents
                                        || !this.lineMappings.ContainsKey(recordID))) ? null : (int?)this.lineMappings[recordID] + 1;
                var leftValueByHeader = (lineMapping != null) ? this.getRecordFromString(this.leftParser.GetRecord(lineMapping.Value - 1), this.leftHeaders) : null;
                // A linked row with a left header name reads from the left record. Otherwise the
                // right record is read under RightHeader.
                if (!string.IsNullOrEmpty(headerItem.LeftHeader) && (lineMapping != null))
                {
                    leftValueByHeader.TryGetValue(headerItem.LeftHeader, out columnValue);
                }
                else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    columnValueByHeader.TryGetValue(headerItem.RightHeader, out columnValue);
                }
                // Null and empty keys are skipped, so rows without a readable key add nothing.
                if (!set.Contains(columnValue) && !string.IsNullOrEmpty(columnValue))
                {
                    set.Add(columnValue);
                }
            }
            // The set is ordered by the default string comparer and holds each value once.
            return set;
        }
    }
}
