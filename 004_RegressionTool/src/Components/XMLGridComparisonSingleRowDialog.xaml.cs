/*
 * Shows one compared record as a grid of status, header, left value, right value, diff and
 * comment. The user can search the left-hand text, step between mismatched rows, export the rows
 * to an Excel workbook, and turn edited statuses and comments into profile entries. The
 * constructor copies the record's grid elements into the view model and binds the inner data grid
 * to them, and later handlers read the rows back through the grid's ItemsSource. The Initialized
 * handlers attach each cell's TextBox to its grid element, and the search relies on those
 * references to place a text selection. Apply writes every visible non-normal row into the current
 * profile and copies changed ones into the new-entries profile, then closes the popup and raises
 * onApplyPressed.
 */
using SolmeNex.Core;
using static RegressionTool.MismatchesProfileParser;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RegressionTool.XMLGridComparison;
using static RegressionTool.XMLGridComparison.XMLGridComparisonDialogFull;
using System.Collections.ObjectModel;
using static RegressionTool.CommentsLibrary;
using System.Windows.Threading;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for XMLGridComparisonSingleRowDialog.xaml
    /// </summary>
    /// 
    public partial class XMLGridComparisonSingleRowDialog : UserControl, ComparisonResultsDialog

    {
        /// <summary>
        /// Raised by ApplyClick after processApply has written the profiles, with this dialog's
        /// comparison ID and true.
        /// </summary>
        public event Action<string, bool> onApplyPressed;
        /// <summary>
        /// Receives an entry for every visible non-normal row on Apply, whether or not it changed.
        /// </summary>
        MismatchesProfile currentProfile;
        /// <summary>
        /// Receives only the entries that are absent from currentProfile or differ from the stored
        /// one in entry type, name/path type or comment text.
        /// </summary>
        MismatchesProfile newEntriesProfile;
        string comparisonID;
        /// <summary>
        /// Static, so all instances share it; each constructor overwrites it with its own
        /// DataContext, and every instance's handlers then use the view model of the most recently
        /// constructed dialog.
        /// </summary>
        private static RTViewModel dc = null;
        /// <summary>
        /// onNextRow and onPrevRow carry only the comparison ID; the subscriber decides which
        /// record to show next.
        /// </summary>
        public event Action<string> onNextRow;
        public event Action<string> onPrevRow;

        /// <summary>
        /// Always returns null, so callers going through ComparisonResultsDialog get no
        /// DataGridView from this control.
        /// </summary>
        public DataGridView FindDataGridView()
        {
            return null;
        }

        public XMLGridComparisonSingleRowDialog(string comparisonID, XMLGridComparisonDialogFull.ListItem listItem, MismatchesProfile currentProfile, MismatchesProfile newEntriesProfile)
        {
            InitializeComponent();
            GC.Collect();
            // Read right after InitializeComponent, so only a DataContext set by the control's own
            // markup is available here; if it is not an RTViewModel, dc is null and the assignment
            // below throws a NullReferenceException.
            dc = DataContext as RTViewModel;
            this.comparisonID = comparisonID;
            this.currentProfile = currentProfile;
            this.newEntriesProfile = newEntriesProfile;

            ObservableCollection<GridElement> col = new ObservableCollection<GridElement>();
            // Only the values of listItem.Items become rows, in that collection's enumeration
            // order.
            foreach (var item in listItem.Items)
            {
                col.Add(item.Value);
            }
           
            dc.DataGridSingleXMLModel.ListItemsSingleXML = col;
            // The grid is bound to the model's ListItemsSingleXML property rather than to col
            // directly, so search, apply and export read back the collection the model holds.
            BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, new Binding("ListItemsSingleXML") { Source = dc.DataGridSingleXMLModel});

            getColumnsAsView(col);
            // Shows each row's position in the row header; rows have no number of their own.
            DataGridBehavior.SetDisplayRowNumber(paramsDataGrid.parametersDataGrid, true);
            (paramsDataGrid.DataContext as DataGridViewModel).RowsHeight = Double.NaN;

        }

        /// <summary>
        /// Appends six columns to the model's Columns in a fixed order: status, header, left,
        /// right, diff, comment. The widths are star values of 0.18 for five columns and 0.1 for
        /// diff, which add up to 1.0, so diff takes 10% of the shared width and each other column
        /// takes 18%.
        /// </summary>
        private void getColumnsAsView(ObservableCollection<GridElement> items)
        {
            Style styleDataGridTextColumn = new Style(typeof(TextBlock));
            // This wrapping setter is reused in the diff column's style below.
            Setter setTextWrapping = new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            styleDataGridTextColumn.Setters.Add(setTextWrapping);

            // Sorting is switched off, and its cells come from the ProfileEntryType template,
            // whose selection feeds EntryTypeIndex, the value processApply and the export
            // translate.
            DataGridTemplateColumn statusColumn = new DataGridTemplateColumn
            {
                Header = "Exception Status",
                CanUserSort = false,
                SortMemberPath = "EntryTypeIndex"
            };
            statusColumn.CellTemplate = (DataTemplate)Resources["ProfileEntryType"];
            dc.DataGridSingleXMLModel.Columns.Add(statusColumn);
            statusColumn.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);

            DataGridTemplateColumn headerColumn = new DataGridTemplateColumn()
            {
                Header = "Header",
                CanUserSort = false,
                SortMemberPath = "SortParamHeader",
                IsReadOnly = true
            };
            headerColumn.CellTemplate = (DataTemplate)Resources["Header"];


            dc.DataGridSingleXMLModel.Columns.Add(headerColumn);
            headerColumn.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);




            // ClipboardContentBinding makes a copied cell yield the plain OriginalContentText
            // instead of whatever the cell template shows.
            DataGridTemplateColumn leftColumn = new DataGridTemplateColumn()
            {
                Header = "Left value",
                CanUserSort = false,
                SortMemberPath = "OriginalContentText",
                IsReadOnly = true,
                ClipboardContentBinding = new Binding("OriginalContentText")
            };
            leftColumn.CellTemplate = (DataTemplate)Resources["LeftValue"];
            dc.DataGridSingleXMLModel.Columns.Add(leftColumn);
            leftColumn.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);

            DataGridTemplateColumn rightColumn = new DataGridTemplateColumn()
            {
                Header = "Right value",
                CanUserSort = false,
                SortMemberPath = "ReportingContentText",
                IsReadOnly = true,
                ClipboardContentBinding = new Binding("ReportingContentText")
            };
            rightColumn.CellTemplate = (DataTemplate)Resources["RightValue"];
            dc.DataGridSingleXMLModel.Columns.Add(rightColumn);
            rightColumn.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);


            // Each diff cell's background is bound to the row's ReportingContentColor, and its
            // text wraps like the other columns.
            Style styleBGColoredTextBlock = new Style(typeof(TextBlock));
            Setter setBGColor = new Setter();
            setBGColor.Property = TextBlock.BackgroundProperty;
            setBGColor.Value = new Binding("ReportingContentColor");
            styleBGColoredTextBlock.Setters.Add(setBGColor);
            styleBGColoredTextBlock.Setters.Add(setTextWrapping);

            DataGridTextColumn diffColumn = new DataGridTextColumn
            {
                Header = "Diff",
                CanUserSort = false,
                SortMemberPath = "DiffMessage",
                ElementStyle = styleBGColoredTextBlock,
                Binding = new Binding("DiffMessage"),
                IsReadOnly = true

            };
            dc.DataGridSingleXMLModel.Columns.Add(diffColumn);
            diffColumn.Width = new DataGridLength(0.1, DataGridLengthUnitType.Star);
            DataGridTemplateColumn commentColumn = new DataGridTemplateColumn()
            {
                Header = "Comment",
                CanUserSort = false,
                SortMemberPath = "Comment",
                IsReadOnly = true
            };
            commentColumn.CellTemplate = (DataTemplate)this.Resources["Comment"];
            commentColumn.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);
            dc.DataGridSingleXMLModel.Columns.Add(commentColumn);
            // Sets the same collection the constructor already assigned.
            dc.DataGridSingleXMLModel.ListItemsSingleXML = items;

        }

        /// <summary>
        /// Finds the next or previous occurrence of the text inside the left values, starting from
        /// the selected row. A backward search reverses both the search text and each row's text,
        /// runs a forward IndexOf, and maps the hit back. For example, with "abcab" and "ab", the
        /// reversed text is "bacba" and the reversed needle "ba" is found at 0, which maps back to
        /// 5-0-2=3, the last "ab".
        /// </summary>
        private void searchItemInList(string textToSearch, int startIndex, bool isForwardDirection)
        {
            // Both sides are lower-cased, so matches ignore letter case.
            textToSearch = textToSearch.ToLower();
            string textToSearchInDirection = isForwardDirection ? textToSearch : new string(textToSearch.Reverse().ToArray());

            if (string.IsNullOrEmpty(textToSearch))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SolmeNex.Core.Utils.ReportException(new Exception("No text to search specified"), null);
                }));
                return;
            }

            ObservableCollection<GridElement> items = (ObservableCollection<GridElement>)paramsDataGrid.parametersDataGrid.ItemsSource;
            // True exactly when a row is selected; only then is that row's existing text selection
            // used as the point to resume from.
            bool startFromFirstItem = (startIndex != -1) ? true : false;

            int count = items.Count;
            int offset = isForwardDirection ? 1 : -1;

            // With no selected row, a forward search starts at the first row and a backward one at
            // the last.
            if (startIndex == -1)
            {
                startIndex = isForwardDirection ? 0 : count - 1;
            }

            for (int i = startIndex; isForwardDirection ? i < count : i >= 0; i += offset)
            {
                GridElement item = items[i];
                TextBox contentBox = item.OriginalContentBox;
                string contentText = item.OriginalContentText.ToLower();
                contentText = isForwardDirection ? contentText : new string(contentText.Reverse().ToArray());
                int len = contentText.Length;

                // searchOffset is the position after which matching may begin, in the direction's
                // own coordinates. It falls back to -1 forward or len backward, meaning the whole
                // text, unless this is the selected starting row and its box already holds a
                // non-empty selection.
                int searchOffset = (!startFromFirstItem || i != startIndex || contentBox == null) ? (isForwardDirection ? -1 : len) : contentBox.SelectionStart;
                searchOffset = (contentBox != null && contentBox.SelectionLength != 0) ? searchOffset : (isForwardDirection ? -1 : len);
                // Converts a backward offset into reversed-text coordinates. Forward, with a
                // selection at 0 in "abab", the search starts at 1 and finds 2. Backward, with a
                // selection at 2, the offset becomes 4-2-1=1, "ba" is found at 2 in "baba", and
                // 4-2-2=0 selects the earlier "ab".
                searchOffset = isForwardDirection ? searchOffset : len - searchOffset - 1;

                int foundIndex = contentText.IndexOf(textToSearchInDirection, searchOffset + 1);

                if (foundIndex != -1)
                {
                    // Selecting, scrolling and UpdateLayout make the grid create the row's cells,
                    // whose Initialized handler stores the TextBox on the item.
                    paramsDataGrid.parametersDataGrid.SelectedItem = item;
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(item);
                    paramsDataGrid.parametersDataGrid.UpdateLayout();

                    // Read again because the box may only have been attached during the layout
                    // pass just forced.
                    contentBox = item.OriginalContentBox;
                    if (contentBox == null)
                    {
                        // The cell's text box was still not created when the row was brought
                        // into view and laid out above, so it cannot be selected. The search moves
                        // on to the next row.
                        continue;
                    }

                    contentBox.Focus();
                    // Maps a hit in reversed text back to its start in the real text; forward hits
                    // are used unchanged.
                    foundIndex = isForwardDirection ? foundIndex : len - foundIndex - textToSearch.Length;
                    // This selection is what the next call reads back through SelectionStart and
                    // SelectionLength to continue past the current hit.
                    contentBox.Select(foundIndex, textToSearch.Length);
                    return;
                }

                // Clearing the selection in rows passed over means that, if such a row later
                // becomes the starting row, its whole text is searched again rather than resuming
                // from an old selection.
                if (contentBox != null)
                {
                    contentBox.SelectionLength = 0;
                }
            }

            // Reached only when no row from the start point to the end of the list produced a
            // selection.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DialogService.ShowInfo("No More Mismatches Found", isForwardDirection ? "End of the list is reached" : "Start of the list is reached");
            }));
        }

        private void searchNextClicked(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 with no selection, which makes the search start from the first
            // row.
            searchItemInList(searchBox.Text, paramsDataGrid.parametersDataGrid.SelectedIndex, true);
        }

        private void searchPrevClicked(object sender, RoutedEventArgs e)
        {
            // With no selection, the backward search starts from the last row.
            searchItemInList(searchBox.Text, paramsDataGrid.parametersDataGrid.SelectedIndex, false);
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            processApply(paramsDataGrid.parametersDataGrid.ItemsSource as ObservableCollection<GridElement>, currentProfile, comparisonID, newEntriesProfile);
            onApplyPressed?.Invoke(comparisonID, true);
        }

        /// <summary>
        /// Static and driven only by its arguments, so it can run without a dialog instance. Each
        /// row's grid indexes are translated into profile enums: EntryTypeIndex 0, 1 and 2 become
        /// values 1, 5 and 2, and any other index becomes 3. DIFFERENCE becomes mismatch 0, EXTRA
        /// becomes 1, and any other non-normal state becomes 2. NamePathTypeIndex 0 keeps 0 and
        /// uses the node name; any other index becomes 1 and uses the path from root.
        /// </summary>
        public static void processApply(ObservableCollection<GridElement> list, MismatchesProfile currentProfile, string comparisonID, MismatchesProfile newEntriesProfile)
        {
            // Fetched or created once per call and shared by every entry built below.
            CommentsLibraryEntry libraryEntry = currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);


            for (int i = 0, n = list.Count; i < n; ++i)
            {
                GridElement listItem = list[i];
                // Rows that are not Visible, and rows whose part state is NORMAL, produce no
                // entry.
                if (listItem.Visibility == Visibility.Visible && listItem.OriginatingPart.state != PartState.NORMAL)
                {

                    EntryType entryType = (EntryType)(listItem.EntryTypeIndex == 0 ? 1 : listItem.EntryTypeIndex == 1 ? 5 : listItem.EntryTypeIndex == 2 ? 2 : 3);
                    MismatchType mismatchType = (MismatchType)(listItem.OriginatingPart.state == PartState.DIFFERENCE ? 0 : listItem.OriginatingPart.state == PartState.EXTRA ? 1 : 2);
                    NamePathType namePathType = (NamePathType)(listItem.NamePathTypeIndex == 0 ? 0 : 1);


                    ProfileEntry entry = new MismatchesProfileParser.ProfileEntry(libraryEntry, entryType, TargetType.CELL, comparisonID, listItem.RecordItem.KeyValues, namePathType, mismatchType, listItem.NamePathTypeIndex == 0 ? listItem.OriginatingPart.nodeName : listItem.OriginatingPart.pathFromRoot, listItem.Comment);
                    ProfileEntry oldEntry = null;
                    // Looks the entry up using ProfileEntries' own key equality; oldEntry stays
                    // null when nothing matches.
                    currentProfile.ProfileEntries.TryGetValue(entry,out oldEntry);

                    bool isNewEntry = oldEntry == null;
                    if (oldEntry != null)
                    {
                        isNewEntry |= !(oldEntry.EntryType == entry.EntryType);
                        // Single requires the stored entry to hold exactly one comment and throws
                        // otherwise.
                        Comment oldComment = oldEntry.Comments.Single().Value;
                        isNewEntry |= !(oldComment.NamePathType == namePathType);
                        isNewEntry |= oldComment.CurrentCommentMessage != listItem.Comment;
                    }

                    // Added to currentProfile whether or not it changed; only changed or new
                    // entries also go to newEntriesProfile.
                    currentProfile.AddEntry(entry, true);
                    if (isNewEntry)
                    {
                        newEntriesProfile.AddEntry(entry, true);
                    }
                }
            }

            // Runs through the dispatcher so the popup is closed on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PopupGlobalChildWindow.Close(GlobalConfigs.mainWindow);
            }));
        }

        /// <summary>
        /// Selects every cell of the next or previous row that is a mismatch, is not marked IGNORE,
        /// and whose record is visible. It walks the grid's Items view, which follows the displayed
        /// order, and not ItemsSource. With no selection, startIndex becomes -1 or count, so the
        /// first row checked is 0 forward or count-1 backward; for example, with 10 rows a backward
        /// search starts at 9.
        /// </summary>
        private void showMismatchInList(int startIndex, bool isForwardDirection)
        {
            ItemCollection items = paramsDataGrid.parametersDataGrid.Items;
            int count = items.Count;
            int offset = isForwardDirection ? 1 : -1;

            if (startIndex == -1)
            {
                startIndex = isForwardDirection ? -1 : count;
            }

            bool mismatchFound = false;
            for (int i = startIndex + offset; isForwardDirection ? i < count : i >= 0; i += offset)
            {
                if ((items[i] as GridElement).OriginatingPart.state != PartState.NORMAL && (items[i] as GridElement).OriginatingPart.specialState != PartSpecialState.IGNORE && (items[i] as GridElement).RecordVisibility == Visibility.Visible)
                {
                    // Replacing the selection raises SelectedCellsChanged, which moves the
                    // InSelect flags to the new row.
                    paramsDataGrid.parametersDataGrid.SelectedCells.Clear();
                    foreach (var column in paramsDataGrid.parametersDataGrid.Columns)
                    {
                        paramsDataGrid.parametersDataGrid.SelectedCells.Add(new DataGridCellInfo(items[i], column));
                    }
                    paramsDataGrid.parametersDataGrid.ScrollIntoView(items[i]);
                    mismatchFound = true;
                    break;
                }
            }

            // Reported through the exception reporter when no qualifying row lies beyond the start
            // point in that direction.
            if (!mismatchFound)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SolmeNex.Core.Utils.ReportException(new Exception("No mismatches found"), null);
                }));
            }
        }

        private void showNextMismatchClicked(object sender, RoutedEventArgs e)
        {
            // The start index comes from the wrapper's getSelectedIndex, not from the inner grid's
            // SelectedIndex.
            showMismatchInList(paramsDataGrid.getSelectedIndex(), true);
        }
        private void listSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Walks up the visual tree from the TextBox to its DataGridCell and stores the box on that
        /// cell's GridElement, which the search needs in order to select matched text. It returns
        /// without storing anything if there is no cell above the box or the cell's DataContext is
        /// not a GridElement.
        /// </summary>
        private void OriginalContentBoxInitialized(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            DependencyObject dep = tb;
            while (dep != null && VisualTreeHelper.GetParent(dep) != null && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            DataGridCell dgc = dep as DataGridCell;
            if (dgc == null)
            {
                return;
            }

            GridElement gridElement = dgc.DataContext as GridElement;
            if (gridElement == null)
            {
                return;
            }

            gridElement.OriginalContentBox = tb;
        }
        /// <summary>
        /// Finds the GridElement through the box's templated ContentPresenter instead of the tree
        /// walk used for the left value.
        /// </summary>
        private void ReportingContentBoxInitialized(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            ContentPresenter templatedParent = tb.TemplatedParent as ContentPresenter;
            if (templatedParent == null)
            {
                return;
            }

            GridElement gridElement = templatedParent.Content as GridElement;
            if (gridElement == null)
            {
                return;
            }

            gridElement.ReportingContentBox = tb;
        }
        private void ContentBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Marked handled so the LostFocus event stops bubbling to the box's ancestors.
            e.Handled = true;

        }

        private void showPrevMismatchClicked(object sender, RoutedEventArgs e)
        {
            showMismatchInList(paramsDataGrid.getSelectedIndex(), false);
        }


        /// <summary>
        /// Requires the handler to be attached to a ScrollViewer, since the cast result is used
        /// unchecked. A wheel delta of +120 lowers the offset by 120, and marking the event handled
        /// keeps inner controls from scrolling as well.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = sender as ScrollViewer;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        public void loadResults()
        {


        }
        /// <summary>
        /// Writes every row of ItemsSource, in source order, to a single worksheet starting at row
        /// 2. Comment goes to column 5 and Diff to column 6, the reverse of the grid's order.
        /// </summary>
        public void exportToExcel(string path)
        {
            FileInfo excelFile = new FileInfo(path);
            // An existing file is deleted first because ExcelPackage would otherwise open it and
            // Worksheets.Add would meet the existing sheets.
            if (excelFile.Exists)
            {
                excelFile.Delete();
            }

            ExcelPackage misMatchesPackage = null;
            using (misMatchesPackage = new ExcelPackage(excelFile))
            {
                ExcelWorksheet excel = misMatchesPackage.Workbook.Worksheets.Add("Comparison results");
                excel.Cells[1, 1].Value = "Exception Status";
                excel.Cells[1, 2].Value = "Header";
                excel.Cells[1, 3].Value = "Left value";
                excel.Cells[1, 4].Value = "Right value";
                excel.Cells[1, 5].Value = "Comment";
                excel.Cells[1, 6].Value = "Diff";

                int i = 2;
                foreach (GridElement item in paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<GridElement>)
                {
                    // Only Hidden is tested, so Collapsed rows still get status and comment;
                    // header, values and diff are written for every row.
                    if (item.Visibility != Visibility.Hidden)
                    {
                        // Maps 0 to Unknown, 1 to Ignore, 2 to Triage and 3 to Error; any other
                        // index gives an empty cell.
                        excel.Cells[i, 1].Value = item.EntryTypeIndex == 0 ? "Unknown" :
                    item.EntryTypeIndex == 1 ? "Ignore" :
                    item.EntryTypeIndex == 2 ? "Triage" :
                    item.EntryTypeIndex == 3 ? "Error" :
                    "";
                        excel.Cells[i, 5].Value = item.Comment;
                    }
                    excel.Cells[i, 2].Value = item.NodeName;
                    excel.Cells[i, 3].Value = item.OriginalContentText;
                    excel.Cells[i, 4].Value = item.ReportingContentText;
                    excel.Cells[i, 6].Value = item.DiffMessage;
                    // A non-white left-value colour is copied, alpha included, as a solid fill
                    // onto columns 3 to 6.
                    if (item.OriginalContentColor.Color != Colors.White)
                    {
                        System.Drawing.Color viewColor = System.Drawing.Color.FromArgb(item.OriginalContentColor.Color.A, item.OriginalContentColor.Color.R, item.OriginalContentColor.Color.G, item.OriginalContentColor.Color.B);
                        excel.Cells[i, 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        excel.Cells[i, 3].Style.Fill.BackgroundColor.SetColor(viewColor);
                        excel.Cells[i, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        excel.Cells[i, 4].Style.Fill.BackgroundColor.SetColor(viewColor);
                        excel.Cells[i, 5].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        excel.Cells[i, 5].Style.Fill.BackgroundColor.SetColor(viewColor);
                        excel.Cells[i, 6].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        excel.Cells[i, 6].Style.Fill.BackgroundColor.SetColor(viewColor);
                    }
                    i++;
                }



                // Fits column widths over the header row plus one row per grid item, across
                // columns 1 to 7.
                excel.Cells[1, 1, paramsDataGrid.parametersDataGrid.Items.Count + 1, 7].AutoFitColumns();

                // Save writes the package to the file given to its constructor.
                misMatchesPackage.Save();
            }
        }

        private void showNextRow_Click(object sender, RoutedEventArgs e)
        {
            // The subscriber receives only the comparison ID and chooses the next record.
            onNextRow?.Invoke(comparisonID);
        }
        private void showPrevRow_Click(object sender, RoutedEventArgs e)
        {
            onPrevRow?.Invoke(comparisonID);

        }

        private void paramsDataGrid_DG_PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Marked handled so clicking the select-all corner button does nothing further.
            e.Handled = true;
        }

        private void paramsDataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Finds the grid column whose header equals the clicked cell's header text, or stores
            // null if none matches; this relies on the string headers set in getColumnsAsView.
            dc.DataGridSingleXMLModel.CurrentColumn = paramsDataGrid.parametersDataGrid.Columns.Where(x => x.Header.Equals((sender as DataGridCell).Column.Header.ToString())).FirstOrDefault();
            e.Handled = true;
        }


        /// <summary>
        /// Mirrors cell selection into each row's InSelect flag. Removed cells are processed before
        /// added ones, so a row that appears in both lists ends up with InSelect true.
        /// </summary>
        private void paramsDataGrid_DG_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {



            // Returns without touching the flags while no view model has been captured.
            if (dc is null) return;
            if (e.RemovedCells.Count > 0)
            {
                foreach (var removeItem in e.RemovedCells)
                {
                    GridElement grEl = removeItem.Item as GridElement;
                    if (grEl != null) grEl.InSelect = false;
                }
            }
            if (e.AddedCells.Count > 0)
            {
                foreach (var addItem in e.AddedCells)
                {
                    GridElement grEl = addItem.Item as GridElement;
                    if (grEl != null) grEl.InSelect = true;
                }
            }
        }

        private void onExportToExcelClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.FileName = "Unnamed.xlsx";
            fileDialog.DefaultExt = ".xlsx";
            fileDialog.Filter = "Microsoft Excel 2007-2013 XML (.xlsx)|*.xlsx";

            bool? result = null;
            // ShowDialog runs through the dispatcher on the UI thread; result is true only when
            // the user confirmed a file name.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                result = fileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow);
            }));
            if (result == true)
            {
                try
                {
                    exportToExcel(fileDialog.FileName);
                    // Kept in its own try so that a failure while showing the success message is
                    // not reported as a failed export.
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DialogService.ReportSuccess("Results have been successfully exported to excel", "");
                        }));
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from exportToExcel, including one from deleting or saving the
                    // file, ends up here.
                    DialogService.ReportException("Failed to export results to excel", ex);
                }
            }
        }
    }


}
