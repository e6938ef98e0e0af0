using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>A tree whose rows show several values side by side; the rows are laid out by the item template its user gives.</summary>
    public class TreeListView : TreeView
    {
    }
}
