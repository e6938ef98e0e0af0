// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// a range of cells: its rows, columns, cells (one-based) and shown text.
namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        public Range Rows { get { return this; } }
        public Range Columns { get { return this; } }
        public Range Cells { get { return this; } }
        public int Count { get { return 0; } }
        public object Text { get { return string.Empty; } }

        public object this[object RowIndex, object ColumnIndex] { get { return new Range(); } }
    }
}
