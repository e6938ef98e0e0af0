/*
 * Holds one row of per-stream message counts in plain settable properties, keyed by an int stream
 * id and title plus a string instance id and name. Nothing here computes or checks the counts, so
 * totall is not kept equal to the sum of the others.
 */
using System;

namespace MonitoringControls.Components.StreamStatistic
{
    public class StreamStatisticsGridItem
    {
        public int msg_stream_id { get; set; }
        public String msg_stream_title { get; set; }
        public String instance_id { get; set; }
        public String instance_name { get; set; }
        public int totall { get; set; }
        public int success { get; set; }
        public int failed { get; set; }
        public int ignored { get; set; }
        public int data_error { get; set; }
        public int reprocessed { get; set; }
        public int auto_reprocessed { get; set; }
        public int closed { get; set; }
        public int manual_processing { get; set; }
        public int on_hold { get; set; }
    }
}
