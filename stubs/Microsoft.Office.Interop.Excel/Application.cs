// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// starting it fails as it does on a machine without Excel, so the .xls path reports that Excel is missing.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            throw new COMException("Microsoft Excel is not installed on this machine.");
        }

        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }
}
