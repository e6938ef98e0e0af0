/*
 * Expands, collapses, clones and deletes schema-driven rows in the spreadsheet hosted by this
 * panel, and keeps the parent shape's slot areas and the canvas connections in step with every row
 * insert and removal. cloneNode asks for a schema response, synchronously or asynchronously, and
 * buildNode turns it into rows. closeNode removes a node's deeper rows and stores their cells in
 * collapsedCells and cacheItems, so a later expansion can restore the typed text. closeNode and
 * cloneNode set IsInExpandProcess and turn away calls while it is set; buildNode and the other
 * exit paths clear it. After rows change, connections are refreshed from expressions and the
 * canvas is redrawn.
 */
namespace CanvasLib
{
    using CanvasLib.Objects;
    using SolmeNex.Core;
    using SolmeNex.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using XSpreadSheet;
    using SolmeNex.DataExchange;
    using System.Text.RegularExpressions;
    using static ShapeGrid;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using XSpreadSheet.Grid;
    using System.Windows.Controls.Primitives;
    using XSpreadSheet.Tests;
    using System.Dynamic;
    using CanvasLib.CanvasObject;
    using static XSpreadSheet.Tests.XMLPanel;
    using static XSpreadSheet.Tests.NodeElement;
    using SolmeNex.Windows;
    using System.IO;
    using Newtonsoft.Json;
    using System.Windows.Interop;

    public partial class GridPanel: UserControl, IFixedDrawObject
    {
        #region Methods

