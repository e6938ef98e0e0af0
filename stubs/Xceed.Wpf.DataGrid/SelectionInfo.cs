// Stand-in for the outside Xceed.Wpf.DataGrid library: the items one selection change added and removed.
using System.Collections;

namespace Xceed.Wpf.DataGrid
{
    public class SelectionInfo
    {
        public IList AddedItems { get; set; }
        public IList RemovedItems { get; set; }
    }
}
