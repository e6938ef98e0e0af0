using XSpreadSheet.Grid;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// Value cell of a date field of an XSD panel.
    /// </summary>
    public class CellDate : CellInfo
    {
        public CellDate(string s, CellDisplaySettings settings) : base(s, settings) { }
    }
}
