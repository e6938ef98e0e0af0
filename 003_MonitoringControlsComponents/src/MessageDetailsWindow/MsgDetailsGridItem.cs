/*
 * Plain data holder for one detail row, filled by MessageDetailsGrid.ParseData from the reply's
 * child elements of the same names.
 */
namespace MonitoringControls.Components.MessageDetailsWindow
{
    public class MsgDetailsGridItem
    {
        public int msg_detail_id { get; set; }
        public string message_format { get; set; }
        public string message_direction { get; set; }
        public string occurance_time { get; set; }
        public string reference_no { get; set; }
        public string stream_name { get; set; }
        public string to_id_text { get; set; }
        public string status { get; set; }
    }
}
