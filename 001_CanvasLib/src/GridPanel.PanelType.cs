/*
 * Partial GridPanel logic that ties the spreadsheet control held in Content to the panel's parent
 * shape. It colors rows by expression and row kind, shows or hides columns and rows by panel type,
 * rebuilds canvas connection lines from expression text, fills the grid from global variables and
 * merges an overlay matrix into the main one. The form id, panel name and panel type are read from
 * the parent shape's data store or task settings by GetXType and kept in shared cache fields, and
 * ProcessFormat clears the type cache before reformatting. Most methods cast Content to
 * XSpreadSheetCtrl on each access and reach the grid through its SpreadSheet.
 */
using CanvasLib.CanvasObject;
using CanvasLib.Objects;
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Schema;
using System.Xml.Xsl;
using TaskDialogInterop;
using XSpreadSheet;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;
using static XSpreadSheet.Grid.CellMetric;
using static XSpreadSheet.Matrix.GenericMatrix;

namespace CanvasLib
{
    public partial class GridPanel : UserControl, IFixedDrawObject
    {
        /// <summary>
        /// Visibled additional rows in XSLT general params panel.
        /// Additional rows visable if exist "after-XSLT Transformation"
        /// Start from row with idx 4
        /// </summary>
        private void VisabileXSLTGenParamsRows(object sender)
        {
            // Acts only when the panel belongs to an XSLT general-params shape; every other panel
            // is left untouched.
            if (ParentShape != null)
            {
                if (ParentShape!.type == EShapeTypes.SubType.xXSLTGeneralParams)
                {
                    string val = "";
                    // The focus point is read first because only an edit on row 4 may toggle the
                    // extra row.
                    XSpreadSheet.Grid.SPoint focus = (Content as XSpreadSheetCtrl).SpreadSheet.FocusPoint;
                    // When called from a TextBox, its current Text is used, so the row reacts to
                    // the value being typed; otherwise the stored cell at column 2, row 4 is read,
                    // and a missing cell counts as empty.
                    if (sender is TextBox)
                        val = (sender as TextBox).Text;
                    else
                        val = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(2, 4) != null ? (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(2, 4).Text : "";
                    if (focus.row == 4)
                    {
                        // An empty value hides row 5 and a non-empty one shows it, each only when
                        // the state differs; e.g. typing "a" into an empty row-4 field unhides row
                        // 5, and clearing it hides row 5 again.
                        if (String.IsNullOrEmpty(val))
                        {
                            if (!(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(5))
                                (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Hide(5);
                        }
                        else
                        {
                            if ((Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(5))
                                (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.UnHide(5);
                        }
                        (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Recolors the whole grid: cell backgrounds are reset, each data row is recolored through
        /// RefreshExpressionColoring, and rows past the data are made transparent.
        /// </summary>
        public void RefreshCellsColoringInGrid()
        {
            // Грид отображает строки в пределах
            int maxLogic_idx = 5000;
            // Fetched once and passed down, so RefreshExpressionColoring does not read the matrix
            // again for every row.
            List<List<DataCell>> matr = (Content as XSpreadSheetCtrl).GetCellsMatrix();
            // The clearing limit is 5000 rows beyond the data; e.g. with 10 data rows and 6000
            // metric rows, rows 10 through 5010 are cleared and the loop returns at 5011, leaving
            // later rows as they were.
            maxLogic_idx += matr.Count;
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.ResetBackground(null);
            for (int i = 0; i < matr.Count; i++)
                RefreshExpressionColoring(i, matr);
            for (int i = matr.Count; i < (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.Count; i++)
            {
                if (i > maxLogic_idx)
                    return;
                (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(i, Brushes.Transparent);
            }
        }

        /// <summary>
        /// Sets the backgrounds of one data row and of its expression cell. A visible check box
        /// only clears the cell; a row with no expression, or any row of an OUT panel, keeps a
        /// transparent row; other rows are painted with hi_bg. Choice-leg indicator rows, "[New
        /// item]" rows and rows reported by CheckToOnNativeElement get fixed colors of their own.
        /// </summary>
        public void RefreshExpressionColoring(int idx, List<List<DataCell>>? matr = null)
        {
            // When no matrix is passed, a fresh one is read from the control.
            matr ??= (Content as XSpreadSheetCtrl).GetCellsMatrix();
            // With a visible check box in (idx, 1) only the cell at (idx + 1, 2) is cleared; the
            // row background keeps its previous color.
            if ((Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.IsCheckBoxEnableToCell(idx, 1) == CheckBoxEnabledValues_Cell.Visible)
                (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetBackground(idx + 1, 2, Brushes.Transparent);
            else
                if (!(matr[idx].Count >= 2 && !String.IsNullOrEmpty(matr[idx][(int)MatrixSchema.ExpressionCol].Text)) || direction == ShapeGrid.x_content_direction.OUT)
            {

                (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, Brushes.Transparent);
                // Reached when the row has fewer than two cells, has empty expression text, or the
                // panel is OUT; the row stays transparent and only the choice-leg indicator row
                // colors its expression cell.
                if (string.Equals(matr[idx][0].Text, XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    // A failure while setting the cell color is reported through
                    // Utils.ReportException and does not stop the coloring.
                    try
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetBackground(idx + 1, 2, new SolidColorBrush(Color.FromRgb(0xDA, 0xE7, 0xF5)));
                    }
                    catch (Exception exx)
                    {
                        Utils.ReportException(exx);
                    }
                }
                else
                {
                    // Rows reported by CheckToOnNativeElement are colored as a whole with a fixed
                    // color; other rows keep a transparent expression cell, except the "[New
                    // item]" row, which gets its own fixed row color.
                    if (!(Content as XSpreadSheetCtrl).SpreadSheet.CheckToOnNativeElement(idx))
                    {
                        if (matr[idx][0].Text != "[New item]")
                            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetBackground(idx + 1, 2, Brushes.Transparent);
                        else
                            (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, new SolidColorBrush(Color.FromRgb(0, 200, 0)));
                    }
                    else
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, new SolidColorBrush(Color.FromRgb(0xF8, 0xF3, 0x2B)));
                }
            }
            else
            {
                // Rows with an expression on a non-OUT panel: the choice-leg indicator row gets a
                // fixed color on its expression cell, any other row has that cell cleared, and the
                // row color is chosen separately below.
                if (string.Equals(matr[idx][0].Text, XSLTObjects.CHOICE_LEG_NODE_IND))
                {
                    try
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetBackground(idx + 1, 2, new SolidColorBrush(Color.FromRgb(0xDA, 0xE7, 0xF5)));
                    }
                    catch (Exception exx)
                    {
                        Utils.ReportException(exx);
                    }
                }
                else
                {
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetBackground(idx + 1, 2, Brushes.Transparent);
                }
               
                // E.g. a row with expression text on an IN panel that is neither native nor "[New
                // item]" is painted with hi_bg; the two fixed colors take precedence over hi_bg.
                if (!(Content as XSpreadSheetCtrl).SpreadSheet.CheckToOnNativeElement(idx))
                {
                    if (matr[idx][0].Text != "[New item]")
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, hi_bg);
                    else
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, new SolidColorBrush(Color.FromRgb(0, 200, 0)));
                    }
                }
                else
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(idx, new SolidColorBrush(Color.FromRgb(0xF8, 0xF3, 0x2B)));
            }
        }

        /// <summary>
        /// Computed through GetXType, which also fills the panel name and panel type caches; a null
        /// result is not cached, so a panel without a form id re-reads its settings on every
        /// access.
        /// </summary>
        public bool IsWelriLor
        {
            get
            {
                if (_cachedType == null)
                    _cachedType = GetXType(out _cachedPanelName, out _cachedPanelType);
                // The match is ordinal and case-sensitive.
                return _cachedType == "XWelriLor";
            }
        }

        /// <summary>
        /// Returns the cached form id, recomputing it when null or when forceRefresh is set. A call
        /// written as GetType() with no argument binds to object.GetType, so the flag must be
        /// passed explicitly, as ProcessFormat does.
        /// </summary>
        public string GetType(bool forceRefresh = false)
        {
            if (_cachedType == null || forceRefresh)
                _cachedType = GetXType(out _cachedPanelName, out _cachedPanelType);
            return _cachedType;
        }

        /// <summary>
        /// Every refresh goes through GetXType, so asking for the name also refreshes the type and
        /// subtype caches.
        /// </summary>
        public string GetPanelName(bool forceRefresh = false)
        {
            if (_cachedPanelName == null || forceRefresh)
                _cachedType = GetXType(out _cachedPanelName, out _cachedPanelType);
            return _cachedPanelName;
        }

        public string GetPanelType(bool forceRefresh = false)
        {
            if (_cachedPanelType == null || forceRefresh)
                _cachedType = GetXType(out _cachedPanelName, out _cachedPanelType);
            return _cachedPanelType;
        }

        /// <summary>
        /// Reads the form id, panel name and panel type for receiver and source grid shapes, plain
        /// and XSLT; other shapes get null for all three. Sources are read in order and later ones
        /// win: the data store's own "formId" entry, else settings taken from the task, then a
        /// "settings" entry in the data store. E.g. a data store with formId "A" and settings
        /// holding formId "B" returns "B".
        /// </summary>
        private string GetXType(out string panelName, out string panelType)
        {
            string? type = null;
            panelName = null;
            panelType = null;
            if (ParentShape is ShapeGrid && (ParentShape.type == EShapeTypes.SubType.xReceiver || ParentShape.type == EShapeTypes.SubType.xSource || ParentShape.type == EShapeTypes.SubType.xXSLTReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTSource))
            {
                if(ParentShape.dataStore != null && ParentShape.dataStore.ContainsKey("formId"))
                {
                    type = ParentShape.dataStore["formId"];
                    // The panel name falls back to "extensionRootPanel" when "panelName" is
                    // absent; when neither exists it stays null.
                    if (ParentShape.dataStore.ContainsKey("panelName"))
                        panelName = ParentShape.dataStore["panelName"];
                    else
                        if (ParentShape.dataStore.ContainsKey("extensionRootPanel"))
                            panelName = ParentShape.dataStore["extensionRootPanel"];
                    if (ParentShape.dataStore.ContainsKey("panelType"))
                        panelType = ParentShape.dataStore["panelType"];
                }
                else
                {
                    string settings = "";
                    // Task settings are consulted only when the data store has no form id of its
                    // own.
                    if ((ParentShape as ShapeGrid).TryToGetSettingsFromTask(out settings))
                    {
                        if (!string.IsNullOrEmpty(settings))
                        {
                            // Deserialization errors are swallowed, so unreadable task settings
                            // leave the outputs null.
                            try
                            {
                                var dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings, true);
                                if (dsets != null && dsets.ContainsKey("formId"))
                                {
                                    type = dsets["formId"];
                                    if (dsets.ContainsKey("panelName"))
                                        panelName = dsets["panelName"];
                                    else
                                        if (dsets.ContainsKey("extensionRootPanel"))
                                        panelName = dsets["extensionRootPanel"];
                                    if (dsets.ContainsKey("panelType"))
                                        panelType = dsets["panelType"];
                                }
                            }
                            catch { }
                        }
                    }
                }
                // Runs whatever the branches above found; only a settings dictionary with "formId"
                // overwrites the form id, and name and type are replaced only when their keys are
                // present, so earlier values otherwise stay.
                if(ParentShape.dataStore != null && ParentShape.dataStore.ContainsKey("settings"))
                {
                    // A failure here keeps whatever the earlier sources produced.
                    try
                    {
                        string settings = (ParentShape as ShapeGrid).dataStore["settings"];
                        var dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings, true);
                        if(dsets != null && dsets.ContainsKey("formId"))
                        {
                            type = dsets["formId"];
                            if (dsets.ContainsKey("panelName"))
                                panelName = dsets["panelName"];
                            else
                                if (dsets.ContainsKey("extensionRootPanel"))
                                panelName = dsets["extensionRootPanel"];
                            if (dsets.ContainsKey("panelType"))
                                panelType = dsets["panelType"];
                        }
                    }
                    catch { }
                }
            }
            return type;
        }

        public bool IsWelriLorExt
        {
            get
            {
                return CheckExtToXWelriLor();
            }
        }

        /// <summary>
        /// Returns true only when the parent is a ShapeGrid whose data settings deserialize to a
        /// dictionary with "isExtension" equal to bool.TrueString; the comparison is ordinal, so
        /// "True" matches and "true" does not. The result is not cached, so IsWelriLorExt re-reads
        /// settings on every access.
        /// </summary>
        public bool CheckExtToXWelriLor()
        {
            bool typer = false;
            if (ParentShape != null && ParentShape is ShapeGrid)
            {
                string settingsAppJSON = (ParentShape as ShapeGrid).GetDataSettings();
                if (settingsAppJSON != null)
                {
                    Dictionary<string, string> dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settingsAppJSON, true);

                    if (dsets != null && dsets.ContainsKey("isExtension") && dsets["isExtension"] == bool.TrueString)
                        typer = true;
                }
            }
            return typer;
        }

        public string ContentType
        {
            get
            {
                // As with the type cache, a null result is recomputed on the next access;
                // ProcessFormat clears this cache.
                if (_cachedContentType == null)
                    _cachedContentType = GetContentType();
                return _cachedContentType;
            }
        }

        /// <summary>
        /// Returns the form id alone, with a precedence different from GetXType: task settings
        /// first, then the data store's "settings" entry, then its own "formId", and the first
        /// source that yields a form id wins. Only the four receiver and source subtypes with a
        /// data store are considered; anything else returns null.
        /// </summary>
        public string GetContentType()
        {
            if ((ParentShape.type == EShapeTypes.SubType.xReceiver || ParentShape.type == EShapeTypes.SubType.xSource ||
                    ParentShape.type == EShapeTypes.SubType.xXSLTReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTSource) &&
                    ParentShape.dataStore != null)
            {
                string settings = "";
                if ((ParentShape as ShapeGrid).TryToGetSettingsFromTask(out settings))
                {
                    var dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings, true);
                    if (dsets != null && dsets.ContainsKey("formId"))
                        return dsets["formId"];
                }
                
                if (ParentShape.dataStore.ContainsKey("settings"))
                {
                    settings = (ParentShape as ShapeGrid).dataStore["settings"];
                    var dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings, true);
                    if (dsets != null && dsets.ContainsKey("formId"))
                        return dsets["formId"];
                }
                if (ParentShape.dataStore.ContainsKey("formId"))
                {
                    return ParentShape.dataStore["formId"];
                }
            }
            return null;
        }

        /// <summary>
        /// Setup readonly cells for receiver.
        /// Render enable grid tools
        /// </summary>
        public void ProcessFormat()
        {
            // The caches are cleared so the IsWelriLor and GetType calls below read the current
            // settings.
            _cachedContentType = null;
            _cachedType = null;
            _cachedIsWelriLorExt = null;
            // Only the four receiver and source subtypes are formatted; other panels keep their
            // columns and tabs.
            if (ParentShape.type == EShapeTypes.SubType.xReceiver || ParentShape.type == EShapeTypes.SubType.xSource ||
                    ParentShape.type == EShapeTypes.SubType.xXSLTReceiver || ParentShape.type == EShapeTypes.SubType.xXSLTSource)
            {
                bool isJson = false;
                // The JSON layout applies only to a non-WelriLor xSource whose form id is exactly
                // "JsonForm".
                bool isWelriLor = IsWelriLor;
                if(!isWelriLor && ParentShape.type == EShapeTypes.SubType.xSource && string.Equals(GetType(false), "JsonForm"))
                    isJson = true;

                // Three layouts for the data type column: WelriLor shows it as "Type" with name
                // and type locked; JSON shows it as "Type" with both editable; all others hide it,
                // except a receiver whose task settings give form id "Fixed", where it reappears
                // as an editable "Width" column 40 wide.
                if (isWelriLor)
                {
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.DisableEdit((int)MatrixSchema.NameCol);
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.DisableEdit((int)MatrixSchema.DataTypeCol);
                    
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetCaption((int)MatrixSchema.DataTypeCol, "Type");
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetWidth((int)MatrixSchema.DataTypeCol, 121);
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.UnHide((int)MatrixSchema.DataTypeCol);
                }
                else  if(isJson)
                {
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.EnableEdit((int)MatrixSchema.NameCol);
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.EnableEdit((int)MatrixSchema.DataTypeCol);
                    
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetCaption((int)MatrixSchema.DataTypeCol, "Type");
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetWidth((int)MatrixSchema.DataTypeCol, 121);
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.UnHide((int)MatrixSchema.DataTypeCol);
                }
                else
                {
                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.Hide((int)MatrixSchema.DataTypeCol);
                    // The "Fixed" check reads task settings directly rather than the cache, so it
                    // sees the task's form id even when the data store holds its own.
                    if (ParentShape.type == EShapeTypes.SubType.xReceiver)
                    {
                        string settings = "";
                        if((ParentShape as ShapeGrid).TryToGetSettingsFromTask(out settings))
                        {

                            var dsets = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(settings, true);
                            if (dsets != null)
                                if (dsets.ContainsKey("formId") && string.Equals(dsets["formId"], "Fixed"))
                                {
                                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.EnableEdit((int)MatrixSchema.DataTypeCol);
                                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetCaption((int)MatrixSchema.DataTypeCol, "Width");
                                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.SetWidth((int)MatrixSchema.DataTypeCol, 40);
                                    (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.UnHide((int)MatrixSchema.DataTypeCol);
                                }
                        }
                    }
                    
                    // The name column is made editable only for panels that are not read-only.
                    // Under WelriLor it stays locked.
                    if (!ParentShape.IsReadOnly)
                        (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.EnableEdit((int)MatrixSchema.NameCol);
                }
                // After the columns are set, filters are reset, default tabs are chosen by the
                // WelriLor flag, and filter tabs are built only when no filter is set; the tab
                // panel and filter button are then shown.
                FilterReset();
                SetDefaultTabItems(isWelriLor);
                if(!IsFilterSet)
                    SetFilterTabs();
                (Content as XSpreadSheetCtrl).TabPanelVisiblity = System.Windows.Visibility.Visible;
                (Content as XSpreadSheetCtrl).FilterBtnVisibility = System.Windows.Visibility.Visible;
            }
        }

        /* Save output connections from transform panel
         */
       
        public void RefreshConnectionsByExpression(List<connection_t>? savedOutConn=null)
        {
            // When no saved list is given, outgoing lines that have a target are captured first
            // and every outgoing line is destroyed, so the targets can be reconnected afterwards.
            if (ParentShape!=null)
            {
                if (savedOutConn == null)
                {
                    savedOutConn = new List<connection_t>();
                    foreach (DrawLine ln in ParentShape.outSlots)
                    {
                        connection_t conn = ParentShape.GetDrawingCanvas().getConnection(ln);
                        if (conn.toObj != null)
                            savedOutConn.Add(conn);
                        ParentShape.GetDrawingCanvas().destroyConnection(ln, ParentShape);
                    }
                }


                // IN panels: every incoming line is destroyed and the list cleared, then each row
                // from 0 to MaxCell.row inclusive with text in column 1 recreates its lines; e.g.
                // expressions only in rows 0 and 3 rebuild lines for those two rows.
                if (direction == ShapeGrid.x_content_direction.IN)
                {
                    foreach (DrawLine rm_ln in ParentShape.inSlots)
                        ParentShape.GetDrawingCanvas().destroyConnection(rm_ln, ParentShape);
                    ParentShape.inSlots.Clear();
                    for (int i = 0; i <= (Content as XSpreadSheetCtrl).SpreadSheet.MaxCell.row; i++)
                    {
                        string? expression = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(1, i)?.Text;
                        if (!String.IsNullOrEmpty(expression))                            
                            ParentShape.GetDrawingCanvas().SetGridConnectionsByExpression(ParentShape as ShapeGrid, expression, i);
                    }
                }
                else
                    if (direction == ShapeGrid.x_content_direction.OUT)
                    {
                        // OUT panels: outgoing lines are destroyed, then each saved target with a
                        // set target object re-applies its own expression at the saved row index
                        // toIDX.
                        foreach (DrawLine rm_ln in ParentShape.outSlots)
                            ParentShape.GetDrawingCanvas().destroyConnection(rm_ln, ParentShape);
                        ParentShape.outSlots.Clear();
                        if (savedOutConn != null)
                        {
                            for (int i = 0; i < savedOutConn.Count; i++)
                            {
                                connection_t conn = savedOutConn[i];
                                if (conn.toObj != null)
                                {
                                    // Target kinds are tested in order, grid, lookup grid, then
                                    // any other Shape, and the first match decides; a grid reads
                                    // column 1 of its own sheet, a lookup reads its g_in sheet,
                                    // and a plain shape is reconnected with a list holding only
                                    // this shape.
                                    if (conn.toObj is ShapeGrid)
                                    {
                                        string? expression = ((conn.toObj as ShapeGrid).content.Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(1, conn.conn.toIDX).Text;
                                        if (expression != null && expression.Length > 0)
                                            ParentShape.GetDrawingCanvas().SetGridConnectionsByExpression(conn.toObj as ShapeGrid, expression, conn.conn.toIDX);
                                    }
                                    else
                                        if (conn.toObj is ShapeGridLookup)
                                        {
                                            string? expression = (conn.toObj as ShapeGridLookup).content.g_in.SpreadSheet.GetCellFromMatrix(1, conn.conn.toIDX).Text;
                                            if (expression != null && expression.Length > 0)
                                                ParentShape.GetDrawingCanvas().SetGridConnectionsByExpression(conn.toObj as ShapeGridLookup, expression, conn.conn.toIDX);
                                        }
                                        else
                                            if (conn.toObj is Shape)
                                            {
                                                ParentShape.GetDrawingCanvas().SetConnectionsByExpression(conn.toObj as Shape, new List<Shape>() { ParentShape });
                                            }
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Parse from main Canvas global variables and construct text to output grid
        /// </summary>
        public void ProcessGlobalVars()
        {
            // Starts at -1 so the first kept variable lands on row 0. Titled ShapeExpression
            // entries fill consecutive rows of the name column; untitled ones and other kinds are
            // skipped without leaving gaps, e.g. titles "a", "", "b" give rows 0 and 1.
            int curr_ln = -1;
            (Content as XSpreadSheetCtrl).SpreadSheet.ClearMatrix();

            var outvals = (ParentShape.ctx as DrawingCanvas).myws.GetGlobalVarsAsObject(true, false);
            if (outvals != null)
                foreach (object glob_var in outvals)
                {
                    if (glob_var is ShapeExpression)
                    {
                        if (String.IsNullOrEmpty((glob_var as ShapeExpression).title))
                            continue;
                        curr_ln++;
                        (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix((int)MatrixSchema.NameCol, curr_ln, new XSpreadSheet.Grid.CellInfo((glob_var as ShapeExpression).title));
                    }
                }
            // Set idx
            curr_ln = 0;
            // Aliases are generated in a second pass over rows 0 through MaxCell.row inclusive,
            // after all names are placed.
            for (; curr_ln <= (Content as XSpreadSheetCtrl).SpreadSheet.MaxCell.row; curr_ln++)
                GenerateAlias(curr_ln);
           
        }

        public void SetWidth(double w)
        {
            Width = w;
        }

        /// <summary>
        /// Shows a task dialog with custom buttons and AllowDialogCancellation off; detailsContent
        /// goes to the expandable footer. Callers read CustomButtonResult, where 0 is the first
        /// button.
        /// </summary>
        private TaskDialogResult SetDialogWindow(string title, string content, string[] buttons, VistaTaskDialogIcon icon, string detailsContent = "")
        {
            return TaskDialog.Show(
            new TaskDialogOptions
            {
                MainIcon = icon,
                Title = title,
                Content = content,
                CustomButtons = buttons,
                ExpandToFooter = true,
                ExpandedInfo = detailsContent,
                AllowDialogCancellation = false
            });
        }

        /// <summary>
        /// Merges main rows into the overlay by identity and returns the overlay, which is changed
        /// in place. Rows match on the first cell's text plus its XSD path, empty when there is no
        /// XSD element; a match takes the main row's first cell and fills the expression only when
        /// the overlay's is empty, so overlay expressions win.
        /// </summary>
        public List<List<DataCell>> UpdateOverlayGrid(List<List<DataCell>> matrix1, List<List<DataCell>> matrix2)
        {
            // XSLT source grids use the extended schema's expression column.
            int idx = (ParentShape as ShapeGrid).type == EShapeTypes.SubType.xXSLTSource ? (int)ExtMatrixSchema.ExpressionCol : (int)MatrixSchema.ExpressionCol;
            // When the main matrix's first row has no expression column, the overlay is returned
            // untouched.
            if (matrix1[0].Count <= idx)
                return matrix2;

            for (int i = 0; i < matrix1.Count; i++)
            {
                List<DataCell> row1 = matrix1[i];
                string? name1 = row1[0].Text;
                string? path1 = row1[0].xsd_element != null ? row1[0].xsd_element.Path : "";
                string? expr1 = row1[idx].Text;
                bool matchRow = true;
                // Only the first matching overlay row is updated, and rows inserted earlier in
                // this loop are also candidates.
                for (int o = 0; o < matrix2.Count; o++)
                {
                    List<DataCell> row2 = matrix2[o];
                    string? name2 = row2[0].Text;
                    string? path2 = row2[0].xsd_element != null ? row2[0].xsd_element.Path : "";
                    string? expr2 = row2[idx].Text;
                    // E.g. main rows A (expression "x") and B with an overlay holding only A with
                    // an empty expression: A gets "x", and B, unmatched, is inserted at index 1.
                    if (name1 == name2 && path1 == path2)
                    {
                        matchRow = false;
                        matrix2[o][0] = matrix1[i][0];
                        if (String.IsNullOrEmpty(expr2))
                            matrix2[o][idx].Text = expr1;
                        break;
                    }
                }
                if (matchRow)
                {
                    // An unmatched main row is inserted at its own index, or appended when that
                    // index is past the end, so new rows land near
                    // their place in the main order. Later indices in matrix2 shift by one for
                    // each insert.
                    matrix2.Insert(Math.Min(i, matrix2.Count), row1);
                }
            }
            return matrix2;
        }
        /// <summary>
        /// Merges row by row by position rather than by identity. The ref flag is set true only
        /// when a merged matrix is returned; on a declined size mismatch or an exception the
        /// overlay comes back unchanged with the flag false.
        /// </summary>
        private List<List<DataCell>> MergeByCells(List<List<DataCell>> matrix1, List<List<DataCell>> matrix2, ref bool isUpdate)
        {
            isUpdate = false;
            string title = "Update overlay";
            string content = "";
            // A row-count mismatch needs confirmation; only the first button, "Continue" with
            // result 0, proceeds, and any other result shows a notice and returns.
            if (matrix1.Count != matrix2.Count)
            {
                content = "Count of rows the main matrix is not equals count of rows the \"overlay\" matrix!\n Do you want update?";
                var result = SetDialogWindow(title, content, new string[] { "&Continue", "&Cancel" }, VistaTaskDialogIcon.Warning);
                if(result.CustomButtonResult == null || result.CustomButtonResult != 0)
                {
                    content = "Overlay is not updated!";
                    SetDialogWindow(title, content, new string[] { "&OK" }, VistaTaskDialogIcon.Warning);
                    return matrix2;
                }
            }

            // If the expression column is past the end of the main matrix's first row, the last
            // column of that row is compared instead.
            int idx = (ParentShape as ShapeGrid).type == EShapeTypes.SubType.xXSLTSource ? (int)ExtMatrixSchema.ExpressionCol : (int)MatrixSchema.ExpressionCol;
            if (matrix1[0].Count <= idx)
                idx = matrix1[0].Count - 1;

            List<List<DataCell>> updatedMtrix = new List<List<DataCell>>();
            try
            {
                for (int i = 0; i < matrix1.Count; i++)
                {
                    // Main rows beyond the overlay are taken from the main matrix; overlay rows
                    // beyond the main matrix's count are dropped.
                    if (matrix2.Count <= i)
                    {
                        updatedMtrix.Add(matrix1[i]);
                        continue;
                    }
                    // For equal names the overlay row is kept unless its expression is empty and
                    // differs from the main one, in which case the main row is taken; e.g. main
                    // "x" against overlay "" takes main, main "x" against overlay "y" keeps "y".
                    if (matrix1[i][0].Text == matrix2[i][0].Text)
                    {
                        if (matrix1[i][idx].Text == matrix2[i][idx].Text)
                            updatedMtrix.Add(matrix2[i]);
                        else if (String.IsNullOrEmpty(matrix2[i][idx].Text))
                        {
                            updatedMtrix.Add(matrix1[i]);
                        }
                        else
                            updatedMtrix.Add(matrix2[i]);
                    }
                    else
                        {
                        // When names differ the main row is taken, and a preceding unused XSD
                        // element whose next row is deeper is marked as a parent; this changes
                        // matrix1 itself.
                        if(i > 0 && matrix1[i-1][0].xsdType== NodeElement.NodeType.XSD_ELEMENT && matrix1[i][0].Deep > matrix1[i - 1][0].Deep && matrix1[i - 1][0].xsdUsed == NodeElement.NodeUsed.NO)
                        {
                            matrix1[i - 1][0].xsdUsed = NodeElement.NodeUsed.PARENT;
                        }
                        updatedMtrix.Add(matrix1[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure shows its message in the dialog details and returns the overlay
                // untouched.
                content = "Overlay is not updated!";
                SetDialogWindow(title, content, new string[] { "&OK" }, VistaTaskDialogIcon.Error, ex.Message);
                return matrix2;
            }
            isUpdate = true;
            return updatedMtrix;
        }
    }
}
