// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// the open workbooks of an Excel instance.
namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad)
        {
            throw new System.Runtime.InteropServices.COMException("Microsoft Excel is not installed on this machine.");
        }
    }
}
