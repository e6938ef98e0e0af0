/*
 * Canvas plugin for translator-join shapes: it hooks grid events, decides which connections are
 * allowed and rebuilds a result grid from two data sets. Cell edits, node collapses and title
 * changes on data-set grids all call doJoin, which restarts a 0.2 s DispatcherTimer, so a burst of
 * edits leads to one join when the timer ticks. The join flattens each data set's tree into
 * six-cell rows with serialized settings and appends the second set after the first. It then
 * copies the join and exclude values from matching existing result rows, highlights excluded rows
 * and writes the rows back. Events only fire for shapes that were first passed to processShape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CanvasLib.CanvasObject;
using SolmeNex.Core;
using XSpreadSheet;
using SolmeNex.Serialization;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace CanvasLib.DrawingCanvasPlugins {
    internal class TranslatorJoinPlugin : IDCPlugin
    {
        /// <summary>
        /// Debounce timer, created on the first doJoin call and reused for every later one.
        /// </summary>
        DispatcherTimer dt;
        DrawingCanvas canvas = null;

        /// <summary>
        /// Highlight brush for rows marked "Exclude"; it is frozen in the constructor so the same
        /// instance can be shared by many rows.
        /// </summary>
        Brush hi_bg = Brushes.Transparent;

        public TranslatorJoinPlugin(DrawingCanvas canvas) {
            this.canvas = canvas;
            hi_bg = new BrushConverter().ConvertFromString("#33FF0000") as SolidColorBrush;
            hi_bg.Freeze();
        }


        /// <summary>
        /// Data-set grids get three handlers that all lead to a rejoin. The result grid gets only
        /// the handler that recolors a row when its exclude cell changes.
        /// </summary>
        public void processShape(Shape sh)
        {
            if (sh.type == EShapeTypes.SubType.xTranslatorJoinDataSet) {
                var gr = sh as ShapeGrid;
                (gr.content.Content as XSpreadSheetCtrl).SpreadSheet.BeforeCellValueChange += SpreadSheet_OnCellValueChange;
                gr.content.OnNodeCollapsed += content_OnNodeCollapsed;
                gr.PropertyChanged += shapegrid_PropertyChanged;
            }
            if (sh.type == EShapeTypes.SubType.xTranslatorJoinResult) {
                var gr = sh as ShapeGrid;
                (gr.content.Content as XSpreadSheetCtrl).SpreadSheet.BeforeCellValueChange += Result_OnCellValueChange;
            }
        }

        /// <summary>
        /// Registering allowable connections
        /// </summary>
        /// <param name="from">Source Shape</param>
        /// <param name="to">Target Shape</param>
        /// <param name="fromIdx">Connector of Source Shape</param>
        /// <param name="toIdx">Connector of Target Shape</param>
        /// <returns>Allowable or Not</returns>
        public bool isConnectionValid(DrawObject from, DrawObject to, int fromIdx = 0, int toIdx = 0) {
            var sh1 = from as Shape;
            var sh2 = to as Shape;
            // A connection is always allowed when either end is not a Shape.
            if (sh1 == null || sh2 == null) return true;
            // The result shape can never be the target of a connection.
            if (sh2.type == EShapeTypes.SubType.xTranslatorJoinResult) return false;
            if (sh2.type == EShapeTypes.SubType.xTranslatorJoinKeys) {
                // A data set may only connect to the keys shape whose ConditionExpression holds
                // that data set's UID. If no such keys shape exists, t is null and the connection
                // is refused. SingleOrDefault throws if more than one keys shape matches.
                if (sh1.type == EShapeTypes.SubType.xTranslatorJoinDataSet) {
                    // Check for duplicate
                    var t = canvas.shapes.SingleOrDefault(i => (i.type == EShapeTypes.SubType.xTranslatorJoinKeys) &&
                    (i.ConditionExpression == (sh1 as ShapeGrid).UID));
                    if (t != sh2) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Treatment of manual connection 
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <param name="fromIdx"></param>
        /// <param name="toIdx"></param>
        /// <param name="newex"></param>
        /// <returns>Connection is valid or Not</returns>
        public bool OnManualConnect(DrawObject s1, DrawObject s2, int fromIdx = 0, int toIdx = 0,  string newex = "")
        {
           // This only handles join-to-join connections where the target is a ShapeGridLookup and
           // a non-empty expression is given; every other case returns false.
           if ((s1 as Shape).type == EShapeTypes.SubType.xTranslatorJoin &&
               (s2 as Shape).type == EShapeTypes.SubType.xTranslatorJoin) {
                   if ((s2 is ShapeGridLookup) && !string.IsNullOrEmpty(newex)) {
                       var  inf = (s2 as ShapeGridLookup).content.GetInField(toIdx);
                       if (inf != null) {
                           // If the target input field already holds more than one entry and entry
                           // 1 differs from the new expression, the user is asked first. Answering
                           // No returns true and leaves everything unchanged.
                           if ((inf.Count > 1) && inf.ContainsKey(1) && inf[1] != newex)
                               if (MessageBox.Show(ErrorInfo.getInstance().GetErrorMessage(17), "", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                   MessageBoxResult.No) return true; // Skip next actions
                           (s2 as ShapeGridLookup).content.SetExpression(newex,toIdx);
                           canvas.connect(s1, s2, fromIdx, toIdx, false,true);

                           // Save for undo
                           canvas.SaveState();

                           updateJoins(s1 as ShapeGridLookup,s2 as ShapeGridLookup, fromIdx, toIdx);
                           return true;
                       }
                   }
               }
           return false;
        }

        /// <summary>
        /// Send command to DataSetEditor to update cascaded editors
        /// </summary>
        /// <param name="from">Source shape</param>
        /// <param name="to">Target shape</param>
        /// <param name="fromIdx">Connector of Source Shape</param>
        /// <param name="toIdx">Connector of Target Shape</param>
        void updateJoins(ShapeGridLookup from, ShapeGridLookup to, int fromIdx = 0, int toIdx = 0) {
            // Hands both shapes and connector indexes to the canvas's myws object under the
            // "updateCascadeJoinShapes" method name.
            canvas.myws.callMethod("updateCascadeJoinShapes", from,to,fromIdx, toIdx);
        }

        void content_OnNodeCollapsed(object sender, RoutedEventArgs e) {
            doJoin();
        }

        void SpreadSheet_OnCellValueChange(object sender, CellValueChangeEventArgs e) {
            doJoin();
        }

        void Result_OnCellValueChange(object sender, CellValueChangeEventArgs e) {
            var sc = sender as SpreadSheetCanvas;
            // Column 5 is the exclude cell of the six-cell row layout built in
            // GetCellMatrixFromDataSet.
            if (e.Cell.column == 5) {
                if (e.newValue == "Exclude") {
                    sc.MetricRows.SetBackground(e.Cell.row, hi_bg);
                } else {
                    sc.MetricRows.SetBackground(e.Cell.row, Brushes.Transparent);
                }
            }
        }

        void shapegrid_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only a title change on a data set matters here. The keys shape that is linked to it
            // through its UID is renamed to the new title plus " keys", and then a rejoin runs.
            if ((sender as ShapeGrid).type == EShapeTypes.SubType.xTranslatorJoinDataSet && e.PropertyName == "title")
            {
                var sh = canvas.shapes.SingleOrDefault(i => (i.type == EShapeTypes.SubType.xTranslatorJoinKeys) && 
                    (i.ConditionExpression == (sender as ShapeGrid).UID));
                if (sh != null) sh.title = (sender as ShapeGrid).title + " keys";
                doJoin();
            }
        }

        /// <summary>
        /// Calls coalesce. Setting Interval on a running DispatcherTimer restarts its countdown, so
        /// edits at 0.0 s, 0.1 s and 0.15 s produce a single tick at about 0.35 s.
        /// </summary>
        void doJoin() {
            if (dt == null) {
                dt = new DispatcherTimer();
                dt.Tick += DtOnTick;
            }
            if (dt.IsEnabled) {
                dt.Interval = TimeSpan.FromSeconds(0.2);
            } else {
                dt.Interval = TimeSpan.FromSeconds(0.2);
                dt.Start();
            }
        }

        void DtOnTick(object sender, EventArgs args)
        {
            // The timer is stopped first so that each burst of calls leads to exactly one join.
            dt.Stop();
            var s = (ShapeGrid) canvas.shapes.SingleOrDefault(i => i.type == EShapeTypes.SubType.xTranslatorJoinResult);
            joinDatasets();
        }

        void joinDatasets() {
            var sets = canvas.shapes.Where(i => i.type == EShapeTypes.SubType.xTranslatorJoinDataSet).ToList();
            // The join runs only when exactly two data sets are on the canvas; with any other
            // count the result grid is left untouched.
            if (sets.Count != 2) return;
            var resDS1 = GetCellMatrixFromDataSet((sets[0] as ShapeGrid), 0);
            var resDS2 = GetCellMatrixFromDataSet((sets[1] as ShapeGrid), 1);

            var resGrid = (ShapeGrid) canvas.shapes.SingleOrDefault(i => i.type == EShapeTypes.SubType.xTranslatorJoinResult);

            // The second set's rows are appended after the first set's, so result row i is
            // data-set row i of this combined list.
            resDS1.AddRange(resDS2);
            fillResult(resGrid, resDS1);

        
        }

        /// <summary>
        /// For each new row, this finds an existing result row with the same UID and XMLPATH and
        /// copies its join (3) and exclude (5) cells. This keeps user edits when the grid is
        /// rebuilt. Row backgrounds are set by position in listDS.
        /// </summary>
        void fillResult(ShapeGrid resGrid, List<List<DataCell>> listDS) {

            var dataLinesRes =  resGrid.content.GetBaseData(); // Result dataset
            // Filtering attributes - only with source and join
            var dataLinesResFiltered = dataLinesRes.Where(r => !string.IsNullOrEmpty(r[3].Text) ||
                                                                 !string.IsNullOrEmpty(r[5].Text)).ToList();
     
            for (var i = 0; i < listDS.Count; i++) {
                List<DataCell> keepJoinFields = null;
                if (dataLinesResFiltered.Count > 0) {
                    Dictionary<string, string> sett = new Dictionary<string, string>();
                    // These defaults are used when the new row has no settings text.
                    string uid = "-667";
                    string xpath = "_empty_";
                    if (!string.IsNullOrEmpty(listDS[i][2].Text)) {
                        sett = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(listDS[i][2].Text);
                        if (sett.ContainsKey("UID"))
                            uid = sett["UID"];
                        if (sett.ContainsKey("XMLPATH"))
                            xpath = sett["XMLPATH"];
                    }
                    // Looking for equal result line
                    foreach (var setting in dataLinesResFiltered) {
                        sett = new Dictionary<string, string>();
                        if (!string.IsNullOrEmpty(setting[2].Text)) {
                            sett = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(setting[2].Text);
                        }
                        // Result rows without settings are skipped. The first row whose UID and
                        // XMLPATH both match wins.
                        if (sett.Count == 0) continue;
                        var u2 = sett["UID"];
                        if (uid == u2) {
                            if (xpath == sett["XMLPATH"]) {
                                keepJoinFields = setting;
                                break;
                            }
                        }
                    }
                }
                // Values are copied only when the matched row has a join or an exclude value, so
                // an empty match never blanks the new row's own join cell.
                if (keepJoinFields != null && keepJoinFields.Count > 3 && (!string.IsNullOrEmpty(keepJoinFields[3].Text) || !string.IsNullOrEmpty(keepJoinFields[5].Text))) {
                    listDS[i][3].Text = keepJoinFields[3].Text;
                    listDS[i][5].Text = keepJoinFields[5].Text;
                }

                if (listDS[i][5].Text == "Exclude") {
                    (resGrid.content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(i, hi_bg);
                } else {
                    (resGrid.content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(i, Brushes.Transparent);
                }

            }
            // Reset background of excessed result rows
            for (int i = listDS.Count; i < dataLinesRes.Count; i++) {
                (resGrid.content.Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(i, Brushes.Transparent);
            }

            // The combined, updated rows replace the result grid's content.
            resGrid.content.ComposeByCells(listDS,false);
        }

        /// <summary>
        /// Walks the data set's rows in order, using each first cell's Deep value as its tree
        /// depth. A stack holds the ancestor type names. One six-cell row is emitted for each row
        /// that is not structural.
        /// </summary>
        private List<List<DataCell>> GetCellMatrixFromDataSet(ShapeGrid shg, int orderNum) {
           // The type is "STAR" unless the settings name the "XWelriLor" form, which makes it
           // "XML". Only XML data sets fill the join cell from column 3.
           var datatype = "STAR";
           if(shg.dataStore.ContainsKey("settings")) {
               var sett = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(shg.dataStore["settings"]);
               if (sett.ContainsKey("formId")) {
                   switch (sett["formId"]) {
                       case "XWelriLor" : 
                           datatype = "XML";
                           break;
                   }
               }
           }

            var resultDatasets = new List<List<DataCell>>();
           var dataLines = shg.content.GetBaseData();
           bool isRoot = true;
            var stackPath = new Stack<string>();
           int rowNumber = 1;
            Dictionary<string, string> sett2 = null;
            for (int i = 0; i < dataLines.Count; i++) {
                // Rows with fewer than two cells are skipped before the path tracking, so they
                // neither push nor pop the stack.
                if (dataLines[i].Count < 2) {
                    continue;
                }
                var deep = dataLines[i][0].Deep;
                var typeAttr = dataLines[i][0].Text;
                var descAttr = dataLines[i][1].Text;
                var dataAttr = dataLines[i].Count > 2 ? dataLines[i][2].Text : "";
                // Row 0 yields no output row and is not pushed onto the path, even when the next
                // row is deeper.
                if (i == 0) continue;
                    // Choice, ChoiceLeg and Group rows, and rows with an empty type, yield no
                    // output row. They still take part in the path tracking below.
                    if (typeAttr != "Choice" && typeAttr != "ChoiceLeg" && typeAttr != "Group")
                    if (!string.IsNullOrEmpty(typeAttr)) {

                        var res = new List<DataCell>(); 
                        string xmlDataPath = "";
                        // Reversing the stack gives the path from the root down. Any entry
                        // containing "Choice" or "Group" is dropped. For example, the path [Order,
                        // Choice, Item] with the type Price gives "Order\Item\Price".
                        var xmlPathLst = stackPath.Reverse().ToList();
                        for (var j = xmlPathLst.Count - 1; j >= 0; j--) {
                            if (xmlPathLst[j].IndexOf("Choice") >= 0 ||
                                xmlPathLst[j].IndexOf("ChoiceLeg") >= 0 ||
                                xmlPathLst[j].IndexOf("Group") >= 0) {
                                    xmlPathLst.RemoveAt(j);
                                }
                        }
                        xmlDataPath = string.Join("\\", xmlPathLst) + "\\" + typeAttr; 
                        // With an empty path the join gives "\Price", and the trim reduces it to
                        // "Price".
                        xmlDataPath = xmlDataPath.Trim('\\');
                        sett2 = new Dictionary<string, string>();
                        sett2.Add("XMLPATH", xmlDataPath);
                        sett2.Add("UID", shg.UID);
                        sett2.Add("NAME", typeAttr);
                        sett2.Add("DATATYPE", datatype);
                        // For quick search in dataset - index
                        sett2.Add("IDX",i.ToString());
                        // The first cell labels the row as the data-set title, a colon and the
                        // type, for example "Orders:Price".
                        res.Add(new DataCell() { Text = shg.title + ":" + dataLines[i][0].Text });
                        res.Add(new DataCell()); // Source
                        res.Add(new DataCell() { Text = WorksheetSerializer.SerializeObject(sett2) }); // Hidden settings with datasource
                        if (datatype == "XML" && dataLines[i].Count > 3 && !string.IsNullOrEmpty(dataLines[i][3].Text)) {
                            // For XML data sets the join cell takes column 3 of the source row
                            // with every "|" removed.
                            res.Add(new DataCell() { Text = dataLines[i][3].Text.Replace("|","") });
                        } else  res.Add(new DataCell()); // Join
                        res.Add(new DataCell()); // Hidden settings for keeping values
                        res.Add(new DataCell()); // Exclude

                        resultDatasets.Add(res);
                        rowNumber++;
                    }
                // Path upkeep compares the next row's depth with this row's depth; the last row
                // has no next row and needs none.
                if (i < dataLines.Count-1) {

                    var deepNext = dataLines[i + 1][0].Deep;
                    // When the next row goes one level deeper, the current type becomes the parent
                    // of the rows that follow.
                    if (deepNext > deep) {
                        stackPath.Push(typeAttr);
                    }
                    if (deepNext < deep) {
                        int deepPath = deepNext;
                        // When the next row rises and is a ChoiceLeg, that row and its deeper
                        // children are skipped and never emitted. For example, from depth 3 with
                        // ChoiceLeg at depth 2, its child at depth 3 and then a row at depth 1, i
                        // moves past both rows and deepPath becomes 1.
                        while (i < dataLines.Count-2 && (deepPath > deepNext || dataLines[i + 1][0].Text == "ChoiceLeg")) {
                            i++;
                            deepPath = dataLines[i + 1][0].Deep;
                        }
                        deepNext = deepPath;
                        // One stack entry is popped per level climbed. In the example, depth 3 to
                        // depth 1 pops two entries; the pop is skipped when the stack is empty.
                        while (deepNext < deep) {
                            deepNext++;
                            if (stackPath.Count > 0) stackPath.Pop();
                        }
                    }
                }
            }
            return resultDatasets;
        }

    
    }
}
