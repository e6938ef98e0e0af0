/*
 * Loads and drives a paged JSON record comparison grid, and keeps its comment metrics current as
 * cells are edited. loadResults reads the summary file to pick the summary or results view, binds
 * the grid to the view model's ListItems, collects left-only and right-only record indices, builds
 * the first page or applies the default filter, and then starts loadDashboardMetrics on a
 * BackgroundWorker. Comment edits pass through BeginningEdit, PreparingCellForEdit and
 * CellEditEnding in that order. The edited text is stored as "date:text:user", and
 * updateCommentStatus then patches the shared allComments list and the commented/uncommented
 * counters. When an incremental update is not possible, isOutdated is set and warnings are shown
 * instead.
 */
using static RegressionTool.CommentsLibrary;
using SolmeNex.Core;
using static RegressionTool.MismatchesProfileParser;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TaskDialogInterop;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;
using DelimitedItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.DelimitedItem;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for JSONGridComparisonDialog.xaml
    /// </summary>
    public partial class JSONGridComparisonDialog : UserControl, IMultiComparisonResultsDialog
    {
        public void loadResults()
        {
            // The profile is passed by ref so a subscriber can replace currentProfile before the
            // comment library code below reads it; with no subscriber it stays unchanged.
            onApplyLatestProfile?.Invoke(comparisonID, ref currentProfile);
            string json = File.ReadAllText(summaryPath);
            // This is a plain substring test on the raw file text, not a JSON parse. Any
            // occurrence of "dashboardMetrics" selects the summary view.
            if (json.Contains("dashboardMetrics"))
            {
                GetSummaryView(json);
                ComparisonSummary.IsChecked = true;
            }
            else
            {
                //comparison results
                ComparisonResult.IsChecked = true;
                // Collapses the first row of the main grid to zero pixels, hiding the summary area
                // in results-only mode.
                grid_Main.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
            }
            // Binds through the ListItems path on DataGridMultiRowModel instead of assigning a
            // fixed collection to ItemsSource.
            BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, new Binding("ListItems")
            {
                Source = dc.DataGridMultiRowModel
            });

            leftJSONParser.CreatePagesMarkup();
            rightJSONParser.CreatePagesMarkup();

            int leftRecordCount = leftJSONParser.RecordCount;
            int rightRecordCount = rightJSONParser.RecordCount;

            // Every index from 0 to count-1 that is absent from the mapped set is added to the
            // one-side list. For example, a left count of 5 with mapped {0,2,3} adds 1 and 4.
            for (int i = 0; i < leftRecordCount; i++)
            {
                if (!mappedLeftRecordsIDs.Contains(i))
                {
                    leftOnlyRecordIDs.Add(i);
                }
            }
            for (int i = 0; i < rightRecordCount; i++)
            {
                if (!mappedRightRecordsIDs.Contains(i))
                {
                    rightOnlyRecordIDs.Add(i);
                }
            }

            // This runs after both one-side lists are filled, so the reset filter and the page
            // count can take them into account.
            ResetFilteredRecords();
            CalculateNumberOfPages();

            if (startWithMismatchesOnly)
            {
                SetDefaultFilter();
            }
            else
            {
                BuildViewForPage(0);
            }
            // Only an explicit false triggers this; null leaves the items untouched. It affects
            // only the rows currently in the grid's Items, meaning the page just built.
            if (IsContainsPKColumns != null && !IsContainsPKColumns.GetValueOrDefault())
            {
                foreach (ListItem lItem in paramsDataGrid.parametersDataGrid.Items)
                {
                    lItem.setLockRecordForEditing(true);
                }
            }
            // The status panels start from empty views before the background metrics refresh is
            // started.
            parametersExceptionStatus.ItemsSource = Utils.GetEmptyExcStatusMetricsView();
            parametersApprovalStatus.ItemsSource = Utils.GetEmptyAprStatusMetricsView();
            parametersCommentsStatus.ItemsSource = Utils.GetEmptyCommentsStatusView();
            loadDashboardMetrics();
        }

        public void loadDashboardMetrics()
        {
            // A new worker replaces any previous one on every call. It supports cancellation so
            // that cancelLoadingDashboardMetrics can request a stop.
            asyncWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe the first time it runs.
            DoWorkEventHandler handler = null;
            handler = (object sender, DoWorkEventArgs args) =>
            {
                asyncWorker.DoWork -= handler;
                refreshCommentMetrics(true);
            };
            asyncWorker.DoWork += handler;
            // The completed event fires after both normal completion and cancellation, so both
            // refresh buttons are re-enabled either way.
            asyncWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                BtnRefreshMetrics.IsEnabled = true;
                BtnRefreshCommentMetrics.IsEnabled = true;
            };
            asyncWorker.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync only raises a cancellation request. The counters are then treated as stale:
        /// warnings appear and isOutdated makes updateCommentStatus return immediately.
        /// </summary>
        private void cancelLoadingDashboardMetrics()
        {
            asyncWorker.CancelAsync();
            BtnRefreshCommentMetrics.IsEnabled = true;
            BtnRefreshMetrics.IsEnabled = true;
            dpExcAprStatusWarning.Visibility = Visibility.Visible;
            dpCommentStatusWarning.Visibility = Visibility.Visible;
            isOutdated = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Climbs the visual tree to the row presenter that hosts the hyperlink, closes any
            // context menu or popup containing it, then scrolls the grid to that row and to the
            // column tagged with the hyperlink's HeaderItem.
            Hyperlink hyp = sender as Hyperlink;
            if (hyp == null) return;
            HeaderItem header = hyp.Tag as HeaderItem;
            ContentPresenter cp = hyp.TemplatedParent as ContentPresenter;
            DependencyObject parentObj = cp;
            //find list item
            while (parentObj != null && VisualTreeHelper.GetParent(parentObj) != null)
            {
                parentObj = VisualTreeHelper.GetParent(parentObj);
                if (parentObj is ItemsPresenter && ((parentObj as ItemsPresenter).DataContext as ListItem) != null)
                {
                    break;
                }
            }
            ItemsPresenter item = parentObj as ItemsPresenter;
            if (item == null) return;
            //check if item's border is a context menu
            DependencyObject borParentObj = item.Parent as Border;
            while (borParentObj != null && VisualTreeHelper.GetParent(borParentObj) != null)
            {
                borParentObj = VisualTreeHelper.GetParent(borParentObj);
                if (borParentObj is ContentPresenter || borParentObj is ContextMenu)
                {
                    break;
                }
            }
            if (borParentObj is System.Windows.Controls.ContextMenu)//close menu
            {
                (borParentObj as System.Windows.Controls.ContextMenu).IsOpen = false;
            }
            else
            {
                if (borParentObj is ContentPresenter valuePresenter)
                {
                    // Inside a popup the item is collapsed before the popup closes, then set
                    // visible again on the next line.
                    if (valuePresenter.Parent is Popup popup)
                    {
                        item.Visibility = Visibility.Collapsed;
                        popup.IsOpen = false; //close popup
                    }
                }
                item.Visibility = Visibility.Visible;
            }
            // Last() throws if no grid column has this HeaderItem as its Tag.
            this.paramsDataGrid.parametersDataGrid.ScrollIntoView(item.DataContext as ListItem, paramsDataGrid.parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == header).Last());
        }

        private void paramsDataGrid_DG_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Any exception thrown in the body, including a non-TextBox editor making the Text
            // read fail, is caught and ignored.
            try
            {
                string txt = (e.EditingElement as System.Windows.Controls.TextBox).Text;
                ListItem listItem = e.Row.Item as ListItem;
                DataGridColumn column = e.Column;
                if (column == null || txt == null || listItem == null) return;
                HeaderItem header = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                if (listItem.Items.ContainsKey(header))
                {
                    DelimitedItem item = listItem.Items[header];
                    CommentsLibraryEntry entry = currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);
                    // Empty text clears the comment, and the metrics are still updated for it.
                    if (txt != String.Empty)
                    {
                        // The limit only blocks comments that are new to the library. Text already
                        // in the library is accepted even when the limit is reached. On refusal
                        // the displayed comment reverts and the metrics are left alone.
                        if (entry.IsCommentsLimitReached() && !entry.GetIDByComment(txt).HasValue)
                        {
                            TaskDialog.Show(new TaskDialogOptions {
                                CustomButtons = new string[] { "&OK" },
                                Content = $"Unable to add a new comment as the number of unique comments in the current day's comments library has reached its limit of {CommentsLibraryEntry.MAX_COMMENTS_LIMIT} unique entries",
                                Owner = SolmeNex.Core.Utils.ActiveWindow,
                                Title = "Unable to Add Comment",
                                MainIcon = VistaTaskDialogIcon.Warning
                            });

                            item.DisplayComment = item.CurrentComment;
                            return;
                        }
                        // The invariant culture keeps the stored date format independent of the
                        // user's locale. Its format contains no colons, which the parsing below
                        // relies on.
                        String date = DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        String lastCmt;
                        // Extracts the text part of a stored "date:text:user": first drop
                        // everything through the first colon, then cut at the last colon. For
                        // example, "D:fix: later:U" becomes "fix: later:U" and then "fix: later".
                        if (!string.IsNullOrEmpty(item.CurrentComment))
                        {
                            lastCmt = item.CurrentComment;
                            if ((lastCmt).Contains(':'))
                            {
                                lastCmt = lastCmt.Substring(lastCmt.IndexOf(':') + 1);
                            }
                            if ((lastCmt).Contains(':'))
                            {
                                lastCmt = lastCmt.Substring(0, lastCmt.LastIndexOf(':'));
                            }
                        }
                        else
                        {
                            lastCmt = "";
                        }
                        // A new date and user stamp is created only when the text actually
                        // changed. Re-entering the same text keeps the original stamp.
                        if (txt != lastCmt)
                            item.DisplayComment = String.Join(":", date, txt, ZenraRel.GetUser());
                        else
                            item.DisplayComment = string.IsNullOrEmpty(item.CurrentComment) ? string.Empty : item.CurrentComment;
                    }
                    else
                    {
                        item.DisplayComment = string.Empty;
                    }
                    updateCommentStatus(listItem, header);
                }
            }
            catch (Exception)
            {
            }
        }


        public void updateCommentStatus(ListItem itm, HeaderItem header)
        {
            // Incremental updates stop once the metrics are outdated. If a load is still running
            // (worker busy, refresh button disabled), the load is cancelled instead of patching
            // counts that are still being computed.
            if (isOutdated || !itm.Items.ContainsKey(header)) return;
            if (asyncWorker.IsBusy && !BtnRefreshMetrics.IsEnabled)
            {
                cancelLoadingDashboardMetrics();
                return;
            }
            DelimitedItem item = itm.Items[header];
            // Duplicate and non-unique-join rows cannot be mapped to a single comment entry, so
            // the metrics are marked stale.
            if (itm.IsDuplicate || itm.IsNonUniqueJoin)
            {
                isOutdated = true;
                dpCommentStatusWarning.Visibility = Visibility.Visible;
                return;
            }

            // Each allComments entry holds the text, the header, the left index and the right
            // index. A record's key is the left index, or leftRecordCount plus the right index, so
            // right-only records are numbered after all left ones. For example, with 10 left
            // records, right index 3 gives key 13.
            Tuple<string, HeaderItem, int?, int?> cmt = null;
            // Rows present in both files match on both header and key. One-sided rows match on the
            // key alone and take the first entry.
            if (itm.PresentsInLeftFile && itm.PresentsInRightFile)
            {
                cmt = (allComments?.Where(x => x.Item2 == header && (x.Item3.HasValue ? x.Item3.Value :
                (leftJSONParser.RecordCount + x.Item4.Value)) == itm.DisplayIndex))?.FirstOrDefault();
            }
            else
            {
                cmt = (allComments?.Where(x => x.Item3.HasValue ? x.Item3.Value == itm.DisplayIndex :
               (leftJSONParser.RecordCount + x.Item4.Value) == itm.DisplayIndex))?.FirstOrDefault();
            }
            // Nothing changes when no entry is found or when the text is unchanged.
            if (cmt != null && cmt.Item1 != item.DisplayComment)//comment changed
            {
                // Counters are read by position in the status list: 0 is commented, 1 is
                // uncommented, 2 is total.
                int uncommented = Convert.ToInt32((parametersCommentsStatus.Items[1] as SumParameter).ValueParameter);
                int commented = Convert.ToInt32((parametersCommentsStatus.Items[0] as SumParameter).ValueParameter);
                int total = Convert.ToInt32((parametersCommentsStatus.Items[2] as SumParameter).ValueParameter);

                ObservableCollection<SumParameter> numberParams = new ObservableCollection<SumParameter>();
                // Before the entry is replaced: if every entry for this record is non-empty and
                // this edit clears a non-empty comment, the record moves from commented to
                // uncommented. The percentage has two decimals with a dot separator, so 3 of 8
                // gives "37.50 %".
                if (allComments.Where((a) => a.Item3.HasValue ? a.Item3.Value == itm.DisplayIndex : (leftJSONParser.RecordCount + a.Item4.Value) == itm.DisplayIndex).All((a) => !string.IsNullOrEmpty(a.Item1)))
                {
                    if (string.IsNullOrEmpty(item.DisplayComment) && !string.IsNullOrEmpty(cmt.Item1))
                    {
                        numberParams.Add(new SumParameter("Records Commented", (--commented).ToString()));
                        numberParams.Add(new SumParameter("Records Uncommented", (++uncommented).ToString()) { IsHyperlink = uncommented > 0 });
                        numberParams.Add(new SumParameter("Total", (total).ToString()));
                        numberParams.Add(new SumParameter("Percentage Commented", string.Format("{0:0.00}", total == 0 ? 0 : ((double)commented / total) * 100).Replace(",", ".") + " %"));
                        parametersCommentsStatus.ItemsSource = numberParams;
                    }
                }
                // Tuples are immutable, so the entry is replaced at the same index, which keeps
                // the list order. isDirty records the unsaved change.
                int index = allComments.IndexOf(cmt);
                allComments.RemoveAt(index);
                allComments.Insert(index, new Tuple<string, HeaderItem, int?, int?>(item.DisplayComment, cmt.Item2, cmt.Item3, cmt.Item4));
                isDirty = true;

                // After the entry is replaced: if every entry is now non-empty and this edit
                // filled an empty one, the record moves to commented. For example, 4 commented and
                // 6 uncommented become 5 and 5. The two blocks cannot both run, because one needs
                // an empty DisplayComment and the other a non-empty one.
                if (allComments.Where((a) => a.Item3.HasValue ? a.Item3.Value == itm.DisplayIndex : (leftJSONParser.RecordCount + a.Item4.Value) == itm.DisplayIndex).All((a) => !string.IsNullOrEmpty(a.Item1)))
                {
                    if (!string.IsNullOrEmpty(item.DisplayComment) && string.IsNullOrEmpty(cmt.Item1))
                    {
                        numberParams.Add(new SumParameter("Records Commented", (++commented).ToString()));
                        numberParams.Add(new SumParameter("Records Uncommented", (--uncommented).ToString()) { IsHyperlink = uncommented > 0 });
                        numberParams.Add(new SumParameter("Total", (total).ToString()));
                        numberParams.Add(new SumParameter("Percentage Commented", string.Format("{0:0.00}", total == 0 ? 0 : ((double)commented / total) * 100).Replace(",", ".") + " %"));
                        parametersCommentsStatus.ItemsSource = numberParams;
                    }
                }
            }

            return;
        }

        private void paramsDataGrid_DG_OnChangedComment(ListItem arg1, HeaderItem arg2)
        {
            updateCommentStatus(arg1, arg2);
        }

        private void paramsDataGrid_DG_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting the edit as soon as a cell receives focus makes one click enough to
                // enter edit mode. BeginningEdit can still cancel it.
                var cell = e.OriginalSource as DataGridCell;
                if (cell != null)
                {
                    var dg = (DataGrid)sender;
                    dg.BeginEdit(e);
                }
            }
            catch { }
        }

        private void ComparisonResult_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the event arriving before paramsDataGrid is set.
            if (paramsDataGrid == null) return;
            FillHandleAdorner.ClearAdorner(paramsDataGrid.parametersDataGrid);
        }

        private void ComparisonSummary_Checked(object sender, RoutedEventArgs e)
        {
            if (paramsDataGrid == null) return;
            FillHandleAdorner.ClearAdorner(paramsDataGrid.parametersDataGrid);
        }

        private void GetSummaryView(string summaryText)
        {
            // Passes the non-unique join counts on both sides together with the grids that the
            // summary fills.
            PagedGrid.ShowSummary(summaryText, testCaseId, comparisonID, leftFileName, rightFileName, leftNonUniqueJoins.Count, rightNonUniqueJoins.Count, paramsDataGrid, parametersSumColumnDataGrid, parametersSumDataGrid);
        }

        private void paramsDataGrid_DG_ScrollChangedEventArgs(object sender, ScrollChangedEventArgs e)
        {
        }

        private void paramsDataGrid_DG_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            ListItem listItem = e.Row.Item as ListItem;
            DataGridColumn column = e.Column;
            if (column == null || listItem == null) return;
            HeaderItem header = column.GetValue(DataGridHelper.Tag) as HeaderItem;
            if (listItem.Items.ContainsKey(header))
            {
                DelimitedItem item = listItem.Items[header];
                // The edit is cancelled for a REGULAR cell on an ordinary row, for a record
                // checked out by another user, or for a record not locked for editing. Duplicate
                // and non-unique-join rows stay editable even in REGULAR cells.
                if ((item.State == PartState.REGULAR
                    && !listItem.IsDuplicate && !listItem.IsNonUniqueJoin) || listItem.IsCheckedOutRecordByAnotherUser || !listItem.IsLockRecordForEditing)
                    e.Cancel = true;
                return;
            }
            // Columns whose header is not among the row's items are never editable.
            e.Cancel = true;
        }

        private void paramsDataGrid_DG_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            System.Windows.Controls.TextBox txt = e.EditingElement as System.Windows.Controls.TextBox;
            if (txt == null) return;
            string date;
            string txtstr;
            string user;
            // The editor shows only the text part of "date:text:user", which is what
            // CellEditEnding compares against the stored comment.
            Utils.splitCommentMessage(txt.Text, out date, out txtstr, out user);
            txt.Text = txtstr;
            DataGridCell dataGridCell = e.EditingElement.Parent as DataGridCell;
            AutoCompleteTextBox act = dataGridCell.Template.FindName("Comment_txtBox", dataGridCell) as AutoCompleteTextBox;
            // Autocomplete suggestions come from the comments in the current comments library
            // entry.
            act.ItemsSource = currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID).CommentsByIDs.Values;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking hides only TOP-level summary rows, while unchecking makes every row
            // visible.
            foreach (SumColumnsParameter lItem in parametersSumColumnDataGrid.ItemsSource as ObservableCollection<SumColumnsParameter>)
            {
                if (lItem.Level == Dashboard.Level.TOP) lItem.RecordVisibility = Visibility.Collapsed;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (SumColumnsParameter lItem in parametersSumColumnDataGrid.ItemsSource as ObservableCollection<SumColumnsParameter>)
            {
                lItem.RecordVisibility = Visibility.Visible;
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // Scrolls by the raw wheel delta. Subtracting it makes wheel-up, which is positive,
            // scroll upward. Marking the event handled keeps nested controls from scrolling as
            // well.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void ScrollIntoViewWithPagination(int numberOfPage, int displayIndexOfRow, HeaderItem headerItem)
        {
            ObservableCollection<ListItem> items = BuildItems(leftJSONParser, rightJSONParser, numberOfPage);
            // This is the index of the page's first record, not a page number. The -1 below shows
            // that DisplayIndex is 1-based. For example, with 100 records per page, page 2 and
            // display index 205 select items[4].
            int currentPage = RECORDS_PER_PAGE * numberOfPage;
            ListItem bufRow = items[displayIndexOfRow - currentPage - 1];
            // Scrolls to the live row in the bound model that has the same DisplayIndex, not to
            // the freshly built copy.
            ListItem item = dc.DataGridMultiRowModel.ListItems.Where(x => x.DisplayIndex == bufRow.DisplayIndex).FirstOrDefault();
            paramsDataGrid.parametersDataGrid.ScrollIntoView(item, paramsDataGrid.parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == headerItem).Last());
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            onApplyClicked(true);
        }

        private void paramsDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void paramsDataGrid_DG_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (dc == null) return;

            // Mirrors cell selection into ListItem.InSelect. Removals are applied before
            // additions, so a row that both loses one cell and gains another ends up selected.
            if (e.RemovedCells.Count > 0)
            {
                foreach (var removedCell in e.RemovedCells)
                {
                    ListItem lItem = removedCell.Item as ListItem;
                    if(lItem!=null)
                    {
                        lItem.InSelect = false;
                    }
                }
            }
            if (e.AddedCells.Count > 0)
            {
                foreach (var addedCell in e.AddedCells)
                {
                    ListItem lItem = addedCell.Item as ListItem;
                    if(lItem!=null)
                    {
                        lItem.InSelect = true;
                    }
                }
            }
        }
    }
}
