/*
 * Supplies the cell-level editing aids for a grid-shaped shape and draws its frame. Ribbon buttons
 * move the focused row up or down and sort the data rows, and their enabled state follows the
 * focus point and the selected tab through handler fields that are replaced on each call. Combo
 * box item lists are rebuilt whenever the cell combo box becomes visible, and a check box is
 * placed on one receiver row. Enum boxes depend on row indexes that ResetEnumBoxes records, and
 * the edit-start handler reads them, so a reset must come before editing and after any expand,
 * collapse or sort. The nested Drawer renders the body, header, icon, close cross, help mark and
 * link arrows into one visual.
 */
using SolmeNex.Controls;
using static SolmeNex.Controls.XSLTObjects;
using SolmeNex.Interfaces;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Principal;
using System.Security.Policy;
using Xceed.Wpf.Toolkit;
using System.Drawing.Imaging;
using System.Net.Http.Headers;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;
using CanvasLib.Controls.ScriptBar;
using System.Globalization;
using SolmeNex.Core;
using XPanels;
using XSpreadSheet.Grid;
using XSpreadSheet.Controls;
using XSpreadSheet.Tests;
using System.Windows.Documents;


namespace CanvasLib
{
    public partial class ShapeGrid : Shape, IDataSourceFormSource
    {
        /// <summary>
        /// Builds the ribbon controls for this shape. When reordering is allowed it returns Move Up
        /// and Move Down, and for sortable content a hidden spacer plus Sort Ascending and Sort
        /// Descending. Otherwise the list is empty.
        /// </summary>
        public override List<FrameworkElement> GetMappingControls()
        {
            var results = new List<FrameworkElement>();

            if (IsReorderAllowed(this.type, content.ContentType))
            {
                // Sorting is offered for every content type except these three, while the move
                // buttons depend only on the reorder check above.
                var isSortableTypes = content.ContentType != "XMLForm" && content.ContentType != "XSDForm" && content.ContentType != "XWelriLor";
                // Each icon is a BitmapImage loaded from a pack resource URI, so UriSource has to
                // be set between BeginInit and EndInit.
                var upImage = new BitmapImage();
                upImage.BeginInit();
                upImage.UriSource = new Uri("pack://application:,,,/LANRORO;component/icons/GoUp_Min.png");
                upImage.EndInit();
                var downImage = new BitmapImage();
                downImage.BeginInit();
                downImage.UriSource = new Uri("pack://application:,,,/LANRORO;component/icons/GoDown_Min.png");
                downImage.EndInit();
                var moveUpBtn = new RibbonButton { Name = "MoveUpBtn", Label = "Move Up", SmallImageSource = upImage };
                var moveDnBtn = new RibbonButton { Name = "MoveDnBtn", Label = "Move Down", SmallImageSource = downImage };
                // The starting enabled state comes from the row that has focus when the controls
                // are built; the handlers below keep it current afterwards.
                var selectionIdx = GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row;

                moveUpBtn.IsEnabled = IsMoveUpEnabled(selectionIdx);
                moveDnBtn.IsEnabled = IsMoveDownEnabled(selectionIdx);

                results.Add(moveUpBtn);
                results.Add(moveDnBtn);

                // The previous focus handler is removed before the field is replaced. Each call
                // therefore leaves only one subscription, and it updates the buttons from the
                // latest call instead of stale ones.
                GetSpreadSheetCtrl().SpreadSheet.OnFocusPointChange -= mappingControlsCellUpdateHandler;
                mappingControlsCellUpdateHandler = (s,e) =>
                {                    
                    moveUpBtn.IsEnabled = IsMoveUpEnabled(e.NewPoint.row);
                    moveDnBtn.IsEnabled = IsMoveDownEnabled(e.NewPoint.row);
                };
                GetSpreadSheetCtrl().SpreadSheet.OnFocusPointChange += mappingControlsCellUpdateHandler;

                // Tab filtering is optional; when the control has no tab panel, only the focus
                // handler drives the buttons.
                if (GetSpreadSheetCtrl().GridTabPanel != null)
                {
                    GetSpreadSheetCtrl().GridTabPanel.TabSelected -= mappingControlsTabUpdateHandler;
                    mappingControlsTabUpdateHandler = (s, e) =>
                    {
                        // Moving rows is allowed only on the tab whose Uid is "default_all"; any
                        // other tab, or no tab, disables both buttons.
                        if (e.newTab == null || e.newTab.Uid != "default_all")
                        {
                            moveUpBtn.IsEnabled = false;
                            moveDnBtn.IsEnabled = false;
                        }
                        else
                        {
                            // On returning to the full tab, the state is recomputed from the
                            // current focus row, because focus may have changed while the buttons
                            // were disabled.
                            selectionIdx = GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row;
                            moveUpBtn.IsEnabled = IsMoveUpEnabled(selectionIdx);
                            moveDnBtn.IsEnabled = IsMoveDownEnabled(selectionIdx);
                        }
                    };
                    GetSpreadSheetCtrl().GridTabPanel.TabSelected += mappingControlsTabUpdateHandler;
                }

                // MoveUp reports whether a move happened and an offset for the focus row; the
                // column is kept and the offset is added to the row. For example, if it reports -1
                // while row 5 has focus, focus goes to row 4.
                moveUpBtn.Click += (c, d) =>
                {
                    int newSelectionIdx = 0;
                    if(MoveUp(GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row, out newSelectionIdx))
                        GetSpreadSheetCtrl().SpreadSheet.FocusPoint = new SPoint(GetSpreadSheetCtrl().SpreadSheet.FocusPoint.column, GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row + newSelectionIdx);
                };
                moveDnBtn.Click += (c, d) =>
                {
                    int newSelectionIdx = 0;
                    // Same pattern as Move Up: the focus row shifts by the offset that MoveDown
                    // returns, and only when it returns true.
                    if(MoveDown(GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row, out newSelectionIdx))
                        GetSpreadSheetCtrl().SpreadSheet.FocusPoint = new SPoint(GetSpreadSheetCtrl().SpreadSheet.FocusPoint.column, GetSpreadSheetCtrl().SpreadSheet.FocusPoint.row + newSelectionIdx);
                };

                if (isSortableTypes)
                {
                    var diffrenceImage = new BitmapImage();
                    diffrenceImage.BeginInit();
                    diffrenceImage.UriSource = new Uri("pack://application:,,,/LANRORO;component/icons/SortAsc_Min.png");
                    diffrenceImage.EndInit();

                    var differenceImageDown = new BitmapImage();
                    differenceImageDown.BeginInit();
                    differenceImageDown.UriSource = new Uri("pack://application:,,,/LANRORO;component/icons/SortDesc_Min.png");
                    differenceImageDown.EndInit();

                    var sortAscBtn = new RibbonButton { Label = "Sort Ascending", SmallImageSource = diffrenceImage };
                    var sortDescBtn = new RibbonButton { Label = "Sort Descending", SmallImageSource = differenceImageDown };

                    // A Hidden element still takes layout space in WPF, so this button with no
                    // handler separates the move buttons from the sort buttons.
                    results.Add(new RibbonButton() { Visibility = Visibility.Hidden });
                    results.Add(sortAscBtn);
                    results.Add(sortDescBtn);

                    // One handler serves both sort buttons and picks the direction by comparing
                    // the sender with sortAscBtn.
                    RoutedEventHandler handler = (s, e) =>
                    {
                        try
                        {
                            var currentWS = GetDrawingCanvas().GetWorksheet();

                            // Any edit still in progress is finished first, so the typed value is
                            // in the matrix before it is read. A script editor edit takes
                            // priority, and the cell edit is finished only when the script editor
                            // has none.
                            var scritpEditor = currentWS.ScriptBar as ScriptEditor;
                            if (scritpEditor != null && scritpEditor.IsEditProgress)
                                scritpEditor.FinishEdit();
                            else if (GetSpreadSheetCtrl().IsEditProgress)
                                GetSpreadSheetCtrl().FinishCellEdit(false);

                            // The sort works on the full row set, so a filtered tab is switched
                            // back to "default_all" before the matrix is read.
                            if (GetSpreadSheetCtrl().GridTabPanel != null && GetSpreadSheetCtrl().GridTabPanel.SelectedItem.Uid != "default_all")
                                GetSpreadSheetCtrl().GridTabPanel.SelectByUid("default_all");

                            // The rows are copied into a list so that the filters below and the
                            // reload work on one snapshot.
                            var grid = GetSpreadSheetCtrl().GetCellsMatrix().ToList();                            
                            // Row 0 (the header) and every row whose first cell, upper-cased,
                            // equals IN_MESSAGE stay pinned at the top in their current order; a
                            // null first-cell text counts as empty here.
                            List<List<DataCell>> sortedGrid = grid.Where((row, index) => index == 0 || (row.Count > 0 && (row[0].Text ?? "").ToUpper() == "IN_MESSAGE")).ToList();

                            // The remaining rows are those not already pinned, ordered by
                            // first-cell text with null treated as empty. For example, [header,
                            // "b", "IN_MESSAGE", "a"] sorted ascending gives [header, IN_MESSAGE,
                            // a, b].
                            if (s == sortAscBtn)
                                sortedGrid = sortedGrid.Concat(grid.Where(row => !sortedGrid.Contains(row)).OrderBy(row => row.FirstOrDefault().Text ?? "")).ToList();
                            else
                                sortedGrid = sortedGrid.Concat(grid.Where(row => !sortedGrid.Contains(row)).OrderByDescending(row => row.FirstOrDefault().Text ?? "")).ToList();
                            // The spreadsheet is reloaded from the reordered row list.
                            GetSpreadSheetCtrl().SpreadSheet.FetchSpreadSheet(sortedGrid, -1, -1);
                        }
                        catch (Exception ex)
                        {
                            // Failures inside the click handler are reported through ErrorsManager
                            // and do not escape the handler.
                            ErrorsManager.ReportException(ex);
                        }
                    };

                    sortAscBtn.Click += handler;
                    sortDescBtn.Click += handler;
                }
            }
            return results;
        }

