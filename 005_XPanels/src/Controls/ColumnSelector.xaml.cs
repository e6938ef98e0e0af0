/*
 * Shows a table's columns as a checklist with a tri-state header checkbox and an editable model
 * name, and reports the choice through OnFinish. The constructor wraps each field in a
 * DBColumnModel, with all but a few audit columns preselected, and works out the starting header
 * state. The header and cell checkbox handlers keep the header and the rows in step. The OK/Cancel
 * handler sets Mapping, and getSelectedDBfields then uses Mapping and the rows still selected in
 * columnList to build the new model's rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;
using XSpreadSheet.Tests;

namespace XPanels.Controls
{
    /// <summary>
    /// Interaction logic for ColumnSelector.xaml
    /// </summary>
    public partial class ColumnSelector : UserControl, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Button_Click raises this with the result dictionary as sender: "list" holds the selected
        /// fields and "name" the trimmed caption on OK, and the sender is null on cancel. It is not
        /// raised when OK is refused for an empty name.
        /// </summary>
        public event RoutedEventHandler OnFinish;
        #endregion

        #region Properties

        /// <summary>
        /// Tri-state header value: true when every column is selected, false when none is or the
        /// list is empty, and null when the selection is mixed. As an auto-property it raises
        /// nothing by itself.
        /// </summary>
        public Nullable<bool> headerChecked
        {
            get;
            set;
        }

        /// <summary>
        /// The model name given on OK; null when the dialog was cancelled.
        /// </summary>
        public string Mapping { get; private set; }

        #endregion

        #region Attributes

        /// <summary>
        /// Holds one model per field, in field order. The selection state kept here is what
        /// Button_Click and getSelectedDBfields read.
        /// </summary>
        private ObservableCollection<DBColumnModel> columnList = null;
        #endregion

        public ColumnSelector(String name, List<DBListTables.DBTableField> fields)
        {
            InitializeComponent();
            this.DataContext = this;

            tbCaption.Text = name;

            // Columns named here start unchecked and all others start checked. Matching is exact
            // and case-sensitive, so "upd_user" would start checked.
            List<String> ignoreNames = new List<string>() { "INSTANCE", "UPD_USER", "UPD_DATE", "UPD_DATETIME", "VIEW_NAME" };

            columnList = new ObservableCollection<DBColumnModel>(
                                                                    fields.Select(
                                                                                    _field =>
                                                                                        new DBColumnModel(_field
                                                                                        , (ignoreNames.IndexOf(_field.column_name) < 0)
                                                                                        )
                                                                                    ).ToList()
                                                                );

            lvColumnList.ItemsSource = columnList;

            // Example: fields ID, NAME and UPD_USER set both isTrue and isFalse, so headerChecked
            // becomes null. With no fields neither flag is set and the header falls to false.
            bool isTrue = false;
            bool isFalse = false;

            foreach (var row in columnList)
            {
                if (row.IsSelected)
                {
                    isTrue = true;
                }
                else
                {
                    isFalse = true;
                }
            }
            if (isTrue && isFalse)
            {
                headerChecked = null;
            }
            else if (isTrue)
            {
                headerChecked = true;
            }
            else
            {
                headerChecked = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<String, Object> ret_val = null;
            // Any CommandParameter other than "ok" counts as cancel and leaves ret_val null.
            if ((sender as Button).CommandParameter.ToString() == "ok")
            {
                // Returning here skips both Mapping and OnFinish, so Mapping keeps its previous
                // value.
                if (String.IsNullOrEmpty(tbCaption.Text.Trim()))
                {
                    TaskDialogInterop.TaskDialog.ShowMessage(Utils.SubActiveWindow
                                                   , "The model name cannot be empty!"
                                                   , "Information"
                                                   , TaskDialogInterop.TaskDialogCommonButtons.Close
                                                   , TaskDialogInterop.VistaTaskDialogIcon.Warning
                    );
                    return;
                }

                List<DBListTables.DBTableField> fields = columnList.Where(
                                                                            _field => _field.IsSelected
                                                                        ).Select(
                                                                            _field => _field.field
                                                                        ).ToList();
                ret_val = new Dictionary<string, object>();
                ret_val["list"] = fields;
                ret_val["name"] = tbCaption.Text.Trim();
            }

            // Mapping is set before OnFinish fires, so a handler can pass it straight to
            // getSelectedDBfields.
            Mapping = ret_val == null ? null : (string)ret_val["name"];
            if (OnFinish != null)
            {
                OnFinish(ret_val, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The rows of a new model named mapping: the model, then a field a selected column, named
        /// from the column (XPanel.makeName), typed from its data type and mapped to
        /// "table.column"; key columns are key fields. Null when cancelled.
        /// </summary>
        public List<List<DataCell>> getSelectedDBfields(string table, string mapping)
        {
            if (mapping == null) return null;
            // The first row is the model's own cell at depth 1, marked complex. Each selected
            // column then adds a depth-2 row of three cells: its name, an empty middle cell and
            // the "table.column" source.
            var rows = new List<List<DataCell>> { new List<DataCell> { new DataCell { Text = mapping, Deep = 1, IsComplex = true } } };
            foreach (DBColumnModel column in columnList.Where(c => c.IsSelected))
            {
                string type = column.field.data_type.ToLower();
                // The date/time test runs before the numeric substrings are checked. For example,
                // "smalldatetime" gives "date", "bigint" gives "decimal" through "int", and
                // "nvarchar" gives "string".
                type = type.Contains("date") || type.Contains("time") ? "date" : new[] { "int", "dec", "num", "float", "real", "money", "double" }.Any(type.Contains) ? "decimal" : "string";
                string db = table + "." + column.field.column_name;
                rows.Add(new List<DataCell> { new DataCell { Text = XPanel.makeName(column.field.column_name), Deep = 2, Tag = type, IsKeyField = column.field.key }, new DataCell(), new DataCell { Text = db } });
            }
            return rows;
        }

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void lvColumnList_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is CheckBox)
            {
            }
        }

        private void HeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var header = sender as CheckBox;
            foreach (var column in columnList)
            {
                // A null (indeterminate) header counts as unchecked, so clicking it clears every
                // row. Each row raises a change only if its value actually flips.
                column.IsSelected = header.IsChecked.GetValueOrDefault() && header.IsChecked.HasValue;
            }
        }

        private void CellCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var cell = sender as CheckBox;
            // An indeterminate cell reads as false here.
            Nullable<bool> isChecked = cell.IsChecked.GetValueOrDefault() && cell.IsChecked.HasValue;
            // If any column's selection differs from the clicked box, the header becomes
            // indeterminate; otherwise it takes the box's value. Example: with three rows, two
            // checked and one just unchecked, the header becomes null.
            foreach (var column in columnList)
            {
                if (column.IsSelected != isChecked)
                {
                    isChecked = null;
                    break;
                }
            }
            headerChecked = isChecked;

            // This call is needed because headerChecked is an auto-property and the header binding
            // would not see the new value otherwise.
            OnPropertyChanged("headerChecked");
        }
    }
}
