using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using ListItem = RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper.ListItem;

namespace RegressionTool.Components.ComparisonDialogs
{
    /// <summary>
    /// Work on the rows of the page a paged grid dialog shows, and on its summary and status grids.
    /// </summary>
    public static class PagedGrid
    {
        /// <summary>
        /// Adds the comments of the given rows to the mapping of comment ID to display index to
        /// the commented column.
        /// </summary>
        public static void AddCommentsMappings(Dictionary<long, Dictionary<int, HeaderItem>> commentsMappings, IEnumerable<ListItem> items)
        {
            foreach (var item in items)
            {
                foreach (var mapping in item.CommentsMapping)
                {
                    if (!commentsMappings.ContainsKey(mapping.Key))
                    {
                        commentsMappings[mapping.Key] = new Dictionary<int, HeaderItem>();
                    }
                    commentsMappings[mapping.Key][item.DisplayIndex] = mapping.Value;
                }
            }
        }

        /// <summary>
        /// Applies the profile's statuses and comments to the rows and rebuilds their comment links.
        /// </summary>
        public static void ApplyProfile(IEnumerable<ListItem> items, string comparisonID, MismatchesProfileParser.MismatchesProfile currentProfile)
        {
            foreach (ListItem item in items)
            {
                item.applyMismatchesProfile(comparisonID, currentProfile);
                item.LinksToComment = DelimitedComparisonMultiRowDialog.UpdateConsolidatedCommentColumn(item);
            }
        }

        /// <summary>
        /// ApplyProfile, then tells the user when reportSuccess is set.
        /// </summary>
        public static void ApplyLatestProfile(IEnumerable<ListItem> items, string comparisonID, MismatchesProfileParser.MismatchesProfile currentProfile, bool reportSuccess)
        {
            ApplyProfile(items, comparisonID, currentProfile);
            if (reportSuccess)
            {
                DialogService.ReportSuccess("Applying latest profile successfully completed", "");
            }
        }

        /// <summary>
        /// Shows a page's rows and their columns, sorted by display index, with the records checked
        /// out by the user and by others; returns whether the columns hold a key.
        /// </summary>
        internal static bool? ShowPage(ViewModel.DataGridViewModel model, DataGridView grid, ObservableCollection<ListItem> items, ResourceDictionary resources, Dictionary<string, Utils.Data> leftDataTypes, Dictionary<string, Utils.Data> rightDataTypes, Dictionary<string, int> leftElementsOrder, Dictionary<string, int> rightElementsOrder, Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> userCheckedOutRecords, Dictionary<ComparisonDialogHelper.DataRecord, ComparisonDialogHelper.DataRecord> otherUsersCheckedOutRecords)
        {
            ComparisonDialogHelper.GetColumnsAsView(items, resources, leftDataTypes, rightDataTypes, out bool? isContainsPKColumns, out ObservableCollection<DataGridColumn> columns, leftElementsOrder, rightElementsOrder);
            model.ListItems = items;
            model.Columns = columns;
            grid.parametersDataGrid.Items.SortDescriptions.Add(new SortDescription("DisplayIndex", ListSortDirection.Ascending));
            if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet && isContainsPKColumns != false)
            {
                grid.CheckOutRecordsByOtherUsersInCurrPage(otherUsersCheckedOutRecords);
                grid.CheckOutRecordsInCurrPage(userCheckedOutRecords);
            }
            grid.FitToCharacterLength();
            grid.UpdateColumnsIcons();
            return isContainsPKColumns;
        }

