/*
 * An editor control for creating or changing one scheduled test plan run. It also holds the
 * Schedule model it edits and static builders for the SQL text and profile text that register a
 * schedule on a region. The constructor wraps the given Schedule, or a blank one, in a Schedule_VM
 * used as DataContext, and records the schedule's name, test plan, run profile path and
 * notification path as they were. On save, SaveSchedule validates the form. It then either sends
 * an insert event and reads the new instance back by name, or sends an update event for the known
 * instance, using the AC or the table-based SQL form as scheduleLogicUsingAC selects. Afterwards
 * it rewrites the test plan's .cfg JSON and the schedule's .profile file in one upload, and if any
 * of that throws, a schedule created by this save is deleted again.
 */
using SolmeNex.Controls;
using RegressionTool.Components.Controls.CustomComboBox;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using RegressionTool.Components.Controls;
using static RegressionTool.Components.Scheduler.SchedulesPresenter;
using RegressionTool.Components.Helpers;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static RegressionTool.Components.Forms.ParametersOverrideForms.RunProfileRecord;
using RegressionTool.Components.NotificationProfilesForms.Models;
using System.IO;

namespace RegressionTool.Components.Scheduler
{
    /// <summary>
    /// Interaction logic for Scheduler.xaml
    /// </summary>
    public partial class Scheduler : UserControl
    {
	    /// <summary>
	    /// Bindable model of one schedule. Most setters raise PropertyChanged only when the value
	    /// really changes; RunProfile, NotificationProfilePath, RecordVisibility and InSelect raise
	    /// it on every assignment. The seven day flags and the three-state IsOnAllDays are kept
	    /// consistent through UpdateRecurrancePattern, which is the only place the day fields are
	    /// written.
	    /// </summary>
	    public class Schedule : NotifyPropertyChangedHelper, IFilterable
		{
			private string _TestPlanName = null;
			private string _ScheduleName = null;
			private string _Instance = null;
		    private string _NotificationProfilePath;

		    /// <summary>
		    /// Holds the last text built by the RecurrencePattern getter; the getter rebuilds it on
		    /// every read, so this is never the source of truth.
		    /// </summary>
		    private string recurrencePattern = string.Empty;

			/// <summary>
			/// DateTime.Parse of a bare time uses the current date, so both defaults fall on the
			/// day the object is built, with the stop one second after the start.
			/// </summary>
			private DateTime _StartTime = DateTime.Parse("00:00:00");
			private DateTime _StopTime = DateTime.Parse("00:00:01");
		    /// <summary>
		    /// Only its TimeOfDay is used: the SQL builders turn it into a repeat interval in
		    /// seconds.
		    /// </summary>
		    private DateTime _EveryTime = DateTime.Parse("00:00:00");
		    /// <summary>
		    /// In GetFilteredValue, 0 shows as "Start Time" and any other value as "Stop Time". The
		    /// SQL builders make the interval positive only when this is 1 and negative otherwise,
		    /// so 0 yields a negative frequency.
		    /// </summary>
		    private int _FromTime = 0;

			private bool _IsEnabled = true;
			private bool _IsOnMonday = true;
			private bool _IsOnTuesday = true;
			private bool _IsOnWednesday = true;
			private bool _IsOnThursday = true;
			private bool _IsOnFriday = true;
			private bool _IsOnSaturday = true;
			private bool _IsOnSunday = true;
			private bool _AllowConcurrentRuns = false;
			private bool _RunContinuously = false;
			/// <summary>
			/// True when all seven days are set, null when some are, false when none are; it starts
			/// true to match the seven true day fields above.
			/// </summary>
			private bool? _IsOnAllDays = true;
			private RunProfileRecord _RunProfile;

            private Visibility _RecordVisibility = Visibility.Visible;
            private bool _InSelect = false;

			public string TestPlanName
			{
				get
				{
					return _TestPlanName;
				}
				set
				{
					if (_TestPlanName != value)
					{
						_TestPlanName = value;
						NotifyPropertyChanged("TestPlanName");
					}
				}
			}

		    public RunProfileRecord RunProfile
		    {
		        get => _RunProfile;
		        set
		        {
		            _RunProfile = value;
		            NotifyPropertyChanged(nameof(RunProfile));
                }
		    }

            public string NotificationProfilePath
		    {
		        get => _NotificationProfilePath;
		        set
		        {
		            _NotificationProfilePath = value;
		            NotifyPropertyChanged(nameof(NotificationProfilePath));
		        }
		    }

            public string ScheduleName
			{
				get
				{
					return _ScheduleName;
				}
				set
				{
					if (_ScheduleName != value)
					{
						_ScheduleName = value;
						NotifyPropertyChanged("ScheduleName");
					}
				}
			}

			public bool IsEnabled
			{
				get
				{
					return _IsEnabled;
				}
				set
				{
					if (_IsEnabled != value)
					{
						_IsEnabled = value;
						NotifyPropertyChanged("IsEnabled");
					}
				}
			}

			/// <summary>
			/// For list view in case multiple days are selected
			/// </summary>
			public string RecurrencePattern 
			{
				get
				{
					// The comparison with true is needed because the value is nullable. Both null
					// (some days) and false (no days) fall through to the list, and with no days
					// set the joined text is the empty string.
					if (IsOnAllDays == true)
					{
						recurrencePattern = "All Days";
					}
					else
					{   

						List<string> textList = new List<string>();
						if (IsOnMonday) {textList.Add("Mon");}
						if (IsOnTuesday) {textList.Add("Tue");}
						if (_IsOnWednesday) {textList.Add("Wed");}
						if (IsOnThursday) {textList.Add("Thu");}
						if (IsOnFriday) {textList.Add("Fri");}
						if (IsOnSaturday) {textList.Add("Sat");}
						if (IsOnSunday) {textList.Add("Sun");}

						// For example, Monday, Wednesday and Friday set gives "Mon, Wed, Fri",
						// always in Monday-to-Sunday order whatever order the flags were set in.
						recurrencePattern = string.Join(", ", textList);
					}

					return recurrencePattern;
				}
				private set 
				{
					if (recurrencePattern != value)
					{
						recurrencePattern = value;
						NotifyPropertyChanged("RecurrencePattern");
					}
				}
			}

			public bool? IsOnAllDays
			{
				get
				{
					return _IsOnAllDays;
				}
				set
				{
					// The field is never assigned directly here. UpdateRecurrancePattern writes
					// all seven days and then re-derives _IsOnAllDays from them, so the stored
					// value always matches the days.
					if (_IsOnAllDays != value)
					{
                        // True or false sets every day to that value. Null is treated as false and
                        // clears every day, so after the re-derivation IsOnAllDays reads false,
                        // not null; for example, going from true to null leaves no days set.
                        if (value != null)
						{
							UpdateRecurrancePattern(true, DayOfWeek.Monday, value.Value);
							NotifyPropertyChanged("IsOnAllDays");
						}
						else
						{
							UpdateRecurrancePattern(true, DayOfWeek.Monday, false);
							NotifyPropertyChanged("IsOnAllDays");
						}
					}
				}
			}

			public bool IsOnMonday
			{
				get
				{
					return _IsOnMonday;
				}
				set
				{
					if (_IsOnMonday != value)
					{
						// The field is written inside UpdateRecurrancePattern, which also
						// re-derives IsOnAllDays and raises RecurrencePattern, so checking this
						// box can turn "All Days" on or off.
						UpdateRecurrancePattern(false, DayOfWeek.Monday, value);
						NotifyPropertyChanged("IsOnMonday");
					}
				}
			}

			public bool IsOnTuesday
			{
				get
				{
					return _IsOnTuesday;
				}
				set
				{
					if (_IsOnTuesday != value)
					{
                        UpdateRecurrancePattern(false, DayOfWeek.Tuesday, value);
						NotifyPropertyChanged("IsOnTuesday");
					}
				}
			}

			public bool IsOnWednesday
			{
				get
				{
					return _IsOnWednesday;
				}
				set
				{
                    if(_IsOnWednesday != value)
                    {
                        UpdateRecurrancePattern(false, DayOfWeek.Wednesday, value);
                        NotifyPropertyChanged("IsOnWednesday");
                    }
				}
			}

			public bool IsOnThursday
			{
				get
				{
					return _IsOnThursday;
				}
				set
				{
					if (_IsOnThursday != value)
					{
						UpdateRecurrancePattern(false, DayOfWeek.Thursday, value);
						NotifyPropertyChanged("IsOnThursday");
					}
				}
			}

			public bool IsOnFriday
			{
				get
				{
					return _IsOnFriday;
				}
				set
				{
					if (_IsOnFriday != value)
					{
                        UpdateRecurrancePattern(false, DayOfWeek.Friday, value);
						NotifyPropertyChanged("IsOnFriday");
					}
				}
			}

			public bool IsOnSaturday
			{
				get
				{
					return _IsOnSaturday;
				}
				set
				{
					if (_IsOnSaturday != value)
					{
                        UpdateRecurrancePattern(false, DayOfWeek.Saturday, value);
						NotifyPropertyChanged("IsOnSaturday");
					}
				}
			}

			public bool IsOnSunday
			{
				get
				{
					return _IsOnSunday;
				}
				set
				{
					if (_IsOnSunday != value)
					{
                        UpdateRecurrancePattern(false, DayOfWeek.Sunday, value);
						NotifyPropertyChanged("IsOnSunday");
					}
				}
			}

			public DateTime StartTime 
			{
				get
				{
					return _StartTime;
				}
				set
				{
					if (_StartTime != value)
					{
						_StartTime = value;
						NotifyPropertyChanged("StartTime");
					}
				}
			}

			public DateTime StopTime 
			{
				get
				{
					return _StopTime;
				}
				set
				{
					if (_StopTime != value)
					{
						_StopTime = value;
						NotifyPropertyChanged("StopTime");
					}
				}
			}

		    public DateTime EveryTime
		    {
		        get
		        {
		            return _EveryTime;
		        }
		        set
		        {
		            if (_EveryTime != value)
		            {
		                _EveryTime = value;
		                NotifyPropertyChanged("EveryTime");
		            }
		        }
		    }

