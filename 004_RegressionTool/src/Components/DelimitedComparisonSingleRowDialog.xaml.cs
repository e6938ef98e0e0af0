/*
 * A WPF control that shows one comparison record as a vertical grid: each shown field of the
 * record becomes a row with left and right headers, left and right values, diff text and an
 * editable comment. The constructor takes a snapshot of the visible records and calls
 * PrepareDataGrid. PrepareDataGrid fills the shared view model's single-row collection and
 * rebuilds the columns. The next and previous buttons walk that snapshot and call PrepareDataGrid
 * again. Comment edits strip and re-add a colon-separated date and user stamp, check the
 * comparison's comments library limit and raise onChangedComment, with the grid's Tag holding the
 * displayed record. The control also searches for mismatch rows, exports to xlsx through EPPlus
 * and positions the exception-status drop-down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.ViewModel;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
using System.Collections.ObjectModel;
using SolmeNex.Core;
using RegressionTool.Components.Helpers;
using static RegressionTool.CommentsLibrary;
using System.Globalization;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Converters;
using System.Xml.Linq;
using static RegressionTool.MismatchesProfileParser;
using OfficeOpenXml;

namespace RegressionTool.Components
{
    /// <summary>
    /// Логика взаимодействия для DelimitedComparisonSingleRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonSingleRowDialog : UserControl, ComparisonResultsDialog
    {
        /// <summary>
        /// Profile that supplies the per-comparison comments library; it is assigned after
        /// PrepareDataGrid runs in the constructor, so only the comment handlers, which run later,
        /// read it.
        /// </summary>
        MismatchesProfileParser.MismatchesProfile currentProfile;
        /// <summary>
        /// Key passed to GetOrAddCurrentCommentsLibraryEntry and sent out with onApplyPressed.
        /// </summary>
        private string comparisonID;


        /// <summary>
        /// Static, so every instance of this control shares one view model reference and each
        /// constructor overwrites it; PrepareDataGrid and getColumnsAsView write the single-row
        /// items and columns into it.
        /// </summary>
        private static RTViewModel dc;
        /// <summary>
        /// Snapshot of the records visible when the control was built; later visibility changes are
        /// not reflected, and next/previous navigation walks only this list.
        /// </summary>
        private List<ListItem> listItems;
        /// <summary>
        /// Position of the displayed record in listItems; it is -1 when the starting record was not
        /// visible, in which case "next" lands on index 0 and "previous" reports the start of the
        /// list.
        /// </summary>
        private int currentListItemIndex;

        /// <summary>
        /// Inner DataGrid of paramsDataGrid; its Tag holds the ListItem currently displayed.
        /// </summary>
        DataGrid dg;

        public View.DataGridView FindDataGridView()
        {
            return paramsDataGrid;
        }


        /// <summary>
        /// Builds the visible-record snapshot, locates the starting record in it, then fills the
        /// grid for that record.
        /// </summary>
        public DelimitedComparisonSingleRowDialog(string comparisonID, ListItem record, ItemCollection items, MismatchesProfileParser.MismatchesProfile currentProfile) {
            InitializeComponent();
            FillHandleAdorner.IncludeAdorner(paramsDataGrid);

            listItems = new List<ListItem>();
            for (int i = 0; i < items.Count; i++)
            {
                ListItem item = (items[i] as ListItem);
                // Each entry of items is cast to ListItem, so an entry of another type would make
                // item null here.
                if (item.RecordVisibility == Visibility.Visible)
                    listItems.Add(item);
            }
            this.comparisonID = comparisonID;
            // A record that is not in the visible list yields -1.
            currentListItemIndex = listItems.IndexOf(record);

            // dc must be set before PrepareDataGrid, which dereferences it.
            dc = DataContext as RTViewModel;
            dg = paramsDataGrid.parametersDataGrid;

            GC.Collect();
            PrepareDataGrid(record);
            (paramsDataGrid.DataContext as DataGridViewModel).RowsHeight = Double.NaN;
            this.currentProfile = currentProfile;
        }

        /// <summary>
        /// Ranks items by the first flag they have, in the order IsKeyTag, IsToCompare, IsToShow,
        /// and puts higher-ranked items first; items of equal rank compare as 0. Example: x is a
        /// key tag and y is not, so the result is 0 - 1 = -1 and x sorts first; when both are
        /// compare-only, the result is 1 - 1 = 0.
        /// </summary>
        class DelimitedItemComparator : IComparer<DelimitedItem>
        {
            public int Compare(DelimitedItem x, DelimitedItem y)
            {
                if (x.IsKeyTag || y.IsKeyTag)
                    return (y.IsKeyTag ? 1 : 0) - (x.IsKeyTag ? 1 : 0);
                else if (x.IsToCompare || y.IsToCompare)
                    return (y.IsToCompare ? 1 : 0) - (x.IsToCompare ? 1 : 0);
                else
                    return (y.IsToShow ? 1 : 0) - (x.IsToShow ? 1 : 0);
            }
        }

        /// <summary>
        /// Used by every PrepareDataGrid call; OrderBy is a stable sort, so items of equal rank
        /// keep the order of the record's Items values.
        /// </summary>
        DelimitedItemComparator comparator = new DelimitedItemComparator();
        /// <summary>
        /// One converter instance yields both the cell background and the diff text; exportToExcel
        /// also calls it directly with a String target type.
        /// </summary>
        ItemToDiffAndColorConverter colorAndDiffConverter = new ItemToDiffAndColorConverter();

        /// <summary>
        /// Raised by the Apply button with the comparison ID and true.
        /// </summary>
        public event Action<string, bool> onApplyPressed;

        /// <summary>
        /// Shows one record: its sorted, shown items become the grid rows, the ItemsSource binding
        /// is rebuilt, the columns are regenerated, and the edit state follows the record's lock
        /// flag.
        /// </summary>
        private void PrepareDataGrid(ListItem listItem) {
            ObservableCollection<DelimitedItem> toShow = new ObservableCollection<DelimitedItem>();
            foreach (DelimitedItem item in listItem.Items.Values.OrderBy(item => item, comparator)) {
                // Hidden items are dropped after sorting, so the remaining rows keep the rank
                // order.
                if (item.IsToShow) {
                    toShow.Add(item);
                }
            }

            dc.DataGridSingleRowModel.ListItemsSingle = toShow;
            BindingOperations.ClearBinding(dg, ItemsControl.ItemsSourceProperty);
            // ItemsSource binds to ListItemsSingle on the shared view model; exportToExcel later
            // reads this same collection back through dg.ItemsSource.
            BindingOperations.SetBinding(dg, ItemsControl.ItemsSourceProperty, new Binding("ListItemsSingle") { Source = dc.DataGridSingleRowModel });

            getColumnsAsView(toShow);


            DataGridBehavior.SetDisplayRowNumber(dg, true);
            // Tag carries the displayed record; the comment and checkout events read it back as
            // their ListItem argument.
            dg.Tag = listItem;
            ApplyPanel.DataContext = listItem;

            // Records not locked for editing are shown read-only in gray; a locked record allows
            // editing and shows black text, and each comment edit is still gated by CanEditComment
            // in paramsDataGrid_DG_BeginningEdit.
            if (!listItem.IsLockRecordForEditing)
            {
                dg.IsReadOnly = true;
                dg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
            else
            {
                dg.IsReadOnly = false;
                dg.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }


        }

        /// <summary>
        /// Raised after a comment cell edit commits, and also relayed from the inner grid view,
        /// with the current record and the edited row's header.
        /// </summary>
        public event Action<ComparisonDialogHelper.ListItem, HeaderItem> onChangedComment;
        /// <summary>
        /// Raised by the checkout button with the displayed record.
        /// </summary>
        public event Action<ComparisonDialogHelper.ListItem> onCheckedOut;

        /// <summary>
        /// Rebuilds the six columns on the shared view model each time a record is shown. The star
        /// widths add up to one, five columns at 0.18 and the diff column at 0.10, so the diff
        /// column gets about a tenth of the width.
        /// </summary>
        private void getColumnsAsView(ObservableCollection<DelimitedItem> items) {
            Style textWrapStyle   = new Style(typeof(TextBlock));
            Setter setterWrapping = new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            textWrapStyle.Setters.Add(setterWrapping);

            Setter setterBackground = new Setter();
            setterBackground.Property = TextBlock.BackgroundProperty;
            // Binding to the TextBlock's own DataContext passes the whole row item to the
            // converter, which chooses the background from it.
            setterBackground.Value = new Binding("DataContext") { RelativeSource = RelativeSource.Self, Converter = colorAndDiffConverter};
            textWrapStyle.Setters.Add(setterBackground);

            // Cleared first because this runs for every record shown, and the columns would
            // otherwise accumulate.
            dc.DataGridSingleRowModel.Columns.Clear();

            // Header columns are read-only; SortMemberPath names the raw header while the cell
            // shows the display header.
            DataGridTextColumn LeftHeader = new DataGridTextColumn { Header = "Left Header", CanUserSort = false, SortMemberPath = "Header.LeftHeader", IsReadOnly = true, ElementStyle = textWrapStyle};
            LeftHeader.Binding = new Binding("Header.LeftDisplayHeader");
            dc.DataGridSingleRowModel.Columns.Add(LeftHeader);
            LeftHeader.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);

            DataGridTextColumn RightHeader = new DataGridTextColumn { Header = "Right Header", CanUserSort = false, SortMemberPath = "Header.RightHeader", IsReadOnly = true, ElementStyle = textWrapStyle };
            RightHeader.Binding = new Binding("Header.RightDisplayHeader");
            dc.DataGridSingleRowModel.Columns.Add(RightHeader);
            RightHeader.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);

            DataGridTemplateColumn LeftValue = new DataGridTemplateColumn
            {
                Header = "Left value",
                CanUserSort = false,
                SortMemberPath = "OriginalValue",
                IsReadOnly = true,
                ClipboardContentBinding = new Binding("OriginalValue")
            };
            // Value cells come from DataTemplates keyed "LeftValue" and "RightValue" in this
            // control's resources; ClipboardContentBinding makes copying yield the raw value
            // rather than the template's content.
            LeftValue.CellTemplate = (DataTemplate)Resources["LeftValue"];

            dc.DataGridSingleRowModel.Columns.Add(LeftValue);
            LeftValue.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);

            DataGridTemplateColumn RightValue = new DataGridTemplateColumn
            {
                Header = "Right value",
                CanUserSort = false,
                SortMemberPath = "ReportingValue",
                IsReadOnly = true,
                ClipboardContentBinding = new Binding("ReportingValue")
        };

            RightValue.CellTemplate = (DataTemplate)Resources["RightValue"];

        dc.DataGridSingleRowModel.Columns.Add(RightValue);
            RightValue.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);



            // This second style starts with the background setter only; the tooltip and wrapping
            // setters are added below, before the Comment column uses it.
            Style textWrapStyleColoredDiffMessage = new Style(typeof(TextBlock));
            textWrapStyleColoredDiffMessage.Setters.Add(setterBackground);
            DataGridTextColumn DiffMessage = new DataGridTextColumn { Header = "Diff", CanUserSort = false, SortMemberPath = "DiffMessage", ElementStyle = textWrapStyleColoredDiffMessage, IsReadOnly = true };
            // The diff text is likewise computed by the converter from the whole row item.
            DiffMessage.Binding = new Binding("DataContext") { RelativeSource = RelativeSource.Self, Converter = colorAndDiffConverter };

            dc.DataGridSingleRowModel.Columns.Add(DiffMessage);
            // Replaces the style set in the initializer, so the diff column wraps and is colored
            // but has no comment tooltip; textWrapStyleColoredDiffMessage ends up used only by the
            // Comment column.
            DiffMessage.ElementStyle = textWrapStyle;
            DiffMessage.Width = new DataGridLength(0.10, DataGridLengthUnitType.Star);




            CommentsToToolTipConverter commentConv = new CommentsToToolTipConverter();
            Setter setterToolTip = new Setter();
            setterToolTip.Property = TextBlock.ToolTipProperty;
            // The tooltip text is built from the prior, current and display comments; the OneWay
            // bindings refresh it when any of the three changes.
            MultiBinding multiBinding = new MultiBinding();
            multiBinding.Bindings.Add(new Binding("PriorComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            multiBinding.Bindings.Add(new Binding("CurrentComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            multiBinding.Bindings.Add(new Binding("DisplayComment") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            multiBinding.Converter = commentConv;
            setterToolTip.Value = multiBinding;
            textWrapStyleColoredDiffMessage.Setters.Add(setterToolTip);
            // The tooltip appears after 2000 ms, and with Int32.MaxValue as its duration it stays
            // open while the pointer remains over the cell.
            textWrapStyleColoredDiffMessage.Setters.Add(new Setter() { Property = ToolTipService.InitialShowDelayProperty, Value = 2000 });
            textWrapStyleColoredDiffMessage.Setters.Add(new Setter() { Property = ToolTipService.ShowDurationProperty, Value = Int32.MaxValue });
            textWrapStyleColoredDiffMessage.Setters.Add(setterWrapping);


            // This is the only editable column: the TwoWay binding writes DisplayComment on every
            // keystroke, and CommentBox_LostKeyboardFocus then rewrites it with the stamp.
            DataGridTextColumn Comment = new DataGridTextColumn { Header = "Comment", CanUserSort = false, IsReadOnly = false, ElementStyle = textWrapStyleColoredDiffMessage };
            Comment.Binding = new Binding("DisplayComment") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode= BindingMode.TwoWay };
            Comment.SortMemberPath = "DisplayComment";
            Comment.Width = new DataGridLength(0.18, DataGridLengthUnitType.Star);
            dc.DataGridSingleRowModel.Columns.Add(Comment);

            // Assigns the same collection that PrepareDataGrid already set.
            dc.DataGridSingleRowModel.ListItemsSingle = items;
        }


        private void ApplyClick(object sender, RoutedEventArgs e) {
            onApplyPressed?.Invoke(comparisonID, true);
        }





        /// <summary>
        /// Searches from the row after, or before, startIndex for the first live mismatch: a row
        /// whose state is not REGULAR, whose special state is not IGNORE, and which is visible and
        /// compared. The search stops at the grid's ends and does not wrap around.
        /// </summary>
        private void showMismatchInList(int startIndex, bool isForwardDirection) {
            ItemCollection items = dg.Items;
            int itemsCount = items.Count;
            int viewDirection = isForwardDirection ? 1 : (-1);
            // -1 means no row is selected, so a forward search starts at row 0 and a backward
            // search at the last row. Example: with 10 rows searched backward, startIndex becomes
            // 10 and the first i is 9.
            if (startIndex == -1) {
                startIndex = isForwardDirection ? (-1) : (itemsCount);
            }

            bool found = false;
            for (int i = startIndex + viewDirection; (isForwardDirection ? (i < itemsCount) : (i >= 0)); i += viewDirection) {
                DelimitedItem item = (items[i] as DelimitedItem);
                if (item.State != DelimitedComparisonMultiRowDialog.PartState.REGULAR && item.SpecialState != DelimitedComparisonMultiRowDialog.PartSpecialState.IGNORE && item.RecordVisibility == Visibility.Visible && item.IsToCompare) {
                    // The matching row is selected by adding one cell per column in place of the
                    // previous selection; SelectedCellsChanged then updates InSelect.
                    dg.SelectedCells.Clear();
                    foreach (DataGridColumn column in dg.Columns) {
                        dg.SelectedCells.Add(new DataGridCellInfo(items[i], column));
                    }
                    dg.ScrollIntoView(items[i]);
                    found = true;
                    break;
                }
            }
            if (!found) {
                // The failure goes through the application's exception reporter on the UI
                // dispatcher.
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    SolmeNex.Core.Utils.ReportException(new Exception("No mismatches found"), null);
                }));
            }
        }

        private void showNextMismatchClicked(object sender, RoutedEventArgs e) {
            // Searches onward from the currently selected row.
            showMismatchInList(paramsDataGrid.getSelectedIndex(), true);
        }

        private void showPrevMismatchClicked(object sender, RoutedEventArgs e) {
            showMismatchInList(paramsDataGrid.getSelectedIndex(), false);
        }

        private void ContentBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops LostFocus from bubbling past the content box.
            e.Handled = true;
        }

        public void loadResults() {
        }

        /// <summary>
        /// Mirrors cell selection onto each item's InSelect flag: removed cells clear it and added
        /// cells set it. Removals run first, so a row that is both removed and added in one change
        /// ends up selected.
        /// </summary>
        private void paramsDataGrid_DG_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e) {
            // Nothing is done until the view model is available.
            if (dc == null) return;
            if (e.RemovedCells.Count > 0) {
                foreach (DataGridCellInfo info in e.RemovedCells) {
                    DelimitedItem item = info.Item as DelimitedItem;
                    if (item != null) item.InSelect = false;
                }
            }
            if (e.AddedCells.Count > 0) {
                foreach (DataGridCellInfo info in e.AddedCells) {
                    DelimitedItem item = info.Item as DelimitedItem;
                    if (item != null) item.InSelect = true;
                }
            }
        }





        private void showNextRow_Click(object sender, RoutedEventArgs e) {
            GetListItem(true);
        }

        /// <summary>
        /// Steps one record forward or back in the visible snapshot and redraws the grid; at either
        /// end the index stays unchanged and an information dialog names which end was reached.
        /// </summary>
        public void GetListItem(bool isForwardDirection) {

            int viewDirection        = isForwardDirection ? 1 : (-1);
            int count                = listItems.Count;
            int newListItemIndex     = currentListItemIndex + viewDirection;

            if ((newListItemIndex < count) && (newListItemIndex >= 0)) {
                ListItem newListItem         = listItems[newListItemIndex];
                PrepareDataGrid(newListItem);
                // The index is updated only after PrepareDataGrid returns, so an exception there
                // leaves it on the old record.
                currentListItemIndex         = newListItemIndex;
            } else {
                TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions {
                    CustomButtons = new[] { "&OK" }, // create custom buttons
                    Content = isForwardDirection ? "End of the list is reached" : "Start of the list is reached", // set context
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "No More Rows Found", // set ather info
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information
                });
            }
        }


        /// <summary>
        /// Strips the stamp from a stored comment before editing by removing the text before the
        /// first colon and after the last colon. Example: "a:b:c" becomes "b:c" and then "b"; "a:b"
        /// becomes "b", because the second step finds no colon.
        /// </summary>
        private void CommentBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            TextBox commentBox = sender as TextBox;
            if (commentBox == null) {
                return;
            }

            string currentComment = commentBox.Text;
            if (currentComment.Contains(':')) {
                currentComment = currentComment.Substring(currentComment.IndexOf(':') + 1);
            }
            if (currentComment.Contains(':')) {
                currentComment = currentComment.Substring(0, currentComment.LastIndexOf(':'));
            }
            commentBox.Text = currentComment;
        }


        /// <summary>
        /// Commits a comment edit when the cell edit ends. The new text is checked against the
        /// comments library limit and is then stored in DisplayComment as "date:text:user", kept as
        /// the earlier stamped value when unchanged, or cleared when empty; onChangedComment is
        /// then raised. Any exception ends the handler silently without raising the event.
        /// </summary>
        private void CommentBox_LostKeyboardFocus(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                string toAdd          =  (e.EditingElement as TextBox).Text;
                DelimitedItem line    =  e.Row.Item as DelimitedItem;

                if ((toAdd == null) || (line == null))
                {
                    return;
                }

                // The library entry for this comparison is created on first use.
                CommentsLibraryEntry toUse  = currentProfile.GetOrAddCurrentCommentsLibraryEntry(this.comparisonID);
                // A new comment is refused only when the library is full, the text is non-empty
                // and the text is not already in the library, so reusing an existing comment or
                // clearing one is always allowed.
                if ( (toUse.IsCommentsLimitReached()) && (!String.IsNullOrEmpty(toAdd)) && !toUse.GetIDByComment(toAdd).HasValue)
                {
                    DialogService.ReportWarning("Unable to add a new comment", $"The number of unique comments in the current day's comments library has reached its limit of {CommentsLibraryEntry.MAX_COMMENTS_LIMIT} unique entries.");

                    // Reverts the cell to the stored comment.
                    line.DisplayComment = line.CurrentComment;
                    return;
                }

                string dateMessage    = toAdd;
                if (dateMessage != null && !String.IsNullOrEmpty(dateMessage))
                {
                    // The stored comment is cut down to its text part, as in
                    // CommentBox_GotKeyboardFocus, so it can be compared with the edited text.
                    string currentComment = string.IsNullOrEmpty(line.CurrentComment) ? string.Empty : line.CurrentComment;
                    if (currentComment.Contains(':')) {
                        currentComment = currentComment.Substring(currentComment.IndexOf(':') + 1);
                    }
                    if (currentComment.Contains(':')) {
                        currentComment = currentComment.Substring(0, currentComment.LastIndexOf(':'));
                    }
                    // Only changed text gets a fresh stamp with today's date in invariant-culture
                    // M/d/yyyy and the user from ZenraRel.GetUser; unchanged text keeps its
                    // original date and user.
                    if (dateMessage != currentComment) {
                        line.DisplayComment = String.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), dateMessage, ZenraRel.GetUser(null));
                    }
                    else {
                        line.DisplayComment = string.IsNullOrEmpty(line.CurrentComment) ? string.Empty : line.CurrentComment;
                    }                    
                }
                else
                {
                    // Empty text clears the comment.
                    line.DisplayComment = String.Empty;
                }                                

                onChangedComment?.Invoke(dg.Tag as ListItem, line.Header);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cancels editing for rows whose comment cannot be edited; this pairs with
        /// paramsDataGrid_DG_GotFocus, which starts an edit whenever a cell receives focus.
        /// </summary>
        private void paramsDataGrid_DG_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DelimitedItem item = e.Row.Item as DelimitedItem;
            if (!item.CanEditComment())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Prepares the comment editor: it shows only the current part of the comment and fills the
        /// auto-complete list with the non-empty comments in this comparison's library.
        /// </summary>
        private void paramsDataGrid_DG_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            TextBox textBox = e.EditingElement as TextBox;

            if (textBox == null)
            {
                return;
            }

            string priorComment;
            string currentComment;
            string lastComment;
            // The cell text is split into prior, current and last parts, and only the current part
            // is put in the editor.
            Utils.splitCommentMessage(textBox.Text, out priorComment, out currentComment, out lastComment);

            textBox.Text = currentComment;

            DataGridCell cell = e.EditingElement.Parent as DataGridCell;
            // The auto-complete box is found by name in the cell's template.
            AutoCompleteTextBox autoBox = cell.Template.FindName("Comment_txtBox", cell) as AutoCompleteTextBox;

            // SortedSet drops duplicate comments and orders them with the default string comparer.
            SortedSet<String> currentValues = new SortedSet<String>();

            foreach (string iter in currentProfile.GetOrAddCurrentCommentsLibraryEntry(this.comparisonID).CommentsByIDs.Values)
            {
                if (!String.IsNullOrEmpty(iter))
                {
                    currentValues.Add(iter);
                }
            }                                   

            autoBox.ItemsSource = currentValues;

        }

        /// <summary>
        /// Focusing any cell starts editing it at once, which gives single-click editing;
        /// exceptions from BeginEdit are ignored.
        /// </summary>
        private void paramsDataGrid_DG_GotFocus(object sender, RoutedEventArgs e)
        {
            try {
                DataGridCell currentCell = e.OriginalSource as DataGridCell;
                if (currentCell != null) {
                    DataGrid dg = (DataGrid)sender;
                    dg.BeginEdit(e);
                }
            }
            catch { /*NOTHING HAPENNED*/ }
        }

        private void paramsDataGrid_DG_ScrollChangedEventArgs(object sender, ScrollChangedEventArgs e) {
        }

        /// <summary>
        /// Context-menu command on a comment cell: copies that cell's comment to every row whose
        /// state is not REGULAR, stamped with today's date and the user, or clears those comments
        /// when the clicked text is empty.
        /// </summary>
        private void paramsDataGrid_DG_CommentColumn_ContextMenuItem_Click(object arg1, RoutedEventArgs arg2)
        {
            // The menu item's templated parent is the ContextMenu, whose templated parent is the
            // clicked cell; if either lookup fails, the handler ends.
            ContextMenu contextMenu = ((FrameworkElement)arg1).TemplatedParent as ContextMenu;
            if (contextMenu == null) { 
                return;
            }

            DataGridCell contextClickedCell = contextMenu.TemplatedParent as DataGridCell;
            if (contextClickedCell == null) { 
                return;
            }

            DelimitedItem delimitedItem = contextClickedCell.DataContext as DelimitedItem;

            
            DataGridColumn column = contextClickedCell.Column;

            if (delimitedItem == null) {
                return;
            }

            HeaderItem header = column.GetValue(DataGridHelper.Tag) as HeaderItem;

            foreach (DelimitedItem item in dg.Items) {
                if (item.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR) {
                    continue;
                }

                // Each row's comment is cut down to its text part before comparing, so rows that
                // already carry the same text keep their existing stamp.
                string itemComment = item.DisplayComment;

                if (itemComment != null && itemComment.Contains(':'))
                {
                    itemComment = itemComment.Substring(itemComment.IndexOf(':') + 1);
                }
                if (itemComment != null && itemComment.Contains(':'))
                {
                    itemComment = itemComment.Substring(0, itemComment.LastIndexOf(':'));
                }

                // The clicked cell's text is read from its TextBox content and is the same on
                // every pass of the loop.
                string contextComment = (contextClickedCell.Content as TextBox).Text;
                if (contextComment != itemComment)
                {                    

                    item.DisplayComment = String.IsNullOrEmpty(contextComment) ? String.Empty : String.Join(":", DateTime.Now.ToString("M/d/yyyy", CultureInfo.InvariantCulture), contextComment, ZenraRel.GetUser(null));
                }
            }
        }

        private void showPrevRow_Click(object sender, RoutedEventArgs e) {
            GetListItem(false);
        }

        /// <summary>
        /// Writes the displayed record's rows to a new xlsx file at path with EPPlus: a header row,
        /// then from row 2 one row per item in the grid's source collection, including items hidden
        /// in the grid.
        /// </summary>
        public void exportToExcel(string path) {
            FileInfo fileInfo = new FileInfo(path);
            // An existing file is deleted first so the package starts from an empty workbook
            // rather than opening the old one.
            if (fileInfo.Exists) {
                fileInfo.Delete();
            }

            ExcelPackage pck = null;
            using (pck = new ExcelPackage(fileInfo)) {
                //Create the worksheet
                ExcelWorksheet ws = pck.Workbook.Worksheets.Add("Comparison results");

                //Headers

                ws.Cells[1, 1].Value = "Left Header";
                ws.Cells[1, 2].Value = "Right Header";
                ws.Cells[1, 3].Value = "Left value";
                ws.Cells[1, 4].Value = "Right value";
                ws.Cells[1, 5].Value = "Diff";
                ws.Cells[1, 6].Value = "Comment";

                int headerOfsset = 2;

                // Enumerates the collection bound in PrepareDataGrid, which holds every shown
                // field of the current record in sort order.
                foreach (DelimitedItem item in dg.ItemsSource as IEnumerable<DelimitedItem>) {
                    // The comment is written unless the item is Hidden, so Collapsed items still
                    // export theirs.
                    if (item.Visibility != Visibility.Hidden) {
                        ws.Cells[headerOfsset, 6].Value = item.DisplayComment;
                    }

                    ws.Cells[headerOfsset, 1].Value = item.Header.LeftHeader;
                    ws.Cells[headerOfsset, 2].Value = item.Header.RightHeader;

                    ws.Cells[headerOfsset, 3].Value = item.OriginalValue;
                    ws.Cells[headerOfsset, 4].Value = item.ReportingValue;
                    // The Diff column holds the converter's text output for the item.
                    ws.Cells[headerOfsset, 5].Value = colorAndDiffConverter.Convert(item, typeof(String), null, CultureInfo.InvariantCulture);

                    // Compared items with a non-transparent content color get that color as a
                    // solid fill on both value cells and the diff cell; the ARGB channels of the
                    // WPF color are copied into a System.Drawing color.
                    if (item.OriginalContentColor.Color != Colors.Transparent && item.IsToCompare)
                    {
                        var color = System.Drawing.Color.FromArgb(item.OriginalContentColor.Color.A, item.OriginalContentColor.Color.R, item.OriginalContentColor.Color.G, item.OriginalContentColor.Color.B);
                        ws.Cells[headerOfsset, 3].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        ws.Cells[headerOfsset, 3].Style.Fill.BackgroundColor.SetColor(color);

                        ws.Cells[headerOfsset, 4].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        ws.Cells[headerOfsset, 4].Style.Fill.BackgroundColor.SetColor(color);

                        ws.Cells[headerOfsset, 5].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        ws.Cells[headerOfsset, 5].Style.Fill.BackgroundColor.SetColor(color);                  
                    }

                    headerOfsset++;
                }

                // AutoFit covers the header row plus one row per item, in columns 1 to 6; the cast
                // expects the ObservableCollection that PrepareDataGrid set as the source.
                ws.Cells[1, 1, (dg.ItemsSource as ObservableCollection<DelimitedItem>).Count + 1, 6].AutoFitColumns();

                pck.Save();
            }
        }

        private void CheckoutRecordButton_Click(object sender, RoutedEventArgs e)
        {
            onCheckedOut?.Invoke(dg.Tag as ListItem);
        }

        /// <summary>
        /// Asks for a target file, exports to it and reports the result in a task dialog;
        /// exceptions thrown while showing either dialog are ignored.
        /// </summary>
        private void onExportToExcelClick(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.FileName = "Unnamed.xlsx";
            fileDialog.DefaultExt = ".xlsx";
            fileDialog.Filter = "Microsoft Excel 2007-2013 XML (*.xlsx)|*.xlsx";
            bool result = false;
            // The save dialog runs on the UI dispatcher, owned by the active window; closing it
            // without choosing a file yields false.
            Application.Current.Dispatcher.Invoke(new Action(() => {result = fileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) ?? false; }));
            if (result) {
                try {
                    exportToExcel(fileDialog.FileName);
                    TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions {
                        CustomButtons = new[] { "&OK" }, // create custom buttons
                        Content = "Results have been successfully exported to excel", // set context
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Success", // set ather info
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information
                    };

                    try {
                        Application.Current.Dispatcher.Invoke(new Action(() => { TaskDialogInterop.TaskDialog.Show(options); }));
                    } catch (Exception) { }
                } catch (Exception ex) {
                    // Export failures show the exception message.
                    TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions {
                        CustomButtons = new[] { "&OK" }, // create custom buttons
                        Content = "Failed to export results to excel. Reason: " + ex.Message, // set context
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Error", // set ather info
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error
                    };

                    try {
                        Application.Current.Dispatcher.Invoke(new Action(() => { TaskDialogInterop.TaskDialog.Show(options); }));

                    } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Relays the inner grid view's comment event to this control's subscribers.
        /// </summary>
        private void paramsDataGrid_DG_OnChangedComment(ListItem arg1, HeaderItem arg2)
        {
            onChangedComment?.Invoke(arg1, arg2);
        }

        /// <summary>
        /// Toggles a combo box's drop-down when its template Grid is clicked, placing the popup
        /// below it with a horizontal offset centered on the click by half of ExceptionStatus's
        /// width. Example: a click at X 300 with a width of 200 gives an offset of 200.
        /// </summary>
        private void PopupOpen_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is Grid)
            {
                ComboBox targetComboBox = (sender as Grid).TemplatedParent as ComboBox;

                if (targetComboBox == null)
                {
                    return;
                }

                System.Windows.Controls.Primitives.Popup targetPopup = targetComboBox.Template.FindName("Popup", targetComboBox) as System.Windows.Controls.Primitives.Popup;
               
                Point point = e.GetPosition(this);
                targetPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                double horiz = point.X - ExceptionStatus.ActualWidth / 2;
                targetPopup.HorizontalOffset = horiz;
                targetPopup.VerticalOffset = 0;
                targetComboBox.IsDropDownOpen = !targetComboBox.IsDropDownOpen;
            }
        }

        /// <summary>
        /// Opens the ExceptionStatus drop-down below the control, offset 30 units horizontally.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton)
            {
                System.Windows.Controls.Primitives.Popup targetPopup = ExceptionStatus.Template.FindName("Popup", ExceptionStatus) as System.Windows.Controls.Primitives.Popup;
                targetPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                targetPopup.HorizontalOffset = 30;
                targetPopup.VerticalOffset = 0;
                ExceptionStatus.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Flips the drop-down state rather than forcing it closed, so a drop-down that is already
        /// closed opens.
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.ToggleButton)
            {
                ExceptionStatus.IsDropDownOpen = !ExceptionStatus.IsDropDownOpen;
            }
        }
    }
}
