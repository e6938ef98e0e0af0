using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;

namespace XSpreadSheet
{
    /// <summary>
    /// What XPanels needs of the grid: the filter bar, profiles, the result rows and redraws.
    /// </summary>
    public partial class XSpreadSheetCtrl
    {
        /// <summary>
        /// Set while a profile is loaded into the sheet with the panel's number lock shown.
        /// </summary>
        public bool uses_n;

        /// <summary>
        /// True while the sheet shows result rows rather than a profile.
        /// </summary>
        public bool isResultTab;

        public DetectorLibrary SharedLib { get; } = new DetectorLibrary();

        public void HideUnhideFilterBar(Visibility visibility)
        {
            tabPanelGridV2.Visibility = visibility;
        }

        /// <summary>
        /// A profile lists the DB mappings of its fields, one a line. The rows whose description
        /// column holds one of them are checked, all others unchecked. False when no row matches.
        /// </summary>
        public bool AddProfileData(string data)
        {
            var fields = new HashSet<string>(data.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
            return Dispatcher.Invoke(() =>
            {
                bool found = false;
                for (int row = 0; row <= SpreadSheet.MaxCell.row; row++)
                {
                    string mapping = SpreadSheet.GetCellFromMatrix(XMLPanel.COL_DESCRIPTION, row).Text.Trim();
                    if (mapping.Length == 0) continue;
                    bool check = fields.Contains(mapping);
                    found |= check;
                    SpreadSheet.AddToMatrix(XMLPanel.COL_FIELDS, row, new CellInfo(check ? SpreadSheetCanvas.ProfileCheckedValue : "", null));
                }
                return found;
            });
        }

        /// <summary>
        /// Each entry's cells are added as a row below the sheet's rows.
        /// </summary>
        public void AddEntityToResultTable(Dictionary<string, List<DataCell>> rows)
        {
            Dispatcher.Invoke(() =>
            {
                foreach (List<DataCell> row in rows.Values) SpreadSheet.InsertRow(SpreadSheet.MaxCell.row + 1, row);
                isResultTab = true;
            });
        }

        /// <summary>
        /// Commits an open edit and redraws.
        /// </summary>
        public void Refresh()
        {
            ApplyChanges();
            Invalidate();
        }

        public void Invalidate()
        {
            SpreadSheet.InvalidateVisual();
        }
    }
}
