using System.Collections.Generic;

namespace XSpreadSheet.Tests
{
    /// <summary>
    /// The detectors a spreadsheet shares with its host; a host registers them in Detectors.
    /// </summary>
    public class DetectorLibrary
    {
        public List<ResultBase> Detectors { get; } = new List<ResultBase>();
    }
}
