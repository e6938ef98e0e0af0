/*
 * Copies reviewer comments between cells of the parameter comparison grid and builds the grouped
 * comment links for a row. A comment is stored as three colon-joined parts: a date stamp, the
 * comment text and the value from ZenraRel.GetUser(). Both copy paths strip the first and last
 * parts before comparing, so a target is rewritten with a fresh stamp only when its bare text
 * differs. One path copies from a given row to the other selected rows of the same row type and
 * then warns about rows skipped for type mismatch. Another, reached from a cell's context menu,
 * copies that cell's text into the other columns of the same row. UpdateConsolidatedCommentColumn
 * groups a row's comments by display text into column links, collapsing them to one "All" link
 * when that is possible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SolmeNex.Core;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using TaskDialogInterop;
using Grid = System.Windows.Controls.Grid;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using static RegressionTool.Components.DelimitedComparisonMultiRowDialog;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for JSONGridComparisonDialog.xaml
    /// </summary>
    public partial class JSONGridComparisonDialog : IMultiComparisonResultsDialog
    {
        #region Coping a Comment in all seleted Rows.

        /// <summary>
        /// Copies each commented, non-regular cell of the row at indexOfRowToBeCopied into the
        /// matching column of the other selected rows; the index refers to the grid's Items, and
        /// the warning shows it one-based.
        /// </summary>
        private void CopyCommentsFromRowToSelectedRows(int indexOfRowToBeCopied)
        {
            var dataGridView = this.paramsDataGrid.parametersDataGrid;

            var sourceRow = dataGridView.Items[indexOfRowToBeCopied] as ListItem;

            var rowTypeOfIdentifier = sourceRow.RowType;

            // Collects labels of skipped rows so that one warning can list them all after the
            // loop.
            var rowIdentifiersWithTypeMismatch = new List<string>();

            foreach (var selectedRecord in dataGridView.SelectedItems)
            {
                var record = selectedRecord as ListItem;

                // The source row may itself be selected, and skipping it keeps its own comments
                // from being restamped.
                if (record == sourceRow) continue;

                if (record.RowType != rowTypeOfIdentifier)
                {
                    // The row header text names the row in the mismatch warning. Virtualized rows
                    // that are off screen have no container, so their display index is used.
                    rowIdentifiersWithTypeMismatch.Add(
                        (dataGridView.ItemContainerGenerator.ContainerFromItem(record) as DataGridRow)?.Header
                            ?.ToString() ?? record.DisplayIndex.ToString());
                    continue;
                }

                //for single record, we have to copy from header
                foreach (var item in sourceRow.Items)
                {
                    // Only differing (non-REGULAR) cells that carry a comment act as sources, so
                    // source cells without a comment never clear a destination here.
                    if (item.Value.State == PartState.REGULAR
                        || string.IsNullOrEmpty(item.Value.DisplayComment)) continue;

                    var header = item.Key;

                    DelimitedItem destItem;
                    // Columns that are absent from the destination row are skipped without notice.
                    if (!record.Items.TryGetValue(header, out destItem)) continue;

                    //if record header has comment then we can update destItem else we need to cleanup the comment in the destination
                    if (destItem.State != PartState.REGULAR)
                    {
                        // Strips the stamp: "D:needs check:U" becomes "needs check:U" after the
                        // first cut and "needs check" after the second; text with its own colons,
                        // such as "D:a:b:U", keeps them as "a:b".
                        string destStr = destItem.DisplayComment;

                        if (destStr != null && destStr.Contains(':'))
                            destStr = destStr.Substring(destStr.IndexOf(':') + 1);
                        if (destStr != null && destStr.Contains(':'))
                            destStr = destStr.Substring(0, destStr.LastIndexOf(':'));

                        string srcStr = !string.IsNullOrEmpty(item.Value.DisplayComment)
                            ? item.Value.DisplayComment
                            : "";

                        if (srcStr.Contains(':'))
                            srcStr = srcStr.Substring(srcStr.IndexOf(':') + 1);
                        if (srcStr != null && srcStr.Contains(':'))
                            srcStr = srcStr.Substring(0, srcStr.LastIndexOf(':'));

                        // Comparing bare text means an identical comment keeps its original date
                        // and user, and only changed text gets a new stamp.
                        if (srcStr != destStr)
                        {
                            destItem.DisplayComment = string.IsNullOrEmpty(srcStr)
                                ? string.Empty
                                : string.Join(":",
                                    DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture),
                                    srcStr,
                                    ZenraRel.GetUser());
                        }

                        // For SINGLE_COMMENTED rows, copying stops after the first qualifying
                        // source cell whose destination is non-regular, since such a row shows one
                        // shared comment.
                        if (rowTypeOfIdentifier == ListItem.RowTypeEnum.SINGLE_COMMENTED) break;
                    }
                }
            }

            if (rowIdentifiersWithTypeMismatch.Count > 0)
            {
                // The warning is owned by the active window and lists the skipped row labels
                // separated by commas.
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "Comments from a requested row #" + (indexOfRowToBeCopied + 1) +
                              " have not been copied to the following rows: " +
                              string.Join(", ", rowIdentifiersWithTypeMismatch) +
                              " due to type mismatch",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Records Type Mismatch",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
            }
        }

        #endregion

        #region Copy All Comments in Row

        /// <summary>
        /// Clears checkBoxStateTaken, then walks up the visual tree to the ContextMenu and closes
        /// it; it returns early and leaves the menu open when the sender is not a Button, no menu
        /// ancestor exists, or the expected template parts cannot be found.
        /// </summary>
        private void paramsDataGrid_DG_PART_OkButton_main_Click(object sender, RoutedEventArgs e)
        {
            this.checkBoxStateTaken = false;
            if (!(sender is Button button))
                return;
            DependencyObject dependencyObject = button;
            // The loop stops at the ContextMenu or at the root of the tree, and reaching the root
            // without a menu ends the handler.
            while (dependencyObject != null && VisualTreeHelper.GetParent(dependencyObject) != null &&
                   !(dependencyObject is ContextMenu))
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            if (!(dependencyObject is ContextMenu contextmenu))
                return;
            var partColumnsMenuItem = contextmenu.Template.FindName("PART_columns_menu_item", contextmenu) as MenuItem;
            if (!(partColumnsMenuItem.Items[0] is MenuItem container1))
                return;
            if (!(container1.Template.FindName("PART_ContainMismatch",
                    container1) is CheckBox name))
                return;
            contextmenu.IsOpen = false;
        }

        /// <summary>
        /// Runs from a cell's context menu: the menu's templated parent is the DataGridCell whose
        /// TextBox text becomes the comment for every other column of the same row.
        /// </summary>
        private void CopyAllCommentsInRow(object sender, RoutedEventArgs e)
        {
            if (!((sender as FrameworkElement).TemplatedParent is ContextMenu contextMenu))
                return;
            if (!(contextMenu.TemplatedParent is DataGridCell templatedParent))
                return;
            var dataContext = templatedParent.DataContext as ListItem;
            var column = templatedParent.Column;
            if (dataContext == null)
            {
                return;
            }

            // The clicked column's HeaderItem is excluded so that the source cell is not
            // overwritten by its own text.
            var columnItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;

            foreach (DataGridColumn col in paramsDataGrid.parametersDataGrid.Columns)
            {
                HeaderItem header = col.GetValue(DataGridHelper.Tag) as HeaderItem;
                if (header == null || header == columnItem || !dataContext.Items.ContainsKey(header))
                    continue;

                
                var destItem = dataContext.Items[header];
                // Regular cells are normally skipped, but in duplicate or non-unique-join rows
                // every other column receives the comment.
                if (destItem.State == PartState.REGULAR && dataContext.IsDuplicate == false && dataContext.IsNonUniqueJoin == false ) continue;
                string destStr = destItem.DisplayComment;

                if (destStr != null && destStr.Contains(':'))
                    destStr = destStr.Substring(destStr.IndexOf(':') + 1);
                if (destStr != null && destStr.Contains(':'))
                    destStr = destStr.Substring(0, destStr.LastIndexOf(':'));

                // The source text is taken raw from the TextBox without stripping, and an empty
                // text clears each differing destination to string.Empty.
                string srcStr = (templatedParent.Content as TextBox).Text;

                if (srcStr != destStr)
                {
                    destItem.DisplayComment = string.IsNullOrEmpty(srcStr)
                        ? string.Empty
                        : string.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), srcStr,
                            ZenraRel.GetUser());
                }
            }
        }

        /// <summary>
        /// Anchors the button's context menu to the button itself before opening it, so the menu
        /// appears at the clicked button.
        /// </summary>
        private void Border_MouseUp(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        #endregion

        /// <summary>
        /// Returns a map from each distinct comment display text, as produced by
        /// DisplayCommentForLink, to links for the columns that carry it.
        /// </summary>
        private Dictionary<string, List<Link>> UpdateConsolidatedCommentColumn(ListItem record)
        {
            //comment can be shared for single record also, in such case we display comment link on left table
            var comments = new Dictionary<string, List<Link>>();

            List<Link> linkList = null;

            // A SINGLE_COMMENTED row yields at most one entry, taken from the first compared cell
            // that has a comment, with a single "All" link.
            if (record.RowType == ListItem.RowTypeEnum.SINGLE_COMMENTED)
            {
                var item = record.Items.Values.Where(x => x.IsToCompare && !string.IsNullOrEmpty(x.DisplayComment))
                    .FirstOrDefault();
                if (item != null)
                {
                    linkList = new List<Link>();
                    comments.Add(DisplayCommentForLink(item.DisplayComment), linkList);
                    linkList.Add(new Link { DisplayText = "All", Header = item.Header });
                }

                return comments;
            }

            // Rows without a mismatch return the empty map.
            if (!record.ContainsMismatch) return comments;

            var selecteCellCount = 0;
            HeaderItem headerToBeUpdated = null;
            foreach (var item in record.Items.Values)
            {
                // Counts differing cells, whether or not they carry a comment, for the "All" check
                // below.
                if (item.State != PartState.REGULAR)
                    selecteCellCount++;

                if (string.IsNullOrEmpty(item.DisplayComment)) continue;

                if (!comments.TryGetValue(DisplayCommentForLink(item.DisplayComment), out linkList))
                {
                    linkList = new List<Link>();
                    comments.Add(DisplayCommentForLink(item.DisplayComment), linkList);
                    // Holds the header of the first cell that has a new comment; it becomes the
                    // target of the "All" link when only one comment exists.
                    headerToBeUpdated = item.Header;
                }

                // Label example: left "A" and right "B" give "A (B)", equal headers give "A", and
                // a null left header with right "B" gives "B".
                linkList.Add(new Link
                {
                    DisplayText = (item.Header.LeftHeader != null
                                      ? (item.Header.LeftHeader + (item.Header.LeftHeader != item.Header.RightHeader
                                             ? " ("
                                             : string.Empty))
                                      : string.Empty) +
                                  ((item.Header.RightHeader != null &&
                                    item.Header.LeftHeader != item.Header.RightHeader)
                                      ? item.Header.RightHeader
                                      : string.Empty)
                                  + ((item.Header.LeftHeader != null &&
                                      item.Header.LeftHeader != item.Header.RightHeader)
                                      ? ")"
                                      : string.Empty),
                    Header = item.Header
                });
            }

            // With one distinct comment whose link count equals the number of differing cells
            // (three differing cells all commented alike, for example), the list collapses to one
            // "All" link pointing at the first commented header.
            if (comments.Count == 1)
            {
                var entry = comments.First();
                var list = entry.Value;
                if (list.Count ==
                    selecteCellCount) //if all compare column has same comment then we should display all comments
                {
                    list.Clear();
                    list.Add(new Link { DisplayText = "All", Header = headerToBeUpdated });
                }
            }

            return comments;
        }
    }
}
