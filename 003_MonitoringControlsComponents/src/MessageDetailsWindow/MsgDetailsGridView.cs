/*
 * Grid view type that adds nothing to CommonGridView.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    public class MsgDetailsGridView : CommonGridView
    {
        public MsgDetailsGridView()
        {
        }
    }
}
