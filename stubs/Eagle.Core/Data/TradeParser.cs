// Stand-in for Eagle.Core.Data.TradeParser of the maker's core library: reads the server's
// tag/value answer into a table. Each line is a row of tab-separated name=value fields.
using System;

namespace Eagle.Core.Data
{
    public class TradeParser
    {
        readonly string text;
        public bool TrimValues { get; set; }
        public TradeTable Data { get; private set; }
        public int RowCount => Data == null ? 0 : Data.Rows.Count;

        public TradeParser(string text, bool trimValues)
        {
            this.text = text ?? "";
            TrimValues = trimValues;
        }

        public void ParseData()
        {
            Data = new TradeTable();
            foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var row = new TradeRow();
                foreach (string field in line.Split('\t'))
                {
                    int eq = field.IndexOf('=');
                    if (eq <= 0) continue;
                    string value = field.Substring(eq + 1);
                    row[Data.GetOrAddColumn(field.Substring(0, eq).Trim()).tagID] = TrimValues ? value.Trim() : value;
                }
                Data.Rows.Add(row);
            }
        }
    }
}
