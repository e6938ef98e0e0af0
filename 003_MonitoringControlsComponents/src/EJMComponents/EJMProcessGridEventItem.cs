/*
 * Grid row model for an event in the process tree. It extends the general row with event details,
 * the log file, the update source and date, and the name and date strings of the parent row.
 */
using MonitoringControls.Data;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.EJMComponents
{
    public class EJMProcessGridEventItem : EJMProcessGridItem
    {
        #region Properties

        /// <summary>
        /// This and EventType, IsStarEvent and IsPaceEvent hide the base properties of the same
        /// names, so code holding the item as EJMProcessGridItem reads the base values, not these.
        /// </summary>
        public string EventName { get; set; }

        public string EventType { get; set; }

        public string EventSDInstance { get; set; }

        public string EventData { get; set; }

        public string LOG_FILE_NAME { get; set; }

        public string UPDATE_SOURCE { get; set; }

        public string UPDATE_DATE { get; set; }        

        public bool IsStarEvent { get; set; }

        public bool IsPaceEvent { get; set; }

        public bool isEventStep { get; set; }


        public string ParentName { get; set; }

        public string ParentStartDate { get; set; }

        public string ParentEndDate { get; set; }

        public int childPos = 0;

        #endregion
    }
}
