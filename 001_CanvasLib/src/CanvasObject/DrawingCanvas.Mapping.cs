/*
 * Keeps the canvas's connection lines in step with the expressions typed into shapes, opens grid
 * cells in the script bar when a grid row is clicked, and orders shapes so each comes after the
 * shapes that feed it. A shape parses its expression into references. The validator checks those
 * references against the canvas shapes and returns the ones that need a line. AlignConnections
 * then makes the lines into one target slot of the shape match that list. The row-click handlers
 * create a ScriptEditorGasket whose OnChange callback writes the edited text back to the cell and
 * rebuilds that row's connections. All of this works on the shared shapes, conns, validator and
 * script_bar.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using CanvasLib.Objects;
using CanvasLib.Controls.ScriptBar;
using XSpreadSheet.Tests;
using XSpreadSheet.Grid;
using XSpreadSheet;
using SolmeNex.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows;
using CanvasLib.DrawingCanvasPlugins;
using System.ComponentModel;
using SolmeNex.Core;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : System.Windows.Controls.Canvas, IDrawingCanvas, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the connections that feed one grid row, using rowIdx as the target slot. For a
        /// ShapeGrid the row is checked in its spreadsheet control, and for a ShapeGridLookup in
        /// its g_in grid. A hidden row returns at once and keeps whatever lines it already has.
        /// </summary>
        public void SetGridConnectionsByExpression(Shape mySel, string expression, int rowIdx)
        {
            if (mySel is ShapeGrid && (((ShapeGrid)mySel).content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(rowIdx))
                return;

            if (mySel is ShapeGridLookup && (((ShapeGridLookup)mySel).content.g_in.SpreadSheet.MetricRows.IsHidden(rowIdx)))
                return;

            List<DatagramValidator.ExpressionRefInfo> need_conns;
            var refs = mySel.parseExpression(expression);

            // Connections change only when the validator returns true, so a false result leaves
            // the row's existing lines as they are. The shape's IsReadOnly flag is passed on as
            // AlignConnections' xsltLoad argument.
            if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                AlignConnections(mySel, need_conns, rowIdx, mySel.IsReadOnly);
        }


        /// <summary>
        /// Parses the condition expression of mySel, but the lines it needs are aligned into slot 0
        /// of cond, not into mySel.
        /// </summary>
        public void SetConditionConnectionsByExpression(Shape mySel, DrawObject cond)
        {
            List<DatagramValidator.ExpressionRefInfo> need_conns;
            var refs = mySel.parseExpression(mySel.ConditionExpression);

            if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                AlignConnections(cond, need_conns, 0, mySel.IsReadOnly);
        }

        /// <summary>
        /// Picks the expressions to map from the kind of shape, and gives each expression its own
        /// target slot index on mySel. When targets is given, only existing connections coming from
        /// those shapes can be removed or matched. Lines from other sources into the slot are left
        /// alone.
        /// </summary>
        public void SetConnectionsByExpression(Shape mySel, List<Shape> targets = null)
        {
            List<DatagramValidator.ExpressionRefInfo> need_conns;

            // A ShapeGROUP maps three expressions into fixed slots: GROUP_BY into slot 0, ORDER_BY
            // into 1 and WHERE into 2. Each is validated on its own, so a failure in one clause
            // leaves the other clauses' lines unchanged.
            if (mySel is ShapeGROUP)
            {
                List<string> refs = null;
                refs = mySel.parseExpression(((ShapeGROUP)mySel).GROUP_BY);
                if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                    AlignConnections(mySel, need_conns, 0, mySel.IsReadOnly, targets);

                refs = mySel.parseExpression(((ShapeGROUP)mySel).ORDER_BY);
                if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                    AlignConnections(mySel, need_conns, 1, mySel.IsReadOnly, targets);

                refs = mySel.parseExpression(((ShapeGROUP)mySel).WHERE);
                if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                    AlignConnections(mySel, need_conns, 2, mySel.IsReadOnly, targets);
            }
            else if(mySel is IShapeMultiExpression)
            {
                List<string> refs = null;
                // Each entry in InSlotAreasInfo carries its own expression and the slot Number its
                // lines go to.
                foreach (var my_obj in ((IShapeMultiExpression)mySel).InSlotAreasInfo)
                {
                    refs = mySel.parseExpression(my_obj.Value.Expression);
                    // References to objects whose Scope is GLOBAL (compared in upper case) are
                    // dropped from the needed list. Because AlignConnections keeps only the lines
                    // that are still needed, an existing line from such an object into this slot
                    // is destroyed if it falls within targets.
                    if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                    {
                        // fix for global vars - need to remove global vars connections
                        need_conns = need_conns.Where(conn => !(conn.obj != null && conn.obj.Scope != null && conn.obj.Scope.ToUpper() == "GLOBAL")).ToList();
                        AlignConnections(mySel, need_conns, my_obj.Value.Number, mySel.IsReadOnly, targets);
                    }
                }                
            }
            else if (mySel is ShapeGridLookup)
            {
                List<string> refs = null;
                var in_vars = ((ShapeGridLookup)mySel).GetInVars();
                // The slot index is the entry's position in the in-vars collection, read through
                // ElementAt on each pass. The expression sits at index 1 of each entry's list, and
                // entries with fewer than two elements are skipped, so their slots are not
                // realigned at all.
                for (int my_idx = 0; my_idx < in_vars.Count; my_idx++)
                {
                    if (in_vars.ElementAt(my_idx).Value.Count > 1)
                    {
                        refs = mySel.parseExpression(in_vars.ElementAt(my_idx).Value[1]);
                        if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                        {
                            // fix for global vars - need to remove global vars connections
                            need_conns = need_conns.Where(conn => !(conn.obj != null && conn.obj.Scope != null && conn.obj.Scope.ToUpper() == "GLOBAL")).ToList();
                            AlignConnections(mySel, need_conns, my_idx, mySel.IsReadOnly, targets);
                        }
                    }
                }
            }
            else if (mySel is ShapeSlotPanel && ((ShapeSlotPanel)mySel).Orientation == ShapeSlotPanel.SlotPanelOrientation.Right)
            {
                List<string> refs = null;
                List<KeyValuePair<string, string>> in_vars = new List<KeyValuePair<string, string>>();   
                in_vars = ((ShapeSlotPanel)mySel).GetInVars();
                for (int my_idx = 0; my_idx < in_vars.Count; my_idx++)
                {
                    // Each in-var's Value is the expression for slot my_idx. Unlike the other
                    // branches here, references to global-scope objects are kept.
                    refs = mySel.parseExpression(in_vars[my_idx].Value);
                    if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                        AlignConnections(mySel, need_conns, my_idx, mySel.IsReadOnly, targets);
                }
            }
            else
            {
                // The default case maps the shape's single Expression into slot 0, after removing
                // references to global-scope objects.
                var refs = mySel.parseExpression(mySel.Expression);
                if (validator.ValidateConnectionsByExpression(shapes, refs, out need_conns))
                {
                    // fix for global vars - need to remove global vars connections
                    need_conns = need_conns.Where(conn => !(conn.obj != null && conn.obj.Scope != null && conn.obj.Scope.ToUpper() == "GLOBAL")).ToList();
                    AlignConnections(mySel, need_conns, 0, mySel.IsReadOnly, targets);
                }
            }
        }

        /// <summary>
        /// Makes the lines into slot rowIdx of mySel equal the needed references. Each existing
        /// line into that slot (limited to targets when given) is pushed as a removal candidate,
        /// then popped again if some needed entry has the same source object and source index. That
        /// entry is also removed from need. Afterwards need holds only the missing lines and
        /// disconn only the stale ones. Example: existing A.0 and B.2 into slot 1, with need [A.0,
        /// C.1], keeps A.0, connects C.1 and destroys B.2. The caller's need list is modified in
        /// place.
        /// </summary>
        protected void AlignConnections(DrawObject mySel, List<DatagramValidator.ExpressionRefInfo> need, int rowIdx = 0, bool xsltLoad = false, List<Shape> targets = null)
        {
            Stack<connection_t> disconn = new Stack<connection_t>();
            foreach (connection_t gr in conns)
            {
                if (gr.toObj == mySel && gr.conn.toIDX == rowIdx && (targets == null || targets.Contains(gr.fromObj)))
                {
                    disconn.Push(gr);
                    // The search runs backwards so RemoveAt does not shift entries still to be
                    // checked. Only one matching entry is removed per existing line, so a
                    // duplicate reference stays in need and connect is still called for it.
                    for (int i = need.Count - 1; i >= 0; i--)
                    {
                        if (need[i].obj == gr.fromObj && need[i].idx == gr.conn.fromIDX)
                        {
                            need.RemoveAt(i);
                            disconn.Pop();
                            break;
                        }
                    }
                }
            }
            // New lines are created before stale ones are destroyed, and the canvas is redrawn
            // once at the end.
            foreach (var el in need)
                connect(el.obj, mySel, el.idx, rowIdx, xsltLoad, true);

            foreach (var el in disconn)
                destroyConnection(el.conn);

            Refresh();
        }

        /// <summary>
        /// Handles clicks on rows of a lookup grid, where e.dir tells whether the out grid (g_out)
        /// or the in grid (g_in) was clicked. While the script bar is editing, a Ctrl-click pastes
        /// a reference of the form ":title.var:" into the script, and any other click finishes the
        /// edit.
        /// </summary>
        private void ShapeGridLookup_OnRowClick(object sender, GridRowClickEventArgs e)
        {
            if (e.dir == GridRowClickEventArgs.x_row_direction.OUT)
            {
                // In the out direction a click during editing only pastes or finishes; the clicked
                // cell is not opened.
                if (script_bar.IsEditProgress == true)
                {
                    if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        script_bar.PasteVar(":" + (sender as ShapeGridLookup).title + "." + e.var_name + ":");
                    else
                        FinishScriptEdit();
                }
                else
                {
                    if (e.expression == null)
                        e.expression = "";
                    // The gasket binds the script bar to this cell: it remembers the owner shape,
                    // the row as slotIdx, the column and the direction, so edits in the bar can be
                    // routed back here.
                    ScriptEditorGasket scb = new ScriptEditorGasket() { ScriptValue = e.expression, owner = sender as Shape, slotIdx = e.rowIdx, colIdx = e.colIdx, direction = ScriptEditorGasket.x_row_direction.OUT };

                    // When the script bar's text changes, the handler writes it into the cell and
                    // rebuilds that row's connections. It then refocuses the shape and highlights
                    // the out lines leaving the row. It does nothing while the grid's own cell
                    // editor is active.
                    scb.OnChange += delegate (ScriptEditorGasket obj, RoutedEventArgs arg)
                    {
                        if ((sender as ShapeGridLookup).content.g_out.IsEditProgress == true)
                            return;

                        (sender as ShapeGridLookup).SetCellExpression(obj.ScriptValue, e.rowIdx, e.colIdx, e.dir);
                        SetGridConnectionsByExpression(sender as ShapeGridLookup, obj.ScriptValue, e.rowIdx);
                        unHighLightAll();
                        _focusShape(sender as ShapeGridLookup);
                        var cs = (sender as ShapeGridLookup).outSlots.Where((DrawLine d) => d.fromIDX == e.rowIdx);
                        foreach (var el in cs)
                        {
                            highLight(el, "OUT");
                        }
                    };

                    // Editing defaults to allowed, and any exception from IsCellEditEnabled is
                    // swallowed, which leaves it allowed.
                    bool isEditEnabled = true;
                    try
                    {
                        isEditEnabled = (sender as ShapeGridLookup).content.g_out.SpreadSheet.IsCellEditEnabled(e.rowIdx, e.colIdx);
                    }
                    catch { }
                    scb.isEditEnabled = isEditEnabled;

                    SetScriptGasket(scb);
                    // A double-click on an editable shape starts editing in the script bar, unless
                    // the cell has its own editor or editing is disabled. A single click, or any
                    // click on a read-only shape, only focuses the shape and highlights the row's
                    // lines.
                    if (e.isDblClick && (sender as ShapeGridLookup).IsReadOnly == false)
                    {
                        if (!e.hasCellEditor)
                        {
                            if(isEditEnabled == true)
                                script_bar.StartEdit();
                        }
                        Refresh();
                    }
                    else
                    {
                        unHighLightAll();
                        _focusShape(sender as ShapeGridLookup);
                        var cs = (sender as ShapeGridLookup).outSlots.Where((DrawLine d) => d.fromIDX == e.rowIdx);
                        foreach (var el in cs)
                            highLight(el, "OUT");
                    }
                }
            }
            else
            if (e.dir == GridRowClickEventArgs.x_row_direction.IN)
            {
                // Unlike the out direction, handling goes on after pasting or finishing, so the
                // clicked in-cell is still opened in the script bar.
                if (script_bar.IsEditProgress == true)
                {
                    if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        script_bar.PasteVar(":" + (sender as ShapeGridLookup).title + "." + e.var_name + ":");
                    else
                        FinishScriptEdit();
                }

                if (e.expression == null)
                    e.expression = "";
                ScriptEditorGasket scb = new ScriptEditorGasket() { ScriptValue = e.expression, owner = sender as Shape, slotIdx = e.rowIdx, colIdx = e.colIdx, direction = ScriptEditorGasket.x_row_direction.IN };

                // Like the out handler, but it checks the in grid's editor and highlights the in
                // lines that end at the row.
                scb.OnChange += delegate (ScriptEditorGasket obj, RoutedEventArgs arg)
                {
                    if ((sender as ShapeGridLookup).content.g_in.IsEditProgress == true)
                        return;

                    (sender as ShapeGridLookup).SetCellExpression(obj.ScriptValue, e.rowIdx, e.colIdx, e.dir);
                    SetGridConnectionsByExpression(sender as ShapeGridLookup, obj.ScriptValue, e.rowIdx);
                    unHighLightAll();
                    _focusShape(sender as ShapeGridLookup);
                    var cs = (sender as ShapeGridLookup).inSlots.Where((DrawLine d) => d.toIDX == e.rowIdx);
                    foreach (var el in cs)
                    {
                        highLight(el, "IN");
                    }
                };

                bool isEditEnabled = true;
                try
                {
                    isEditEnabled = (sender as ShapeGridLookup).content.g_in.SpreadSheet.IsCellEditEnabled(e.rowIdx, e.colIdx);
                }
                catch { }
                scb.isEditEnabled = isEditEnabled;

                SetScriptGasket(scb);
                if (e.isDblClick && (sender as ShapeGridLookup).IsReadOnly == false)
                {
                    if (!e.hasCellEditor)
                    {
                        if (isEditEnabled == true)
                            script_bar.StartEdit();
                    }
                    Refresh();
                }
                else
                {
                    unHighLightAll();
                    _focusShape(sender as ShapeGridLookup);
                    var cs = (sender as ShapeGridLookup).inSlots.Where((DrawLine d) => d.toIDX == e.rowIdx);
                    foreach (var el in cs)
                        highLight(el, "IN");
                }
            }
        }

        /// <summary>
        /// Raises ShapeFocused for any sender before the type check, so a sender that is not a
        /// ShapeGrid is still reported but nothing more happens. Out rows are handled only when
        /// they have a non-empty alias.
        /// </summary>
        private void ShapeGrid_OnRowClick(object sender, GridRowClickEventArgs e)
        {
            if (ShapeFocused != null)
                ShapeFocused(this, (IShape)sender);
            if (!(sender is ShapeGrid))
                return;

            ShapeGrid shapeGrid = (ShapeGrid)sender;
            if (e.dir == GridRowClickEventArgs.x_row_direction.OUT && e.alias != "")
            {
                if (script_bar.IsEditProgress == true)
                {
                    // During editing a Ctrl-click pastes the row's alias as it stands, and other
                    // clicks finish the edit. Either way, handling goes on and the row is opened
                    // in the script bar.
                    if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                        script_bar.PasteVar(e.alias);
                    else
                        FinishScriptEdit();

                }
                else
                {
                    unHighLightAll();
                    _focusShape(shapeGrid);
                    var cs = shapeGrid.outSlots.Where((DrawLine d) => d.fromIDX == e.rowIdx);
                    foreach (var el in cs)
                        highLight(el, "OUT");
                }

                var scb = new ScriptEditorGasket() { ScriptValue = e.expression, owner = shapeGrid, slotIdx = e.rowIdx, colIdx = e.colIdx };

                // Edits to an out cell change only the cell text. Connections are not rebuilt,
                // because out rows feed other shapes rather than receive lines.
                scb.OnChange += delegate (ScriptEditorGasket obj, RoutedEventArgs arg)
                {
                    if (shapeGrid.GetSpreadSheetCtrl().IsEditProgress == true)
                        return;

                    shapeGrid.SetCellExpression(obj.ScriptValue, e.rowIdx, e.colIdx);
                    unHighLightAll();
                    _focusShape(shapeGrid);
                    var cs = shapeGrid.outSlots.Where((DrawLine d) => d.fromIDX == e.rowIdx);
                    foreach (var el in cs)
                    {
                        highLight(el, "OUT");
                    }
                };

                bool isEditEnabled = true;
                try
                {
                    isEditEnabled = shapeGrid.GetSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(e.rowIdx, e.colIdx);
                }
                catch { }
                scb.isEditEnabled = isEditEnabled;

                SetScriptGasket(scb);
                // The script bar's decoration scheme changes only when the cell has a custom
                // scheme, so otherwise the scheme already set on the bar stays.
                if (shapeGrid.GetSpreadSheetCtrl().getCustomCellDecorationScheme(e.rowIdx, e.colIdx) != null)
                    script_bar.DecorationScheme = shapeGrid.GetSpreadSheetCtrl().getCustomCellDecorationScheme(e.rowIdx, e.colIdx);

                // Here a double-click starts editing whenever the cell has no editor of its own.
                // Neither the shape's IsReadOnly nor isEditEnabled is checked.
                if (e.isDblClick)
                {
                    if (!e.hasCellEditor)
                        script_bar.StartEdit();
                    Refresh();

                }
            }
            else
            if (e.dir == GridRowClickEventArgs.x_row_direction.IN)
            {
                if (e.expression == null)
                    e.expression = "";
                ScriptEditorGasket scb = new ScriptEditorGasket() { ScriptValue = e.expression, owner = shapeGrid, slotIdx = e.rowIdx, colIdx = e.colIdx };

                // Column 1 holds the row's mapping expression: editing it sets the row expression
                // and rebuilds the row's incoming connections. Edits to any other column only
                // change that cell's text.
                if (e.colIdx == 1)
                {
                    scb.OnChange += delegate (ScriptEditorGasket obj, RoutedEventArgs arg)
                    {
                        if (shapeGrid.GetSpreadSheetCtrl().IsEditProgress == true)
                            return;

                        shapeGrid.SetExpression(obj.ScriptValue, e.rowIdx);
                        SetGridConnectionsByExpression(shapeGrid, obj.ScriptValue, e.rowIdx);
                        unHighLightAll();
                        _focusShape(shapeGrid);
                        var cs = shapeGrid.inSlots.Where((DrawLine d) => d.toIDX == e.rowIdx);
                        foreach (var el in cs)
                        {
                            highLight(el, "IN");
                        }
                    };
                }
                else
                {
                    scb.OnChange += delegate (ScriptEditorGasket obj, RoutedEventArgs arg)
                    {
                        if (shapeGrid.GetSpreadSheetCtrl().IsEditProgress == true)
                            return;

                        shapeGrid.SetCellExpression(obj.ScriptValue, e.rowIdx, e.colIdx);
                        unHighLightAll();
                        _focusShape(shapeGrid);
                        var cs = shapeGrid.inSlots.Where((DrawLine d) => d.toIDX == e.rowIdx);
                        foreach (var el in cs)
                        {
                            highLight(el, "IN");
                        }
                    };
                }

                bool isEditEnabled = true;
                try
                {
                    isEditEnabled = shapeGrid.GetSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(e.rowIdx, e.colIdx);
                }
                catch { }
                scb.isEditEnabled = isEditEnabled;

                SetScriptGasket(scb);
                if (e.isDblClick)
                {
                    if (!e.hasCellEditor)
                        script_bar.StartEdit();
                    Refresh();

                }
                else
                {
                    unHighLightAll();
                    _focusShape(shapeGrid);
                    var cs = shapeGrid.inSlots.Where((DrawLine d) => d.toIDX == e.rowIdx);
                    foreach (var el in cs)
                        highLight(el, "IN");
                }
            }
        }

        /// <summary>
        /// Lists source aliases that no destination expression refers to. It uses the first source
        /// and destination shapes, and returns an empty list unless both are ShapeGrid.
        /// </summary>
        public List<string> GetNotMappedSourceAlias()
        {
            List<string> result = new List<string>();

            ShapeGrid sourceShape = GetShapeSource() as ShapeGrid;
            ShapeGrid destinationShape = GetShapeDestination() as ShapeGrid;

            if (sourceShape == null || destinationShape == null)
            {
                return result;
            }

            // collect aliases
            List<List<DataCell>> sourceData = sourceShape.content.GetBaseData(-1, false, true);

            List<string> sourceAliases = new List<string>();

            // A row followed by a deeper row is treated as a parent and skipped, and the last row
            // always counts as a leaf. For example, depths 0,1,1,0 skip row 0 and keep rows 1 to
            // 3. Only leaf rows with more than three cells get an alias, generated from the row
            // index.
            if (sourceData != null && sourceData.Count > 0)
            {
                for (int i = 0; i < sourceData.Count; i++)
                {
                    List<DataCell> rowInfo = sourceData[i];
                    int deepRow = rowInfo[0].Deep;
                    int deepNext = deepRow;

                    if (i + 1 < sourceData.Count)
                    {
                        deepNext = sourceData[i + 1][0].Deep;
                        if (deepNext > deepRow)
                        {
                            continue;
                        }
                    }
                    if (rowInfo.Count > 3)
                    {
                        string aliasName = sourceShape.GenerateAlias(i);
                        sourceAliases.Add(aliasName);
                    }
                }
            }

            // collect expressions
            var destExpressions = destinationShape.GetExpressions();

            // find mismatched aliases
            foreach (var alias in sourceAliases)
            {
                // Despite its name, the flag stays true only while no destination expression's
                // Value contains the alias. The alias is added to the result when no expression
                // contains it.
                bool isAliasMapped = true;
                foreach (var expressionPair in destExpressions)
                {
                    if (expressionPair.Value.Contains(alias))
                    {
                        isAliasMapped = false;
                        break;
                    }
                }

                if (isAliasMapped)
                {
                    result.Add(alias);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first shape, in canvas order, that is a source, an editable XSLT source or
        /// an in-params shape, or null if there is none.
        /// </summary>
        public Shape GetShapeSource()
        {
            var tmp = shapes.Where((i) => i.type == EShapeTypes.SubType.xSource ||
                                            (i.type == EShapeTypes.SubType.xXSLTSource && i.IsReadOnly == false) ||
                                            i.type == EShapeTypes.SubType.xInParams).ToList();
            if (tmp.Count > 0)
                return tmp[0];
            else
                return null;
        }
        /// <summary>
        /// Returns the first shape that is a receiver or an editable XSLT receiver, or null if
        /// there is none.
        /// </summary>
        public Shape GetShapeDestination()
        {
            var tmp = shapes.Where((i) => i.type == EShapeTypes.SubType.xReceiver ||
                                            (i.type == EShapeTypes.SubType.xXSLTReceiver && i.IsReadOnly == false)).ToList();
            if (tmp.Count > 0)
                return tmp[0];
            else
                return null;
        }

        public List<List<string>> GetInterfaceOfInclude(string includeSource)
        {
            return SolutionManager.GetInterfaceOfInclude(includeSource);
        }

        /// <summary>
        /// Orders the editable shapes so that each comes after the shapes connected into it.
        /// Read-only shapes are left out of the result but still count as dependencies. A shape fed
        /// by a read-only shape therefore never becomes ready and is dropped, as are shapes that
        /// depend on each other in a cycle.
        /// </summary>
        protected List<Shape> _getOrderedShapeListInternal(List<Shape> shapesToOrder)
        {
            Dictionary<Shape, List<Shape>> depends = new Dictionary<Shape, List<Shape>>();
            List<Shape> _list = new List<Shape>();
            List<Shape> _items = new List<Shape>(shapesToOrder);
            foreach (var item in _items)
                if (!item.IsReadOnly)
                    _list.Add(item);
            foreach (connection_t conn in this.conns)
            {
                // Lines into objects that are not shapes, and into shapes whose Scope is exactly
                // "GLOBAL" (case-sensitive here), add no dependency. Lines with an end outside
                // shapesToOrder are ignored too.
                if (!(conn.toObj is Shape) || ((Shape)conn.toObj).Scope == "GLOBAL")
                    continue;
                if (shapesToOrder.Contains(conn.fromObj) && shapesToOrder.Contains(conn.toObj))
                {
                    if (depends.Keys.Contains(conn.toObj))
                    {
                        if (!depends[conn.toObj as Shape].Contains(conn.fromObj as Shape))
                            depends[conn.toObj as Shape].Add(conn.fromObj as Shape);
                    }
                    else
                    {
                        depends[conn.toObj as Shape] = new List<Shape>() { conn.fromObj as Shape };
                    }
                }
            }
            // Position is the tie-break: candidates are scanned left to right, then top to bottom.
            _list = _list.OrderBy(item => item.x).ThenBy(item => item.y).ToList();
            var sorted_items = new List<Shape>();
            // Each pass moves the first ready shape, whose dependencies are all already placed,
            // and then restarts the scan (i = -1 becomes 0). Example: A at x=10 depends on B at
            // x=50. The first pass skips A and adds B, the restart adds A, giving [B, A].
            for (int i = 0; i < _list.Count; i++)
            {
                if (depends.Keys.Contains(_list[i]))
                {
                    bool can_add = true;
                    foreach (var dp in depends[_list[i]])
                    {
                        if (!sorted_items.Contains(dp))
                        {
                            can_add = false;
                            break;
                        }
                    }
                    if (can_add)
                    {
                        sorted_items.Add(_list[i]);
                        _list.RemoveAt(i);
                        i = -1;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    sorted_items.Add(_list[i]);
                    _list.RemoveAt(i);
                    i = -1;
                }
            }
            // With PinDataObjects set, the source shape is moved to the front and the destination
            // shape to the end, overriding the dependency order for those two.
            if (PinDataObjects)
            {
                var shape = GetShapeSource();
                if (shape != null && sorted_items.Contains(shape))
                {
                    sorted_items.Remove(shape);
                    sorted_items.Insert(0, shape);
                }
                shape = GetShapeDestination();
                if (shape != null && sorted_items.Contains(shape))
                {
                    sorted_items.Remove(shape);
                    sorted_items.Add(shape);
                }
            }

            // Groups are removed only after ordering, so they can still satisfy other shapes'
            // dependencies.
            for (int i = sorted_items.Count - 1; i >= 0; i--)
                if (sorted_items[i] is ShapeGROUP)
                    sorted_items.RemoveAt(i);
            return sorted_items;
        }

        /// <summary>
        /// Делает топологическую сортировку всех узлов
        /// </summary>
        /// <returns>Список отсортированных узлов</returns>
        public List<Shape> getOrderedShapeList()
        {
            // Orders the whole canvas, then the children of each container separately. The final
            // list keeps only top-level shapes, with each container followed at once by its
            // ordered children. Groups, slot panels and shapes inside containers do not appear at
            // top level.
            List<Shape> _list = _getOrderedShapeListInternal(shapes);
            var sorted_containers_list = shapes.Where(j => j is ShapeContainer).ToList();
            Dictionary<ShapeContainer, List<Shape>> sorted_groups = new Dictionary<ShapeContainer, List<Shape>>();
            foreach (var el in sorted_containers_list)
            {
                ShapeContainer item = el as ShapeContainer;
                var is_collapsed = false;
                // A collapsed container is expanded while its children are ordered and collapsed
                // again afterwards, so its visibility is the same on return.
                if (item.IsVisibile == Visibility.Collapsed)
                {
                    is_collapsed = true;
                    item.Expand();
                }
                sorted_groups.Add(item, _getOrderedShapeListInternal(item.childs));
                if (is_collapsed)
                    item.Collapse();
            }
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                if (_list[i].parentContainer != null)
                    _list.RemoveAt(i);
                else if (_list[i] is ShapeGROUP)
                    _list.RemoveAt(i);
            }

            var _list2 = new List<Shape>();
            foreach (var item in _list)
            {
                if (item is ShapeSlotPanel)
                    continue;
                if (item is ShapeContainer)
                    getOrderedContainer(ref _list2, item as ShapeContainer, sorted_groups);
                else
                    _list2.Add(item);
            }
            _list = _list2;
            return _list;
        }
        /// <summary>
        /// Appends the container and then its ordered children, descending depth-first into nested
        /// containers. This relies on every nested container having an entry in sorted_groups.
        /// </summary>
        protected void getOrderedContainer(ref List<Shape> list, ShapeContainer item, Dictionary<ShapeContainer, List<Shape>> sorted_groups)
        {
            list.Add(item);
            foreach (var t in sorted_groups[item])
            {
                if (t is ShapeContainer)
                    getOrderedContainer(ref list, t as ShapeContainer, sorted_groups);
                else
                    list.Add(t);
            }
        }

        /// <summary>
        /// Does nothing when the canvas has no worksheet.
        /// </summary>
        public void ShowSubfunction(Shape shape)
        {
            if (myws == null)
                return;

            myws.showSubFunction(shape);
        }

        /// <summary>
        /// Обновляет пути внешних файлов (включения, xml-ресурсы)
        /// </summary>
        /// <param name="obj"></param>
        private void tryRestoreSource(Shape obj)
        {
            // Applies only to workflow and lookup shapes. The subtype picks the worksheet kind to
            // search for, and subtypes not listed stay UNDEFINED but are still looked up. Source
            // is replaced with whatever the search returns, and an empty Source or a missing
            // SolutionManager leaves it untouched.
            if (obj is ShapeWorkflow || obj is ShapeGridLookup)
            {
                WorkSheetType tsh = WorkSheetType.UNDEFINED;
                if (obj.type == EShapeTypes.SubType.xTask)
                {
                    tsh = WorkSheetType.TASK;
                }
                else if (obj.type == EShapeTypes.SubType.xMessageTranslator ||
                    obj.type == EShapeTypes.SubType.xQueryRule ||
                    obj.type == EShapeTypes.SubType.xSOFP ||
                    obj.type == EShapeTypes.SubType.xEOFP ||
                    obj.type == EShapeTypes.SubType.xGlobalVarsSource)
                {
                    tsh = WorkSheetType.TRANSLATOR;
                }
                else if (obj.type == EShapeTypes.SubType.xMessageRouter)
                {
                    tsh = WorkSheetType.MESSAGEROUTER;
                }
                else if (obj.type == EShapeTypes.SubType.xInclude)
                {
                    tsh = WorkSheetType.INCLUDE;
                }
                else if (obj.type == EShapeTypes.SubType.xXSLTExternalParams)
                {
                    tsh = WorkSheetType.PluginResource;
                }
                else if (obj.type == EShapeTypes.SubType.xXSLTGeneralParams)
                {
                    tsh = WorkSheetType.PluginResource;
                }

                string name = "";
                if (obj is ShapeWorkflow)
                {
                    name = (obj as ShapeWorkflow).Source;
                }
                else
                {
                    name = (obj as ShapeGridLookup).Source;
                }

                if (!string.IsNullOrEmpty(name) && SolutionManager != null)
                {
                    name = SolutionManager.tryFindWorkSheetPathByName(name, tsh, false);
                    if (obj is ShapeWorkflow)
                    {
                        (obj as ShapeWorkflow).Source = name;
                    }
                    else
                    {
                        (obj as ShapeGridLookup).Source = name;
                    }
                }
            }
        }
        public Window GetCurrentWindow()
        {
            return SolutionManager.GetCurrentWindow();
        }

        public IWorkSheet GetWorksheet()
        {
            return myws;
        }
        public ISolutionManager GetSolutionManager()
        {
            return SolutionManager;
        }

        /// <summary>
        /// Returns the canvas's plugin of type T, creating it on first use through a constructor
        /// that takes this canvas and storing it in dcPlugins. Later calls return the same
        /// instance. SingleOrDefault throws if more than one stored plugin matches T.
        /// </summary>
        protected T getPlugin<T>() where T : class
        {
            var _pl = dcPlugins.SingleOrDefault(i => i is T);
            if (_pl == null)
            {
                var new_pl = (T)Activator.CreateInstance(typeof(T), this);
                dcPlugins.Add(new_pl as IDCPlugin);
                return new_pl;
            }
            else
                return (T)_pl;
        }

    }
}
