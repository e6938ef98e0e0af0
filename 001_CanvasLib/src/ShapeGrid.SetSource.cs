/*
 * Rebuilds this grid shape's rows from an XML document and schema while keeping as much of the old
 * grid as it can. Outgoing lines are recorded by the alias of their source row and all lines are
 * removed before the rows are replaced. When the call comes from a wizard for the same form type,
 * rows holding expressions are first collected under a key that depends on the form family. After
 * the rows are rebuilt from the XML, those expressions are written back into matching new rows.
 * For WelriLor forms the method also handles a changed message-node mode, reinserts native-code
 * rows and clones array nodes, and reports codes it could not place. It then subtracts an
 * extension's parent grid, sets the title, reconnects outgoing lines by alias, applies fixed
 * widths and trims a streaming receiver, and finishes by storing BaseContent, saving state and
 * refreshing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using CodeBoxControl;
using System.Linq;
using TaskDialogInterop;
using XPanels;
using XSpreadSheet.Tests;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using System.Text.RegularExpressions;
using SolmeNex.Serialization;
using System.Text;
using System.Data;
using XSpreadSheet.Grid;

namespace CanvasLib
{
    public partial class ShapeGrid : Shape, SolmeNex.Interfaces.IDataSourceFormSource
    {

        /// <summary>
        /// A null dataStore turns off the wizard carry-over, the Fixed widths, the extension names
        /// and the WelriLor title; title only feeds the shape's display title.
        /// </summary>
        public void SetSource(XDocument xd, String title, String additionalSchema, Dictionary<String, String> dataStore = null)
        {

            ((IDrawingCanvas)ctx).SaveState();

            ShapeGrid grid = this;

            // translate that form its connections into a dictionary
            Dictionary<CanvasLib.Objects.connection_t, String> outConnections = new Dictionary<CanvasLib.Objects.connection_t, String>();

            // Only source grids keep their outgoing lines, because row indices change when the
            // rows are rebuilt; each line is remembered by the alias of its source row and looked
            // up again through GetAliases once the new rows exist.
            if (direction == x_content_direction.OUT)
            {

                foreach (DrawLine outLine in grid.outSlots)
                {
                    // The alias, not the row index, is the key that survives the rebuild; if the
                    // new grid has no row with this alias, the line is not restored.
                    String srcAlias = grid.GenerateAlias(outLine.fromIDX);
                    CanvasLib.Objects.connection_t tmpConn = ((IDrawingCanvas)ctx).getConnection(outLine);
                    outConnections.Add(tmpConn, srcAlias);

                    ((IDrawingCanvas)ctx).destroyConnection(outLine, grid);

                }
                // The slot list is emptied after the loop rather than inside it, so the foreach
                // does not walk a list that is changing.
                grid.outSlots.Clear();

            }

            // Incoming lines are dropped for both directions and nothing later in this method
            // restores them.
            foreach (DrawLine inLine in grid.inSlots)
            {
                ((IDrawingCanvas)ctx).destroyConnection(inLine, grid);
            }
            grid.inSlots.Clear();

            // Supporting pre-defined native parameters and functions processing in the WelriLor forms
            Dictionary<string, Tuple<List<DataCell>, string, string>> nativeCodes = new Dictionary<string, Tuple<List<DataCell>, string, string>>();
            // nativeCodes maps a row key to a tuple: the old row, the key path of the row above it
            // and that of the row below it (the last two are filled only for tree forms).
            // systemParameters maps a parameter row's first-cell text to that whole old row.
            Dictionary<string, List<DataCell>> systemParameters = new Dictionary<string, List<DataCell>>();
            // settings holds the previous WelriLor settings and stays null for every other form,
            // which the XWelriLor branch below treats as the non-extension, message-mode-on case.
            Dictionary<string, string> settings = null;
            bool isComingFromWizard = false;
            // Carry-over only happens when the wizard's formId equals this content's type; a
            // different form type starts from clean rows.
            isComingFromWizard = dataStore != null && dataStore.ContainsKey("formId") && dataStore["formId"] == content.GetContentType();

            // Source grids key their expressions on the Alias column and destination grids on the
            // Expression column; -1 when the column is missing, in which case nothing is collected
            // at the check further down.
            int expressionColIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName(direction == x_content_direction.OUT ? "Alias" : "Expression");


            List<string> paramsNames = new List<string> { "Exclude", "ContentType", "ExecuteOn", "Scope", "RowsToInclude",
                                                              "ConditionToInclude", "Condition"};
            // The key column comes first, followed by each of the named columns that exists;
            // missing columns (-1) and repeats are skipped, so every index is copied at most once
            // per row.
            List<int> paramsIdxs = new List<int> { expressionColIdx };
            foreach (string col in paramsNames)
            {
                int colIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName(col);
                if (colIdx != -1 && !paramsIdxs.Contains(colIdx))
                    paramsIdxs.Add(colIdx);
            }


            if (isComingFromWizard)
            {
                List<string> excludeNativeCodes = new List<string>();
                // Only XWelriLor excludes a path suffix and reads old settings; for other forms
                // excludeNativeCodes stays empty.
                if (dataStore.GetDefaultedValue<string, string>("formId", "") == "XWelriLor")
                {
                    // WelriLor's own info node is never carried over. The new schema supplies it.
                    excludeNativeCodes = new List<string> { "/@WelriLorInfo" };
                    // Settings come from the task first and fall back to deserialising this
                    // shape's stored data settings when that returns null.
                    settings = getSettings("settingsFromTask");
                    if (settings == null)
                    {
                        string ss = GetDataSettings();
                        if (!string.IsNullOrEmpty(ss))
                            settings = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(ss, true);
                    }
                }

                if (expressionColIdx >= 0)
                {

                    // Old rows are read with nodes expanded so collapsed children are collected
                    // too.
                    List<List<DataCell>> dc = content.GetBaseData(-1, doExpandNodes: true);
                    Dictionary<int, string> pathParts;
                    List<string> pathes;
                    int ii;
                    switch (dataStore["formId"])
                    {
                        // Flat formats key each row by its first-cell text; parameter rows are
                        // skipped, and when two rows share a text the first one wins.
                        case "CSVForm":
                        case "STAR":
                        case "TagValue":
                        case "Fixed":
                        case "BBForm":
                        case "EagleForm":
                            foreach (List<DataCell> row in dc)
                            {
                                if (row[0].IsParameter)
                                    continue;
                                if (row.Count > expressionColIdx && !string.IsNullOrEmpty(row[expressionColIdx].Text)
                                    && !string.IsNullOrEmpty(row[0].Text)
                                                && !nativeCodes.ContainsKey(row[0].Text))
                                    nativeCodes.Add(row[0].Text, new Tuple<List<DataCell>, string, string>(row, null, null));
                            }
                            break;
                        // Tree formats key each row by its xsdPath; parameter rows go to
                        // systemParameters instead.
                        case "XWelriLor":
                        case "XMLForm":
                        case "XSDForm":
                        case "DBBindForm":
                        case "RAW":
                        case "JsonForm":
                            pathParts = new Dictionary<int, string>(); ;
                            pathes = new List<string>();
                            for (ii = 0; ii < dc.Count; ii++)
                            {
                                List<DataCell> row = dc[ii];
                                if (row[0].IsParameter)
                                {
                                    // ConvertToXMLDBAPI is kept only when the wizard's panelName
                                    // equals the current panel name; every other parameter row is
                                    // always kept, the last one with a given name winning.
                                    if (row[0].Text != "ConvertToXMLDBAPI" || dataStore.GetDefaultedValue<string, string>("panelName", null) == content.GetPanelName(false))
                                        systemParameters[row[0].Text] = row;
                                    continue;
                                }
                                // For XML-style forms a row without xsdPath gets one built from
                                // its depth; pathParts keeps the latest name seen at each depth
                                // and pathes every path handed out so far.
                                if ((dataStore["formId"] == "XWelriLor" || dataStore["formId"] == "XMLForm" || dataStore["formId"] == "XSDForm")
                                    && string.IsNullOrEmpty(row[0].xsdPath))
                                {
                                    string curPath = "";
                                    pathParts[row[0].Deep] = row[0].Text;
                                    // Each level takes the lowest free index, but an ancestor
                                    // level steps back one to reuse the sibling already created.
                                    // Rows a(0), b(1), b(1) get /a[1], /a[1]/b[1] and /a[1]/b[2]:
                                    // for the second b, level 0 finds /a[1] taken, so k=2 steps
                                    // back to 1, while level 1 finds /a[1]/b[1] taken and keeps
                                    // k=2.
                                    for (int j = 0; j <= row[0].Deep; j++)
                                        if (pathParts.ContainsKey(j))
                                        {
                                            int k = 1;
                                            while (pathes.Contains(curPath + "/" + pathParts[j] + "[" + k + "]"))
                                                k++;
                                            if (j < row[0].Deep && k > 1)
                                                k--;
                                            curPath += "/" + pathParts[j] + "[" + k + "]";
                                        }

                                    // The computed path is written onto the old row's cell, so the
                                    // same path is what the dictionary key and the neighbour
                                    // lookups below see.
                                    row[0].xsdPath = curPath;
                                    if (!pathes.Contains(curPath))
                                        pathes.Add(curPath);
                                }
                                // A row is collected only when it has a non-empty key-column value
                                // and a path; the first row for a given path wins.
                                if (row.Count > expressionColIdx && !string.IsNullOrEmpty(row[expressionColIdx].Text)
                                    && !string.IsNullOrEmpty(row[0].xsdPath)
                                                && !nativeCodes.ContainsKey(row[0].xsdPath))
                                {
                                    bool add = true;
                                    foreach (string ec in excludeNativeCodes)
                                        if (row[0].xsdPath.EndsWith(ec))
                                        {
                                            add = false;
                                            break;
                                        }
                                    if (add)
                                    {
                                        // The neighbours' paths are stored so a native-code row
                                        // can be reinserted after its former predecessor or before
                                        // its former successor.
                                        string before = ii > 0 ? dc[ii - 1][0].xsdPath : null;
                                        string after = dc.Count > ii + 1 ? dc[ii + 1][0].xsdPath : null;
                                        // A row with no neighbour paths is marked with an empty
                                        // "before" and "RootTag" "after", which the reinsertion
                                        // step reads as "put at the top".
                                        if (string.IsNullOrEmpty(before) && string.IsNullOrEmpty(after))
                                        {
                                            before = "";
                                            after = "RootTag";
                                        }

                                        nativeCodes.Add(row[0].xsdPath,
                                            new Tuple<List<DataCell>, string, string>(row, before, after));
                                    }
                                }
                            }
                            break;
                        // SWIFT keys are the parent part of xsdPath plus the row text; repeats get
                        // an index suffix, so /B/20 then /B/20[1], /B/20[2] and so on.
                        case "SWIFT":
                            foreach (List<DataCell> row in dc)
                            {
                                if (row[0].IsParameter)
                                    continue;
                                if (row.Count > expressionColIdx && !string.IsNullOrEmpty(row[expressionColIdx].Text) && !string.IsNullOrEmpty(row[0].xsdPath)
                                    && !string.IsNullOrEmpty(row[0].Text))
                                {
                                    // With no '/' in the path, LastIndexOf gives -1 and the key is
                                    // just the row text.
                                    string tmpPath = row[0].xsdPath.Substring(0, row[0].xsdPath.LastIndexOf("/") + 1) + row[0].Text;
                                    if (!nativeCodes.ContainsKey(tmpPath))
                                        nativeCodes.Add(tmpPath, new Tuple<List<DataCell>, string, string>(row, null, null));
                                    else
                                    {
                                        int k = 1;
                                        while (nativeCodes.ContainsKey(tmpPath + "[" + k + "]"))
                                            k++;
                                        nativeCodes.Add(tmpPath + "[" + k + "]", new Tuple<List<DataCell>, string, string>(row, null, null));
                                    }

                                }
                            }
                            break;

                    }

                }

            }


            // Old cells and collapse marks are cleared before the rows are rebuilt from the XML;
            // the JSON flag is passed only when formId is JsonForm.
            GetSpreadSheetCtrl().SpreadSheet.ClearMatrix();
            content.collapsedCells.Clear();

            // Support Simple JSON for input Panel
            content.ComposeByXML(xd, additionalSchema, type == EShapeTypes.SubType.xIncludeInterfaceIn || type == EShapeTypes.SubType.xIncludeInterfaceOut,
                                dataStore != null && dataStore.GetDefaultedValue<string, string>("formId", "") == "JsonForm");



            // Everything below in this block writes the collected values into the rebuilt rows.
            if (isComingFromWizard)
            {

                if (systemParameters.Count > 0)
                {
                    // New parameter rows with a collected name are replaced by the old row objects
                    // and the grid is recomposed from that list.
                    List<List<DataCell>> dc = content.GetBaseData(-1, doExpandNodes: true);
                    for (int i = 0; i < dc.Count; i++)
                        if (dc[i][0].IsParameter && systemParameters.Keys.Contains(dc[i][0].Text))
                            dc[i] = systemParameters[dc[i][0].Text];

                    content.ComposeByCells(dc);

                }


                if (nativeCodes.Count > 0)
                {
                    // The rows are re-read after the rebuild so indices match what
                    // SetCellExpression addresses.
                    List<List<DataCell>> dc = content.GetBaseData(-1, doExpandNodes: true);

                    switch (dataStore["formId"])
                    {
                        case "CSVForm":
                        case "STAR":
                        case "TagValue":
                        case "Fixed":
                        case "BBForm":
                        case "EagleForm":
                            for (int i = 0; i < dc.Count; i++)
                            {
                                // Each matched key is removed once used, so an old row fills at
                                // most one new row: the first with that text.
                                if (dc[i].Count > expressionColIdx && nativeCodes.ContainsKey(dc[i][0].Text))
                                {
                                    string rootCode = dc[i][0].Text;
                                    foreach (int colIdx in paramsIdxs)
                                        if (nativeCodes[rootCode].Item1.Count > colIdx && !string.IsNullOrEmpty(nativeCodes[rootCode].Item1[colIdx].Text))
                                            SetCellExpression(nativeCodes[rootCode].Item1[colIdx].Text, i, colIdx);
                                    nativeCodes.Remove(rootCode);
                                }
                            }
                            break;
                        case "XMLForm":
                        case "XSDForm":
                        case "DBBindForm":
                        case "RAW":
                        case "JsonForm":
                            for (int i = 0; i < dc.Count; i++)
                            {
                                // Same as the flat case but matched on xsdPath; XWelriLor is
                                // handled separately because its paths may differ by a message
                                // node.
                                if (dc[i].Count > expressionColIdx && nativeCodes.ContainsKey(dc[i][0].xsdPath))
                                {
                                    string rootXPath = dc[i][0].xsdPath;
                                    foreach (int colIdx in paramsIdxs)
                                        if (nativeCodes[rootXPath].Item1.Count > colIdx && !string.IsNullOrEmpty(nativeCodes[rootXPath].Item1[colIdx].Text))
                                            SetCellExpression(nativeCodes[rootXPath].Item1[colIdx].Text, i, colIdx);
                                    nativeCodes.Remove(rootXPath);
                                }
                            }
                            break;
                        case "XWelriLor":
                            {
                                // Panel rename support (extension <-> document, etc.)
                                bool removeMsgNodeFromOld = false;
                                Regex oldMsgReplaceRegex = null;
                                // Old and new settings are read the same way: message mode counts
                                // as on unless its check value is exactly "False", and an
                                // extension reads the Ext variant and its root panel name.
                                bool isExtensionOld = settings != null && settings.GetDefaultedValue<string, string>("isExtension", "False") == true.ToString();
                                bool msgModeOld = isExtensionOld ? !(settings.GetDefaultedValue<string, string>("messageModeCheckExt", "") == false.ToString()) :
                                    settings == null || !(settings.GetDefaultedValue<string, string>("messageModeCheck", "") == false.ToString());
                                string panelNameOld = settings != null ? isExtensionOld ? settings.GetDefaultedValue<string, string>("extensionRootPanel", "") :
                                    settings.GetDefaultedValue<string, string>("panelName", "") : "";
                                string appPathOld = settings != null ? settings.GetDefaultedValue<string, string>("panelType", "") : "";

                                bool isExtensionNew = dataStore != null && dataStore.GetDefaultedValue<string, string>("isExtension", "False") == true.ToString();
                                bool msgModeNew = isExtensionNew ? !(dataStore.GetDefaultedValue<string, string>("messageModeCheckExt", "") == false.ToString()) :
                                                                    !(dataStore.GetDefaultedValue<string, string>("messageModeCheck", "") == false.ToString());
                                string panelNameNew = isExtensionNew ? dataStore.GetDefaultedValue<string, string>("extensionRootPanel", "") :
                                                                        dataStore.GetDefaultedValue<string, string>("panelName", "");
                                string appPathNew = dataStore.GetDefaultedValue<string, string>("panelType", "");

                                // If message mode went from on to off, old keys lose their leading
                                // message node; if it went from off to on, new paths lose theirs.
                                // Either way both sides are compared without that node.
                                if ((msgModeOld != msgModeNew) && msgModeOld)
                                    removeMsgNodeFromOld = true;

                                bool addMsgNodeToNew = (msgModeOld != msgModeNew) && msgModeNew;

                                // The pattern strips a leading "/<panelType>[...]" segment; with
                                // panelType Doc, /Doc[1]/A[1] becomes /A[1].
                                oldMsgReplaceRegex = new Regex(@"^/" + appPathOld + @"\[[^\[\]]*\]");

                                Regex newMsgReplaceRegex = new Regex(@"^/" + appPathNew + @"\[[^\[\]]*\]");

                                for (int i = 0; i < dc.Count; i++)
                                {
                                    string newPath = null;
                                    try
                                    {
                                        // Native-code rows already in the new grid are never
                                        // matched.
                                        if (dc[i][0].xsdType == NodeElement.NodeType.NativeCode)
                                            continue;

                                        // change signatures on "Native Parameters"
                                        if (dc[i][0].xsdType == NodeElement.NodeType.Element && dc[i][0].Text != "WelriLor"
                                            && !(GetSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(0, i).Settings.XSD_settings.Used == 1))
                                        {
                                            newPath = addMsgNodeToNew ? newMsgReplaceRegex.Replace(dc[i][0].xsdPath, "") : dc[i][0].xsdPath;

                                            if (nativeCodes.Keys.Any(x => (removeMsgNodeFromOld ? oldMsgReplaceRegex.Replace(x, "") : x).StartsWith(newPath)))
                                            {
                                                content.ToggleNode(i, false);
                                                dc = content.GetBaseData(-1, doExpandNodes: true);
                                            }
                                        }
                                        // newPath is built here only when the element branch above
                                        // did not set it.
                                        newPath = newPath == null ? addMsgNodeToNew ? newMsgReplaceRegex.Replace(dc[i][0].xsdPath, "") : dc[i][0].xsdPath : newPath;
                                        if (dc[i].Count > expressionColIdx)
                                        {
                                            // The first old key equal to newPath after the
                                            // optional strip is taken; for destination grids, keys
                                            // ending in a NativeCode index are excluded because
                                            // they are reinserted as whole rows below.
                                            string rootXPath = nativeCodes.Keys.FirstOrDefault(x =>
                                                    ((direction != x_content_direction.IN || !Regex.IsMatch(x, @"NativeCode\[\d *\]$"))
                                                    && (removeMsgNodeFromOld ? oldMsgReplaceRegex.Replace(x, "") : x) == newPath));

                                            if (rootXPath != null)
                                            {

                                                bool userAdd = true;

                                                // When an objectType row's new value differs from
                                                // the old one, the user chooses; "No" (button 1)
                                                // skips the copy but the key is still removed.
                                                if (newPath.EndsWith("objectType[1]") && dc[i][1].Text != nativeCodes[rootXPath].Item1[1].Text)
                                                {
                                                    TaskDialogResult taskDialogResult = TaskDialog.Show(new TaskDialogOptions
                                                    {
                                                        MainIcon = VistaTaskDialogIcon.Warning,
                                                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                                                        Title = "Warning",
                                                        MainInstruction = "The \"objectType\" value was changed.",
                                                        Content = $"The value should be \"{dc[i][1].Text}\".\nDo you want to keep the value \"{nativeCodes[rootXPath].Item1[1].Text}\"?",
                                                        CustomButtons = new string[] { "&Yes", "&No" },
                                                        AllowDialogCancellation = false
                                                    });
                                                    if (taskDialogResult.CustomButtonResult == 1)
                                                        userAdd = false;
                                                }

                                                if (userAdd)
                                                    foreach (int colIdx in paramsIdxs)
                                                        if (nativeCodes[rootXPath].Item1.Count > colIdx && !string.IsNullOrEmpty(nativeCodes[rootXPath].Item1[colIdx].Text))
                                                            SetCellExpression(nativeCodes[rootXPath].Item1[colIdx].Text, i, colIdx);


                                                nativeCodes.Remove(rootXPath);
                                            }
                                        }
                                    }
                                    catch { }
                                }

                                // For destination grids each leftover entry whose row text looks
                                // like "[NativeCode<n>]" is inserted back as a row; the index is
                                // decremented after a removal so the final increment re-examines
                                // the same position.
                                if (direction == x_content_direction.IN)
                                    for (int i = 0; i < nativeCodes.Count;)

                                    {
                                        var nativeCodeRule = nativeCodes.ElementAt(i);
                                        if (!Regex.IsMatch(nativeCodeRule.Value.Item1[0].Text, @"^\[NativeCode\d*\]$"))
                                        {
                                            i++;
                                            continue;
                                        }

                                        // Rows are re-read on every pass since each insertion
                                        // shifts the rows below it.
                                        dc = content.GetBaseData(-1, doExpandNodes: true);


                                        if (string.IsNullOrEmpty(nativeCodeRule.Value.Item2) && nativeCodeRule.Value.Item3 == "RootTag")
                                        {
                                            GetSpreadSheetCtrl().SpreadSheet.InsertRow(0, nativeCodeRule.Value.Item1, 1, autoTranslate: false);
                                            nativeCodes.Remove(nativeCodeRule.Key);
                                            i--;
                                        }
                                        else
                                        {
                                            // The scan runs from the bottom up and stops before
                                            // row 0; the row is inserted after the row holding its
                                            // old predecessor's path or before the row holding its
                                            // old successor's path, whichever is met first. With
                                            // no match the entry stays.
                                            for (int j = dc.Count - 1; j > 0; j--)
                                            {
                                                if (dc[j][0].xsdPath == nativeCodeRule.Value.Item2)
                                                {
                                                    GetSpreadSheetCtrl().SpreadSheet.InsertRow(j + 1, nativeCodeRule.Value.Item1, 1, autoTranslate: false);
                                                    nativeCodes.Remove(nativeCodeRule.Key);
                                                    i--;
                                                    break;
                                                }
                                                else if (dc[j][0].xsdPath == nativeCodeRule.Value.Item3)
                                                {
                                                    GetSpreadSheetCtrl().SpreadSheet.InsertRow(j, nativeCodeRule.Value.Item1, 1, autoTranslate: false);
                                                    nativeCodes.Remove(nativeCodeRule.Key);
                                                    i--;
                                                    break;
                                                }
                                            }
                                        }
                                        i++;


                                    }


                                // check nonFound Codes .. (due to arrays standards)
                                if (nativeCodes.Count > 0 && !string.IsNullOrEmpty(panelNameOld) && panelNameOld == panelNameNew)
                                {
                                    dc = content.GetBaseData(-1, doExpandNodes: true);
                                    // tmp is the working copy because nativeCodes is being
                                    // enumerated; only keys that find an exact match are removed
                                    // from it.
                                    Dictionary<string, Tuple<List<DataCell>, string, string>> tmp = nativeCodes.ToDictionary(x => x.Key, x => x.Value);
                                    List<string> removeProcessedNodes = new List<string>();
                                    foreach (KeyValuePair<string, Tuple<List<DataCell>, string, string>> pair in nativeCodes)
                                    {
                                        for (int j = 0; j < dc.Count; j++)
                                        {
                                            if (dc[j][0].xsdPath == pair.Key)
                                            {
                                                foreach (int colIdx in paramsIdxs)
                                                    if (pair.Value.Item1.Count > colIdx && !string.IsNullOrEmpty(pair.Value.Item1[colIdx].Text))
                                                        SetCellExpression(pair.Value.Item1[colIdx].Text, j, colIdx);
                                                tmp.Remove(pair.Key);
                                                break;
                                            }
                                            else
                                            {
                                                // Only repeating nodes are considered: xsdMax -1
                                                // means unbounded, and anything above 1 allows more
                                                // than one instance.
                                                if (!(dc[j][0].xsdMax == -1 || dc[j][0].xsdMax > 1))
                                                    continue;
                                                // The pattern is the path up to its last '[';
                                                // /R[1]/Item[2] gives /R[1]/Item[, so ip is 2. A key
                                                // /R[1]/Item[4]/V[1] starts with it and yields 4, so
                                                // since 2 < 4 the node is cloned.
                                                string pattern = dc[j][0].xsdPath.Substring(0, dc[j][0].xsdPath.LastIndexOf('[') + 1);
                                                if (pair.Key.StartsWith(pattern))
                                                {

                                                    int ip = Int32.Parse(Regex.Match(dc[j][0].xsdPath, @"(?<=\[)\d+(?=]$)").Value);
                                                    int inc = Int32.Parse(Regex.Match(pair.Key.TrimStart(pattern), @"^\d+").Value);
                                                    if (ip < inc && !removeProcessedNodes.Contains(dc[j][0].xsdPath))
                                                    {
                                                        // The path at this position after the re-read is
                                                        // recorded so that position is not cloned again; the
                                                        // loop then continues over the re-read rows,
                                                        // including any added by the clone.
                                                        content.CloneNode(j);
                                                        dc = content.GetBaseData(-1, doExpandNodes: true);
                                                        removeProcessedNodes.Add(dc[j][0].xsdPath);
                                                    }
                                                }

                                            }


                                        }
                                    }

                                    // What is left are codes with no exact path in the new grid.
                                    nativeCodes = tmp;

                                    if (nativeCodes.Count > 0)
                                    {
                                        // Each unplaced code is listed with its key-column value;
                                        // the expanded text shows at most 2000 characters followed
                                        // by " ..".
                                        StringBuilder sb = new StringBuilder();
                                        foreach (KeyValuePair<string, Tuple<List<DataCell>, string, string>> pair in nativeCodes)
                                            sb.AppendFormat("element: \"{0}\" value: \"{1}\"{2}", pair.Key, pair.Value.Item1[expressionColIdx].Text, Environment.NewLine);

                                        TaskDialogResult taskDialogResult = TaskDialog.Show(new TaskDialogOptions
                                        {
                                            MainIcon = VistaTaskDialogIcon.Warning,
                                            Owner = SolmeNex.Core.Utils.ActiveWindow,
                                            Title = "Warning",
                                            MainInstruction = ErrorInfo.getInstance().GetErrorMessage(73),
                                            ExpandedInfo = sb.ToString().Length <= 2000 ? sb.ToString() : sb.ToString().Substring(0, 2000) + " ..",
                                            ExpandedByDefault = true,
                                            CustomButtons = new string[] { " Copy to Clipboard ", "&OK", "&Cancel" },
                                            AllowDialogCancellation = false
                                        });
                                        // Button 0 copies the full list, 1 (OK) keeps the result
                                        // and 2 (Cancel) undoes on the drawing canvas and clears
                                        // isRefreshdone.
                                        if (taskDialogResult.CustomButtonResult == 0)
                                            System.Windows.Clipboard.SetText(sb.ToString());
                                        else
                                            if (taskDialogResult.CustomButtonResult == 2)
                                        {

                                            CanvasLib.CanvasObject.DrawingCanvas dt = ctx as CanvasLib.CanvasObject.DrawingCanvas;
                                            if (dt != null)
                                            {
                                                dt.Undo();
                                                isRefreshdone = false;
                                            }
                                        }
                                    }

                                }
                            }
                            break;
                        case "SWIFT":
                            // SWIFT rows rebuild the same parent-path-plus-text key; an exact key
                            // is used first, otherwise the first indexed variant "key[n]" in
                            // dictionary order, each used only once.
                            for (int i = 0; i < dc.Count; i++)
                            {
                                if (dc[i].Count > expressionColIdx)
                                {
                                    string swiftPath = dc[i][0].xsdPath.Substring(0, dc[i][0].xsdPath.LastIndexOf("/") + 1) + dc[i][0].Text;
                                    if (nativeCodes.ContainsKey(swiftPath))
                                    {
                                        foreach (int colIdx in paramsIdxs)
                                            if (nativeCodes[swiftPath].Item1.Count > colIdx && !string.IsNullOrEmpty(nativeCodes[swiftPath].Item1[colIdx].Text))
                                                SetCellExpression(nativeCodes[swiftPath].Item1[colIdx].Text, i, colIdx);
                                        nativeCodes.Remove(swiftPath);
                                    }
                                    else
                                    {
                                        for (int n = 0; n < nativeCodes.Count; n++)
                                        {
                                            string indexedPath = nativeCodes.ElementAt(n).Key;
                                            if (indexedPath.StartsWith(swiftPath + "[") && indexedPath.EndsWith("]"))
                                            {
                                                foreach (int colIdx in paramsIdxs)
                                                    if (nativeCodes[indexedPath].Item1.Count > colIdx && !string.IsNullOrEmpty(nativeCodes[indexedPath].Item1[colIdx].Text))
                                                        SetCellExpression(nativeCodes[indexedPath].Item1[colIdx].Text, i, colIdx);
                                                nativeCodes.Remove(indexedPath);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                    }
                }
            }



            // Interface and join shapes skip the extension subtraction and keep their title.
            if (type != EShapeTypes.SubType.xIncludeInterfaceOut && type != EShapeTypes.SubType.xIncludeInterfaceIn &&
                    type != EShapeTypes.SubType.xTranslatorJoinDataSet && type != EShapeTypes.SubType.xTranslatorJoinKeys &&
                    type != EShapeTypes.SubType.xTranslatorJoinResult)
            {
                // On an extension worksheet the single read-only shape of the same type acts as
                // the parent; its rows are subtracted from these, and with zero or several
                // candidates nothing is subtracted.
                if (((IDrawingCanvas)ctx).GetWorksheet()?.xRestriction == SolmeNex.Interfaces.WorkSheetRestriction.EXTENSION)
                {

                    string extensionName = null;
                    string extensionRootPanel = null;
                    if (dataStore != null)
                    {
                        if (dataStore.ContainsKey("extensionName"))
                            extensionName = dataStore["extensionName"];
                        if (dataStore.ContainsKey("extensionRootPanel"))
                            extensionRootPanel = dataStore["extensionRootPanel"];

                    }


                    List<Shape> parents = ((IDrawingCanvas)ctx).shapes.Where(_s => _s.type == type && _s.IsReadOnly).ToList();
                    if (parents.Count == 1)
                    {
                        ShapeGrid parent = parents[0] as ShapeGrid;
                        List<List<DataCell>> parentDc = parent.content.GetBaseData(-1, doExpandNodes: true);
                        List<List<DataCell>> dc = content.GetBaseData(-1, doExpandNodes: true);

                        substractGrids(ref dc, parentDc, extensionName, extensionRootPanel);

                        content.ComposeByCells(dc);
                    }

                }

                // Without a title the default label depends on direction.
                if (string.IsNullOrEmpty(title))
                {
                    if (direction == x_content_direction.OUT)
                        this.title = "Source";
                    else
                        this.title = "Destination";

                }
                else
                {
                    if (direction == x_content_direction.OUT)
                    {

                        // The text after the last backslash is used, backslash included:
                        // "C:\a\b.xml" gives "Source: \b.xml"; with no backslash, index -1 becomes
                        // 0 and the whole title is kept.
                        this.title = "Source: " + title.Substring(Math.Max(0, title.LastIndexOf("\\")));
                    }
                    else
                    {
                        this.title = "Destination: " + title.Substring(Math.Max(0, title.LastIndexOf("\\")));
                        // A WelriLor destination shows its WelriLor name instead, plus the
                        // extension name in parentheses when isExtension is "True".
                        if (dataStore != null && content.IsWelriLor)
                        {
                            this.title = "Destination: " + TryGetWelriLorName(dataStore);
                            if (dataStore.ContainsKey("isExtension") && dataStore["isExtension"] == true.ToString())
                                this.title += dataStore.ContainsKey("extensionName") ? " (" + dataStore["extensionName"] + ")" : "";
                        }
                    }
                }
            }

            if (direction == x_content_direction.OUT)
            {
                // Aliases now map to new row indices; saved lines whose alias no longer exists are
                // dropped.
                Dictionary<string, int> aliases = GetAliases();
                foreach (KeyValuePair<CanvasLib.Objects.connection_t, String> conn in outConnections)
                {
                    if (aliases.ContainsKey(conn.Value))
                    {
                        CanvasLib.Objects.connection_t tmpConn = conn.Key;
                        ((IDrawingCanvas)ctx).connect(this, tmpConn.toObj, aliases[conn.Value], tmpConn.conn.toIDX, false, true);
                    }
                }
            }

            // For Fixed forms column 3 of each parsed sizes row goes into the Width column,
            // shifted down one row, so sizes row 0 lands on grid row 1.
            if (dataStore != null && dataStore.GetDefaultedValue<string, string>("formId", "") == "Fixed")
            {
                if (dataStore.ContainsKey("sizesGrid"))
                {
                    int widthIdx = GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Width");
                    if (widthIdx != -1)
                    {
                        List<List<DataCell>> sizesArray = ParseSizesGrid_ForFIXED(dataStore["sizesGrid"]);
                        for (int i = 0; i < sizesArray.Count; i++)
                            SetCellExpression(sizesArray[i][3].Text, i + 1, widthIdx);

                    }
                }
            }

            // ConverterToXmlFromDb stuff
            SolmeNex.Interfaces.IWorkSheet ws = ((IDrawingCanvas)ctx).GetWorksheet();


            // Applies only to a receiver inside a streaming group on an XML worksheet.
            if (type == EShapeTypes.SubType.xReceiver && ws != null && ws.xtype == SolmeNex.Interfaces.WorkSheetType.XML && ws.ParentShape != null && ws.ParentShape is ShapeGROUP
                    && (ws.ParentShape as ShapeGROUP).ctxIsStreaming)
            {
                // Start_Index defaults to 0; a value that is not a number makes Int32.Parse throw.
                int startIndex = Int32.Parse(ws.WorkSheetProperties.GetDefaultedValue<string, string>("Start_Index", "0"));

                List<Shape> shapes = ((ws.ParentShape as ShapeGROUP).ctx is IDrawingCanvas) ? ((ws.ParentShape as ShapeGROUP).ctx as IDrawingCanvas).shapes : new List<Shape>();
                Shape senderShape = shapes != null ? shapes.Find(d => d.type == EShapeTypes.SubType.xReceiver) : null;
                // Rows come from the first receiver in the parent group's canvas, or from this
                // grid if none is found.
                List<List<DataCell>> dc = senderShape != null ? (senderShape as ShapeGrid).GetSpreadSheetCtrl().GetCellsMatrix(0) : content.GetBaseData(-1, doExpandNodes: true);


                List<List<DataCell>> newDC = new List<List<DataCell>>();

                if (dc != null && dc.Count > 0 && dc.Count > startIndex)
                {
                    // The start row and the run of deeper rows directly after it are kept, column
                    // 1 cleared. With start 2 and depths 0,1,1,2,2,1, rows 2, 3 and 4 are kept and
                    // row 5 stops the scan. If the start index is past the end, the rows are used
                    // unchanged.
                    int deep = dc[startIndex][0].Deep;

                    dc[startIndex][1].Text = "";
                    newDC.Add(dc[startIndex]);
                    // The scan stops at the first row after the start row that is not deeper.
                    for (int i = startIndex; i < dc.Count; i++)
                    {
                        List<DataCell> cells = dc[i];
                        if (cells[0].Deep > deep)
                        {
                            cells[1].Text = "";
                            newDC.Add(cells);
                        }
                        else if (i > startIndex)
                            break;
                    }

                    dc = newDC;
                }

                content.ComposeByCells(dc);
            }

            // BaseContent is refreshed from the final expanded rows before state is saved and the
            // canvas redrawn.
            content.BaseContent = content.GetBaseData(-1, doExpandNodes: true);

            ((IDrawingCanvas)ctx).SaveState();
            ((IDrawingCanvas)ctx).Refresh();



        }
    }
}
