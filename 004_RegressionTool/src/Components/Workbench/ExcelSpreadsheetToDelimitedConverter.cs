/*
 * Writes one worksheet of an Excel workbook as UTF-8 delimited text into a stream supplied by the
 * caller. The public entry point chooses a reader by file extension. A ".xls" file goes through
 * Excel automation, with the sheet and row indices shifted to one-based. Every other path goes
 * through the OpenXML SDK streaming reader. Both writers put a record separator before every
 * record except the first, and a column separator before every cell except the first. Either
 * writer quotes a value, doubling its inner quotes, when the value contains one of the separators.
 * Rows are chosen by skipping startFromRecord of them and then taking recordsToRead, where a
 * negative count means all remaining rows.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace RegressionTool.Components.Workbench
{
    /// <summary>
    /// Provides functionality for converting Excel spreadsheets into delimited record sets
    /// via the Microsoft Excel Office Interop Library. The delimited record set is streamed into the provided output stream, instead 
    /// of building up a large structure in memory with the delimited data.
    /// </summary>
    public static class ExcelSpreadsheetToDelimitedConverter
    {
        /// <summary>
        /// Reads the worksheet element by element with OpenXmlPartReader, so only the current cell
        /// is loaded as an object. The whole sheet is never built in memory. Indices and row counts
        /// here are zero-based as passed in.
        /// </summary>
        private static void convertXLSXSpreadsheetToDelimitedDataset(string excelWorkbookPath, Stream delimitedDatasetOutputStream, int spreadsheetIndex = 0,
            int startFromRecord = 0, int recordsToRead = -1, string recordSeparator = "\n", string columnSeparator = "|")
        {
            // The second argument false opens the package without edit access.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(excelWorkbookPath, false))
            {
                // Stays null when the workbook has no shared string part.
                var sharedStringTable = doc.WorkbookPart.SharedStringTablePart?.SharedStringTable;
                // spreadsheetIndex counts only sheets whose part is a WorksheetPart, so
                // chartsheets are not counted. ElementAt throws when the index is past the last
                // such sheet.
                var worksheetPart = doc.WorkbookPart.Workbook.Sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Select(x => doc.WorkbookPart.GetPartById(x.Id.Value)).OfType<WorksheetPart>().ElementAt(spreadsheetIndex);
                int currentRecord = 0;
                bool beforeFirstRecord = true;
                using (OpenXmlPartReader worksheetReader = new OpenXmlPartReader(worksheetPart))
                {
                    while (worksheetReader.Read())
                    {
                        // The first Row element starts a sibling walk over all following rows. The
                        // break at the end then leaves the outer loop, so nothing after that run
                        // of rows is read.
                        if (worksheetReader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Row))
                        {
                            do
                            {
                                currentRecord++;
                                // Inside a do-while, continue jumps to the ReadNextSibling
                                // condition, so a skipped row still moves the reader forward.
                                if (currentRecord <= startFromRecord)
                                    continue;
                                // Rows are counted one-based. For example, startFromRecord 2 and
                                // recordsToRead 3 write physical rows 3, 4 and 5. Empty rows
                                // missing from the XML are not counted; gaps between cells are
                                // filled with empty fields.
                                if (recordsToRead >= 0 && currentRecord > (startFromRecord + recordsToRead))
                                    break;
                                // An empty row that is still present in the XML yields an empty
                                // record, with just the separator.
                                if (!beforeFirstRecord)
                                {
                                    byte[] recordSeparatorBytes = Encoding.UTF8.GetBytes(recordSeparator);
                                    delimitedDatasetOutputStream.Write(recordSeparatorBytes, 0, recordSeparatorBytes.Length);
                                }
                                beforeFirstRecord = false;
                                bool beforeFirstCell = true;
                                int currentColumn = 0;
                                // Steps into the row's children. The inner loop returns when there
                                // are no more sibling cells, and the outer ReadNextSibling then
                                // moves to the next row.
                                if (worksheetReader.ReadFirstChild())
                                {
                                    do
                                    {
                                        if (worksheetReader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Cell))
                                        {
                                            DocumentFormat.OpenXml.Spreadsheet.Cell cell = (DocumentFormat.OpenXml.Spreadsheet.Cell)worksheetReader.LoadCurrentElement();
                                            // A cell with no reference is taken as the column
                                            // right after the previous cell.
                                            int cellColumn = cell.CellReference != null ? getColumnNumber(cell.CellReference.Value) : currentColumn + 1;
                                            // Fills skipped columns with empty fields. For cells
                                            // A1 and C1: A writes "a" and leaves currentColumn at
                                            // 1. For C, cellColumn is 3, and the loop runs once to
                                            // write "|" for column B. The cell then writes "|c",
                                            // giving "a||c". If the first cell is C1, the output
                                            // is "||c".
                                            while (currentColumn + 1 < cellColumn)
                                            {
                                                byte[] emptyFieldBytes = Encoding.UTF8.GetBytes(!beforeFirstCell ? columnSeparator : String.Empty);
                                                delimitedDatasetOutputStream.Write(emptyFieldBytes, 0, emptyFieldBytes.Length);
                                                beforeFirstCell = false;
                                                currentColumn++;
                                            }
                                            currentColumn = cellColumn;
                                            string cellValue;
                                            // For a shared string cell, CellValue holds the
                                            // zero-based index of the item in the shared string
                                            // table.
                                            if (cell.DataType != null && cell.DataType.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
                                            {
                                                // The lookup walks the shared string table linearly
                                                // for each cell. Rich-text items are read as the
                                                // joined text of their runs.
                                                var sharedStringItem = sharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ElementAt(int.Parse(cell.CellValue.InnerText));
                                                cellValue = sharedStringItem.Text?.Text ?? string.Concat(sharedStringItem.Elements<DocumentFormat.OpenXml.Spreadsheet.Run>().Select(r => r.Text?.Text));
                                            }
                                            else
                                            {
                                                // The stored value text is written without number
                                                // formatting, so a date appears as its stored serial
                                                // number.
                                                cellValue = cell.CellValue?.InnerText ?? string.Empty;
                                            }
                                            // Only the separators trigger quoting. A value holding
                                            // a quote but neither separator is written unchanged.
                                            if (cellValue.Contains(columnSeparator)
                                                || cellValue.Contains(recordSeparator))
                                            {
                                                // escape if containing column or record separators
                                                cellValue = "\"" + cellValue.Replace("\"", "\"\"") + "\"";
                                            }
                                            string cellData = (!beforeFirstCell ? columnSeparator : String.Empty) + (cellValue);
                                            byte[] cellDataBytes = Encoding.UTF8.GetBytes(cellData);
                                            delimitedDatasetOutputStream.Write(cellDataBytes, 0, cellDataBytes.Length);
                                            beforeFirstCell = false;
                                        }
                                    }
                                    while (worksheetReader.ReadNextSibling());
                                }
                            } while (worksheetReader.ReadNextSibling());
                            // Reached after the last row or after the recordsToRead limit. It ends
                            // the read of the worksheet.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the leading letters of a reference as a base-26 number with A=1, stopping at the
        /// first non-letter. For "AB12": A gives 1, then B gives 1*26+2 = 28. Letter case is
        /// ignored.
        /// </summary>
        private static int getColumnNumber(string cellReference)
        {
            int column = 0;
            foreach (char c in cellReference)
            {
                if (!char.IsLetter(c))
                    break;
                column = column * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            return column;
        }
        /// <summary>
        /// Uses Excel automation, with a one-based sheet index and a one-based first row inside
        /// UsedRange, as supplied by the public method.
        /// </summary>
        private static void convertXLSSpreadsheetToDelimitedDataset(string excelWorkbookPath, Stream delimitedDatasetOutputStream, int spreadsheetIndex = 0,
            int startFromRecord = 0, int recordsToRead = -1, string recordSeparator = "\n", string columnSeparator = "|")
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Workbook wb = null;
            Worksheet ws = null;
            try
            {
                object missing = Type.Missing;
                xlApp = new Microsoft.Office.Interop.Excel.Application();
                wb = xlApp.Workbooks.Open(excelWorkbookPath, null, true, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                ws = wb.Worksheets[spreadsheetIndex];
                // UsedRange covers only the occupied area, and Cells is indexed from its top-left
                // corner. Leading blank rows or columns of the sheet are therefore not output.
                Range xrng = ws.UsedRange;
                bool beforeFirstRecord = true;
                // endIndex is exclusive. With 10 used rows, startFromRecord 1 and recordsToRead 3,
                // it is min(11, 4) = 4, so rows 1 to 3 are written. With recordsToRead -1 it is
                // 11, so rows 1 to 10 are written.
                for (int recordIndex = startFromRecord, endIndex = Math.Min(xrng.Rows.Count + 1, (recordsToRead >= 0 ? (startFromRecord + recordsToRead) : (xrng.Rows.Count + 1))); recordIndex < endIndex; recordIndex++)
                {
                    if (!beforeFirstRecord)
                    {
                        byte[] recordSeparatorBytes = Encoding.UTF8.GetBytes(recordSeparator);
                        delimitedDatasetOutputStream.Write(recordSeparatorBytes, 0, recordSeparatorBytes.Length);
                    }
                    beforeFirstRecord = false;
                    bool beforeFirstCell = true;
                    for (int columnIndex = 1; columnIndex <= xrng.Columns.Count; columnIndex++)
                    {
                        // Text returns the cell as Excel displays it, so number and date
                        // formatting is kept, unlike on the OpenXML path.
                        string cellValue = (string)((xrng.Cells[recordIndex, columnIndex] as Microsoft.Office.Interop.Excel.Range).Text);
                        if (cellValue.Contains(columnSeparator)
                            || cellValue.Contains(recordSeparator))
                        {
                            // escape if containing column or record separators
                            cellValue = "\"" + cellValue.Replace("\"", "\"\"") + "\"";
                        }
                        string cellData = (!beforeFirstCell ? columnSeparator : String.Empty) + (cellValue);
                        byte[] cellDataBytes = Encoding.UTF8.GetBytes(cellData);
                        delimitedDatasetOutputStream.Write(cellDataBytes, 0, cellDataBytes.Length);
                        beforeFirstCell = false;
                    }
                }
            }
            finally
            {
                // Runs even when opening or reading throws. The workbook is closed without saving
                // and Excel is quit before the COM references are released.
                if (wb != null)
                {
                    wb.Close(false, null, null);
                }
                if (xlApp != null)
                {
                    xlApp.Quit();
                }
                if (ws != null)
                {
                    Marshal.ReleaseComObject(ws);
                }
                if (wb != null)
                {
                    Marshal.ReleaseComObject(wb);
                }
                if (xlApp != null)
                {
                    Marshal.ReleaseComObject(xlApp);
                }
            }
        }
        /// <summary>
        /// Converts the XLS/XLSX Excel spreadsheet located at the specified parameter path 
        /// to delimited format  with the specified record and column separator strings.
        /// The generated record set is written to the provided stream (e.g. file CSV dataset).
        /// </summary>
        /// <param name="excelWorkbookPath">Input Excel file path</param>
        /// <param name="delimitedDatasetOutputStream">Output stream to write the delimited data into</param>
        /// <param name="spreadsheetIndex">Worksheet index within the Excel workbook</param>
        /// <param name="startFromRecord">Record ID to convert to delimited</param>
        /// <param name="recordsToRead">Count of records to convert to delimited</param>
        /// <param name="recordSeparator">Delimited dataset record separator</param>
        /// <param name="columnSeparator">Delimited dataset column separator</param>
        public static void ConvertExcelSpreadsheetToDelimitedDataset(string excelWorkbookPath, Stream delimitedDatasetOutputStream, int spreadsheetIndex = 0,
            int startFromRecord = 0, int recordsToRead = -1, string recordSeparator = "\n", string columnSeparator = "|")
        {
            // The check ignores case, so any other extension takes the OpenXML
            // path.
            if (excelWorkbookPath.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                // Adds 1 to map zero-based indices onto the one-based indices of Excel automation
                // for both the sheet and the first row.
                convertXLSSpreadsheetToDelimitedDataset(excelWorkbookPath, delimitedDatasetOutputStream, spreadsheetIndex + 1, startFromRecord + 1, recordsToRead, recordSeparator, columnSeparator);
            }
            else
            {
                // The path is passed through Utils.AddExtendedLengthPathPrefix, and the indices
                // stay zero-based.
                convertXLSXSpreadsheetToDelimitedDataset(Utils.AddExtendedLengthPathPrefix(excelWorkbookPath), delimitedDatasetOutputStream, spreadsheetIndex, startFromRecord, recordsToRead, recordSeparator, columnSeparator);
            }
        }
    }
}
