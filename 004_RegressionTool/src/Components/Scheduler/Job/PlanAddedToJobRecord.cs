/*
 * Holds the settings of one test plan attached to a scheduled job as bindable properties. Each
 * setter stores the new value and then calls the inherited NotifyPropertyChanged with the
 * property's name as a literal string. JobInstance is read through from Job rather than stored.
 * Clone produces a shallow copy that shares the Job and RunProfile objects with the original.
 */
namespace RegressionTool.Components.Scheduler.Job
{
    public class PlanAddedToJobRecord : RegressionTool.Components.Helpers.NotifyPropertyChangedHelper
    {
        private string _WorkflowDetailsInstance = string.Empty;
        public string WorkflowDetailsInstance
        {
            get => _WorkflowDetailsInstance;
            set
            {
                // The value is stored without comparing it to the old one, so assigning the same
                // value still raises a notification.
                _WorkflowDetailsInstance = value;
                // This literal has to be kept equal to the property name by hand if the property
                // is renamed.
                NotifyPropertyChanged("WorkflowDetailsInstance");
            }
        }
        private PACEJob _Job = null;
        public PACEJob Job
        {
            get => _Job;
            set
            {
                _Job = value;
                NotifyPropertyChanged("Job");
            }
        }
        /// <summary>
        /// Derived on each read, giving an empty string while Job is null; only "Job" is raised
        /// when Job changes, never "JobInstance".
        /// </summary>
        public string JobInstance => this.Job != null ? this.Job.Instance : string.Empty;
        private string _ProfilePath = string.Empty;
        public string ProfilePath
        {
            get => _ProfilePath;
            set
            {
                _ProfilePath = value;
                NotifyPropertyChanged("ProfilePath");
            }
        }
        private string _TestPlanName = string.Empty;
        public string TestPlanName
        {
            get => _TestPlanName;
            set
            {
                _TestPlanName = value;
                NotifyPropertyChanged("TestPlanName");
            }
        }
        private RegressionTool.Components.Forms.ParametersOverrideForms.RunProfileRecord _RunProfile = null;
        public RegressionTool.Components.Forms.ParametersOverrideForms.RunProfileRecord RunProfile
        {
            get => _RunProfile;
            set
            {
                _RunProfile = value;
                NotifyPropertyChanged("RunProfile");
            }
        }
        private string _NotificationProfilePath = string.Empty;
        public string NotificationProfilePath
        {
            get => _NotificationProfilePath;
            set
            {
                _NotificationProfilePath = value;
                NotifyPropertyChanged("NotificationProfilePath");
            }
        }
        private string _NotificationProfileId = string.Empty;
        public string NotificationProfileId
        {
            get => _NotificationProfileId;
            set
            {
                _NotificationProfileId = value;
                NotifyPropertyChanged("NotificationProfileId");
            }
        }
        private string _LastModifiedBy = string.Empty;
        public string LastModifiedBy
        {
            get => _LastModifiedBy;
            set
            {
                _LastModifiedBy = value;
                NotifyPropertyChanged("LastModifiedBy");
            }
        }
        /// <summary>
        /// Kept as a plain string, so no date format is parsed or checked here.
        /// </summary>
        private string _LastModifiedDate = string.Empty;
        public string LastModifiedDate
        {
            get => _LastModifiedDate;
            set
            {
                _LastModifiedDate = value;
                NotifyPropertyChanged("LastModifiedDate");
            }
        }


        /// <summary>
        /// String fields start empty and the Job and RunProfile references start null.
        /// </summary>
        public PlanAddedToJobRecord()
        { }

        internal PlanAddedToJobRecord Clone()
        {
            // The copy shares the Job and RunProfile instances with this record, so changes made
            // inside those objects show through both records.
            return this.MemberwiseClone() as PlanAddedToJobRecord;
        }
    }
}
