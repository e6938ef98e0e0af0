/*
 * Edits a list of key/value WorkflowParameter rows in an Xceed DataGrid and converts them to and
 * from a dictionary. Parameters holds the rows. The row handlers find an item's index in the grid
 * and then move or remove it in Parameters, so they rely on both keeping the same order. setParams
 * loads a dictionary into rows and getParams reads them back, trimming and skipping blank keys.
 * The preview key handlers move editing between the two columns and to adjacent rows, and Tab from
 * the second column of the last row appends a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;

namespace SolmeNex.Windows.WorkflowsPropertiesUniform
{
    public partial class ParametersForm : UserControl
    {
        /// <summary>
        /// True after a selection change that added a row; false after a remove, a completed move,
        /// or a selection change that added nothing. Only this class can set it.
        /// </summary>
        public static readonly DependencyProperty IsParamRowCanDeletedProperty = DependencyProperty.Register("IsParamRowCanDeleted",
             typeof(bool), typeof(ParametersForm), new UIPropertyMetadata(false));
        public bool IsParamRowCanDeleted
        {
            get { return (bool)GetValue(IsParamRowCanDeletedProperty); }
            private set { SetValue(IsParamRowCanDeletedProperty, value); }
        }


        public static readonly DependencyProperty CommandButtonsVisibilityProperty = DependencyProperty.Register("CommandButtonsVisibility",
            typeof(Visibility), typeof(ParametersForm), new UIPropertyMetadata(Visibility.Visible));
        public Visibility CommandButtonsVisibility
        {
            get { return (Visibility)GetValue(CommandButtonsVisibilityProperty); }
            set { SetValue(CommandButtonsVisibilityProperty, value); }
        }


        /// <summary>
        /// The default collection in the metadata is replaced in each instance by its own
        /// collection, so forms that never set Parameters do not share rows.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register("Parameters",
            typeof(ObservableCollection<WorkflowParameter>), typeof(ParametersForm), new UIPropertyMetadata(new ObservableCollection<WorkflowParameter> { new WorkflowParameter() }));
        public ObservableCollection<WorkflowParameter> Parameters
        {
            get { return (ObservableCollection<WorkflowParameter>)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        public ParametersForm()
        {
            InitializeComponent();
            initControls();
        }
        /// <summary>
        /// With withNoButtons true, only the add and remove buttons are collapsed.
        /// </summary>
        public ParametersForm(bool withNoButtons)
        {
            InitializeComponent();
            initControls();

            if (withNoButtons)
            {
                this.AddButton.Visibility = Visibility.Collapsed;
                this.RemoveButton.Visibility = Visibility.Collapsed;
            }
        }

        void initControls()
        {
            // A new form starts with one blank row, so the grid shows an editable line.
            this.Parameters = new ObservableCollection<WorkflowParameter> { new WorkflowParameter() };
            initParametersTable();
        }

        void initParametersTable()
        {
            this.parametersDataGrid.SelectionMode = SelectionMode.Single;
            this.parametersDataGrid.SelectionUnit = SelectionUnit.Row;


            // The key handlers use the preview events so they run before the grid's own key
            // handling.
            this.parametersDataGrid.SelectionChanged += parametersDataGrid_SelectionChanged;
            this.parametersDataGrid.PreviewKeyUp += parametersDataGrid_KeyUp;
            this.parametersDataGrid.PreviewKeyDown += parametersDataGrid_KeyDown;
        }
        void parametersDataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first selection info is checked: a row added there makes the selection
            // deletable, and an event without selection infos clears the flag.
            if (e.SelectionInfos != null && e.SelectionInfos.Count > 0)
            {
                if (e.SelectionInfos[0].AddedItems.Count > 0)
                    this.IsParamRowCanDeleted = true;
                else
                    this.IsParamRowCanDeleted = false;
            }
            else
                this.IsParamRowCanDeleted = false;
        }

        /// <summary>
        /// Removes the selected parameter after clearing the grid's current item, then clears the
        /// deletable flag even if the selection was not a WorkflowParameter.
        /// </summary>
        void btn_RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            if (this.parametersDataGrid.SelectedItem == null)
                return;

            WorkflowParameter selectedParam = this.parametersDataGrid.SelectedItem as WorkflowParameter;
            if (selectedParam != null)
            {
                this.parametersDataGrid.CurrentItem = null;
                this.parametersDataGrid.BringItemIntoView(null);

                this.Parameters.Remove(selectedParam);
            }

            this.IsParamRowCanDeleted = false;
        }

        /// <summary>
        /// Appends a blank row and selects it; with 3 rows before, the new row is index 3. The
        /// final UpdateLayout forces layout so the new row's container can be looked up at once,
        /// which the Tab handler does right after calling this.
        /// </summary>
        void _AddRow()
        {
            this.Parameters.Add(new WorkflowParameter());
            this.parametersDataGrid.CurrentItem = null;
            this.parametersDataGrid.BringItemIntoView(null);

            this.parametersDataGrid.SelectedIndex = this.Parameters.Count > 0 ? this.Parameters.Count - 1 : 0;
            this.parametersDataGrid.BringItemIntoView(this.parametersDataGrid.SelectedItem);

            this.parametersDataGrid.UpdateLayout();
        }
        /// <summary>
        /// Same steps as _AddRow but without the UpdateLayout call.
        /// </summary>
        void btn_AddRow_Click(object sender, RoutedEventArgs e)
        {
            object currentItem = this.parametersDataGrid.SelectedItem;

            this.Parameters.Add(new WorkflowParameter());
            this.parametersDataGrid.CurrentItem = null;
            this.parametersDataGrid.BringItemIntoView(null);

            this.parametersDataGrid.SelectedIndex = this.Parameters.Count > 0 ? this.Parameters.Count - 1 : 0;
            this.parametersDataGrid.BringItemIntoView(this.parametersDataGrid.SelectedItem);
        }

        /// <summary>
        /// Every key-up is marked handled, even with nothing selected, so the grid does not process
        /// key-ups itself. Arrow keys and Return move editing between cells; Tab is in the list but
        /// has no branch here, since it is handled on key-down.
        /// </summary>
        void parametersDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (this.parametersDataGrid.SelectedItem == null)
                return;
            if (e.Key == Key.Up ||
                e.Key == Key.Down ||
                e.Key == Key.Right ||
                e.Key == Key.Left ||
                e.Key == Key.Return ||
                e.Key == Key.Tab)
            {
                Key curKey = e.Key;
                if (this.parametersDataGrid.CurrentColumn == null)
                { return; }

                if (!(this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) is Row))
                { return; }

                Row selectedRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) as Row;
                if (selectedRow != null)
                {
                    Cell currentCell = selectedRow.Cells[this.parametersDataGrid.CurrentColumn.Index];
                    int currentColIdx = this.parametersDataGrid.CurrentColumn.Index;
                    int selectedItemIdx = this.parametersDataGrid.SelectedIndex;

                    // Return in the first column acts as Right; in the second it acts as Down and
                    // also resets the column to 0, so it lands on the first column of the next
                    // row.
                    if (curKey == Key.Return)
                    {
                        if (currentColIdx == 0)
                            curKey = Key.Right;
                        else
                        {
                            curKey = Key.Down;
                            currentColIdx = 0;
                        }
                    }
                    // Records that editing moved to another cell, so the Return fallback at the
                    // end does not reopen the current one.
                    bool IgnorCurCell = false;
                    // Left and Right only switch columns while the current cell is not being
                    // edited; column 0 goes to 1 and column 1 goes to 0.
                    if (curKey == Key.Right && !currentCell.IsBeingEdited)
                    {
                        if (currentColIdx == 0)
                        {
                            currentCell.EndEdit();
                            selectedRow.Cells[currentColIdx + 1].Focus();
                            selectedRow.Cells[currentColIdx + 1].BeginEdit();

                            IgnorCurCell = true;
                        }
                    }
                    else if (curKey == Key.Left && !currentCell.IsBeingEdited)
                    {
                        if (currentColIdx == 1)
                        {
                            currentCell.EndEdit();
                            selectedRow.Cells[currentColIdx - 1].Focus();
                            selectedRow.Cells[currentColIdx - 1].BeginEdit();

                            IgnorCurCell = true;

                        }
                    }
                    else if (curKey == Key.Up)
                    {
                        if (this.parametersDataGrid.SelectedIndex > 0)
                        {
                            currentCell.EndEdit();
                            Row nextRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.Items[selectedItemIdx - 1]) as Row;
                            if (nextRow != null)
                            {
                                nextRow.Cells[currentColIdx].Focus();
                                nextRow.Cells[currentColIdx].BeginEdit();
                            }

                            IgnorCurCell = true;
                        }
                    }
                    else if (curKey == Key.Down)
                    {
                        if (this.parametersDataGrid.SelectedIndex < this.parametersDataGrid.Items.Count - 1)
                        {
                            currentCell.EndEdit();
                            Row nextRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.Items[selectedItemIdx + 1]) as Row;
                            if (nextRow != null)
                            {
                                nextRow.Cells[currentColIdx].Focus();
                                nextRow.Cells[currentColIdx].BeginEdit();
                            }

                            IgnorCurCell = true;
                        }
                    }

                    // A Return that moved nowhere reopens editing on the cell it was pressed in:
                    // Return in column 1 of the last row becomes Down, finds no next row, and so
                    // begins editing column 1 again.
                    if (e.Key == Key.Return && !IgnorCurCell)
                    {
                        currentCell.Focus();
                        currentCell.BeginEdit();
                    }
                }
            }
        }
        /// <summary>
        /// Handles only Tab, marking it handled so the grid's default tab movement does not run.
        /// From column 0 it edits column 1 of the same row; from column 1 it edits column 0 of the
        /// next row.
        /// </summary>
        void parametersDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.parametersDataGrid.SelectedItem == null)
                return;

            if (e.Key == Key.Tab)
            {
                e.Handled = true;

                Key curKey = e.Key;

                if (this.parametersDataGrid.CurrentColumn == null)
                    return;
                if (!(this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) is Row))
                    return;

                Row selectedRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) as Row;
                if (selectedRow != null)
                {
                    Cell currentCell = selectedRow.Cells[this.parametersDataGrid.CurrentColumn.Index];
                    int currentColIdx = this.parametersDataGrid.CurrentColumn.Index;
                    int selectedItemIdx = this.parametersDataGrid.SelectedIndex;

                    if (currentColIdx == 0)
                    {
                        currentColIdx++;
                        Row nextRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) as Row;
                        if (nextRow != null)
                        {
                            currentCell.EndEdit();
                            nextRow.Cells[currentColIdx].Focus();
                            nextRow.Cells[currentColIdx].BeginEdit();
                        }
                    }
                    else if (currentColIdx == 1)
                    {
                        currentColIdx--;
                        // On the last row a new row is added first, so Tab keeps growing the
                        // table. With 3 rows and index 2 selected, _AddRow adds index 3, and the
                        // block below, which runs whether or not a row was added, selects 2 + 1 =
                        // 3 and makes it current so its container can be found.
                        if (this.parametersDataGrid.SelectedIndex >= this.parametersDataGrid.Items.Count - 1)
                        {
                            this._AddRow();
                        }
                        {
                            this.parametersDataGrid.SelectedIndex = selectedItemIdx + 1;
                            this.parametersDataGrid.CurrentItem = this.parametersDataGrid.SelectedItem;
                            Row nextRow = this.parametersDataGrid.GetContainerFromItem(this.parametersDataGrid.CurrentItem) as Row;
                            if (nextRow != null)
                            {
                                currentCell.EndEdit();
                                nextRow.Cells[currentColIdx].Focus();
                                nextRow.Cells[currentColIdx].BeginEdit();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the grid's current item, then builds the dictionary. Keys and values are trimmed
        /// and null counts as empty; rows with an empty key are skipped, and with withValueOnly
        /// true so are rows with an empty value. A repeated key takes the value of its last row:
        /// rows (" a ", 1) and ("a", 2) give a = 2.
        /// </summary>
        public Dictionary<string, string> getParams(bool withValueOnly = true)
        {

            this.parametersDataGrid.CurrentItem = null;
            this.parametersDataGrid.BringItemIntoView(null);

            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var param in this.Parameters)
            {
                string key = param.Key ?? "";
                string value = param.Value ?? "";
                key = key.Trim();
                value = value.Trim();

                if (string.IsNullOrEmpty(key))
                    continue;

                if (withValueOnly && string.IsNullOrEmpty(value))
                    continue;

                if (!result.ContainsKey(key))
                {
                    result.Add(key, value);
                }
                else
                {
                    result[key] = value;
                }
            }

            return result;
        }
        /// <summary>
        /// Replaces all rows with the dictionary's entries in its enumeration order, trimmed and
        /// without blank keys, and keeps at least one blank row. Distinct keys can trim to the same
        /// text, so " a" and "a" give two rows keyed a, which getParams later merges.
        /// </summary>
        public void setParams(Dictionary<string, string> _params)
        {
            this.Parameters.Clear();
            if (_params == null)
            {
                //add default empty value (to show in view)
                this.Parameters.Add(new WorkflowParameter());
            }
            else
            {
                foreach (string _key in _params.Keys)
                {
                    string key = _key;
                    string value = _params[_key];

                    if (key == null)
                        key = "";
                    if (value == null)
                        value = "";
                    key = key.Trim();
                    value = value.Trim();

                    if (string.IsNullOrEmpty(key))
                        continue;

                    {
                        this.Parameters.Add(new WorkflowParameter { Key = key, Value = value });
                    }
                }
                if (this.Parameters.Count == 0)
                {
                    //add default empty value (to show in view)
                    this.Parameters.Add(new WorkflowParameter());
                }
            }

            // The first row is selected and scrolled into view, then the current item is cleared
            // again so no row is left current.
            this.parametersDataGrid.CurrentItem = null;
            this.parametersDataGrid.BringItemIntoView(null);

            //select first row in table
            this.parametersDataGrid.SelectedIndex = 0;
            this.parametersDataGrid.BringItemIntoView(this.parametersDataGrid.SelectedItem);

            this.parametersDataGrid.CurrentItem = null;
        }

        /// <summary>
        /// Moves the selected row one place down in Parameters using its index among the grid's
        /// items, then selects the moved row and makes it current: index 2 of 4 goes to 3. On the
        /// last row it returns early without touching the deletable flag.
        /// </summary>
        void btn_moveDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.parametersDataGrid.SelectedItem == null)
                return;

            WorkflowParameter selectedParam = this.parametersDataGrid.SelectedItem as WorkflowParameter;
            if (selectedParam != null)
            {
                int curItemIdx = this.parametersDataGrid.Items.IndexOf(selectedParam);
                if (curItemIdx == this.parametersDataGrid.Items.Count - 1)
                    return;

                this.Parameters.Move(curItemIdx, curItemIdx + 1);
                this.parametersDataGrid.SelectedIndex = curItemIdx + 1;
                this.parametersDataGrid.BringItemIntoView(this.parametersDataGrid.SelectedItem);

                this.parametersDataGrid.CurrentItem = this.parametersDataGrid.SelectedItem;
            }

            this.IsParamRowCanDeleted = false;
        }
        /// <summary>
        /// Mirror of btn_moveDown_Click: index 0 returns early; otherwise the row moves to the
        /// index before it and stays selected.
        /// </summary>
        void btn_moveUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.parametersDataGrid.SelectedItem == null)
                return;

            WorkflowParameter selectedParam = this.parametersDataGrid.SelectedItem as WorkflowParameter;
            if (selectedParam != null)
            {
                int curItemIdx = this.parametersDataGrid.Items.IndexOf(selectedParam);
                if (curItemIdx == 0)
                    return;

                this.Parameters.Move(curItemIdx, curItemIdx - 1);
                this.parametersDataGrid.SelectedIndex = curItemIdx - 1;
                this.parametersDataGrid.BringItemIntoView(this.parametersDataGrid.SelectedItem);

                this.parametersDataGrid.CurrentItem = this.parametersDataGrid.SelectedItem;
            }

            this.IsParamRowCanDeleted = false;
        }
    }
}
