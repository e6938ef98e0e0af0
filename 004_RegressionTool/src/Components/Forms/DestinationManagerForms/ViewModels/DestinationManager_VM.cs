/*
 * Backs the destination manager window. It mirrors the DestinationManager model's entries as
 * DestinationEntry_VM items and turns the add, remove, edit, reload and hide-details commands into
 * model calls. Selecting an entry puts a clone into CurrentEntry for editing, so the listed item
 * changes only when the model is updated. Deleting a saved entry and editing both run in the
 * background, then replace the global DestinationManager with one built from the model's entries.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Helpers;
using System.Collections.ObjectModel;
using System.Linq;

namespace RegressionTool.Components.Forms.DestinationManagerForms.ViewModels
{
    public class DestinationManager_VM : NotifyPropertyChangedHelper
    {
        private RelayCommand _AddNewEntryCommand;
        private RelayCommand<DestinationEntry_VM> _RemoveEntryCommand;
        private RelayCommand<DestinationEntry_VM> _EditEntryCommand;
        private RelayCommand _ReloadSinksListCommand;
        private RelayCommand _HideAllDetailsCommand;
        

        public RelayCommand AddNewEntryCommand
        {
            get
            {
                return _AddNewEntryCommand ?? (_AddNewEntryCommand = new RelayCommand(obj =>
                {
                    AddNewEntry();
                }));
            }
        }

        public RelayCommand<DestinationEntry_VM> RemoveEntryCommand
        {
            get
            {
                return _RemoveEntryCommand ?? (_RemoveEntryCommand = new RelayCommand<DestinationEntry_VM>(obj =>
                {
                    RemoveEntry(obj);
                }));
            }
        }

        public RelayCommand<DestinationEntry_VM> EditEntryCommand
        {
            get
            {
                return _EditEntryCommand ?? (_EditEntryCommand = new RelayCommand<DestinationEntry_VM>(obj =>
                {
                    EditEntry(obj);
                }));
            }
        }

        public RelayCommand ReloadSinksListCommand
        {
            get
            {
                return _ReloadSinksListCommand ?? (_ReloadSinksListCommand = new RelayCommand(obj =>
                {
                    // The reload is handed to Utils.ExecuteActionInBackground together with a
                    // progress message and a title.
                    Utils.ExecuteActionInBackground(() =>
                    {
                        Model.ReloadDestinationsList();
                    }, "Reading configuration file...", "Loading");
                }));
            }
        }

        public RelayCommand HideAllDetailsCommand
        {
            get
            {
                return _HideAllDetailsCommand ?? (_HideAllDetailsCommand = new RelayCommand(obj =>
                {
                    if (Entries != null)
                    {
                        // This collapses the details of every listed entry; it has no effect on
                        // the model.
                        foreach (var entry in Entries)
                        {
                            entry.IsDetailsVisible = false;
                        }
                    }
                }));
            }
        }
            
        public DestinationManager Model { get; }

        public ObservableCollection<DestinationEntry_VM> Entries { get; private set; }

        private DestinationEntry_VM _SelectedEntry;

        public DestinationEntry_VM SelectedEntry
        {
            get
            {
                return _SelectedEntry;
            }

            set
            {
                _SelectedEntry = value;
                // Editing works on a clone, so changes in the form do not reach the listed entry
                // or its model. Clearing the selection also clears CurrentEntry.
                CurrentEntry = _SelectedEntry != null ? _SelectedEntry.Clone() : null;
                NotifyPropertyChanged("SelectedEntry");
            }
        }

        private DestinationEntry_VM _CurrentEntry;

        public DestinationEntry_VM CurrentEntry
        {
            get
            {
                return _CurrentEntry;
            }

            set
            {
                _CurrentEntry = value;
                NotifyPropertyChanged("CurrentEntry");
            }
        }

        public DestinationManager_VM() : this(new DestinationManager())
        { }

        public DestinationManager_VM(DestinationManager model)
        {
            Model = model;
            
            // When the model reports that Entries changed, the view-model list is rebuilt first.
            // The relayed notification that follows carries the same name, so bindings to this
            // class's Entries pick up the new collection.
            Model.PropertyChanged += (s, e1) =>
            {
                if (e1.PropertyName == nameof(DestinationManager.Entries))
                {
                    UpdateEntries();
                }

                NotifyPropertyChanged(e1.PropertyName);
            };

            UpdateEntries();
        }

        private void UpdateEntries()
        {
            // Entries is replaced here without its own notification. The constructor's handler
            // relays one afterwards, and the first call runs during construction.
            Entries = new ObservableCollection<DestinationEntry_VM>(Model.Entries.Select(x => new DestinationEntry_VM(x)));

            // Only single-item adds and removes are mirrored; changes that carry several items, or
            // a reset, leave this list as it is. A new entry gets its details opened at once.
            // Removal finds the view model by model reference, and First throws if none matches.
            Model.Entries.CollectionChanged += (s, a) =>
            {
                if (a.NewItems?.Count == 1)
                {
                    var newVM = new DestinationEntry_VM(a.NewItems[0] as DestinationEntry);
                    newVM.IsDetailsVisible = true;
                    Entries.Add(newVM);
                }

                if (a.OldItems?.Count == 1)
                    Entries.Remove(Entries.First(x => x.Model == a.OldItems[0]));
            };
        }

        private void AddNewEntry()
        {
            // A new entry always starts as an email destination, and its type can then be changed
            // through DestinationEntry_VM.Type.
            Model.AddNewTempEntry(new EmailDestinationEntry());
        }

        private void RemoveEntry(DestinationEntry_VM entry)
        {
            // Temporary entries, those with no user description, are dropped from the model at
            // once with no confirmation.
            if (entry.IsTemp)
            {
                Model.RemoveTempEntry(entry.Model);
            }
            else
            {
                var msgReport = $"Are you sure that you want delete destination with Description '{entry.UserDescription}'.";
                var isOk = DialogService.YesNoDialogResult(msgReport);

                // Only a Yes answer deletes the record. The config delete and the replacement of
                // the global manager then run in the background.
                if (isOk)
                {
                    Utils.ExecuteActionInBackground(() =>
                    {
                        Model.DeleteEntryInConfig(entry.Model);
                        // The global manager is rebuilt from this model's entries after the config
                        // change, so the global instance reflects the list as it stands after the
                        // deletion.
                        GlobalConfigs.toolbarInfo.Details.DestinationManager = new DestinationManager(Model.Entries);
                    }, $"Removing record '{entry.UserDescription}'...", "Loading");
                }
            }
        }

        private void EditEntry(DestinationEntry_VM entry)
        {
            // Saving follows the same order as deletion: the config is updated in the background
            // first, and the global DestinationManager is replaced afterwards.
            Utils.ExecuteActionInBackground(() =>
            {
                Model.UpdateEntryInConfig(entry.Model);
                GlobalConfigs.toolbarInfo.Details.DestinationManager = new DestinationManager(Model.Entries);
            }, $"Updating record...", "Loading", null, null, true);
        }
    }
}
