/*
 * Derives from EJMProcessesTreeView without adding any members.
 */
using MonitoringControls.Components.EJMComponents;

namespace MonitoringControls.Components.FileProcessingGrid
{
    public class ProcDetailsGridView:EJMProcessesTreeView
    {
        public ProcDetailsGridView()
        {
           
        }
    }
}