        /// <summary>
        /// Writes the rows' statuses and comments into the profile; false when the user cancels.
        /// A failure is thrown when throwException is set, otherwise reported.
        /// </summary>
        public static bool Apply(MismatchesProfileParser.MismatchesProfile currentProfile, string comparisonID, DataGridView grid, Dictionary<int, string> approvalStatuses, Dictionary<int, string> exceptionStatuses, MismatchesProfileParser.MismatchesProfile newMismatchesProfile, bool throwException)
        {
            try
            {
                return ComparisonDialogHelper.onApply(currentProfile, comparisonID, grid.parametersDataGrid, approvalStatuses, exceptionStatuses, newMismatchesProfile);
            }
            catch (Exception ex) when (!throwException)
            {
                DialogService.ReportException("Failed to apply changes", ex.Message, "");
                return false;
            }
        }

        /// <summary>
        /// The header items of the key (PK) columns of the grid.
        /// </summary>
        public static List<HeaderItem> PKHeaders(DataGridView grid)
        {
            return Application.Current.Dispatcher.Invoke(() => grid.parametersDataGrid.Columns.Where(x => x.Header.ToString().StartsWith("PK")).Select(x => x.GetValue(DataGridHelper.Tag) as HeaderItem).ToList());
        }

        /// <summary>
        /// Scrolls the shown page to the row with the display index, at the header's column.
        /// </summary>
        public static void ScrollTo(DataGridView grid, IEnumerable<ListItem> items, int displayIndex, HeaderItem headerItem)
        {
            grid.parametersDataGrid.ScrollIntoView(items.FirstOrDefault(x => x.DisplayIndex == displayIndex), grid.parametersDataGrid.Columns.LastOrDefault(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == headerItem));
        }

