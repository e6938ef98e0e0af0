/*
 * Declares a grid view that adds nothing to CommonGridView and a plain row type with thirteen
 * auto-properties, all strings, so dates, identifiers and statuses are held as text and nothing
 * here parses or checks them.
 */
using MonitoringControls.Components.CommonGrid;

namespace MonitoringControls.Components.EJMComponents
{
    public class EventSubStepsGridView : CommonGridView
    {
        /// <summary>
        /// The constructor is empty, so every grid behavior comes from the CommonGridView base.
        /// </summary>
        public EventSubStepsGridView()
        {

        }

    }

    public class EventSubStepsGridItem
    {

        public string schedule_name
        {
            get;
            set;
        }

        public string status
        {
            get;
            set;
        }

        public string event_type
        {
            get;
            set;
        }

        public string start_date
        {
            get;
            set;
        }

        public string end_date
        {
            get;
            set;
        }

        public string effective_date
        {
            get;
            set;
        }

        public string update_source
        {
            get;
            set;
        }

        public string status_info
        {
            get;
            set;
        }

        /// <summary>
        /// parent_qid and qid are independent strings, and nothing in this type links one item to
        /// another through them.
        /// </summary>
        public string parent_qid
        {
            get;
            set;
        }

        public string qid
        {
            get;
            set;
        }

        public string event_name
        {
            get;
            set;
        }

        public string schedule_group
        {
            get;
            set;
        }

        public string log_file
        {
            get;
            set;
        }

    }
}
