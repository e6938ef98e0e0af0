/*
 * Computes and shows the comment, exception-status and approval-status metrics of the multi-row
 * comparison dialog, and moves the grid to the records behind those metrics. Comment metrics come
 * from the cached allComments list, which is reloaded only when it is missing or the dialog is
 * marked outdated. Status metrics come from per-record status maps that the comment refresh can
 * also supply. Every metric list is built off the UI thread where needed and then handed to the
 * bound controls through the application dispatcher. The hyperlink handlers either page to a
 * matching record and scroll to a column, or replace the grid filters with an across-all-pages
 * status filter. checkOutRecord builds a key expression from one record and runs the check-out in
 * the background.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using RegressionTool.Components.Forms;
using System.Windows.Input;
using RegressionTool.Components.Parsers;
using System.Windows.Media;
using RegressionTool.Components.ComparisonDialogs;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using System.Windows.Documents;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Groups a record's columns by their display comment, where the key is the text returned
        /// by DisplayCommentForLink. The result maps each key to links naming the columns that
        /// carry that comment. A SINGLE_COMMENTED record gets one "All" link. A record with
        /// mismatches gets one link per commented column. Any other record gets an empty
        /// dictionary.
        /// </summary>
        internal static Dictionary<string, List<Link>> UpdateConsolidatedCommentColumn(ListItem record)
        {
            Dictionary<string, List<Link>> result = new Dictionary<string, List<Link>>();
            List<Link> ls = null;
            if (record.RowType == ListItem.RowTypeEnum.SINGLE_COMMENTED)
            {
                // Only the first compared item with a non-empty comment is used, so any other
                // commented items of a single-commented row add no links.
                var commentedRec = record.Items.Values.Where(x => x.IsToCompare && !string.IsNullOrEmpty(x.DisplayComment)).FirstOrDefault();
                if (commentedRec != null)
                {
                    ls = new List<Link>();
                    result.Add(DisplayCommentForLink(commentedRec.DisplayComment), ls);
                    ls.Add(new Link { DisplayText = "All", Header = commentedRec.Header });
                }
            }
            else if (record.ContainsMismatch)
            {
                // Counts every item whose State is not REGULAR, whether or not it has a comment,
                // so the collapse to "All" further down can compare link count with mismatch
                // count.
                var numberOfMismatches = 0;
                // Holds the header of the item that opened the most recent group. It is read only
                // when exactly one group exists, and then it is the header of the first commented
                // item.
                HeaderItem header = null;
                foreach (var strRec in record.Items.Values)
                {
                    if (strRec.State != PartState.REGULAR)
                    {
                        numberOfMismatches++;
                    }

                    if (!string.IsNullOrEmpty(strRec.DisplayComment))
                    {
                        // The lookup uses the transformed comment, so raw comments that map to the
                        // same display text share one link list.
                        if (!result.TryGetValue(DisplayCommentForLink(strRec.DisplayComment), out ls))
                        {
                            ls = new List<Link>();
                            result.Add(DisplayCommentForLink(strRec.DisplayComment), ls);
                            header = strRec.Header;
                        }
                        // The label is the left header, with the right header appended in
                        // parentheses when the two differ. For example, Left "Amt" with Right
                        // "Amount" gives "Amt (Amount)". Equal headers "Amt" give "Amt". A null
                        // left header with Right "X" gives "X".
                        ls.Add(new Link
                        {
                            DisplayText =
                                (strRec.Header.LeftHeader != null ? strRec.Header.LeftHeader + (strRec.Header.LeftHeader != strRec.Header.RightHeader ? " (" : string.Empty) : string.Empty)
                                    + (strRec.Header.RightHeader != null && strRec.Header.LeftHeader != strRec.Header.RightHeader ? strRec.Header.RightHeader : string.Empty)
                                    + (strRec.Header.LeftHeader != null && strRec.Header.LeftHeader != strRec.Header.RightHeader ? ")" : string.Empty),
                            Header = strRec.Header
                        });
                    }
                }

                // A single comment group whose link count equals the number of mismatched items
                // collapses to one "All" link. For example, three mismatched columns that are all
                // commented "Rounding" become one "All" link. This is a count comparison, so
                // commented REGULAR items also count toward the link total.
                if (result.Count == 1)
                {
                    var lst = result.First().Value;
                    if (lst.Count == numberOfMismatches)
                    {
                        lst.Clear();
                        lst.Add(new Link { DisplayText = "All", Header = header });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks for confirmation first because the refresh can be slow. Any exception from the
        /// refresh is shown in a dialog instead of escaping the mouse handler.
        /// </summary>
        private void BtnRefreshCommentMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (DialogService.YesNoDialogResult("Updating the comments statistics may take some time.\nDo you want to continue?",
                                                   "Confirmation",
                                                   TaskDialogInterop.VistaTaskDialogIcon.Information))
                {
                    refreshCommentMetrics();
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to refresh comment status", ex);
            }
        }

        /// <summary>
        /// Reloads allComments only when it is null or isOutdated is set; otherwise the cached list
        /// is reused. GetAllCommentValues also returns approval and exception status maps, but they
        /// replace the stored maps only when refreshAllMetrics is true.
        /// </summary>
        private void refreshCommentMetrics(bool refreshAllMetrics = false)
        {
            if (allComments == null || this.isOutdated)
            {
                allComments = GetAllCommentValues(out Dictionary<int, string> allApprovalStatusRecords,
                                 out Dictionary<int, string> allExceptionStatusRecords);

                if (refreshAllMetrics)
                {
                    this.allExceptionStatusRecords = allExceptionStatusRecords;
                    this.allApprovalStatusRecords = allApprovalStatusRecords;

                    // The warning is collapsed before refreshAprExcStatuses runs. As a result that
                    // method sees the maps just stored, not a null or warning state, and it does
                    // not fetch them again.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
                    }));

                    refreshAprExcStatuses();
                }
            }

            // Produces one entry per record id with a flag telling whether the record is
            // commented. The record range depends on leftParser.RecordCount.
            var totalRecords = StatusMetrics.CommentedRecords(allComments, leftParser.RecordCount);

            this.refreshCommentMetrics(totalRecords);
        }

        /// <summary>
        /// Turns the commented flags into four summary rows. Uncommented is the count of false
        /// flags, and commented is the rest.
        /// </summary>
        private void refreshCommentMetrics(Dictionary<int, bool> totalRecords)
        {
            int numberOfUncommentedRecord = 0;
            int numberOfCommentedRecord = 0;
            numberOfUncommentedRecord = totalRecords.Count(x => !x.Value);
            numberOfCommentedRecord = totalRecords.Count - numberOfUncommentedRecord;

            ObservableCollection<SumParameter> commentsStatusSumItems = new ObservableCollection<SumParameter>();
            commentsStatusSumItems.Add(new SumParameter("Records Commented", numberOfCommentedRecord.ToString()));
            commentsStatusSumItems.Add(new SumParameter("Records Uncommented", numberOfUncommentedRecord.ToString())
            {
                IsHyperlink = numberOfUncommentedRecord > 0
            });
            commentsStatusSumItems.Add(new SumParameter("Total", totalRecords.Count.ToString()));
            // For example, 3 commented out of 8 gives "37.50 %". An empty map gives "0.00 %"
            // instead of dividing by zero. Replacing "," with "." keeps a dot decimal separator
            // under cultures that format with a comma.
            commentsStatusSumItems.Add(new SumParameter("Percentage Commented",
                string.Format("{0:0.00}", totalRecords.Count == 0 ? 0.0 : ((double)numberOfCommentedRecord / (double)totalRecords.Count) * 100).Replace(",", ".") + " %"));

            // Dispatcher.Invoke runs the binding update on the UI thread, so this method can be
            // called from a background thread. Hiding the warning marks the shown comment figures
            // as current.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.parametersCommentsStatus.ItemsSource = commentsStatusSumItems;
                this.dpCommentStatusWarning.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Recomputes the status metrics directly, without the confirmation the comment refresh
        /// asks for.
        /// </summary>
        private void BtnRefreshMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refreshAprExcStatuses();
        }

        /// <summary>
        /// Refetches the status maps when they are not loaded yet or when the stale-data warning is
        /// visible; otherwise the stored maps are reused. The method tallies exception statuses and
        /// approval flags into the two summary lists.
        /// </summary>
        private void refreshAprExcStatuses()
        {
            Dictionary<string, int> numberOfEntriesPerExceptionStatus = new Dictionary<string, int>();

            if (allExceptionStatusRecords == null || dpExcAprStatusWarning.Visibility == Visibility.Visible)
            {
                allExceptionStatusRecords = GetExceptionStatusOnlyUnmatchedRecords();
                allApprovalStatusRecords = GetApprovalStatusValuesOnlyUnmatchedRecords();
            }

            foreach (var excStatus in allExceptionStatusRecords.Values)
            {
                // Tallies occurrences per status string. For example, the values RESOLVED, TRIAGE,
                // RESOLVED give RESOLVED:2 and TRIAGE:1. Status strings other than the five shown
                // below are counted but never displayed.
                numberOfEntriesPerExceptionStatus[excStatus] = numberOfEntriesPerExceptionStatus.ContainsKey(excStatus)
                    ? numberOfEntriesPerExceptionStatus[excStatus] + 1 : 1;
            }

            ObservableCollection<SumParameter> exceptionStatusSumItems = new ObservableCollection<SumParameter>();
            // The five rows always appear in this fixed order. A status with no entries shows "0"
            // and is not a hyperlink, so the filter handler is only reachable for present
            // statuses.
            exceptionStatusSumItems.Add(new SumParameter("Resolved", numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.RESOLVED.ToString())
                ? numberOfEntriesPerExceptionStatus[MismatchesProfileParser.EntryType.RESOLVED.ToString()].ToString() : "0")
            {
                IsHyperlink = numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.RESOLVED.ToString())
            });
            exceptionStatusSumItems.Add(new SumParameter("Ignore", numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.IGNORE.ToString())
                ? numberOfEntriesPerExceptionStatus[MismatchesProfileParser.EntryType.IGNORE.ToString()].ToString() : "0")
            {
                IsHyperlink = numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.IGNORE.ToString())

            });
            exceptionStatusSumItems.Add(new SumParameter("Known Issue", numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.KNOWN_ISSUE.ToString())
                ? numberOfEntriesPerExceptionStatus[MismatchesProfileParser.EntryType.KNOWN_ISSUE.ToString()].ToString() : "0")
            {
                IsHyperlink = numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.KNOWN_ISSUE.ToString())
            });
            exceptionStatusSumItems.Add(new SumParameter("Triage", numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.TRIAGE.ToString())
                ? numberOfEntriesPerExceptionStatus[MismatchesProfileParser.EntryType.TRIAGE.ToString()].ToString() : "0")
            {
                IsHyperlink = numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.TRIAGE.ToString())
            });
            exceptionStatusSumItems.Add(new SumParameter("Not Reviewed", numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.NOT_REVIEWED.ToString())
                ? numberOfEntriesPerExceptionStatus[MismatchesProfileParser.EntryType.NOT_REVIEWED.ToString()].ToString() : "0")
            {
                IsHyperlink = numberOfEntriesPerExceptionStatus.ContainsKey(MismatchesProfileParser.EntryType.NOT_REVIEWED.ToString())
            });

            ObservableCollection<SumParameter> approvalStatusSumItems = new ObservableCollection<SumParameter>();
            // Only the exact value "Y" counts as approved, and every other value counts as
            // unapproved. For example, 4 records with one "Y" give 1 approved, 3 unapproved and
            // "25.00 %".
            int numberOfApprovedRecord = allApprovalStatusRecords.Values.Count(x => x == "Y");
            approvalStatusSumItems.Add(new SumParameter("Approved Records", numberOfApprovedRecord.ToString())
            {
                IsHyperlink = numberOfApprovedRecord > 0
            });
            approvalStatusSumItems.Add(new SumParameter("Unapproved Records", (allApprovalStatusRecords.Count() - numberOfApprovedRecord).ToString())
            {
                IsHyperlink = allApprovalStatusRecords.Count() - numberOfApprovedRecord > 0
            });
            approvalStatusSumItems.Add(new SumParameter("Total", allApprovalStatusRecords.Count().ToString()));
            approvalStatusSumItems.Add(new SumParameter("Percentage Approved",
                string.Format("{0:0.00}", allApprovalStatusRecords.Count() == 0 ? 0.0 : ((double)numberOfApprovedRecord / (double)allApprovalStatusRecords.Count()) * 100).Replace(",", ".") + " %"));

            // Both grids and the warning are updated in one dispatcher call, so the status figures
            // and the warning state change together.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.parametersExceptionStatus.ItemsSource = exceptionStatusSumItems;
                this.parametersApprovalStatus.ItemsSource = approvalStatusSumItems;

                this.dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// The hyperlink Tag carries the HeaderItem of the column. The handler picks the first
        /// record listed for that header in mismatchesToRecordIds that is also in the current
        /// right-side filter. If one is found, it pages to that record; otherwise it only scrolls
        /// to the column.
        /// </summary>
        private void Hyperlink_Click_Metrics(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink hl)) return;
            HeaderItem headerKey = hl.Tag as HeaderItem;
            DataGridColumn dgColumn = null;
            int? recordId = null;
            Action actionOnFail = new Action(() => DialogService.ReportWarning("Column is not visible due to visibility settings", ""));

            if (mismatchesToRecordIds.ContainsKey(headerKey))
            {
                var idsWithMismatches = mismatchesToRecordIds[headerKey];
                foreach (var id in idsWithMismatches)
                {
                    if (filteredRightRecordIDs.Contains(id))
                    {
                        recordId = id;
                        break;
                    }
                }
            }

            if (!recordId.HasValue)
            {
                // With no visible mismatching record, the handler scrolls horizontally on the
                // first grid row. Scrolling to the last column of the header and then to its first
                // column leaves the start of the column group in view.
                dgColumn = this.paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerKey);
                if (dgColumn != null)
                {
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(paramsDataGrid.parametersDataGrid.Items[0], dgColumn);
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(paramsDataGrid.parametersDataGrid.Items[0], this.paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerKey));
                    this.ComparisonResult.IsChecked = true;
                }
                else
                {
                    actionOnFail();
                }
            }
            else
            {
                // Paging order puts all filtered left-only records first, then the filtered right
                // records, so the 1-based position adds the left-only count to the right index.
                int curId = this.filteredLeftOnlyRecordIDs.Count + filteredRightRecordIDsList.IndexOf(recordId.Value) + 1; //1-based
                // Converts the 1-based position to a zero-based page. With 100 records per page,
                // position 100 gives 1 - 1 = 0, 101 gives 1, and 250 gives 2.
                int newPageNumber = curId / this.RECORDS_PER_PAGE - ((curId % this.RECORDS_PER_PAGE) > 0 ? 0 : 1);

                if (this.curPageNumber != newPageNumber)
                {
                    this.BuildViewForPage(newPageNumber);
                }

                // The column is looked up after any page rebuild, because BuildViewForPage can
                // replace the grid's columns.
                dgColumn = this.paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerKey);
                if (dgColumn == null)
                {
                    actionOnFail();
                    return;
                }

                this.ComparisonResult.IsChecked = true;

                // The matching row is the one whose RightRecordNumber equals the zero-based record
                // id plus one.
                var listitem = dc.DataGridMultiRowModel.ListItems.Where(x => x.RightRecordNumber == (recordId + 1)).FirstOrDefault();
                paramsDataGrid.parametersDataGrid.ScrollIntoView(listitem, dgColumn);
                paramsDataGrid.parametersDataGrid.ScrollIntoView(listitem, this.paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerKey));
            }
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            this.onApplyClicked(true);
        }

        /// <summary>
        /// Handles clicks on the summary hyperlinks. A Tag containing "Uncommented" jumps to the
        /// first visible uncommented record. Any other Tag replaces the grid filters with the
        /// chosen status across all pages.
        /// </summary>
        private void Hyperlink_Click_ApprovalExceptionStatus(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink hlink)) return;
            string selectedStatus = hlink.Tag.ToString();

            if (selectedStatus.Contains("Uncommented"))
            {
                // Picks the first comment entry with empty text whose record passes the current
                // filters. Item3 and Item4 are 1-based left and right numbers. An entry is checked
                // against the right filter when it has a right number or lacks a left one;
                // otherwise it is checked against the left-only filter.
                var comment = allComments?.Where(x =>
                    string.IsNullOrEmpty(x.Item1)
                    &&
                    (!x.Item3.HasValue || x.Item4.HasValue ? filteredRightRecordIDsList.Contains(x.Item4.Value - 1) : filteredLeftOnlyRecordIDsList.Contains(x.Item3.Value - 1))
                    ).FirstOrDefault();

                if (comment == null)
                {
                    DialogService.ReportWarning("Comment is not visible due to filter settings", "");
                    return;
                }

                // DisplayIndex numbers left records first, then right records offset by the left
                // count. For example, with 500 left records, right-only record 7 has id 507. An
                // entry with both numbers uses the left number.
                int id = comment.Item3.HasValue ? comment.Item3.Value : leftParser.RecordCount + comment.Item4.Value;
                // The same 1-based paging position as in Hyperlink_Click_Metrics: right records
                // come after all filtered left-only records, and left-only records use their own
                // index.
                int curId = !comment.Item3.HasValue || comment.Item4.HasValue ? filteredLeftOnlyRecordIDs.Count + filteredRightRecordIDsList.IndexOf(comment.Item4.Value - 1) + 1 : filteredLeftOnlyRecordIDsList.IndexOf(comment.Item3.Value - 1) + 1; //1-based
                int newPageNumber = curId / this.RECORDS_PER_PAGE - ((curId % this.RECORDS_PER_PAGE) > 0 ? 0 : 1);

                if (this.curPageNumber != newPageNumber)
                {
                    this.BuildViewForPage(newPageNumber);
                }
                else
                {
                    // When the page does not change, no rebuild happens, so the current page's
                    // filters are cleared instead before the row is looked up.
                    this.paramsDataGrid.ClearFiltersForCurrentPage(true);
                }

                var listitem = dc.DataGridMultiRowModel.ListItems.Where(x => x.DisplayIndex == id).FirstOrDefault();
                listitem.InSelect = true;
                // Scrolls to the column tagged with the comment's header whose caption starts with
                // "Comment". First() throws when no such column exists.
                paramsDataGrid.parametersDataGrid.ScrollIntoView(listitem, paramsDataGrid.parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == comment.Item2 && x.Header.ToString().StartsWith("Comment")).First());

                this.ComparisonResult.IsChecked = true;
            }
            else
            {
                // Both "Approved Records" and "Unapproved Records" contain "approved" once
                // lowercased, so both go to the approval column. Every other tag goes to the
                // exception column.
                string filterType = hlink.Tag.ToString().ToLower().Contains("approved") ? "Approval Status" : "Exception Status";

                // Maps the display label to the value stored in the status column. A label not
                // listed here is used unchanged as the filter value.
                switch (selectedStatus)
                {
                    case "Resolved":
                        {
                            selectedStatus = MismatchesProfileParser.EntryType.RESOLVED.ToString();
                            break;
                        }
                    case "Ignore":
                        {
                            selectedStatus = MismatchesProfileParser.EntryType.IGNORE.ToString();
                            break;
                        }
                    case "Known Issue":
                        {
                            selectedStatus = MismatchesProfileParser.EntryType.KNOWN_ISSUE.ToString();
                            break;
                        }
                    case "Triage":
                        {
                            selectedStatus = MismatchesProfileParser.EntryType.TRIAGE.ToString();
                            break;
                        }
                    case "Not Reviewed":
                        {
                            selectedStatus = MismatchesProfileParser.EntryType.NOT_REVIEWED.ToString();
                            break;
                        }
                    case "Approved Records":
                        {
                            selectedStatus = "Y";
                            break;
                        }
                    case "Unapproved Records":
                        {
                            selectedStatus = "N";
                            break;
                        }
                }

                // Filtering follows a fixed order: prepare the column, clear every existing
                // filter, register the column as filtered across all pages, then apply the chosen
                // value.
                paramsDataGrid.PreparationForFiltering(FilterType.AcrossAllPages, filterType);

                ClearFilters();

                paramsDataGrid.ColumnsWithFilters[filterType] = FilterType.AcrossAllPages;

                List<string> filterValues = new List<string>
                        {
                            selectedStatus
                        };

                this.ApplyFilterAcrossAllPages(new ColumnFilter(filterValues, filterType));

                // A second filter on the Status column keeps only the five listed row kinds, so
                // the result combines the selected status with these row kinds.
                paramsDataGrid.ColumnsWithFilters["Status"] = FilterType.AcrossAllPages;
                HashSet<string> defaultListMismatchesFilter = new HashSet<string>
                        {
                            "Duplicate",
                            "Non-unique join",
                            "Left only",
                            "Right only",
                            "Unmatched"
                        };

                ApplyFilterAcrossAllPages(new ColumnFilter(defaultListMismatchesFilter, "Status"));

                this.ComparisonResult.IsChecked = true;
            }
        }

        /// <summary>
        /// Only one check-out expression can be active. If one exists, the user must agree to check
        /// it in first, and declining leaves everything unchanged.
        /// </summary>
        public void checkOutRecord(ListItem itm, DataGrid dg)
        {
            if (!string.IsNullOrEmpty(this.expression.ExpressionString))
            {
                if (!DialogService.YesNoDialogResult("Another check-out with expression '" + this.expression.ExpressionString + "' has already been made earlier and hasn't been checked in.\nIt is only possible to have 1 active check-out expression\nat a time.\nDo you want to check-in the previous check-out now?",
                                                  "Warning", TaskDialogInterop.VistaTaskDialogIcon.Warning))
                {
                    return;
                }

                CheckInRecords(false);
            }

            Exception ex = null;
            string expressionString = string.Empty;
            ObservableCollection<Forms.Condition> conditions = new ObservableCollection<Forms.Condition>();
            // Builds one AND-joined equality per key. For example, keys Id=5 and Region=EU give
            // "PK_Id" = "5" AND "PK_Region" = "EU", with matching Condition objects for the
            // expression form.
            foreach (var keyWithValue in itm.keyValues)
            {
                expressionString += (string.IsNullOrEmpty(expressionString) ? "" : " AND ") + "\"PK_" + keyWithValue.Key + "\" = \"" + keyWithValue.Value + "\"";
                conditions.Add(new Forms.Condition { PropertyName = "PK_" + keyWithValue.Key, OperatorType = "=", ConditionType = Forms.ConditionType.AND.ToString(), Value = keyWithValue.Value });
            }
            if (!Utils.ExecuteActionInBackground(() =>
            {
                string errorMessage = string.Empty;
                // A failed check-out is turned into an exception, so ExecuteActionInBackground
                // returns false and hands the message back through ex.
                if (!CkeckOut(expressionString, out errorMessage))
                {
                    throw new Exception(errorMessage);
                }
                // The expression state is stored only after CkeckOut succeeds, so a failed
                // check-out leaves no active expression behind.
                this.expression.Conditions = conditions;
                this.expression.ExpressionString = expressionString;
                this.expression.ReadOnlyMode = true;

            }, "Check-out in progress...", "Check-Out", null, out ex))
            {
                DialogService.ReportException("Check-Out failed", ex.Message, "");
            }
            else
            {
                // After a successful check-out the grid becomes editable and its text turns black.
                dg.Foreground = new SolidColorBrush(Colors.Black);
                dg.IsReadOnly = false;
            }
        }
    }
}
