using RegressionTool.Components.Helpers;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Controls.ColumnMenu
{
    /// <summary>
    /// A UserControl which handles the Filter and sorting options of a DataGrid Column
    /// </summary>
    public partial class ColumnMenuView : UserControl
    {
        private DataGrid _ParentGrid;
        private DataGridColumn _ParentColumn;
        public SimpleColumnFilter_VM Model { get; set; }


        public ColumnMenuView() : this(new SimpleColumnFilter_VM())  {  }

        public ColumnMenuView(SimpleColumnFilter_VM filter)
        {
            Model = filter;
            InitializeComponent();
        }

        #region EventHandlers

        /// <summary>
        /// sorts the parent datagrid based on the selected column 
        /// sort direction : Ascending
        /// </summary>

        private void SortAscending(object sender, RoutedEventArgs e){
            // Uses the column's SortMemberPath, so a column without one sorts by an empty path.
            SortDataGrid(_ParentColumn.SortMemberPath, ListSortDirection.Ascending);
        }


        /// <summary>
        /// sorts the parent datagrid based on the selected column 
        /// sort direction : Descending
        /// </summary>
        private void SortDescending(object sender, RoutedEventArgs e) {
            SortDataGrid(_ParentColumn.SortMemberPath, ListSortDirection.Descending);
        }


        /// <summary>
        /// freezes the Column at the left of the parent datagrid
        /// </summary>
        private void FreezeColumn(object sender, RoutedEventArgs e) {
            // FrozenColumnCount counts columns from the left edge, so every column up to and
            // including this one is frozen; a column at DisplayIndex 2 gives a count of 3.
            _ParentGrid.FrozenColumnCount = this._ParentColumn.DisplayIndex + 1;
        }


        /// <summary>
        /// unfreezes if there are any frozen columns in the end of the parent datagrid
        /// </summary>
        private void UnfreezeColumn(object sender, RoutedEventArgs e) {
            // Clears all frozen columns at once, not only the one this menu belongs to.
            _ParentGrid.FrozenColumnCount = 0;
        }


        /// <summary>
        /// clears the FilterStatements stored in the parent datagrids ItemSource
        /// sets the RecordVisibility as Visible for all the datagrid rows
        /// </summary>
        private void ClearFiler(object sender, RoutedEventArgs e) {
            _ParentGrid.CommitEdit();                            // for the showing of a neat culumn while column is being filtered
            _ParentGrid.UnselectAllCells();                      // to reduce conflict between the filtered column and other columns
            _ParentGrid.UnselectAll();                           // to reduce conflict between the filtered column and other columns
           
            if (_ParentGrid.ItemsSource != null)
            {
                // Cast is lazy and checks each row while the loop runs, so a source holding any
                // item that is not ISimpleFilterable throws InvalidCastException partway through,
                // after earlier rows were already made visible.
                var data = this._ParentGrid.ItemsSource.Cast<ISimpleFilterable>();
                // Cast never returns null, so this check always passes.
                if (data != null)
                {
                    foreach (ISimpleFilterable model in data)
                    {                                                 
                        model.RecordVisibility = Visibility.Visible;
                    }
                }
            }

        }
        #endregion

        private void PART_ApllyFilter_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PART_CloseButton_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// sorts the parent datagrid based on the selected sort memberpath and selected sort direction
        /// clears the sort direction indicators of all the columns
        /// </summary>
        /// <param name="sortMemberPath">field name</param>
        public void SortDataGrid(string sortMemberPath, ListSortDirection sortDirection)
        {
            // Clearing first keeps only one sort active, so choosing a new column replaces the
            // previous sort instead of adding a secondary key.
            this._ParentGrid.Items.SortDescriptions.Clear();
            this._ParentGrid.Items.SortDescriptions.Add(new SortDescription(sortMemberPath, sortDirection));

            // The sort is applied on the view, so no column header arrow is set; all indicators
            // are reset to avoid showing a stale direction.
            foreach (DataGridColumn dataColumn in _ParentGrid.Columns) {
                dataColumn.SortDirection = null;
            }
        }
    }
}
