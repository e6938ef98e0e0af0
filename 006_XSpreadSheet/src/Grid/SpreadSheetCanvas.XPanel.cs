using System.Collections.Generic;
using System.Linq;
using XSpreadSheet.Controls;
using XSpreadSheet.Tests;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// XSD panels (XPanels): rows of name, type, DB and description, with the rows outlined by
    /// depth and, in the profile view, a check box per row in XMLPanel.COL_FIELDS.
    /// </summary>
    public partial class SpreadSheetCanvas
    {
        /// <summary>
        /// Text of a checked profile check box.
        /// </summary>
        public const string ProfileCheckedValue = "     .";

        public bool IsProfileTabSelected { get; set; }

        PanelGuide _guide;
        public PanelGuide Guide { get { return _guide ?? (_guide = new PanelGuide(this)); } }

        public Dictionary<int, CellInfo> GetRow(int row)
        {
            return matrix.GetRow(row);
        }

        /// <summary>
        /// Replaces the sheet with an extension's rows: name cells carry their XSD type and, unless
        /// the rows come for a profile, field rows get an empty value cell of that type.
        /// </summary>
        public void FetchXSDPanel(List<List<DataCell>> items, bool isProfile)
        {
            clearRows();
            MetricCols.Limit = 4;
            MetricCols.EnableXMLMode(0);
            addXSDRows(items.Select(r => xsdRow(r, isProfile)).ToList(), 0, !isProfile);
        }

        /// <summary>
        /// An extension row (name, DB, DB, description) in the sheet's columns; in a profile the field
        /// column is left for the check box and the description column carries the DB mapping, as in
        /// the panel's own profile rows.
        /// </summary>
        static List<DataCell> xsdRow(List<DataCell> r, bool isProfile)
        {
            var row = new DataCell[4];
            row[XMLPanel.COL_HEADERS] = r[0];
            row[XMLPanel.COL_FIELDS] = isProfile ? null : r[1];
            row[XMLPanel.COL_DB] = r[2];
            row[XMLPanel.COL_DESCRIPTION] = isProfile ? r[2] : r[3];
            return row.ToList();
        }

        /// <summary>
        /// Without a panel name the rows replace the sheet (the panel itself); with one they are
        /// added below it (an element panel of the panel).
        /// </summary>
        public void FetchXPanelRed(List<List<DataCell>> items, string namePanel)
        {
            if (string.IsNullOrEmpty(namePanel)) clearRows();
            int first = string.IsNullOrEmpty(namePanel) || _matrixMaxCell.row == 0 && GetRow(0).Count == 0 ? 0 : _matrixMaxCell.row + 1;
            addXSDRows(items, first, false);
        }

        /// <summary>
        /// The profile check boxes show in XMLPanel.COL_FIELDS only while the profile view is
        /// selected.
        /// </summary>
        public void UpdateVisabilePropertyToCheckBox()
        {
            MetricCols.SetCheckBoxEnable(XMLPanel.COL_HEADERS, LineMetric.CheckBoxEnabledValues_Line.False);
            MetricCols.SetCheckBoxEnable(XMLPanel.COL_FIELDS, IsProfileTabSelected ? LineMetric.CheckBoxEnabledValues_Line.True : LineMetric.CheckBoxEnabledValues_Line.False, ProfileCheckedValue, "");
            InvalidateVisual();
        }

        void addXSDRows(List<List<DataCell>> items, int first, bool typed)
        {
            for (int r = 0; r < items.Count; r++)
            {
                InsertRow(first + r, items[r], 1, true);
                DataCell name = items[r][XMLPanel.COL_HEADERS];
                if (string.IsNullOrEmpty(name.Text)) continue;
                var settings = new CellDisplaySettings { XML_complex = name.IsComplex, XML_sectionStart = name.IsComplex, XML_deep = name.Deep, XSD_settings = name.xsd_element };
                AddToMatrix(XMLPanel.COL_HEADERS, first + r, new CellXSDItem(name.Text, settings) { Tag = name.Tag, xsdTypeString = name.Tag as string, IsKeyField = name.IsKeyField });
                if (typed && name.Tag != null)
                    AddToMatrix(XMLPanel.COL_FIELDS, first + r, typedCell(name.Tag as string));
            }
            MetricCols.columns[XMLPanel.COL_HEADERS] = outline(XMLPanel.COL_HEADERS);
            UpdateVisabilePropertyToCheckBox();
        }

        /// <summary>
        /// Drops the rows with their settings (hidden ones included) and names the columns.
        /// </summary>
        void clearRows()
        {
            ClearMatrix();
            MetricRows.Clear();
            MetricCols.SetCaption(XMLPanel.COL_HEADERS, "Name");
            MetricCols.SetCaption(XMLPanel.COL_FIELDS, IsProfileTabSelected ? "" : "Type");
            MetricCols.SetCaption(XMLPanel.COL_DB, "DB");
            MetricCols.SetCaption(XMLPanel.COL_DESCRIPTION, IsProfileTabSelected ? "Mapping" : "Description");
            MetricCols.SetWidth(XMLPanel.COL_HEADERS, 200);
            MetricCols.SetWidth(XMLPanel.COL_FIELDS, 50);
            MetricCols.SetWidth(XMLPanel.COL_DB, 150);
            MetricCols.SetWidth(XMLPanel.COL_DESCRIPTION, 350);
        }

        static CellInfo typedCell(string type)
        {
            if (type == "date") return new CellDate("", new CellDisplaySettings());
            if (type == "decimal") return new CellDecimal("", new CellDisplaySettings());
            return new CellText("", new CellDisplaySettings());
        }

        /// <summary>
        /// Each row with a depth goes under the nearest row above it that is less deep.
        /// </summary>
        RowTreeNode outline(int col)
        {
            var root = new RowTreeNode(-1, MetricRows);
            var path = new Stack<KeyValuePair<int, RowTreeNode>>();
            path.Push(new KeyValuePair<int, RowTreeNode>(0, root));
            for (int row = 0; row <= _matrixMaxCell.row; row++)
            {
                CellInfo ci = matrix[col, row];
                if (ci.Settings.XML_deep < 1) continue;
                while (path.Peek().Key >= ci.Settings.XML_deep) path.Pop();
                var node = new RowTreeNode(row, MetricRows);
                path.Peek().Value.children[row] = node;
                path.Push(new KeyValuePair<int, RowTreeNode>(ci.Settings.XML_deep, node));
            }
            return root;
        }
    }
}
