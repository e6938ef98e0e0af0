/*
 * Declares a CommonGridView subclass with an empty constructor, and a row type holding an
 * occurrence time, a status, a status message and an integer record id.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    public class OutMsgDetailsGridView : CommonGridView
    {
        public OutMsgDetailsGridView()
        {
        }
    }



    public class OutMsgDetailsGridItem
    {
        public string occurance_time { get; set; }
        public string status { get; set; }
        public string status_message { get; set; }
        public int record_id { get; set; }
    }
}
