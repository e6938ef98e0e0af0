using System.ComponentModel;
using System.Windows.Controls;

namespace MonitoringControls.Components.CommonGrid
{
    /// <summary>
    /// The ListView base of the monitoring grids. LayoutKey names the grid's layout ("FileStatistics", ...).
    /// </summary>
    public class CommonGridView : ListView
    {
        public string LayoutKey { get; private set; }

        public CommonGridView() : this("")
        {
        }

        public CommonGridView(string layoutKey)
        {
            LayoutKey = layoutKey;
        }

        /// <summary>
        /// Sorts the rows by the one description given, replacing any earlier sort.
        /// </summary>
        public void Sort(SortDescription sortDescription)
        {
            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(sortDescription);
            Items.Refresh();
        }
    }
}
