/*
 * Builds the per-row columns for exporting a JSON record comparison to Excel: row numbers, cell
 * values, distinct value sets, diff statuses, and the exception and approval status saved for each
 * row. Each method reads the dialog's shared fields: the two JSON parsers, the left-to-right
 * record mapping, sets of duplicate, non-unique, left-only and right-only record IDs, the filtered
 * row lists, and the current mismatches profile. Filtered left records are emitted first and
 * filtered right-only records after, so lists from different methods line up row by row. Each
 * tuple holds (cell text, 1-based left row or null, 1-based right row or null). The two
 * "OnlyUnmatchedRecords" methods instead key a dictionary by a single export row number.
 */
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using static RegressionTool.Utils;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for JSONGridComparisonDialog.xaml
    /// </summary>

    public partial class JSONGridComparisonDialog : UserControl, IMultiComparisonResultsDialog
    {
        #region Export to Excel methods
        /// <summary>
        /// Maps an export row number to the saved exception type for each unmatched record,
        /// covering every left record and then every right-only record, not just the filtered ones.
        /// A left record i has key i+1. A right-only record r has key RecordCount+r+1, so with 10
        /// left records, right-only index 3 gets key 14. Right-only keys always exceed RecordCount,
        /// so they never collide with left keys.
        /// </summary>
        private Dictionary<int, string> GetExceptionStatusOnlyUnmatchedRecords()
        {
            // The same PK header list, in the same order, is used for every record, so each lookup
            // key is built from the same columns.
            List<HeaderItem> pkHeaders = getPKHeadersList();

            Dictionary<int, string> exceptionStatus = new Dictionary<int, string>();
            string value = string.Empty;
            string status;

            // Reused for every record and cleared before each fill. SortedDictionary.Add throws on
            // a repeated key, so two PK headers that compare equal would fail here.
            SortedDictionary<HeaderItem, string> keyValuePairs = new SortedDictionary<HeaderItem, string>();

            for (int i = 0, l = leftJSONParser.RecordCount; i < l; i++)
            {
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(i);
                bool isNonUnique = this.leftNonUniqueJoins.Contains(i);
                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                // A left record counts as having a counterpart (named hasTolerances here) exactly
                // when it is not left-only.
                bool hasTolerances = !isOnlyInLeft;

                // With calculateStatusInOldWay set, no matched record counts as differing. Such a
                // record is then exported only if it is a duplicate or a non-unique join.
                bool hasDifferences = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(i);

                // Reduces to: duplicate, non-unique, left-only, or matched with differences. For
                // example, a matched record not in unmatchedRecordsIDs that is neither duplicate
                // nor non-unique is skipped.
                if (isDuplicate || isNonUnique || hasTolerances && hasDifferences || !hasTolerances)
                {
                    Dictionary<string, string> leftParsedRecord = leftJSONParser.GetParsedRecord(i);
                    // Only non-left-only records are looked up in leftToRightRecordsMapping. -1
                    // marks "no right record" for the checks that follow.
                    int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];
                    // An empty dictionary stands in for a missing right record, so the lookups
                    // below need no null check.
                    Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();


                    keyValuePairs.Clear();
                    /*Fill the key value pair with PK headers*/
                    foreach (HeaderItem _pkHeader in pkHeaders)
                    {
                        // TryGetValue sets value to null on a miss, so a PK column absent from the
                        // record is stored as null, not as an empty string.
                        value = string.Empty;
                        // The left column wins when the header has one. The right record is
                        // consulted only for right-side-only PK headers, and only when a right
                        // match exists.
                        if (!string.IsNullOrEmpty(_pkHeader.LeftHeader))
                        {
                            leftParsedRecord.TryGetValue(_pkHeader.LeftHeader, out value);
                        }
                        else if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                        {
                            rightParsedrecord.TryGetValue(_pkHeader.RightHeader, out value);
                        }
                        keyValuePairs.Add(_pkHeader, value);
                    }
                    status = GetExceptionStatus(keyValuePairs);
                    // Stored 1-based to match the export's row numbering.
                    exceptionStatus.Add((i + 1), status);
                }
            }

            // Every right-only record reaches the branch below, because hasTolerances is fixed to
            // false and !hasTolerances is therefore true.
            foreach (int rightIndex in rightOnlyRecordIDs)
            {
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isNonUnique = this.rightNonUniqueJoins.Contains(rightIndex);

                bool hasTolerances = false;

                bool hasDifferences = false;

                if (isDuplicate || isNonUnique || hasTolerances && hasDifferences || !hasTolerances)
                {
                    Dictionary<string, string> rightParsedRecord = rightJSONParser.GetParsedRecord(rightIndex);

                    keyValuePairs.Clear();
                    /*Fill the key value pair with PK headers*/
                    foreach (HeaderItem _pkHeader in pkHeaders)
                    {
                        value = string.Empty;

                        // Right-only rows have no left record, so only the right-side PK columns
                        // can supply values. Left-only PK headers stay null.
                        if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                        {
                            rightParsedRecord.TryGetValue(_pkHeader.RightHeader, out value);
                        }
                        keyValuePairs.Add(_pkHeader, value);
                    }
                    status = GetExceptionStatus(keyValuePairs);
                    // Offset past all left rows so right-only rows follow them in export order.
                    exceptionStatus.Add((leftJSONParser.RecordCount + rightIndex + 1), status);
                }
            }

            return exceptionStatus;
        }

        /// <summary>
        /// Looks up the saved row-level profile entry whose primary-key values equal those given
        /// and returns its entry type as text. Keys are re-expressed as LeftHeaderForDataset names
        /// in a sorted string dictionary, so both sides share one naming and order. If two headers
        /// share a LeftHeaderForDataset, the later value overwrites the earlier one.
        /// </summary>
        private string GetExceptionStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            SortedDictionary<string, string> primaryKeyDictionaryToMatch = new SortedDictionary<string, string>();

            foreach (var kvPair in headerWithPKValues)
            {
                // Right side headers would be mapped to LeftHeaderInDataset
                primaryKeyDictionaryToMatch[kvPair.Key.LeftHeaderForDataset] = kvPair.Value;
            }

            // Create a ProfileEntry to search with
            MismatchesProfileParser.ProfileEntry entry = new MismatchesProfileParser.ProfileEntry(MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, primaryKeyDictionaryToMatch);

            // TryGetValue returns the stored entry that the collection treats as equal to the
            // probe, so the reported EntryType comes from the stored entry, not the probe's
            // NOT_REVIEWED.
            MismatchesProfileParser.ProfileEntry matchedEntry = null;
            currentProfile.ProfileEntries.TryGetValue(entry, out matchedEntry);
            // A row with no saved entry is NO_EXCEPTION. Any stored type is passed through
            // unchanged.
            return matchedEntry != null ? matchedEntry.EntryType.ToString() : "NO_EXCEPTION";
        }

        /// <summary>
        /// Produces one (approval flag, left row, right row) tuple per exported row. Filtered left
        /// records come first, then filtered right-only records, using the same PK-value lookup as
        /// the exception-status methods.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetApprovalStatusValues()
        {
            List<HeaderItem> pkHeaders = getPKHeadersList();

            List<Tuple<string, int?, int?>> exceptionStatus = new List<Tuple<string, int?, int?>>();
            string value = string.Empty;
            string status;

            SortedDictionary<HeaderItem, string> keyValuePairs = new SortedDictionary<HeaderItem, string>();

            // Loops to filteredLeftRecordIDs.Count but reads filteredLeftRecordIDsList, so the
            // list must hold at least that many entries in export order.
            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                Dictionary<string, string> leftParsedRecord = leftJSONParser.GetParsedRecord(i);
                // Left-only records map to -1. Otherwise the mapping gives the right record's
                // 0-based index.
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];
                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();


                keyValuePairs.Clear();
                /*Fill the key value pair with PK headers*/
                foreach (HeaderItem _pkHeader in pkHeaders)
                {
                    value = string.Empty;
                    if (!string.IsNullOrEmpty(_pkHeader.LeftHeader))
                    {
                        leftParsedRecord.TryGetValue(_pkHeader.LeftHeader, out value);
                    }
                    else if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                    {
                        rightParsedrecord.TryGetValue(_pkHeader.RightHeader, out value);
                    }
                    keyValuePairs.Add(_pkHeader, value);
                }
                status = GetApprovalStatus(keyValuePairs);
                // Example: left index 4 matched to right index 7 yields (status, 5, 8). A
                // left-only record at index 4 yields (status, 5, null).
                exceptionStatus.Add(new Tuple<string, int?, int?>(status, (i + 1), isOnlyInLeft ? (int?)null : (rightIndex + 1)));
            }

            // Right-only rows carry a null left row number because they have no left record.
            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                Dictionary<string, string> rightParsedRecord = rightJSONParser.GetParsedRecord(rightIndex);

                keyValuePairs.Clear();
                /*Fill the key value pair with PK headers*/
                foreach (HeaderItem _pkHeader in pkHeaders)
                {
                    value = string.Empty;

                    // Only right-side PK columns can be filled for a right-only row. Left-only PK
                    // headers stay null in the key.
                    if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                    {
                        rightParsedRecord.TryGetValue(_pkHeader.RightHeader, out value);
                    }
                    keyValuePairs.Add(_pkHeader, value);
                }
                status = GetApprovalStatus(keyValuePairs);
                exceptionStatus.Add(new Tuple<string, int?, int?>(status, null, (rightIndex + 1)));
            }

            return exceptionStatus;
        }

        /// <summary>
        /// Produces the approval flag for each unmatched record, using the same row selection and
        /// row-number keys as GetExceptionStatusOnlyUnmatchedRecords. The two dictionaries
        /// therefore share keys and can be joined by export row.
        /// </summary>
        private Dictionary<int, string> GetApprovalStatusValuesOnlyUnmatchedRecords()
        {
            List<HeaderItem> pkHeaders = getPKHeadersList();

            Dictionary<int, string> approvalStatus = new Dictionary<int, string>();
            string value = string.Empty;
            string status;

            SortedDictionary<HeaderItem, string> keyValuePairs = new SortedDictionary<HeaderItem, string>();

            for (int i = 0, l = leftJSONParser.RecordCount; i < l; i++)
            {
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(i);
                bool isNonUnique = this.leftNonUniqueJoins.Contains(i);
                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                bool hasTolerances = !isOnlyInLeft;

                // Same rule as in the exception-status method: in the old mode, a matched record
                // is exported only if it is a duplicate or a non-unique join.
                bool hasDifferences = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(i);

                // True for duplicates, non-unique joins, left-only records and matched records
                // with differences.
                if (isDuplicate || isNonUnique || hasTolerances && hasDifferences || !hasTolerances)
                {
                    Dictionary<string, string> leftParsedRecord = leftJSONParser.GetParsedRecord(i);
                    int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];
                    Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();


                    keyValuePairs.Clear();
                    /*Fill the key value pair with PK headers*/
                    foreach (HeaderItem _pkHeader in pkHeaders)
                    {
                        value = string.Empty;
                        if (!string.IsNullOrEmpty(_pkHeader.LeftHeader))
                        {
                            leftParsedRecord.TryGetValue(_pkHeader.LeftHeader, out value);
                        }
                        else if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                        {
                            rightParsedrecord.TryGetValue(_pkHeader.RightHeader, out value);
                        }
                        keyValuePairs.Add(_pkHeader, value);
                    }
                    status = GetApprovalStatus(keyValuePairs);
                    // Key is the 1-based left row number.
                    approvalStatus.Add((i + 1), status);
                }
            }

            // Every right-only record passes the condition below, because hasTolerances is fixed
            // to false.
            foreach (int rightIndex in rightOnlyRecordIDs)
            {
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(rightIndex);
                bool isNonUnique = this.rightNonUniqueJoins.Contains(rightIndex);

                bool hasTolerances = false;

                bool hasDifferences = false;

                if (isDuplicate || isNonUnique || hasTolerances && hasDifferences || !hasTolerances)
                {
                    Dictionary<string, string> rightParsedRecord = rightJSONParser.GetParsedRecord(rightIndex);

                    keyValuePairs.Clear();
                    /*Fill the key value pair with PK headers*/
                    foreach (HeaderItem _pkHeader in pkHeaders)
                    {
                        value = string.Empty;

                        if (!string.IsNullOrEmpty(_pkHeader.RightHeader) && rightIndex != -1)
                        {
                            rightParsedRecord.TryGetValue(_pkHeader.RightHeader, out value);
                        }
                        keyValuePairs.Add(_pkHeader, value);
                    }
                    status = GetApprovalStatus(keyValuePairs);
                    // Key is offset past all left rows, e.g. 10 left records and right-only index
                    // 0 give key 11.
                    approvalStatus.Add(leftJSONParser.RecordCount + rightIndex + 1, status);
                }
            }

            return approvalStatus;
        }

        /// <summary>
        /// Finds the saved row entry for the PK values the same way GetExceptionStatus does, but
        /// reports only whether it is approved.
        /// </summary>
        private string GetApprovalStatus(SortedDictionary<HeaderItem, string> headerWithPKValues)
        {
            // Keys are normalised to LeftHeaderForDataset names so a right-side PK column matches
            // the stored entry's naming.
            SortedDictionary<string, string> primaryKeyDictionaryToMatch = new SortedDictionary<string, string>();
            foreach (var kvPair in headerWithPKValues)
            {
                // Right side headers would be mapped to LeftHeaderInDataset
                primaryKeyDictionaryToMatch[kvPair.Key.LeftHeaderForDataset] = kvPair.Value;
            }

            // Create a ProfileEntry to search with
            MismatchesProfileParser.ProfileEntry entry = new MismatchesProfileParser.ProfileEntry(MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.ROW, comparisonID, primaryKeyDictionaryToMatch);

            MismatchesProfileParser.ProfileEntry matchedEntry = null;
            currentProfile.ProfileEntries.TryGetValue(entry, out matchedEntry);
            // A missing entry or an entry with no ApprovalStatus leaves this null.
            var approvalStatus = matchedEntry?.ApprovalStatus;
            // "Y" only when an entry exists, has an ApprovalStatus and IsApproved is true. Every
            // other case gives "N".
            return (approvalStatus?.IsApproved ?? false) ? "Y" : "N";
        }

        /// <summary>
        /// Left row-number column: the 1-based left row as text for filtered left records, and "0"
        /// for right-only rows. The trailing row numbers align this column with the other export
        /// lists.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetLeftRowValues()
        {
            List<Tuple<string, int?, int?>> rowIndicesList = new List<Tuple<string, int?, int?>>();

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                // Example: left index 2 matched to right index 5 gives ("3", 3, 6).
                rowIndicesList.Add(new Tuple<string, int?, int?>((i + 1).ToString(), (i + 1), (isOnlyInLeft ? (int?)null : rightIndex + 1)));
            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                // "0" marks an export row that has no left record.
                rowIndicesList.Add(new Tuple<string, int?, int?>("0", null, (rightIndex + 1)));
            }

            return rowIndicesList;
        }

        /// <summary>
        /// Right row-number column, built in the same row order as GetLeftRowValues. A left-only
        /// record shows "0", while a matched or right-only record shows its 1-based right index.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetRightRowValues()
        {
            List<Tuple<string, int?, int?>> rowIndicesList = new List<Tuple<string, int?, int?>>();

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];


                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                // Example: left index 2 matched to right index 5 gives ("6", 3, 6). A left-only
                // record at index 2 gives ("0", 3, null).
                rowIndicesList.Add(new Tuple<string, int?, int?>((isOnlyInLeft ? "0" : (rightIndex + 1).ToString()), (i + 1), (isOnlyInLeft ? (int?)null : rightIndex + 1)));
            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                rowIndicesList.Add(new Tuple<string, int?, int?>((rightIndex + 1).ToString(), null, (rightIndex + 1)));
            }

            return rowIndicesList;
        }

        /// <summary>
        /// Values of one column from the left records, in export row order. A header with no
        /// LeftHeader, or a record without that field, gives an empty string or null respectively,
        /// and every right-only row gets an empty string.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetLeftValues(HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> leftValues = new List<Tuple<string, int?, int?>>();

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                Dictionary<string, string> leftParsedRecord = leftJSONParser.GetParsedRecord(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];


                string value = string.Empty;
                // TryGetValue on a miss replaces the empty default with null, so a field missing
                // from the record yields null in the tuple.
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftParsedRecord.TryGetValue(headerItem.LeftHeader, out value);
                }

                leftValues.Add(new Tuple<string, int?, int?>(value, (i + 1), (isOnlyInLeft ? (int?)null : rightIndex + 1)));
            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                leftValues.Add(new Tuple<string, int?, int?>(string.Empty, null, (rightIndex + 1)));
            }

            return leftValues;
        }

        /// <summary>
        /// Distinct non-empty values of one column over the filtered left records only, ordered by
        /// the default string comparer. It could feed a value list for that column.
        /// </summary>
        private SortedSet<string> GetAllLeftValues(HeaderItem headerItem)
        {
            SortedSet<string> valuesSet = new SortedSet<string>();

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                Dictionary<string, string> leftParsedRecord = leftJSONParser.GetParsedRecord(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];


                string value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftHeader))
                {
                    leftParsedRecord.TryGetValue(headerItem.LeftHeader, out value);
                }

                // Null and empty values are left out, so records missing the field add nothing.
                if (!valuesSet.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    valuesSet.Add(value);
                }
            }

            return valuesSet;
        }

        /// <summary>
        /// Values of one column from the right side, in export row order. For a filtered left
        /// record, the value comes from its matched right record. A left-only row gets an empty
        /// string, and right-only rows read their own record.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetRightValues(HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> rightValues = new List<Tuple<string, int?, int?>>();

            string value;

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                // An empty dictionary is used when there is no right match, which keeps the lookup
                // below safe.
                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();

                value = string.Empty;
                // Left-only rows skip the lookup and keep an empty string.
                if (!string.IsNullOrEmpty(headerItem.RightHeader) && !isOnlyInLeft)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightHeader, out value);
                }

                rightValues.Add(new Tuple<string, int?, int?>(value, (i + 1), (isOnlyInLeft ? (int?)null : rightIndex + 1)));
            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                // Right-only rows always have a right record to read.
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                Dictionary<string, string> rightParsedrecord = rightJSONParser.GetParsedRecord(rightIndex);

                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightParsedrecord.TryGetValue(headerItem.RightHeader, out value);
                }

                rightValues.Add(new Tuple<string, int?, int?>(value, null, (rightIndex + 1)));
            }

            return rightValues;
        }

        /// <summary>
        /// Distinct non-empty right-side values of one column, collected from matched right records
        /// of filtered left rows and from filtered right-only rows, ordered by the default string
        /// comparer.
        /// </summary>
        private SortedSet<string> GetAllRightValues(HeaderItem headerItem)
        {
            SortedSet<string> valuesSet = new SortedSet<string>();

            string value;

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();

                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.RightHeader) && !isOnlyInLeft)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightHeader, out value);
                }

                if (!valuesSet.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    valuesSet.Add(value);
                }
            }

            // Right-only rows add their own values, so a value seen only in unmatched right
            // records still appears in the set.
            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];

                Dictionary<string, string> rightParsedrecord = rightJSONParser.GetParsedRecord(rightIndex);

                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.RightHeader))
                {
                    rightParsedrecord.TryGetValue(headerItem.RightHeader, out value);
                }

                if (!valuesSet.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    valuesSet.Add(value);
                }
            }

            return valuesSet;
        }

        /// <summary>
        /// Primary-key column values in export row order, read through the physical header names
        /// rather than the dataset header names. The left record is preferred. The right record is
        /// used only when the header has no left physical name and a right match exists, and every
        /// value is coalesced so a missing field becomes an empty string.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetPKValues(HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> primaryValues = new List<Tuple<string, int?, int?>>();

            string value = string.Empty;


            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];


                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                Dictionary<string, string> leftParsedrecord = leftJSONParser.GetParsedRecord(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();

                value = string.Empty;
                // Precedence mirrors the PK key building above: left physical header first, then
                // right physical header.
                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftParsedrecord.TryGetValue(headerItem.LeftPhysicalHeader, out value);
                }
                else if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightIndex != -1)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                }

                // The coalesce is needed because TryGetValue leaves null on a miss.
                primaryValues.Add(new Tuple<string, int?, int?>(value ?? string.Empty, i + 1, (isOnlyInLeft ? (int?)null : rightIndex + 1)));

            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];


                Dictionary<string, string> rightParsedrecord = rightJSONParser.GetParsedRecord(rightIndex);

                value = string.Empty;
                // A right-only row can only take its value from the right physical header. A
                // left-only PK column gives an empty string.
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightIndex != -1)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                }

                primaryValues.Add(new Tuple<string, int?, int?>(value ?? string.Empty, null, (rightIndex + 1)));
            }

            return primaryValues;
        }

        /// <summary>
        /// Distinct non-empty primary-key values over all export rows, using the same
        /// left-then-right precedence as GetPKValues, ordered by the default string comparer.
        /// </summary>
        private SortedSet<string> GetAllPKValues(HeaderItem headerItem)
        {
            SortedSet<string> primaryValuesSet = new SortedSet<string>();
            string value = string.Empty;

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];

                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);

                Dictionary<string, string> leftParsedrecord = leftJSONParser.GetParsedRecord(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();

                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftParsedrecord.TryGetValue(headerItem.LeftPhysicalHeader, out value);
                }
                else if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightIndex != -1)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                }

                // Null (field missing) and empty values are dropped before insertion.
                if (!primaryValuesSet.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    primaryValuesSet.Add(value);                    
                }
            }

            for (int b = 0; b < filteredRightOnlyRecordIDs.Count; b++)
            {
                int rightIndex = filteredRightOnlyRecordIDsList[b];


                Dictionary<string, string> rightParsedrecord = rightJSONParser.GetParsedRecord(rightIndex);

                value = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightIndex != -1)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
                }

                if (!primaryValuesSet.Contains(value) && !string.IsNullOrEmpty(value))
                {
                    primaryValuesSet.Add(value);
                }
            }

            return primaryValuesSet;
        }

        /// <summary>
        /// Builds the per-cell comparison status for one column in export row order. A row's state
        /// comes from its record flags, then is refined by the first recorded difference found for
        /// the column path or for its closest ancestor path. The state picks a fixed label or a
        /// diff string from GetDiffStringForElement. Right-only rows get "match" when they lack the
        /// column, otherwise a label for their kind.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetDiffValues(HeaderItem headerItem)
        {
            List<Tuple<string, int?, int?>> diffValues = new List<Tuple<string, int?, int?>>();

            string diffStatus = string.Empty;

            string leftValue = string.Empty;
            string rightValue = string.Empty;

            for (int z = 0; z < filteredLeftRecordIDs.Count; z++)
            {
                int i = filteredLeftRecordIDsList[z];
                bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(i);
                bool isNonUnique = this.leftNonUniqueJoins.Contains(i);
                bool isOnlyInLeft = this.leftOnlyRecordIDs.Contains(i);
                // In the old mode, no per-record difference or tolerance flag is used, and
                // tolerance can then only be set by the path check further down.
                bool hasDifferences = calculateStatusInOldWay ? false : unmatchedRecordsIDs.Contains(i);
                bool hasTolerances = calculateStatusInOldWay ? false : matchedWithinToleranceRecordsIDs.Contains(i);

                Dictionary<string, string> leftParsedrecord = leftJSONParser.GetParsedRecord(i);
                int rightIndex = isOnlyInLeft ? -1 : leftToRightRecordsMapping[i];

                Dictionary<string, string> rightParsedrecord = rightIndex != -1 ? rightJSONParser.GetParsedRecord(rightIndex) : new Dictionary<string, string>();

                // False for left-only rows, since their right record is the empty dictionary, and
                // false when the header has no right physical name.
                bool isRightHeaderInCurrentRecord = headerItem.RightPhysicalHeader != null ?
                   rightParsedrecord.ContainsKey(headerItem.RightPhysicalHeader) : false;

                // Priority: duplicate, then non-unique join, then left-only (MISSING), else
                // REGULAR, which a recorded difference may override below.
                DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE :
                    isNonUnique ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN :
                    isOnlyInLeft ? DelimitedComparisonMultiRowDialog.PartState.MISSING : DelimitedComparisonMultiRowDialog.PartState.REGULAR;

                DifferenceDescription diffOut = null;
                // Differences are looked up under the right header when the right record has the
                // field, otherwise under the left header in the missing-mismatch table.
                var headerInChildProfile = isRightHeaderInCurrentRecord ? headerItem.RightHeader : headerItem.LeftHeader;

                // For parent side, check if there are any changes for the current header. If not, check for parents up to depth 0, the path with 1 element 
                if (!isOnlyInLeft && !isDuplicate && !isNonUnique)
                {
                    // Empty segments are removed, so leading, trailing or doubled slashes do not
                    // create empty path parts.
                    var parts = headerInChildProfile.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    // Tries the longest path first, then each shorter prefix. For header "a/b/c"
                    // and right index 7, the keys are "7:a/b/c", "7:a/b", "7:a", and the first hit
                    // is kept in diffOut.
                    for (int l = parts.Length; l > 0; --l)
                    {
                        var path = string.Join("/", parts, 0, l);
                        // Keys combine the 0-based right index and the path, so differences are
                        // per right record.
                        if ((isRightHeaderInCurrentRecord && diffsByPath.TryGetValue($"{rightIndex}:{path}", out diffOut)) ||
                            (!isRightHeaderInCurrentRecord && missingMismatches.TryGetValue($"{rightIndex}:{path}", out diffOut)))
                        {
                            break;
                        }
                    }
                }

                // A difference on the column or any ancestor replaces the REGULAR state. EXTRA and
                // DIFF map directly, and every other difference type is treated as MISSING.
                if (diffOut != null)
                {
                    switch (diffOut.differenceType)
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
                else if (!isOnlyInLeft && !isDuplicate && !isNonUnique && pathsToDifferencesWithinTolerance.Contains($"{rightIndex}:{headerInChildProfile}"))
                {
                    // The tolerance check uses only the full header path, not its ancestors. This
                    // flag is read only in the REGULAR branch below.
                    hasTolerances = true;
                }

                // Reset each row so a field absent from a side stays null, which the REGULAR
                // branch treats as "match" when both sides are null.
                leftValue = null;
                rightValue = null;

                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftParsedrecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                }
                // The right value is read only when a right match exists.
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightIndex != -1)
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                switch (state)
                {
                    // leftValue and rightValue are passed by ref, so the helper may change them.
                    // They are not reused after this row.
                    case DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE:
                        diffStatus = ComparisonDialogs.ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftValue, ref rightValue,
                            "mismatch", false, leftDataTypes, rightDataTypes);
                        break;

                    case DelimitedComparisonMultiRowDialog.PartState.EXTRA:
                        diffStatus = "right only";
                        break;

                    case DelimitedComparisonMultiRowDialog.PartState.MISSING:
                        diffStatus = "left only";
                        break;

                    case DelimitedComparisonMultiRowDialog.PartState.DUPLICATE:
                        diffStatus = "duplicate";
                        break;

                    case DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN:
                        diffStatus = "non-unique join";
                        break;

                    default:
                        // Both sides lacking the field counts as a plain match. Otherwise the
                        // helper builds the text with "match within tolerance" or "match" as its
                        // label, and the tolerance flag is passed through.
                        diffStatus = (leftValue == null && rightValue == null) ? "match" :
                            ComparisonDialogs.ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset,
                            ref leftValue, ref rightValue, hasTolerances ? "match within tolerance" : "match", hasTolerances, leftDataTypes, rightDataTypes);
                        break;
                }
                diffValues.Add(new Tuple<string, int?, int?>(diffStatus, i + 1, (isOnlyInLeft ? (int?)null : rightIndex + 1)));
            }


            // Here i is a right-side index, and the row's left number is always null.
            for (int z = 0; z < filteredRightOnlyRecordIDs.Count; z++)
            {
                int i = filteredRightOnlyRecordIDsList[z];
                Dictionary<string, string> rightParsedrecord = rightJSONParser.GetParsedRecord(i);
                bool isDuplicate = this.rightDuplicateRecordsIDs.Contains(i);
                bool isNonUnique = this.rightNonUniqueJoins.Contains(i);

                // Reset so a row without the field is reported as "match" below.
                rightValue = null;
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    rightParsedrecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }
                // A right-only row that does not contain this column is reported as "match", since
                // there is nothing on either side to compare.
                if (rightValue == null)
                {
                    diffStatus = "match";
                }
                else
                {
                    // Only DUPLICATE, NON_UNIQUE_JOIN or EXTRA can result, so each case below
                    // assigns diffStatus.
                    DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE :
                        isNonUnique ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN :
                        DelimitedComparisonMultiRowDialog.PartState.EXTRA;   // which will be a right only case

                    switch (state)
                    {
                        case DelimitedComparisonMultiRowDialog.PartState.EXTRA:
                            diffStatus = "right only";
                            break;

                        case DelimitedComparisonMultiRowDialog.PartState.DUPLICATE:
                            diffStatus = "duplicate";
                            break;

                        case DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN:
                            diffStatus = "non-unique join";
                            break;

                        default:
                            break;
                    }
                }
                // The tuple's right row is i+1, the 1-based right index.
                diffValues.Add(new Tuple<string, int?, int?>(diffStatus, null, i + 1));
            }

            return diffValues;
        }

        #endregion
    }
}
