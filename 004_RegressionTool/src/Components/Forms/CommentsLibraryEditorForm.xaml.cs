/*
 * Shows the comments of one comments library entry in a data grid, lets the user edit comment text
 * and delete comments, and writes the results back only when Apply is pressed. The constructor
 * builds one Comment row for each non-empty library comment, with a reference count and hyperlinks
 * grouped by the int key of each HeaderItem found through the supplied mapping. Edits and
 * deletions are held in two pending collections keyed by comment id. ApplyClick pushes deletions,
 * then text changes, into the library entry and raises applyRequested, while Cancel just closes
 * the window. Following a hyperlink closes any open popup or menu, closes the window and raises
 * HyperlinkClick with the link's group key and header.
 */
using static RegressionTool.CommentsLibrary;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// Interaction logic for CommentsLibraryEditorForm.xaml
    /// </summary>
    public partial class CommentsLibraryEditor : UserControl
    {
        /// <summary>
        /// Static, so every editor instance shares it; each constructor overwrites it with the
        /// control's DataContext as it stands right after InitializeComponent.
        /// </summary>
        private static RTViewModel dc;
        public event HyperlinkClickEventHandler HyperlinkClick;
        /// <summary>
        /// Raised by ApplyClick only after the pending deletions and text changes have been written
        /// into the library entry.
        /// </summary>
        public event Action applyRequested;
        /// <summary>
        /// The library entry being edited; buildView reads it to create rows, and only ApplyClick
        /// modifies it.
        /// </summary>
        private CommentsLibraryEntry currentCommentsLibraryEntry;
        /// <summary>
        /// Rows shown in the grid; removing a comment here hides it at once, while the library
        /// still holds it until Apply.
        /// </summary>
        private ObservableCollection<Comment> commentsCollection = new ObservableCollection<Comment>();
        /// <summary>
        /// Ids of comments removed from the grid but not yet deleted from the library entry.
        /// </summary>
        private HashSet<int> deletedComments = new HashSet<int>();
        /// <summary>
        /// Pending new text per comment id, recorded when a comment box loses focus and dropped
        /// again if that comment is deleted.
        /// </summary>
        private Dictionary<int, string> changedComments = new Dictionary<int, string>();
        /// <summary>
        /// Maps a reference key from the library entry to HeaderItems keyed by int; buildView turns
        /// these into hyperlinks, and references with no entry here get no link.
        /// </summary>
        private Dictionary<long, Dictionary<int, HeaderItem>> commentsMapping = new Dictionary<long, Dictionary<int, HeaderItem>>();
        
        public CommentsLibraryEditor(CommentsLibraryEntry currentCommentsLibraryEntry, Dictionary<long, Dictionary<int, HeaderItem>> commentsMapping)
        {
            InitializeComponent();
            this.currentCommentsLibraryEntry = currentCommentsLibraryEntry;
            this.commentsMapping = commentsMapping;
            dc = DataContext as RTViewModel;
            // Must run after dc is set, because buildView reads dc.DataGridComments.
            buildView(currentCommentsLibraryEntry);
        }

        /// <summary>
        /// Fills commentsCollection from the library entry, hands it to the view model, rebuilds
        /// the grid columns and sets full-row selection, the context menu and row numbering.
        /// </summary>
        private void buildView(CommentsLibraryEntry currentCommentsLibraryEntry)
        {
            BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, new Binding("CommentsCollection") { Source = dc.DataGridComments, IsAsync = true });
            paramsDataGrid.parametersDataGrid.ItemsSource = commentsCollection;

            foreach (var commentById in currentCommentsLibraryEntry.CommentsByIDs)
            {
                // Comments with null or empty text get no row, so they cannot be edited or deleted
                // here.
                if (!string.IsNullOrEmpty(commentById.Value))
                {
                    var comment = new Comment()
                    {
                        CommentValue = commentById.Value,  
                        Id = commentById.Key
                    };

                    var refByCommentID = currentCommentsLibraryEntry.GetReferencesByCommentID(commentById.Key);
                    if (refByCommentID != null)
                    {
                        // Counts every reference, including the ones skipped below for lacking a
                        // mapping entry, so this count can exceed the number of links.
                        comment.NumberOfReferences = refByCommentID.Count;
                        // Links are grouped by the string form of the mapping's int key: for a
                        // reference whose mapping is {3: h1, 5: h2}, one link goes under "3" with
                        // header h1 and one under "5" with header h2, and later references append
                        // to the same lists.
                        var links = new Dictionary<string, List<ComparisonDialogHelper.Link>>();
                        foreach (var commentReference in refByCommentID)
                        {
                            var refComment = commentReference.Value as MismatchesProfileParser.Comment;
                            // For these mismatch types the link text is "All" instead of the
                            // referencing comment's element id.
                            bool bAll = refComment.MismatchType == MismatchesProfileParser.MismatchType.DUPLICATE ||
                                refComment.MismatchType == MismatchesProfileParser.MismatchType.NON_UNIQUE_JOIN ||
                                refComment.MismatchType == MismatchesProfileParser.MismatchType.MISSING ||
                                refComment.MismatchType == MismatchesProfileParser.MismatchType.EXTRA;
                            if (!commentsMapping.ContainsKey(commentReference.Key))
                            {
                                continue;
                            }
                            foreach (var item in commentsMapping[commentReference.Key])
                            {
                                string key = item.Key.ToString();
                                if (links.ContainsKey(key))
                                {
                                    links[key].Add(new ComparisonDialogHelper.Link()
                                    {
                                        DisplayText = bAll ? "All" : refComment.ElementID,
                                        Header = item.Value
                                    });
                                }
                                else
                                {
                                    // The first link for a key creates that key's list.
                                    links.Add(key, new List<ComparisonDialogHelper.Link>()
                                    {
                                      new ComparisonDialogHelper.Link()
                                      {
                                        DisplayText = bAll ? "All" : refComment.ElementID,
                                        Header = item.Value
                                    }
                                    });
                                }
                            }
                        }
                        // Only set when references exist; otherwise the row keeps the empty
                        // dictionary that Comment starts with.
                        comment.LinksToComment = links;
                    }

                    commentsCollection.Add(comment);
                }
            }

            // The view model receives the same collection instance, so later removals from
            // commentsCollection are seen through it too.
            dc.DataGridComments.CommentsCollection = commentsCollection;
            // Cleared so that the five columns added by getColumnsAsView are the only ones, in the
            // order they are added.
            dc.DataGridComments.Columns.Clear();
            getColumnsAsView();
            paramsDataGrid.parametersDataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            // The cells' menu holds "Delete Comments", which deletes the selected rows.
            paramsDataGrid.UseScheduleContextMenu();
            DataGridBehavior.SetDisplayRowNumber(paramsDataGrid.parametersDataGrid, true);
        }

        /// <summary>
        /// Star widths are proportional and sum to 0.8, so the Id column gets 0.05 / 0.8 = 6.25% of
        /// the available width and each 0.3 template column gets 37.5%. Every column is read-only
        /// and unsortable.
        /// </summary>
        private void getColumnsAsView()
        {
            var Id = new DataGridTextColumn()
            {
                Header = "Id",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("Id"),
                Width = new DataGridLength(0.05, DataGridLengthUnitType.Star)
            };
            dc.DataGridComments.Columns.Add(Id);

            var comment = new DataGridTemplateColumn()
            {
                Header = "Comment",
                CanUserSort = false,
                IsReadOnly = true,
                Width = new DataGridLength(0.3, DataGridLengthUnitType.Star)
            };
            // Cell templates are looked up by key in this control's resources; the cast fails if a
            // key is missing.
            comment.CellTemplate = (DataTemplate)this.Resources["CommentColumn"];
            dc.DataGridComments.Columns.Add(comment);

            var LinkedTo = new DataGridTemplateColumn()
            {
                Header = "Consolidated Comments",
                CanUserSort = false,
                SortMemberPath = "ConsolidatedComments",
                Width = new DataGridLength(0.3, DataGridLengthUnitType.Star),
                IsReadOnly = true
            };
            LinkedTo.CellTemplate = (DataTemplate)this.Resources["consolidatedComments"];
            dc.DataGridComments.Columns.Add(LinkedTo);

            var NumberOfReferences = new DataGridTextColumn()
            {
                Header = "Number Of References",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("NumberOfReferences"),
                Width = new DataGridLength(0.1, DataGridLengthUnitType.Star)
            };
            dc.DataGridComments.Columns.Add(NumberOfReferences);

            // Headerless narrow column that shows the DeleteCommentColumn template on each row.
            var deleteComment = new DataGridTemplateColumn()
            {
                IsReadOnly = true,
                CanUserSort = false,
                Width = new DataGridLength(0.05, DataGridLengthUnitType.Star)
            };
            deleteComment.CellTemplate = (DataTemplate)this.Resources["DeleteCommentColumn"];
            dc.DataGridComments.Columns.Add(deleteComment);
        }

        /// <summary>
        /// Takes the row's Comment from the clicked image's DataContext and asks for confirmation
        /// only when the comment has references.
        /// </summary>
        private void DeleteCommentClick(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image is null)
                return;

            var comment = image.DataContext as Comment;
            if (comment is null)
                return;

            if (comment.NumberOfReferences > 0)
            {
                var result =
                DialogService.ShowMessage(new TaskDialogInterop.TaskDialogOptions()
                {
                    Title = "Warning",
                    Content = "This comment has " + comment.NumberOfReferences + " " + (comment.NumberOfReferences == 1 ? "reference" : "references") + ". \n" + "Are you sure want to delete the comment?",
                    CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.YesNo,
                    AllowDialogCancellation = false,
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning
                });
                if (result.Result == TaskDialogInterop.TaskDialogSimpleResult.No)
                    return;
            }
            // Only marks the comment as pending deletion; see DeleteComment.
            DeleteComment(comment);
        }

        /// <summary>
        /// Marking the preview event handled keeps the later bubbling handlers of the header button
        /// from running, and then every cell is selected.
        /// </summary>
        private void paramsDataGrid_DG_PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            paramsDataGrid.parametersDataGrid.SelectAllCells();

        }

        /// <summary>
        /// Closes without touching the library, so pending deletions and edits are dropped.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Mirrors the grid selection into each row's InSelect flag, clearing removed rows before
        /// setting added ones, and does nothing when there is no view model.
        /// </summary>
        private void paramsDataGrid_DG_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (dc is null)
                return;
            if (e.RemovedCells.Count > 0)
            {
                foreach(DataGridCellInfo item in e.RemovedCells)
                {
                    var comment = item.Item as Comment;
                    if (comment != null)
                        comment.InSelect = false;
                }
            }
            if (e.AddedCells.Count > 0)
            {
                foreach (DataGridCellInfo item in e.AddedCells)
                {
                    var comment = item.Item as Comment;
                    if (comment != null)
                        comment.InSelect = true;
                }
            }
        }

        /// <summary>
        /// Records or drops a pending edit when a comment box loses focus, comparing the bound
        /// CommentValue with the library's text for the same id.
        /// </summary>
        private void CommentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var commentBox = sender as TextBox;
            if (commentBox is null)
                return;

            var comment = commentBox.DataContext as Comment;
            if (comment is null)
                return;

            string commentInLibrary = currentCommentsLibraryEntry.GetCommentByID(comment.Id);
            if (changedComments.ContainsKey(comment.Id))
            {
                // Reverting to the library text removes the pending edit, so an unchanged comment
                // is not written back.
                if (commentInLibrary == comment.CommentValue)
                {
                    changedComments.Remove(comment.Id);
                }
                else if (!currentCommentsLibraryEntry.CommentsByIDs.Values.Contains(comment.CommentValue))
                {
                    changedComments[comment.Id] = commentBox.Text;
                }
            }
            else if(commentInLibrary != comment.CommentValue && !currentCommentsLibraryEntry.CommentsByIDs.Values.Contains(comment.CommentValue))
            {
                changedComments.Add(comment.Id, commentBox.Text);
            }
        }

        /// <summary>
        /// Deletes all selected rows after a single confirmation whose expanded info lists the id
        /// and reference count of each referenced comment.
        /// </summary>
        private void paramsDataGrid_DG_DeleteComments_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var numberOfReferencesMessage = new StringBuilder();
            // The selection is copied first because removing rows from commentsCollection changes
            // SelectedItems, which would otherwise still be enumerated.
            var selectedItems = new HashSet<Comment>();
            foreach (Comment item in paramsDataGrid.parametersDataGrid.SelectedItems)
            {
                selectedItems.Add(item);
                if(item.NumberOfReferences > 0)
                {
                    numberOfReferencesMessage.AppendLine(" id: " + item.Id + ", number of references: " + item.NumberOfReferences);
                }
            }

            // The builder is non-empty only when at least one selected comment has references, so
            // selections without references are deleted without asking.
            if (!string.IsNullOrEmpty(numberOfReferencesMessage.ToString()))
            {
                var result =
                DialogService.ShowMessage(new TaskDialogInterop.TaskDialogOptions()
                {
                    Title = "Warning",
                    Content = "These comments has references. " + "\n" + "Are you sure want to delete selected comments?",
                    CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.YesNo,
                    AllowDialogCancellation = false,
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                    ExpandedInfo = numberOfReferencesMessage.ToString()
                });
                if (result.Result == TaskDialogInterop.TaskDialogSimpleResult.No)
                    return;
            }

            foreach (Comment comment in selectedItems)
            {
                DeleteComment(comment);
            }
        }

        /// <summary>
        /// Removes the row, drops any pending edit so Apply does not rewrite a deleted comment, and
        /// records the id; the library entry is changed only in ApplyClick. The HashSet makes
        /// deleting the same id twice harmless.
        /// </summary>
        private void DeleteComment(Comment comment)
        {
            commentsCollection.Remove(comment);
            if (changedComments.ContainsKey(comment.Id))
            {
                changedComments.Remove(comment.Id);
            }
            deletedComments.Add(comment.Id);
        }

        /// <summary>
        /// With nothing pending it just closes. Otherwise any empty pending text blocks the whole
        /// apply with a warning and leaves the window open; if none is empty, the window closes
        /// first, then deletions are applied before text changes, and applyRequested is raised
        /// last.
        /// </summary>
        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            if (deletedComments.Count > 0 || changedComments.Count > 0)
            {
                if (changedComments.Values.Contains(""))
                {
                    DialogService.ReportWarning("The comment value cannot be empty", "");
                    return;
                }
                Window.GetWindow(this).Close();
                foreach (int commentID in deletedComments)
                {
                    currentCommentsLibraryEntry.DeleteComment(commentID);
                }
                foreach (var commentChange in changedComments)
                {
                    currentCommentsLibraryEntry.ChangeCommentMessage(commentChange.Key, commentChange.Value);
                }
                applyRequested?.Invoke();
            }
            else
            {
                Window.GetWindow(this).Close();
            }
        }

        /// <summary>
        /// Opens the button's context menu, placed against the button, on an ordinary click.
        /// </summary>
        private void ExpandImage_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// If changes are pending, answering Yes discards them, because the window is closed below
        /// without applying anything.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (deletedComments.Count > 0 || changedComments.Count > 0)
            {
                var result =
                DialogService.ShowMessage(new TaskDialogInterop.TaskDialogOptions()
                {
                    Title = "Warning",
                    Content = "There are changes that haven't yet been applied." + "\nDo you want to discard them and follow a link anyway?",
                    CommonButtons = TaskDialogInterop.TaskDialogCommonButtons.YesNo,
                    AllowDialogCancellation = false,
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning
                });
                if (result.Result == TaskDialogInterop.TaskDialogSimpleResult.No)
                    return;
            }
            var hyper = sender as Hyperlink;
            if (hyper is null)
                return;
            string chooseNumber = string.Empty;
            var header = hyper.Tag as HeaderItem;
            var tp = hyper.TemplatedParent as ContentPresenter;

            // Climbs the visual tree from the hyperlink's templated parent. Each TextBlock passed
            // overwrites chooseNumber with the key of its link group, so the last one reached
            // wins. The climb stops at the ItemsPresenter whose DataContext is a row Comment, or
            // at the root.
            DependencyObject parentP = tp;
            while (parentP != null && VisualTreeHelper.GetParent(parentP) != null)
            {
                parentP = VisualTreeHelper.GetParent(parentP);
                if ((parentP) is TextBlock)
                {
                    chooseNumber = (((KeyValuePair<string, List<ComparisonDialogHelper.Link>>)((TextBlock)(parentP)).DataContext).Key);
                }
                if (parentP is ItemsPresenter && ((ItemsPresenter)parentP).DataContext is Comment)
                {
                    break;
                }
            }

            // If the climb ended at the root rather than at a Comment's ItemsPresenter, nothing is
            // closed and no event is raised.
            var itemsPresenter = parentP as ItemsPresenter;
            if (itemsPresenter is null)
                return;

            // From the presenter's Border parent, climbs to the first ContentPresenter or
            // ContextMenu, which decides how the list of links is closed.
            DependencyObject popup = itemsPresenter.Parent as Border;
            while (popup != null && VisualTreeHelper.GetParent(popup) != null)
            {
                popup = VisualTreeHelper.GetParent(popup);
                if (popup is ContentPresenter || popup is ContextMenu)
                {
                    break;
                }
            }
            if (popup is ContextMenu)
            {
                ((ContextMenu)popup).IsOpen = false;
            }
            else
            {
                // For a Popup, the presenter is collapsed while the popup closes and is then made
                // visible again.
                if (popup is ContentPresenter && ((ContentPresenter)popup).Parent is Popup pp)
                {
                    itemsPresenter.Visibility = Visibility.Collapsed;
                    pp.IsOpen = false;
                }
                itemsPresenter.Visibility = Visibility.Visible;
            }
            Window.GetWindow(this).Close();
            // The group key is the string form of the mapping's int key from buildView, converted
            // back to int for ChooseNumberOfRow.
            HyperlinkClick?.Invoke(this, new RoutedEventArgsHyperlinkClick(Convert.ToInt32(chooseNumber), header));
        }
        
        /// <summary>
        /// Row model for the grid; each setter raises a change notification so bound cells update,
        /// even when the value is the same.
        /// </summary>
        public class Comment : NotifyPropertyChangedHelper, IFilterable
        {
            private string commentValue = string.Empty;
            public string CommentValue
            {
                get
                {
                    return commentValue;
                }
                set
                {
                    commentValue = value;
                    NotifyPropertyChanged(nameof(CommentValue));
                }
            }

            private int id;
            public int Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                    NotifyPropertyChanged(nameof(Id));
                }
            }

            private Dictionary<string, List<ComparisonDialogHelper.Link>> linksToComment = new Dictionary<string, List<ComparisonDialogHelper.Link>>();
            public Dictionary<string, List<ComparisonDialogHelper.Link>> LinksToComment
            {
                get
                {
                    return linksToComment;
                }
                set
                {
                    linksToComment = value;
                    NotifyPropertyChanged(nameof(LinksToComment));
                }
            }

            private int numberOfReferences;
            public int NumberOfReferences
            {
                get
                {
                    return numberOfReferences;
                }
                set
                {
                    numberOfReferences = value;
                    NotifyPropertyChanged(nameof(NumberOfReferences));
                }
            }

            private Visibility _recordVisibility = Visibility.Visible;

            public Visibility RecordVisibility
            {
                get
                {
                    return _recordVisibility;
                }
                set
                {
                    _recordVisibility = value;
                    NotifyPropertyChanged(nameof(RecordVisibility));
                }
            }

            /// <summary>
            /// Set by paramsDataGrid_DG_SelectedCellsChanged to follow whether the row is selected.
            /// </summary>
            private bool inSelect = false;
            public bool InSelect
            {
                get
                {
                    return inSelect;
                }
                set
                {
                    inSelect = value;
                    NotifyPropertyChanged(nameof(InSelect));
                }
            }
            public Comment() { }
            public Comment(int id, string commentValue)
            {
                this.Id = id;
                this.CommentValue = commentValue;
            }

            /// <summary>
            /// Matches the column name exactly and case-sensitively against "Id", "Comment" and
            /// "Number of Reference"; any other name returns null.
            /// </summary>
            public string GetFilteredValue(string columnName, HeaderItem headerItem)
            {
                string fieldValue = null;
                if (columnName.Equals("Id")) fieldValue = Id.ToString();
                else if (columnName.Equals("Comment")) fieldValue = CommentValue;
                else if (columnName.Equals("Number of Reference")) fieldValue = NumberOfReferences.ToString();

                return fieldValue;
            }

        }

        /// <summary>
        /// Signature for HyperlinkClick handlers.
        /// </summary>
        public delegate void HyperlinkClickEventHandler(object sender, RoutedEventArgsHyperlinkClick e);

        /// <summary>
        /// Carries the clicked link's group key and header out of Hyperlink_Click.
        /// </summary>
        public class RoutedEventArgsHyperlinkClick : EventArgs
        {
            public int ChooseNumberOfRow { get; private set; }
            public HeaderItem HeaderItem { get; private set; }
            public RoutedEventArgsHyperlinkClick(int chooseNumber, HeaderItem headerItem)
            {
                ChooseNumberOfRow = chooseNumber;
                HeaderItem = headerItem;
            }
        }
    }
}
