// Stand-in for Eagle.Core.Data.TradeRow of the maker's core library: the values of a row by column tagID.
using System.Collections;

namespace Eagle.Core.Data
{
    public class TradeRow : Hashtable
    {
    }
}
