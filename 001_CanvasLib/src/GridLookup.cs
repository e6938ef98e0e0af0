/*
 * Hosts a two-table mapping editor for a canvas shape, with an input spreadsheet on the left and
 * an output spreadsheet on the right inside one layout grid. The constructor stores the parent
 * shape, builds the layout and wires both tables through RegisterEvents, and Compose then sets
 * captions, seed rows and row and column limits for the shape's subtype. Edits to the input
 * table's Expression column (column 1) recolor the row, ask the parent's canvas to rebuild the
 * connections derived from that text, and revalidate the shape. When a sort changes the sort
 * state, the shape's slot connections are torn down and rebuilt from the expressions by
 * RefreshConnectionsByExpression. Reader methods such as GetInmapFields and GetOutmapFull turn
 * table rows into dictionaries keyed by row index for the rest of the canvas.
 */
using CanvasLib.Controls.ScriptBar;
using CanvasLib.DrawingCanvasPlugins;
using CanvasLib.Objects;
using CodeBoxControl.CodeAssistant;
using SolmeNex.Controls;
using SolmeNex.ExecuteAndValidateExpression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using XSpreadSheet;
using XSpreadSheet.Controls;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;


namespace CanvasLib
{

    /// <summary>
    /// User control that owns both spreadsheets and reports their scrolling and row clicks to
    /// subscribers through OnScroll and OnRowClick, tagging each report with the table it came
    /// from, so callers never subscribe to the spreadsheets themselves.
    /// </summary>
    public class GridLookup : UserControl, IFixedDrawObject
    {
        protected double header_height = 20;

        /// <summary>
        /// Owning canvas shape. Its ctx is cast to DrawingCanvas or IDrawingCanvas throughout, and
        /// its slots, ValidationCache, ValidationError and dataStore are read and changed by the
        /// handlers below. It is assigned in the constructor before DrawMainGrid runs, because
        /// DrawMainGrid hands it to the cell editor plugins and reads its ctx.
        /// </summary>
        protected Shape pShape;
        /// <summary>
        /// Row highlight for input rows whose Expression cell has text. It is frozen in the
        /// constructor and then reused for every highlighted row by BeforeCellValueChange and
        /// RefreshExpressionColoring, so no new brush is made per row.
        /// </summary>
        protected System.Windows.Media.Brush hi_bg = new System.Windows.Media.BrushConverter().ConvertFromString("#3380fb76") as SolidColorBrush;

        /// <summary>
        /// Raised with ScrollEventType.First when the input table scrolls and ScrollEventType.Last
        /// when the output table scrolls, so one handler can tell the tables apart; the value
        /// passed along is the new vertical offset in pixels.
        /// </summary>
        public event ScrollerEventHandler OnScroll;
        /// <summary>
        /// Raised when the focused cell changes in either table and when a cell in the input table
        /// is double clicked; the event args carry the direction, row, column, cell text and the
        /// spreadsheet that raised it.
        /// </summary>
        public event GridRowClickHandler OnRowClick;

        /// <summary>
        /// Two-column layout grid that becomes this control's Content; SetWidth and SetHeight
        /// resize it, and HideGrid replaces its column definitions.
        /// </summary>
        internal Grid dg = new Grid();


        /// <summary>
        /// Input table (left column) and output table (right column). The event handlers compare
        /// their captured table against g_in to decide which direction to report.
        /// </summary>
        internal XSpreadSheetCtrl g_in, g_out;

        /// <summary>
        /// Last vertical offset reported for each table. OnViewportChange compares against these so
        /// OnScroll fires only on a real change: offsets 40 then 40 raise one event, 40 then 60
        /// raise two.
        /// </summary>
        private double lastInVerticalOffset = 0;
        private double lastOutVerticalOffset = 0;

        /// <summary>
        /// Plain accessor over pShape. Setting it later does not reach the cell editor plugins made
        /// in DrawMainGrid, which keep the shape that was current at construction.
        /// </summary>
        public Shape ParentShape
        {
            get { return pShape; }
            set { pShape = value; }
        }

        /// <summary>
        /// The parent must not be null, because DrawMainGrid reads ParentShape.ctx while building
        /// the tables; the size is set first so DrawMainGrid can copy it into the layout grid.
        /// </summary>
        public GridLookup(Shape parent, double width, double height, double rowHeight)
        {
            
            Height = height;
            Width = width;            
            pShape = parent;
            // Freezing makes the shared highlight brush immutable so it can be assigned to many
            // rows at once.
            hi_bg.Freeze();
            DrawMainGrid();
            
        }

        /// <summary>
        /// Builds the layout once: the size is copied from the control, two star columns are added,
        /// both spreadsheets are created and placed, the event handlers are attached, and for XSLT
        /// workspaces each cell text box that is a CodeBox gets the XSLT function helper.
        /// </summary>
        protected void DrawMainGrid()
        {
            
            // Width and Height are copied only here; later changes must go through SetWidth and
            // SetHeight to keep dg the same size as the control.
            dg.Width = Width;
            dg.Height = Height;
            dg.HorizontalAlignment = HorizontalAlignment.Left;
            dg.VerticalAlignment = VerticalAlignment.Top;
            // Star widths 60 and 40 split the available width in that ratio whatever the total, so
            // at Width 500 the input column gets 300 and the output column 200.
            dg.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(60, GridUnitType.Star)
            });

