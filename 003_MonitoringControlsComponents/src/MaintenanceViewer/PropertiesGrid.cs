/*
 * Declares a grid that adds nothing to CommonGridView beyond the base construction.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.MaintenanceViewer
{
    public class PropertiesGrid:CommonGridView
    {
        public PropertiesGrid():base()
        {
         }

    }
}
