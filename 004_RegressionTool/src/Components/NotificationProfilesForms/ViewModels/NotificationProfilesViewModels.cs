/*
 * View models for editing one notification profile and its entries. NotificationProfile_VM wraps a
 * NotificationProfile, forwards its property-change events, and keeps Entries in step with the
 * model's entry collection by reacting to single-item adds and removes. Destination choices made
 * in entry view models reach the model only when Apply or ApplyAsAdhoc calls ApplyModel on every
 * entry. The model is then validated, and the callback the owner assigned is invoked.
 * NotificationProfileEntry_VM keeps the chosen destination apart from the model's DestinationId
 * and filters a shared, sorted destination list by distribution type, refreshing it whenever the
 * global destination manager changes.
 */
using SolmeNex.Core;
using RegressionTool.Commands;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace RegressionTool.Components.NotificationProfilesForms.ViewModels
{
    /// <summary>
    /// The owner assigns Apply, ApplyAsAdhoc and Close. The commands invoke them with ?. so an
    /// unassigned callback is silently skipped.
    /// </summary>
    public class NotificationProfile_VM : NotifyPropertyChangedHelper
    {
        private RelayCommand _ApplyCommand;
        private RelayCommand _ApplyAsAdhocCommand;
        private RelayCommand _CancelCommand;
        private RelayCommand _AddNewNotificationProfileEntryCommand;
        private RelayCommand<NotificationProfileEntry_VM> _RemoveNotificationProfileEntryCommand;
        private RelayCommand _LoadAvailableDestinationsCommand;

        public RelayCommand ApplyCommand
        {
            get
            {
                // Each command is created on first access and cached in its backing field, so
                // every binding gets the same instance.
                return _ApplyCommand ?? (_ApplyCommand = new RelayCommand(obj =>
                {
                    ApplyMethod();
                }
                ));
            }
        }
        public RelayCommand ApplyAsAdhocCommand
        {
            get
            {
                return _ApplyAsAdhocCommand ?? (_ApplyAsAdhocCommand = new RelayCommand(obj =>
                {
                    ApplyAsAdhocMethod();
                }
                ));
            }
        }
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(obj =>
                {
                    CancelMethod();
                }
                ));
            }
        }
        public RelayCommand AddNewNotificationProfileEntryCommand
        {
            get
            {
                return _AddNewNotificationProfileEntryCommand ?? (_AddNewNotificationProfileEntryCommand = new RelayCommand(obj =>
                {
                    AddNewEntry();
                }
                ));
            }
        }
        public RelayCommand<NotificationProfileEntry_VM> RemoveNotificationProfileEntryCommand
        {
            get
            {
                // Only the model entry is removed here; the matching wrapper leaves Entries
                // through the CollectionChanged handler set up in the constructor.
                return _RemoveNotificationProfileEntryCommand ?? (_RemoveNotificationProfileEntryCommand = new RelayCommand<NotificationProfileEntry_VM>(entry =>
                {
                    Model.RemoveEntry(entry.Model);
                }
                ));
            }
        }
        public RelayCommand LoadAvailableDestinationsCommand
        {
            get
            {
                return _LoadAvailableDestinationsCommand ?? (_LoadAvailableDestinationsCommand = new RelayCommand(obj =>
                {
                    // Starts a refresh of the shared destinations; entry view models receive the
                    // new list through their DestinationManager_Changed handlers.
                    GlobalConfigs.toolbarInfo.Details.RefreshDestinationsInBackground();
                }
                ));
            }
        }
        public Action<NotificationProfile_VM> Apply { get; set; }
        public Action<NotificationProfile_VM> ApplyAsAdhoc { get; set; }
        public Action Close { get; set; }

        public NotificationProfile Model { get; }

        public ObservableCollection<NotificationProfileEntry_VM> Entries { get; }

        public string Id => Model.Id;
        public string Description => Model.Description;
        /// <summary>
        /// The setter raises no event itself; any notification has to come through the forwarded
        /// model PropertyChanged.
        /// </summary>
        public string UserDescription
        {
            get
            {
                return Model.UserDescription;
            }
            set
            {
                Model.UserDescription = value;
            }
        }
        public string CreatedBy => Model.CreatedBy;
        /// <summary>
        /// DateTime.MinValue counts as "not set" and shows as an empty string; other values use
        /// ToString with the current culture.
        /// </summary>
        public string CreationDate => Model.CreationDate != DateTime.MinValue ? Model.CreationDate.ToString() : string.Empty;
        public string LastModifiedBy => Model.LastModifiedBy;
        public string LastUpdateDate => Model.LastUpdateDate != DateTime.MinValue ? Model.LastUpdateDate.ToString() : string.Empty;
        public bool IsDetailsVisible
        {
            get
            {
                return _IsDetailsVisible;
            }
            set
            {
                _IsDetailsVisible = value;
                NotifyPropertyChanged(nameof(IsDetailsVisible));
            }
        }
        public bool IsAdhoc
        {
            get
            {
                return Model.IsAdhoc;
            }
            set
            {
                Model.IsAdhoc = value;
            }
        }
        public bool IsTemp
        {
            get
            {
                return Model.IsTemp;
            }
            set
            {
                Model.IsTemp = value;
            }
        }

        /// <summary>
        /// This is view state only and is not stored in the model, so a fresh wrapper or a Clone
        /// always starts collapsed.
        /// </summary>
        private bool _IsDetailsVisible = false;

        public NotificationProfile_VM() : this(new NotificationProfile((string)null))
        {

        }
        public NotificationProfile_VM(NotificationProfile model)
        {
            Model = model;
            // Property names are forwarded unchanged, so bindings to wrapper properties with the
            // same names refresh when the model changes.
            Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
            };

            // Takes an initial snapshot of the model's entries; the handler below keeps it in sync
            // after that.
            Entries = new ObservableCollection<NotificationProfileEntry_VM>(Model.Entries.Select(x => new NotificationProfileEntry_VM(x)));

            Model.Entries.CollectionChanged += (s, a) =>
            {
                // Only notifications carrying exactly one new or one old item are mirrored. A
                // single-item Replace runs both branches.
                if (a.NewItems?.Count == 1)
                    Entries.Add(new NotificationProfileEntry_VM(a.NewItems[0] as NotificationProfileEntry));
                if (a.OldItems?.Count == 1)
                    Entries.Remove(Entries.First(x => x.Model == a.OldItems[0]));
            };
        }

        internal NotificationProfile_VM Clone()
        {
            // Wraps a cloned model, so the result has its own entry view models and
            // IsDetailsVisible false.
            return new NotificationProfile_VM(Model.Clone());
        }
        private void AddNewEntry()
        {
            // Only the model is changed here; the new wrapper appears in Entries through the
            // CollectionChanged handler.
            Model.AddEntry(new NotificationProfileEntry());
        }
        private void ApplyMethod()
        {
            try
            {
                // ApplyModel throws at the first entry without a destination. Entries before it
                // have already had their DestinationId written.
                foreach (var entry in Entries)
                {
                    entry.ApplyModel();
                }

                // IsValid returns an error text, where null or empty means valid. A non-empty text
                // is thrown so it reaches the same error dialog as entry failures.
                var error = Model.IsValid();
                if (String.IsNullOrEmpty(error)) {
                    IsAdhoc = false;
                    Apply?.Invoke(this); 
                }
                else
                    throw new Exception(error);

            } catch (Exception e)
            {
                DialogService.ReportException("Failed to apply changes", e);
            }
        }
        private void ApplyAsAdhocMethod()
        {
            try
            {
                foreach (var entry in Entries)
                {
                    entry.ApplyModel();
                }
                // A blank description gets a default before validation. The change stays on the
                // model even if validation then fails.
                if (String.IsNullOrEmpty(UserDescription))
                {
                    UserDescription = "Ad-Hoc profile";
                }

                var error = Model.IsValid();
                if (String.IsNullOrEmpty(error))
                {
                    IsAdhoc = true;
                    ApplyAsAdhoc?.Invoke(this);
                }
                else
                    throw new Exception(error);

            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to apply changes", e);
            }

        }
        private void CancelMethod()
        {
            Close?.Invoke();
        }

    }

    /// <summary>
    /// Edits DistributionType, ReportMode and Condition directly on the model, but holds
    /// Destination locally until ApplyModel copies its Id.
    /// </summary>
    public class NotificationProfileEntry_VM : NotifyPropertyChangedHelper
    {
        private DestinationEntry _Destination;
        private IEnumerable<DestinationEntry> _AvailableDestinations;

        public NotificationProfileEntry Model { get; private set; }

        public IEnumerable<DestinationEntry> AvailableDestinations
        {
            get
            {
                // SUMMARY keeps only EMAIL destinations and DETAILED_REPORT keeps FTP or SFTP; any
                // other type gets the full list. For example, a list of EMAIL, FTP and SFTP shows
                // only the EMAIL entry under SUMMARY. A null list stays null.
                if (DistributionType == DistributionType.SUMMARY)
                {
                    return _AvailableDestinations?.Where(x => x.Type == DestinationType.EMAIL);
                }
                else if (DistributionType == DistributionType.DETAILED_REPORT)
                {
                    return _AvailableDestinations?.Where(x => x.Type == DestinationType.FTP || x.Type == DestinationType.SFTP);
                }
                else
                    return _AvailableDestinations;
            }
            set
            {
                // The unfiltered list is stored, so the getter can re-filter whenever
                // DistributionType changes.
                _AvailableDestinations = value;
                NotifyPropertyChanged(nameof(AvailableDestinations));
            }
        }
        public DestinationEntry Destination
        {
            get
            {
                return _Destination;
            }
            set
            {
                _Destination = value;
                NotifyPropertyChanged(nameof(Destination));
            }
        }
        public DistributionType DistributionType
        {
            get
            {
                return Model.DistributionType;
            }
            set
            {
                Model.DistributionType = value;
                // Changing the type resets ReportMode to ALL and notifies AvailableDestinations
                // and IsNotification, because both depend on the type. Destination is left as it
                // is.
                Model.ReportMode = ReportMode.ALL;
                NotifyPropertyChanged(nameof(AvailableDestinations));
                NotifyPropertyChanged(nameof(IsNotification));
            }
        }
        public ReportMode ReportMode
        {
            get
            {
                return Model.ReportMode;
            }
            set
            {
                Model.ReportMode = value;
            }
        }
        public ConditionToExecute Condition
        {
            get
            {
                return Model.Condition;
            }
            set
            {
                Model.Condition = value;
            }
        }
        public bool IsNotification => DistributionType == DistributionType.SUMMARY;

        public NotificationProfileEntry_VM(NotificationProfileEntry model)
        {
            Model = model;
            Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
            };

            // This is null while the destination manager is not yet loaded; the handler below
            // fills it in once the manager arrives.
            AvailableDestinations = GlobalConfigs.toolbarInfo.Details.DestinationManager?.Entries.OrderBy(x => x.Description);

            GlobalConfigs.toolbarInfo.Details.DestinationManager_Changed += (manager) =>
            {
                AvailableDestinations = manager.Entries.OrderBy(x => x.Description);
                // The destination is restored from DestinationId only when none is chosen, so a
                // user's pick survives a refresh. The lookup uses the filtered list, so an id
                // whose type does not match the distribution type is not restored.
                if (Destination == null && !string.IsNullOrEmpty(Model.DestinationId))
                    Destination = AvailableDestinations?.FirstOrDefault(x => x.Id == Model.DestinationId);
            };

            // If the id is missing or not in the list, Destination stays null and ApplyModel
            // throws until the user picks one.
            if (!string.IsNullOrEmpty(Model.DestinationId) && AvailableDestinations != null
                && AvailableDestinations.Any(x => x.Id == Model.DestinationId))
            {
                Destination = AvailableDestinations.First(x => x.Id == Model.DestinationId);
            }
        }

        /// <summary>
        /// Only the destination needs copying here; the other entry fields are written straight to
        /// the model by their setters.
        /// </summary>
        public void ApplyModel()
        {
            if (Destination != null)
            {
                Model.DestinationId = Destination.Id;
            }
            else throw new Exception("Some items have unspecified 'Destination' field. Please, select location from list of available destinations.");
        }
    }
}
