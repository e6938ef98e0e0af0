// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// one workbook.
namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }
}
