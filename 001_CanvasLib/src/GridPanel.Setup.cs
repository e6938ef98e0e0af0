/*
 * Builds the grid's spreadsheet control and wires its editing, clicking, sorting and context-menu
 * events to the owning shape and its drawing canvas. setupGrid creates an XSpreadSheetCtrl, makes
 * it this control's Content and applies the columns and orientation that follow from the content
 * direction. It then subscribes handlers that keep the canvas script bar, grid connections,
 * validation, row colours and aliases in step with cell edits. The focus, click and edit-start
 * handlers share one WelriLor batchKey/subBatchKey guard, and they fill GridRowClickEventArgs the
 * same way before raising OnRowClick. The worksheet flags are read once at the start and captured
 * by the handlers, and the shape type decides the final toolbar, row limits and initial data load.
 */
using CanvasLib.CanvasObject;
using CanvasLib.DrawingCanvasPlugins;
using CanvasLib.Objects;
using CodeBoxControl;
using CodeBoxControl.CodeAssistant;
using SolmeNex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using TaskDialogInterop;
using XSpreadSheet;
using XSpreadSheet.Controls;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace CanvasLib
{
    public partial class GridPanel : UserControl, IFixedDrawObject
    {
        /// <summary>
        /// Every handler below captures spreadSheetCtrl, ParentShape and the three worksheet flags,
        /// so flag changes after setup are not seen by the menus. ParentShape is dereferenced right
        /// away, so it must be set before this runs, even though some later code still checks it
        /// for null.
        /// </summary>
        protected void setupGrid()
        {
            // The null-conditional access compared with true turns a missing worksheet into false,
            // so a canvas without a worksheet behaves as a plain grid.
            bool isXSLT = ParentShape.GetDrawingCanvas().GetWorksheet()?.IsXSLT == true;
            bool isPython = ParentShape.GetDrawingCanvas().GetWorksheet()?.IsPython == true;
            // Streaming is forced to false on Python worksheets, so a worksheet flagged as both is
            // treated as Python only; this matters for the Add/Delete Item menu test and for the
            // native-code menu.
            bool isStreaming = !isPython && ParentShape.GetDrawingCanvas().GetWorksheet()?.IsStreaming == true;
            // An OUT grid lays rows top-down and an IN grid bottom-up. The row numbers set below
            // run the opposite way.
            XSpreadSheetCtrl spreadSheetCtrl = new XSpreadSheetCtrl()
            {
                Orientation = this.direction == ShapeGrid.x_content_direction.OUT ? SpreadSheetOrientation.TopDown : SpreadSheetOrientation.BottomUp,
                ScrollerWidth = 10,
                ToolBarVisiblity = Visibility.Visible
            };
            // Content is assigned before the handlers are wired because several of them cast
            // Content back to XSpreadSheetCtrl instead of using the captured variable.
            this.Content = spreadSheetCtrl;
            // The cell editor plugin is handed the owning shape so the editors it creates can
            // reach the canvas.
            spreadSheetCtrl.CellEditorPlugin = new GridPanelCellEditorPlugin() { parentShape = ParentShape };
            SetColumns(ResolveColumnsSettings());

            // The cell combo box always offers exactly two choices: an empty entry and "Exclude".
            spreadSheetCtrl.GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "" });
            spreadSheetCtrl.GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "Exclude" });

            // Directions other than IN and OUT leave the control's default row-number orientation
            // untouched.
            if (direction == ShapeGrid.x_content_direction.OUT)
            {
                spreadSheetCtrl.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.BottomUp;
            }
            else if (direction == ShapeGrid.x_content_direction.IN)
            {
                spreadSheetCtrl.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.TopDown;
            }
            // The XSLT function helper is attached only when the cell text box really is a
            // CodeBox; a plain TextBox gets no helper.
            if (isXSLT)
            {
                var textbox = spreadSheetCtrl.GetCellTextBox();
                if (textbox is CodeBox) {
                    (textbox as CodeBox).Helper = new SolmeNex.ExecuteAndValidateExpression.EagleXSLTFunctionHelper();
                }
            }
            // The column tested here is the one recorded in the script bar gasket, not the sheet's
            // focus column. Intellisense extensions are loaded when that column is captioned
            // "Expression".
            spreadSheetCtrl.GetCellTextBox().PreviewGotKeyboardFocus += (sender, e) =>
            {
                if (sender is CodeBox && spreadSheetCtrl.SpreadSheet.MetricCols.GetCaption(((DrawingCanvas)ParentShape.ctx).script_bar.m_Gasket.colIdx, "") == "Expression")
                {
                    CanvasLib.Controls.ScriptBar.ScriptEditorGasket gasket = new CanvasLib.Controls.ScriptBar.ScriptEditorGasket();
                    // The comparison is with false, so any other result from
                    // GetIntellisenseEnabled leaves intellisense on. The extensions are rebuilt
                    // from a fresh gasket on each focus.
                    if (spreadSheetCtrl.SpreadSheet.MetricCells.GetIntellisenseEnabled(spreadSheetCtrl.SpreadSheet.FocusPoint.row, spreadSheetCtrl.SpreadSheet.FocusPoint.column) != false)
                    {
                        ((DrawingCanvas)ParentShape.ctx).AppendIntellisenseDataToGasket(ref gasket);
                        (sender as CodeBox).ExtensionList = gasket.GetSimpleExtensions();
                    }
                }
            };
            // Each text change in the cell editor refreshes the visibility of the XSLT
            // general-params rows. It also pushes the text and the focused row and column into the
            // canvas script gasket, so the script bar mirrors the cell while typing.
            spreadSheetCtrl.GetCellTextBox().TextChanged += delegate(object sender, TextChangedEventArgs e)
            {
                if (sender is TextBox)
                {
                    VisabileXSLTGenParamsRows(sender);
                    ((DrawingCanvas)ParentShape.ctx).UpdateScriptGasketValue((sender as TextBox).Text);
                    ((DrawingCanvas)ParentShape.ctx).UpdateScriptGasketRowAndCol(spreadSheetCtrl.SpreadSheet.FocusPoint.row, spreadSheetCtrl.SpreadSheet.FocusPoint.column);
                }
            };
            // Edits in the enum box do not update the current gasket. They replace it with a new
            // one built from the text, this shape and the focus point, so slotIdx is the row and
            // colIdx the column.
            spreadSheetCtrl.GetCellEnumBox().editableTextBox.TextChanged += delegate(object sender, TextChangedEventArgs e)
            {
                if (sender is TextBox)
                {
                    CanvasLib.Controls.ScriptBar.ScriptEditorGasket scriptEditorGasket = new CanvasLib.Controls.ScriptBar.ScriptEditorGasket()
                    {
                        ScriptValue = (sender as TextBox).Text,
                        owner = this.ParentShape,
                        slotIdx = spreadSheetCtrl.SpreadSheet.FocusPoint.row,
                        colIdx = spreadSheetCtrl.SpreadSheet.FocusPoint.column
                    };
                    ((DrawingCanvas)this.ParentShape.ctx).SetScriptGasket(scriptEditorGasket);
                }
            };
            // Runs before a value is committed. Column 1 holds the expression, and its recolouring
            // comes ahead of the isSetCellValueWithOutFiredEvent check, so rows are recoloured
            // even when a value is set from code.
            spreadSheetCtrl.SpreadSheet.BeforeCellValueChange += (sender, e) =>
            {
                if(e.Cell.column == 1)
                {
                    // An expression being cleared: a row on a native element turns yellow, and any
                    // other row turns transparent unless its column-0 text is "[New item]".
                    if(string.IsNullOrEmpty(e.newValue))
                    {
                        if(!spreadSheetCtrl.SpreadSheet.CheckToOnNativeElement(e.Cell.row))
                        {
                            var cell = spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(0, e.Cell.row);
                            if(cell.Text != "[New item]") //CT-24443
                                spreadSheetCtrl.SpreadSheet.MetricRows.SetBackground(e.Cell.row, System.Windows.Media.Brushes.Transparent); //Set color to unavailable
                        }
                        else
                            spreadSheetCtrl.SpreadSheet.MetricRows.SetBackground(e.Cell.row, new SolidColorBrush(Color.FromRgb(248, 243, 43))); //Set color #F8F32B

                    }
                    else
                    {
                        // A non-empty expression: a row that is not on a native element returns to
                        // hi_bg, again skipping "[New item]" rows, while native-element rows stay
                        // yellow.
                        if (!spreadSheetCtrl.SpreadSheet.CheckToOnNativeElement(e.Cell.row))
                        {
                            var cell = spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(0, e.Cell.row);
                            if (cell.Text != "[New item]") //CT-24443
                            spreadSheetCtrl.SpreadSheet.MetricRows.SetBackground(e.Cell.row, hi_bg); //Set back color to Default
                        }
                        else
                            spreadSheetCtrl.SpreadSheet.MetricRows.SetBackground(e.Cell.row,new SolidColorBrush(Color.FromRgb(248, 243, 43))); //Set color #F8F32B
                    }
                }

                // Values written from code stop here, so the connection, choice-leg, alias and
                // validation work below runs only for user edits.
                if (isSetCellValueWithOutFiredEvent)
                    return;

                // The canvas recomputes this row's grid connections from the new expression text,
                // so typing a reference connects it and clearing it drops the link.
                if (e.Cell.column == 1)
                {
                    if (ParentShape != null)
                        ((IDrawingCanvas)ParentShape.ctx).SetGridConnectionsByExpression(ParentShape as ShapeGrid, e.newValue, e.Cell.row);
                }

                // The exact CHOICE_LEG_NODE_IND value styles nearby cells: SetBackground gets (row
                // + 1, column + 2) and SetEditDisabled gets (row, column + 1). A change at row 4,
                // column 1 passes (5, 3) and then (4, 2).
                if (string.Equals(e.newValue, SolmeNex.Controls.XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    try
                    {
                        spreadSheetCtrl.SpreadSheet.MetricCells.SetBackground(e.Cell.row + 1, e.Cell.column + 2, new SolidColorBrush(Color.FromRgb(218, 231, 245)));
                        spreadSheetCtrl.SpreadSheet.MetricCells.SetEditDisabled(e.Cell.row + 1 - 1, e.Cell.column + 2 -1, XSpreadSheet.Grid.CellMetric.EditDisabledValues.ReadOnly);
                    }
                    catch(Exception ex1)
                    {
                        // A failure while styling the neighbours is reported and does not stop the
                        // rest of the handler, so alias generation and validation still run.
                        Utils.ReportException(ex1);
                    }

                }

                // Row 0 is excluded. A non-empty name typed in column 0 of an OUT grid with a flat
                // data type gets an alias generated from the new value.
                if (e.Cell.column == 0 && e.Cell.row > 0 && !string.IsNullOrEmpty(e.newValue) &&
                   direction == ShapeGrid.x_content_direction.OUT && IsFlatDataType())
                {
                    GenerateAlias(e.Cell.row, false, e.newValue);
                }

                // The whole shape is revalidated after the connections for the row have been
                // recomputed above, so validation sees the new links.
                if (e.Cell.column == 1)
                    ParentShape.Validate();
               
            };
            // For WelriLor receivers, a subBatchKey expression cannot be edited while the row
            // directly above is batchKey with an empty expression. The same rule is repeated in
            // the focus and click handlers so a row-click cannot reach it either.
            spreadSheetCtrl.SpreadSheet.BeforeCellEditStart += (sender, e) =>
            {
                // row > 0 is required because the rule reads the row above. A missing column-1
                // entry counts as an empty expression, and setting Handled stops the edit from
                // starting.
                if (ParentShape.type == EShapeTypes.SubType.xReceiver && IsWelriLor &&  e.Point.row > 0 && e.Point.column == 1 && spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(0, e.Point.row).Text == "subBatchKey")
                {
                    int r = e.Point.row - 1;
                    var row = spreadSheetCtrl.SpreadSheet.GetRowFromMatrix(r);
                    // Worked case: row 5 is named "subBatchKey" and row 4 holds "batchKey" with a
                    // blank expression, so editing row 5, column 1 is refused until row 4 gets an
                    // expression.
                    if (row.ContainsKey(0) && row[0] == "batchKey" && (row.ContainsKey(1) == false || string.IsNullOrWhiteSpace(row[1])))
                        e.Handled = true;
                }
            };
            // Viewport changes are forwarded as an EndScroll event carrying the vertical pixel
            // offset, so subscribers can follow the grid's scroll position.
            spreadSheetCtrl.SpreadSheet.OnViewportChange += (sender, e) =>
            {
                if (OnScroll != null)
                {
                    ScrollEventArgs scrollEventArgs = new ScrollEventArgs(ScrollEventType.EndScroll, e.VerticalOffsetPx);
                    OnScroll(this, scrollEventArgs);
                }
            };
            // Focus moves raise a row click only when something listens to OnRowClick. The
            // WelriLor guard returns early, so a blocked subBatchKey cell never reports a click.
            spreadSheetCtrl.SpreadSheet.OnFocusPointChange += (sender, e) =>
            {
                if (OnRowClick != null)
                {
                    if (ParentShape.type == EShapeTypes.SubType.xReceiver && IsWelriLor && e.NewPoint.row > 0 && e.NewPoint.column == 1 && spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(0, e.NewPoint.row).Text == "subBatchKey")
                    {
                        int r = e.NewPoint.row - 1;
                        // Content here is the same control as spreadSheetCtrl, set earlier in
                        // setupGrid.
                        SortedDictionary<int, string> row = ((XSpreadSheetCtrl)Content).SpreadSheet.GetRowFromMatrix(r);
                        if (row.ContainsKey(0) && row[0] == "batchKey" && (row.ContainsKey(1) == false || string.IsNullOrWhiteSpace(row[1])))
                            return;
                    }

                    // The expression is whatever sits in the focused column, and the alias is
                    // column 3. Each stays unset when the row has no entry at that key.
                    var args = new GridRowClickEventArgs();
                    args.rowIdx = e.NewPoint.row;
                    args.colIdx = e.NewPoint.column;
                    if (direction == ShapeGrid.x_content_direction.IN)
                        args.dir = GridRowClickEventArgs.x_row_direction.IN;
                    else
                        args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                    // The sender is expected to be the SpreadSheetCanvas that raised the event,
                    // and the row is read back from its matrix.
                    var row_n = (sender as SpreadSheetCanvas).GetRowFromMatrix(e.NewPoint.row);

                    if (row_n.ContainsKey(args.colIdx))
                        args.expression = row_n[args.colIdx];
                    if (row_n.ContainsKey(3))
                        args.alias = row_n[3];

                    args.spreadSheet = spreadSheetCtrl;
                    args.row = e.NewPoint.row;
                    args.isDblClick = false;
                    // The canvas is refreshed after every focus change that reaches OnRowClick.
                    OnRowClick(sender, args);
                    ((IDrawingCanvas)ParentShape.ctx).Refresh();
                }
            };
            // Every finished edit first becomes the script bar's initial text and is validated
            // there, whatever the shape type.
            spreadSheetCtrl.SpreadSheet.OnCellEditFinish += (sender, e) =>
            {
                ((DrawingCanvas)ParentShape.ctx).script_bar.initialTextValue = e.newValue;
                ((DrawingCanvas)ParentShape.ctx).script_bar.Validate(true);
                
                // Only these five source and receiver subtypes get the extension-alias and
                // XML-depth handling below.
                if (ParentShape.type == EShapeTypes.SubType.xSource || ParentShape.type == EShapeTypes.SubType.xReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTSource || ParentShape.type == EShapeTypes.SubType.xXSLTReceiver || ParentShape.type == EShapeTypes.SubType.xReciverFxMsgExchangeDB)
                {
                    // This reads the edited cell, and its settings are
                    // reused for the rewritten extension cell.
                    CellInfo cellInfo = spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(e.Point.column, e.Point.row);
                    // A column-0 edit counts as inside the extension block when its row is
                    // strictly after rowPos and before rowPos + Content.Count. For rowPos 10 and
                    // five content rows, rows 11 to 14 qualify, giving i from 1 to 4.
                    if (e.Point.column == 0 && Extension != null && Extension.rowPos < e.Point.row && Extension.rowPos + Extension.Content.Count > e.Point.row)
                    {
                        int i = e.Point.row - Extension.rowPos;
                        if (Extension.Content.Count >= i)
                        {
                            // A name already present in the extension is rejected, and the old
                            // value is written back into the extension content.
                            if (!Extension.AlreadyExistsInExtension(e.newValue, e.Point.row - Extension.rowPos - 3))
                            {
                                if (!string.IsNullOrWhiteSpace(e.newValue))
                                {
                                    // Accepted names are trimmed and inner spaces become
                                    // underscores, so " order id " becomes "order_id".
                                    string newAlias = e.newValue.TrimStart().TrimEnd().Replace(" ", "_");
                                    Extension.Content[i][e.Point.column].Text = newAlias.Trim();
                                }
                                else
                                    Extension.Content[i][e.Point.column].Text = e.oldValue.Trim();
                            }
                            else
                            {
                                Extension.Content[i][e.Point.column].Text = e.oldValue.Trim();
                            }
                            // The matrix cell is rewritten with the extension's text, reusing the
                            // edited cell's settings. Returning here skips the XML-depth step
                            // below.
                            CellInfo newInfo = new CellInfo(Extension.Content[i][e.Point.column].Text, cellInfo.Settings);
                            spreadSheetCtrl.SpreadSheet.AddToMatrix(e.Point.column, e.Point.row, newInfo);
                            return;
                        }
                    }
                    // A column-0 cell filled in for the first time (old value empty, new value
                    // not) on a row after the header gets XML_deep 2 when its depth is still 0.
                    // The settings object is changed in place and the cell is stored again.
                    if (e.Point.column == 0 && e.Point.row > 0 && string.IsNullOrEmpty(e.oldValue) && !string.IsNullOrEmpty(e.newValue))
                    {
                        var cell = spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(e.Point.column, e.Point.row);
                        if (cell.Settings.XML_deep == 0)
                        {
                            cell.Settings.XML_deep = 2;
                            CellInfo newCell = new CellInfo(cell.Text, cell.Settings);
                            spreadSheetCtrl.SpreadSheet.AddToMatrix(e.Point.column, e.Point.row, cell);
                        }
                    }
                }
            };
            spreadSheetCtrl.MouseLeftButtonDown += (sender, e) =>
            {

            };
            // The validation cache is keyed by the row number as a string, so row 7 uses "7". A
            // cached row has the warning flag and tooltip on its expression cell cleared, its
            // entry removed, the shape's error text rebuilt from what remains, and the sheet
            // redrawn.
            spreadSheetCtrl.SpreadSheet.OnCellValueDelete += (sender, e) =>
            {
                if(ParentShape.ValidationCache.ContainsKey(e.Cell.row.ToString()))
                {
                    spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(1, e.Cell.row).Settings.Warning_show = false;
                    spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(1, e.Cell.row).Settings.Warning_tooltip = "";

                    ParentShape.ValidationCache.Remove(e.Cell.row.ToString());
                    ParentShape.ValidationError = ParentShape.getValidationErrors();
                    spreadSheetCtrl.SpreadSheet.InvalidateVisual();
                }

                // These two calls run on every delete, cached or not: the XSLT params rows are
                // re-shown or hidden, and the extension field tied to the deleted value is
                // removed.
                VisabileXSLTGenParamsRows(sender);
                RemoveExtField(e.Cell.column, e.Cell.row, e.oldValue);
            };
            // A single click raises the same row click as a focus change, then handles clicks on
            // the small option marker drawn inside column 0 or column 1 cells.
            spreadSheetCtrl.SpreadSheet.OnClick += (sender, e) =>
            {
                SpreadSheetCanvas canvas = sender as SpreadSheetCanvas;
                if (canvas != null)
                {

                    if (OnRowClick != null)
                    {
                        // Same WelriLor guard as in the edit-start and focus handlers; a blocked
                        // cell returns before any row click or marker handling.
                        if (ParentShape.type == EShapeTypes.SubType.xReceiver && IsWelriLor && e.Point.row > 0 && e.Point.column == 1 && ((XSpreadSheetCtrl)Content).SpreadSheet.GetCellFromMatrix(0, e.Point.row).Text == "subBatchKey")
                        {
                            int r = e.Point.row - 1;
                            SortedDictionary<int, string> row = ((XSpreadSheetCtrl)Content).SpreadSheet.GetRowFromMatrix(r);
                            if (row.ContainsKey(0) && row[0] == "batchKey" && (row.ContainsKey(1) == false || string.IsNullOrWhiteSpace(row[1])))
                                return;
                        }

                        // Built the same way as in the focus handler, but the canvas is not
                        // refreshed afterwards.
                        var args = new GridRowClickEventArgs();
                        args.rowIdx = e.Point.row;
                        args.colIdx = e.Point.column;
                        if (direction == ShapeGrid.x_content_direction.IN)
                            args.dir = GridRowClickEventArgs.x_row_direction.IN;
                        else
                            args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                        var row_n = (sender as SpreadSheetCanvas).GetRowFromMatrix(e.Point.row);

                        if (row_n.ContainsKey(args.colIdx))
                            args.expression = row_n[args.colIdx];
                        if (row_n.ContainsKey(3))
                            args.alias = row_n[3];

                        args.spreadSheet = spreadSheetCtrl;
                        args.row = e.Point.row;
                        args.isDblClick = false;
                        OnRowClick(sender, args);
                    }
                }

                // The marker acts as a button only when the mouse point falls within
                // getOptionalRect, bounds included.
                if (e.Point.column == 0 || e.Point.column == 1)
                {
                    CellInfo cell = (sender as SpreadSheetCanvas).GetCellFromMatrix(e.Point.column, e.Point.row);
                    if (cell != null)
                    {
                        if (e.Point.column == 0)
                        {
                            if (cell.Settings != null)
                            {
                                if (cell.Settings.XSD_settings != null)
                                {
                                    // Only optional elements (Min 0) toggle. The toggle also needs
                                    // no expansion in progress, the All or Simple tab selected,
                                    // and no sorted column (GetSortedColumn returns -1).
                                    if (cell.Settings.XSD_settings.Type == NodeElement.NodeType.element && cell.Settings.XSD_settings.Min == 0)
                                    {
                                        System.Windows.Rect rect = cell.getOptionalRect();
                                        if (e.MousePoint.X >= rect.X && e.MousePoint.X <= rect.X + rect.Width &&
                                            e.MousePoint.Y >= rect.Y && e.MousePoint.Y <= rect.Y + rect.Height)
                                        {
                                            if (!IsInExpandProcess && (spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _AllTabUid || spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _SimpleTabUid) && spreadSheetCtrl.SpreadSheet.GetSortedColumn() == -1)
                                            {
                                                // Used other than 1 means the node is not expanded,
                                                // so it is opened; Used equal to 1 closes it.
                                                if (cell.Settings.XSD_settings.Used != 1)
                                                {
                                                    openNode(new CellEditEventArgs() { Point = e.Point, oldValue = cell.Text, cellSettings = cell.Settings }, true);
                                                }
                                                else
                                                {
                                                    closeNode(new CellEditEventArgs() { Point = e.Point, oldValue = cell.Text, cellSettings = cell.Settings });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (e.Point.column == 1)
                            if (cell.Settings.Lookup_show)
                            {
                                System.Windows.Rect rect = cell.getOptionalRect();
                                if (e.MousePoint.X >= rect.X && e.MousePoint.X <= rect.X + rect.Width &&
                                e.MousePoint.Y >= rect.Y && e.MousePoint.Y <= rect.Y + rect.Height)
                                {
                                    ListBox lb = new ListBox() { };
                                    Border border = new Border() { BorderThickness = new Thickness(1), BorderBrush = BaseDrawer.brush_border, Child = lb };
                                    ScrollViewer scrollViewer = new ScrollViewer()
                                    {
                                        MaxHeight = 250,
                                        Content = border,
                                        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                                    };
                                    var popup = new Popup();
                                    popup.AllowsTransparency = true;
                                    popup.Child = scrollViewer;
                                    popup.Placement = PlacementMode.MousePoint;
                                    popup.PopupAnimation = PopupAnimation.Fade;
                                    popup.PlacementTarget = Utils.ActiveWindow;
                                    popup.StaysOpen = false;
                                    popup.IsOpen = true;

                                }
                            }
                    }
                }
            };
            // A double click on a cell the sheet edits itself produces no row click. A codebox
            // editor in an edit-enabled row clears that state and flags hasCellEditor, but a
            // column that is not edit-enabled sets it again, which suppresses the click.
            spreadSheetCtrl.SpreadSheet.OnDblClick += (sender, e) =>
            {
                bool cellEditEnabled = false;
                bool addCellEditor = false;
                if (spreadSheetCtrl.SpreadSheet.IsCellEditEnabled(e.Point.row, e.Point.column))
                {
                    cellEditEnabled = true;
                }
                // Example: a codebox cell in an edit-enabled row and column ends with
                // cellEditEnabled false and hasCellEditor true, so OnRowClick fires with
                // isDblClick set.
                if (spreadSheetCtrl.SpreadSheet.MetricRows.IsEditEnabled(e.Point.row))
                {
                    if (spreadSheetCtrl.getCellEditorName(e.Point.row, e.Point.column) == "codebox")
                    {
                        addCellEditor = true;
                        cellEditEnabled = false;
                    }
                }

                if (!spreadSheetCtrl.SpreadSheet.MetricCols.IsEditEnabled(e.Point.column)) {
                    cellEditEnabled = true;
                }

                if (cellEditEnabled) return;

                if (OnRowClick != null)
                {
                    var args = new GridRowClickEventArgs();
                    args.hasCellEditor = addCellEditor;
                    args.rowIdx = e.Point.row;
                    args.colIdx = e.Point.column;
                    if (direction == ShapeGrid.x_content_direction.IN)
                        args.dir = GridRowClickEventArgs.x_row_direction.IN;
                    else
                        args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                    var row = (sender as SpreadSheetCanvas).GetRowFromMatrix(e.Point.row);

                    if (row.ContainsKey(args.colIdx))
                        args.expression = row[args.colIdx];
                    if (row.ContainsKey(3))
                        args.alias = row[3];

                    args.spreadSheet = spreadSheetCtrl;
                    args.row = e.Point.row;
                    args.isDblClick = true;
                    OnRowClick(sender, args);
                }
            };
            // Each right click replaces the shared contextMenu field with a new menu, which opens
            // only once it holds at least one item.
            spreadSheetCtrl.SpreadSheet.OnCellRightMouseDown += (sender, e) =>
            {
                var row = (sender as SpreadSheetCanvas).GetRowFromMatrix(e.Point.row);
                contextMenu = new ContextMenu();
                contextMenu.IsOpen = false;
                contextMenu.PlacementTarget = this;
                contextMenu.Placement = PlacementMode.MousePoint;
                // Column 0 with a name in the row gets the expand, collapse, repeat and
                // native-code menus.
                if (e.Point.column == 0 && row.ContainsKey(0))
                {
                    if (e.cellSettings != null && e.cellSettings.XSD_settings != null)
                    {
                        // Expand and collapse are offered for optional elements, unbounded (Max
                        // -1) or repeating (Max above 1) nodes, except paths ending in a name plus
                        // "Transaction[n]", such as "/Root/PaymentTransaction[2]".
                        if ((((e.cellSettings.XSD_settings.Type == NodeElement.NodeType.element) && e.cellSettings.XSD_settings.Min == 0) || e.cellSettings.XSD_settings.Max == -1 || e.cellSettings.XSD_settings.Max > 1) && !Regex.IsMatch(e.cellSettings.XSD_settings.Path, "/[a-zA-Z]+Transaction\\[\\d+\\]$"))
                        {
                            if (!ParentShape.IsReadOnly)
                            {
                                // The menu actions work only on the All, Simple, main XSLT and
                                // Overlay tabs. Click handlers are attached only then, and
                                // IsEnabled also requires no expansion in progress.
                                bool enabled = (spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _AllTabUid || spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _SimpleTabUid || spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _MainXSLT) || spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _Overlay;
                                if (e.cellSettings.XSD_settings.Used != 1)
                                {
                                    // The clicked event args ride in Tag, so the handler opens the
                                    // node that was right-clicked.
                                    MenuItem append = new MenuItem() { Header = "Expand Item", IsEnabled = enabled && !IsInExpandProcess, Tag = e };
                                    if (enabled)
                                        append.Click += (dispatcher, ev) =>
                                        {
                                            openNode((CellEditEventArgs)(dispatcher as MenuItem).Tag, true);
                                        };
                                    contextMenu.Items.Add(append);
                                }
                                else
                                {
                                    MenuItem append = new MenuItem() { Header = "Collapse Item", IsEnabled = enabled && !IsInExpandProcess, Tag = e };
                                    if (enabled)
                                        append.Click += (dispatcher, ev) =>
                                        {
                                            closeNode((CellEditEventArgs)(dispatcher as MenuItem).Tag);
                                        };
                                    contextMenu.Items.Add(append);
                                }
                                // Add Item and Delete Item appear only for repeating nodes on
                                // Python, streaming or XSLT worksheets. Their IsEnabled ignores
                                // the tab, but their handlers are attached only on the enabled
                                // tabs.
                                if (isPython || isStreaming || isXSLT) {
                                    if (e.cellSettings.XSD_settings.Max == -1 || e.cellSettings.XSD_settings.Max > 1) {
                                        MenuItem append = new MenuItem() { Header = "Add Item", IsEnabled = !IsInExpandProcess, Tag = e };
                                        if (enabled)
                                            append.Click += (dispatcher, ev) =>
                                            {
                                                cloneNode((CellEditEventArgs)(dispatcher as MenuItem).Tag, true);
                                            };
                                        contextMenu.Items.Add(append);

                                        append = new MenuItem() { Header = "Delete Item", IsEnabled = !IsInExpandProcess, Tag = e };
                                        if (enabled)
                                            append.Click += (dispatcher, ev) =>
                                            {
                                                deleteNode((CellEditEventArgs)(dispatcher as MenuItem).Tag);
                                            };
                                        contextMenu.Items.Add(append);
                                    }
                                }

                                // Editable shapes get the repeat items with mode 1, read-only
                                // shapes with mode 0.
                                SetMenuItemForRepeat(ref contextMenu, e, 1);
                            }
                            else
                            {
                                SetMenuItemForRepeat(ref contextMenu, e, 0);
                            }

                            // The menu may be opened here and then again at the end of this branch
                            // once more items are added.
                            if (contextMenu.Items != null && contextMenu.Items.Count > 0)
                                contextMenu.IsOpen = true;
                        }

                        // Non-Python worksheets get the native-code submenu for any column-0 cell
                        // with XSD settings, whether or not the expand test passed.
                        if (!isPython)
                        {
                            MenuItem native = new MenuItem();
                            native.Header = "Insert native code to row";

                            MenuItem inside = new MenuItem();
                            inside.Header = "Before";

                            // This handler is kept in a variable so it can be detached when the
                            // row's expression is a ForEach, where "Before" turns into a submenu
                            // instead.
                            RoutedEventHandler beforeHandler = (dispatcher, ev) =>
                            {
                                spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row, false);
                                RefreshConnectionsByExpression(null);
                            };
                            inside.Click += beforeHandler;

                            MenuItem outside = new MenuItem();
                            outside.Header = "After";
                            outside.Click += (dispatcher, ev) =>
                            {
                                // "After" inserts at the next row, "Before" at the clicked row.
                                // Each insertion rebuilds the connections from the expressions.
                                spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row + 1, false);
                                RefreshConnectionsByExpression(null);
                            };
                            // "After" is added to the submenu ahead of "Before", so it is listed
                            // first.
                            native.Items.Add(outside);

                            native.Items.Add(inside);
                            // "As the last element" is offered only for required (Min 1) elements
                            // whose name is not empty, "header" or "Group".
                            if (e.cellSettings.XSD_settings.Type == NodeElement.NodeType.element &&
                                e.cellSettings.XSD_settings.Min == 1 &&
                                !string.IsNullOrEmpty(row[0]) &&
                                !row[0].Equals("header") &&
                                !row[0].Equals("Group"))
                            {
                                MenuItem append = new MenuItem();
                                append.Header = "As the last element of \"" + row[0] + "\"";
                                append.Click += (dispatcher, ev) =>
                                {
                                    spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row + 1, false, true, false);
                                    RefreshConnectionsByExpression(null);
                                };

                                // A column-1 expression containing ":ForEach" gives "Before" two
                                // children: inside the loop, which passes the last flag as true,
                                // and outside, which inserts plainly at this row.
                                if (spreadSheetCtrl.SpreadSheet.GetCellFromMatrix(1, e.Point.row).Text.Contains(":ForEach"))
                                {
                                    inside.Click -= beforeHandler;
                                    MenuItem xsltInside = new MenuItem();
                                    xsltInside.Header = "Inside ForEach";
                                    xsltInside.Click += (dispatcher, ev) =>
                                    {
                                        spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row, false, false, true);
                                        RefreshConnectionsByExpression(null);
                                    };
                                    MenuItem xsltOutside = new MenuItem();
                                    xsltOutside.Header = "Outside ForEach";
                                    xsltOutside.Click += (dispatcher, ev) =>
                                    {
                                        spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row, false);
                                        RefreshConnectionsByExpression(null);
                                    };
                                    inside.Items.Add(xsltInside);
                                    inside.Items.Add(xsltOutside);
                                }
                                native.Items.Add(append);
                                // "Outside of root node" inserts after the clicked row with the
                                // first flag true.
                                try
                                {
                                    MenuItem external = new MenuItem();
                                    external.Header = "Outside of root node";
                                    external.Click += (dispatcher, ev) =>
                                    {
                                        spreadSheetCtrl.SpreadSheet.InsertRowForNative(e.Point.row + 1, true, false, false);
                                        RefreshConnectionsByExpression(null);
                                    };
                                    native.Items.Add(external);
                                }
                                catch { }

                            }
                            // Rows whose name starts with "[NativeCode" can be removed, and the
                            // connections are rebuilt from the expressions afterwards.
                            if (row[0].StartsWith("[NativeCode"))
                            {
                                MenuItem remove = new MenuItem();
                                remove.Header = "Remove native code";
                                remove.Click += (dispatcher, ev) =>
                                {
                                    spreadSheetCtrl.SpreadSheet.RemoveRow(e.Point.row);
                                    RefreshConnectionsByExpression(null);
                                };
                                contextMenu.Items.Add(remove);

                            }
                            contextMenu.Items.Add(native);
                        }
                        else
                        {
                            // On Python worksheets the menu is replaced by a new, closed one, so
                            // only the repeat items added next can appear.
                            contextMenu = new ContextMenu();
                            contextMenu.IsOpen = false;
                        }

                        // SetMenuItemForRepeat runs here for every column-0 cell with XSD
                        // settings, in addition to the call above when the expand test passed.
                        SetMenuItemForRepeat(ref contextMenu, e, 0);
                        if (contextMenu.Items != null && contextMenu.Items.Count > 0)
                            contextMenu.IsOpen = true;
                    }
                    else
                    {
                        // Column 0 without XSD settings offers only the native-code removal, plus
                        // any repeat items.
                        contextMenu = new ContextMenu();
                        if (row[0].StartsWith("[NativeCode"))
                        {
                            MenuItem remove = new MenuItem();
                            remove.Header = "Remove native code";
                            remove.Click += (dispatcher, ev) =>
                            {
                                spreadSheetCtrl.SpreadSheet.RemoveRow(e.Point.row);
                                RefreshConnectionsByExpression(null);
                            };
                            contextMenu.Items.Add(remove);

                        }
                        else
                            contextMenu.IsOpen = false;

                        SetMenuItemForRepeat(ref contextMenu, e, 0);
                        if (contextMenu.Items != null && contextMenu.Items.Count > 0)
                            contextMenu.IsOpen = true;
                    }
                }
                else if (e.Point.column == 3 && !row.ContainsKey(3))
                {
                    contextMenu = new ContextMenu();
                    contextMenu.IsOpen = false;

                    MenuItem append = new MenuItem() { Header = "Generate Alias" };
                    append.Click += (dispatcher, ev) =>
                    {
                        // Tag holds the row as an int, set by index a few lines below.
                        int r = (int)(dispatcher as MenuItem).Tag;
                        GenerateAlias(r, false, "");
                    };
                    contextMenu.Items.Add(append);

                    // Pasting fills column 3 from the clipboard buffer, starting at the clicked
                    // row.
                    append = new MenuItem() { Header = "Paste clipboard data to column starting with this cell" };
                    append.Click += (dispatcher, ev) =>
                    {
                        int r = (int)(dispatcher as MenuItem).Tag;
                        (sender as SpreadSheetCanvas).SetColumnFromBuffer(e.Point.column, r);
                    };
                    contextMenu.Items.Add(append);

                    contextMenu.PlacementTarget = this;
                    contextMenu.Placement = PlacementMode.MousePoint;
                    (contextMenu.Items[0] as MenuItem).Tag = e.Point.row;
                    (contextMenu.Items[1] as MenuItem).Tag = e.Point.row;
                    // The column-3 menu uses mode 2 for the repeat items.
                    SetMenuItemForRepeat(ref contextMenu, e, 2);
                    if (contextMenu.Items != null && contextMenu.Items.Count > 0)
                        contextMenu.IsOpen = true;
                }
                else
                {
                    // Covers every other cell: other columns, and column 3 when an alias already
                    // exists. It reuses the menu created at the top of the handler, already closed
                    // and placed at the mouse point.
                    contextMenu.IsOpen = false;

                    MenuItem append = new MenuItem() { Header = "Paste clipboard data to column starting with this cell" };
                    append.Click += (dispatcher, ev) =>
                    {
                        // A paste that throws shows a warning dialog, so bad clipboard data leaves
                        // the grid as it was.
                        int r = (int)(dispatcher as MenuItem).Tag;
                        try
                        {
                            (sender as SpreadSheetCanvas).SetColumnFromBuffer(e.Point.column, r);
                        }
                        catch
                        {
                            TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
                            {
                                MainIcon = VistaTaskDialogIcon.Warning,
                                Title = "Paste clipboard data warning",
                                Content = "Data you trying to paste is invalid",
                                CustomButtons = new string[] { "&OK" },
                                AllowDialogCancellation = false
                            });
                        }
                    };
                    contextMenu.Items.Add(append);
                    append = new MenuItem() { Header = "Copy data from cell" };
                    append.Click += (dispatcher, ev) =>
                    {
                        // The copy item's Tag is "row-column", so "4-2" copies row 4, column 2. A
                        // Tag without a dash copies nothing.
                        string[] split = ((dispatcher as MenuItem).Tag as string).Split('-');
                        if (split.Length > 1)
                        {
                            int rowIndex = int.Parse(split[0]);
                            int col = int.Parse(split[1]);

                            CopyCellDataToClipboard(rowIndex, col);
                        }
                    };
                    contextMenu.Items.Add(append);

                    // XSLT modification -- add usable context menu button
                    if (e.Point.column >= 0)
                    {
                        // Overlay grids on PXSLT worksheets also get "Update grid from main XSLT",
                        // with an icon built from the embedded image string.
                        if (ParentShape.type == EShapeTypes.SubType.xXSLTReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTSource)
                        {
                            if (GetTypeWorkSheet() == SolmeNex.Interfaces.WorkSheetRestriction.PXSLT)
                            {
                                if (spreadSheetCtrl.GridTabPanel.SelectedItem.Uid == _Overlay)
                                {
                                    Image img = new Image();
                                    var raw = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABmJLR0QA/wD/AP+gvaeTAAAA30lEQVQ4jb3SsUpDQRAF0BO0sEmhnVj7D0LAVHaphIC9XyHRfxAs/A8lNmIsbAwKgfSKRUBFMLbCEy12isfLJoaAXhh22bv3zs7s8AdYxxH6eMYLBuhgE7foTRO3Mcb3HDGBPXwFeY5trEa0Ucwy2MBHEAcZ8/5vLziJwzPUMgY3FfF19cJTEFu52mZhOdYRHqQO/wsucbWouCGV+5hzLTfqIiOuoRv8cZWsftN9xuAwuLE0sVMNCmmwViKapcyFNFgTmGd837FbFi2V9jt4QwuvWEMdnxjiFPu4y2VfGD8LIFRFMQ+lnQAAAABJRU5ErkJggg==";
                                    var binaryData = Convert.FromBase64String(raw);
                                    using (var ms = new System.IO.MemoryStream(binaryData, 0, binaryData.Length))
                                    {
                                        BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage(); bitmap.BeginInit();
                                        bitmap.StreamSource = ms;
                                        // OnLoad makes the bitmap read the whole stream during
                                        // EndInit, which is needed because the MemoryStream is
                                        // disposed when the using block ends.
                                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmap.EndInit();
                                        img.Source = bitmap;
                                    }

                                    MenuItem update = new MenuItem();
                                    update.Header = "Update grid from main XSLT";
                                    update.Icon = img;
                                    // The update is enabled only when the base content has at
                                    // least two rows and its first row has more than one cell.
                                    update.IsEnabled = BaseContent.Count > 1 && BaseContent[0].Count > 1;
                                    update.Click += (dispatcher, ev) => {
                                        bool flag = true;
                                        // The overlay is rebuilt by merging BaseContent with
                                        // freshly read base data, then the matrix is updated
                                        // before the confirmation dialog is shown.
                                        SetOverlay(UpdateOverlayGrid(BaseContent, GetBaseData(-1, false, true)));
                                        SetAndUpdateMatrix(true);

                                        if (flag) {
                                            String ContentMsg = "Overlay was updated!";
                                            String Title = "Update Overlay";
                                            SetDialogWindow(Title, ContentMsg, new string[] { "&OK" }, VistaTaskDialogIcon.Information, "");
                                        }
                                    };
                                    contextMenu.Items.Add(update);
                                }
                            }
                        }
                    }
                  
                    // Items 0 and 1 are always the paste and copy items added first, so tagging by
                    // index stays right even when the overlay item is appended.
                    contextMenu.PlacementTarget = this;
                    contextMenu.Placement = PlacementMode.MousePoint;
                    (contextMenu.Items[0] as MenuItem).Tag = e.Point.row;
                    (contextMenu.Items[1] as MenuItem).Tag = String.Concat(e.Point.row, "-", e.Point.column);
                    SetMenuItemForRepeat(ref contextMenu, e, 2);
                    if (contextMenu.Items != null && contextMenu.Items.Count > 0)
                        contextMenu.IsOpen = true;
                }
            };

            // Connections are tied to slot positions, so a change in sort state rebuilds them.
            // Incoming lines are destroyed; outgoing lines that have a target are recorded before
            // being destroyed; then both slot lists are cleared.
            spreadSheetCtrl.SpreadSheet.AfterSort += (sender, e) =>
            {
                e.Handled = false;

                if (e.NewState != e.PreviouslyState)
                {
                    List<connection_t> connList = new List<connection_t>();
                    if (ParentShape != null)
                    {
                        foreach (DrawLine line in ParentShape.inSlots)
                        {
                            (this.ParentShape.ctx as DrawingCanvas).destroyConnection(line, this.ParentShape);
                        }
                        ParentShape.inSlots.Clear();
                        foreach (DrawLine line in ParentShape.outSlots)
                        {
                            connection_t conn = (this.ParentShape.ctx as DrawingCanvas).getConnection(line);
                            if (conn.toObj != null)
                                connList.Add(conn);
                            (this.ParentShape.ctx as DrawingCanvas).destroyConnection(line, this.ParentShape);
                        }
                        ParentShape.outSlots.Clear();
                    }
                    // The recorded outgoing connections are passed in when rebuilding from the
                    // expressions. Colouring, check boxes and enum boxes are then recreated for
                    // the new row order, and the shape is refocused and redrawn.
                    RefreshConnectionsByExpression(connList);
                    RefreshCellsColoringInGrid();
                    (ParentShape as ShapeGrid).CreateCheckBoxesInCells();
                    (ParentShape as ShapeGrid).ResetEnumBoxes();

                    ((DrawingCanvas)ParentShape.ctx).FocusSingleShape(ParentShape, true);
                    ((DrawingCanvas)ParentShape.ctx).Refresh();
                }
            };
           
            // Shapes of the global-vars source type get only "Refresh Global Vars", disabled on IN
            // grids, and the event is marked handled. Every other shape gets the alias and
            // destination items.
            spreadSheetCtrl.SpreadSheet.SettingsButtonMouseDownListener += (sender, e) =>
            {
                contextMenu = new ContextMenu();
                contextMenu.IsOpen = false;
                contextMenu.PlacementTarget = this;
                contextMenu.Placement = PlacementMode.MousePoint;
                MenuItem append = null;
                if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xGlobalVarsSource)
                {
                    append = new MenuItem() { Header = "Refresh Global Vars" };
                    if (direction == ShapeGrid.x_content_direction.IN)
                        append.IsEnabled = false;
                    if (append.IsEnabled)
                        append.Click += (dispatcher, ev) =>
                        {
                            ProcessGlobalVars();
                        };
                    contextMenu.Items.Add(append);
                    contextMenu.IsOpen = true;
                    e.Handled = true;
                }
                else
                {
                    append = new MenuItem() { Header = "Generate All Aliases" };
                    // Both alias items are disabled for read-only shapes and IN grids, and a
                    // disabled item gets no click handler.
                    if ((ParentShape as ShapeGrid).IsReadOnly || direction == ShapeGrid.x_content_direction.IN)
                        append.IsEnabled = false;
                    if (append.IsEnabled)
                        append.Click += (dispatcher, ev) =>
                        {
                            // Rows are scanned from 0 to the highest row key in column 0, skipping
                            // hidden rows. Keys {0, 2, 5} scan rows 0 to 5; an empty column scans
                            // only row 0.
                            var keys = spreadSheetCtrl.SpreadSheet.GetColumnFromMatrix(0).Keys;
                            int max = (keys.Count() > 0 ? keys.Max() : 0);
                            for (int r = 0; r <= max; r++)
                                if (!spreadSheetCtrl.SpreadSheet.MetricRows.IsHidden(r))
                                    GenerateAlias(r, true, "");
                        };
                    contextMenu.Items.Add(append);

                    append = new MenuItem() { Header = "Clear All Aliases" };
                    if ((ParentShape as ShapeGrid).IsReadOnly || direction == ShapeGrid.x_content_direction.IN)
                        append.IsEnabled = false;

                    if (append.IsEnabled)
                        append.Click += (dispatcher, ev) =>
                        {
                            ClearAllAlias(true);
                        };
                    contextMenu.Items.Add(append);
                    // Only IN grids on a Python-based canvas get "Set As Main Destination". It is
                    // enabled when the shape is editable, deletable, and the canvas has more than
                    // one receiver.
                    if (ParentShape.GetDrawingCanvas().PythonBased && direction == ShapeGrid.x_content_direction.IN)
                    {
                        append = new MenuItem() { Header = "Set As Main Destination", IsEnabled = !ParentShape.IsReadOnly && ParentShape.AllowDelete && ParentShape.GetDrawingCanvas().shapes.Count(s => s.type == EShapeTypes.SubType.xReceiver) > 1 };
                        if (append.IsEnabled)
                            append.Click += (dispatcher, ev) =>
                            {
                                // Making this shape the main destination makes every other shape
                                // deletable and this one not deletable.
                                foreach (var shape in ParentShape.GetDrawingCanvas().shapes)
                                {
                                    shape.AllowDelete = shape != ParentShape;
                                }
                                ParentShape.GetDrawingCanvas().Refresh();
                            };
                        contextMenu.Items.Add(append);
                    }
                    contextMenu.IsOpen = true;
                }
            };
            // Formatting is applied after all handlers are wired, then the shape type picks the
            // initial data and toolbar.
            ProcessFormat();
            if (ParentShape != null)
            {
                if (ParentShape.type == EShapeTypes.SubType.xGlobalVarsSource)
                {
                    ProcessGlobalVars();
                }
                else if (ParentShape.type == EShapeTypes.SubType.xXSLTGeneralParams)
                {
                    // The general-params grid is fixed: its row limit equals the number of
                    // template parameters, rows cannot be inserted or deleted, row numbers are
                    // hidden, it runs bottom-up, sorting is locked and the toolbar is collapsed.
                    spreadSheetCtrl.SpreadSheet.MetricRows.Limit = SolmeNex.Controls.XSLTObjects.GeneralTemplateParamsDictionary.Count;
                    spreadSheetCtrl.SpreadSheet.AllowInsertRow = false;
                    spreadSheetCtrl.SpreadSheet.AllowDeleteRow = false;
                    spreadSheetCtrl.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.None;
                    spreadSheetCtrl.Orientation = SpreadSheetOrientation.BottomUp;
                    spreadSheetCtrl.SpreadSheet.LockAllSort();

                    //Need to hide the sheet toolbar for this case, CT-27433
                    spreadSheetCtrl.ToolBarVisiblity = Visibility.Collapsed;
                }
                else if (ParentShape.type == EShapeTypes.SubType.xInParams || ParentShape.type == EShapeTypes.SubType.xOutParams || ParentShape.type == EShapeTypes.SubType.xStreamingOutput)
                {
                    // Parameter and streaming-output shapes keep the default grid but hide the
                    // toolbar.
                    spreadSheetCtrl.ToolBarVisiblity = Visibility.Collapsed;
                }
            }
        }
    }
}
