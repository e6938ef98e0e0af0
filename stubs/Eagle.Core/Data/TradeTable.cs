// Stand-in for the table of Eagle.Core.Data of the maker's core library: the rows and named columns
// read by TradeParser.
using System;
using System.Collections.Generic;

namespace Eagle.Core.Data
{
    public class TradeTable
    {
        public List<TradeRow> Rows { get; } = new List<TradeRow>();
        public List<TradeColumn> Columns { get; } = new List<TradeColumn>();

        /// <summary>The column of that name, ignoring case; null when there is none.</summary>
        public TradeColumn FindColByName(string name)
        {
            return Columns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal TradeColumn GetOrAddColumn(string name)
        {
            TradeColumn c = FindColByName(name);
            if (c == null) Columns.Add(c = new TradeColumn { Name = name, tagID = Columns.Count });
            return c;
        }
    }
}
