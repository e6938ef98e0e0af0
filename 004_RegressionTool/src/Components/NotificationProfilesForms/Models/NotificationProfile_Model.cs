/*
 * Holds notification profiles, which are named lists of destinations with a distribution type,
 * report mode and condition. It converts them to and from JSON and saves, loads and deletes them
 * as `.cfg` files on the region. NotificationProfile and its NotificationProfileEntry items are
 * the bindable data, and NotificationsModel keeps the observable list that the UI shows. Saving
 * goes through `Utils.SaveByList` and the list itself is changed through the application
 * dispatcher. Profile equality is by Id, so list removal and lookup match by Id rather than by
 * reference. Loading clears a local temp folder, exports the region folder into it and parses each
 * file in parallel.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Controls.CustomComboBox;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.NotificationProfilesForms.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RegressionTool.Components.NotificationProfilesForms.Models
{
    #region Main classes

    /// <summary>
    /// Profiles are equal when their Ids are equal (see Equals), and the Id is also the file name
    /// under which the profile is saved. Changing Id on a profile that is already in a list or hash
    /// set therefore changes which file it maps to and which bucket it hashes to.
    /// </summary>
    public class NotificationProfile : NotifyPropertyChangedHelper, IGrouping
    {
        #region PROPERTIES

        /// <summary>
        /// The private setter raises no change notification. CopyValues and ReadFromJson replace
        /// this collection with a new one, so a binding that holds the old collection keeps showing
        /// the old entries.
        /// </summary>
        public ObservableCollection<NotificationProfileEntry> Entries { get; private set; }

        public String Id
        {
            get { return _Id; }
            set
            {
                _Id = value;
                NotifyPropertyChanged(nameof(Id));
            }
        }

        public String UserDescription
        {
            get { return _UserDescription; }
            set
            {
                _UserDescription = value;
                NotifyPropertyChanged(nameof(UserDescription));
                NotifyPropertyChanged(nameof(Description));
            }
        }
        /// <summary>
        /// Rebuilt on every read from the current entries. A change notification is raised only
        /// when UserDescription changes, not when entries are added or removed.
        /// </summary>
        public string Description => BuildToolTip();

        public string CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                _CreatedBy = value;
                NotifyPropertyChanged(nameof(CreatedBy));
            }
        }

        public DateTime CreationDate
        {
            get { return _CreationDate; }
            set
            {
                _CreationDate = value;
                NotifyPropertyChanged(nameof(CreationDate));
            }
        }

        public string LastModifiedBy
        {
            get { return _LastModifiedBy; }
            set
            {
                _LastModifiedBy = value;
                NotifyPropertyChanged(nameof(LastModifiedBy));
            }
        }

        public DateTime LastUpdateDate
        {
            get { return _LastUpdateDate; }
            set
            {
                _LastUpdateDate = value;
                NotifyPropertyChanged(nameof(LastUpdateDate));
            }
        }

        /// <summary>
        /// Gives the same paths that SaveAdhocProfile and SaveProfile write to. For example, Id
        /// "a1b2c3d" gives "dynamic/msgcenter/auto_tester/distributiondefs/a1b2c3d.cfg" when
        /// IsAdhoc is false.
        /// </summary>
        public string ProfileFilePath => IsAdhoc ? "data/msgcenter/cmw/in/" + Id + ".cfg" : "dynamic/msgcenter/auto_tester/distributiondefs/" + Id + ".cfg";
        
        public bool IsAdhoc { get; set; } = false;

        /// <summary>
        /// Set by NotificationsModel.AddTempNotificationProfile and cleared once the profile has
        /// been saved. It is not written to JSON and not copied by CopyValues or Clone.
        /// </summary>
        public bool IsTemp { get; set; } = false;
        
        // IGrouping implementation
        public string GroupName => "Profiles";

        /// <summary>
        /// Falls back to an empty string so a profile with no description still shows as an empty
        /// item rather than null.
        /// </summary>
        public string DisplayText => UserDescription ?? String.Empty;

        public string SelectedValueText => UserDescription + " (Profile)";

        public string ToolTipText => Description;

        #endregion PROPERTIES

        #region COMMANDS NEEDED

        /// <summary>
        /// Created on first access and cached in _EditCommand, so every binding shares one command
        /// instance.
        /// </summary>
        public RelayCommand EditCommand
        {
            get
            {
                // The command parameter is ignored; the command always edits the profile that owns
                // it.
                return _EditCommand ?? (_EditCommand = new RelayCommand(obj =>
                {
                    // The editor works on a clone, so cancelling the dialog leaves this profile
                    // untouched. The edits reach this instance only through the Apply handler
                    // below.
                    NotificationProfile_VM profileEditor = new NotificationProfile_VM(Clone());
                    profileEditor.Apply += new Action<NotificationProfile_VM>((NotificationProfile_VM editedProfile) =>
                    {
                        // Only non-adhoc profiles are saved here; adhoc profiles are only copied
                        // into this instance. The save runs in the background, so the copy below
                        // does not wait for it to finish or succeed.
                        if (!IsAdhoc)
                        {
                            Utils.ExecuteActionInBackground(() =>
                            {
                                NotificationsModel.SaveProfile(editedProfile.Model);
                                // A profile added in the list is saved now, as AddNotificationProfile would.
                                IsTemp = false;
                            },
                            "Updating edited profile...");
                        }
                        // Copies into this same instance instead of replacing it, so lists and
                        // bindings that hold this object see the edited values.
                        CopyValues(editedProfile.Model);
                    });
                    EditNotificationProfileView editView = new EditNotificationProfileView(profileEditor);
                    WindowOptions options = new WindowOptions
                    {
                        Title = "Notification Profile Editor",
                        SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                        Width = 0.8,
                        Height = 0.6
                    };
                    DialogService.ShowDialog(editView, options);
                }));
            }
        }

        #endregion COMMANDS NEEDED

        #region CONSTRUCTORS

        /// <summary>
        /// Starts with an empty entry list, a new Id, the given or current user as creator, and the
        /// current time as creation date.
        /// </summary>
        public NotificationProfile(String createdBy = null) : this(Enumerable.Empty<NotificationProfileEntry>(), createdBy) { }

        /// <summary>
        /// A null entries argument throws NullReferenceException rather than ArgumentNullException.
        /// The entries are copied into a new ObservableCollection, so later changes to the source
        /// sequence are not seen here.
        /// </summary>
        public NotificationProfile(IEnumerable<NotificationProfileEntry> entries, String createdBy = null)
        {
            if (entries == null) throw new NullReferenceException(this.GetType().Name + " do not accept null as entries");

            // Id is the first 7 chars of the GUID
            Id = Guid.NewGuid().ToString().Substring(0, 7);
            // A null or empty creator falls back to the user returned by `ZenraRel.GetUser(null)`.
            CreatedBy = string.IsNullOrEmpty(createdBy) ? ZenraRel.GetUser(null) : createdBy;
            CreationDate = DateTime.Now;
            Entries = new ObservableCollection<NotificationProfileEntry>(entries);
        }

        /// <summary>
        /// Copies everything CopyValues copies, including a fresh copy of each entry. IsAdhoc and
        /// IsTemp are not copied and keep their defaults of false.
        /// </summary>
        public NotificationProfile(NotificationProfile definition)
        {
            if (definition == null) throw new NullReferenceException(this.GetType().Name + " do not accept null as definition");
            CopyValues(definition);
        }

        /// <summary>
        /// All fields come from the JSON; no new Id or creation date is generated. A null obj
        /// throws ArgumentNullException from ReadFromJson.
        /// </summary>
        public NotificationProfile(JObject obj)
        {
            ReadFromJson(obj);
        }
        #endregion CONSTRUCTORS

        #region METHODS

        /// <summary>
        /// Adds the given instance itself, not a copy, so later changes to the entry show up in
        /// this profile.
        /// </summary>
        internal void AddEntry(NotificationProfileEntry entry)
        {
            if (entry == null) throw new NullReferenceException("AddEntry method of " + this.GetType().Name + " do not accept null as entry");
            Entries.Add(entry);
        }

        /// <summary>
        /// ObservableCollection.Remove uses the entry's Equals. NotificationProfileEntry does not
        /// override Equals in this code, so the entry is matched by reference, and removing an
        /// entry that is not in the list does nothing.
        /// </summary>
        internal void RemoveEntry(NotificationProfileEntry entry)
        {
            if (entry == null) throw new NullReferenceException("DeleteEntry method of " + this.GetType().Name + " do not accept null as entry");
            Entries.Remove(entry);
        }

        public void Update(NotificationProfile profile)
        {
            CopyValues(profile);
        }

        /// <summary>
        /// Each entry is copied through NotificationProfileEntry's copy constructor, so the two
        /// profiles do not share entry objects afterwards. IsAdhoc and IsTemp are not copied.
        /// </summary>
        public void CopyValues(NotificationProfile profile)
        {
            Id = profile.Id;
            // Assigns a new collection instead of clearing and refilling the existing one; see the
            // note on Entries.
            Entries = new ObservableCollection<NotificationProfileEntry>(profile.Entries.Select(x => new NotificationProfileEntry(x)));
            UserDescription = profile.UserDescription;
            CreatedBy = profile.CreatedBy;
            CreationDate = profile.CreationDate;
            LastModifiedBy = profile.LastModifiedBy;
            LastUpdateDate = profile.LastUpdateDate;
        }

        /// <summary>
        /// Returns an empty string when the profile is valid. Otherwise it returns one
        /// newline-terminated message per failed rule. For example, an empty description and no
        /// entries give two lines.
        /// </summary>
        public String IsValid()
        {
            String output = String.Empty;

            if (String.IsNullOrEmpty(UserDescription))
            {
                output += "'Description' field is not specified." + Environment.NewLine;
            }
            else if (UserDescription.Length > 100)
            {
                output += "'Description' can't be longer than 100 characters." + Environment.NewLine;
            }
            // With no entries the destination check below finds nothing, so only this message is
            // added for the entry rules.
            if (!Entries.Any())
            {
                output += "Notification profile must contain at least one entry." + Environment.NewLine;
            }
            if (Entries.Any(x => String.IsNullOrEmpty(x.DestinationId)))
            {
                output += "Some items have unspecified 'Destination' field." + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// Writes creationDate, and lastUpdateDate when present, as seconds since the Unix epoch in
        /// a string. ReadFromJson can parse that format back.
        /// </summary>
        public JObject BuildjObj()
        {
            JObject newJson = new JObject();
            newJson.Add("id", Id);
            newJson.Add("userDescription", UserDescription);
            newJson.Add("createdBy", CreatedBy);
            // `double.ToString()` uses the current culture, so the seconds can contain a decimal
            // comma. For example, "12,5" can be written; ReadFromJson turns the comma back into a
            // dot before parsing.
            newJson.Add("creationDate", (CreationDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds.ToString());
            // lastModifiedBy and lastUpdateDate are written only as a pair, and only when the
            // profile has a modifier name. ReadFromJson likewise reads the date only when
            // lastModifiedBy is present.
            if (!String.IsNullOrEmpty(LastModifiedBy))
            {
                newJson.Add("lastModifiedBy", LastModifiedBy);
                newJson.Add("lastUpdateDate", (LastUpdateDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds.ToString());
            }
            // Each entry serialises itself, and the order of the Entries list is kept in the
            // array.
            JArray entriesArray = new JArray(Entries.Select(x => x.BuildjObj()));
            newJson.Add("entries", entriesArray);
            return newJson;
        }

        /// <summary>
        /// Any failure inside the try block, such as a missing or non-array "entries" key, is
        /// rethrown as a plain Exception that carries only the original message, without the inner
        /// exception.
        /// </summary>
        public void ReadFromJson(JObject obj)
        {
            if (obj is null) throw new ArgumentNullException("obj");
            try
            {
                Id = (string)obj["id"];
                UserDescription = (string)obj["userDescription"];
                CreatedBy = (string)obj["createdBy"];

                Double time_t;
                DateTime valEqu;
                // Tries a general DateTime parse first and then Unix seconds. A missing key or a
                // string that fits neither format gives DateTime.MinValue. For example, "90" fails
                // the DateTime parse and then becomes 90 seconds after the epoch, converted to
                // local time.
                CreationDate = obj["creationDate"] != null ? DateTime.TryParse((string)obj["creationDate"], out valEqu) ? valEqu.ToLocalTime() :
                                double.TryParse(((string)obj["creationDate"] ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out time_t) ?
                                (new DateTime(1970, 1, 1)).AddSeconds(time_t).ToLocalTime() : DateTime.MinValue
                                : DateTime.MinValue;
                // Without lastModifiedBy, LastModifiedBy and LastUpdateDate keep their current
                // values; on a new object that is null and DateTime.MinValue.
                if (obj["lastModifiedBy"] != null)
                {
                    LastModifiedBy = (string)obj["lastModifiedBy"];
                    LastUpdateDate = obj["lastUpdateDate"] != null ? DateTime.TryParse((string)obj["lastUpdateDate"], out valEqu) ? valEqu.ToLocalTime() :
                                double.TryParse(((string)obj["lastUpdateDate"] ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out time_t) ?
                                (new DateTime(1970, 1, 1)).AddSeconds(time_t).ToLocalTime() : DateTime.MinValue
                                : DateTime.MinValue;
                }
                // Each array element must be a JSON object; any other token fails the cast and the
                // read.
                JArray entriesArray = (JArray)obj["entries"];
                Entries = new ObservableCollection<NotificationProfileEntry>(entriesArray.Select(x => new NotificationProfileEntry((JObject)x)));
            }
            catch (Exception e)
            {
                // The message is built from the caught exception's message only.
                throw new Exception("Failed to read Notfication profile from json. Reasons: " + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Builds a new profile through the entries constructor, which generates a new Id and sets
        /// the creation date to the current time. It then overwrites Id, UserDescription and
        /// CreationDate. LastModifiedBy, LastUpdateDate, IsAdhoc and IsTemp are not carried over.
        /// </summary>
        public NotificationProfile Clone()
        {
            NotificationProfile profile = new NotificationProfile(Entries.Select(x => x.Clone()), CreatedBy);
            profile.Id = Id;
            profile.UserDescription = UserDescription;
            profile.CreationDate = CreationDate;
            return profile;
        }

        private String BuildDescription()
        {
            String entriesStr = string.Join(", ", Entries.Select(x => x.BuildDefinition() ?? ""));
            // User Description + '(' + Destination 1 + ')' + ',' + '(' + Destination 2 + ')' + '...' + ')'
            return UserDescription + " (" + entriesStr + ")";
        }

        /// <summary>
        /// Groups the destinations into three sections, one each for SUMMARY, SUMMARY_REPORT and
        /// DETAILED_REPORT. An empty section is left out, so a profile with no entries gives only
        /// "description:" and a newline. Each destination line is indented with two tabs, lines are
        /// joined with a comma, and each section ends with ";".
        /// </summary>
        private String BuildToolTip()
        {
            string toolTip = UserDescription + ":" + Environment.NewLine;

            // STATUS
            var statusEntries = Entries.Where(x => x.DistributionType == DistributionType.SUMMARY);
            // The "Status" section lists the entries whose type is SUMMARY.
            if (statusEntries.Any())
            {
                toolTip += "\tStatus => " + Environment.NewLine;
                string destStatusArray = String.Join("," + Environment.NewLine, statusEntries.Select(x => "\t\t" + SupportMethod(x.DestinationId)));
                toolTip += destStatusArray + ";" + Environment.NewLine;
            }

            // SUMMARY REPORT
            var summaryReportEntries = Entries.Where(x => x.DistributionType == DistributionType.SUMMARY_REPORT);
            if (summaryReportEntries.Any())
            {
                toolTip += "\tSummary Report => " + Environment.NewLine;
                string destStatusArray = String.Join("," + Environment.NewLine, summaryReportEntries.Select(x => "\t\t" + SupportMethod(x.DestinationId)));
                toolTip += destStatusArray + ";" + Environment.NewLine;
            }
            // DETAILED REPORT
            var detailedReportEntries = Entries.Where(x => x.DistributionType == DistributionType.DETAILED_REPORT);
            if (detailedReportEntries.Any())
            {
                toolTip += "\tDetailed Report => " + Environment.NewLine;
                string destStatusArray = String.Join("," + Environment.NewLine, detailedReportEntries.Select(x => "\t\t" + SupportMethod(x.DestinationId)));
                toolTip += destStatusArray + ";" + Environment.NewLine;
            }
            return toolTip;
        }

        /// <summary>
        /// Looks the destination up by Id in the global destination manager. It returns an empty
        /// string when the manager is null or has no entry with that Id, so the tooltip line is
        /// blank but still present.
        /// </summary>
        private string SupportMethod(string destinationId)
        {
            string Description = String.Empty;
            if (GlobalConfigs.toolbarInfo.Details.DestinationManager != null && GlobalConfigs.toolbarInfo.Details.DestinationManager.Entries.Any(x => x.Id == destinationId))
            {
                Description = GlobalConfigs.toolbarInfo.Details.DestinationManager.Entries.First(x => x.Id == destinationId).BuildDescription();
            }
            return Description;
        }

        public override String ToString()
        {
            return UserDescription + " (Notification Profile)";
        }

        /// <summary>
        /// Profiles compare by Id only. Comparing with any other type falls back to reference
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NotificationProfile) { return Id == (obj as NotificationProfile).Id; }
            return base.Equals(obj);
        }

        /// <summary>
        /// Matches Equals by hashing only the Id. A null Id hashes to the constant alone, because
        /// the default string comparer returns 0 for null.
        /// </summary>
        public override int GetHashCode()
        {
            return 310941579 + EqualityComparer<String>.Default.GetHashCode(_Id);
        }
        #endregion

        #region PRIVATE FIELDS

        private String _Id;
        private String _UserDescription;
        private String _CreatedBy;
        private DateTime _CreationDate;
        private String _LastModifiedBy;
        private DateTime _LastUpdateDate;

        private RelayCommand _EditCommand;

        #endregion
    }

    /// <summary>
    /// A single destination in a profile. A mode or condition string from JSON that is not an enum
    /// name is kept in _ReportModeRead or _ConditionRead, so it survives a read-write round trip.
    /// </summary>
    public class NotificationProfileEntry : NotifyPropertyChangedHelper
    {
        #region PROPERTIES

        public DistributionType DistributionType
        {
            get { return _DistributionType; }
            set
            {
                _DistributionType = value;
                NotifyPropertyChanged(nameof(DistributionType));
            }
        }

        public String DestinationId
        {
            get { return _DestinationId; }
            set
            {
                _DestinationId = value;
                NotifyPropertyChanged(nameof(DestinationId));
            }
        }

        /// <summary>
        /// Assigning a mode clears the unrecognised string read from JSON, so BuildjObj then writes
        /// the enum name.
        /// </summary>
        public ReportMode ReportMode
        {
            get { return _ReportMode; }
            set
            {
                _ReportMode = value;
                _ReportModeRead = null;
                NotifyPropertyChanged(nameof(ReportMode));
            }
        }

        /// <summary>
        /// As with ReportMode, assigning a condition discards the unrecognised string read from
        /// JSON.
        /// </summary>
        public ConditionToExecute Condition
        {
            get { return _Condition; }
            set
            {
                _Condition = value;
                _ConditionRead = null;
                NotifyPropertyChanged(nameof(Condition));
            }
        }
        #endregion PROPERTIES

        #region CONSTR

        /// <summary>
        /// Starts with the field defaults SUMMARY, ALL and ALWAYS and a null destination.
        /// </summary>
        public NotificationProfileEntry()
        {
        }

        public NotificationProfileEntry(NotificationProfileEntry entry)
        {
            CopyValues(entry);
        }

        public NotificationProfileEntry(JObject entryObj)
        {
            ReadFromJson(entryObj);
        }
        #endregion CONSTR

        #region METHODS

        /// <summary>
        /// Throws if entry is null.
        /// </summary>
        public void CopyValues(NotificationProfileEntry entry)
        {
            DestinationId = entry.DestinationId;
            DistributionType = entry.DistributionType;
            ReportMode = entry.ReportMode;
            Condition = entry.Condition;
            // Must come after the ReportMode and Condition assignments above, because those
            // setters clear the raw strings; in the other order the strings would be lost.
            _ReportModeRead = entry._ReportModeRead;
            _ConditionRead = entry._ConditionRead;
        }

        public String IsValid()
        {
            String output = String.Empty;

            if (String.IsNullOrEmpty(DestinationId))
            {
                output += "Location is not specified." + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// Writes the four keys as strings. Mode and condition prefer the raw strings kept from
        /// JSON over the enum names.
        /// </summary>
        public JObject BuildjObj()
        {
            JObject newJson = new JObject();
            newJson.Add(DESTINATION, DestinationId);
            newJson.Add(TYPE, DistributionType.ToString());
            // For example, a read mode of "Weekly" that has no ReportMode member is written back
            // as "Weekly" and not as the enum value it was parsed to.
            newJson.Add(MODE, _ReportModeRead ?? ReportMode.ToString());
            newJson.Add(CONDITION, _ConditionRead ?? this.Condition.ToString());
            return newJson;
        }

        /// <summary>
        /// Missing or unrecognised enum strings fall back to the defaults SUMMARY, ALL and ALWAYS;
        /// a mode or condition that is not one of the enum's names is kept as read and written
        /// back by BuildjObj. A missing destination is left null.
        /// </summary>
        public void ReadFromJson(JObject obj)
        {
            // A missing destination key gives a null DestinationId, which IsValid reports.
            if (obj is null) throw new ArgumentNullException("DistributionEntry doesn't accept obj as null");
            DestinationId = (string)obj[DESTINATION];
            var distributionType = DistributionType.SUMMARY;
            var distributionTypeStr = (string)obj[TYPE];
            Enum.TryParse(distributionTypeStr, out distributionType);
            DistributionType = distributionType;

            var reportMode = ReportMode.ALL;
            var reportModeStr = (string)obj[MODE];
            // The single-argument TryParse is case-sensitive, and on failure it sets the out value
            // to the enum's default, replacing the value assigned above.
            Enum.TryParse(reportModeStr, out reportMode);
            ReportMode = reportMode;
            // Kept only when a string was present and differs from the parsed name. It is set
            // after the ReportMode assignment, because that setter clears it.
            if (reportModeStr != null && reportMode.ToString() != reportModeStr) _ReportModeRead = reportModeStr;

            var condition = ConditionToExecute.ALWAYS;
            var conditionStr = (string)obj[CONDITION];
            Enum.TryParse(conditionStr, out condition);
            Condition = condition;
            if (conditionStr != null && condition.ToString() != conditionStr) _ConditionRead = conditionStr;
        }

        /// <summary>
        /// Same as the copy constructor: a new entry with the same fields and raw strings.
        /// </summary>
        internal NotificationProfileEntry Clone()
        {
            return new NotificationProfileEntry(this);
        }

        /// <summary>
        /// Returns text such as "SUMMARY -&gt; (name)". The destination is looked up as in
        /// SupportMethod, and an unknown Id gives empty parentheses.
        /// </summary>
        public string BuildDefinition()
        {
            String destinationName = String.Empty;
            if (GlobalConfigs.toolbarInfo.Details.DestinationManager != null && GlobalConfigs.toolbarInfo.Details.DestinationManager.Entries.Any(x => x.Id == DestinationId))
            {
                destinationName = GlobalConfigs.toolbarInfo.Details.DestinationManager.Entries.First(x => x.Id == DestinationId).BuildDescription();
            }

            return DistributionType.ToString() + " -> (" + destinationName + ")";
        }
        #endregion METHODS

        #region ENUMS
        /// <summary>
        /// JSON keys shared by ReadFromJson and BuildjObj; changing one changes the file format in
        /// both directions.
        /// </summary>
        private const String DESTINATION = "destination";
        private const String TYPE = "type";
        private const String MODE = "mode";
        private const String CONDITION = "condition";

        #endregion ENUMS

        #region PRIVATE FIELDS

        private DistributionType _DistributionType = DistributionType.SUMMARY;
        private String _DestinationId;
        private ReportMode _ReportMode = ReportMode.ALL;
        private ConditionToExecute _Condition = ConditionToExecute.ALWAYS;
        // The mode and condition as read when the enums have no member of that name.
        private string _ReportModeRead;
        private string _ConditionRead;
        #endregion
    }
    #endregion Main classes

    /// <summary>
    /// The list of profiles that the UI binds to. The instance methods save or delete on the region
    /// first and only then change the list on the dispatcher thread, so a failed save leaves the
    /// list unchanged. The static methods do the file work and can be used without an instance.
    /// </summary>
    public class NotificationsModel : NotifyPropertyChangedHelper
    {
        #region PROPERTIES

        /// <summary>
        /// Replaced as a whole by LoadDefinitionsList, which raises a notification so bindings
        /// switch to the new collection.
        /// </summary>
        public ObservableCollection<NotificationProfile> Profiles
        {
            get { return _Profiles; }
            private set
            {
                _Profiles = value;
                NotifyPropertyChanged(nameof(Profiles));
            }
        }
        #endregion

        #region CONSTRs

        public NotificationsModel() : this(Enumerable.Empty<NotificationProfile>()) { }

        public NotificationsModel(IEnumerable<NotificationProfile> definitions)
        {
            Profiles = new ObservableCollection<NotificationProfile>(definitions ?? Enumerable.Empty<NotificationProfile>());
        }
        #endregion CONSTR

        #region METHODS

        /// <summary>
        /// Runs the full region export and parse, then replaces Profiles. It is not marshalled to
        /// the dispatcher, unlike the add and remove methods.
        /// </summary>
        public void LoadDefinitionsList()
        {
            var definitions = LoadDistributionDefinitions();
            Profiles = new ObservableCollection<NotificationProfile>(definitions);
        }

        /// <summary>
        /// Adds without saving and without the dispatcher, so it must be called on the UI thread.
        /// </summary>
        public void AddTempNotificationProfile(NotificationProfile profile)
        {
            profile.IsTemp = true;
            Profiles.Add(profile);
        }

        /// <summary>
        /// Remove matches by Id through Equals, so any listed profile with the same Id is removed,
        /// even if it is a different instance.
        /// </summary>
        public void RemoveTempNotificationProfile(NotificationProfile profile)
        {
            Profiles.Remove(profile);
        }

        /// <summary>
        /// Saves first, so a save failure throws before the list changes. Dispatcher.Invoke lets
        /// this run from a background thread while the bound collection is still changed on the UI
        /// thread.
        /// </summary>
        public void AddNotificationProfile(NotificationProfile newDefinition)
        {
            try
            {
                SaveProfile(newDefinition);
                newDefinition.IsTemp = false;
                // Invoke blocks until the UI thread has added the profile.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Profiles.Add(newDefinition);
                }));
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add notification. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Deletes only from the distributiondefs folder on the region, then removes the profile
        /// from the list by Id.
        /// </summary>
        public void RemoveProfile(NotificationProfile definition)
        {
            try
            {
                DeleteProfileFromRegion(definition);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Profiles.Remove(definition);
                }));
            }
            catch (Exception e)
            {
                throw new Exception("Failed to remove notification. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Stamps editedDef with the modifier and the current time, saves it, then copies it into
        /// the listed instance. That way the object in Profiles keeps its identity.
        /// </summary>
        public void EditDefinition(NotificationProfile definition, NotificationProfile editedDef, string modifiedUser = null)
        {
            try
            {
                if (String.IsNullOrEmpty(modifiedUser))
                {
                    modifiedUser = ZenraRel.GetUser(null);
                }
                editedDef.LastModifiedBy = modifiedUser;
                editedDef.LastUpdateDate = DateTime.Now;
                SaveProfile(editedDef);

                // Update replaces Entries and other fields of the listed object on the UI thread,
                // after the save has succeeded.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    definition.Update(editedDef);
                }));
            }
            catch (Exception e)
            {
                throw new Exception("Failed to remove notification. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        #endregion METHODS

        #region STATIC METHODS

        /// <summary>
        /// Picks the folder by IsAdhoc and returns the path written, which matches ProfileFilePath.
        /// </summary>
        public static String SaveProfileOnRegion(NotificationProfile profile)
        {
            return profile.IsAdhoc ? SaveAdhocProfile(profile) : SaveProfile(profile);
        }

        /// <summary>
        /// Saves to the distributiondefs folder whatever IsAdhoc is. The JSON is indented, and the
        /// file name is the Id plus ".cfg", so saving again overwrites the earlier file.
        /// </summary>
        public static String SaveProfile(NotificationProfile profile)
        {
            try
            {
                Utils.SaveTempFile("/auto_tester/distributiondefs", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");
                var json = profile.BuildjObj().ToString(Newtonsoft.Json.Formatting.Indented);

                Exception ex = null;
                bool retvalue = Utils.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>() {
                        new SolmeNex.DataExchange.FileManager.FileInfo()
                        {
                            FileData = json,
                            FileFolder = $"dynamic/msgcenter/auto_tester/distributiondefs/",
                            FileName = $"{profile.Id}.cfg"
                        }
                    },
                    out ex, false);
                // SaveByList reports failure through its return value and the out exception; that
                // exception is thrown here and wrapped by the catch below.
                if (!retvalue) throw ex;

                // The returned path matches ProfileFilePath for a non-adhoc profile.
                return $"dynamic/msgcenter/auto_tester/distributiondefs/{profile.Id}.cfg";
            }
            catch (Exception e)
            {
                throw new Exception("Failed to save notification on region. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Same steps as SaveProfile, but writes to the adhoc input folder and does not call
        /// SaveTempFile first.
        /// </summary>
        public static String SaveAdhocProfile(NotificationProfile profile)
        {
            try
            {
                var json = profile.BuildjObj().ToString(Newtonsoft.Json.Formatting.Indented);
                Exception ex = null;
                bool retvalue = Utils.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>() {
                        new SolmeNex.DataExchange.FileManager.FileInfo()
                        {
                            FileData = json,
                            FileFolder = $"data/msgcenter/cmw/in/",
                            FileName = $"{profile.Id}.cfg"
                        }
                    },
                    out ex, false);
                if (!retvalue) throw ex;
                return $"data/msgcenter/cmw/in/{profile.Id}.cfg";
            }
            catch (Exception e)
            {
                throw new Exception("Failed to save adhoc notification on region. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Always targets the distributiondefs path built from the Id.
        /// </summary>
        public static void DeleteProfileFromRegion(NotificationProfile def)
        {
            try
            {
                Utils.DeleteFileFromRegion($"dynamic/msgcenter/auto_tester/distributiondefs/{def.Id}.cfg");
            }
            catch (Exception e)
            {
                throw new Exception("Failed to delete notification from region. Reasons: " + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Loading fails as a whole if any file fails. An exception from one file's parse stops
        /// Parallel.ForEach, and the resulting error is wrapped by the catch below.
        /// </summary>
        public static IEnumerable<NotificationProfile> LoadDistributionDefinitions()
        {
            try
            {
                // Clearing the local temp folder first means files deleted on the region do not
                // reappear from an earlier export.
                Utils.DeleteFolder(GlobalConfigs.TempDistributionDefsFolder);
                Utils.SaveTempFile("auto_tester/distributiondefs", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");

                Tester.ExportFromRegion("auto_tester/distributiondefs/", GlobalConfigs.TempDistributionDefsFolder);
                var defDir = Utils.GetDirectoryInfoForLocalFolder(GlobalConfigs.TempDistributionDefsFolder);
                // ConcurrentBag is used because several threads add to it at once. A bag keeps no
                // order, so the result is sorted afterwards.
                ConcurrentBag<NotificationProfile> prf = new ConcurrentBag<NotificationProfile>();
                // Each file is read and parsed on its own, and the NotificationProfile(JObject)
                // constructor fills in all fields.
                Parallel.ForEach(defDir.EnumerateFiles("*.cfg"), file =>
                {
                    var str = System.IO.File.ReadAllText(file.FullName);
                    JObject confObj = JObject.Parse(str);
                    prf.Add(new NotificationProfile(confObj));
                });
                // Sorting by Id gives a stable order across loads whatever order the threads
                // finished in. The OrderBy is deferred and runs when the caller enumerates the
                // result.
                var definitions = prf.OrderBy(x => x.Id);

                return definitions;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to load list of available notifications. Reasons:" + Environment.NewLine + e.Message, e);
            }
        }

        /// <summary>
        /// Builds a new model from the loaded list instead of filling an existing one.
        /// </summary>
        public static NotificationsModel LoadNotificationModel()
        {
            var definitions = LoadDistributionDefinitions();
            return new NotificationsModel(definitions);
        }
        #endregion


        // UTILITY METHODS
        public static NotificationProfile CreateNotificationProfileFromDestination(Forms.DestinationManagerForms.Models.DestinationEntry destination, DistributionType type)
        {
            // Builds an unsaved profile with one entry and a null description. The new Id, the
            // creator and the creation date come from the NotificationProfile constructor, and
            // mode and condition keep the entry defaults.
            NotificationProfileEntry newEntry = new NotificationProfileEntry()
            {
                DistributionType = type,
                DestinationId = destination.Id
            };
            return new NotificationProfile(new List<NotificationProfileEntry>() { newEntry });
        }

        #region PRIVATE FIELDS

        /// <summary>
        /// Backing field for Profiles; only the Profiles setter assigns it.
        /// </summary>
        private ObservableCollection<NotificationProfile> _Profiles;
        #endregion
    }
}
