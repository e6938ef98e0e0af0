/*
 * Moves the user through the comparison grid held in paramsDataGrid: it steps to the next or
 * previous unmatched row, jumps from a metrics hyperlink to a record and column for a header, and
 * opens a modal single-row view for a clicked cell. The metrics jump reads the
 * header-to-right-record map, the right-to-left record map and the filtered left record IDs, and
 * may rebuild the current page through BuildViewForPage before it scrolls. The single-row popup
 * sends its apply, comment and check-out events back to this dialog's handlers, and closing the
 * popup clears the fill-handle adorner from the popup's grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using SolmeNex.Core;
using static RegressionTool.MismatchesProfileParser;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.ViewModel;
using TaskDialogInterop;
using RegressionTool.Components.Helpers;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components
{
    public partial class XMLGridComparisonDialogFullNew : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Searches the grid's items one at a time, forward or backward, from the row after or
        /// before the current one, and selects and scrolls to the first visible row that is not
        /// matched; if there is none, it shows an information dialog saying the end or start of the
        /// list was reached.
        /// </summary>
        private void ShowMismatchInList(int currentDisplayIndex, bool isForwardDirection)
        {
            ItemCollection list = paramsDataGrid.parametersDataGrid.Items;
            int iterateDirection = isForwardDirection ? 1 : -1;
            int listCount = list.Count;
            int startListIndex = 1;
            // A display index of -1 means nothing is current, so the start is placed just outside
            // the list: -1 going forward or listCount going backward, which makes the loop begin
            // at index 0 or listCount - 1.
            if (currentDisplayIndex == -1)
            {
                startListIndex = isForwardDirection ? -1 : listCount;
            } else
            {
                for (int i = 0; i < listCount; i++)
                {
                    // The current row is the item whose DisplayIndex is one more than the index
                    // passed in; its list position becomes the point the search steps away from.
                    if ((list[i] as ListItem).DisplayIndex == currentDisplayIndex + 1)
                    {
                        startListIndex = i;
                        break;
                    }
                }
            }
            bool isMismatchFound = false;
            for (int i = startListIndex + iterateDirection;
                isForwardDirection ? (i < listCount) : (i >= 0);
                i += iterateDirection)
            {

                ListItem item = list[i] as ListItem;
                // Both "Matched" and "Matched within tolerance" rows are skipped, and so are rows
                // hidden through RecordVisibility, so the search stops only on visible mismatches.
                if ((item.SortParam != "Matched" && item.SortParam != "Matched within tolerance") && item.RecordVisibility == System.Windows.Visibility.Visible)
                {
                    // Clearing first means only the found row stays highlighted; every column's
                    // cell is then added so the whole row shows as selected even in cell selection
                    // mode.
                    paramsDataGrid.parametersDataGrid.SelectedCells.Clear();
                    foreach (System.Windows.Controls.DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns)
                    {
                        paramsDataGrid.parametersDataGrid.SelectedCells.Add(new DataGridCellInfo(list[i], column));
                    }
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(list[i]);
                    isMismatchFound = true;
                    break;
                }
            }
            if (!isMismatchFound)
            {
                TaskDialogOptions tdo = new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = isForwardDirection ? "End of the list is reached" : "Start of the list is reached",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Mismatches Found",
                    MainIcon = VistaTaskDialogIcon.Information
                };
                TaskDialog.Show(tdo);
            }
        }

        /// <summary>
        /// The hyperlink's Tag carries the HeaderItem of the metric. If no record with a mismatch
        /// for it passes the current filter, the view only scrolls to that header's columns;
        /// otherwise it goes to that record's page and row.
        /// </summary>
        private void Hyperlink_Click_Metrics(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink hyperlink)) return;

            HeaderItem headerItem = hyperlink.Tag as HeaderItem;

            DataGridColumn column = null;
            int? leftRecordNumber = null;
            int? rightRecordNumber = null;
            System.Action displayWarning = () =>
            {

                TaskDialogOptions tdo = new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = "Column is not visible due to visibility settings.",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                };
                TaskDialog.Show(tdo);
            };

            // The right record IDs come from a SortedSet, so they are walked in ascending order,
            // and the first one whose mapped left record is in the filtered set is picked.
            if (mismatchesToResordIds.ContainsKey(headerItem))
            {
                SortedSet<int> rightRecordIDs = mismatchesToResordIds[headerItem];
                foreach (int rightRecordId in rightRecordIDs)
                {
                    int leftRecordID = rightToLeftRecordsMapping[rightRecordId];
                    if (filteredLeftRecordIDs.Contains(leftRecordID))
                    {
                        leftRecordNumber = leftRecordID;
                        rightRecordNumber = rightRecordId;
                        break;
                    }
                }
            }
          

            // No filtered record has a mismatch for this header, so the grid scrolls along its
            // first row to the header's columns.
            if (!leftRecordNumber.HasValue)
            {

                column = paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerItem);
                if (column != null)
                {
                    // Scrolling to the last column and then to the first column of the header
                    // leaves its first column in view.
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(paramsDataGrid.parametersDataGrid.Items[0], column);
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(paramsDataGrid.parametersDataGrid.Items[0],
                        paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerItem));
                    ComparisonResult.IsChecked = true;


                } else
                {
                    displayWarning();
                }
            }else
            {

                // The position is made 1-based so the page arithmetic can use it. With
                // RECORDS_PER_PAGE of 100, position 100 gives 1 - 1 = page 0, position 101 gives 1
                // - 0 = page 1, and position 1 gives page 0, so pages are counted from zero.
                int leftRecordIndex = filteredLeftRecordIDs.ToList().IndexOf(leftRecordNumber.Value) + 1;
                int nextTargetPage = leftRecordIndex / RECORDS_PER_PAGE -
                              (leftRecordIndex % RECORDS_PER_PAGE > 0 ? 0 : 1);
                // The page is rebuilt only when the target differs from curPageNumber, so the
                // matching ListItem exists in the grid before the search below.
                if (curPageNumber != nextTargetPage)
                {
                    BuildViewForPage(nextTargetPage);

                }

                column = paramsDataGrid.GetDataGridColumnByHeaderItemLast(headerItem);
                if (column == null)
                {
                    displayWarning();

                }else
                {
                    ComparisonResult.IsChecked = true;
                    // List items keep RightRecordNumber one higher than the right record ID.
                    ListItem matchedListItem = dc.DataGridMultiRowModel.ListItems.Where(x => x.RightRecordNumber == rightRecordNumber + 1).FirstOrDefault();

                    // The first scroll moves to the header's first column on the first row; the
                    // second then brings the matched row and the header's last column into view.
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(paramsDataGrid.parametersDataGrid.Items[0],
                        paramsDataGrid.GetDataGridColumnByHeaderItemFirst(headerItem));

                    paramsDataGrid.parametersDataGrid.ScrollIntoView(matchedListItem, column);
                }
            }
        }

        private void OpenSingleRowView(object sender, MouseButtonEventArgs e)
        {
            DataGridCell grid = (sender as DataGridCell);
            // The handler stops without handling the event when the cell is being edited, when it
            // sits in the "Consolidated Comments" column, or when the grid selects whole rows, so
            // those clicks keep their normal behaviour.
            if (!(!grid.IsEditing && (!grid.Column.Header.Equals("Consolidated Comments")))
                || paramsDataGrid.parametersDataGrid.SelectionUnit == DataGridSelectionUnit.FullRow
             )
            {
                return;
            }
            // The event is marked handled before the button check, so clicks with other buttons
            // are also consumed here without opening anything.
            e.Handled = true;
            if (e.ChangedButton != MouseButton.Left) { return; }
            DataGridCell cell = sender as DataGridCell;
            if (cell == null) { return; }
            // Get the Cell and slave ListItem
            ListItem rowItem = cell.DataContext as ListItem;
            if (rowItem == null)
            {
                return;
            }
            // Launch the Edit Popup
            this.openSingleRow(rowItem);
        }
        /// <summary>
        /// Builds the single-row dialog from the clicked item, all of the grid's items and the
        /// current profile, hosts it in a modal popup, and sends any exception to ReportException
        /// with its message.
        /// </summary>
        private void openSingleRow(ListItem clickedItem)
        {
            try
            {
                DelimitedComparisonSingleRowDialog singleRowComparisonDialog = new DelimitedComparisonSingleRowDialog(comparisonID, clickedItem, paramsDataGrid.parametersDataGrid.Items, currentProfile);
                // The target file ID from the popup is not used; only the reportSuccess flag goes
                // on to onApplyClicked.
                singleRowComparisonDialog.onApplyPressed += (string targetFileID, bool reportSuccess) =>
                {
                    onApplyClicked(reportSuccess);
                };

                singleRowComparisonDialog.onChangedComment += (ListItem listItem, HeaderItem headerItem) =>
                {
                    updateCommentStatus(listItem, headerItem);
                };
                singleRowComparisonDialog.onCheckedOut += (ListItem listItem) =>
                {
                    // Check-out acts on the popup's own grid, found by casting the dialog to
                    // ComparisonResultsDialog, and not on this dialog's grid.
                    checkOutRecord(listItem, ((ComparisonResultsDialog)singleRowComparisonDialog).FindDataGridView().parametersDataGrid);
                };
                ResourceDictionary windowsStyle = (ResourceDictionary)Application.LoadComponent(new Uri("/RegressionTool;component/Themes/WindowsStyle.xaml", UriKind.Relative));
                // The popup takes 70% of the active window's height and 90% of its width, with 150
                // by 250 as the smallest size, and is centred on that window.
                Window popUp = new Window
                {
                    Title = "Single Row Comparison View",
                    Content = singleRowComparisonDialog,
                    Height = SolmeNex.Core.Utils.ActiveWindow.ActualHeight * 0.7,
                    Width = SolmeNex.Core.Utils.ActiveWindow.ActualWidth * 0.9,
                    MinHeight = 150,
                    MinWidth = 250,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Style = (Style)windowsStyle["PopupWindowStyle"]
                };
                popUp.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));

                // ShowDialog blocks until the popup closes, and the event handlers above run
                // during that time.
                popUp.ShowDialog();
            } catch (Exception ex)
            {
                SolmeNex.Core.Utils.ReportException("Failed to open single-row view. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs for the popup's close command; it closes the window and then removes the
        /// fill-handle adorner that was added to the popup's grid.
        /// </summary>
        public void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            // Close the window.
            Window window = target as Window;
            SystemCommands.CloseWindow(window);
            // Delete the grid adorner 
            DelimitedComparisonSingleRowDialog singleRowComparisonDialog = window.Content as DelimitedComparisonSingleRowDialog;
            if (singleRowComparisonDialog != null)
            {
                // The adorner is cleared only when the window's content is the single-row dialog,
                // since the cast gives null for any other content.
                FillHandleAdorner.ClearAdorner(singleRowComparisonDialog.paramsDataGrid.parametersDataGrid);
            }

        }
    }
}
