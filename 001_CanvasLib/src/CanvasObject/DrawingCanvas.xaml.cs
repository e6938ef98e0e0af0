/*
 * Handles mouse events raised by shapes on the canvas, builds and removes connections between draw
 * objects, spreads focus and highlight through the connection graph, and schedules repaints. Each
 * connection is kept in three places that must stay in step: the lines list, a connection_t record
 * in conns linking the DrawLine to its from and to objects, and the slot lists of both objects;
 * connect adds to all three and destroyConnection clears them. Selection state (selection,
 * dragging, resizing, selectionZoneTL/BR) is written by the event handlers and the focus methods.
 * Drawing is deferred: Refresh marks the canvas invalid and starts frameTimer, whose tick calls
 * draw.
 */
using CanvasLib.Controls.ScriptBar;
using CanvasLib.Objects;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using TaskDialogInterop;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Focuses only this shape and hands the script bar a gasket holding its condition
        /// expression.
        /// </summary>
        private void Shape_OnCondition(Shape mySel)
        {
            FocusSingleShape(mySel, true);

            ScriptEditorGasket gasket = new ScriptEditorGasket
            {
                ScriptValue = mySel.ConditionExpression,
                owner = mySel,
                isCondition = true
            };

            // The handler captures mySel, so each edit in the script bar writes back to this
            // shape's condition and then rebuilds its condition connections from the new
            // expression.
            gasket.OnChange += (sender, e) =>
            {
                mySel.ConditionExpression = sender.ScriptValue;
                SetConditionConnectionsByExpression(mySel, mySel.ConditionObject);
            };
            SetScriptGasket(gasket);
        }

        /// <summary>
        /// With the shape unfocused and Ctrl held, it joins the multi-selection and the selection
        /// zone becomes the bounding box of all focused shapes plus 12 on each side horizontally.
        /// With shapes at (10,20) 100x50 and (200,40) 80x30 the box is (10,20)-(280,70), widened to
        /// (-2,20)-(292,70). A click on an already focused shape keeps the rest focused only while
        /// a multi-selection exists.
        /// </summary>
        private void Shape_OnHead(Shape mySel)
        {
            if (!mySel.InFocus)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    FocusShape(mySel);

                    selectionZoneTL = new Point(mySel.x, mySel.y);
                    selectionZoneBR = new Point(mySel.x + mySel.width, mySel.y + mySel.height);
                    foreach (Shape s in shapes)
                    {
                        if (s.InFocus)
                        {
                            selectionZoneTL.X = Math.Min(selectionZoneTL.X, s.x);
                            selectionZoneTL.Y = Math.Min(selectionZoneTL.Y, s.y);

                            selectionZoneBR.X = Math.Max(selectionZoneBR.X, s.x + s.width);
                            selectionZoneBR.Y = Math.Max(selectionZoneBR.Y, s.y + s.height);
                        }
                    }
                    selectionZoneTL.X -= 12;
                    selectionZoneBR.X += 12;
                }
                else
                {
                    FocusSingleShape(mySel);
                }
            }
            else
            {
                // A zone corner left at zero is read as no multi-selection, since
                // ResetMultiSelection and an empty CalcSelectionLimits set both corners to (0,0).
                if (selectionZoneBR.Y != 0 && selectionZoneBR.X != 0)
                    FocusShape(mySel);
                else
                    FocusSingleShape(mySel);
            }

            // On a locked canvas the click still changes focus but starts no drag.
            if (!IsLocked)
            {
                selection = mySel;
                dragging = true;
            }

            Refresh();
        }

        /// <summary>
        /// Leaves this shape as the only focused one, then, when unlocked, records the grabbed
        /// handle and lays resizer_rectangle exactly over the shape's current bounds so the resize
        /// drag starts from them.
        /// </summary>
        private void Shape_OnResize(Shape mySel, Shape.ResizerLocations resizerLoc)
        {
            unHighLightAll();
            ResetFocusFromAll();
            FocusShape(mySel);
            if (!IsLocked)
            {
                selection = mySel;
                activeResizer = resizerLoc;
                resizing = true;
                var myx = mySel.x;
                var myy = mySel.y;
                Canvas.SetTop(resizer_rectangle, myy);
                Canvas.SetLeft(resizer_rectangle, myx);
                resizer_rectangle.Height = mySel.height;
                resizer_rectangle.Width = mySel.width;
            }
            Refresh();
        }

        /// <summary>
        /// Returns false when the point is not over an out slot, since GetOutSlotIdx is negative
        /// there. Otherwise a temporary DrawDropzone is connected to that slot and becomes the
        /// dragged selection, so the new line follows the mouse until it is dropped on a glowing IN
        /// slot.
        /// </summary>
        private bool Shape_OnOutSlotArea(Shape shapeFrom, double mx, double my)
        {
            int dropped_slot_idx = shapeFrom.GetOutSlotIdx(mx, my);
            if(dropped_slot_idx < 0)
                return false;

            DrawDropzone tmpd = new DrawDropzone(shapeFrom.ctx, mx, my);
            dropzones.Add(tmpd);
            // ignoreReadOnly is passed as false here, while connect defaults it to true.
            connect(shapeFrom, tmpd, dropped_slot_idx, 0, shapeFrom.IsReadOnly, false);
            
            selection = tmpd;

            ResetFocusFromAll();
            unHighLightAll();                     
            highLight(tmpd);
            GlowSlots(DrawSlotArea.slot_direction_e.IN);
            OnUpdateHint?.Invoke("You can create a connection to any slot, that glow green.", new RoutedEventArgs());
            tmpd.InFocus = true;
            dragging = true;
            Refresh();
            return true;
        }

        /// <summary>
        /// Mirror of Shape_OnOutSlotArea for in slots: the dropzone feeds the slot, the target
        /// shape is highlighted, and OUT slots glow as drop targets.
        /// </summary>
        private bool Shape_OnInSlotArea(Shape shapeTo, double mx, double my)
        {
            int dropped_slot_idx = shapeTo.GetInSlotIdx(mx, my);
            if (dropped_slot_idx < 0)
                return false;

            DrawDropzone tmpd = new DrawDropzone(shapeTo.ctx, mx, my);
            dropzones.Add(tmpd);
            connect(tmpd, shapeTo,0, dropped_slot_idx, shapeTo.IsReadOnly, false);
            selection = tmpd;
            ResetFocusFromAll();
            unHighLightAll();
            highLight(shapeTo);
            GlowSlots(DrawSlotArea.slot_direction_e.OUT);
            OnUpdateHint?.Invoke("You can create a connection to any slot, that glow green.", new RoutedEventArgs());
            tmpd.InFocus = true;
            dragging = true;
            Refresh();
            return true;
        }

        /// <summary>
        /// A ShapeSpecial may claim the click through SetScriptGasketToSlot and return false to
        /// skip the script bar. Otherwise myws gets the first chance to start editing; the script
        /// bar opens only when there is no myws or it declines, and the shape is not read-only.
        /// </summary>
        public void Shape_OnExpressionEdit(Shape mySel, MouseButtonEventArgs e)
        {
            ResetMultiSelection();
            unHighLightAll();
            ResetFocusFromAll();

            FocusShape(mySel, true);

            bool setGasket = true;
            if (mySel is ShapeSpecial)
                setGasket = (mySel as ShapeSpecial).SetScriptGasketToSlot(e);

            if (setGasket)
            {
                if ((myws == null || !myws.StartShapeEdit(mySel, e)) && !mySel.IsReadOnly) script_bar.StartEdit();
            }

            Refresh();
        }

        /// <summary>
        /// References are matched as marker plus title plus a dot, with '|' as the marker when the
        /// renamed shape is xFileMashup and ':' otherwise. Renaming "Orders" to "Sales" turns
        /// ":Orders." into ":Sales." but leaves ":OrdersOld." alone, because the dot must follow
        /// the title directly.
        /// </summary>
        public void Shape_OnRename(Shape mySel, string oldTitle, string newTitle, bool updateConnections = true)
        {
            // The marker depends on the type of the renamed shape, not on the shape whose text is
            // being rewritten.
            char markerSign = mySel.type == EShapeTypes.SubType.xFileMashup ? '|' : ':';

            oldTitle = $"{markerSign}{oldTitle}.";
            newTitle = $"{markerSign}{newTitle}.";

            // Any exception thrown while rewriting or validating is caught; rewrites already made
            // stay in place and the canvas is only refreshed.
            try
            {
                if (updateConnections)
                {
                    foreach (var s in shapes.Where(s => s != mySel))
                    {
                        if (s != null)
                        {
                            // Multi-expression shapes keep one expression per in slot, and each
                            // non-empty one is rewritten.
                            if (s is IShapeMultiExpression)
                            {
                                foreach (var expr_in_slot in ((IShapeMultiExpression)s).InSlotAreasInfo)
                                {
                                    string tmp = expr_in_slot.Value.Expression;
                                    if (!string.IsNullOrEmpty(tmp))
                                        expr_in_slot.Value.Expression = tmp.Replace(oldTitle, newTitle);
                                }
                            }
                            else if (s is ShapeExpression)
                            {
                                if (!string.IsNullOrEmpty(s.Expression))
                                    s.Expression = s.Expression.Replace(oldTitle, newTitle);
                            }
                            else if (s is ShapeGrid)
                            {
                                // Only receiver grids are scanned, using the column named
                                // "Expression".
                                if (s.type == EShapeTypes.SubType.xReceiver || s.type == EShapeTypes.SubType.xXSLTReceiver)
                                {
                                    int exprInCol = ((ShapeGrid)s).GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Expression");
                                    List<List<XSpreadSheet.Tests.DataCell>> rows = ((ShapeGrid)s).GetSpreadSheetCtrl().GetCellsMatrix();
                                    for (int i = 0; i < rows.Count; i++)
                                        if (rows[i].Count > exprInCol &&
                                            rows[i][exprInCol] != null &&
                                            !string.IsNullOrEmpty(rows[i][exprInCol].Text) &&
                                            rows[i][exprInCol].Text.Contains(oldTitle))
                                            ((ShapeGrid)s).SetCellExpression(rows[i][exprInCol].Text.Replace(oldTitle, newTitle), i, exprInCol);
                                }
                            }
                            else if (s is ShapeGridLookup)
                            {
                                // Lookup grids other than the three translator types listed are
                                // scanned over every row of their input sheet, falling back to
                                // column 1 when no "Expression" column exists.
                                if (s.type != EShapeTypes.SubType.xTranslatorSplitString && s.type != EShapeTypes.SubType.xTranslatorParameter && s.type != EShapeTypes.SubType.xTranslatorProcessInStream)
                                {
                                    int exprInCol = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Expression");
                                    if (exprInCol == -1) exprInCol = 1;
                                    List<List<XSpreadSheet.Tests.DataCell>> rows = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().GetCellsMatrix();
                                    for (int i = 0; i < rows.Count; i++)
                                        if (rows[i].Count > exprInCol &&
                                            rows[i][exprInCol] != null &&
                                            !string.IsNullOrEmpty(rows[i][exprInCol].Text) &&
                                            rows[i][exprInCol].Text.Contains(oldTitle))
                                            ((ShapeGridLookup)s).SetCellExpression(rows[i][exprInCol].Text.Replace(oldTitle, newTitle), i, exprInCol, GridRowClickEventArgs.x_row_direction.IN);
                                } else if (s.type == EShapeTypes.SubType.xTranslatorSplitString)
                                {
                                    int exprInCol = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Expression");
                                    if (exprInCol == -1) exprInCol = 1;

                                    // Split-string translators hold their expression in row 0 of
                                    // the input sheet only.
                                    string cellText = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(exprInCol, 0).Text;
                                    if (!string.IsNullOrEmpty(cellText) &&
                                        cellText.Contains(oldTitle))
                                        ((ShapeGridLookup)s).SetCellExpression(cellText.Replace(oldTitle, newTitle), 0, exprInCol, GridRowClickEventArgs.x_row_direction.IN);
                                }
                            }
                            // Condition expressions are rewritten for every other shape whatever
                            // its type.
                            if (!string.IsNullOrEmpty(s.ConditionExpression))
                                s.ConditionExpression = s.ConditionExpression.Replace(oldTitle, newTitle);
                        }
                    }
                }
                myws.Validate();
                Refresh();
            }
            catch
            {
                Refresh();
            }
        }

        /// <summary>
        /// ApplyChanges runs first, while the edited gasket is still set, because ResetFocusFromAll
        /// installs a fresh empty gasket in the script bar.
        /// </summary>
        private void FinishScriptEdit()
        {
            script_bar.ApplyChanges();
            ResetFocusFromAll();
            unHighLightAll();
            Refresh();
        }

        public void SaveShapeAsLib(Shape shape)
        {
            SolutionManager.AddWSToLib(shape);
        }
        #endregion

        #region Connections

        /// <summary>
        /// Searches only shapes, not dropzones, and leaves the loop once both UIDs are found. If
        /// either UID is missing no connection is made and nothing reports it.
        /// </summary>
        private void connectByUID(string fromUID, string toUID, int fromIdx=0, int toIdx=0, bool isReadOnly = false, bool ignoreReadOnly = false)
        {
            DrawObject f = null;
            DrawObject t = null;
            foreach (Shape s in shapes)
            {
                if (s.UID == fromUID) f = s;
                if (s.UID == toUID) t = s;
                if (f != null && t != null) break;
            }
            if (f != null && t != null) connect(f, t, fromIdx, toIdx, isReadOnly, ignoreReadOnly);
        }

        /// <summary>
        /// Called by connect before the new line exists, it destroys existing connections that the
        /// new one would replace. Dropzone ends and non-Shape targets are exempt, so drag previews
        /// never clear real links. The gateway rules run before the early returns, so a join or
        /// decision source loses its outputs even when the target accepts many inputs.
        /// </summary>
        private void connectionValidate(DrawObject s1, DrawObject s2, int fromIdx = 0, int toIdx = 0)
        {
            if (s1 is DrawDropzone || s2 is DrawDropzone) return;
            if (!(s2 is Shape)) return;

            // A join gateway keeps one outgoing connection: all its real outputs are removed, and
            // only lines to a dropzone survive.
            if (s1 is ShapeRhomb && (s1 as ShapeRhomb).type == EShapeTypes.SubType.xGatewayJoin)
                for (int i = 0; i < s1.outSlots.Count; i++)
                {
                    if (!(getConnection(s1.outSlots[i]).toObj is DrawDropzone)) destroyConnection(s1.outSlots[i], null);
                }

            // A fork gateway target is cleared of its real incoming connections.
            if (s2 is ShapeRhomb && (s2 as ShapeRhomb).type == EShapeTypes.SubType.xGatewayFork)
                for (int i = 0; i < s2.inSlots.Count; i++)
                {
                    if (!(getConnection(s2.inSlots[i]).toObj is DrawDropzone)) destroyConnection(s2.inSlots[i], null);
                }
            // A decision gateway may have several outputs, but each out slot index holds only one;
            // only the line leaving from fromIdx is replaced.
            if (s1 is ShapeRhomb && (s1 as ShapeRhomb).type == EShapeTypes.SubType.xGatewayDecision)
                for (int i = 0; i < s1.outSlots.Count; i++)
                {
                    connection_t tmp = getConnection(s1.outSlots[i]);
                    if (!(tmp.toObj is DrawDropzone))
                        if (tmp.conn.fromIDX == fromIdx) destroyConnection(s1.outSlots[i], null);
                }
            // Expression, router choice and code targets, and the workflow types listed below,
            // accept any number of inputs, so nothing further is removed.
            if (s2 is ShapeExpression || s2 is ShapeRouterChoice || s2 is ShapeCode) return;

            if (s2 is ShapeWorkflow)
            {
                switch (((ShapeWorkflow)s2).type)
                {
                    case EShapeTypes.SubType.xWorkflowEnd:
                        return;
                    case EShapeTypes.SubType.xWorkflowBegin:
                        return;//presented as always connectable
                    case EShapeTypes.SubType.xTask_Unpacker:
                    case EShapeTypes.SubType.xTask_Extractor:
                    case EShapeTypes.SubType.xTask_Loader:
                    case EShapeTypes.SubType.xTaskSQL:
                    case EShapeTypes.SubType.xTask:
                    case EShapeTypes.SubType.xTask_Streaming:
                    case EShapeTypes.SubType.xTask_Request:
                    case EShapeTypes.SubType.xTaskAdapter:
                    case EShapeTypes.SubType.xCoreExtractWCustomTransform:
                    case EShapeTypes.SubType.xPRFSubproccess:
                    case EShapeTypes.SubType.xSubProcess:
                    case EShapeTypes.SubType.xCustomCM:
                    case EShapeTypes.SubType.xTaskUNZIP:
                    case EShapeTypes.SubType.xTaskCMD:
                    case EShapeTypes.SubType.xCoreExtract:
                    case EShapeTypes.SubType.xData_Mashups:
                    case EShapeTypes.SubType.xTaskUnDup:
                    case EShapeTypes.SubType.xTask_Move:
                        return;

                }
            }

            // A group source keeps one real outgoing connection.
            if (s1 is ShapeGROUP)
            {
                for (int i = 0; i < s1.outSlots.Count; i++)
                {
                    if (!(getConnection(s1.outSlots[i]).toObj is DrawDropzone)) destroyConnection(s1.outSlots[i], null);
                }
            }
            // Grids, lookups, gateways, groups and artifacts are exempt from the
            // one-input-per-slot rule that follows.
            if (s2 is ShapeGrid || s2 is ShapeGridLookup || s2 is ShapeRhomb || s2 is ShapeGROUP) return;
            if (s1 is ShapeArtifact || s2 is ShapeArtifact) return;
            // For all other targets, an existing input on the same toIdx is replaced, unless it
            // comes from a dropzone or an artifact.
            if (s2.inSlots.Count > 0)
            {
                for (int i = 0; i < s2.inSlots.Count; i++)
                {
                    if (s2.inSlots[i].toIDX == toIdx)
                    {
                        connection_t existingConnection = getConnection(s2.inSlots[i]);
                        if (!(existingConnection.fromObj is DrawDropzone || existingConnection.fromObj is ShapeArtifact)) destroyConnection(s2.inSlots[i], null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns without change when isConnectionValid rejects the pair. Otherwise
        /// connectionValidate clears conflicting links, then a line is drawn from s1's out point
        /// fromIdx to s2's in point toIdx and registered in lines, both slot lists and conns, which
        /// getConnection and destroyConnection depend on.
        /// </summary>
        public void connect(DrawObject s1, DrawObject s2, int fromIdx = 0, int toIdx = 0, bool isReadOnly = false, bool ignoreReadOnly = true)
        {
            if (!isConnectionValid(s1, s2, fromIdx, toIdx, isReadOnly, ignoreReadOnly)) return;

            connectionValidate(s1, s2, fromIdx, toIdx);

            DrawLine dl = new DrawLine(this, s1.GetOutPoint(fromIdx), s2.GetInPoint(toIdx), fromIdx, toIdx);
            dl.IsReadOnly = isReadOnly;
            // A target that is not a Shape, such as a dropzone during a drag, gets a dotted line.
            if (!(s2 is Shape)) dl.isDotted = true;
            lines.Add(dl);
            s1.AddOutSlot(dl);
            s2.AddInSlot(dl);
            connection_t cntn = new connection_t { conn = dl, fromObj = s1, toObj = s2 };
            conns.Add(cntn);

            // Grid-to-grid links copy the value of the source slot into the target slot when the
            // source can supply one.
            if (s1 is ShapeGrid && s2 is ShapeGrid)
            {
                string v = "";
                if ((s1 as ShapeGrid).TryToGetValue(out v, fromIdx))
                {
                    (s2 as ShapeGrid).SetValue(v, toIdx);
                }
            }
            if (s1 is ShapeGrid && !(s2 is DrawDropzone))
            {
                string col_alias = (s1 as ShapeGrid).GenerateAlias(fromIdx);
            }

            // Artifact lines are flagged, and both shapes realign their slots to take the new
            // line.
            if (s1 is ShapeArtifact || s2 is ShapeArtifact)
            {
                dl.isArtefactLine = true;
                if (s1 is Shape) (s1 as Shape).AlignSlots();
                if (s2 is Shape) (s2 as Shape).AlignSlots();
            }

            // A group source is told about the new connector only after the line and record exist.
            if (s1 is ShapeGROUP)
            {
                (s1 as ShapeGROUP).AfterSetOutConnector(s2, dl, cntn);
            }
            Refresh();
        }

        /// <summary>
        /// Searches from the newest record; when the line has none it returns a default
        /// connection_t whose objects are null, which callers must check.
        /// </summary>
        public connection_t getConnection(DrawLine drawLine)
        {
            for (int i = conns.Count - 1; i >= 0; i--)
                if (conns[i].conn == drawLine) return conns[i];
            return new connection_t();
        }

        /// <summary>
        /// Follows each outgoing line in slot order and keeps targets that are Shapes, skipping
        /// dropzones. Two lines to the same shape add it twice.
        /// </summary>
        public List<Shape> GetNextShapes(Shape shape)
        {
            List<Shape> res = new List<Shape>();
            foreach (var ol in shape.outSlots)
            {
                var conn = getConnection(ol);
                if (conn.toObj is Shape)
                {
                    res.Add(conn.toObj as Shape);
                }
            }

            return res;
        }

        /// <summary>
        /// Unlike removeShape, this skips the lock, type, read-only and confirmation checks. The
        /// loop stops right after _removeShape, which can remove from shapes while it is being
        /// enumerated.
        /// </summary>
        public void removeShapeByUID(string UID)
        {
            foreach (Shape s in shapes)
            {
                if (s.UID == UID)
                {
                    _removeShape(s);
                    break;
                }
            }
        }

        /// <summary>
        /// Deletion requested by the user: nothing happens on a locked canvas, and the join
        /// translator and include-interface types are never removed here. Read-only shapes only
        /// produce a warning.
        /// </summary>
        public void removeShape(Shape sh)
        {
            if (IsLocked)
                return;

            if (sh.type == EShapeTypes.SubType.xTranslatorJoinDataSet ||
                sh.type == EShapeTypes.SubType.xTranslatorJoinKeys ||
                sh.type == EShapeTypes.SubType.xTranslatorJoinResult ||
                sh.type == EShapeTypes.SubType.xIncludeInterfaceIn ||
                sh.type == EShapeTypes.SubType.xIncludeInterfaceOut)
            {
                return;
            }

            if (!sh.IsReadOnly)
            {
                if (showDialogForObjects)
                {
                    TaskDialogResult showDialogResult = TaskDialog.Show(new TaskDialogOptions
                    {
                        Title = "Remove objects",
                        Content = $"{ErrorInfo.getInstance().GetErrorMessage(65)}",
                        CommonButtons = TaskDialogCommonButtons.YesNo,
                        MainIcon = VistaTaskDialogIcon.Information,
                        VerificationText = "Don't show again",
                    });

                    // The "Don't show again" tick is honoured only together with Yes; it switches
                    // the confirmation off for later removals.
                    if (showDialogResult.Result == TaskDialogSimpleResult.Yes)
                    {
                        if (showDialogResult.VerificationChecked.HasValue && showDialogResult.VerificationChecked.Value) showDialogForObjects = !showDialogResult.VerificationChecked.Value;

                        _removeShape(sh);
                        // Clearing isLeftBtnPressed stops frameTimer_Tick from raising a synthetic
                        // mouse-up afterwards.
                        isLeftBtnPressed = false;
                    }
                }
                else
                {
                    _removeShape(sh);
                    isLeftBtnPressed = false;
                }
            }
            else
            {
                var mbResult = TaskDialog.ShowMessage(SolutionManager?.GetCurrentWindow() ?? Utils.ActiveWindow, $"{ErrorInfo.getInstance().GetErrorMessage(66)}", "Remove objects", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
            }
        }

        /// <summary>
        /// Only drops the shape from shapes; unlike _removeShape it saves no state and leaves its
        /// lines, records and hosted grid content in place.
        /// </summary>
        public void removeShapeWithoutMessage(Shape sh)
        {
            shapes.Remove(sh);
            Refresh();
        }

        /// <summary>
        /// SaveState runs before anything is changed, so the recorded state still contains the
        /// shape.
        /// </summary>
        protected void _removeShape(Shape obj)
        {
            SaveState();

            if (obj is ShapeArtifact)
            {
                (obj as ShapeArtifact).RemoveProfileInfo();
            }

            destroyObject(obj);
            ResetFocusFromAll();
            unHighLightAll();
            // The properties panel and script bar are reset so they no longer point at the removed
            // shape.
            props_win_content.Content = new StackPanel();
            script_bar.SetGasket(new ScriptEditorGasket());
            Refresh();
        }

        /// <summary>
        /// Recursive teardown. A dropzone clears every dropzone, not just itself. A read-only shape
        /// stays in shapes, yet its lines are still destroyed below, because the DrawObject branch
        /// runs for any draw object.
        /// </summary>
        public void destroyObject(object obj)
        {
            if (obj == null) return;
            if (obj is DrawDropzone)
                dropzones.Clear();
            else if (obj is Shape && !(obj as Shape).IsReadOnly)
            {
                // The shape's condition object is destroyed first, with its own connections.
                destroyObject((obj as Shape).ConditionObject);
                shapes.Remove(obj as Shape);
            }
            else if (obj is DrawLine) lines.Remove(obj as DrawLine);

            // Editable grids and lookups host WPF content as canvas children, which must be
            // removed along with the shape.
            if (obj is ShapeGrid && !(obj as ShapeGrid).IsReadOnly)
            {
                (obj as ShapeGrid).RemoveRowContextMenu();
                this.Children.Remove((obj as ShapeGrid).content);
            }
            if (obj is ShapeGridLookup && !(obj as ShapeGridLookup).IsReadOnly) this.Children.Remove((obj as ShapeGridLookup).content);
            // Children are visited by index from the end, so the loop stays valid if destroying a
            // child shrinks childs.
            if (obj is ShapeContainer)
                for (int i = (obj as ShapeContainer).childs.Count - 1; i >= 0; i--)
                    destroyObject((obj as ShapeContainer).childs[i]);
            if (obj is DrawObject)
            {
                DrawObject _d = obj as DrawObject;
                // Passing _d as caller makes destroyConnection leave _d's own slot lists alone, so
                // they are not changed during this foreach; they are cleared once each loop ends.
                foreach (DrawLine l in _d.inSlots)
                {                    
                    destroyConnection(l, _d);
                }
                _d.inSlots.Clear();
                foreach (DrawLine l in _d.outSlots)
                {                    
                    destroyConnection(l, _d);                    
                }
                _d.outSlots.Clear();
            }
            obj = null;
        }

        /// <summary>
        /// Removes the line, then detaches it from whichever ends are not the caller and drops its
        /// record; only the first matching record is removed. A line with no record is only taken
        /// out of lines.
        /// </summary>
        public void destroyConnection(DrawLine conn, DrawObject caller = null)
        {
            lines.Remove(conn);
            for (int i = conns.Count - 1; i >= 0; i--)
                if (conns[i].conn == conn)
                {
                    DrawObject from = conns[i].fromObj;
                    DrawObject to = conns[i].toObj;
                    if (from != null && from != caller) from.RemoveOutSlot(conn);
                    if (to != null && to != caller) to.RemoveInSlot(conn);
                    
                    conns.RemoveAt(i);
                    
                    break;
                }
            conn = null;
        }

        /// <summary>
        /// Iterates a copy of shapes and clears sorting on every spreadsheet: one for a grid, input
        /// and output for a lookup. Content that is not a spreadsheet control yields null and is
        /// skipped.
        /// </summary>
        public void ResetSortFromAllShapes()
        {
            var tempShapes = new List<Shape>(shapes);

            for (int idx = 0; idx < tempShapes.Count; idx++)
            {
                if (tempShapes[idx] is ShapeGrid)
                {
                    XSpreadSheet.XSpreadSheetCtrl gridCtrl = null;
                    try
                    {
                        gridCtrl = (tempShapes[idx] as ShapeGrid).content.Content as XSpreadSheet.XSpreadSheetCtrl;
                    }
                    catch { }
                    if (gridCtrl != null)
                    {
                        gridCtrl.SpreadSheet.ResetSort();
                        gridCtrl.SpreadSheet.InvalidateVisual();
                    }
                } else if (tempShapes[idx] is ShapeGridLookup)
                {
                    XSpreadSheet.XSpreadSheetCtrl gridCtrlIn = null;
                    XSpreadSheet.XSpreadSheetCtrl gridCtrlOut = null;
                    try
                    {
                        gridCtrlIn = (tempShapes[idx] as ShapeGridLookup).content.g_in;
                        gridCtrlOut = (tempShapes[idx] as ShapeGridLookup).content.g_out;
                    }
                    catch { }
                    if (gridCtrlIn != null)
                    {
                        gridCtrlIn.SpreadSheet.ResetSort();
                        gridCtrlIn.SpreadSheet.InvalidateVisual();
                    }
                    if (gridCtrlOut != null)
                    {
                        gridCtrlOut.SpreadSheet.ResetSort();
                        gridCtrlOut.SpreadSheet.InvalidateVisual();
                    }
                }
            }
            Refresh();
        }

        #endregion

        #region Focus and highLight
        /// <summary>
        /// Zeroed corners mark that no multi-selection exists, which Shape_OnHead checks.
        /// </summary>
        protected void ResetMultiSelection()
        {
            selectionZoneTL = new Point(0, 0);
            selectionZoneBR = new Point(0, 0);
            multiselect_pivot = new Point(0, 0);
        }

        /// <summary>
        /// Slot panels are left out of the selection.
        /// </summary>
        public void SelectAllShapes()
        {
            MuliSelectShapes(shapes.Where(x => x.type != EShapeTypes.SubType.xSlotPanel).ToList());
        }

        /// <summary>
        /// Clears focus and highlight, sets the zone to the list's bounding box, then forces focus
        /// onto each listed shape.
        /// </summary>
        public void MuliSelectShapes(List<Shape> lst)
        {
            ResetFocusFromAll();
            unHighLightAll();
            CalcSelectionLimits(lst, out selectionZoneTL, out selectionZoneBR);
            for (int i = lst.Count - 1; i >= 0; i--)
                lst[i].SetFocusForced();
        }

        private void RecalcSelectionZone()
        {
            List<Shape> focused = new List<Shape>();
            foreach (Shape shp in shapes)
                if (shp.InFocus)
                    focused.Add(shp);
            CalcSelectionLimits(focused, out selectionZoneTL, out selectionZoneBR);
        }

        /// <summary>
        /// An empty list gives two (0,0) corners, meaning no selection. Otherwise the bounding box
        /// is widened by 17 on each side horizontally, e.g. one shape at (30,40) sized 100x60 gives
        /// (13,40)-(147,100). Shape_OnHead pads by 12 instead.
        /// </summary>
        public void CalcSelectionLimits(List<Shape> lst, out Point TL, out Point BR)
        {
            if (lst.Count == 0)
            {
                TL = new Point(0, 0);
                BR = new Point(0, 0);
                return;
            }

            TL = new Point(lst[0].x, lst[0].y);
            BR = new Point(lst[0].x + lst[0].width, lst[0].y + lst[0].height);
            for (int i = lst.Count - 1; i >= 0; i--)
            {
                Shape sh = lst[i];
                TL.X = Math.Min(TL.X, sh.x);
                TL.Y = Math.Min(TL.Y, sh.y);
                BR.X = Math.Max(BR.X, sh.x + sh.width);
                BR.Y = Math.Max(BR.Y, sh.y + sh.height);
            }

            TL.X -= 17;
            BR.X += 17;
        }

        /// <summary>
        /// Moves the shape to the end of shapes. Container children are collected into a separate
        /// list first because FocusShape moves items within shapes, which the outer foreach could
        /// not survive.
        /// </summary>
        protected void _focusShape(Shape mySel)
        {
            shapes.Move(mySel, shapes.Count - 1);
            if (mySel is ShapeContainer)
            {
                List<Shape> _childs = new List<Shape>();
                foreach (Shape s in shapes) if (s.parentContainer == mySel) _childs.Add(s);
                foreach (Shape s in _childs) FocusShape(s);
            }
        }

        /// <summary>
        /// Raised with the shape by FocusSingleShape and with null by ResetFocusFromAll.
        /// </summary>
        public event EventHandler<IShape> ShapeFocused;

        public void FocusSingleShape(Shape mySel, bool highLight = true)
        {
            ResetFocusFromAll();
            FocusShape(mySel, highLight);

            ShapeFocused?.Invoke(this, mySel);
        }

        /// <summary>
        /// Adds to focus without clearing others. A container clears all highlights once, then
        /// highlights its children and itself non-exclusively so each adds to the others instead of
        /// replacing them.
        /// </summary>
        protected void FocusShape(Shape mySel, bool highLight = true)
        {
            _focusShape(mySel);
            if (highLight)
            {
                if (mySel is ShapeContainer)
                {
                    unHighLightAll();
                    foreach (Shape s in (mySel as ShapeContainer).childs) this.highLight(s, false);
                    this.highLight(mySel, false);
                    Refresh();
                }
                else this.highLight(mySel);
            }
            mySel.InFocus = true;
        }

        /// <summary>
        /// Clears focus from every shape and line and installs a fresh gasket matching the
        /// worksheet's validation type: Formula enables isStarCalcValidationEnabled, and without a
        /// worksheet the type stays Transformation.
        /// </summary>
        public void ResetFocusFromAll()
        {
            foreach (Shape s in shapes) s.InFocus = false;
            foreach (DrawLine l in lines)
            {
                l.infocus = false;
                l.IsSelected = false;
            }
            props_win_content.Content = new StackPanel();
            
            bool isScriptFormulaEdit = false;
            ErrorsManager.ValidationTypes validationType = ErrorsManager.ValidationTypes.Transformation;
            if (GetWorksheet() != null)
            {
                validationType = GetWorksheet().GetValidationType();
                isScriptFormulaEdit = validationType == ErrorsManager.ValidationTypes.Formula;
            }
            script_bar.SetGasket(new ScriptEditorGasket() { isStarCalcValidationEnabled = isScriptFormulaEdit, validationType = validationType});
            ResetMultiSelection();

            ShapeFocused?.Invoke(this, null);
        }

        /// <summary>
        /// After the upstream pass marks obj, its HL flag is cleared again, because _highLightOUT
        /// returns at once on an already highlighted object and would otherwise never walk
        /// downstream.
        /// </summary>
        public void highLight(DrawObject obj, bool isExclusive = true)
        {
            if (isExclusive) unHighLightAll();
            _highLightIN(obj);
            obj.HL = false;
            _highLightOUT(obj);
            Refresh();
        }

        /// <summary>
        /// The HL check ends recursion on objects already visited, so cycles terminate. After obj
        /// is highlighted, every record in conns whose line is highlighted leads on to its source
        /// object, not only obj's own lines.
        /// </summary>
        private void _highLightIN(DrawObject obj)
        {
            if (obj == null || obj.HL) return;
            if (obj is Shape) (obj as Shape).highLightIN();
            else obj.highLight();
            for (int i = conns.Count - 1; i >= 0; i--)
                if (conns[i].conn.HL) _highLightIN(conns[i].fromObj);
        }

        private void _highLightOUT(DrawObject obj)
        {
            if (obj == null || obj.HL) return;
            if (obj is Shape) (obj as Shape).highLightOUT();
            else obj.highLight();
            for (int i = conns.Count - 1; i >= 0; i--)
                if (conns[i].conn.HL) _highLightOUT(conns[i].toObj);
        }

        /// <summary>
        /// Clears shapes and lines only; dropzones keep their flag.
        /// </summary>
        public void unHighLightAll()
        {
            for (int i = shapes.Count - 1; i >= 0; i--) shapes[i].HL = false;
            for (int i = lines.Count - 1; i >= 0; i--) lines[i].HL = false;
            Refresh();
        }
        /// <summary>
        /// Works only for lines that have a record with both ends set. dir must be exactly "IN" or
        /// "OUT"; any other value highlights the line alone. Earlier highlights are not cleared.
        /// </summary>
        public void highLight(DrawLine obj, string dir)
        {
            connection_t c = getConnection(obj);
            if (c.fromObj == null || c.toObj == null) return;
            obj.highLight();
            if (dir == "IN") _highLightIN(c.fromObj);
            else if (dir == "OUT") _highLightOUT(c.toObj);
            Refresh();
        }
        #endregion

        #region RePaint

        /// <summary>
        /// When the canvas still thinks the left button is down but the mouse reports it released,
        /// a left MouseUp is raised on the canvas so the pending press gets finished.
        /// </summary>
        private void frameTimer_Tick(object sender, System.EventArgs e)
        {
            if(isLeftBtnPressed && Mouse.LeftButton == MouseButtonState.Released)
            {
                this.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                {
                    RoutedEvent = Mouse.MouseUpEvent,
                    Source = this
                });
            }

            // The timer is paused while draw runs and stopped at the end of every tick, so each
            // run of Refresh calls leads to at most one tick.
            if (!valid)
            {
                (sender as DispatcherTimer).Stop();
                draw();
                (sender as DispatcherTimer).Start();
            }
            (sender as DispatcherTimer).Stop();
        }

        /// <summary>
        /// Several Refresh calls before the next tick merge into one draw.
        /// </summary>
        public void Refresh()
        {
            if (!frameTimer.IsEnabled) frameTimer.Start();
            valid = false;
        }
        #endregion

        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;

            Refresh();
        }

        public Point AlignPointToGrid(Point pi)
        {
            return AlignPointToGrid(pi.X, pi.Y);
        }

        /// <summary>
        /// Snaps both coordinates to the nearest multiple of 15: (22,38) gives 22/15≈1.47 → 15 and
        /// 38/15≈2.53 → 45.
        /// </summary>
        public Point AlignPointToGrid(double x, double y)
        {
            double gridSize = 15;
            return new Point(x, y) { X = Math.Round(x / gridSize) * gridSize, Y = Math.Round(y / gridSize) * gridSize };
        }

        /// <summary>
        /// With PinDataObjects set, the source shape is pinned to the left edge and the destination
        /// to the right edge minus 30, each a third of the frame width rounded up. A 900x600 frame
        /// at (0,0) gives a 300x555 source at (0,0) and a 300x570 destination at (570,0).
        /// </summary>
        public void SetVisibleFrame(Rect r)
        {
            _visibleFrame = r;
            if (PinDataObjects)
            {
                double width1 = Math.Ceiling(r.Width / 3);

                Shape sh = GetShapeSource();
                if (sh != null)
                {
                    sh.move(new Point(r.Left, r.Top));
                    sh.SetSize(width1, r.Height - 45);
                }

                sh = GetShapeDestination();
                if (sh != null)
                {
                    sh.move(new Point(r.Left + r.Width - width1 - 30, r.Top));
                    sh.SetSize(width1, r.Height - 30);
                }

                Refresh();
            }
        }
    }
}
