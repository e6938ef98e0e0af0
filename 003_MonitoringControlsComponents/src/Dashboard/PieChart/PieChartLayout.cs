/*
 * Shows a pie beside its legend in a dock panel and keeps their selections in step both ways.
 * SetData reuses the shown items when the class descriptions match in order, so refreshed totals
 * keep the selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MonitoringControls.Components.Dashboard.PieChart
{
    /// <summary>
    /// The pie (pPlotter) beside its legend (Legend), their selections kept together.
    /// </summary>
    public class PieChartLayout : UserControl
    {
        public PiePlotter pPlotter = new PiePlotter { ColorSelector = new StatusColorSelector() };
        public Legend Legend = new Legend();

        public PieChartLayout()
        {
            DockPanel panel = new DockPanel();
            // The legend is docked right and added first, because a DockPanel stretches its last
            // child over the remaining space.
            DockPanel.SetDock(Legend, Dock.Right);
            panel.Children.Add(Legend);
            panel.Children.Add(pPlotter);
            Content = panel;
            Legend.legend.SelectionChanged += (s, e) => pPlotter.Select(Legend.legend.SelectedItem as AssetClass);
            pPlotter.SliceClicked += item => Legend.legend.SelectedItem = item;
        }

        /// <summary>
        /// New totals of the same classes update the items shown, so the selection stays.
        /// </summary>
        public void SetData(List<AssetClass> data)
        {
            List<AssetClass> current = Legend.legend.ItemsSource as List<AssetClass>;
            // SequenceEqual also requires equal counts, so the index loop stays in range; SUCCESS,
            // FAILED against FAILED, SUCCESS fails, and both sources are replaced.
            if (current != null && current.Select(x => x.ClassDescr).SequenceEqual(data.Select(x => x.ClassDescr)))
            {
                for (int i = 0; i < data.Count; i++)
                    current[i].Total = data[i].Total;
                pPlotter.Data = current;
                return;
            }
            pPlotter.Data = data;
            Legend.legend.ItemsSource = data;
        }
    }
}
