/*
 * Turns right and left mouse releases on the canvas into editing actions. On right release it
 * scans shapes from the last element back to the first, fires OnShapeRightClick, and builds a
 * context menu for a hit data artifact or workflow item; the items depend on the shape's subtype,
 * monitoring mode and worksheet type. On left release it finishes a resize, ends a slot drag by
 * connecting the temporary dropzone to the slot under the pointer, moves dropped shapes into or
 * out of a container, or selects the shapes under the rubber-band rectangle. Both handlers share
 * the canvas fields selection, shapes, contextMenu and the drag flags, and every left release ends
 * with a drag-end call and a Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using CanvasLib.Objects;
using SolmeNex.Interfaces;
using SolmeNex.Core;
using Newtonsoft.Json;
using SolmeNex.Windows;
using CanvasLib.Controls.ScriptBar;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas, INotifyPropertyChanged
    {
        /// <summary>
        /// Shapes are hit-tested from the end of the shapes collection backward, so the first match
        /// is the one latest in the collection. A hit data artifact or workflow item ends the scan.
        /// Other hit shapes only raise OnShapeRightClick, so several overlapping shapes can each
        /// raise it in one click.
        /// </summary>
        public void drawRoot_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both coordinates are relative to the canvas and are captured by the menu handlers
            // below, so the click point is reused when an item is chosen later.
            double mx = e.GetPosition(this).X;
            double my = e.GetPosition(this).Y;

            // No menu or right-click event is produced while the script bar is editing.
            if (script_bar.IsEditProgress)
            {
                return;
            }

            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                if (shapes.ElementAt(i) is ShapeArtifact)
                {
                    if (shapes.ElementAt(i).ContainsFull(mx, my))
                    {
                        // A data artifact under the pointer always ends the scan here, even when
                        // no menu is shown. Outside monitoring mode this means it never reaches
                        // OnShapeRightClick or the workflow menu below.
                        if ((shapes.ElementAt(i) as ShapeArtifact).type == EShapeTypes.SubType.xWFA_Data)
                        {
                            // The Download item exists only in monitoring mode and only when the
                            // artifact's MonitoringState is exactly "SUCCESS".
                            if (IsMonitoringMode && (shapes.ElementAt(i) as ShapeArtifact).MonitoringState == "SUCCESS")
                            {
                                contextMenu = new ContextMenu();
                                MenuItem item = new MenuItem
                                {
                                    Header = "Download",
                                    FontWeight = FontWeights.Bold
                                };
                                item.Tag = shapes.ElementAt(i);
                                // Choosing Download raises OnShapeDblClick with the tagged shape
                                // and the original right-click point, so the double-click logic
                                // does the download.
                                item.Click += new RoutedEventHandler((dispatcher, ev) =>
                                {
                                    MenuItem mi = dispatcher as MenuItem;
                                    Shape t = mi != null ? mi.Tag as Shape : null;
                                    if (t != null && OnShapeDblClick != null)
                                    {
                                        OnShapeDblClick(t, new DrawAreaClickEventArgs(new Point(mx, my)));
                                    }
                                });
                                contextMenu.Items.Add(item);
                                contextMenu.IsOpen = true;
                            }
                            return;
                        }
                    }
                }
                // In monitoring mode, shapes other than data artifacts are skipped, so no
                // right-click event or edit menu appears.
                if (IsMonitoringMode)
                {
                    continue;
                }
                if (shapes.ElementAt(i).ContainsFull(mx, my))
                    if (OnShapeRightClick != null)
                    {
                        OnShapeRightClick(shapes.ElementAt(i), new DrawAreaClickEventArgs(new Point(mx, my)));
                    }

                // Only workflow items get the edit menu, and building it ends the scan.
                if (EShapeTypes.IsWorkFlowItem(shapes.ElementAt(i).type) && shapes.ElementAt(i).ContainsFull(mx, my))
                {
                    // Custom hook and workflow include shapes end the scan with no menu, after
                    // OnShapeRightClick has already been raised for them above.
                    if (
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xCustomHook ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xWorkflowInclude)
                        return;

                    // The shape keeps its own ContextMenu across clicks. It is emptied and closed
                    // first, so repeated right-clicks don't stack duplicate items.
                    if (shapes.ElementAt(i).ContextMenu == null) shapes.ElementAt(i).ContextMenu = new ContextMenu();
                    contextMenu = shapes.ElementAt(i).ContextMenu;
                    contextMenu.Items.Clear();
                    contextMenu.IsOpen = false;

                    // This placeholder item is never added. Each block below that adds an item
                    // replaces it with a new instance first.
                    MenuItem miO = new MenuItem();
                    // Begin, end, decision, event, unpacker, extract and set-param shapes have no
                    // Open item. All other workflow items get a bold Open that goes through
                    // SolutionManager.OnShapeDblClick.
                    if (!(shapes.ElementAt(i).type == EShapeTypes.SubType.xWorkflowBegin ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xWorkflowEnd ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xGatewayDecision ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xPaceEvent ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xStarEvent ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xTask_Unpacker ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xCoreExtract ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xSetParam))
                    {
                        miO = new MenuItem
                        {
                            Header = "Open",
                            FontWeight = FontWeights.Bold
                        };
                        miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                        {
                        
                            // Nothing happens on click when SolutionManager is null.
                            if (SolutionManager != null) SolutionManager.OnShapeDblClick((dispatcher as MenuItem).Tag as Shape, null);
                        });
                        miO.Tag = shapes.ElementAt(i);

                        contextMenu.Items.Add(miO);
                    }

                    // Every workflow item except preprocessor and UNZIP tasks gets Properties.
                    if (!(
                          shapes.ElementAt(i).type == EShapeTypes.SubType.xPreprocessor ||
                          shapes.ElementAt(i).type == EShapeTypes.SubType.xTaskUNZIP ))
                    { 
                        miO = new MenuItem
                        {
                            Header = "Properties"
                        };
                        miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                        {
                            ShowWSProperties((dispatcher as MenuItem).Tag as Shape);
                        });
                        miO.Tag = shapes.ElementAt(i);
                        contextMenu.Items.Add(miO);
                    }

                    if (shapes.ElementAt(i).type == EShapeTypes.SubType.xWorkflowBegin ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xWorkflowBegin_Scheduler)
                    {
                        // Begin shapes on a schedule-based worksheet get a toggle between
                        // scheduler and common begin. On any other worksheet type they get RTR
                        // Preview instead.
                        if (GetWorksheet().xtype == WorkSheetType.SCHEDULE_BASED)
                        {
                            // The cast assumes both begin subtypes are ShapeWorkflow instances;
                            // otherwise the cast gives null and this dereference throws.
                            if ((shapes.ElementAt(i) as ShapeWorkflow).shapeRestriction == ShapeWorkflow.WorkflowShapeRestrictions.SCHEDULE_BASED)
                            {
                                miO = new MenuItem()
                                {
                                    Header = "Make as Common Begin"
                                };
                                // This handler finds its shape through the captured loop index at
                                // click time, not through Tag. It relies on the index still
                                // pointing to the same shape when the item is clicked.
                                miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                                {
                                    (shapes.ElementAt(i) as ShapeWorkflow).shapeRestriction = ShapeWorkflow.WorkflowShapeRestrictions.UNKNOWN;
                                    // Refresh redraws the canvas so the changed restriction shows
                                    // at once.
                                    Refresh();
                                });
                                miO.Tag = shapes.ElementAt(i);
                                miO.ToolTip = "Remove schedule logic from this workflow";
                                contextMenu.Items.Add(miO);
                            }
                            else
                            {
                                miO = new MenuItem()
                                {
                                    Header = "Make as Scheduler Begin"
                                };
                                miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                                {
                                    (shapes.ElementAt(i) as ShapeWorkflow).shapeRestriction = ShapeWorkflow.WorkflowShapeRestrictions.SCHEDULE_BASED;
                                    Refresh();
                                });
                                miO.Tag = shapes.ElementAt(i);
                                miO.ToolTip = "Add schudule logic for this workflow";
                                contextMenu.Items.Add(miO);
                            }
                        }
                        else
                        {
                            miO = new MenuItem
                            {
                                Header = "RTR Preview"
                            };
                            miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                            {
                                ShowRTRPreview((dispatcher as MenuItem).Tag as Shape);
                            });
                            miO.Tag = shapes.ElementAt(i);
                            miO.ToolTip = "Generate RTR preview for this solution";
                            contextMenu.Items.Add(miO);
                        }
                    }

                    // Plain tasks, subprocesses, the PRF subprocess and XSLT tasks can be added to
                    // the library.
                    if ( (shapes.ElementAt(i).type == EShapeTypes.SubType.xTask ||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xSubProcess||
                        shapes.ElementAt(i).type == EShapeTypes.SubType.xPRFSubproccess)
                        || shapes.ElementAt(i).type == EShapeTypes.SubType.xTaskXSLT
                    )
                        {
                         miO = new MenuItem
                        {
                            Header = "Add to Lib"
                        };
                        miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                        {
                            AddWSToLib((dispatcher as MenuItem).Tag as Shape);
                        });
                        miO.Tag = shapes.ElementAt(i);
                        contextMenu.Items.Add(miO);
                    }

                    // Add Overlay is disabled while the XSLT task's Source is null or empty.
                    if (shapes.ElementAt(i).type == EShapeTypes.SubType.xTaskXSLT) {
                        miO = new MenuItem
                        {
                            Header = "Add Overlay",
                            IsEnabled = !String.IsNullOrEmpty((shapes.ElementAt(i) as ShapeWorkflow).Source),
                        };
                        miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                        {
                          // nw is a field, so each click replaces the window object that the
                          // finish handler and the ClosePopup call refer to.
                          nw = new NewOverlayWindow();
                          nw.OnFinish += (sender1, ee)=>
                          {
                              // The overlay names are kept as one comma-joined string in the
                              // shape's DATASTORE property. The duplicate test is a substring test
                              // on that whole string, not a comparison with each name.
                              string currentFullList = (string)((dispatcher as MenuItem).Tag as Shape).getShapeProperty(WorkflowPropsEnum.StorageTypes.DATASTORE, "Full list for overlay");
                              if (!String.IsNullOrEmpty(currentFullList) && currentFullList.Contains(ee))
                              {
                                  System.Windows.MessageBox.Show("This name is contained to the overlay list. Please, set another name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                  return;
                              }
                                  
                              // The new name goes in front. For example, "A,B" with new name "C"
                              // becomes "C,A,B", and an empty list with "C" becomes just "C".
                              currentFullList = ee + (String.IsNullOrEmpty(currentFullList)? "" : "," + currentFullList);
                            ((dispatcher as MenuItem).Tag as Shape).setShapeProperty(WorkflowPropsEnum.StorageTypes.DATASTORE, "Using Overlay", "1");
                              ((dispatcher as MenuItem).Tag as Shape).setShapeProperty(WorkflowPropsEnum.StorageTypes.DATASTORE, "Full list for overlay", currentFullList);
                              ((dispatcher as MenuItem).Tag as Shape).setShapeProperty(WorkflowPropsEnum.StorageTypes.DATASTORE, "Overlay list", ee);
                              (((dispatcher as MenuItem).Tag as Shape).ctx as IDrawingCanvas).SaveState();
                              (((dispatcher as MenuItem).Tag as Shape).ctx as IDrawingCanvas).Refresh();
                              // The three properties are written, saved and redrawn before
                              // AddOverlayForXSLT runs, so it sees the updated full list. The
                              // popup closes only on success; a rejected duplicate leaves it open
                              // for another name.
                              AddOverlayForXSLT((dispatcher as MenuItem).Tag as Shape, currentFullList);
                              PopupChildWindow.ClosePopup(nw.Parent);
                          };
                          // The popup is hosted by the current window, which must implement
                          // IWindowCanPopupGlobalChildWindow for the cast to succeed.
                          PopupGlobalChildWindow.ShowPercentSize(GetCurrentWindow() as IWindowCanPopupGlobalChildWindow, "Add new overlay", nw, 0.2, 0.13, true);
                        });
                        miO.Tag = shapes.ElementAt(i);
                        contextMenu.Items.Add(miO);
                    }

                    // Customize Task needs all four conditions: expert mode, a loaded solution
                    // definition, WRF workflow generation, and an XSLT task.
                    if (ZenraRel.isExpertMode && SolutionDef != null && SolutionDef.UsingWRFWorkflowGeneration && shapes.ElementAt(i).type == EShapeTypes.SubType.xTaskXSLT)
                    {
                        miO = new MenuItem
                        {
                            Header = "Customize Task",
                        };
                        miO.Click += new RoutedEventHandler((dispatcher, ev) =>
                        {
                            ShowCustomizeTaskWindow((dispatcher as MenuItem).Tag as Shape);
                        });
                        miO.Tag = shapes.ElementAt(i);
                        miO.ToolTip = "Customize Preprocessing Rule for Task";
                        contextMenu.Items.Add(miO);
                    }

                    // The menu opens at the mouse point on this canvas, not on the shape. Setting
                    // IsOpen last means every item is added before it shows.
                    contextMenu.PlacementTarget = this;
                    contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    contextMenu.IsOpen = true;
                    return;
                }
            }

        }

        /// <summary>
        /// Left release ends every drag state and then takes one path, chosen by what was being
        /// dragged. Order matters: a committed resize clears selection, so the selection-based
        /// branches below are skipped for that release.
        /// </summary>
        private void drawRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released and the drag flag cleared first, so a failure later in this
            // handler leaves no mouse capture.
            ReleaseMouseCapture();
            dragging = false;
            if (resizing)
            {
                if (selection != null)
                {
                    Shape s = selection as Shape;
                    // The resize preview rectangle's position and size are copied into the shape,
                    // so the resizer's geometry becomes the shape's geometry.
                    s.x = Canvas.GetLeft(resizer_rectangle);
                    s.y = Canvas.GetTop(resizer_rectangle);
                    s.SetSize(resizer_rectangle.Width, resizer_rectangle.Height);
                    Refresh();
                    selection = null;
                }
            }
            
            resizing = false;
            isLeftBtnPressed = false;

            double mx = e.GetPosition(this).X;
            double my = e.GetPosition(this).Y;

            if (selection != null)
            {
                // A dropzone is the temporary end of a connection being dragged out of a slot.
                // Releasing it either connects it to a slot under the pointer or opens a menu, and
                // it is destroyed in every case.
                if (selection is DrawDropzone)
                {
                    UnGlowSlots();
                    if (OnUpdateHint != null) OnUpdateHint("", new RoutedEventArgs());
                    bool autoconnectEnabled = false;
                    
                    int SavedIdxIn = -1;
                    int SavedIdxOut = -1;
                    DrawObject tmpHighLightedDO = null;
                    // A dropzone with an in-slot was dragged from an output. The target is the
                    // shape under the pointer whose input-slot area holds the point, or any hit
                    // shape if the dragged line is an artefact line.
                    if (selection.inSlots.Count > 0)
                    {
                        for (int i = shapes.Count - 1; i >= 0; i--)
                        {
                            if (shapes[i].ContainsFull(mx, my))
                                if (shapes[i].containsInSlotArea(mx, my) || selection.inSlots[0].isArtefactLine)
                                {
                                    autoconnectEnabled = true;
                                    int idx = shapes[i].GetInSlotIdx(mx, my);

                                    // A negative index means no exact slot was hit. Artefact lines
                                    // fall back to slot 0; otherwise the search stops with
                                    // autoconnect already set, so no context menu is shown.
                                    if (idx < 0)
                                    {
                                        if (selection.inSlots[0].isArtefactLine)
                                        {
                                            idx = 0;
                                        }
                                        else
                                            break;
                                    }

                                    connection_t conn = getConnection(selection.inSlots[0]);
                                    // The connection keeps its original source object and slot,
                                    // and the new target and slot come from the hit. Only this
                                    // input direction revalidates the worksheet, and only when one
                                    // exists.
                                    OnManualConnect(conn.fromObj, shapes[i], conn.conn.fromIDX, idx);
                                    GetWorksheet()?.Validate();

                                    tmpHighLightedDO = shapes[i];
                                    SavedIdxIn = idx;
                                    break;
                                }

                        }
                    }

                    // This mirrors the input search for a dropzone dragged from an input. The hit
                    // shape becomes the source and the original target and slot are kept.
                    if (selection.outSlots.Count > 0)
                    {
                        for (int i = shapes.Count - 1; i >= 0; i--)
                        {
                            if (shapes[i].ContainsFull(mx, my))
                                if (shapes[i].containsOutSlotArea(mx, my) || selection.outSlots[0].isArtefactLine)
                                {
                                    autoconnectEnabled = true;
                                    int idx = shapes[i].GetOutSlotIdx(mx, my);

                                    if (idx < 0)
                                    {
                                        if (selection.outSlots[0].isArtefactLine)
                                        {
                                            idx = 0;
                                        }
                                        else
                                            break;
                                    }

                                    connection_t conn = getConnection(selection.outSlots[0]);
                                    OnManualConnect(shapes[i], conn.toObj, idx, conn.conn.toIDX);

                                    tmpHighLightedDO = shapes[i];
                                    SavedIdxOut = idx;
                                    break;
                                }
                        }

                    }

                    // With no connection made, a release over any shape just drops the line. A
                    // release on empty canvas opens ShowCtxMenu at the pointer, with the dropzone
                    // as context.
                    if (!autoconnectEnabled)
                    {
                        for (int i = shapes.Count - 1; i >= 0; i--)
                        {
                            if (shapes.ElementAt(i).ContainsFull(mx, my))
                            {
                                autoconnectEnabled = true;
                                break;
                            }
                        }

                        if (!autoconnectEnabled)
                            ShowCtxMenu(selection, mx, my);
                    }

                    // The dropzone is destroyed before highlighting so that only the real
                    // connection stays on the canvas.
                    destroyObject(selection);

                    // On a grid shape only the connections on the slot just used are highlighted.
                    // For example, after connecting into input slot 2, only in-connections with
                    // toIDX 2 glow. Other shapes are highlighted as a whole.
                    if (tmpHighLightedDO is ShapeGrid)
                    {
                        if (SavedIdxIn > -1)
                        {
                            var t_in = (tmpHighLightedDO as ShapeGrid).inSlots.Where(d => d.toIDX == SavedIdxIn);
                            foreach (var c in t_in)
                                highLight(c, "IN");
                        }

                        if (SavedIdxOut > -1)
                        {
                            var t_out = (tmpHighLightedDO as ShapeGrid).outSlots.Where(d => d.fromIDX == SavedIdxOut);
                            foreach (var c in t_out)
                                highLight(c, "OUT");
                        }

                    }
                    else
                    {
                        if (tmpHighLightedDO != null) highLight(tmpHighLightedDO, true);
                    }
                }
                else
                {
                    if (selection is Shape)
                    {
                        // The drop target is the first visible container under the pointer,
                        // scanning from the end of shapes, and it is never the dragged shape
                        // itself.
                        ShapeContainer fContainer = null;
                        for (int i = shapes.Count - 1; i >= 0; i--)
                        {
                            if (shapes[i] is ShapeContainer)
                                if ((shapes[i] as ShapeContainer).IsVisibile == Visibility.Visible)
                                    if (shapes[i].ContainsFull(mx, my) && shapes[i] != selection)
                                    {
                                        fContainer = shapes[i] as ShapeContainer;
                                        break;
                                    }
                        }


                        List<Shape> selected = new List<Shape>();

                        // A nonzero bottom-right corner of the selection zone means a
                        // multiselection is active, so every focused shape moves with the dragged
                        // one. If either coordinate is 0, only the dragged shape moves.
                        if (selectionZoneBR.Y != 0 && selectionZoneBR.X != 0)
                        {
                            foreach (Shape sh in shapes)
                                if (sh.InFocus && sh != selection)
                                {
                                    // A non-container shape whose parent container already moves
                                    // (selected earlier, or the dragged shape) is left out, so it
                                    // moves only through its parent.
                                    if ((sh is ShapeContainer == false) && sh.parentContainer != null)
                                        if (selected.Contains(sh.parentContainer) || sh.parentContainer == selection)
                                            continue;
                                    selected.Add(sh);
                                }
                            // The same rule is applied to nested containers after collection, so
                            // the check sees the full list. The loop runs backward so RemoveAt
                            // doesn't skip entries.
                            for (int i = selected.Count - 1; i >= 0; i--)
                            {
                                if (selected[i] is ShapeContainer && selected[i].parentContainer != null)
                                    if (selected.Contains(selected[i].parentContainer) || selected[i].parentContainer == selection)
                                        selected.RemoveAt(i);
                            }
                        }
                        selected.Add(selection as Shape);


                        if (fContainer != null)
                        {

                            // If the target container is itself among the moved shapes, nothing is
                            // attached or detached. This stops a container from being attached to
                            // itself.
                            if (!selected.Contains(fContainer))
                            {
                                foreach (Shape sh in selected)
                                    sh.AttachToContainer(fContainer);
                            }
                        }
                        else
                        {
                            // Dropping on no container detaches each moved shape from whatever
                            // container held it.
                            foreach (Shape sh in selected)
                                sh.DetachFromContainer();
                        }
                    }
                }
                selection = null;
            }
            else if (!IsLocked)
            {
                if (multiselect_rectangle.Width > 0 && multiselect_rectangle.Height > 0)
                {
                    List<Shape> selected = new List<Shape>();
                    foreach (Shape sh in shapes)
                    {
                        // rect1 is rebuilt for every shape because Rect.Intersect overwrites it
                        // with the intersection.
                        Rect rect1 = new Rect(new Point(Canvas.GetLeft(multiselect_rectangle), Canvas.GetTop(multiselect_rectangle)),
                            new Size(multiselect_rectangle.Width, multiselect_rectangle.Height));
                        Rect rect2 = new Rect(sh.x, sh.y, sh.width, sh.height);
                        rect1.Intersect(rect2);
                        // Intersect yields Rect.Empty only when the rectangles don't overlap at
                        // all. A shape that merely touches the band's edge gives a zero-size
                        // rectangle, which is not Empty, so it is selected.
                        if (rect1 != Rect.Empty)
                            selected.Add(sh);
                    }
                    // The earlier selection is always cleared, so a band over empty space leaves
                    // nothing selected.
                    ResetMultiSelection();
                    if (selected.Count > 0)
                    {
                        MuliSelectShapes(selected);
                    }
                }
            }

            // The band is collapsed after every left release, so the next release doesn't reuse a
            // stale rectangle.
            multiselect_rectangle.Width = multiselect_rectangle.Height = 0;
            drawRoot_MouseDragEnd();
            Refresh();
        }
    }
}
