/*
 * Holds the observable list of solutions that the export form binds to; ClearSolutions empties it,
 * and the bound view follows.
 */
using System.Collections.ObjectModel;

namespace SolmeNex.Forms.Export
{
    /// <summary>The solutions listed by the export form.</summary>
    public class TreeModel
    {
        public ObservableCollection<SolutionListViewItem> Solutions { get; } = new ObservableCollection<SolutionListViewItem>();

        public void ClearSolutions()
        {
            Solutions.Clear();
        }
    }
}
