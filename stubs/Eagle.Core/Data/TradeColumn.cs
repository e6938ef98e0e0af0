// Stand-in for Eagle.Core.Data.TradeColumn of the maker's core library: a named column; tagID is
// its key in the rows.
namespace Eagle.Core.Data
{
    public class TradeColumn
    {
        public string Name { get; set; }
        public int tagID { get; set; }
    }
}
