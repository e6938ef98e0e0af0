/*
 * Adds a tag/value separator box to the separated-dataset form. Its sample reader parses the
 * viewer text through a temp file with TagvalueParser, and getData/setData carry the "tvSeparator"
 * entry alongside the base form's pairs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RegressionTool.Components.Parsers;

namespace RegressionTool.Components.Workbench
{
    /// <summary>The tag/value format: records of pairs split by a separator, each pair a tag and its value.</summary>
    public class TagvalueDatasetForm : SeparatedDatasetForm
    {
        public ComboBox tvSeparator { get; }

        public TagvalueDatasetForm()
        {
            cSeparator.Text = "|";
            tvSeparator = AddLabeled(Settings, "Tag/value separator:", new ComboBox { ItemsSource = Separators, IsEditable = true, Text = "=" });
        }

        /// <summary>The tags of the first record after the skipped header rows, with their values.</summary>
        protected override IEnumerable<KeyValuePair<string, string>> ReadSample()
        {
            return MatchingDefinition.ReadThroughTempFile(XmlViewer.Text, path =>
            {
                var parser = new TagvalueParser(path, Unescape(rSeparator.Text), Unescape(cSeparator.Text), Unescape(tvSeparator.Text));
                // Runs before RecordCount and GetRecord are read.
                parser.CreateRecordsMarkup();
                // HeaderRows is used as a zero-based record index: with HeaderRows 1 and three
                // records, the second record is returned; with HeaderRows 3 or more, an empty
                // list.
                return HeaderRows < parser.RecordCount ? parser.GetRecord(HeaderRows).ToList() : new List<KeyValuePair<string, string>>();
            });
        }

        public override Dictionary<string, string> getData()
        {
            var data = base.getData();
            data["tvSeparator"] = tvSeparator.Text;
            return data;
        }

        public override void setData(Dictionary<string, string> data)
        {
            base.setData(data);
            string value;
            // A missing key leaves the current text, such as the "=" default.
            if (data.TryGetValue("tvSeparator", out value)) tvSeparator.Text = value;
        }
    }
}
