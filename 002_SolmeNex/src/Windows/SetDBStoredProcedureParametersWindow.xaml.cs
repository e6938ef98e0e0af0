/*
 * Edits, per cursor name, a map of field names to one-letter type codes in a two-column
 * spreadsheet grid, and hands the whole map back through the VarsWereSelected event. A combo box
 * lists the cursor names, and the grid shows the fields of the selected one. When the selection
 * changes, SaveToVars first writes the grid back under the cursor just left. Then the grid is
 * reset and FillFromVars loads the new cursor's fields. OK saves the current grid, raises the
 * event and closes the host; Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using XSpreadSheet;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace SolmeNex.Windows
{
    public partial class SetDBStoredProcedureParametersWindow : System.Windows.Controls.UserControl
    {
        public class VarsWereSelectedEventArgs : EventArgs
        {
            public Dictionary<string, Dictionary<string, string>> vars = new Dictionary<string, Dictionary<string, string>>();
            public VarsWereSelectedEventArgs(Dictionary<string, Dictionary<string, string>> vars)
            {
                // The empty dictionary from the field initializer is replaced by the argument, so
                // handlers receive the very object the control edited, not a copy.
                this.vars = vars;
            }
        }

        public delegate void VarsSelectedEventHandler(object sender, VarsWereSelectedEventArgs e);

        public event VarsSelectedEventHandler VarsWereSelected;

        /// <summary>
        /// Maps cursor name to a map of field name to type code; the vars constructor stores the
        /// caller's dictionary here, so SaveToVars and btnClear_Click change the caller's object
        /// directly.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> vars = new Dictionary<string, Dictionary<string, string>>();

        public SetDBStoredProcedureParametersWindow()
        {
            this.InitializeComponent();
            this.InitSpreadSheet();
        }
        public SetDBStoredProcedureParametersWindow(Dictionary<string, Dictionary<string, string>> vars)
        {
            this.InitializeComponent();
            this.InitSpreadSheet();
            this.vars = vars;
            List<string> cursors = new List<string>();
            // An empty map gets one cursor named in_out_cur so the combo box and grid have
            // something to show; since vars is the caller's object, the caller's dictionary gains
            // this entry too.
            if (vars.Count == 0)
            {
                vars.Add("in_out_cur", new Dictionary<string, string>());
            }
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in vars)
            {
                cursors.Add(pair.Key);
            }
            this.cDBCursorName.ItemsSource = cursors;
            if (cursors.Count > 0)
            {
                this.cDBCursorName.SelectedIndex = 0;
            }
            FillFromVars();
        }

        /// <summary>
        /// Sets up the Name and Type columns and a drop-down of six type codes for the Type column.
        /// </summary>
        private void InitSpreadSheet()
        {
            this.resVars.SpreadSheet.MetricCols.Limit = 2;
            this.resVars.SpreadSheet.MetricCols.SetCaption(0, "Name");
            this.resVars.SpreadSheet.MetricCols.SetCaption(1, "Type");

            this.resVars.SpreadSheet.MetricCols.SetComboBoxEnable(1, LineMetric.ComboBoxEnabledValues_Line.True);
            this.resVars.GetCellComboBox().VerticalContentAlignment = VerticalAlignment.Center;
            this.resVars.GetCellComboBox().Items.Clear();
            this.resVars.GetCellComboBox().Items.Add("I");
            this.resVars.GetCellComboBox().Items.Add("F");
            this.resVars.GetCellComboBox().Items.Add("T");
            this.resVars.GetCellComboBox().Items.Add("B");
            this.resVars.GetCellComboBox().Items.Add("S");
            this.resVars.GetCellComboBox().Items.Add("N");

            // The handler starts as null so the lambda can refer to itself and detach, which makes
            // the width setup run on the first SizeChanged only. Type gets a fixed 90 and Name the
            // rest less another 43: for a 500-wide control, Name is 500 - 90 - 43 = 367.
            SizeChangedEventHandler spreadSheetSetupHandler = null;
            spreadSheetSetupHandler = (sender, e) =>
            {
                this.resVars.SizeChanged -= spreadSheetSetupHandler;

                this.resVars.SpreadSheet.MetricCols.SetWidth(0, e.NewSize.Width - 90 - 43);
                this.resVars.SpreadSheet.MetricCols.SetWidth(1, 90);
                this.resVars.SpreadSheet.InvalidateVisual();
            };
            this.resVars.SizeChanged += spreadSheetSetupHandler;
        }
        /// <summary>
        /// Restores the column limit, captions and combo flag after Clear; the combo items and
        /// widths from InitSpreadSheet are not set again here.
        /// </summary>
        private void ResetSpreadSheet()
        {
            this.resVars.SpreadSheet.Clear();
            this.resVars.SpreadSheet.MetricCols.Limit = 2;
            this.resVars.SpreadSheet.MetricCols.SetCaption(0, "Name");
            this.resVars.SpreadSheet.MetricCols.SetCaption(1, "Type");

            this.resVars.SpreadSheet.MetricCols.SetComboBoxEnable(1, LineMetric.ComboBoxEnabledValues_Line.True);
        }

        private void cDBCursorName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The cursor being left is in RemovedItems, and its rows must be saved before
            // ResetSpreadSheet empties the grid, or the edits are lost; on a first selection
            // nothing was removed, so nothing is saved.
            if (e.RemovedItems.Count > 0)
            {
                SaveToVars(e.RemovedItems.Count > 0 ? e.RemovedItems[0] as string : "");
            }
            this.ResetSpreadSheet();
            FillFromVars();
        }
        /// <summary>
        /// Rebuilds vars[cursorName] from the grid, reading rows 0, 1, 2 and on until a row has no
        /// column 0; an empty cursorName means the selected cursor. Any exception is swallowed,
        /// leaving the entries added before it.
        /// </summary>
        private void SaveToVars(string cursorName = "")
        {
            SortedDictionary<int, string> rowFromMatrix = new SortedDictionary<int, string>();
            cursorName = cursorName == "" ? this.cDBCursorName.SelectedItem as string : cursorName;
            try
            {
                string field_name;
                string field_type;
                Regex regex = new Regex(@"^[0-9]");

                vars[cursorName].Clear();
                rowFromMatrix = this.resVars.SpreadSheet.GetRowFromMatrix(0);
                int nextRow = 1;
                while (rowFromMatrix.ContainsKey(0))
                {
                    field_name = rowFromMatrix[0];
                    // A name starting with a digit gets a tag prefix, so 1col becomes tag1col.
                    if (regex.IsMatch(field_name))
                    {
                        field_name = "tag" + field_name;
                    }
                    // A missing or empty type cell defaults to S.
                    field_type = !rowFromMatrix.ContainsKey(1) ? "S" : string.IsNullOrEmpty(rowFromMatrix[1]) ? "S" : rowFromMatrix[1];
                    // A repeated name keeps the type of its first row; the rows after it are
                    // still read.
                    if (!vars[cursorName].ContainsKey(field_name))
                    {
                        vars[cursorName].Add(field_name, field_type);
                    }
                    rowFromMatrix = this.resVars.SpreadSheet.GetRowFromMatrix(nextRow);
                    ++nextRow;
                }
            }
            catch { }
        }
        /// <summary>
        /// Loads the selected cursor's fields as name and type rows.
        /// </summary>
        private void FillFromVars()
        {
            if (this.cDBCursorName.SelectedItem == null)
            {
                return;
            }
            List<List<DataCell>> result = new List<List<DataCell>>();
            foreach (var item in vars[this.cDBCursorName.SelectedItem as string])
            {
                List<DataCell> row = new List<DataCell>();
                row.Add(new DataCell() { Text = item.Key });
                row.Add(new DataCell() { Text = item.Value });
                result.Add(row);
            }
            this.resVars.SpreadSheet.FetchSpreadSheet(result, 2, result.Count);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the entry with a new dictionary instead of clearing the old one, so any
            // other reference to the old inner dictionary keeps its fields.
            vars[this.cDBCursorName.SelectedItem as string] = new Dictionary<string, string>();
            FillFromVars();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saves the grid into the selected cursor before raising the event, so the handler
            // sees the latest edits.
            SaveToVars();
            if (this.VarsWereSelected != null)
            {
                this.VarsWereSelected(this, new VarsWereSelectedEventArgs(this.vars));
            }

            CloseMe();

        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseMe();
        }
        /// <summary>
        /// Closes the host by invoking a public method named Close on the Parent's runtime type
        /// through reflection; a null Parent or any failure in the lookup or call is swallowed and
        /// the call has no effect.
        /// </summary>
        public void CloseMe()
        {
            try
            {
                Type type = Parent.GetType();
                if (type != null)
                {
                    MethodInfo method = type.GetMethod("Close");
                    if (method != null)
                    {
                        method.Invoke(Parent, null);
                    }
                }
            }
            catch { }
        }
    }
}
