/*
 * A plain property bag for one row of file statistics: processing times, file and stream identity,
 * record and failure counts, delivery details and status values, with no logic of its own.
 */
namespace MonitoringControls.Components.FileStatisticsGrid
{
	public class FileStatisticsGridItem
	{
        public int msg_stat_id { get; set; }
        /// <summary>
        /// Times are held as strings, so nothing here parses, validates or orders them.
        /// </summary>
        public string start_processing_time { get; set; }
        public string end_processing_time { get; set; }
        public string file_name { get; set; }
        public string stream_id { get; set; }
        public string msg_stream_title { get; set; }
        public int no_of_records { get; set; }
        public string delivery_format { get; set; }
        public string delivery_method { get; set; }
        public string app_id { get; set; }
        public string file_processing_time { get; set; }
        /// <summary>
        /// Unlike the int no_of_records, this count is a string and must be converted before
        /// arithmetic or comparison.
        /// </summary>
        public string no_of_failed { get; set; }
        public string update_source { get; set; }
        public string failure_tolerance { get; set; }
        public string file_processing_status { get; set; }
        public string direction { get; set; }
        public string status { get; set; }
	}
}
