// Stand-in for the outside Aga.Controls tree list library: the container of one TreeList row.
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeListItem : ListViewItem
    {
    }
}
