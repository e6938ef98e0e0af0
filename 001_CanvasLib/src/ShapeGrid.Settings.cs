using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SolmeNex.Controls;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace CanvasLib
{
    /// <summary>
    /// Data settings of the grid (the "settings" entry of its data store, a serialized dictionary
    /// with formId, panelName, sizesGrid ...), the settings of the task the sheet belongs to, and
    /// the folding of the grid to its header.
    /// </summary>
    public partial class ShapeGrid : Shape, IDataSourceFormSource
    {
        public string GetDataSettings()
        {
            return dataStore.GetDefaultedValue("settings", null);
        }

        public void SetDataSettings(string settings)
        {
            dataStore["settings"] = settings;
        }

        public void SetDataSettings(Dictionary<string, string> settings)
        {
            SetDataSettings(WorksheetSerializer.SerializeObject(settings));
        }

        /// <summary>
        /// The data settings as a dictionary; empty when there are none.
        /// </summary>
        public Dictionary<string, string> GetDeserializedDataSettings()
        {
            string s = GetDataSettings();
            return (string.IsNullOrEmpty(s) ? null : WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(s, true)) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The "settings" entry of the task the sheet belongs to; it is kept as "settingsFromTask" in
        /// the data store until the shape is saved.
        /// </summary>
        public bool TryToGetSettingsFromTask(out string settings)
        {
            settings = null;
            Dictionary<string, string> ds = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetParentTaskDataStore() : null;
            if (ds == null || !ds.TryGetValue("settings", out settings) || string.IsNullOrEmpty(settings)) return false;
            dataStore["settingsFromTask"] = settings;
            return true;
        }

        public bool TryToUpdateTaskSettings(string settings)
        {
            return TryToUpdateTaskSettings(settings, false);
        }

        /// <summary>
        /// Writes the settings into the task the sheet belongs to; unchanged settings are written only
        /// when forced. False when the sheet belongs to no task or nothing was written.
        /// </summary>
        public bool TryToUpdateTaskSettings(string settings, bool force)
        {
            Dictionary<string, string> ds = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetParentTaskDataStore() : null;
            if (ds == null) return false;
            string old;
            if (!force && ds.TryGetValue("settings", out old) && old == settings) return false;
            ds["settings"] = settings;
            dataStore["settingsFromTask"] = settings;
            return true;
        }

        /// <summary>
        /// The request part naming the message schema of the settings, or "".
        /// </summary>
        public string getAdditionalSchema(string settingName)
        {
            Dictionary<string, string> s = getSettings(settingName);
            string schema = s == null ? null : s.GetDefaultedValue("messageSchema", null);
            return string.IsNullOrEmpty(schema) ? "" : "&schema=" + schema;
        }

        /// <summary>
        /// Rows of the grid of the same kind on the parent sheet.
        /// </summary>
        public bool TryToGetBaseDataFromParentWS(EShapeTypes.SubType type, out List<List<DataCell>> data)
        {
            data = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetParentWorkSheetBaseData(type) : null;
            return data != null && data.Count > 0;
        }

        /// <summary>
        /// The sizes of a fixed-width form: one line per field, five "~"-separated values each.
        /// </summary>
        public static List<List<DataCell>> ParseSizesGrid_ForFIXED(string sizesGrid)
        {
            var res = new List<List<DataCell>>();
            foreach (string line in (sizesGrid ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var row = line.TrimEnd('\r').Split('~').Select(v => new DataCell() { Text = v }).ToList();
                while (row.Count < 5) row.Add(new DataCell() { Text = "" });
                res.Add(row);
            }
            return res;
        }

        /// <summary>
        /// Name and value of the row whose alias is given (with or without its "|" marks).
        /// </summary>
        public bool TryGetNameAndValueByAlias(string alias, out string name, out string value)
        {
            name = value = null;
            string a = (alias ?? "").Trim('|');
            foreach (List<DataCell> row in GetSpreadSheetCtrl().GetCellsMatrix(0))
                if (row.Count > 3 && (row[3].Text ?? "").Trim('|') == a)
                {
                    name = row[0].Text;
                    value = row[2].Text;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Parameter grids and the join keys (shown as a comma list when folded) can be folded to
        /// their header.
        /// </summary>
        public bool isShapeCanMinimize()
        {
            return hasAlternativeContent || type == EShapeTypes.SubType.xInParams || type == EShapeTypes.SubType.xOutParams
                || type == EShapeTypes.SubType.xXSLTExternalParams || type == EShapeTypes.SubType.xXSLTGeneralParams || type == EShapeTypes.SubType.xGlobalVarsSource;
        }

        public Visibility IsVisibile
        {
            get { return _visibility; }
            set
            {
                // The size before folding is the one unfolding gives back.
                if (value == Visibility.Collapsed && _visibility == Visibility.Visible && height > collapsed_height)
                {
                    expanded_height = height;
                    expanded_width = width;
                }
                _visibility = value;
                ApplySizes();
                if (content != null) content.Visibility = value;
                if (value == Visibility.Collapsed)
                {
                    if (!hasAlternativeContent) height = collapsed_height;
                }
                else if (expanded_height > 0)
                {
                    height = expanded_height;
                    width = expanded_width;
                }
                AlignSlots();
                if (ctx is IDrawingCanvas) (ctx as IDrawingCanvas).Refresh();
            }
        }

        void ApplySizes()
        {
            _head_height = Sizes.head_height[_visibility];
            _toolbar_height = Sizes.toolbar_height[_visibility];
            _tab_panel_height = Sizes.tab_panel_height[_visibility];
            _slotareas_top_offset = Sizes.slotareas_top_offset[_visibility];
            _footer_height = Sizes.footer_height[_visibility];
        }

        /// <summary>
        /// Part heights of the kind; the join keys fold to a comma list of the keys.
        /// </summary>
        protected void initShape(EShapeTypes.SubType type)
        {
            hasAlternativeContent = type == EShapeTypes.SubType.xTranslatorJoinKeys;
            ApplySizes();
        }

        /// <summary>
        /// New general parameter grids start with one row per parameter.
        /// </summary>
        protected void PreFillData()
        {
            if (type == EShapeTypes.SubType.xXSLTGeneralParams)
                SetXSLTGenParamsGrid(new List<List<DataCell>>());
        }

        /// <summary>
        /// One row per general template parameter: its name, and the saved value, or else its first
        /// allowed value.
        /// </summary>
        protected void SetXSLTGenParamsGrid(List<List<DataCell>> data)
        {
            var rows = new List<List<DataCell>>();
            foreach (var p in XSLTObjects.GeneralTemplateParamsDictionary)
            {
                var saved = data.FirstOrDefault(r => r.Count > 2 && r[0].Text == p.Key.ToString());
                rows.Add(new List<DataCell>()
                {
                    new DataCell() { Text = p.Key.ToString() },
                    new DataCell() { Text = "" },
                    new DataCell() { Text = saved != null ? saved[2].Text : p.Value.AvailableValues.FirstOrDefault() }
                });
            }
            GetSpreadSheetCtrl().SpreadSheet.FetchSpreadSheet(rows, 3, rows.Count);
        }

        /// <summary>
        /// Right click on the grid offers a new row at its end.
        /// </summary>
        protected void AddRowContextMenu()
        {
            if (IsReadOnly || GetSpreadSheetCtrl() == null) return;
            MenuItem add = new MenuItem() { Header = "Add row" };
            add.Click += (s, e) =>
            {
                var sheet = GetSpreadSheetCtrl().SpreadSheet;
                sheet.InsertRow(sheet.MetricRows.Limit);
                AlignSlots();
                if (ctx is IDrawingCanvas) (ctx as IDrawingCanvas).SaveState();
            };
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(add);
            GetSpreadSheetCtrl().ContextMenu = menu;
        }

        public void RemoveRowContextMenu()
        {
            if (GetSpreadSheetCtrl() != null) GetSpreadSheetCtrl().ContextMenu = null;
        }

        void content_OnRowClick(object sender, GridRowClickEventArgs e)
        {
            if (OnRowClick != null) OnRowClick(this, e);
        }

        /// <summary>
        /// The slots follow the rows when the grid scrolls (the scroll value counts rows).
        /// </summary>
        void Grid_OnScroll(object sender, ScrollEventArgs e)
        {
            if (e.NewValue == lastOffset) return;
            lastOffset = e.NewValue;
            foreach (DrawSlotArea a in inSlotAreas.Concat(outSlotAreas))
                if (a is DrawSlotAreaGrid) (a as DrawSlotAreaGrid).scrollTopOffset = e.NewValue * _slot_height;
            AlignSlots();
            if (ctx is IDrawingCanvas) (ctx as IDrawingCanvas).Refresh();
        }

        /// <summary>
        /// A grid filled from its task's settings gets a link in its footer that fills it again from
        /// them.
        /// </summary>
        protected void drawRefresh()
        {
            string sett;
            if (IsReadOnly || _visibility != Visibility.Visible || !TryToGetSettingsFromTask(out sett)) return;
            TextBlock tb = new TextBlock() { Text = "Refresh from task", FontSize = 10, Cursor = Cursors.Hand, TextDecorations = TextDecorations.Underline };
            tb.MouseLeftButtonUp += (s, e) =>
            {
                ApplyGridFromTask(sett);
                if (ctx is IDrawingCanvas) (ctx as IDrawingCanvas).SaveState();
            };
            Canvas.SetTop(tb, y + height - 17);
            Canvas.SetLeft(tb, x + width - 110);
            ctx.AddToCanvas(tb);
        }
    }
}
