using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace RegressionTool
{
    public static class TestEventHandler
    {
        /// <summary>
        /// Keeps each test row's column values and hands the whole row to the table on every
        /// change, so a caller gives only the columns it changes.
        /// </summary>
        public class TableUpdater
        {
            private static readonly int COLUMNS = Enum.GetValues(typeof(ColumnIndex)).Cast<int>().Max() + 1;

            private readonly TableWriter tableWriter;
            private readonly Dictionary<string, KeyValuePair<string[], Color[]>> rows = new Dictionary<string, KeyValuePair<string[], Color[]>>();

            public TableUpdater(TableWriter tableWriter)
            {
                this.tableWriter = tableWriter;
            }

            /// <summary>A null value or colour leaves that column as it was (empty and transparent at first).</summary>
            public void updateState(string routeName, int testNum, string[] values, Color?[] colors)
            {
                string key = routeName + "\n" + testNum;
                if (!rows.TryGetValue(key, out KeyValuePair<string[], Color[]> row))
                {
                    row = new KeyValuePair<string[], Color[]>(Enumerable.Repeat(string.Empty, COLUMNS).ToArray(), Enumerable.Repeat(Colors.Transparent, COLUMNS).ToArray());
                    rows[key] = row;
                }
                for (int i = 0; i < COLUMNS; i++)
                {
                    if (i < values.Length && values[i] != null)
                        row.Key[i] = values[i];
                    if (i < colors.Length && colors[i].HasValue)
                        row.Value[i] = colors[i].Value;
                }
                tableWriter.updateStatus(routeName, testNum, null, null, TimeSpan.Zero, (string[])row.Key.Clone(), (Color[])row.Value.Clone());
            }
        }
    }
}
