/*
 * Declares a grid view type that adds nothing to CommonGridView.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.DimensionsControl
{
    public class CommitGridView : CommonGridView
    {
    }
}