            public int FromTime
            {
                get
                {
                    return _FromTime;
                }
                set
                {
                    if (_FromTime != value)
                    {
                        _FromTime = value;
                        NotifyPropertyChanged("FromTime");
                    }
                }
            }

			public string Instance
			{
				get
				{
					return _Instance;
				}
				set
				{
					if (_Instance != value)
					{
						_Instance = value;
						NotifyPropertyChanged("Instance");
					}
				}
			}

			/// <summary>
			/// Allow simultaneous plan runs 
			/// </summary>
			public bool AllowConcurrentRuns
			{
				get { return _AllowConcurrentRuns; }
				set
				{
					if (_AllowConcurrentRuns != value)
					{
						_AllowConcurrentRuns = value;
						NotifyPropertyChanged("AllowConcurrentRuns");
					}
				}
			}

		    public bool RunContinuously
			{
				get { return _RunContinuously; }
				set
				{
					if (_RunContinuously != value)
					{
						_RunContinuously = value;
						NotifyPropertyChanged("RunContinuously");
					}
				}
			}

            /// <summary>
            /// This block is for Circuits col tests in Select
            /// </summary>
		    public Visibility RecordVisibility
		    {
                // Notifies on every assignment, even when the value is unchanged.
                get => _RecordVisibility;
                set
                {
                    _RecordVisibility = value;
                    NotifyPropertyChanged("RecordVisibility");
                }
            }

            /// <summary>
            /// Boolean variable to check if this Schedule is selected in Select
            /// </summary>
            public bool InSelect
            {
                get => _InSelect;
                set
                {
                    _InSelect = value;
                    NotifyPropertyChanged("InSelect");
                }
            }

			public Schedule() { }

			/// <summary>
			/// Each day is assigned through its setter, so IsOnAllDays is re-derived after every
			/// assignment and ends up reflecting all seven arguments. Instance, RunProfile,
			/// EveryTime, FromTime and RunContinuously are not parameters and keep their defaults.
			/// </summary>
			public Schedule(string testPlanName, string scheduleName, bool isEnabled, bool isOnMonday, bool isOnTuesday, bool isOnWednesday, bool isOnThursday, bool isOnFriday, bool isOnSaturday, bool isOnSunday, DateTime startTime, DateTime stopTime, bool allowConcurrentRuns) : this()
			{
				TestPlanName = testPlanName;
				ScheduleName = scheduleName;
				IsEnabled = isEnabled;
				IsOnMonday = isOnMonday;
				IsOnTuesday = isOnTuesday;
				IsOnWednesday = isOnWednesday;
				IsOnThursday = isOnThursday;
				IsOnFriday = isOnFriday;
				IsOnSaturday = isOnSaturday;
				IsOnSunday = isOnSunday;
				StartTime = startTime;
				StopTime = stopTime;
				AllowConcurrentRuns = allowConcurrentRuns;
			}

