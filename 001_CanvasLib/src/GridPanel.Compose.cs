/*
 * Turns panel data into rows of DataCell and loads them into the XSpreadSheetCtrl held in Content,
 * and keeps a set of user-added extension fields in step with that sheet. ComposeByXML parses an
 * XDocument into rows with XMLPanel.getPanel, reshapes them (type attributes, a root info row,
 * include and lookupExt trimming) and passes them to ComposeByCells. ComposeByCells normalises
 * first-column names, rebuilds aliasesList, settles the column count, adds or strips parameter
 * rows, then fetches the sheet or sets an overlay and raises OnCompose. The extension methods keep
 * a trailing "[New item]" placeholder row: AddNewExtField swaps it for a real field plus a fresh
 * placeholder, using TryGetNameAndType and ParseValue to infer a name and type. SetRowExpression
 * and SetRowAlias write single cells and hold isSetCellValueWithOutFiredEvent around the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net.Configuration;
using XSpreadSheet;
using XSpreadSheet.Tests;
using XSpreadSheet.Grid;
using SolmeNex.Interfaces;
using Xceed.Wpf.Toolkit;
using System.Windows.Media;
using System.Xml.Xsl;
using CodeBoxControl.Decorations;
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace CanvasLib
{
    public partial class GridPanel : UserControl, IFixedDrawObject
    {
        /// <summary>
        /// Needs Content to be an XSpreadSheetCtrl and every row to have at least one cell.
        /// ParentShape is read without a null test once the parameter step starts, so it must be
        /// set by then.
        /// </summary>
        public void ComposeByCells(List<List<DataCell>> CellList, bool _overlay = false)
        {
            var ss = (this.Content as XSpreadSheetCtrl);
            // aliasesList is rebuilt on every call from the fourth cell (index 3) of each row that
            // has one.
            aliasesList.Clear();
            // Starting at 1 keeps the sheet at least one column wide when CellList is empty.
            int maxColumnsCount = 1;
            foreach (List<DataCell> row in CellList)
            {
                maxColumnsCount = Math.Max(maxColumnsCount, row.Count());
                // This mapping must run before the generic strip below, or "XRWChItem" would turn
                // into "ChItem" instead of "ChoiceLeg".
                if (row[0].Text == "XRWChItem") row[0].Text = "ChoiceLeg";
                // Every occurrence of "XRW" is removed, not only a prefix, so "XRWGroup" becomes
                // "Group".
                if (!String.IsNullOrEmpty(row[0].Text)) row[0].Text = row[0].Text.Replace("XRW", "");

                if (row.Count() > 3)
                {
                    if (!String.IsNullOrEmpty(row[3].Text))
                        aliasesList.Add(row[3].Text);
                }

            }
            // A positive MetricCols.Limit replaces the measured width outright, even when rows are
            // wider. Otherwise the width is capped at 12 for receivers and 7 for other shapes, so
            // a widest row of 9 cells on a non-receiver gives 7 columns.
            if (ss.SpreadSheet.MetricCols != null && ss.SpreadSheet.MetricCols.Limit > 0)
            {
                maxColumnsCount = ss.SpreadSheet.MetricCols.Limit;
            }
            else
            {
                if (ParentShape != null && ParentShape.type == EShapeTypes.SubType.xReceiver )
                    maxColumnsCount = Math.Min(maxColumnsCount, 12);
                else
                    maxColumnsCount = Math.Min(maxColumnsCount, 7);
            }

            // Item1 is the parameter name, Item2 an optional default-expression provider, Item3 an
            // optional predicate saying whether the parameter is allowed, Item4 the description
            // and Item5 the intellisense flag applied after the fetch.
            var paramsWithAccessors = new List<Tuple<string, Func<string>, Func<bool>, string, bool?>>();
            // Only Python-based receiver canvases get parameter rows. Every other shape has its
            // parameter rows stripped in the else branch.
            if (ParentShape.type == EShapeTypes.SubType.xReceiver && ParentShape.GetDrawingCanvas().PythonBased )
            {
                int nameColIdx = 0;
                // Both indexes are -1 when the sheet has no column with that header.
                int panelTypeColIdx = ss.SpreadSheet.GetColIdxByName("Expression");
                int descColIdx = ss.SpreadSheet.GetColIdxByName("Description");
                // Matches rows whose xsdPath ends in a segment such as "/SomeTransaction[1]". The
                // one-cell fallback lets the [0] read below return empty text instead of failing.
                var transactionRow = CellList
                    .FirstOrDefault(r => Regex.IsMatch(r[0].xsdPath ?? "", @"/\w*Transaction\[\d+\]$"));
                transactionRow = transactionRow ?? new List<DataCell> { new DataCell() };
                var panelType = transactionRow[0].Text;
                // When the path match gives no text, the panel type falls back to a row whose text
                // is exactly a word ending in "Transaction".
                if (String.IsNullOrEmpty(panelType))
                {
                    var headerRow = CellList
                        .FirstOrDefault(r => Regex.IsMatch(r[0].Text ?? "", @"^\w*Transaction$"));
                    headerRow = headerRow ?? new List<DataCell> { new DataCell() };
                    panelType = headerRow[0].Text;
                }

                // The panel name is taken from the second cell of the header objectType row, with
                // single quotes trimmed. The two-cell fallback keeps the [1] read valid.
                var bhRow = CellList
                    .FirstOrDefault(r => Regex.IsMatch(r[0].xsdPath ?? "", @"/header\[\d+\]/objectType\[\d+\]$"));
                bhRow = bhRow ?? new List<DataCell> { new DataCell(), new DataCell() };
                var panelName = (bhRow[1].Text ?? "").Trim('\'');

                // Union keeps first-seen order, so the list runs FilterExpression,
                // DistinctExpression, DeltaBasedExpression, ConvertToXMLDBAPI,
                // ResultFileNamePattern, MaxBatchSize.
                paramsWithAccessors = paramsWithAccessors
                    .Union(new List<Tuple<string, Func<string>, Func<bool>, string, bool?>>
                    {
                        new Tuple<string, Func<string>, Func<bool>, string, bool?>("FilterExpression", null, null, "Records filtering condition expression.", null),
                        new Tuple<string, Func<string>, Func<bool>, string, bool?>("DistinctExpression", null, null, "Duplicate records filtering key expression.", null),
                        new Tuple<string, Func<string>, Func<bool>, string, bool?>("DeltaBasedExpression", null, () => WelriLorManager.IsAutoConvertToXmldbapiAllowed(panelName, panelType), "Delta mode flag expression (Y/N).", null),
                    })
                    .Union(new List<Tuple<string, Func<string>, Func<bool>, string, bool?>>
                    {
                    new Tuple<string, Func<string>, Func<bool>, string, bool?>("ConvertToXMLDBAPI", () => {
                        // Returning null means no default when this panel is the one named in the
                        // data and the sheet already has rows past the first. Otherwise the
                        // default is "Y" or empty, as WelriLorManager reports.
                        if (panelName == GetPanelName(false) && ss.SpreadSheet.MaxCell.row > 0) return null;
                        return WelriLorManager.IsAutoConvertToXmldbapiDefault(panelName, panelType) ? "Y" : "";
                    }, () => WelriLorManager.IsAutoConvertToXmldbapiAllowed(panelName, panelType), "Toggle WelriLor/EagleXMLDBAPI output format.", false),
                    new Tuple<string, Func<string>, Func<bool>, string, bool?>("ResultFileNamePattern", null, null, "Customizable part of result data file name. Generic load feed type is used by default.", false),
                    new Tuple<string, Func<string>, Func<bool>, string, bool?>("MaxBatchSize", null, () => WelriLorManager.IsAutoConvertToXmldbapiAllowed(panelName, panelType), "Records limit for single batch. Once reached, batch is reopened.", false),
                    })
                    .ToList();

                // The list is walked in reverse because each new row goes in at index 0. The rows
                // therefore end up in declared order, with FilterExpression on top.
                foreach (var param in paramsWithAccessors.AsEnumerable().Reverse())
                {
                    // A predicate returning false removes every existing parameter row of that
                    // name. Otherwise a row is added only when no templateParameterNode row
                    // already carries the name, which avoids duplicates on a recompose.
                    if (param.Item3 != null && param.Item3() == false)
                        CellList = CellList
                            .Where(r => !r[0].IsParameter || r[0].Text != param.Item1)
                            .ToList();
                    else if (CellList.All(i => i[0].xsdType != NodeElement.NodeType.templateParameterNode || i[0].Text != param.Item1))
                    {
                        var row = new List<DataCell>();
                        // The loop starts at 0, so the row gets maxColumnsCount cells. The
                        // Expression and Description indexes must fall inside that range, or
                        // indexing the new row fails.
                        for (int i = 0; i < maxColumnsCount; i++) row.Add(new DataCell());
                        row[nameColIdx].xsdType = NodeElement.NodeType.templateParameterNode;
                        row[nameColIdx].Text = param.Item1;
                        row[nameColIdx].IsParameter = true;
                        // The provider's value replaces the cell text only when it is non-null, so
                        // a null from ConvertToXMLDBAPI leaves the new cell empty.
                        if (panelTypeColIdx != -1 && param.Item2 != null) row[panelTypeColIdx].Text = param.Item2() ?? row[panelTypeColIdx].Text;
                        if (descColIdx != -1 && param.Item4 != null) row[descColIdx].Text = param.Item4;
                        // Columns from 2 to the last of sheet row 0 are marked edit-disabled in
                        // the metrics. This runs again for each inserted parameter row.
                        for (int i = 2; i < maxColumnsCount; i++)
                            ss.SpreadSheet.MetricCells.SetEditDisabled(0, i, CellMetric.EditDisabledValues.Column);
                        // For a warehouseTransaction panel whose sheet already holds data,
                        // ConvertToXMLDBAPI is forced to "Y" whatever the provider returned.
                        if (panelType == "warehouseTransaction" && param.Item1 == "ConvertToXMLDBAPI" && ss.SpreadSheet.MaxCell.row > 0) row[panelTypeColIdx].Text = "Y";
                        CellList.Insert(0, row);
                    }
                }
            }
            else
                CellList = CellList
                    .Where(r => !r[0].IsParameter)
                    .ToList();
            // From here on, items indexes line up with sheet rows, because the parameter rows are
            // already in place.
            var items = CellList;
            // In overlay mode the rows go to SetOverlay only: the sheet is not refetched and
            // BaseContent is left unchanged.
            if (!_overlay)
            {
                ss.SpreadSheet.FetchSpreadSheet(items, maxColumnsCount, items.Count);

                // Link worksheets turn off sorting on every column.
                if (this.GetTypeWorkSheet() == WorkSheetRestriction.Link)
                {
                    for (int i = 0; i < maxColumnsCount; i++) ss.SpreadSheet.DisableSort(i);
                }
                // Rows are matched to parameters by name. A match applies the parameter's Item5 to
                // the Expression cell, and any other row gets null. A single DecorationScheme
                // instance is shared by every cell whose flag is false.
                if (ParentShape.type == EShapeTypes.SubType.xReceiver && ParentShape.GetDrawingCanvas().PythonBased && paramsWithAccessors.Count > 0)
                {
                    int nameColIdx = 0;
                    int panelTypeColIdx = ss.SpreadSheet.GetColIdxByName("Expression");
                    var decorScheme = new DecorationScheme();
                    for (var rowIdx = 0; rowIdx < items.Count; rowIdx++)
                    {
                        var param = paramsWithAccessors.FirstOrDefault(p => p.Item1 == items[rowIdx][nameColIdx].Text);
                        var intellisenceTrigger = param?.Item5 ?? (bool?)null;
                        ss.SpreadSheet.MetricCells.SetIntellisenseEnabled(rowIdx, panelTypeColIdx, intellisenceTrigger);
                        ss.SpreadSheet.MetricCells.SetDecorationScheme(rowIdx, panelTypeColIdx, intellisenceTrigger == false ? decorScheme : null);
                    }
                }
                // BaseContent is refreshed from the sheet just loaded.
                BaseContent = GetBaseData(-1, false, true);
            }
            else
                SetOverlay(items);
            // OnCompose fires in both the overlay and the normal path.
            if (OnCompose != null)
                OnCompose(this, new EventArgs());
        }

        /// <summary>
        /// Stores xd and additionalSchema on the instance. It parses the document as a lookup when
        /// the schema name is "lookup", as a panel when the parent is a ShapeGrid, and as panelExt
        /// otherwise. A "lookupExt" schema therefore takes one of the last two parsers.
        /// </summary>
        public void ComposeByXML(XDocument xd, string additionalSchema, bool isInclude = false, bool parseTypeAttrs = false)
        {

            var pp = new XMLPanel();
            this.xd = xd;
            this.additionalSchema = additionalSchema;
            var list = new List<List<DataCell>>();
            if (string.Equals(additionalSchema, XMLPanel.PanelDataTypes.lookup.ToString()))

            {
                list = pp.getPanel(xd.ToString(), "", XMLPanel.PanelDataTypes.lookup, false, false);

            }
            else if (ParentShape != null && ParentShape is CanvasLib.ShapeGrid)
                list = pp.getPanel(xd.ToString(), "", XMLPanel.PanelDataTypes.panel, false, false);
            else
            {
                list = pp.getPanel(xd.ToString(), "", XMLPanel.PanelDataTypes.panelExt, false, false);
            }
            // Each "@type" row moves its second cell's text into the Type column of the row above
            // it and is then removed. The walk runs backward and stops before index 0, so removals
            // never shift rows still to be visited. For example, rows [Amount, @type decimal]
            // leave Amount with Type "decimal".
            if(parseTypeAttrs)
            {
                var ss = (Content as XSpreadSheetCtrl).SpreadSheet;
                var typeColIdx = ss.GetColIdxByName("Type");
                if (typeColIdx != -1)
                {
                    for (int i = list.Count - 1; i > 0; i--)
                        if (list[i][0].Text == "@type" && list[i].Count > 1)
                        {
                            list[i - 1][typeColIdx].Text = list[i][1].Text;
                            list.RemoveAt(i);
                            i--;
                        }
                }
            }
            // Data-dictionary worksheets keep their quotes and get the root info value wrapped in
            // single quotes. Other XSLT worksheets have the quotes stripped instead.
            var renameXRW = ParentShape.GetDrawingCanvas().GetWorksheet()?.xtype == WorkSheetType.datadictionary;

            if (ParentShape.GetDrawingCanvas().GetWorksheet()?.IsXSLT == true || renameXRW)
            {
                if (!renameXRW)
                    list.ForEach(row => row.ForEach(c => c.Text = c.Text == null ? null : c.Text.Trim('\'')));
                if (list.Count > 0)
                {
                    // A root XRWRootInfo attribute becomes an "@WelriLorInfo" attribute row at
                    // depth 2, placed right after the first (root) row.
                    var rootInfo = xd.Root.Attribute("XRWRootInfo");
                    if (rootInfo != null)
                    {
                        string quote = renameXRW ? "'" : "";
                        list.Insert(1, new List<DataCell>()
                        {
                            new DataCell()
                            {
                                Text = "@WelriLorInfo",
                                xsdPath = "/@WelriLorInfo",
                                xsdType = NodeElement.NodeType.attributeNode,
                                Deep = 2
                            },
                            new DataCell()
                            {
                                Text = quote + rootInfo.Value.Trim() + quote
                            }
                        });
                    }

                }
                
            }
            
            // Included documents lose their first (root) row, and every remaining row is flattened
            // to depth 0.
            if (isInclude)
            {
                if (list.Count > 0)
                    list.RemoveAt(0);
                foreach (List<DataCell> itemrow in list)
                {
                    if (itemrow[0] != null)
                        itemrow[0].Deep = 0;
                }
            }
            // lookupExt data drops its first row. It also drops a final row whose first cell text
            // is exactly "0". The catch absorbs a final row with no cells.
            if (string.Equals(additionalSchema, XMLPanel.PanelDataTypes.lookupExt.ToString()))
                if (list.Count > 0)
                {
                    list.RemoveAt(0);
                    if (list.Count > 0)
                    {
                        try
                        {
                            if (list[list.Count - 1][0].Text == "0")
                            {
                                list.RemoveAt(list.Count - 1);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

            // Always a full compose, never an overlay.
            ComposeByCells(list);

        }

        /// <summary>
        /// Reads the first matrix row of the sheet. It returns true for the listed format names,
        /// false for any other text at key 0, and true when key 0 is absent, such as on an empty
        /// sheet.
        /// </summary>
        internal bool IsFlatDataType()
        {
            var ss = (this.Content as XSpreadSheetCtrl).SpreadSheet;
            var _row = ss.GetRowFromMatrix(0);
            if (_row.ContainsKey(0))
            {
                switch (_row[0])
                {
                    case "RAW":
                    case "CSV":
                    case "FIXED":
                    case "STAR":
                    case "TAGVALUE":
                    case "Bloomberg":
                        return true;
                    default:
                        return false;
                }


            }
            return true;
        }

        internal void SetRowValue(int idx, string value)
        {
        }

        /// <summary>
        /// An empty sample falls back to guessing from the name: "TradeDate" gives date,
        /// "AccountNum" gives decimal, anything else gives string. The name must then be non-null.
        /// The format output stays empty unless a date pattern matches.
        /// </summary>
        private void ParseValue(string name, string outvalue, out string type, out string format)
        {
            type = "string";
            format = "";
            if (string.IsNullOrEmpty(outvalue))
            {
                type = name.ToLower().Contains("date") ? "date" : name.ToLower().Contains("num") ? "decimal" : "string";
                return;
            }
            System.DateTime dateValue;

            // The patterns are tried in order with CurrentCulture, and the first match fixes the
            // format. "01312020" matches MMddyyyy, while "20200131" fails it (month 20) and then
            // matches yyyyMMdd.
            if (DateTime.TryParseExact(outvalue, "MM/dd/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateValue))
            {
                type = "date";
                format = "MM/DD/YYYY";
            }
            else if (DateTime.TryParseExact(outvalue, "MMddyyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateValue))
            {
                type = "date";
                format = "MMDDYYYY";
            }
            else if (DateTime.TryParseExact(outvalue, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateValue))
            {
                type = "date";
                format = "YYYYMMDD";
            }
            else if (DateTime.TryParseExact(outvalue, "MM-dd-yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateValue))
            {
                type = "date";
                format = "MM-DD-YYYY";
            }
            else if (DateTime.TryParseExact(outvalue, "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dateValue))
            {
                type = "date";
                format = "YYYY-MM-DD";
            }
            else 
            {
                // A leading separator gets a zero, so ".5" is parsed as "0.5".
                if (outvalue.StartsWith(".") || outvalue.StartsWith(","))
                {
                    outvalue = "0" + outvalue;
                }

                double doubleValue;
                // This uses CurrentUICulture, unlike the date checks, and NumberStyles.Any accepts
                // signs, thousands separators and currency symbols. Anything that does not parse
                // keeps type "string".
                if (double.TryParse(outvalue, NumberStyles.Any, CultureInfo.CurrentUICulture, out doubleValue))
                {
                    type = "decimal";
                }
            }
        }

        /// <summary>
        /// Only a value with exactly two '|' is treated as a source alias. Its name and a sample
        /// value are resolved through the first xSource or xXSLTSource shape on the canvas, and the
        /// type is inferred from that sample. For a date the returned value is rewritten, so
        /// "a|b|c" with sample "2020-01-31" becomes "Convert(Date(a|b|c, 'YYYY-MM-DD'),
        /// 'yyyymmdd')". Any other value is returned unchanged.
        /// </summary>
        public string TryGetNameAndType(string value, out string name, out string type)
        {
            string tempValue;
            string tempName = "";
            string format;
            name = "";
            type = "string";
            if (value.Count(f => f == '|') == 2)
            {
                tempName = value;
            }
            
            if (!string.IsNullOrEmpty(tempName))
            {
                // ParentShape must be a ShapeGrid here. When no source shape exists, name stays
                // empty and type stays "string".
                ShapeGrid shape = (ParentShape as ShapeGrid).GetDrawingCanvas().shapes.Find(s => (s.type == EShapeTypes.SubType.xSource || s.type == EShapeTypes.SubType.xXSLTSource)) as ShapeGrid;
                if (shape != null)
                {
                    var dataSettings = shape.GetDeserializedDataSettings();
                    shape.TryGetNameAndValueByAlias(tempName, out name, out tempValue);
                    
                    ParseValue(name, tempValue, out type, out format);
                    if (type == "date")
                    {
                        value = "Convert(Date(" + tempName + ", '" + format + "'), 'yyyymmdd')";
                    }
                    // A source whose headerRowsCheck setting is "false" has its resolved name
                    // discarded, so the caller falls back to a generated name.
                    if (dataSettings != null && dataSettings.ContainsKey("headerRowsCheck") && dataSettings["headerRowsCheck"] == "false")
                    {
                        name = "";
                    }
                }
            }
            else
            {
                // name is still empty at this point, so an empty value always yields "string".
                ParseValue(name, value, out type, out format);
            }
            return value;
        }

        /// <summary>
        /// Marks the placeholder row: a green background, with columns 0 and 4 edit-disabled at
        /// Column scope.
        /// </summary>
        private void SetSettingsForNewItemRow(int rowIdx)
        {
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricRows.SetBackground(rowIdx, new SolidColorBrush(Color.FromRgb(0, 200, 0)));
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetEditDisabled(rowIdx, 0, CellMetric.EditDisabledValues.Column);
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetEditDisabled(rowIdx, 4, CellMetric.EditDisabledValues.Column);
        }

        /// <summary>
        /// Extension field rows get a row-level combo box in column 4, with columns 0 and 4
        /// edit-disabled at Row scope.
        /// </summary>
        private void SetSettingsForExtensionRow(int rowIdx)
        {
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetComboBoxEnableToCell(rowIdx, 4, CellMetric.ComboBoxEnabledValues_Cell.Row);
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetEditDisabled(rowIdx, 0, CellMetric.EditDisabledValues.Row);
            (Content as XSpreadSheetCtrl).SpreadSheet.MetricCells.SetEditDisabled(rowIdx, 4, CellMetric.EditDisabledValues.Row);
            // Each call adds one more IsVisibleChanged handler to the shared cell combo box. The
            // handler fills it with string, date and decimal only while focus is on column 4 of
            // this row.
            DependencyPropertyChangedEventHandler handler = null;
            handler = (s, e) =>
            {
                if ((s as ComboBox).IsVisible)
                {
                    var p = (Content as XSpreadSheetCtrl).SpreadSheet.FocusPoint;
                    bool IsChange = true;
                    if (p.column == 4)
                    {
                        if (rowIdx == p.row)
                        {
                            (s as ComboBox).Items.Clear();
                            (Content as XSpreadSheetCtrl).GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "string" });
                            (Content as XSpreadSheetCtrl).GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "date" });
                            (Content as XSpreadSheetCtrl).GetCellComboBox().Items.Add(new ComboBoxItem() { Content = "decimal" });
                        }
                    }
                }
            };
            (Content as XSpreadSheetCtrl).GetCellComboBox().IsVisibleChanged += handler;
        }

        /// <summary>
        /// Acts only on column-0 edits of rows other than the placeholder. The row must sit past
        /// the first three content rows of the extension and before its end. The row is removed
        /// from both Extension.Content and the sheet, focus moves up one row, and connections are
        /// reset.
        /// </summary>
        private void RemoveExtField(int colIdx, int rowIdx, string oldValue)
        {
            if (Extension != null && colIdx == 0 & oldValue != "[New item]")
            {
                if (Extension.rowPos + 2 < rowIdx && Extension.rowPos + Extension.Content.Count > rowIdx)
                {
                    Extension.Content.RemoveAt(rowIdx - Extension.rowPos);
                    (this.Content as XSpreadSheetCtrl).SpreadSheet.RemoveRow(rowIdx);
                    (this.Content as XSpreadSheetCtrl).SpreadSheet.FocusPoint = new SPoint(colIdx, rowIdx - 1);
                    (ParentShape as ShapeGrid).GetDrawingCanvas().ResetAllConnections();
                    // The placeholder is the last content row, and its sheet index has just moved
                    // up by one, so it is styled again.
                    var newRowIdx = Extension.rowPos + Extension.Content.Count - 1;
                    SetSettingsForNewItemRow(newRowIdx);
                }
            }
        }

        /// <summary>
        /// Returns false for an empty value or for any row other than the placeholder, the last
        /// extension content row. Returns true otherwise, including when the name is a duplicate,
        /// so that SetRowExpression stops there.
        /// </summary>
        public bool AddNewExtField(int idx, string value)
        {
            if (String.IsNullOrEmpty(value)) return false;
            else
            {
                if (Extension != null && idx == Extension.rowPos + Extension.Content.Count - 1)
                {
                    int rowIdx = idx;

                    var list = GetBaseData(-1, false, true);
                    if (list != null)
                    {
                        int extDeep = Extension.deepRow;
                        // Counts content rows past the first three, so content of five rows gives
                        // "Extension_Field_2" when no name resolves.
                        int itemNum = Extension.Content.Count - 3;

                        string xsdPath = "";
                        string realName = "";
                        string type = "";
                        xsdPath += "/" + Extension.Name + "/XRWGroup";
                        value = TryGetNameAndType(value, out realName, out type);
                        if (realName == "")
                        {
                            realName = "Extension_Field_" + itemNum.ToString();
                        }
                        // Surrounding spaces are trimmed and inner spaces become underscores, so "
                        // Trade Date " becomes "Trade_Date".
                        realName = realName.TrimEnd().TrimStart().Replace(" ", "_");
                        if (Extension.AlreadyExistsInExtension(realName, -1)) { return true; }
                        // The placeholder is removed from the model and the sheet first. The new
                        // field then takes its sheet index, and a fresh placeholder is inserted
                        // right after it, so the placeholder stays last.
                        Extension.Content.RemoveAll(f => f[0].Text == "[New item]");
                        (this.Content as XSpreadSheetCtrl).SpreadSheet.RemoveRow(rowIdx);

                        List<DataCell> newItem = CreateSimpleRow(realName,
                                                                extDeep,
                                                                xsdPath + "/" + realName,
                                                                false,
                                                                NodeElement.NodeType.invalidItemNode,
                                                                1,
                                                                1,
                                                                value,
                                                                type,
                                                                "");
                        // The field's path is "/<extension name>/XRWGroup/<realName>", and its
                        // value is the possibly rewritten alias expression.
                        Extension.Content.Add(newItem);
                        (this.Content as XSpreadSheetCtrl).SpreadSheet.InsertRow(rowIdx, newItem, disabled: false);
                        SetSettingsForExtensionRow(rowIdx);


                        List<DataCell> newItemRowToAdd = CreateSimpleRow("[New item]",
                                                                extDeep,
                                                                xsdPath + "/[New_item]",
                                                                false,
                                                                NodeElement.NodeType.invalidItemNode,
                                                                1,
                                                                1,
                                                                "",
                                                                "",
                                                                "Drop connection from Source into this elemet in order to create new extesion field");
                        Extension.Content.Add(newItemRowToAdd);

                        (this.Content as XSpreadSheetCtrl).SpreadSheet.InsertRow(rowIdx + 1, newItemRowToAdd, disabled: false);
                        // The new placeholder lands at rowIdx + 1 and gets the placeholder
                        // styling. The connection reset and redraw that follow pick up both
                        // inserted rows.
                        SetSettingsForNewItemRow(rowIdx + 1);
                                              
                        (ParentShape as ShapeGrid).GetDrawingCanvas().ResetAllConnections();
                        (this.Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();

                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// When AddNewExtField takes the value, nothing else is written. Otherwise the cell at (1,
        /// idx) is replaced while keeping its Lookup_show flag.
        /// </summary>
        public void SetRowExpression(int idx, string value, bool isSilent = false)
        {
            if (AddNewExtField(idx, value)) return;
            // The silent flag is set only around the write and always reset to false afterwards,
            // whatever its earlier value was.
            isSetCellValueWithOutFiredEvent = isSilent;
            var lookUpState = (Content as XSpreadSheetCtrl).SpreadSheet.GetCellFromMatrix(1, idx).Settings.Lookup_show;
            (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(1, idx, new CellInfo(value ?? "", null) { Settings = new CellDisplaySettings { Lookup_show = lookUpState } });
            (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
            isSetCellValueWithOutFiredEvent = false;
        }

        /// <summary>
        /// Writes position 3 of the row, the same position ComposeByCells reads aliases from. The
        /// new cell does not carry over any display settings.
        /// </summary>
        public void SetRowAlias(int idx, string value, bool isSilent = false)
        {
            isSetCellValueWithOutFiredEvent = isSilent;
            (Content as XSpreadSheetCtrl).SpreadSheet.AddToMatrix(3, idx, new CellInfo(value ?? "", null));
            (Content as XSpreadSheetCtrl).SpreadSheet.InvalidateVisual();
            isSetCellValueWithOutFiredEvent = false;
        }

    }
}
