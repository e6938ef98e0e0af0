/*
 * Holds one row of step data filled by SubSteps.ApplyData; msg_stat_id_int is the parsed id, and
 * the other values stay strings.
 */
namespace MonitoringControls.Components.EJMComponents
{
    public class SubStepsGridItem
    {
        public string msg_stat_id { get; set; }
        public int msg_stat_id_int { get; set; }
        public string file_name { get; set; }
        public string start_processing_time { get; set; }
        public string end_processing_time { get; set; }
        public string no_of_records { get; set; }
        public string no_of_failed { get; set; }
        public string msg_stream_title { get; set; }
        public string processing_status { get; set; }
    }
}
