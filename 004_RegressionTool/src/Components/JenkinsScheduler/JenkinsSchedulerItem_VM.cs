/*
 * Edits one scheduled item through a JenkinsSchedulerItem model. Name, Jira link, notification
 * path, cron and regions pass straight through to the model, and each model PropertyChanged is
 * relayed under the same name. Test plan, run profile, region ticks and notification target are
 * held here and written into the model only when Apply runs. Apply runs in a fixed order: check
 * the report type, write the selections into the model, validate, hand the model to the Apply
 * callback, then Close. TestPlanItem is a small plan record whose equality depends on its name
 * alone.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Controls.CustomComboBox;
using RegressionTool.Components.Controls.CustomContextMenu;
using RegressionTool.Components.Forms.DestinationManagerForms;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms;
using RegressionTool.Components.NotificationProfilesForms.Models;
using RegressionTool.Components.NotificationProfilesForms.ViewModels;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RegressionTool.Components.JenkinsScheduler
{
    public class JenkinsSchedulerItem_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Apply receives the model only after validation succeeds. Close runs after a successful
        /// apply and from CloseCommand. Both are null-checked, so either can be left unset.
        /// </summary>
        public Action<JenkinsSchedulerItem> Apply { get; set; }
        public Action Close { get; set; }
        public JenkinsSchedulerItem Model { get; }

        public IEnumerable<RegionItem> AvailableRegionItems
        {
            get => Model.AvailableRegionItems;
        }

        public string Name
        {
            get { return Model.Name; }
            set { Model.Name = value; }
        }

        public JiraLink JiraItem
        {
            get { return Model.JiraItem; }
            set { Model.JiraItem = value; }
        }

        TestPlanItem _SelectedTestPlan;
        /// <summary>
        /// A non-null plan copies its name into the model and replaces the Jira link and the run
        /// profile list. Null empties the profile list and clears the Jira link but leaves
        /// Model.TestPlanName as it was. SelectedRunProfile is not reset here, so it can point at a
        /// profile missing from the new list.
        /// </summary>
        public TestPlanItem SelectedTestPlan
        {
            get { return _SelectedTestPlan; }
            set
            {
                _SelectedTestPlan = value;

                if (value != null)
                {
                    Model.TestPlanName = value.Name;
                    JiraItem = value.JiraLink;
                    AvailableRunProfiles = value.RunProfiles;
                }
                else
                {
                    AvailableRunProfiles = Enumerable.Empty<RunProfileRecord>();
                    JiraItem = null;
                }

                NotifyPropertyChanged("SelectedTestPlan");
            }
        }

        public IEnumerable<string> Regions
        {
            get => Model.Regions;
        }

        public CronExpression Cron
        {
            get => Model.Cron;
        }

        public string NotificationProfilePath
        {
            get { return Model.NotificationProfilePath; }
            set { Model.NotificationProfilePath = value; }
        }

        public String NotificationProfileId
        {
            get => Model.NotificationProfileId;
        }

        /// <summary>
        /// Stays null until RefreshAvailableRegions succeeds. ApplyModel and
        /// BuildAvailableRegionItems treat null as "regions not loaded yet".
        /// </summary>
        public List<RegionItem_VM> AvailableRegions { get; private set; }

        public string Regions_DisplayText
        {
            // Puts one region on each line. It updates because the constructor's handler raises it
            // whenever the model reports "Regions".
            get => Model.Regions != null ? String.Join(Environment.NewLine, Model.Regions) : String.Empty;
        }

        public bool IsNew { get; private set; } = false;
        public string ApplyButton_Label { get => IsNew ? "Add" : "Save"; }

        /// <summary>
        /// Starts as an empty sequence rather than null.
        /// </summary>
        private IEnumerable<TestPlanItem> _AvailableTestPlans = Enumerable.Empty<TestPlanItem>();
        public IEnumerable<TestPlanItem> AvailableTestPlans
        {
            get { return _AvailableTestPlans; }
            set
            {
                _AvailableTestPlans = value;
                NotifyPropertyChanged("AvailableTestPlans");
            }
        }

        private IEnumerable<RunProfileRecord> _AvailableRunProfiles = Enumerable.Empty<RunProfileRecord>();
        public IEnumerable<RunProfileRecord> AvailableRunProfiles
        {
            get { return _AvailableRunProfiles; }
            set
            {
                _AvailableRunProfiles = value;
                NotifyPropertyChanged("AvailableRunProfiles");
            }
        }

        RunProfileRecord _SelectedRunProfile = null;
        public RunProfileRecord SelectedRunProfile
        {
            get { return _SelectedRunProfile; }
            set
            {
                _SelectedRunProfile = value;
                // A null selection stores an empty string, which the constructor reads as "no run
                // profile".
                Model.RunProfilePath = value != null ? value.Path : String.Empty;
                NotifyPropertyChanged("SelectedRunProfile");
            }
        }

        public ObservableCollection<ExtendedMenuItemModel> MenuItems { get; set; }

        RelayCommand<RegionItem_VM> _EditRegionRecord;
        public RelayCommand<RegionItem_VM> EditRegionRecordCommand
        {
            get
            {
                // Each command is created on first access and then cached, so bindings always get
                // the same instance. Nothing is read back here after ShowDialog returns.
                return _EditRegionRecord ?? (_EditRegionRecord = new RelayCommand<RegionItem_VM>((item) =>
                {
                    var control = new JenkinsRegionView(item);

                    var options = new WindowOptions()
                    {
                        Title = "Jenkins Region",
                    };

                    RegressionTool.Components.Helpers.DialogService.ShowDialog(control, options);
                }));
            }
        }

        RelayCommand _AddNewRegion;
        public RelayCommand AddNewRegionCommand
        {
            get
            {
                // This command does not rebuild AvailableRegions afterwards;
                // RefreshAvailableRegionsCommand does that.
                return _AddNewRegion ?? (_AddNewRegion = new RelayCommand((obj) =>
                {
                    var control = new JenkinsRegionView();

                    var options = new WindowOptions()
                    {
                        Title = "Jenkins Region",
                    };

                    RegressionTool.Components.Helpers.DialogService.ShowDialog(control, options);
                }));
            }
        }

        RelayCommand _ApplyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                return _ApplyCommand ?? (_ApplyCommand = new RelayCommand((obj) =>
                {
                    ApplyMethod();
                }));
            }
        }

        RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand ?? (_CloseCommand = new RelayCommand((obj) =>
                {
                    Close?.Invoke();
                }));
            }
        }

        RelayCommand _RefreshAvailableRegionsCommand;
        public RelayCommand RefreshAvailableRegionsCommand
        {
            get
            {
                return _RefreshAvailableRegionsCommand ?? (_RefreshAvailableRegionsCommand = new RelayCommand((obj) =>
                {
                    RefreshAvailableRegions();
                }));
            }
        }

        RelayCommand _RefreshAvailableTestPlansCommand;
        public RelayCommand RefreshAvailableTestPlansCommand
        {
            get
            {
                return _RefreshAvailableTestPlansCommand ?? (_RefreshAvailableTestPlansCommand = new RelayCommand((obj) =>
                {
                    RefreshAvailableTestPlans();
                }));
            }
        }

        /// <summary>
        /// Leaves Model null and attaches no handlers, so members that read Model need one of the
        /// other constructors.
        /// </summary>
        public JenkinsSchedulerItem_VM() { }

        /// <summary>
        /// The chained constructor runs first and wires the new model. IsNew is set afterwards,
        /// which makes the apply button read "Add" instead of "Save".
        /// </summary>
        public JenkinsSchedulerItem_VM(JenkinsScheduler scheduler) : this(new JenkinsSchedulerItem(scheduler))
        {
            IsNew = true;
        }

        public JenkinsSchedulerItem_VM(JenkinsSchedulerItem model)
        {
            Model = model;
            // Relaying under the same name keeps bindings on the pass-through properties current.
            // "Regions" also triggers Regions_DisplayText, which derives from it.
            Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);

                if (e.PropertyName == "Regions")
                {
                    NotifyPropertyChanged("Regions_DisplayText");
                }
            };

            // The run profile has to exist before the test plan is set, because the
            // SelectedTestPlan setter replaces AvailableRunProfiles with the plan's list. Example:
            // RunProfilePath "p" gives one record, the plan gets [that record], and the combo list
            // then holds it. With an empty path the plan gets null, and AvailableRunProfiles
            // becomes null.
            if (!String.IsNullOrEmpty(Model.RunProfilePath))
            {
                SelectedRunProfile = new RunProfileRecord(Model.RunProfilePath, false);
            }
            SelectedTestPlan = new TestPlanItem(model.TestPlanName, model.JiraItem, SelectedRunProfile != null ? new[] { SelectedRunProfile } : null);

            // Seeds the list with only the stored plan so it shows as selected before
            // RefreshAvailableTestPlans runs. Because TestPlanItem compares by name, a reloaded
            // plan with the same name equals this seed.
            AvailableTestPlans = new[] { SelectedTestPlan };
            // Profiles come first, then destination entries, and a null source counts as empty.
            // The property setter then re-sorts the combined list.
            AvailableDestinationsAndProfiles = (GlobalConfigs.toolbarInfo.Details.NotificationModel?.Profiles ?? Enumerable.Empty<IGrouping>()).Concat(GlobalConfigs.toolbarInfo.Details.DestinationManager?.Entries ?? Enumerable.Empty<IGrouping>());
            // Has to follow the previous line, because the lookup searches that list. It yields
            // null when the id is empty or not found.
            SelectedNotification = GetNotificationProfile();
        }

        /// <summary>
        /// CheckReportType runs before ApplyModel so that a bad destination and type pair is
        /// rejected before GetNotificationProfilePath saves a new profile. If validation fails, the
        /// model already holds the new selections, but Apply and Close are skipped.
        /// </summary>
        private void ApplyMethod()
        {
            try
            {
                CheckReportType();

                ApplyModel();

                string error = Model.IsValid();
                // Any non-empty validation message becomes an Exception, which takes the error
                // path below rather than the warning path.
                if (!String.IsNullOrEmpty(error)) { throw new Exception(error); }

                Apply?.Invoke(Model);

                Close?.Invoke();
            }
            catch (WarningException e)
            {
                DialogService.ReportWarning("Failed to apply changes", e);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to apply changes", ex);
            }
        }

        /// <summary>
        /// The notification is resolved first because it may create and save a profile. Only
        /// regions ticked in the editor are kept, by name; until the regions are loaded the
        /// stored ones stay.
        /// </summary>
        private void ApplyModel()
        {
            Model.NotificationProfilePath = GetNotificationProfilePath();
            if (AvailableRegions != null)
                Model.Regions = AvailableRegions.Where(x => x.IsSelected).Select(x => x.Name);
        }

        /// <summary>
        /// On the first load, ticks come from the model's stored Regions. On later loads, the
        /// current ticks in AvailableRegions carry over. Names match ignoring case: stored "EU"
        /// ticks a loaded "eu". Ticked names missing from the new load are dropped, and newly seen
        /// names start unticked.
        /// </summary>
        private List<RegionItem_VM> BuildAvailableRegionItems()
        {
            var list = new List<RegionItem_VM>();

            bool isSelected;
            // A null source list gives an empty result rather than null.
            if (AvailableRegionItems != null)
            {
                foreach (var item in AvailableRegionItems)
                {
                    if (AvailableRegions == null)
                    {
                        isSelected = Regions != null && Regions.Any(x => x.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                    }
                    else
                    {
                        isSelected = AvailableRegions.Any(x => x.IsSelected && x.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                    }

                    list.Add(new RegionItem_VM(item, isSelected));
                }
            }

            return list;
        }

        public void RefreshAvailableTestPlans()
        {
            // Only test suites that have a Jira link are offered, each wrapped as a TestPlanItem.
            AvailableTestPlans = Utils.LoadAvailableTestPlansNew().Where(x => x.JiraLink != null).Select(x => new TestPlanItem(x));
        }

        public void RefreshAvailableRegions()
        {
            // The list is rebuilt only when the background load returns true; otherwise the
            // previous AvailableRegions and its ticks stay.
            if (Utils.ExecuteActionInBackground(() => Model.LoadAvailableRegions(),
                                                "Loading list of available regions...", "Loading"))
            {
                AvailableRegions = BuildAvailableRegionItems();
                // AvailableRegions has a plain private setter, so the change is raised here by
                // hand.
                NotifyPropertyChanged("AvailableRegions");
            }
        }

        #region Added for notifications support

        RelayCommand _CreateNewNotificationProfileCommand;
        public RelayCommand CreateNewNotificationProfileCommand
        {
            get
            {
                return _CreateNewNotificationProfileCommand ?? (_CreateNewNotificationProfileCommand = new RelayCommand((obj) =>
                {
                    CreateNotificationProfile();
                }));
            }
        }

        RelayCommand _RefreshAvailablrNotificationsList;
        public RelayCommand RefreshAvailablrNotificationsList
        {
            get
            {
                return _RefreshAvailablrNotificationsList ?? (_RefreshAvailablrNotificationsList = new RelayCommand((obj) =>
                {
                    ReloadAvailableNotifications();
                }));
            }
        }

        bool _IsRefreshNotificationProfilesEnabled = true;
        public bool IsRefreshNotificationProfilesEnabled
        {
            get
            {
                return _IsRefreshNotificationProfilesEnabled;
            }
            set
            {
                _IsRefreshNotificationProfilesEnabled = value;
                NotifyPropertyChanged("IsRefreshNotificationProfilesEnabled");
            }
        }

        bool _IsNotificationProfilesEnabled = true;
        public bool IsNotificationProfilesEnabled
        {
            get
            {
                return _IsNotificationProfilesEnabled;
            }
            set
            {
                _IsNotificationProfilesEnabled = value;
                NotifyPropertyChanged("IsNotificationProfilesEnabled");
            }
        }

        public bool IsLoadingNotificationProfiles { get; private set; } = false;

        IEnumerable<IGrouping> _AvailableDestinationsAndProfiles;
        public IEnumerable<IGrouping> AvailableDestinationsAndProfiles
        {
            get
            {
                return _AvailableDestinationsAndProfiles;
            }
            set
            {
                // LINQ OrderBy is stable, so the later OrderByDescending groups entries by
                // GroupName, descending, and keeps DisplayText ascending within each group.
                // Example: groups "Profiles" and "Destinations" come out with "Profiles" first,
                // each sorted alphabetically by DisplayText.
                _AvailableDestinationsAndProfiles = value != null ? value.OrderBy(x => x.DisplayText).OrderByDescending(x => x.GroupName) : null;
                NotifyPropertyChanged("AvailableDestinationsAndProfiles");
            }
        }

        IGrouping _SelectedNotification;
        public IGrouping SelectedNotification
        {
            get
            {
                return _SelectedNotification;
            }
            set
            {
                _SelectedNotification = value;
                NotifyPropertyChanged("SelectedNotification");
                // IsSelectedDestination is derived from the selection, so it is raised together
                // with it.
                NotifyPropertyChanged("IsSelectedDestination");
            }
        }

        public bool IsSelectedDestination
        {
            // True only for a DestinationEntry; a NotificationProfile or null gives false.
            get => SelectedNotification is DestinationEntry;
        }

        public bool IsReportDistributionSupported
        {
            // Read straight from global config each time, and no change is ever raised for it.
            get => GlobalConfigs.toolbarInfo.IsSupportReportDistribution;
        }

        DistributionType _SelectedDistibutionType;
        public DistributionType SelectedDistibutionType
        {
            get
            {
                return _SelectedDistibutionType;
            }
            set
            {
                _SelectedDistibutionType = value;
                NotifyPropertyChanged("SelectedDistibutionType");
            }
        }

        /// <summary>
        /// This function selects a Notification Profile from the IEnumerable<IGrouping> by id if is not empty,
        /// </summary>
        /// <returns>NotificationProfile or null</returns>
        public NotificationProfile GetNotificationProfile()
        {
            if (!String.IsNullOrEmpty(NotificationProfileId))
            {
                if (AvailableDestinationsAndProfiles != null)
                {
                    // Entries of other types, such as destinations, are filtered out before
                    // matching by id.
                    IEnumerable<NotificationProfile> profiles = AvailableDestinationsAndProfiles.Where(x => x is NotificationProfile).Select(x => x as NotificationProfile);
                    // If ids repeat, the first match in the sorted list wins.
                    if (profiles.Any(x => x.Id == NotificationProfileId)) return profiles.First(x => x.Id == NotificationProfileId);
                }
            }

            return null;
        }

        /// <summary>
        /// This function gets full notification profile path
        /// </summary>
        /// <returns>Profile file path or empty string</returns>
        public string GetNotificationProfilePath()
        {
            if(SelectedNotification != null)
            {
                if(SelectedNotification is DestinationEntry)
                {
                    DestinationEntry dest = SelectedNotification as DestinationEntry;
                    NotificationProfile nProfile = NotificationsModel.CreateNotificationProfileFromDestination(dest, SelectedDistibutionType);
                    nProfile.IsAdhoc = false;
                    nProfile.UserDescription = Name + " - " + dest.UserDescription;

                    string filePath = NotificationsModel.SaveProfile(nProfile);

                    // The local list is extended directly with the new profile rather than re-read
                    // from GlobalConfigs.
                    GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();

                    AvailableDestinationsAndProfiles = AvailableDestinationsAndProfiles.Concat(new NotificationProfile[] { nProfile });

                    SelectedNotification = nProfile;
                }
                // This is a separate if, not an else, so it returns the path both for a profile
                // chosen in the list and for one just converted from a destination.
                if (SelectedNotification is NotificationProfile)
                {
                    NotificationProfile profile = SelectedNotification as NotificationProfile;
                    return profile.ProfileFilePath;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Opens the profile editor. Its Apply handler marks the profile non-adhoc, saves it on the
        /// region through a background action, appends it to the list, selects it, then closes the
        /// editor.
        /// </summary>
        public void CreateNotificationProfile()
        {
            var profile_VM = new NotificationProfile_VM();

            profile_VM.Apply += (vm) =>
            {
                NotificationProfile nProfile = vm.Model;

                vm.IsAdhoc = false;
                Utils.ExecuteActionInBackground(() => NotificationsModel.SaveProfileOnRegion(nProfile), "Saving created notification profile...", "Loading", null, null, true);

                AvailableDestinationsAndProfiles = AvailableDestinationsAndProfiles.Concat(new NotificationProfile[] { nProfile });

                SelectedNotification = nProfile;

                profile_VM?.Close();
            };

            var control = new AdhocProfileView(profile_VM);

            // Hides the ad hoc toggle; the Apply handler sets IsAdhoc to false in any case.
            control.ShowIsAdhoc = false;

            var options = new WindowOptions()
            {
                Title = "Notification Profile Editor",
            };

            DialogService.ShowDialog(control, options);
        }

        public void ReloadAvailableNotifications()
        {
            // The current selection is kept so it can be restored after the list is rebuilt.
            var prev = SelectedNotification;
            GlobalConfigs.toolbarInfo.Details.RefreshDestinationsAndNotificationProfilesInBackground();

            // Builds the list the same way as the constructor, so either source being null counts
            // as empty.
            AvailableDestinationsAndProfiles = (GlobalConfigs.toolbarInfo.Details.NotificationModel?.Profiles ?? Enumerable.Empty<IGrouping>()).Concat(GlobalConfigs.toolbarInfo.Details.DestinationManager?.Entries ?? Enumerable.Empty<IGrouping>());

            // Matching relies on the Equals of the concrete entry types. If no match is found,
            // SelectedNotification keeps the old object even though it is no longer in the list.
            if (prev != null && AvailableDestinationsAndProfiles.Contains(prev))
            {
                // Selects the instance from the new list rather than keeping the previous object.
                SelectedNotification = AvailableDestinationsAndProfiles.First(x => x.Equals(prev));
            }
        }

        /// <summary>
        /// Applies only to destination selections, because profiles already carry their
        /// distribution type. EMAIL rejects DETAILED_REPORT, FTP and SFTP reject SUMMARY, and every
        /// other pair passes. Throwing WarningException makes ApplyMethod show a warning instead of
        /// an error.
        /// </summary>
        public void CheckReportType()
        {
            if(SelectedNotification is DestinationEntry)
            {
                DestinationEntry afterCreate = (SelectedNotification as DestinationEntry);

                switch (afterCreate.Type)
                {
                    case DestinationType.EMAIL:
                        if (SelectedDistibutionType == DistributionType.DETAILED_REPORT) { throw new WarningException("\'Detailed report\' can not be sent to EMAIL destination."); }
                        break;
                    case DestinationType.FTP:
                    case DestinationType.SFTP:
                        if (SelectedDistibutionType == DistributionType.SUMMARY) { throw new WarningException("\'Status\' can not be sent to FTP/SFTP destinations."); }
                        break;
                    default: break;
                }
            }
        }

        #endregion Added for notifications support
    }


    /// <summary>
    /// A test plan as offered in the picker: its name, Jira link and run profiles, all fixed at
    /// construction.
    /// </summary>
    public class TestPlanItem
    {
        public string Name { get; private set; }
        public IEnumerable<RunProfileRecord> RunProfiles { get; private set; }
        public JiraLink JiraLink { get; private set; }

        /// <summary>
        /// Takes CurrentName from the suite model as the plan's name.
        /// </summary>
        public TestPlanItem(TestSuiteModel model)
        {
            Name = model.CurrentName;
            JiraLink = model.JiraLink;
            RunProfiles = model.RunProfiles;
        }

        public TestPlanItem(string name, JiraLink jiraLink, IEnumerable<RunProfileRecord> runProfiles)
        {
            Name = name;
            JiraLink = jiraLink;
            RunProfiles = runProfiles;
        }

        /// <summary>
        /// Compares names only, ignoring the Jira link and run profiles. Null or any other type
        /// gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as TestPlanItem;
            return (item != null) ? (Name == item.Name) : false;
        }

        /// <summary>
        /// The hash uses only Name, matching Equals, so equal items hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1088053017;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            return hashCode;
        }
    }

}
