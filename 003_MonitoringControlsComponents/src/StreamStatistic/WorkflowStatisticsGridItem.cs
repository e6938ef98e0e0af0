/*
 * Holds one row of per-workflow counts with a name and a string instance id and name. It has only
 * settable properties, and nothing ties totall to the other counts.
 */
using System;

namespace MonitoringControls.Components.StreamStatistic
{
    public class WorkflowStatisticsGridItem
    {
        public String name { get; set; }
        public String instance_id { get; set; }
        public String instance_name { get; set; }
        public int totall { get; set; }
        public int success { get; set; }
        public int failed { get; set; }
        public int inprogress { get; set; }
        public int nodata { get; set; }
        public int nack { get; set; }
    }
}