        /// <summary>
        /// Chooses which cells get a combo box for the two shape types that use them. It subscribes
        /// a handler that fills the shared cell combo box according to the focused cell each time
        /// the box changes visibility.
        /// </summary>
        protected void CreateComboBoxesInCells()
        {
            if (type == EShapeTypes.SubType.xXSLTGeneralParams)
            {
                // Judging by the row-first argument order used for SetCheckBoxEnableToCell below,
                // these enable editable combo boxes in column 2 of rows 0, 1 and 5.
                GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetComboBoxEnableToCell(0, 2, CellMetric.ComboBoxEnabledValues_Cell.Editable);
                GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetComboBoxEnableToCell(1, 2, CellMetric.ComboBoxEnabledValues_Cell.Editable);
                GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetComboBoxEnableToCell(5, 2, CellMetric.ComboBoxEnabledValues_Cell.Editable);

                DependencyPropertyChangedEventHandler creatorPopupComboBox = null;
                // The items are cleared on both show and hide, so each time the box appears its
                // list is built fresh for the cell that has focus.
                creatorPopupComboBox = (s, e) =>
                {
                    (s as ComboBox).Items.Clear();
                    if ((s as ComboBox).IsVisible)
                    {
                        var point = GetSpreadSheetCtrl().SpreadSheet.FocusPoint;

                        // In column 0 the choices are every key of
                        // GeneralTemplateParamsDictionary, with each entry's Description as the
                        // tooltip.
                        if (point.column == 0)
                        {
                            foreach (var param in GeneralTemplateParamsDictionary)
                            {
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = param.Key.ToString(), ToolTip = param.Value.Description });
                            }
                        }
                        else if (point.column == 2)
                        {
                            // The focus row is checked against the matrix size before its first
                            // cell is read.
                            if (GetSpreadSheetCtrl().GetCellsMatrix().Count > point.row)
                            {
                                // In column 2 the value list depends on the parameter name in
                                // column 0 of the same row. Only three parameters have lists, and
                                // any other name leaves the box empty.
                                if (GetSpreadSheetCtrl().GetCellsMatrix()[point.row][0].Text == GeneralTemplateParams.WriteLogs.ToString())
                                {
                                    foreach (var param in GeneralTemplateParamsDictionary[GeneralTemplateParams.WriteLogs].AvailableValues)
                                    {
                                        GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = param });
                                    }
                                }
                                else if (GetSpreadSheetCtrl().GetCellsMatrix()[point.row][0].Text == GeneralTemplateParams.FailOnBranchError.ToString())
                                {
                                    foreach (var param in GeneralTemplateParamsDictionary[GeneralTemplateParams.FailOnBranchError].AvailableValues)
                                    {
                                        GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = param});
                                    }
                                }
                                else if (GetSpreadSheetCtrl().GetCellsMatrix()[point.row][0].Text == GeneralTemplateParams.DefaultOutgoingMessageHandling.ToString())
                                {
                                    foreach (var param in GeneralTemplateParamsDictionary[GeneralTemplateParams.DefaultOutgoingMessageHandling].AvailableValues)
                                    {
                                        GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = param});
                                    }
                                }
                            }
                        }
                    }
                };
                // The handler runs on IsVisibleChanged, so the lists are filled when the editor
                // opens and not when the shape is created.
                GetSpreadSheetCtrl().GetCellComboBox().IsVisibleChanged += creatorPopupComboBox;                
            }
            else if (type == EShapeTypes.SubType.xReceiver)
            {
                // Text search is turned off for the receiver's combo box.
                GetSpreadSheetCtrl().GetCellComboBox().IsTextSearchEnabled = false;

                // These columns are found by header name; GetColIdxByName returns -1 for a missing
                // column, and the checks below then skip enabling it.
                var contentTypeIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("ContentType");
                var executeOnIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("ExecuteOn");
                var scopeIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Scope");

                // Combo boxes are enabled for the whole column through MetricCols, unlike the
                // per-cell setup used for the general parameters.
                if(contentTypeIdx != -1)
                    GetSpreadSheetCtrl().SpreadSheet.MetricCols.SetComboBoxEnable(contentTypeIdx, LineMetric.ComboBoxEnabledValues_Line.Editable);
                if (executeOnIdx != -1)
                    GetSpreadSheetCtrl().SpreadSheet.MetricCols.SetComboBoxEnable(executeOnIdx, LineMetric.ComboBoxEnabledValues_Line.Editable);
                if(scopeIdx != -1)
                    GetSpreadSheetCtrl().SpreadSheet.MetricCols.SetComboBoxEnable(scopeIdx, LineMetric.ComboBoxEnabledValues_Line.Editable);

                DependencyPropertyChangedEventHandler creatorPopupComboBox = null;
                creatorPopupComboBox = (s, e) =>
                {
                    (s as ComboBox).Items.Clear();
                    if ((s as ComboBox).IsVisible)
                    {
                        var point = GetSpreadSheetCtrl().SpreadSheet.FocusPoint;

                        // Each list starts with an empty item so the user can pick a blank value.
                        if (point.column == contentTypeIdx)
                        {
                            if (GetSpreadSheetCtrl().GetCellsMatrix().Count > point.row)
                            {
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "FROM_ID" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "TO_ID" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "ACCOUNT" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "AMOUNT" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "CURRENCY" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "REFERENCE_NO" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "VALUE_DATE" });
                            }
                        }
                        else if (point.column == executeOnIdx)
                        {
                            // The ExecuteOn column offers blank, START and END.
                            if (GetSpreadSheetCtrl().GetCellsMatrix().Count > point.row)
                            {
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "START" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "END" });
                            }
                        }
                        else if (point.column == scopeIdx)
                        {
                            // The Scope column offers blank and GLOBAL.
                            if (GetSpreadSheetCtrl().GetCellsMatrix().Count > point.row)
                            {
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "" });
                                GetSpreadSheetCtrl().GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "GLOBAL" });
                            }
                        }
                    }
                };
                GetSpreadSheetCtrl().GetCellComboBox().IsVisibleChanged += creatorPopupComboBox;
            }
        }

        /// <summary>
        /// Check box setup uses the same logic as a later reset, so creating them and refreshing
        /// them give the same result.
        /// </summary>
        public void CreateCheckBoxesInCells()
        {
            ResetCheckBoxes();
        }

        public void ResetCheckBoxes()
        {
            // Check boxes are managed only for receivers on a Python-based canvas; for every other
            // shape only Validate runs.
            if (type == EShapeTypes.SubType.xReceiver && GetDrawingCanvas().PythonBased)
            {
                var matrix = GetSpreadSheetCtrl().GetCellsMatrix();
                for(int i = 0; i < matrix.Count; i++)
                {
                    // Only a row whose first cell is "ConvertToXMLDBAPI" gets a check box in
                    // column 1; rows that had one and no longer match have it switched off in the
                    // branch below.
                    if (matrix[i][0].Text == "ConvertToXMLDBAPI")
                    {
                        // The check box is set up only when it is not already on, so repeated
                        // resets do not rebuild a cell that is already in place.
                        if(GetSpreadSheetCtrl().SpreadSheet.MetricCells.IsCheckBoxEnableToCell(i, 1) != CellMetric.CheckBoxEnabledValues_Cell.On)
                        {
                            GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetCheckBoxEnableToCell(i, 1, CellMetric.CheckBoxEnabledValues_Cell.On, null, null);
                            // The indexer takes column first, then row. Any existing text is kept
                            // by removing the cell and adding it back as a CellInfo with the same
                            // text after the check box is turned on.
                            var value = GetSpreadSheetCtrl().SpreadSheet[1, i].Text;
                            if(!string.IsNullOrEmpty(value))
                            {
                                var cellInfo = new CellInfo() { Text = value };
                                GetSpreadSheetCtrl().SpreadSheet.RemoveFromMatrix(1, i);
                                GetSpreadSheetCtrl().SpreadSheet.AddToMatrix(1, i, cellInfo);                                
                            }                            
                        }
                        // Editing is disabled on this cell on every pass, including when the check
                        // box was already on.
                        GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetEditDisabled(i, 1, CellMetric.EditDisabledValues.EditDisabled);
                    }
                    else if (GetSpreadSheetCtrl().SpreadSheet.MetricCells.IsCheckBoxEnableToCell(i, 1) == CellMetric.CheckBoxEnabledValues_Cell.On)
                        GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetCheckBoxEnableToCell(i, 1, CellMetric.CheckBoxEnabledValues_Cell.Off, null, null);

                    // The scan stops after the first row whose first cell is not a parameter. That
                    // row is still handled above, and rows after it are never checked.
                    if(!matrix[i][0].IsParameter)
                        break;
                }
            }
            // Validate runs after every reset, whether or not any check box changed.
            Validate();
        }

        /// <summary>
        /// Builds the enum boxes once and wires the events that keep them correct. The reset comes
        /// first so the index lists exist before the edit-start handler can read them.
        /// </summary>
        protected void CreateEnumBoxesInCells()
        {
            ResetEnumBoxes();

            CellEditHandler creatorHandlerOnFocus = (sender, e) =>
            {
                // The enum choices are chosen when editing starts, based on the row indexes
                // recorded by ResetEnumBoxes. These lists can be null before the first reset and
                // after a non-WelriLor reset.
                if (e.Point.column == 1 && battingOrderIdx != null && battingOrderIdx.Contains(e.Point.row)) GetSpreadSheetCtrl().GetCellEnumBox().SetEnum("'cusip,isin,sedol,reuters,bloombergId,sicovmId,valorenId,cedel,internalId,cinsId,ticker,xId1,xId2,xId3,xId4,xId5,xId6,xId7,xId8,xId9,xId10,'");
                // The asset-resolution list applies only to column 1 of rows recorded in
                // assetResolutionOptionsIdx. A row is added to at most one of the two lists, so at
                // most one SetEnum call matches.
                if (assetResolutionOptionsIdx != null && assetResolutionOptionsIdx.Contains(e.Point.row) && e.Point.column == 1) GetSpreadSheetCtrl().GetCellEnumBox().SetEnum("'MATCH_ALL,XREF_EXCHANGE,MATURITY_DATE,ASSET_CURRENCY,TICKER,CUSIP,SEDOL,ISIN,SWAPID,BBID,INTERNALID,FAIL_ON_UNMATCHED,'");
            };

            // Expanding or collapsing a node can shift rows. A visible enum editor has its value
            // committed first, and then the row indexes are rebuilt.
            RoutedEventHandler creatorHandlerOnExpand = (sender, e) =>
            {
                if(GetSpreadSheetCtrl().GetCellEnumBox().Visibility == Visibility.Visible)
                    GetSpreadSheetCtrl().ApplyChanges();

                ResetEnumBoxes();  
            };

            // A sort moves rows away from their recorded indexes, so the indexes are recomputed
            // after it.
            SortHandler creatorHandlerOnSort = (sender, e) =>
            {
                ResetEnumBoxes();
            };

            // All four subscriptions are added on each call to this method.
            GetSpreadSheetCtrl().SpreadSheet.OnCellEditStart += creatorHandlerOnFocus;
            content.OnNodeExpanded += creatorHandlerOnExpand;
            content.OnNodeCollapsed += creatorHandlerOnExpand;
            GetSpreadSheetCtrl().SpreadSheet.AfterSort += creatorHandlerOnSort;
        }

        /// <summary>
        /// Records which rows take an enum editor in column 1 and enables or disables the box on
        /// each row to match. The edit-start handler in CreateEnumBoxesInCells uses these indexes
        /// to choose the choice list.
        /// </summary>
        public void ResetEnumBoxes()
        {
            var matrix = GetSpreadSheetCtrl().GetCellsMatrix();

            // The enum editor's text is cleared and applied before the rows are reclassified, so a
            // value typed for an old row index is not carried to a different row.
            GetSpreadSheetCtrl().GetCellEnumBox().editableTextBox.Text = "";
            GetSpreadSheetCtrl().ApplyChanges();

            if (content.IsWelriLor)
            {
                // New lists are created on each reset, so indexes from before an expand, collapse
                // or sort are dropped.
                battingOrderIdx = new List<int>();
                assetResolutionOptionsIdx = new List<int>();

                // An empty matrix, or a null first row, leaves both lists empty and no cell is
                // changed.
                if (matrix.Count > 0 && matrix[0] != null)
                {
                    for (int i = 0; i < matrix.Count(); i++)
                    {
                        // The first-cell name decides the row's kind; each row that is neither of
                        // the two names has its enum box disabled.
                        if (matrix[i][0].Text == "battingOrder")
                        {
                            battingOrderIdx.Add(i);
                            GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetEnumBoxEnableToCell(i, 1, CellMetric.EnumBoxEnabledValues_Cell.Editable);
                        }
                        else if (matrix[i][0].Text == "assetResolutionOption")
                        {
                            assetResolutionOptionsIdx.Add(i);
                            GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetEnumBoxEnableToCell(i, 1, CellMetric.EnumBoxEnabledValues_Cell.Editable);
                        }
                        else
                            GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetEnumBoxEnableToCell(i, 1, CellMetric.EnumBoxEnabledValues_Cell.Disabled);
                    }
                }
            }
            else
            {
                // Outside WelriLor content, no row gets an enum box, and the index lists are left
                // as they were.
                for (int i = 0; i < matrix.Count(); i++)
                    GetSpreadSheetCtrl().SpreadSheet.MetricCells.SetEnumBoxEnableToCell(i, 1, CellMetric.EnumBoxEnabledValues_Cell.Disabled);
            };

            // Quoting is turned off for the two XSLT source and receiver types; this method never
            // sets it back to true.
            if (type == EShapeTypes.SubType.xXSLTSource || type == EShapeTypes.SubType.xXSLTReceiver)
                 GetSpreadSheetCtrl().GetCellEnumBox().UseQuotes = false;
        }


        partial class Drawer : BaseDrawer
        {
            /// <summary>
            /// Renders the parent shape using the brushes, pens and typeface that come from
            /// BaseDrawer.
            /// </summary>
            public Drawer(Shape sh) : base(sh) { }

            /// <summary>
            /// Builds everything in a separate DrawingVisual and then draws it onto the supplied
            /// context. The order sets the layering: body, header, icon, close cross, help mark,
            /// then link arrows.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // The stopwatch is reset and started so it measures only this render pass.
                sWatch.Reset();
                sWatch.Start();

                DrawingVisual drawingVisual = new DrawingVisual();
                // Display formatting and ClearType apply to the text drawn into this visual, such
                // as the help mark.
                TextOptions.SetTextFormattingMode(drawingVisual, TextFormattingMode.Display);
                TextOptions.SetTextRenderingMode(drawingVisual, TextRenderingMode.ClearType);
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    // The body spans the shape's full size, one unit wider than its width, and the
                    // header band covers the top 20 units.
                    dc.DrawRectangle(brush_bg, pen_border, new Rect(new Point(0, 0), new Point(parent.width + 1, parent.height)));
                    dc.DrawRectangle(brush_bg_header, pen_border, new Rect(new Point(0, 0), new Point(parent.width + 1, 20)));

                    // draw icon
                    bool iconDrawn = parent.header_icon != null;
                    if (iconDrawn)
                    {
                        // An icon whose Width or Height is NaN (not set) is drawn at 16 in that
                        // dimension.
                        double w = double.IsNaN(parent.header_icon.Width) ? 16 : parent.header_icon.Width;
                        double h = double.IsNaN(parent.header_icon.Height) ? 16 : parent.header_icon.Height;
                        // The icon source is cast to BitmapImage before drawing, and it is placed
                        // at a small inset from the header's top-left corner.
                        dc.DrawImage(parent.header_icon.Source as BitmapImage, new Rect(3.5, 2.5, w, h));
                    }

                    // draw close button
                    if (parent.type != EShapeTypes.SubType.xTranslatorJoinDataSet && 
                        parent.type != EShapeTypes.SubType.xTranslatorJoinKeys && 
                        parent.type != EShapeTypes.SubType.xTranslatorJoinResult &&
                        parent.type != EShapeTypes.SubType.xIncludeInterfaceIn &&
                        parent.type != EShapeTypes.SubType.xIncludeInterfaceOut &&
                        parent.AllowDelete)
                    {
                        // The cross is placed 11.5 units in from the right edge and 10 units down,
                        // which is the middle of the 20-unit header; it is drawn only for
                        // deletable shapes outside the five listed types.
                        double dx = parent.width - 11.5;
                        double dy = 10.0;

                        DrawingVisual visual = CreateCross(dx, dy);
                        dc.DrawDrawing(visual.Drawing);
                    }

                    // draw help button
                    if (!string.IsNullOrEmpty(EShapeTypes.GetHelpLink(parent)))
                    {
                        // The help mark sits 10 units further left unless the shape is one of the
                        // four XSLT types, and 1 more unless the drawer is collapsed. For example,
                        // a visible shape 200 wide that is not an XSLT type puts it at x = 200 -
                        // 25 - 10 - 1 = 164.
                        int dx = parent.type == EShapeTypes.SubType.xXSLTSource || parent.type == EShapeTypes.SubType.xXSLTReceiver || parent.type == EShapeTypes.SubType.xXSLTGeneralParams || parent.type == EShapeTypes.SubType.xXSLTExternalParams ? 0 : 10; 
                        // The mark is a 9-point "?" laid out with a fixed en-US culture, so its
                        // shape does not depend on the user's locale.
                        var helpText = new FormattedText("?", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, titleTypeFace, 9, Brushes.Black);                        
                        dc.DrawText(helpText, new Point(parent.width - 25 - dx - (this.Visibility == Visibility.Collapsed ? 0 : 1), 5.5));
                    }

                    // draw links
                    Stack<double> inLines = new Stack<double>();
                    for (int i = 0; i < parent.inSlots.Count; i++)
                    {
                        double dx = -1;
                        // Y positions are taken relative to the shape's top, because the visual is
                        // drawn in the shape's local coordinates.
                        double dy = parent.GetInPoint(parent.inSlots[i].toIDX).Y - parent.y;

                        if (!inLines.Contains(dy))
                        {
                            DrawingVisual visual = this.CreateArrow(dx, dy);
                            dc.DrawDrawing(visual.Drawing);
                            inLines.Push(dy);
                        }
                    }

                    Stack<double> outLines = new Stack<double>();
                    for (int i = 0; i < parent.outSlots.Count; i++)
                    {
                        // Outgoing arrows are drawn 6 units past the right edge, using the same
                        // one-arrow-per-height rule as the incoming ones.
                        double dx = parent.width + 6;
                        double dy = parent.GetOutPoint(parent.outSlots[i].fromIDX).Y - parent.y;

                        if (!outLines.Contains(dy))
                        {
                            DrawingVisual visual = this.CreateArrow(dx, dy);
                            dc.DrawDrawing(visual.Drawing);
                            outLines.Push(dy);
                        }
                    }
                    dc.Close();
                }

                // The half-unit translation aligns one-unit pen strokes with device pixels, and
                // Pop removes it so later drawing on this context is not shifted.
                drawingContext.PushTransform(new TranslateTransform(0.5, 0.5));
                drawingContext.DrawDrawing(drawingVisual.Drawing);
                drawingContext.Pop();

                // The elapsed time covers building the visual and drawing it onto the context.
                sWatch.Stop();
            }
        }
    }
}
