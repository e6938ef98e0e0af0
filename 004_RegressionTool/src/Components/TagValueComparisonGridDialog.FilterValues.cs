/*
 * Builds per-row text for one comparison grid from the loaded comparison state. GetDiffValues
 * gives a status label per row for one header. GetCommentValues gives the stored reviewer comment
 * per row for one header. GetAllCommentValues gathers comment tuples for every comment column,
 * plus approval and exception status per row, and then lets comments typed into the grid replace
 * them. Each method walks left-only record IDs and then right record IDs, and sorts a record into
 * a state using the shared duplicate and join sets, the diffsByPath map and the right-to-left
 * lineMappings. All comment text comes from GetComment, which looks the row up in the current
 * mismatches profile by its primary key values.
 */
using static RegressionTool.CommentsLibrary;
using Microsoft.Win32;
using static RegressionTool.MismatchesProfileParser;
using Newtonsoft.Json;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static RegressionTool.Utils;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;

namespace RegressionTool.Components
{
    public partial class TagValueComparisonGridDialog : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Collecting result status for each element
        /// </summary>
        /// <param name="headerItem">Header which should be processed</param>
        /// <returns>list of tuples:
        /// Item1 - Difference string for element
        /// Item2 - Line number for left file
        /// Item3 - Line number for right file</returns>
        private List<Tuple<string, int?, int?>> GetDiffValues(HeaderItem headerItem)
        {
            // Rows are appended in a fixed order: every filtered left-only record first, then
            // every filtered right record.
            List<Tuple<string, int?, int?>> diffValues = new List<Tuple<string, int?, int?>>();

            string tmpStr = string.Empty;
            string leftValue = string.Empty;
            string rightValue = string.Empty;

            // Loop locals are declared once and reset at the top of each pass, because the ref
            // call below can rewrite leftValue and rightValue.
            int recordID;
            bool isLeftDuplicated;
            bool isLeftNonUniqueJoin;
            bool isLeftOnlyRecord;
            IDictionary<string, string> leftRecord;
            bool isMatched;
            // The loop bound comes from filteredLeftOnlyRecordIDs, but each ID is read by index
            // from filteredLeftOnlyRecordIDsList, so the two must hold the same number of IDs.
            for (int c = 0; c < filteredLeftOnlyRecordIDs.Count; c++)
            {
                recordID = filteredLeftOnlyRecordIDsList[c];
                isLeftDuplicated = leftDuplicateRecordsIDs.Contains(recordID);
                isLeftNonUniqueJoin = leftNonUniqueJoins.Contains(recordID);
                // missingMismatches is keyed by the record ID as a string, so left record 7 is
                // looked up as "7".
                isLeftOnlyRecord = missingMismatches.ContainsKey(recordID.ToString());
                // isMatched is reset to false for each record, so a regular left-only record gets
                // the plain "match" text and no tolerance flag.
                isMatched = false;

                // Record IDs are zero-based positions that the parser resolves to a
                // column-name-to-value map.
                leftRecord = leftParser.GetRecord(recordID);
                tmpStr = string.Empty;
                leftValue = string.Empty;
                rightValue = string.Empty;

                // When the header has no left physical column, leftValue stays empty. When the
                // record lacks that column, TryGetValue sets leftValue to null.
                if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                }

                // Precedence is missing, then duplicate, then non-unique join, then regular. A
                // record that is both missing and duplicated reports "left only".
                switch ((isLeftOnlyRecord) ? PartState.MISSING : (isLeftDuplicated ? PartState.DUPLICATE : (isLeftNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR)))
                {
                    case PartState.MISSING:
                        tmpStr = "left only";
                        break;
                    case PartState.DUPLICATE:
                        tmpStr = "duplicate";
                        break;
                    case PartState.NON_UNIQUE_JOIN:
                        tmpStr = "non-unique join";
                        break;
                    default:
                        // The values are passed by ref, so the helper may rewrite them. rightValue
                        // is empty here because a left-only row has no right record.
                        tmpStr = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(
                            headerItem.LeftHeaderForDataset,
                            headerItem.RightHeaderForDataset,
                            ref leftValue,
                            ref rightValue,
                            isMatched ? "match within tolerance" : "match",
                            isMatched,
                            this.leftDataTypes,
                            this.rightDataTypes);
                        break;
                }
                diffValues.Add(new Tuple<string, int?, int?>(tmpStr, recordID + 1, null));
            }

