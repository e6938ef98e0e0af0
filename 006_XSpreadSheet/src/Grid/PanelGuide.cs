using System.Collections.Generic;
using System.Linq;
using XSpreadSheet.Tests;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// Tells which element panel a canvas shows and hands its rows on, reduced to the filled rows,
    /// for a panel's main sheet.
    /// </summary>
    public class PanelGuide
    {
        readonly SpreadSheetCanvas canvas;

        public string ElementPanelName { get; set; }

        public PanelGuide(SpreadSheetCanvas canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// In a profile the check box column col starts empty, so no field comes checked.
        /// </summary>
        public List<List<DataCell>> PanelGetReduction(int col, bool isProfile)
        {
            List<List<DataCell>> rows = canvas.getCells(XMLPanel.COL_DESCRIPTION).Where(r => r.Any(c => !string.IsNullOrEmpty(c.Text))).ToList();
            if (isProfile) rows.ForEach(r => r[col].Text = "");
            return rows;
        }
    }
}
