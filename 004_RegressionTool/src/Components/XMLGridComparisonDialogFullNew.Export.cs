/*
 * Exports the comparison grid and its summary metrics to a new xlsx workbook with two sheets,
 * writing cells one at a time through OpenXmlWriter rather than building a DOM. The method goes
 * over every page of the grid twice with BuildViewForPage. The first pass collects the distinct
 * visible columns and gives each a place in one combined column order. The second pass writes each
 * row of "Comparison results". During that pass it gathers exception, approval and comment
 * statuses and pushes them back into the dialog. It also records, per column header, the cell that
 * summary hyperlinks point to. The summary sheet is written next from the status grids, file
 * metrics and column metrics. The stylesheet is appended last so that fills and formats created
 * while writing are included, and the page that was on screen is rebuilt at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using DocumentFormat.OpenXml;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using static RegressionTool.Utils;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for XMLGridComparisonDialogFullNew.xaml
    /// </summary>
    public partial class XMLGridComparisonDialogFullNew : UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Builds the whole workbook in one call and leaves the dialog on the page that was showing
        /// before. It has side effects beyond the file: it cancels any running background job and
        /// replaces allExceptionStatusRecords and allApprovalStatusRecords. It also refreshes the
        /// status and comment metrics from what it read while writing rows.
        /// </summary>
        public void exportToExcel(string path)
        {
            // Minimum column width in Excel character units; a computed width smaller than this is
            // raised to it on both sheets.
            double defaultColumnWidth = 20;
            FileInfo file = new FileInfo(path);
            // Any file already at the path is removed before the package is created at that path.
            if (file.Exists)
            {
                file.Delete();
            }

            // CancelAsync only requests cancellation; the two refresh buttons are re-enabled so
            // the user can start the metric refresh again.
            if (asyncWorker.IsBusy)
            {
                asyncWorker.CancelAsync();
                BtnRefreshCommentMetrics.IsEnabled = true;
                BtnRefreshMetrics.IsEnabled = true;
            }

            // Create a spreadsheet document by supplying the filepath.
            // By default, AutoSave = true, Editable = true, and Type = xlsx.
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                // Maps each WPF colour to the index of the cell format made for it. Each distinct
                // cell colour then gets exactly one fill and one format, however many cells use
                // it.
                var colorToStyleDict = new Dictionary<Color, UInt32>();

                // Add a WorkbookPart to the document.
                WorkbookPart workbookpart = document.AddWorkbookPart();
                workbookpart.Workbook = new Workbook();

                // Add Sheets to the Workbook.
                Sheets sheets = workbookpart.Workbook.AppendChild<Sheets>(new Sheets());

                // Add styles
                var styles = workbookpart.AddNewPart<WorkbookStylesPart>();
                var stylesheet = new Stylesheet();

                var fonts = new DocumentFormat.OpenXml.Spreadsheet.Fonts();
                // Font index 0, the font that every cell format here except the hyperlink format
                // points to with FontId = 0.
                var fontDefault = new Font
                {
                    FontName = new FontName { Val = "Calibri" },
                    FontSize = new FontSize { Val = 11 }
                };
                fonts.Append(fontDefault);
                // Font index 1, underlined with a theme colour; only styleIdMainHeader uses it,
                // for the hyperlink cells in the column metrics.
                var fontMainHeaders = new Font
                {
                    FontName = new FontName { Val = "Calibri" },
                    FontSize = new FontSize { Val = 11 },
                    Color = new DocumentFormat.OpenXml.Spreadsheet.Color { Theme = 10 },
                    FontFamilyNumbering = new FontFamilyNumbering { Val = 2 },
                    FontScheme = new FontScheme { Val = FontSchemeValues.Minor },
                    Underline = new DocumentFormat.OpenXml.Spreadsheet.Underline()
                };
                fonts.Append(fontMainHeaders);

                // The declared count must match the two fonts appended above.
                fonts.Count = 2U;

                stylesheet.Append(fonts);

                var fills = new Fills();
                // fills_count is both the number of fills appended so far and the index the next
                // appended fill will get. New cell formats use it as their FillId before it is
                // incremented.
                uint fills_count = 0;
                // Fills 0 and 1 are the two entries spreadsheet stylesheets reserve (pattern none
                // and gray125); custom fills start at index 2.
                var fillWhite = new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } };
                fills.AppendChild(fillWhite);
                var fillGray85 = new Fill
                {
                    PatternFill = new PatternFill { PatternType = PatternValues.Gray125 },
                };
                fills.AppendChild(fillGray85);
                fills_count += 2;

                // cellFormats is filled in while rows are written. Format 0 is the default, and
                // format 1, written as s="1", is the plain style of almost every cell on both
                // sheets.
                var cellFormats = new CellFormats();
                uint cellFormats_count = 0;
                var cellFormatDefault = new CellFormat();
                cellFormats.AppendChild(cellFormatDefault);
                var cellFormatGray85 = new CellFormat
                {
                    FontId = 0,
                    ApplyFont = true,
                    FormatId = 0
                };
                cellFormats.AppendChild(cellFormatGray85);
                cellFormats_count += 2;

                Fill color;
                // Index the next appended cell format will receive. It starts at 2 and after the
                // export equals the total number of formats, which is why it becomes
                // cellFormats.Count.
                uint cellformat_index_counter = cellFormats_count;
                // Pixel width of the digit "0" in Calibri 11; the column width formulas divide by
                // it to turn pixels into character units.
                double charWidth = TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11)).Width;
                // For each HeaderItem, the (row, column) cell on "Comparison results" that its
                // hyperlink in the column metrics will target.
                Dictionary<HeaderItem, KeyValuePair<int, int>> mappingOfLinkLocation = new Dictionary<HeaderItem, KeyValuePair<int, int>>();
                // add columns with titles
                WorksheetPart worksheetUniOne = workbookpart.AddNewPart<WorksheetPart>();
                // The summary sheet is registered first with SheetId 1 so it is the first tab. Its
                // writer is opened now but receives its content only after the results sheet is
                // finished.
                Sheet sheetUniOne = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetUniOne),
                    SheetId = 1,
                    Name = "Comparison summary results"
                };
                sheets.Append(sheetUniOne);
                OpenXmlWriter writerUniOne = OpenXmlWriter.Create(worksheetUniOne);
                writerUniOne.WriteStartElement(new Worksheet());
                // Key is the 1-based sheet column across all pages, and value is {header text,
                // HeaderItem or null}. Being sorted, Values enumerates in left-to-right sheet
                // order, which both the width loop and the cell loop depend on.
                SortedDictionary<int, object[]> parameterColumns = new SortedDictionary<int, object[]>();
                // Keyed by a fixed header name or by a column prefix. Fixed headers are stored
                // with a null set because only their presence matters, so each of them is exported
                // once in total.
                Dictionary<string, HashSet<HeaderItem>> headerNames = new Dictionary<string, HashSet<HeaderItem>>();
                // Running column offset: the sum of the widest position used on each earlier page,
                // so each page's columns are placed after the previous page's.
                int maxVisibleColumn = 0;
                // Remembered so the view can be rebuilt on the page the user was looking at, both
                // on the early return and at the end.
                int pageNumber = curPageNumber;
                // First pass: only discovers columns; no cells are written here.
                for (int pageNum = 0; pageNum < leftPagesCount + rightPagesCount; pageNum++)
                {
                    BuildViewForPage(pageNum);
                    int localMaxVisibleColumnsParam = 0;
                    // Fallback position counter, used only for columns whose DisplayIndex is -1
                    // and advanced only when it is used.
                    int j = 1;
                    foreach (var column in paramsDataGrid.parametersDataGrid.Columns)
                    {
                        if (column.Visibility != Visibility.Visible)
                            continue;
                        string header = column.Header.ToString();

                        // Fixed bookkeeping columns appear once in the export; the first page that
                        // shows such a column decides where it goes.
                        if (header == "Status" ||
                            header == "R Row#" ||
                            header == "L Row#" ||
                            header == "Consolidated Comments" ||
                            header == "Approval Status" ||
                            header == "Exception Status" ||
                            header == "Checked-Out by")
                        {
                            if (!headerNames.ContainsKey(header))
                            {
                                headerNames.Add(header, null);
                                // Position = page offset + DisplayIndex + 1. For example, on the
                                // first page a column with DisplayIndex 2 gets key 3. If that
                                // page's widest position was 5, a column with DisplayIndex 0 on
                                // the next page gets key 6.
                                parameterColumns.Add(maxVisibleColumn + (column.DisplayIndex == -1 ? j : column.DisplayIndex + 1), new object[] { header, null});
                                localMaxVisibleColumnsParam = Math.Max(localMaxVisibleColumnsParam, column.DisplayIndex == -1 ? j++ : column.DisplayIndex + 1);
                            }
                            continue;
                        }
                        // The prefix groups headers so that a given HeaderItem is exported once
                        // per prefix even when several pages show it.
                        string columnPrefix = null;
                        if (header.StartsWith("DISPLAY_LEFT"))
                        {
                            columnPrefix = "DISPLAY_LEFT";
                        } else if (header.StartsWith("DISPLAY_RIGHT"))
                        {
                            columnPrefix = "DISPLAY_RIGHT";
                        } else if (header.StartsWith("LEFT"))
                        {
                            columnPrefix = "LEFT";
                        } else if (header.StartsWith("RIGHT"))
                        {
                            columnPrefix = "RIGHT";
                        } else if (header.StartsWith("DIFF"))
                        {
                            columnPrefix = "DIFF";
                        } else if (header.StartsWith("Comment"))
                        {
                            columnPrefix = "Comment"; 
                        } else if (header.StartsWith("PK"))
                        {
                            columnPrefix = "PK"; 
                        }

                        // The HeaderItem is read from the DataGridHelper.Tag attached property on
                        // the column; it is later used to look up cell values in record.Items.
                        var headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
                        HashSet<HeaderItem> set;
                        if (!headerNames.TryGetValue(columnPrefix, out set))
                        {
                            set = new HashSet<HeaderItem>();
                            headerNames[columnPrefix] = set;
                        }
                        // The set is per prefix, so the same HeaderItem can still produce separate
                        // LEFT, RIGHT, DIFF and Comment columns.
                        if (!set.Contains(headerItem))
                        {
                            set.Add(headerItem);
                            parameterColumns.Add(maxVisibleColumn + (column.DisplayIndex == -1 ? j : column.DisplayIndex + 1), new object[] { header, headerItem });
                            localMaxVisibleColumnsParam = Math.Max(localMaxVisibleColumnsParam, column.DisplayIndex == -1 ? j++ : column.DisplayIndex + 1);
                        }
                    }

                    // The next page's columns start after the highest position this page used.
                    maxVisibleColumn += localMaxVisibleColumnsParam;
                }

                //in case if there will be no columns to display
                if (maxVisibleColumn == 0)
                {
                    BuildViewForPage(pageNumber);
                    return;
                }

                // The results sheet gets SheetId 2 and is streamed completely before the summary
                // sheet receives any rows.
                WorksheetPart worksheetPartOne = workbookpart.AddNewPart<WorksheetPart>();
                Sheet sheetOne = new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(worksheetPartOne),
                    SheetId = 2,
                    Name = "Comparison results"
                };
                sheets.Append(sheetOne);
                OpenXmlWriter writerOne = OpenXmlWriter.Create(worksheetPartOne);
                writerOne.WriteStartElement(new Worksheet());
                // The worksheet schema requires the Columns element to come before SheetData, so
                // widths are written before any row.
                writerOne.WriteStartElement(new Columns());
                UInt32 colId = 1;
                foreach (object[] objectsToAdd in parameterColumns.Values)
                {
                    var parameter = objectsToAdd[0] as string;
                    // Width in characters is (pixels for the text + 35 px padding) / charWidth,
                    // truncated to 1/256. With 10 characters and charWidth 7 this is (70 + 35) / 7
                    // = 15, which the 20 minimum then raises to 20. With 20 characters it is 25
                    // and is kept.
                    double width = Math.Truncate((parameter.Length * charWidth + 35) / charWidth * 256) / 256;
                    writerOne.WriteElement(new Column() { Min = colId, Max = colId, Width = Math.Max(width, defaultColumnWidth), CustomWidth = true });
                    colId++;
                }
                writerOne.WriteEndElement();
                writerOne.WriteStartElement(new SheetData());
                // Column letters for positions 1..N are computed once here instead of once per
                // cell.
                Dictionary<int, string> columnReferences = new Dictionary<int, string>();
                for (int j = 1, j1 = parameterColumns.Count; j <= j1; j++)
                {
                    columnReferences.Add(j, GetExcelCellReferenceByColumnNmber(j));
                }
                // Keyed by record.DisplayIndex, these collect the statuses of records that are
                // mismatched, non-unique joins or duplicates, across every page.
                var allExceptionStatusRecords = new Dictionary<int, string>();
                var allApprovalStatusRecords = new Dictionary<int, string>();
                // True for a record only while every item whose comment can be edited has a
                // non-empty comment, because each new item is ANDed into the stored value.
                var allCommentStatusRecords = new Dictionary<int, bool>();

                // Keeps the first location seen for a header. A later one replaces it only if its
                // row is not greater and its column is strictly smaller. With (5, 3) stored, (4,
                // 2) replaces it, while (4, 4) and (6, 1) do not.
                Action<HeaderItem, int, int> addLinkLocation = (header, rowId, columnId) =>
                {
                    if (!mappingOfLinkLocation.ContainsKey(header))
                    {
                        mappingOfLinkLocation.Add(header, new KeyValuePair<int, int>(rowId, columnId));
                    }
                    else if (mappingOfLinkLocation[header].Key >= rowId && mappingOfLinkLocation[header].Value > columnId)
                    {
                        mappingOfLinkLocation[header] = new KeyValuePair<int, int>(rowId, columnId);
                    }
                };
                // Sheet row number where the current page's first row is written; row 1 on the
                // first page is the header row.
                int rowRefNumber = 1;
                for (int pageNum = 0; pageNum < leftPagesCount + rightPagesCount; pageNum++)
                {
                    // Second pass: rebuilds each page again and writes its rows in the same page
                    // order as the first pass.
                    BuildViewForPage(pageNum);
                    int minRow = rowRefNumber;
                    // On the first page rows run from 1 to Count + 1 (header plus items); later
                    // pages have no header and run Count rows. With 3 items on page 0 the rows are
                    // 1–4. rowRefNumber then becomes 5, and a page with 2 items writes rows 5–6.
                    int maxRow = paramsDataGrid.parametersDataGrid.Items.Count + rowRefNumber - (pageNum > 0 ? 1 : 0);
                    for (int index = minRow; index <= maxRow; index++)
                    {
                        // Row 1 has no record, so record is null there. Otherwise the item index
                        // is row − rowRefNumber, minus 1 more on the first page for the header. On
                        // the first page row 2 maps to item 0; on the next page row 5 maps to item
                        // 0.
                        var record = index > 1 ?
                            paramsDataGrid.parametersDataGrid.Items[index - rowRefNumber - (pageNum == 0 ? 1 : 0)] as ComparisonDialogHelper.ListItem : null;

                        // Statuses are collected before the visibility check below, so hidden
                        // records still count in the metrics.
                        if (record != null && (record.ContainsMismatch || record.IsNonUniqueJoin || record.IsDuplicate))
                        {
                            var exceptionStatus = record.DisplayEntryType;
                            allExceptionStatusRecords.Add(record.DisplayIndex, exceptionStatus.ToString());
                            allApprovalStatusRecords.Add(record.DisplayIndex, record.IsApproved ? "Y" : "N");
                            foreach (var delimitedItem in record.Items.Values)
                            {
                                if (delimitedItem.CanEditComment())
                                {
                                    allCommentStatusRecords[record.DisplayIndex] =
                                        allCommentStatusRecords.ContainsKey(record.DisplayIndex) ?
                                                            allCommentStatusRecords[record.DisplayIndex] && !String.IsNullOrEmpty(delimitedItem.DisplayComment) :
                                                            !String.IsNullOrEmpty(delimitedItem.DisplayComment);
                                }
                            }
                        }

                        // A collapsed record is not written, but its row number is still used up.
                        // Each row carries an explicit "r" attribute, so the gap is valid.
                        if (record != null && record.RecordVisibility == Visibility.Collapsed)
                            continue;

                        var attributes = new List<OpenXmlAttribute>();
                        attributes.Add(new OpenXmlAttribute("r", null, index.ToString()));
                        writerOne.WriteStartElement(new DocumentFormat.OpenXml.Spreadsheet.Row(), attributes);

                        int j = 1;
                        foreach (object[] parameterPropertyAndColumnNum in parameterColumns.Values)
                        {
                            string parameter = parameterPropertyAndColumnNum[0] as string;
                            string str = string.Empty;
                            // Every cell starts with format 1; only coloured LEFT, RIGHT, DIFF and
                            // Comment cells change it.
                            uint styleId = 1;
                            // The header row writes the column header text itself, so record is
                            // not read on row 1.
                            if (index == 1)
                            {
                                str = parameter;
                            }
                            else
                            {
                                if (parameter == "Status")
                                {
                                    str = record.SortParam;
                                }
                                else if (parameter == "Checked-Out by")
                                {
                                    str = record.UserCheckedOutTheRecord;
                                }
                                else if (parameter == "R Row#")
                                {
                                    str = record.RightRecordNumber == 0 ? string.Empty : record.RightRecordNumber.ToString();
                                }
                                else if (parameter == "L Row#")
                                {
                                    str = record.LeftRecordNumber == 0 ? string.Empty : record.LeftRecordNumber.ToString();
                                }
                                else if (parameter == "Approval Status")
                                {
                                    str = record.IsApproved?"Y":"N";
                                }
                                else if (parameter == "Exception Status")
                                {
                                    // "Matched" and "Matched within tolerance" are turned into
                                    // fixed upper-case codes; every other record shows its
                                    // DisplayEntryType.
                                    str = record.SortParam == "Matched" ? "MATCHED" :
                                    record.SortParam == "Matched within tolerance" ? "MATCHED_WITHIN_TOLERANCE" :
                                    record.DisplayEntryType.ToString();
                                }
                                else if (parameter == "Consolidated Comments")
                                {
                                    // Produces one line per comment key, for example "key : Fields
                                    // Impact : A,B;", where A and B are the DisplayText of the
                                    // linked fields.
                                    var commentStrBuilder = new StringBuilder();
                                    foreach (var comment in record.LinksToComment)
                                    {
                                        commentStrBuilder.AppendLine(comment.Key + " : Fields Impact : " + String.Join(",", comment.Value.Select((link) => link.DisplayText)) + ";");
                                    }
                                    str = commentStrBuilder.ToString();
                                }
                                else
                                {
                                    // The part before the first underscore selects the value
                                    // source. "LEFT_x" gives "LEFT", while "DISPLAY_LEFT_x" gives
                                    // "DISPLAY", which is why the display columns are matched with
                                    // StartsWith further down.
                                    string columnType = parameter.Split('_')[0];
                                    var headerItem = parameterPropertyAndColumnNum[1] as HeaderItem;
                                    if (headerItem != null)
                                    {
                                        var currentRow = index;
                                        // When mismatchesToResordIds has an entry for this header,
                                        // only rows whose RightRecordNumber − 1 is in it, or any
                                        // row if the entry is empty, are link candidates. Headers
                                        // without an entry link from any row; addLinkLocation then
                                        // keeps the earliest cell.
                                        if (mismatchesToResordIds.ContainsKey(headerItem))
                                        {
                                            if (mismatchesToResordIds[headerItem].Contains(record.RightRecordNumber - 1) ||
                                                mismatchesToResordIds[headerItem].Count == 0)
                                            {
                                                addLinkLocation(headerItem, currentRow, j);
                                            }
                                        }
                                        else
                                        {
                                            addLinkLocation(headerItem, currentRow, j);
                                        }
                                    }
                                    // A record without a value for this header still gets a cell:
                                    // a DIFF column shows "match" and every other column stays
                                    // empty.
                                    if (!record.Items.ContainsKey(headerItem))
                                    {
                                        str = columnType == "DIFF" ? "match" : string.Empty;
                                    }
                                    else
                                    {
                                        var item = record.Items[headerItem];
                                        if (columnType == "LEFT" ||
                                            columnType == "RIGHT" ||
                                            columnType == "DIFF" ||
                                            columnType == "Comment")
                                        {
                                            str =
                                            columnType == "LEFT" ? item.OriginalValue :
                                            columnType == "RIGHT" ? item.ReportingValue :
                                            columnType == "DIFF" ? item.DiffMessage :
                                            item.DisplayComment;

                                            // Transparent colours skip the lookup because of the
                                            // short-circuit, so styleId stays 1. Otherwise a hit
                                            // sets styleId to the existing format; a miss falls
                                            // through to create a new fill and format.
                                            if (item.ReportingContentColor.Color != Colors.Transparent &&
                                                !colorToStyleDict.TryGetValue(item.ReportingContentColor.Color, out styleId))
                                            {
                                                color = new Fill();
                                                var patternFill = new PatternFill { PatternType = PatternValues.Solid };
                                                var foregroundColor = new ForegroundColor()
                                                {
                                                    Rgb = new HexBinaryValue(
                                                        item.ReportingContentColor.Color.ToString(CultureInfo.InvariantCulture).Substring(1))
                                                };
                                                patternFill.AppendChild(foregroundColor);
                                                color.AppendChild(patternFill);
                                                fills.Append(color);

                                                // FillId is fills_count before the increment below,
                                                // which is the index of the fill appended just
                                                // above.
                                                var cellFormatForRow = new CellFormat
                                                {
                                                    FontId = 0,
                                                    ApplyFont = true,
                                                    FillId = fills_count,
                                                    ApplyFill = true,
                                                    FormatId = cellformat_index_counter
                                                };
                                                cellFormats.AppendChild(cellFormatForRow);
                                                // Later cells with the same colour reuse this format
                                                // through the dictionary instead of adding another
                                                // fill.
                                                colorToStyleDict.Add(item.ReportingContentColor.Color, cellformat_index_counter);
                                                fills_count += 1;
                                                // The cell takes the new format's index, and the
                                                // counter moves on to the index the next format will
                                                // get.
                                                styleId = cellformat_index_counter++;
                                            }
                                        }
                                        else if (parameter.StartsWith("DISPLAY_LEFT") ||
                                                 parameter.StartsWith("DISPLAY_RIGHT"))
                                        {
                                            // Display columns show the left or right value without
                                            // any colour styling.
                                            str = parameter.StartsWith("DISPLAY_LEFT") ?
                                                item.OriginalValue : item.ReportingValue;
                                        }
                                        else
                                        {
                                            // Columns with any other prefix, such as PK, show the
                                            // original value and fall back to the reporting value
                                            // when it is empty.
                                            str = string.IsNullOrEmpty(item.OriginalValue) ? item.ReportingValue : item.OriginalValue;
                                        }
                                    }
                                }
                            }

                            var attributesForCell = new List<OpenXmlAttribute>();
                            // The reference is column letters plus row number. Type "str" keeps
                            // the text inline in the cell, so the workbook needs no shared-string
                            // part.
                            attributesForCell.Add(new OpenXmlAttribute("r", null, columnReferences[j] + index));
                            attributesForCell.Add(new OpenXmlAttribute("t", null, "str"));
                            attributesForCell.Add(new OpenXmlAttribute("s", null, styleId.ToString()));

                            writerOne.WriteStartElement(new Cell(), attributesForCell);
                            writerOne.WriteElement(new CellValue(str));
                            writerOne.WriteEndElement();

                            j++;
                        }
                        writerOne.WriteEndElement();
                    }
                    // The first page also used one row for the header, so its step is Count + 1
                    // rather than Count.
                    rowRefNumber += (paramsDataGrid.parametersDataGrid.Items.Count + (pageNum > 0 ? 0 : 1));
                }
                // The statuses gathered during the export replace the dialog's fields, and the
                // status warning is hidden before both metric views are refreshed from them.
                this.allExceptionStatusRecords = allExceptionStatusRecords;
                this.allApprovalStatusRecords = allApprovalStatusRecords;
                dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
                refreshAprExcStatuses();
                refreshCommentMetrics(allCommentStatusRecords);

                // These close SheetData and then Worksheet; Close flushes the results sheet before
                // the summary sheet receives its rows.
                writerOne.WriteEndElement();
                writerOne.WriteEndElement();
                // close and flush the writer
                writerOne.Close();

                // add a new color for highlighting
                color = new Fill();
                // Yellow fill for the "Name of Parameter"/"Value" header cells of the summary
                // sheet; it takes index fills_count, after all the colour fills.
                var patternFillOne = new PatternFill { PatternType = PatternValues.Solid };
                var foregroundColorOne = new ForegroundColor()
                {
                    Rgb = new HexBinaryValue(Colors.Yellow.ToString(CultureInfo.InvariantCulture).Substring(1))
                };
                patternFillOne.AppendChild(foregroundColorOne);
                color.AppendChild(patternFillOne);
                fills.Append(color);

                // styleIdDataHeader is used for the yellow header rows of each summary table.
                var cellFormatForHeaders = new CellFormat
                {
                    FontId = 0,
                    ApplyFont = true,
                    FillId = fills_count,
                    ApplyFill = true,
                    FormatId = cellformat_index_counter
                };
                cellFormats.AppendChild(cellFormatForHeaders);
                fills_count += 1;
                UInt32 styleIdDataHeader = cellformat_index_counter++;

                // Uses the underlined font 1; this format is applied only to the hyperlink cells
                // in the column metrics.
                var cellFormatForMainHeaders = new CellFormat
                {
                    FontId = 1,
                    ApplyFont = true,
                    ApplyFill = true,
                    FormatId = cellformat_index_counter
                };
                cellFormats.AppendChild(cellFormatForMainHeaders);
                UInt32 styleIdMainHeader = cellformat_index_counter++;
                charWidth = TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11)).Width;

                // add columns with titles
                writerUniOne.WriteStartElement(new Columns());

                UInt32 columnId = 0;
                // These ten titles only set the summary sheet's column widths and the number of
                // column references; they are not written as cells.
                var titles = new string[] { "Name of Parameter", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched", "Comment Status", "Value" };
                for (uint i = 0; i < titles.Length; i++)
                {
                    string title = titles[i];
                    double width = Math.Truncate((title.Length * charWidth + 35) / charWidth * 256) / 256;
                    writerUniOne.WriteElement(new Column() { Min = i + 1, Max = i + 1, Width = Math.Max(width, defaultColumnWidth), CustomWidth = true });
                }
                writerUniOne.WriteEndElement();
                writerUniOne.WriteStartElement(new SheetData());
                Dictionary<int, string> columnReferencesSummary = new Dictionary<int, string>();
                for (int j = 1, j1 = titles.Length; j <= j1; j++)
                {
                    columnReferencesSummary.Add(j, GetExcelCellReferenceByColumnNmber(j));
                }

                // Row 1 holds three block titles at columns 1, 4 and 7 (i * 3 + 1). Each block
                // uses two columns and leaves a blank column between blocks.
                int localRecord = 1;
                var attributesLocal = new List<OpenXmlAttribute>();
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));

                writerUniOne.WriteStartElement(new Row(), attributesLocal);

                var headers = new string[] { 
                    "Exception Status", 
                    "Approval Status",
                    "Comment Status"
                };
                for (int i = 0; i < headers.Length; i++)
                {
                    var attributesCell = new List<OpenXmlAttribute>();
                    attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i * 3 + 1] + localRecord));
                    attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                    attributesCell.Add(new OpenXmlAttribute("s", null, "1"));

                    writerUniOne.WriteStartElement(new Cell(), attributesCell);
                    writerUniOne.WriteElement(new CellValue(headers[i]));
                    writerUniOne.WriteEndElement();
                }
                writerUniOne.WriteEndElement();
                localRecord++;
                // Row 2 puts "Name of Parameter" and "Value" in yellow at columns 1–2, 4–5 and
                // 7–8, under the block titles.
                var titlesLocal = new string[] { "Name of Parameter", "Value" };
                attributesLocal = new List<OpenXmlAttribute>();
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                writerUniOne.WriteStartElement(new Row(), attributesLocal);
                for (int i = 0; i <= headers.Length - 1; i++)
                {
                    var attributesCell = new List<OpenXmlAttribute>();
                    attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i * 3 + 1] + localRecord));
                    attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                    attributesCell.Add(new OpenXmlAttribute("s", null, styleIdDataHeader.ToString()));

                    writerUniOne.WriteStartElement(new Cell(), attributesCell);
                    writerUniOne.WriteElement(new CellValue(titlesLocal[0]));
                    writerUniOne.WriteEndElement();

                    attributesCell = new List<OpenXmlAttribute>();
                    attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i * 3 + 2] + localRecord));
                    attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                    attributesCell.Add(new OpenXmlAttribute("s", null, styleIdDataHeader.ToString()));

                    writerUniOne.WriteStartElement(new Cell(), attributesCell);
                    writerUniOne.WriteElement(new CellValue(titlesLocal[1]));
                    writerUniOne.WriteEndElement();
                }
                writerUniOne.WriteEndElement();
                localRecord++;
                // The row count follows the exception-status grid. Approval and comment entries
                // fill columns 4–5 and 7–8 only while their grid has an item at the same position.
                for (int i = 1; i <= parametersExceptionStatus.Items.Count; i++)
                {
                    attributesLocal = new List<OpenXmlAttribute>();
                    attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));

                    writerUniOne.WriteStartElement(new Row(), attributesLocal);
                    for (int j = 1; j <= 2; j++)
                    {
                        var attributesCell = new List<OpenXmlAttribute>();
                        attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[j] + localRecord));
                        attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                        attributesCell.Add(new OpenXmlAttribute("s", null, "1"));

                        writerUniOne.WriteStartElement(new Cell(), attributesCell);
                        var sumParam0 = parametersExceptionStatus.Items[i-1] as SumParameter;
                        var listSumParam0 = new List<string>() { sumParam0.NameParameter, sumParam0.ValueParameter };
                        writerUniOne.WriteElement(new CellValue(listSumParam0[j - 1]));
                        writerUniOne.WriteEndElement();
                    }
                    if (parametersApprovalStatus.Items.Count >= i)
                    {
                        for (int j = 1; j <= 2; j++)
                        {
                            var attributesCell = new List<OpenXmlAttribute>();
                            attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[j + 3] + localRecord));
                            attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                            attributesCell.Add(new OpenXmlAttribute("s", null, "1"));

                            writerUniOne.WriteStartElement(new Cell(), attributesCell);
                            var sumParam1 = parametersApprovalStatus.Items[i - 1] as SumParameter;
                            var listSumParam1 = new List<string>() { sumParam1.NameParameter, sumParam1.ValueParameter };
                            writerUniOne.WriteElement(new CellValue(listSumParam1[j - 1]));
                            writerUniOne.WriteEndElement();
                        }
                    }
                    if (parametersCommentsStatus.Items.Count >= i)
                    {
                        for (int j = 1; j <= 2; j++)
                        {
                            var attributesCell = new List<OpenXmlAttribute>();
                            attributesCell.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[j + 6] + localRecord));
                            attributesCell.Add(new OpenXmlAttribute("t", null, "str"));
                            attributesCell.Add(new OpenXmlAttribute("s", null, "1"));

                            writerUniOne.WriteStartElement(new Cell(), attributesCell);
                            var sumParam2 = parametersCommentsStatus.Items[i - 1] as SumParameter;
                            var listSumParam2 = new List<string>() { sumParam2.NameParameter, sumParam2.ValueParameter };
                            writerUniOne.WriteElement(new CellValue(listSumParam2[j - 1]));
                            writerUniOne.WriteEndElement();
                        }
                    }
                    writerUniOne.WriteEndElement();
                    localRecord++;
                }
                attributesLocal = new List<OpenXmlAttribute>();
                // Leaves three empty rows before "File Metrics". After four status rows
                // localRecord is 7, so rows 7–9 stay blank and the title lands on row 10.
                localRecord += 3;
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                writerUniOne.WriteStartElement(new Row(), attributesLocal);

                var attributesCellLocal = new List<OpenXmlAttribute>();
                attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[1] + localRecord));
                attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                attributesCellLocal.Add(new OpenXmlAttribute("s", null, "1"));

                writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                writerUniOne.WriteElement(new CellValue("File Metrics"));
                writerUniOne.WriteEndElement();
                writerUniOne.WriteEndElement();

                localRecord++;
                var headersLocal = new string[] { "Name of Parameter", "Value" };

                attributesLocal = new List<OpenXmlAttribute>();
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                writerUniOne.WriteStartElement(new Row(), attributesLocal);
                for (int i = 1; i <= headersLocal.Length; i++)
                {
                    attributesCellLocal = new List<OpenXmlAttribute>();
                    attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i] + localRecord));
                    attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                    attributesCellLocal.Add(new OpenXmlAttribute("s", null, styleIdDataHeader.ToString()));

                    writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                    writerUniOne.WriteElement(new CellValue(headersLocal[i - 1]));
                    writerUniOne.WriteEndElement();
                }
                writerUniOne.WriteEndElement();
                localRecord++;
                // File metrics come from the grid's ItemsSource read as an
                // ObservableCollection<SumParameter>, one name/value row each.
                foreach (var item in parametersSumDataGrid.ItemsSource as ObservableCollection<SumParameter>)
                {
                    attributesLocal = new List<OpenXmlAttribute>();
                    attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                    writerUniOne.WriteStartElement(new Row(), attributesLocal);
                    var rowValues = new string[] { item.NameParameter, item.ValueParameter };

                    for (int i = 1; i <= rowValues.Length; i++)
                    {
                        attributesCellLocal = new List<OpenXmlAttribute>();
                        attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i] + localRecord));
                        attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                        attributesCellLocal.Add(new OpenXmlAttribute("s", null, "1"));

                        writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                        writerUniOne.WriteElement(new CellValue(rowValues[i - 1]));
                        writerUniOne.WriteEndElement();
                    }
                    writerUniOne.WriteEndElement();
                    localRecord++;
                }

                // Two empty rows separate the file metrics from the "Column Metrics" title.
                localRecord += 2;
                attributesLocal = new List<OpenXmlAttribute>();
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                writerUniOne.WriteStartElement(new Row(), attributesLocal);

                attributesCellLocal = new List<OpenXmlAttribute>();
                attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[1] + localRecord));
                attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                attributesCellLocal.Add(new OpenXmlAttribute("s", null, "1"));

                writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                writerUniOne.WriteElement(new CellValue("Column Metrics"));
                writerUniOne.WriteEndElement();
                writerUniOne.WriteEndElement();
                localRecord++;
                // These eight headers line up with the eight values written for each
                // column-metrics row and each breakdown row.
                headersLocal = new string[] { "Column Headers", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched" };

                attributesLocal = new List<OpenXmlAttribute>();
                attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                writerUniOne.WriteStartElement(new Row(), attributesLocal);
                for (int i = 1; i <= headersLocal.Length; i++)
                {
                    attributesCellLocal = new List<OpenXmlAttribute>();
                    attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i] + localRecord));
                    attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                    attributesCellLocal.Add(new OpenXmlAttribute("s", null, styleIdDataHeader.ToString()));

                    writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                    writerUniOne.WriteElement(new CellValue(headersLocal[i - 1]));
                    writerUniOne.WriteEndElement();
                }
                writerUniOne.WriteEndElement();
                localRecord++;
                // Iterating the default collection view writes rows in the view's current sort and
                // filter order, not the raw source order.
                foreach (var item in CollectionViewSource.GetDefaultView(parametersSumColumnDataGrid.ItemsSource))
                {
                    attributesLocal = new List<OpenXmlAttribute>();
                    attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                    writerUniOne.WriteStartElement(new Row(), attributesLocal);
                    var item1 = item as SumColumnsParameter;

                    var rowValues = new string[] { item1.ColumnHeader, item1.Match.ToString(), item1.MatchPrecisionDiff.ToString(),
                     item1.MatchWithTolerance.ToString(), item1.MatchWithTolerancePrecisionDiff.ToString(),
                     item1.Unmatched.ToString(), item1.Total.ToString(), item1.PercentMatched.ToString() };
                    for (int i = 1; i <= rowValues.Length; i++)
                    {
                        // Only the header-name cell of a column whose target cell was recorded
                        // becomes a link. It has no "r" attribute, so its position follows from
                        // being the first cell in its row.
                        if (i == 1 && item1.HeaderItem != null && mappingOfLinkLocation.ContainsKey(item1.HeaderItem))
                        {
                            attributesCellLocal = new List<OpenXmlAttribute>();
                            attributesCellLocal.Add(new OpenXmlAttribute("s", null, styleIdMainHeader.ToString()));

                            writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                            // The cell reference combines the recorded column (Value) turned into
                            // letters with the recorded row (Key).
                            var locationInSheet = Utils.FormatDimensionForExcelColumnIndex(mappingOfLinkLocation[item1.HeaderItem].Value)
                                        + mappingOfLinkLocation[item1.HeaderItem].Key.ToString();
                            // The formula takes the workbook name from between the brackets of
                            // CELL("filename") and links to that cell on 'Comparison results',
                            // with the header text as the label. CalculateCell asks the
                            // spreadsheet to compute it on load.
                            writerUniOne.WriteElement(new CellFormula($"HYPERLINK(\"[\"&MID(CELL(\"filename\"),SEARCH(\"[\",CELL(\"filename\"))+1, SEARCH(\"]\",CELL(\"filename\"))-SEARCH(\"[\",CELL(\"filename\"))-1)&\"]'Comparison results'!{locationInSheet}\",\"{rowValues[i - 1]}\")") { CalculateCell = true });
                            writerUniOne.WriteEndElement();
                        }
                        else
                        {
                            attributesCellLocal = new List<OpenXmlAttribute>();
                            attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i] + localRecord));
                            attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                            attributesCellLocal.Add(new OpenXmlAttribute("s", null, "1"));

                            writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                            writerUniOne.WriteElement(new CellValue(rowValues[i - 1]));
                            writerUniOne.WriteEndElement();
                        }
                    }
                    writerUniOne.WriteEndElement();
                    localRecord++;
                    // The "Consolidated matches" row is followed by its breakdown rows, with the
                    // same eight values as the headers above.
                    if (item1.ColumnHeader == "Consolidated matches")
                    {
                        // Breakdown rows continue the same localRecord sequence, so the next
                        // column-metrics row follows right after them.
                        foreach (var resultItem in item1.SumColumnsParameterWithoutMismatch)
                        {
                            attributesLocal = new List<OpenXmlAttribute>();
                            attributesLocal.Add(new OpenXmlAttribute("r", null, localRecord.ToString()));
                            writerUniOne.WriteStartElement(new Row(), attributesLocal);
                            var subRowValues = new string[] { resultItem.ColumnHeader, resultItem.Match.ToString(), resultItem.MatchPrecisionDiff.ToString(), resultItem.MatchWithTolerance.ToString(),
                             resultItem.MatchWithTolerancePrecisionDiff.ToString(), resultItem.Unmatched.ToString(), resultItem.Total.ToString(), resultItem.PercentMatched.ToString() };
                            for (int i = 1; i <= subRowValues.Length; i++)
                            {
                                attributesCellLocal = new List<OpenXmlAttribute>();
                                attributesCellLocal.Add(new OpenXmlAttribute("r", null, columnReferencesSummary[i] + localRecord));
                                attributesCellLocal.Add(new OpenXmlAttribute("t", null, "str"));
                                attributesCellLocal.Add(new OpenXmlAttribute("s", null, "1"));

                                writerUniOne.WriteStartElement(new Cell(), attributesCellLocal);
                                writerUniOne.WriteElement(new CellValue(subRowValues[i - 1]));
                                writerUniOne.WriteEndElement();
                            }
                            writerUniOne.WriteEndElement();
                            localRecord++;
                        }
                    }
                }

                // Closes SheetData and Worksheet of the summary sheet; Close flushes it to its
                // part.
                writerUniOne.WriteEndElement();
                writerUniOne.WriteEndElement();
                writerUniOne.Close();

                // Fills are appended only now because colour and header fills were added while
                // writing. Fonts, fills, borders and cell formats are appended in the order the
                // stylesheet schema requires.
                fills.Count = fills_count;
                stylesheet.Append(fills);

                // A single empty border at index 0, which every cell format refers to through its
                // default border id.
                var borders1 = new Borders();
                var border1 = new DocumentFormat.OpenXml.Spreadsheet.Border()
                {
                    LeftBorder = new LeftBorder(),
                    RightBorder = new RightBorder(),
                    TopBorder = new TopBorder(),
                    BottomBorder = new BottomBorder(),
                    DiagonalBorder = new DiagonalBorder()
                };
                borders1.AppendChild(border1);
                borders1.Count = 1U;
                stylesheet.AppendChild(borders1);

                // The counter equals the number of formats: the two initial ones, one per distinct
                // colour, and the two header formats.
                cellFormats.Count = cellformat_index_counter;
                stylesheet.Append(cellFormats);
                styles.Stylesheet = stylesheet;
                // Saving the workbook and then disposing the document at the end of the using
                // block writes the package; the view is rebuilt on the remembered page beforehand.
                workbookpart.Workbook.Save();
                BuildViewForPage(pageNumber);
            }
        }
    }
}
