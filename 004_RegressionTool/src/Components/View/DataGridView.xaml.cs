/*
 * Wraps a WPF DataGrid named parametersDataGrid with sorting, column width fitting, column
 * freezing and hiding, comment editing and copying, approval and exception-status menus, dashboard
 * metric rows built from JSON, and per-column filtering. Many handlers only re-raise a public DG_*
 * event so the hosting window can act. Copy mode is a sequence: CopyRecords_MenuItem_Click records
 * NumberOfRowToBeCopied and switches to full-row selection, the selection and the row-number text
 * box are then kept in step, and the check button copies comments and restores cell selection.
 * Filtering keeps ColumnsWithFilters, keyed by column header, in step with the MultiColumnFilter
 * and the header icons. ItemsSource is set to null before a filter runs and reassigned afterwards.
 */
using SolmeNex.Core;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TaskDialogInterop;

namespace RegressionTool.Components.View
{
    /// <summary>
    /// Interaction logic for DataGridview.xaml
    /// </summary>
    public partial class DataGridView : UserControl
    {
        #region CONSTRUCTION
        /// <summary>
        /// The view model is read once, right after InitializeComponent, so only a
        /// DataGridViewModel present in DataContext at that moment is captured; SortColumn writes
        /// CurrentColumn through this field and needs it to be non-null.
        /// </summary>
        public DataGridView()
        {
            InitializeComponent();
            viewModel = this.DataContext as DataGridViewModel;
        }
        #endregion CONSTRUCTION

        #region HELPERS
        /// <summary>
        /// Setting FrozenColumnCount to 0 releases every frozen column. The column-header menu's
        /// unfreeze items reach this same result.
        /// </summary>
        public void Unfreeze()
        {
            parametersDataGrid.FrozenColumnCount = 0;
        }

        /// <summary>
        /// Re-renders the rows from their items, except in full-row selection. This code turns
        /// full-row selection on only for copy mode, so the copy selection is left untouched while
        /// it is being built.
        /// </summary>
        public void Refresh()
        {
            if (parametersDataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                parametersDataGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Selects every cell, because the grid normally runs with cell selection; see the
        /// copy-mode teardown, which sets it back to Cell.
        /// </summary>
        public void SelectAll() => parametersDataGrid.SelectAllCells();
                                                                        // возвращает индекс выделенной ячейки при копировании

        public int getSelectedIndex()
        {
            // Each selected cell's row container supplies its row header, which is parsed as a
            // 1-based number; the smallest one is kept. For example, cells in rows headed 3 and 5
            // give 3, and the method returns 2. With no selection it returns -1. Row containers
            // must exist and their headers must be numeric for the conversion to succeed.
            int index = 0;
            DataGrid dg = parametersDataGrid;
            if (dg.SelectedCells.Count > 0)
                index = ((from x in (dg.SelectedCells.ToList()) select Convert.ToInt32(((DataGridRow)dg.ItemContainerGenerator.ContainerFromItem(x.Item)).Header))).Min();
            return index - 1;
        }

        /// <summary>
        /// Picks the last column, in Columns collection order, whose attached DataGridHelper.Tag
        /// equals the given HeaderItem and which is visible. Several columns can carry the same
        /// HeaderItem. The result is null when none matches.
        /// </summary>
        public DataGridColumn GetDataGridColumnByHeaderItemLast(HeaderItem headerItem)
        {
            return parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == headerItem && x.Visibility == Visibility.Visible).LastOrDefault();
        }

        /// <summary>
        /// Same match as GetDataGridColumnByHeaderItemLast, but returns the first visible column
        /// carrying the HeaderItem, or null.
        /// </summary>
        public DataGridColumn GetDataGridColumnByHeaderItemFirst(HeaderItem headerItem)
        {
            return parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == headerItem && x.Visibility == Visibility.Visible).FirstOrDefault();
        }

        /// <summary>
        /// Finds the column whose Header equals the given text and returns quietly if there is
        /// none. The arrow is set after SortDataGrid because SortDataGrid clears SortDirection on
        /// every column. Setting it earlier would lose it.
        /// </summary>
        public void SortColumn(string col, ListSortDirection sortDirection)
        {
            var column = parametersDataGrid.Columns.Where(x => x.Header.Equals(col)).FirstOrDefault();
            if (column == null) return;

            // Sorts by the column's SortMemberPath, not by its header text.
            SortDataGrid(column.SortMemberPath, sortDirection);

            viewModel.CurrentColumn = column;
            column.SortDirection = sortDirection;
        }

        /// <summary>
        /// Replaces all earlier sort descriptions with this single one, so sorts never stack. All
        /// header arrows are reset to none, and the fill-handle adorner is removed because its cell
        /// position no longer matches after reordering.
        /// </summary>
        public void SortDataGrid(string sortMemberPath, ListSortDirection sortDirection)
        {
            parametersDataGrid.Items.SortDescriptions.Clear();
            parametersDataGrid.Items.SortDescriptions.Add(new SortDescription(sortMemberPath, sortDirection));

            foreach (DataGridColumn currentColumn in parametersDataGrid.Columns)
            {
                currentColumn.SortDirection = null;
            }

            FillHandleAdorner.ClearAdorner(parametersDataGrid);
        }

        /// <summary>
        /// Sizes every column, hidden ones included, to its widest realised cell.
        /// </summary>
        public void FitToContent()
        {
            foreach (DataGridColumn column in parametersDataGrid.Columns)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
            }
        }