            int? leftHeaderItemNumber;
            for (int c = 0; c < filteredRightRecordIDs.Count; c++)
            {
                // Same pairing as the left loop: the filtered set gives the count, and its list
                // gives the ID at each index.
                int rightRecordID = filteredRightRecordIDsList[c];
                bool isRightDuplicated = rightDuplicateRecordsIDs.Contains(rightRecordID);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordID);
                // A diffsByPath key equal to the bare record ID marks a whole right-only record.
                // Cell-level differences use the longer "id:header" key checked below.
                bool isRightOnlyRecord = diffsByPath.ContainsKey(rightRecordID.ToString());
                bool isRecordUnmatched = !this.calculateStatusInOldWay ? this.unmatchedRecordsIDs.Contains(rightRecordID) : false;
                // When calculateStatusInOldWay is set, the tolerance set is not consulted, and a
                // regular cell is labelled "match".
                bool isMatchedWithinTolerance = !this.calculateStatusInOldWay ? this.matchedWithinToleranceRecordsIDs.Contains(rightRecordID) : false;

                IDictionary<string, string> rightRecord = rightParser.GetRecord(rightRecordID);
                leftHeaderItemNumber = ((isRightDuplicated || isRightNonUniqueJoin || !this.lineMappingPresents || !this.lineMappings.ContainsKey(rightRecordID)) ?
                    (int?)null : this.lineMappings[rightRecordID] + 1);

                // The left line number is turned back into a record ID by subtracting 1 before the
                // matched left record is read.
                IDictionary<string, string> leftMatchedRecord = (leftHeaderItemNumber.HasValue ? leftParser.GetRecord(leftHeaderItemNumber.Value - 1) : null);

                leftValue = string.Empty;
                rightValue = string.Empty;
                // Right-side precedence is duplicate, then non-unique join, then right-only. Only
                // a record in none of these sets goes on to the cell-level check.
                PartState partState = (isRightDuplicated) ? PartState.DUPLICATE : ((isRightNonUniqueJoin) ? PartState.NON_UNIQUE_JOIN :
                    ((isRightOnlyRecord) ? PartState.EXTRA : PartState.REGULAR));

