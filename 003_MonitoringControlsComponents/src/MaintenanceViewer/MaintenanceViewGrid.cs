/*
 * Declares the maintenance viewer's grid, which adds nothing to the behaviour it inherits from
 * CommonGridView.
 */
using SolmeNex.Controls;
using MonitoringControls.Components.CommonGrid;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.MaintenanceViewer
{
    public class MaintenanceViewGrid : CommonGridView
    {
        public MaintenanceViewGrid()
        {
        }
    }
}
