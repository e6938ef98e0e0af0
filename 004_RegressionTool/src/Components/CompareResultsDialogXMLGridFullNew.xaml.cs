/*
 * Builds the per-row column data for a paged grid that compares two XML record sets, left and
 * right. Each list-producing method walks the same two sequences in the same order: first the
 * filtered left records (matched or left only), then the filtered right-only records. For each row
 * it emits a tuple of display text, 1-based left row number and 1-based right row number, with
 * null where a side has no row, so columns built by different methods line up row by row. Records
 * are read through the left and right paged readers, and a left record's partner comes from
 * leftToRightRecordsMapping. Exception and approval text is looked up in the current mismatch
 * profile from the record's primary-key values. The two OnlyUnmatchedRecords variants cover all
 * records rather than the filtered view and key their results by a single row number.
 */
using Ionic.Zip;
using static RegressionTool.MismatchesProfileParser;
using Newtonsoft.Json;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace RegressionTool.Components
{
    public partial class XMLGridComparisonDialogFullNew : UserControl, IMultiComparisonResultsDialog
    {
        #region GetTemplateData

        /// <summary>
        /// Computes the comparison status text for every row in the filtered view. The status chain
        /// has a fixed precedence: Duplicate, then Non-unique join, then Left only or Right only,
        /// then Unmatched, then Matched within tolerance, and otherwise Matched. A record in
        /// several sets therefore shows only the first label that applies.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetStatusValues()
        {
            var returnVal = new List<Tuple<string, int?, int?>>();

            string status = string.Empty;
            bool isDuplicate;
            bool isNonUniqueJoin;
            bool isLeftOnlyRecord;
            bool unmatchedRecord;
            bool matchedWithinToleranceRecord;

            // These two flags say which sides hold a row for the current record. They feed the
            // shared status chain, so the same expression serves both loops.
            bool isLeftRecord;
            bool isRightRecord;

            // The loop bound comes from filteredLeftRecordIDs.Count, but positions are read from
            // filteredLeftRecordIDsList, so the list must hold at least that many entries or the
            // indexer fails.
            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                // recordIndex is the 0-based record number in the left reader, not the row's
                // position in the grid.
                var recordIndex = filteredLeftRecordIDsList[i];

                isDuplicate = leftDuplicateRecordsIDs.Contains(recordIndex);
                isNonUniqueJoin = leftNonUniqueJoins.Contains(recordIndex);
                isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                 
                // When calculateStatusInOldWay is set, both flags are forced false. A left record
                // that is not a duplicate, non-unique join or left only then falls through to
                // "Matched", even if it appears in unmatchedRecordsIDs.
                unmatchedRecord = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(recordIndex) : false;
                matchedWithinToleranceRecord = !calculateStatusInOldWay ? matchedWithinToleranceRecordsIDs.Contains(recordIndex) : false;

                // -1 marks a record with no partner. The mapping is consulted only for records not
                // flagged as left only.
                int rightRecordIndex = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;

                isLeftRecord = true;
                isRightRecord = !isLeftOnlyRecord;              

                // isLeftRecord is always true in this loop, so "Right only" cannot be produced
                // here. For example, a record that is both in leftOnlyRecordIDs and in
                // leftNonUniqueJoins shows "Non-unique join", not "Left only".
                status = isDuplicate ? "Duplicate"
                    : isNonUniqueJoin ? "Non-unique join"
                    : (isLeftRecord && !isRightRecord) ? "Left only"
                    : (!isLeftRecord && isRightRecord) ? "Right only"
                    : unmatchedRecord ? "Unmatched"
                    : matchedWithinToleranceRecord ? "Matched within tolerance"
                    : "Matched";

                // Both row numbers are shifted to 1-based. Left record 0 matched to right record 4
                // yields (status, 1, 5), while a left-only left record 0 yields (status, 1, null).
                returnVal.Add(new Tuple<string, int?, int?>(status, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordIndex + 1));
            }

            // Right-only rows are appended after all left rows. Because isLeftRecord is false and
            // isRightRecord is true, the chain can only yield Duplicate, Non-unique join or Right
            // only.
            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];

                isDuplicate = rightDuplicateRecordsIDs.Contains(recordIndex);
                isNonUniqueJoin = rightNonUniqueJoins.Contains(recordIndex);

                unmatchedRecord = false;
                matchedWithinToleranceRecord = false;

                isLeftRecord = false;
                isRightRecord = true;

                status = isDuplicate ? "Duplicate"
                    : isNonUniqueJoin ? "Non-unique join"
                    : (isLeftRecord && !isRightRecord) ? "Left only"
                    : (!isLeftRecord && isRightRecord) ? "Right only"
                    : unmatchedRecord ? "Unmatched"
                    : matchedWithinToleranceRecord ? "Matched within tolerance"
                    : "Matched";

                // The left row number is null because a right-only row has no left record.
                returnVal.Add(new Tuple<string, int?, int?>(status, null, recordIndex + 1));
            }

            return returnVal;
        }

        /// <summary>
        /// Applies the same status rule as GetStatusValues to one filtered left row. index is a
        /// position in filteredLeftRecordIDsList, not a record number. The "Right only" branch is
        /// left out because it cannot be reached for a left record. GetExceptionStatusValues uses
        /// the result to decide whether a profile lookup is needed.
        /// </summary>
        private string GetStatusValueInFilteredLeftRecord(int index)
        {
            string status = string.Empty;
            bool isDuplicate;
            bool isNonUniqueJoin;
            bool isLeftOnlyRecord;
            bool unmatchedRecord;
            bool matchedWithinToleranceRecord;

            bool isLeftRecord;
            bool isRightRecord;

            var recordIndex = filteredLeftRecordIDsList[index];

            isDuplicate = leftDuplicateRecordsIDs.Contains(recordIndex);
            isNonUniqueJoin = leftNonUniqueJoins.Contains(recordIndex);
            isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);

            unmatchedRecord = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(recordIndex) : false;
            matchedWithinToleranceRecord = !calculateStatusInOldWay ? matchedWithinToleranceRecordsIDs.Contains(recordIndex) : false;
            
            isLeftRecord = true;
            isRightRecord = !isLeftOnlyRecord;

            return isDuplicate ? "Duplicate"
                    : isNonUniqueJoin ? "Non-unique join"
                    : (isLeftRecord && !isRightRecord) ? "Left only"
                    : unmatchedRecord ? "Unmatched"
                    : matchedWithinToleranceRecord ? "Matched within tolerance"
                    : "Matched";
        }
        
        /// <summary>
        /// Produces the exception-status column for the filtered view. Rows whose status is Matched
        /// or Matched within tolerance get fixed labels. Every other row, including all right-only
        /// rows, is resolved against the current profile through its primary-key values.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetExceptionStatusValues()
        {
            var returnVal = new List<Tuple<string, int?, int?>>();
            // The primary-key header list is fetched once and reused for every row.
            var pkHeaders = getPKHeadersList();

            string exceptionStatus;
            string value = string.Empty;
            // One sorted map is reused for all rows and cleared before each record, so no key
            // values carry over from the previous row.
            SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                var leftRecord = leftPagedXMLReader.GetParsedRecord(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                // When there is no partner, an empty dictionary is used, so right-side lookups
                // simply find nothing.
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    // Key values prefer the left physical column. The right physical column is
                    // read only when the header has no left column and a partner exists. Otherwise
                    // the value keeps the empty string set above.
                    if (!string.IsNullOrEmpty(item.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(item.LeftPhysicalHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    // SortedDictionary.Add throws on a duplicate key, so pkHeaders must not
                    // contain the same HeaderItem twice.
                    headerWithPKValues.Add(item, value);
                }
                // Passes i, the filtered position, which is the argument
                // GetStatusValueInFilteredLeftRecord expects, rather than recordIndex.
                var statusValue = GetStatusValueInFilteredLeftRecord(i);

                // Matched rows never reach the profile. Only duplicate, non-unique, left-only or
                // unmatched rows get a profile-based status.
                if (statusValue == "Matched within tolerance" || statusValue == "Matched")
                {
                    exceptionStatus = statusValue == "Matched within tolerance" ? "MATCHED_WITHIN_TOLERANCE" : "MATCHED";
                }
                else
                {
                    exceptionStatus = GetExceptionStatus(headerWithPKValues);
                }

                returnVal.Add(new Tuple<string, int?, int?>(exceptionStatus, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            // Right-only rows have no left record, so only right physical columns contribute key
            // values. Headers with only a left column keep an empty value.
            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(recordIndex);

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (recordIndex != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                // Right-only rows skip the status check and always get a profile-based exception
                // status.
                exceptionStatus = GetExceptionStatus(headerWithPKValues);

                returnVal.Add(new Tuple<string, int?, int?>(exceptionStatus, null, recordIndex + 1));
            }

            return returnVal;
        }

        /// <summary>
        /// Maps a row key to an exception status across all records, not just the filtered view.
        /// Left record i gets key i + 1. Right-only record r gets key leftRecordCount + r + 1; with
        /// 10 left records, right-only record 3 gets key 14. Because of this offset, left and right
        /// keys never collide.
        /// </summary>
        private Dictionary<int, string> GetExceptionStatusOnlyUnmatchedRecords()
        {
            bool unmatchedRecord;
            bool isLeftOnlyRecord;
            bool isDuplicate;
            bool isNonUniqueJoin;
            bool isLeftRecord;
            bool isRightRecord;

            var pkHeaders = getPKHeadersList();

            var returnVal = new Dictionary<int, string>();

            string value = string.Empty;
            string exceptionStatus;
            SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

            for (int i = 0, ii = leftPagedXMLReader.RecordCount; i < ii; i++)
            {
                // With startWithMismatchesOnly, left records in none of the problem or tolerance
                // sets are skipped before any flags are computed.
                if (startWithMismatchesOnly
                    && !unmatchedRecordsIDs.Contains(i)
                    && !leftOnlyRecordIDs.Contains(i)
                    && !leftDuplicateRecordsIDs.Contains(i)
                    && !leftNonUniqueJoins.Contains(i)
                    && !matchedWithinToleranceRecordsIDs.Contains(i))
                {
                    continue;
                }

                isLeftOnlyRecord = leftOnlyRecordIDs.Contains(i);
                isDuplicate = leftDuplicateRecordsIDs.Contains(i);
                isNonUniqueJoin = leftNonUniqueJoins.Contains(i);
                // In the old calculation mode unmatched is always false, so only duplicate,
                // non-unique-join and left-only left records survive the next check.
                unmatchedRecord = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(i) : false;

                isLeftRecord = true;
                isRightRecord = !isLeftOnlyRecord;

                // With isLeftRecord true, this condition skips records that are not duplicates,
                // not non-unique joins, not left only and not unmatched. Matched-within-tolerance
                // records are therefore dropped here, even though the earlier check let them
                // through.
                if ((!isDuplicate && !isNonUniqueJoin && (!isLeftRecord || isRightRecord))
                    && !(!isLeftRecord && isRightRecord)
                    && !unmatchedRecord)
                {
                    continue;
                }

                var leftRecord = leftPagedXMLReader.GetParsedRecord(i);
                // The partner index is needed only for the right physical fallback when building
                // key values.
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[i] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(item.LeftPhysicalHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                exceptionStatus = GetExceptionStatus(headerWithPKValues);

                returnVal.Add(i + 1, exceptionStatus);
            }

            // Iterates the full rightOnlyRecordIDs set, not filteredRightOnlyRecordIDs, matching
            // the unfiltered scan of left records above.
            foreach (var rightOnlyRecordInd in rightOnlyRecordIDs)
            {
                isDuplicate = rightDuplicateRecordsIDs.Contains(rightOnlyRecordInd);
                isNonUniqueJoin = rightNonUniqueJoins.Contains(rightOnlyRecordInd);
                unmatchedRecord = false;
              
                isLeftRecord = false;
                isRightRecord = true;
       
                // With isLeftRecord false and isRightRecord true, the middle term is false. The
                // whole condition is therefore false, and no right-only record is skipped.
                if (!(!isDuplicate && !isNonUniqueJoin && (!isLeftRecord || isRightRecord))
                    && !(!isLeftRecord && isRightRecord)
                    && !unmatchedRecord)
                {
                    continue;
                }

                var rightRecord = rightPagedXMLReader.GetParsedRecord(rightOnlyRecordInd);

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightOnlyRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                exceptionStatus = GetExceptionStatus(headerWithPKValues);

                // The offset by the left record count places right-only keys after every left key.
                returnVal.Add(leftPagedXMLReader.RecordCount + rightOnlyRecordInd + 1, exceptionStatus);
            }

            return returnVal;
        }

        /// <summary>
        /// Resolves one row's exception status from its primary-key values. Values are re-keyed by
        /// LeftHeaderForDataset; if two headers share that name, the later one in HeaderItem order
        /// overwrites the earlier. A probe entry is then built and looked up in ProfileEntries, and
        /// whether it matches a stored entry depends on how ProfileEntry compares.
        /// </summary>
        private string GetExceptionStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> columnWithPKValues = new SortedDictionary<string, string>();
            foreach (var item in headerWithPKValues)
            {
                columnWithPKValues[item.Key.LeftHeaderForDataset] = item.Value;
            }

            // The probe's entry type and the trailing null only shape the lookup key. The stored
            // entry, if any, supplies the real type.
            ProfileEntry keyToFind = new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, comparisonID, columnWithPKValues, null);

            ProfileEntry foundEntryForKey = null;
            currentProfile.ProfileEntries.TryGetValue(keyToFind, out foundEntryForKey);
            // No stored entry gives "MISMATCH", a NOT_REVIEWED entry gives "UNEXPECTED", and any
            // other entry gives its EntryType name as text.
            return foundEntryForKey != null ? (foundEntryForKey.EntryType == EntryType.NOT_REVIEWED ? "UNEXPECTED" : foundEntryForKey.EntryType.ToString()) : "MISMATCH";
        }

        /// <summary>
        /// Produces the approval column for the filtered view. Unlike the exception column, every
        /// row, matched ones included, goes through the profile lookup. Key values are gathered
        /// with the same left-then-right physical column preference.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetApprovalStatusValues()
        {
            var returnVal = new List<Tuple<string, int?, int?>>();
            var pkHeaders = getPKHeadersList();

            string approvalStatus;
            string value = string.Empty;
            SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                var leftRecord = leftPagedXMLReader.GetParsedRecord(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(item.LeftPhysicalHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    // The same duplicate-key rule applies here as in the exception lookup:
                    // repeated HeaderItems would make Add throw.
                    headerWithPKValues.Add(item, value);
                }

                approvalStatus = GetApprovalStatus(headerWithPKValues);

                returnVal.Add(new Tuple<string, int?, int?>(approvalStatus, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            // Right-only rows build their key from right physical columns only.
            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(recordIndex);

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (recordIndex != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                approvalStatus = GetApprovalStatus(headerWithPKValues);

                returnVal.Add(new Tuple<string, int?, int?>(approvalStatus, null, recordIndex + 1));
            }

            return returnVal;
        }
        
        /// <summary>
        /// Same scan, filters and row-key scheme as GetExceptionStatusOnlyUnmatchedRecords, but
        /// each kept row maps to "Y" or "N". Left record i gets key i + 1, and right-only record r
        /// gets key leftRecordCount + r + 1.
        /// </summary>
        private Dictionary<int, string> GetApprovalStatusValuesOnlyUnmatchedRecords()
        {
            bool unmatchedRecord;
            bool isLeftOnlyRecord;
            bool isDuplicate;
            bool isNonUniqueJoin;
            bool isLeftRecord;
            bool isRightRecord;

            var pkHeaders = getPKHeadersList();

            var returnVal = new Dictionary<int, string>();

            string value = string.Empty;
            string approvalStatus;
            SortedDictionary<HeaderItem, string> headerWithPKValues = new SortedDictionary<HeaderItem, string>();

            for (int i = 0, ii = leftPagedXMLReader.RecordCount; i < ii; i++)
            {
                if (startWithMismatchesOnly
                    && !unmatchedRecordsIDs.Contains(i)
                    && !leftOnlyRecordIDs.Contains(i)
                    && !leftDuplicateRecordsIDs.Contains(i)
                    && !leftNonUniqueJoins.Contains(i)
                    && !matchedWithinToleranceRecordsIDs.Contains(i))
                {
                    continue;
                }

                isLeftOnlyRecord = leftOnlyRecordIDs.Contains(i);
                isDuplicate = leftDuplicateRecordsIDs.Contains(i);
                isNonUniqueJoin = leftNonUniqueJoins.Contains(i);
                unmatchedRecord = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(i) : false;
             
                isLeftRecord = true;
                isRightRecord = !isLeftOnlyRecord;

                // Keeps only duplicate, non-unique-join, left-only or unmatched left records.
                // Matched and matched-within-tolerance records are skipped.
                if ((!isDuplicate && !isNonUniqueJoin && (!isLeftRecord || isRightRecord))
                    && !(!isLeftRecord && isRightRecord)
                    && !unmatchedRecord)
                {
                    continue;
                }

                var leftRecord = leftPagedXMLReader.GetParsedRecord(i);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[i] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(item.LeftPhysicalHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                approvalStatus = GetApprovalStatus(headerWithPKValues);

                returnVal.Add(i + 1, approvalStatus);
            }

            foreach (var rightOnlyRecordInd in rightOnlyRecordIDs)
            {
               
                isDuplicate = rightDuplicateRecordsIDs.Contains(rightOnlyRecordInd);
                isNonUniqueJoin = rightNonUniqueJoins.Contains(rightOnlyRecordInd);
                unmatchedRecord = false;
               
                isLeftRecord = false;
                isRightRecord = true;

                // This condition is always false for right-only records, so every entry in
                // rightOnlyRecordIDs is included.
                if (!(!isDuplicate && !isNonUniqueJoin && (!isLeftRecord || isRightRecord))
                    && !(!isLeftRecord && isRightRecord)
                    && !unmatchedRecord)
                {
                    continue;
                }

                var rightRecord = rightPagedXMLReader.GetParsedRecord(rightOnlyRecordInd);

                headerWithPKValues.Clear();

                foreach (HeaderItem item in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(item.RightPhysicalHeader))
                    {
                        if (rightOnlyRecordInd != -1)
                        {
                            rightRecord.TryGetValue(item.RightPhysicalHeader, out value);
                        }
                    }
                    headerWithPKValues.Add(item, value);
                }

                approvalStatus = GetApprovalStatus(headerWithPKValues);

                returnVal.Add(leftPagedXMLReader.RecordCount + rightOnlyRecordInd + 1, approvalStatus);
            }

            return returnVal;
        }

        /// <summary>
        /// Returns "Y" only when a profile entry exists, its ApprovalStatus is not null and
        /// IsApproved is true. Every other case, including a row with no entry, returns "N". The
        /// probe is keyed the same way as in GetExceptionStatus.
        /// </summary>
        private string GetApprovalStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> columnWithPKValues = new SortedDictionary<string, string>();
            foreach (var item in headerWithPKValues)
            {
                columnWithPKValues[item.Key.LeftHeaderForDataset] = item.Value;
            }

            ProfileEntry keyToFind = new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, comparisonID, columnWithPKValues, null);

            ProfileEntry foundEntryForKey = null;
            currentProfile.ProfileEntries.TryGetValue(keyToFind, out foundEntryForKey);
            var approvalStatus = foundEntryForKey != null ? foundEntryForKey.ApprovalStatus : null;
            return (approvalStatus != null ? approvalStatus.IsApproved : false) ? "Y" : "N";
        }

        /// <summary>
        /// Row-number column for the left side. Filtered left rows show their own 1-based left
        /// number; right-only rows show "0" because they have no left row.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetLeftRowValues()
        {
            var returnVal = new List<Tuple<string, int?, int?>>();
            
            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];
                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                returnVal.Add(new Tuple<string, int?, int?>((recordIndex + 1).ToString(), recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {               
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                returnVal.Add(new Tuple<string, int?, int?>("0", null, recordIndex + 1));
            }

            return returnVal;
        }
        
        /// <summary>
        /// Row-number column for the right side. A matched left row shows its partner's 1-based
        /// number, a left-only row shows "0", and a right-only row shows its own number.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetRightRowValues()
        {
            var returnVal = new List<Tuple<string, int?, int?>>();

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];
                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                returnVal.Add(new Tuple<string, int?, int?>(!isLeftOnlyRecord ? (rightRecordInd + 1).ToString() : "0", recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];              
                returnVal.Add(new Tuple<string, int?, int?>((recordIndex + 1).ToString(), null, recordIndex + 1));
            }

            return returnVal;
        }

        /// <summary>
        /// Cell values for one column on the left side, read by LeftHeader rather than the physical
        /// header used for primary keys. Right-only rows get an empty string.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetLeftValues(HeaderItem headerItem)
        {
            var returnVal = new List<Tuple<string, int?, int?>>();

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                var leftRecord = leftPagedXMLReader.GetParsedRecord(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;

                string value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }

                returnVal.Add(new Tuple<string, int?, int?>(value, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                returnVal.Add(new Tuple<string, int?, int?>(string.Empty, null, recordIndex + 1));
            }

            return returnVal;
        }

        /// <summary>
        /// Collects the distinct non-empty values of one left column over the filtered left rows
        /// only; right-only rows add nothing. The set orders them with the default string comparer.
        /// </summary>
        private SortedSet<string> GetAllLeftValues(HeaderItem headerItem)
        {
            var left = new SortedSet<string>();

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                var leftRecord = leftPagedXMLReader.GetParsedRecord(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;

                string value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }

                // Null and empty values are left out, so a column with no data yields an empty
                // set.
                if (!left.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    left.Add(value);
                }
            }

            return left;
        }

        /// <summary>
        /// Cell values for one column on the right side, read by RightHeader. Matched left rows
        /// show their partner's value, left-only rows show an empty string, and right-only rows
        /// read their own record.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetRightValues(HeaderItem headerItem)
        {
            var returnVal = new List<Tuple<string, int?, int?>>();

            string value;

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    // A left-only row has no partner, so its right cell stays empty.
                    if (!isLeftOnlyRecord)
                    {
                        rightRecord.TryGetValue(headerItem.RightHeader, out value);
                    }
                }

                returnVal.Add(new Tuple<string, int?, int?>(value, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(recordIndex);

                value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }

                returnVal.Add(new Tuple<string, int?, int?>(value, null, recordIndex + 1));
            }

            return returnVal;
        }

        /// <summary>
        /// Distinct non-empty values of one right column, gathered from the partners of filtered
        /// left rows and then from filtered right-only rows. Left-only rows contribute nothing.
        /// </summary>
        private SortedSet<string> GetAllRightValues(HeaderItem headerItem)
        {
            var right = new SortedSet<string>();

            string value;

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    if (!isLeftOnlyRecord)
                    {
                        rightRecord.TryGetValue(headerItem.RightHeader, out value);
                    }
                }

                // A value already present, or one that is null or empty, is not added.
                if (!right.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    right.Add(value);
                }
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(recordIndex);

                value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }

                if (!right.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    right.Add(value);
                }
            }

            return right;
        }


        /// <summary>
        /// Primary-key column values for each row. They use the same physical-column preference as
        /// the exception and approval lookups, so the grid shows the values that profile matching
        /// is based on.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetPKValues(HeaderItem headerItem)
        {
            var returnVal = new List<Tuple<string, int?, int?>>();
            string value = string.Empty;

            for (int i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                var recordIndex = filteredLeftRecordIDsList[i];

                bool isLeftOnlyRecord = leftOnlyRecordIDs.Contains(recordIndex);
                var leftRecord = leftPagedXMLReader.GetParsedRecord(recordIndex);
                int rightRecordInd = !isLeftOnlyRecord ? leftToRightRecordsMapping[recordIndex] : -1;
                var rightRecord = rightRecordInd != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordInd) : new Dictionary<string, string>();

                value = string.Empty;

                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out value);
                }
                else if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    if (rightRecordInd != -1)
                    {
                        rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                    }
                }

                // If the lookup leaves value null, the cell becomes an empty string instead of
                // null.
                returnVal.Add(new Tuple<string, int?, int?>(value ?? string.Empty, recordIndex + 1, isLeftOnlyRecord ? (int?)null : rightRecordInd + 1));
            }

            for (int i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                var recordIndex = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(recordIndex);

                value = string.Empty;

                // For right-only rows, only the right physical column can supply a key value. A
                // header with only a left column shows empty.
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    if (recordIndex != -1)
                    {
                        rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                    }
                }

                returnVal.Add(new Tuple<string, int?, int?>(value ?? string.Empty, null, recordIndex + 1));
            }

            return returnVal;
        }

        #endregion
    }
}
