/*
 * Computes and shows the comment, approval and exception-status metrics for this comparison
 * dialog, and handles navigation between mismatches, pages and metric hyperlinks, plus opening a
 * row in a modal single-row view. refreshCommentMetrics(bool) loads and caches comment data in
 * allComments, optionally caches approval and exception records, and reduces the comments to one
 * commented/uncommented flag per record for refreshCommentMetrics(Dictionary).
 * refreshAprExcStatuses reads the cached approval and exception records, or reloads them when they
 * are missing or flagged stale by a visible dpExcAprStatusWarning. UI updates go through
 * Dispatcher.Invoke, so these metric methods can be called from a non-UI thread.
 */
using SolmeNex.Core;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using static RegressionTool.MismatchesProfileParser;
using TaskDialogInterop;
using DataGridCellInfo = System.Windows.Controls.DataGridCellInfo;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components
{
    public partial class JSONGridComparisonDialog : UserControl, IMultiComparisonResultsDialog
    {
        void paramsDataGrid_DG_OnCheckInAllCheckedOutRecords()
        {
            CheckInRecords(true);
        }

        /// <summary>
        /// Reloads comment data only when no cache exists or isOutdated is set. refreshAllMetrics
        /// has an effect only on such a reload; with a valid cache the approval and exception
        /// panels are left untouched.
        /// </summary>
        void refreshCommentMetrics(bool refreshAllMetrics=false)
        {
            Dictionary<int, string> localApprovalStatusRecords;
            Dictionary<int, string> localExceptionStatusRecords;

            if (allComments == null || isOutdated)
            {
                allComments = GetAllCommentValues(out localApprovalStatusRecords, out localExceptionStatusRecords);
                if (refreshAllMetrics)
                {
                    allExceptionStatusRecords = localExceptionStatusRecords;
                    allApprovalStatusRecords = localApprovalStatusRecords;

                    // The warning is collapsed before refreshAprExcStatuses runs because that
                    // method reloads its records while the warning is visible. Collapsing it first
                    // makes it reuse the records just returned by GetAllCommentValues instead of
                    // querying them again.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
                    }));
                    refreshAprExcStatuses();
                }
            }

            // Maps each record to true only when every comment attached to it is non-empty. A
            // single empty comment marks the whole record as uncommented.
            Dictionary<int, bool> totalRecords = new Dictionary<int, bool>();
            foreach (Tuple<String, HeaderItem, int?, int?> comment in allComments)
            {
                // Left-side comments carry their index in Item3. Right-only comments are placed
                // after all left records: with RecordCount 100 and Item4 5, the index is 105. If
                // both items are null, .Value throws InvalidOperationException.
                int recordIndex = comment.Item3 ?? (leftJSONParser.RecordCount + comment.Item4.Value);
                
                if (totalRecords.ContainsKey(recordIndex))
                {
                    // ANDs with earlier comments for the same record. For example, comments "a"
                    // then "" for record 3 give true, then false.
                    totalRecords[recordIndex] = totalRecords[recordIndex] && !String.IsNullOrEmpty(comment.Item1);
                }
                else
                {
                    totalRecords[recordIndex] = !String.IsNullOrEmpty(comment.Item1);
                }
            }

            refreshCommentMetrics(totalRecords);
        }

        /// <summary>
        /// Turns per-record flags into the four summary rows. Records flagged false count as
        /// uncommented and the rest as commented, so the two counts always add up to Total.
        /// </summary>
        void refreshCommentMetrics(Dictionary<int, bool> totalRecords)
        {
            int uncommentedRecords = 0;
            int commentedRecords = 0;
            uncommentedRecords = totalRecords.Count(x => x.Value == false);
            commentedRecords = totalRecords.Count - uncommentedRecords;

            var commentsStatusSumItems = new ObservableCollection<SumParameter>();
            commentsStatusSumItems.Add(new SumParameter("Records Commented", commentedRecords.ToString()));
            // The uncommented count is shown as a link only when there is at least one uncommented
            // record.
            commentsStatusSumItems.Add(new SumParameter("Records Uncommented", uncommentedRecords.ToString()) { IsHyperlink = uncommentedRecords>0});
            commentsStatusSumItems.Add(new SumParameter("Total", totalRecords.Count.ToString()));
            // An empty dictionary shows 0 instead of dividing by zero. The comma is replaced so
            // the decimal separator is a dot under any culture: 3 of 8 commented gives "37.50 %".
            commentsStatusSumItems.Add(new SumParameter("Percentage Commented", String.Format("{0:0.00}", totalRecords.Count == 0 ? 0 : (((double)commentedRecords / totalRecords.Count)) * 100).Replace(",", ".") + " %"));

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                parametersCommentsStatus.ItemsSource = commentsStatusSumItems;
                dpCommentStatusWarning.Visibility = Visibility.Collapsed;
            }));
            // Clearing isOutdated lets the next refreshCommentMetrics call reuse allComments
            // without reloading.
            isOutdated = false;
        }

        private void BtnRefreshMetrics_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            refreshAprExcStatuses();
        }

        /// <summary>
        /// Builds the exception and approval summaries from allExceptionStatusRecords and
        /// allApprovalStatusRecords. Both are reloaded together whenever the exception cache is
        /// null or the stale warning is showing.
        /// </summary>
        void refreshAprExcStatuses()
        {
            if (allExceptionStatusRecords == null || dpExcAprStatusWarning.Visibility == Visibility.Visible)
            {
                allExceptionStatusRecords = GetExceptionStatusOnlyUnmatchedRecords();
                allApprovalStatusRecords = GetApprovalStatusValuesOnlyUnmatchedRecords();
            }

            Dictionary<string, int> aggregatedStatusforAllLines = new Dictionary<string, int>();
            foreach (string status in allExceptionStatusRecords.Values)
            {
                // Counts records per status string, starting at 1 on the first occurrence.
                aggregatedStatusforAllLines[status] = aggregatedStatusforAllLines.ContainsKey(status) ? aggregatedStatusforAllLines[status] + 1 : 1;
            }

            // Only the exact value "Y" counts as approved. Any other value, including empty,
            // counts toward Unapproved.
            int approvedLinesCount = allApprovalStatusRecords.Values.Count(x => x == "Y");
            var exceptionStatusSumItems = new ObservableCollection<SumParameter>();
            // Five fixed statuses are shown. A missing status shows "0" and is not a link.
            // Statuses outside these five are counted in the dictionary but do not appear in any
            // row.
            exceptionStatusSumItems.Add(new SumParameter("Resolved", aggregatedStatusforAllLines.ContainsKey(EntryType.RESOLVED.ToString()) ? aggregatedStatusforAllLines[EntryType.RESOLVED.ToString()].ToString() : "0") { IsHyperlink = aggregatedStatusforAllLines.ContainsKey(EntryType.RESOLVED.ToString()) });
            exceptionStatusSumItems.Add(new SumParameter("Ignore", aggregatedStatusforAllLines.ContainsKey(EntryType.IGNORE.ToString()) ? aggregatedStatusforAllLines[EntryType.IGNORE.ToString()].ToString() : "0") { IsHyperlink = aggregatedStatusforAllLines.ContainsKey(EntryType.IGNORE.ToString()) });
            exceptionStatusSumItems.Add(new SumParameter("Known Issue", aggregatedStatusforAllLines.ContainsKey(EntryType.KNOWN_ISSUE.ToString()) ? aggregatedStatusforAllLines[EntryType.KNOWN_ISSUE.ToString()].ToString() : "0") { IsHyperlink = aggregatedStatusforAllLines.ContainsKey(EntryType.KNOWN_ISSUE.ToString()) });
            exceptionStatusSumItems.Add(new SumParameter("Triage", aggregatedStatusforAllLines.ContainsKey(EntryType.TRIAGE.ToString()) ? aggregatedStatusforAllLines[EntryType.TRIAGE.ToString()].ToString() : "0") { IsHyperlink = aggregatedStatusforAllLines.ContainsKey(EntryType.TRIAGE.ToString()) });
            exceptionStatusSumItems.Add(new SumParameter("Not Reviewed", aggregatedStatusforAllLines.ContainsKey(EntryType.NOT_REVIEWED.ToString()) ? aggregatedStatusforAllLines[EntryType.NOT_REVIEWED.ToString()].ToString() : "0") { IsHyperlink = aggregatedStatusforAllLines.ContainsKey(EntryType.NOT_REVIEWED.ToString()) });

            var approvalStatusSumItems = new ObservableCollection<SumParameter>();
            approvalStatusSumItems.Add(new SumParameter("Approved Records", approvedLinesCount.ToString()) { IsHyperlink = approvedLinesCount > 0 });
            // Unapproved is derived as total minus approved. For example, 10 records with 4 "Y"
            // give 6.
            approvalStatusSumItems.Add(new SumParameter("Unapproved Records", (allApprovalStatusRecords.Count() - approvedLinesCount).ToString()) { IsHyperlink = allApprovalStatusRecords.Count() - approvedLinesCount > 0 });
            approvalStatusSumItems.Add(new SumParameter("Total", allApprovalStatusRecords.Count().ToString()));
            // Same zero-guarded, dot-separated percentage as the comment metrics: 4 of 10 gives
            // "40.00 %".
            approvalStatusSumItems.Add(new SumParameter("Percentage Approved", String.Format("{0:0.00}", allApprovalStatusRecords.Count() == 0 ? 0 : (((double)approvedLinesCount / allApprovalStatusRecords.Count())) * 100).Replace(",", ".") + " %"));

            Application.Current.Dispatcher.Invoke(new Action(()=>
            {
                parametersExceptionStatus.ItemsSource = exceptionStatusSumItems;
                parametersApprovalStatus.ItemsSource = approvalStatusSumItems;
                dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Left and right pages form one zero-based sequence, so the last page index is their sum
        /// minus one. With 3 left and 2 right pages, page 4 is built. Page filters are cleared
        /// before the view is rebuilt.
        /// </summary>
        private void LastPageClick(object sender, RoutedEventArgs e)
        {
            paramsDataGrid.ClearFiltersForCurrentPage(false);
            int pagesCount = leftPagesCount + rightPagesCount;
            BuildViewForPage(pagesCount - 1);
        }

        /// <summary>
        /// Syncs onlyWithMismatch with the "contain mismatch" checkbox in the column menu template.
        /// The first close copies the checkbox state. Later closes can only switch the flag off,
        /// never back on.
        /// </summary>
        private void paramsDataGrid_DG_RootContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var rootContextMenu = sender as ContextMenu;
            if (rootContextMenu == null) return;

            var columnsMenuItem = rootContextMenu.Template.FindName("PART_columns_menu_item", rootContextMenu) as MenuItem;
            var columnAndFiltersMenuItem = columnsMenuItem.Items[0] as MenuItem;
            if (columnAndFiltersMenuItem == null) return;
            var showMismatchesMenuItem = columnAndFiltersMenuItem.Template.FindName("PART_ContainMismatch", columnAndFiltersMenuItem) as CheckBox;
            if (showMismatchesMenuItem == null) return;

            if (!checkBoxStateTaken)
            {
                onlyWithMismatch = showMismatchesMenuItem.IsChecked.Value;
                checkBoxStateTaken = true;
            }
            else
            {
                if (!showMismatchesMenuItem.IsChecked.Value) onlyWithMismatch = false;
            }
        }

        private void PrevMismatchRowClick(object sender, RoutedEventArgs e)
        {
            ShowMismatchInList(paramsDataGrid.getSelectedIndex(), false);
        }

        /// <summary>
        /// Walks the grid's current item view from the row after or before the selected one and
        /// selects the next visible row whose SortParam is neither "Matched" nor "Matched within
        /// tolerance".
        /// </summary>
        private void ShowMismatchInList(int currentDisplayIndex, bool isForwardDirection)
        {
            var view = paramsDataGrid.parametersDataGrid.Items;
            int step = isForwardDirection ? 1 : -1;
            int count = view.Count;
            // Stays 1 when no row has DisplayIndex equal to currentDisplayIndex + 1. The search
            // then starts at index 2 going forward or index 0 going backward.
            int pos = 1;

            if (currentDisplayIndex == -1)
            {
                // With no selection, pos is set one step outside the list, so the first step lands
                // on index 0 going forward or on count - 1 going backward. With 10 rows backward,
                // pos is 10 and i starts at 9.
                pos = isForwardDirection ? -1 : count;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if ((view[i] as ListItem).DisplayIndex == currentDisplayIndex + 1)
                    {
                        pos = i;
                        break;
                    }
                }
            }
            bool isFound = false;
            // The loop bound depends on direction: it stops at count going forward and below 0
            // going backward.
            for (int i = pos + step; isForwardDirection ? i < count : i >= 0; i = i + step)
            {
                ListItem item = view[i] as ListItem;
                if (item.SortParam != "Matched" && item.SortParam != "Matched within tolerance" && item.RecordVisibility == Visibility.Visible)
                {
                    // Every column of the found row is added to SelectedCells so the whole row
                    // appears selected in cell-selection mode, then the row is scrolled into view.
                    paramsDataGrid.parametersDataGrid.SelectedCells.Clear();
                    foreach (var col in paramsDataGrid.parametersDataGrid.Columns)
                    {
                        paramsDataGrid.parametersDataGrid.SelectedCells.Add(new DataGridCellInfo(view[i], col));
                    }
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(view[i]);
                    isFound = true;
                    break;
                }
            }

            // The message names the end or the start of the list according to the search
            // direction.
            if (!isFound)
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = isForwardDirection ? "End of the list is reached" : "Start of the list is reached",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Mismatches Found",
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
        }

        /// <summary>
        /// Opens the single-row view for a double-clicked cell's row. Cells in edit mode, the
        /// "Consolidated Comments" column and full-row selection mode return before e.Handled is
        /// set, so the grid's default handling still runs for them.
        /// </summary>
        private void OpenSingleRowView(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var dataGridCell = sender as DataGridCell;

            if (dataGridCell.IsEditing || dataGridCell.Column.Header.Equals("Consolidated Comments") || paramsDataGrid.parametersDataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                return;
            }

            // Set before the button check, so clicks with any other button are also consumed
            // without opening the view.
            e.Handled = true;

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var cell = sender as DataGridCell;
            if (cell == null)
            {
                return;
            }

            var clickedItem = cell.DataContext as ListItem;
            if (clickedItem == null)
            {
                return;
            }

            OpenSingleRow(clickedItem);
        }

        /// <summary>
        /// Jumps from a metric hyperlink, whose Tag is a HeaderItem, to the first mismatching
        /// record for that header that passes the current filter. If no such record exists, it only
        /// scrolls to the header's column.
        /// </summary>
        private void Hyperlink_Click_Metrics(object sender, RoutedEventArgs e)
        {
            int? linkedRecordNumber;
            int? linkedRightRecordNumber = null;
            Hyperlink hyperLink = sender as Hyperlink;
            if (hyperLink == null)
            {
                return;
            }

            HeaderItem headerItem = hyperLink.Tag as HeaderItem;
            DataGridColumn targetColumn = null;
            linkedRecordNumber = null;
            Action ActionWarning = () => TaskDialog.Show(new TaskDialogOptions
            {
                CustomButtons = new string[] { "&OK" },
                Content = "Column is not visible due to visibility settings.",
                Owner = SolmeNex.Core.Utils.ActiveWindow,
                Title = "Warning",
                MainIcon = VistaTaskDialogIcon.Warning
            });

            if (mismatchesToResordIds.ContainsKey(headerItem))
            {
                SortedSet<int> resordIds = mismatchesToResordIds[headerItem];
                // The right record IDs come from a SortedSet, so the lowest right ID whose mapped
                // left record is visible wins.
                foreach (int resordId in resordIds)
                {
                    int leftRecordId = rightToLeftRecordsMapping[resordId];
                    if (filteredLeftRecordIDs.Contains(leftRecordId)) //check if record is visible
                    {
                        linkedRecordNumber = leftRecordId;
                        linkedRightRecordNumber = resordId;
                        break;
                    }
                }
            }

            if (!linkedRecordNumber.HasValue)
            {
                targetColumn = paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerItem);
                if (targetColumn != null)
                {
                    // The grid scrolls to the header's last column and then to its first, so the
                    // view finishes on the first column of that header.
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(this.paramsDataGrid.parametersDataGrid.Items[0], targetColumn);
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(this.paramsDataGrid.parametersDataGrid.Items[0], paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerItem));
                    this.ComparisonResult.IsChecked = true;
                }
                else
                {
                    ActionWarning();
                }

                return;
            }
            // position is the one-based place of the record among filtered left records, and the
            // page is computed from it with integer division. With RECORDS_PER_PAGE 50, positions
            // 1 and 50 give page 0, and position 51 gives page 1.
            int position = filteredLeftRecordIDs.ToList().IndexOf(linkedRecordNumber.Value) + 1;
            int linkedPage = position / RECORDS_PER_PAGE - (position % RECORDS_PER_PAGE <= 0 ? 1 : 0);

            // The page is rebuilt only when the target page is not already shown, because
            // BuildViewForPage replaces the grid items searched below.
            if (curPageNumber != linkedPage)
            {
                BuildViewForPage(linkedPage);
            }

            // The column lookup happens after any page rebuild, so it runs against the grid as
            // built for the linked page.
            targetColumn = paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerItem);
            if (targetColumn == null)
            {
                ActionWarning();
                return;
            }
            this.ComparisonResult.IsChecked = true;
            // RightRecordNumber is 1-based, while linkedRightRecordNumber is a 0-based right record id.
            var matchedRow = (dc.DataGridMultiRowModel.ListItems.Where(x => x.RightRecordNumber == linkedRightRecordNumber + 1)).FirstOrDefault();
            paramsDataGrid.parametersDataGrid.ScrollIntoView(matchedRow, targetColumn);
            paramsDataGrid.parametersDataGrid.ScrollIntoView(matchedRow, paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerItem));
        }

        /// <summary>
        /// Hosts a DelimitedComparisonSingleRowDialog in a modal window sized to 70% of the active
        /// window's height and 90% of its width. Apply, comment and check-out events from that
        /// dialog are forwarded to this one. Any exception while building or showing it is reported
        /// through DialogService and not rethrown.
        /// </summary>
        private void OpenSingleRow(ListItem clickedItem)
        {
            try
            {
                var singleRowComparisonDialog = new DelimitedComparisonSingleRowDialog(comparisonID, clickedItem, paramsDataGrid.parametersDataGrid.Items, currentProfile);
                singleRowComparisonDialog.onApplyPressed += (targetFileID, reportSuccess) => { onApplyClicked(reportSuccess); };
                singleRowComparisonDialog.onChangedComment += (listItem, headerItem) => { updateCommentStatus(listItem, headerItem); };
                // Check-out in the child view is applied against the child's own data grid, found
                // through its ComparisonResultsDialog base, not against this dialog's grid.
                singleRowComparisonDialog.onCheckedOut += (listItem) => { checkOutRecord(listItem, ((ComparisonResultsDialog)singleRowComparisonDialog).FindDataGridView().parametersDataGrid); };
                ResourceDictionary resource = Application.LoadComponent(new Uri("/RegressionTool;component/Themes/WindowsStyle.xaml", UriKind.Relative)) as ResourceDictionary;
                Window w = new Window
                {
                    Title = "Single Row Comparison View",
                    Content = singleRowComparisonDialog,
                    Height = SolmeNex.Core.Utils.ActiveWindow.ActualHeight * 0.7,
                    Width = SolmeNex.Core.Utils.ActiveWindow.ActualWidth * 0.9,
                    MinHeight = 150,
                    MinWidth = 250,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Style = (Style)resource["PopupWindowStyle"]
                };
                // Routes the window's close command to OnCloseWindow so the child's fill-handle
                // adorner is cleared when the window closes.
                w.CommandBindings.Add(
                new CommandBinding(SystemCommands.CloseWindowCommand,
                new ExecutedRoutedEventHandler(OnCloseWindow)));

                // Blocks until the single-row window closes, so forwarded events run while this
                // dialog waits here.
                w.ShowDialog();
            }
            catch (Exception exc)
            {
                DialogService.ReportException("Failed to open single-row view", exc);
            }
        }

        /// <summary>
        /// Closes the window first, then, if its content is a single-row dialog, removes the
        /// fill-handle adorner from that dialog's data grid.
        /// </summary>
        public void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            Window window = target as Window;
            SystemCommands.CloseWindow(window);
            DelimitedComparisonSingleRowDialog data = (window.Content as DelimitedComparisonSingleRowDialog);
            if(data != null) FillHandleAdorner.ClearAdorner(data.paramsDataGrid.parametersDataGrid);
        }
    }
}
