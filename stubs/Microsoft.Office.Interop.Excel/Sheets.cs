// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// the worksheets of a workbook (one-based).
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        public Worksheet this[object index] { get { return sheets[(int)index - 1]; } }
    }
}
