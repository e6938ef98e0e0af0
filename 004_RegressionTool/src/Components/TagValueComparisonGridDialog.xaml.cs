/*
 * Builds per-row columns for a grid that compares a left and a right parsed dataset: status
 * strings looked up in the current mismatches profile, and row numbers or field values for export.
 * Each builder walks left-only records first and then right records. A right record borrows a left
 * record through lineMappings unless it is a duplicate or a non-unique join. Status lookups turn a
 * row's primary-key values into a key dictionary and probe currentProfile.ProfileEntries with a
 * NOT_REVIEWED ROW entry for comparisonID. Row numbers in the results are one-based, while parser
 * calls take zero-based indexes.
 */
using static RegressionTool.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for TagValueComparisonGridDialog.xaml
    /// </summary>
    public partial class TagValueComparisonGridDialog : UserControl, IMultiComparisonResultsDialog
    {
        #region Exception Status

        /// <summary>
        /// Maps a one-based row number to an exception status, ignoring the grid filters. It covers
        /// every left-only record and every right body row that is a duplicate, a non-unique join,
        /// has diffs or is unmatched. Dictionary.Add throws on a repeated number. So two right rows
        /// paired with the same left record, or a paired number equal to a left-only number, would
        /// throw here.
        /// </summary>
        private Dictionary<int, string> GetExceptionStatusOnlyUnmatchedRecords()
        {
            // Only primary-key headers take part in the profile key built for each row.
            List<HeaderItem> headerItems = getPKHeadersList();
            Dictionary<int, string> exceptionStatusValues = new Dictionary<int, string>();
            string value = string.Empty;
            string exceptionStatus;
            int finalLeftRecordIndex;
            // One dictionary is reused for every record and cleared before it is filled. Because
            // it is sorted by HeaderItem, HeaderItem must be orderable by the default comparer. A
            // header repeated in the list would make Add throw.
            SortedDictionary<HeaderItem, string> headerValueDictionary = new SortedDictionary<HeaderItem, string>();

            foreach (int leftOnlyIndex in leftOnlyRecordsIDs)
            {

                // Duplicate and non-unique-join flags are checked so such records are included
                // even when the filter term below is false.
                bool isLeftDuplicate = leftDuplicateRecordsIDs.Contains(leftOnlyIndex);
                bool isLeftNonUniqueJoin = leftNonUniqueJoins.Contains(leftOnlyIndex);

                // With these two flags set as they are, the second half of the test below is true,
                // so every left-only record is included whatever its duplicate or join state.
                bool isAnythingFilterOn = true;
                bool isOnlyLeftFilteringOn = false;

                bool shouldDisplayLeftRecord = (isLeftDuplicate || isLeftNonUniqueJoin) ||
                                     ((isAnythingFilterOn && !isOnlyLeftFilteringOn) || (!isAnythingFilterOn && isOnlyLeftFilteringOn));
                if (!shouldDisplayLeftRecord)
                    continue;

                // GetRecord takes the zero-based index; the key stored below adds one to it.
                var leftRecord = leftParser.GetRecord(leftOnlyIndex);
                headerValueDictionary.Clear();
                foreach (HeaderItem leftHeader in headerItems)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(leftHeader.LeftHeader))
                    {
                        // A header missing from the record leaves value at the string default,
                        // null, per the IDictionary contract, so null rather than empty text is
                        // stored.
                        leftRecord.TryGetValue(leftHeader.LeftHeader, out value);
                    }
                    headerValueDictionary.Add(leftHeader, value);
                }

                // The status comes from the profile entry matching these key values, not from the
                // record's other fields.
                exceptionStatus = GetExceptionStatus(headerValueDictionary);
                finalLeftRecordIndex = leftOnlyIndex + 1;
                exceptionStatusValues.Add(finalLeftRecordIndex, exceptionStatus);
            }

            // Walks only body rows. With 12 records, 1 header row and 1 footer row, rightIndex
            // runs from 1 to 10.
            for (int rightIndex = rightHeaderRowsCount; rightIndex < rightParser.RecordCount - rightFooterRowsCount; rightIndex++)
            {
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                // diffsByPath is keyed by the right index as text, so index 7 is looked up as "7".
                bool isDiffBetweenRecords = diffsByPath.ContainsKey(rightIndex + "");
                // When calculateStatusInOldWay is set, membership in unmatchedRecordsIDs alone no
                // longer brings a row into the result.
                bool isUnmatched = !calculateStatusInOldWay && unmatchedRecordsIDs.Contains(rightIndex);

                // A right row that matches none of the four conditions is treated as equal to its
                // partner and is left out.
                bool shouldDisplayAsDiffRecord = (isRightDuplicate || isRightNonUniqueJoin || isDiffBetweenRecords || isUnmatched);
                if (!shouldDisplayAsDiffRecord) continue;

                var rightRecord = rightParser.GetRecord(rightIndex);
                value = string.Empty;
                // A duplicate or non-unique-join right row is never paired, since it has no single
                // left partner. Otherwise lineMappings gives the zero-based left index, which is
                // made one-based here: left 4 becomes 5.
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                // Subtracting one undoes the shift above so the left record can be fetched.
                IDictionary<string, string> mappedLeftRecord = mappedLeftRecordIndex != null ? leftParser.GetRecord(mappedLeftRecordIndex.Value - 1) : null;
                headerValueDictionary.Clear();
                foreach (HeaderItem headerItem in headerItems)
                {
                    value = string.Empty;
                    // For a paired row the left value wins for any header that has a left name.
                    // The right value is used only when the row is unpaired or the header has no
                    // left name, so a paired row gets the same key as its left record.
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader) && mappedLeftRecordIndex != null)
                    {
                        mappedLeftRecord.TryGetValue(headerItem.LeftHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                    {
                        rightRecord.TryGetValue(headerItem.RightHeader, out value);
                    }
                    headerValueDictionary.Add(headerItem, value);
                }

                exceptionStatus = GetExceptionStatus(headerValueDictionary);
                // Unpaired right rows are numbered past the left records: with 10 left records,
                // right index 3 becomes 10 + 3 + 1 = 14. Paired rows reuse the left row number.
                finalLeftRecordIndex = mappedLeftRecordIndex != null ? mappedLeftRecordIndex.Value : (leftParser.RecordCount + rightIndex + 1);
                exceptionStatusValues.Add(finalLeftRecordIndex, exceptionStatus);
            }

            return exceptionStatusValues;
        }

        /// <summary>
        /// Returns "SUCCESS" when the profile has no entry for the row key, "DIFF" when the entry
        /// is still NOT_REVIEWED, and otherwise the entry type's name.
        /// </summary>
        private string GetExceptionStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> headerValueDictionary = new SortedDictionary<string, string>();

            foreach (var item in headerWithPKValues)
            {
                // Keys are re-expressed by LeftHeaderForDataset. Two headers with the same dataset
                // name collapse to one key, and the later one in HeaderItem order wins.
                headerValueDictionary[item.Key.LeftHeaderForDataset] = item.Value;
            }

            // The probe entry is only a lookup key. Which of its fields take part in matching is
            // decided by ProfileEntry's equality.
            var mockEntry = new MismatchesProfileParser.ProfileEntry(
               MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, headerValueDictionary, null);

            MismatchesProfileParser.ProfileEntry entry = null;

            // The stored entry equal to the probe supplies the type read below; entry stays null
            // when nothing matches.
            currentProfile.ProfileEntries.TryGetValue(mockEntry, out entry);

            return entry != null ?
                (entry.EntryType == MismatchesProfileParser.EntryType.NOT_REVIEWED ?
                    "DIFF"
                    : entry.EntryType.ToString())
                : "SUCCESS";
        }
        #endregion
        #region Approval Status
        //Approval Status as multiple key for pks
        private List<Tuple<string, int?, int?>> GetApprovalStatusValues(Func<SortedDictionary<HeaderItem, string>, string> getStatus = null)
        {
            // Produces one tuple per grid row: the status, the one-based left number or null, and
            // the one-based right number or null. A caller may pass another status function over
            // the same primary-key dictionary; without one, the Y or N approval status is used.
            getStatus = getStatus ?? GetApprovalStatus;
            List<HeaderItem> headerItems = getPKHeadersList();
            List<Tuple<string, int?, int?>> approvalStatusValues = new List<Tuple<string, int?, int?>>();
            string value = string.Empty;
            string approvalStatus;
            SortedDictionary<HeaderItem, string> headerValueDictionary = new SortedDictionary<HeaderItem, string>();

            // The loop is bounded by filteredLeftOnlyRecordIDs but indexes
            // filteredLeftOnlyRecordIDsList, so the two must hold the same IDs in step. Left-only
            // rows come first in the same order used by every list builder below, so the nth item
            // of each list describes the same grid row.
            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                var leftRecord = leftParser.GetRecord(leftIndex);
                headerValueDictionary.Clear();
                foreach (HeaderItem leftHeader in headerItems)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(leftHeader.LeftHeader))
                    {
                        leftRecord.TryGetValue(leftHeader.LeftHeader, out value);
                    }
                    headerValueDictionary.Add(leftHeader, value);
                }

                // The status function sees only primary-key values, so rows with equal keys get
                // equal statuses.
                approvalStatus = getStatus(headerValueDictionary);
                // Left-only rows have no right record, hence the null third item.
                approvalStatusValues.Add(new Tuple<string, int?, int?>(approvalStatus, leftIndex + 1, null));
            }

            // Right rows follow, bounded by filteredRightRecordIDs while reading
            // filteredRightRecordIDsList.
            for (int index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);

                var rightRecord = rightParser.GetRecord(rightIndex);
                value = string.Empty;
                // Same pairing rule as elsewhere: duplicates and non-unique joins stay unpaired,
                // and paired indexes are one-based.
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                IDictionary<string, string> mappedLeftRecord = mappedLeftRecordIndex != null ? leftParser.GetRecord(mappedLeftRecordIndex.Value - 1) : null;
                headerValueDictionary.Clear();
                foreach (HeaderItem headerItem in headerItems)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader) && mappedLeftRecordIndex != null)
                    {
                        mappedLeftRecord.TryGetValue(headerItem.LeftHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                    {
                        rightRecord.TryGetValue(headerItem.RightHeader, out value);
                    }
                    headerValueDictionary.Add(headerItem, value);
                }

                approvalStatus = getStatus(headerValueDictionary);
                // For an unpaired right row the second item is null and only the right number
                // locates it.
                approvalStatusValues.Add(new Tuple<string, int?, int?>(approvalStatus, mappedLeftRecordIndex, rightIndex + 1));

            }

            return approvalStatusValues;
        }

        /// <summary>
        /// Uses the same row selection and numbering as GetExceptionStatusOnlyUnmatchedRecords, but
        /// each value is Y or N from GetApprovalStatus. The same repeated-key rule for Add applies.
        /// </summary>
        private Dictionary<int, string> GetApprovalStatusValuesOnlyUnmatchedRecords()
        {
            List<HeaderItem> headerItems = getPKHeadersList();
            Dictionary<int, string> approvalStatusValues = new Dictionary<int, string>();
            string value = string.Empty;
            string approvalStatus;
            int finalLeftRecordIndex;
            SortedDictionary<HeaderItem, string> headerValueDictionary = new SortedDictionary<HeaderItem, string>();

            foreach (int leftOnlyIndex in leftOnlyRecordsIDs)
            {

                bool isLeftDuplicate = leftDuplicateRecordsIDs.Contains(leftOnlyIndex);
                bool isLeftNonUniqueJoin = leftNonUniqueJoins.Contains(leftOnlyIndex);

                // As set here, these flags make the filter term true, so no left-only record is
                // skipped.
                bool isAnythingFilterOn = true;
                bool isOnlyLeftFilteringOn = false;

                bool shouldDisplayLeftRecord = (isLeftDuplicate || isLeftNonUniqueJoin) ||
                                     ((isAnythingFilterOn && !isOnlyLeftFilteringOn) || (!isAnythingFilterOn && isOnlyLeftFilteringOn));
                if (!shouldDisplayLeftRecord)
                    continue;

                var leftRecord = leftParser.GetRecord(leftOnlyIndex);
                headerValueDictionary.Clear();
                foreach (HeaderItem leftHeader in headerItems)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(leftHeader.LeftHeader))
                    {
                        leftRecord.TryGetValue(leftHeader.LeftHeader, out value);
                    }
                    headerValueDictionary.Add(leftHeader, value);
                }

                approvalStatus = GetApprovalStatus(headerValueDictionary);
                finalLeftRecordIndex = leftOnlyIndex + 1;
                approvalStatusValues.Add(finalLeftRecordIndex, approvalStatus);
            }

            // Only body rows between the header and footer counts are visited.
            for (int rightIndex = rightHeaderRowsCount; rightIndex < rightParser.RecordCount - rightFooterRowsCount; rightIndex++)
            {
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                bool isDiffBetweenRecords = diffsByPath.ContainsKey(rightIndex + "");
                bool isUnmatched = !calculateStatusInOldWay && unmatchedRecordsIDs.Contains(rightIndex);

                bool shouldDisplayAsDiffRecord = (isRightDuplicate || isRightNonUniqueJoin || isDiffBetweenRecords || isUnmatched);
                if (!shouldDisplayAsDiffRecord) continue;

                var rightRecord = rightParser.GetRecord(rightIndex);
                value = string.Empty;
                // Duplicates and non-unique joins are never paired; a paired index is shifted to
                // one-based.
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                IDictionary<string, string> mappedLeftRecord = mappedLeftRecordIndex != null ? leftParser.GetRecord(mappedLeftRecordIndex.Value - 1) : null;
                headerValueDictionary.Clear();
                foreach (HeaderItem headerItem in headerItems)
                {
                    value = string.Empty;
                    // The left value is preferred for paired rows, so the key matches the one
                    // built for that left record.
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader) && mappedLeftRecordIndex != null)
                    {
                        mappedLeftRecord.TryGetValue(headerItem.LeftHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                    {
                        rightRecord.TryGetValue(headerItem.RightHeader, out value);
                    }
                    headerValueDictionary.Add(headerItem, value);
                }

                approvalStatus = GetApprovalStatus(headerValueDictionary);
                // Unpaired right rows are numbered past the left records: a RecordCount of 10 and
                // rightIndex 0 give 11.
                finalLeftRecordIndex = mappedLeftRecordIndex != null ? mappedLeftRecordIndex.Value : (leftParser.RecordCount + rightIndex + 1);
                approvalStatusValues.Add(finalLeftRecordIndex, approvalStatus);
            }

            return approvalStatusValues;
        }

        /// <summary>
        /// Gives "Y" only when a profile entry matches the row key, carries an approval status, and
        /// that status is approved. A missing entry or a missing status gives "N".
        /// </summary>
        private String GetApprovalStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> headerValueDictionary = new SortedDictionary<string, string>();

            foreach (var item in headerWithPKValues)
            {
                // Headers sharing a dataset name collapse to one key, with the later one winning.
                headerValueDictionary[item.Key.LeftHeaderForDataset] = item.Value;
            }

            var mockEntry = new MismatchesProfileParser.ProfileEntry(
               MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, headerValueDictionary,null);

            MismatchesProfileParser.ProfileEntry entry = null;

            currentProfile.ProfileEntries.TryGetValue(mockEntry, out entry);

            var approvalStatus = entry != null ? entry.ApprovalStatus : null;

            return ((approvalStatus != null ? approvalStatus.IsApproved : false) ? "Y" : "N");
        }
        #endregion
        #region Export Data

        //GetLeftValues for single key pk
        private List<Tuple<string, int?, int?>> GetLeftRowValues()
        {
            // Builds an export column of left row numbers as text. Left-only index 4 gives "5"; a
            // right row gives its paired left number or "0" when unpaired.
            List<Tuple<string, int?, int?>> leftValues = new List<Tuple<string, int?, int?>>();

            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                // The number appears both as text and as the one-based left item, with no right
                // item.
                leftValues.Add(new Tuple<string, int?, int?>("" + (leftIndex + 1), leftIndex + 1, null));
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);

                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                // "0" marks an unpaired right row in the text, while the second item stays null.
                leftValues.Add(new Tuple<string, int?, int?>("" + (mappedLeftRecordIndex != null ? mappedLeftRecordIndex + "" : "0"), mappedLeftRecordIndex, rightIndex + 1));
            }
            return leftValues;
        }

        //GetRightValues for single key pk
        private List<Tuple<string, int?, int?>> GetRightRowValues()
        {
            // Mirrors GetLeftRowValues. Left-only rows show "0" because they have no right record,
            // and right rows show their own one-based number.
            List<Tuple<string, int?, int?>> rightValues = new List<Tuple<string, int?, int?>>();

            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                rightValues.Add(new Tuple<string, int?, int?>("0", leftIndex + 1, null));
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);

                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                // The right number is shown whether or not the row is paired.
                rightValues.Add(new Tuple<string, int?, int?>("" + (rightIndex + 1), mappedLeftRecordIndex, rightIndex + 1));
            }
            return rightValues;
        }

        //GetLeftValues for multiple key pk
        private List<Tuple<string, int?, int?>> GetLeftValues(HeaderItem headerItem)
        {
            // Builds a column of one header's left values. Left-only rows read their own record,
            // and right rows read their paired left record. Unpaired right rows keep an empty
            // string.
            List<Tuple<string, int?, int?>> leftValues = new List<Tuple<string, int?, int?>>();
            string value;


            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {

                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                var leftRecord = leftParser.GetRecord(leftIndex);
                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }
                // If the record lacks the header, value is null rather than empty.
                leftValues.Add(new Tuple<string, int?, int?>(value, leftIndex + 1, null));
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);

                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                // This test matches the one that built mappedLeftRecordIndex, so the index is
                // non-null inside.
                if (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex))
                {
                    var leftRecord = leftParser.GetRecord(mappedLeftRecordIndex.Value - 1);
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                    {
                        leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                    }
                }
                // Tuples carry the same row identifiers as the other builders, so the columns line
                // up.
                leftValues.Add(new Tuple<string, int?, int?>(value, mappedLeftRecordIndex, rightIndex + 1));
            }

            return leftValues;
        }

        private SortedSet<string> GetAllLeftValues(HeaderItem headerItem)
        {
            // Collects the distinct non-empty left values of one header over the same rows as
            // GetLeftValues, ordered by the default string comparer.
            SortedSet<string> leftValues = new SortedSet<string>();
            string value;
            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {

                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                var leftRecord = leftParser.GetRecord(leftIndex);
                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }
                // Null and empty values are skipped, so a header with no left name adds nothing.
                if (!leftValues.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    leftValues.Add(value);
                }
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                if (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex))
                {
                    var leftRecord = leftParser.GetRecord(mappedLeftRecordIndex.Value - 1);
                    if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                    {
                        leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                    }
                }
                if (!leftValues.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    leftValues.Add(value);
                }
            }

            return leftValues;
        }

        //GetRightValues for multiple key pk
        private List<Tuple<string, int?, int?>> GetRightValues(HeaderItem headerItem)
        {
            // Left-only rows get an empty string, which keeps the list aligned with the other
            // builders. Right rows read the header's right value whether or not they are paired.
            List<Tuple<string, int?, int?>> rightValues = new List<Tuple<string, int?, int?>>();
            string value;

            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                rightValues.Add(new Tuple<string, int?, int?>(string.Empty, leftIndex + 1, null));
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);

                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);

                var rightRecord = rightParser.GetRecord(rightIndex);
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }
                // The value comes from the right record even for paired rows; the left number only
                // identifies the row.
                rightValues.Add(new Tuple<string, int?, int?>(value, mappedLeftRecordIndex, rightIndex + 1));

            }
            return rightValues;
        }

        private SortedSet<string> GetAllRightValues(HeaderItem headerItem)
        {
            // Collects the distinct non-empty right values over filtered right rows only;
            // left-only rows have no right record and add nothing.
            SortedSet<string> rightValues = new SortedSet<string>();
            string value;
            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);

                var rightRecord = rightParser.GetRecord(rightIndex);
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }
                // Null and empty values are skipped, so a header with no right name adds nothing.
                if (!rightValues.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    rightValues.Add(value);
                }
            }
            return rightValues;
        }

        private List<Tuple<string, int?, int?>> GetPKValues(HeaderItem headerItem)
        {
            // Builds a key column for one header. It takes the left value for left-only rows and
            // for paired right rows whose header has a left name, and otherwise the right record's
            // value. This is the same way the status key is formed.
            List<Tuple<string, int?, int?>> pkValues = new List<Tuple<string, int?, int?>>();
            string value = string.Empty;

            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                value = string.Empty;
                var leftRecord = leftParser.GetRecord(leftIndex);
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }
                pkValues.Add(new Tuple<string, int?, int?>(value, leftIndex + 1, null));
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                var rightRecord = rightParser.GetRecord(rightIndex);
                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                IDictionary<string, string> leftRecord = mappedLeftRecordIndex != null ? leftParser.GetRecord(mappedLeftRecordIndex.Value - 1) : null;
                // The left record is read only when paired and the header has a left name;
                // otherwise the right name is tried.
                if (!string.IsNullOrEmpty(headerItem.LeftHeader) && mappedLeftRecordIndex != null)
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);

                }
                else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }
                pkValues.Add(new Tuple<string, int?, int?>(value, mappedLeftRecordIndex, rightIndex + 1));
            }
            return pkValues;
        }

        private SortedSet<string> GetAllPKValues(HeaderItem headerItem)
        {
            // Collects distinct non-empty values taken the same way as GetPKValues, sorted by the
            // default string comparer.
            SortedSet<string> pkValues = new SortedSet<string>();
            string value = string.Empty;
            for (var index = 0; index < filteredLeftOnlyRecordIDs.Count; index++)
            {
                int leftIndex = filteredLeftOnlyRecordIDsList[index];
                value = string.Empty;
                var leftRecord = leftParser.GetRecord(leftIndex);
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);
                }
                if (!pkValues.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    pkValues.Add(value);
                }
            }

            for (var index = 0; index < filteredRightRecordIDs.Count; index++)
            {
                int rightIndex = filteredRightRecordIDsList[index];
                bool isRightDuplicate = rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightIndex);
                var rightRecord = rightParser.GetRecord(rightIndex);
                value = string.Empty;
                int? mappedLeftRecordIndex = (!isRightDuplicate && !isRightNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rightIndex)) ? ((int?)lineMappings[rightIndex] + 1) : default(int?);
                IDictionary<string, string> leftRecord = mappedLeftRecordIndex != null ? leftParser.GetRecord(mappedLeftRecordIndex.Value - 1) : null;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader) && mappedLeftRecordIndex != null)
                {
                    leftRecord.TryGetValue(headerItem.LeftHeader, out value);

                }
                else if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightHeader, out value);
                }
                // Null and empty key values are left out of the set.
                if (!pkValues.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    pkValues.Add(value);
                }
            }
            return pkValues;
        }

        #endregion
    }
}
