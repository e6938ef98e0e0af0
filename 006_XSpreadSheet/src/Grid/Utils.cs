/*
 * Stores per-row, per-column and per-cell display and editing settings for the spreadsheet grid,
 * plus a few event-argument types the grid raises. GenericMetrics keeps sparse LineMetric entries
 * keyed by line index, and RowMetrics and ColumnMetrics add height, width and editor lookups on
 * top of it. CellMetrics keeps CellMetric entries keyed by a single int packed from row and column
 * by ToCellIndex. Every setter reuses the existing entry or creates one on demand. Every getter
 * falls back to a caller-supplied or static default when no entry exists, so unset lines and cells
 * cost no storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// Carries one cell edit: the cell, its text before and after, its on-screen rectangle and
    /// display settings, and the outcome.
    /// </summary>
    public class CellEditEventArgs: RoutedEventArgs
    {
        // Point is the coordinate of the cell
        // (-1,-1) means newly added cell by user
        new public SPoint Point = new SPoint(-1, -1);

        public string oldValue;
        public string newValue;
        public Rect rect;
        public CellDisplaySettings cellSettings;

        /// <summary>
        /// Starts as Confirmed, so a handler has to change it explicitly for any other outcome.
        /// </summary>
        public CellEditResult result = CellEditResult.Confirmed;
    }

    /// <summary>
    /// Describes a sort request; -1 for col or row and Undefined for both states mean the value was
    /// not filled in.
    /// </summary>
    public class SortEventArgs: EventArgs
    {
        public int col = -1;
        public int row = -1;
        /// <summary>
        /// Starts false; a handler sets it to report that it took care of the sort.
        /// </summary>
        public Boolean Handled = false;
        public SortColumnState PreviouslyState = SortColumnState.Undefined;
        public SortColumnState NewState = SortColumnState.Undefined;
    }

    /// <summary>
    /// Holds the optional settings for one whole row or column; only indexes that were given a
    /// setting get an instance.
    /// </summary>
    public class LineMetric
    {
        /// <summary>
        /// Null means no editor was chosen for this line; ColumnMetrics and RowMetrics hand it back
        /// unchanged.
        /// </summary>
        public string Editor = null;

        // length
        public double length = 0;

        // flag
        public Boolean isHidden = false;


        // 3 flags for extra control of editor type

        public enum ComboBoxEnabledValues_Line { Unset, True, False, Editable = True, Enabled = True, Always = True, WhenCellEditEnabled = True, OnlyNoneOrDisabled = False };
        /// <summary>
        /// These static defaults are mutable. The field initializers read them only when an
        /// instance is built, so changing a default affects metrics created afterwards.
        /// GenericMetrics also returns the current static value for indexes that have no metric.
        /// </summary>
        public static ComboBoxEnabledValues_Line IsComboBoxEnabledDefault = ComboBoxEnabledValues_Line.Unset;
        /// <summary>
        /// Editable, Enabled, Always and WhenCellEditEnabled are aliases with the same value as
        /// True, and OnlyNoneOrDisabled is an alias of False, so comparing against any alias
        /// behaves like comparing against True or False.
        /// </summary>
        public ComboBoxEnabledValues_Line IsComboBoxEnabled = IsComboBoxEnabledDefault;

        public enum CheckBoxEnabledValues_Line { Unset, True, False };
        public static CheckBoxEnabledValues_Line IsCheckBoxEnabledDefault = CheckBoxEnabledValues_Line.Unset;
        public CheckBoxEnabledValues_Line IsCheckBoxEnabled = IsCheckBoxEnabledDefault;
        /// <summary>
        /// Text stored in the cell when the box is ticked or unticked. It starts from the
        /// SpreadSheetCanvas defaults and is overwritten by SetCheckBoxEnable.
        /// </summary>
        public String CheckBoxCheckedValue = SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue;
        public String CheckBoxUnCheckedValue = SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue;

        public enum EnumBoxEnabledValues_Line { Unset, True, False };
        public static EnumBoxEnabledValues_Line IsEnumBoxEnabledDefault = EnumBoxEnabledValues_Line.Unset;
        public EnumBoxEnabledValues_Line IsEnumBoxEnabled = IsEnumBoxEnabledDefault;

        // additional properties
        public System.Windows.Media.Brush background = null;
        /// <summary>
        /// False means editing is allowed, which matches IsEditEnabled returning true for lines
        /// without a metric.
        /// </summary>
        public Boolean IsEditDisabled = false;
        public Boolean IsIntellisenseEnabled = false;
        public Boolean XMLMode = false;

        /// <summary>
        /// Null means no scheme; GetDecorationScheme returns null both for that and for lines
        /// without a metric.
        /// </summary>
        public CodeBoxControl.Decorations.DecorationScheme DecorationScheme = null;

        /// <summary>
        /// A null caption makes GetCaption return the caller's default instead.
        /// </summary>
        public string caption = null;
    }

    /// <summary>
    /// Holds the optional settings for a single cell; CellMetrics creates one only when some
    /// setting is applied to that cell.
    /// </summary>
    public class CellMetric
    {
        /// <summary>
        /// Set only by the constructor, so the coordinates stay those the metric was created for.
        /// </summary>
        public int rowIndex { get; private set; }
        public int columnIndex { get; private set; }


        // 3 flags for extra control of editor type

        public enum ComboBoxEnabledValues_Cell { Unset, GetByRowOrCol, True, False, Always = True, Editable = True, Row = GetByRowOrCol };
        /// <summary>
        /// Unlike the line-level enums, the cell-level enums default to GetByRowOrCol rather than
        /// Unset. True, False and the Unset/GetByRowOrCol pair are distinct values, while names
        /// such as Always, Editable and Row are aliases of them.
        /// </summary>
        public static ComboBoxEnabledValues_Cell IsComboBoxEnabledDefault = ComboBoxEnabledValues_Cell.GetByRowOrCol;
        public ComboBoxEnabledValues_Cell IsComboBoxEnabled = IsComboBoxEnabledDefault;

        /// <summary>
        /// Dependent is the only value here that has no alias; On and Visible equal True, and Off
        /// and NotVisible equal False.
        /// </summary>
        public enum CheckBoxEnabledValues_Cell { Unset, GetByRowOrCol, True, False, Dependent, On = True, Visible = True, Off = False, NotVisible = False };
        public static CheckBoxEnabledValues_Cell IsCheckBoxEnabledDefault = CheckBoxEnabledValues_Cell.GetByRowOrCol;
        public CheckBoxEnabledValues_Cell IsCheckBoxEnabled = IsCheckBoxEnabledDefault;
        public String CheckBoxCheckedValue = SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue;
        public String CheckBoxUnCheckedValue = SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue;

        public enum EnumBoxEnabledValues_Cell { Unset, GetByRowOrCol, True, False, Editable = True, Disabled = False };
        public static EnumBoxEnabledValues_Cell IsEnumBoxEnabledDefault = EnumBoxEnabledValues_Cell.GetByRowOrCol;
        public EnumBoxEnabledValues_Cell IsEnumBoxEnabled = IsEnumBoxEnabledDefault;

        public System.Windows.Media.Brush background = null;
        /// <summary>
        /// Numbering starts at 1, so default(EditDisabledValues), which is 0, is not a named
        /// member. Instances avoid it because the field is initialised from IsEditDisabledDefault.
        /// Column and Row alias GetByRowOrCol, and ReadOnly and EditDisabled alias Disabled.
        /// </summary>
        public enum EditDisabledValues { GetByRowOrCol = 1, Disabled, Enabled, Column = GetByRowOrCol, Row = GetByRowOrCol, ReadOnly = Disabled, EditDisabled = Disabled }
        public static EditDisabledValues IsEditDisabledDefault = EditDisabledValues.GetByRowOrCol;
        public EditDisabledValues IsEditDisabled = IsEditDisabledDefault;
        /// <summary>
        /// Three-state: null means not set on this cell, as opposed to an explicit true or false.
        /// </summary>
        public bool? IsIntellisenseEnabled = null;
        public Boolean IsRepeat = false;

        public string Editor = null;

        public CodeBoxControl.Decorations.DecorationScheme DecorationScheme = null;

        /// <summary>
        /// The coordinates are passed to every new CellMetric by CellMetrics, matching the key
        /// built from them with ToCellIndex.
        /// </summary>
        public CellMetric(int rowIdx, int colIdx)
        {
            rowIndex = rowIdx;
            columnIndex = colIdx;
        }
    }

    /// <summary>
    /// Shared sparse store for RowMetrics and ColumnMetrics. Every lookup uses TryGetValue and
    /// falls back to a default, so missing indexes behave as lines with default settings.
    /// </summary>
    public abstract class GenericMetrics  // base class for RowMetrics & ColumnMetrics
    {
        /// <summary>
        /// Separate index of hidden lines. Hide and UnHide keep it in step with the isHidden flags.
        /// InsertItem, RemoveItem and Clear leave it alone, so its keys keep their old indexes
        /// until RefreshHiddenList rebuilds it.
        /// </summary>
        protected Dictionary<int, Boolean> hidden_list = new Dictionary<int, Boolean>();

        /// <summary>
        /// Sorted by line index, so enumeration and the shifting loops below visit lines in
        /// ascending order.
        /// </summary>
        protected SortedDictionary<int, LineMetric> metrics = new SortedDictionary<int, LineMetric>();
        public int Limit { get; set; }


        /// <summary>
        /// Leaves hidden_list untouched; it keeps its entries until RefreshHiddenList runs over the
        /// now empty metrics.
        /// </summary>
        public void Clear()
        {
            Limit = 0;
            this.metrics.Clear();
        }

        // Shift right metric by index  
        public void InsertItem(int idx, int howMany = 1)
        {
            // A new dictionary is built because keys cannot be renamed in place. For example,
            // metrics at 2 and 5 after InsertItem(3, 2) end up at 2 and 7. Any reference obtained
            // earlier from GetDefinedMetrics still points at the old dictionary.
            SortedDictionary<int, LineMetric> metrics2 = new SortedDictionary<int, LineMetric>();
            foreach (KeyValuePair<int, LineMetric> metricPair in metrics)
            {
                if (metricPair.Key < idx) metrics2.Add(metricPair.Key, metricPair.Value);
                else metrics2.Add(metricPair.Key + howMany, metricPair.Value);
            }
            // Replaces the field, so the old keys stop being visible through this instance.
            metrics = metrics2;
        }

        // Shift left metric by index
        public void RemoveItem(int idx)
        {
            // The metric at idx is dropped and the ones above it move down by one; keys 2, 3 and 5
            // after RemoveItem(3) become 2 and 4, with the old 3 discarded.
            SortedDictionary<int, LineMetric> metrics2 = new SortedDictionary<int, LineMetric>();
            foreach (KeyValuePair<int, LineMetric> metricPair in metrics)
            {
                if (metricPair.Key < idx) metrics2.Add(metricPair.Key, metricPair.Value);
                else if (metricPair.Key == idx) continue;
                else metrics2.Add(metricPair.Key - 1, metricPair.Value); // add left shifted metric 
            }

            metrics = metrics2;
        }

        /// <summary>
        /// Exposes the live dictionary rather than a copy, so callers see later Hide and UnHide
        /// changes.
        /// </summary>
        public Dictionary<int, Boolean> HiddenList => hidden_list;

        /// <summary>
        /// Rebuilds the hidden index from the isHidden flags in metrics. It is the way to line
        /// hidden_list up with the keys again after inserting or removing lines.
        /// </summary>
        public void RefreshHiddenList()
        {
            hidden_list.Clear();
            foreach (KeyValuePair<int, LineMetric> mp in metrics)
                if (mp.Value.isHidden) HiddenList.Add(mp.Key, true);
        }

        /// <summary>
        /// Updates both stores, so IsHidden, which reads only the metric, and HiddenList agree.
        /// </summary>
        public void Hide(int index)
        {
            if (hidden_list.ContainsKey(index)) hidden_list[index] = true;
            else hidden_list.Add(index, true);

            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.isHidden = true;
            else metric = new LineMetric { isHidden = true };

            // Called on both branches, so a freshly built metric is passed in under the same index
            // as an existing one.
            metrics.ApplyValue(index, metric);
        }

        /// <summary>
        /// Also creates a metric when none existed, so un-hiding an untouched index raises Count.
        /// </summary>
        public void UnHide(int index)
        {
            if (hidden_list.ContainsKey(index))
                hidden_list.Remove(index);

            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.isHidden = false;
            else metric = new LineMetric { isHidden = false };

            metrics.ApplyValue(index, metric);
        }

        /// <summary>
        /// Reads the metric flag only, not hidden_list.
        /// </summary>
        public bool IsHidden(int index)
        {
            LineMetric metric;
            if (!metrics.TryGetValue(index, out metric))
                return false;
            return metric.isHidden;
        }

        public void SetBackground(int index, System.Windows.Media.Brush bg)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.background = bg;
            else metric = new LineMetric { background = bg };
            metrics.ApplyValue(index, metric);
        }

        /// <summary>
        /// A metric whose background is null still yields defval, the same as an index with no
        /// metric.
        /// </summary>
        public System.Windows.Media.Brush GetBackground(int index, System.Windows.Media.Brush defval)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.background == null ? defval : metric.background;
            return defval;
        }

        /// <summary>
        /// Touches only lines that already have a metric; a null argument becomes Transparent.
        /// Reset lines then return Transparent from GetBackground rather than the caller's default.
        /// </summary>
        public void ResetBackground(System.Windows.Media.Brush bg = null)
        {
            if (bg == null) bg = System.Windows.Media.Brushes.Transparent;
            foreach (LineMetric val in this.metrics.Values) val.background = bg;
        }

        public void SetCaption(int index, string caption)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.caption = caption;
            else metric = new LineMetric { caption = caption };
            metrics.ApplyValue(index, metric);
        }

        public string GetCaption(int index, string defval)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.caption == null ? defval : metric.caption;
            return defval;
        }


        public void DisableEdit(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.IsEditDisabled = true;
            else metric = new LineMetric { IsEditDisabled = true };
            metrics.ApplyValue(index, metric);
        }

        public void EnableEdit(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.IsEditDisabled = false;
            else metric = new LineMetric { IsEditDisabled = false };
            metrics.ApplyValue(index, metric);
        }

        /// <summary>
        /// Lines without a metric are editable.
        /// </summary>
        public bool IsEditEnabled(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return !metric.IsEditDisabled;
            return true;
        }

        public void SetIntellisenseEnabled(int index, Boolean value)
        {
            int metricsIndex = index;
            LineMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsIntellisenseEnabled = value;
            else metric = new LineMetric { IsIntellisenseEnabled = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Lines without a metric report false.
        /// </summary>
        public bool GetIntellisenseEnabled(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.IsIntellisenseEnabled;
            return false;
        }

        public void SetDecorationScheme(int index, CodeBoxControl.Decorations.DecorationScheme value)
        {
            int metricsIndex = index;
            LineMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.DecorationScheme = value;
            else metric = new LineMetric { DecorationScheme = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        public CodeBoxControl.Decorations.DecorationScheme GetDecorationScheme(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.DecorationScheme;
            return null;
        }

        /// <summary>
        /// Falls back to the static default as read at call time, which is Unset unless it has been
        /// changed.
        /// </summary>
        public LineMetric.ComboBoxEnabledValues_Line IsComboBoxEnable(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.IsComboBoxEnabled;
            return LineMetric.IsComboBoxEnabledDefault;
        }

        public void SetComboBoxEnable(int index, LineMetric.ComboBoxEnabledValues_Line enableValue)
        {
            int metricsIndex = index;
            LineMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsComboBoxEnabled = enableValue;
            else metric = new LineMetric { IsComboBoxEnabled = enableValue };
            metrics.ApplyValue(metricsIndex, metric);
        }


        public LineMetric.CheckBoxEnabledValues_Line IsCheckboxEnable(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.IsCheckBoxEnabled;
            return LineMetric.IsCheckBoxEnabledDefault;
        }

        /// <summary>
        /// A null checked or unchecked text resets that value to the SpreadSheetCanvas default.
        /// Calling this with only an enable value therefore discards custom texts set earlier for
        /// the line.
        /// </summary>
        public void SetCheckBoxEnable(int index, LineMetric.CheckBoxEnabledValues_Line enableValue, String CheckedtValue = null, String UnCheckedtValue = null)
        {
            int metricsIndex = index;
            LineMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
            {
                metric.IsCheckBoxEnabled = enableValue;
                metric.CheckBoxCheckedValue = CheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue : CheckedtValue;
                metric.CheckBoxUnCheckedValue = UnCheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue : UnCheckedtValue;
            }
            else metric = new LineMetric
            {
                IsCheckBoxEnabled = enableValue,
                CheckBoxCheckedValue = CheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue : CheckedtValue,
                CheckBoxUnCheckedValue = UnCheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue : UnCheckedtValue
            };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Returns the SpreadSheetCanvas default for lines with no metric.
        /// </summary>
        public string GetCheckBoxCheckedValue(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.CheckBoxCheckedValue;
            return SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue;
        }

        public string GetCheckBoxUnCheckedValue(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.CheckBoxUnCheckedValue;
            return SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Changes made through it affect this store until
        /// InsertItem or RemoveItem replaces the field.
        /// </summary>
        public SortedDictionary<int, LineMetric> GetDefinedMetrics()
        {
            return metrics;
        }

        /// <summary>
        /// Stores the caller's instance itself, so later setters on this index change that same
        /// object.
        /// </summary>
        public void SetDefinedMetric(int idx, LineMetric m)
        {
            if (metrics.ContainsKey(idx))
                metrics[idx] = m;
            else metrics.Add(idx, m);
        }

        public void SetEnumBoxEnable(int index, LineMetric.EnumBoxEnabledValues_Line value)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.IsEnumBoxEnabled = value;
            else metric = new LineMetric { IsEnumBoxEnabled = value };

            metrics.ApplyValue(index, metric);
        }

        public LineMetric.EnumBoxEnabledValues_Line IsEnumBoxEnable(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.IsEnumBoxEnabled;
            return LineMetric.IsEnumBoxEnabledDefault;
        }

        /// <summary>
        /// Counts lines that have a metric, not the number of rows or columns in the sheet.
        /// </summary>
        public int Count => this.metrics.Count;
    }

    /// <summary>
    /// Adds width, XML-mode and editor settings for columns to the shared line store.
    /// </summary>
    public class ColumnMetrics : GenericMetrics
    {
        /// <summary>
        /// Row outline of a column, built from the depths of its cells when an XSD panel is
        /// fetched; used to expand and collapse the rows under a model.
        /// </summary>
        public Dictionary<int, RowTreeNode> columns = new Dictionary<int, RowTreeNode>();

        //
        // column metric 
        // 

        public double GetWidth(int col, double defval)
        {
            // A length of 0 is treated as not set and replaced by defval.
            double length = 0.0;
            LineMetric metric;
            if (!metrics.TryGetValue(col, out metric))
                length = defval;
            else
            {
                // Hidden columns return 0 before the minimum below is applied, so they take no
                // width at all.
                if (metric.isHidden)
                    return 0;
                length = metric.length == 0 ? defval : metric.length;
            }
            // Visible widths never drop below 4; a stored width of 2, or a default of 2 with no
            // metric, yields 4.
            return Math.Max(length, 4); // set MinWidth=4, button's borderline cannot be hitted and disappeared if their width are less than 4 while scaling
        }

        public void SetWidth(int col, double length)
        {
            LineMetric metric;
            if (metrics.TryGetValue(col, out metric))
                metric.length = length;
            else metric = new LineMetric { length = length };
            metrics.ApplyValue(col, metric);
        }

        public void DisableXMLMode(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.XMLMode = false;
            else metric = new LineMetric { XMLMode = false };
            metrics.ApplyValue(index, metric);
        }

        public void EnableXMLMode(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                metric.XMLMode = true;
            else metric = new LineMetric { XMLMode = true };
            metrics.ApplyValue(index, metric);
        }

        /// <summary>
        /// Columns without a metric are not in XML mode.
        /// </summary>
        public bool IsXMLModeEnabled(int index)
        {
            LineMetric metric;
            if (metrics.TryGetValue(index, out metric))
                return metric.XMLMode;
            return false;
        }

        /// <summary>
        /// Null means the column has no editor set, whether or not it has a metric.
        /// </summary>
        public string GetColumnEditor(int spColInx)
        {
            LineMetric metric;
            if (metrics.TryGetValue(spColInx, out metric))
                return metric.Editor;
            return null;
        }

        public void SetColumnEditor(int col, string value)
        {
            LineMetric metric;
            if (metrics.TryGetValue(col, out metric))
                metric.Editor = value;
            else metric = new LineMetric { Editor = value };
            metrics.ApplyValue(col, metric);
        }
    }

    /// <summary>
    /// Adds height and editor settings for rows to the shared line store.
    /// </summary>
    public class RowMetrics : GenericMetrics
    {
        //
        // row metric 
        // 
        public double GetHeight(int row, double defval)
        {
            double length = 0.0;
            LineMetric metric;
            if (!metrics.TryGetValue(row, out metric))
                length = defval;
            else
            {
                // Hidden rows return 0 before the minimum is applied.
                if (metric.isHidden) return 0;
                length = metric.length == 0 ? defval : metric.length;
            }
            // Visible heights never drop below 5; a stored height of 0 falls back to defval first,
            // so a defval of 3 still yields 5.
            return Math.Max(length, 5); // set MinHeight=5, button's borderline cannot be hitted and disappeared if their width are less than 5 while scaling
        }

        public void SetHeight(int row, double length)
        {
            LineMetric metric;
            if (metrics.TryGetValue(row, out metric))
                metric.length = length;
            else metric = new LineMetric { length = length };
            metrics.ApplyValue(row, metric);
        }

        /// <summary>
        /// Null means the row has no editor set.
        /// </summary>
        public string GetRowEditor(int spRowInx)
        {
            LineMetric metric;
            if (metrics.TryGetValue(spRowInx, out metric))
                return metric.Editor;
            return null;

        }

        public void SetRowEditor(int row, string value)
        {
            LineMetric metric;
            if (metrics.TryGetValue(row, out metric))
                metric.Editor = value;
            else metric = new LineMetric { Editor = value };
            metrics.ApplyValue(row, metric);
        }

    }

    /// <summary>
    /// Sparse per-cell store keyed by ToCellIndex. Each getter falls back to the CellMetric static
    /// defaults, or to a fixed value, for cells without a metric.
    /// </summary>
    public class CellMetrics
    {
        // key = ToCellIndex(row index, col index)
        protected SortedDictionary<int, CellMetric> metrics = new SortedDictionary<int, CellMetric>();

        //
        // cell metric
        // 

        public void SetBackground(int rowInx, int colInx, System.Windows.Media.Brush bg)
        {
            // The same packed key is used for lookup and storage, so row 2 and column 5 always go
            // to key 27.
            int metricsIndex = ToCellIndex(rowInx, colInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.background = bg;
            else metric = new CellMetric(rowInx, colInx) { background = bg };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Touches only cells that already have a metric; a null argument becomes Transparent.
        /// </summary>
        public void ResetBackground(System.Windows.Media.Brush bg = null)
        {
            if (bg == null) bg = System.Windows.Media.Brushes.Transparent;
            foreach (CellMetric val in this.metrics.Values) val.background = bg;
        }

        public void Clear()
        {
            this.metrics.Clear();
        }

        #region cell - "Is Repeat" behavior

        public void SetIsRepeat(int rowInx, int colInx, bool value)
        {
            int metricsIndex = ToCellIndex(rowInx, colInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsRepeat = value;
            else metric = new CellMetric(rowInx, colInx) { IsRepeat = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Cells without a metric are not repeated.
        /// </summary>
        public bool GetIsRepeat(int rowInx, int colInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(rowInx, colInx), out metric))
                return metric.IsRepeat;
            return false;
        }
        #endregion

        #region Intellisense

        public void SetIntellisenseEnabled(int spRowInx, int spColInx, Boolean? value)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsIntellisenseEnabled = value;
            else metric = new CellMetric(spRowInx, spColInx) { IsIntellisenseEnabled = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Cells without a metric give false, while a cell whose metric was never given a value
        /// gives null; callers see two different results for 'not set'.
        /// </summary>
        public Boolean? GetIntellisenseEnabled(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.IsIntellisenseEnabled;
            return false;
        }
        #endregion

        // decorations

        public void SetDecorationScheme(int spRowInx, int spColInx, CodeBoxControl.Decorations.DecorationScheme value)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.DecorationScheme = value;
            else metric = new CellMetric(spRowInx, spColInx) { DecorationScheme = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        public CodeBoxControl.Decorations.DecorationScheme GetDecorationScheme(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.DecorationScheme;
            return null;
        }

        /// <summary>
        /// Cells without a metric report GetByRowOrCol, the static default, not Unset.
        /// </summary>
        public CellMetric.ComboBoxEnabledValues_Cell IsComboBoxEnableToCell(int rowInx, int colInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(rowInx, colInx), out metric))
                return metric.IsComboBoxEnabled;
            return CellMetric.IsComboBoxEnabledDefault;
        }

        public CellMetric.CheckBoxEnabledValues_Cell IsCheckBoxEnableToCell(int rowInx, int colInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(rowInx, colInx), out metric))
                return metric.IsCheckBoxEnabled;
            return CellMetric.IsCheckBoxEnabledDefault;
        }

        public CellMetric.EnumBoxEnabledValues_Cell IsEnumBoxEnableToCell(int rowInx, int colInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(rowInx, colInx), out metric))
                return metric.IsEnumBoxEnabled;
            return CellMetric.IsEnumBoxEnabledDefault;
        }

        public System.Windows.Media.Brush GetBackground(int rowInx, int colInx, System.Windows.Media.Brush defval)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(rowInx, colInx), out metric))
                return metric.background == null ? defval : metric.background;
            return defval;
        }

        /// <summary>
        /// True as soon as any setter has run for the cell, even if every value was then set back
        /// to its default.
        /// </summary>
        public Boolean IsMetricSetToCell(int rowInx, int colInx)
        {
            return metrics.ContainsKey(ToCellIndex(rowInx, colInx));
        }

        /// <summary>
        /// Returns the live dictionary, ordered by packed key. For small indexes the order is
        /// (0,0), (0,1), (1,0), (1,1), (0,2), so it is not row by row.
        /// </summary>
        public SortedDictionary<int, CellMetric> GetDefinedMetrics()
        {
            return metrics;
        }

        public void SetEditDisabled(int spRowInx, int spColInx, CellMetric.EditDisabledValues disabledValue)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsEditDisabled = disabledValue;
            else metric = new CellMetric(spRowInx, spColInx) { IsEditDisabled = disabledValue };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Cells without a metric report the static default, GetByRowOrCol unless it has been
        /// changed.
        /// </summary>
        public CellMetric.EditDisabledValues GetEditDisabled(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.IsEditDisabled;
            return CellMetric.IsEditDisabledDefault;
        }

        public void SetComboBoxEnableToCell(int spRowInx, int spColInx, CellMetric.ComboBoxEnabledValues_Cell enableValue)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsComboBoxEnabled = enableValue;
            else metric = new CellMetric(spRowInx, spColInx) { IsComboBoxEnabled = enableValue };
            metrics.ApplyValue(metricsIndex, metric);
        }


        /// <summary>
        /// As with lines, a null checked or unchecked text resets that value to the
        /// SpreadSheetCanvas default, replacing any custom text set before.
        /// </summary>
        public void SetCheckBoxEnableToCell(int spRowInx, int spColInx, CellMetric.CheckBoxEnabledValues_Cell enableValue, String CheckedtValue = null, String UnCheckedtValue = null)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
            {
                metric.IsCheckBoxEnabled = enableValue;
                metric.CheckBoxCheckedValue = CheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue : CheckedtValue;
                metric.CheckBoxUnCheckedValue = UnCheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue : UnCheckedtValue;
            }
            else metric = new CellMetric(spRowInx, spColInx)
            {
                IsCheckBoxEnabled = enableValue,
                CheckBoxCheckedValue = CheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue : CheckedtValue,
                CheckBoxUnCheckedValue = UnCheckedtValue == null ? SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue : UnCheckedtValue
            };
            metrics.ApplyValue(metricsIndex, metric);
        }

        public string GetCheckBoxCheckedValue(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.CheckBoxCheckedValue;
            return SpreadSheetCanvas.CheckboxInCellCheckedDefaultValue;
        }


        public string GetCheckBoxUnCheckedValue(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.CheckBoxUnCheckedValue;
            return SpreadSheetCanvas.CheckboxInCellUnCheckedDefaultValue;
        }

        public void SetEnumBoxEnableToCell(int spRowInx, int spColInx, CellMetric.EnumBoxEnabledValues_Cell enableValue)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.IsEnumBoxEnabled = enableValue;
            else metric = new CellMetric(spRowInx, spColInx) { IsEnumBoxEnabled = enableValue };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Null means no editor was set for the cell.
        /// </summary>
        public string GetCellEditor(int spRowInx, int spColInx)
        {
            CellMetric metric;
            if (metrics.TryGetValue(ToCellIndex(spRowInx, spColInx), out metric))
                return metric.Editor;
            return null;
        }

        public void SetCellEditor(int spRowInx, int spColInx, string value)
        {
            int metricsIndex = ToCellIndex(spRowInx, spColInx);
            CellMetric metric;
            if (metrics.TryGetValue(metricsIndex, out metric))
                metric.Editor = value;
            else metric = new CellMetric(spRowInx, spColInx) { Editor = value };
            metrics.ApplyValue(metricsIndex, metric);
        }

        /// <summary>
        /// Row 5 and column 2 take the first branch, giving 25 + 5 + 2 = 32. Row 2 and column 5
        /// take the second, giving 25 + 2 = 27, so swapping the two indexes gives a different key.
        /// </summary>
        public static int ToCellIndex(int rowInx, int colInx)
        {
            // Packs row and column into one key with an elegant pairing, so each pair of
            // non-negative indexes below 46341 gets its own key. Larger indexes wrap around int
            // without an exception.
            long r = rowInx;
            // Arithmetic is done in long so the squares are computed in full before the cast.
            long c = colInx;
            long hash = r >= c ? r * r + r + c : c * c + r;
            // The unchecked cast keeps the low 32 bits instead of throwing when the value exceeds
            // int.
            return unchecked((int)hash);
        }

        #region static implementation
        /// <summary>
        /// Parses a "row-col" text rather than reversing ToCellIndex. For "3-7" it returns 3. Null
        /// input, non-numeric text and other parse failures are caught and give 0.
        /// </summary>
        public static int ToRowIndex(string cellIndex)
        {
            try
            {
                var parts = cellIndex.Split('-');
                return Convert.ToInt32(parts[0]);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// For "3-7" it returns 7. A text with no dash, such as "3", has no second part and returns
        /// 0, as do null and non-numeric input.
        /// </summary>
        public static int ToColIndex(string cellIndex)
        {
            try
            {
                var parts = cellIndex.Split('-');
                return Convert.ToInt32(parts[1]);
            }
            catch
            {
                return 0;
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs two grid points. Being a struct, it is copied whenever it is assigned or passed.
    /// </summary>
    public struct SPointPair
    {
        public SPoint from;
        public SPoint to;

        public SPointPair(SPoint from, SPoint to)
        {
            this.from = from;
            this.to = to;
        }
    }
}
