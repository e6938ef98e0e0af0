namespace XPanels.Controls.ExcelArea
{
    /// <summary>
    /// A worker that only writes the workbook file and opens no program for it.
    /// </summary>
    public class ExcelWorkerFromLibrary : ExcelWorker
    {
        public ExcelWorkerFromLibrary(ExportType type) : base(type)
        {
        }

        public override void OpenExcelApplication()
        {
            Save();
        }
    }
}