			/// <summary>
			/// With isAllDays true, dayOfWeek is ignored and all seven fields take isSet; otherwise
			/// only the matching day changes. Callers therefore pass DayOfWeek.Monday as a filler
			/// when isAllDays is true.
			/// </summary>
			private void UpdateRecurrancePattern(bool isAllDays, DayOfWeek dayOfWeek, bool isSet)
			{
				if (isAllDays || dayOfWeek == DayOfWeek.Monday)
				{
					_IsOnMonday = isSet;
					NotifyPropertyChanged("IsOnMonday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Tuesday)
				{
					_IsOnTuesday = isSet;
					NotifyPropertyChanged("IsOnTuesday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Wednesday)
				{
					_IsOnWednesday = isSet;
					NotifyPropertyChanged("IsOnWednesday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Thursday)
				{
					_IsOnThursday = isSet;
					NotifyPropertyChanged("IsOnThursday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Friday)
				{
					_IsOnFriday = isSet;
					NotifyPropertyChanged("IsOnFriday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Saturday)
				{
					_IsOnSaturday = isSet;
					NotifyPropertyChanged("IsOnSaturday");
				}

				if (isAllDays || dayOfWeek == DayOfWeek.Sunday)
				{
					_IsOnSunday = isSet;
					NotifyPropertyChanged("IsOnSunday");
				}

				// tmp1 means every day is set and tmp2 means at least one is. For example, with
				// Monday and Tuesday only, tmp1 is false and tmp2 is true, so the result is null;
				// with no days, both are false and the result is false.
				bool tmp1 = _IsOnMonday && _IsOnTuesday && _IsOnWednesday && _IsOnThursday && _IsOnFriday && _IsOnSaturday && _IsOnSunday;
				bool tmp2 = (_IsOnMonday || _IsOnTuesday || _IsOnWednesday || _IsOnThursday || _IsOnFriday || _IsOnSaturday) || _IsOnSunday;

				_IsOnAllDays = (tmp1 == true) ? (true) : ((tmp2 == true) ? (null as bool?) : (false));
                NotifyPropertyChanged("IsOnAllDays");
                // RecurrencePattern is computed in its getter, so raising it here is what makes
                // bound lists show the new day text.
                NotifyPropertyChanged("RecurrencePattern");
            }

            /// <summary>
            /// This method is for filtering columns in ShedulesPresenter
            /// </summary>
            /// <param name="columnName"></param>
            /// <param name="headerItem"></param>
            /// <returns></returns>
			public string GetFilteredValue(string columnName, HeaderItem headerItem)
			{
				// Matches the column header captions exactly. An unknown caption leaves the value
				// null, and the check below turns that into "".
				string value = null;
				LongTimeConverter converter = new LongTimeConverter();
				// "Every Time" and "From Time" only have text when RunContinuously is set. Times
				// are formatted by LongTimeConverter, and booleans use bool.ToString, giving
				// "True" or "False".
				if (columnName == "Test Plan Name")
					value = TestPlanName;
			    else if (columnName == "Run Profile")
			        value = RunProfile?.Name;
				else if (columnName == "Schedule Name")
					value = ScheduleName;
				else if (columnName == "Is Enabled")
					value = IsEnabled.ToString();
				else if (columnName == "Start Time")
					value = converter.Convert(StartTime, typeof(string), null, null).ToString();
				else if (columnName == "Stop Time")
					value = converter.Convert(StopTime, typeof(string), null, null).ToString();
			    else if (columnName == "Every Time")
			        value = RunContinuously ? converter.Convert(EveryTime, typeof(string), null, null).ToString() : null;
				else if (columnName == "Allow Concurrent Runs")
					value = AllowConcurrentRuns.ToString();
                else if (columnName == "From Time")
                    value = RunContinuously ? ((FromTime == 0) ? "Start Time" : "Stop Time") : null;
                else if (columnName == "Run Continuously")
                    value = RunContinuously.ToString();
			    // Callers always get a string: a null RunProfile, a non-continuous schedule or an
			    // unknown column all come back as "".
			    if (string.IsNullOrEmpty(value))
			        value = "";
				return value;
			}
		}
        /// <summary>
        /// Names of the schedules that already exist. SaveSchedule rejects a name found here only
        /// when creating a schedule or renaming one.
        /// </summary>
        private HashSet<string> existingSchedulesCollection;
        /// <summary>
        /// Key is the stream title, used to look up APP_ID and sent as stream_name or
        /// stream_spd_instanceKey. Value is the process-definition instance reused by the AC insert
        /// when the run-params table exists.
        /// </summary>
        private KeyValuePair<string, string> stream_spd_instance = new KeyValuePair<string, string>();
	    /// <summary>
	    /// Written into USER_DATA as "STREAM_ID=...". An empty value makes SaveSchedule report
	    /// failure even after the database request has been sent.
	    /// </summary>
	    private string stream_id;
        /// <summary>
        /// Chooses between the AC tables (EGL_SCHED_*) and the SCHEDULE_DEF table in every
        /// generated request; the constructor always overwrites this default.
        /// </summary>
        private bool scheduleLogicUsingAC = true;

        // Track old setting changes
        string oldScheduleName = String.Empty;
        /// <summary>
        /// These snapshots are null for a new schedule. SaveSchedule compares them with the current
        /// values to tell create from edit and to find renames and profile changes, then refreshes
        /// them after each successful save.
        /// </summary>
        string oldTestPlanName = String.Empty;
	    string oldRunProfilePath = String.Empty;
	    string oldNotificationProfilePath = String.Empty;
		#region Properties

	    /// <summary>
	    /// The view model bound as DataContext; its Model is the Schedule that the SQL builders and
	    /// saveRequested receive.
	    /// </summary>
	    public Schedule_VM ScheduleContext
	    {
	        get;
	        private set;
	    }

        /// <summary>
        /// Only canUserScheduleTestPlans is read here, as a gate at the start of SaveSchedule.
        /// </summary>
        public Configs RegionConfigs
        {
            get; 
            private set;
        }
        #endregion

        /// <summary>
        /// Raised with the saved Model only after the database request and the file upload have
        /// both succeeded.
        /// </summary>
        public event Action<Schedule> saveRequested;
        public event Action closeRequested;
        /// <summary>
        /// The argument is a callback that the handler calls with the refreshed test plan list.
        /// </summary>
        public event Action<Action<IEnumerable<TestSuiteModel>>> refreshTestDefinitionsRequested;

        #region Constructor
		/// <summary>
		/// Runs InitializeComponent first, because the named controls it hides and resizes must
		/// exist before they are touched.
		/// </summary>
		public Scheduler(Configs regionConfigs, string stream_id, KeyValuePair<string, string> stream_spd_instance, HashSet<string> schedulesCollection, bool scheduleLogicUsingAC, Schedule schedule = null, bool allowChangingTestPlan = false, IEnumerable<TestSuiteModel> availableTestPlans = null)
		{
			InitializeComponent();
            this.existingSchedulesCollection = schedulesCollection;
            this.RegionConfigs = regionConfigs;
            this.stream_id = stream_id;
            this.scheduleLogicUsingAC = scheduleLogicUsingAC;
			this.stream_spd_instance = stream_spd_instance;
		    if (!allowChangingTestPlan)
		    {
		        // Hides both the label and the combo box when the caller does not allow choosing a
		        // plan.
		        this.TestPlanLabel.Visibility = this.TestPlanComboBox.Visibility = Visibility.Collapsed;
            }

		    // A blank Schedule_VM is used for creation; otherwise the given schedule is wrapped
		    // for editing.
		    this.ScheduleContext = schedule == null ? new Schedule_VM(availableTestPlans) : new Schedule_VM(schedule, availableTestPlans);

            // Missing notification profiles or destination entries fall back to an empty sequence,
            // so the concatenation never hits null.
            ScheduleContext.AvailableDestinationsAndProfiles = (GlobalConfigs.toolbarInfo.Details.NotificationModel?.Profiles?? Enumerable.Empty<IGrouping>())
		                                                    .Concat(GlobalConfigs.toolbarInfo.Details.DestinationManager?.Entries ?? Enumerable.Empty<IGrouping>());

            // avoiding memory leaks
            ScheduleContext.RefreshAvailableTestPlans = update => refreshTestDefinitionsRequested?.Invoke(update);

            // Bindings resolve against the view model from here on, so later changes made through
            // ScheduleContext reach the form.
            this.DataContext = ScheduleContext;

            // A null oldScheduleName is what makes SaveSchedule treat the save as a creation.
            oldScheduleName = schedule == null ? null : schedule.ScheduleName;
            oldTestPlanName = schedule == null ? null : schedule.TestPlanName;
            oldNotificationProfilePath = schedule == null ? null : schedule.NotificationProfilePath;
            oldRunProfilePath = schedule == null ? null : schedule.RunProfile?.Path;
            //If it is edit process - not allowed to change TestPlan
            TestPlanComboBox.IsEnabled = schedule == null || string.IsNullOrEmpty(schedule.TestPlanName);
            // When the region's version does not support it, the run profile row collapses to zero
            // height and the test plan border gains a bottom edge to close the grid.
            if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetListingFiles())
            {
                RunProfileRow.Height = new GridLength(0, GridUnitType.Pixel);
                TestPlanNameBorder.BorderThickness = new Thickness(1, 0,0, 1);

            }
	        
            // Without report distribution the notification row collapses in the same way. When
            // distribution is supported but its model is not loaded yet, a background refresh is
            // started.
            if (!GlobalConfigs.toolbarInfo.IsSupportReportDistribution)
            {
                otificationProfileRow.Height = new GridLength(0, GridUnitType.Pixel);
                RunProfileBorder.BorderThickness = new Thickness(1, 0, 0, 1);
            }
            else if (GlobalConfigs.toolbarInfo.Details.NotificationModel == null)
            {
                GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();
            }

            //Restriction paste special symbol to Schedule Name
		    DataObject.AddPastingHandler(ScheduleNameTextBox, OnPaste);
        }

		#endregion
		/// <summary>
		/// Allows only digits and colons; the empty string also matches because of the "*"
		/// quantifier.
		/// </summary>
		private static bool IsTextAllowed(string text)
		{
			Regex regex = new Regex(@"^[0-9:]*$");
			return regex.IsMatch(text);
		}
		
		/// <summary>
		/// Uses the view model's current test plan, run profile and notification path; without a
		/// run profile the override path is empty.
		/// </summary>
		private string GetScheduleProfile()
		{
			return GetScheduleProfile(ScheduleContext.TestPlan.CurrentName, ScheduleContext.RunProfile != null ? ScheduleContext.RunProfile.Path : string.Empty, ScheduleContext.NotificationProfilePath);
		}
        /// <summary>
        /// Genrates schedule profile
        /// </summary>
        /// <param name="testPlanName"> Test Plan Name</param>
        /// <param name="parameterOverridesProfilePath"> Parameters override profile if selected. If not selected - empty string</param>
        /// <returns>Schedule profile</returns>
        public static string GetScheduleProfile(string testPlanName, string parameterOverridesProfilePath, string distributionDefinition)
        {
            // Concatenates five "!taskParameterName:NAME:taskParameterValue:VALUE" pairs in a
            // fixed order: user, test plan in square brackets, override path, workflow,
            // distribution. For example, plan "Nightly" gives the segment
            // "!taskParameterName:TestPlan:taskParameterValue:[Nightly]", and an empty override
            // path leaves nothing after the last colon of its pair.
            string scheduleProfile = "";
            scheduleProfile += "!taskParameterName:UserName" +
                              ":taskParameterValue:" + ZenraRel.GetUser();
            scheduleProfile += "!taskParameterName:TestPlan" +
                               ":taskParameterValue:[" + testPlanName + "]";
            scheduleProfile += "!taskParameterName:ParameterOverridesProfilePath" +
                               ":taskParameterValue:" + parameterOverridesProfilePath;
			scheduleProfile += "!taskParameterName:PROFILEDWORKFLOW" +
							   ":taskParameterValue:welrilor_autotest_workflow";
            scheduleProfile += "!taskParameterName:DistributionDefinition" +
							   ":taskParameterValue:" + distributionDefinition;

			return scheduleProfile;
        }

        /// <summary>
        /// Parse DB answer as Database cursor
        /// From stored procedures - function GetSchedules() return string as single row
        /// </summary>
        /// <param name="DBResult"></param>
        /// <returns></returns>
	    public static List<Dictionary<string, string>> ParseDBAnswerAsCursor(string DBResult)
        {
            // Returns one dictionary per row. SaveSchedule reads the last value of the first row
            // to get a new schedule's instance.
            return SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(DBResult);
        }

        private static String stringWithParamsForSchedule(Schedule schedule)
        {
            // Lists the days the schedule does not run on, numbered from Monday as 1 to Sunday as
            // 7. For example, only Saturday and Sunday off gives "6,7", and a schedule running
            // every day gives "".
            List<string> listOfSchedulesDisDays = new List<string>();
            if (!schedule.IsOnMonday)
            {
                listOfSchedulesDisDays.Add("1");
            }
            if (!schedule.IsOnTuesday)
            {
                listOfSchedulesDisDays.Add("2");
            }
            if (!schedule.IsOnWednesday)
            {
                listOfSchedulesDisDays.Add("3");
            }
            if (!schedule.IsOnThursday)
            {
                listOfSchedulesDisDays.Add("4");
            }
            if (!schedule.IsOnFriday)
            {
                listOfSchedulesDisDays.Add("5");
            }
            if (!schedule.IsOnSaturday)
            {
                listOfSchedulesDisDays.Add("6");
            }
            if (!schedule.IsOnSunday)
            {
                listOfSchedulesDisDays.Add("7");
            }
            return String.Join(",", listOfSchedulesDisDays);
        }

        /// <summary>
        /// Request that would be executed in result of schedule create. 
        /// When uses AC logic will create CONFIGURATION EVENT for new schedule
        /// When uses DB logic will create Schedule record in PACE_MASTER.DBO.SCHEDULE_DEF
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="stream_id"></param>
        /// <param name="stream_spd_instance"></param>
        /// <param name="schedule"></param>
        /// <param name="scheduleLogicUsingAC"></param>
        /// <returns></returns>
        public static string GenerateMSSQLRequestForInseringPACEEventAndScheduleProcess(string processName, string stream_id, KeyValuePair<string, string> stream_spd_instance, Schedule schedule, bool scheduleLogicUsingAC)
        {
            // The seconds come from EveryTime's time of day and are negative unless FromTime is 1.
            // For example, EveryTime 01:30:00 with FromTime 0 gives -5400, and with FromTime 1
            // gives 5400.
            var freqInSeconds = schedule.FromTime == 1
				? schedule.EveryTime.TimeOfDay.TotalSeconds
				: (-1) * schedule.EveryTime.TimeOfDay.TotalSeconds; //StartTime from START OF THE DAY and if it is start from END OF DAY change value to negative
            // The AC tables take the numbers 1 or 2, while SCHEDULE_DEF takes the quoted 'Y' or
            // 'N', so this value is already valid SQL text for either branch.
            var enableParam = schedule.IsEnabled ? (scheduleLogicUsingAC ? "1" : "'Y'") : (scheduleLogicUsingAC ? "2" : "'N'");
			string daysParams = "";
            
			StringBuilder MSSQLRequate = new StringBuilder();
            if (scheduleLogicUsingAC)
            {
                /*====================== For Eagle6 logic use AC ======================*/
                daysParams = stringWithParamsForSchedule(schedule, false).ToString();

                MSSQLRequate.AppendLine("DECLARE @l_new_spd_instance INT, @l_new_sd_instance INT; begin ");
				// If the run-params table exists, the caller's stream instance is reused as the
				// process definition. Otherwise a new instance is allocated and a
				// process-definition row is inserted for this schedule.
				MSSQLRequate.AppendLine("IF OBJECT_ID('PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS') is not null ");
				MSSQLRequate.AppendLine("SET @l_new_spd_instance = " + stream_spd_instance.Value + "; ");
				MSSQLRequate.AppendLine("ELSE BEGIN");
				MSSQLRequate.AppendLine("EXEC pace_master.dbo.getupldnextinstance 'pace_master.dbo.EGL_SCHED_PROCESS_DEF', 'ZZZ', 1, @l_new_spd_instance output; ");

                MSSQLRequate.AppendLine("INSERT INTO PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF ( INSTANCE, PROCESS_NAME, DESCRIPTION, EVENT_INSTANCE, USER_DATA, APP_ID, PURGE_FLAG, CREATE_SOURCE, CREATE_DATE, UPDATE_SOURCE, UPDATE_DATE, REFERENCE_INSTANCE) ");
                // USER_DATA names "<processName>.profile", the same file name that SaveSchedule
                // uploads under /profile/workflows, so the process and its profile stay linked by
                // name.
                MSSQLRequate.AppendLine("VALUES(@l_new_spd_instance, '" + processName + "', 'RT generated PACE event for " + processName + " schedule', (select PACE_MASTER.DBO.events.INSTANCE from PACE_MASTER.DBO.events where PACE_MASTER.DBO.events.PROCESS_DESC = 'MESSAGE_STREAM'), " + "'STREAM_ID=" + stream_id + ",PROF=1176~welrilor_autotest_workflow~1166~" + processName + ".profile', " + "(select APP_ID from MSGCENTER.DBO.MSG_STREAMS where MSG_STREAM_TITLE = 'welrilor_autotest_workflow_restart'), " + "0, '" + ZenraRel.GetUser() + "', CURRENT_TIMESTAMP, '" + ZenraRel.GetUser() + "', CURRENT_TIMESTAMP, 0);  END;");

                // The schedule row's instance is allocated only after the process instance exists,
                // because the row stores both.
                MSSQLRequate.AppendLine("EXEC PACE_MASTER.DBO.GETUPLDNEXTINSTANCE 'PACE_MASTER.DBO.EGL_SCHED_DEF','ZZZ', 1, @l_new_sd_instance output; ");
                MSSQLRequate.AppendLine("INSERT INTO PACE_MASTER.DBO.egl_sched_def(instance,spd_instance,schedule_comments,freq_type,time_freq,priority,enable,create_source,update_source,create_date,update_date,begins_on_date,start_of_day_time,start_time,stop_time) ");
                // Start and stop are written as 'yyyy-MM-dd HH:mm:ss' text with two-digit parts
                // and parsed with CONVERT style 120. start_of_day_time is today's date at
                // midnight, made by cutting GETDATE() to its first 10 characters.
                MSSQLRequate.AppendLine("VALUES(@l_new_sd_instance, @l_new_spd_instance,'" + processName + "',3," + freqInSeconds + ",0," + enableParam + ",'" +
                ZenraRel.GetUser() + "','" + ZenraRel.GetUser() + "',CURRENT_TIMESTAMP,CURRENT_TIMESTAMP,CURRENT_TIMESTAMP,CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 120)), CONVERT(DATETIME, '" + schedule.StartTime.Year + "-" + schedule.StartTime.Month.ToString("d2") + "-" + schedule.StartTime.Day.ToString("d2") + " " + schedule.StartTime.Hour.ToString("d2") + ":" + schedule.StartTime.Minute.ToString("d2") + ":" + schedule.StartTime.Second.ToString("d2") + "', 120), CONVERT(DATETIME, '" + schedule.StopTime.Year + "-" + schedule.StopTime.Month.ToString("d2") + "-" + schedule.StopTime.Day.ToString("d2") + " " + schedule.StopTime.Hour.ToString("d2") + ":" + schedule.StopTime.Minute.ToString("d2") + ":" + schedule.StopTime.Second.ToString("d2") + "', 120)); ");

                // The day statements are written with the placeholders "l_new_sd_instance" and
                // "PACE_MASTERDBO", and they only become valid here. Renaming either placeholder
                // in stringWithParamsForSchedule requires changing this replacement too.
                MSSQLRequate.AppendLine(daysParams.Replace("l_new_sd_instance", "@l_new_sd_instance").Replace("PACE_MASTERDBO", "PACE_MASTER.DBO"));
				// This insert runs inside EXECUTE, so its quotes are doubled and the new instance
				// is joined into the dynamic text as a string. The trailing "end;" closes the
				// "begin" opened in the first statement.
				MSSQLRequate.AppendLine(" IF OBJECT_ID('PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS') is not null EXECUTE ('INSERT INTO PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS (SD_INSTANCE, RUN_PARAMETERS, UPDATE_USER, UPDATE_DATE) VALUES ('"
													+ " + @l_new_sd_instance + '"
													+ ", ''1176~welrilor_autotest_workflow~1166~" + processName + ".profile'', "
													+ "''" + ZenraRel.GetUser() + "'', "
												    + "sysdatetime())'"
													+ "); end;");
            }
            else
            {
                /*====================== For non AC logic ======================*/
                daysParams = stringWithParamsForSchedule(schedule);
				MSSQLRequate.AppendLine("DECLARE @l_new_sd_instance INT; begin ");

                MSSQLRequate.AppendLine("EXEC PACE_MASTER.DBO.GETUPLDNEXTINSTANCE 'PACE_MASTER.DBO.SCHEDULE_DEF','ZZZ', 1, @l_new_sd_instance output;  ");

                MSSQLRequate.AppendLine("INSERT INTO PACE_MASTER.DBO.SCHEDULE_DEF(instance, event_inst, custom_proc_name, start_time, stop_time, freq_type, time_freq, start_of_day_time, enable, user_data, upd_user, sched_user_data, create_date, update_date)");
				// sched_user_data becomes a SQL expression: for example, days "6,7" give
				// 'NR=6,7~APP=' + (the stream's APP_ID), and no excluded days give just 'APP=' +
				// APP_ID. freq_type is 'C' for continuous runs and 'D' otherwise.
				MSSQLRequate.AppendLine("VALUES(@l_new_sd_instance, (select PACE_MASTER.DBO.events.INSTANCE from PACE_MASTER.DBO.events where PACE_MASTER.DBO.events.PROCESS_DESC = 'MESSAGE_STREAM'),'" +
				processName + "', CONVERT(DATETIME, '" + schedule.StartTime.Year + "-" + schedule.StartTime.Month.ToString("d2") + "-" + schedule.StartTime.Day.ToString("d2") + " " + schedule.StartTime.Hour.ToString("d2") + ":" + schedule.StartTime.Minute.ToString("d2") + ":" + schedule.StartTime.Second.ToString("d2") + "', 120), " + "CONVERT(DATETIME, '" + schedule.StopTime.Year + "-" + schedule.StopTime.Month.ToString("d2") + "-" + schedule.StopTime.Day.ToString("d2") + " " + schedule.StopTime.Hour.ToString("d2") + ":" + schedule.StopTime.Minute.ToString("d2") + ":" + schedule.StopTime.Second.ToString("d2") + "', 120) " +
				",'" + (schedule.RunContinuously ? "C" : "D") + "'" + "," + freqInSeconds + ", CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 120))," +
				enableParam + ", 'STREAM_ID=" + stream_id + ",PROF=1176~welrilor_autotest_workflow~1166~" + processName +
				".profile', '" + ZenraRel.GetUser() + "'" +
                ",'" + (string.IsNullOrEmpty(daysParams) ? "" : "NR=" + daysParams + "~") + "APP=' + " +
				"(select APP_ID from MSGCENTER.DBO.MSG_STREAMS where MSG_STREAM_TITLE = '" + stream_spd_instance.Key + "'),CURRENT_TIMESTAMP,CURRENT_TIMESTAMP); end;");
            }
            return MSSQLRequate.ToString();
        }

        /// <summary>
        /// Generates MSSQL request for getting schedule instance
        /// </summary>
        /// <param name="name">Schedule name</param>
        /// <param name="scheduleLogicUsingAC">Indicates if we are using AC logic(For Eagle 6 only) or DB logic based on Schedule_def table</param>
        /// <returns></returns>
        public static string GetSchedulesInstanceFromDBMSSQLRequest(string name, bool scheduleLogicUsingAC)
        {
            // MAX returns the highest instance among rows with this name, which SaveSchedule takes
            // as the schedule just inserted.
            if (scheduleLogicUsingAC)
                /*====================== For Eagle6 logic use AC ======================*/
                return "SELECT MAX(def.INSTANCE) FROM PACE_MASTER.DBO.EGL_SCHED_DEF def where def.SCHEDULE_COMMENTS = '" + name + "'";
            else
                /*====================== For non AC logic ======================*/
                return "SELECT MAX(def.INSTANCE) FROM PACE_MASTER.DBO.SCHEDULE_DEF def where def.custom_proc_name = '" + name + "'";
        }

        /// <summary>
        /// Generates MSSQL request of schedule updating. After this request will create an sql event and execute it.
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="stream_id"></param>
        /// <param name="stream_name"></param>
        /// <param name="scheduleLogicUsingAC"></param>
        /// <returns></returns>
        public static string UpdateDBSQLRequest(Schedule schedule, string stream_id, string stream_name, bool scheduleLogicUsingAC)
        {
            // Same frequency and enable values as the insert builder, so an edit writes them in
            // the same form.
            var freqInSeconds = schedule.FromTime == 1 ? schedule.EveryTime.TimeOfDay.TotalSeconds : (-1)*schedule.EveryTime.TimeOfDay.TotalSeconds; //StartTime from START OF THE DAY and if it is start from END OF DAY change value to negative
            var enableParam = schedule.IsEnabled ? (scheduleLogicUsingAC ? "1" : "'Y'") : (scheduleLogicUsingAC ? "2" : "'N'");
			string daysParams = "";
			
			StringBuilder MSSQLRequate = new StringBuilder();
            if (scheduleLogicUsingAC)
            {
                /*====================== For Eagle6 logic use AC ======================*/
                daysParams = stringWithParamsForSchedule(schedule, true).ToString();
				MSSQLRequate.Append("declare @l_new_spd_instance int;");
                MSSQLRequate.AppendLine("begin ");

				// When the run-params table exists, only its RUN_PARAMETERS and UPDATE_USER are
				// rewritten, through EXECUTE with doubled quotes. Otherwise the ELSE block updates
				// the process definition row.
				MSSQLRequate.AppendLine("IF OBJECT_ID('PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS') is not null EXECUTE ('"
																+ "UPDATE PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS SET "
																+ "PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS.UPDATE_USER = ''"
																+ ZenraRel.GetUser() + "'', "

																+ "PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS.RUN_PARAMETERS = ''"
																+ "1176~welrilor_autotest_workflow~1166~" + schedule.ScheduleName + ".profile''"

																+ " WHERE PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS.SD_INSTANCE = " + schedule.Instance + "');");

				MSSQLRequate.AppendLine("ELSE BEGIN");
				// Finds the process definition through the schedule row's SPD_INSTANCE, so a
				// renamed schedule updates the process linked to it.
				MSSQLRequate.AppendLine(" SELECT @l_new_spd_instance  = MAX(espd.INSTANCE) FROM PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF AS espd, PACE_MASTER.DBO.EGL_SCHED_DEF def where def.SPD_INSTANCE = espd.INSTANCE and def.INSTANCE = " + schedule.Instance + ";");
								MSSQLRequate.AppendLine(" UPDATE PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF SET PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.update_source = '"
								+ ZenraRel.GetUser() + "', PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.PROCESS_NAME = '" + schedule.ScheduleName + "', PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.DESCRIPTION = '" +
				"RT generated PACE event for " + schedule.ScheduleName + " schedule', PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.USER_DATA = 'STREAM_ID=" + stream_id +
				",PROF=1176~welrilor_autotest_workflow~1166~" + schedule.ScheduleName + ".profile' where PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.instance = @l_new_spd_instance ; ");
				
				MSSQLRequate.AppendLine(" END; ");
                // The schedule row is updated in both cases; SCHEDULE_COMMENTS carries the name,
                // which the instance lookup by name searches.
                MSSQLRequate.AppendLine("UPDATE PACE_MASTER.DBO.EGL_SCHED_DEF SET PACE_MASTER.DBO.EGL_SCHED_DEF.update_source = '" + ZenraRel.GetUser() + "', PACE_MASTER.DBO.EGL_SCHED_DEF.START_TIME = CONVERT(DATETIME, '" + schedule.StartTime.Year + "-" + schedule.StartTime.Month.ToString("d2") + "-" + schedule.StartTime.Day.ToString("d2") + " " + schedule.StartTime.Hour.ToString("d2") + ":" + schedule.StartTime.Minute.ToString("d2") + ":" + schedule.StartTime.Second.ToString("d2") + "', 120), PACE_MASTER.DBO.EGL_SCHED_DEF.STOP_TIME = CONVERT(DATETIME, '" + schedule.StopTime.Year + "-" + schedule.StopTime.Month.ToString("d2") + "-" + schedule.StopTime.Day.ToString("d2") + " " + schedule.StopTime.Hour.ToString("d2") + ":" + schedule.StopTime.Minute.ToString("d2") + ":" + schedule.StopTime.Second.ToString("d2") + "', 120), PACE_MASTER.DBO.EGL_SCHED_DEF.ENABLE = " + enableParam +", PACE_MASTER.DBO.EGL_SCHED_DEF.TIME_FREQ =" + freqInSeconds + ", PACE_MASTER.DBO.EGL_SCHED_DEF.SCHEDULE_COMMENTS = '" + schedule.ScheduleName + "' where PACE_MASTER.DBO.EGL_SCHED_DEF.INSTANCE = " + schedule.Instance + "; ");

				MSSQLRequate.AppendLine(daysParams.Replace("l_new_sd_instance", "@l_new_sd_instance").Replace("PACE_MASTERDBO", "PACE_MASTER.DBO"));

				MSSQLRequate.AppendLine("end;");
            }
            else
            {
                /*====================== For non AC logic ======================*/
                daysParams = stringWithParamsForSchedule(schedule);
                MSSQLRequate.Append("declare @l_new_spd_instance int;");
                MSSQLRequate.AppendLine("begin SELECT @l_new_spd_instance = MAX(def.INSTANCE) FROM  PACE_MASTER.DBO.SCHEDULE_DEF def where def.INSTANCE = " + schedule.Instance + ";");
				// Rewrites every column the insert set, including USER_DATA with the new profile
				// name and sched_user_data with the current excluded days, so a rename or a day
				// change is fully applied.
				MSSQLRequate.AppendLine("UPDATE PACE_MASTER.DBO.SCHEDULE_DEF SET PACE_MASTER.DBO.SCHEDULE_DEF.upd_user = '" + ZenraRel.GetUser() + "', PACE_MASTER.DBO.SCHEDULE_DEF.START_TIME = CONVERT(DATETIME, '" + schedule.StartTime.Year + "-" + schedule.StartTime.Month.ToString("d2") + "-" + schedule.StartTime.Day.ToString("d2") + " " + schedule.StartTime.Hour.ToString("d2") + ":" + schedule.StartTime.Minute.ToString("d2") + ":" + schedule.StartTime.Second.ToString("d2") + "', 120), PACE_MASTER.DBO.SCHEDULE_DEF.STOP_TIME = CONVERT(DATETIME, '" + schedule.StopTime.Year + "-" + schedule.StopTime.Month.ToString("d2") + "-" + schedule.StopTime.Day.ToString("d2") + " " + schedule.StopTime.Hour.ToString("d2") + ":" + schedule.StopTime.Minute.ToString("d2") + ":" + schedule.StopTime.Second.ToString("d2") + "', 120), PACE_MASTER.DBO.SCHEDULE_DEF.ENABLE = " + enableParam + ", PACE_MASTER.DBO.SCHEDULE_DEF.TIME_FREQ =" + freqInSeconds + ", PACE_MASTER.DBO.SCHEDULE_DEF.custom_proc_name = '" + schedule.ScheduleName + "', PACE_MASTER.DBO.SCHEDULE_DEF.USER_DATA = 'STREAM_ID=" + stream_id + ",PROF=1176~welrilor_autotest_workflow~1166~" + schedule.ScheduleName + ".profile', PACE_MASTER.DBO.SCHEDULE_DEF.freq_type =" + (schedule.RunContinuously ? "'C'" : "'D'") + ", PACE_MASTER.DBO.SCHEDULE_DEF.sched_user_data='" + (string.IsNullOrEmpty(daysParams) ? "" : "NR=" + daysParams + "~") + "APP=' + (select APP_ID from MSGCENTER.DBO.MSG_STREAMS where MSG_STREAM_TITLE = '" + stream_name + "') where PACE_MASTER.DBO.SCHEDULE_DEF.INSTANCE = " + schedule.Instance + "; ");
                MSSQLRequate.AppendLine("end;");
            }
            return MSSQLRequate.ToString();
        }

        /// <summary>
        /// Checks if a name contains not allowed symbols
        /// </summary>
        /// <param name="text">name</param>
        /// <returns></returns>
        private static bool IsNotAllowedSheduleName(string text)
		{
            // True when any character falls outside letters, digits, underscore and hyphen; for
            // example "a b" is rejected. An empty string has no such character and passes.
            Regex regex = new Regex(@".*[^a-zA-Z0-9_-].*");
            return regex.IsMatch(text);
        }

		/// <summary>
		/// Builds SQL statements, one per line: a type 1 row whose NUMBER_VALUE is the day number
		/// (Monday 1 to Sunday 7) for each day the schedule skips, and a type 8 row with value 1
		/// when concurrent runs are allowed.
		/// </summary>
		private static StringBuilder stringWithParamsForSchedule(Schedule schedule, bool IsCreated)
		{
		    StringBuilder daysParams = new StringBuilder();

            // Both parameter types are deleted because both are rebuilt below; leaving either
            // would keep stale rows after an edit.
            if (IsCreated) // Delete if Edit
		        daysParams.AppendLine("delete FROM PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS where " +
		                              "PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.SD_INSTANCE = " + schedule.Instance +
		                              " and (PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 1 or PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 8);");

            if (!schedule.IsOnMonday)
		    {
		        // For an edit the literal instance is used; for a creation it is the placeholder
		        // that the insert builder swaps for its SQL variable.
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,1);"); 
            } 
		    if (!schedule.IsOnTuesday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,2);");
		    } 
		    if (!schedule.IsOnWednesday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,3);");
		    } 
		    if (!schedule.IsOnThursday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,4);");
		    } 
		    if (!schedule.IsOnFriday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,5);");
		    } 
		    if (!schedule.IsOnSaturday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,6);");
		    } 
		    if (!schedule.IsOnSunday)
		    {
		        daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",1,7);");
		    }
            if (schedule.AllowConcurrentRuns)
            {
                daysParams.AppendLine("insert into PACE_MASTERDBO.EGL_SCHED_DEF_PARAMS (SD_INSTANCE, PARAMETER_TYPE, NUMBER_VALUE) values(" + (IsCreated ? schedule.Instance : "l_new_sd_instance") + ",8,1);");
            }

		    return daysParams;
		}

		#region Events

		private void SaveScheduleClick(object sender, RoutedEventArgs e)
		{
            try
            {
                // Validation problems come back as text; database and upload failures come back as
                // exceptions.
                string errorstr = SaveSchedule();
                if (!string.IsNullOrEmpty(errorstr))
                {
                    // The message is shown as information and the window stays open so the user
                    // can correct the form.
                    DialogService.ShowInfo(errorstr, "");
                    return;
                }
                // Closing only after a successful save keeps the entered values when anything
                // fails.
                Window.GetWindow(this).Close();
            }
            catch (WarningException warn)
            {
                // The WarningException comes from the permission check in SaveSchedule and is
                // reported as a warning rather than an error.
                DialogService.ReportWarning("Failed to save schedule", warn);
                return;
            }
            catch(Exception ex)
            {
                DialogService.ReportException("Failed to save schedule", ex);
                return;
            }
        }

        /// <summary>
        /// Saves the schedule the editor was opened with as a new one (Import), whatever name it
        /// had; returns what the user must fix, or empty once saved.
        /// </summary>
        public string SaveAsNewSchedule()
        {
            // With the old name cleared, isNewSchedule becomes true, so the insert path runs and
            // the duplicate-name check applies to the current name.
            oldScheduleName = null;
            return SaveSchedule();
        }

        /// <summary>
        /// Checks the schedule and creates or updates it on the region. Returns what the user must
        /// fix, or empty once saved; a refused request or a broken rule throws.
        /// </summary>
        private string SaveSchedule()
        {
                // The name is checked from the text box itself, and a bad name throws before the
                // permission check, so it is reported through the exception handler rather than as
                // form text.
                if (IsNotAllowedSheduleName(ScheduleNameTextBox.Text))
                {
                    throw new Exception("The specified Schedule Name is invalid.\nAllowed characters: A-Z, a-z, 0-9, _, -");
                }

                string errorMessage = string.Empty;
                //Disable to create new schedule if it is not allowed in user settings
                if (!RegionConfigs.canUserScheduleTestPlans)
                {
                    {
                        // Thrown as WarningException so that SaveScheduleClick reports it as a
                        // warning.
                        throw new WarningException("You are not allowed to schedule test plans execution");
                    }
                }

                ScheduleContext.CheckReportType();

                //Save Notification profile if needed
                string newNotificationProfilePath = ScheduleContext.SelectedNotification != null
                    ? ScheduleContext.GetNotificationProfilePath()
                    : String.Empty;

                //Chaek that crucial setting has been chnaged
                bool isNewSchedule = string.IsNullOrEmpty(oldScheduleName);
                // Each change flag is false for a new schedule. For example, editing "A" and
                // saving it as "B" sets isRenameSchedule, which later removes the "A" entry from
                // the config file.
                bool isRenameTestPlan = (oldTestPlanName != ScheduleContext.TestPlanName) && !isNewSchedule;
                bool isRenameSchedule = (oldScheduleName != ScheduleContext.ScheduleName) && !isNewSchedule;
                bool isChangeRunProfile = (oldRunProfilePath != (ScheduleContext.RunProfile?.Path)) && !isNewSchedule;
                bool isChangeNotificationProfile = (oldNotificationProfilePath != newNotificationProfilePath) && !isNewSchedule;

                bool isErrorInRequestsExecution = true;

                // Counts 0 for a missing name so the length check below does not dereference null.
                int scheduleNameLength = string.IsNullOrEmpty(ScheduleContext.ScheduleName)
                    ? 0
                    : ScheduleContext.ScheduleName.Length;

                string errorstr = string.Empty;
                // The checks run in order and only the first failing message is returned; nothing
                // is sent to the database until all of them pass.
                if (string.IsNullOrEmpty(ScheduleContext.TestPlanName) &&
                    string.IsNullOrEmpty(ScheduleContext.ScheduleName))
                {
                    errorstr = "Please fill out fields: \"Test Plan Name\" and \"Schedule Name\".";
                }
                else if (string.IsNullOrEmpty(ScheduleContext.ScheduleName))
                {
                    errorstr = "Please fill out field: \"Schedule Name\".";
                }
                else if (string.IsNullOrEmpty(ScheduleContext.TestPlanName))
                {
                    errorstr = "Please fill out field: \"Test Plan Name\".";
                }
                else if (TestPlanComboBox.ItemsSource == null || ScheduleContext.TestPlan == null)
                {
                    errorstr = "Please select existing \"Test Plan Name\".";
                }
                else if (existingSchedulesCollection.Contains(ScheduleContext.ScheduleName) &&
                         (isNewSchedule | isRenameSchedule))
                {
                    errorstr = "This Schedule Name already exist. Please change Schedule Name.";
                }
                else if (scheduleNameLength > 100)
                {
                    errorstr = "Schedule name length can't be longer than 100 characters";
                }

                if (!string.IsNullOrEmpty(errorstr))
                {
                    return errorstr;
                }

                // Collects every file to upload so that the config file and the profile are saved
                // together at the end.
                List<FileManager.FileInfo> listing = new List<FileManager.FileInfo>();
                FileManager fm = new FileManager();

                string testPlanConfigPath = ScheduleContext.TestPlanName + ".cfg";
                // The non-AC day list is computed once, before the requests are built, and is sent
                // as "NR=...~" in the non-AC bind parameters.
                string daysParams = stringWithParamsForSchedule(ScheduleContext.Model);
                // Returns "" on success or an error text. Errors are turned into an exception
                // after the call, while the database and file steps inside stay in their fixed
                // order.
                Func<string> processFunc = () =>
                {

                    string scheduleInstance = "";
                    if (isNewSchedule)
                    {
                        string AddScheduleSqlRequest =
                            GenerateMSSQLRequestForInseringPACEEventAndScheduleProcess(ScheduleNameTextBox.Text,
                                stream_id, this.stream_spd_instance, ScheduleContext.Model,
                                this.scheduleLogicUsingAC);
                        // The bind parameters repeat the values already inside the SQL text. Their
                        // times use dd-MM-yyyy HH:mm without seconds, while the SQL text keeps
                        // seconds.
                        string AddScheduleDBRequestForExec =
                            (scheduleLogicUsingAC ? SQLRequests.GenerateEventRequest(SubMsgTypeEnum.INSERT_JOB_SCHED,
                                AddScheduleSqlRequest, MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                new SQLBindInputParameter("stream_spd_instance", "I", this.stream_spd_instance.Value),
                                new SQLBindInputParameter("processName", "S", ScheduleNameTextBox.Text),
                                new SQLBindInputParameter("stream_id", "S", stream_id),
                                new SQLBindInputParameter("stream_spd_instanceKey", "S", this.stream_spd_instance.Key),
                                new SQLBindInputParameter("time_freq_in_seconds", "I",
                                    ScheduleContext.Model.FromTime == 1
				? ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds
				: (-1) * ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds),
                                new SQLBindInputParameter("enableParam", "I", ScheduleContext.Model.IsEnabled ? 1 : 2),
                                new SQLBindInputParameter("startTime", "S",
                                    ScheduleContext.Model.StartTime.Day.ToString("d2") + "-" +
                                    ScheduleContext.Model.StartTime.Month.ToString("d2") + "-" +
                                    ScheduleContext.Model.StartTime.Year + " " +
                                    ScheduleContext.Model.StartTime.Hour.ToString("d2") + ":" +
                                    ScheduleContext.Model.StartTime.Minute.ToString("d2")),
                                new SQLBindInputParameter("stopTime", "S",
                                    ScheduleContext.Model.StopTime.Day.ToString("d2") + "-" +
                                    ScheduleContext.Model.StopTime.Month.ToString("d2") + "-" +
                                    ScheduleContext.Model.StopTime.Year + " " +
                                    ScheduleContext.Model.StopTime.Hour.ToString("d2") + ":" +
                                    ScheduleContext.Model.StopTime.Minute.ToString("d2")),
                                new SQLBindInputParameter("user", "S", ZenraRel.GetUser()),
                                new SQLBindInputParameter("isOnMonday", "I", ScheduleContext.Model.IsOnMonday),
                                new SQLBindInputParameter("isOnTuesday", "I", ScheduleContext.Model.IsOnTuesday),
                                new SQLBindInputParameter("isOnWednesday", "I", ScheduleContext.Model.IsOnWednesday),
                                new SQLBindInputParameter("isOnThursday", "I", ScheduleContext.Model.IsOnThursday),
                                new SQLBindInputParameter("isOnFriday", "I", ScheduleContext.Model.IsOnFriday),
                                new SQLBindInputParameter("isOnSaturday", "I", ScheduleContext.Model.IsOnSaturday),
                                new SQLBindInputParameter("isOnSunday", "I", ScheduleContext.Model.IsOnSunday),
                                new SQLBindInputParameter("allowConcurrentRuns", "I",
                                    ScheduleContext.Model.AllowConcurrentRuns)
                            })
                                : SQLRequests.GenerateEventRequest(SubMsgTypeEnum.INSERT_JOB_SCHED_IF_EPM_35,
                                    AddScheduleSqlRequest, MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                    new SQLBindInputParameter("processName", "S", ScheduleNameTextBox.Text),
                                    new SQLBindInputParameter("stream_spd_instance", "I", this.stream_spd_instance.Value),
                                    new SQLBindInputParameter("stream_id", "S", stream_id),
                                    new SQLBindInputParameter("stream_spd_instanceKey", "S", this.stream_spd_instance.Key),
                                    new SQLBindInputParameter("time_freq_in_seconds", "I",
                                        ScheduleContext.Model.FromTime == 1
                                        ? ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds
                                        : (-1) * ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds),
                                    new SQLBindInputParameter("stopTime", "S",
                                        ScheduleContext.Model.StopTime.Day.ToString("d2") + "-" +
                                        ScheduleContext.Model.StopTime.Month.ToString("d2") + "-" +
                                        ScheduleContext.Model.StopTime.Year + " " +
                                        ScheduleContext.Model.StopTime.Hour.ToString("d2") + ":" +
                                        ScheduleContext.Model.StopTime.Minute.ToString("d2")),
                                    new SQLBindInputParameter("startTime", "S",
                                        ScheduleContext.Model.StartTime.Day.ToString("d2") + "-" +
                                        ScheduleContext.Model.StartTime.Month.ToString("d2") + "-" +
                                        ScheduleContext.Model.StartTime.Year + " " +
                                        ScheduleContext.Model.StartTime.Hour.ToString("d2") + ":" +
                                        ScheduleContext.Model.StartTime.Minute.ToString("d2")),

                                    new SQLBindInputParameter("runContinuously", "S",
                                        ScheduleContext.Model.RunContinuously ? "C" : "D"),
                                    new SQLBindInputParameter("enableParam", "s",
                                        ScheduleContext.Model.IsEnabled ? "Y" : "N"),
                                    new SQLBindInputParameter("user", "S", ZenraRel.GetUser()),
                                    new SQLBindInputParameter("daysParams", "S",
                                        string.IsNullOrEmpty(daysParams) ? "" : "NR=" + daysParams + "~")
                                }));
                        //Create Schedule process
                        fm = new FileManager();
                        string en = "";
                        // Error text from the request is returned through en; the returned text
                        // itself is not used for the insert.
                        fm.SendDBRequest(AddScheduleDBRequestForExec, ref en);
                        //Find inserted Schedule info
                        //Get Max pairs of stream name and stream_spd_instance
                        fm = new FileManager();
                        // The new instance is not returned by the insert, so it is read back by
                        // name; the same name is used in the insert and in this query.
                        AddScheduleSqlRequest = GetSchedulesInstanceFromDBMSSQLRequest(ScheduleNameTextBox.Text,
                            this.scheduleLogicUsingAC);
                        AddScheduleDBRequestForExec =
                            SQLRequests.GenerateEventRequest(
                                this.scheduleLogicUsingAC ? SubMsgTypeEnum.GET_SCHEDULE_BY_NAME_FOR_EPM_35 : SubMsgTypeEnum.GET_SCHEDULE_BY_NAME,
                                AddScheduleSqlRequest, MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                new SQLBindInputParameter("scheduleName", "S", ScheduleNameTextBox.Text) });
                        string STOUT = fm.SendDBRequest(AddScheduleDBRequestForExec, ref en);
                        List<Dictionary<string, string>> parsedToCursor =
                            ParseDBAnswerAsCursor(STOUT.Replace("MAX(DEF.INSTANCE)", "INSTANCE"));
                        if (parsedToCursor.Count > 0)
                            scheduleInstance = parsedToCursor[0].Values.Last();
                        // Fails when the insert reported an error, when no instance was found, or
                        // when stream_id is empty; with no error text, a fixed message is returned
                        // instead.
                        if (!(String.IsNullOrEmpty(en) && !String.IsNullOrEmpty(scheduleInstance)) ||
                            String.IsNullOrEmpty(stream_id))
                        {
                            return String.IsNullOrEmpty(en) ? "PACE event was not created." : en;
                        }
                    }
                    else
                    {
                        //Send request for schedule update
                        string UpdateScheduleSqlRequest = UpdateDBSQLRequest(ScheduleContext.Model, stream_id,
                            this.stream_spd_instance.Key, this.scheduleLogicUsingAC);
                        // AC sends enable as the number 1 or 2, while non-AC sends "Y" or "N"
                        // along with the frequency type and the day text.
                        string UpdateScheduleDBRequestForExec =
                                (scheduleLogicUsingAC ? SQLRequests.GenerateEventRequest(SubMsgTypeEnum.UPDATE_JOB_SCHED,
                                UpdateScheduleSqlRequest, MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                new SQLBindInputParameter("user", "S", ZenraRel.GetUser()),
                                new SQLBindInputParameter("scheduleName", "S", ScheduleNameTextBox.Text),
                                new SQLBindInputParameter("scheduleInstance", "I", ScheduleContext.Model.Instance),
                                new SQLBindInputParameter("stream_id", "S", stream_id),
                                new SQLBindInputParameter("startTime", "S",
                                    ScheduleContext.Model.StartTime.ToString("dd-MM-yyyy HH:mm")),
                                new SQLBindInputParameter("stopTime", "S",
                                    ScheduleContext.Model.StopTime.ToString("dd-MM-yyyy HH:mm")),
                                new SQLBindInputParameter("enableParam", "I", ScheduleContext.Model.IsEnabled ? 1 : 2),
                                new SQLBindInputParameter("time_freq_in_seconds", "I",
                                    ScheduleContext.Model.FromTime == 1
                                    ? ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds
                                    : (-1) * ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds),
                                new SQLBindInputParameter("isOnMonday", "I", ScheduleContext.Model.IsOnMonday),
                                new SQLBindInputParameter("isOnTuesday", "I", ScheduleContext.Model.IsOnTuesday),
                                new SQLBindInputParameter("isOnWednesday", "I", ScheduleContext.Model.IsOnWednesday),
                                new SQLBindInputParameter("isOnThursday", "I", ScheduleContext.Model.IsOnThursday),
                                new SQLBindInputParameter("isOnFriday", "I", ScheduleContext.Model.IsOnFriday),
                                new SQLBindInputParameter("isOnSaturday", "I", ScheduleContext.Model.IsOnSaturday),
                                new SQLBindInputParameter("isOnSunday", "I", ScheduleContext.Model.IsOnSunday),
                                new SQLBindInputParameter("allowConcurrentRuns", "I", ScheduleContext.Model.AllowConcurrentRuns)
                                    })

                            : SQLRequests.GenerateEventRequest(SubMsgTypeEnum.UPDATE_JOB_SCHED_IF_EPM_35,
                                UpdateScheduleSqlRequest, MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                new SQLBindInputParameter("stream_name", "S", this.stream_spd_instance.Key),
                                new SQLBindInputParameter("scheduleName", "S", ScheduleContext.Model.ScheduleName),
                                new SQLBindInputParameter("scheduleInstance", "I", ScheduleContext.Model.Instance),
                                new SQLBindInputParameter("stream_id", "S", stream_id),
                                new SQLBindInputParameter("startTime", "S",
                                    ScheduleContext.Model.StartTime.Day.ToString("d2") + "-" +
                                    ScheduleContext.Model.StartTime.Month.ToString("d2") + "-" +
                                    ScheduleContext.Model.StartTime.Year + " " +
                                    ScheduleContext.Model.StartTime.Hour.ToString("d2") + ":" +
                                    ScheduleContext.Model.StartTime.Minute.ToString("d2")),
                                new SQLBindInputParameter("stopTime", "S",
                                    ScheduleContext.Model.StopTime.Day.ToString("d2") + "-" +
                                    ScheduleContext.Model.StopTime.Month.ToString("d2") + "-" +
                                    ScheduleContext.Model.StopTime.Year + " " +
                                    ScheduleContext.Model.StopTime.Hour.ToString("d2") + ":" +
                                    ScheduleContext.Model.StopTime.Minute.ToString("d2")),
                                new SQLBindInputParameter("enableParam", "S",
                                    ScheduleContext.Model.IsEnabled ? "Y" : "N"),
                                new SQLBindInputParameter("time_freq_in_seconds", "I",
                                    ScheduleContext.Model.FromTime == 1
                                    ? ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds
                                    : (-1) * ScheduleContext.Model.EveryTime.TimeOfDay.TotalSeconds),
				new SQLBindInputParameter("runContinuously", "S",
                                        ScheduleContext.Model.RunContinuously ? "C" : "D"),
                                new SQLBindInputParameter("user", "S", ZenraRel.GetUser()),
                                new SQLBindInputParameter("daysParams", "S",
                                    string.IsNullOrEmpty(daysParams) ? "" : "NR=" + daysParams + "~")
                                }));
                        //Invoke sql request to change values in schedule tables
                        fm = new FileManager();
                        string STOUT = "";
                        // Error text is returned through STOUT; an empty STOUT with a known
                        // stream_id counts as success.
                        string out3 = fm.SendDBRequest(UpdateScheduleDBRequestForExec, ref STOUT);
                        //Take schedule Instance
                        scheduleInstance = ScheduleContext.Instance;
                        if (!(String.IsNullOrEmpty(STOUT) && !String.IsNullOrEmpty(stream_id)))
                        {
                            return String.IsNullOrEmpty(STOUT) ? "PACE event was not created." : STOUT;
                        }
                    }

