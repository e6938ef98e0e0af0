/*
 * Builds the text shown for one column, the comment text for one column, and the full set of
 * comment, approval and exception values across all comment columns of the delimited comparison.
 * Each method walks left-only records first and then right records, classifying each row as
 * difference, duplicate, non-unique join, right only or regular from shared lookup sets and the
 * diffsByPath map. Each result is a tuple of text plus 1-based left and right row numbers. Right
 * rows are paired with left rows through lineMappings, and each row's primary-key values are
 * gathered into a SortedDictionary for GetComment, GetApprovalStatus and GetExceptionStatus. The
 * all-values method then overlays comments held in the parameters grid and sorts everything into
 * one numbering where unpaired right rows follow every left row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections;
using System.Linq;
using static RegressionTool.Utils;
using System.Xml.Linq;
using RegressionTool.Components.View;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.ComparisonDialogs;
using System.Collections.Concurrent;
using System.Windows.Documents;

namespace RegressionTool.Components {
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog : UserControl, IMultiComparisonResultsDialog {

        #region Parts
        /// <summary>
        /// Gets the full diff parts by header item.
        /// </summary>
        /// <param name="headerItem">A header item.</param>
        /// <returns>The list of the full diff parts of the column specified by the header item.</returns>
        private List<Tuple<string, int?, int?>> GetDiffValues(HeaderItem headerItem) {
            // Each tuple holds the cell text, the 1-based left row and the 1-based right row; a
            // null row number means that side has no record.
            List<Tuple<string, int?, int?>> list = new List<Tuple<string, int?, int?>>();

            string diffValue = string.Empty;
            string leftComment = string.Empty;
            string rightComment = string.Empty;

            // Left-only rows come first: the loop reads filteredLeftOnlyRecordIDsList by position,
            // bounded by the Count of filteredLeftOnlyRecordIDs, so it relies on the two holding
            // the same number of entries.
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++) {
                int l = filteredLeftOnlyRecordIDsList[i];

                bool isDuplicate = leftDuplicateRecordsIDs.Contains(l);
                bool isNonUniqueJoin = leftNonUniqueJoins.Contains(l);
                bool isMissing = missingMismatches.ContainsKey($"{l}");
                bool isMatchedWithinTolerance = false;
                // Priority order: a record listed in missingMismatches, keyed by the record index
                // as a string such as "12", counts as a difference even if it is also a duplicate;
                // otherwise duplicate beats non-unique join, and anything else is regular.
                PartState status = isMissing ? PartState.DIFFERENCE : (isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR));

                // The raw record is split into a header-to-value dictionary using the left
                // headers, so the column's physical header can be looked up by name.
                Dictionary<string, string> leftRecord = getRecordFromString(leftParser.GetRecord(l), leftHeaders);

                diffValue = string.Empty;
                leftComment = string.Empty;
                rightComment = string.Empty;

                // Columns that exist only on the right have no left physical header, so
                // leftComment stays empty; rightComment always stays empty for a left-only row.
                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader)) {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftComment);
                }

                // DIFFERENCE and the default case delegate to GetDiffStringForElement, which
                // receives both values by ref; the fixed strings cover states that carry no
                // per-cell value.
                switch (status) {
                    case PartState.DIFFERENCE:
                        diffValue = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftComment, ref rightComment, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.MISSING:
                        diffValue = "left only";
                        break;
                    case PartState.DUPLICATE:
                        diffValue = "duplicate";
                        break;
                    case PartState.NON_UNIQUE_JOIN:
                        diffValue = "non-unique join";
                        break;
                    default:
                        // For left-only rows isMatchedWithinTolerance is always false, so a
                        // regular row is rendered as a plain "match".
                        diffValue = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftComment, ref rightComment, isMatchedWithinTolerance ? "match within tolerance" : "match", isMatchedWithinTolerance, leftDataTypes, rightDataTypes);
                        break;
                }

                // Record index l is 0-based, so l + 1 gives the displayed row; index 4 becomes row
                // 5, with no right row.
                list.Add(new Tuple<string, int?, int?>(diffValue, l + 1, null));
            }

            // Right rows follow, again indexed positionally through the list counterpart of
            // filteredRightRecordIDs.
            for (int i = 0; i < filteredRightRecordIDs.Count; i++) {
                int r = filteredRightRecordIDsList[i];

                bool isDuplicate = rightDuplicateRecordsIDs.Contains(r);
                bool isNonUniqueJoin = rightNonUniqueJoins.Contains(r);
                bool isDifference = diffsByPath.ContainsKey($"{r}");
                // Tolerance matches are honoured only when calculateStatusInOldWay is off; in the
                // old mode every regular row reads as an exact match.
                bool isMatchedWithinTolerance = !calculateStatusInOldWay && matchedWithinToleranceRecordsIDs.Contains(r);

                Dictionary<string, string> rightRecord = getRecordFromString(rightParser.GetRecord(r), rightHeaders);

                int? leftRow = null;
                // Only rows that are neither duplicates nor non-unique joins are paired with a
                // left row, and only when a line mapping exists; the mapped 0-based left index is
                // shifted to 1-based, so lineMappings[6] = 2 gives leftRow 3.
                if (!isDuplicate && !isNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(r)) {
                    leftRow = lineMappings[r] + 1;
                }

                // leftRow - 1 converts back to the 0-based index the parser expects; unpaired rows
                // get no left record, which is why every later left lookup checks leftRow first.
                Dictionary<string, string> leftRecord = leftRow != null ? getRecordFromString(leftParser.GetRecord((int)leftRow - 1), leftHeaders) : null;

                leftComment = string.Empty;
                rightComment = string.Empty;

                // A key of just the record index in diffsByPath marks the whole right record as a
                // difference, shown as right only; duplicate and non-unique join take precedence
                // over it.
                PartState diffStatus = isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : (isDifference ? PartState.EXTRA : PartState.REGULAR));

                // Per-cell differences are examined only for otherwise plain rows: a key of the
                // form "{row}:{RightHeader}", such as "6:Amount", turns this one cell into EXTRA
                // or, for any other difference type, a mismatch.
                if (!isDuplicate && !isNonUniqueJoin && !isDifference) {
                    if (diffsByPath.ContainsKey($"{r}:{headerItem.RightHeader}")) {
                        diffStatus = PartState.REGULAR;
                        DifferenceDescription diff = diffsByPath[$"{r}:{headerItem.RightHeader}"];
                        switch (diff.differenceType) {
                            case DifferenceType.EXTRA:
                                diffStatus = PartState.EXTRA;
                                break;
                            default: {
                                    diffStatus = PartState.DIFFERENCE;
                                    break;
                                }
                            }
                        }

                    // Cell values are read only for plain rows and use the dictionary indexer, so
                    // the physical header must be present in the parsed record; rows classified as
                    // a whole keep empty values.
                    if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader) && leftRow != null) {
                        leftComment = leftRecord[headerItem.LeftPhysicalHeader];
                    }
                    if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader)) {
                        rightComment = rightRecord[headerItem.RightPhysicalHeader];
                    }
                }

                // Same mapping from state to text as the left-only loop, with EXTRA rendered as
                // "right only".
                switch (diffStatus) {
                    case PartState.DIFFERENCE:
                        diffValue = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftComment, ref rightComment, "mismatch", false, leftDataTypes, rightDataTypes);
                        break;
                    case PartState.EXTRA:
                        diffValue = "right only";
                        break;
                    case PartState.MISSING:
                        diffValue = "left only";
                        break;
                    case PartState.DUPLICATE:
                        diffValue = "duplicate";
                        break;
                    case PartState.NON_UNIQUE_JOIN:
                        diffValue = "non-unique join";
                        break;
                    default:
                        diffValue = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftComment, ref rightComment, isMatchedWithinTolerance ? "match within tolerance" : "match", isMatchedWithinTolerance, leftDataTypes, rightDataTypes);
                        break;
                    }

                // The left row is null when the right row is unpaired; right index 9 with no
                // mapping yields (text, null, 10).
                list.Add(new Tuple<string, int?, int?>(diffValue, leftRow, r + 1));
            }

            return list;
        }
        #endregion Parts

        #region Comments
        /// <summary>
        /// Gets the comments by header item.
        /// </summary>
        /// <param name="headerItem">A header item.</param>
        /// <returns>The list of the comments of the column specified by the header item.</returns>
        private List<Tuple<string, int?, int?>> GetCommentValues(HeaderItem headerItem) {
            // Primary-key columns are recognised by a grid header starting with "PK"; their
            // HeaderItem is read from the attached DataGridHelper.Tag property.
            List<HeaderItem> pkHeaderItems = new List<HeaderItem>();
            foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns) {
                if (column.Header.ToString().StartsWith("PK")) {
                    HeaderItem pkItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                    pkHeaderItems.Add(pkItem);
                }
            }

            List<Tuple<string, int?, int?>> list = new List<Tuple<string, int?, int?>>();

            string diffValue = string.Empty;
            string leftComment = string.Empty;
            string rightComment = string.Empty;

            // One SortedDictionary is reused for every row and cleared before each fill; it orders
            // key values by HeaderItem using its default comparer, and Add would throw if the same
            // HeaderItem appeared twice among the PK columns.
            SortedDictionary<HeaderItem, string> pkKeys = new SortedDictionary<HeaderItem, string>();

            // Left-only rows take their state with the same priority as GetDiffValues, with
            // missingMismatches checked first.
            for (int i = 0; i < filteredLeftOnlyRecordIDs.Count; i++) {
                int l = filteredLeftOnlyRecordIDsList[i];

                bool isDuplicate = leftDuplicateRecordsIDs.Contains(l);
                bool isNonUniqueJoin = leftNonUniqueJoins.Contains(l);
                PartState diffStatus = missingMismatches.ContainsKey($"{l}") ? PartState.DIFFERENCE : (isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR));
                Dictionary<string, string> leftRecord = getRecordFromString(leftParser.GetRecord(l), leftHeaders);

                pkKeys.Clear();
                // Key values come from the left record; a PK with no left physical header, or one
                // absent from the record, contributes an empty string because the null left by
                // TryGetValue is replaced.
                foreach (HeaderItem pkItem in pkHeaderItems) {
                    leftComment = string.Empty;
                    if (!string.IsNullOrEmpty(pkItem.LeftPhysicalHeader)) {
                        leftRecord.TryGetValue(pkItem.LeftPhysicalHeader, out leftComment);
                    }
                    pkKeys.Add(pkItem, leftComment ?? string.Empty);
                }

                leftComment = string.Empty;
                rightComment = string.Empty;
                diffValue = string.Empty;
                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader)) {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftComment);
                }

                // GetComment receives the key values, the state and both cell values; for a
                // left-only row the right value is always empty.
                diffValue = GetComment(pkKeys, diffStatus, headerItem, leftComment ?? string.Empty, rightComment ?? string.Empty);

                list.Add(new Tuple<string, int?, int?>(diffValue, l + 1, null));
            }

            // r is the position in the filtered list and rr the actual 0-based record index.
            for (int r = 0; r < filteredRightRecordIDs.Count; r++) {
                int rr = filteredRightRecordIDsList[r];

                bool isDuplicate = rightDuplicateRecordsIDs.Contains(rr);
                bool isNonUniqueJoin = rightNonUniqueJoins.Contains(rr);
                bool isDifference = diffsByPath.ContainsKey($"{rr}");

                Dictionary<string, string> rightRecord = getRecordFromString(rightParser.GetRecord(rr), rightHeaders);

                int? leftRow = null;
                // Pairing follows the same rules as GetDiffValues, so duplicates and non-unique
                // joins never get a left row.
                if (!isDuplicate && !isNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(rr)) {
                    leftRow = lineMappings[rr] + 1;
                }

                Dictionary<string, string> leftRecord = leftRow != null ? getRecordFromString(leftParser.GetRecord((int)leftRow - 1), leftHeaders) : null;

                pkKeys.Clear();
                PartState diffStatus = isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : (isDifference ? PartState.EXTRA : PartState.REGULAR));
                // For each key column the paired left record is used when present and the key has
                // a left side, otherwise the right record; leftComment is only scratch here, so a
                // right-only row still gets its key values.
                foreach (HeaderItem pkItem in pkHeaderItems) {
                    leftComment = string.Empty;
                    if (!string.IsNullOrEmpty(pkItem.LeftPhysicalHeader) && leftRow != null) {
                        leftRecord.TryGetValue(pkItem.LeftPhysicalHeader, out leftComment);
                    } else if (!string.IsNullOrEmpty(pkItem.RightPhysicalHeader)) {
                        rightRecord.TryGetValue(pkItem.RightPhysicalHeader, out leftComment);
                    }
                    pkKeys.Add(pkItem, leftComment ?? string.Empty);
                }

                leftComment = string.Empty;
                rightComment = string.Empty;
                diffValue = string.Empty;

                // Only plain rows look for a per-cell difference; for a mismatch the left value
                // comes from the paired left record, empty when unpaired or when the column has no
                // left side, while EXTRA leaves it empty.
                if (!isDuplicate && !isNonUniqueJoin && !isDifference) {
                    if (diffsByPath.ContainsKey($"{rr}:{headerItem.RightHeader}")) {
                        DifferenceDescription diff = diffsByPath[$"{rr}:{headerItem.RightHeader}"];
                        switch (diff.differenceType) {
                            case DifferenceType.EXTRA:
                                diffStatus = PartState.EXTRA;
                                break;
                            default: {
                                    diffStatus = PartState.DIFFERENCE;
                                    leftComment = string.IsNullOrEmpty(headerItem.LeftPhysicalHeader) || leftRow == null ? string.Empty : leftRecord[headerItem.LeftPhysicalHeader];
                                    break;
                                }
                        }
                    }
                }

                // Unlike GetDiffValues, the right value is read for every row state, including
                // duplicates and record-level differences, whenever the column has a right side.
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader)) {
                    rightComment = rightRecord[headerItem.RightPhysicalHeader] ?? string.Empty;
                }

                // Rows are emitted in the same order and with the same row numbers as
                // GetDiffValues.
                diffValue = GetComment(pkKeys, diffStatus, headerItem, leftComment, rightComment);
                list.Add(new Tuple<string, int?, int?>(diffValue, leftRow, rr + 1));
            }

            return list;
        }
        #endregion Comments


        /// <summary>
        /// Gets the all comments values.
        /// </summary>
        /// <param name="approvalStatusValues">The approval status values.</param>
        /// <param name="exceptionStatusValues">The exception status values.</param>
        /// <returns>The list of the comments and approval/exception status updating against every record.</returns>
        private List<Tuple<string, HeaderItem, int?, int?>> GetAllCommentValues(out Dictionary<int, string> approvalStatusValues, out Dictionary<int, string> exceptionStatusValues) {
            // Unlike GetCommentValues, this walks every record rather than the filtered sets, and
            // only emits entries for rows or cells that are not regular.
            List<HeaderItem> pkHeaderItems = getPKHeadersList();

            List<Tuple<string, HeaderItem, int?, int?>> list = new List<Tuple<string, HeaderItem, int?, int?>>();

            string diffValue = string.Empty;
            string leftComment = string.Empty;
            string rightComment = string.Empty;
            string approvalStatus = string.Empty;
            string exceptionStatus = string.Empty;

            SortedDictionary<HeaderItem, string> pkKeys = new SortedDictionary<HeaderItem, string>();
            // Both out dictionaries use one combined row numbering: the 1-based left row, or for
            // unpaired right rows left RecordCount + right index + 1.
            approvalStatusValues = new Dictionary<int, string>();
            exceptionStatusValues = new Dictionary<int, string>();

            foreach (int l in leftOnlyRecordsIDs) {
                bool isDuplicate = leftDuplicateRecordsIDs.Contains(l);
                bool isNonUniqueJoin = leftNonUniqueJoins.Contains(l);
                PartState diffStatus = missingMismatches.ContainsKey($"{l}") ? PartState.DIFFERENCE : (isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : PartState.REGULAR));

                // Plain left-only records are skipped entirely, so they get neither a comment
                // entry nor approval and exception values.
                if (diffStatus == PartState.REGULAR) continue;

                Dictionary<string, string> leftRecord = getRecordFromString(leftParser.GetRecord(l), leftHeaders);

                pkKeys.Clear();
                foreach (HeaderItem pkItem in pkHeaderItems) {
                    leftComment = string.Empty;
                    if (!string.IsNullOrEmpty(pkItem.LeftPhysicalHeader)) {
                        leftRecord.TryGetValue(pkItem.LeftPhysicalHeader, out leftComment);
                    }
                    pkKeys.Add(pkItem, leftComment ?? string.Empty);
                }

                rightComment = string.Empty;
                leftComment = string.Empty;
                diffValue = string.Empty;

                // Only the first grid column whose header starts with "Comment" and carries a
                // HeaderItem receives the row's entry; the break stops after it, so a left-only
                // row yields at most one tuple.
                foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns) {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    // Grid columns are WPF objects, so their tag and header are read on the UI
                    // thread through a synchronous Dispatcher.Invoke; the captured locals are set
                    // before Invoke returns.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");

                    }));
                    if (headerItem == null || !isCommentColumn) continue;

                    if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader)) {
                        leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftComment);
                    }

                    diffValue = GetComment(pkKeys, diffStatus, headerItem, leftComment ?? string.Empty, rightComment ?? string.Empty);
                    list.Add(new Tuple<string, HeaderItem, int?, int?>(diffValue, headerItem, l + 1, null));
                    break;
                }

                // With these fixed values the condition below is always true, so every non-regular
                // left-only row gets approval and exception values keyed by l + 1.
                bool isMatchedWithinTolerance = false;
                bool isUnmatched = true;
                bool isMatchedReviewedWaivedException = false;
                if (isDuplicate || isNonUniqueJoin || isMatchedWithinTolerance || (isUnmatched && !isMatchedReviewedWaivedException) || (!isUnmatched && isMatchedReviewedWaivedException)) {
                    approvalStatus = GetApprovalStatus(pkKeys);
                    approvalStatusValues.Add(l + 1, approvalStatus);
                    exceptionStatus = GetExceptionStatus(pkKeys);
                    exceptionStatusValues.Add(l + 1, exceptionStatus);
                }
            }

            // The right pass skips the configured header and footer rows: with 2 header rows, 1
            // footer row and 50 records, indices 2 through 48 are visited.
            for (int r = rightHeaderRowsCount; r < rightParser.RecordCount - rightFooterRowsCount; r++) {
                bool isDuplicate = rightDuplicateRecordsIDs.Contains(r);
                bool isNonUniqueJoin = rightNonUniqueJoins.Contains(r);
                bool isDifference = diffsByPath.ContainsKey($"{r}");

                Dictionary<string, string> rightRecord = getRecordFromString(rightParser.GetRecord(r), rightHeaders);

                int? leftRow = null;
                if (!isDuplicate && !isNonUniqueJoin && lineMappingPresents && lineMappings.ContainsKey(r)) {
                    leftRow = lineMappings[r] + 1;
                }

                Dictionary<string, string> leftRecord = leftRow != null ? getRecordFromString(leftParser.GetRecord((int)leftRow - 1), leftHeaders) : null;

                pkKeys.Clear();
                foreach (HeaderItem pkItem in pkHeaderItems) {
                    leftComment = string.Empty;
                    if (!string.IsNullOrEmpty(pkItem.LeftPhysicalHeader) && leftRow != null) {
                        leftRecord.TryGetValue(pkItem.LeftPhysicalHeader, out leftComment);
                    } else if (!string.IsNullOrEmpty(pkItem.RightPhysicalHeader)) {
                        rightRecord.TryGetValue(pkItem.RightPhysicalHeader, out leftComment);
                    }
                    pkKeys.Add(pkItem, leftComment ?? string.Empty);
                }

                rightComment = string.Empty;
                leftComment = string.Empty;
                diffValue = string.Empty;

                PartState diffStatus = isDuplicate ? PartState.DUPLICATE : (isNonUniqueJoin ? PartState.NON_UNIQUE_JOIN : (isDifference ? PartState.EXTRA : PartState.REGULAR));
                // Comment columns are visited in grid order, and the right value is taken from the
                // right record whenever the column has a right side.
                foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns) {
                    HeaderItem headerItem = null;
                    bool isCommentColumn = false;
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        isCommentColumn = column.Header.ToString().StartsWith("Comment");
                    }));
                    if (headerItem == null || !isCommentColumn) continue;

                    if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader)) {
                        rightComment = rightRecord[headerItem.RightPhysicalHeader] ?? string.Empty;
                    }
                    // A whole-row state yields a single entry for the first comment column and
                    // stops; otherwise every comment column with a per-cell difference key adds
                    // its own entry, so one row can yield several tuples.
                    if (isDuplicate || isNonUniqueJoin || isDifference) {
                        diffValue = GetComment(pkKeys, diffStatus, headerItem, leftComment, rightComment);
                        list.Add(new Tuple<string, HeaderItem, int?, int?>(diffValue, headerItem, leftRow, r + 1));
                        break;
                    } else {
                        // Same per-cell rule as GetCommentValues: a non-EXTRA difference reads the
                        // left value from the paired left record, or empty when unpaired.
                        if (diffsByPath.ContainsKey($"{r}:{headerItem.RightHeader}")) {
                            DifferenceDescription diff = diffsByPath[$"{r}:{headerItem.RightHeader}"];
                            switch (diff.differenceType) {
                                case DifferenceType.EXTRA:
                                    diffStatus = PartState.EXTRA;
                                    break;
                                default: {
                                        diffStatus = PartState.DIFFERENCE;
                                        leftComment = string.IsNullOrEmpty(headerItem.LeftPhysicalHeader) || leftRow == null ? string.Empty : leftRecord[headerItem.LeftPhysicalHeader];
                                        break;
                                    }
                            }
                            diffValue = GetComment(pkKeys, diffStatus, headerItem, leftComment, rightComment);
                            list.Add(new Tuple<string, HeaderItem, int?, int?>(diffValue, headerItem, leftRow, r + 1));
                        }
                    }
                }

                // Unmatched records also get status values, but only when calculateStatusInOldWay
                // is off.
                bool isNotMatchRecord = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(r) : false;
                if (isDuplicate || isNonUniqueJoin || isDifference || isNotMatchRecord) {
                    approvalStatus = GetApprovalStatus(pkKeys);
                    // Paired rows are keyed by their left row; unpaired ones are placed after
                    // every left row, so 100 left records and right index 7 give key 108.
                    // Dictionary.Add requires each key to arise only once.
                    approvalStatusValues.Add(leftRow != null ? ((int)leftRow) : leftParser.RecordCount + r + 1, approvalStatus);
                    exceptionStatus = GetExceptionStatus(pkKeys);
                    exceptionStatusValues.Add(leftRow != null ? ((int)leftRow) : leftParser.RecordCount + r + 1, exceptionStatus);
                }
            }

            // Comments currently held in the parameters grid take precedence: for every compared
            // cell whose state is not regular, any computed entry for the same header and row is
            // replaced by the grid's DisplayComment.
            foreach (ComparisonDialogHelper.ListItem item in paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<ComparisonDialogHelper.ListItem>) {
                foreach (ComparisonDialogHelper.DelimitedItem di in item.Items.Values) {
                    if (di.IsToCompare && di.State != PartState.REGULAR) {
                        // Rows are matched through the combined numbering, comparing
                        // item.DisplayIndex with the left row or left RecordCount plus the right
                        // row; DisplayIndex 108 matches (null, 8) when the left file has 100
                        // records.
                        Tuple<string, HeaderItem, int?, int?> found = list.Where(x => x.Item2 == di.Header && ((item.DisplayIndex == (x.Item3 ?? leftParser.RecordCount + x.Item4)))).FirstOrDefault();
                        if (found != null) {
                            list.Remove(found);
                        }
                        // A record number of 0 means no record on that side and is stored as null,
                        // matching the computed tuples.
                        int? leftLine = item.LeftRecordNumber;
                        if (leftLine == 0) {
                            leftLine = null;
                        }
                        int? rightLine = item.RightRecordNumber;
                        if (rightLine == 0) {
                            rightLine = null;
                        }
                        list.Add(new Tuple<string, HeaderItem, int?, int?>(di.DisplayComment, di.Header, leftLine, rightLine));
                        // Rows missing on one side, duplicates and non-unique joins contribute
                        // only their first qualifying cell, mirroring the single whole-row entry
                        // produced above.
                        if (!item.PresentsInLeftFile || !item.PresentsInRightFile || item.IsDuplicate || item.IsNonUniqueJoin) {
                            break;
                        }
                    }
                }
            }
            // Sorting uses the same combined key, so left and paired rows come first in left order
            // and unpaired right rows follow; List.Sort is not stable, so entries for different
            // columns of one row may come out in any order.
            list.Sort((a, b) => (a.Item3 ?? leftParser.RecordCount + a.Item4).Value.CompareTo((b.Item3 ?? leftParser.RecordCount + b.Item4).Value));

            return list;
        }
    }
}