        /// <summary>
        /// Inserts the rows of an expanded node below vm.Point.row. A cloneIdx other than 1 means
        /// the rows belong to a new clone and their paths are rewritten to it. A response that is
        /// not well-formed XML makes XDocument.Parse throw, and the empty catch takes it. The
        /// finally clause clears IsInExpandProcess on every exit, which is what ends an expansion
        /// started by cloneNode.
        /// </summary>
        void buildNode(string response, CellEditEventArgs vm, int cloneIdx = 1) {
            try {
                XDocument xmlDoc = XDocument.Parse(response);

                XMLPanel panel = new XMLPanel();
                // Each entry is one row of cells. Column 0 carries the xsdPath and xsd_element
                // that the code below reads and rewrites.
                List<List<DataCell>> srcPanel = panel.getPanel(response, vm.cellSettings.XSD_settings.Path, PanelDataTypes.Schema, false, false);

                // check that we need to create a clone
                if (cloneIdx != 1) {
                    // Keeps the path up to and including its last '[' and appends the clone index,
                    // e.g. "/a/b[1]" with cloneIdx 3 gives "/a/b[" + "3]" = "/a/b[3]".
                    string targetPath = vm.cellSettings.XSD_settings.Path.Substring(0, vm.cellSettings.XSD_settings.Path.LastIndexOf('[') + 1) + cloneIdx + "]";
                    srcPanel.ForEach(i => {
                        // Replace rewrites every occurrence of the source path, so a child
                        // "/a/b[1]/c" becomes "/a/b[3]/c" in both the displayed path and the
                        // element path.
                        i[0].xsdPath = i[0].xsdPath.Replace(vm.cellSettings.XSD_settings.Path, targetPath);
                        i[0].xsd_element.Path = i[0].xsd_element.Path.Replace(vm.cellSettings.XSD_settings.Path, targetPath);
                        // Every non-Element row of a clone is retyped as DefaultValue, in both the
                        // cell and its element.
                        if (i[0].xsd_element.Type != NodeType.Element) {
                            i[0].xsdType = NodeType.DefaultValue;
                            i[0].xsd_element.Type = NodeType.DefaultValue;
                        }
                    });
                } else {
                    // if exists duplicated path rename it to DefaultValue type (it allows to create some child not confusing them)
                    if (Regex.Matches(vm.cellSettings.XSD_settings.Path, @"(?<=\[)\d+(?=\])").Cast<Match>().Any(i => int.Parse(i.Value) > 1)) {
                        // Reached when some bracket index in the node path is above 1, e.g.
                        // "/a[2]/b[1]". Rows under such a repeated path get the same DefaultValue
                        // retyping as clone rows.
                        srcPanel.ForEach(i => {
                            if (i[0].xsd_element.Type != NodeType.Element) {
                                i[0].xsdType = NodeType.DefaultValue;
                                i[0].xsd_element.Type = NodeType.DefaultValue;
                            }
                        });
                    }
                }

				// Walks backwards and stops before index 0, so srcPanel[0] is never inserted. Each
				// row goes in at vm.Point.row + 1, so inserting 3, then 2, then 1 leaves them in
				// the order 1, 2, 3 below the node.
				for (int i = srcPanel.Count - 1; i > 0; i--) {
                    // Text saved when this path was collapsed is copied back column by column,
                    // bounded by both row lengths. The entry is then removed so it is applied only
                    // once.
                    if (collapsedCells != null && srcPanel[i].Count > 0 && collapsedCells.ContainsKey(srcPanel[i][0].xsd_element.Path)) {
                        for (int j = 0; j < srcPanel[i].Count; j++) {
                            if (srcPanel[i].Count > j && collapsedCells[srcPanel[i][0].xsd_element.Path].Count > j)
                                srcPanel[i][j].Text = collapsedCells[srcPanel[i][0].xsd_element.Path][j].Text;
                        }
                        collapsedCells.Remove(srcPanel[i][0].xsd_element.Path);
                    }
                    (Content as XSpreadSheetCtrl).SpreadSheet.InsertRow(vm.Point.row + 1, srcPanel[i]);                    
                    // A slot is inserted at the same index as the row, which keeps slot areas
                    // aligned with rows. A direction of 0 picks INPUT and anything else picks
                    // OUTPUT.
                    ParentShape.InsertSlotBefore(vm.Point.row + 1, direction == 0 ? DrawSlotArea.slot_direction_e.INPUT : DrawSlotArea.slot_direction_e.OUTPUT);
				}

                // Marks the node as expanded. closeNode resets it to 0, and cloneNode opens an
                // Element whose value is 0 instead of cloning it.
                vm.cellSettings.XSD_settings.Used = 1;
                
                if (!string.IsNullOrEmpty(vm.cellSettings.XSD_settings.Path)) {
                    // Takes the first cache key that is a prefix of the node path. If an entry
                    // holds the node's own row, the new rows are spliced in after that row.
                    // Otherwise the rows are stored under the node path, unless that key already
                    // exists. XRWRoot rows are left out in both cases.
                    var cached = cacheItems.FirstOrDefault(x => vm.cellSettings.XSD_settings.Path.StartsWith(x.Key));

                    if (cached.Key != null && cached.Value != null) {
                        var foundEle = cached.Value.FirstOrDefault(x => x[0].xsdPath == vm.cellSettings.XSD_settings.Path);

                        if (foundEle != null) {
                            // Inserting the reversed rows, each at the position just after
                            // foundEle, leaves them in their original order after that row.
                            foreach (var item in srcPanel.Where(i => i[0].xsd_element.Name != "XRWRoot").Reverse()) {
                                cached.Value.Insert(cached.Value.IndexOf(foundEle) + 1, item);
                            }
                        }
                    } else {
                        if (!cacheItems.ContainsKey(vm.cellSettings.XSD_settings.Path)) {
                            cacheItems.Add(vm.cellSettings.XSD_settings.Path, srcPanel.Where(i => i[0].xsd_element.Name != "XRWRoot").ToList());
                        }
                    }
                }

                // Connections are refreshed first, then an end-of-scroll event at offset 0 runs
                // the scroll handling for the new row set, and finally the canvas redraws.
                RefreshConnectionsByExpression();

                OnScroll(this, new ScrollEventArgs(ScrollEventType.EndScroll, 0));

                (ParentShape.ctx as IDrawingCanvas).Refresh();
                // Raised only when a handler is attached, and only after the rows, connections and
                // canvas are updated.
                if(this.OnNodeExpanded != null)
                    this.OnNodeExpanded(this, new RoutedEventArgs());
            }
            catch {
			} 
            finally {
                IsInExpandProcess = false;
            }
        }

