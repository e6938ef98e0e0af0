/*
 * Redraws the canvas and handles deleting and placing shapes. draw() runs only while valid is
 * false: it removes every child except the fixed draw objects and reorders those by their parent
 * shape's index in shapes. It then gives each shape its execution order and redraws each shape's
 * connections through DrawConns before the shape itself. Dropzones, selection and read-only frames
 * and the script-edit frame follow, and valid is set at the end. GlowSlots and UnGlowSlots mark
 * slot areas that isConnectionValid accepts. DeleteFocusedObject confirms with the user and then
 * calls _deleteFocusedObjects, and AddShapeToFreeSpace moves a new shape's position until it
 * overlaps no other shape.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Linq;
using System.Windows.Input;
using SolmeNex.Interfaces;
using SolmeNex.Core;
using System.Windows.Controls.Primitives;
using CanvasLib.Objects;
using Xceed.Wpf.Toolkit;
using TaskDialogInterop;
using TaskDialog = TaskDialogInterop.TaskDialog;
using System.Diagnostics;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas , INotifyPropertyChanged
    {
        /// <summary>
        /// Returns at once while valid is true, so valid must be cleared before a call does any
        /// work; the method sets it back to true near the end.
        /// </summary>
        public void draw()
        {
            if (valid) return;



            // st collects timing labels; each value is milliseconds since sWatch started, so the
            // numbers add up along the run rather than timing each step alone.
            string st = "";
            sWatch.Reset();
            sWatch.Start();

            // The fixed-children count is rebuilt from zero on every redraw.
            _canvas_fixed_children_count = 0;

            // Walks backwards so RemoveAt does not shift elements not yet visited; every child
            // that is not an IFixedDrawObject is removed, so only fixed objects survive from one
            // redraw to the next.
            for (int j = Children.Count - 1; j >= 0; j--)
            {
                if (Children[j] is IFixedDrawObject)
                {
                    _canvas_fixed_children_count++;
                }
                else Children.RemoveAt(j);
            }

            //MANAGE FIXED VISUAL OBJECT POSITION!
            List<KeyValuePair<int, IFixedDrawObject>> tmp = new List<KeyValuePair<int, IFixedDrawObject>>();
            // Because the walk runs backwards, first_fvisobj ends up as the fixed object that is
            // currently last in Children, which is the one drawn on top.
            IFixedDrawObject first_fvisobj = null;
            for (int j = Children.Count - 1; j >= 0; j--)
            {
                if (Children[j] is IFixedDrawObject)
                {
                    var ds = Children[j] as IFixedDrawObject;
                    // The key is the parent shape's index in shapes; a parent that is not in the
                    // list gives -1 and sorts first.
                    int z_idx = shapes.IndexOf(ds.ParentShape);
                    if (tmp.Count == 0) first_fvisobj = ds; 
                    tmp.Add(new KeyValuePair<int, IFixedDrawObject>(z_idx, ds));
                }
            }

            if (tmp.Count > 0 && first_fvisobj != null)
            {
                // Sorts ascending by parent index, so fixed objects whose shapes come later in
                // shapes are added later and sit on top; List.Sort is not stable, so equal keys
                // may swap.
                tmp.Sort(delegate (KeyValuePair<int, IFixedDrawObject> firstPair, KeyValuePair<int, IFixedDrawObject> nextPair)
                {
                    return firstPair.Key.CompareTo(nextPair.Key);
                });

                //SWAP
                if (tmp.Last().Value != first_fvisobj)
                {
                    // The fixed children are rebuilt only when the object that should be on top is
                    // not already last. Example: A has key 4 and B has key 1; if B is currently
                    // last, the children are rebuilt as B then A. Other misordered entries are
                    // left alone while the top one is correct.
                    for (int j = Children.Count - 1; j >= 0; j--)
                    {
                        if (Children[j] is IFixedDrawObject) Children.RemoveAt(j);
                    }

                    // At this point the fixed objects are the only children, so re-adding them in
                    // sorted order puts them beneath everything drawn later in this pass.
                    foreach (var kvp in tmp) Children.Add(kvp.Value as UIElement);
                }
            }
            st += ":ManageFixed-" + sWatch.ElapsedMilliseconds.ToString();

                bool is_vision_hideinactiveines = myws != null ? SolutionManager.GetWorkSheetTypeSettings(myws.xtype).Visual_HideInactiveLines : false;

            // The ordered list is kept in OrderedShapeList, and each shape gets a 1-based
            // executionOrder; the third shape in the list gets 3.
            List<Shape> ordered_shapes = getOrderedShapeList();
            OrderedShapeList = ordered_shapes;
            for (int i = 0; i < ordered_shapes.Count; i++)
                ordered_shapes[i].executionOrder = i + 1;
            
            //UPDATE INFO!

            st += ":UpdateWsInfo-" + sWatch.ElapsedMilliseconds.ToString();
            // internalWatch is reset for each shape, so the figures in internalText are per shape
            // and add up along the steps for that shape.
            Stopwatch internalWatch = new Stopwatch();
            string internalText = "";
            // Goes through shapes in list order. In- and out-connections are redrawn before the
            // shape draws itself, and DrawConns only draws a line once its later endpoint in
            // shapes is reached.
            foreach (Shape shp in shapes)
            {
                internalWatch.Reset();
                internalWatch.Start();
                internalText += shp.GetType().ToString();
                DrawConns(shp, "in");

                internalText += ":inSlots-" + internalWatch.ElapsedMilliseconds.ToString();
                DrawConns(shp, "out");

                internalText += ":outSlots-" + internalWatch.ElapsedMilliseconds.ToString();
                // When the shape's parent container is collapsed, the shape is not drawn and the
                // content of grid and lookup shapes is hidden instead.
                if (shp.parentContainer != null && shp.parentContainer.IsVisibile == Visibility.Collapsed)
                {
                    // A lookup's content is collapsed only while the lookup itself reports
                    // Visible.
                    if (shp is ShapeGridLookup && (shp as ShapeGridLookup).IsVisibile == Visibility.Visible) (shp as ShapeGridLookup).content.Visibility = Visibility.Collapsed;
                    if (shp is ShapeGrid) (shp as ShapeGrid).content.Visibility = Visibility.Collapsed;
                }
                else
                {
                    shp.draw();
                    internalText += ":TOTAL-" + internalWatch.ElapsedMilliseconds.ToString()+"\n";
                    internalWatch.Stop();
                }
            }
            st += ":DrawShapes-" + sWatch.ElapsedMilliseconds.ToString();
            // Dropzones are drawn after all shapes.
            foreach (DrawDropzone drop in dropzones)
                drop.draw();

            st += ":DrawDZ-" + sWatch.ElapsedMilliseconds.ToString();
            // The worksheet info is refreshed after executionOrder has been assigned above.
            if (myws != null)
            {
                myws.updateWorkSheetInfo("order");
            }

            // The editing overlays (multiselect, selection, read-only and resizer frames) are
            // added only when the canvas is unlocked.
            if (!IsLocked)
            {
                // The multiselect rectangle must be re-added on every pass because the removal
                // loop above took it off the canvas.
                DrawHelper.AddToCanvas(this, multiselect_rectangle);

                // A zero X or Y in the bottom-right corner means there is no selection zone. The
                // corners are recomputed before the rectangle's height (Y span) and width (X span)
                // are taken from them.
                if (selectionZoneBR.Y != 0 && selectionZoneBR.X != 0)
                {
                    RecalcSelectionZone();
                    Rectangle selection_rect = DrawHelper.GetRectangle(
                        selectionZoneBR.Y - selectionZoneTL.Y,
                        selectionZoneBR.X - selectionZoneTL.X,
                        new SolidColorBrush(Colors.Red),
                        null, .5
                        );

                    // Dashed outline: 5 units drawn, then 5 units of gap.
                    selection_rect.StrokeDashArray = new DoubleCollection(new double[] { 5, 5 });
                    SetTop(selection_rect, selectionZoneTL.Y);
                    SetLeft(selection_rect, selectionZoneTL.X);

                    DrawHelper.AddToCanvas(this, selection_rect);
                }

                // The read-only frame is drawn only on worksheets with a restriction other than
                // NONE.
                if (myws != null && myws.xRestriction != WorkSheetRestriction.NONE)
                {
                    //CHECK IF THERE ARE ANY READONLY COMPONENTS!

                    List<Shape> read_only_shapes = new List<Shape>();
                    foreach (Shape shape in shapes)
                    {
                        if (shape.IsReadOnly) read_only_shapes.Add(shape);
                    }

                    if (read_only_shapes.Count > 0)
                    {
                        // The bounds are written into the same selectionZoneTL/BR fields that the
                        // selection frame above uses, so afterwards those fields hold the padded
                        // read-only bounds.
                        CalcSelectionLimits(read_only_shapes, out selectionZoneTL, out selectionZoneBR);
                        // Pads 5 on each side horizontally. Vertically, the height gets +54 and
                        // the top -27, giving 27 above and below: bounds Y 100..200 give a frame
                        // from 73 to 227.
                        selectionZoneTL = new Point(selectionZoneTL.X - 5, selectionZoneTL.Y);
                        selectionZoneBR = new Point(selectionZoneBR.X + 5, selectionZoneBR.Y);

                        Rectangle selection_rect = DrawHelper.GetRectangle(
                        selectionZoneBR.Y - selectionZoneTL.Y + 54,
                        selectionZoneBR.X - selectionZoneTL.X,
                        new SolidColorBrush(Colors.Black),
                        null, .5
                        );

                        selection_rect.StrokeThickness = 2;
                        selection_rect.Fill = Brushes.Gray;
                        selection_rect.Opacity = .4;
                        selection_rect.ToolTip = "Objects only read";


                        SetTop(selection_rect, selectionZoneTL.Y - 27);
                        SetLeft(selection_rect, selectionZoneTL.X);

                        // Inserting at index 0 places the frame ahead of every other child, so
                        // with equal ZIndex it renders beneath the shapes.
                        this.Children.Insert(0, selection_rect);
                    }
                }


                // The resizer rectangle is shown only while a resize is in progress and something
                // is selected.
                if (resizing && selection != null)
                    DrawHelper.AddToCanvas(this, resizer_rectangle);
            }

            st += ":DrawDottedFrames-" + sWatch.ElapsedMilliseconds.ToString();

            //SCRIPT EDIT FRAMES

            if (
                script_bar.IsEditProgress)
            {
                // The frame's position depends on the type of the shape that owns the expression
                // being edited.
                Shape owner = script_bar.m_Gasket.owner;

                if (owner != null)
                {
                    // A condition edit gets a fixed 20x20 frame placed 10 units up and left of the
                    // owner's origin.
                    if (script_bar.m_Gasket.isCondition)
                    {
                        DrawHelper.DrawExpressionEditFrame(this, owner.y - 10, owner.x - 10, 20, 20);
                    }
                    else
                    {
                        if (owner is ShapeGrid)
                        {
                            // A transparent rectangle covering exactly the grid's bounds is added
                            // before the row frame.
                            var rect =DrawHelper.GetRectangle(owner.height, owner.width, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Transparent), 0);
                            SetTop(rect, owner.y);
                            SetLeft(rect, owner.x);
                            DrawHelper.AddToCanvas(this, rect);
                            // When the spreadsheet toolbar is visible, the row frame moves down 30
                            // units.
                            double ctrlPanelHeight = ((ShapeGrid)owner).GetSpreadSheetCtrl().ToolBarVisiblity == Visibility.Collapsed ? 0 : 30;
                            // Frames the row only while it is in the visible viewport range
                            // [ViewportPoint.row, ViewportPoint.row + ViewportSize.row). With a
                            // start of 10 and a size of 5, rows 10 to 14 get a frame and row 15
                            // does not.
                            if (script_bar.m_Gasket.slotIdx >= (owner as ShapeGrid).GetSpreadSheetCtrl().SpreadSheet .ViewportPoint.row
                                    && script_bar.m_Gasket.slotIdx < (owner as ShapeGrid).GetSpreadSheetCtrl().SpreadSheet.ViewportPoint.row + (owner as ShapeGrid).GetSpreadSheetCtrl().SpreadSheet.ViewportSize.row)
                                
                                DrawHelper.DrawExpressionEditFrame(this, (owner as ShapeGrid).GetRowOffset(script_bar.m_Gasket.slotIdx) + owner.y - 5+ ctrlPanelHeight, owner.x - 10, 31, owner.width + 20);
                        }
                        else if (owner is ShapeGridLookup)
                        {
                            var rect =DrawHelper.GetRectangle(owner.height, owner.width, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Transparent), 0);
                            SetTop(rect, owner.y);
                            SetLeft(rect, owner.x);
                            DrawHelper.AddToCanvas(this, rect);

                            // && binds tighter than ||, so this reads as (IN and row visible in
                            // g_in) or (OUT and row visible in g_out); each direction is checked
                            // against its own grid's viewport.
                            if (script_bar.m_Gasket.direction == CanvasLib.Controls.ScriptBar.ScriptEditorGasket.x_row_direction.IN
                                 && script_bar.m_Gasket.slotIdx >= (owner as ShapeGridLookup).content.g_in.SpreadSheet.ViewportPoint.row
                                    && script_bar.m_Gasket.slotIdx < (owner as ShapeGridLookup).content.g_in.SpreadSheet.ViewportPoint.row + (owner as ShapeGridLookup).content.g_in.SpreadSheet.ViewportSize.row
                                    ||

                                script_bar.m_Gasket.direction == CanvasLib.Controls.ScriptBar.ScriptEditorGasket.x_row_direction.OUT
                                  && script_bar.m_Gasket.slotIdx >= (owner as ShapeGridLookup).content.g_out.SpreadSheet.ViewportPoint.row
                                    && script_bar.m_Gasket.slotIdx < (owner as ShapeGridLookup).content.g_out.SpreadSheet.ViewportPoint.row + (owner as ShapeGridLookup).content.g_out.SpreadSheet.ViewportSize.row)
                            {
                                // For these two subtypes, the frame always uses the IN row offset
                                // and spans the owner's full width, whatever the direction.
                                if ((owner as ShapeGridLookup).type == EShapeTypes.SubType.xTranslatorProcessInStream
                                    || (owner as ShapeGridLookup).type == EShapeTypes.SubType.xTranslatorParameter)//Hack for visual bug
                                {
                                    DrawHelper.DrawExpressionEditFrame(this, (owner as ShapeGridLookup).GetRowOffset(script_bar.m_Gasket.slotIdx, GridRowClickEventArgs.x_row_direction.IN) + owner.y - 5, owner.x - 10, 31, owner.width + 20);
                                }
                                else
                                {
                                    // Otherwise the frame covers only the grid for that direction.
                                    // With g_in 200 wide and g_out 150, an OUT frame starts at
                                    // owner.x - 10 + 200 and is 170 wide.
                                    var Width_owner_grid = script_bar.m_Gasket.direction == CanvasLib.Controls.ScriptBar.ScriptEditorGasket.x_row_direction.OUT ?
                                        (owner as ShapeGridLookup).content.g_out.ActualWidth : (owner as ShapeGridLookup).content.g_in.ActualWidth;
                                    var x_offset_owner_grid = script_bar.m_Gasket.direction == CanvasLib.Controls.ScriptBar.ScriptEditorGasket.x_row_direction.OUT ?
                                      (owner as ShapeGridLookup).content.g_in.ActualWidth : 0;
                                    DrawHelper.DrawExpressionEditFrame(this,(owner as ShapeGridLookup).GetRowOffset(script_bar.m_Gasket.slotIdx, script_bar.m_Gasket.direction == CanvasLib.Controls.ScriptBar.ScriptEditorGasket.x_row_direction.OUT ? GridRowClickEventArgs.x_row_direction.OUT : GridRowClickEventArgs.x_row_direction.IN) + owner.y - 5, owner.x - 10+x_offset_owner_grid, 31, Width_owner_grid + 20);

                                }
                            }
                        }
                        else if (owner is IShapeMultiExpression)
                        {
                            // -1 means no slot is being edited. The frame top is owner.y + 17 +
                            // row * _slot_height, so row 2 with a slot height of 20 gives owner.y
                            // + 57.
                            int row = (owner as IShapeMultiExpression).CurrentScriptBarEditProcessingSlotNum;
                            if (row > -1)
                            {
                                DrawHelper.DrawExpressionEditFrame(this, owner.y + 17 + row * owner._slot_height, owner.x - 10, 30, owner.width + 20);
                            }
                        }
                        else if (owner is ShapeSlotPanel)
                        {

                        }
                        else
                            DrawHelper.DrawExpressionEditFrame(this, owner.y - 10, owner.x - 10, owner.height + 20, owner.width + 20);
                    }
                }
            }
            st += ":DrawScriptBar-" + sWatch.ElapsedMilliseconds.ToString();

            // OnRedraw handlers run while valid is still false.
            if (OnRedraw != null) OnRedraw(this, new RoutedEventArgs());
            valid = true;

            sWatch.Stop();
            st += ":TOTAL-" + sWatch.ElapsedMilliseconds.ToString();
            // Converts the total milliseconds to frames per second: 40 ms gives 25. The division
            // is in double, so 0 ms gives infinity rather than an exception.
            if (OnUpdateHint != null) OnUpdateHint("fps:" + Math.Round(1000.0 / sWatch.ElapsedMilliseconds).ToString(), new RoutedEventArgs());
        }


        #region RemoveAll

        /// <summary>
        /// Selects everything and deletes in forced mode, which skips AllowDelete but not
        /// IsReadOnly. No dialog is shown and SaveState is not called.
        /// </summary>
        public void RemoveAllObjects()
        {
            SelectAllShapes();
            _deleteFocusedObjects(true);
            Refresh();
        }

        #endregion

        #region DrawConns

        /// <summary>
        /// Redraws the already drawn connections of a shape for the given direction
        /// </summary>
        /// <param name="obj">Shape to process lines(connections)</param>
        /// <param name="direction">in or out</param>
        public void DrawConns(Shape obj, string direction = null)
        {
            // "in" picks connections ending at obj, "out" picks those starting at it, and any
            // other value, null included, picks both.
            List<connection_t> tmpconns = null;

            switch (direction)
            {
                case "in":
                    {
                        tmpconns = conns.Where(c => c.toObj == obj).ToList();
                    }
                    break;
                case "out":
                    {
                        tmpconns = conns.Where(c => c.fromObj == obj).ToList();
                    }
                    break;
                default:
                    {
                        tmpconns = conns.Where(c => c.fromObj == obj || c.toObj == obj).ToList();
                    }
                    break;
            }

            // Starts as true and changes only when inactive lines are hidden; each line then sets
            // it again before drawing.
            var is_active_connection = true;
            // ShowInactiveConnections overrides the worksheet type setting when it has a value
            // (hide when it is false). Without a value, the worksheet type setting applies, or
            // false when there is no worksheet.
            bool is_vision_hideinativelines = ShowInactiveConnections.HasValue ? (ShowInactiveConnections.Value == false && ShowInactiveConnections.HasValue) :
                myws != null ? SolutionManager.GetWorkSheetTypeSettings(myws.xtype).Visual_HideInactiveLines :
                false;

            // The existing visuals of every matched connection are removed first; the loops below
            // draw again only those that pass their checks.
            foreach (connection_t c in tmpconns)
            {
                c.conn.Remove();
            }

            // Quality drops only for the Higher line type and goes by the total connection count
            // using integer division: under 100 gives 256, 100-199 gives 128, 200-299 gives 64,
            // and 300 or more gives 32.
            int LTQuality = 256;
            if (this.LinesType == eLineType.Higher)
            {
                int ln_coef = conns.Count / 100;

                if (ln_coef >= 3) LTQuality = 32;
                else
                    if (ln_coef >= 2) LTQuality = 64;
                else
                        if (ln_coef >= 1) LTQuality = 128;
            }
            //InSlotLines
            if (direction != "out")
            {
                // Only slot lines among the matched connections are drawn; taking each one out of
                // tmpconns keeps a connection from being drawn twice in one call.
                foreach (DrawLine ln in obj.inSlots)
                {
                    if (!tmpconns.Any(c => c.conn == ln)) continue;

                    tmpconns.Remove(tmpconns.First(c => c.conn == ln));

                    // With hiding on, a line counts as active only when HL is set and
                    // ShowActiveConnections is not false; null counts as allowed.
                    if (is_vision_hideinativelines) is_active_connection = ln.HL && ShowActiveConnections != false;

                    connection_t cr = getConnection(ln);
                    // A line is skipped unless both endpoints sit at or below obj's index in
                    // shapes, so draw() renders it while processing the later endpoint. With from
                    // at 2 and to at 5, it is skipped at shape 2 and drawn at shape 5. An endpoint
                    // that is not a Shape gives -1 and passes.
                    int zIndex = shapes.IndexOf(obj);
                    if (cr.fromObj == null || cr.toObj == null) continue;

                    if (shapes.IndexOf(cr.fromObj as Shape) > zIndex || shapes.IndexOf(cr.toObj as Shape) > zIndex) continue;


                    // When both endpoints share a collapsed container, the line is drawn as
                    // inactive.
                    if (cr.fromObj != null && (cr.fromObj as Shape)?.parentContainer != null && (cr.fromObj as Shape).parentContainer == (cr.toObj as Shape).parentContainer)
                    {
                        if ((cr.fromObj as Shape).parentContainer.IsVisibile == Visibility.Collapsed)
                        {
                            ln.draw(false, LTQuality);
                            continue;
                        }
                    }

                    // A connection whose target is not a Shape is always drawn as inactive.
                    if (cr.toObj is Shape)
                        ln.draw(is_active_connection, LTQuality);
                    else
                        ln.draw(false, LTQuality);
                }

            }
            //OutSlotLines
            if (direction != "in")
            {
                // Same rules as for the in-slot lines, applied to the lines leaving obj.
                foreach (DrawLine ln in obj.outSlots)
                {
                    if (!tmpconns.Any(c => c.conn == ln)) continue;

                    tmpconns.Remove(tmpconns.First(c => c.conn == ln));

                    if (is_vision_hideinativelines) is_active_connection = ln.HL && ShowActiveConnections != false;

                    connection_t cr = getConnection(ln);
                    int zIndex = shapes.IndexOf(obj);
                    if (cr.fromObj == null || cr.toObj == null) continue;

                    if (shapes.IndexOf(cr.fromObj as Shape) > zIndex || shapes.IndexOf(cr.toObj as Shape) > zIndex) continue;

                    // The null-conditional on the target's container means a non-Shape target
                    // never matches the source's container.
                    if ((cr.fromObj as Shape).parentContainer != null && (cr.fromObj as Shape).parentContainer == (cr.toObj as Shape)?.parentContainer)
                    {
                        if ((cr.fromObj as Shape).parentContainer.IsVisibile == Visibility.Collapsed)
                        {
                            ln.draw(false, LTQuality);
                            continue;
                        }
                    }

                    if (cr.toObj is Shape)
                        ln.draw(is_active_connection, LTQuality);
                    else
                        ln.draw(false, LTQuality);
                }
            }
        }

        #endregion
        #region GlowSlots

        /// <summary>
        /// Highlights DrawSlotAreas for selected Dropzone area
        /// </summary>
        ///<param name="dir">Direction [IN/OUT]</param>
        internal void GlowSlots(DrawSlotArea.slot_direction_e dir)
        {
            // The selection is treated as a dropzone, and its first in- or out-connection serves
            // as the reference slot that candidate slots are tested against.
            DrawDropzone ddz = selection as DrawDropzone;

            int idx = 0;
            DrawObject fromObj = null;

            if (dir == DrawSlotArea.slot_direction_e.IN)
            {

                if (ddz.inSlots.Count > 0)
                {
                    // IN: the reference is the source object and source index of the dropzone's
                    // first incoming connection.
                    connection_t c = getConnection(ddz.inSlots[0]);
                    fromObj = c.fromObj;
                    idx = c.conn.fromIDX;
                    // On data query worksheets, the right slot panel of the data query form is lit
                    // as well.
                    if (myws != null && (myws.xtype == WorkSheetType.DATAQUERY || myws.xtype == WorkSheetType.xDataQueryService)
                        && myws.DataQueryForm != null)
                        myws.DataQueryForm.GlowAllRightSlotPanelSlots(true);
                }
            }
            if (dir == DrawSlotArea.slot_direction_e.OUT)
            {

                if (ddz.outSlots.Count > 0)
                {
                    // OUT: the reference is the target object and target index of the dropzone's
                    // first outgoing connection.
                    connection_t c = getConnection(ddz.outSlots[0]);
                    fromObj = c.toObj;
                    idx = c.conn.toIDX;
                    if (myws != null && (myws.xtype == WorkSheetType.DATAQUERY || myws.xtype == WorkSheetType.xDataQueryService) 
                        && myws.DataQueryForm != null) 
                        myws.DataQueryForm.GlowAllLeftSlotPanelSlots(true);
                }
            }

            // With no connection in the chosen direction there is no reference, and nothing glows.
            if (fromObj == null) return;


            // IN marks shape in-slots that can accept a connection from the reference; OUT marks
            // shape out-slots that can connect into it.
            foreach (Shape shp in shapes)
            {
                if (dir == DrawSlotArea.slot_direction_e.IN)
                {
                    for (int i = 0; i < shp.inSlotAreas.Count; i++)
                        if (isConnectionValid(fromObj, shp, idx, i))
                            shp.inSlotAreas[i].IsGlowed = true;
                }
                if (dir == DrawSlotArea.slot_direction_e.OUT)
                {
                    for (int i = 0; i < shp.outSlotAreas.Count; i++)
                        if (isConnectionValid(shp, fromObj, i, idx))
                            shp.outSlotAreas[i].IsGlowed = true;
                }
            }
        }
        #endregion
        #region UnGlowSlots

        /// <summary>
        /// Clears the glow on every slot area of every shape and on both data query slot panels,
        /// whatever was lit before.
        /// </summary>
        internal void UnGlowSlots()
        {
            foreach (Shape shp in shapes)
            {
                foreach (DrawSlotArea dsa in shp.inSlotAreas) dsa.IsGlowed = false;
                foreach (DrawSlotArea dsa in shp.outSlotAreas) dsa.IsGlowed = false;
            }

            if (myws != null && (myws.xtype == WorkSheetType.DATAQUERY || myws.xtype == WorkSheetType.xDataQueryService)
                && myws.DataQueryForm != null)
            {
                myws.DataQueryForm.GlowAllLeftSlotPanelSlots(false);
                myws.DataQueryForm.GlowAllRightSlotPanelSlots(false);
            }
        }

        #endregion

        /// <summary>
        /// Check if pair of given Slots can be connected
        /// </summary>
        /// <param name="from">from object</param>
        /// <param name="to">to object</param>
        /// <param name="fromIdx">from index</param>
        /// <param name="toIdx">to index</param>
        /// <param name="isReadOnly">Is destination object read only?</param>
        /// <returns>True if allowed</returns>
        private bool isConnectionValid(DrawObject from, DrawObject to, int fromIdx = 0, int toIdx = 0, bool isReadOnly = false, bool ignoreReadOnly = false)//From <-- to == TRUE
        {
            // Rules run in order and the first failing one returns false. A read-only target is
            // refused unless ignoreReadOnly is set.
            if (!ignoreReadOnly && to != null && to is Shape && (to as Shape).IsReadOnly) return false; //User can not connect anything to Readonly shape's input slot!

            if (from == to)
                return false;

            // A connection with the same endpoints and the same slot indices already existing
            // makes it a duplicate; the same objects on other slots are still allowed.
            for (int i = conns.Count - 1; i >= 0; i--) if (conns[i].conn.fromIDX == fromIdx && conns[i].conn.toIDX == toIdx && conns[i].fromObj == from && conns[i].toObj == to) return false; ;

            // A GROUP shape accepts input only from a grid of subtype xSource.
            if (
                to is ShapeGROUP
                &&
                (!(from is ShapeGrid) ||
                ((from as ShapeGrid).type != EShapeTypes.SubType.xSource))) return false;
            // A GROUP shape can output only to a dropzone or to a grid of subtype xReceiver.
            if (from is ShapeGROUP
                &&
                (!(to is DrawDropzone) &&
                (!(to is ShapeGrid) || (to as ShapeGrid).type != EShapeTypes.SubType.xReceiver))) return false;





            // Translator worksheets also need the TranslatorJoinPlugin to accept the pair.
            if (myws != null && myws.xtype == WorkSheetType.TRANSLATOR) //Plugin
            {
                if (!(this.getPlugin<CanvasLib.DrawingCanvasPlugins.TranslatorJoinPlugin>()).isConnectionValid(from, to, fromIdx, toIdx)) return false;
            }

            // A router may connect to a workflow shape only if that shape is an
            // xMessageTranslator; targets that are not workflow shapes pass this rule.
            if (from is ShapeWorkflowRouter)
                if (to is ShapeWorkflow)
                    if (!((to as ShapeWorkflow).type == EShapeTypes.SubType.xMessageTranslator)) return false;

            // One fork gateway may not connect to another fork gateway.
            if (from is ShapeRhomb && (from as ShapeRhomb).type == EShapeTypes.SubType.xGatewayFork)
            {
                if (to is ShapeRhomb && (to as ShapeRhomb).type == EShapeTypes.SubType.xGatewayFork) return false;
            }
            // The double negative works out to this: a data artifact may not feed a workflow of
            // type xCoreExtract, xCoreExtractWCustomTransform or xTask_Request.
            if (from is ShapeArtifact && (from as ShapeArtifact).type == EShapeTypes.SubType.xWFA_Data)
                if (to is ShapeWorkflow && (!((to as ShapeWorkflow).type != EShapeTypes.SubType.xCoreExtract && (to as ShapeWorkflow).type != EShapeTypes.SubType.xCoreExtractWCustomTransform) || (to as ShapeWorkflow).type == EShapeTypes.SubType.xTask_Request)) return false;

            // A workflow restricted as LOADER may not feed a data artifact.
            if (to is ShapeArtifact && (to as ShapeArtifact).type == EShapeTypes.SubType.xWFA_Data)
                if (from is ShapeWorkflow && (from as ShapeWorkflow).shapeRestriction == ShapeWorkflow.WorkflowShapeRestrictions.LOADER) return false;

            return true;
        }


        /// <summary>
        /// Removes DrawObject inFocus
        /// </summary>
        public void DeleteFocusedObject()
        {
            // A locked canvas ignores delete requests.
            if (IsLocked) return;


            // Only the first focused shape is examined, and the method returns after it, so
            // focused lines are handled only when no shape has focus. If that shape has a
            // protected subtype, nothing at all is deleted.
            foreach (Shape item in shapes)
                if (item.InFocus)
                {
                    if (//SHAPES THAT CANT BE DELETED, BUT CAN BE FOCUSED
                        item.type == EShapeTypes.SubType.xTranslatorJoinDataSet
                        || item.type == EShapeTypes.SubType.xTranslatorJoinKeys
                        || item.type == EShapeTypes.SubType.xTranslatorJoinResult
                        || item.type == EShapeTypes.SubType.xSlotPanel
                        || item.type == EShapeTypes.SubType.xIncludeInterfaceIn || item.type == EShapeTypes.SubType.xIncludeInterfaceOut) return;

                    // The confirmation is skipped once showDialogForObjects is false, which
                    // happens when Yes is chosen with "Don't show again" checked. Either way,
                    // _deleteFocusedObjects removes all focused deletable shapes and lines, not
                    // just this one.
                    if (item.IsReadOnly == false && item.AllowDelete == true)
                    {

                        if (showDialogForObjects == true)
                        {
                            //is YES CLICKED?
                            TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogOptions
                            {
                                Title = "Remove objects",
                                Content = ErrorInfo.getInstance().GetErrorMessage(65),
                                CommonButtons = TaskDialogCommonButtons.YesNo,
                                MainIcon = VistaTaskDialogIcon.Information,
                                VerificationText = "Don't show again"
                            });

                            if (result.Result == TaskDialogSimpleResult.Yes)
                            {
                                if (result.VerificationChecked.HasValue && result.VerificationChecked.Value == true) showDialogForObjects = !result.VerificationChecked.Value;
                                _deleteFocusedObjects();
                                SaveState();
                            }
                        }
                        else
                        {
                            _deleteFocusedObjects();
                            SaveState();
                        }
                    }
                    else
                    {
                        // A read-only or non-deletable shape only produces a warning.
                        TaskDialogSimpleResult result = TaskDialogInterop.TaskDialog.ShowMessage(
                            SolutionManager?.GetCurrentWindow() ?? SolmeNex.Core.Utils.ActiveWindow
                            , ErrorInfo.getInstance().GetErrorMessage(66),
                            "Remove objects", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
                    }

                    return;
                }

            // Deleting a line always asks for confirmation; there is no option to stop asking.
            foreach (DrawLine item in lines)
                if (item.infocus)
                {
                    if (item.IsReadOnly == false)
                    {
                        TaskDialogSimpleResult result = TaskDialogInterop.TaskDialog.ShowMessage(
                            SolutionManager?.GetCurrentWindow() ?? SolmeNex.Core.Utils.ActiveWindow
                            , ErrorInfo.getInstance().GetErrorMessage(67),
                            "Remove objects", TaskDialogCommonButtons.YesNo, VistaTaskDialogIcon.Information);

                        if (result == TaskDialogSimpleResult.Yes)
                        {
                            _deleteFocusedObjects();
                            SaveState();
                        }

                    }
                    else
                    {
                        TaskDialogSimpleResult result = TaskDialogInterop.TaskDialog.ShowMessage(
                            SolutionManager?.GetCurrentWindow() ?? SolmeNex.Core.Utils.ActiveWindow
                            , ErrorInfo.getInstance().GetErrorMessage(68),
                            "Remove objects", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
                    }
                    return;
                }
        }
        /// <summary>
        /// Walks from the end of each list, the order that stays correct if items are removed
        /// during the loop. Read-only items are never deleted; forcedMode only skips the
        /// AllowDelete check.
        /// </summary>
        public void _deleteFocusedObjects(bool forcedMode = false)
        {
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                Shape item = shapes[i];
                if (item.InFocus == true && item.IsReadOnly == false && (item.AllowDelete == true || forcedMode == true))
                {
                    if (item is ShapeArtifact)
                        (item as ShapeArtifact).RemoveProfileInfo();

                    destroyObject(item);
                    // After each deletion, the properties pane is cleared and the script bar gets
                    // a fresh gasket, so neither keeps pointing at the removed item.
                    this.props_win_content.Content = new StackPanel();
                    this.script_bar.SetGasket(new CanvasLib.Controls.ScriptBar.ScriptEditorGasket());

                    Refresh();
                }
            }

            for (int i = lines.Count - 1; i >= 0; i--)
            {
                DrawLine item = lines[i];
                if (item.infocus == true && item.IsReadOnly == false)
                {
                    destroyConnection(item);
                    this.props_win_content.Content = new StackPanel();
                    this.script_bar.SetGasket(new CanvasLib.Controls.ScriptBar.ScriptEditorGasket());


                    Refresh();
                }
            }

            // The multi-selection is reset once both lists are processed.
            ResetMultiSelection();
        }

        /// <summary>
        /// A temporary ShapeRouterChoice, built whatever subtype is asked for, supplies the
        /// footprint used for the overlap search from the grid-aligned point.
        /// </summary>
        public Shape AddShapeToFreeSpace(EShapeTypes.Type type, EShapeTypes.SubType subtype, Point p)
        {
            p = AlignPointToGrid(p);

            ShapeRouterChoice shp = new ShapeRouterChoice(this, p.X, p.Y, subtype);
            double new_x = shp.x;
            double new_y = shp.y;

            double new_x2 = shp.x + shp.width;
            double new_y2 = shp.y + shp.height;

            // Each collision moves the candidate 30 units down or right.
            int shift = 30;

            // The bound Count - 1 leaves the last shape in the list out of the overlap test.
            for (int k = 0; k < shapes.Count - 1; k++)
            {
                double x1 = shapes[k].x;
                double y1 = shapes[k].y;
                double x2 = shapes[k].x + shapes[k].width;
                double y2 = shapes[k].y + shapes[k].height;

                // Overlap means the ranges intersect on both axes; edges that only touch count as
                // overlapping.
                if (
                    ((new_x <= x1 && x1 <= new_x2 || x1 <= new_x && new_x <= x2) &&
                            (new_y <= y1 && y1 <= new_y2 || y1 <= new_y && new_y <= y2))
                )
                {
                    // The bigger overshoot picks the direction. Existing (0,0)-(100,50) and new
                    // (20,20)-(80,60) give entering1 = 20 and entering2 = -10, so the new shape
                    // moves down 30.
                    double entering1 = x2 - new_x2;
                    double entering2 = y2 - new_y2;

                    if (entering1 > entering2)
                    {
                        new_y = new_y + shift;
                        new_y2 = new_y2 + shift;
                    }
                    else
                    {
                        new_x = new_x + shift;
                        new_x2 = new_x2 + shift;
                    }
                    // Setting k to -1 restarts the scan after every move, so the loop ends only
                    // after a full pass finds no overlap.
                    k = -1;
                    continue;
                }

            }

            p = new Point(new_x, new_y);

            // The shape actually added uses the type and subtype passed in, at the free position
            // found.
            return AddShape(type, subtype, p);
        }

    }
}