            dg.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(40, GridUnitType.Star)
            });
            


            // The input table is horizontal with vertical row numbers, and the output table below
            // uses the opposite pairing.
            g_in = new XSpreadSheetCtrl();
            g_in.Orientation = SpreadSheetOrientation.Horizontal;
            g_in.ScrollerWidth = 8;
            g_in.ToolBarVisiblity = Visibility.Hidden;
            // Each table gets its own editor plugin bound to the parent shape, so in-cell editors
            // can reach the shape that owns the grid.
            g_in.CellEditorPlugin = new GridPanelCellEditorPlugin { parentShape = ParentShape };
            g_in.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.Vertical;
           
            g_out = new XSpreadSheetCtrl();
            g_out.Orientation = SpreadSheetOrientation.Vertical;
            g_out.ScrollerWidth = 8;
            g_out.ToolBarVisiblity = Visibility.Hidden;
            g_out.CellEditorPlugin = new GridPanelCellEditorPlugin { parentShape = ParentShape };
            g_out.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.Horizontal;

            // Both tables sit in row 0; only the column index differs, which is what HideGrid
            // relies on when it collapses column 1.
            Grid.SetRow(g_in, 0);
            Grid.SetColumn(g_in, 0);
            dg.Children.Add(g_in);

            Grid.SetRow(g_out, 0);
            Grid.SetColumn(g_out, 1);
            dg.Children.Add(g_out);

            // The layout grid becomes the control's content, which SetWidth and SetHeight test for
            // before resizing it.
            Content = dg;

            // Event wiring comes after both fields are assigned, because the handlers compare
            // their table against g_in when they run.
            RegisterEvents(g_in);

            RegisterEvents(g_out);

            // The XSLT helper is attached only when the parent's canvas is a DrawingCanvas whose
            // workspace exists and is flagged IsXSLT; other canvases keep the default helper.
            if ((ParentShape.ctx is CanvasObject.DrawingCanvas) && ((ParentShape.ctx as CanvasObject.DrawingCanvas).myws != null) && (ParentShape.ctx as CanvasObject.DrawingCanvas).myws.IsXSLT)
            {
                // The helper is set only when the cell text box really is a CodeBox; a plain
                // TextBox is left unchanged.
                System.Windows.Controls.TextBox tb_in = g_in.GetCellTextBox();
                if (tb_in is CodeBoxControl.CodeBox)
                {
                    (tb_in as CodeBoxControl.CodeBox).Helper = new EagleXSLTFunctionHelper();
                }
                System.Windows.Controls.TextBox tb_out = g_out.GetCellTextBox();
                if (tb_out is CodeBoxControl.CodeBox)
                {
                    (tb_out as CodeBoxControl.CodeBox).Helper = new EagleXSLTFunctionHelper();
                }
            }
        }

        /// <summary>
        /// Attaches the same handler set to either table. Each closure captures obj, and
        /// comparisons with g_in decide which direction to report, so this runs once per table
        /// after both tables exist.
        /// </summary>
        private void RegisterEvents(XSpreadSheetCtrl obj)
        {
            // Only sets Handled to false, so this handler itself never stops the sort.
            obj.SpreadSheet.BeforeSort += delegate (object sender, XSpreadSheet.Grid.SortEventArgs e)
            {
                e.Handled = false;
            };

            // After a sort, connections tied to row positions are rebuilt for the new row order.
            obj.SpreadSheet.AfterSort += delegate (object sender, XSpreadSheet.Grid.SortEventArgs e)
            {
                e.Handled = false;

                // Only a real change of sort state rebuilds connections; a sort that leaves the
                // state as it was does nothing here.
                if (e.NewState != e.PreviouslyState)
                {
                    // Outgoing connections that reach a target are kept here so their targets can
                    // be refreshed after this shape's connections are rebuilt.
                    List<connection_t> savedOutConn = new List<connection_t>();
                    //update algorythm   on grid sort
                    if (ParentShape != null)
                    {
                        // Incoming connections are dropped outright because
                        // RefreshConnectionsByExpression recreates them from each row's Expression
                        // text at that row's new index.
                        foreach (var o in ParentShape.inSlots)
                        {
                            var dc = this.ParentShape.ctx as CanvasObject.DrawingCanvas;
                            if (dc != null)
                                dc.destroyConnection(o, ParentShape);
                        }
                        ParentShape.inSlots.Clear();

                        // For each outgoing slot, a connection with a target object is remembered
                        // before being destroyed; one without a target is just destroyed.
                        foreach (var o in ParentShape.outSlots)
                        {
                            var dc = this.ParentShape.ctx as CanvasObject.DrawingCanvas;
                            if (dc != null)
                            {
                                var conn = dc.getConnection(o);
                                if (conn.toObj != null)
                                    savedOutConn.Add(conn);
                            }

                            var dc2 = this.ParentShape.ctx as CanvasObject.DrawingCanvas;
                            if (dc2 != null)
                                dc2.destroyConnection(o, ParentShape);
                        }
                        ParentShape.outSlots.Clear();
                    }
                    // The order matters: slots are emptied first, then connections are rebuilt and
                    // targets refreshed, then row colors are redone for the new row order, and
                    // last the shape is focused and the canvas redrawn.
                    RefreshConnectionsByExpression(savedOutConn);
                    RefreshCellsColoringInGrid();
                    var f = ParentShape;
                    if (f != null)
                    {
                        if (f.ctx is CanvasObject.DrawingCanvas ctx)
                        {
                            ctx.FocusSingleShape(f, true);
                            ctx.Refresh();
                        }
                    }
                }
            };

            // Turns viewport changes into OnScroll events, but only when someone is subscribed and
            // the vertical offset of that table actually moved.
            obj.SpreadSheet.OnViewportChange += delegate (object sender, XSpreadSheet.Grid.ViewportChangeEventArgs e)
            {
                if (OnScroll != null)
                {
                    // Only the vertical offset is tracked; horizontal scrolling alone never raises
                    // OnScroll.
                    double offset = e.VerticalOffsetPx;

                    if (obj == g_in)
                    {
                        if (offset != lastInVerticalOffset)
                        {
                            lastInVerticalOffset = offset;
                            OnScroll(this, new ScrollEventArgs(ScrollEventType.First, offset));
                        }
                    }
                    else
                    {
                        if (offset != lastOutVerticalOffset)
                        {
                            lastOutVerticalOffset = offset;
                            OnScroll(this, new ScrollEventArgs(ScrollEventType.Last, offset));
                        }
                    }

                }
            };

            // Reports the newly focused cell as a single click. expression is the text of the
            // focused cell, read from the row dictionary keyed by column, and alias is the text in
            // column 3 of the same row; either stays unset when the row has no entry for that
            // column.
            obj.SpreadSheet.OnFocusPointChange += delegate (object sender, XSpreadSheet.Grid.FocusPointChangeEventArgs e)
            {
                if (OnRowClick != null)
                {
                    GridRowClickEventArgs args = new GridRowClickEventArgs();
                    args.rowIdx = e.NewPoint.row;
                    args.colIdx = e.NewPoint.column;
                    if (obj == g_in)
                        args.dir = GridRowClickEventArgs.x_row_direction.IN;
                    else
                        args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                    var tab = sender as SpreadSheetCanvas;
                    if (tab != null)
                    {
                        // The row is read from the spreadsheet that raised the event (sender), so
                        // the same code serves both tables.
                        var rw = tab.GetRowFromMatrix(e.NewPoint.row);
                        if (rw.ContainsKey(args.colIdx))
                            args.expression = rw[args.colIdx];

                        if (rw.ContainsKey(3))
                            args.alias = rw[3];
                    }
                    args.spreadSheet = obj;
                    args.row = e.NewPoint.row;
                    args.isDblClick = false;
                    OnRowClick(sender, args);
                }
            };

            // Fills the shared cell combo box just before editing starts, choosing its items by
            // the caption of the edited column. Compose gives columns 2 and 3 the captions
            // DataType and Direction for the DB subtypes; any other caption leaves the combo box
            // items as they were.
            obj.SpreadSheet.OnCellEditStart += (object sender, CellEditEventArgs e) =>
            {
                if (obj.IsComboBoxEnabledForCell(e.Point.row, e.Point.column))
                {
                    switch (obj.SpreadSheet.MetricCols.GetCaption(e.Point.column, null))
                    {
                        case "DataType":
                        {
                            // Fixed list of data type codes offered in a DataType column.
                            obj.GetCellComboBox().ItemsSource = new List<string>() { "S", "I", "F", "N", "T", "B" };
                            break;
                        }
                        case "Direction":
                        {
                            // Parameter directions offered in a Direction column.
                            obj.GetCellComboBox().ItemsSource = new List<string>() { "IN", "OUT", "INOUT" };
                            break;
                        }
                    }
                }
            };

            // Runs before the new value is stored, so it works from e.newValue rather than from
            // the cell's current text.
            obj.SpreadSheet.BeforeCellValueChange += (object sender, CellValueChangeEventArgs e) =>
            {

                // Column 1 is the Expression column: a non-empty value highlights the whole row
                // with hi_bg, an empty or null one makes it transparent, and then the canvas
                // rebuilds this row's connections from the new text.
                if (e.Cell.column == 1)
                {

                    if (string.IsNullOrEmpty(e.newValue))
                    {
                        obj.SpreadSheet.MetricRows.SetBackground(e.Cell.row, Brushes.Transparent);
                    }
                    else
                    {
                        obj.SpreadSheet.MetricRows.SetBackground(e.Cell.row, hi_bg);
                    }
                    IDrawingCanvas idc = ParentShape.ctx as IDrawingCanvas;
                    if (idc != null)
                        idc.SetGridConnectionsByExpression(ParentShape, e.newValue, e.Cell.row);
                }
                // Entering the choice-leg marker shades and locks the cell two columns to the
                // right on the next row; a marker in row 4 column 0 affects row 5 column 2. Any
                // exception from those spreadsheet calls is reported and the edit still goes
                // through.
                if (string.Equals(e.newValue, XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    try
                    {
                        obj.SpreadSheet.MetricCells.SetBackground(e.Cell.row + 1, e.Cell.column + 2, new SolidColorBrush(Color.FromRgb(218, 231, 245)));
                        obj.SpreadSheet.MetricCells.SetEditDisabled(e.Cell.row + 1, e.Cell.column + 2, CellMetric.EditDisabledValues.Disabled);
                    }
                    catch (Exception ex)
                    {
                        SolmeNex.Core.Utils.ReportException(ex);
                    }
                }

                // Validation of the parent shape follows only Expression edits, after the
                // connections for the row have been rebuilt.
                if (e.Cell.column == 1)
                    ParentShape.Validate();
            };

            // Double clicks are reported only for the input table and only when OnRowClick has a
            // subscriber.
            obj.SpreadSheet.OnDblClick += delegate (object sender, XSpreadSheet.Grid.DblClickEventArgs e)
            {
                if (OnRowClick != null)
                {
                    if (obj == g_in)
                    {
                        // An editable cell is left to its in-grid editor and not reported, unless
                        // that cell's editor is named codebox; then it is reported with
                        // hasCellEditor set. A cell that is not editable is always reported with
                        // hasCellEditor false.
                        bool cancel = false;
                        bool hasCellEditor = false;
                        if (obj.SpreadSheet.IsCellEditEnabled(e.Point.row, e.Point.column))
                        {
                            cancel = true;
                        }
                        if (obj.SpreadSheet.IsCellEditEnabled(e.Point.row, e.Point.column))
                        {
                            if (obj.getCellEditorName(e.Point.row, e.Point.column) == "codebox")
                            {
                                hasCellEditor = true;
                                cancel = false;
                            }
                        }
                        if (cancel)
                            return;
                        GridRowClickEventArgs args = new GridRowClickEventArgs();
                        args.hasCellEditor = hasCellEditor;
                        args.rowIdx = e.Point.row;
                        args.colIdx = e.Point.column;
                        if (obj == g_in)
                            args.dir = GridRowClickEventArgs.x_row_direction.IN;
                        else
                            args.dir = GridRowClickEventArgs.x_row_direction.OUT;

                        // Unlike the focus-change path, only the clicked cell's expression is read
                        // here; no alias is taken from column 3.
                        var tab = sender as SpreadSheetCanvas;
                        if (tab != null)
                        {
                            var rw = tab.GetRowFromMatrix(e.Point.row);
                            if (rw.ContainsKey(args.colIdx))
                                args.expression = rw[args.colIdx];
                        }
                        args.spreadSheet = obj;
                        args.row = e.Point.row;
                        args.isDblClick = true;
                        OnRowClick(sender, args);
                    }
                }
            };

            // Sets Handled to false and does nothing else with the right-button press.
            obj.SpreadSheet.RowRightButtonDownListener += delegate (object sender, MouseEventArgs e)
            {
                e.Handled = false;
            };

            // Mirrors each change of the cell editor's text into the canvas script bar's gasket,
            // together with the table's focused row and column, so the script bar shows what is
            // being typed in the grid.
            obj.GetCellTextBox().TextChanged += delegate (object sender, TextChangedEventArgs e)
            {
                if (sender is TextBox)
                {
                    var cnv = ParentShape.ctx as CanvasObject.DrawingCanvas;
                    if (cnv != null)
                    {

                        cnv.UpdateScriptGasketValue((sender as TextBox).Text);
                        cnv.UpdateScriptGasketRowAndCol(obj.SpreadSheet.FocusPoint.row, obj.SpreadSheet.FocusPoint.column);
                    }
                }
            };

            // The intellisense hook is attached only to the input table's cell text box.
            if (obj == g_in)
            {
                obj.GetCellTextBox().PreviewGotKeyboardFocus += delegate (object sender, KeyboardFocusChangedEventArgs e)
                {
                    CanvasObject.DrawingCanvas dc = ParentShape.ctx as CanvasObject.DrawingCanvas;
                    // The check uses the column recorded in the script bar gasket, which the
                    // TextChanged handler above keeps updated, rather than the focused cell
                    // itself; only when that column is captioned Expression does the CodeBox get
                    // an extension list built from the canvas intellisense data.
                    if (dc != null && sender is CodeBoxControl.CodeBox && obj.SpreadSheet.MetricCols.GetCaption(dc.script_bar.m_Gasket.colIdx, "") == "Expression")
                    {
                        ScriptEditorGasket gasket = new ScriptEditorGasket();
                        (ParentShape.ctx as CanvasObject.DrawingCanvas).AppendIntellisenseDataToGasket(ref gasket);
                        (sender as CodeBoxControl.CodeBox).ExtensionList = gasket.GetSimpleExtensions();
                    }
                };
            }

            // Hands the finished value to the script bar as its starting text and then validates
            // the script bar, for either table.
            obj.SpreadSheet.OnCellEditFinish += delegate (object sender, CellEditEventArgs e)
            {
                var dc = ParentShape.ctx as CanvasObject.DrawingCanvas;
                if (dc != null)
                {
                    dc.script_bar.initialTextValue = e.newValue;
                    ((CanvasLib.CanvasObject.DrawingCanvas)this.ParentShape.ctx).script_bar.Validate(true);
                }
            };
            // ValidationCache is keyed by the row index as a string, so row 7 uses key "7". The
            // warning marker sits in column 1 of the input table; after the entry is removed, the
            // shape's ValidationError is recomputed from the remaining entries and the table is
            // redrawn.
            obj.SpreadSheet.OnCellValueDelete += delegate (object sender, CellValueChangeEventArgs e)
            {
                if (obj == g_in && ParentShape.ValidationCache.ContainsKey(e.Cell.row.ToString()))
                {
                    // Warnings live on the input table's Expression column, so only a delete in
                    // the input table clears them.
                    g_in.SpreadSheet.GetCellFromMatrix(1, e.Cell.row).Settings.Warning_show = false;
                    g_in.SpreadSheet.GetCellFromMatrix(1, e.Cell.row).Settings.Warning_tooltip = "";
                    ParentShape.ValidationCache.Remove(e.Cell.row.ToString());
                    ParentShape.ValidationError = ParentShape.getValidationErrors();

                    g_in.SpreadSheet.InvalidateVisual();
                }
            };

        }

        /// <summary>
        /// Recolors every input row through RefreshExpressionColoring, passing the matrix along so
        /// it is fetched once instead of once per row.
        /// </summary>
        public void RefreshCellsColoringInGrid()
        {
            var matr = g_in.GetCellsMatrix(0);

            for (int i = 0; i < matr.Count; i++)
                RefreshExpressionColoring(i, matr);
        }

        /// <summary>
        /// Sets the colors of one input row and of the choice-leg cell below it. The matrix
        /// argument is optional; without it the current cells are fetched from the input table.
        /// </summary>
        public void RefreshExpressionColoring(int idx, List<List<DataCell>> matr = null)
        {
            if (matr == null)
                matr = g_in.GetCellsMatrix(0);
            // Rows beyond the end of the data matrix are made transparent on every call; with 3
            // data rows and 10 row metrics, rows 3 to 9 are cleared.
            for (var i = matr.Count; i < g_in.SpreadSheet.MetricRows.Count; i++)
                g_in.SpreadSheet.MetricRows.SetBackground(i, Brushes.Transparent);

            // A row that is null or has fewer than two cells (name and expression) keeps its
            // current colors.
            if (matr[idx] == null || matr[idx].Count <= 1) return;

            // The row highlight follows the Expression text. Separately, the name cell decides the
            // next row's column 2: the choice-leg marker shades it, and any other name makes it
            // transparent, so both branches leave that cell in a defined state.
            if (string.IsNullOrEmpty(matr[idx][1].Text))
            {
                g_in.SpreadSheet.MetricRows.SetBackground(idx, Brushes.Transparent);
                if (string.Equals(matr[idx][0].Text, XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    try
                    {
                        g_in.SpreadSheet.MetricCells.SetBackground(idx + 1, 2, new SolidColorBrush(Color.FromRgb(218, 231, 245)));
                    }
                    catch (Exception ex)
                    {
                        SolmeNex.Core.Utils.ReportException(ex);
                    }
                }
                else
                {
                    g_in.SpreadSheet.MetricCells.SetBackground(idx + 1, 2, Brushes.Transparent);
                }
            }
            else
            {
                //set light blue brush for child branch
                if (string.Equals(matr[idx][0].Text, XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    try
                    {
                        g_in.SpreadSheet.MetricCells.SetBackground(idx + 1, 2, new SolidColorBrush(Color.FromRgb(218, 231, 245)));
                    }
                    catch (Exception ex)
                    {
                        SolmeNex.Core.Utils.ReportException(ex);
                    }
                }
                else
                {
                    g_in.SpreadSheet.MetricCells.SetBackground(idx + 1, 2, Brushes.Transparent);
                }
                g_in.SpreadSheet.MetricRows.SetBackground(idx, hi_bg);
            }
        }

        /// <summary>
        /// Rebuilds this shape's connections from the Expression column, then has every object an
        /// outgoing connection pointed to re-apply its own expression for the connected row.
        /// AfterSort passes connections it has already saved and destroyed; with null, this method
        /// gathers and destroys the current outgoing connections itself.
        /// </summary>
        public void RefreshConnectionsByExpression(List<connection_t> savedOutConn = null)
        {
            if (ParentShape != null)
            {
                // MaxCell.row is the last used row index, hence <=; a row whose expression text is
                // null or empty creates nothing.
                for (int i = 0; i <= g_in.SpreadSheet.MaxCell.row; i++)
                {

                    var evex = g_in.SpreadSheet.GetCellFromMatrix(1, i).Text;

                    if (evex != null && evex.Length > 0)
                    {
                        IDrawingCanvas idc = ParentShape.ctx as IDrawingCanvas;
                        if (idc != null)
                            idc.SetGridConnectionsByExpression(ParentShape, evex, i);
                    }
                }


                // When no list is passed, every outgoing connection with a target is saved, every
                // outgoing connection is destroyed, and the out slots are emptied before the
                // targets are refreshed below.
                if (savedOutConn == null)
                {
                    savedOutConn = new List<connection_t>();
                    foreach (var o in ParentShape.outSlots)
                    {
                        var dc = this.ParentShape.ctx as CanvasObject.DrawingCanvas;
                        if (dc != null)
                        {
                            var conn = dc.getConnection(o);
                            if (conn.toObj != null)
                                savedOutConn.Add(conn);

                            dc.destroyConnection(o, ParentShape);
                        }
                    }
                    ParentShape.outSlots.Clear();
                }

                if (savedOutConn != null)
                {
                    //refresh in-connections step 2
                    for (int i = 0; i < savedOutConn.Count; i++)
                    {
                        // Each saved connection names its target object and, in conn.toIDX, the
                        // target row that holds the expression to evaluate again.
                        var o = savedOutConn[i];

                        if (o.toObj != null)
                        {
                            if (o.toObj is ShapeGrid)
                            {
                                // For a ShapeGrid the spreadsheet is its content's Content; for a
                                // ShapeGridLookup it is the input table of the nested GridLookup.
                                // In both cases column 1 of row toIDX holds the expression, and an
                                // empty one is skipped.
                                var gsc = (o.toObj as ShapeGrid).content.Content as XSpreadSheetCtrl;
                                if (gsc != null)
                                {
                                    var evex = gsc.SpreadSheet.GetCellFromMatrix(1, o.conn.toIDX).Text;
                                    if (evex != null && evex.Length > 0)
                                    {
                                        IDrawingCanvas idc = ParentShape.ctx as IDrawingCanvas;
                                        if (idc != null)
                                            idc.SetGridConnectionsByExpression(o.toObj as ShapeGrid, evex, o.conn.toIDX);
                                    }
                                }
                            }
                            else if (o.toObj is ShapeGridLookup)
                            {
                                var evex = (o.toObj as ShapeGridLookup).content.g_in.SpreadSheet.GetCellFromMatrix(1, o.conn.toIDX).Text;
                                if (evex != null && evex.Length > 0)
                                {
                                    IDrawingCanvas idc = ParentShape.ctx as IDrawingCanvas;
                                    if (idc != null)
                                        idc.SetGridConnectionsByExpression(o.toObj as ShapeGridLookup, evex, o.conn.toIDX);
                                }
                            }
                            else if (o.toObj is Shape)
                            {
                                // Any other target shape has its connections recomputed as a
                                // whole, with null in place of an expression.
                                IDrawingCanvas idc = ParentShape.ctx as IDrawingCanvas;
                                if (idc != null)
                                    idc.SetConnectionsByExpression(o.toObj as Shape, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the inner grid the same width as the control, since DrawMainGrid copied the size
        /// only once.
        /// </summary>
        public void SetWidth(double w)
        {
            Width = w;
            if (Content is Grid)
                (Content as Grid).Width = w;
        }

        /// <summary>
        /// Same as SetWidth, for height.
        /// </summary>
        public void SetHeight(double h)
        {
            Height = h;
            if (Content is Grid)
                (Content as Grid).Height = h;
        }

        /// <summary>
        /// Returns the input row as a dictionary keyed by column index, holding each cell's text.
        /// </summary>
        public SortedDictionary<int, string> GetInField(int idx)
        {
            return g_in.SpreadSheet.GetRowFromMatrix(idx);
        }

        /// <summary>
        /// Collects the named input rows as [name, expression, datatype, alias], keyed by their
        /// original row index. Rows with an empty name are skipped, so the keys can have gaps:
        /// names "A", "", "B" give keys 0 and 2.
        /// </summary>
        public SortedDictionary<int, List<string>> GetInmapFields()
        {
            var cells = GetBaseDataIN();
            var _fields = new SortedDictionary<int, System.Collections.Generic.List<string>>();
            for (int _idx = 0; _idx < cells.Count; _idx++)
            {
                try
                {
                    var name = cells[_idx][0].Text;
                    if (string.IsNullOrEmpty(name))
                        continue;
                    // Null expression and datatype texts become empty strings so each list has
                    // four non-null parts except possibly the alias.
                    var expre = cells[_idx][1].Text ?? "";
                    var datatype = cells[_idx][2].Text ?? "";
                    // While column 3 is hidden the alias is always empty; while it is shown, a row
                    // with fewer than four cells throws here and is skipped by the catch below.
                    var alias = g_in.SpreadSheet.MetricCols.IsHidden(3) ? "" : cells[_idx][3].Text;
                    _fields.Add(_idx, new System.Collections.Generic.List<string>() { name, expre, datatype, alias });
                }
                catch { }
            }
            return _fields;
        }

        /// <summary>
        /// Returns the name of every output row keyed by row index. Unlike GetOutmapFull, empty
        /// names are kept and nothing is caught, so keys run from 0 to the row count minus one.
        /// </summary>
        public SortedDictionary<int, string> GetOutmapFields()
        {
            var cells = GetBaseDataOUT();
            SortedDictionary<int, string> _fields = new SortedDictionary<int, string>();
            for (int _idx = 0; _idx < cells.Count; _idx++)
            {
                _fields.Add(_idx, cells[_idx][0].Text);
            }
            return _fields;
        }

        /// <summary>
        /// Collects [name, datatype] for each output row with a non-empty name, keyed by the
        /// original row index; a row that throws while being read is skipped.
        /// </summary>
        public SortedDictionary<int, List<string>> GetOutmapFull()
        {
            var cells = GetBaseDataOUT();
            SortedDictionary<int, List<string>> _fields = new SortedDictionary<int, List<string>>();
            for (int _idx = 0; _idx < cells.Count; _idx++)
            {
                try
                {
                    string name = cells[_idx][0].Text;
                    if (string.IsNullOrEmpty(name)) continue;
                    // An empty datatype becomes an empty string, matching the defaulting used for
                    // the input side.
                    string datatype = string.IsNullOrEmpty(cells[_idx][2].Text) ? "" : cells[_idx][2].Text;
                    _fields.Add(_idx, new List<string>() { name, datatype });
                }
                catch { }
            }
            return _fields;
        }

        /// <summary>
        /// Cell matrix of the input table that the In readers walk; the output table is read the
        /// same way by GetBaseDataOUT.
        /// </summary>
        public List<List<DataCell>> GetBaseDataIN()
        {
            return g_in.GetCellsMatrix(4);
        }

        public List<List<DataCell>> GetBaseDataOUT()
        {
            return g_out.GetCellsMatrix(4);
        }


        /// <summary>
        /// Loads previously stored rows straight into both tables, without setting the captions,
        /// widths and limits that the subtype overload of Compose sets.
        /// </summary>
        internal void Compose(List<List<DataCell>> in_v, List<List<DataCell>> out_v)
        {
            g_in.SpreadSheet.FetchSpreadSheet(in_v, 4, in_v.Count);
            g_out.SpreadSheet.FetchSpreadSheet(out_v, 3, out_v.Count);
        }

        /// <summary>
        /// Configures both tables for a shape subtype in three phases: seed input rows and row
        /// limits, adjust input columns for the DB subtypes, then seed output rows. The input and
        /// output tables are each filled from their seed lists, and the column limits are derived
        /// last from the captions.
        /// </summary>
        public void Compose(EShapeTypes.SubType type, object parameter = null)
        {
            // Default captions for both tables; later switches override column 2 or add column 3
            // for particular subtypes.
            g_in.SpreadSheet.MetricCols.SetCaption(0, "In");
            g_in.SpreadSheet.MetricCols.SetCaption(1, "Expression");
            g_in.SpreadSheet.MetricCols.SetIntellisenseEnabled(1, true);
            g_in.SpreadSheet.MetricCols.SetCaption(2, "Description");

            g_out.SpreadSheet.MetricCols.SetCaption(0, "Out");
            g_out.SpreadSheet.MetricCols.SetCaption(1, "Expression");
            g_out.SpreadSheet.MetricCols.SetIntellisenseEnabled(1, true);
            g_out.SpreadSheet.MetricCols.SetCaption(2, "Description");
            // The output table's Expression column is hidden by default, leaving name and
            // description visible.
            g_out.SpreadSheet.MetricCols.Hide(1);

            System.Collections.Generic.List<System.Collections.Generic.List<DataCell>> in_v = new System.Collections.Generic.List<System.Collections.Generic.List<DataCell>>();
            // First switch: seeds the fixed input parameter rows for each subtype and caps the row
            // count; subtypes not listed start with no seeded rows.
            switch (type)
            {
                case EShapeTypes.SubType.xFxMsgExchangeFILE_POST:
                case EShapeTypes.SubType.xFxMsgExchangeFTP_POST:
                case EShapeTypes.SubType.xFxMsgExchangeFTPS_POST:
                    addRowElement("DATA", "", "Source data (This data will be saved into Destination file).", in_v);
                    addRowElement("REMOTEFILENAME", "", "Destination file name.", in_v);
                    addRowElement("LOCALFILENAME", "", "Source file name (This file will be copied into Destination file).", in_v);
                    g_in.SpreadSheet.MetricRows.Limit = 3;
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeFILE_COPY:
                    addRowElement("REMOTEFILENAME", "", "Destination file name.", in_v);
                    addRowElement("LOCALFILENAME", "", "Source file name (This file will be copied into Destination file).", in_v);
                    g_in.SpreadSheet.MetricRows.Limit = 2;
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeFILE_GET:
                case EShapeTypes.SubType.xFxMsgExchangeFTP_GET:
                case EShapeTypes.SubType.xFxMsgExchangeFTPS_GET:
                    addRowElement("REMOTEFILENAME", "", "Source file name (The data of this file will be saved to \"LOCALFILENAME\" (Destination file) and \"RESULT_DATA\" parameter).", in_v);
                    addRowElement("LOCALFILENAME", "", "Destination file name.", in_v);
                    g_in.SpreadSheet.MetricRows.Limit = 2;
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeEMAIL_POST:
                    addRowElement("DATA", "", "", in_v);
                    addRowElement("SENDMAILFROM", "", "", in_v);
                    addRowElement("SENDMAILTO", "", "", in_v);
                    addRowElement("SENDMAILSUBJECT", "", "", in_v);
                    addRowElement("CONTENTTYPE", "", "", in_v);
                    // The row limit here is 10 while five rows are seeded.
                    g_in.SpreadSheet.MetricRows.Limit = 10;
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET:
                    addRowElement("FROM", "", "", in_v);
                    addRowElement("SUBJECT", "", "", in_v);
                    addRowElement("POP3SERVER", "", "", in_v);
                    addRowElement("POP3PORT", "", "", in_v);
                    addRowElement("SMTPSERVER", "", "", in_v);
                    addRowElement("SMTPPORT", "", "", in_v);
                    g_in.SpreadSheet.MetricRows.Limit = 6;
                    break;
                case EShapeTypes.SubType.xTranslatorProcessInStream:
                    addRowElement("STREAMNAME", "", "", in_v);
                    addRowElement("MESSAGEDATA", "", "", in_v);
                    g_in.SpreadSheet.MetricCols.SetWidth(0, 105);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 105);
                    g_in.SpreadSheet.MetricRows.Limit = 2;
                    break;
                case EShapeTypes.SubType.xTranslatorParameter:
                    addRowElement("NAME", "filename", "", in_v);
                    addRowElement("EXPR", "", "", in_v);
                    g_in.SpreadSheet.MetricCols.SetWidth(0, 105);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 105);
                    g_in.SpreadSheet.MetricRows.Limit = 2;
                    break;
                case EShapeTypes.SubType.xTranslatorForEach:
                    addRowElement("DATAEXPRESSION", "", "", in_v);
                    addRowElement("FILTER", "", "", in_v);
                    g_in.SpreadSheet.MetricCols.SetWidth(0, 80);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 80);
                    break;
                case EShapeTypes.SubType.xTranslatorSplitString:
                    addRowElement("EXPRESSION", "", "", in_v);
                    addRowElement("FORMAT", "", "", in_v);
                    addRowElement("SEPARATORCHARS", "", "", in_v);
                    addRowElement("TAGVALUESEPARATOR", "", "", in_v);
                    addRowElement("TAGVALUESEPPOS", "", "", in_v);
                    addRowElement("TAGMAP", "", "", in_v);
                    addRowElement("TAGNAMEPREFIX", "", "", in_v);

                    // The split-string layout hides row numbers, locks the name column, hides
                    // column 2 and adds the three format choices to the shared combo box, which
                    // one cell uses as its editor.
                    g_in.SpreadSheet.RowNumbersOrientation = SpreadSheetOrientation.None;
                    g_in.SpreadSheet.MetricCols.SetWidth(0, 120);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 282);

                    g_in.SpreadSheet.MetricCols.DisableEdit(0);
                    g_in.SpreadSheet.MetricCols.Hide(2);
                    g_in.SpreadSheet.MetricCells.SetComboBoxEnableToCell(1, 1, CellMetric.ComboBoxEnabledValues_Cell.Always);
                    g_in.GetCellComboBox().IsEditable = false;
                    g_in.GetCellComboBox().FontSize = 11;
                    g_in.GetCellComboBox().FontFamily = new System.Windows.Media.FontFamily("Courier New,Lucida Sans,Lucida Grande,Arial,Helvetica,sans-serif");
                    g_in.GetCellComboBox().Items.Add(new ComboBoxItem { Content = "DELIMITED", Focusable = false });
                    g_in.GetCellComboBox().Items.Add(new ComboBoxItem { Content = "TAGVALUE", Focusable = false });
                    g_in.GetCellComboBox().Items.Add(new ComboBoxItem { Content = "FIXED", Focusable = false });
                    g_in.SpreadSheet.MetricRows.Limit = 7;
                    break;
                case EShapeTypes.SubType.xTranslatorJoin:
                    addRowElement("DATASET1_DATA", "", "", in_v);
                    addRowElement("DATASET1_FILE", "", "", in_v);
                    addRowElement("DATASET2_DATA", "", "", in_v);
                    addRowElement("DATASET2_FILE", "", "", in_v);
                    addRowElement("OUTPUT_FILE", "", "", in_v);

                    g_in.SpreadSheet.MetricCols.SetWidth(0, 90);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 80);

                    g_in.SpreadSheet.MetricCols.DisableEdit(0);
                    g_in.SpreadSheet.MetricRows.Limit = 5;
                    break;
                case EShapeTypes.SubType.xTranslatorXSDValidation:
                    g_in.SpreadSheet.MetricCols.SetWidth(0, 130);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 80);
                    g_in.SpreadSheet.MetricCols.SetWidth(2, 220);
                    break;
            }
            // Second switch: column setup for the DB and extract subtypes, and the preprocessor
            // case, on top of the first switch.
            switch (type)
            {
                case EShapeTypes.SubType.xFxMsgExchangeDB:
                case EShapeTypes.SubType.xReciverFxMsgExchangeDB:
                case EShapeTypes.SubType.xFxMsgExchangeDB_SQL:
                case EShapeTypes.SubType.xXSLTDBLookup:
                case EShapeTypes.SubType.xXSLTDBLookup_SQL:
                case EShapeTypes.SubType.xExtractReceiver:
                    // Lower-cased parameter text; null becomes an empty string. The values xmlbind
                    // and panel keep a Description column, any other value gets DataType and
                    // Direction columns with combo boxes filled by OnCellEditStart.
                    string qp = (parameter as string ?? "").ToLower();
                    if (!new[] { "xmlbind", "panel" }.Contains(qp))
                    {
                        g_in.SpreadSheet.MetricCols.SetCaption(2, "DataType");
                        g_in.SpreadSheet.MetricCols.SetComboBoxEnable(2, LineMetric.ComboBoxEnabledValues_Line.WhenCellEditEnabled);
                        g_in.SpreadSheet.MetricCols.SetCaption(3, "Direction");
                        g_in.SpreadSheet.MetricCols.SetComboBoxEnable(3, LineMetric.ComboBoxEnabledValues_Line.WhenCellEditEnabled);
                    }
                    else
                        g_in.SpreadSheet.MetricCols.SetCaption(2, "Description");

                    // For the DB SQL subtype, columns 0 and 2 of rows 0 and 1 are made editable.
                    if (type == EShapeTypes.SubType.xFxMsgExchangeDB_SQL)
                    {
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Enabled);
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Enabled);
                    }

                    // Column 3 (Direction) is hidden for SQL-style DB shapes (read from the
                    // shape's SQLTYPE setting), for the two SQL subtypes, and for the lookup
                    // subtype unless its CREATEBIND setting is exactly "true".
                    if ((type == EShapeTypes.SubType.xFxMsgExchangeDB && ParentShape.dataStore.GetDefaultedValue("SQLTYPE", null) == "SQL") ||
                        (type == EShapeTypes.SubType.xReciverFxMsgExchangeDB && ParentShape.dataStore.GetDefaultedValue("SQLTYPE", null) == "SQL") ||
                        type == EShapeTypes.SubType.xFxMsgExchangeDB_SQL ||
                        type == EShapeTypes.SubType.xXSLTDBLookup_SQL ||
                        (type == EShapeTypes.SubType.xXSLTDBLookup && ParentShape.dataStore.GetDefaultedValue("CREATEBIND", null) != "true"))
                    {
                        g_in.SpreadSheet.MetricCols.Hide(3);
                    }

                    // The extract receiver's first two rows depend on the parameter: xmlbind locks
                    // their name and column 2 cells, hides column 3 and locks the output name
                    // column; sql unlocks those cells and the output name column; any other value
                    // locks the cells, shows column 3 and unlocks the output name column.
                    if (type == EShapeTypes.SubType.xExtractReceiver)
                    {
                        g_in.SpreadSheet.MetricCols.SetWidth(0, 80);
                        switch (qp)
                        {
                            case "xmlbind":
                                //Get---
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 0, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Disabled);
                                //Post---
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 0, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCols.SetWidth(1, 240);
                                g_in.SpreadSheet.MetricCols.Hide(3);

                                g_out.SpreadSheet.MetricCols.DisableEdit(0);
                                break;
                            case "sql":
                                //Get--
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 0, CellMetric.EditDisabledValues.Enabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Enabled);
                                //Post---
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 0, CellMetric.EditDisabledValues.Enabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Enabled);
                                g_in.SpreadSheet.MetricCols.SetWidth(1, 180);
                                g_in.SpreadSheet.MetricCols.SetWidth(2, 60);
                                g_in.SpreadSheet.MetricCols.Hide(3);

                                g_out.SpreadSheet.MetricCols.EnableEdit(0);
                                break;
                            default:
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 0, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 0, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Disabled);
                                g_in.SpreadSheet.MetricCols.SetWidth(1, 180);
                                g_in.SpreadSheet.MetricCols.SetWidth(2, 60);
                                g_in.SpreadSheet.MetricCols.UnHide(3);

                                g_out.SpreadSheet.MetricCols.EnableEdit(0);
                                break;
                        }

                    }
                    else if (type == EShapeTypes.SubType.xFxMsgExchangeDB_SQL)
                    {
                        // The two SQL parameter rows are added to the seed list here, while the
                        // two checks below read the input table as it stands before the fill after
                        // this switch.
                        addRowElement("SQL", "", "", in_v);
                        addRowElement("INVAR", "", "", in_v);
                        if ((g_in.SpreadSheet.GetCellFromMatrix(0, 0)).Text == "SQL")
                        {
                            g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 0, CellMetric.EditDisabledValues.Enabled);
                            g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Enabled);
                        }
                        if (g_in.SpreadSheet.GetCellFromMatrix(0, 1).Text == "INVAR")
                        {
                            g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 0, CellMetric.EditDisabledValues.Enabled);
                            g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Enabled);
                        }

                        g_in.SpreadSheet.MetricCols.SetWidth(0, 65);
                        g_in.SpreadSheet.MetricCols.SetWidth(1, 175);
                        g_in.SpreadSheet.MetricCols.SetWidth(2, 65);

                    }
                    else if (type == EShapeTypes.SubType.xXSLTDBLookup)
                    {
                        g_in.SpreadSheet.MetricCols.SetWidth(0, 100);
                        g_in.SpreadSheet.MetricCols.SetWidth(1, 105);
                        // Without CREATEBIND set to "true", column 2 goes back to a Description
                        // caption and its combo box setting is OnlyNoneOrDisabled.
                        if (ParentShape.dataStore.GetDefaultedValue("CREATEBIND", null) != "true")
                        {
                            g_in.SpreadSheet.MetricCols.SetCaption(2, "Description");
                            g_in.SpreadSheet.MetricCols.SetComboBoxEnable(2, LineMetric.ComboBoxEnabledValues_Line.OnlyNoneOrDisabled);
                        }
                    }
                    else if (type == EShapeTypes.SubType.xXSLTDBLookup_SQL)
                    {
                        //Get--
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 0, CellMetric.EditDisabledValues.Enabled);
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(0, 2, CellMetric.EditDisabledValues.Enabled);
                        //Post---
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 0, CellMetric.EditDisabledValues.Enabled);
                        g_in.SpreadSheet.MetricCells.SetEditDisabled(1, 2, CellMetric.EditDisabledValues.Enabled);
                        g_in.SpreadSheet.MetricCols.SetWidth(0, 65);
                        g_in.SpreadSheet.MetricCols.SetWidth(1, 175);
                        g_in.SpreadSheet.MetricCols.SetWidth(2, 65);
                    }
                    break;
                case EShapeTypes.SubType.xTranslatorPreprocessor:
                    // The preprocessor hides the name column and widens the expression column.
                    g_in.SpreadSheet.MetricCols.Hide(0);
                    g_in.SpreadSheet.MetricCols.SetWidth(1, 130);
                    break;
                default:
                    break;
            }
            // The seeded input rows are loaded only now, after every column setting for the
            // subtype has been applied.
            g_in.SpreadSheet.FetchSpreadSheet(in_v, 3, in_v.Count);

            System.Collections.Generic.List<System.Collections.Generic.List<DataCell>> out_v = new System.Collections.Generic.List<System.Collections.Generic.List<DataCell>>();
            // Third switch: seeds the status rows of the output table; subtypes not listed start
            // with an empty output table.
            switch (type)
            {
                case EShapeTypes.SubType.xFxMsgExchangeFILE_POST:
                case EShapeTypes.SubType.xFxMsgExchangeFTP_POST:
                case EShapeTypes.SubType.xFxMsgExchangeFTPS_POST:
                case EShapeTypes.SubType.xFxMsgExchangeEMAIL_POST:
                case EShapeTypes.SubType.xFxMsgExchangeFILE_COPY:
                    addRowElement("STATUS_CODE", "", "", out_v);
                    addRowElement("CHANNEL_STATUS_CODE", "", "", out_v);
                    addRowElement("STATUS_MESSAGE", "", "", out_v);
                    g_out.SpreadSheet.MetricCols.Hide(2);
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 105);
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeFILE_GET:
                case EShapeTypes.SubType.xFxMsgExchangeFTP_GET:
                case EShapeTypes.SubType.xFxMsgExchangeFTPS_GET:
                case EShapeTypes.SubType.xFxMsgExchangeDB:
                case EShapeTypes.SubType.xReciverFxMsgExchangeDB:
                case EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET:
                    addRowElement("RESULT_DATA", "", "", out_v);
                    addRowElement("STATUS_CODE", "", "", out_v);
                    addRowElement("CHANNEL_STATUS_CODE", "", "", out_v);
                    addRowElement("STATUS_MESSAGE", "", "", out_v);
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 105);
                    // The two DB exchange subtypes keep column 2 as a DataType column with a combo
                    // box; the file, FTP and mail get subtypes hide it.
                    if (type != EShapeTypes.SubType.xFxMsgExchangeDB && type != EShapeTypes.SubType.xReciverFxMsgExchangeDB)
                        g_out.SpreadSheet.MetricCols.Hide(2);
                    else
                    {
                        g_out.SpreadSheet.MetricCols.SetCaption(2, "DataType");
                        g_out.SpreadSheet.MetricCols.SetComboBoxEnable(2, LineMetric.ComboBoxEnabledValues_Line.WhenCellEditEnabled);
                    }
                    break;
                // XSD validation seeds no output rows; it only sets captions and widths and locks
                // the name column.
                case EShapeTypes.SubType.xTranslatorXSDValidation:
                    g_out.SpreadSheet.MetricCols.SetCaption(0, "Out");
                    g_out.SpreadSheet.MetricCols.Hide(1);
                    g_out.SpreadSheet.MetricCols.SetCaption(2, "Description");
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 100);
                    g_out.SpreadSheet.MetricCols.SetWidth(2, 130);

                    g_out.SpreadSheet.MetricCols.DisableEdit(0);
                    break;
                case EShapeTypes.SubType.xTranslatorJoin:
                    addRowElement("RESULT", "", "", out_v);
                    addRowElement("STATUS_CODE", "", "", out_v);
                    addRowElement("STATUS_MESSAGE", "", "", out_v);
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 105);
                    g_out.SpreadSheet.MetricRows.Limit = 3;

                    g_out.SpreadSheet.MetricCols.DisableEdit(0);
                    break;
                case EShapeTypes.SubType.xXSLTDBLookup:
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 100);
                    g_out.SpreadSheet.MetricCols.SetWidth(2, 133);
                    break;
                case EShapeTypes.SubType.xFxMsgExchangeDB_SQL:
                    addRowElement("RESULT_DATA", "", "", out_v);
                    addRowElement("STATUS_CODE", "", "", out_v);
                    addRowElement("CHANNEL_STATUS_CODE", "", "", out_v);
                    addRowElement("STATUS_MESSAGE", "", "", out_v);
                    g_out.SpreadSheet.MetricCols.Hide(2);
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 100);
                    break;
                case EShapeTypes.SubType.xXSLTDBLookup_SQL:
                    g_out.SpreadSheet.MetricCols.SetWidth(0, 100);
                    g_out.SpreadSheet.MetricCols.SetWidth(2, 133);
                    break;
                default:
                    break;
            }
            g_out.SpreadSheet.FetchSpreadSheet(out_v, 3, out_v.Count);

            // Column limits come from the captions, counting from column 0 until GetCaption
            // returns null. With In, Expression, Description the limit is 3; the DB subtypes that
            // also caption column 3 as Direction get 4.
            int inLimit = 0;
            int outLimit = 0;
            while (g_in.SpreadSheet.MetricCols.GetCaption(inLimit, null) != null) inLimit++;
            while (g_out.SpreadSheet.MetricCols.GetCaption(outLimit, null) != null) outLimit++;
            g_in.SpreadSheet.MetricCols.Limit = inLimit;
            g_out.SpreadSheet.MetricCols.Limit = outLimit;
        }

        /// <summary>
        /// Appends one seed row of three cells (name, expression, description) to the given list;
        /// no cell is created for column 3.
        /// </summary>
        public void addRowElement(string Name, string Expr, string Descr, System.Collections.Generic.List<System.Collections.Generic.List<DataCell>> items)
        {
            var in_line1 = new List<DataCell>();
            in_line1.Add(new DataCell() { Text = Name });
            in_line1.Add(new DataCell() { Text = Expr });
            in_line1.Add(new DataCell() { Text = Descr });
            items.Add(in_line1);
        }

        /// <summary>
        /// Row limits as set by Compose for the subtype; a subtype that Compose never sets a limit
        /// for returns whatever the spreadsheet holds.
        /// </summary>
        public int getInLimit()
        {
            return g_in.SpreadSheet.MetricRows.Limit;
        }
        public int getOutLimit()
        {
            return g_out.SpreadSheet.MetricRows.Limit;
        }


        /// <summary>
        /// Output names for every row, as returned by GetOutmapFields.
        /// </summary>
        internal SortedDictionary<int, string> GetOutVars()
        {
            return GetOutmapFields();
        }

        /// <summary>
        /// first - idx, second - field
        /// </summary>
        /// <returns></returns>
        internal SortedDictionary<int, List<string>> GetOutVarsFull()
        {
            return GetOutmapFull();
        }

        /// <summary>
        /// Named input rows with expression, datatype and alias, as returned by GetInmapFields.
        /// </summary>
        internal SortedDictionary<int, List<string>> GetInVars()
        {
            return GetInmapFields();
        }

        /// <summary>
        /// Writes value into column 1 (Expression) of input row idx and redraws the table;
        /// SetRowExpression does the same with its arguments in the other order.
        /// </summary>
        public void SetExpression(string value, int idx)
        {
            g_in.SpreadSheet.AddToMatrix(1, idx, new CellInfo(value, null));
            g_in.SpreadSheet.InvalidateVisual();
        }

        /// <summary>
        /// Applies panel column widths; for the include, loop and for-each subtypes the input name
        /// column is widened from 33 to 70.
        /// </summary>
        internal void SetUpForPanel()
        {
            g_in.SpreadSheet.MetricCols.SetWidth(0, 33);
            g_in.SpreadSheet.MetricCols.SetWidth(1, 105);
            g_out.SpreadSheet.MetricCols.SetWidth(2, 133);


            if (pShape.type == EShapeTypes.SubType.xInclude || pShape.type == EShapeTypes.SubType.xLoopFor || pShape.type == EShapeTypes.SubType.xLoopWhile || pShape.type == EShapeTypes.SubType.xTranslatorForEach)
            {
                g_in.SpreadSheet.MetricCols.SetWidth(0, 70);
            }

            g_out.SpreadSheet.MetricCols.SetWidth(0, 105);
            g_out.SpreadSheet.MetricCols.SetWidth(2, 133);
        }

        /// <summary>
        /// Moves the input table's focus to column 0 of row idx.
        /// </summary>
        internal void ScrollToInRow(int idx)
        {
            g_in.SpreadSheet.FocusPoint = new SPoint(0, idx);
        }

        /// <summary>
        /// Same for the output table.
        /// </summary>
        internal void ScrollToOutRow(int idx)
        {
            g_out.SpreadSheet.FocusPoint = new SPoint(0, idx);
        }

        internal void SetRowExpression(int idx, string value)
        {
            g_in.SpreadSheet.AddToMatrix(1, idx, new CellInfo(value, null));
            g_in.SpreadSheet.InvalidateVisual();
        }

        /// <summary>
        /// Writes value into the given cell of the table selected by direction and redraws it; any
        /// direction other than IN or OUT changes nothing.
        /// </summary>
        public void SetCellExpression(int rowIdx, int colIdx, string value, GridRowClickEventArgs.x_row_direction direction)
        {
            if (direction == GridRowClickEventArgs.x_row_direction.IN)
            {
                g_in.SpreadSheet.AddToMatrix(colIdx, rowIdx, new CellInfo(value, null));
                g_in.SpreadSheet.InvalidateVisual();
            }
            else if (direction == GridRowClickEventArgs.x_row_direction.OUT)
            {
                g_out.SpreadSheet.AddToMatrix(colIdx, rowIdx, new CellInfo(value, null));
                g_out.SpreadSheet.InvalidateVisual();
            }

        }

        /// <summary>
        /// With p equal to 1, the input column takes all the width and the output column collapses
        /// to zero pixels; any other value leaves the layout unchanged.
        /// </summary>
        internal void HideGrid(int p)
        {
            if (p == 1)
            {
                dg.ColumnDefinitions[0] = new ColumnDefinition()
                {
                    Width = new GridLength(100, GridUnitType.Star)
                };

                dg.ColumnDefinitions[1] = new ColumnDefinition()
                {
                    Width = new GridLength(0, GridUnitType.Pixel)
                };
            }
        }
    }
}