        /// <summary>
        /// Adds the repeat toggle only for OUT-direction panels on an xSource shape, and only when
        /// numMI is not negative. The click handler reads the event args back from the clicked
        /// item's Tag, so numMI must be the index at which the new item lands. Any failure while
        /// adding the item is swallowed and leaves the menu as it is.
        /// </summary>
        private void SetMenuItemForRepeat(ref ContextMenu contextMenu, CellEditEventArgs e, int numMI = 0) {
            if(direction == x_content_direction.OUT && ParentShape.type == EShapeTypes.SubType.xSource && numMI > -1) {
                try {
                    MenuItem newItem = new MenuItem() { Header = "Set Repeat/Unset Repeat" };
                    newItem.Click += (dispatcher, ev) => {
                        SetUnsetRepeat((dispatcher as MenuItem).Tag as CellEditEventArgs);
                    };

                    contextMenu.Items.Add(newItem);
                    contextMenu.PlacementTarget = this;
                    contextMenu.Placement = PlacementMode.MousePoint;
                    (contextMenu.Items[numMI] as MenuItem).Tag = e;
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Flips the repeat flag held for column 0 of the row and redraws the sheet so the change
        /// shows.
        /// </summary>
        private void SetUnsetRepeat(CellEditEventArgs vm) {
            var isRepeat = (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.GetIsRepeat(vm.Point.row,0);
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetIsRepeat(vm.Point.row, 0, !isRepeat);
            (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
        }

        /// <summary>
        /// Reloads base data with nodes expanded. The collapsed-cell cache is cleared because its
        /// rows no longer match the fresh data. The sheet is refilled using the current column
        /// limit, and the row count equals the data count.
        /// </summary>
        public void RefreshGrid() {
            var srcPanel = GetBaseData(doExpandNodes: true);
            collapsedCells.Clear();
            (Content as XSpreadSheetCtrl).SpreadSheet.FetchSpreadSheet(srcPanel, (Content as XSpreadSheetCtrl).SpreadSheet.MetricCols.Limit, srcPanel.Count);
            UpdateFiltersState();
        }

        /// <summary>
        /// Collapses a node by removing every following row that is deeper than it. Removal always
        /// happens at vm.Point.row + 1, because the rows below move up after each removal. The loop
        /// stops at the first row at the same or a shallower depth, or at the end of the sheet.
        /// </summary>
        void closeNode(CellEditEventArgs vm)
        {
            if (ParentShape.IsReadOnly) return;
            if (IsInExpandProcess) return;
            IsInExpandProcess = true;

            try
            {
                var removingRowsIndex = new List<int>();
                int iterShifter = 0;
                CellInfo target = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(0, vm.Point.row + 1);

                List<List<DataCell>> insertingItems = new List<List<DataCell>>();

                // GetCellFromMatrix is read again after each removal, so target is always the row
                // that now sits just below the node.
                while (target != null && target.Settings.XML_deep > vm.cellSettings.XML_deep)
                {
                    #region dataCache

                    // store collapsing condition
                    if (collapsedCells != null && target.Settings.XSD_settings != null) {
                        string _path = target.Settings.XSD_settings.Path;
                        // The cells of the row about to be removed are kept in insertingItems for
                        // cacheItems. They are also stored in collapsedCells under the row's path,
                        // replacing any earlier entry, so buildNode can restore their text.
                        List<DataCell> _content = (Content as XSpreadSheetCtrl).GetCellsMatrix()[vm.Point.row + 1];
                        if (_content != null)
                            insertingItems.Add(_content);
                        if (!string.IsNullOrEmpty(_path)) {
                            // if the collapsed cells container does not contain the element, it is needed to cache them
                            if (collapsedCells.ContainsKey(_path))
                                collapsedCells[_path] = _content;
                            else collapsedCells.Add(_path, _content);
                        }
                    }
                    #endregion      // close #dataCache
                    (Content as XSpreadSheetCtrl).SpreadSheet.RemoveRow(vm.Point.row + 1);
                    // The slot area at the same index goes with the row, so later slots keep
                    // matching their rows.
                    ParentShape.RemoveSlotArea(vm.Point.row + 1, direction == 0 ? DrawSlotArea.slot_direction_e.INPUT : DrawSlotArea.slot_direction_e.OUTPUT);
                    target = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(0, vm.Point.row + 1);

                    // Records the row's index before any removal. The node is at row 5 with three
                    // children: removals all happen at 6, and iterShifter turns them into 6, 7 and
                    // 8.
                    removingRowsIndex.Add(vm.Point.row + 1 + iterShifter);
                    iterShifter++;
                }

                vm.cellSettings.XSD_settings.Used = 0;

                // The removed rows replace the node's cache entry, which buildNode later extends
                // when it finds the node row in it.
                if (!string.IsNullOrEmpty(vm.cellSettings.XSD_settings.Path) && insertingItems.Count > 0)
                    cacheItems[vm.cellSettings.XSD_settings.Path] = insertingItems;

				// Destroys the connections of this shape that end on a removed row, matched by the
				// pre-removal indices. j is stepped back after each destroy, so the same index is
				// read again, which is where the next connection lands if destroyConnection takes
				// this one out of conns.
				for (int j = 0; j < (ParentShape.ctx as DrawingCanvas).conns.Count; j++)
				{
					connection_t conn = (ParentShape.ctx as DrawingCanvas).conns[j];
                    if (conn.toObj == ParentShape && removingRowsIndex.Contains(conn.conn.toIDX)
                        || conn.fromObj == ParentShape && removingRowsIndex.Contains(conn.conn.fromIDX))
                    {
                        (ParentShape.ctx as DrawingCanvas).destroyConnection(conn.conn);
                        j--;
                    }
                }
                RefreshConnectionsByExpression();

                (ParentShape.ctx as IDrawingCanvas).Refresh();

                if(this.OnNodeCollapsed != null)
                    this.OnNodeCollapsed(this, new RoutedEventArgs());

			}
            finally
            {
                IsInExpandProcess = false;
            }
        }

        /// <summary>
        /// Adds the next sibling of a repeatable node. An Element that is not yet expanded is
        /// opened through openNode instead. A path without '[' cannot be numbered, so it is
        /// ignored.
        /// </summary>
        void cloneNode(CellEditEventArgs vm, bool async = true) {
            if (IsInExpandProcess) return;
            if (ParentShape.IsReadOnly) return;

            if(vm.cellSettings.XSD_settings.Used == 0 && vm.cellSettings.XSD_settings.Type == NodeType.Element) {
                openNode(vm, true);
                return;
            }

            if (vm.cellSettings.XSD_settings.Path.LastIndexOf('[') < 0) return;

            IsInExpandProcess = true;

            XSpreadSheetCtrl spreadSheet = (Content as XSpreadSheetCtrl);

            // _subXpath is the path up to its last '[', e.g. "/a/b[2]/c[3]" gives "/a/b[2]/c"; a
            // path with no '[' is turned away above, before the flag is set.
            string _subXpath = vm.cellSettings.XSD_settings.Path.Substring(0, vm.cellSettings.XSD_settings.Path.LastIndexOf('['));
            int targetIdx = 1;
            // Matches the final bracket number only when the whole path is _subXpath[n], so
            // descendant paths do not match. Example: "/a/b[2]" yields 2, giving a starting
            // targetIdx of 3.
            Regex _idxMatcher = new Regex("(?<=^" + Regex.Escape(_subXpath) + @"\[)\d+(?=\]$)");
            Match subMatch = _idxMatcher.Match(vm.cellSettings.XSD_settings.Path);

            if (subMatch.Success)
                targetIdx = int.Parse(subMatch.Value) + 1;

            // The while loop moves last_node_idx past every following row whose path starts with
            // _subXpath + "[", which covers sibling rows and their descendants. Example: node at
            // row 4 and rows 5 to 7 in that block give 8, the insertion row for the clone.
            int last_node_idx = vm.Point.row;
            var ssMatrix = (Content as XSpreadSheetCtrl).GetCellsMatrix();

            while (ssMatrix.Count > (++last_node_idx) && ssMatrix[last_node_idx][0].xsdPath.StartsWith(_subXpath + "["));

            // find the next free idx among fetched
            for (int i = 0; i < last_node_idx; i++) {
                // Raises targetIdx past any sibling index already present. Example: siblings [1],
                // [2] and [4] with [2] cloned start at 3, meet 4, and end at 5.
                subMatch = _idxMatcher.Match(ssMatrix[i][0].xsdPath);
                if (subMatch.Success) {
                    int fetchedIdx = int.Parse(subMatch.Value);
                    if (fetchedIdx >= targetIdx)
                        targetIdx = fetchedIdx + 1;
                }
            }

            // Shares the source cellSettings object, but its row is last_node_idx. buildNode
            // therefore puts the fetched children directly under the new clone row.
            CellEditEventArgs cloneArgs = new CellEditEventArgs() {
                cellSettings = vm.cellSettings,
                newValue = vm.newValue,
                oldValue = vm.oldValue,
                Point = new SPoint(vm.Point.column, last_node_idx),
                rect = vm.rect,
                result = vm.result
            };

            // Only the final bracket index is replaced, e.g. "/a/b[2]" becomes "/a/b[5]".
            string targetPath = Regex.Replace(
                vm.cellSettings.XSD_settings.Path, 
                @"(?<=\[)\d+(?=\]$)", 
                targetIdx.ToString()
            );
            List<CellInfo> newRow = new List<CellInfo>();

            // Cells are cloned, and each Settings is then replaced by the result of Copy before
            // the path is edited. The path change therefore targets the copies rather than the
            // settings the source row holds.
            for(int i = 0; i < ssMatrix[vm.Point.row].Count; i++)
                newRow.Add((CellInfo)spreadSheet.SpreadSheet[i, vm.Point.row].Clone());

            newRow.ForEach(c => c.Settings = c.Settings.Copy<CellDisplaySettings>());

            newRow[0].Settings.XSD_settings.Path = targetPath;
            if (newRow[0].Settings.XSD_settings.Type != NodeType.Element)
                newRow[0].Settings.XSD_settings.Type = NodeType.DefaultValue;

            // if target connection is source type - we must clean expression
            if (direction == x_content_direction.IN) {
                // On IN panels the clone's Expression cell starts empty instead of carrying the
                // source mapping.
                newRow[spreadSheet.SpreadSheet.GetColIdxByName("Expression")].Text = null;
            }

            // An empty row is inserted and then filled cell by cell. Its slot goes in at the same
            // index.
            spreadSheet.SpreadSheet.InsertRow(last_node_idx, null);

            for (int i = 0; i < newRow.Count; i++)
                spreadSheet.SpreadSheet[i, last_node_idx] = newRow[i];
            ParentShape.InsertSlotBefore(last_node_idx, direction == 0 ? DrawSlotArea.slot_direction_e.INPUT : DrawSlotArea.slot_direction_e.OUTPUT);

            // A non-Element clone has no children to add, so the work ends here and the flag is
            // cleared.
            if (vm.cellSettings.XSD_settings.Type != NodeType.Element) {
                IsInExpandProcess = false;
                return;
            }

            // When Min is not 0, the children already shown under the source node are copied
            // instead of being fetched. Child rows are the rows that follow whose paths start with
            // the node path. Each copy is inserted after the clone row with its own slot.
            if (vm.cellSettings.XSD_settings.Min != 0) {
                int exprIdx = spreadSheet.SpreadSheet.GetColIdxByName("Expression");
                int expandedChildrenCount = 0;

                while (ssMatrix.Count > (vm.Point.row + expandedChildrenCount + 1) && ssMatrix[vm.Point.row + expandedChildrenCount + 1][0].xsdPath.StartsWith(vm.cellSettings.XSD_settings.Path)) {
                    expandedChildrenCount++;
                    spreadSheet.SpreadSheet.InsertRow(last_node_idx + expandedChildrenCount, null);
                    ParentShape.InsertSlotBefore(last_node_idx + expandedChildrenCount, direction == 0 ? DrawSlotArea.slot_direction_e.INPUT : DrawSlotArea.slot_direction_e.OUTPUT);

                    for (int c = 0; c < ssMatrix[vm.Point.row + expandedChildrenCount].Count; c++) {
                        CellInfo _cellItem = (CellInfo)spreadSheet.SpreadSheet[c, vm.Point.row + expandedChildrenCount].Clone();
                        _cellItem.Settings = _cellItem.Settings.Copy<CellDisplaySettings>();

                        if(c == 0)
                            _cellItem.Settings.XSD_settings.Path = targetPath + _cellItem.Settings.XSD_settings.Path.TrimStart(vm.cellSettings.XSD_settings.Path);

                        if (direction == x_content_direction.IN && c == exprIdx)
                            _cellItem.Text = null;

                        spreadSheet.SpreadSheet[c, last_node_idx + expandedChildrenCount] = _cellItem;
                    }
                }

                // Cleared before the closeNode calls below, because closeNode returns at once
                // while the flag is set.
                IsInExpandProcess = false;
                
                if (expandedChildrenCount > 0) {
                    // Walks the copied children from the bottom up and collapses each optional
                    // child that is expanded (Min 0, Used 1). Collapsing removes only rows below
                    // k, so the rows still to visit keep their indices.
                    for (int k = last_node_idx + expandedChildrenCount; k > last_node_idx; k--) {
                        CellInfo _rowInfo = spreadSheet.SpreadSheet[0, k];
                        if(_rowInfo.Settings.XSD_settings.Min == 0 && _rowInfo.Settings.XSD_settings.Used == 1)
                            closeNode(new CellEditEventArgs() { Point = new SPoint(0, k), oldValue = _rowInfo.Text, cellSettings = _rowInfo.Settings });
                    }
                }
                
                return;
            }
            
            // Builds the schema request from the element's schema type plus the extra schema text
            // that the shape returns for "settingsFromTask".
            var _request = "&gettype=" + vm.cellSettings.XSD_settings.ElementSchema;
            _request += (ParentShape as ShapeGrid).getAdditionalSchema("settingsFromTask");            

            FileManager fm = new FileManager();

            // On success the callback runs buildNode on the UI thread through Dispatcher.Invoke,
            // and buildNode clears the flag. On failure a message is shown for two recognised
            // error texts, and the flag is cleared on the UI thread. An exception thrown by the
            // call itself is reported and the flag is cleared here.
            if (async) {
                try {
                    fm.WelriLorRequestAsync(new Action<WSWelriLorAnsw, string>((res, path) => {
                        if (!res.isNegative) {
                            this.Dispatcher.Invoke(new Action(() => {
                                buildNode(res.message, cloneArgs, targetIdx);
                            }), DispatcherPriority.Normal);
                        } else {
                            if (res.message.Contains("mcreader process"))
                                MessageBox.Show(string.Format(ErrorInfo.getInstance().GetExceptionMessage(38), ZenraRel.GetHost()), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            else if (res.message.Contains("No stream with name 'eagle_iws"))
                                MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(14), ZenraRel.GetHost()), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            this.Dispatcher.Invoke(new Action(() => {
                                IsInExpandProcess = false;
                            }), DispatcherPriority.Normal);
                        }
                    }), _request, true);
                }
                catch (Exception e) {
                    Utils.ReportException(e);
                    IsInExpandProcess = false;
                }
            }

            #region sync
            else {
                // The synchronous path runs buildNode on this thread. The flag is cleared
                // afterwards even if the request throws.
                try {
                    FileManager.FileInfo response = fm.WelriLorRequest(_request, true, "GET");
                    buildNode(response.FileData, cloneArgs, targetIdx);
                }
                catch {
                }

                IsInExpandProcess = false;
            }
            #endregion    // close sync
        }        

        /// <summary>
        /// Removes one numbered clone and renumbers the later siblings. For the only clone it
        /// collapses the node instead. The path must contain '['. cloneIdx is taken from the final
        /// bracket, and origPath is the path before that bracket.
        /// </summary>
        void deleteNode(CellEditEventArgs vm) {
            if (ParentShape.IsReadOnly) return;
            if (IsInExpandProcess) return;

            if (vm.cellSettings.XSD_settings.Path == null || !vm.cellSettings.XSD_settings.Path.Contains('['))
                return;

            XSpreadSheetCtrl spreadSheet = (Content as XSpreadSheetCtrl);
            int cloneIdx = 1;

            Match subMatch = Regex.Match(vm.cellSettings.XSD_settings.Path, @"(?<=\[)\d+(?=\]$)");

            if (subMatch.Success)
                cloneIdx = int.Parse(subMatch.Value);

            string origPath = vm.cellSettings.XSD_settings.Path.Substring(0, vm.cellSettings.XSD_settings.Path.LastIndexOf('['));
            bool isMaxClone = true;

            #region find max clone idx
            // Finds out whether any later row, outside this node's subtree, matches origPath[n].
            // Example: deleting "/a/b[2]" while "/a/b[3]" follows makes isMaxClone false.
            for (int i = vm.Point.row + 1; i <= spreadSheet.SpreadSheet.MaxCell.row; i++) {
                if (!spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path.StartsWith(vm.cellSettings.XSD_settings.Path)
                    && Regex.IsMatch(spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path, @"^" + Regex.Escape(origPath) + @"\[\d+\]")) {
                    isMaxClone = false;
                    break;
                }
            }
            #endregion      // find max clone idx

            #region deactivating an optional node
            // The last remaining clone of a required node (Min not 0) is kept, and nothing
            // changes.
            if (isMaxClone && vm.cellSettings.XSD_settings.Min != 0)
                return;
            #endregion      // deactivating an optional node
            
            #region removing node
            // Clears column 1 of every row in the deleted subtree. Rows under a higher sibling
            // index are renumbered down by one so the indices stay contiguous. Rows of the deleted
            // clone are either collapsed through closeNode or removed, with i stepped back so the
            // row that moves up is checked too.
            for (int i = vm.Point.row; i <= spreadSheet.SpreadSheet.MaxCell.row; i++) {

                // if there is an opened child node - close it
                if (spreadSheet.SpreadSheet[0, i].Settings.XSD_settings != null
                    && spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path != null) {

                    string path = spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path;

                    if (path.StartsWith(vm.cellSettings.XSD_settings.Path)) {
                        spreadSheet.SpreadSheet[1, i].Text = null;
                    }
                    // update current child indexes
                    if (path.StartsWith(origPath)) {
                        // Reads the first bracket number after origPath. Example: origPath "/a/b"
                        // and path "/a/b[3]/c[1]" give 3; when the deleted clone is 2, the path is
                        // rewritten to "/a/b[2]/c[1]".
                        int cellElementIdx = int.Parse(
                            Regex.Match(
                                path.TrimStart(origPath),
                                @"(?<=\[)\d+(?=\])"
                            ).Value
                        );

                        if(cellElementIdx > cloneIdx)
                            spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path = 
                                origPath + "[" + (cellElementIdx - 1)
                                + spreadSheet.SpreadSheet[0, i].Settings.XSD_settings.Path.TrimStart(origPath + "[" + cellElementIdx);
                        else if (cellElementIdx == cloneIdx && path.StartsWith(vm.cellSettings.XSD_settings.Path)) {
                            // Used when the deleted node is [1] and no later sibling exists.
                            // closeNode removes its descendant rows but keeps the node row itself.
                            if (cloneIdx == 1 && isMaxClone)
                                closeNode(vm);
                            else {
                                spreadSheet.SpreadSheet.RemoveRow(i);
                                ParentShape.RemoveSlotArea(i, direction == 0 ? DrawSlotArea.slot_direction_e.INPUT : DrawSlotArea.slot_direction_e.OUTPUT);
                                i--;
                            }

                            // remove a cached information about collapsed subitems
                            collapsedCells = collapsedCells
                                    .Where(x => !x.Key.StartsWith(vm.cellSettings.XSD_settings.Path))
                                    .ToDictionary(x => x.Key, x => x.Value);

                            // Cached expansions under the deleted path are dropped, so they cannot
                            // be restored into a renumbered sibling.
                            cacheItems = cacheItems
                                .Where(x => !x.Key.StartsWith(vm.cellSettings.XSD_settings.Path))
                                .ToDictionary(x => x.Key, x => x.Value);
                        }
                    }
                }
            }
            #endregion      // removing node

            #region removing connections of removed node

            // Destroys every connection that touches this shape, not only those of the removed
            // rows. Connections are then refreshed by RefreshConnectionsByExpression below. The
            // index is stepped back after each destroy, as in closeNode.
            for (int i = 0; i < (ParentShape.ctx as DrawingCanvas).conns.Count; i++) {
				connection_t conn = (ParentShape.ctx as DrawingCanvas).conns[i];
				if (conn.toObj == ParentShape || conn.fromObj == ParentShape) {
					(ParentShape.ctx as DrawingCanvas).destroyConnection(conn.conn);
					i--;
				}
			}
            #endregion      // removing connections of removed node

            spreadSheet.SpreadSheet.InvalidateVisual();
            
            RefreshConnectionsByExpression();
            RefreshCellsColoringInGrid();
            (ParentShape.ctx as IDrawingCanvas).Refresh();

            if (this.OnNodeCollapsed != null)
                this.OnNodeCollapsed(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Scrolls to the first row that is not hidden. If every row is hidden, nothing scrolls.
        /// </summary>
        public void ResetScroll() {
            for(int i = 0; i <= (Content as XSpreadSheetCtrl).SpreadSheet.MaxCell.row; i++) {
                if(!(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(i)) {
                    (Content as XSpreadSheetCtrl).SpreadSheet.ScrollToRow(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Switches the counterpart grid to the same tab: a source panel looks for target shapes,
        /// and any other panel looks for xXSLTSource shapes. Only the first grid whose tab differs
        /// is changed. It is removed from and re-added to the shapes list, which moves it to the
        /// end, and the loop breaks at once because the list changed during enumeration.
        /// </summary>
        void SelectOverlayTab(string tabUID) {
            EShapeTypes.SubType shapeType = ParentShape.type == EShapeTypes.SubType.xXSLTSource ? EShapeTypes.SubType.xXSLTTarget : EShapeTypes.SubType.xXSLTSource;
            List<Shape> allShapes = (ParentShape.ctx as IDrawingCanvas).shapes;

            foreach (Shape s in allShapes) {
                if(s is ShapeGrid && (s as ShapeGrid).type == shapeType) {
                    if(((s as ShapeGrid).content.Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Uid != tabUID) {
                        (ParentShape.ctx as IDrawingCanvas).shapes.Remove(s);

                        ((s as ShapeGrid).content.Content as XSpreadSheetCtrl).GridTabPanel.SelectByUid(tabUID);

                        (ParentShape.ctx as IDrawingCanvas).shapes.Add(s);

                        break;
                    }
                }
            }
            (ParentShape.ctx as IDrawingCanvas).Refresh();
        }

        /// <summary>
        /// Refills the sheet from GetCurrentMatrix, which is called on each use. The column count
        /// is taken from row 0, so the matrix must have at least one row. XPath worksheets get
        /// sorting disabled on every column. Connections, slot alignment and coloring are then
        /// updated, and the canvas refresh can be skipped through refresh.
        /// </summary>
        void SetAndUpdateMatrix(bool refresh = true) {
            (Content as XSpreadSheetCtrl).SpreadSheet.FetchSpreadSheet(GetCurrentMatrix(), GetCurrentMatrix()[0].Count, GetCurrentMatrix().Count);
            if(GetTypeWorkSheet() == WorkSheetRestriction.XPath) {
                for(int i = 0; i < GetCurrentMatrix()[0].Count; i++) {
                    (Content as XSpreadSheetCtrl).SpreadSheet.DisableSort(i);
                }
            }

            RefreshConnectionsByExpression();

            ParentShape.AlignSlots();

            RefreshCellsColoringInGrid();
            if (refresh)
                (ParentShape.ctx as IDrawingCanvas).Refresh();
            (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
        }

        #endregion Methods
    }
}
