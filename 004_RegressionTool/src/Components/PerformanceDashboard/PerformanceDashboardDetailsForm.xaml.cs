/*
 * Copies the given name/value pairs into a list once, binds the grid to it, and on request writes
 * the same list to an .xlsx file with EPPlus.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using OfficeOpenXml;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.PerformanceDashboard
{
    /// <summary>
    /// The measured values of one performance run, one name/value line each, shown in a results
    /// tab and exported to Excel as a two-column sheet.
    /// </summary>
    public partial class PerformanceDashboardDetailsForm : UserControl
    {
        public List<SumParameter> Details { get; }

        public PerformanceDashboardDetailsForm(IEnumerable<SumParameter> details)
        {
            // ToList takes a snapshot, so the grid and the export show the same rows even if the
            // source sequence is lazy or changes later.
            Details = details.ToList();
            InitializeComponent();
            DetailsGrid.ItemsSource = Details;
        }

        public void exportToExcel(string fileName)
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Performance Details");
                sheet.Cells[1, 1].Value = "Name";
                sheet.Cells[1, 2].Value = "Value";
                sheet.Cells[1, 1, 1, 2].Style.Font.Bold = true;
                // Row 1 holds the header, so item i goes to sheet row i + 2; with three items,
                // rows 2 to 4 are filled.
                for (int i = 0; i < Details.Count; i++)
                {
                    sheet.Cells[i + 2, 1].Value = Details[i].NameParameter;
                    sheet.Cells[i + 2, 2].Value = Details[i].ValueParameter;
                }
                // Columns are fitted after every value is written, so the widths cover all rows.
                sheet.Cells.AutoFitColumns();
                package.SaveAs(new FileInfo(fileName));
            }
        }
    }
}
