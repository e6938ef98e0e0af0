/*
 * Exports the comparison dialog to an .xlsx workbook with a summary sheet and a results sheet.
 * Rows are streamed through two OpenXmlWriter instances, while a stylesheet is built in memory and
 * attached last. The summary sheet is created first, but the results sheet is written first: it
 * walks every page from BuildItems, gathers per-record exception, approval and comment statuses,
 * and records the top-left cell of each HeaderItem. Those statuses are handed back to the dialog's
 * status maps and refresh methods. The recorded cells become HYPERLINK targets in the summary's
 * column metrics. Fills and cell formats grow as new cell colors appear, so their counts are fixed
 * only after both sheets are closed.
 */
using RegressionTool.Components.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using System.Windows.Forms;
using System.Windows.Data;
using System.Windows.Input;
using RegressionTool.Components.ComparisonDialogs;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for DelimitedComparisonMultiRowDialog.xaml
    /// </summary>
    public partial class DelimitedComparisonMultiRowDialog
    {
        /// <summary>
        /// Replaces any file at path with a two-sheet workbook. It reads the visible grid columns,
        /// the paged left and right parsers and the summary grids of the dialog, and it touches WPF
        /// controls, so it must run on the UI thread with those already filled.
        /// </summary>
        public void exportToExcel(string path)
        {
            // Lower bound, in character-width units, for every exported column width on both
            // sheets; short headers are widened to it.
            const double MinDimension = 20;
            // The existing file is deleted before SpreadsheetDocument.Create builds a fresh
            // package at the same path.
            System.IO.FileInfo fi = new System.IO.FileInfo(path);
            if (fi.Exists)
            {
                fi.Delete();
            }
            // CancelAsync only requests cancellation and does not wait for the worker, so the two
            // refresh buttons are re-enabled here directly and the export carries on at once.
            if (asyncWorker.IsBusy)
            {
                asyncWorker.CancelAsync();
                BtnRefreshCommentMetrics.IsEnabled = true;
                BtnRefreshMetrics.IsEnabled = true;
            }
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                // One cell format per distinct cell color: the first time a color is seen, a fill
                // and a format are appended and the format index is stored here; later cells with
                // the same color reuse that index.
                Dictionary<System.Windows.Media.Color, uint> styleIndexByColor = new Dictionary<System.Windows.Media.Color, uint>();
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                Stylesheet stylesheet = new Stylesheet();
                DocumentFormat.OpenXml.Spreadsheet.Fonts fonts = new DocumentFormat.OpenXml.Spreadsheet.Fonts();
                // Font 0: plain Calibri 11, referenced by every cell format that sets a FontId
                // except the label format.
                DocumentFormat.OpenXml.Spreadsheet.Font fontDefault = new DocumentFormat.OpenXml.Spreadsheet.Font() { FontName = new FontName { Val = StringValue.FromString("Calibri") }, FontSize = new FontSize() { Val = 11 } };
                fonts.Append(fontDefault);
                // Font 1 carries theme color 10 and an underline, with no bold element; only the
                // label format built later (labelStyleIndex) refers to it.
                DocumentFormat.OpenXml.Spreadsheet.Font fontBold = new DocumentFormat.OpenXml.Spreadsheet.Font() { FontName = new FontName { Val = StringValue.FromString("Calibri") }, FontSize = new FontSize() { Val = 11 }, Color = new DocumentFormat.OpenXml.Spreadsheet.Color() { Theme = 10U }, FontFamilyNumbering = new FontFamilyNumbering() { Val = 2 }, FontScheme = new FontScheme() { Val = FontSchemeValues.Minor }, Underline = new DocumentFormat.OpenXml.Spreadsheet.Underline() };
                fonts.Append(fontBold);
                // Count must match the two fonts appended above.
                fonts.Count = 2;
                stylesheet.Append(fonts);
                // indexFill always holds the index the next appended fill will get, so it also
                // serves as the FillId of the format built alongside that fill.
                uint indexFill = 0;
                Fills fills = new Fills();
                // Fill ids 0 and 1 are the none and gray125 patterns that the spreadsheet format
                // reserves, so custom fills start at id 2.
                Fill nofill = fills.AppendChild(new Fill() { PatternFill = new PatternFill() { PatternType = PatternValues.None } });
                Fill gray125 = fills.AppendChild(new Fill() { PatternFill = new PatternFill() { PatternType = PatternValues.Gray125 } });
                indexFill += 2;
                // indexStyle works like indexFill for cell formats: it is the position the next
                // appended CellFormat will take, and its final value becomes cellFormats.Count.
                uint indexStyle = 0;
                CellFormats cellFormats = new CellFormats();
                // Format 0 is empty and format 1 applies font 0; format 1 is the default style
                // ('s' = 1) for headers and uncolored cells on both sheets.
                CellFormat nofFormat = cellFormats.AppendChild(new CellFormat());
                CellFormat fontFormat = cellFormats.AppendChild(new CellFormat() { FontId = 0, ApplyFont = true, FormatId = 0 });
                indexStyle += 2;
                Fill fill;
                // Pixel width of the digit 0 in Calibri 11, the same font as font 0, used as the
                // unit when header lengths are turned into column widths.
                double symbolWidth = TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11)).Width;
                // Target cell (row, column) on the results sheet for each HeaderItem, filled while
                // results rows are written and read later to build the summary hyperlinks.
                Dictionary<HeaderItem, KeyValuePair<int, int>> mappingOfLinkLocation = new Dictionary<HeaderItem, KeyValuePair<int, int>>();
                // The summary sheet is added first so it gets SheetId 1 and the first tab, but
                // only its Worksheet start element is written now. Its contents come after the
                // results sheet because they need mappingOfLinkLocation and the yellow and label
                // formats.
                WorksheetPart sheetPartComparisonSummaryResults = workbookPart.AddNewPart<WorksheetPart>();
                Sheet sheetSummary = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(sheetPartComparisonSummaryResults), SheetId = 1, Name = "Comparison summary results" };
                sheets.Append(sheetSummary);
                OpenXmlWriter oxmlWriterComparisonSummaryResults = OpenXmlWriter.Create(sheetPartComparisonSummaryResults);
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Worksheet());
                // Visible columns keyed by their on-screen DisplayIndex, so the sorted dictionary
                // yields them in display order. Each value holds the header text and the column's
                // HeaderItem, or null for the fixed status and row-number columns.
                SortedDictionary<int, object[]> listOfHeaderTuple = new SortedDictionary<int, object[]>();
                int headerTupleOrder = 0;
                foreach (DataGridColumn columnToBeExported in paramsDataGrid.parametersDataGrid.Columns)
                {
                    if (columnToBeExported.Visibility == Visibility.Visible)
                    {
                        // headerTupleOrder counts visible columns and serves as the key when
                        // DisplayIndex is -1.
                        headerTupleOrder++;
                        string columnHeader = columnToBeExported.Header.ToString();
                        // These seven built-in columns are exported without a HeaderItem, so no
                        // link location is ever recorded for them.
                        if (columnHeader == "Status" || columnHeader == "R Row#" || columnHeader == "L Row#"
                            || columnHeader == "Consolidated Comments" || columnHeader == "Approval Status"
                            || columnHeader == "Exception Status" || columnHeader == "Checked-Out by")
                        {
                            listOfHeaderTuple.Add(columnToBeExported.DisplayIndex == -1 ? headerTupleOrder : columnToBeExported.DisplayIndex, new object[2] { columnHeader, null });
                        }
                        else
                        {
                            // Data columns carry their HeaderItem in the DataGridHelper.Tag
                            // attached property; a missing or differently typed tag yields null
                            // through the as cast.
                            HeaderItem footerTag = columnToBeExported.GetValue(DataGridHelper.Tag) as HeaderItem;
                            listOfHeaderTuple.Add(columnToBeExported.DisplayIndex == -1 ? headerTupleOrder : columnToBeExported.DisplayIndex, new object[2] { columnHeader, footerTag });
                        }
                    }
                }
                // No visible column means nothing to export, and the method leaves before the
                // results sheet is added.
                if (headerTupleOrder == 0)
                {
                    return;
                }
                // Results sheet, SheetId 2, written straight through with its own writer.
                WorksheetPart sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Sheet sheetResults = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(sheetPart), SheetId = 2, Name = "Comparison results" };
                sheets.Append(sheetResults);
                OpenXmlWriter oxmlWriter = OpenXmlWriter.Create(sheetPart);
                oxmlWriter.WriteStartElement(new Worksheet());
                // Columns must come before SheetData in a worksheet, so all widths are written
                // before any row.
                oxmlWriter.WriteStartElement(new Columns());
                uint ord = 1;
                foreach (object[] tupleHeader in listOfHeaderTuple.Values)
                {
                    string columnHeader = tupleHeader[0] as string;
                    // Width in characters: header length times digit width, plus 35 pixels of
                    // padding, divided back by digit width and truncated to 1/256. With a digit
                    // width of 7, 'Status' (6 chars) gives (42+35)/7 = 11, which is raised to
                    // MinDimension 20. A 30-char header gives (210+35)/7 = 35.
                    double columnWidth = Math.Truncate(((columnHeader.Length * symbolWidth + 35) / symbolWidth) * 256) / 256;
                    oxmlWriter.WriteElement(new Column() { Min = ord, Max = ord, Width = Math.Max(columnWidth, MinDimension), CustomWidth = true });
                    ord++;
                }
                oxmlWriter.WriteEndElement();
                oxmlWriter.WriteStartElement(new SheetData());
                // Column references for 1..N are computed once instead of per cell, and every
                // row's cell references are looked up in this map.
                Dictionary<int, string> excelColumnReferenceByNumber = new Dictionary<int, string>();
                for (int columnNumber = 1; columnNumber <= listOfHeaderTuple.Count; columnNumber++)
                {
                    excelColumnReferenceByNumber.Add(columnNumber, Utils.GetExcelCellReferenceByColumnNmber(columnNumber));
                }
                // Per-record statuses keyed by the record's DisplayIndex and gathered from every
                // page: the exception type name, approval as Y or N, and whether all editable
                // items carry a comment.
                Dictionary<int, string> momForExcelCell = new Dictionary<int, string>();
                Dictionary<int, string> aprForExcelCell = new Dictionary<int, string>();
                Dictionary<int, bool> comForExcelCell = new Dictionary<int, bool>();
                // Keeps one link target per HeaderItem. A later cell replaces the stored one only
                // when its row is not below the stored row and its column is further left. Rows
                // arrive in ascending order, so only a cell further left in the same row wins:
                // after (5,4), a cell at (5,2) gives (5,2), while (6,1) leaves (5,4).
                Action<HeaderItem, int, int> fillMappingOfLinkLocation = (HeaderItem headerItem, int rowId, int columnId) =>
                {
                    // HACK: Consider only topmost position, and if there are two cells in the same row choose the leftmost position
                    if (!mappingOfLinkLocation.ContainsKey(headerItem))
                    {
                        mappingOfLinkLocation.Add(headerItem, new KeyValuePair<int, int>(rowId, columnId));
                    }
                    else if ((mappingOfLinkLocation[headerItem].Key >= rowId) && mappingOfLinkLocation[headerItem].Value > columnId)
                    {
                        mappingOfLinkLocation[headerItem] = new KeyValuePair<int, int>(rowId, columnId);
                    }
                };
                // First sheet row used by the current page; row 1 is the header, so page 0 records
                // start at row 2.
                int globalRowInSheet = 1;
                // Pages from both sides are walked as one sequence, and BuildItems returns the
                // records for one page index.
                for (int pageIndex = 0; pageIndex < leftPagesCount + rightPagesCount; pageIndex++)
                {
                    ObservableCollection<ComparisonDialogHelper.ListItem> recordsPerPage = BuildItems(leftParser, rightParser, pageIndex);
                    // Page 0 spans rows 1..Count+1 (header plus records); later pages span Count
                    // rows starting at globalRowInSheet. With 3 records on page 0 and 2 on page 1,
                    // this gives rows 1-4, then rows 5-6.
                    for (int rowInSheet = globalRowInSheet; rowInSheet <= (recordsPerPage.Count + globalRowInSheet - (pageIndex > 0 ? 1 : 0)); rowInSheet++)
                    {
                        // Row 1 has no record. Otherwise the record index is the row's offset from
                        // the page start, less one on page 0 for the header: row 2 on page 0 gives
                        // index 0, and row 5 on page 1 (start 5) also gives index 0.
                        ComparisonDialogHelper.ListItem comparisonItem = (rowInSheet <= 1) ? null : recordsPerPage[rowInSheet - globalRowInSheet - (pageIndex == 0 ? 1 : 0)];
                        // Statuses are gathered before the visibility check, so collapsed records
                        // still count in the exported statuses and the refreshed metrics. Only
                        // records with a mismatch, a non-unique join or a duplicate get entries.
                        if (comparisonItem != null && (comparisonItem.ContainsMismatch || comparisonItem.IsNonUniqueJoin || comparisonItem.IsDuplicate))
                        {
                            MismatchesProfileParser.EntryType exceptionType = comparisonItem.DisplayEntryType;
                            momForExcelCell.Add(comparisonItem.DisplayIndex, exceptionType.ToString());
                            aprForExcelCell.Add(comparisonItem.DisplayIndex, comparisonItem.IsApproved ? "Y" : "N");
                            foreach (ComparisonDialogHelper.DelimitedItem comparSmpleItem in comparisonItem.Items.Values)
                            {
                                // A record with no editable item gets no comment entry at all;
                                // otherwise its entry stays true only while every editable item
                                // has a non-empty comment.
                                if (comparSmpleItem.CanEditComment())
                                {
                                    // If one or more mismatches has no comment, the record has no comment status.
                                    comForExcelCell[comparisonItem.DisplayIndex] = comForExcelCell.ContainsKey(comparisonItem.DisplayIndex)
                                        ? comForExcelCell[comparisonItem.DisplayIndex] && !string.IsNullOrEmpty(comparSmpleItem.DisplayComment)
                                        : !string.IsNullOrEmpty(comparSmpleItem.DisplayComment);
                                }
                            }
                        }
                        // Collapsed records write no row, but their row number is still used up,
                        // so the sheet keeps a blank row in their place and later rows keep their
                        // numbers.
                        if(comparisonItem != null && comparisonItem.RecordVisibility == Visibility.Collapsed)
                        {
                            continue;
                        }
                        List<DocumentFormat.OpenXml.OpenXmlAttribute> attributesRow = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                        // Each row carries its absolute number in 'r', which is what lets skipped
                        // rows leave gaps without shifting later rows.
                        attributesRow.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowInSheet.ToString()));
                        oxmlWriter.WriteStartElement(new Row(), attributesRow);
                        int columnInSheet = 1;
                        foreach (object[] tupleHeader in listOfHeaderTuple.Values)
                        {
                            string columnHeader = tupleHeader[0] as string;
                            string text = string.Empty;
                            // Style 1 (font 0, no fill) unless the cell has a non-transparent
                            // color. A transparent color short-circuits before TryGetValue, so the
                            // 1 survives; a known color overwrites it with the stored format
                            // index.
                            uint tmpStyleIndex = 1;
                            if (rowInSheet == 1)
                            {
                                text = columnHeader;
                            }
                            else
                            {
                                // Link locations are recorded only for data columns and only on
                                // record rows, since row 1 takes the other branch.
                                HeaderItem footerTag = tupleHeader[1] as HeaderItem;
                                if (footerTag is HeaderItem)
                                {
                                    // When the column has a record list, a row qualifies as the
                                    // link target only if its right record number minus one is in
                                    // the list, or if the list is empty; columns absent from
                                    // mismatchesToRecordIds accept any row.
                                    if (mismatchesToRecordIds.ContainsKey(footerTag))
                                    {
                                        if (mismatchesToRecordIds[footerTag].Contains(comparisonItem.RightRecordNumber - 1)
                                            || mismatchesToRecordIds[footerTag].Count == 0)
                                        {
                                            fillMappingOfLinkLocation(footerTag, rowInSheet, columnInSheet);
                                        }
                                    }
                                    else // Comparison Summary page / before selecting any column
                                    {
                                        fillMappingOfLinkLocation(footerTag, rowInSheet, columnInSheet);
                                    }
                                }
                                // Cell text and color both come from the record for this column,
                                // using the header text and HeaderItem together as the lookup.
                                text = comparisonItem.GetValueFromColumn(columnHeader, footerTag, false);
                                System.Windows.Media.Color colorColumn = comparisonItem.GetColumnColor(columnHeader, footerTag);
                                // For an unseen color, TryGetValue has set tmpStyleIndex to 0, so
                                // it is reassigned below to the new format's index.
                                if ((colorColumn != System.Windows.Media.Colors.Transparent) && !styleIndexByColor.TryGetValue(colorColumn, out tmpStyleIndex))
                                {
                                    //Add new fill color
                                    fill = new Fill();
                                    PatternFill patternFill = new PatternFill() { PatternType = PatternValues.Solid };
                                    // WPF Color.ToString with the invariant culture gives
                                    // #AARRGGBB; dropping the # leaves the ARGB hex the Rgb
                                    // attribute takes. For example, Colors.Yellow gives FFFFFF00.
                                    patternFill.AppendChild(new ForegroundColor() { Rgb = HexBinaryValue.FromString(colorColumn.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(1)) });
                                    fill.AppendChild(patternFill);
                                    fills.Append(fill);
                                    // The format points at the fill that has just taken index
                                    // indexFill and is itself appended at position indexStyle;
                                    // both counters advance together so each colored format stays
                                    // paired with its fill.
                                    CellFormat cellFormat = new CellFormat() { FontId = 0, ApplyFont = true, FillId = indexFill, ApplyFill = true, FormatId = indexStyle };
                                    cellFormats.AppendChild(cellFormat);
                                    styleIndexByColor.Add(colorColumn, indexStyle);
                                    indexFill++;
                                    // Post-increment returns the index of the format just appended
                                    // and advances the counter for the next one.
                                    tmpStyleIndex = indexStyle++;
                                }
                            }
                            List<DocumentFormat.OpenXml.OpenXmlAttribute> attributes = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                            // Cell reference is the precomputed column reference followed by the
                            // row number. Type 'str' stores every value, numbers included, as a
                            // string.
                            attributes.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, excelColumnReferenceByNumber[columnInSheet] + rowInSheet));
                            attributes.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"));
                            attributes.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, tmpStyleIndex.ToString()));

                            oxmlWriter.WriteStartElement(new Cell(), attributes);
                            oxmlWriter.WriteElement(new CellValue(text));
                            oxmlWriter.WriteEndElement();
                            columnInSheet++;
                        }
                        oxmlWriter.WriteEndElement();
                    }
                    // Page 0 advances by its records plus the header row and later pages by their
                    // record count, so the next page starts right after this one.
                    globalRowInSheet += recordsPerPage.Count + (pageIndex == 0 ? 1 : 0);
                }
                // BEGIN UPDT: We want the numbers of the row displayed in "Comparison Summary"(SummaryResults) to be that of "Comparison Results".
                allExceptionStatusRecords = momForExcelCell;
                allApprovalStatusRecords = aprForExcelCell;
                // HACK: Avoid recomputing the comment and exception for upcoming refreshes that counts only the shown rows
                dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
                // Both refreshes run before the summary sheet is written, and the summary then
                // reads the status grids, so the exported summary reflects the statuses gathered
                // above.
                refreshAprExcStatuses();
                refreshCommentMetrics(comForExcelCell);
                // END UPDT

                oxmlWriter.WriteEndElement();
                oxmlWriter.WriteEndElement();
                // Closes SheetData and Worksheet, then the writer, so the results sheet is
                // complete before the summary writer continues.
                oxmlWriter.Close();
                // START saving comparison summary results
                fill = new Fill();
                PatternFill patternFillSkipped = new PatternFill() { PatternType = PatternValues.Solid };
                patternFillSkipped.AppendChild(new ForegroundColor() { Rgb = HexBinaryValue.FromString(System.Windows.Media.Colors.Yellow.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(1)) });
                fill.AppendChild(patternFillSkipped);
                fills.Append(fill);
                CellFormat cFormatBG = new CellFormat() { FontId = 0, ApplyFont = true, FillId = indexFill, ApplyFill = true, FormatId = indexStyle };
                cellFormats.AppendChild(cFormatBG);
                indexFill++;
                uint bgStyleIndex = indexStyle++;

                // Label format: font 1 with no FillId set, used for the three status titles and
                // for the File Metrics and Column Metrics titles.
                CellFormat cFormatBGFont = new CellFormat() { FontId = 1, ApplyFont = true, ApplyFill = true, FormatId = indexStyle };
                cellFormats.AppendChild(cFormatBGFont);
                uint labelStyleIndex = indexStyle++;
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Columns());
                // Ten labels used only to size summary columns 1 to 10 with the same width
                // formula; they are not written as cells.
                List<string> columnsWidthValues = new List<string>() { "Name of Parameter", "Match", "Match (precision diff)", "Match within Tolerance",
                "Match within Tolerance (precision diff)", "Unmatched", "Total",
                "Percent Matched", "Comment Status", "Value" };
                for (uint ordComparisonSummaryResults = 0; ordComparisonSummaryResults < columnsWidthValues.Count; ordComparisonSummaryResults++)
                {
                    string columnValue = columnsWidthValues[(int)ordComparisonSummaryResults];
                    double columnWidth = Math.Truncate(((columnValue.Length * symbolWidth + 35) / symbolWidth) * 256) / 256;
                    oxmlWriterComparisonSummaryResults.WriteElement(new Column() { Min = ordComparisonSummaryResults + 1, Max = ordComparisonSummaryResults + 1, Width = Math.Max(columnWidth, MinDimension), CustomWidth = true });
                }
                oxmlWriterComparisonSummaryResults.WriteEndElement();

                oxmlWriterComparisonSummaryResults.WriteStartElement(new SheetData());

                // References for the ten summary columns; every summary cell reference is looked
                // up here, so no summary cell may go past column 10.
                Dictionary<int, string> excelCellRefByColumnNumber = new Dictionary<int, string>();
                for (int columnNumber = 1; columnNumber <= columnsWidthValues.Count; columnNumber++)
                {
                    excelCellRefByColumnNumber.Add(columnNumber, Utils.GetExcelCellReferenceByColumnNmber(columnNumber));
                }

                // Summary rows are numbered by hand, and rowNumber always points at the next row
                // to write.
                int rowNumber = 1;

                List<DocumentFormat.OpenXml.OpenXmlAttribute> attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));

                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                // Exception Status header
                List<string> statusLabels = new List<string>() { "Exception Status", "Approval Status", "Comment Status" };
                int ordComparisonSummaryResults2 = 0;
                // Titles go in columns 1, 4 and 7 (1 + i*3), giving three tables side by side with
                // one empty column between them; ordComparisonSummaryResults2 advances in step
                // with i.
                for (int i = 0; i < statusLabels.Count; i++)
                {
                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                    {
                        new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[1 + i*3] + rowNumber),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, labelStyleIndex.ToString()),
                    });
                    oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(statusLabels[ordComparisonSummaryResults2++]));
                    oxmlWriterComparisonSummaryResults.WriteEndElement();
                }
                oxmlWriterComparisonSummaryResults.WriteEndElement();

                rowNumber++;

                List<string> lineItems = new List<string> { "Name of Parameter", "Value" };
                attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));

                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                // Each table's heading pair sits at columns 1+3i and 2+3i (1-2, 4-5 and 7-8), all
                // in yellow.
                for (int indexTable = 0; indexTable <= statusLabels.Count - 1; indexTable++)
                {
                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                    {
                        new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[1 + indexTable*3] + rowNumber),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, bgStyleIndex.ToString()),
                    });
                    oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItems[0]));
                    oxmlWriterComparisonSummaryResults.WriteEndElement();

                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                    {
                        new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[2 + indexTable*3] + rowNumber),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, bgStyleIndex.ToString()),
                    });
                    oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItems[1]));
                    oxmlWriterComparisonSummaryResults.WriteEndElement();

                }

                oxmlWriterComparisonSummaryResults.WriteEndElement();
                rowNumber++;


                // The exception status list sets the number of rows. The approval and comment
                // tables fill the same rows while they still have an item at that position, so
                // their items beyond the exception count are not written.
                for (int indexLine = 1; indexLine <= parametersExceptionStatus.Items.Count; indexLine++)
                {

                    attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                    attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));

                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                    for (int indexColumn = 1; indexColumn <= 2; indexColumn++)
                    {
                        oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                        {
                            new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn] + rowNumber),
                            new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                            new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1"),
                        });
                        // Items must be SumParameter; the entry at indexLine-1 supplies this row's
                        // name and value.
                        SumParameter item = parametersExceptionStatus.Items[indexLine - 1] as SumParameter;
                        List<string> lineItemsRecord = new List<string>() { item.NameParameter, item.ValueParameter };

                        oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsRecord[indexColumn - 1]));
                        oxmlWriterComparisonSummaryResults.WriteEndElement();

                    }

                    // True while the approval list has at least indexLine items.
                    if (!(parametersApprovalStatus.Items.Count < indexLine))
                    {
                        // Approval name and value go to columns 4 and 5 (indexColumn + 3).
                        for (int indexColumn = 1; indexColumn <= 2; indexColumn++)
                        {
                            oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                            {
                                new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn + 3] + rowNumber),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1"),
                            });
                            SumParameter item = parametersApprovalStatus.Items[indexLine - 1] as SumParameter;
                            List<string> lineItemsRecord = new List<string>() { item.NameParameter, item.ValueParameter };

                            oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsRecord[indexColumn - 1]));
                            oxmlWriterComparisonSummaryResults.WriteEndElement();

                        }
                    }
                    if (!(parametersCommentsStatus.Items.Count < indexLine))
                    {
                        // Comment name and value go to columns 7 and 8 (indexColumn + 6).
                        for (int indexColumn = 1; indexColumn <= 2; indexColumn++)
                        {
                            oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                            {
                                new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn + 6] + rowNumber),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1"),
                            });
                            SumParameter item = parametersCommentsStatus.Items[indexLine - 1] as SumParameter;
                            List<string> lineItemsRecord = new List<string>() { item.NameParameter, item.ValueParameter };

                            oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsRecord[indexColumn - 1]));
                            oxmlWriterComparisonSummaryResults.WriteEndElement();
                        }
                    }
                    oxmlWriterComparisonSummaryResults.WriteEndElement();

                    rowNumber++;
                }

                // Leaves three empty rows after the status tables: if the last status row was 5,
                // rowNumber is 6 and the title lands on row 9.
                rowNumber += 3;
                attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                {
                    new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[1] + rowNumber),
                    new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                    new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, labelStyleIndex.ToString()),
                });
                // Single-cell title row in column 1 using the label format.
                oxmlWriterComparisonSummaryResults.WriteElement(new CellValue("File Metrics"));
                oxmlWriterComparisonSummaryResults.WriteEndElement();

                oxmlWriterComparisonSummaryResults.WriteEndElement();

                rowNumber++;

                lineItems = new List<string> { "Name of Parameter", "Value" };

                attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);

                // Name/Value headings for the file metrics in columns 1-2, in yellow.
                for (int indexTable = 1; indexTable <= lineItems.Count; indexTable++)
                {
                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                    {
                        new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexTable] + rowNumber),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, bgStyleIndex.ToString()),
                    });
                    oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItems[indexTable - 1]));
                    oxmlWriterComparisonSummaryResults.WriteEndElement();
                }
                oxmlWriterComparisonSummaryResults.WriteEndElement();
                rowNumber++;

                // ItemsSource must be an ObservableCollection<SumParameter>; each entry becomes
                // one plain name/value row in columns 1-2.
                foreach (SumParameter sumItem in parametersSumDataGrid.ItemsSource as ObservableCollection<SumParameter>)
                {
                    attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                    attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));

                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);

                    List<string> lineItemsRecord = new List<string>() { sumItem.NameParameter, sumItem.ValueParameter };

                    for (int indexColumn = 1; indexColumn <= lineItemsRecord.Count; indexColumn++)
                    {
                        oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                        {
                            new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn] + rowNumber),
                            new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                            new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1")
                        });

                        oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsRecord[indexColumn - 1]));
                        oxmlWriterComparisonSummaryResults.WriteEndElement();
                    }
                    oxmlWriterComparisonSummaryResults.WriteEndElement();
                    rowNumber++;
                }
                // Column
                rowNumber += 2;

                attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                {
                    new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[1] + rowNumber),
                    new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                    new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, labelStyleIndex.ToString()),
                });
                oxmlWriterComparisonSummaryResults.WriteElement(new CellValue("Column Metrics"));
                oxmlWriterComparisonSummaryResults.WriteEndElement();
                oxmlWriterComparisonSummaryResults.WriteEndElement();

                rowNumber++;
                // Eight headings for columns 1-8; each metrics row below writes its eight values
                // in this order.
                lineItems = new List<string>() { "Column Headers", "Match", "Match (precision diff)", "Match within Tolerance",
                "Match within Tolerance (precision diff)", "Unmatched", "Total",
                "Percent Matched"};

                attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));

                oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);

                for (int indexTable = 1; indexTable <= lineItems.Count; indexTable++)
                {
                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                    {
                        new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexTable] + rowNumber),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                        new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, bgStyleIndex.ToString()),
                    });
                    oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItems[indexTable - 1]));
                    oxmlWriterComparisonSummaryResults.WriteEndElement();
                }
                oxmlWriterComparisonSummaryResults.WriteEndElement();

                rowNumber++;

                // Iterating the default collection view yields the rows in the grid's current sort
                // and filter, not in raw ItemsSource order.
                foreach (SumColumnsParameter sumItem in CollectionViewSource.GetDefaultView(parametersSumColumnDataGrid.ItemsSource))
                {
                    attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                    attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));
                    oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                    List<string> lineItemsRecord = new List<string>() { sumItem.ColumnHeader, sumItem.Match.ToString(), sumItem.MatchPrecisionDiff.ToString(), sumItem.MatchWithTolerance.ToString(),
                    sumItem.MatchWithTolerancePrecisionDiff.ToString(), sumItem.Unmatched.ToString(), sumItem.Total.ToString(), sumItem.PercentMatched.ToString()};
                    for (int indexColumn = 1; indexColumn <= lineItemsRecord.Count; indexColumn++)
                    {
                        // The first cell becomes a link only when the row has a HeaderItem that
                        // got a target cell during the results pass; otherwise it is written as
                        // plain text.
                        if (indexColumn == 1 && sumItem.HeaderItem is HeaderItem && mappingOfLinkLocation.ContainsKey(sumItem.HeaderItem))
                        {
                            // This cell has no 'r' or 't' attribute, so its position follows from
                            // being the first cell of the row, and its content is a formula
                            // instead of a value.
                            oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                            {
                                new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, bgStyleIndex.ToString())
                            });
                            // Target address: the stored column index converted by
                            // Utils.FormatDimensionForExcelColumnIndex, followed by the stored row
                            // number.
                            string cellname = Utils.FormatDimensionForExcelColumnIndex(mappingOfLinkLocation[sumItem.HeaderItem].Value)
                                + mappingOfLinkLocation[sumItem.HeaderItem].Key.ToString();
                            // CELL("filename") returns the path with the workbook name in
                            // brackets, and MID/SEARCH cut out the text between [ and ]. The link
                            // therefore reads [workbook]'Comparison results'!cell and shows the
                            // column header as its text. CalculateCell marks the formula for
                            // recalculation.
                            oxmlWriterComparisonSummaryResults.WriteElement(new DocumentFormat.OpenXml.Spreadsheet.CellFormula()
                            {
                                Text = "HYPERLINK(\"[\"&MID(CELL(\"filename\"),SEARCH(\"[\",CELL(\"filename\"))+1, SEARCH(\"]\",CELL(\"filename\"))-SEARCH(\"[\",CELL(\"filename\"))-1)&\"]'Comparison results'!"
                                + cellname + "\",\""+ lineItemsRecord[indexColumn - 1] +"\")",
                                CalculateCell = true
                            });
                            oxmlWriterComparisonSummaryResults.WriteEndElement();
                        }
                        else
                        {
                            // Remaining metric cells are plain text in style 1, with an explicit
                            // reference.
                            oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                            {
                                new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn] + rowNumber),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                                new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1"),
                            });
                            oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsRecord[indexColumn - 1]));
                            oxmlWriterComparisonSummaryResults.WriteEndElement();
                        }
                    }
                    oxmlWriterComparisonSummaryResults.WriteEndElement();

                    rowNumber++;
                    // The consolidated row is followed by one row per column without mismatches.
                    // These rows carry the same eight values as the header row, in the same
                    // column order.
                    if (sumItem.ColumnHeader == "Consolidated matches")
                    {
                        // These nested rows never get a link, even when their column has a target
                        // cell, and each one advances rowNumber so the next grid item starts below
                        // them.
                        foreach (SumColumnsParameter sumItemInOtherColumns in sumItem.SumColumnsParameterWithoutMismatch)
                        {
                            List<string> lineItemsToWrite = new List<string>() { sumItemInOtherColumns.ColumnHeader, sumItemInOtherColumns.Match.ToString(), sumItemInOtherColumns.MatchPrecisionDiff.ToString(), sumItemInOtherColumns.MatchWithTolerance.ToString(),
                        sumItemInOtherColumns.MatchWithTolerancePrecisionDiff.ToString(), sumItemInOtherColumns.Unmatched.ToString(),
                        sumItemInOtherColumns.Total.ToString(), sumItemInOtherColumns.PercentMatched.ToString()};

                            attributesRowComparisonSummaryResults = new List<DocumentFormat.OpenXml.OpenXmlAttribute>();
                            attributesRowComparisonSummaryResults.Add(new DocumentFormat.OpenXml.OpenXmlAttribute("r", null, rowNumber.ToString()));
                            oxmlWriterComparisonSummaryResults.WriteStartElement(new Row(), attributesRowComparisonSummaryResults);
                            for (int indexColumn = 1; indexColumn <= lineItemsToWrite.Count; indexColumn++)
                            {
                                oxmlWriterComparisonSummaryResults.WriteStartElement(new Cell(), new List<DocumentFormat.OpenXml.OpenXmlAttribute>
                                {
                                    new DocumentFormat.OpenXml.OpenXmlAttribute("r", null,  excelCellRefByColumnNumber[indexColumn] + rowNumber),
                                    new DocumentFormat.OpenXml.OpenXmlAttribute("t", null, "str"),
                                    new DocumentFormat.OpenXml.OpenXmlAttribute("s", null, "1"),
                                });
                                oxmlWriterComparisonSummaryResults.WriteElement(new CellValue(lineItemsToWrite[indexColumn - 1]));
                                oxmlWriterComparisonSummaryResults.WriteEndElement();
                            }
                            oxmlWriterComparisonSummaryResults.WriteEndElement();
                            rowNumber++;
                        }
                    }
                }

                // Closes SheetData and Worksheet of the summary sheet, then the writer.
                oxmlWriterComparisonSummaryResults.WriteEndElement();
                oxmlWriterComparisonSummaryResults.WriteEndElement();
                oxmlWriterComparisonSummaryResults.Close();

                // END saving comparison summary results

                fills.Count = indexFill;
                // Fills are attached only now because cell colors and the yellow heading fill were
                // still being appended while both sheets were written; the count was set to
                // indexFill just before.
                stylesheet.Append(fills);

                // One empty border; no cell format sets a BorderId, so all of them use border 0.
                Borders borders = new Borders();
                var border = borders.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Border() { LeftBorder = new LeftBorder(), RightBorder = new RightBorder(), TopBorder = new TopBorder(), BottomBorder = new BottomBorder(), DiagonalBorder = new DiagonalBorder() });
                borders.Count = 1;
                stylesheet.AppendChild(borders);

                // Total formats appended: two built-in, one per distinct cell color, then the
                // yellow and label formats; indexStyle holds that total.
                cellFormats.Count = indexStyle;
                // Fonts, fills, borders and cell formats are appended in this order, which the
                // stylesheet schema requires.
                stylesheet.Append(cellFormats);
                // The stylesheet is assigned to its part last, after every index in it has been
                // fixed.
                stylesPart.Stylesheet = stylesheet;
                // Saves the workbook part; disposing the document at the end of the using block
                // writes the package to path.
                workbookPart.Workbook.Save();
            }
        }
    }
}
