using System.Collections.Generic;

namespace XSpreadSheet.Tests
{
    /// <summary>
    /// A detector of a spreadsheet's shared library: Run yields the cells of a row to add to the
    /// result table. GuidUID identifies the detector.
    /// </summary>
    public abstract class ResultBase
    {
        public string GuidUID { get; protected set; }

        public abstract List<DataCell> Run(object context, bool silent);
    }
}
