/*
 * Row model for a data file statistics grid, holding a statistic ID, processing start time, file
 * name and status.
 */
namespace MonitoringControls.Components.DataFileStatisticGrid
{
	public class DataFileStatisticGridItem
	{
		public int msg_stat_id { get; set; }
		public string start_processing_time { get; set; }
		public string file_name { get; set; }
		public string status { get; set; }
	}
}
