/*
 * Shows a lookup-like step as one GridLookup control of in and out grids under a header, and keeps
 * one slot area per grid row so that links attach to rows. Both constructors set the header height
 * and slot offset in CreateContent. A new shape is then filled with its kind's default rows, and a
 * loaded one with its saved row lists. AlignSlots then resizes the slot lists to the row counts.
 * Folding shrinks the shape to its header and turns off slot hit tests. The expanded size, the
 * fold state, the source and both row lists are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Serialization;
using XSpreadSheet;
using XSpreadSheet.Tests;

namespace CanvasLib
{
    /// <summary>
    /// A lookup-like step (lookup, loop, include, split, DB lookup ...) shown as a pair of grids:
    /// the in grid holds one named input with its expression per row, each with an in slot; the
    /// out grid lists the results, each with an out slot.
    /// </summary>
    public class ShapeGridLookup : Shape
    {
        public GridLookup content;
        public string Source;
        public event GridRowClickHandler OnRowClick;

        /// <summary>
        /// The size to return to on unfolding. Loaded values override these defaults, and
        /// SetSizeByContent changes the height.
        /// </summary>
        double expanded_height = 240;
        double expanded_width = 360;
        Visibility _visibility = Visibility.Visible;

        /// <summary>
        /// Collapsed shows the header only.
        /// </summary>
        public Visibility IsVisibile
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                // Folding changes only the height, to _head_height (20, set in CreateContent).
                // Unfolding gives back expanded_height, and the width is never touched.
                height = value == Visibility.Collapsed ? _head_height : expanded_height;
                AlignSlots();
            }
        }

        public ShapeGridLookup(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            Source = info.GetString("source");
            // The sizes are read before CreateContent, which builds the grid at them. Data without
            // these keys keeps the 240 by 360 defaults.
            if (info.ContainsKey("expanded_height")) expanded_height = info.GetDouble("expanded_height");
            if (info.ContainsKey("expanded_width")) expanded_width = info.GetDouble("expanded_width");
            CreateContent();
            // The loading path never calls Compose(type). When both saved lists are missing,
            // fillGrid leaves the grids as they were created.
            fillGrid(info.GetObject("base_data_in"), info.GetObject("base_data_out"));
            // Folding is applied last, after the rows exist, so the AlignSlots call in the setter
            // counts the loaded rows.
            if (info.ContainsKey("_visibility") && !info.GetBool("_visibility")) IsVisibile = Visibility.Collapsed;
        }

        public ShapeGridLookup(Canvas ctx, double x, double y, EShapeTypes.SubType type)
            : base(ctx, x, y)
        {
            this.type = type;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
            CreateContent();
            // A new shape gets the default rows of its kind, and AlignSlots then creates the slots
            // for them.
            content.Compose(type);
            AlignSlots();
        }

        void CreateContent()
        {
            _head_height = 20;
            // The grids' caption row sits above the first slot.
            _slotareas_top_offset = _slot_height;
            width = expanded_width;
            height = expanded_height;
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            content = new GridLookup(this, width, height - _head_height, _slot_height);
            content.OnRowClick += (s, e) => { if (OnRowClick != null) OnRowClick(this, e); };
        }

        public override void GetObjectData(CustomSerializationInfo info)
        {
            base.GetObjectData(info);
            info.Add("base_data_in", content.GetBaseDataIN());
            info.Add("base_data_out", content.GetBaseDataOUT());
            info.Add("_visibility", _visibility == Visibility.Visible);
            info.Add("expanded_height", expanded_height);
            info.Add("expanded_width", expanded_width);
            info.Add("source", Source);
        }

        /// <summary>
        /// Overridden to do nothing, so the height comes only from expanded_height, folding and
        /// SetSizeByContent, never from the slot count.
        /// </summary>
        public override void AlignHeightBySlots()
        {
        }

        /// <summary>
        /// One slot per in row and per out row, then the line ends follow them.
        /// </summary>
        internal override void AlignSlots()
        {
            // Slot areas are added or dropped at the end until each list matches its grid's row
            // count. For example, 2 in slots against 4 in rows adds 2 areas, and 5 against 3 drops
            // the last 2.
            if (content != null)
            {
                while (inSlotAreas.Count < content.getInLimit()) inSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.IN));
                while (inSlotAreas.Count > content.getInLimit()) inSlotAreas.RemoveAt(inSlotAreas.Count - 1);
                while (outSlotAreas.Count < content.getOutLimit()) outSlotAreas.Add(new DrawSlotAreaGrid(this, DrawSlotArea.slot_direction_e.OUT));
                while (outSlotAreas.Count > content.getOutLimit()) outSlotAreas.RemoveAt(outSlotAreas.Count - 1);
            }
            base.AlignSlots();
        }

        public void fillGrid(object base_data_in, object base_data_out)
        {
            var ins = base_data_in as List<List<DataCell>>;
            var outs = base_data_out as List<List<DataCell>>;
            // A call with neither list leaves the grids untouched. If only one list is missing, it
            // is passed as empty, so that grid is emptied.
            if (ins == null && outs == null) return;
            content.Compose(ins ?? new List<List<DataCell>>(), outs ?? new List<List<DataCell>>());
            AlignSlots();
        }

        /// <summary>
        /// Refills both grids with the rows of the shape's kind.
        /// </summary>
        public void RestoreToDefaultState()
        {
            content.Compose(type);
            AlignSlots();
        }

        public XSpreadSheetCtrl GetInSpreadSheetCtrl()
        {
            return content.g_in;
        }

        public SortedDictionary<int, string> GetOutVars()
        {
            return content.GetOutVars();
        }

        public SortedDictionary<int, List<string>> GetInVars()
        {
            return content.GetInVars();
        }

        /// <summary>
        /// The result names a new shape of the kind starts with, as aliases and as names.
        /// </summary>
        public static void GetDefaultOutVars(EShapeTypes.SubType type, ref List<string> aliases, ref List<string> names)
        {
            // Builds a throwaway shape on a plain Canvas, which is no IDrawingCanvas, so no unique
            // title is looked up. The names are the first cell of each of its default out rows,
            // and the aliases start as a copy of them.
            var probe = new ShapeGridLookup(new Canvas(), 0, 0, type);
            names = probe.content.GetOutmapFull().Values.Select(v => v[0]).ToList();
            aliases = new List<string>(names);
        }

        public override int GetInSlotIdx(double mx, double my)
        {
            // In slots are hit only between the left edge and the slot-area middle, and never
            // while this shape is folded or isParentCollapsed is true. Out slots below mirror this
            // on the right side.
            if (isParentCollapsed() || _visibility == Visibility.Collapsed || !(mx > x && mx < _slotAreasMiddle)) return -1;
            for (int i = 0; i < inSlotAreas.Count; i++)
                if (inSlotAreas[i].ContainFull(my)) return i;
            return -1;
        }

        public override int GetOutSlotIdx(double mx, double my)
        {
            if (isParentCollapsed() || _visibility == Visibility.Collapsed || !(mx > _slotAreasMiddle && mx < x + width)) return -1;
            for (int i = 0; i < outSlotAreas.Count; i++)
                if (outSlotAreas[i].ContainFull(my)) return i;
            return -1;
        }

        /// <summary>
        /// Top of the row relative to the shape's top edge.
        /// </summary>
        public double GetRowOffset(int idx, GridRowClickEventArgs.x_row_direction dir)
        {
            XSpreadSheetCtrl g = dir == GridRowClickEventArgs.x_row_direction.OUT ? content.g_out : content.g_in;
            // The row's position inside its grid, plus the grid's canvas top, minus the shape's y.
            // For example, a row at 40 px in a grid placed at y + 20 gives 60.
            return g.GetRowVerticalPositionPx(idx) + Canvas.GetTop(content) - y;
        }

        public void ScrollToInSlot(int idx)
        {
            content.ScrollToInRow(idx);
        }

        public void ScrollToOutSlot(int idx)
        {
            content.ScrollToOutRow(idx);
        }

        public void SetCellExpression(string value, int rowIdx, int colIdx, GridRowClickEventArgs.x_row_direction dir)
        {
            content.SetCellExpression(rowIdx, colIdx, value, dir);
        }

        public void SetExpression(string value, int idx)
        {
            content.SetExpression(value, idx);
        }

        /// <summary>
        /// Fits the height to the longer grid.
        /// </summary>
        public void SetSizeByContent()
        {
            // Header, caption-row offset, one slot per row of the longer grid plus one, and a 10
            // px margin. With a header of 20, slot height h, and 3 in and 5 out rows, this gives
            // 20 + h + 6h + 10.
            expanded_height = _head_height + _slotareas_top_offset + _slot_height * (Math.Max(content.getInLimit(), content.getOutLimit()) + 1) + 10;
            height = expanded_height;
            content.SetHeight(height - _head_height);
            AlignSlots();
        }

        /// <summary>
        /// The "settings" entry of the task the sheet belongs to.
        /// </summary>
        public bool TryToGetSettingsFromTask(out string settings)
        {
            settings = null;
            Dictionary<string, string> ds = ctx is IDrawingCanvas ? (ctx as IDrawingCanvas).GetParentTaskDataStore() : null;
            // This only reads. A sheet with no parent task store, or an absent or empty entry,
            // gives false.
            return ds != null && ds.TryGetValue("settings", out settings) && !string.IsNullOrEmpty(settings);
        }

        public override void draw()
        {
            CreateHeaderIcon();
            DrawHelper.DrawShapeWindow(this, title);
            // While folded, only the header, slot pointers, validation icon and condition are
            // drawn, and the grid is not placed on the canvas.
            if (_visibility == Visibility.Visible)
            {
                content.SetWidth(width);
                Canvas.SetLeft(content, x);
                Canvas.SetTop(content, y + _head_height);
                DrawHelper.AddToCanvas(ctx, content);
                for (int i = 0; i < inSlotAreas.Count; i++) inSlotAreas[i].draw(i);
                for (int i = 0; i < outSlotAreas.Count; i++) outSlotAreas[i].draw(i);
            }
            drawInSlotsPointers();
            drawOutSlotsPointers();
            drawValidationIcon();
            drawCondition();
        }
    }
}
