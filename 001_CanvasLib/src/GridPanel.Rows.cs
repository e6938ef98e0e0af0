/*
 * Row-level helpers for a grid panel whose Content is a spreadsheet control. They read and write
 * cells by row and column, derive and store per-row aliases in column 3, insert and collect
 * extension-field rows, build data matrices that fold collapsed child rows back in, and expand
 * tree nodes either from a per-path cache or from a schema request. Every method reaches the sheet
 * by casting Content to XSpreadSheetCtrl, and most follow an edit with InvalidateVisual so the
 * grid repaints. Alias generation shares aliasesList with ClearAllAlias, and node expansion blocks
 * re-entry with IsInExpandProcess, which also switches the control's filters off and on. As the
 * getters read them, column 0 holds captions, 1 expressions, 2 values and 3 aliases.
 */
namespace CanvasLib
{
    using SolmeNex.DataExchange;
    using SolmeNex.Serialization;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    using XSpreadSheet;
    using XSpreadSheet.Grid;
    using XSpreadSheet.Tests;
    using SolmeNex.Core;

    using NodeType = XSpreadSheet.Tests.NodeElement.NodeType;
    using System.Windows.Controls.Primitives;
    using SolmeNex.Interfaces;

    using System.Windows.Threading;

    public partial class GridPanel : UserControl, IFixedDrawObject
    {
        /// <summary>
        /// Writes text into one cell. The sheet calls take the column first, then the row. With
        /// isSilent, isSetCellValueWithOutFiredEvent stays raised for the duration of the write.
        /// </summary>
        public void SetCellExpression(int rowIdx, int colIdx, string value, bool isSilent = false)
        {
            this.isSetCellValueWithOutFiredEvent = isSilent;
            // Any exception from reading or storing the cell is swallowed, so a failed write still
            // repaints the sheet and resets the flag.
            try
            {
                CellInfo cell = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(colIdx, rowIdx);
                cell.Text = value;
                (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(colIdx, rowIdx, cell);

            }
            catch
            {
            }
            (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

            // The flag is cleared whatever isSilent was, so a silent write never leaves later
            // writes silent.
            this.isSetCellValueWithOutFiredEvent = false;
        }


        /// <summary>
        /// Returns the column 0 entry of the row, or an empty string when the row has no entry
        /// there.
        /// </summary>
        internal virtual string GetRowCaption(int idx)
        {
            string retVal = "";
            SortedDictionary<int, string> row = (this.Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(idx);
            if (row.ContainsKey(0)) retVal = row[0];
            return retVal;
        }
        /// <summary>
        /// Returns the column 2 entry of the row, or an empty string when it is absent.
        /// </summary>
        internal virtual string GetRowValue(int idx)
        {
            string retVal = "";
            SortedDictionary<int, string> row = (this.Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(idx);
            if (row.ContainsKey(2)) retVal = row[2];
            return retVal;
        }

        /// <summary>
        /// Returns the column 1 entry with a single leading '=' removed. For example, '=A+B' gives
        /// 'A+B' and '==x' gives '=x'. A missing entry gives an empty string.
        /// </summary>
        internal virtual string GetRowExpression(int idx)
        {
            string retVal = "";
            SortedDictionary<int, string> row = (this.Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(idx);
            if (row.ContainsKey(1)) retVal = row[1];
            if (retVal.StartsWith("=") ) retVal = retVal.Substring(1);
            return retVal;
        }

        /// <summary>
        /// Puts one cell's text on the clipboard as plain text, wrapped in an outer c element and
        /// an r element with idx 0, on three lines. It returns false, and leaves the clipboard
        /// untouched, when the row has no entry in that column.
        /// </summary>
        internal bool CopyCellDataToClipboard(int rowIdx, int colIdx)
        {
            SortedDictionary<int, string> row = (this.Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(rowIdx);

            if (row.ContainsKey(colIdx))
            {
                StringBuilder x = new StringBuilder();
                x.AppendLine("<c>");
                x.AppendLine("<r idx=\"0\">" + row[colIdx] + "</r>");
                x.AppendLine("</c>");
                Clipboard.SetData(DataFormats.Text, x.ToString());
                return true;
            }
            else return false;

        }

        #region alias
        /// <summary>
        /// Returns a row's alias, creating it and storing it in column 3 when none is stored or
        /// when isRewrite is set. The name comes from base_value, else the caption in column 0,
        /// else the one-based row number. How the name is wrapped depends on the parent shape type.
        /// </summary>
        internal string GenerateAlias(int idx, bool isRewrite = false, string base_value = "")
        {
            string retVal = "";
            SortedDictionary<int, string> row = (this.Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(idx);
            // An existing non-empty alias is returned unchanged unless isRewrite forces a new one.
            if (!isRewrite && row.ContainsKey(3)) retVal = row[3];
            if (string.IsNullOrEmpty(retVal))
            {

                // Global-variable aliases are written to column 3 but not added to aliasesList, so
                // they take no part in the uniqueness check below. For example, caption 'Rate'
                // gives ':G_Rate_G:', and row index 4 with no caption gives ':G_5_G:'.
                if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xGlobalVarsSource)
                {
                    string newValue = "";
                    if (!string.IsNullOrEmpty(base_value)) newValue = base_value;
                    else if (row.ContainsKey(0)) newValue = row[0];
                    else newValue = (idx + 1).ToString();
                    newValue = ":G_" + newValue + "_G:";

                    (this.Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(3, idx, new CellInfo(newValue, null));
                    (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

                    retVal = newValue;

                }
                else if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xInParams)
                {
                    // Input parameter aliases are built from the caption and never stored;
                    // GetAliases and GetRowByAlias derive them the same way. A row without a
                    // caption in column 0 gets no alias.
                    if (row.ContainsKey(0)) retVal = ":param_" + row[0] + ":";
                }
                else
                {

                    // Same name choice as the global-variable branch: base_value first, then the
                    // caption, then idx + 1.
                    string newValue = !string.IsNullOrEmpty(base_value) ? base_value : row.ContainsKey(0) ? row[0] : (idx + 1).ToString();
                    // For a source shape whose task settings describe a CSV form without header
                    // rows, the name becomes a running column number instead of the caption.
                    if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xSource)
                    {
                        string task_setttings;
                        if ((ParentShape as ShapeGrid).TryToGetSettingsFromTask(out task_setttings))
                        {
                            // The task settings text is deserialized into a string map. A null
                            // result skips the CSV branch and keeps the caption-based name.
                            Dictionary<string, string> xx = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(task_setttings, true);
                            // A missing headerRowsCheck key is treated the same as 'false'.
                            if (xx != null && xx.ContainsKey("formId") && xx["formId"] == "CSVForm" && (!xx.ContainsKey("headerRowsCheck") || xx["headerRowsCheck"] == "false"))
                            {
                                // Counts the special rows above idx: rows captioned IN_MESSAGE,
                                // plus a 'CSV' caption in row 0. The counter starts at -1 so that,
                                // with no special rows, the number comes out one-based.
                                int inMessageCntr = -1;
                                SortedDictionary<int, string> fromMatrix = (Content as XSpreadSheetCtrl).SpreadSheet.GetColumnFromMatrix(0);
                                // maxNumb is one past the highest captioned row, or 0 when no row
                                // has a caption. The loop stops at the smaller of that and idx.
                                int maxNumb = fromMatrix.Keys.Count > 0 ? fromMatrix.Keys.Max() + 1 : 0;
                                for (int k = 0; k <= Math.Min(maxNumb, idx); k++)
                                {
                                    if (fromMatrix.ContainsKey(k) && (fromMatrix[k] == "IN_MESSAGE" || (k == 0 && fromMatrix[k] == "CSV")))
                                    {
                                        if (idx == k)
                                        {
                                            // The special row itself gets '|IN_MESSAGE|', or an
                                            // empty alias when it is a 'CSV' caption in row 0.
                                            // Only the non-empty alias is recorded in aliasesList.
                                            // Either one is stored and returned at once, skipping
                                            // the suffix logic.
                                            newValue = fromMatrix[k] == "IN_MESSAGE" ? "|IN_MESSAGE|" : "";
                                            if (!string.IsNullOrEmpty(newValue) && !aliasesList.Contains(newValue)) aliasesList.Add(newValue);
                                            (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(3, idx, new CellInfo(newValue, null));
                                            (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

                                            return newValue;
                                        }
                                        else inMessageCntr++;
                                    }
                                    else if (newValue == "IN_MESSAGE")
                                    {
                                        // Reached when the chosen name is IN_MESSAGE and the loop
                                        // meets a row that is not special, for example with
                                        // base_value IN_MESSAGE. The alias is stored without any
                                        // suffix check.
                                        newValue = "|" + newValue + "|";
                                        if (!aliasesList.Contains(newValue)) aliasesList.Add(newValue);
                                        (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(3, idx, new CellInfo(newValue, null));
                                        (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
                                        return newValue;
                                    }
                                }
                                // Worked example: with captions CSV, a, IN_MESSAGE, b and idx 3,
                                // rows 0 and 2 are special and the counter goes -1, 0, 1, so the
                                // name is 3 - 1 = 2. With no special rows the counter stays -1 and
                                // row idx gets idx + 1.
                                newValue = (idx - inMessageCntr).ToString();
                                // An earlier entry for this numbered alias is dropped from
                                // aliasesList first, so the number is reused instead of taking a
                                // suffix below.
                                if (aliasesList.Contains("|" + newValue + "|")) aliasesList.Remove("|" + newValue + "|");
                            }
                        }
                    }

                    // Colons and double quotes are removed from the name before wrapping, so 'x:y'
                    // becomes 'xy'.
                    newValue = newValue.Replace(":", "");
                    newValue = newValue.Replace("\"", "");
                    // On a clash the first free suffix from _1 upward is used. For example, with
                    // '|Amount|' and '|Amount_1|' taken, the result is '|Amount_2|'. The search
                    // ends at 20, so when _1 through _19 are all taken, _20 is used without a
                    // check.
                    if (aliasesList.Contains("|" + newValue + "|"))
                    {
                        int cntr = 1;
                        while (cntr < 20 && aliasesList.Contains("|" + newValue + "_" + cntr + "|"))
                        {
                            cntr++;
                        }
                        newValue = "|" + newValue + "_" + cntr + "|";
                    }
                    else newValue = "|" + newValue + "|";

                    // The new alias is recorded in aliasesList, so later calls see it as taken; it
                    // is also written to column 3 and shown.
                    aliasesList.Add(newValue);
                    (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(3, idx, new CellInfo(newValue, null));
                    (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

                    retVal = newValue;

                }

            }

            return retVal;
        }

        /// <summary>
        /// Empties aliasesList and blanks column 3 on each row up to MaxCell.row. With VisibleOnly,
        /// hidden rows are skipped and keep their alias text, even though that text is no longer in
        /// aliasesList. Each blank is written through SetCellExpression, not silently.
        /// </summary>
        internal void ClearAllAlias(bool VisibleOnly = false)
        {
            aliasesList.Clear();
            for (int i = 0; i <= (Content as XSpreadSheetCtrl).SpreadSheet.MaxCell.row; i++)
            {
                if (!VisibleOnly || !(Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.IsHidden(i)) SetCellExpression(i, 3, "");
            }
            (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
        }

        /// <summary>
        /// Returns the row index for an alias, or -1 when the alias is null or unknown.
        /// </summary>
        internal int GetRowByAlias(string p)
        {
            if (p == null) return -1;
            // ":x:" is turned into "|x|" so both spellings find the same stored alias. Input
            // parameter panels keep the colon form, which their aliases use.
            if (p.StartsWith(":") && p.EndsWith(":") && !(ParentShape != null && ParentShape.type == EShapeTypes.SubType.xInParams)) p = p.Replace(':', '|');

            // Input parameter aliases are resolved by caption: the text after ':param_', with
            // trailing colons trimmed, is looked up among the column 0 values. The result is a
            // position in that list of values in row order. It equals the row number only when no
            // earlier row lacks a caption.
            if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xInParams && p.StartsWith(":param_"))
            {
                string sss = p.Substring(":param_".Length).TrimEnd(':');
                var x = (Content as XSpreadSheetCtrl).SpreadSheet.GetColumnFromMatrix(0);
                return x.Values.ToList<string>().IndexOf(sss);
            }
            else
            {
                // For other shapes the alias is looked up in the column 3 map built by GetAliases.
                var x = GetAliases();
                if (x.ContainsKey(p)) return x[p];
                else return -1;
            }
        }
        #endregion

        /// <summary>
        /// Takes row then column, but passes them to the sheet as column then row.
        /// </summary>
        public CellInfo GetCell(int row, int col)
        {
            return (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(col, row);
        }


        /// <summary>
        /// Получить колллекцию псевдонимов к значениям в назеваниях полей
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, int> GetAliases()
        {
            Dictionary<string, int> retV = new Dictionary<string, int>();

            // Maps each non-empty column 3 value to its row. For a duplicate alias the lowest row
            // wins, because the sorted column is read in key order. The lambda adds straight into
            // retV, so its return value is not used.
            Func<Dictionary<string, int>> getFrom3Column = () =>
            {
                SortedDictionary<int, string> fromMatrix = (Content as XSpreadSheetCtrl).SpreadSheet.GetColumnFromMatrix(3);
                foreach (var pair in fromMatrix)
                {
                    if (!string.IsNullOrEmpty(pair.Value) && !retV.ContainsKey(pair.Value))
                        retV.Add(pair.Value, pair.Key);
                }
                return retV;
            };

            // Input parameter panels build aliases from captions instead, the same way
            // GenerateAlias does. For example, caption 'id' in row 2 maps ':param_id:' to 2.
            if (ParentShape.type == EShapeTypes.SubType.xInParams)
            {
                SortedDictionary<int, string> fromMatrix = (Content as XSpreadSheetCtrl).SpreadSheet.GetColumnFromMatrix(0);
                fromMatrix.ToList().ForEach(p =>
                {
                    string val = ":param_" + p.Value + ":";
                    if (!retV.ContainsKey(val)) retV.Add(val, p.Key);
                });
            }
            else getFrom3Column();

            return retV;
        }

        /// <summary>
        /// Maps each row number, as text, to its column 1 expression, keeping the leading '=' that
        /// GetRowExpression strips. Empty cells are skipped, as are cells whose column 1 checkbox
        /// metric is NotVisible.
        /// </summary>
        public Dictionary<string, string> GetExpressions()
        {
            Dictionary<string, string> retV = new Dictionary<string, string>();
            SortedDictionary<int, string> fromMatrix = (Content as XSpreadSheetCtrl).SpreadSheet.GetColumnFromMatrix(1);

            foreach (var pair in fromMatrix)
            {
                if (!string.IsNullOrEmpty(pair.Value) && (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.IsCheckBoxEnableToCell(pair.Key,1) != CellMetric.CheckBoxEnabledValues_Cell.NotVisible)
                    retV.Add(pair.Key.ToString(), pair.Value.ToString());
            }
            return retV;
        }

        /// <summary>
        /// Sets the sheet's focus point to column 0 of the given row.
        /// </summary>
        internal void ScrollToRow(int idx)
        {
            (Content as XSpreadSheetCtrl).SpreadSheet.FocusPoint = new XSpreadSheet.Grid.SPoint(0, idx);
        }

        /// <summary>
        /// Returns the row's column-keyed map exactly as GetRowFromMatrix gives it.
        /// </summary>
        internal SortedDictionary<int, string> GetPanelElement(int idx)
        {
            return (Content as XSpreadSheetCtrl).SpreadSheet.GetRowFromMatrix(idx);

        }

        /// <summary>
        /// Builds a seven-cell row in this order: caption, value, blank, blank, type, description,
        /// blank. The three blank positions share one DataCell instance. Only the caption carries
        /// depth, path, node type and XSD counts, and only the caption and value cells get TagId
        /// 'Extension_Field'. A non-empty type gives a simple combo limited to CHAR, DATE and NUM;
        /// an empty type gives an open combo.
        /// </summary>
        List<DataCell> CreateSimpleRow(string name, int deep, string xpath, bool doChageXpath = true, NodeElement.NodeType ntype = NodeElement.NodeType.RADIOBUTTON,
                        int xsdMin = 0, int xsdUsed = 0, string value = "", string type = "", string description = "")
        {
            // With doChageXpath the name is appended as a path segment, so 'root' and 'Ext' give
            // 'root/Ext'.
            if (doChageXpath) xpath = xpath + "/" + name;
            var caption = new DataCell() { Text = name, Deep = deep, xsdPath = xpath, xsdType = ntype, xsdMin = xsdMin, xsdUsed = xsdUsed, xsd_element = new NodeElement { TagId = "Extension_Field", Path = xpath, Type = ntype, Min = xsdMin, Used = xsdUsed } };
            var v = new DataCell() { Text = value, Deep = 0, xsdPath = "", xsdType = NodeType.RADIOBUTTON, xsd_element = new NodeElement { TagId = "Extension_Field", Path = "", Type = NodeElement.NodeType.RADIOBUTTON } };
            var a = new DataCell() { Text = "", Deep = 0, xsdPath = "", xsdType = NodeType.RADIOBUTTON, xsd_element = new NodeElement { Path = "", Type = NodeElement.NodeType.RADIOBUTTON } };
            var t = string.IsNullOrEmpty(type) ? new DataCell() { Text = type, Deep = 0, xsdPath = "", xsdType = NodeType.CBOPEN, xsd_element = new NodeElement { Path = "", Type = NodeType.CBOPEN } }
                : new DataCell() { Text = type, Deep = 0, xsdPath = "", xsdType = NodeType.CBSIMPLE, xsd_element = new NodeElement { Path = "", Type = NodeType.CBSIMPLE, List = new List<string> { "CHAR", "DATE", "NUM" } } };
            var d = new DataCell() { Text = description, Deep = 0, xsdPath = "", xsdType = NodeType.CBOPEN, xsd_element = new NodeElement { Path = "", Type = NodeType.CBOPEN } };

            return new List<DataCell>() { caption, v, a, a, t, d, a };
        }

        /// <summary>
        /// Установка полей расширения и перекрывающей ящейки кторая открывает панель полей расширения
        /// </summary>
        /// <param name="extName"></param>
        /// <param name="tblName"></param>
        /// <param name="description"></param>
        public void SetExtensionFields(string extName, string tblName, string description, bool automap)
        {

            // Nothing happens without a parent shape.
            if (ParentShape != null)
            {
                string emlName = (ParentShape as ShapeGrid).TryGetWelriLorName();
                // The model name is extName with its first letter lowered, plus 'Ext'. For
                // example, 'Customer' gives 'customerExt'. An empty extName throws here.
                string modelName = extName[0].ToString().ToLower() + extName.Substring(1) + "Ext";
                Extension = new XExtension() { Name = extName, ModelName = modelName, TableName = tblName, RecordName = emlName, Description = description, isUsedAutomap = automap, MessageName = GetPanelType(false) };
                // Reads the base matrix with collapsed nodes expanded, so the record row can be
                // found and the new rows go after the last row.
                List<List<DataCell>> basePanelMatrix = GetBaseData(startFrom: -1, isDeepMatch: false, doExpandNodes: true);
                if (basePanelMatrix != null)
                {
                    int deepStart = 1;
                    string rootXpath = "";
                    // The record row is matched by caption, trimmed and compared in lower case.
                    // The extension tree then sits one level below it and extends its path.
                    // Without a match it starts at depth 1 with an empty root path.
                    List<DataCell> rec_node = basePanelMatrix.Find(t => !string.IsNullOrEmpty(t[0].Text) && t[0].Text.Trim().ToLower() == emlName.Trim().ToLower());
                    if (rec_node != null)
                    {
                        deepStart = rec_node[0].Deep + 1;
                        rootXpath = rec_node[0].xsdPath;
                    }

                    // Four rows are built, each one level deeper than the one before: extension
                    // root, model node, Group and the '[New item]' placeholder. Root and model
                    // extend their paths with their own names. Group and the placeholder keep
                    // paths under extName exactly as given.
                    List<DataCell> rootNode = CreateSimpleRow(ext_node_name, deepStart, rootXpath, true, NodeElement.NodeType.CHECKBOX, 1, 1);
                    deepStart++;
                    List<DataCell> modelNode = CreateSimpleRow(modelName, deepStart, rootXpath + "/" + ext_node_name, true, NodeElement.NodeType.CHECKBOX, 1, 1, "", "", description);
                    deepStart++;
                    List<DataCell> gropItem = CreateSimpleRow("Group", deepStart, rootXpath + "/" + extName + "/XRWGroup", false, NodeElement.NodeType.NUMBER, 1, 1);
                    Extension.Content.Add(rootNode);
                    Extension.Content.Add(modelNode);
                    Extension.Content.Add(gropItem);

                    // deepRow records the placeholder's depth, one level below Group.
                    deepStart++;
                    Extension.deepRow = deepStart;
                    List<DataCell> newItem = CreateSimpleRow("[New item]", deepStart, rootXpath + "/" + extName + "/[New_item]", false, NodeElement.NodeType.CBOPEN, 1, 1, "", "", "Drop connection from Source into this elemet in order to create new extesion field");
                    Extension.Content.Add(newItem);

                    // Insertion starts at the matrix length and each row pushes the next one down.
                    // For example, a 10-row matrix receives the new rows at 10 through 13. rowPos
                    // remembers the first of them.
                    int cnt = basePanelMatrix.Count();
                    Extension.rowPos = cnt;
                    for (int i = 0; i < Extension.Content.Count; i++)
                    {
                        (this.Content as XSpreadSheetCtrl).SpreadSheet.InsertRow(cnt, Extension.Content[i], 1, false);
                        cnt++;
                    }

                    // cnt - 1 is the placeholder row, which gets its own settings and then the
                    // focus.
                    SetSettingsForNewItemRow(cnt - 1);

                    (this.Content as XSpreadSheetCtrl).SpreadSheet.FocusPoint = new XSpreadSheet.Grid.SPoint(0, cnt - 1);
                    (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

                }

            }
        }

        /// <summary>
        /// Returns the extension root row and its deeper descendants from the cell matrix,
        /// optionally removing them from the sheet. The matrix is read once before any removal, so
        /// indexes into panelMatrix stay valid while the sheet shrinks. The list is empty when no
        /// caption equals ext_node_name.
        /// </summary>
        public List<List<DataCell>> GetExtensionFields(bool doRemove = false)
        {
            List<List<DataCell>> panelMatrix = (Content as XSpreadSheetCtrl).GetCellsMatrix();
            List<List<DataCell>> retVal = new List<List<DataCell>>();

            for (int i = 0; i < panelMatrix.Count; i++)
            {
                // Only the first extension root is collected, along with the rows after it that
                // are deeper. With doRemove each collected row is deleted at the root's index,
                // since the grid shrinks after each delete.
                if (panelMatrix[i][0].Text == ext_node_name)
                {
                    retVal.Add(panelMatrix[i]);
                    if (doRemove) (Content as XSpreadSheetCtrl).SpreadSheet.RemoveRow(i);
                    // Collection stops at the first later row that is not deeper than the root.
                    // For example, a root at depth 2 takes the following rows of depth 3 or 4 and
                    // stops at the next depth 2.
                    int ccnt = panelMatrix[i][0].Deep;
                    for (int j = i + 1; j < panelMatrix.Count; j++)
                    {
                        List<DataCell> row = panelMatrix[j];
                        if (ccnt < row[0].Deep)
                        {
                            retVal.Add(row);
                            if (doRemove) (Content as XSpreadSheetCtrl).SpreadSheet.RemoveRow(i);
                        }
                        else { break; }
                    }
                    break;
                }
            }
            (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
            return retVal;

        }

        /// <summary>
        /// Собрать матрицу данных (Матрица - элементы сложной структуры, содержащей данные из bsxdDataAnnotationn.xml и ихние настройки)
        /// </summary>
        /// <param name="startFrom"></param>
        /// <param name="isDeepMatch"></param>
        /// <returns></returns>
        public List<List<DataCell>> GetBaseData(int startFrom = -1, bool isDeepMatch = false, bool doExpandNodes = true)
        {
            // Reads the cell matrix. When doExpandNodes is set and collapsed rows are cached,
            // those rows are put back under their parents, so the result looks fully expanded.
            List<List<DataCell>> matrix = (Content as XSpreadSheetCtrl).GetCellsMatrix(6);
            if (doExpandNodes && collapsedCells != null && collapsedCells.Count > 0)
            {
                // разворачиваем уже открытые узлы
                // оставляем только родительские узлы
                List<string> nodes_to_expand = new List<string>();
                foreach (var n in collapsedCells)
                {
                    // A collapsedCells key is a path, and dropping its last segment gives the
                    // parent. For example, 'a/b/c' gives 'a/b', and a key without a slash is used
                    // whole.
                    string cutN = (n.Key.Contains('/') ? n.Key.Substring(0, n.Key.LastIndexOf('/')) : n.Key);
                    if (!nodes_to_expand.Contains(cutN)) nodes_to_expand.Add(cutN);
                }

                int begin_index = Math.Max(0, startFrom);

                int oldEndDeep = -1;

                // First pass: each unused checkbox node whose path starts with one of those parent
                // paths gets xsdUsed and its element's Used set to 1.
                for (int rowIdx = begin_index; rowIdx < matrix.Count; rowIdx++)
                {
                    if (matrix[rowIdx][0].xsdType == NodeType.CHECKBOX && matrix[rowIdx][0].xsdUsed != 1)
                    {
                        if (nodes_to_expand.Any(n => matrix[rowIdx][0].xsdPath.StartsWith(n)))
                        {
                            matrix[rowIdx][0].xsdUsed = 1;
                            matrix[rowIdx][0].xsd_element.Used = 1;
                        }
                    }
                }
                // Second pass walks upward from the end, so an insert after rowIdx never shifts
                // rows still to be visited. Each parent path is handled once and then removed.
                // Inserting collapsedCells entries in reverse at the same index leaves them in
                // enumeration order below the parent.
                for (int rowIdx = matrix.Count - 1; rowIdx >= begin_index; rowIdx--)
                {
                    // With isDeepMatch, the depth of the last row becomes a limit. Matching rows
                    // at that depth or shallower, except begin_index, receive no inserts.
                    if (isDeepMatch && oldEndDeep == -1) oldEndDeep = matrix[rowIdx][0].Deep;
                    if (nodes_to_expand.Contains(matrix[rowIdx][0].xsdPath))
                    {
                        nodes_to_expand.Remove(matrix[rowIdx][0].xsdPath);
                        foreach (var n in collapsedCells.Reverse())
                        {
                            if (isDeepMatch)
                            {
                                if ((matrix[rowIdx][0].Deep <= oldEndDeep) && (rowIdx != begin_index))
                                {
                                    continue;
                                }
                            }
                            // An entry is inserted when its key contains the parent path anywhere,
                            // not only as a prefix.
                            if (n.Key.Contains(matrix[rowIdx][0].xsdPath))
                            {
                                matrix.Insert(rowIdx + 1, n.Value);
                            }
                        }
                    }
                }
            }
            // With startFrom set, the result is cut to start at that row. With isDeepMatch it also
            // stops before the first later row that is not deeper than the start row. For example,
            // start row 5 at depth 2, rows 6 and 7 at depth 3, and row 8 at depth 2 keep rows 5 to
            // 7. Each kept row is a new list, but its DataCell objects are shared.
            if (startFrom > -1)
            {
                {
                    var tempMatrix = matrix;
                    matrix = new List<List<DataCell>>();
                    int beginIdx = 0;

                    int oldEndDeep = -1;

                    if (startFrom > 0) beginIdx = startFrom;
                    for (int rowIdx = beginIdx; rowIdx < tempMatrix.Count; rowIdx++)
                    {
                        if (isDeepMatch && oldEndDeep == -1) oldEndDeep = tempMatrix[rowIdx][0].Deep;
                        if (isDeepMatch && tempMatrix[rowIdx][0].Deep <= oldEndDeep && rowIdx != beginIdx)
                        {
                            rowIdx = tempMatrix.Count;
                        }
                        else
                            matrix.Add(new List<DataCell>(tempMatrix[rowIdx]));
                    }
                }
            }
            // Falls back to a fresh read if matrix is null.
            return matrix == null ? (Content as XSpreadSheetCtrl).GetCellsMatrix() : matrix;
        }

        /// <summary>
        /// Opens the node in column 0 of the row when its XSD settings do not mark it used, and
        /// closes it otherwise.
        /// </summary>
        public void ToggleNode(int idx, bool async = true)
        {
            var targetCell = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(0, idx);
            if (targetCell.Settings.XSD_settings.Used != 1)
            {
                var vm = new CellEditEventArgs { Point = new SPoint(0, idx), cellSettings = targetCell.Settings };
                openNode(vm, async);
            }
            else
            {
                var vm = new XSpreadSheet.Grid.CellEditEventArgs() { Point = new XSpreadSheet.Grid.SPoint(0, idx), cellSettings = targetCell.Settings };
                closeNode(vm);
            }
        }

        /// <summary>
        /// Hands column 0 of the row and its settings to cloneNode, passing async through.
        /// </summary>
        public void CloneNode(int idx, bool async = true)
        {
            var targetCell = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(0, idx);
            var vm = new CellEditEventArgs { Point = new SPoint(0, idx), cellSettings = targetCell.Settings };
            cloneNode(vm, async);
        }

        /// <summary>
        /// Re-entry guard for node expansion. Setting it also disables the control's filters while
        /// it is true and re-enables them when it is cleared.
        /// </summary>
        public bool IsInExpandProcess
        {
            get { return _IsInExpandProcess; }
            private set { _IsInExpandProcess = value; (this.Content as XSpreadSheetCtrl).EnableFilters = !value; }
        }

        /// <summary>
        /// Last stored matrix of the overlay tab, refreshed through SetMatrix.
        /// </summary>
        public List<List<DataCell>> OverlayContent { get; set; }
        /// <summary>
        /// Last stored matrix of the base tab, refreshed through SetMatrix.
        /// </summary>
        public List<List<DataCell>> BaseContent { get; set; }

        /// <summary>
        /// Returns the restriction of the canvas's worksheet, or NONE when there is no worksheet.
        /// </summary>
        private WorkSheetRestriction GetTypeWorkSheet()
        {
            return (ParentShape.ctx as IDrawingCanvas).GetWorksheet()?.xRestriction ?? WorkSheetRestriction.NONE;
        }

        public string GetOverlayName()
        {
            return (ParentShape as ShapeGrid).GetOverlayName();
        }

        private void SetOverlay(List<List<DataCell>> matrix)
        {
            OverlayContent = matrix;
        }

        /// <summary>
        /// SetMatrix refreshes only the selected tab's snapshot. When the base tab is selected,
        /// this returns the last stored overlay, which is null if it was never set.
        /// </summary>
        public List<List<DataCell>> GetOverlay()
        {
            SetMatrix();
            return OverlayContent;
        }

        /// <summary>
        /// Same as GetOverlay: BaseContent is refreshed only when a tab other than the overlay is
        /// selected.
        /// </summary>
        public List<List<DataCell>> GetBase()
        {
            SetMatrix();
            return BaseContent;
        }

        /// <summary>
        /// Without tabUID the selected tab's Uid decides. _Overlay stores into OverlayContent and
        /// any other Uid stores into BaseContent. The sheet's sort is reset after each snapshot.
        /// </summary>
        private void SetMatrix(string tabUID = "")
        {
            if (string.IsNullOrEmpty(tabUID))
                tabUID = (Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Uid;
            if (tabUID == _Overlay) SetOverlay((Content as XSpreadSheetCtrl).GetCellsMatrix());
            else BaseContent = (Content as XSpreadSheetCtrl).GetCellsMatrix();
            (Content as XSpreadSheetCtrl).SpreadSheet.ResetSort();
        }

        /// <summary>
        /// Returns the stored snapshot for the selected tab without refreshing it.
        /// </summary>
        private List<List<DataCell>> GetCurrentMatrix()
        {
            if ((Content as XSpreadSheetCtrl).GridTabPanel.SelectedItem.Uid == _Overlay) return OverlayContent;
            else return BaseContent;
        }

        /// <summary>
        /// Expands the tree node at vm.Point.row. A cached child list for the node's path is
        /// inserted directly; otherwise the schema is requested and buildNode receives the reply.
        /// Read-only shapes and calls made while an expansion is running return at once.
        /// </summary>
        private void openNode(CellEditEventArgs vm, bool async = true)
        {
            if (this.ParentShape.IsReadOnly) return;
            if (IsInExpandProcess) return;
            IsInExpandProcess = true;

            if (cacheItems.ContainsKey(vm.cellSettings.XSD_settings.Path))
            {
                try
                {
                    List<List<DataCell>> retV = cacheItems[vm.cellSettings.XSD_settings.Path];
                    // Rows are inserted in reverse at the same index, so they appear in cached
                    // order. Each row gets a slot on the panel's content side and is dropped from
                    // collapsedCells because it is shown again.
                    for (int i = retV.Count - 1; i >= 0; i--)
                    {
                        (Content as XSpreadSheetCtrl).SpreadSheet.InsertRow(vm.Point.row + 1, retV[i],1, false);
                        ParentShape.InsertSlotBefore(vm.Point.row + 1, direction == ShapeGrid.x_content_direction.left ? DrawSlotArea.slot_direction_e.left : DrawSlotArea.slot_direction_e.right);
                        if (collapsedCells != null && collapsedCells.ContainsKey(retV[i][0].xsdPath)) collapsedCells.Remove(retV[i][0].xsdPath);
                    }

                    // Marks the node open. The path is already cached, so the guarded add leaves
                    // the cache unchanged.
                    vm.cellSettings.XSD_settings.Used = 1;
                    if (!string.IsNullOrEmpty(vm.cellSettings.XSD_settings.Path) && !cacheItems.ContainsKey(vm.cellSettings.XSD_settings.Path)) cacheItems.Add(vm.cellSettings.XSD_settings.Path, retV);

                    // After the inserts, in this order: connections are refreshed, OnScroll
                    // receives an EndScroll event, the canvas redraws and OnNodeExpanded is
                    // raised.
                    RefreshConnectionsByExpression(null);

                    OnScroll.Invoke(this, new ScrollEventArgs(ScrollEventType.EndScroll, 0));

                    (this.ParentShape.ctx as IDrawingCanvas).Refresh();

                    if (OnNodeExpanded != null) OnNodeExpanded.Invoke(this, new RoutedEventArgs());

                    this.IsInExpandProcess = false;
                }
                catch (Exception ex)
                {
                    // A failure is shown in a message box and the flag is cleared, so later
                    // expansions still run.
                    var res = MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.IsInExpandProcess = false;
                }

            }
            else
            {

                // The query is '&gettype=' followed by the element schema and, for ShapeGrid
                // parents, extra schema text taken from the task settings.
                string url = "&gettype=";

                url += vm.cellSettings.XSD_settings.ElementSchema;
                if (ParentShape != null && ParentShape is ShapeGrid)
                {
                    url += (ParentShape as ShapeGrid).getAdditionalSchema("settingsFromTask");
                }
                var fm = new FileManager();
                if (async)
                {
                    try
                    {
                        // Async path: on success buildNode runs on the UI thread through the
                        // dispatcher with 1 as its third argument. This callback does not clear
                        // the flag on success.
                        fm.WelriLorRequestAsync((res, path) =>
                        {
                            if (!res.isNegative)
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    buildNode(res.message, vm, 1);
                                }));
                            }
                            else
                            {
                                // On failure, two known message texts get dedicated dialogs that
                                // include the host name. Every failure then clears the flag on the
                                // UI thread.
                                if (res.message.Contains("mcreader process"))
                                    MessageBox.Show(string.Format(ErrorInfo.getInstance().GetExceptionMessage(38), ZenraRel.GetHost()), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                                else if (res.message.Contains("No stream with name 'eagle_iws"))
                                    MessageBox.Show(string.Format(ErrorInfo.getInstance().GetErrorMessage(14), ZenraRel.GetHost()), "", MessageBoxButton.OK, MessageBoxImage.Hand);

                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    this.IsInExpandProcess = false;
                                }));


                            }



                        }, url, true, "GET");
                    }
                    catch (Exception e)
                    {
                        // If starting the request throws, the flag is reset so later expands
                        // still work.
                        Utils.ReportException(e);
                        this.IsInExpandProcess = false;
                    }

                }
                else
                {
                    // Sync path: the file data goes to buildNode. Errors are swallowed, and the
                    // flag is cleared afterwards either way.
                    try
                    {
                        var res = fm.WelriLorRequest(url);
                        buildNode(res.FileData, vm);
                    }
                    catch 
                    {
                    }

                    this.IsInExpandProcess = false;

                }

            }

        }
    }
}