                    #region Diagram
                    //           Diagram for New schedule creation
                    //
                    //           ___________________________    0    ___________________________
                    //          /                                                               \
                    //     +---+    Update Test Plan Config         2      Check if file created     +---+
                    //     |   + . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . +   |
                    //     |       1    |< - - - - - - - - - -                                         |
                    //1    | N |        V                    -              3                4            |  n.-1
                    //     | E |     Create Profile            \\   +---+      Send DB request  +---+   |
                    //     | W |        |< - - - - - - - - - - - -^>| r +. . . . . . . . . . . . . . . + n +   |
                    //     |   |        V                     - //    +---+                      +---+   |
                    //     |   |   Send DB request           -                                      ^    |
                    //     +---+            \________________/__________________________________/         |
                    //     |                                         5                                   |
                    //     |                                       +---+                                 |
                    //     |                        Delete Schedule+   +                                |
                    //     |                                     < | >                                   |
                    //     +---+                                       +---+                             |
                    //
                    // n=4.1
                    //
                    #endregion
                    try
                    {
                        #region Rename Zone TestPlan Rename
                        //We need to remove old schedule from test plan configuration file.
                        if (isRenameTestPlan && (isNewSchedule == false))
                        {
                            // Reads the config file of the currently selected test plan and keeps
                            // every schedule entry except those with the current name; the
                            // filtered copy is queued for upload.
                            FileManager.FileInfo testPlanConfigFile = fm.GetDataFromFile(new FileManager.FileInfo()
                            {
								FileName = "/auto_tester/testsuitesinfo/" + ScheduleContext.TestPlanName + ".cfg"
                            });
                            //Parse Profile as JSON and drop all instances of schedule
                            JObject nextProfile = JObject.Parse(testPlanConfigFile.FileData);
                            JArray schedules = new JArray();

                            JObject pp = JObject.Parse(testPlanConfigFile.FileData);
                            // Entries are compared by the "scheduleName" string, so every entry
                            // with a matching name is removed, not just the first.
                            foreach (JToken scheduleEntry in pp["schedules"] as JArray)
                            {
                                if (((string)scheduleEntry["scheduleName"]) != ScheduleContext.ScheduleName)
                                {
                                    schedules.Add(scheduleEntry);
                                }
                            }


                            pp["schedules"] = schedules;

                            listing.Add(new FileManager.FileInfo()
                            {
                                FileData = pp.ToString(Newtonsoft.Json.Formatting.None),
								FileName = "/auto_tester/testsuitesinfo/" + ScheduleContext.TestPlanName + ".cfg"
                            });
                        }
                        #endregion

                        #region Rename Zone
                        //Save resoult in memory
                        ScheduleContext.RunProfile = ScheduleContext.RunProfile;
                        ScheduleContext.NotificationProfilePath = newNotificationProfilePath;
                        // The config file and profile are rewritten only for a new schedule or
                        // when the name, plan, run profile or notification profile changed; other
                        // edits touch only the database.
                        if (isRenameSchedule | isRenameTestPlan | isChangeRunProfile | isChangeNotificationProfile | isNewSchedule)
                        {
                            //Update File
                            FileManager.FileInfo testPlanConfigFile = fm.GetDataFromFile(new FileManager.FileInfo()
                            {
                                FileName = "/auto_tester/testsuitesinfo/" + ScheduleContext.TestPlanName + ".cfg"
                            });
                            JObject newConfigFile = JObject.Parse(testPlanConfigFile.FileData);
                            // When the plan changed and the file already has a schedules array,
                            // this block is skipped, so only the filtered copy queued above is
                            // uploaded.
                            if ((newConfigFile["schedules"] == null || newConfigFile["schedules"].Type == JTokenType.Null)
                                || isRenameTestPlan == false)
                            {
                                if (newConfigFile["schedules"] == null ||
                                    newConfigFile["schedules"].Type == JTokenType.Null)
                                {
                                    // A missing or null schedules token is replaced with an empty
                                    // array so the entry can be appended.
                                    newConfigFile["schedules"] = new JArray();
                                }
                                //Add new schedule
                                JObject newSchedule = new JObject();
                                // Each entry stores the name, the profile path, the instance from
                                // the database, the run profile path (empty without one) and the
                                // notification path.
                                newSchedule.Add("scheduleName", ScheduleNameTextBox.Text);
                                newSchedule.Add("scheduleProfile",
									"tpe/dynamic/msgcenter/profile/workflows/" + ScheduleNameTextBox.Text + ".profile");
                                newSchedule.Add("scheduleInstance", scheduleInstance);
                                newSchedule.Add("ParameterOverridesProfilePath",
                                    ScheduleContext?.RunProfile?.Path ?? string.Empty);
                                newSchedule.Add("DistributionDefinition", ScheduleContext.NotificationProfilePath);
                                // The Id is added only when the selected notification is a
                                // NotificationProfile; other selected groupings omit the key.
                                if (ScheduleContext.SelectedNotification != null &&
                                    ScheduleContext.SelectedNotification is NotificationProfile)
                                {
                                    newSchedule.Add("NotificationProfileId",
                                        (ScheduleContext.SelectedNotification as NotificationProfile).Id);
                                }

                                // Writing the instance back lets a later save from the same editor
                                // update the right database row.
                                ScheduleContext.Instance = scheduleInstance;
                                // For correct schedule rename
                                if (newConfigFile["schedules"].ToString(Newtonsoft.Json.Formatting.None).Contains("\"scheduleName\":\"" +
                                                                                   ScheduleNameTextBox.Text + "\""))
                                {
                                    JArray schedulesCopy = new JArray(newConfigFile["schedules"] as JArray);
                                    (newConfigFile["schedules"] as JArray).Clear();

                                    foreach (JToken scheduleEntry in schedulesCopy)
                                    {
                                        if (scheduleEntry["scheduleName"].ToString() != ScheduleNameTextBox.Text)
                                        {
                                            (newConfigFile["schedules"] as JArray).Add(scheduleEntry);
                                        }
                                    }
                                }
                                // add schedule
                                (newConfigFile["schedules"] as JArray).Add(newSchedule);

                                // After a rename, entries still carrying the old name are dropped,
                                // so the file keeps one entry for this schedule.
                                if (isRenameSchedule)
                                {
                                    JArray schedulesCopy = new JArray(newConfigFile["schedules"] as JArray);
                                    (newConfigFile["schedules"] as JArray).Clear();

                                    foreach (JToken scheduleEntry in schedulesCopy)
                                    {
                                        if (scheduleEntry["scheduleName"].ToString() != oldScheduleName)
                                        {
                                            (newConfigFile["schedules"] as JArray).Add(scheduleEntry);
                                        }
                                    }
                                }

                                //Update File
                                listing.Add(new FileManager.FileInfo()
                                {
                                    FileData = newConfigFile.ToString(Newtonsoft.Json.Formatting.None),
                                    FileName = "/auto_tester/testsuitesinfo/" + ScheduleContext.TestPlanName + ".cfg"
                                });

                                //Update profile
                                listing.Add(new FileManager.FileInfo()
                                {
                                    FileData = GetScheduleProfile(),
									FileName = "/profile/workflows/" + ScheduleNameTextBox.Text + ".profile"
                                });
                            }
                            //Upload Profile
                            if (listing.Count > 0)
                            {
                                Exception ex;
                                // All queued files are uploaded in one call; a failure rethrows
                                // its exception into the catch below.
                                if (!Utils.SaveByList(listing, out ex, true))
                                {
                                    throw ex;
                                }
                            }
                        }
                        #endregion
                    }
                    catch (Exception exception)
                    {

                        //Delete new schedule profile and request DB resource delete
                        string DelteDbRequet = DeleteDBMSSQLRequest(ScheduleContext.ScheduleName, scheduleInstance,
                            this.scheduleLogicUsingAC);
                        string DelteDbRequetForExec =
                            scheduleLogicUsingAC
                                ? SQLRequests.GenerateEventRequest(SubMsgTypeEnum.DELETE_JOB_SCHED, DelteDbRequet,
                                    MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                    new SQLBindInputParameter("instance", "I", scheduleInstance),
                                    new SQLBindInputParameter("name", "S", ScheduleContext.ScheduleName) })
                                : SQLRequests.GenerateEventRequest(
                                    SubMsgTypeEnum.DELETE_JOB_SCHED_FOR_PX_ENV_OLD_LIKE_EPM_35, DelteDbRequet,
                                    MsgTypeEnum.EVENT, new SQLBindInputParameter[] {
                                    new SQLBindInputParameter("instance", "I", scheduleInstance) });
                        string STOUT2 = "";
                        fm = new FileManager();
                        // Only a schedule this save created is deleted; an edited one stays on the region.
                        string out2 = isNewSchedule ? fm.SendDBRequest(DelteDbRequetForExec, ref STOUT2) : "";
                        // The message is returned as the error text and becomes an exception after
                        // processFunc returns.
                        return exception.Message;
                    }
                    //Finish sucessfully
                    this.saveRequested?.Invoke(ScheduleContext.Model);

                    #region Save old settings
                    // Refreshing the snapshots makes a further save from the same editor compare
                    // against what was just saved, so it is treated as an edit.
                    oldScheduleName = ScheduleContext.ScheduleName;
                    oldTestPlanName = ScheduleContext.TestPlanName;
                    oldNotificationProfilePath = ScheduleContext.NotificationProfilePath;
                    oldRunProfilePath = ScheduleContext.RunProfile?.Path;
                    #endregion

                    return String.Empty;
                };

                if (isErrorInRequestsExecution)
                {
                    errorMessage = processFunc();
                }

                if (String.IsNullOrEmpty(errorMessage))
                {
                    return String.Empty;
                }
                else
                {
                    // Database and upload errors leave as a plain Exception, which
                    // SaveScheduleClick reports as a failed save.
                    throw new Exception(errorMessage);
                }
        }

		private void StartTimeDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Assigns the stop picker's current value back to itself each time the start changes.
			StopTimeDateTime.Value = StopTimeDateTime.Value;
		}

		private void DateTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{

			// Blocks typed characters other than digits and colons in the time fields.
			e.Handled = !IsTextAllowed(e.Text);
		}

		private void ScheduleNameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// The space key is handled at the key-down stage because a space typed into a TextBox
			// does not reach PreviewTextInput, so the character check there would not catch it.
			if (e.Key == Key.Space)
			{
				e.Handled = true;
				BalloonToolTip.Placement = PlacementMode.Bottom;
				BalloonToolTip.IsOpen = true;
			}
		}

        private void ScheduleNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only TextBox senders are handled; the selection length is needed to work out the
            // resulting length.
            if (!(sender is TextBox txtBox)) return;
            if (IsNotAllowedSheduleName(e.Text))
            {
                e.Handled = true;
                BalloonToolTip.PlacementTarget = txtBox;
                BalloonToolTip.Placement = PlacementMode.Bottom;
                BalloonToolTip.IsOpen = true;
            }
            else
            {
                //Check text lenth
                //1 is because we are waiting 1 symbol in text
                if (1 + ScheduleNameTextBox.Text.Length - txtBox.SelectionLength > 100)
                {
                    e.Handled = true;
                    BalloonToolTip.Placement = PlacementMode.Bottom;
                    BalloonToolTip.IsOpen = true;
                }
                else
                {
                    BalloonToolTip.IsOpen = false;
                }
            }
        }

        private void ScheduleNameTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			BalloonToolTip.IsOpen = false;
		}

        /// <summary>
        /// Restriction to paste not allowed symbols
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text pastes are examined; any other data passes through to the default
            // paste.
            var isText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true);
            if (!isText) return;

            var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            var txtBox = sender as TextBox;
            // A paste with a disallowed character, or one that would go past 100 characters, is
            // cancelled and replaced by a cleaned insertion; a valid paste goes through normally.
            if (IsNotAllowedSheduleName(text) || text.Length + ScheduleNameTextBox.Text.Length - txtBox.SelectionLength > 100)
            {
                e.CancelCommand();
                var si = txtBox.SelectionStart;
                var sl = txtBox.SelectionLength;
                //Remowe all not allowed to paste symbols 
                text = Regex.Replace(text, @"[^0-9a-zA-Z_-]+", String.Empty);
                //Limmit paste lenghth
                if (text.Length + ScheduleNameTextBox.Text.Length - txtBox.SelectionLength > 100)
                {
                    // Remove keeps only the first characters that fit. For example, with 95
                    // characters present, nothing selected and "abcd-ef" left after cleaning, 7 +
                    // 95 - 100 = 2 are dropped, leaving "abcd-".
                    text = text.Remove(
                        text.Length - (text.Length + ScheduleNameTextBox.Text.Length - txtBox.SelectionLength - 100));
                }

                // A negative selection start falls back to the caret position; otherwise the
                // selected text is removed first so the cleaned text replaces it, as a normal
                // paste would.
                if (si < 0)
                {
                    si = txtBox.CaretIndex;
                }
                else
                {
                    txtBox.Text = txtBox.Text.Remove(si, sl);
                }

                txtBox.Text = txtBox.Text.Insert(si, text);
                // The caret is placed after the inserted text, and the tooltip then explains why
                // the pasted text was changed.
                txtBox.CaretIndex = si + text.Length;

                BalloonToolTip.PlacementTarget = txtBox;
                BalloonToolTip.Placement = PlacementMode.Bottom;
                BalloonToolTip.IsOpen = true;
            }
            else
            {
                BalloonToolTip.IsOpen = false;
            }
        }

        private void RunContCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning off continuous runs also clears concurrent runs and resets the interval to
            // midnight with FromTime 0, so the saved frequency is 0 seconds.
            this.AllowConcurrentRunsCheckBox.IsChecked = false;
            ScheduleContext.EveryTime = new DateTime();
            ScheduleContext.FromTime = 0;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
		{
		    // Listeners are told before the window closes, so they still run while the editor
		    // exists; nothing is saved.
		    this.closeRequested?.Invoke();
			Window.GetWindow(this).Close();
		}

        /// <summary>
        /// Prevent from paste special symlobs to TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void DateTime_Pasting(object sender, DataObjectPastingEventArgs e)  
		{  
			// String pastes are allowed only when all their characters are digits or colons; any
			// non-string paste is cancelled.
			if (e.DataObject.GetDataPresent(typeof(String)))  
			{  
				String text = (String)e.DataObject.GetData(typeof(String));  
				if (!IsTextAllowed(text))  
				{  
					e.CancelCommand();  
				}  
			}  
			else  
			{  
				e.CancelCommand();  
			}  
		}  
        #endregion
    }
}
