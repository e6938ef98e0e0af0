/*
 * Adds nothing to CommonGridView; its empty constructor only runs the base parameterless
 * constructor.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.StreamStatistic
{
    public class StreamStatisticsGridView : CommonGridView
    {
        public StreamStatisticsGridView()
        {
        }
    }
}
