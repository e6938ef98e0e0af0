/*
 * Handles left-button presses on the drawing canvas and the connection editing they lead to. The
 * press handler hit-tests shapes from the last one in the list back to the first, so the topmost
 * shape wins. It then hands the press to condition, delete, slot, help, router, head, resize or
 * slot-area handling, and a press on empty background clears focus and anchors a rubber-band
 * selection rectangle. ShowCtxMenu offers shapes that can be attached to a dropped object's
 * connection, and each menu item wires the new shape through OnManualConnect. OnManualConnect
 * builds a reference expression from the source slot and stores it in the target before
 * connecting, and the slot delete and insert handlers change slot areas, then refocus, refresh and
 * call SaveState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CanvasLib.DrawingCanvasPlugins;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using ScriptBar = CanvasLib.Controls.ScriptBar;
using CanvasLib.Objects;
using XSpreadSheet.Grid;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas
    {
        /// <summary>
        /// Many branches below call drawRoot_MouseLeftButtonUp to end the press immediately. Only
        /// drag, resize and slot-area presses leave isLeftBtnPressed set for the later move and
        /// release handling.
        /// </summary>
        public void drawRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler also runs for the first click of a double click, so a double click
            // always passes through the single-click path first.
            bool isDoubleClick = e.ClickCount > 1;
            double mx = e.GetPosition(this).X;
            double my = e.GetPosition(this).Y;

            // The rectangle is collapsed and the pivot moved on every press, so a later
            // rubber-band starts at this point rather than at an older selection.
            multiselect_rectangle.Width = 0;
            multiselect_rectangle.Height = 0;
            multiselect_pivot.X = mx;
            multiselect_pivot.Y = my;

            // A press that arrives while a drag or resize is still marked active first finishes
            // that operation as a button-up, so it does not carry on into this press.
            if (dragging || resizing)
                drawRoot_MouseLeftButtonUp(sender, e);

            // While the script bar is editing, the press is checked against shapes first. Only a
            // press that reaches the end of this loop without returning goes on to
            // FinishScriptEdit and then to normal handling.
            if (script_bar.IsEditProgress)
            {
                for (int i = shapes.Count - 1; i >= 0; i--)
                {
                    // A condition-area hit on the shape that owns the gasket while a condition is
                    // being edited is treated as a button-up and keeps the edit open. A condition
                    // hit on any other shape breaks out of the loop and finishes the edit.
                    if (shapes.ElementAt(i).containsCondition(mx, my))
                    {
                        if (script_bar.m_Gasket.owner == shapes.ElementAt(i) && script_bar.m_Gasket.isCondition)
                        {
                            drawRoot_MouseLeftButtonUp(sender, e); //отлавливаем драг
                            return;
                        }
                        break;
                    }

                    // On the gasket owner (unless it is a special shape), a body click finishes
                    // the edit in condition mode and keeps editing otherwise. On other shapes, the
                    // edit finishes unless the modifier state is exactly Control. With Control, a
                    // constant or expression that has output slots pastes its title between colons
                    // (title Total gives ":Total:") while the edit continues.
                    if (shapes.ElementAt(i).ContainsFull(mx, my))
                    {
                        Shape sh = shapes.ElementAt(i);
                        if (script_bar.m_Gasket.owner == sh && !(sh is ShapeSpecial))
                        {
                            if (script_bar.m_Gasket.isCondition)
                                break;
                            else return;
                        }
                        else
                        {
                            if (Keyboard.Modifiers != ModifierKeys.Control)
                                break;

                            if (sh is ShapeConstant || sh is ShapeExpression)
                            {
                                if (sh.outSlotAreas.Count > 0)
                                    script_bar.PasteVar(":" + shapes.ElementAt(i).title + ":");
                            }
                            return;
                        }
                    }
                }

                FinishScriptEdit(); //завершаем, если кликнули не на самом шейпе, а рядом
            }

            // This is set before hit testing. Branches that start no drag, resize or connection
            // clear it again, either directly or through the button-up call.
            isLeftBtnPressed = true;

            // The first shape whose full bounds contain the point always returns from inside this
            // loop. Only points outside every shape reach the background handling after the loop.
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                // A condition-area press selects that condition and ends the press. A double click
                // on an editable shape also opens the script bar editor.
                if (shapes.ElementAt(i).containsCondition(mx, my))
                {
                    Shape_OnCondition(shapes.ElementAt(i));
                    drawRoot_MouseLeftButtonUp(sender, e);

                    if (isDoubleClick && !shapes.ElementAt(i).IsReadOnly)
                    {
                        script_bar.StartEdit();
                        Refresh();
                    }
                    return;
                }

                if (shapes.ElementAt(i).ContainsFull(mx, my))
                {
                    // A locked canvas skips delete, slot buttons, help, router slots, resizing and
                    // slot areas. Head presses below still select, drag and open editors.
                    if (!IsLocked)
                    {
                        // && binds tighter than ||, so CanMinimize is only checked for
                        // ShapeSpecial, while ContainDeliter applies to the whole group. The
                        // delete button counts for focused shapes, grids, lookup grids and
                        // minimizable special shapes, and SaveState records the removal.
                        if ((shapes.ElementAt(i).InFocus || shapes.ElementAt(i) is ShapeGrid
                                || shapes.ElementAt(i) is ShapeGridLookup
                                || shapes.ElementAt(i) is ShapeSpecial && ((ShapeSpecial) shapes.ElementAt(i)).CanMinimize)
                            && shapes.ElementAt(i).ContainDeliter(mx, my))
                        {
                            Shape_OnHeadDeliter(shapes.ElementAt(i));
                            drawRoot_MouseLeftButtonUp(sender, e);
                            SaveState();
                            return;
                        }

                        {
                            // The slot delete and insert hit tests return idx -1 when the point
                            // misses every button. The separate blocks keep each sl_t local.
                            Shape.slotAreaInfo_t sl_t = shapes.ElementAt(i).ContainSlotDeliter(mx, my);
                            if (sl_t.idx != -1)
                            {
                                Shape_OnSlotDeliter(shapes.ElementAt(i), sl_t);
                                drawRoot_MouseLeftButtonUp(sender, e);
                                return;
                            }
                        }

                        {
                            Shape.slotAreaInfo_t sl_t = shapes.ElementAt(i).ContainSlotInserter(mx, my);
                            if (sl_t.idx != -1)
                            {
                                Shape_OnSlotInserter(shapes.ElementAt(i), sl_t);
                                drawRoot_MouseLeftButtonUp(sender, e);
                                return;
                            }
                        }

                        {
                            // The help button only reacts when the shape type has a non-empty help
                            // link. The link is passed to Process.Start.
                            string hl = EShapeTypes.GetHelpLink(shapes.ElementAt(i));
                            if (!string.IsNullOrEmpty(hl) && shapes.ElementAt(i).ContainHelpBtn(mx, my))
                            {
                                System.Diagnostics.Process.Start(hl);
                                drawRoot_MouseLeftButtonUp(sender, e);
                                return;
                            }
                        }

                        // A single click on an unimplemented slot of an editable router creates a
                        // message-translator workflow shape at the slot's position. Router output
                        // ri.idx is connected to its input 0, and its output 0 goes to the first
                        // workflow-end shape in the list, if any exists. Shape_OnHead then starts
                        // dragging the new shape with offsets taken from its origin, so the user
                        // places it in the same gesture.
                        if (shapes.ElementAt(i) is ShapeWorkflowRouter && !isDoubleClick && !shapes.ElementAt(i).IsReadOnly)
                        {
                            ShapeWorkflowRouter shpr = shapes.ElementAt(i) as ShapeWorkflowRouter;
                            ShapeWorkflowRouter.routerSlotInfo_t ri = shpr.ContainsRoulterSlot(mx, my);
                            if (ri.idx != -1 && !ri.isImpl)
                            {
                                unHighLightAll();
                                ResetFocusFromAll();
                                FocusShape(shpr, true);

                                ShapeWorkflow sh_t = new ShapeWorkflow(this, ri.x, ri.y, EShapeTypes.SubType.xMessageTranslator, "");
                                shapes.Add(sh_t);

                                connect(shpr, sh_t, ri.idx, 0, false, true);
                                foreach (var item in shapes)
                                    if (item is ShapeWorkflow && (item as ShapeWorkflow).type == EShapeTypes.SubType.xWorkflowEnd)
                                    {
                                        connect(sh_t, item, 0, 0, false, true);
                                        break;
                                    }

                                dragoffx = mx - sh_t.x;
                                dragoffy = my - sh_t.y;
                                Shape_OnHead(sh_t);
                                return;
                            }
                        }
                    }

                    // Branch order matters here. A ShapeWorkflowRouter also matches the
                    // ShapeWorkflow test, and ShapeMultiExpression is excluded from the expression
                    // branch. A type that matches no branch only gets the button-up.
                    if (shapes.ElementAt(i).ContainHead(mx, my))
                    {
                        if (isDoubleClick)
                        {
                            Shape selShape = shapes.ElementAt(i);
                            if (shapes.ElementAt(i) is ShapeCode code)
                            {
                                SolutionManager.ShowCodeEditorWin(code, "Edit Code", CollectScriptVariables());
                            }
                            else if (shapes.ElementAt(i) is ShapeWorkflow
                                     || shapes.ElementAt(i) is ShapeXSLTForEach)
                            {
                                // For a router, the double click targets the translator under the
                                // pointer if there is one, otherwise the router itself.
                                if (shapes.ElementAt(i) is ShapeWorkflowRouter)
                                {
                                    ShapeWorkflow sh = (shapes.ElementAt(i) as ShapeWorkflowRouter)
                                        .GetTranslatorInPosition(mx, my);
                                    if (sh != null) selShape = sh;
                                }

                                if (OnShapeDblClick != null)
                                    OnShapeDblClick(selShape, new DrawAreaClickEventArgs());

                                e.Handled = true;
                            }
                            else if (shapes.ElementAt(i) is ShapeXSLTInclude)
                            {
                                if (OnShapeDblClick != null)
                                    OnShapeDblClick(selShape, new DrawAreaClickEventArgs());

                                e.Handled = true;
                            }
                            else if (shapes.ElementAt(i) is ShapeSpecial)
                            {
                                if (OnShapeDblClick != null)
                                    OnShapeDblClick(selShape, new DrawAreaClickEventArgs());

                                e.Handled = true;
                            }
                            else if (shapes.ElementAt(i) is ShapeGridLookup && !shapes.ElementAt(i).IsReadOnly)
                            {
                                ((ShapeGridLookup)shapes.ElementAt(i)).SetSizeByContent();
                                if (OnShapeDblClick != null)
                                    OnShapeDblClick(selShape, new DrawAreaClickEventArgs());

                                e.Handled = true;
                            }
                            else if (shapes.ElementAt(i) is ShapeXslTransform)
                            {
                                // The expression editor opens only when sourceFormat, which
                                // defaults to "Data", equals "Data". In every case the event is
                                // marked handled.
                                if (shapes.ElementAt(i).dataStore.GetDefaultedValue("sourceFormat", "Data") == "Data")
                                    Shape_OnExpressionEdit(selShape, e);

                                e.Handled = true;
                            }
                            else if ((shapes.ElementAt(i) is ShapeExpression || shapes.ElementAt(i) is ShapeConstant)
                                     && !(shapes.ElementAt(i) is ShapeMultiExpression))
                            {
                                Shape_OnExpressionEdit(selShape, e);
                                e.Handled = true;
                            }

                            drawRoot_MouseLeftButtonUp(sender, e);
                        }
                        else
                        {
                            // The offset is from the shape origin to the pointer. A press at
                            // (150,80) on a shape at (100,60) gives (50,20), so dragging keeps
                            // that grab point under the pointer.
                            dragoffx = mx - shapes.ElementAt(i).x;
                            dragoffy = my - shapes.ElementAt(i).y;

                            Shape_OnHead(shapes.ElementAt(i));
                        }

                        return;
                    }

                    if (!IsLocked)
                    {
                        // Resizers are tested before slot areas, so a point lying on both starts a
                        // resize.
                        Shape.ResizerLocations eResize = Shape.ResizerLocations.NONE;
                        if (shapes.ElementAt(i).containsResizer(mx, my, out eResize))
                        {
                            Shape_OnResize(shapes.ElementAt(i), eResize);
                            return;
                        }

                        // The slot handlers return false when no connection drag starts, and the
                        // press flag is then cleared. Otherwise the mouse is captured so moves and
                        // the release still reach the canvas when outside it.
                        if (shapes.ElementAt(i).containsOutSlotArea(mx, my))
                        {
                            if (!Shape_OnOutSlotArea(shapes.ElementAt(i), mx, my))
                                isLeftBtnPressed = false;
                            else
                                Mouse.Capture(this);
                            return;
                        }

                        if (shapes.ElementAt(i).containsInSlotArea(mx, my))
                        {
                            Mouse.Capture(this);

                            if (!Shape_OnInSlotArea(shapes.ElementAt(i), mx, my))
                                isLeftBtnPressed = false;
                            else
                                Mouse.Capture(this);
                            return;
                        }
                    }

                    // A press inside a shape that hits no active part is consumed without changing
                    // focus or selection.
                    isLeftBtnPressed = false;
                    return;
                }

                // This is checked only after the bounds test fails. A double click on a workflow
                // attachment raises OnShapeDblClick with the artifact as data, and the loop keeps
                // going, so the background code below still runs.
                if (shapes.ElementAt(i) is ShapeWorkflow && isDoubleClick)
                {
                    Artifact att = (shapes.ElementAt(i) as ShapeWorkflow).ContainAttachment(mx, my);
                    if (att != null)
                    {
                        if (OnShapeDblClick != null)
                            OnShapeDblClick(shapes.ElementAt(i), new DrawAreaClickEventArgs {data = att});

                        e.Handled = true;
                    }
                }
            }

            // On a background press, selection, focus and highlight are cleared. A single click
            // also resets the multi-selection and, when unlocked, places a zero-size rectangle at
            // the pointer; a double click keeps the existing multi-selection.
            if (selection != null)
                selection = null;

            ResetFocusFromAll();
            unHighLightAll();

            if (!isDoubleClick)
            {
                ResetMultiSelection();

                if (!IsLocked)
                {
                    multiselect_pivot.X = mx;
                    multiselect_pivot.Y = my;
                    multiselect_rectangle.Height = 0;
                    multiselect_rectangle.Width = 0;
                    SetLeft(multiselect_rectangle, multiselect_pivot.X);
                    SetTop(multiselect_rectangle, multiselect_pivot.Y);
                }
            }

            Refresh();
        }

        /// <summary>
        /// Only the object's first connection is used, and in-slots take precedence over out-slots.
        /// An object with neither leaves direction 0 and shows nothing.
        /// </summary>
        private void ShowCtxMenu(DrawObject mySel, double mx, double my)
        {
            var conn = new connection_t();
            List<ShapeRelations.RelationsInfo> objs = new List<ShapeRelations.RelationsInfo>();

            //есть ли открытое окно PopupGlobalChildWindow: поиск шейпов не работает, если открыт PopupGlobalChildWindow
            IWindowCanPopupGlobalChildWindow wndParent = Utils.ActiveWindow as IWindowCanPopupGlobalChildWindow;
            if (Utils.ActiveWindow != null && PopupGlobalChildWindow.GetOpenPopupWindow(wndParent) != null &&
                PopupGlobalChildWindow.GetOpenPopupWindow(wndParent).IsVisible)
                return;

            // Direction 1 uses the first incoming connection and asks GetObjectsForSend about its
            // source shape. Direction 2 uses the first outgoing connection and asks
            // GetObjectsForReceive about its target. Without a worksheet the type is UNDEFINED.
            int direction = 0;
            if (mySel.inSlots.Count > 0) // droped to left
            {
                direction = 1;
                conn = getConnection(mySel.inSlots[0]);
                var o = conn.fromObj as Shape;
                objs = ShapeRelations.GetObjectsForSend(o, myws != null ? myws.xtype : WorkSheetType.UNDEFINED);
            }
            else if (mySel.outSlots.Count > 0) // droped to right
            {
                direction = 2;
                conn = getConnection(mySel.outSlots[0]);
                var o = conn.toObj as Shape;
                objs = ShapeRelations.GetObjectsForReceive(o, myws != null ? myws.xtype : WorkSheetType.UNDEFINED);
            }

            if (objs.Count > 0 && direction != 0)
            {
                // One menu item is built for each candidate, titled and hinted from its shape type
                // info.
                ContextMenu mnuObj = new ContextMenu();
                for (int i = 0; i < objs.Count; i++)
                {
                    var elem = objs[i];
                    EShapeTypeInfo etp = EShapeTypes.GetTypeInfo(elem.subtype);
                    MenuItem mnuItem = new MenuItem();
                    mnuItem.Header = etp.Title;
                    mnuItem.ToolTip = etp.Hint;

                    // A vector icon is built from path data unless old icons are configured or no
                    // path exists; otherwise a bitmap is decoded from the base64 icon.
                    if (etp.Icon_pathString != null && !IWSConfig.useOldIcon)
                    {
                        mnuItem.Icon = new Path()
                        {
                            Data = Geometry.Parse(etp.Icon_pathString),
                            Fill = Brushes.Black,
                            Stroke = Brushes.Black,
                            StrokeThickness = 0.3,
                            Stretch = Stretch.Uniform,
                            Width = 17,
                            Height = 15
                        };
                    }
                    else
                    {
                        mnuItem.Icon = new Image {Source = ImageConverter.GetImage(etp.Icon_base64String), Width = 20, Height = 13};
                    }

                    // elem is declared inside the loop, so each handler captures its own
                    // candidate. The new shape is added at the press point. For direction 1 it is
                    // wired from the source's original out slot into its input 0, and for
                    // direction 2 from its output 0 into the target's original in slot. Wiring
                    // happens only if the new shape has slot areas on that side, and it goes
                    // through OnManualConnect so expressions are set as for hand-made links.
                    mnuItem.Click += delegate(object sender, RoutedEventArgs e)
                    {
                        Shape newShape = AddShape(elem.type, elem.subtype, new Point(mx, my));
                        if (newShape == null) return;

                        if (direction == 1 && newShape.inSlotAreas.Count > 0)
                            OnManualConnect(conn.fromObj, newShape, conn.conn.fromIDX, 0);
                        else if (direction == 2 && newShape.outSlotAreas.Count > 0)
                            OnManualConnect(newShape, conn.toObj, 0, conn.conn.toIDX);

                        FocusSingleShape(newShape, true);
                    };
                    mnuObj.Items.Add(mnuItem);
                }

                // The menu is opened from code against the canvas and shifted 20 units up and
                // left.
                mnuObj.HorizontalOffset = -20;
                mnuObj.VerticalOffset = -20;
                mnuObj.PlacementTarget = this;
                mnuObj.IsOpen = true;
            }
        }

        /// <summary>
        /// Works in two phases. First it builds exs, a reference to s1's output slot fromIdx whose
        /// delimiters depend on the source kind: grids supply their own alias, file mashups use
        /// pipes, slot panels use at signs, and the other kinds use colons. Then the target type
        /// decides where exs is stored. A multi-expression titled Calc with out slot Sum gives
        /// ":Calc.Sum:", and as a file mashup "|Calc.Sum|".
        /// </summary>
        public void OnManualConnect(DrawObject s1, DrawObject s2, int fromIdx = 0, int toIdx = 0)
        {
            // Connections rejected by isConnectionValid are dropped without any message.
            if (!isConnectionValid(s1, s2, fromIdx, toIdx, false, false)) return;

            string exs = ""; //выражение, по которому осуществляем соединение
            if (s1 is ShapeGrid)
            {
                exs = ((ShapeGrid) s1).GenerateAlias(fromIdx);
            }
            else if (s1 is ShapeSpecial && ((ShapeSpecial) s1).type == EShapeTypes.SubType.xFileMashup)
            {
                // The concatenation always contains at least the dot, so the delimiters are always
                // added in this branch and the next.
                exs = (s1 as IShapeMultiExpression).title + "." + (s1 as IShapeMultiExpression).OutSlotAreasInfo[fromIdx].Name;
                if (!string.IsNullOrEmpty(exs)) exs = "|" + exs + "|";
            }
            else if (s1 is IShapeMultiExpression)
            {
                exs = (s1 as IShapeMultiExpression).title + "." + (s1 as IShapeMultiExpression).OutSlotAreasInfo[fromIdx].Name;
                if (!string.IsNullOrEmpty(exs)) exs = ":" + exs + ":";
            }
            else if (s1 is ShapeXslTransform)
            {
                exs = ":" + s1.title + ".RESULT_DATA:";
            }
            else if (s1 is ShapeExpression)
            {
                exs = (s1 as ShapeExpression).title;
                if (!string.IsNullOrEmpty(exs)) exs = ":" + exs + ":";
            }
            else if (s1 is ShapeConstant)
            {
                exs = (s1 as ShapeConstant).title;
                if (!string.IsNullOrEmpty(exs)) exs = ":" + exs + ":";
            }
            else if (s1 is ShapeCode)
            {
                // The code shape uses the label of its output slot area fromIdx as the reference
                // name.
                exs = (s1 as ShapeCode).outSlotAreas[fromIdx].label;
                if (!string.IsNullOrEmpty(exs)) exs = ":" + exs + ":";
            }
            else if (s1 is ShapeGridLookup)
            {
                // This applies only when GetOutVars has an entry for fromIdx. For
                // xTranslatorForEach the title prefix is left out, so variable Code becomes
                // ":Code:" instead of ":T.Code:" for a lookup titled T.
                SortedDictionary<int, string> outVars = (s1 as ShapeGridLookup).GetOutVars();
                if (outVars.ContainsKey(fromIdx))
                {
                    exs = outVars[fromIdx];
                    if (!string.IsNullOrEmpty(exs))
                        exs = ":" + ((s1 as ShapeGridLookup).type == EShapeTypes.SubType.xTranslatorForEach
                                  ? ""
                                  : (s1 as ShapeGridLookup).title + ".") + exs + ":";
                }
            }
            else if (s1 is ShapeSlotPanel)
            {
                // The key of the fromIdx-th pair is wrapped in at signs. An index past the end
                // leaves exs empty.
                List<KeyValuePair<string, string>> outVars = (s1 as ShapeSlotPanel).GetOutVars();
                if (outVars.Count > fromIdx)
                    exs = "@" + outVars.ElementAt(fromIdx).Key + "@";
            }

            // The join plugin may take over the connection entirely, and returning true ends
            // processing here.
            if (getPlugin<TranslatorJoinPlugin>().OnManualConnect(s1, s2, fromIdx, toIdx, exs))
                return;

            // In currInfo, key 0 supplies the field name and key 1 the current expression for
            // error message 15. If a different non-empty expression exists, the user confirms the
            // replacement, and No aborts. A null currInfo skips the other target branches and
            // falls through to the source-based connect at the end.
            if (s2 is ShapeGridLookup && !string.IsNullOrEmpty(exs) && !(s2 as ShapeGridLookup).IsReadOnly)
            {
                SortedDictionary<int, string> currInfo = (s2 as ShapeGridLookup).content.GetInField(toIdx);
                if (currInfo != null)
                {
                    if (currInfo.Count > 1 && currInfo.ContainsKey(1) && currInfo[1] != exs &&
                        !string.IsNullOrEmpty(currInfo[1]))
                        if (
                            MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(15), currInfo[0], currInfo[1], exs),
                                "",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            return;
                    (s2 as ShapeGridLookup).content.SetExpression(exs, toIdx);
                    connect(s1, s2, fromIdx, toIdx, false, true);
                    SaveState();
                    return;
                }
            }
            else if (s2 is ShapeGrid && !string.IsNullOrEmpty(exs) && !(s2 as ShapeGrid).IsReadOnly)
            {
                // This works like the lookup case, except connections are rebuilt from the
                // expression by SetGridConnectionsByExpression instead of a single connect.
                SortedDictionary<int, string> currInfo = (s2 as ShapeGrid).GetPanelElement(toIdx);
                if (currInfo != null)
                {
                    if (currInfo.Count > 1 && currInfo.ContainsKey(1) && currInfo[1] != exs &&
                        !string.IsNullOrEmpty(currInfo[1]))
                        if (
                            MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(15), currInfo[0], currInfo[1], exs),
                                "",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            return;
                    (s2 as ShapeGrid).SetExpression(exs, toIdx);
                    SetGridConnectionsByExpression(s2 as ShapeGrid, exs, toIdx);
                    SaveState();
                    return;
                }
            }
            else
            {
                // If the target in slot already holds an expression, the user confirms the
                // replacement and every connection into that slot is destroyed first. This keeps
                // one source per slot; then the expression is stored and the new connection made.
                if (s2 is IShapeMultiExpression && !string.IsNullOrEmpty(exs))
                {
                    //remove existing connections
                    if ((s2 as IShapeMultiExpression).InSlotAreasInfo.Count > toIdx &&
                        !string.IsNullOrEmpty((s2 as IShapeMultiExpression).InSlotAreasInfo[toIdx].Expression))
                    {
                        if (
                            MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(15),
                                (s2 as IShapeMultiExpression).title,
                                (s2 as IShapeMultiExpression).InSlotAreasInfo[toIdx].Expression,
                                exs),
                                "",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            return;

                        var conex = conns.Where(c => c.toObj == s2 && c.conn.toIDX == toIdx);
                        for (int i = conex.Count() - 1; i >= 0; i--)
                            destroyConnection(conex.ElementAt(i).conn);
                    }

                    (s2 as IShapeMultiExpression).SetExpressionToSlot(exs, toIdx, DrawSlotArea.slot_direction_e.IN);
                    connect(s1, s2, fromIdx, toIdx, false, true);
                    SaveState();
                    return;
                }
                // Only slot 0 of an expression target is handled. Existing connections into it are
                // removed even when the current expression is empty, before connecting and storing
                // exs.
                if (s2 is ShapeExpression && toIdx == 0 && !string.IsNullOrEmpty(exs) &&
                    !(s2 as ShapeExpression).IsReadOnly)
                {
                    //remove existing connections
                    if (!string.IsNullOrEmpty((s2 as ShapeExpression).Expression))
                    {
                        if (
                            MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(15),
                                (s2 as ShapeExpression).title, (s2 as ShapeExpression).Expression,
                                exs), "",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    var conex = conns.Where(c => c.toObj == s2 && c.conn.toIDX == toIdx);
                    for (int i = conex.Count() - 1; i >= 0; i--)
                        destroyConnection(conex.ElementAt(i).conn);

                    connect(s1, s2, fromIdx, toIdx, false, true);
                    (s2 as ShapeExpression).Expression = exs;
                    SaveState();
                    return;
                }

                // Slot 0 sets GROUP_BY, 1 ORDER_BY and 2 WHERE. Any other index still connects
                // without setting a clause.
                if (s2 is ShapeGROUP && !string.IsNullOrEmpty(exs) && !(s2 as ShapeGROUP).IsReadOnly)
                {
                    if (toIdx == 0)
                        (s2 as ShapeGROUP).GROUP_BY = exs;
                    else if (toIdx == 1)
                        (s2 as ShapeGROUP).ORDER_BY = exs;
                    else if (toIdx == 2)
                        (s2 as ShapeGROUP).WHERE = exs;
                    connect(s1, s2, fromIdx, toIdx, false, true);
                    (s2 as ShapeGROUP).Update();
                    return;
                }
                // The panel's connections are rebuilt from its slot expressions instead of adding
                // a single connection.
                if (s2 is ShapeSlotPanel && !string.IsNullOrEmpty(exs) && !(s2 as ShapeSlotPanel).IsReadOnly)
                {
                    (s2 as ShapeSlotPanel).SetExpressionToSlot(exs, toIdx);
                    SetConnectionsByExpression(s2 as Shape, null);
                    SaveState();
                    return;
                }
            }

            // This is reached when no target branch applied, for example with empty exs, a
            // read-only target or an unmatched type. An editable GROUP source connects only to
            // grids and takes the row caption of the target slot as its XML message tag.
            if (s1 is ShapeGROUP && !(s1 as ShapeGROUP).IsReadOnly)
            {
                if (!(s2 is ShapeGrid))
                    return;
                string gridOutputTagName = (s2 as ShapeGrid).content.GetRowCaption(toIdx);
                (s1 as ShapeGROUP).XMLMESSAGETAG = gridOutputTagName;
                connect(s1, s2, fromIdx, toIdx, false, true);
                (s1 as ShapeGROUP).Update();
            }
            else
            {
                if (!(s1 as Shape).IsReadOnly)
                    connect(s1, s2, fromIdx, toIdx, false, true);
                SaveState();
            }
        }

        /// <summary>
        /// Selects this line alone and scrolls a grid or lookup grid at either end so the connected
        /// slot row is visible.
        /// </summary>
        public void OnDrawLineClick(DrawLine mySel)
        {
            ResetFocusFromAll();
            unHighLightAll();

            mySel.highLight();
            mySel.infocus = true;
            mySel.IsSelected = true;
            mySel.SetKeyboardFocus();
            var l_t = getConnection(mySel);
            if (l_t.toObj is ShapeGrid)
                (l_t.toObj as ShapeGrid).ScrollToSlot(l_t.conn.toIDX);
            if (l_t.fromObj is ShapeGrid)
                (l_t.fromObj as ShapeGrid).ScrollToSlot(l_t.conn.fromIDX);
            if (l_t.toObj is ShapeGridLookup)
                (l_t.toObj as ShapeGridLookup).ScrollToInSlot(l_t.conn.toIDX);
            if (l_t.fromObj is ShapeGridLookup)
                (l_t.fromObj as ShapeGridLookup).ScrollToOutSlot(l_t.conn.fromIDX);
            Refresh();
        }

        private void Shape_OnHeadDeliter(Shape mySel)
        {
            removeShape(mySel);
        }

        /// <summary>
        /// Connections on the chosen side whose slot index matches are destroyed and removed. The
        /// loop runs backwards so RemoveAt does not skip entries. The slot area is removed after
        /// its connections.
        /// </summary>
        public void Shape_OnSlotDeliter(Shape mySel, Shape.slotAreaInfo_t sl_t)
        {
            if (sl_t.direction == DrawSlotArea.slot_direction_e.IN)
            {
                for (int i = mySel.inSlots.Count - 1; i >= 0; i--)
                    if (mySel.inSlots[i].toIDX == sl_t.idx)
                    {
                        destroyConnection(mySel.inSlots[i], mySel);
                        mySel.inSlots.RemoveAt(i);
                    }
            }

            if (sl_t.direction == DrawSlotArea.slot_direction_e.OUT)
            {
                for (int i = mySel.outSlots.Count - 1; i >= 0; i--)
                    if (mySel.outSlots[i].fromIDX == sl_t.idx)
                    {
                        destroyConnection(mySel.outSlots[i], mySel);
                        mySel.outSlots.RemoveAt(i);
                    }
            }

            mySel.RemoveSlotArea(sl_t.idx, sl_t.direction);

            // For a router, the translator at that index is removed, and the returned route name
            // removes the matching case from the router's source.
            if (mySel is ShapeWorkflowRouter)
            {
                string routeName = (mySel as ShapeWorkflowRouter).RemoveTranslator(sl_t.idx);
                RemoveCaseFromRouter((mySel as ShapeWorkflowRouter).Source, routeName);
            }

            unHighLightAll();
            ResetFocusFromAll();
            FocusShape(mySel, true);
            Refresh();
            SaveState();
        }

        /// <summary>
        /// A push action adds a slot at the end of the given side; otherwise a new slot is inserted
        /// before index idx.
        /// </summary>
        public void Shape_OnSlotInserter(Shape mySel, Shape.slotAreaInfo_t sl_t)
        {
            if (sl_t.is_action_push)
                mySel.PushSlot(sl_t.direction);
            else
                mySel.InsertSlotBefore(sl_t.idx, sl_t.direction);
            unHighLightAll();
            ResetFocusFromAll();
            FocusShape(mySel, true);
            Refresh();
            SaveState();
        }
    }
}