                if (!isRightDuplicated && !isRightNonUniqueJoin && !isRightOnlyRecord)
                {
                    // Cell differences are keyed as record ID, a colon, then the right header, for
                    // example "4:Amount". An EXTRA difference is shown as right only, and every
                    // other difference type as a mismatch.
                    if (diffsByPath.ContainsKey(rightRecordID + ":" + headerItem.RightHeader))
                    {
                        partState = PartState.REGULAR;

                        DifferenceDescription dd = diffsByPath[rightRecordID + ":" + headerItem.RightHeader];
                        switch (dd.differenceType)
                        {
                            case DifferenceType.EXTRA:
                                partState = PartState.EXTRA;
                                break;
                            default:
                                partState = PartState.DIFFERENCE;
                                break;
                        }
                    }
                    // The left cell is read only when a matched left record exists. Unlike
                    // TryGetValue, this indexer has no fallback for a column absent from the
                    // record.
                    if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader) && leftHeaderItemNumber.HasValue)
                    {
                        leftValue = leftMatchedRecord[headerItem.LeftPhysicalHeader];
                    }
                    if (!String.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                    {
                        rightValue = rightRecord[headerItem.RightPhysicalHeader];
                    }
                }

                tmpStr = string.Empty;
                // Duplicate, non-unique-join and right-only records skip the value reads above, so
                // they get fixed labels with no values.
                switch (partState)
                {
                    case PartState.DIFFERENCE:
                        // A differing cell is passed with the "mismatch" text, no tolerance flag,
                        // and the data type maps of both sides.
                        tmpStr = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(
                            headerItem.LeftHeaderForDataset,
                            headerItem.RightHeaderForDataset,
                            ref leftValue,
                            ref rightValue,
                            "mismatch",
                            false,
                            this.leftDataTypes,
                            this.rightDataTypes);
                        break;
                    case PartState.EXTRA:
                        tmpStr = "right only";
                        break;
                    case PartState.MISSING:
                        tmpStr = "left only";
                        break;
                    case PartState.DUPLICATE:
                        tmpStr = "duplicate";
                        break;
                    case PartState.NON_UNIQUE_JOIN:
                        tmpStr = "non-unique join";
                        break;
                    default:
                        // A regular cell is labelled "match within tolerance" only when the record
                        // is in the tolerance set.
                        tmpStr = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(
                            headerItem.LeftHeaderForDataset,
                            headerItem.RightHeaderForDataset,
                            ref leftValue,
                            ref rightValue,
                            isMatchedWithinTolerance ? "match within tolerance" : "match",
                            isMatchedWithinTolerance,
                            this.leftDataTypes,
                            this.rightDataTypes);
                        break;
                }
                // Right rows carry the mapped left line (or null) and their own one-based right
                // line.
                diffValues.Add(new Tuple<string, int?, int?>(tmpStr, leftHeaderItemNumber, rightRecordID + 1));
            }
            return diffValues;
        }

        /// <summary>
        /// Collecting comment values for specific header
        /// </summary>
        /// <param name="headerItem">Header which should be processed</param>
        /// <returns>list of tuples:
        /// Item1 - Comment for element
        /// Item2 - Line number for left file
        /// Item3 - Line number for right file</returns>
        private List<Tuple<string, int?, int?>> GetCommentValues(HeaderItem headerItem)
        {
            // Primary key headers are fetched once and reused for every record to build the
            // profile lookup key.
            List<HeaderItem> pkHeadersList = getPKHeadersList();

            List<Tuple<string, int?, int?>> tuples = new List<Tuple<string, int?, int?>>();

            string tmpStr = string.Empty;
            string leftValueStr = string.Empty;
            string rightValueStr = string.Empty;
            string leftValue = string.Empty;
            string rightValue = string.Empty;

            // Maps each primary key header to this record's key value, and is cleared and refilled
            // for each record. As a SortedDictionary it orders entries with HeaderItem's default
            // comparer, and Add rejects a header that appears twice in pkHeadersList.
            SortedDictionary<HeaderItem, string> headerValueDictionary = new SortedDictionary<HeaderItem, string>();

            int recordID;
            bool isLeftDuplicated;
            bool isLeftNonUniqueJoin;
            PartState partState;
            IDictionary<string, string> leftRecord;
            for (int c = 0; c < filteredLeftOnlyRecordIDs.Count; c++)
            {
                recordID = filteredLeftOnlyRecordIDsList[c];
                isLeftDuplicated = leftDuplicateRecordsIDs.Contains(recordID);
                isLeftNonUniqueJoin = leftNonUniqueJoins.Contains(recordID);
                // Same precedence as the left loop of GetDiffValues: missing, then duplicate, then
                // non-unique join, then regular.
                partState = (missingMismatches.ContainsKey(recordID.ToString()) ? PartState.MISSING : (isLeftDuplicated ? PartState.DUPLICATE :
                    (isLeftNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR)));

                leftRecord = leftParser.GetRecord(recordID);
                headerValueDictionary.Clear();
                foreach (HeaderItem pkHeader in pkHeadersList)
                {
                    leftValue = string.Empty;
                    // Left-only rows read key values by the header's LeftHeader name. A missing
                    // column yields null, which is stored as an empty string.
                    if (!String.IsNullOrEmpty(pkHeader.LeftHeader))
                    {
                        leftRecord.TryGetValue(pkHeader.LeftHeader, out leftValue);
                    }
                    headerValueDictionary.Add(pkHeader, (leftValue ?? string.Empty));
                }

                leftValueStr = string.Empty;
                rightValueStr = string.Empty;
                leftValue = string.Empty;
                rightValue = string.Empty;

                if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    // The left cell becomes the original value. The reporting value stays empty
                    // because a left-only row has no right record.
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValueStr);
                }

                tmpStr = GetComment(headerValueDictionary, partState, headerItem, leftValueStr ?? string.Empty, rightValueStr);

                // Left-only rows get their one-based left line and a null right line, the same
                // numbering GetDiffValues uses.
                tuples.Add(new Tuple<string, int?, int?>(tmpStr, recordID + 1, null));
            }

            int? leftHeaderItemNumber;
            for (int c = 0; c < filteredRightRecordIDs.Count; c++)
            {
                int rightRecordID = filteredRightRecordIDsList[c];
                bool isRightDuplicated = rightDuplicateRecordsIDs.Contains(rightRecordID);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordID);
                bool isRightOnlyRecord = diffsByPath.ContainsKey(rightRecordID.ToString());

                IDictionary<string, string> rightRecord = rightParser.GetRecord(rightRecordID);
                // The left line comes from lineMappings plus 1, or null for duplicates, non-unique
                // joins and unmapped records.
                leftHeaderItemNumber = ((isRightDuplicated || isRightNonUniqueJoin || !this.lineMappingPresents || !this.lineMappings.ContainsKey(rightRecordID)) ?
                    (int?)null : this.lineMappings[rightRecordID] + 1);

                IDictionary<string, string> leftMatchedRecord = (leftHeaderItemNumber.HasValue ? leftParser.GetRecord(leftHeaderItemNumber.Value - 1) : null);

                headerValueDictionary.Clear();
                foreach (HeaderItem pkHeader in pkHeadersList)
                {
                    leftValue = string.Empty;
                    // Key values come from the matched left record when there is one and the
                    // header has a left column. Otherwise they are taken from the right record, so
                    // unmatched right rows are still keyed under the same primary key headers.
                    if (!String.IsNullOrEmpty(pkHeader.LeftPhysicalHeader) && leftHeaderItemNumber.HasValue)
                    {
                        leftMatchedRecord.TryGetValue(pkHeader.LeftPhysicalHeader, out leftValue);
                    }
                    else if (!String.IsNullOrEmpty(pkHeader.RightPhysicalHeader))
                    {
                        rightRecord.TryGetValue(pkHeader.RightPhysicalHeader, out leftValue);
                    }
                    headerValueDictionary.Add(pkHeader, (leftValue ?? string.Empty));
                }

                leftValueStr = string.Empty;
                rightValueStr = string.Empty;
                leftValue = string.Empty;
                rightValue = string.Empty;

                tmpStr = string.Empty;
                partState = (isRightDuplicated) ? PartState.DUPLICATE : ((isRightNonUniqueJoin) ? PartState.NON_UNIQUE_JOIN :
                    ((isRightOnlyRecord) ? PartState.EXTRA : PartState.REGULAR));

                // Whole-record states are fixed first. Only an ordinary record is refined by a
                // cell difference to EXTRA or DIFFERENCE.
                if (!isRightDuplicated && !isRightNonUniqueJoin && !isRightOnlyRecord)
                {
                    if (diffsByPath.ContainsKey(rightRecordID + ":" + headerItem.RightHeader))
                    {
                        DifferenceDescription dd = diffsByPath[rightRecordID + ":" + headerItem.RightHeader];
                        switch (dd.differenceType)
                        {
                            case DifferenceType.EXTRA:
                                partState = PartState.EXTRA;
                                break;
                            default:
                                partState = PartState.DIFFERENCE;
                                break;
                        }
                    }
                }
                // Unlike GetDiffValues, both cell values are read here for every right record,
                // including duplicates and right-only ones. An absent column comes back as null
                // and is replaced by an empty string in the call below.
                if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader) && leftHeaderItemNumber.HasValue)
                {
                    leftMatchedRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                }
                if (!String.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                tmpStr = GetComment(headerValueDictionary, partState, headerItem, leftValue ?? string.Empty, rightValue ?? string.Empty);

                // The tuple layout matches GetDiffValues, so comment and status lists for the same
                // header line up row by row.
                tuples.Add(new Tuple<string, int?, int?>(tmpStr, leftHeaderItemNumber, rightRecordID + 1));
            }
            return tuples;
        }

        /// <summary>
        /// Collecting comment values for all headers
        /// </summary>
        /// <param name="approvalStatusValues">Approval status values for all rows</param>
        /// <param name="exceptionStatusValues">Exception status values for all rows</param>
        /// <returns>list of tuples:
        /// Item1 - Comment for element
        /// Item2 - Header item object
        /// Item3 - Line number for left file
        /// Item4 - Line number for right file</returns>
        private List<Tuple<string, HeaderItem, int?, int?>> GetAllCommentValues(out Dictionary<int, string> approvalStatusValues,
            out Dictionary<int, string> exceptionStatusValues)
        {
            List<HeaderItem> pkHeadersList = getPKHeadersList();
            List<Tuple<string, HeaderItem, int?, int?>> tuples = new List<Tuple<string, HeaderItem, int?, int?>>();
            // Both status maps are keyed by the row's ordinal: the left line when the row has one,
            // otherwise the left record count plus the right line, as in the final sort.
            approvalStatusValues = new Dictionary<int, string>();
            exceptionStatusValues = new Dictionary<int, string>();

            string leftValue = string.Empty;
            string rightValue = string.Empty;
            string finalComment = string.Empty;
            string approvalStatus = string.Empty;
            string exceptionStatus = string.Empty;

            SortedDictionary<HeaderItem, string> headerValueDictionary = new SortedDictionary<HeaderItem, string>();

            Dictionary<DataRecord, DataRecord> allPrimaryKeysDict = new Dictionary<DataRecord, DataRecord>();
            Dictionary<ProfileEntry, ProfileEntry> dict = new Dictionary<ProfileEntry, ProfileEntry>();
            // Walks the full leftOnlyRecordsIDs, not the filtered list, so comments are gathered
            // for every left-only record whatever the grid's filter shows.
            foreach (int recordID in leftOnlyRecordsIDs)
            {
                bool isLeftDuplicated = leftDuplicateRecordsIDs.Contains(recordID);
                bool isLeftNonUniqueJoin = leftNonUniqueJoins.Contains(recordID);
                PartState partState = (missingMismatches.ContainsKey(recordID.ToString()) ? PartState.MISSING : (isLeftDuplicated ? PartState.DUPLICATE :
                    (isLeftNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR)));
                if (partState == PartState.REGULAR)
                {
                    // Nothing should be added. In approval grid row data will be copied from left side
                    continue;
                }

                // Key values use the header's LeftHeader name, as in the left loop of
                // GetCommentValues.
                IDictionary<string, string> leftRecord = leftParser.GetRecord(recordID);
                headerValueDictionary.Clear();
                foreach (HeaderItem pkHeader in pkHeadersList)
                {
                    leftValue = string.Empty;
                    if (!String.IsNullOrEmpty(pkHeader.LeftHeader))
                    {
                        leftRecord.TryGetValue(pkHeader.LeftHeader, out leftValue);
                    }
                    headerValueDictionary.Add(pkHeader, (leftValue ?? string.Empty));
                }

                leftValue = string.Empty;
                rightValue = string.Empty;
                finalComment = string.Empty;

                // Only the first column with a HeaderItem tag and a header beginning with
                // "Comment" is used, because a whole-record state carries one comment per row.
                foreach (var column in this.paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    // Grid columns are WPF dispatcher objects, so their tag and header are read
                    // through the application dispatcher. Invoke runs the delegate directly when
                    // the caller is already on the UI thread, and blocks until it finishes
                    // otherwise.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    }));

                    if ((headerItem == null) || !isCommentColumn)
                    {
                        continue;
                    }
                    if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                    }
                    finalComment = GetComment(headerValueDictionary, partState, headerItem, leftValue ?? string.Empty, rightValue ?? string.Empty);

                    tuples.Add(new Tuple<string, HeaderItem, int?, int?>(finalComment, headerItem, recordID + 1, null));
                    break;
                }

                // With isLeftOnlyRecordExt fixed to true and isRightOnlyRecordExt to false, the
                // condition holds for every record that reaches here. Each non-regular left-only
                // record therefore gets an approval and exception status under its one-based left
                // line.
                bool isLeftDuplicatedExt = isLeftDuplicated || isLeftNonUniqueJoin;
                bool isLeftOnlyRecordExt = true;
                bool isRightOnlyRecordExt = false;
                if (isLeftDuplicatedExt || (isLeftOnlyRecordExt && !isRightOnlyRecordExt) || (!isLeftOnlyRecordExt && isRightOnlyRecordExt))
                {
                    // Both statuses are derived from the same primary key values that were used to
                    // look up the comment.
                    approvalStatus = GetApprovalStatus(headerValueDictionary);
                    approvalStatusValues.Add(recordID + 1, approvalStatus);
                    exceptionStatus = GetExceptionStatus(headerValueDictionary);
                    exceptionStatusValues.Add(recordID + 1, exceptionStatus);
                }
            }

            // Right records are scanned directly by ID, skipping header and footer rows. Example:
            // with 1 header row, 2 footer rows and 10 records, IDs 1 through 7 are visited.
            int headerRecordsCount = this.rightHeaderRowsCount;
            int footerRecordsCount = this.rightParser.RecordCount - this.rightFooterRowsCount;

            for (int recordID = headerRecordsCount; recordID < footerRecordsCount; recordID++)
            {
                bool isRightDuplicated = rightDuplicateRecordsIDs.Contains(recordID);
                bool isRightNonUniqueJoin = rightNonUniqueJoins.Contains(recordID);
                bool isRightOnlyRecord = diffsByPath.ContainsKey(recordID.ToString());
                IDictionary<string, string> rightRecord = rightParser.GetRecord(recordID);

                int? leftHeaderItemNumber = ((isRightDuplicated || isRightNonUniqueJoin || !this.lineMappingPresents || !this.lineMappings.ContainsKey(recordID)) ?
                    (int?)null : this.lineMappings[recordID] + 1);

                IDictionary<string, string> leftMatchedRecord = (leftHeaderItemNumber.HasValue ? leftParser.GetRecord(leftHeaderItemNumber.Value - 1) : null);

                headerValueDictionary.Clear();
                foreach (HeaderItem pkHeader in pkHeadersList)
                {
                    leftValue = string.Empty;
                    if (!String.IsNullOrEmpty(pkHeader.LeftPhysicalHeader) && leftHeaderItemNumber.HasValue)
                    {
                        leftMatchedRecord.TryGetValue(pkHeader.LeftPhysicalHeader, out leftValue);
                    }
                    else if (!String.IsNullOrEmpty(pkHeader.RightPhysicalHeader))
                    {
                        rightRecord.TryGetValue(pkHeader.RightPhysicalHeader, out leftValue);
                    }
                    headerValueDictionary.Add(pkHeader, (leftValue ?? string.Empty));
                }

                leftValue = string.Empty;
                rightValue = string.Empty;
                finalComment = string.Empty;
                PartState partState = (isRightDuplicated) ? PartState.DUPLICATE : ((isRightNonUniqueJoin) ? PartState.NON_UNIQUE_JOIN :
                    ((isRightOnlyRecord) ? PartState.EXTRA : PartState.REGULAR));

                // For a whole-record state, one tuple is added for the first comment column and
                // the scan stops. For an ordinary record, every comment column with a cell
                // difference gets its own tuple, and columns without one add nothing.
                foreach (var column in this.paramsDataGrid.parametersDataGrid.Columns)
                {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    }));

                    if ((headerItem == null) || !isCommentColumn)
                    {
                        continue;
                    }
                    if (!String.IsNullOrEmpty(headerItem.LeftPhysicalHeader) && leftHeaderItemNumber.HasValue)
                    {
                        leftMatchedRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                    }
                    if (!String.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                    {
                        rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                    }

                    if (isRightDuplicated || isRightNonUniqueJoin || isRightOnlyRecord)
                    {
                        finalComment = GetComment(headerValueDictionary, partState, headerItem, leftValue, rightValue);
                        tuples.Add(new Tuple<string, HeaderItem, int?, int?>(finalComment, headerItem, leftHeaderItemNumber, recordID + 1));
                        break;
                    }

                    // Each differing column sets partState from its own DifferenceDescription just
                    // before its GetComment call.
                    if (diffsByPath.ContainsKey(recordID + ":" + headerItem.RightHeader))
                    {
                        DifferenceDescription dd = diffsByPath[recordID + ":" + headerItem.RightHeader];
                        switch (dd.differenceType)
                        {
                            case DifferenceType.EXTRA:
                                partState = PartState.EXTRA;
                                break;
                            default:
                                partState = PartState.DIFFERENCE;
                                break;
                        }

                        finalComment = GetComment(headerValueDictionary, partState, headerItem, leftValue ?? string.Empty, rightValue ?? string.Empty);

                        tuples.Add(new Tuple<string, HeaderItem, int?, int?>(finalComment, headerItem, leftHeaderItemNumber, recordID + 1));
                    }
                }
                // Besides whole-record states, a record in the unmatched set also gets a status,
                // but only when calculateStatusInOldWay is not set.
                bool isRecordUnmatched = !this.calculateStatusInOldWay ? this.unmatchedRecordsIDs.Contains(recordID) : false;
                if ((isRightDuplicated || isRightNonUniqueJoin || isRightOnlyRecord || isRecordUnmatched))
                {
                    approvalStatus = GetApprovalStatus(headerValueDictionary);
                    // The key is the mapped left line, or for an unmapped row the left record
                    // count plus the one-based right line. Example: with 100 left records,
                    // unmapped right record 4 is keyed 105.
                    approvalStatusValues.Add((leftHeaderItemNumber.HasValue ? leftHeaderItemNumber.Value : (leftParser.RecordCount + recordID + 1)), approvalStatus);
                    exceptionStatus = GetExceptionStatus(headerValueDictionary);
                    exceptionStatusValues.Add((leftHeaderItemNumber.HasValue ? leftHeaderItemNumber.Value : (leftParser.RecordCount + recordID + 1)), exceptionStatus);
                }
            }

            // These comments are set by user manually
            foreach (ListItem listItem in this.paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<ListItem>)
            {
                // Grid rows override gathered comments. For each compared cell whose state is not
                // regular, a tuple for the same header at the same ordinal is dropped and replaced
                // by the cell's DisplayComment.
                foreach (DelimitedItem headerItem in listItem.Items.Values)
                {
                    if (!headerItem.IsToCompare || headerItem.State == PartState.REGULAR)
                    {
                        continue;
                    }
                    // The ordinal used for matching is the left line if present, otherwise the
                    // left record count plus the right line. Only the first matching tuple is
                    // removed.
                    Tuple<string, HeaderItem, int?, int?> tp = tuples.Where(x => x.Item2 == headerItem.Header &&
                        listItem.DisplayIndex == (x.Item3.HasValue ? x.Item3 : leftParser.RecordCount + x.Item4)).FirstOrDefault();
                    if (tp != null)
                    {
                        tuples.Remove(tp);
                    }

                    int? leftRecordNumber = new int?(listItem.LeftRecordNumber);
                    // A record number of 0 means the row has no record on that side, so it is
                    // stored as null like the gathered tuples.
                    if (leftRecordNumber == 0)
                    {
                        leftRecordNumber = null;
                    }
                    int? rightRecordNumber = new int?(listItem.RightRecordNumber);
                    if (rightRecordNumber == 0)
                    {
                        rightRecordNumber = null;
                    }

                    tuples.Add(new Tuple<string, HeaderItem, int?, int?>(headerItem.DisplayComment, headerItem.Header, leftRecordNumber, rightRecordNumber));
                    // Rows missing from either file, duplicates and non-unique joins add only
                    // their first qualifying cell, matching the single comment gathered for a
                    // whole-record row.
                    if (!(listItem.PresentsInLeftFile && listItem.PresentsInRightFile && !listItem.IsDuplicate) || listItem.IsNonUniqueJoin)
                    {
                        break;
                    }
                }
            }
            // Orders tuples by the same ordinal, the left line or else the left record count plus
            // the right line, so right-only rows follow all left lines. List.Sort is not stable,
            // so tuples with equal ordinals keep no fixed order among themselves.
            tuples.Sort((a, b) =>
            {
                return ((a.Item3 == (int?)null) ? (leftParser.RecordCount + a.Item4) : a.Item3).Value.
                CompareTo(((b.Item3 == (int?)null) ? (leftParser.RecordCount + b.Item4) : b.Item3).Value);
            });

            return tuples;
        }

        /// <summary>
        /// Get Comment by specific PK values (of left file) and header item
        /// </summary>
        /// <param name="headerWithPKValues">Header with PK values</param>
        /// <param name="partState">Part State type</param>
        /// <param name="headerItem">Header item</param>
        /// <param name="originalValue">Original (Left) value</param>
        /// <param name="reportingValue">Reporting value</param>
        private string GetComment(SortedDictionary<HeaderItem, string> headerWithPKValues,
            PartState partState, HeaderItem headerItem,
            string originalValue, string reportingValue)
        {
            // Primary key values are re-keyed by each header's dataset name. A later header with
            // the same name overwrites an earlier one.
            SortedDictionary<string, string> pkNamesValues = new SortedDictionary<string, string>();
            foreach (KeyValuePair<HeaderItem, string> kvp1 in headerWithPKValues)
            {
                pkNamesValues[kvp1.Key.LeftHeaderForDataset] = kvp1.Value;
            }
            // The probe entry serves only as a dictionary key into the current profile. Whether a
            // stored entry is found depends on ProfileEntry's equality and hash over these
            // arguments.
            ProfileEntry keyProfileEntry = new ProfileEntry(EntryType.NOT_REVIEWED, TargetType.ROW, this.comparisonID, pkNamesValues);
            ProfileEntry foundProfileEntry = null;
            this.currentProfile.ProfileEntries.TryGetValue(keyProfileEntry, out foundProfileEntry);

            string tmpStr = string.Empty;
            // Regular cells, and rows that have no profile entry, return an empty string.
            if ((foundProfileEntry != null) && (partState != PartState.REGULAR))
            {
                if ((partState == PartState.EXTRA) ||
                    (partState == PartState.MISSING) ||
                    (partState == PartState.NON_UNIQUE_JOIN) ||
                    (partState == PartState.DUPLICATE)
                   )
                {
                    // Whole-record states take the entry's first comment in the Comments
                    // collection's enumeration order, with no match on the column.
                    tmpStr = (foundProfileEntry.Comments.Count != 0) ? foundProfileEntry.Comments.First().Value.CurrentCommentMessage : string.Empty;
                }
                else
                {
                    CommentsLibraryEntry commentsLibraryEntry = null;
                    CommentsLibraryEntry originalCommentsLibraryEntry = null;
                    int namePathType = 0;
                    MismatchType mismatchType;
                    // Only states not handled above reach this switch. DIFFERENCE maps to DIFF,
                    // and any state without a case of its own falls to NON_UNIQUE_JOIN.
                    switch (partState)
                    {
                        case PartState.DIFFERENCE:
                            {
                                mismatchType = MismatchType.DIFF;
                                break;
                            }
                        case PartState.MISSING:
                            {
                                mismatchType = MismatchType.MISSING;
                                break;
                            }
                        case PartState.EXTRA:
                            {
                                mismatchType = MismatchType.EXTRA;
                                break;
                            }
                        case PartState.DUPLICATE:
                            {
                                mismatchType = MismatchType.DUPLICATE;
                                break;
                            }
                        default:
                            {
                                mismatchType = MismatchType.NON_UNIQUE_JOIN;
                                break;
                            }
                    }

                    // The probe comment carries null library entries, name path type 0, the
                    // mismatch type, the column path and both values. MISSING uses the left
                    // mismatches-profile header, and any other state uses the right one unless it
                    // is null.
                    Comment keyComment = new Comment(commentsLibraryEntry, originalCommentsLibraryEntry,
                        (NamePathType)namePathType, mismatchType, (partState == PartState.MISSING) ? headerItem.LeftHeaderForMismatchesProfile :
                        ((headerItem.RightHeaderForMismatchesProfile != null) ? headerItem.RightHeaderForMismatchesProfile : headerItem.LeftHeaderForMismatchesProfile),
                        string.Empty, string.Empty, originalValue, reportingValue);

                    Comment comment = null;
                    // A stored comment is returned only if the Comments collection finds one equal
                    // to the probe. Otherwise the result stays empty.
                    if (foundProfileEntry.Comments.TryGetValue(keyComment, out comment))
                    {
                        tmpStr = comment.CurrentCommentMessage;
                    }
                }
            }

            return tmpStr;
        }
    }
}
