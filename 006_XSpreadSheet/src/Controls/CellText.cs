using XSpreadSheet.Grid;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// Value cell of a string field of an XSD panel.
    /// </summary>
    public class CellText : CellInfo
    {
        public CellText(string s, CellDisplaySettings settings) : base(s, settings) { }
    }
}
