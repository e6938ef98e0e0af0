/*
 * Holds one destination's type, id, server and user description, renders its texts for a combo
 * box, and writes itself as config records. Entries come from a dictionary of quoted config values
 * keyed by destination_{id}_ tags, or are created as defaults. The edit command opens a dialog on
 * a clone; on Apply, the edited model is written to config in the background and then copied back
 * into this instance. Equality and hashing depend on Id alone.
 */
using static SolmeNex.DataExchange.FileManager;
using RegressionTool.Commands;
using RegressionTool.Components.Controls.CustomComboBox;
using RegressionTool.Components.Forms.DestinationManagerForms.ViewModels;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace RegressionTool.Components.Forms.DestinationManagerForms.Models {
    public class DestinationEntry : NotifyPropertyChangedHelper, ICloneable, IGrouping {
        public DestinationType Type {
            get {
                return _Type;
            }
            set {
                _Type = value;
                NotifyPropertyChanged("Type");
            }
        }
        public string Id {
            get {
                return _Id;
            }
            private set {
                _Id = value;
                NotifyPropertyChanged("Id");
            }
        }
        public string Description {
            get {
                // Computed from BuildDescription on every read, so subclasses change it by
                // overriding that method.
                return BuildDescription();
            }
        }
        public string UserDescription {
            get {
                return _UserDescription;
            }
            set {
                _UserDescription = value;
                NotifyPropertyChanged("UserDescription");
            }
        }
        public string Server {
            get {
                return _Server;
            }
            set {
                _Server = value;
                NotifyPropertyChanged("Server");
            }
        }
        public bool IsDefault {
            get {
                return _IsDefault;
            }
            protected set {
                _IsDefault = value;
                NotifyPropertyChanged("IsDefault");
            }
        }

        public string GroupName {
            get {
                return "Destinations";
            }
        }

        public string DisplayText {
            get {
                return UserDescription;
            }
        }

        public string SelectedValueText {
            get {
                return UserDescription + " (Destination)";
            }
        }

        public string ToolTipText {
            get {
                return Description;
            }
        }

        public RelayCommand EditCommand {
            get {
                // Created on first read and cached. Each run edits a clone, so this instance is
                // unchanged until Apply fires.
                return _EditCommand ?? (_EditCommand = new RelayCommand(args => {
                    DestinationEntry_VM vm = new DestinationEntry_VM(Clone() as DestinationEntry);
                    vm.Apply += (editedEntry) => {
                        Utils.ExecuteActionInBackground(() => {
                            GlobalConfigs.toolbarInfo.Details.DestinationManager.UpdateEntryInConfig(editedEntry.Model);
                            // Runs only after UpdateEntryInConfig returns. If that call throws,
                            // this instance keeps its old values.
                            CopyValues(editedEntry.Model);
                        }, "Updating entry in config...");
                    };
                    EditDestinationEntryView content = new EditDestinationEntryView(vm);
                    WindowOptions options = new WindowOptions() { Title = "Destination Editor", SizeToContent = System.Windows.SizeToContent.Height };
                    DialogService.ShowDialog(content, options);
                }));
            }
        }
        private string _Id = string.Empty;
        private string _Server = string.Empty;
        private string _UserDescription = string.Empty;
        private DestinationType _Type;
        private bool _IsDefault;
        private RelayCommand _EditCommand;

        /// <summary>
        /// Takes the first 8 characters of the GUID's default string form, for example "3f2a9c1b";
        /// the other constructors overwrite it.
        /// </summary>
        public DestinationEntry() {
            // Generate random id
            Id = Guid.NewGuid().ToString().Substring(0, 8);
        }

        /// <summary>
        /// Keys that match none of the three tags below are ignored here.
        /// </summary>
        public DestinationEntry(string id, Dictionary<string, string> idRecords) : this() {
            if (idRecords == null)
                throw new NotImplementedException("SinkEntry constructor does not accept 'idRecords' parameter as null");

            if (id == null)
                throw new NotImplementedException("SinkEntry constructor does not accept 'id' parameter as null");

            Id = id;

            // Load fields from config file
            foreach (string key in idRecords.Keys) {
                string value = idRecords[key];
                // Config values are stored in single quotes, for example 'FTP', so the quotes are
                // stripped before the value is assigned.
                value = value.Trim('\'');
                if (key == $"destination_{id.ToString()}_server") {
                    Server = value;
                } else if (key == $"destination_{id}_type") {
                    DestinationType type = DestinationType.FTP;
                    Enum.TryParse(value, out type);
                    Type = type;
                } else if (key == $"destination_{id}_description") {
                    UserDescription = value;
                }
            }
        }

        public DestinationEntry(DestinationType type, string server, string id) : this() {
            // An id of "X" gives the Id and label "DefaultX". IsDefault has a protected setter, so
            // only this constructor and subclasses can mark an entry as default.
            Id = "Default" + id;
            UserDescription = Id;
            Server = server;
            Type = type;
            IsDefault = true;
        }

        public virtual string BuildDescription() {
            // For example, "Reports" with server "ftp.host" gives "Reports (ftp.host)".
            if (string.IsNullOrEmpty(UserDescription)) {
                return "Empty Destination";
            } else {
                return UserDescription + " (" + Server + ")";
            }
        }

        public virtual object Clone() {
            // A shallow copy that keeps the same Id, so Equals treats the clone and the original
            // as equal.
            return MemberwiseClone();
        }

        /// <summary>
        /// Server is copied along with the other base fields. Subclasses may override this to copy their own fields.
        /// </summary>
        public virtual void CopyValues(DestinationEntry entry) {
            // Id is copied as well, so the entry keeps matching the config records that were just
            // written for the edited model.
            Type = entry.Type;
            Id = entry.Id;
            UserDescription = entry.UserDescription;
            Server = entry.Server;
        }

        public virtual string IsValid() {
            // An empty result means the entry is valid. Each failed rule appends one line, so a
            // 101-character description returns a single message.
            string validationDescription = string.Empty;

            // Add all validation rules
            if (string.IsNullOrEmpty(UserDescription)) {
                validationDescription += "'Description' field is not specified." + Environment.NewLine;
            } else if (UserDescription.Length > 100) {
                validationDescription += "'Description' can't be longer than 100 characters." + Environment.NewLine;
            }

            return validationDescription;
        }

        public virtual IEnumerable<XElement> BuildConfigRecord() {
            // Produces two COL elements. The description goes in a USERDESCRIPTION attribute on
            // the type record, which is where the parser reads it back, and each value is wrapped
            // in single quotes to match the trimming in the constructor.
            return new[] {
                        new XElement("COL",
                            new XAttribute("TAG", $"destination_{Id}_type"),
                            new XAttribute("EXPRESSION", $"'{Type.ToString()}'"),
                            new XAttribute("USERDESCRIPTION", $"'{UserDescription}'")),
                        new XElement("COL",
                            new XAttribute("TAG", $"destination_{Id}_server"),
                            new XAttribute("EXPRESSION", $"'{Server}'")),
                    };
        }

        public override bool Equals(object obj) {
            if (obj is DestinationEntry) {
                // Compares by Id only, so an edited clone can stand in for its original in
                // collection lookups.
                return Id == (obj as DestinationEntry).Id;
            } else {
                return base.Equals(obj);
            }
        }

        public override string ToString() {
            return UserDescription + " (Destination)";
        }

        public override int GetHashCode() {
            // Uses only _Id, consistent with Equals. CopyValues can change Id, which changes the
            // hash of an entry already stored in a hashed collection.
            return 310941579 + EqualityComparer<string>.Default.GetHashCode(_Id);
        }
    }
}
