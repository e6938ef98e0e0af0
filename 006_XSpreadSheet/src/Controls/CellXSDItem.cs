using XSpreadSheet.Grid;

namespace XSpreadSheet.Controls
{
    /// <summary>
    /// A name cell of an XSD panel row; Tag and xsdTypeString hold the XSD type of a field row.
    /// </summary>
    public class CellXSDItem : CellInfo
    {
        public object Tag;
        public string xsdTypeString;
        public bool IsKeyField;

        public CellXSDItem(string s, CellDisplaySettings settings) : base(s, settings) { }
    }
}