        /// <summary>
        /// Loads the statuses of the unmatched records when none are loaded or the outdated
        /// warning shows, then fills both status grids and hides the warning.
        /// </summary>
        public static void ShowStatuses(DataGrid exceptionGrid, DataGrid approvalGrid, UIElement warning, ref Dictionary<int, string> exceptionStatuses, ref Dictionary<int, string> approvalStatuses, Func<Dictionary<int, string>> loadExceptionStatuses, Func<Dictionary<int, string>> loadApprovalStatuses)
        {
            // May run off the UI thread, so the warning is read through the dispatcher.
            if (exceptionStatuses == null || Application.Current.Dispatcher.Invoke(() => warning.Visibility == Visibility.Visible))
            {
                exceptionStatuses = loadExceptionStatuses();
                approvalStatuses = loadApprovalStatuses();
            }
            var exceptionItems = StatusMetrics.ForExceptionStatuses(exceptionStatuses.Values);
            var approvalItems = StatusMetrics.ForCounts("Approved Records", "Unapproved Records", "Percentage Approved", approvalStatuses.Values.Count(x => x == "Y"), approvalStatuses.Count, true);
            Application.Current.Dispatcher.Invoke(() =>
            {
                exceptionGrid.ItemsSource = exceptionItems;
                approvalGrid.ItemsSource = approvalItems;
                warning.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Fills the comment status grid from record number to "every comment of the record is
        /// filled in", and hides the outdated warning.
        /// </summary>
        public static void ShowComments(DataGrid commentsGrid, UIElement warning, Dictionary<int, bool> commentedRecords)
        {
            var items = StatusMetrics.ForCounts("Records Commented", "Records Uncommented", "Percentage Commented", commentedRecords.Count(x => x.Value), commentedRecords.Count, false);
            Application.Current.Dispatcher.Invoke(() =>
            {
                commentsGrid.ItemsSource = items;
                warning.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Keeps a filter picked in the grid among the filters across all pages. A filter on a new
        /// column narrows the records already filtered; one replacing its column's earlier filter
        /// makes every filter run again, because the old one has already removed records.
        /// </summary>
        public static void AddAndApplyFilter(MultiColumnFilter filters, ColumnFilter filter, Action<ColumnFilter> applyFilter, Action reapplyAllFilters)
        {
            bool replace = filters.ContainsFilter(filter.ColumnName);
            filters.AddFilter(filter, replace);
            if (replace)
            {
                reapplyAllFilters();
            }
            else
            {
                applyFilter(filter);
            }
        }

        /// <summary>
        /// The records whose value in the filter's column passes it: a right record by its right
        /// line, a left-only record by its left line (values hold the value, left and right line).
        /// </summary>
        public static void FilterRecords(IEnumerable<Tuple<string, int?, int?>> values, ColumnFilter filter, out SortedSet<int> rightRecordIDs, out SortedSet<int> leftOnlyRecordIDs)
        {
            var passed = values.Where(x => filter.IsFiltered(x.Item1)).ToList();
            rightRecordIDs = new SortedSet<int>(passed.Where(x => x.Item3.HasValue).Select(x => x.Item3.Value - 1));
            leftOnlyRecordIDs = new SortedSet<int>(passed.Where(x => !x.Item3.HasValue && x.Item2.HasValue).Select(x => x.Item2.Value - 1));
        }

        /// <summary>
        /// Offers every value of the column across all pages, checked when the column's filter
        /// keeps it or the column has none.
        /// </summary>
        public static void ShowAllValues(MultiColumnFilter filters, ColumnFilterModel model, Func<IEnumerable<Tuple<string, int?, int?>>> values, Action resetFilteredRecords, Action<ColumnFilter> applyFilter)
        {
            foreach (var value in ValuesToOffer(filters, model.GetColumnHeader(), values, resetFilteredRecords, applyFilter))
            {
                model.AddFilterItem(value.Key, value.Value, false);
            }
        }

        /// <summary>
        /// The column's values across all pages and whether each is checked. A filtered column
        /// lists them with every other filter applied but not its own, so values its filter hides
        /// can be checked again; the records are then filtered by all filters again.
        /// </summary>
        public static List<KeyValuePair<string, bool>> ValuesToOffer(MultiColumnFilter filters, string columnName, Func<IEnumerable<Tuple<string, int?, int?>>> values, Action resetFilteredRecords, Action<ColumnFilter> applyFilter)
        {
            ColumnFilter filter = filters.GetColumnFilter(columnName);
            if (filter != null)
            {
                resetFilteredRecords();
                foreach (ColumnFilter other in filters.Filters.Where(x => x != filter))
                {
                    applyFilter(other);
                }
            }
            var offered = new List<KeyValuePair<string, bool>>();
            var seen = new HashSet<string>();
            foreach (var record in values() ?? Enumerable.Empty<Tuple<string, int?, int?>>())
            {
                if (seen.Add(record.Item1))
                {
                    offered.Add(new KeyValuePair<string, bool>(record.Item1, filter == null || filter.FilteredValues.Contains(record.Item1)));
                }
            }
            if (filter != null)
            {
                resetFilteredRecords();
                foreach (ColumnFilter other in filters.Filters)
                {
                    applyFilter(other);
                }
            }
            return offered;
        }

        /// <summary>
        /// Shows only the records that need review, through a Status filter across all pages.
        /// </summary>
        public static void SetDefaultFilter(DataGridView grid, MultiColumnFilter filters, Action<ColumnFilter> applyFilter)
        {
            var onlyMismatches = new ColumnFilter(new[] { "Duplicate", "Non-unique join", "Left only", "Right only", "Unmatched", "Matched within tolerance" }, "Status");
            filters.ClearFilters();
            grid.PreparationForFiltering();
            grid.ColumnsWithFilters["Status"] = FilterType.AcrossAllPages;
            filters.AddFilter(onlyMismatches);
            applyFilter(onlyMismatches);
        }

        /// <summary>
        /// Drops the column's filter across all pages once all its values are checked. When the
        /// saved filter already accepts every checked value only the filter goes; otherwise the
        /// records are computed again through clearFilter.
        /// </summary>
        public static void RemoveFilterAcrossAllPages(DataGridView grid, MultiColumnFilter filters, ColumnFilterModel model, Func<string, bool> clearFilter)
        {
            if (filters.ContainsFilter(model.GetColumnHeader()))
            {
                if (filters.GetColumnFilter(model.GetColumnHeader()).HasAllValues(model.GetCheckedValues()))
                {
                    grid.PreparationForFiltering(FilterType.None, model.Header.Column);
                    filters.RemoveFilter(model.GetColumnHeader());
                }
                else
                {
                    grid.PreparationForFiltering();
                    clearFilter(model.GetColumnHeader());
                }
                grid.ColumnsWithFilters.Remove(model.GetColumnHeader());
            }
        }

        /// <summary>
        /// Drops the column's filter across all pages and applies the remaining ones again from
        /// scratch, or shows every record from the first page when none remain; false when the
        /// column had no such filter.
        /// </summary>
        public static bool ClearFilter(MultiColumnFilter filters, string columnName, Action reapplyAllFilters, Action showAllRecords)
        {
            if (!filters.ContainsFilter(columnName))
            {
                return false;
            }
            filters.RemoveFilter(columnName);
            (filters.IsEmpty ? showAllRecords : reapplyAllFilters)();
            return true;
        }

        /// <summary>
        /// A comment edited outside the grid's own count makes the comment statistics outdated.
        /// </summary>
        public static void MarkCommentsOutdated(ref bool isOutdated, UIElement warning)
        {
            isOutdated = true;
            warning.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the given page after the page's own filters are cleared; a page before the first
        /// or past the last is only reported.
        /// </summary>
        public static void GoToPage(DataGridView grid, int pageNumber, int pagesCount, Action<int> buildViewForPage)
        {
            if (pageNumber < 0 || pageNumber >= pagesCount)
            {
                DialogService.ShowInfo(pageNumber < 0 ? "First page reached" : "Last page reached");
                return;
            }
            grid.ClearFiltersForCurrentPage(false);
            buildViewForPage(pageNumber);
        }

        /// <summary>
        /// Asks for a number in the page chooser: a page (1-based, up to maximum) in the
        /// "PageNumber" mode, the records per page in the "PerPage" mode.
        /// </summary>
        public static void ChooseNumber(int currentNumber, int maximum, string mode, Action<int> chosen)
        {
            var control = new GoToPageControl(currentNumber, maximum, mode);
            control.PageWasSelected += (s, arg) => chosen(arg.ChooseNumber);
            SolmeNex.Core.PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, new SolmeNex.Core.PopupShowConfig
            {
                caption = mode == "PerPage" ? "Change Number of Records per Page" : "Go to Page",
                content = control,
                isResizable = false,
                isMovable = false,
                isAlwaysInCenter = true,
                isWithScroller = false,
                initialHeight = 170,
                initialWidth = 320,
            });
        }

        /// <summary>
        /// "Copy Comment across Column" of a comment cell: its comment goes to the same column of
        /// every other record on the page that differs there (every record that is a duplicate or
        /// a non-unique join); an empty comment clears theirs.
        /// </summary>
        public static void CopyCommentAcrossColumn(object menuItem, DataGridView grid)
        {
            var cell = (((FrameworkElement)menuItem).TemplatedParent as ContextMenu)?.TemplatedParent as DataGridCell;
            var header = cell?.Column.GetValue(DataGridHelper.Tag) as HeaderItem;
            if (!(cell?.DataContext is ListItem clickedItem) || header == null || !clickedItem.Items.ContainsKey(header))
            {
                return;
            }
            string comment = cell.Content is TextBox editor ? editor.Text : clickedItem.Items[header].GetTrimText(clickedItem.Items[header].DisplayComment);
            foreach (ListItem item in grid.parametersDataGrid.Items.OfType<ListItem>().Where(x => x != clickedItem && x.Items.ContainsKey(header)))
            {
                var field = item.Items[header];
                if (field.State == DelimitedComparisonMultiRowDialog.PartState.REGULAR && !item.IsDuplicate && !item.IsNonUniqueJoin)
                {
                    continue;
                }
                field.DisplayComment = string.IsNullOrEmpty(comment) ? string.Empty : string.Join(":", DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture), comment, SolmeNex.Core.ZenraRel.GetUser());
                grid.updateCommentStatistic(item, header);
            }
        }

        /// <summary>
        /// A comment link of the consolidated comments column closes the menu or popup that holds
        /// it and scrolls the grid to the linked field of its record.
        /// </summary>
        public static void CommentLinkClick(object sender, DataGridView paramsDataGrid)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            var tag = link.Tag as HeaderItem;
            ContentPresenter parent = link.TemplatedParent as ContentPresenter;
            DependencyObject target = parent;

            // Walks up to the ItemsPresenter of the row whose DataContext is a ListItem, then up
            // again to its popup or context menu so it can be closed before scrolling.
            while (target != null && VisualTreeHelper.GetParent(target) != null)
            {
                target = VisualTreeHelper.GetParent(target);
                if (target is ItemsPresenter && (target as ItemsPresenter).DataContext is ListItem)
                {
                    break;
                }
            }

            ItemsPresenter itemsPresenter = target as ItemsPresenter;

            if (itemsPresenter == null) return;

            DependencyObject contentPresenter = itemsPresenter.Parent as Border;

            while (contentPresenter != null && VisualTreeHelper.GetParent(contentPresenter) != null)
            {
                contentPresenter = VisualTreeHelper.GetParent(contentPresenter);

                if (contentPresenter is ContentPresenter || contentPresenter is System.Windows.Controls.ContextMenu)
                {
                    break;
                }
            }

            if (contentPresenter is System.Windows.Controls.ContextMenu)
            {
                (contentPresenter as System.Windows.Controls.ContextMenu).IsOpen = false;
            }
            else
            {
                ContentPresenter current = contentPresenter as ContentPresenter;
                if (current != null)
                {
                    Popup popup = current.Parent as Popup;
                    if (popup != null)
                    {
                        // The presenter is hidden while the popup closes and then shown again.
                        itemsPresenter.Visibility = Visibility.Hidden;
                        popup.IsOpen = false;
                    }
                }

                itemsPresenter.Visibility = Visibility.Visible;
            }

            // Last() throws if no column carries the clicked tag. When duplicate tags exist, the last
            // matching column is used.
            paramsDataGrid.parametersDataGrid.ScrollIntoView(itemsPresenter.DataContext as ListItem, paramsDataGrid.parametersDataGrid.Columns.Where(x => x.GetValue(DataGridHelper.Tag) as HeaderItem == tag).Last());
        }

        /// <summary>
        /// A left double-click on a cell opens the single-row view of its record, unless the cell
        /// is being edited, is in the consolidated comments column or the grid selects full rows.
        /// </summary>
        public static void OpenSingleRowView(object sender, MouseButtonEventArgs e, DataGridView grid, Action<ListItem> openSingleRow)
        {
            var cell = sender as DataGridCell;
            if (cell.IsEditing || cell.Column.Header.Equals("Consolidated Comments") || grid.parametersDataGrid.SelectionUnit == DataGridSelectionUnit.FullRow) return;

            if (e.ChangedButton != MouseButton.Left) return;

            if (!(sender is DataGridCell item)) return;
            // The event is marked handled so the grid does not also process the double click.
            e.Handled = true;

            // not empty cell was clicked...
            if (!(item.DataContext is ListItem clickedItem))
                return;
            openSingleRow(clickedItem);
        }

        /// <summary>
        /// Shows the record in the single-row view, a popup whose Apply, comment edits and
        /// check-outs go to the paged dialog.
        /// </summary>
        public static void OpenSingleRow(ListItem clickedItem, string comparisonID, DataGridView grid, MismatchesProfileParser.MismatchesProfile currentProfile, Action<bool> onApplyClicked, Action<ListItem, HeaderItem> updateCommentStatus, Action<ListItem, DataGrid> checkOutRecord)
        {
            try
            {
                // The dialog is given the grid's current items, so it can reach the other rows.
                var singleRowDialog = new DelimitedComparisonSingleRowDialog(comparisonID, clickedItem, grid.parametersDataGrid.Items, currentProfile);
                singleRowDialog.onApplyPressed += (targetFileID, reportSuccess) => { onApplyClicked(reportSuccess); };
                singleRowDialog.onChangedComment += (listItem, headerItem) => { updateCommentStatus(listItem, headerItem); };
                // Check-outs made in the popup run against the popup's own data grid.
                singleRowDialog.onCheckedOut += (listItem) => { checkOutRecord(listItem, ((ComparisonResultsDialog)singleRowDialog).FindDataGridView().parametersDataGrid); };
                ResourceDictionary resources = (ResourceDictionary)Application.LoadComponent(new Uri("/RegressionTool;component/Themes/WindowsStyle.xaml", UriKind.Relative));
                Window popup = new Window()
                {
                    Title = "Single Row View",
                    Content = singleRowDialog,
                    Height = SolmeNex.Core.Utils.ActiveWindow.ActualHeight * 0.7,
                    Width = SolmeNex.Core.Utils.ActiveWindow.ActualWidth * 0.9,
                    MinHeight = 150,
                    MinWidth = 250,
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Style = (Style)resources["PopupWindowStyle"]
                };
                // The close command is bound explicitly because the window uses a custom style.
                popup.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseSingleRow));
                popup.ShowDialog();
            }
            catch (Exception e)
            {
                // Any failure while opening the view is reported and not rethrown.
                SolmeNex.Core.Utils.ReportException("Failed to open single-row view. Reason: " + e.Message);
            }
        }

        public static void CloseSingleRow(object target, ExecutedRoutedEventArgs e)
        {
            var window = target as Window;
            SystemCommands.CloseWindow(window);
            var singleview = window.Content as DelimitedComparisonSingleRowDialog;
            if (singleview != null)
                FillHandleAdorner.ClearAdorner(singleview.paramsDataGrid.parametersDataGrid);
        }

        /// <summary>
        /// Fills the summary grids from the comparison's dashboardMetrics in the run summary;
        /// false when the summary has none.
        /// </summary>
        public static bool ShowSummary(string summaryText, string testCaseId, string comparisonID, string leftFileName, string rightFileName, int leftNonUniqueJoinsCount, int rightNonUniqueJoinsCount, DataGridView paramsDataGrid, DataGrid parametersSumColumnDataGrid, DataGrid parametersSumDataGrid)
        {
            if (!summaryText.Contains("dashboardMetrics"))
            {
                return false;
            }
            JObject summaryObj = JObject.Parse(summaryText);
            JObject comparisonObject = Utils.getSummaryObjectForComparison(summaryObj, testCaseId, comparisonID, leftFileName, rightFileName);
            JObject dashboard = (JObject)comparisonObject["dashboardMetrics"];
            ObservableCollection<SumColumnsParameter> columnMetrics = paramsDataGrid.GetColumnsMetrics(dashboard);
            parametersSumColumnDataGrid.ItemsSource = columnMetrics;
            parametersSumDataGrid.ItemsSource = paramsDataGrid.getFileMetrics(comparisonObject, dashboard, leftNonUniqueJoinsCount, rightNonUniqueJoinsCount, columnMetrics[0].Unmatched);
            // Sorting by Level and then by match percentage ascending puts the worst-matching
            // columns first within each level.
            parametersSumColumnDataGrid.Items.SortDescriptions.Add(new SortDescription("Level", ListSortDirection.Ascending));
            parametersSumColumnDataGrid.Items.SortDescriptions.Add(new SortDescription("PercentMatchedFloat", ListSortDirection.Ascending));
            return true;
        }

    }
}
