/*
 * Backs the form that attaches a test plan and its run profile to a job: the properties edit the
 * PlanAddedToJobRecord in Model directly, and the job and test plan lists come from delegates the
 * caller sets. Choosing a test plan clears the run profile and refreshes the profile list, as
 * profiles belong to a plan. Applying checks that a job and a plan are chosen, raises Apply with
 * the record and then Close; any failure is reported and leaves the form open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Components.Scheduler.Job
{
    /// <summary>One test plan attached to a job, being added or edited: the job, the plan and its run profile.</summary>
    public class PlanAddedToJob_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Starts empty rather than null, so RefreshJobs and bindings can enumerate it before any
        /// load.
        /// </summary>
        private IEnumerable<PACEJob> _AvailableJobs = Enumerable.Empty<PACEJob>();
        private IEnumerable<TestSuiteModel> _AvailableTestPlans;
        private RelayCommand _ApplyCommand;
        private RelayCommand _CloseCommand;
        private RelayCommand _RefreshJobsCommand;
        private RelayCommand _RefreshTestPlansCommand;

        public event Action<PlanAddedToJobRecord> Apply;
        public event Action Close;

        public PlanAddedToJobRecord Model { get; private set; }
        public Func<IEnumerable<PACEJob>> GetAvailableJobs { get; set; }
        public Func<IEnumerable<TestSuiteModel>> GetAvailableTestPlans { get; set; }

        public IEnumerable<PACEJob> AvailableJobs
        {
            get { return _AvailableJobs; }
            set { _AvailableJobs = value ?? Enumerable.Empty<PACEJob>(); NotifyPropertyChanged(nameof(AvailableJobs)); }
        }

        public IEnumerable<TestSuiteModel> AvailableTestPlans
        {
            get { return _AvailableTestPlans; }
            // Null becomes an empty sequence; the constructor sets this through the setter, so
            // SelectedTestPlan can always search it.
            set { _AvailableTestPlans = value ?? Enumerable.Empty<TestSuiteModel>(); NotifyPropertyChanged(nameof(AvailableTestPlans)); }
        }

        public PACEJob Job
        {
            get { return Model.Job; }
            set { Model.Job = value; NotifyPropertyChanged(nameof(Job)); }
        }

        public string TestPlanName { get { return Model.TestPlanName; } }

        public TestSuiteModel SelectedTestPlan
        {
            // The plan is looked up by name on each read, so it is null while the record's name
            // matches no loaded plan.
            get { return AvailableTestPlans.FirstOrDefault(x => x.CurrentName == Model.TestPlanName); }
            set
            {
                Model.TestPlanName = value?.CurrentName ?? string.Empty;
                // A profile of the previous plan no longer fits, so it is cleared;
                // AvailableRunProfiles is notified so the list shows the new plan's profiles.
                Model.RunProfile = null;
                NotifyPropertyChanged(nameof(SelectedTestPlan));
                NotifyPropertyChanged(nameof(AvailableRunProfiles));
            }
        }

        public IEnumerable<RunProfileRecord> AvailableRunProfiles { get { return SelectedTestPlan?.RunProfiles ?? Enumerable.Empty<RunProfileRecord>(); } }

        public RunProfileRecord SelectedRunProfile
        {
            get { return Model.RunProfile; }
            // ProfilePath follows the chosen profile, and is empty when no profile is chosen.
            set { Model.RunProfile = value; Model.ProfilePath = value?.Path ?? string.Empty; NotifyPropertyChanged(nameof(SelectedRunProfile)); }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                // The command is made on first read and cached, as are the other three.
                return _ApplyCommand ?? (_ApplyCommand = new RelayCommand(obj =>
                {
                    try
                    {
                        // WarningException marks a failed check and is reported as a warning; any
                        // other exception, including one from an Apply handler, is reported as an
                        // error. Close runs only when Apply returns normally.
                        if (Job == null)
                            throw new System.ComponentModel.WarningException("'Job' is not selected.");
                        if (string.IsNullOrEmpty(Model.TestPlanName))
                            throw new System.ComponentModel.WarningException("'Test Plan' is not selected.");
                        Apply?.Invoke(Model);
                        Close?.Invoke();
                    }
                    catch (System.ComponentModel.WarningException ex)
                    {
                        DialogService.ReportWarning("Failed to apply changes", ex);
                    }
                    catch (Exception ex)
                    {
                        DialogService.ReportException("Failed to apply changes", ex);
                    }
                }));
            }
        }

        public RelayCommand CloseCommand { get { return _CloseCommand ?? (_CloseCommand = new RelayCommand(obj => Close?.Invoke())); } }
        public RelayCommand RefreshJobsCommand { get { return _RefreshJobsCommand ?? (_RefreshJobsCommand = new RelayCommand(obj => RefreshJobs())); } }

        public RelayCommand RefreshTestPlansCommand
        {
            get
            {
                return _RefreshTestPlansCommand ?? (_RefreshTestPlansCommand = new RelayCommand(obj =>
                {
                    // Without a delegate the current list is kept.
                    if (GetAvailableTestPlans != null)
                        AvailableTestPlans = GetAvailableTestPlans();
                }));
            }
        }

        /// <summary>
        /// An empty record with no test plans; the plan list is filled later through
        /// RefreshTestPlansCommand.
        /// </summary>
        public PlanAddedToJob_VM() : this(new PlanAddedToJobRecord(), Enumerable.Empty<TestSuiteModel>())
        {
        }

        public PlanAddedToJob_VM(PlanAddedToJobRecord record, IEnumerable<TestSuiteModel> testPlans)
        {
            Model = record;
            AvailableTestPlans = testPlans;
        }

        /// <summary>Reloads the jobs of the region, keeping the chosen one when it is still there.</summary>
        public void RefreshJobs()
        {
            if (GetAvailableJobs == null)
                return;
            // The chosen job's instance is saved before the list is replaced and matched against
            // the new jobs, so the new object with that instance becomes Job; when none matches,
            // the old object stays selected.
            string instance = Job?.Instance;
            AvailableJobs = GetAvailableJobs();
            Job = AvailableJobs.FirstOrDefault(x => x.Instance == instance) ?? Job;
        }
    }
}