        /// <summary>
        /// Sizes every column to its header text alone.
        /// </summary>
        public void FitToHeader()
        {
            foreach (DataGridColumn column in parametersDataGrid.Columns)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);
            }
        }

        /// <summary>
        /// Sizes each column to its longest value, capped at MaxCharacterLength characters. Take a
        /// header "Price" with the default MaxCharacterLength of 30: widthToFit is 10. A longest
        /// value of 8 characters gives header sizing; 18 characters are measured in full; 45
        /// characters are measured as their first 30. A header of 25 or more characters always gets
        /// header sizing.
        /// </summary>
        public void FitToCharacterLength()
        {
            // A zero or negative MaxCharacterLength turns the feature off, and every column is
            // fitted to its header.
            if (MaxCharacterLength <= 0)
            {
                FitToHeader();
            }
            else
            {
                // Filtered values come from the whole ItemsSource. When the source is not an
                // IEnumerable<IFilterable> this is null, and every column falls back to header
                // sizing.
                var iDataGridItems = (parametersDataGrid.ItemsSource as IEnumerable<IFilterable>)?.ToList();
                foreach (DataGridColumn column in parametersDataGrid.Columns)
                {
                    string biggestColumnValue = string.Empty;
                    var header = column.Header.ToString();

                    // Five characters of slack are added to the header length. The total is
                    // compared both with the cap and with the longest value.
                    var widthToFit = header.Length + 5;

                    if (widthToFit < MaxCharacterLength)
                    {
                        HeaderItem? headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;

                        // Each row supplies the text it would be filtered by for this header and
                        // HeaderItem, which is the text the column shows.
                        var rowsInTheProximity = iDataGridItems
                            ?.Select(x => x.GetFilteredValue(header, headerItem))?.ToList();

                        if (rowsInTheProximity != null)
                        {
                            // Aggregate keeps the longer string and takes the newer one on a tie,
                            // so the last of several equally long values wins. An empty row list
                            // leaves "".
                            biggestColumnValue = rowsInTheProximity != null ? rowsInTheProximity.Aggregate("", (max, cur) => max.Length > cur.Length ? max : cur) : null;
                        }

                        // An empty longest value means the column has no text, so the header
                        // decides the width.
                        if (biggestColumnValue.Length != 0)
                        {
                            if (widthToFit >= biggestColumnValue.Length)
                                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);

                            else if (widthToFit < biggestColumnValue.Length)
                            {
                                // At or under the cap, the whole string is measured with
                                // System.Drawing in 11-pixel Segoe UI on a 1×1 bitmap. The
                                // measured width becomes a fixed column width.
                                if (biggestColumnValue.Length <= MaxCharacterLength)
                                    using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
                                    {
                                        SizeF stringSize = g.MeasureString(biggestColumnValue, new Font("Segoe UI", 11f, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel));
                                        column.Width = (DataGridLength)stringSize.Width;
                                    }
                                else if (biggestColumnValue.Length > MaxCharacterLength)
                                {
                                    using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
                                    {
                                        // Over the cap, only the first MaxCharacterLength
                                        // characters are measured, so a very long value cannot
                                        // widen the column past the cap.
                                        SizeF stringSize = g.MeasureString(biggestColumnValue.Substring(0, MaxCharacterLength), new Font("Segoe UI", 11f, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel));
                                        column.Width = (DataGridLength)stringSize.Width;
                                    }
                                }
                            }
                        }
                        else
                            column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);
                    }
                    else
                        column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);
                }
            }
        }

        /// <summary>
        /// Finds the approve button and the unapproved icon in the comment menu's template. An
        /// approved state shows the "Unapprove" caption with the icon visible; otherwise the
        /// caption reads "Approve" and the icon is hidden. A missing icon is tolerated, but the
        /// button is used without a check.
        /// </summary>
        private void ChangeApproveCommentButton(ContextMenu menu, bool IsApproved)
        {
            System.Windows.Controls.Image? img = menu.Template.FindName("PART_UnApprovedIcon", menu) as System.Windows.Controls.Image;
            Button? button = menu.Template.FindName("PART_ApprovedButton", menu) as Button;

            if (IsApproved)
            {
                button.Content = "Unapprove";
                if (img != null) img.Visibility = Visibility.Visible;
            }
            else
            {
                button.Content = "Approve";
                if (img != null) img.Visibility = Visibility.Hidden;
            }
        }
        #endregion HELPERS

        #region DataGrid 
        /// <summary>
        /// Read by ApprovalStatus_SubmenuItem_Click. When false, neither approving nor unapproving
        /// changes any row, and the rows are listed in a warning instead.
        /// </summary>
        public bool canUserApprove;
        public System.Windows.Controls.ScrollViewer scrollViewer;
        #endregion

        #region    COPY ROWS   
        /// <summary>
        /// Copies comments from the copy-mode source row onto every other selected row. The source
        /// is the item whose DisplayIndex equals NumberOfRowToBeCopied + 1. Selected rows that are
        /// not locked for editing are skipped silently. Rows of a different RowType are left
        /// unchanged and listed in a warning. The parameter is used only for the row number shown
        /// in that warning.
        /// </summary>
        private void CopyCommentsFromRowToSelectedRows(int indexOfRowToBeCopied)
        {
            DataGrid dg = parametersDataGrid;
            // Collects the labels of selected rows whose RowType differs from the source row;
            // those rows receive nothing.
            var sameRowTypeNames = new List<string>();
            //А теперь копируем с НашейСтроки автокомменты на Выделенные Строки.
            var itemOfThirdConfirmation = parametersDataGrid.ItemContainerGenerator.Items.Where(x => (x as ComparisonDialogHelper.ListItem)?.DisplayIndex == NumberOfRowToBeCopied + 1).FirstOrDefault() as ComparisonDialogHelper.ListItem;
            // When the source row is not among the generator's items, nothing is copied and no
            // warning appears.
            if (itemOfThirdConfirmation is null) return;
            ComparisonDialogHelper.ListItem.RowTypeEnum TypeOfRow = itemOfThirdConfirmation.RowType;
            //Идем по лварям.
            foreach (ComparisonDialogHelper.ListItem anItem in dg.SelectedItems)
            {
                // The source row is itself in the selection, because copy mode adds it, so it is
                // skipped here.
                if (anItem == itemOfThirdConfirmation) continue;
                if (!anItem.IsLockRecordForEditing)
                {
                    continue;
                }
                if (anItem.RowType != TypeOfRow)
                {
                    // The row header labels the row when its container has been generated. A
                    // virtualised row without a container falls back to its DisplayIndex.
                    sameRowTypeNames.Add(((DataGridRow)parametersDataGrid.ItemContainerGenerator.ContainerFromItem(anItem))?.Header?.ToString() ?? anItem.DisplayIndex.ToString());
                    continue;
                }

                foreach (var anKeyValuePair in itemOfThirdConfirmation.Items)
                {
                    // Only source cells that are in a non-REGULAR state and have a comment are
                    // copied. A source cell with an empty comment never clears the target.
                    if (anKeyValuePair.Value.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR || (String.IsNullOrEmpty(anKeyValuePair.Value.DisplayComment))) continue;
                    HeaderItem aHeaderItem = anKeyValuePair.Key;
                    ComparisonDialogHelper.DelimitedItem outDelimitedItem;
                    // A target row without this HeaderItem, or whose cell is REGULAR, keeps its
                    // comment.
                    if (!anItem.Items.TryGetValue(aHeaderItem, out outDelimitedItem)) continue;
                    if (outDelimitedItem.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR) continue;
                    string aHeaderItemDisplayComment = outDelimitedItem.DisplayComment;
                    // Both comments pass through the target's GetTrimText before comparison, so a
                    // comment that matches apart from what trimming removes is not stamped again.
                    aHeaderItemDisplayComment = outDelimitedItem.GetTrimText(aHeaderItemDisplayComment);
                    string anotherComment = String.IsNullOrEmpty(anKeyValuePair.Value.DisplayComment) ? "" : anKeyValuePair.Value.DisplayComment;
                    anotherComment = outDelimitedItem.GetTrimText(anotherComment);
                    if (anotherComment != aHeaderItemDisplayComment)
                    {
                        // A new comment is stored as date, comment text and user joined by colons.
                        // The date uses the invariant M/d/yyyy pattern and the user comes from
                        // ZenraRel.GetUser(). Copy and paste in this class strip or add this same
                        // framing.
                        outDelimitedItem.DisplayComment = String.IsNullOrEmpty(anotherComment) ? string.Empty : string.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), anotherComment, ZenraRel.GetUser());
                    }
                    // Raised for every qualifying cell, even when its text was already equal, so
                    // listeners can recount.
                    updateCommentStatistic(anItem, aHeaderItem);
                    // For SINGLE_COMMENTED rows one comment stands for the whole row, so only the
                    // first qualifying column is copied.
                    if (TypeOfRow == ComparisonDialogHelper.ListItem.RowTypeEnum.SINGLE_COMMENTED)
                    { ////one column verdict, comment does not depend on column. Copy it and breakloop.
                        break;
                    }
                }
            }
            // One warning covers all skipped rows. For example, source row #2 and mismatched rows
            // 5 and 9 give "…row #2 … following rows: 5, 9 due to type mismatch".
            if (sameRowTypeNames.Count > 0)
            {
                TaskDialog.Show(new TaskDialogOptions()
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = "Comments from a requested row #" + (indexOfRowToBeCopied + 1) + " have not been copied to the following rows: " + string.Join(", ", sameRowTypeNames) + " due to type mismatch",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Records Type Mismatch",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
            }
        }

        /// <summary>
        /// Leaves copy mode without copying: the copy bar's grid row is collapsed to zero height,
        /// the typed row numbers are cleared, and cell selection and editing return. The check
        /// button ends the same way after copying.
        /// </summary>
        private void RowsForCopyingTextBox_FB_CloseBar_Click(object sender, RoutedEventArgs e)
        {
            // Row 0 of ParamsDataGrid holds the copy bar. CopyRecords_MenuItem_Click opens it at
            // 26 pixels.
            ParamsDataGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
            RowsForCopyingTextBox.FormulaTextBox.Clear();
            parametersDataGrid.SelectionUnit = DataGridSelectionUnit.Cell;
            parametersDataGrid.IsReadOnly = false;
        }

        /// <summary>
        /// Set to false by parametersDataGrid_SelectedCellsChanged while it rewrites the text box.
        /// The TextChanged handler then ignores that rewrite instead of rebuilding the selection
        /// from it.
        /// </summary>
        private bool textChanged = true;
        /// <summary>
        /// Set to true while this code itself clears or resets the selection.
        /// parametersDataGrid_SelectedCellsChanged then leaves the text box alone instead of
        /// rewriting it from a half-built selection.
        /// </summary>
        private bool removeRowFromSelect = false;
        /// <summary>
        /// Turns the typed list of 1-based row numbers, separated by ';', into the grid selection.
        /// The selection always starts from just the source row; each valid number then adds its
        /// row.
        /// </summary>
        private void RowsForCopyingTextBox_FB_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textChanged)
            {
                var box = (sender as TextBox);
                var linesSplitByDelimiter = box.Text.Split(';');
                DataGrid dg = parametersDataGrid;
                // Text without a ';' selects only the source row, so a single unfinished number is
                // not applied yet.
                if (linesSplitByDelimiter.Length <= 1)
                {
                    removeRowFromSelect = true;
                    dg.SelectedItems.Clear();
                    dg.SelectedIndex = NumberOfRowToBeCopied;
                    removeRowFromSelect = false;
                }
                else
                {
                    // The guard stays raised until every number is added. Otherwise each change
                    // would fire SelectedCellsChanged and rewrite the text being parsed.
                    removeRowFromSelect = true;
                    dg.SelectedItems.Clear();
                    dg.SelectedIndex = NumberOfRowToBeCopied;
                    foreach (var aLine in linesSplitByDelimiter)
                    {
                        // A segment is applied only when it differs from the final segment. Text
                        // such as "3;5;" ends in an empty segment, so rows 3 and 5 are selected.
                        if (aLine != linesSplitByDelimiter.Last())
                        {
                            int target; // the result is in this argument
                            bool res = int.TryParse(aLine, out target);
                            // Numbers that fail to parse, or fall outside 1 to Items.Count, are
                            // ignored. With 10 items, "12" and "0" select nothing, and "4" selects
                            // Items[3].
                            if (res && dg.Items.Count >= target && target > 0)
                            {
                                dg.SelectedItems.Add(dg.Items[target - 1]);
                            }

                        }

                    }
                    removeRowFromSelect = false;
                }
            }
        }
        #endregion

        #region DASHBOARD

        /// <summary>
        /// Builds the dashboard rows from the "columnStatistics" array. Index 0 always holds Total.
        /// Each column with unmatched values is inserted as a TOP row between Total and
        /// "Consolidated matches". Each fully matched column is appended after it as a collapsed
        /// BOTTOM row, and its counts are also folded into the consolidated row.
        /// </summary>
        public ObservableCollection<SumColumnsParameter> GetColumnsMetrics(JObject dashboardMetrics)
        {
            // Both fixed rows start at zero. The consolidated row starts at "100.00 %", and that
            // text is kept unless the grand total turns out to be 0.
            var result = new ObservableCollection<SumColumnsParameter>();

            //Insert the 'Totals' line before test
            result.Add(new SumColumnsParameter() { ColumnHeader = "Total", Match = 0, MatchPrecisionDiff = 0, MatchWithTolerance = 0, MatchWithTolerancePrecisionDiff = 0, PercentMatched = string.Empty, Total = 0, Unmatched = 0, Level = Dashboard.Level.TOTAL });

            //Insert the 'Consolidated Matches' line before test
            result.Add(new SumColumnsParameter() { ColumnHeader = "Consolidated matches", Match = 0, MatchPrecisionDiff = 0, MatchWithTolerance = 0, MatchWithTolerancePrecisionDiff = 0, PercentMatched = "100.00 %", PercentMatchedFloat = 100, Total = 0, Unmatched = 0 });

            // Always points at the "Consolidated matches" row. It starts at 1 and moves down by
            // one each time a TOP row is inserted above it.
            int unmatchedColumnsNumber = 1;
            // The cast requires a "columnStatistics" array to be present.
            var columns = (JArray)dashboardMetrics["columnStatistics"];
            foreach (var column in columns)
            {
                var leftHeaderName = (string)column["leftHeaderName"];
                var rightHeaderName = (string)column["rightHeaderName"];
                // A column without both a left and a right header name is skipped entirely and
                // counts toward no total.
                if (string.IsNullOrEmpty(leftHeaderName) || string.IsNullOrEmpty(rightHeaderName))
                    continue;

                var item = new SumColumnsParameter();
                // The percent matched is the share of non-unmatched values. With total 200 and
                // unmatched 10 the result is 95.00 %.
                item.PercentMatchedFloat = (((float)column["total"] - (float)column["unmatched"]) / (float)column["total"] * 100);
                item.PercentMatched = item.PercentMatchedFloat.ToString("0.00", CultureInfo.InvariantCulture) + " %";
                // The label is the left name alone when both names agree, for example "Amount".
                // Otherwise the right name follows in parentheses: "Amount (Amt)".
                item.ColumnHeader = leftHeaderName == rightHeaderName ? leftHeaderName : leftHeaderName + " (" + rightHeaderName + ")";
                item.HeaderItem = new HeaderItem(leftHeaderName, rightHeaderName);
                item.Total = (int)column["total"];
                // An absent precision-diff field counts as 0. The total, matchedWithinTolerance
                // and unmatched fields have no such fallback and must be present.
                item.MatchPrecisionDiff = (object)column["matchedPrecisionDiff"] == null ? 0 : (int)column["matchedPrecisionDiff"];
                item.MatchWithTolerance = (int)column["matchedWithinTolerance"];
                item.MatchWithTolerancePrecisionDiff = (object)column["matchedWithinTolerancePrecisionDiff"] == null ? 0 : (int)column["matchedWithinTolerancePrecisionDiff"];
                item.Unmatched = (int)column["unmatched"];
                // Plain matches are whatever the other categories leave. Total 200, precision-diff
                // 5, tolerance 20, tolerance precision-diff 0 and unmatched 10 give 165. Every
                // kept column is then added into the Total row.
                item.Match = item.Total - item.MatchPrecisionDiff - item.MatchWithTolerance - item.MatchWithTolerancePrecisionDiff - item.Unmatched;

                //Insert all the calculations for the totals line with index 0
                result[0].Match += item.Match;
                result[0].MatchPrecisionDiff += item.MatchPrecisionDiff;
                result[0].MatchWithTolerance += item.MatchWithTolerance;
                result[0].MatchWithTolerancePrecisionDiff += item.MatchWithTolerancePrecisionDiff;
                result[0].Total += item.Total;
                result[0].Unmatched += item.Unmatched;

                //If there is no unmatched column headers we insert the line after the  'Consolidated matches', 
                //also we set the attribute of visibility in order to hide the rows in the datagrid from being created
                if (item.Unmatched == 0)
                {
                    // Fully matched columns are collapsed in the grid. They stay reachable through
                    // the consolidated row's SumColumnsParameterWithoutMismatch list and are also
                    // appended at the end of the result.
                    item.Level = Dashboard.Level.BOTTOM;
                    item.RecordVisibility = Visibility.Collapsed;

                    result[unmatchedColumnsNumber].Match += item.Match;
                    result[unmatchedColumnsNumber].MatchPrecisionDiff += item.MatchPrecisionDiff;
                    result[unmatchedColumnsNumber].MatchWithTolerance += item.MatchWithTolerance;
                    result[unmatchedColumnsNumber].MatchWithTolerancePrecisionDiff += item.MatchWithTolerancePrecisionDiff;
                    result[unmatchedColumnsNumber].Total += item.Total;
                    result[unmatchedColumnsNumber].SumColumnsParameterWithoutMismatch.Add(item);

                    result.Add(item);
                }
                else
                {
                    // Columns with any unmatched value stay visible. Inserting at the consolidated
                    // row's index places them above it, in input order.
                    item.Level = Dashboard.Level.TOP;
                    item.RecordVisibility = Visibility.Visible;
                    result.Insert(unmatchedColumnsNumber++, item);
                }

            }

            // With a zero grand total, both fixed rows show 0.00 % instead of dividing by zero.
            if (result[0].Total == 0)
            {
                result[0].PercentMatchedFloat = 0;
                result[1].PercentMatchedFloat = 0;
                result[0].PercentMatched = "0.00 %";
                result[1].PercentMatched = "0.00 %";
            }
            else
            {
                // The overall percent counts every kind of match against the grand total. With
                // total 1000 of which 50 are unmatched, the result is 95.00 %.
                result[0].PercentMatchedFloat = ((float)(result[0].Match + result[0].MatchPrecisionDiff + result[0].MatchWithTolerance + result[0].MatchWithTolerancePrecisionDiff) / result[0].Total * 100);
                result[0].PercentMatched = result[0].PercentMatchedFloat.ToString("0.00", CultureInfo.InvariantCulture) + " %";
            }

            return result;
        }

        /// <summary>
        /// Produces label/value rows for the file summary. The counts are passed through as text
        /// from the dashboard JSON, and the non-unique join and unmatched-field counts come from
        /// the caller. Both file-name properties must be present, because they are searched without
        /// a null check.
        /// </summary>
        public ObservableCollection<SumParameter> getFileMetrics(JObject testcaseProperties, JObject dashboardMetrics, int NumberOfNonUniqueJoinRecordLeft, int NumberOfNonUniqueJoinRecordRight, int totalUnmatchedFields)
        {
            var result = new ObservableCollection<SumParameter>();

            var leftFileName = (string)testcaseProperties["originalFileName"];
            // Only the part after the last '/' or '\' is kept, whichever separator comes later.
            // "in/left.csv" becomes "left.csv"; a bare name is left unchanged.
            leftFileName = (leftFileName.Contains("/") || leftFileName.Contains("\\")) ? leftFileName.Substring(Math.Max(leftFileName.LastIndexOf('/'), leftFileName.LastIndexOf('\\')) + 1) : leftFileName;
            var rightFileName = (string)testcaseProperties["reportingFileName"];
            rightFileName = (rightFileName.Contains("/") || rightFileName.Contains("\\")) ? rightFileName.Substring(Math.Max(rightFileName.LastIndexOf('/'), rightFileName.LastIndexOf('\\')) + 1) : rightFileName;

            result.Add(new SumParameter("Left File Name:", leftFileName));
            result.Add(new SumParameter("Right File Name:", rightFileName));
            result.Add(new SumParameter("Total Number of Records in Left File:", (string)dashboardMetrics["leftRecordsCount"]));
            result.Add(new SumParameter("Total Number of Records in Right File:", (string)dashboardMetrics["rightRecordsCount"]));
            result.Add(new SumParameter("Number of Matched Records:", (string)dashboardMetrics["matchedRecordsCount"]));
            result.Add(new SumParameter("Number of Matched within Tolerance Records:", (string)dashboardMetrics["matchedWithinToleranceRecordsCount"]));
            result.Add(new SumParameter("Number of Unmatched Records:", (string)dashboardMetrics["unmatchedRecordsCount"]));
            // The denominator counts every left record plus the records that exist only on the
            // right side: right-only, right duplicates and right non-unique join records.
            decimal totalRecords = (decimal)dashboardMetrics["leftRecordsCount"] +
                                    (decimal)dashboardMetrics["rightOnlyRecordsCount"] +
                                    (decimal)dashboardMetrics["rightDuplicateRecordsCount"] +
                                    (decimal)NumberOfNonUniqueJoinRecordRight;
            // The matched and within-tolerance counts over that denominator, times 100, with two
            // decimals. Left 100, right-only 5, right duplicates 3 and non-unique right 2 give
            // 110. With 80 matched and 8 within tolerance, the result is 80.00 %. A zero
            // denominator shows 0.00 %.
            result.Add(new SumParameter("Percent of Records Matched:", ((totalRecords == decimal.Zero) ? decimal.Zero : (((decimal)dashboardMetrics["matchedRecordsCount"] + (decimal)dashboardMetrics["matchedWithinToleranceRecordsCount"]) / totalRecords) * 100).ToString("0.00", CultureInfo.InvariantCulture) + " %"));
            result.Add(new SumParameter("Number of Left Only File Records:", (string)dashboardMetrics["leftOnlyRecordsCount"]));
            result.Add(new SumParameter("Number of Right Only File Records:", (string)dashboardMetrics["rightOnlyRecordsCount"]));
            result.Add(new SumParameter("Number of Duplicate Records in Left File:", (string)dashboardMetrics["leftDuplicateRecordsCount"]));
            result.Add(new SumParameter("Number of Duplicate Records in Right File:", (string)dashboardMetrics["rightDuplicateRecordsCount"]));
            result.Add(new SumParameter("Number of Non-Unique Join Records in Left File:", NumberOfNonUniqueJoinRecordLeft.ToString()));
            result.Add(new SumParameter("Number of Non-Unique Join Records in Right File:", NumberOfNonUniqueJoinRecordRight.ToString()));
            result.Add(new SumParameter("Total of unmatched fields:", totalUnmatchedFields.ToString()));

            return result;
        }

        #endregion

        /// <summary>
        /// Called whenever user changes comment in one of the grid cells
        /// </summary>
        public event Action<ComparisonDialogHelper.ListItem, HeaderItem> DG_OnChangedComment;
        /// <summary>
        /// Every comment change made in this class ends here, so a DG_OnChangedComment subscriber
        /// sees each edited row and header pair.
        /// </summary>
        public void updateCommentStatistic(ComparisonDialogHelper.ListItem item, HeaderItem header)
        {
            DG_OnChangedComment?.Invoke(item, header);
        }

        #region MENUS

        #region MENU ITEMS CLICK EVENTS
        private void ColumnContextMenu_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The close button's Tag carries the menu it belongs to; a missing Tag leaves the menu
            // open.
            ContextMenu? columnHeader = (sender as Button).Tag as ContextMenu;
            if (columnHeader != null)
            {
                columnHeader.IsOpen = false;
            }
        }

        /// <summary>
        /// Freezes every column up to and including the one whose header menu was used. The menu is
        /// found by walking up the visual tree, and its Tag holds the header text.
        /// </summary>
        private void PART_freeze_menu_item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? item = sender as MenuItem;
            // The walk stops at the first ContextMenu, or at the top of the tree when there is
            // none.
            DependencyObject parent = item;
            while (parent != null &&
                   VisualTreeHelper.GetParent(parent) != null &&
                   !(parent is ContextMenu))
            { parent = VisualTreeHelper.GetParent(parent); }

            ContextMenu? columnHeader = parent as ContextMenu;
            var col = parametersDataGrid.Columns.Where(x => x.Header.Equals(columnHeader.Tag as string)).FirstOrDefault();
            if (col == null) return;

            // FrozenColumnCount counts from the left in display order, so a column at DisplayIndex
            // 2 freezes three columns.
            parametersDataGrid.FrozenColumnCount = col.DisplayIndex + 1;
        }

        /// <summary>
        /// Sorts in descending order from one of three menus, chosen by the menu item's Tag. A
        /// DataGridCell means the cell menu, so its column is sorted. The string "Indexes" sorts by
        /// DisplayIndex. Anything else means a column-header menu whose Tag holds the header text.
        /// </summary>
        private void PART_desc_menu_item_Click(object sender, RoutedEventArgs e)
        {
            // Pending edits are committed, and any edit still open is cancelled, so sorting does
            // not run while a cell is being edited.
            parametersDataGrid.CommitEdit();
            parametersDataGrid.CancelEdit();

            MenuItem? item = sender as MenuItem;
            if (item == null) return;

            if (item.Tag is DataGridCell)
            {
                DataGridCell? ceilcontent = item.Tag as DataGridCell;
                SortColumn(ceilcontent.Column.Header as string, ListSortDirection.Descending);
            }
            else if (item.Tag.ToString().Equals("Indexes"))
            {
                // Sorting on DisplayIndex orders the rows by their index values; the asc handler
                // uses the ascending direction.
                SortDataGrid("DisplayIndex", ListSortDirection.Descending);
            }
            else
            {
                DependencyObject parent = item;
                while (parent != null &&
                       VisualTreeHelper.GetParent(parent) != null &&
                       !(parent is ContextMenu))
                { parent = VisualTreeHelper.GetParent(parent); }

                ContextMenu? columnHeader = parent as ContextMenu;
                SortColumn(columnHeader.Tag as string, ListSortDirection.Descending);
            }
        }

        /// <summary>
        /// Works the same way as the descending handler, but in ascending order, and it only
        /// commits edits. A null Tag here falls through to the column-header branch.
        /// </summary>
        private void PART_asc_menu_item_Click(object sender, RoutedEventArgs e)
        {
            parametersDataGrid.CommitEdit();

            MenuItem? item = sender as MenuItem;
            if (item == null) return;

            if (item.Tag is DataGridCell)
            {
                DataGridCell? ceilcontent = item.Tag as DataGridCell;
                SortColumn(ceilcontent.Column.Header as string, ListSortDirection.Ascending);
            }
            else if (item.Tag?.ToString().Equals("Indexes") ?? false)
            {
                SortDataGrid("DisplayIndex", ListSortDirection.Ascending);
            }
            else
            {
                DependencyObject parent = item;
                while (parent != null &&
                       VisualTreeHelper.GetParent(parent) != null &&
                       !(parent is ContextMenu))
                { parent = VisualTreeHelper.GetParent(parent); }

                ContextMenu? columnHeader = parent as ContextMenu;
                SortColumn(columnHeader.Tag as string, ListSortDirection.Ascending);
            }
        }

        /// <summary>
        /// Pending edits are committed whenever the grid is resized.
        /// </summary>
        private void parametersDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            parametersDataGrid.CommitEdit();
        }
        private void FilterColumnsClicked(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// Hooks FilterColumnsClicked onto a Button inside the grid's template. The search follows
        /// only the first child at each level, so it finds the first Button on that single path, or
        /// none.
        /// </summary>
        private void parametersDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            DependencyObject parent = dataGrid;
            while (parent != null && VisualTreeHelper.GetChildrenCount(parent) > 0 &&
                   !(parent is Button))
            { parent = VisualTreeHelper.GetChild(parent, 0); }

            Button? filterByHeaderBUtton = parent as Button;
            if (filterByHeaderBUtton == null) return;

            filterByHeaderBUtton.Click += FilterColumnsClicked;
        }

        private void PART_unfreeze_menu_item_Click_1(object sender, RoutedEventArgs e)
        {
            parametersDataGrid.FrozenColumnCount = 0;
        }

        /// <summary>
        /// Marking the press handled stops it from bubbling to outer handlers, so a click on this
        /// header content does not also act as a header click.
        /// </summary>
        private void ContentPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            Grid? header = sender as Grid;
            DependencyObject parent = header;
            while (parent != null &&
                   VisualTreeHelper.GetParent(parent) != null &&
                   !(parent is DataGridColumnHeader))
            { parent = VisualTreeHelper.GetParent(parent); }

            DataGridColumnHeader? columnHeader = parent as DataGridColumnHeader;
        }

        /// <summary>
        /// Raised by the select-all handlers while they change many column visibilities. The
        /// per-column Checked and Unchecked handlers then skip recomputing the select-all box for
        /// each change.
        /// </summary>
        bool _lock = false;
        /// <summary>
        /// Holds the per-page column filters. Every apply, remove or clear passes the grid's items
        /// to it with ItemsSource detached.
        /// </summary>
        public MultiColumnFilter DataGridFilter { get; } = new MultiColumnFilter();

        /// <summary>
        /// Puts the column menu's select-all box into a three-state summary of column visibility.
        /// All listed columns visible makes it checked, none visible makes it unchecked, and a mix
        /// makes it indeterminate. For example, five columns with two hidden give null.
        /// </summary>
        private void PART_Item_Checked(object sender, RoutedEventArgs e)
        {
            if (_lock) return;

            CheckBox? checkBox = sender as CheckBox;
            DependencyObject parent = checkBox;
            while (parent != null &&
                   VisualTreeHelper.GetParent(parent) != null &&
                   !(parent is MenuItem))
            { parent = VisualTreeHelper.GetParent(parent); }

            MenuItem? menuItem = parent as MenuItem;
            if (menuItem == null) return;

            ListBox? listBox = menuItem.Template.FindName("PART_FilterByHeader", menuItem) as ListBox;
            if (listBox == null) return;

            CheckBox? allCheckBox = menuItem.Template.FindName("PART_SelectAll", menuItem) as CheckBox;
            if (allCheckBox == null) return;

            // The list's ItemsSource must contain only DataGridColumn objects, or the Cast throws.
            var columns = listBox.ItemsSource.Cast<DataGridColumn>().ToList();

            if (columns.All(x => x.Visibility == Visibility.Visible))
            {
                allCheckBox.IsThreeState = false;
                allCheckBox.IsChecked = true;
                return;
            }

            if (columns.All(x => x.Visibility != Visibility.Visible))
            {
                allCheckBox.IsThreeState = false;
                allCheckBox.IsChecked = false;
                return;
            }

            allCheckBox.IsThreeState = true;
            allCheckBox.IsChecked = null;
        }

        /// <summary>
        /// Same three-state rule as PART_Item_Checked, run when a column's box is cleared.
        /// </summary>
        private void PART_Item_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_lock) return;

            CheckBox? checkBox = sender as CheckBox;
            DependencyObject parent = checkBox;
            while (parent != null &&
                  VisualTreeHelper.GetParent(parent) != null &&
                  !(parent is MenuItem))
            { parent = VisualTreeHelper.GetParent(parent); }

            MenuItem? menuItem = parent as MenuItem;
            if (menuItem == null) return;

            ListBox? listBox = menuItem.Template.FindName("PART_FilterByHeader", menuItem) as ListBox;
            if (listBox == null) return;

            CheckBox? allCheckBox = menuItem.Template.FindName("PART_SelectAll", menuItem) as CheckBox;
            if (allCheckBox == null) return;

            var columns = listBox.ItemsSource.Cast<DataGridColumn>().ToList();

            if (columns.All(x => x.Visibility == Visibility.Visible))
            {
                allCheckBox.IsThreeState = false;
                allCheckBox.IsChecked = true;
                return;
            }

            if (columns.All(x => x.Visibility != Visibility.Visible))
            {
                allCheckBox.IsThreeState = false;
                allCheckBox.IsChecked = false;
                return;
            }

            allCheckBox.IsThreeState = true;
            allCheckBox.IsChecked = null;
        }

        private void PART_unfreeze_menu_item_Click(object sender, RoutedEventArgs e)
        { Unfreeze(); }

        #region FILTERING

        public void ClearFilters()
        {
            PreparationForFiltering(FilterType.None);
            ColumnsWithFilters.Clear();
            ClearFiltersForCurrentPage();
            DG_ClearFilters_MenuItem_Click?.Invoke();
            UpdateColumnsIcons();
        }
        public event Action DG_ClearFilters_MenuItem_Click;
        private void ClearFilters_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClearFilters();
        }

        public void RefreshComparisonData()
        {
            DG_RefreshComparisonData?.Invoke();
        }
        public event Action DG_RefreshComparisonData;

        #endregion

        #region COLUMNS

        private void PART_select_all_menu_item_Click(object sender, RoutedEventArgs e)
        { SelectAll(); }

        #region COLUMNS

        /// <summary>
        /// Opens the columns submenu on hover, so no click is needed.
        /// </summary>
        private void PART_columns_menu_item_MouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem? menu_item = sender as MenuItem;
            menu_item.IsSubmenuOpen = true;

        }

        /// <summary>
        /// Hides every column listed in the menu when the select-all box is cleared. Within this
        /// handler, IsChecked.Value reads false.
        /// </summary>
        private void PART_ContentHost_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox? checkBox = sender as CheckBox;
            DependencyObject parent = checkBox;
            while (parent != null &&
                   VisualTreeHelper.GetParent(parent) != null &&
                   !(parent is MenuItem))
            { parent = VisualTreeHelper.GetParent(parent); }

            MenuItem? menuItem = parent as MenuItem;

            ListBox? listBox = menuItem.Template.FindName("PART_FilterByHeader", menuItem) as ListBox;
            if (listBox == null) return;

            e.Handled = true;
            // _lock keeps the per-column handlers from recomputing the select-all box once for
            // each column changed in this loop.
            _lock = true;
            foreach (DataGridColumn item in listBox.Items)
            {
                if (checkBox.IsChecked.Value)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
            _lock = false;
        }

        /// <summary>
        /// Shows every listed column when the select-all box is checked, with the same _lock guard.
        /// Unlike the unchecked handler, it leaves the event unhandled.
        /// </summary>
        private void PART_ContentHost_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox? checkBox = sender as CheckBox;
            DependencyObject parent = checkBox;
            while (parent != null &&
                         VisualTreeHelper.GetParent(parent) != null &&
                         !(parent is MenuItem))
            { parent = VisualTreeHelper.GetParent(parent); }

            MenuItem? menuItem = parent as MenuItem;

            ListBox? listBox = menuItem.Template.FindName("PART_FilterByHeader", menuItem) as ListBox;
            if (listBox == null) return;

            _lock = true;

            foreach (DataGridColumn item in listBox.Items)
            {
                if (checkBox.IsChecked.Value)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }

            _lock = false;
        }

        #endregion COLUMNS
        #region COLUMN WIDTH

        private void PART_fit_to_header_menu_item_Click(object sender, RoutedEventArgs e)
        { FitToHeader(); }

        private void PART_fit_to_data_menu_item_Click(object sender, RoutedEventArgs e)
        { FitToContent(); }

        private void PART_max_column_length_item_Click(object sender, RoutedEventArgs e)
        { FitToCharacterLength(); }

        #endregion
        #region COLUMN MAX WIDTH

        /// <summary>
        /// Handling both mouse events keeps clicks on the up-down control from bubbling further up
        /// through the menu.
        /// </summary>
        private void IntegerUpDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { e.Handled = true; }

        private void IntegerUpDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        { e.Handled = true; }

        #endregion

        #endregion

        public event EventHandler<SelectedCellsChangedEventArgs> DG_SelectedCellsChanged;
        /// <summary>
        /// Forwards the selection change first, then keeps the copy-bar text in step with the
        /// selection. This happens only in copy mode, outside this code's own resets, and when rows
        /// are ListItem or DelimitedItem objects.
        /// </summary>
        private void parametersDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DG_SelectedCellsChanged?.Invoke(sender, e);

            DataGrid dg = parametersDataGrid;
            if (dg.Items.Count == 0)
            {
                return;
            }
            // Items[0] decides the row kind for the whole grid, so a grid of other objects never
            // enters copy-bar syncing.
            if (dg.SelectionUnit == DataGridSelectionUnit.FullRow && !removeRowFromSelect
                && ((dg.Items[0] is ComparisonDialogHelper.ListItem) || (dg.Items[0] is ComparisonDialogHelper.DelimitedItem)))
            {
                // While false, the TextChanged handler ignores the rewrites below instead of
                // rebuilding the selection from them.
                textChanged = false;
                var SelectedItems = dg.SelectedItems;
                string text = RowsForCopyingTextBox.FormulaTextBox.Text;
                // The typed numbers are filtered first, keeping only those whose rows are still
                // selected. For example, "2;4;" with row 4 deselected becomes "2;".
                string[] LinesSplitByDelimiter = text.Split(';');
                text = "";
                foreach (var aLine in LinesSplitByDelimiter)
                {
                    if (string.IsNullOrEmpty(aLine)) { continue; }
                    int target; // the result is in this argument
                    bool res = int.TryParse(aLine, out target);
                    if (res && dg.Items.Count >= target && target > 0)
                    {
                        if (dg.SelectedItems.Contains(dg.Items[target - 1]))
                        {
                            text = text + aLine + ";";
                        }
                    }
                }
                RowsForCopyingTextBox.FormulaTextBox.Text = text;
                // Each selected row not yet listed is appended with a trailing ';'. Collapsed
                // rows, rows not locked for editing and the source row itself are left out.
                // Selecting row 7 after the example above gives "2;7;".
                foreach (var item in SelectedItems)
                {
                    if (item is ComparisonDialogHelper.ListItem listItemToCheck && (listItemToCheck.RecordVisibility == Visibility.Collapsed || !listItemToCheck.IsLockRecordForEditing))
                    {
                        continue;
                    }
                    // Uses the row header when a container exists and falls back to DisplayIndex;
                    // the copy warning labels rows the same way.
                    string outStr = ((DataGridRow)dg.ItemContainerGenerator.ContainerFromItem(item))?.Header?.ToString() ?? (item as ComparisonDialogHelper.ListItem).DisplayIndex.ToString();
                    if (outStr != (NumberOfRowToBeCopied + 1).ToString())
                    {
                        if (text.EndsWith(";") || string.IsNullOrEmpty(text))
                        {
                            // Checks for ";n;" or a leading "n;" in the filtered text, so 1 is not
                            // mistaken as present inside "11;".
                            if (!text.Contains(";" + outStr + ";") && !text.StartsWith(outStr + ";"))
                            {
                                RowsForCopyingTextBox.FormulaTextBox.Text = RowsForCopyingTextBox.FormulaTextBox.Text + outStr + ";";
                            }
                        }
                        else
                        {
                            string[] _textinRows = text.Split(';');
                            _textinRows[LinesSplitByDelimiter.Length - 1] = outStr + ";";
                            RowsForCopyingTextBox.FormulaTextBox.Text = string.Join(";", _textinRows);
                        }
                    }
                }
                // The source row is found by DisplayIndex and put back into the selection if it
                // fell out. InSelect marks that this was done, so the selection change caused by
                // the Add does not add it again when this handler runs once more.
                var itemOfThirdConfirmation = parametersDataGrid.ItemContainerGenerator.Items.Where(x => (x as ComparisonDialogHelper.ListItem)?.DisplayIndex == NumberOfRowToBeCopied + 1).FirstOrDefault() as ComparisonDialogHelper.ListItem;

                if (itemOfThirdConfirmation != null && !itemOfThirdConfirmation.InSelect)
                {
                    dg.SelectedItems.Add(itemOfThirdConfirmation);
                    itemOfThirdConfirmation.InSelect = true;
                }
                // The TextChanged handler may rebuild the selection from user typing again.
                textChanged = true;
            }
        }
        #endregion

        #region EVENTS

        #region change size to showing data after apply filters
        public event EventHandler<RoutedEventArgs> DG_Click_ColumnHeader;
        private void Click_ColumnHeader(object sender, RoutedEventArgs e)
        {
            DG_Click_ColumnHeader?.Invoke(sender, e);
        }
        #endregion
        #region events

        #region click menu items
        public event EventHandler<RoutedEventArgs> DG_CellMenu_Opened;
        private void CellContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            DG_CellMenu_Opened?.Invoke(sender, e);
        }

        public event EventHandler<MouseButtonEventArgs> DG_MouseDoubleClickCell;
        public event Action<object, DataGridView, MouseButtonEventArgs> DG_Cell_DoubleClickForAdorner;
        /// <summary>
        /// A double-click raises the plain event first, then the adorner event, which also receives
        /// this view.
        /// </summary>
        private void OpenSingleRowView(object sender, MouseButtonEventArgs e)
        {
            DG_MouseDoubleClickCell?.Invoke(sender, e);
            DG_Cell_DoubleClickForAdorner?.Invoke(sender, this, e);
        }
        /// <summary>
        /// Sets the exception status on every distinct row under the selected cells. The header
        /// text maps to EntryTypeIndex: Resolved 0, Ignore 1, Known Issue 2, Triage 3, Not Reviewed
        /// 4. Any other header leaves the rows unchanged.
        /// </summary>
        private void ExceptionStatus_SubmenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? ExceptionStatus_item = sender as MenuItem;
            if (ExceptionStatus_item == null) { return; }
            if (parametersDataGrid.SelectedCells.Any())
            {
                // Distinct makes sure a row with several selected cells is set only once.
                IEnumerable<ComparisonDialogHelper.ListItem>? SelectedDatagridCells = parametersDataGrid.SelectedCells.Select(x => x.Item as ComparisonDialogHelper.ListItem).Distinct();
                foreach (ComparisonDialogHelper.ListItem item in SelectedDatagridCells)
                {
                    switch (ExceptionStatus_item.Header.ToString())
                    {
                        case "Resolved":
                            item.EntryTypeIndex = 0;
                            break;
                        case "Ignore":
                            item.EntryTypeIndex = 1;
                            break;
                        case "Known Issue":
                            item.EntryTypeIndex = 2;
                            break;
                        case "Triage":
                            item.EntryTypeIndex = 3;
                            break;
                        case "Not Reviewed":
                            item.EntryTypeIndex = 4;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// When exactly one cell is selected, the entry matching that row's current status is
        /// disabled, using the same five-way mapping read backwards. Otherwise every entry is
        /// enabled. An index outside 0 to 4 matches no header, so all stay enabled.
        /// </summary>
        private void ExceptionStatus_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem? checked_item = sender as MenuItem;
            if (parametersDataGrid.SelectedCells.Count == 1)
            {
                ComparisonDialogHelper.ListItem? listitem = checked_item.DataContext as ComparisonDialogHelper.ListItem;
                string CheckedEntryName = string.Empty;
                if (listitem == null) { return; }
                switch (listitem.EntryTypeIndex)
                {
                    case 0:
                        CheckedEntryName = "Resolved";
                        break;
                    case 1:
                        CheckedEntryName = "Ignore";
                        break;
                    case 2:
                        CheckedEntryName = "Known Issue";
                        break;
                    case 3:
                        CheckedEntryName = "Triage";
                        break;
                    case 4:
                        CheckedEntryName = "Not Reviewed";
                        break;
                }
                foreach (MenuItem item in checked_item.Items)
                {
                    if (item.Header.ToString().Equals(CheckedEntryName))
                        item.IsEnabled = false;
                    else
                        item.IsEnabled = true;
                }
            }
            else
            {
                foreach (MenuItem item in checked_item.Items)
                    item.IsEnabled = true;
            }
        }

        /// <summary>
        /// Approves or unapproves every distinct row under the selected cells. Rows already in the
        /// requested state are skipped silently. Refusals are gathered and shown in one warning
        /// after the loop: a specific message when one cell is selected, or lists of row numbers
        /// per reason otherwise.
        /// </summary>
        private void ApprovalStatus_SubmenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? ApprovalStatus_item = sender as MenuItem;
            if (ApprovalStatus_item == null)
            {
                return;
            }

            if (parametersDataGrid.SelectedCells.Any() == false) return;

            string strNotApproved = string.Empty;
            string headerMessageBox = string.Empty;
            List<int> rowsWhereApprovingOwnComments = new List<int>();
            List<int> rowsWithNoApprovingRights = new List<int>();

            bool messageBoxFlag = false;
            // Cells become distinct rows; several cells in one row still count as more than one
            // selected cell for the message choice below.
            IEnumerable<ComparisonDialogHelper.ListItem>? SelectedDatagridCells = parametersDataGrid.SelectedCells.Select(x => x.Item as ComparisonDialogHelper.ListItem).Distinct();

            foreach (ComparisonDialogHelper.ListItem item in SelectedDatagridCells)
            {
                if (ApprovalStatus_item.Header.ToString().Equals("Approve"))
                {
                    if (!item.IsApproved)
                    {
                        bool isUserCommentIsPresent = false;
                        foreach (var searchItem in item.Items.Values)
                        {
                            // A row counts as holding the user's own comment when a cell has a
                            // displayed comment and either no CurrentComment or a CurrentComment
                            // whose text after the last ':' equals ZenraRel.GetUser(). That
                            // matches the date:comment:user stamp this class writes.
                            if (!string.IsNullOrEmpty(searchItem.DisplayComment) && (string.IsNullOrEmpty(searchItem.CurrentComment) || (searchItem.CurrentComment.Contains(':') && searchItem.CurrentComment.Substring(searchItem.CurrentComment.LastIndexOf(':') + 1) == ZenraRel.GetUser())))
                            {
                                isUserCommentIsPresent = true;
                                break;
                            }
                        }

                        // Approval needs both canUserApprove and no own comment in the row. The
                        // approval is stamped with ZenraRel.GetUser() and DateTime.Now.
                        if (canUserApprove && !isUserCommentIsPresent)
                        {
                            item.SetApprovalStatus(true, true, ZenraRel.GetUser(), DateTime.Now);
                        }
                        else
                        {
                            // The test counts cells, not rows: one selected cell gives a single
                            // sentence, while two cells in the same row go through the row-number
                            // lists.
                            if (parametersDataGrid.SelectedCells.Count == 1)
                            {
                                headerMessageBox = !canUserApprove ? "You are not allowed to change approval status" : "You are not allowed to approve your own comments";
                                strNotApproved = "Warning";
                            }
                            else
                            {
                                // Refused rows are recorded by their 1-based row header, split by
                                // reason: own comment, or no approving rights.
                                int target = Convert.ToInt32(((DataGridRow)parametersDataGrid.ItemContainerGenerator.ContainerFromItem(item)).Header);
                                if (canUserApprove)
                                    rowsWhereApprovingOwnComments.Add(target);
                                else
                                    rowsWithNoApprovingRights.Add(target);
                            }
                            messageBoxFlag = true;
                        }
                    }
                }
                else
                {
                    // Unapproving needs only canUserApprove, whoever wrote the comments.
                    if (item.IsApproved)
                    {
                        if (canUserApprove)
                        {
                            item.SetApprovalStatus(false, true);
                        }
                        else
                        {
                            if (parametersDataGrid.SelectedCells.Count == 1)
                            {
                                headerMessageBox = "You are not allowed to change approval status. Please, contact your system administrator";
                                strNotApproved = "Operation is Prohibited";
                            }
                            else
                            {
                                int target = Convert.ToInt32(((DataGridRow)parametersDataGrid.ItemContainerGenerator.ContainerFromItem(item)).Header);
                                rowsWithNoApprovingRights.Add(target);
                            }
                            messageBoxFlag = true;
                        }
                    }
                }
            }
            if (messageBoxFlag)
            {
                // The list form is built from an empty message. Rows 3 and 5 refused for own
                // comments read "The following records are not approved:", then "3, 5", then the
                // reason line.
                if (parametersDataGrid.SelectedCells.Count != 1)
                {
                    strNotApproved = "Approval Issues";
                    headerMessageBox += "The following records are not approved:" + Environment.NewLine;
                    if (rowsWhereApprovingOwnComments.Count > 0)
                    {
                        string outStr = string.Join(", ", rowsWhereApprovingOwnComments.Select(x => x.ToString()).ToArray());
                        headerMessageBox += outStr + Environment.NewLine;
                        headerMessageBox += "Reason: approving of your own comments is prohibited.";
                    }
                    if (rowsWithNoApprovingRights.Count > 0)
                    {
                        string outStr = string.Join(", ", rowsWithNoApprovingRights.Select(x => x.ToString()).ToArray());
                        headerMessageBox += outStr + Environment.NewLine;
                        headerMessageBox += "Reason: you are not allowed to change approval status.";
                    }
                }
                TaskDialog.Show(new TaskDialogOptions()
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = headerMessageBox,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = strNotApproved,
                    MainIcon = VistaTaskDialogIcon.Warning
                });
            }
        }
        /// <summary>
        /// When exactly one cell is selected, the action that would not change that row is
        /// disabled: Approve when approved, Unapprove when not. Otherwise both stay enabled.
        /// </summary>
        private void ApprovalStatus_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem? checked_item = sender as MenuItem;
            if (parametersDataGrid.SelectedCells.Count == 1)
            {
                ComparisonDialogHelper.ListItem? listitem = checked_item.DataContext as ComparisonDialogHelper.ListItem;
                if (listitem == null) { return; }
                foreach (MenuItem item in checked_item.Items)
                {
                    if (listitem.IsApproved && item.Header.ToString().Equals("Approve") || (!listitem.IsApproved && item.Header.ToString().Equals("Unapprove")))
                        item.IsEnabled = false;
                    else
                        item.IsEnabled = true;
                }
            }
            else
            {
                foreach (MenuItem item in checked_item.Items)
                    item.IsEnabled = true;
            }
        }

        /// <summary>
        /// The cell is stored in its menu's Tag when the menu opens, so the handlers that read a
        /// DataGridCell from a Tag can reach the clicked cell.
        /// </summary>
        private void Cell_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            DataGridCell? Cell = sender as DataGridCell;
            Cell.ContextMenu.Tag = Cell;
        }

        /// <summary>
        /// Decides whether a comment menu item is usable. "Clear comments across…" items depend
        /// only on the row being locked for editing, read from the item's ListItem or from the
        /// grid's Tag. Every other item starts disabled and is enabled only for a Comment column
        /// cell whose DelimitedItem allows CanEditComment on a locked row.
        /// </summary>
        private void DisableByColumn_MenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem? item = sender as MenuItem;
            if (item.Header.ToString().StartsWith("Clear comments across"))
            {
                // When the rows are DelimitedItems, the grid's Tag holds the ListItem that owns
                // them, so its lock flag governs.
                item.IsEnabled = item.DataContext is ComparisonDialogHelper.ListItem && (item.DataContext as ComparisonDialogHelper.ListItem).IsLockRecordForEditing ||
                (parametersDataGrid.Tag != null && (parametersDataGrid.Tag as ComparisonDialogHelper.ListItem).IsLockRecordForEditing);
            }
            else
            {
                item.IsEnabled = false;
            }

            DataGridCell? DG_Cell = item.Tag as DataGridCell;
            // Only DelimitedItem rows, or Comment columns of ListItem rows, can enable the
            // remaining items.
            if (item.DataContext is ComparisonDialogHelper.DelimitedItem || (item.DataContext is ComparisonDialogHelper.ListItem && DG_Cell.Column.Header.ToString().StartsWith("Comment")))
            {
                if (item.DataContext is ComparisonDialogHelper.ListItem)
                {
                    var listitem = item.DataContext as ComparisonDialogHelper.ListItem;
                    if (listitem.IsLockRecordForEditing == false)
                    {
                        //do not go further because the record is checked out by another user
                        return;
                    }
                    var header = DG_Cell.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
                    if (header == null) return;
                    ComparisonDialogHelper.DelimitedItem di = null;
                    if (listitem.Items.TryGetValue(header, out di))
                    {
                        if (di.CanEditComment())
                        {
                            item.IsEnabled = true;
                        }
                    }
                }
                else if (item.DataContext is ComparisonDialogHelper.DelimitedItem)
                {
                    // In the DelimitedItem layout the lock comes from the grid's Tag and the
                    // column test comes after, in reverse of the ListItem branch.
                    var listitem = parametersDataGrid.Tag as ComparisonDialogHelper.ListItem;
                    if (listitem.IsLockRecordForEditing == false)
                    {
                        //do not go further because the record is checked out by another user
                        return;
                    }
                    ComparisonDialogHelper.DelimitedItem di = (item.DataContext as ComparisonDialogHelper.DelimitedItem);
                    if (DG_Cell.Column.Header.ToString().StartsWith("Comment"))
                    {
                        if (di.CanEditComment())
                        {
                            item.IsEnabled = true;
                        }
                    }

                }


            }
        }

        /// <summary>
        /// Blanks every comment in the affected records, raising a change for each cell. The first
        /// selected cell's item decides the layout. ListItem rows are each cleared once when locked
        /// for editing. In the DelimitedItem layout the ListItem held in the grid's Tag is cleared.
        /// </summary>
        private void ClearCommentsAcrossRecord_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (parametersDataGrid.SelectedCells.Any())
            {
                if (parametersDataGrid.SelectedCells.First().Item is ComparisonDialogHelper.ListItem)
                {
                    IEnumerable<ComparisonDialogHelper.ListItem>? SelectedDatagridCells = parametersDataGrid.SelectedCells.Select(x => x.Item as ComparisonDialogHelper.ListItem).Distinct();

                    foreach (ComparisonDialogHelper.ListItem row in SelectedDatagridCells)
                    {
                        if (!row.IsLockRecordForEditing) continue;
                        foreach (var delimitedItem in row.Items.Values)
                        {
                            delimitedItem.DisplayComment = string.Empty;
                            updateCommentStatistic(row, delimitedItem.Header);
                        }
                    }
                }
                else if (parametersDataGrid.SelectedCells.First().Item is ComparisonDialogHelper.DelimitedItem)
                {
                    if (parametersDataGrid.Tag is ComparisonDialogHelper.ListItem)
                    {
                        var listitem = parametersDataGrid.Tag as ComparisonDialogHelper.ListItem;
                        foreach (var delimitedItem in listitem.Items.Values)
                        {
                            delimitedItem.DisplayComment = string.Empty;
                            updateCommentStatistic(listitem, delimitedItem.Header);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters copy mode for the row whose menu was used. The grid becomes read-only and the
        /// 26-pixel copy bar opens. The row's 1-based header, minus 1, becomes
        /// NumberOfRowToBeCopied and labels the bar "n-&gt;". Selection switches to whole rows,
        /// starting from the source row.
        /// </summary>
        private void CopyRecords_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? copyMenuItem = sender as MenuItem;
            if (copyMenuItem == null)
            {
                return;
            }
            // The menu is the item's TemplatedParent; a menu used in any other way ends the
            // method.
            ContextMenu menu = copyMenuItem.TemplatedParent as ContextMenu;
            if (menu == null)
            {
                return;
            }
            object record = null;
            if (menu.DataContext is ComparisonDialogHelper.ListItem) record = menu.DataContext as ComparisonDialogHelper.ListItem;
            else if (menu.DataContext is ComparisonDialogHelper.DelimitedItem) record = menu.DataContext as ComparisonDialogHelper.DelimitedItem;
            if (record == null)
            {
                return;
            }
            DataGrid dg = parametersDataGrid;

            dg.IsReadOnly = true;
            ParamsDataGrid.RowDefinitions[0].Height = new GridLength(26, GridUnitType.Pixel);
            // The row container must exist and its header must be numeric; the stored value is
            // zero-based, so header 4 stores 3.
            NumberOfRowToBeCopied = Convert.ToInt32(((DataGridRow)dg.ItemContainerGenerator.ContainerFromItem(record)).Header) - 1;
            RowsForCopyingTextBox.FormulaTextBlock.Text = (NumberOfRowToBeCopied + 1) + "->";
            // The guard keeps the selection handler from rewriting the copy bar while the old cell
            // selection is cleared.
            removeRowFromSelect = true;
            dg.SelectedCells.Clear();
            removeRowFromSelect = false;
            // The switch to FullRow comes after the clear, so from this point
            // parametersDataGrid_SelectedCellsChanged mirrors row selection into the text box.
            dg.SelectionUnit = DataGridSelectionUnit.FullRow;
            dg.SelectedItems.Add(record);
        }

        /// <summary>
        /// Checking out is delegated to the host, and only when some cell is selected.
        /// </summary>
        private void CheckOut_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (parametersDataGrid.SelectedCells.Any())
            {
                DG_OnCheckOutSelectedRecords?.Invoke();
            }
        }
        public event Action DG_OnCheckOutSelectedRecords;
        public event Action DG_OnCheckInAllCheckedOutRecords;
        private void CheckInRecords_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_OnCheckInAllCheckedOutRecords?.Invoke();
        }

        /// <summary>
        /// Runs the copy for the recorded source row, then leaves copy mode exactly as the close
        /// button does.
        /// </summary>
        private void RowsForCopyingTextBox_FB_Check_Click(object sender, RoutedEventArgs e)
        {
            CopyCommentsFromRowToSelectedRows(NumberOfRowToBeCopied);
            ParamsDataGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
            RowsForCopyingTextBox.FormulaTextBox.Clear();
            parametersDataGrid.SelectionUnit = DataGridSelectionUnit.Cell;
            parametersDataGrid.IsReadOnly = false;
        }

        /// <summary>
        /// Gives the comment menu the cell it was created for, through its Tag.
        /// </summary>
        private void CommentContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu? menu = sender as ContextMenu;
            menu.Tag = menu.TemplatedParent as DataGridCell;
        }

        /// <summary>
        /// Filters the clicked column down to the distinct values found in the selected rows. For
        /// example, selecting rows showing "A", "B" and "A" keeps only rows showing A or B. The
        /// column is recorded as an AcrossDataset filter, replacing any earlier entry for that
        /// header.
        /// </summary>
        private void FilterByCellsValue_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem FilterMenuItem = sender as MenuItem;
            DataGridCell? ceilcontent = FilterMenuItem.Tag as DataGridCell;
            if (ceilcontent == null)
                return;

            if (parametersDataGrid.SelectedCells.Any())
            {
                // Rows that are not IFilterable become null here.
                IEnumerable<IFilterable>? SelectedItems = parametersDataGrid.SelectedCells.Select(x => x.Item as IFilterable).Distinct();

                var selectedValues = new List<string>();
                var headerItem = ceilcontent.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
                var currColFilterColumnName = ceilcontent.Column.Header.ToString();
                foreach (var item in SelectedItems)
                {
                    var curValue = item.GetFilteredValue(currColFilterColumnName, headerItem);
                    if (!selectedValues.Contains(curValue))
                    {
                        selectedValues.Add(curValue);
                    }
                }
                var filter = new ColumnFilter(selectedValues, currColFilterColumnName, headerItem);
                PreparationForFiltering(FilterType.AcrossDataset, ceilcontent.Column);
                // The indexer overwrites an existing entry, where Add would throw on a header that
                // is already filtered.
                ColumnsWithFilters[currColFilterColumnName] = FilterType.AcrossDataset;
                // ItemsSource is detached while the filter runs and then reassigned, so the grid
                // regenerates its rows from the filtered items.
                var itemSource = parametersDataGrid.ItemsSource;
                parametersDataGrid.ItemsSource = null;
                DataGridFilter.AddAndApplyFilter(filter, itemSource as IEnumerable<IFilterable>, true);
                parametersDataGrid.ItemsSource = itemSource;
            }
        }

        /// <summary>
        /// Empties the text of the clicked cell's TextBlock or TextBox, then reports the change. In
        /// the DelimitedItem layout the record comes from the grid's Tag and the header from the
        /// cell's item; otherwise the row and the column's HeaderItem are used.
        /// </summary>
        private void ClearContent_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? item = sender as MenuItem;
            if (item.Tag is DataGridCell)
            {
                DataGridCell? ceilcontent = item.Tag as DataGridCell;
                if (ceilcontent != null)
                {
                    // Only the element's Text is written; the item changes only through whatever
                    // binding that element has.
                    if (ceilcontent.Content is TextBlock)
                    {
                        (ceilcontent.Content as TextBlock).Text = string.Empty;
                    }
                    else if (ceilcontent.Content is TextBox)
                    {
                        (ceilcontent.Content as TextBox).Text = string.Empty;
                    }
                    ComparisonDialogHelper.ListItem listitem = null;
                    HeaderItem header = null;

                    if (parametersDataGrid.Tag is ComparisonDialogHelper.ListItem)
                    {
                        listitem = parametersDataGrid.Tag as ComparisonDialogHelper.ListItem;
                        header = (ceilcontent.DataContext as ComparisonDialogHelper.DelimitedItem)?.Header;
                    }
                    else
                    {
                        listitem = ceilcontent.DataContext as ComparisonDialogHelper.ListItem;
                        header = ceilcontent.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
                    }
                    updateCommentStatistic(listitem, header);
                }
            }

        }

        /// <summary>
        /// Spreads the clicked comment over the rest of the record. For a ListItem row, every other
        /// tagged column gets the stamped comment, or is cleared when the clicked comment is empty.
        /// REGULAR cells are skipped unless the row is a duplicate or non-unique join. For
        /// DelimitedItem rows, every compared non-REGULAR row is updated.
        /// </summary>
        private void CopyCommentAcrossRecordMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            DataGridCell ceilcontent = null;

            if (item.Tag is DataGridCell) ceilcontent = item.Tag as DataGridCell;
            if (ceilcontent == null) { return; }

            if (ceilcontent.DataContext is ComparisonDialogHelper.ListItem)
            {
                ComparisonDialogHelper.ListItem listitem = ceilcontent.DataContext as ComparisonDialogHelper.ListItem;
                // A SINGLE_COMMENTED row already has one comment for the whole row, so nothing is
                // spread.
                if (listitem.RowType == ComparisonDialogHelper.ListItem.RowTypeEnum.SINGLE_COMMENTED)
                    return;
                DataGridColumn col = ceilcontent.Column;
                if (listitem == null)
                {
                    return;
                }

                var header = col.GetValue(DataGridHelper.Tag) as HeaderItem;
                // Each tagged column needs an entry in the row's Items; the indexer throws when
                // one is missing.
                string currentComment = listitem.Items[header].GetTrimText(listitem.Items[header].DisplayComment);

                //going through columns
                foreach (DataGridColumn column in parametersDataGrid.Columns)
                {
                    HeaderItem columnHeaderItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                    if (columnHeaderItem == null || columnHeaderItem == header)
                    {
                        continue;
                    }
                    ComparisonDialogHelper.DelimitedItem columnDelimitedItem = listitem.Items[columnHeaderItem];
                    if (columnDelimitedItem.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR && !listitem.IsDuplicate && !listitem.IsNonUniqueJoin)
                    {
                        continue;
                    }

                    string anotherComment = columnDelimitedItem.GetTrimText(columnDelimitedItem.DisplayComment);
                    if (anotherComment != null && anotherComment.Contains(':'))
                        anotherComment = anotherComment.Substring(anotherComment.IndexOf(':') + 1);
                    if (anotherComment != null && anotherComment.Contains(':'))
                        anotherComment = anotherComment.Substring(0, anotherComment.LastIndexOf(':'));
                    // Rewritten without comparing first, so every target gets a fresh date stamp,
                    // even if its text was equal.
                    columnDelimitedItem.DisplayComment = String.IsNullOrEmpty(currentComment) ? string.Empty : string.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), currentComment, ZenraRel.GetUser());
                    updateCommentStatistic(listitem, columnHeaderItem);
                }
            }
            else if (ceilcontent.DataContext is ComparisonDialogHelper.DelimitedItem)
            {
                var delimitedItem = ceilcontent.DataContext as ComparisonDialogHelper.DelimitedItem;
                if (delimitedItem == null)
                {
                    return;
                }
                string currentComment = delimitedItem.GetTrimText(delimitedItem.DisplayComment);
                foreach (ComparisonDialogHelper.DelimitedItem curDelimitedItem in parametersDataGrid.ItemsSource)
                {
                    // Rows shown without being compared, and REGULAR rows, keep their comments.
                    if ((curDelimitedItem.IsToShow && !curDelimitedItem.IsToCompare) || curDelimitedItem.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR)
                    {
                        continue;
                    }
                    string anotherComment = curDelimitedItem.GetTrimText(curDelimitedItem.DisplayComment);
                    // Here the text is compared first, so only differing comments are restamped,
                    // but the change is still reported for every row visited.
                    if (currentComment != anotherComment)
                    {
                        curDelimitedItem.DisplayComment = String.IsNullOrEmpty(currentComment) ? string.Empty : string.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), currentComment, ZenraRel.GetUser());
                    }
                    updateCommentStatistic(parametersDataGrid.Tag as ComparisonDialogHelper.ListItem, curDelimitedItem.Header);
                }
            }
        }

        /// <summary>
        /// Pastes clipboard text as a new stamped comment into a cell shown as a TextBlock, then
        /// reports the change using the same record and header lookup as ClearContent. Without text
        /// on the clipboard nothing happens.
        /// </summary>
        private void PasteCommentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsText())
            {
                DataGridCell? ceilcontent = (sender as MenuItem).Tag as DataGridCell;
                TextBlock? textBlock = ceilcontent.Content as TextBlock;
                if (textBlock == null) { return; }
                string clipboardText = Clipboard.GetText();
                // Empty clipboard text gives an empty comment; otherwise the text gets the
                // date:comment:user framing.
                string displayedComment = String.IsNullOrEmpty(clipboardText) ? string.Empty : string.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), clipboardText, ZenraRel.GetUser());
                textBlock.Text = displayedComment;
                ComparisonDialogHelper.ListItem listitem = null;
                HeaderItem header = null;

                if (parametersDataGrid.Tag is ComparisonDialogHelper.ListItem)
                {
                    listitem = parametersDataGrid.Tag as ComparisonDialogHelper.ListItem;
                    header = (ceilcontent.DataContext as ComparisonDialogHelper.DelimitedItem)?.Header;
                }
                else
                {
                    listitem = ceilcontent.DataContext as ComparisonDialogHelper.ListItem;
                    header = ceilcontent.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
                }
                updateCommentStatistic(listitem, header);
            }
        }

        /// <summary>
        /// Copies first, so the clipboard holds the stripped comment, then empties the TextBlock
        /// and reports the change.
        /// </summary>
        private void CutCommentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopyCommentMenuItem_Click(sender, e);
            DataGridCell? ceilcontent = (sender as MenuItem).Tag as DataGridCell;
            TextBlock? textBlock = ceilcontent.Content as TextBlock;
            if (textBlock == null) { return; }
            textBlock.Text = string.Empty;
            ComparisonDialogHelper.ListItem listitem = null;
            HeaderItem header = null;

            if (parametersDataGrid.Tag is ComparisonDialogHelper.ListItem)
            {
                listitem = parametersDataGrid.Tag as ComparisonDialogHelper.ListItem;
                header = (ceilcontent.DataContext as ComparisonDialogHelper.DelimitedItem)?.Header;
            }
            else
            {
                listitem = ceilcontent.DataContext as ComparisonDialogHelper.ListItem;
                header = ceilcontent.Column?.GetValue(DataGridHelper.Tag) as HeaderItem;
            }
            updateCommentStatistic(listitem, header);
        }

        /// <summary>
        /// Puts a cell's text on the clipboard. In Comment columns the stamp is stripped: the text
        /// after the first ':' and before the last ':' is kept. "D:fix later:U" becomes "fix
        /// later", and "D:a:b:U" becomes "a:b".
        /// </summary>
        private void CopyCommentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string textForCopying = string.Empty;
            DataGridCell? ceilcontent = (sender as MenuItem).Tag as DataGridCell;
            if (ceilcontent.Content is TextBlock)
            {
                TextBlock? textblock = ceilcontent.Content as TextBlock;
                if (textblock == null) { return; }
                textForCopying = textblock.Text;
                if (ceilcontent.Column.Header.ToString().StartsWith("Comment"))
                {
                    if (textForCopying.Contains(':'))
                        textForCopying = textForCopying.Substring(textForCopying.IndexOf(':') + 1);
                    if (textForCopying.Contains(':'))
                        textForCopying = textForCopying.Substring(0, textForCopying.LastIndexOf(':'));
                }
            }
            else if (ceilcontent.Content is ContentPresenter)
            {
                if (ceilcontent.DataContext is ComparisonDialogHelper.ListItem)
                {
                    ComparisonDialogHelper.ListItem? item = ceilcontent.DataContext as ComparisonDialogHelper.ListItem;
                    // A "Consolidated Comments" cell is copied as one line per linked comment, in
                    // the form "key : Fields Impact : a,b;", where a and b are the linked display
                    // texts.
                    if (ceilcontent.Column.Header.ToString().StartsWith("Consolidated Comments"))
                    {
                        StringBuilder consolidateCommentCopy = new StringBuilder();
                        foreach (var consolidatedFields in item.LinksToComment)
                            consolidateCommentCopy.AppendLine(consolidatedFields.Key + " : Fields Impact : " + string.Join(",", consolidatedFields.Value.Select(a => a.DisplayText)) + ";");
                        textForCopying = consolidateCommentCopy.ToString();
                    }
                    else
                        textForCopying = item.GetFilteredValue(ceilcontent.Column.Header.ToString(), null);
                }
                if (ceilcontent.DataContext is ComparisonDialogHelper.DelimitedItem)
                {
                    ComparisonDialogHelper.DelimitedItem? item = ceilcontent.DataContext as ComparisonDialogHelper.DelimitedItem;
                    textForCopying = item.GetFilteredValue(ceilcontent.Column.Header.ToString(), null);
                }
            }
            Clipboard.SetText(textForCopying);
        }

        /// <summary>
        /// Marks rows on this page that another user has checked out. Each row's key is built from
        /// its IsKeyTag cells as header→OriginalValue pairs. A key found in the dictionary marks
        /// the row with that record's user; a key not found unlocks the row. Rows without key cells
        /// are left untouched, and every item must be a ListItem.
        /// </summary>
        public void CheckOutRecordsByOtherUsersInCurrPage(Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords)
        {
            // One sorted dictionary is cleared and reused for each row, so keys are assembled in
            // HeaderItem order.
            SortedDictionary<HeaderItem, string> headerItemsWithVal = new SortedDictionary<HeaderItem, string>();
            foreach (ComparisonDialogHelper.ListItem listitem in parametersDataGrid.Items)
            {
                headerItemsWithVal.Clear();
                foreach (var item in listitem.Items.Values)
                {
                    if (item.IsKeyTag)
                    {
                        headerItemsWithVal[item.Header] = item.OriginalValue;
                    }
                }

                if (headerItemsWithVal.Count > 0)
                {
                    ComparisonDialogHelper.DataRecord dataRecordWithoutLinesNumber = new ComparisonDialogHelper.DataRecord(headerItemsWithVal);
                    ComparisonDialogHelper.DataRecord dataRecord = null;

                    if (otherUsersCheckedOutRecords.TryGetValue(dataRecordWithoutLinesNumber, out dataRecord))
                    {
                        listitem.setCheckedOutRecordByAnotherUser(true, dataRecord.User);
                    }
                    else
                    {
                        listitem.setLockRecordForEditing(false, "");
                    }
                }
            }
        }

        /// <summary>
        /// Applies this user's own check-outs to the page using the same key-building as
        /// CheckOutRecordsByOtherUsersInCurrPage. Every keyed row loses the other-user mark. Only
        /// rows found in the dictionary are then locked, with that record's user. Rows not found
        /// keep their current lock.
        /// </summary>
        public void CheckOutRecordsInCurrPage(Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords)
        {
            SortedDictionary<HeaderItem, string> headerItemsWithVal = new SortedDictionary<HeaderItem, string>();
            foreach (ComparisonDialogHelper.ListItem listitem in parametersDataGrid.Items)
            {
                headerItemsWithVal.Clear();
                foreach (var item in listitem.Items.Values)
                {
                    if (item.IsKeyTag)
                    {
                        headerItemsWithVal[item.Header] = item.OriginalValue;
                    }
                }

                if (headerItemsWithVal.Count > 0)
                {
                    ComparisonDialogHelper.DataRecord dataRecordWithoutLinesNumber = new ComparisonDialogHelper.DataRecord(headerItemsWithVal);
                    ComparisonDialogHelper.DataRecord dataRecord = null;
                    userCheckedOutRecords.TryGetValue(dataRecordWithoutLinesNumber, out dataRecord);

                    listitem.setCheckedOutRecordByAnotherUser(false, "");
                    if (dataRecord != null)
                    {
                        listitem.setLockRecordForEditing(true, dataRecord.User);
                    }
                }
            }
        }

        /// <summary>
        /// This and the handlers that follow only re-raise the routed event through the matching
        /// DG_* event.
        /// </summary>
        public event EventHandler<RoutedEventArgs> DG_PART_RestoreOrder_MenuItem_Click;
        private void RestoreOrder_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_PART_RestoreOrder_MenuItem_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_PART_ApplyButton_Click;
        private void PART_ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            DG_PART_ApplyButton_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_PART_OkButton_main_Click;
        private void PART_OkButton_main_Click(object sender, RoutedEventArgs e)
        {
            DG_PART_OkButton_main_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp;
        private void PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DG_PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_RootContextMenu_Opened;
        private void RootContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            DG_RootContextMenu_Opened?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_RootContextMenu_Closed;
        private void RootContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            DG_RootContextMenu_Closed?.Invoke(sender, e);
        }

        /// <summary>
        /// Opens the grid's own context menu, placed on that grid, when the header button is
        /// clicked. The button must sit directly inside a Grid.
        /// </summary>
        private void ColumnHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            Grid grid = button.Parent as Grid;
            if (grid == null) return;
            grid.ContextMenu.PlacementTarget = grid;
            grid.ContextMenu.IsOpen = true;
        }
        #endregion
        #region Addrow
        public event EventHandler<MouseButtonEventArgs> DG_PreviewMouseRightButtonUp;
        /// <summary>
        /// Forwards the right-click first. In copy mode the click is swallowed. Otherwise it
        /// selects the cell when at most one cell was selected, and opens a comment menu built from
        /// CommentContextMenuStyle at the mouse for editable comment cells.
        /// </summary>
        private void MouseRightButtonUp_Click(object sender, MouseButtonEventArgs e)
        {
            DG_PreviewMouseRightButtonUp?.Invoke(sender,e);
            DataGridCell cell = sender as DataGridCell;
            if (!(cell.DataContext is ComparisonDialogHelper.ListItem) && !(cell.DataContext is ComparisonDialogHelper.DelimitedItem))
            {
                return;
            }
            // In copy mode, handling the event keeps comment menus from opening over the full-row
            // selection.
            if (parametersDataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                e.Handled = true;
                return;
            }
            //select the cell
            if (parametersDataGrid.SelectedCells.Count <= 1)
            {
                // A right-click inside a larger selection keeps that selection, so menu actions
                // apply to all of it.
                parametersDataGrid.UnselectAllCells();
                cell.IsSelected = true;
            }
            //open iem context menu
            if ((cell.Column.Header.ToString().StartsWith("Comment")) && (!cell.IsEditing))
            {
                if (cell.DataContext is ComparisonDialogHelper.ListItem)
                {
                    ComparisonDialogHelper.ListItem? listitem = cell.DataContext as ComparisonDialogHelper.ListItem;
                    HeaderItem? header = cell.Column.GetValue(DataGridHelper.Tag) as HeaderItem;
                    if (listitem.Items.ContainsKey(header))
                    {
                        ComparisonDialogHelper.DelimitedItem? item = listitem.Items[header];
                        // ListItem comment cells get the menu only when their DelimitedItem is not
                        // in the REGULAR state.
                        if ((item.State != DelimitedComparisonMultiRowDialog.PartState.REGULAR) || (item.State == DelimitedComparisonMultiRowDialog.PartState.DUPLICATE) || (item.State == DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN))
                        {
                            e.Handled = true;
                            ContextMenu? cm = new ContextMenu();
                            Style? style = this.FindResource("CommentContextMenuStyle") as Style;
                            cm.Style = style;
                            cm.DataContext = cell.DataContext;
                            cm.Tag = cell;
                            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                            cm.IsOpen = true;
                        }
                    }
                }
                else if (cell.DataContext is ComparisonDialogHelper.DelimitedItem)
                {
                    ComparisonDialogHelper.DelimitedItem? item = cell.DataContext as ComparisonDialogHelper.DelimitedItem;
                    // DelimitedItem rows get the menu when they are hidden from view or compared,
                    // and not REGULAR, which mirrors the skip rule in
                    // CopyCommentAcrossRecordMenuItem_Click.
                    if ((item.IsToShow == false || item.IsToCompare) && item.State != DelimitedComparisonMultiRowDialog.PartState.REGULAR)
                    {
                        e.Handled = true;
                        ContextMenu? cm = new ContextMenu();
                        Style? style = this.FindResource("CommentContextMenuStyle") as Style;
                        cm.Style = style;
                        cm.DataContext = cell.DataContext;
                        cm.Tag = cell;
                        cm.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                        cm.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the approve button in the comment menu: the caption "Approve" switches to the
        /// approved look. Only the menu's button and icon change here; no item's approval is set.
        /// </summary>
        private void PART_ApprovedButton_Click(object sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;
            DependencyObject parent = button;
            while (parent != null &&
                   VisualTreeHelper.GetParent(parent) != null &&
                   !(parent is ContextMenu))
            { parent = VisualTreeHelper.GetParent(parent); }

            ContextMenu? menu = parent as ContextMenu;
            if (menu == null) return;

            bool isApproved = false;
            if (button.Content.Equals("Approve")) isApproved = true;
            ChangeApproveCommentButton(menu, isApproved);
        }

        public event EventHandler<DataGridCellEditEndingEventArgs> DG_CellEditEnding;
        public event Action<object, DataGridView, DataGridCellEditEndingEventArgs> DG_CellEditEnding_ForAdorner;
        /// <summary>
        /// Both the plain and the adorner edit-ending events are raised, in that order.
        /// </summary>
        private void parametersDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DG_CellEditEnding?.Invoke(sender, e);
            DG_CellEditEnding_ForAdorner?.Invoke(sender, this, e);
        }

        public event EventHandler<DataGridBeginningEditEventArgs> DG_BeginningEdit;
        public event Action<object, DataGridView, DataGridBeginningEditEventArgs> DG_BeginningEdit_ForAdorner;
        private void parametersDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DG_BeginningEdit?.Invoke(sender, e);
            DG_BeginningEdit_ForAdorner?.Invoke(sender, this, e);
        }
        public event EventHandler<DataGridPreparingCellForEditEventArgs> DG_PreparingCellForEdit;
        /// <summary>
        /// After the forward, keyboard focus moves into the comment cell's AutoCompleteTextBox,
        /// when the cell's template has one.
        /// </summary>
        private void parametersDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            DG_PreparingCellForEdit?.Invoke(sender, e);

            DataGridCell? cell = e.EditingElement.Parent as DataGridCell;
            AutoCompleteTextBox? aCTxtBox = cell.Template.FindName("Comment_txtBox", cell) as AutoCompleteTextBox;

            if (aCTxtBox == null)
            {
                return;
            }

            // Focus is queued at Input priority, so it is applied after the current edit
            // preparation has finished.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
            {
                aCTxtBox.textBox.Focus();
                Keyboard.Focus(aCTxtBox.textBox);
            }));
        }

        public event EventHandler<RoutedEventArgs> DG_GotFocus;
        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            DG_GotFocus?.Invoke(sender,e);
        }

        public event EventHandler<ScrollChangedEventArgs> DG_ScrollChangedEventArgs;
        protected virtual void OnScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DG_ScrollChangedEventArgs?.Invoke(sender, e);
        }
        private void DG_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            OnScrollViewer_ScrollChanged(sender, e);
        }

        public event Action<object, RoutedEventArgs> DG_Cell_PreviewMouseLeftButtonDown;
        public event Action<object, DataGridView> DG_Cell_PreviewMouseLeftButtonDown_ForAdorner;
        /// <summary>
        /// The adorner event fires before the plain event. A press on a cell that is not in edit
        /// mode then commits any pending edit elsewhere.
        /// </summary>
        private void OnCell_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            DG_Cell_PreviewMouseLeftButtonDown_ForAdorner?.Invoke(sender, this);
            DG_Cell_PreviewMouseLeftButtonDown?.Invoke(sender,e);
            DataGridCell cell = sender as DataGridCell;
            if (!cell.IsEditing)
                parametersDataGrid.CommitEdit();
        }

        public event Action<object, RoutedEventArgs> DG_Cell_PreviewMouseDown;
        private void OnCell_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            DG_Cell_PreviewMouseDown?.Invoke(sender, e);
        }

        public event Action<object, SizeChangedEventArgs> DG_Cell_SizeChanged;
        private void OnCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DG_Cell_SizeChanged?.Invoke(sender, e);
        }

        public event Action<object, RoutedEventArgs> DG_CommentRow_ContextMenuItem_Click;
        private void OnCommentRow_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_CommentRow_ContextMenuItem_Click?.Invoke(sender, e);
        }

        public event Action<object, RoutedEventArgs> DG_CommentColumn_ContextMenuItem_Click;
        private void OnCommentColumn_ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_CommentColumn_ContextMenuItem_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_CopyRecords_MenuItem_Click;
        protected virtual void OnCopyRecords_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_CopyRecords_MenuItem_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_EditSchedule_MenuItem_Click;
        private void EditSchedule_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_EditSchedule_MenuItem_Click?.Invoke(sender,e);
        }

        public event EventHandler<RoutedEventArgs> DG_ExportSchedule_MenuItem_Click;
        private void ExportSchedule_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_ExportSchedule_MenuItem_Click?.Invoke(sender,e);
        }

        public event EventHandler<RoutedEventArgs> DG_MenuItem_OnlyMismatches_Checked;
        protected virtual void MenuItem_OnlyMismatches_Checked(object sender, RoutedEventArgs e)
        {
            DG_MenuItem_OnlyMismatches_Checked?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_MenuItem_OnlyMismatches_Unchecked;
        protected virtual void MenuItem_OnlyMismatches_Unchecked(object sender, RoutedEventArgs e)
        {
            DG_MenuItem_OnlyMismatches_Unchecked?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_DeleteComments_MenuItem_Click;
        private void DeleteComments_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DG_DeleteComments_MenuItem_Click?.Invoke(sender, e);
        }

        public event EventHandler<RoutedEventArgs> DG_AddNewRow_Click;
        private void AddNewRow_Click(object sender, RoutedEventArgs e)
        {
            DG_AddNewRow_Click?.Invoke(sender, e);
        }
        #endregion

        #endregion
        #endregion
        #endregion

        #region Filter

        /// <summary>
        /// When true, the column menu disables its filter controls and the apply button does
        /// nothing.
        /// </summary>
        public bool IsFilteringDisabled { get; set; } = false;
        /// <summary>
        /// When true, value lists for columns without a page filter come from the host through
        /// GetValuesForFiltering, and the across-all-pages box can be used.
        /// </summary>
        public bool IsFilteringForPagesEnabled { get; set; } = false;

        /// <summary>
        /// Maps a column's header text to its filter kind. AcrossDataset entries are page filters
        /// applied through DataGridFilter; AcrossAllPages entries are applied by the host.
        /// ClearFiltersForCurrentPage removes only the AcrossDataset entries.
        /// </summary>
        public Dictionary<string, FilterType> ColumnsWithFilters { get; set; } = new Dictionary<string, FilterType>();

        public event Func<string, bool> DG_ClearFilter_MenuItem_Click;
        /// <summary>
        /// Removes one column's filter from its header menu. If the host's
        /// DG_ClearFilter_MenuItem_Click returns true, all page filters are cleared. Otherwise,
        /// including when no handler is attached, only this column's filter is removed and the rest
        /// are reapplied.
        /// </summary>
        private void ClearFilter_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? item = sender as MenuItem;
            if (item == null) return;

            DataGridColumnHeader? columnHeader = item.Tag as DataGridColumnHeader;
            if (columnHeader == null) return;

            var columnName = columnHeader.Content.ToString();

            // The header icon is reset before the entry is removed.
            PreparationForFiltering(FilterType.None, columnHeader.Column);

            ColumnsWithFilters.Remove(columnName);

            if (DG_ClearFilter_MenuItem_Click?.Invoke(columnName) == true)
            {
                ClearFiltersForCurrentPage();
            }
            else
            {
                RemoveAndReapplyColumnFilter(columnName);
            }
        }

        private void ColumnFilterDockPanel_Loaded(object sender, RoutedEventArgs e)
        {
            DockPanel columnFilterDockPanel = sender as DockPanel;
            // The DockPanel's Tag holds its column header, and a new filter model for that column
            // replaces the DataContext each time the panel loads.
            columnFilterDockPanel.DataContext = new ColumnFilterModel(columnFilterDockPanel.Tag as DataGridColumnHeader);
        }

        public event EventHandler<RoutedEventArgs> DG_ColumnContextMenu_Opened;
        public event Action<ColumnFilterModel> GetValuesForFiltering;
        /// <summary>
        /// Fills the column menu's value list when it opens. An existing filter fixes the
        /// across-all-pages box to its kind and locks it. Checked states come from the current page
        /// filter, or every value starts checked. When page filtering is off, the host is not asked
        /// for values.
        /// </summary>
        public void ColumnContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu? menu = sender as ContextMenu;

            // Menus without the filter panel in their template are left alone, and the open event
            // is not forwarded.
            if (!(menu.Template.FindName("ColumnFilter_DockPanel", menu) is DockPanel columnFilterDockPanel)) return;

            ListBox? list = menu.Template.FindName("PART_FilterCheckBoxList", menu) as ListBox;
            CheckBox? allCheckBox = menu.Template.FindName("PART_SelectAll", menu) as CheckBox;
            CheckBox? acrossAllPagesCheckBox = menu.Template.FindName("PART_AcrossAllPages_CheckBox", menu) as CheckBox;
            Button? applyFilterButton = menu.Template.FindName("PART_ApllyFilter_Button", menu) as Button;

            // The across-all-pages box must exist in the template; it is reset before any other
            // check.
            acrossAllPagesCheckBox.IsChecked = false;
            acrossAllPagesCheckBox.IsEnabled = true;

            parametersDataGrid.CommitEdit();

            if (!IsFilteringDisabled)
            {
                var model = (list.DataContext as ColumnFilterModel);
                string columnName = model.GetColumnHeader();
                HeaderItem headerItem = model.GetHeaderItem();
                model.SearchedText = string.Empty;
                model.ClearItems();

                FilterType filterType = FilterType.None;
                // A column that already has a filter cannot change its kind while that filter
                // stands.
                if (ColumnsWithFilters.TryGetValue(columnName, out filterType))
                {
                    acrossAllPagesCheckBox.IsChecked = filterType == FilterType.AcrossAllPages;
                    acrossAllPagesCheckBox.IsEnabled = false;
                }

                if (IsFilteringForPagesEnabled)
                {
                    // Values come from DataGridFilter's available values, each checked when the
                    // current filter holds it.
                    if (filterType == FilterType.AcrossDataset)
                    {
                        var allRowsValues = (parametersDataGrid.ItemsSource as IEnumerable<IFilterable>)
                        .Where(x => x.RecordVisibility == Visibility.Visible)
                        .Select(x => x.GetFilteredValue(columnName, headerItem))
                        .Distinct();

                        var currentFilterValues = DataGridFilter.GetColumnFilter(columnName).FilteredValues;

                        allRowsValues = DataGridFilter.GetAvailableValues(model.GetColumnHeader(), model.GetHeaderItem(), parametersDataGrid.ItemsSource as IEnumerable<IFilterable>);

                        foreach (var val in allRowsValues)
                        {
                            model.AddFilterItem(val, currentFilterValues.Contains(val), false);
                        }
                    }
                    else
                    {
                        // Without a page filter, the host supplies the model's values, typically
                        // across all pages.
                        GetValuesForFiltering?.Invoke(model);
                    }
                }
                else
                {
                    // Without page filtering the across-all-pages choice is never offered.
                    acrossAllPagesCheckBox.IsEnabled = false;
                    var allRowsValues = (parametersDataGrid.ItemsSource as IEnumerable<IFilterable>)
                        .Where(x => x.RecordVisibility == Visibility.Visible)
                        .Select(x => x.GetFilteredValue(columnName, headerItem))
                        .Distinct();

                    if (filterType == FilterType.AcrossDataset)
                    {
                        var currentFilterValues = DataGridFilter.GetColumnFilter(columnName).FilteredValues;

                        allRowsValues = DataGridFilter.GetAvailableValues(model.GetColumnHeader(), model.GetHeaderItem(), parametersDataGrid.ItemsSource as IEnumerable<IFilterable>);

                        foreach (var val in allRowsValues)
                        {
                            model.AddFilterItem(val, currentFilterValues.Contains(val), false);
                        }
                    }
                    else
                    {
                        // With no filter on this column, each distinct value of the visible rows
                        // is listed and checked.
                        allRowsValues = (parametersDataGrid.ItemsSource as IEnumerable<IFilterable>)
                        .Where(x => x.RecordVisibility == Visibility.Visible)
                        .Select(x => x.GetFilteredValue(columnName, headerItem))
                        .Distinct();

                        foreach (var val in allRowsValues)
                        {
                            model.AddFilterItem(val, true, false);
                        }
                    }
                }
            }
            else
            {
                // With filtering disabled, the panel, the checkbox and the apply button are greyed
                // out instead of filled.
                if (columnFilterDockPanel != null)
                    columnFilterDockPanel.IsEnabled = false;
                if (acrossAllPagesCheckBox != null)
                    acrossAllPagesCheckBox.IsEnabled = false;
                if (applyFilterButton != null)
                    applyFilterButton.IsEnabled = false;
            }

            DG_ColumnContextMenu_Opened?.Invoke(sender, e);
        }

        private void ColumnContextMenu_Closed(object sender, RoutedEventArgs e)
        {
        }

        public event Func<string, ColumnFilter> GetFilterAcrossAllPages;
        public event Func<string, bool> DG_HasAllValues;
        public event Action<ColumnFilter> DG_ApplyFilterAcrossAllPages;
        public event Action<ColumnFilterModel> DG_RemoveFilterAcrossAllPages;
        /// <summary>
        /// The apply button's Tag holds its menu. The menu is closed before filtering, and the
        /// across-all-pages box decides the filter kind.
        /// </summary>
        public void ApplyFilterButton_Click(object sender, RoutedEventArgs e)
        {
            Button? button = sender as Button;

            ContextMenu? menu = button?.Tag as ContextMenu;

            if (menu == null) return;

            if (IsFilteringDisabled)
                return;

            menu.IsOpen = false;

            var acrossPage = menu.Template.FindName("PART_AcrossAllPages_CheckBox", menu) as CheckBox;
            var acrossAllPages = acrossPage?.IsChecked ?? false;


            var columnFilterDockPanel = menu.Template.FindName("ColumnFilter_DockPanel", menu) as FrameworkElement;
            var model = columnFilterDockPanel?.DataContext as ColumnFilterModel;

            ApplyFilter(model, acrossAllPages);
        }

        /// <summary>
        /// Applies the menu's choices. For a column already filtered: all values checked removes
        /// the filter, otherwise the filter is replaced. Across pages this is done through the host
        /// events; within the page, through DataGridFilter. For a column not yet filtered: all
        /// values checked does nothing. For example, visible values A, B and C with only A and B
        /// checked add a page filter; all three checked add none.
        /// </summary>
        public void ApplyFilter(ColumnFilterModel model, bool acrossAllPages)
        {
            if (ColumnsWithFilters.ContainsKey(model.GetColumnHeader()))
            {
                if (acrossAllPages)
                {
                    // Removing a cross-page filter also clears page filters, without detaching
                    // ItemsSource, drops the entry and tells the host.
                    if (model.IsAllValuesChecked())
                    {
                        PreparationForFiltering(FilterType.None, model.Header.Column);
                        ClearFiltersForCurrentPage(false);
                        ColumnsWithFilters.Remove(model.GetColumnHeader());
                        DG_RemoveFilterAcrossAllPages?.Invoke(model);
                        UpdateColumnsIcons();
                    }
                    else
                    {
                        // A changed cross-page filter keeps its entry and hands the rebuilt filter
                        // to the host.
                        PreparationForFiltering(FilterType.AcrossAllPages, model.Header.Column);

                        ClearFiltersForCurrentPage(false);

                        DG_ApplyFilterAcrossAllPages?.Invoke(model.BuildColumnFilter());
                    }
                }
                else
                {
                    // Removing a page filter reapplies the remaining ones with ItemsSource
                    // detached.
                    if (model.IsAllValuesChecked())
                    {
                        ColumnsWithFilters.Remove(model.GetColumnHeader());

                        DataGridFilter.RemoveFilter(model.GetColumnHeader());
                        var itemSource = parametersDataGrid.ItemsSource;
                        parametersDataGrid.ItemsSource = null;

                        DataGridFilter.ReapplyAllFilters(itemSource as IEnumerable<IFilterable>);
                        parametersDataGrid.ItemsSource = itemSource;
                        PreparationForFiltering(FilterType.None, model.Header.Column);
                        UpdateColumnsIcons();
                    }
                    else
                    {
                        // A changed page filter replaces the column's old one and is reapplied.
                        var itemSource = parametersDataGrid.ItemsSource;
                        parametersDataGrid.ItemsSource = null;

                        DataGridFilter.AddAndApplyFilter(model.BuildColumnFilter(), itemSource as IEnumerable<IFilterable>, true);
                        parametersDataGrid.ItemsSource = itemSource;
                    }
                }
            }
            else
            {
                if (acrossAllPages)
                {
                    // Checking every value on an unfiltered column is not a filter, so nothing is
                    // recorded.
                    if (model.IsAllValuesChecked())
                        return;

                    PreparationForFiltering(FilterType.AcrossAllPages, model.Header.Column);

                    ClearFiltersForCurrentPage(false);

                    ColumnsWithFilters.Add(model.GetColumnHeader(), FilterType.AcrossAllPages);

                    DG_ApplyFilterAcrossAllPages?.Invoke(model.BuildColumnFilter());
                }
                else
                {
                    // Only distinct values of visible rows count. If every one of them is checked,
                    // the filter would hide nothing and is not added.
                    var allValues = (parametersDataGrid.ItemsSource as IEnumerable<IFilterable>)
                        .Where(x => x.RecordVisibility == Visibility.Visible)
                        .Select(x => x.GetFilteredValue(model.GetColumnHeader(), model.GetHeaderItem()))
                        .Distinct();

                    var checkedValues = model.GetCheckedValues();

                    if (allValues.All(x => checkedValues.Any(y => y.Equals(x))))
                    {
                        return;
                    }

                    PreparationForFiltering(FilterType.AcrossDataset, model.Header.Column);

                    // Add is safe here because this branch runs only when the header has no entry
                    // yet.
                    ColumnsWithFilters.Add(model.GetColumnHeader(), FilterType.AcrossDataset);

                    var itemSource = parametersDataGrid.ItemsSource;
                    parametersDataGrid.ItemsSource = null;

                    DataGridFilter.AddAndApplyFilter(model.BuildColumnFilter(), itemSource as IEnumerable<IFilterable>, true);
                    parametersDataGrid.ItemsSource = itemSource;
                }
            }
        }

        /// <summary>
        /// The cells take ScheduleContextMenuTemplate as their menu (Edit, Export and Delete items), in
        /// place of the comparison-cell menu: the schedules and comments library grids use it.
        /// </summary>
        public void UseScheduleContextMenu()
        {
            // The new style is based on the current CellStyle, so its setters remain and only the
            // context menu is replaced.
            var cellStyle = new Style(typeof(DataGridCell), parametersDataGrid.CellStyle);
            cellStyle.Setters.Add(new Setter(ContextMenuProperty, new ContextMenu { Template = (ControlTemplate)FindResource("ScheduleContextMenuTemplate") }));
            parametersDataGrid.CellStyle = cellStyle;
        }

        /// <summary>
        /// Commits edits, clears the selection and removes the fill-handle adorner before a filter
        /// change, without touching header icons.
        /// </summary>
        public void PreparationForFiltering()
        {
            parametersDataGrid.CommitEdit();
            parametersDataGrid.UnselectAllCells();
            FillHandleAdorner.ClearAdorner(parametersDataGrid);
        }

        /// <summary>
        /// Same preparation, then sets the header icon. A null column resets every header to the
        /// plain style, whatever filterType is; ClearFilters relies on this.
        /// </summary>
        public void PreparationForFiltering(FilterType filterType, DataGridColumn? column = null)
        {
            parametersDataGrid.CommitEdit();

            parametersDataGrid.UnselectAllCells();
            FillHandleAdorner.ClearAdorner(parametersDataGrid);

            SetFilterIconToHeaderColumn(filterType, column);
        }

        /// <summary>
        /// Looks the column up by header text; an unknown name does nothing, not even the
        /// preparation.
        /// </summary>
        public void PreparationForFiltering(FilterType filterType, string columnName)
        {
            if (parametersDataGrid.Columns.Any(x => x.Header.ToString().Equals(columnName)))
            {
                var column = parametersDataGrid.Columns.First(x => x.Header.ToString().Equals(columnName));
                PreparationForFiltering(filterType, column);
            }
        }

        /// <summary>
        /// Clears every page filter and drops the AcrossDataset entries; AcrossAllPages entries
        /// remain. With resetItemsSource false, DataGridFilter receives null and ItemsSource is not
        /// detached.
        /// </summary>
        public void ClearFiltersForCurrentPage(bool resetItemsSource = true)
        {
            if (resetItemsSource)
            {
                var itemSource = parametersDataGrid.ItemsSource;
                parametersDataGrid.ItemsSource = null;

                DataGridFilter.ClearFilters(itemSource as IEnumerable<IFilterable>);
                parametersDataGrid.ItemsSource = itemSource;
            }
            else
            {
                DataGridFilter.ClearFilters(null);
            }

            if (ColumnsWithFilters.Count == 0)
            {
                return;
            }

            // Keys are gathered first because removing from a Dictionary while enumerating its
            // Keys throws.
            List<String> keysToRemove = new List<string>();
            foreach (var filter in ColumnsWithFilters.Keys)
            {
                if (ColumnsWithFilters[filter] == FilterType.AcrossDataset)
                {
                    keysToRemove.Add(filter);
                }
            }
            foreach (var filterKey in keysToRemove)
            {
                ColumnsWithFilters.Remove(filterKey);
            }
        }

        /// <summary>
        /// Drops the column's entry and icon, then has DataGridFilter remove that filter and
        /// reapply the others, with ItemsSource detached.
        /// </summary>
        public void RemoveAndReapplyColumnFilter(string columnName)
        {
            ColumnsWithFilters.Remove(columnName);
            PreparationForFiltering(FilterType.None, columnName);

            var itemSource = parametersDataGrid.ItemsSource;
            parametersDataGrid.ItemsSource = null;
            DataGridFilter.RemoveAndReapplyFilters(columnName, itemSource as IEnumerable<IFilterable>);
            parametersDataGrid.ItemsSource = itemSource;
        }

        /// <summary>
        /// Picks one of three header styles from this control's resources: plain for None, filtered
        /// for AcrossDataset, and across-all-pages for AcrossAllPages. A null column resets every
        /// column to plain.
        /// </summary>
        public void SetFilterIconToHeaderColumn(FilterType filter, DataGridColumn? column)
        {
            Style columnHeaderStyle;

            if (column == null)
            {
                foreach (DataGridColumn curColumn in parametersDataGrid.Columns)
                {
                    columnHeaderStyle = (Style)Resources["dgColumnHeaderStyle"];
                    curColumn.HeaderStyle = columnHeaderStyle;
                }
            }
            else
            {
                if (filter == FilterType.None)
                {
                    foreach (DataGridColumn curColumn in parametersDataGrid.Columns)
                    {
                        if (curColumn == column)
                        {
                            columnHeaderStyle = (Style)Resources["dgColumnHeaderStyle"];
                            curColumn.HeaderStyle = columnHeaderStyle;
                        }
                    }
                }
                else if (filter == FilterType.AcrossDataset)
                {
                    foreach (DataGridColumn curColumn in parametersDataGrid.Columns)
                    {
                        if (curColumn == column)
                        {
                            curColumn.HeaderStyle = (Style)Resources["dgColumnHeaderStyleFilter"];
                        }
                    }
                }
                else if (filter == FilterType.AcrossAllPages)
                {
                    foreach (DataGridColumn curColumn in parametersDataGrid.Columns)
                    {
                        if (curColumn == column)
                        {
                            curColumn.HeaderStyle = (Style)Resources["dgColumnHeaderStyleFilterAcrossAllPages"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the icon to the first column whose header text matches; later duplicates keep
        /// their style.
        /// </summary>
        public void SetFilterIconToHeaderColumn(FilterType filter, string columnName)
        {
            foreach (DataGridColumn curColumn in parametersDataGrid.Columns)
            {
                if (curColumn.Header.ToString().Equals(columnName))
                {
                    SetFilterIconToHeaderColumn(filter, curColumn);
                    break;
                }
            }
        }

        /// <summary>
        /// With filters recorded, only those columns' icons are set and the others are left as they
        /// are. With none recorded, every header is reset to plain.
        /// </summary>
        public void UpdateColumnsIcons()
        {
            if (ColumnsWithFilters.Count != 0)
            {
                foreach (string columnName in ColumnsWithFilters.Keys)
                {
                    SetFilterIconToHeaderColumn(ColumnsWithFilters[columnName], columnName);
                }
            }
            else
            {
                foreach (DataGridColumn column in parametersDataGrid.Columns)
                {
                    SetFilterIconToHeaderColumn(FilterType.None, column);
                }
            }
        }

        /// <summary>
        /// Defaults to 30 characters. FitToCharacterLength treats zero or less as "fit to header".
        /// </summary>
        public static readonly DependencyProperty MaxCharacterLengthProperty =
            DependencyProperty.Register("MaxCharacterLength", typeof(int), typeof(DataGridView), new UIPropertyMetadata(30));

        public int MaxCharacterLength { get { return (int)GetValue(MaxCharacterLengthProperty); } set { SetValue(MaxCharacterLengthProperty, value); } }
        #endregion //Filter

        #region Methods & Declarations
        private DataGridViewModel viewModel;
        /// <summary>
        /// Zero-based number of the copy-mode source row, set from its row header minus 1. The
        /// source item is the one whose DisplayIndex equals this value plus 1.
        /// </summary>
        private int NumberOfRowToBeCopied;
        #endregion
    }
}
