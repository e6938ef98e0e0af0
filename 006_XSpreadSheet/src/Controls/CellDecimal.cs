using XSpreadSheet.Grid;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// Value cell of a decimal field of an XSD panel.
    /// </summary>
    public class CellDecimal : CellInfo
    {
        public CellDecimal(string s, CellDisplaySettings settings) : base(s, settings) { }
    }
}
