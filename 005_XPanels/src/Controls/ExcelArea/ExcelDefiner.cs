/*
 * Holds one process-wide Excel worker and sends export requests through it. TryCreateExcel must
 * run first: it builds an ExcelWorker for the given export type and stores it in a static field
 * only when the worker reports itself valid, otherwise it records an error message. The fill, show
 * and close calls each check that field and, when it is null, display the recorded error text
 * instead of acting.
 */
using System.Collections.Generic;
using System.Text;
using XSpreadSheet.Tests;
using System.Windows;


namespace XPanels.Controls.ExcelArea
{
  public static class ExcelDefiner
  {
    /// <summary>
    /// Error text from the latest creation attempt; it is cleared at the start of each
    /// TryCreateExcel call and shown by the other methods whenever no worker is stored.
    /// </summary>
    public static StringBuilder errorsFromExcel = new StringBuilder();
    /// <summary>
    /// Typed as object so TryVisibleExcel can test it against ExcelWorkerFromLibrary; every use
    /// casts it back to ExcelWorker.
    /// </summary>
    static object excel = null;

    public static bool TryCreateExcel(PriorityForOpen priority = PriorityForOpen.NEW, ExportType type = ExportType.ALL)
    {
      errorsFromExcel.Clear();
      ExcelWorker ex;
      // Both priority values take the same steps, so the priority argument does not change which
      // worker is built or stored.
      if (priority == PriorityForOpen.NEW)
      {
        ex = new ExcelWorker(type);
        if (ex.IsValid)
        {
          excel = ex;
          return true;
        }
        else
        {
          errorsFromExcel.AppendLine("Please, install Excel to use function \"Export to Excel\"!");
          excel = null;
          return false;
        }
      }
      else
      {
        ex = new ExcelWorker(type);
        if (ex.IsValid)
        {
          excel = ex;
          return true;
        }
        else
        {
          errorsFromExcel.AppendLine("Please, install Excel to use function \"Export to Excel\"!");
          excel = null;
          return false;
        }
      }
    }

    public static void TryFillRangeForExcel(List<List< DataCell >> panel, string thisName, string thisTransType, string fileName = null, bool isOpenNow = false)
    {
      if (excel == null)
      {
        MessageBox.Show(errorsFromExcel.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      else
          ((ExcelWorker)excel).FillRange(panel, thisName, thisTransType, fileName, isOpenNow);
    }

    public static void TryVisibleExcel()
    {
      if (excel == null)
      {
        MessageBox.Show(errorsFromExcel.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      else
      {
        if (excel is ExcelWorkerFromLibrary)
          return;
        if (((ExcelWorker)excel).IsValid)
          ((ExcelWorker)excel).OpenExcelApplication();
        else
          MessageBox.Show(((ExcelWorker)excel).DescribeError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    public static void TryCloseExcel()
    {
      if (excel == null)
      {
        MessageBox.Show(errorsFromExcel.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      else
        ((ExcelWorker)excel).CloseExcelApplication();
    }
  }
}
