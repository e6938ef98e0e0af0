/*
 * Decides whether a grid row may move one place up or down and performs the move by rearranging
 * the spreadsheet control's cell matrix; it also looks up grid settings with a fallback to the
 * schema's settings. IsReorderAllowed and the per-direction checks gate MoveUp and MoveDown, and
 * each move method re-runs its check before changing anything. For most forms a move swaps a
 * single row with its neighbour. For XWelriLor it swaps a whole repeated element, with its
 * descendant rows, against the adjacent sibling and renumbers the index in their paths. After a
 * move the matrix is pushed back into the spreadsheet, colouring and connections are refreshed,
 * and the offset tells the caller how far the row travelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;
using XSpreadSheet.Tests;


namespace CanvasLib
{
    public partial class ShapeGrid : Shape, IDataSourceFormSource
    {
        // Settings para el grid  de la tarea diferente a los de el schema (evitar contaminacion).
        public Dictionary<string, string> getSettings(string settingName = "settingsFromTask")
        {
            // Null is returned when the store is empty or no settings are found.
            Dictionary<string, string> settings = null;
            if (dataStore == null || dataStore.Count == 0) return settings;

            // The stored value is a serialized string-to-string dictionary. When its formId is
            // "TranslatorDefined", the entry is ignored and the "settings" entry is returned
            // instead. For example, getSettings() on a task whose stored formId is
            // TranslatorDefined yields getSettings("settings").
            if (dataStore.ContainsKey(settingName))
            {
                Dictionary<string, string> temp =
                    WorksheetSerializer.DeserializeObject<Dictionary<string, string>>(this.dataStore[settingName],true);
                settings = null;
                if (temp != null)
                    settings = temp["formId"] == "TranslatorDefined" ? getSettings("settings") : temp;

            }
            else
            {
                //Tengo settings del schema?.
                settings = settingName != "settings" ? getSettings("settings") : null;
            }
            // A missing key falls back to the "settings" entry. Asking for "settings" itself when
            // it is missing gives null.
            return settings;
        }

        /// <summary>
        /// True only for the four source/receiver subtypes combined with one of the eight listed
        /// form ids. Both the up and down checks start with it.
        /// </summary>
        private static bool IsReorderAllowed(EShapeTypes.SubType type, string formId)
        {
            return (type == EShapeTypes.SubType.xSource ||
                        type == EShapeTypes.SubType.xReceiver ||
                        type == EShapeTypes.SubType.xXSLTSource ||
                        type == EShapeTypes.SubType.xXSLTReceiver) &&
                        (formId == "CSVForm" || formId == "TagValue" || formId == "STAR" || formId == "Fixed" || formId == "XMLForm" || formId == "XSDForm" || formId == "JsonForm" || formId == "XWelriLor");
        }

        //Para CSV, STAR, TagValue...
        /// <summary>
        /// Move Down/Up. Element reordering in the DataGrid means that whole class reordering in
        /// the dotNET part of the contract, by doing this modification it could happen that the contract 
        /// would be inconsistent, for example a field pointed by global variable could be below of the dependencies...
        /// </summary>
        private bool IsMoveUpEnabled(int idx)
        {
            // No row can move while the content is expanding.
            if (content.IsInExpandProcess)
                return false;

            if (IsReorderAllowed(type, content.ContentType))
            {
                // Sheet 0's matrix is the list of rows. Each row's first cell carries the
                // IsComplex, Deep, xsdMax and xsdPath data that the checks read.
                List<List<DataCell>> cellsMatrix = GetSpreadSheetCtrl().GetCellsMatrix(0);
                // Row 0 can never move up. Nothing moves while GetSortedColumn returns anything
                // but -1, or when idx is past the last row.
                if (idx < 1 || GetSpreadSheetCtrl().SpreadSheet.GetSortedColumn() != -1 || cellsMatrix.Count() <= idx)
                    return false;
                // When a tab panel has a selected tab, only the tabs with Uid "default_all" or
                // "default_simple" allow moves. With no panel or no selection this check passes.
                if (GetSpreadSheetCtrl().GridTabPanel != null &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem != null &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem.Uid != "default_all" &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem.Uid != "default_simple")
                    return false;
                // Flat forms swap only simple rows, XMLForm only rows at the same depth, and
                // XWelriLor only elements that may repeat (xsdMax -1 or above 1).
                if ((!cellsMatrix[idx][0].IsComplex && !cellsMatrix[idx - 1][0].IsComplex && content.ContentType != "XMLForm" && content.ContentType != "XSDForm" && content.ContentType != "JsonForm" && content.ContentType != "XWelriLor")
                    || (content.ContentType == "XMLForm" && cellsMatrix[idx].Count > 0 && cellsMatrix[idx - 1].Count > 0 && cellsMatrix[idx][0].Deep == cellsMatrix[idx - 1][0].Deep)
                    || (content.ContentType == "XWelriLor" && cellsMatrix[idx].Count > 0 && (cellsMatrix[idx][0].xsdMax == -1 || cellsMatrix[idx][0].xsdMax > 1)))
                    return true;
            }

            return false;
        }
        private bool IsMoveDownEnabled(int idx)
        {
            if (content.IsInExpandProcess)
                return false;

            if (IsReorderAllowed(type, content.ContentType))
            {
                List<List<DataCell>> cellsMatrix = GetSpreadSheetCtrl().GetCellsMatrix(0);
                // Moving down needs idx of at least 1 and a row at idx + 1, so the last row never
                // moves down.
                if (idx <= 0 || GetSpreadSheetCtrl().SpreadSheet.GetSortedColumn() != -1 || cellsMatrix.Count() <= idx + 1)
                    return false;
                if (GetSpreadSheetCtrl().GridTabPanel != null &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem != null &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem.Uid != "default_all" &&
                    GetSpreadSheetCtrl().GridTabPanel.SelectedItem.Uid != "default_simple")
                    return false;
                // Besides both rows being simple, the row below must not be followed by a deeper
                // row. For example, Deep values 1, 1, 2 at idx, idx + 1 and idx + 2 refuse the
                // move, while 1, 1, 1 allow it.
                if ((!cellsMatrix[idx][0].IsComplex && !cellsMatrix[idx + 1][0].IsComplex &&
                    (cellsMatrix.Count <= idx + 2 || cellsMatrix[idx + 1][0].Deep >= cellsMatrix[idx + 2][0].Deep) &&
                    (content.ContentType != "XMLForm" && content.ContentType != "XSDForm" && content.ContentType != "JsonForm" && content.ContentType != "XWelriLor")) ||
                    (content.ContentType == "XMLForm" && cellsMatrix[idx].Count > 0 && cellsMatrix[idx + 1].Count > 0 && cellsMatrix[idx][0].Deep == cellsMatrix[idx + 1][0].Deep)
                    || (content.ContentType == "XWelriLor" && cellsMatrix[idx].Count > 0 && (cellsMatrix[idx][0].xsdMax == -1 || cellsMatrix[idx][0].xsdMax > 1)))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Moves the grid element one position higher upward (swaps it with the element above it)
        /// </summary>
        /// <param name="fromIdx">Index (in the grid) of the element that has to be moved up</param>
        /// <param name="offset">Return number of rows that should be moved instead of one</param>
        private bool MoveUp(int fromIdx, out int offset)
        {
            // The check is repeated here, so a refused move returns false with offset 0 without
            // touching the matrix.
            if (IsMoveUpEnabled(fromIdx))
            {
                try
                {
                    List<List<DataCell>> cellsMatrix = GetSpreadSheetCtrl().GetCellsMatrix(0);

                    // For XWelriLor the unit of movement is a repeated element together with its
                    // descendants, identified by a path ending in an index such as /a/b[3].
                    if (content.ContentType == "XWelriLor")
                    {
                        offset = 0;
                        string path = cellsMatrix[fromIdx][0].xsdPath;
                        // For path /a/b[3], element becomes /a/b, currentPos 3 and newPos 2. A
                        // path without a trailing [n] makes Substring or int.Parse throw, and the
                        // catch below reports it and returns false.
                        string element = path.Substring(0, path.LastIndexOf('['));
                        var currentPos = int.Parse(Regex.Match(path, @"(?<=\[)\d+(?=\]$)").Value);
                        var newPos = currentPos - 1;
                        // If no earlier row is another instance of the same element, there is
                        // nothing to swap with and the move is refused. Rows under this path and
                        // rows of other elements do not count as instances.
                        if (cellsMatrix.GetRange(0, fromIdx).All(r => r[0].xsdPath.StartsWith(path) || !r[0].xsdPath.StartsWith(element + "[")))
                            return false;

                        int last = fromIdx,
                            first = fromIdx;
                        // The block runs from fromIdx through every following row whose path
                        // starts with the moving path, which are its descendant rows.
                        while (last + 1 < cellsMatrix.Count && cellsMatrix[last + 1][0].xsdPath.StartsWith(path))
                            last++;

                        List<List<DataCell>> movingEls = cellsMatrix.GetRange(first, last - first + 1).ToList();

                        // The anchored replace renames only the leading element index, so
                        // /a/b[3]/c[1] becomes /a/b[2]/c[1]. xsd_element.Path is kept equal to
                        // xsdPath.
                        movingEls.ForEach(r => { r[0].xsdPath = Regex.Replace(r[0].xsdPath, $@"^{Regex.Escape(element)}\[{currentPos}\]", $"{element}[{newPos}]"); r[0].xsd_element.Path = r[0].xsdPath; });

                        cellsMatrix.RemoveRange(first, last - first + 1);

                        int firstPos = -1;
                        // After the block is removed, rows above it that belong to the previous
                        // sibling are given the old index. The scan runs down to index 1, so
                        // firstPos ends at the topmost matching row, which is the start of that
                        // sibling's block. Row 0 is not scanned.
                        for (int temp = first - 1; temp > 0; temp--)
                        {
                            if (!cellsMatrix[temp][0].xsdPath.StartsWith(element + "[" + newPos + "]"))
                                continue;

                            firstPos = temp;
                            cellsMatrix[temp][0].xsdPath = Regex.Replace(cellsMatrix[temp][0].xsdPath, $@"^{Regex.Escape(element)}\[{newPos}\]", $"{element}[{currentPos}]");
                            cellsMatrix[temp][0].xsd_element.Path = cellsMatrix[temp][0].xsdPath;
                        }

                        string currentPath = $"{element}[{currentPos}]";
                        string newPath = $"{element}[{newPos}]";

                        // Swap collapsed cells HERE
                        Func<string, string> swapPath = xsdPath =>
                        {
                            if (xsdPath.StartsWith(currentPath))
                                xsdPath = xsdPath.Replace(currentPath, newPath);
                            else if (xsdPath.StartsWith(newPath))
                                xsdPath = xsdPath.Replace(newPath, currentPath);

                            return xsdPath;
                        };

                        // Collapsed rows are held apart from the matrix, so their keys and
                        // first-cell paths are swapped the same way to stay in step with the
                        // visible rows. swapPath replaces one sibling prefix with the other
                        // whenever a path starts with either.
                        content.collapsedCells = content.collapsedCells.ToDictionary(x =>
                        {
                            return swapPath.Invoke(x.Key);
                        }, x =>
                        {
                            x.Value[0].xsdPath = swapPath.Invoke(x.Value[0].xsdPath);
                            x.Value[0].xsd_element.Path = x.Value[0].xsdPath;
                            return x.Value;
                        });

                        // Cache entries are rekeyed through swapPath. A row that already starts
                        // with the entry's new key is skipped, so a path renamed earlier is not
                        // swapped back.
                        content.cacheItems = content.cacheItems.ToDictionary(
                            x => swapPath(x.Key),
                            x =>
                            {
                                x.Value.ForEach(r =>
                                {
                                    var currentKeyPath = swapPath.Invoke(x.Key);
                                    if (r[0].xsdPath.StartsWith(currentKeyPath)) return;
                                    r[0].xsdPath = swapPath.Invoke(r[0].xsdPath);
                                    r[0].xsd_element.Path = r[0].xsdPath;
                                });

                                return x.Value;
                            }
                            );

                        // Inserting the reversed list one row at a time at the same index restores
                        // the original order starting at firstPos.
                        movingEls.Reverse();

                        foreach (List<DataCell> r in movingEls)
                            cellsMatrix.Insert(firstPos, r);

                        // Example: a previous sibling at rows 2-4 and the moving block at rows 5-6
                        // give firstPos 2. The block lands at rows 2-3, the sibling at rows 4-6,
                        // and offset is -3.
                        offset = firstPos - first;
                    }
                    else
                    {
                        // Other forms move one row: removing it and inserting it at fromIdx - 1
                        // swaps it with the row above.
                        List<DataCell> temp = cellsMatrix[fromIdx];
                        cellsMatrix.RemoveAt(fromIdx);
                        cellsMatrix.Insert(fromIdx - 1, temp);
                        offset = -1;
                    }
                    // The column count passed is the length of the longest row. The refreshes that
                    // follow bring colouring and expression connections in line with the new
                    // order.
                    GetSpreadSheetCtrl().SpreadSheet.FetchSpreadSheet(cellsMatrix,
                        cellsMatrix.OrderByDescending(r => r.Count()).First().Count, cellsMatrix.Count);
                    content.RefreshCellsColoringInGrid();
                    content.RefreshConnectionsByExpression();
                    return true;
                }
                catch (Exception exc)
                {
                    // Any exception is reported, and the method then returns false with offset 0.
                    Utils.ReportException(exc);
                }
            }

            offset = 0;
            return false;
        }
        /// <summary>
        /// Moves the grid element one position lower downward (swaps it with the element below it)
        /// </summary>
        /// <param name="fromIdx">Index (in the grid) of the element that has to be moved down</param>
        /// <param name="offset">Return number of rows that should be moved instead of one</param>
        private bool MoveDown(int fromIdx, out int offset)
        {
            // Works like MoveUp in the other direction, and the down check is re-run first.
            if (IsMoveDownEnabled(fromIdx))
            {
                try
                {
                    List<List<DataCell>> cellsMatrix = GetSpreadSheetCtrl().GetCellsMatrix(0);

                    if (content.ContentType == "XWelriLor")
                    {
                        offset = 0;
                        string path = cellsMatrix[fromIdx][0].xsdPath;
                        string element = path.Substring(0, path.LastIndexOf('['));
                        var currentPos = int.Parse(Regex.Match(path, @"(?<=\[)\d+(?=\]$)").Value);
                        // newPos is one above currentPos, so /a/b[3] swaps with /a/b[4].
                        var newPos = currentPos + 1;

                        // The move is refused when no later row is another instance of the element
                        // outside the moving block.
                        if (cellsMatrix.Count < fromIdx || cellsMatrix.GetRange(fromIdx + 1, cellsMatrix.Count - fromIdx - 1).All(r => r[0].xsdPath.StartsWith(path) || !r[0].xsdPath.StartsWith(element + "[")))
                            return false;

                        int last = fromIdx,
                            first = fromIdx;
                        while (last + 1 < cellsMatrix.Count && cellsMatrix[last + 1][0].xsdPath.StartsWith(path))
                            last++;

                        List<List<DataCell>> movingEls = cellsMatrix.GetRange(first, last - first + 1).ToList();

                        movingEls.ForEach(r => { r[0].xsdPath = Regex.Replace(r[0].xsdPath, $@"^{Regex.Escape(element)}\[{currentPos}\]", $"{element}[{newPos}]"); r[0].xsd_element.Path = r[0].xsdPath; });

                        cellsMatrix.RemoveRange(first, last - first + 1);

                        int lastPos = -1;
                        // After the removal, index first holds the row that followed the block.
                        // The forward scan gives the next sibling's rows the old index, and
                        // lastPos ends at the last of them.
                        for (int temp = first; temp < cellsMatrix.Count; temp++)
                        {
                            if (!cellsMatrix[temp][0].xsdPath.StartsWith(element + "[" + newPos + "]"))
                                continue;
                            lastPos = temp;
                            cellsMatrix[temp][0].xsdPath = Regex.Replace(cellsMatrix[temp][0].xsdPath, $@"^{Regex.Escape(element)}\[{newPos}\]", $"{element}[{currentPos}]");
                            cellsMatrix[temp][0].xsd_element.Path = cellsMatrix[temp][0].xsdPath;
                        }

                        string currentPath = $"{element}[{currentPos}]";
                        string newPath = $"{element}[{newPos}]";

                        // Swap collapsed cells HERE
                        Func<string, string> swapPath = xsdPath =>
                        {
                            if (xsdPath.StartsWith(currentPath))
                                xsdPath = xsdPath.Replace(currentPath, newPath);
                            else if (xsdPath.StartsWith(newPath))
                                xsdPath = xsdPath.Replace(newPath, currentPath);

                            return xsdPath;
                        };

                        // Collapsed cells and cache entries get the same prefix swap as in MoveUp.
                        content.collapsedCells = content.collapsedCells.ToDictionary(x =>
                        {
                            return swapPath.Invoke(x.Key);
                        }, x =>
                        {
                            x.Value[0].xsdPath = swapPath.Invoke(x.Value[0].xsdPath);
                            x.Value[0].xsd_element.Path = x.Value[0].xsdPath;
                            return x.Value;
                        });

                        content.cacheItems = content.cacheItems.ToDictionary(
                            x => swapPath(x.Key),
                            x =>
                            {
                                x.Value.ForEach(r =>
                                {
                                    var currentKeyPath = swapPath.Invoke(x.Key);
                                    if (r[0].xsdPath.StartsWith(currentKeyPath)) return;
                                    r[0].xsdPath = swapPath.Invoke(r[0].xsdPath);
                                    r[0].xsd_element.Path = r[0].xsdPath;
                                });

                                return x.Value;
                            }
                            );

                        movingEls.Reverse();

                        // Inserting the reversed block at lastPos + 1 puts it, in its original
                        // order, right after the sibling.
                        foreach (List<DataCell> r in movingEls)
                            cellsMatrix.Insert(lastPos + 1, r);

                        // Example: a block at rows 5-6 and a next sibling at rows 7-9 leave the
                        // sibling at rows 5-7 after the removal. lastPos is 7, the block lands at
                        // rows 8-9, and offset is 3.
                        offset = lastPos + 1 - first;
                    }
                    else
                    {
                        // Other forms move one row: removing it and inserting it at fromIdx + 1
                        // swaps it with the row below.
                        List<DataCell> temp = cellsMatrix[fromIdx];
                        cellsMatrix.RemoveAt(fromIdx);
                        cellsMatrix.Insert(fromIdx + 1, temp);
                        offset = 1;
                    }

                    // The matrix is pushed back with the longest row's length as the column count,
                    // then colouring and connections are refreshed.
                    GetSpreadSheetCtrl().SpreadSheet.FetchSpreadSheet(cellsMatrix,
                        cellsMatrix.OrderByDescending(r => r.Count()).First().Count, cellsMatrix.Count);
                    content.RefreshCellsColoringInGrid();
                    content.RefreshConnectionsByExpression();
                    return true;
                }
                catch (Exception exc)
                {
                    // Any exception is reported, and the method then returns false with offset 0.
                    Utils.ReportException(exc);
                }
            }

            offset = 0;
            return false;
        }
    }
}
