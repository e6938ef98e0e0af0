using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using RegressionTool.Components.Parsers;
using Xceed.Wpf.Toolkit;

namespace RegressionTool.Components.Workbench
{
    /// <summary>The delimited format: columns split by a separator, their names on a given row or numbered.</summary>
    public class DelimitedDatasetForm : SeparatedDatasetForm
    {
        public CheckBox headerAtCheck { get; }
        public IntegerUpDown headerAt;

        public DelimitedDatasetForm()
        {
            headerAtCheck = AddCheckedNumber(Settings, "Column names on row:", out headerAt);
        }

        /// <summary>The column names (from the names row, else Column1, Column2 ...) with the values of the first data row.</summary>
        protected override IEnumerable<KeyValuePair<string, string>> ReadSample()
        {
            var records = MatchingDefinition.ReadThroughTempFile(XmlViewer.Text, path =>
            {
                var parser = new DelimitedParser(path, Unescape(rSeparator.Text), Unescape(cSeparator.Text));
                parser.CreateRecordsMarkup();
                return Enumerable.Range(0, parser.RecordCount).Select(parser.GetRecord).ToList();
            });
            int namesRow = headerAtCheck.IsChecked == true ? (headerAt.Value ?? 0) - 1 : -1;
            IList<string> names = namesRow >= 0 && namesRow < records.Count ? records[namesRow] : null;
            IList<string> values = records.Skip(System.Math.Max(HeaderRows, namesRow + 1)).FirstOrDefault() ?? new List<string>();
            int count = System.Math.Max(names?.Count ?? 0, values.Count);
            return Enumerable.Range(0, count).Select(i => new KeyValuePair<string, string>(names != null && i < names.Count ? names[i] : "Column" + (i + 1), i < values.Count ? values[i] : string.Empty));
        }

        /// <summary>Types each column by its sample value (ElementInfo.DetectDataType).</summary>
        public void DetectDataTypes()
        {
            foreach (var element in Elements)
                element.DetectDataType();
        }

        public override Dictionary<string, string> getData()
        {
            var data = base.getData();
            data["headerRowsCheck"] = (headerAtCheck.IsChecked == true).ToString().ToLower();
            data["headerRowsNum"] = (headerAt.Value ?? 0).ToString();
            return data;
        }

        public override void setData(Dictionary<string, string> data)
        {
            base.setData(data);
            string value;
            headerAtCheck.IsChecked = data.TryGetValue("headerRowsCheck", out value) && value == "true";
            headerAt.Value = data.TryGetValue("headerRowsNum", out value) && int.TryParse(value, out int row) ? row : 0;
        }

        /// <summary>The dataset as an element: its format properties as attributes and one column element each, the keys marked.</summary>
        public XElement getDatasetElement(string datasetName, IEnumerable<string> keys, params XAttribute[] additionalAttributes)
        {
            return new XElement("dataset",
                new XAttribute("name", datasetName),
                new XAttribute("format", "DELIMITED"),
                getData().Where(x => x.Key != DATA_TYPES).Select(x => new XAttribute(x.Key, x.Value)),
                additionalAttributes,
                Elements.Select(x => new XElement("column", new XAttribute("name", x.Header), new XAttribute("type", x.DataType), new XAttribute("key", keys?.Contains(x.Header) == true))));
        }
    }
}
