using System;
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.EJMComponents
{
  /// <summary>
  /// Grid type for job-definition rows; behaviour comes entirely from CommonGridView.
  /// </summary>
  public class JodDefinitionGridView: CommonGridView
    {
      public JodDefinitionGridView()
      {

      }

    }

  public class JodDefinitionGridItem
    {

    
        /// <summary>
        /// Dynamic Property: Run Group ID
        /// </summary>        
        public int group
        {
            get;
            set;
        }
        
        /// <summary>
        /// Dynamic Property: Event Name
        /// </summary>        
        public string event_name
        {
            get;
            set;
        }
        /// <summary>
        /// Dynamic Property: Event Type
        /// </summary>        
        public string event_type
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: Success
        /// </summary>        
        public string on_success
        {
            get;
            set;
        }

        /// <summary>
        /// Dynamic Property: on_failure
        /// </summary>        
        public string on_failure
        {
            get;
            set;
        }


    }
}
