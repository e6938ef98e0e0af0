/*
 * Wraps a Scheduler.Schedule model for a schedule editor. Most properties read and write the model
 * directly, and each model PropertyChanged is raised again under the same name. Test plans arrive
 * from outside, either in the constructor or through the RefreshAvailableTestPlans callback, and
 * the selected plan is matched again by CurrentName whenever the list is replaced. Notification
 * choices combine loaded notification profiles with destination entries. The selection is
 * re-derived from the model's NotificationProfilePath whenever that list is set, and a selected
 * destination is turned into a saved profile when its path is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RegressionTool.Components.Controls.CustomComboBox;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms;
using RegressionTool.Components.NotificationProfilesForms.Models;
using RegressionTool.Components.NotificationProfilesForms.ViewModels;
using RegressionTool.Commands;
using RegressionTool.Editors.TestSuites;
using System.ComponentModel;

namespace RegressionTool.Components.Scheduler {
  public class Schedule_VM : RegressionTool.Components.Helpers.NotifyPropertyChangedHelper {

    /// <summary>
    /// The selected plan object. The model stores only its name, so this reference is rebuilt by
    /// name from AvailableTestPlans.
    /// </summary>
    private TestSuiteModel _TestPlan;
    private RunProfileRecord _RunProfile;

    /// <summary>
    /// Set by the owner to load plans. It receives a callback to invoke with the loaded list, and
    /// RefreshTestPlans passes UpdateTestPlans as that callback.
    /// </summary>
    public Action<Action<IEnumerable<TestSuiteModel>>> RefreshAvailableTestPlans { get; set; }

    #region public Properties
    public Scheduler.Schedule Model { get; private set; }

    /// <summary>
    /// These pass-through properties raise no notification themselves; change notices come from the
    /// model's PropertyChanged, which the constructor forwards.
    /// </summary>
    public string ScheduleName { get { return Model.ScheduleName; } set { Model.ScheduleName = value; } }


    public string TestPlanName { get { return Model.TestPlanName; } set { Model.TestPlanName = value; } }
    public bool IsEnabled { get { return Model.IsEnabled; } set { Model.IsEnabled = value; } }
    public string RecurrencePattern { get { return Model.RecurrencePattern; } }
    public bool? IsOnAllDays { get { return Model.IsOnAllDays; } set { Model.IsOnAllDays = value; } }
    public bool IsOnMonday { get { return Model.IsOnMonday; } set { Model.IsOnMonday = value; } }
    public bool IsOnTuesday { get { return Model.IsOnTuesday; } set { Model.IsOnTuesday = value; } }
    public bool IsOnWednesday { get { return Model.IsOnWednesday; } set { Model.IsOnWednesday = value; } }
    public bool IsOnThursday { get { return Model.IsOnThursday; } set { Model.IsOnThursday = value; } }
    public bool IsOnFriday { get { return Model.IsOnFriday; } set { Model.IsOnFriday = value; } }
    public bool IsOnSaturday { get { return Model.IsOnSaturday; } set { Model.IsOnSaturday = value; } }
    public bool IsOnSunday { get { return Model.IsOnSunday; } set { Model.IsOnSunday = value; } }
    public DateTime StartTime { get { return Model.StartTime; } set { Model.StartTime = value; } }
    public DateTime StopTime { get { return Model.StopTime; } set { Model.StopTime = value; } }
    public DateTime EveryTime { get { return Model.EveryTime; } set { Model.EveryTime = value; } }
    public int FromTime { get { return Model.FromTime; } set { Model.FromTime = value; } }
    public string Instance { get { return Model.Instance; } set { Model.Instance = value; } }
    public bool AllowConcurrentRuns { get { return Model.AllowConcurrentRuns; } set { Model.AllowConcurrentRuns = value; } }

    public string NotificationProfilePath { get { return Model.NotificationProfilePath; } set { Model.NotificationProfilePath = value; } }

    public RunProfileRecord RunProfile { get { return Model.RunProfile; } set { Model.RunProfile = value; } }

    private IEnumerable<TestSuiteModel> _AvailableTestPlans;

    public IEnumerable<TestSuiteModel> AvailableTestPlans {
      get {
        return  _AvailableTestPlans;
      }
      set {
        // Captured before the list is replaced so the selection can be carried over by CurrentName
        // rather than by reference. For example, if 'Nightly' is selected and the list is
        // reloaded, the new list's 'Nightly' entry becomes TestPlan, or null if that entry is
        // absent.
        var prevTestPlan = _TestPlan;
        _AvailableTestPlans = value;
        NotifyPropertyChanged("AvailableTestPlans");
        // With no previous selection nothing is chosen here; the constructor does its own lookup
        // by name for that case.
        if (prevTestPlan != null) {
          if (_AvailableTestPlans != null) {
            TestPlan = _AvailableTestPlans.FirstOrDefault(x => x.CurrentName == prevTestPlan.CurrentName);
          } else {
            // A null list clears the selection, which also blanks Model.TestPlanName through the
            // TestPlan setter.
            TestPlan = null;
          }
        }
      }
    }

    public TestSuiteModel TestPlan {
      get {
        return _TestPlan ;
      }
      set {
        _TestPlan = value;
        // Keeps the model's stored name in step with the selection. Clearing the plan writes an
        // empty string, not null.
        Model.TestPlanName = _TestPlan != null ? _TestPlan.CurrentName : String.Empty;
        NotifyPropertyChanged("TestPlan");
        // Run profiles come from the selected plan, so both derived properties change with it.
        NotifyPropertyChanged("AvailableRunProfiles");
        NotifyPropertyChanged("IsAvailableProfilesNotEmpty");
      }
    }

    private bool _IsAvailableTestPlansLoading;

    public bool IsAvailableTestPlansLoading {
      get { return _IsAvailableTestPlansLoading; }
      set {
        _IsAvailableTestPlansLoading = value;
        NotifyPropertyChanged("IsAvailableTestPlansLoading");
      }
    }

    /// <summary>
    /// Null when no plan is selected or the plan has no profile list. IsAvailableProfilesNotEmpty
    /// is then false, because null == true does not hold.
    /// </summary>
    public IEnumerable<RunProfileRecord> AvailableRunProfiles => _TestPlan?.RunProfiles;
    public bool IsAvailableProfilesNotEmpty => AvailableRunProfiles?.Any() == true;

    private bool _IsRunProfilesLoading;
    public bool IsRunProfilesLoading {
      get { return _IsRunProfilesLoading; }
      set {
        _IsRunProfilesLoading = value;
        NotifyPropertyChanged("IsRunProfilesLoading");
      }
    }

    public bool IsLoadingNotificationProfiles { get; private set; } = false;

    private bool _IsRefreshNotificationProfilesEnabled;
    public bool IsRefreshNotificationProfilesEnabled {
      get { return _IsRefreshNotificationProfilesEnabled; }
      set {
        _IsRefreshNotificationProfilesEnabled = value;
        NotifyPropertyChanged("IsRefreshNotificationProfilesEnabled");
      }
    }

    private bool _IsNotificationProfilesEnabled;
    public bool IsNotificationProfilesEnabled {
      get { return _IsNotificationProfilesEnabled; }
      set {
        _IsNotificationProfilesEnabled = value;
        NotifyPropertyChanged("IsNotificationProfilesEnabled");
      }
    }

    private IEnumerable<IGrouping> _AvailableDestinationsAndProfiles;

    public IEnumerable<IGrouping> AvailableDestinationsAndProfiles {
      get { return _AvailableDestinationsAndProfiles; }
      set {
        // OrderByDescending becomes the primary key and LINQ sorting is stable, so items are
        // grouped by GroupName descending with DisplayText ascending inside each group. For
        // example, all 'B' group items come before all 'A' group items. The query is deferred and
        // sorts again on each enumeration.
        _AvailableDestinationsAndProfiles = value?.OrderBy((x) => x.DisplayText).OrderByDescending(x => x.GroupName);
        NotifyPropertyChanged("AvailableDestinationsAndProfiles");

        if (_AvailableDestinationsAndProfiles != null) {
          // Setting the list replaces the current selection with the profile matching the model's
          // NotificationProfilePath, or with null. Code that wants a different selection must set
          // it after assigning the list.
          SelectedNotification = GetNotificationProfile();
        }
      }
    }
    private IGrouping _SelectedNotification;
    public IGrouping SelectedNotification {
      get { return _SelectedNotification; }
      set {
        _SelectedNotification = value;
        NotifyPropertyChanged("SelectedNotification");
        NotifyPropertyChanged("IsSelectedDestination");
      }
    }

    /// <summary>
    /// True only when a destination entry, not a profile, is selected; it is raised together with
    /// SelectedNotification.
    /// </summary>
    public bool IsSelectedDestination => SelectedNotification is DestinationEntry;

    public bool IsReportDistributionSupported { get { return GlobalConfigs.toolbarInfo.IsSupportReportDistribution; } }

    private DistributionType _SelectedDistibutionType;
    public DistributionType SelectedDistibutionType {
      get { return _SelectedDistibutionType; }
      set {
        _SelectedDistibutionType = value;
        NotifyPropertyChanged("SelectedDistibutionType");

      }
    }
    #endregion

    #region Commands
    private RelayCommand _CreateNewNotificationProfileCommand;
    public RelayCommand CreateNewNotificationProfileCommand {
      get {
        // Each command is created on first access and cached.
        return _CreateNewNotificationProfileCommand ?? (_CreateNewNotificationProfileCommand = new RelayCommand((obj) => {
          CreateNotificationProfile();
        }));
      }
    }

    private RelayCommand _RefreshAvailableNotificationProfilesCmd;
    public RelayCommand RefreshAvailableNotificationProfilesCmd {
      get {
        return _RefreshAvailableNotificationProfilesCmd ?? (_RefreshAvailableNotificationProfilesCmd = new RelayCommand((obj) => {
          RefreshNotificationProfiles();
        }));
      }
    }

    private RelayCommand _RefreshAvailableRunProfilesCmd;
    public RelayCommand RefreshAvailableRunProfilesCmd {
      get {
        return _RefreshAvailableRunProfilesCmd ?? (_RefreshAvailableRunProfilesCmd = new RelayCommand((obj) => {
        }));
      }
    }

    private RelayCommand _RefreshAvailableTestPlansCmd;
    public RelayCommand RefreshAvailableTestPlansCmd {
      get {
        return _RefreshAvailableTestPlansCmd ?? (_RefreshAvailableTestPlansCmd = new RelayCommand((obj) => {
          RefreshTestPlans();
        }));
      }
    }

    public Schedule_VM(IEnumerable<TestSuiteModel> testPlans) : this(new Scheduler.Schedule(), testPlans) { }

    #endregion

    /// <summary>
    /// The model must not be null. The test plans are null while they are still loading: the plan
    /// is then left unselected and the schedule keeps its test plan name.
    /// </summary>
    public Schedule_VM(Scheduler.Schedule model, IEnumerable<TestSuiteModel> testPlans) {
      if (model == null)
        throw new System.ArgumentNullException("model");

      Model = model;
      GlobalConfigs.toolbarInfo.Details.NotificationModel_Changed +=(x)=> {
        NotifyPropertyChanged("AvailableNotificationProfiles");
      };
      // Forwards model changes so bindings on the pass-through properties update under the same
      // names.
      Model.PropertyChanged += (s, e) =>
      {
        NotifyPropertyChanged(e.PropertyName);
      };
      // Assigned while no plan is selected, so the setter only stores the list; the next line
      // selects the plan by the model's TestPlanName.
      AvailableTestPlans = testPlans;
      if (AvailableTestPlans != null)
        TestPlan = AvailableTestPlans.FirstOrDefault(x => x.CurrentName == TestPlanName);
      // Replaces the stored run profile with the instance, matched by Path, from the selected
      // plan's own list. With no selected plan or no match it becomes null.
      if (Model.RunProfile != null) RunProfile = TestPlan?.RunProfiles?.FirstOrDefault(x => x.Path == Model.RunProfile.Path);
      SelectedNotification = GetNotificationProfile();
    }

    public void RefreshTestPlans() {
      IsAvailableTestPlansLoading = true;

      // The loading flag stays true until the supplied delegate calls UpdateTestPlans, which may
      // happen later.
      RefreshAvailableTestPlans?.Invoke(UpdateTestPlans);
    }

    void UpdateTestPlans(IEnumerable<TestSuiteModel> availableTestPlans) {
      AvailableTestPlans = availableTestPlans;
      IsAvailableTestPlansLoading = false;
    }

    public void RefreshNotificationProfiles() {
      // The previous selection is kept here because assigning the list below resets
      // SelectedNotification from the model's path.
      var prev = SelectedNotification;
      // The list built next reads the profiles and entries loaded at this moment; a null source
      // contributes an empty part.
      GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();
      AvailableDestinationsAndProfiles = (GlobalConfigs.toolbarInfo.Details.NotificationModel?.Profiles ?? Enumerable.Empty<IGrouping>())
          .Concat(GlobalConfigs.toolbarInfo.Details.DestinationManager?.Entries ?? Enumerable.Empty<IGrouping>());
      // Restores the prior choice when an equal item exists, taking the list's own instance.
      if (prev != null && AvailableDestinationsAndProfiles.Contains(prev))
        SelectedNotification = (AvailableDestinationsAndProfiles.First(x => x.Equals(prev)));
    }
    public NotificationProfile GetNotificationProfile() {
      if (!string.IsNullOrEmpty(NotificationProfilePath) && AvailableDestinationsAndProfiles != null) {
        // Profile ids are the stored path's file name without folder or extension, e.g.
        // 'profiles/abc.xml' gives 'abc'. Destination entries are filtered out, so a destination
        // is never chosen here.
        var notificationProfileId = Path.GetFileNameWithoutExtension(NotificationProfilePath);

        IEnumerable<NotificationProfile> notifications = AvailableDestinationsAndProfiles.Where((x) => x is NotificationProfile).Select((x) => x as NotificationProfile);
        return notifications.Where(x => x.Id == notificationProfileId).FirstOrDefault();
      } else
        return null;
    }

    public string GetNotificationProfilePath() {
      if (SelectedNotification != null) {
        // A destination has no profile file, so it is converted into a non-adhoc profile using the
        // chosen distribution type, saved, and selected in its place; calling this method
        // therefore changes SelectedNotification.
        if (SelectedNotification is DestinationEntry) {
          DestinationEntry destination = SelectedNotification as DestinationEntry;
          NotificationProfile profile = NotificationsModel.CreateNotificationProfileFromDestination(destination, SelectedDistibutionType);
          profile.IsAdhoc = false;
          profile.UserDescription = ScheduleName + " - " + destination.UserDescription;
          string savedProfilePath = NotificationsModel.SaveProfile(profile);
          GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();
          // The list is set before the selection because its setter resets SelectedNotification;
          // the new profile then replaces that reset value.
          AvailableDestinationsAndProfiles = AvailableDestinationsAndProfiles.Concat(new[] { profile });
          SelectedNotification = profile;
        }

        if (SelectedNotification is NotificationProfile) {
          NotificationProfile profile = SelectedNotification as NotificationProfile;
          return profile.ProfileFilePath;
        }
      }
      // Returned when nothing is selected.
      return string.Empty;
    }

    public void CreateNotificationProfile() {
      NotificationProfile_VM profile_VM = new NotificationProfile_VM();
      // Runs when the editor is applied. The save is handed to a background helper, and the
      // profile is appended before it is selected because the list setter resets the selection.
      profile_VM.Apply += (vm) => {
        vm.IsAdhoc = false;
        Utils.ExecuteActionInBackground(() => {
          NotificationsModel.SaveProfileOnRegion(vm.Model);
        }, "Saving created notification profile...");
        AvailableDestinationsAndProfiles = AvailableDestinationsAndProfiles.Concat(new[] { vm.Model });
        SelectedNotification = vm.Model;
        profile_VM?.Close();
      };

      AdhocProfileView adhocProperties_View = new AdhocProfileView(profile_VM);
      adhocProperties_View.ShowIsAdhoc = false;

      var wnd = new WindowOptions() { Title = "Notification Profile Editor" };
      DialogService.ShowDialog(adhocProperties_View, wnd);
    }

    /// <summary>
    /// Throws WarningException when a destination and the distribution type do not fit: EMAIL
    /// rejects DETAILED_REPORT, and FTP or SFTP reject SUMMARY. Profiles, other destination types
    /// and other combinations pass, and callers must catch the exception to show its message.
    /// </summary>
    public void CheckReportType() {
      if (SelectedNotification is DestinationEntry) {
        DestinationEntry entry = SelectedNotification as DestinationEntry;
        switch (entry.Type) {
          case RegressionTool.Components.Forms.DestinationManagerForms.Models.DestinationType.EMAIL:
            if (SelectedDistibutionType == DistributionType.DETAILED_REPORT) {
              throw new WarningException("'Detailed report' can not be sent to EMAIL destination.");
            }
            break;
          case RegressionTool.Components.Forms.DestinationManagerForms.Models.DestinationType.SFTP:
          case RegressionTool.Components.Forms.DestinationManagerForms.Models.DestinationType.FTP:
            if (SelectedDistibutionType == DistributionType.SUMMARY) {
              throw new WarningException("'Status' can not be sent to FTP/SFTP destinations.");
            }
            break;
        }
      }
    }
  }
}
