using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using XSpreadSheet.Tests;

namespace XPanels.Controls.ExcelArea
{
    /// <summary>
    /// Writes panel rows to an Excel workbook (EPPlus) and opens it with the program registered
    /// for .xlsx files. Each FillRange adds one worksheet.
    /// </summary>
    public class ExcelWorker
    {
        protected ExcelPackage package;
        protected string fileName;
        readonly ExportType type;

        public bool IsValid { get { return package != null; } }
        public string DescribeError { get; protected set; }

        public ExcelWorker(ExportType type)
        {
            this.type = type;
            try { package = new ExcelPackage(); }
            catch (Exception ex) { DescribeError = ex.Message; }
        }

        /// <summary>
        /// A fourth argument ending in ".xlsx" names the file to write; any other text is a
        /// comma-separated list of DB mappings, and only the rows mapped to one of them are written.
        /// </summary>
        public void FillRange(List<List<DataCell>> rows, string name, string transType, string fileOrFilter = null, bool openNow = false)
        {
            if (!IsValid) return;
            HashSet<string> filter = null;
            if (!string.IsNullOrEmpty(fileOrFilter) && fileOrFilter.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) fileName = fileOrFilter;
            else if (!string.IsNullOrEmpty(fileOrFilter)) filter = new HashSet<string>(fileOrFilter.Split(',').Select(x => x.Trim()));

            string title = string.IsNullOrEmpty(name) ? type.ToString() : name;
            ExcelWorksheet sheet = package.Workbook.Worksheets.Add(title.Length > 31 ? title.Substring(0, 31) : title);
            sheet.Cells[1, 1].Value = name;
            sheet.Cells[1, 2].Value = transType;
            string[] captions = { "Name", "Type", "DB", "Description" };
            for (int c = 0; c < captions.Length; c++) sheet.Cells[2, c + 1].Value = captions[c];
            sheet.Cells[1, 1, 2, captions.Length].Style.Font.Bold = true;

            int r = 3;
            foreach (List<DataCell> row in rows.Where(x => filter == null || filter.Contains(x[XMLPanel.COL_DB].Text)))
            {
                DataCell cell = row[XMLPanel.COL_HEADERS];
                sheet.Cells[r, 1].Value = new string(' ', 2 * Math.Max(cell.Deep - 1, 0)) + cell.Text;
                sheet.Cells[r, 1].Style.Font.Bold = cell.IsComplex;
                sheet.Cells[r, 2].Value = cell.Tag ?? row[XMLPanel.COL_FIELDS].Text;
                sheet.Cells[r, 3].Value = row[XMLPanel.COL_DB].Text;
                sheet.Cells[r, 4].Value = row[XMLPanel.COL_DESCRIPTION].Text;
                r++;
            }
            sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
            if (openNow) OpenExcelApplication();
            else if (!string.IsNullOrEmpty(fileName)) Save();
        }

        /// <summary>
        /// Saves the workbook (to a temporary file when no file was named) and opens it.
        /// </summary>
        public virtual void OpenExcelApplication()
        {
            Save();
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }

        protected void Save()
        {
            if (string.IsNullOrEmpty(fileName)) fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            package.SaveAs(new FileInfo(fileName));
        }

        public void CloseExcelApplication()
        {
            if (package != null) package.Dispose();
            package = null;
        }
    }
}
