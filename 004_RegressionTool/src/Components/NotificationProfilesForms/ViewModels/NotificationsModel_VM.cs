/*
 * Lists notification profiles and drives adding, editing, removing and reloading them.
 * NotificationsModel_VM wraps a NotificationsModel and builds Profiles from it. It rebuilds the
 * list whenever the model reports a change to its Profiles property, and otherwise mirrors
 * single-item adds and removes. New profiles start as temp profiles in the model. Edits, removals
 * of saved profiles and reloads run through Utils.ExecuteActionInBackground, and their results
 * reach the view only through the model's change events.
 */
using SolmeNex.Core;
using RegressionTool.Commands;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace RegressionTool.Components.NotificationProfilesForms.ViewModels
{
    public class NotificationsModel_VM : NotifyPropertyChangedHelper
    {
        private NotificationProfile_VM _SelectedProfile;
        private NotificationProfile_VM _CurrentDefinition;

        private RelayCommand _AddNewNotificationProfileCommand;
        private RelayCommand<NotificationProfile_VM> _EditNotificationProfileCommand;
        private RelayCommand<NotificationProfile_VM> _RemoveNotificationProfileCommand;
        private RelayCommand _ReloadDefinitionsListCommand;
        private RelayCommand _HideAllDetailsCommand;

        public RelayCommand AddNewNotificationProfileCommand
        {
            get
            {
                return _AddNewNotificationProfileCommand ?? (_AddNewNotificationProfileCommand = new RelayCommand(obj =>
                {
                    AddNewProfile();
                }
                ));
            }
        }
        public RelayCommand<NotificationProfile_VM> EditNotificationProfileCommand
        {
            get
            {
                return _EditNotificationProfileCommand ?? (_EditNotificationProfileCommand = new RelayCommand<NotificationProfile_VM>(definition =>
                {
                    EditProfile(definition);
                }
                ));
            }
        }
        public RelayCommand<NotificationProfile_VM> RemoveNotificationProfileCommand
        {
            get
            {
                return _RemoveNotificationProfileCommand ?? (_RemoveNotificationProfileCommand = new RelayCommand<NotificationProfile_VM>(definition =>
                {
                    RemoveProfile(definition);
                }
                ));
            }
        }
        public RelayCommand ReloadDefinitionsListCommand
        {
            get
            {
                return _ReloadDefinitionsListCommand ?? (_ReloadDefinitionsListCommand = new RelayCommand(obj =>
                {
                    // The reloaded list arrives when the model raises PropertyChanged for
                    // Profiles, which triggers BuildDefinitions.
                    Utils.ExecuteActionInBackground(() => { Model.LoadDefinitionsList(); }, "Loading list of available definitions...", "Loading", null, null, false);
                }
                ));
            }
        }
        public RelayCommand HideAllDetailsCommand
        {
            get
            {
                return _HideAllDetailsCommand ?? (_HideAllDetailsCommand = new RelayCommand(obj =>
                {
                    // This only collapses the UI details flag on each wrapper; the models are not
                    // touched.
                    if (Profiles != null)
                    {
                        foreach (var profile in Profiles)
                        {
                            profile.IsDetailsVisible = false;

                        }
                    }
                }
                ));
            }
        }

        public NotificationsModel Model { get; }

        public ObservableCollection<NotificationProfile_VM> Profiles { get; private set; }
        public NotificationProfile_VM SelectedProfile 
        { 
            get
            {
                return _SelectedProfile;
            }
            set
            {
                _SelectedProfile = value;
                NotifyPropertyChanged(nameof(SelectedProfile));
            }
        }

        /// <summary>
        /// Read from the global toolbar details on every access; it is null until the destinations
        /// have been loaded.
        /// </summary>
        private DestinationManager DestinationsManager => GlobalConfigs.toolbarInfo.Details.DestinationManager;

        public NotificationsModel_VM() : this(new NotificationsModel())
        {

        }

        public NotificationsModel_VM(NotificationsModel model)
        {
            Model = model;
            Model.PropertyChanged += (s, e) =>
            {
                // Profiles has a private setter that raises no event, so the forwarded
                // PropertyChanged below is what makes the view rebind the rebuilt list.
                if (e.PropertyName == nameof(Model.Profiles))
                {
                    BuildDefinitions();
                }
                NotifyPropertyChanged(e.PropertyName);
            };

            BuildDefinitions();
        }

        private void BuildDefinitions()
        {
            // Rebuilding creates new wrappers, so existing profiles show collapsed and
            // SelectedProfile may still point to an old wrapper.
            Profiles = new ObservableCollection<NotificationProfile_VM>(Model.Profiles.Select(x => new NotificationProfile_VM(x)));

            // The handler is attached to whichever collection Model.Profiles holds at the time
            // this runs.
            Model.Profiles.CollectionChanged += (s, a) =>
            {
                if (a.NewItems?.Count == 1)
                {
                    var vm = new NotificationProfile_VM(a.NewItems[0] as NotificationProfile);
                    // Profiles added after the initial build, such as a new temp profile, open
                    // expanded so their entries can be edited at once.
                    vm.IsDetailsVisible = true;
                    Profiles.Add(vm);
                }
                if (a.OldItems?.Count == 1)
                    Profiles.Remove(Profiles.First(x => x.Model == a.OldItems[0]));
            };
        }

        private void LoadAvailableDestinations()
        {
             GlobalConfigs.toolbarInfo.Details.RefreshDestinationsInBackground();
        }
        private void AddNewProfile()
        {
            try
            {
                // The refresh is started without waiting for it. Entry view models created before
                // it finishes get their destinations through DestinationManager_Changed.
                if (DestinationsManager == null)
                {
                    LoadAvailableDestinations();
                }
                string user = ZenraRel.GetUser(null);
                NotificationProfile profile = new NotificationProfile(user);
                profile.UserDescription = "New notification profile";

                // The new profile reaches Profiles through the CollectionChanged handler, which
                // opens it expanded.
                Model.AddTempNotificationProfile(profile);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to add new profile", e);
            }
        }
        private void EditProfile(NotificationProfile_VM editedProfile)
        {
            try
            {
                // SelectedProfile is the original and the argument is the edited copy; nothing
                // happens when nothing is selected. SelectedProfile is read when the background
                // action runs, not when the command fires.
                if (SelectedProfile != null)
                {
                    Utils.ExecuteActionInBackground(() => { Model.EditDefinition(SelectedProfile.Model, editedProfile.Model, null); }
                        , "Editing profile...", "Loading", null, null, true);
                }
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to edit profile", e);
            }
        }
        private void RemoveProfile(NotificationProfile_VM profile)
        {
            try
            {
                // Temp profiles are dropped without a prompt. Saved profiles need a Yes answer and
                // are then removed in the background.
                if (profile.IsTemp)
                {
                    Model.RemoveTempNotificationProfile(profile.Model);
                }
                else
                {
                    bool userAnswer = DialogService.YesNoDialogResult($"Are you sure that you want delete profile with Description '{profile.UserDescription}'.", "Warning", TaskDialogInterop.VistaTaskDialogIcon.Warning, null);
                    if (userAnswer)
                    {
                        Utils.ExecuteActionInBackground(() => { Model.RemoveProfile(profile.Model); }, "Removing profile...", "Loading", null, null, true);
                    }
                }
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to remove profile", e);
            }
        }
    }
}
