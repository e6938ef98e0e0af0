/*
 * Declares a grid view type with only an empty constructor.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.EJMComponents
{
    public class SubStepsGridView : CommonGridView
    {
        public SubStepsGridView()
        {
        }
    }
}
