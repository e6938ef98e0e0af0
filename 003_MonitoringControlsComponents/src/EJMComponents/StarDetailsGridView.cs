using System.Collections.Generic;
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Grid type for run details; behaviour comes entirely from CommonGridView.
    /// </summary>
    public class StarDetailsGridView : CommonGridView
    {
        public StarDetailsGridView()
        {

        }

    }


    /// <summary>
    /// One run-detail row; property names serve as binding paths and any sort keys, so renaming one
    /// breaks its column.
    /// </summary>
    public class StarDetailsGridItem
    {
        

        /// <summary>
        /// Dynamic Property: Collated Name
        /// </summary>        
        public string name
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Start Date
        /// </summary>        
        public string start_date
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: End Date
        /// </summary>        
        public string end_date
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: SQ Instance
        /// </summary>        
        public string sq_instance
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Run Status
        /// </summary>        
        public string run_status
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Entities Completed
        /// </summary>        
        public string entities_completed
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Total No Of Entities
        /// </summary>        
        public string total_no_of_entities
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Status Data
        /// </summary>        
        public string status_data
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Run By
        /// </summary>        
        public string run_by
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Execution Status
        /// </summary>        
        public string exec_status
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Collated Result Size
        /// </summary>        
        public string collated_result_size
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Entity List Name
        /// </summary>        
        public string entiti_list_name
        {
            get;
            set;
        }

    }
}
