/*
 * Models a JMS outbound test case for an editor: bindable settings for the inbound message,
 * optional acknowledgement and TSR checks, extract checks and metric tolerances, plus validation
 * and a save/load format on disk. Saving runs Save then SaveTestCase, which writes a summary file
 * to the temp folder when test suites are supported, copies static baseline files into baseline,
 * writes dataset/AcquireConfiguration.cfg from ConfigRecords, and writes
 * definition/testcase_definition.cfg last. Loading goes through the JObject constructor and
 * ReadTemplateData. Both rely on the parameterless constructor having filled MetricsInList first.
 * SendOnly decides throughout whether the verification and metrics sections are written, validated
 * and read.
 */
using Aga.Controls.Tree;
using SolmeNex.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RegressionTool.Editors.TestCaseTemplates.JMSTemplates
{
    public class JMSOutboundTemplate : NotifyPropertyChangedHelper, IEditorTestCaseWindow
    {
        /// <summary>
        /// A name must be one or more characters, each a letter, a digit, '_' or '-'. For example
        /// "jms_out-1" matches, while "jms out" and the empty string do not.
        /// </summary>
        private static Regex _NameAndDescRegex = new Regex(@"^[A-Za-z0-9_-]+$");

        private string _TestCaseDescription = string.Empty;
        public string TestCaseDescription
        {
            get => _TestCaseDescription;
            set
            {
                _TestCaseDescription = value;
                NotifyPropertyChanged(nameof(TestCaseDescription));
            }
        }
        /// <summary>
        /// Holds the description captured the last time Dirty was set to false. The Dirty getter
        /// compares it with the live description.
        /// </summary>
        public string TestCaseDescriptionPrev { get; set; } = string.Empty;

        private string _TestCaseID = string.Empty;
        /// <summary>
        /// Raises no change notification. The ID goes into the info and definition JSON only when
        /// the toolbar reports test-suite support.
        /// </summary>
        public string TestCaseID
        {
            get => _TestCaseID;
            set => _TestCaseID = value;
        }

        /// <summary>
        /// The region folder prefix set by Save. It is joined by plain concatenation to every
        /// region path, so it needs a trailing '/': "suite/case/" gives
        /// "suite/case/definition/testcase_definition.cfg". With the default empty string the paths
        /// come out relative.
        /// </summary>
        private string _FolderPathInRegionForTestCase = string.Empty;

        private bool _IsLegacy = false;
        public bool IsLegacy
        {
            get => _IsLegacy;
            set
            {
                _IsLegacy = value;
                NotifyPropertyChanged(nameof(IsLegacy));
            }
        }

        private string _CurrentName;

        /// <summary>
        /// When null or empty, BuildTestCaseDefinition falls back to the profile.cfg family of
        /// profile file names.
        /// </summary>
        private string _ComparisonProfilePath;

        /// <summary>
        /// The explicit dirty flag. The Dirty getter reports true anyway when the name or
        /// description differs from its snapshot.
        /// </summary>
        private bool _Dirty = false;

        /// <summary>
        /// Save and SaveTestCaseDefinition reassign this from GetWorkflowItems before it is
        /// serialized, so the definition file holds that result and not the list read at load time.
        /// </summary>
        public List<WorkflowItem> ExportConfigurations { get; set; } = new List<WorkflowItem>();
        /// <summary>
        /// Set by the loading constructor: true only when it was given a non-null region save path.
        /// </summary>
        public bool IsExsistInRegion { get; set; } = false;
        /// <summary>
        /// The name captured when Dirty was last set to false, compared in the Dirty getter.
        /// </summary>
        public string PrevName { get; set; } = "";
        /// <summary>
        /// Builds a single-line JSON summary of the case, written by SaveTestCaseInfo. The "id" key
        /// is present only with test-suite support. "dateModified" is the current time shifted to
        /// the server's offset.
        /// </summary>
        public string BuildTestCaseInfo()
        {
            JObject jObject = new JObject();
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                jObject.Add("id", TestCaseID);
            }
            jObject.Add("name", CurrentName);
            jObject.Add("testCaseType", TestCaseModule.JMS_OUTBOUND.ToString());
            jObject.Add("testCaseCategory", Category);
            jObject.Add("description", TestCaseDescription);
            jObject.Add("testCaseDefinitionFile", _FolderPathInRegionForTestCase + "definition/testcase_definition.cfg");
            jObject.Add("userID", ZenraRel.GetUser());
            
            DateTime serverTimeCorrecteddateModified;
            try
            {
                // TimeSpan.Parse reads the configured server offset, so "02:00" builds a UTC+2
                // zone and the local current time is converted into it. A bad offset string or a
                // zone error falls back to the stored server time instead.
                serverTimeCorrecteddateModified = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.CreateCustomTimeZone("serverTimeZone", TimeSpan.Parse(ZenraRel.serverTimeZone), "serverTimeZone", "serverTimeZone"));
            }
            catch
            {
                serverTimeCorrecteddateModified = ZenraRel.serverTime;
            }
            // The escaped slashes are emitted literally, so the result is always month/day/year
            // with 24-hour time, whatever the culture's date separator.
            jObject.Add("dateModified", serverTimeCorrecteddateModified.ToString("MM\\/dd\\/yyyy HH:mm:ss"));
            jObject.Add("testCaseFolder", _FolderPathInRegionForTestCase);
            JObject value = TestCaseDefinition.BuildExternalLinksObject(this);
            jObject.Add("externalLinks", value);
            return jObject.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[0]);
        }
        /// <summary>
        /// The default category is the name of the Performance enum value. A loaded definition
        /// overrides it only when it has a testCaseCategory key.
        /// </summary>
        private string _Category = TestCaseCategory.Performance.ToString();
        public string Category
        {
            get => _Category;
            set
            {
                _Category = value;
                NotifyPropertyChanged(nameof(Category));
            }
        }

        /// <summary>
        /// Returns the static baseline files of the comparisons that are enabled and set to
        /// BASELINE. Every value is true, and ConvertStaticDataFilesToDynamic reads it as the
        /// baseline flag. With getDuplicateFiles false, a TSR or extract file whose path was
        /// already taken from an earlier comparison is left out.
        /// </summary>
        public Dictionary<DataFile, bool> GetStaticDataFiles(bool getDuplicateFiles)
        {
            // Paths already collected, checked by the later comparisons when duplicates are not
            // wanted.
            var filesBaselineNames = new HashSet<string>();
            var dataFiles = new Dictionary<DataFile, bool>();
            // Acknowledgement and TSR files count only when their Require flag is on. The extract
            // comparison below has no such flag.
            if (RequireACKs && ACKsCompareOptions.CompareType == JMSCompareType.BASELINE && ACKsCompareOptions.BaselineFile.Type == FileType.Static)
            {
                filesBaselineNames.Add(ACKsCompareOptions.BaselineFile.Path);
                dataFiles.Add(ACKsCompareOptions.BaselineFile, true);
            }
            if (RequireTSRs && TSRsCompareOptions.CompareType == JMSCompareType.BASELINE && TSRsCompareOptions.BaselineFile.Type == FileType.Static
                && (getDuplicateFiles || !filesBaselineNames.Contains(TSRsCompareOptions.BaselineFile.Path)))
            {
                filesBaselineNames.Add(TSRsCompareOptions.BaselineFile.Path);
                dataFiles.Add(TSRsCompareOptions.BaselineFile, true);

            }
            if (ExtractCompareOptions.CompareType == JMSCompareType.BASELINE && ExtractCompareOptions.BaselineFile.Type == FileType.Static
               && (getDuplicateFiles || !filesBaselineNames.Contains(ExtractCompareOptions.BaselineFile.Path)))
            {
                dataFiles.Add(ExtractCompareOptions.BaselineFile, true);
            }
            return dataFiles;
        }
        /// <summary>
        /// Only does work for an artifact-repository storage link. Each static baseline file is
        /// re-pointed to a repository path. A ConfigRecord is added to fetch it, and the file is
        /// switched to Dynamic, so it is no longer copied on save. Example: repository "tests",
        /// path "jms/case1" and file "acks.xml" give "/tests/jms/case1/baseline/acks.xml".
        /// </summary>
        public void ConvertStaticDataFilesToDynamic()
        {
            if (DataFilesStorageLink != null)
            {
                if (DataFilesStorageLink.Type == DataFilesStorage.Artifactory)
                {
                    // The 'as' cast relies on the Type check above matching the concrete link
                    // class. Otherwise link would be null.
                    var link = DataFilesStorageLink as ArtifactoryLink;
                    var dataFiles = GetStaticDataFiles(true);
                    // Tracks repository paths already given a ConfigRecord. Two comparisons with
                    // the same file name get one record, yet both DataFiles are still switched to
                    // Dynamic.
                    var filesPathInArtifactoryList = new HashSet<string>();
                    foreach (var dataFile in dataFiles)
                    {
                        var isBaseline = dataFile.Value;
                        var fileName = dataFile.Key.Name;
                        var pathFolderInRepositoryDataset = isBaseline ? $"/{link.RepositoryName}/{link.PathInRepository}/baseline/{fileName}" :
                                                                $"/{link.RepositoryName}/{link.PathInRepository}/dataset/{fileName}";
                        if (!filesPathInArtifactoryList.Contains(pathFolderInRepositoryDataset))
                        {
                            filesPathInArtifactoryList.Add(pathFolderInRepositoryDataset);
                            var configRecord = new ConfigRecord(DataFileType.Artifactory)
                            {
                                TargetFileName = fileName,
                                FileFolder = isBaseline ? DataFileFolder.baseline : DataFileFolder.dataset,
                                URL = link.Url,
                                SourceFile = pathFolderInRepositoryDataset
                            };
                            // Called after the properties are set, so the display values are taken
                            // from the finished record.
                            configRecord.SetDisplayParameters();
                            ConfigRecords.Add(configRecord);
                        }
                        // Switching to Dynamic takes the file out of later static-file queries,
                        // GetRelevantFiles and the baseline copy step.
                        dataFile.Key.Type = FileType.Dynamic;
                        dataFile.Key.Name = fileName;
                    }
                }
            }
        }
        /// <summary>
        /// This template has no launch parameters, and each call returns a new empty list.
        /// </summary>
        public IEnumerable<TcLaunchParameter> GetLaunchParameters()
        {
            return new List<TcLaunchParameter>();
        }
        /// <summary>
        /// Raised by the CurrentName setter with the new name. RunRequested is raised by Run.
        /// </summary>
        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        /// <summary>
        /// Reads as dirty when the name or description differs from the snapshot taken at the last
        /// clean point, and otherwise returns the explicit flag. For example, after loading "A" and
        /// renaming to "B" it reads true. Renaming back to "A" reads false unless the flag was set.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (CurrentName != PrevName || TestCaseDescriptionPrev != TestCaseDescription) return true;
                return _Dirty;
            }
            set
            {
                _Dirty = value;
                // Setting false takes a new snapshot of name and description. Setting true only
                // sets the flag and keeps the old snapshot.
                if (!value)
                {
                    PrevName = CurrentName;
                    TestCaseDescriptionPrev = _TestCaseDescription;
                }
            }
        }

        public string SavePathInRegion { get; set; } = string.Empty;
        /// <summary>
        /// The setter raises both the property notification and TestNameChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public string CurrentName
        {
            get => _CurrentName;
            set
            {
                _CurrentName = value;
                NotifyPropertyChanged(nameof(CurrentName));
                TestNameChanged?.Invoke(CurrentName);
            }
        }

        public string DefinitionFileName { get; set; } = "";

        /// <summary>
        /// Read-only alias for TestCaseDescription.
        /// </summary>
        public string Description => TestCaseDescription;

        public ISourceControlLink SourceControlLink { get; set; }

        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        public JiraLink JiraLink { get; set; }

        public string UserID { get; set; }

        public string DateModified { get; set; }

        /// <summary>
        /// Collects every problem as a newline-terminated message, so an empty result means valid.
        /// checkName false skips the name rules. In send-only mode the acknowledgement, TSR and
        /// extract checks are skipped, because those sections are not saved.
        /// </summary>
        public string CheckOnErrors(bool checkName)
        {
            var errors = string.Empty;
            if (checkName)
            {
                if (string.IsNullOrEmpty(CurrentName)) { errors += $"Test case name can't be empty.{Environment.NewLine}"; }
                else
                {
                    // The length and character checks are independent, so a long name with a space
                    // yields both messages.
                    if (CurrentName.Length > 100)
                    {
                        errors += $"Test case name length can't be longer than 100 characters.{Environment.NewLine}";
                    }
                    if (!_NameAndDescRegex.IsMatch(CurrentName))
                    {
                        errors += $"Test case name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _{Environment.NewLine}";
                    }
                }
            }
            // Acquire record validation is delegated, and its text is appended as returned.
            errors += AdvancedAcquireForm.ValidateConfigRecords(ConfigRecords);
            if (string.IsNullOrEmpty(MessageTemplate)) { errors += $"'Message Template' field is not specified.{Environment.NewLine}"; }
            if (string.IsNullOrEmpty(ReaderStream)) { errors += $"'Reader Stream' field is not specified.{Environment.NewLine}"; }
            // Mirrors BuildTemplateData: the verification settings are only required when they
            // will be written.
            if (!SendOnly)
            {
                if (RequireACKs)
                {
                    if (string.IsNullOrEmpty(ACKsWriterStream)) { errors += $"Acknowledgements 'Writer Stream' field is not specified.{Environment.NewLine}"; }
                    var ACKsErr = ACKsCompareOptions.IsValid();
                    if (!string.IsNullOrEmpty(ACKsErr)) errors += $"Acknowledgements {ACKsErr}{Environment.NewLine}";
                }   
                if (RequireTSRs)
                {
                    if (string.IsNullOrEmpty(TSRsWriterStream)) { errors += $"TSRs 'Writer Stream' field is not specified.{Environment.NewLine}"; }
                    var TSRsErr = TSRsCompareOptions.IsValid();
                    if (!string.IsNullOrEmpty(TSRsErr)) errors += $"TSRs {TSRsErr}{Environment.NewLine}";
                }
                // Only the field that matches the chosen extract destination is required: Location
                // for APP_SERVER and Writer Stream for JMS_DESTINATION.
                if (ExtractDestination == ExtractDestinationEnum.APP_SERVER && string.IsNullOrEmpty(ExtractLocation)) { errors += $"Extracts 'Location' field is not specified.{Environment.NewLine}"; }
                if (ExtractDestination == ExtractDestinationEnum.JMS_DESTINATION && string.IsNullOrEmpty(ExtractWriterStream)) { errors += $"Extracts 'Writer Stream' field is not specified.{Environment.NewLine}"; }
                // The extract comparison is validated whenever the case is not send-only, since
                // extracts have no Require flag.
                var extractsErr = ExtractCompareOptions.IsValid();
                if (!string.IsNullOrEmpty(extractsErr)) errors += $"Extracts {extractsErr}{Environment.NewLine}";
            }
            return errors;
        }
        /// <summary>
        /// This template defines no warnings: it always returns true with an empty warning.
        /// </summary>
        public bool CheckOnWarnings(out string warning)
        {
            warning = string.Empty;
            return true;
        }

        /// <summary>
        /// Writes the case under saveFolderPath, with the name appended as a subfolder when
        /// addNamePart is true. It returns false after showing a dialog if writing fails. The
        /// WarningException catch must come first, because that type also derives from Exception.
        /// </summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);
                if (addNamePart)
                {
                    saveFolderPath = Path.Combine(saveFolderPath, CurrentName);
                }
                // Set before anything is written, because the info and definition JSON embed this
                // prefix in their paths.
                _FolderPathInRegionForTestCase = folderPathInRegion;
                ExportConfigurations = GetWorkflowItems();
                SaveTestCase(new DirectoryInfo(saveFolderPath));
                return true;
            }
            catch (WarningException ex)
            {
                DialogService.ReportWarning(ex);
                return false;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to publish test case", ex);
                return false;
            }
        }

        /// <summary>
        /// Shows any validation errors in a dialog and returns false. Otherwise it asks a yes/no
        /// question only if CheckOnWarnings reports a warning, and returns the answer.
        /// </summary>
        public bool IsValid(bool checkName)
        {
            string error = string.Empty;
            if (string.IsNullOrEmpty(error)) { error = CheckOnErrors(checkName); }
            if (!string.IsNullOrEmpty(error)) { DialogService.ReportException("Failed to publish test case", error, ""); return false; }
            else
            {
                string warning = null;
                // CheckOnWarnings returns true here, so a case without errors returns true without
                // a dialog.
                if (!CheckOnWarnings(out warning)) { return DialogService.YesNoDialogResult(warning, "Warning"); }
                return true;
            }
        }

        /// <summary>
        /// Lists the case's files as folder-relative paths, using the same selection SaveTestCase
        /// writes: "baseline/&lt;name&gt;" for each static baseline file, the acquire config when
        /// any records exist, and always the definition. A file shared by two comparisons appears
        /// once because the result is a set.
        /// </summary>
        public HashSet<string> GetRelevantFiles()
        {
            var files = new List<DataFile>();
            if (RequireACKs && ACKsCompareOptions.CompareType == JMSCompareType.BASELINE) { files.Add(ACKsCompareOptions.BaselineFile); }
            if (RequireTSRs && TSRsCompareOptions.CompareType == JMSCompareType.BASELINE) { files.Add(TSRsCompareOptions.BaselineFile); }
            if (ExtractCompareOptions.CompareType == JMSCompareType.BASELINE) { files.Add(ExtractCompareOptions.BaselineFile); }

            var relevantFiles = new HashSet<string>();
            foreach (var file in files.Where(x => x.Type == FileType.Static)) { relevantFiles.Add($"baseline/{file.Name}"); }
            if (ConfigRecords.Count != 0) { relevantFiles.Add("dataset/AcquireConfiguration.cfg"); }
            relevantFiles.Add("definition/testcase_definition.cfg");
            return relevantFiles;
        }

        /// <summary>
        /// Returns a new empty list. Save and SaveTestCaseDefinition assign it to
        /// ExportConfigurations.
        /// </summary>
        public List<WorkflowItem> GetWorkflowItems()
        {
            return new List<WorkflowItem>();
        }

        /// <summary>
        /// Raises RunRequested, and does nothing when no handler is attached.
        /// </summary>
        public void Run()
        {
            RunRequested?.Invoke();
        }

        /// <summary>
        /// Written into the acquire workflow JSON next to ConfigRecords and restored from it on
        /// load.
        /// </summary>
        private string _AcquireComment;
        public string AcquireComment
        {
            get => _AcquireComment;
            set
            {
                _AcquireComment = value;
                NotifyPropertyChanged(nameof(AcquireComment));
            }
        }
        /// <summary>
        /// Leaf metrics keyed by FullName, filled by ReadAvailableMetrics during construction.
        /// SetMetric looks names up here, so a saved metric that is not in the catalogue makes
        /// loading fail.
        /// </summary>
        public Dictionary<string, MetricItem> MetricsInList { get; set; } = new Dictionary<string, MetricItem>();

        /// <summary>
        /// Acquire records saved to dataset/AcquireConfiguration.cfg. A non-empty collection also
        /// adds that file to the file lists.
        /// </summary>
        private ObservableCollection<ConfigRecord> _ConfigRecords = new ObservableCollection<ConfigRecord>();
        public ObservableCollection<ConfigRecord> ConfigRecords
        {
            get => _ConfigRecords;
            set
            {
                _ConfigRecords = value;
                NotifyPropertyChanged(nameof(ConfigRecords));
            }
        }

        /// <summary>
        /// These defaults (RTR, factor 1, correlation IDs on) make a new case not send-only, so all
        /// verification sections are active.
        /// </summary>
        private JMSMessageType _MessageType = JMSMessageType.RTR;
        private JMSServiceType _ServiceType = JMSServiceType.MC;
        private ExtractDestinationEnum _ExtractDestination = ExtractDestinationEnum.APP_SERVER;
        private bool _GenerateCorrId = true;
        private bool _RequireACKs = false;
        private bool _RequireTSRs = false;
        private int _ReplicationFactor = 1;
        private string _ReaderStream = string.Empty;
        private string _MessageTemplate = string.Empty;
        private string _ACKsWriterStream = string.Empty;
        private string _TSRsWriterStream = string.Empty;
        private string _ExtractStreamWriter = string.Empty;
        /// <summary>
        /// Created in the constructor and dereferenced without null checks in validation, saving
        /// and file listing, so they must never be set to null.
        /// </summary>
        private JMSCompareRecord _ACKsCompareOptions;
        private JMSCompareRecord _TSRsCompareOptions;
        private JMSCompareRecord _ExtractCompareOptions;
        private string _ExtractLocation = string.Empty;

        /// <summary>
        /// Changing the service re-runs UpdateMetrics, which checks the metrics of the chosen
        /// service and unchecks those of the other.
        /// </summary>
        public JMSServiceType ServiceType
        {
            get => _ServiceType;
            set
            {
                _ServiceType = value;
                NotifyPropertyChanged(nameof(ServiceType));
                UpdateMetrics();
            }
        }
        public string ReaderStream
        {
            get => _ReaderStream;
            set
            {
                _ReaderStream = value;
                NotifyPropertyChanged(nameof(ReaderStream));
            }
        }
        /// <summary>
        /// EML_WTI is rejected with NotSupportedException before any state changes. SendOnly is
        /// notified too because it depends on the type.
        /// </summary>
        public JMSMessageType MessageType
        {
            get => _MessageType;
            set
            {
                if (value == JMSMessageType.EML_WTI) throw new NotSupportedException("JMSOutboundTemplate do not support EML_WFI message type");
                _MessageType = value;
                NotifyPropertyChanged(nameof(MessageType));
                NotifyPropertyChanged(nameof(SendOnly));
            }
        }
        public string MessageTemplate
        {
            get => _MessageTemplate;
            set
            {
                _MessageTemplate = value;
                NotifyPropertyChanged(nameof(MessageTemplate));
            }
        }
        /// <summary>
        /// No range check is done. SendOnly is notified because values above 1 can make the case
        /// send-only.
        /// </summary>
        public int ReplicationFactor
        {
            get => _ReplicationFactor;
            set
            {
                _ReplicationFactor = value;
                NotifyPropertyChanged(nameof(ReplicationFactor));
                NotifyPropertyChanged(nameof(SendOnly));
            }
        }
        /// <summary>
        /// SendOnly is notified because turning this off makes a replicated RTR case send-only.
        /// </summary>
        public bool GenerateCorrId
        {
            get => _GenerateCorrId;
            set
            {
                _GenerateCorrId = value;
                NotifyPropertyChanged(nameof(GenerateCorrId));
                NotifyPropertyChanged(nameof(SendOnly));
            }
        }
        public JMSCompareRecord ACKsCompareOptions
        {
            get => _ACKsCompareOptions;
            set
            {
                _ACKsCompareOptions = value;
                NotifyPropertyChanged(nameof(ACKsCompareOptions));
            }
        }
        public bool RequireACKs
        {
            get => _RequireACKs;
            set
            {
                _RequireACKs = value;
                NotifyPropertyChanged(nameof(RequireACKs));
            }
        }
        public string ACKsWriterStream
        {
            get => _ACKsWriterStream;
            set
            {
                _ACKsWriterStream = value;
                NotifyPropertyChanged(nameof(ACKsWriterStream));
            }
        }
        public JMSCompareRecord TSRsCompareOptions
        {
            get => _TSRsCompareOptions;
            set
            {
                _TSRsCompareOptions = value;
                NotifyPropertyChanged(nameof(TSRsCompareOptions));
            }
        }
        public bool RequireTSRs
        {
            get => _RequireTSRs;
            set
            {
                _RequireTSRs = value;
                NotifyPropertyChanged(nameof(RequireTSRs));
            }
        }
        public string TSRsWriterStream
        {
            get => _TSRsWriterStream;
            set
            {
                _TSRsWriterStream = value;
                NotifyPropertyChanged(nameof(TSRsWriterStream));
            }
        }
        public JMSCompareRecord ExtractCompareOptions
        {
            get => _ExtractCompareOptions;
            set
            {
                _ExtractCompareOptions = value;
                NotifyPropertyChanged(nameof(ExtractCompareOptions));
            }
        }
        public ExtractDestinationEnum ExtractDestination
        {
            get => _ExtractDestination;
            set
            {
                _ExtractDestination = value;
                NotifyPropertyChanged(nameof(ExtractDestination));
            }
        }
        public string ExtractWriterStream
        {
            get => _ExtractStreamWriter;
            set
            {
                _ExtractStreamWriter = value;
                NotifyPropertyChanged(nameof(ExtractWriterStream));
            }
        }
        public string ExtractLocation
        {
            get => _ExtractLocation;
            set
            {
                _ExtractLocation = value;
                NotifyPropertyChanged(nameof(ExtractLocation));
            }
        }

        /// <summary>
        /// True for any type other than RTR, or for RTR replicated more than once without
        /// generating correlation IDs. RTR with factor 1 gives false. RTR with factor 3 and
        /// GenerateCorrId false gives true. RTR with factor 3 and GenerateCorrId true gives false.
        /// </summary>
        public bool SendOnly => MessageType != JMSMessageType.RTR || (ReplicationFactor > 1 && !GenerateCorrId);

        /// <summary>
        /// Creates the comparison records before anything can read them, then loads the metric
        /// catalogue. ReadAvailableMetrics runs part of its work through
        /// Application.Current.Dispatcher, so construction needs a running WPF application.
        /// </summary>
        public JMSOutboundTemplate()
        {
            ACKsCompareOptions = new JMSCompareRecord();
            TSRsCompareOptions = new JMSCompareRecord();
            ExtractCompareOptions = new JMSCompareRecord();
            ReadAvailableMetrics(true);
        }

        /// <summary>
        /// Loads a saved case. It chains to the parameterless constructor so the comparison records
        /// and metric list exist before ReadTemplateData fills them. Any failure is shown in a
        /// dialog and the partly loaded object is kept. Dirty is cleared either way, so the loaded
        /// values become the clean baseline.
        /// </summary>
        public JMSOutboundTemplate(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion) : this()
        {
            try
            {
                CurrentName = (string)testCaseDefinitionObject["name"];
                TestCaseDescription = (string)testCaseDefinitionObject["description"];
                TestCaseID = (string)testCaseDefinitionObject["id"];
                // The category is optional in older definitions, and the default is kept when it
                // is absent.
                if (testCaseDefinitionObject["testCaseCategory"] != null)
                {
                    Category = (string)testCaseDefinitionObject["testCaseCategory"];
                }
                var tempFolder = new DirectoryInfo(GlobalConfigs.TempFolder + "\\");
                // With no region path given, one is derived from the folder: the temp folder part
                // is removed, extended-length prefixes are stripped and a separator is prepended.
                // For example, temp "C:\T\" and folder "\\?\C:\T\cases\A" give "\cases\A". A UNC
                // prefix "\\?\UNC\" becomes "\\".
                SavePathInRegion = savePathInRegion ?? Path.DirectorySeparatorChar + testCaseFolder.FullName.Replace(tempFolder.FullName, "")
                                                                                      .Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "");
                IsExsistInRegion = savePathInRegion != null;
                IsLegacy = false;
                TestCaseDefinition.ReadExternalLinks(testCaseDefinitionObject, this);
                ExportConfigurations = TestCaseDefinition.ReadExportConfigurations(testCaseDefinitionObject);
                string acquireComment = string.Empty;
                // Returns the acquire records and, through the out parameter, the acquire comment.
                var acquireRecords = TestCaseDefinition.ReadAcquireWorkflow(testCaseDefinitionObject, out acquireComment);
                ConfigRecords = new ObservableCollection<ConfigRecord>(acquireRecords);
                AcquireComment = acquireComment;
                // Runs after the metric list exists, because SetMetric indexes MetricsInList.
                ReadTemplateData(testCaseDefinitionObject, testCaseFolder);
                UserID = summary.UserID;
                DateModified = summary.DateModified;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open JMS Outbound template", ex);
            }
            // Also runs after a failed load, so a half-read case starts out clean.
            Dirty = false;
        }

        /// <summary>
        /// The order matters: the info file goes to the temp folder first, and
        /// SaveDatasetAndBaseline creates the dataset folder that SaveConfigFiles writes into
        /// without creating it. The definition is written last.
        /// </summary>
        public void SaveTestCase(DirectoryInfo testCaseFolder)
        {
            // The long-path prefix lets deep folders exceed the classic path length limit.
            var pathAddAdditionalLengthSlashes = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(pathAddAdditionalLengthSlashes);
            SaveTestCaseInfo(testCaseFolder);
            SaveDatasetAndBaseline(testCaseFolder);
            SaveConfigFiles(testCaseFolder);
            SaveTestCaseDefinition(testCaseFolder);
        }

        /// <summary>
        /// Creates definition/ if needed and overwrites testcase_definition.cfg with the indented
        /// JSON from BuildTestCaseDefinition.
        /// </summary>
        private void SaveTestCaseDefinition(DirectoryInfo testCaseFolder)
        {
            var pathAddAdditionalLengthSlashes = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(pathAddAdditionalLengthSlashes);
            DirectoryInfo definitionFolder = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "definition"));
            if (!definitionFolder.Exists)
            {
                definitionFolder.Create();
            }
            ExportConfigurations = GetWorkflowItems();
            var definition = BuildTestCaseDefinition();
            string definitionPath = Path.Combine(definitionFolder.FullName, "testcase_definition.cfg");
            File.WriteAllText(definitionPath, definition);
        }
        /// <summary>
        /// Writes one line per non-null record to dataset/AcquireConfiguration.cfg. Each record's
        /// FileFolder is set to baseline in place before it is rendered. Nothing is written when
        /// there are no records, or when every record is null.
        /// </summary>
        private void SaveConfigFiles(DirectoryInfo testCaseFolder)
        {
            if (ConfigRecords.Count > 0)
            {
                string acquireText = string.Empty;
                foreach (var record in ConfigRecords)
                {
                    if (record != null)
                    {
                        record.FileFolder = DataFileFolder.baseline;
                        acquireText += record.GetRecordString() + Environment.NewLine;
                    }
                }
                if (!string.IsNullOrEmpty(acquireText))
                {
                    string configFilePath = $@"{testCaseFolder}\dataset\AcquireConfiguration.cfg";
                    configFilePath = Utils.AddExtendedLengthPathPrefix(configFilePath);
                    File.WriteAllText(configFilePath, acquireText);
                }
            }            
        }

        /// <summary>
        /// Ensures the dataset, baseline and prior folders exist, then copies each static baseline
        /// file of the enabled BASELINE comparisons into baseline, overwriting any file of the same
        /// name. Any failure is rethrown with a "Failed to copy baseline files" message, keeping
        /// the original as inner exception.
        /// </summary>
        private void SaveDatasetAndBaseline(DirectoryInfo testCaseFolder)
        {
            var datasetFolder = new DirectoryInfo(testCaseFolder.FullName + "\\dataset");
            if (!datasetFolder.Exists) { datasetFolder.Create(); }
            DirectoryInfo baselineFolder = new DirectoryInfo(testCaseFolder.FullName + "\\baseline");
            if (!baselineFolder.Exists)
            {
                baselineFolder.Create();
            }
            DirectoryInfo priorFolder = new DirectoryInfo(testCaseFolder.FullName + "\\prior");
            if (!priorFolder.Exists)
            {
                priorFolder.Create();
            }
            try
            {
                var relatedFiles = new List<DataFile>();
                if (RequireACKs && ACKsCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(ACKsCompareOptions.BaselineFile); }
                if (RequireTSRs && TSRsCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(TSRsCompareOptions.BaselineFile); }
                if (ExtractCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(ExtractCompareOptions.BaselineFile); }
                foreach (var file in relatedFiles.Where(x => x.Type == FileType.Static))
                {
                    // Converts the source to an extended-length path. "C:\d\f.xml" becomes
                    // "\\?\C:\d\f.xml", "\\host\share\f.xml" becomes "\\?\UNC\host\share\f.xml",
                    // and a path already starting with "\\?\" is kept as is.
                    var filePath = (file.FileInfo.FullName.StartsWith(@"\\?\") ? string.Empty : @"\\?\")
                                 + (file.FileInfo.FullName.StartsWith(@"\\") && !file.FileInfo.FullName.StartsWith(@"\\?\") ?
                                    @"UNC\" + file.FileInfo.FullName.Substring(2) : file.FileInfo.FullName);
                    var file1 = new FileInfo(filePath);
                    var fileName = file1.Name;
                    var newPath = Path.Combine(baselineFolder.FullName, fileName);
                    // The case-insensitive comparison skips copying a file onto itself when the
                    // case is re-saved in place. A missing source is skipped without error.
                    if (!newPath.Equals(file1.FullName, StringComparison.OrdinalIgnoreCase) && file1.Exists)
                    {
                        file1.CopyTo(newPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to copy baseline files. Reason: {Environment.NewLine}{ex.Message}", ex);
            }
        }

        /// <summary>
        /// Builds the full definition as indented JSON. templateData is embedded as a JSON string,
        /// which is why ReadTemplateData parses it a second time. routeType repeats the case name.
        /// Every region path is the folder prefix joined to a relative path.
        /// </summary>
        public string BuildTestCaseDefinition()
        {
            var definitionObject = new JObject();
            var testCaseFilesArray = CollectDataFilesJArray();
            definitionObject.Add("name", CurrentName);
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                definitionObject.Add("id", TestCaseID);
            }
            definitionObject.Add("description", TestCaseDescription);
            definitionObject.Add("testCaseType", TestCaseModule.JMS_OUTBOUND.ToString());
            definitionObject.Add("testCaseCategory", Category);
            definitionObject.Add("routeType", CurrentName);
            definitionObject.Add("testCaseFolder", _FolderPathInRegionForTestCase);
            definitionObject.Add("definitionFile", _FolderPathInRegionForTestCase + "definition/testcase_definition.cfg");
            definitionObject.Add("dataFiles", testCaseFilesArray);
            // Serialized to single-line text and stored as a string value, not as a nested object.
            var templateData = BuildTemplateData().ToString(Newtonsoft.Json.Formatting.None);
            definitionObject.Add("templateData", templateData);
            var exportConfigurationArray = TestCaseDefinition.BuildExportConfigurationsArray(ExportConfigurations);
            definitionObject.Add("exportConfigurations", exportConfigurationArray);
            JObject externalLinksObject = TestCaseDefinition.BuildExternalLinksObject(this);
            definitionObject.Add("externalLinks", externalLinksObject);
            JObject aquireWorkflow = TestCaseDefinition.BuildAcquireWorkflow(ConfigRecords, AcquireComment);
            definitionObject.Add("acquireWorkflow", aquireWorkflow);
            // CollectMatchingsJArray always returns an array, possibly empty, so
            // matchingDefinitions is written each time.
            var matchingsArray = CollectMatchingsJArray();
            if (matchingsArray != null) { definitionObject.Add("matchingDefinitions", matchingsArray); } 
            // The profile names come from the profile file name, cut at its last dot. For example
            // "cmp.cfg" gives profiles/cmp.cfg, profiles/cmp_current.dat and
            // profiles/cmp_prior.dat. "a.b.cfg" gives the stem "a.b", and a name without a dot is
            // used whole.
            if(!string.IsNullOrEmpty(_ComparisonProfilePath))
            {
                var fileInfo = new FileInfo(_ComparisonProfilePath);
                definitionObject.Add("profileName", fileInfo.Name);
                var profileFilesArray = new JArray();
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + fileInfo.Name);
                var mismatchProfileFileNamePart = fileInfo.Name.Contains('.') ? fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf('.')) : fileInfo.Name;
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + mismatchProfileFileNamePart + "_current.dat");
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + mismatchProfileFileNamePart + "_prior.dat");
                definitionObject.Add("mismatchesProfiles", profileFilesArray);
            }
            else
            {
                definitionObject.Add("profileName", "profile.cfg");
                var profileFilesArray = new JArray();
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + "profile.cfg");
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + "profile_current.dat");
                profileFilesArray.Add(_FolderPathInRegionForTestCase + "profiles/" + "profile_prior.dat");
                definitionObject.Add("mismatchesProfiles", profileFilesArray);
            }
            return definitionObject.ToString(Formatting.Indented);
        }

        /// <summary>
        /// Lists extra matching definition files for the BASELINE comparisons. A comparison with a
        /// named definition adds "/matchingdefs/&lt;name&gt;.json", so "ack" gives
        /// "/matchingdefs/ack.json". The entry is skipped when the core matchings already contain
        /// the name under dynamic/msgcenter/auto_tester/matchingdefs.
        /// </summary>
        private JArray CollectMatchingsJArray()
        {
            var matchingsArray = new JArray();
            var defaultMatchingDefinitionsFilePath = Utils.GetCoreMatchings();
            foreach (var compareRecord in new JMSCompareRecord[] { ACKsCompareOptions, TSRsCompareOptions, ExtractCompareOptions }
                                          .Where(x => x.CompareType == JMSCompareType.BASELINE))
            {
                if (!string.IsNullOrEmpty(compareRecord.MatchingDefinition) && 
                    !defaultMatchingDefinitionsFilePath.Contains($"dynamic/msgcenter/auto_tester/matchingdefs" +
                    $"{Path.AltDirectorySeparatorChar}{compareRecord.MatchingDefinition}.json"))
                {
                    matchingsArray.Add($"/matchingdefs/{compareRecord.MatchingDefinition}.json");
                }
            }
            return matchingsArray;
        }

        /// <summary>
        /// Lists the region paths of the case's data files: the acquire config when records exist,
        /// then "baseline/&lt;name&gt;" for each static baseline file of an enabled BASELINE
        /// comparison. It uses the same selection as GetRelevantFiles and SaveDatasetAndBaseline.
        /// </summary>
        private JArray CollectDataFilesJArray()
        {
            var testCaseFilesArray = new JArray();
            if (ConfigRecords.Count > 0)
            {
                testCaseFilesArray.Add(_FolderPathInRegionForTestCase + @"dataset/AcquireConfiguration.cfg");
            }
            var relatedFiles = new List<DataFile>();
            if (RequireACKs && ACKsCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(ACKsCompareOptions.BaselineFile); }
            if (RequireTSRs && TSRsCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(TSRsCompareOptions.BaselineFile); }
            if (ExtractCompareOptions.CompareType == JMSCompareType.BASELINE) { relatedFiles.Add(ExtractCompareOptions.BaselineFile); }
            foreach (var file in relatedFiles.Where(x => x.Type == FileType.Static))
            {
                testCaseFilesArray.Add(_FolderPathInRegionForTestCase + "baseline/" + file.Name);
            }

            return testCaseFilesArray;
        }

        /// <summary>
        /// With test-suite support only, writes BuildTestCaseInfo's JSON to
        /// &lt;temp&gt;\testcaseinfo\&lt;name&gt;.cfg, creating the folder if needed. A write
        /// failure is rethrown with a prefixed message.
        /// </summary>
        private void SaveTestCaseInfo(DirectoryInfo testCaseFolder)
        {
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                string tempPlanInfoPath = GlobalConfigs.TempFolder + "\\testcaseinfo\\";
                tempPlanInfoPath = Utils.AddExtendedLengthPathPrefix(tempPlanInfoPath);
                DirectoryInfo planInfoDirectory = new DirectoryInfo(tempPlanInfoPath);
                if (!planInfoDirectory.Exists) { planInfoDirectory.Create(); }
                try
                {
                    var testCaseInfo = BuildTestCaseInfo();
                    File.WriteAllText(Path.Combine(tempPlanInfoPath, CurrentName + ".cfg"), testCaseInfo);
                }
                catch (Exception ex)
                {
                    throw new Exception("Errors during test plan config file writing: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Always writes the service and the inbound message. Verification and metrics sections are
        /// added only when the case is not send-only. Within them, acknowledgements and TSRs depend
        /// on their Require flags, while extracts and metricsCollection are always present.
        /// </summary>
        public JObject BuildTemplateData()
        {
            var templateData = new JObject
            {
                { "service", ServiceType.ToString() },
                { "inboundMessage", BuildInboundMessageObj() }
            };
            if (!SendOnly)
            {
                if (RequireACKs) { templateData.Add("acknowledgements", BuildACKsObj()); }
                if (RequireTSRs) { templateData.Add("tsrs", BuildTSRsObj()); }
                templateData.Add("extracts", BuildExtractObj());
                templateData.Add("metricsCollection", BuildMetricsCollection()); 
            }
            return templateData;
        }

        private JObject BuildInboundMessageObj()
        {
            JObject inboundMessage = new JObject
            {
                { "readerStreamName", ReaderStream },
                { "type", MessageType.ToString() },
                { "template", MessageTemplate },
                { "replicationFactor", ReplicationFactor }
            };
            // The correlation ID flag is left out for the Message type. On load a missing flag
            // keeps the current value.
            if (MessageType != JMSMessageType.Message) { inboundMessage.Add("generateCorrelationID", GenerateCorrId); }
            return inboundMessage;
        }

        /// <summary>
        /// Acknowledgements always target a JMS destination, given by its writer stream, and carry
        /// the comparison options as their verification block.
        /// </summary>
        private JObject BuildACKsObj()
        {
            var ackObj = new JObject
            {
                { "destination", new JObject{
                                { "type", "JMS_DESTINATION"},
                                { "writerStreamName", ACKsWriterStream }
                                }
                },
                { "verification", ACKsCompareOptions.ToJSON() }
            };
            return ackObj;
        }
        /// <summary>
        /// Same shape as the acknowledgement block, using the TSR writer stream and comparison
        /// options.
        /// </summary>
        private JObject BuildTSRsObj()
        {
            var ackObj = new JObject
            {
                { "destination", new JObject{
                                { "type", "JMS_DESTINATION"},
                                { "writerStreamName", TSRsWriterStream }
                                }
                },
                { "verification", TSRsCompareOptions.ToJSON() }
            };
            return ackObj;
        }
        /// <summary>
        /// The destination always carries its type. Only the field for that type is added:
        /// appServerFolder for APP_SERVER, writerStreamName for JMS_DESTINATION. Any other value
        /// gets the type alone.
        /// </summary>
        private JObject BuildExtractObj()
        {
            var extractsObj = new JObject();
            JObject destinationObj = new JObject
            {
                { "type", ExtractDestination.ToString() }
            };
            switch (ExtractDestination)
            {
                case ExtractDestinationEnum.APP_SERVER:
                    destinationObj.Add("appServerFolder", ExtractLocation);
                    break;
                case ExtractDestinationEnum.JMS_DESTINATION:
                    destinationObj.Add("writerStreamName", ExtractWriterStream);
                    break;
            }
            extractsObj.Add("destination", destinationObj);
            extractsObj.Add("verification", ExtractCompareOptions.ToJSON());
            return extractsObj;
        }

        /// <summary>
        /// Restores the settings written by BuildTemplateData. A service, message type or extract
        /// destination that does not parse throws, and so does a missing required key. The loading
        /// constructor catches these and reports them.
        /// </summary>
        public void ReadTemplateData(JObject testCaseDefinitionObj, DirectoryInfo testCaseFolder)
        {
            var testCasedTemplate = testCaseDefinitionObj["templateData"].ToString();
            JObject templateData = JObject.Parse(testCasedTemplate);
            JMSServiceType service = default(JMSServiceType);
            string serviceString = (string)templateData["service"];
            if (!Enum.TryParse<JMSServiceType>(serviceString, out service)) throw new Exception("Failed to read ServiceType for template data");
            ServiceType = service;
            var inboundMessageObj = (JObject)templateData["inboundMessage"];
            ReaderStream = (string)inboundMessageObj["readerStreamName"];
            var inboundMessageType = JMSMessageType.RTR;
            var typeString = inboundMessageObj["type"].ToString();
            if (!Enum.TryParse<JMSMessageType>(typeString, out inboundMessageType)) throw new Exception("Failed to read inbound message type from template data.");
            // The inbound type, factor and correlation flag are all set before SendOnly is tested
            // below, so it reflects the loaded values. An EML_WTI value throws here from the
            // setter.
            MessageType = inboundMessageType;
            MessageTemplate = inboundMessageObj["template"].ToString();
            ReplicationFactor = (int)inboundMessageObj["replicationFactor"];
            if (inboundMessageObj["generateCorrelationID"] != null)
            {
                GenerateCorrId = (bool)inboundMessageObj["generateCorrelationID"];
            }
            // Send-only definitions have no verification or metrics sections, so none are read.
            if (!SendOnly)
            {
                JObject ACKsObj =(JObject)templateData["acknowledgements"];
                // A present section turns its Require flag on. An absent one leaves the flag as it
                // is, false on a newly constructed object.
                if (ACKsObj != null)
                {
                    RequireACKs = true;
                    var destinationObj = (JObject)ACKsObj["destination"];
                    ACKsWriterStream = destinationObj["writerStreamName"].ToString();
                    var ACKsCompareRecord = (JObject)ACKsObj["verification"];
                    ACKsCompareOptions = new JMSCompareRecord(ACKsCompareRecord);
                }
                JObject TSRsObj = (JObject)templateData["tsrs"];
                if (TSRsObj != null)
                {
                    RequireTSRs = true;
                    var destinationObj = (JObject)TSRsObj["destination"];
                    TSRsWriterStream = destinationObj["writerStreamName"].ToString();
                    var TSRsCompareRecord = (JObject)TSRsObj["verification"];
                    TSRsCompareOptions = new JMSCompareRecord(TSRsCompareRecord);
                }

                // Extracts are always written when not send-only, so a missing section here fails
                // with an exception.
                JObject extractObj = (JObject)templateData["extracts"];
                JObject destinationJson = (JObject)extractObj["destination"];
                ExtractDestinationEnum destinationT = ExtractDestinationEnum.APP_SERVER;
                string destinationS = destinationJson["type"].ToString();
                if (!Enum.TryParse<ExtractDestinationEnum>(destinationS, out destinationT)) throw new Exception("Failed to read extract destination type");
                ExtractDestination = destinationT;
                switch (ExtractDestination)
                {
                    case ExtractDestinationEnum.APP_SERVER:
                        ExtractLocation = destinationJson["appServerFolder"].ToString();
                        break;
                    case ExtractDestinationEnum.JMS_DESTINATION:
                        ExtractWriterStream = destinationJson["writerStreamName"].ToString();
                        break;
                }
                var extractsCompareRecord = (JObject)extractObj["verification"];
                ExtractCompareOptions = new JMSCompareRecord(extractsCompareRecord);

                // Loaded after the service is set, so tolerances marked checked here are not reset
                // by UpdateMetrics later in this method.
                var metricsArray = (JArray)templateData["metricsCollection"];
                ReadMetrics(metricsArray);                
            }
        }

        /// <summary>
        /// Groups every checked leaf metric with a set tolerance under its parent path. Each group
        /// is written as {name, metricDetails: {baselines: [...]}}. With an empty metric list the
        /// array is empty.
        /// </summary>
        public JArray BuildMetricsCollection()
        {
            var metricsCollection = new JArray();
            if (MetricsInList.Count > 0)
            {
                foreach (KeyValuePair<string, HashSet<ToleranceRecord>> item in GetAllFilledBaselines(MetricsInList.Values))
                {
                    var block = new JObject();
                    block.Add("name", item.Key);
                    block.Add("metricDetails", new JObject(new JProperty("baselines", BuildMetricsDetailesArray(item.Value))));
                    metricsCollection.Add(block);
                }
            }
            return metricsCollection;
        }

        /// <summary>
        /// Each record becomes {particle, baseValue, tolerance}, with the tolerance type stored as
        /// its integer enum value.
        /// </summary>
        private JArray BuildMetricsDetailesArray(HashSet<ToleranceRecord> items)
        {
            var metricsArray = new JArray();
            foreach (ToleranceRecord record in items)
            {
                var item = new JObject();
                item.Add("particle", record.MetricName);
                item.Add("baseValue", record.BaseValue);
                var tolerance = new JObject();
                tolerance.Add("toleranceType", (int)record.ToleranceType);
                tolerance.Add("leftMargin", record.LeftMargin);
                tolerance.Add("rightMargin", record.RightMargin);
                item.Add("tolerance", tolerance);
                metricsArray.Add(item);
            }
            return metricsArray;
        }

        /// <summary>
        /// Checks metrics whose key starts with "MC " only for the MC service, and those starting
        /// with "MC2 " only for MC2. The trailing space keeps "MC2 LB" out of the "MC " group. Keys
        /// with neither prefix are left alone.
        /// </summary>
        private void UpdateMetrics()
        {
            if (MetricsInList == null) return;
            foreach (var record in MetricsInList)
            {
                if (record.Key.StartsWith("MC "))
                {
                    record.Value.IsChecked = ServiceType == JMSServiceType.MC;
                }
                else if (record.Key.StartsWith("MC2 "))
                {
                    record.Value.IsChecked = ServiceType == JMSServiceType.MC2;
                }
            }
        }
        /// <summary>
        /// Takes leaf items not explicitly unchecked whose tolerance narrows at least one side.
        /// Both margins infinite means no tolerance, and the item is skipped. The full name is
        /// split at its last '/', so "Throughput (Requests per Second)/average" gives group
        /// "Throughput (Requests per Second)" and metric "average". Names without '/' are skipped.
        /// </summary>
        private Dictionary<string, HashSet<ToleranceRecord>> GetAllFilledBaselines(IEnumerable<MetricItem> items)
        {
            var baselines = new Dictionary<string, HashSet<ToleranceRecord>>();
            foreach (MetricItem item in items.Where(x => x.IsChecked != false))
            {
                if (!item.HasItems)
                {
                    if (item.Tolerance.LeftMargin != double.NegativeInfinity || item.Tolerance.RightMargin != double.PositiveInfinity)
                    {
                        var nameParts = item.FullName.Split('/');
                        if (nameParts.Count() > 1)
                        {
                            var metricName = nameParts.Last();
                            var metricKey = item.FullName.Remove(item.FullName.LastIndexOf('/'));
                            if (baselines.ContainsKey(metricKey))
                            {
                                baselines[metricKey].Add(new ToleranceRecord(item.Tolerance) { MetricName = metricName });
                            }
                            else
                            {
                                baselines[metricKey] = new HashSet<ToleranceRecord> { new ToleranceRecord(item.Tolerance) { MetricName = metricName } };
                            }
                        }
                    }
                }
            }
            return baselines;
        }

        /// <summary>
        /// Builds the performance and resource trees from the embedded catalogue, then flattens
        /// them into MetricsInList and applies the service filter on the UI dispatcher.
        /// readIsDefault false makes every item start with isDefault false. Any failure is rethrown
        /// as "Failed to read available metrics".
        /// </summary>
        public void ReadAvailableMetrics(bool readIsDefault = true)
        {
            try
            {
                var metricsObject = _ResourceConsumption;
                var performanceMetricsObject = (JObject)metricsObject["performanceMetrics"];
                var perfMetrics = BuildMetricsTree(performanceMetricsObject, readIsDefault);
                var resourceConsumptionMetricsObject = (JObject)metricsObject["resourceConsumptionMetrics"];
                var resConsumptionMetrics = BuildMetricsTree(resourceConsumptionMetricsObject, readIsDefault);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GetMetricsInList(perfMetrics.Concat(resConsumptionMetrics));
                    UpdateMetrics();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to read available metrics. Reason: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Walks the tree recursively and stores only leaves. A repeated FullName overwrites the
        /// earlier entry.
        /// </summary>
        private void GetMetricsInList(IEnumerable<MetricItem> items)
        {
            foreach (MetricItem item in items)
            {
                if (item.HasItems)
                {
                    GetMetricsInList(item.Items);
                }
                else
                {
                    MetricsInList[item.FullName] = item;
                }
            }
        }
        /// <summary>
        /// Starts the recursion at rootConfigurationId. Any failure, such as a missing key, a bad
        /// cast or an unknown configuration id, is replaced by one generic message without the
        /// inner exception.
        /// </summary>
        private IEnumerable<MetricItem> BuildMetricsTree(JObject metricsObject, bool readIsDefault = true)
        {
            try
            {
                int rootConfigurationId = (int)metricsObject["rootConfigurationId"];
                JArray configurations = (JArray)metricsObject["configurations"];
                return BuildConfigurationElements(configurations, rootConfigurationId, readIsDefault);
            }
            catch
            {
                throw new Exception("Available metrics json file is not valid.");
            }
        }
        /// <summary>
        /// Turns the configuration with the given id into items, attaching children from each
        /// element's subConfigurationId by recursion, and returns them sorted by name. First throws
        /// when the id is absent, and ids must not form a cycle. Example: performance root 3 yields
        /// "Request Processing Time (Roundtrip)", whose children come from configuration 1, ahead
        /// of "Throughput (Requests per Second)", whose child is configuration 2's "average".
        /// </summary>
        private IEnumerable<MetricItem> BuildConfigurationElements(JArray configurationsArray, int configurationId, bool readIsDefault = true)
        {
            var items = new List<MetricItem>();
            var configuration = (JObject)configurationsArray.First(confElement => (int)confElement["configurationId"] == configurationId);
            var leaves = (JArray)configuration["configurationElements"];
            foreach (JObject leaf in leaves)
            {
                var itemName = (string)leaf["configurationElementName"];
                int configurationElementId = (int)leaf["configurationElementId"];
                // isDefault is true only when the key exists, readIsDefault is true and the stored
                // value is true.
                bool isDefault = leaf["isDefault"] != null & readIsDefault ? (bool)leaf["isDefault"] : false;
                var item = new MetricItem(itemName, configurationId, configurationElementId, isDefault);
                if (leaf["subConfigurationId"] != null)
                {
                    int subConfigurationId = (int)leaf["subConfigurationId"];
                    IEnumerable<MetricItem> childItems = BuildConfigurationElements(configurationsArray, subConfigurationId, readIsDefault);
                    foreach (var childItem in childItems)
                    {
                        item.AddItem(childItem);
                    }
                }
                items.Add(item);
            }

            return items.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Each block's metricDetails is read through its first property, whatever its name, and
        /// that property's values are taken as the baseline records.
        /// </summary>
        private void ReadMetrics(JArray metricsArray)
        {
            foreach (JObject metric in metricsArray)
            {
                var name = (string)metric["name"];
                var metricDetails = (JObject)metric["metricDetails"];
                var metricBaselinesProperty = metricDetails.Properties().First();
                var metricBaselines = metricBaselinesProperty.Values();
                SetMetric(metricBaselines, name);
            }
        }

        /// <summary>
        /// Each record is looked up as "&lt;block name&gt;/&lt;particle&gt;". An unknown name
        /// throws KeyNotFoundException. A found metric is marked checked, and when a tolerance is
        /// stored its settings replace the item's tolerance. baseValue must then be present too.
        /// </summary>
        private void SetMetric(IEnumerable<JToken> baselineCollection, string name)
        {
            foreach (JObject metric in baselineCollection)
            {
                var metricName = name + Path.AltDirectorySeparatorChar + (string)metric["particle"];
                var metricItem = MetricsInList[metricName];
                metricItem.IsChecked = true;
                if (metric["tolerance"] != null)
                {
                    JObject tolerance = (JObject)metric["tolerance"];
                    metricItem.Tolerance = new ToleranceRecord(metricItem.FullName)
                    {
                        BaseValue = (double)metric["baseValue"],
                        LeftMargin = (double)tolerance["leftMargin"],
                        RightMargin = (double)tolerance["rightMargin"],
                        ToleranceType = (ToleranceTypeEnum)(int)tolerance["toleranceType"]
                    };
                }
            }
        }

        /// <summary>
        /// The shared metric catalogue parsed once per process. Configuration ids reference one
        /// another through subConfigurationId, starting from rootConfigurationId 3 for performance
        /// and 5 for resources. Resource leaves sit four levels down, for example "MC Reader" then
        /// "CPU" then "percent" then "delta", and the "MC " and "MC2 " prefixes of the top names
        /// drive UpdateMetrics.
        /// </summary>
        private static JObject _ResourceConsumption = JObject.Parse(@"{ 
  ""performanceMetrics"": {
    ""configurations"": [
	  {
	    ""configurationId"": 1,
		""configurationElements"": [
		  { 
            ""configurationElementId"": 1, 
            ""configurationElementName"": ""min"", 
            ""isDefault"": true 
          }, 
          { 
            ""configurationElementId"": 2, 
            ""configurationElementName"": ""max"", 
            ""isDefault"": true 
          }, 
          { 
            ""configurationElementId"": 3, 
            ""configurationElementName"": ""average"", 
            ""isDefault"": true 
          },   
          { 
            ""configurationElementId"": 4, 
            ""configurationElementName"": ""mean"", 
            ""isDefault"": true 
          }, 
          { 
            ""configurationElementId"": 5, 
            ""configurationElementName"": ""deviation"", 
            ""isDefault"": true 
          }, 
          { 
            ""configurationElementId"": 6, 
            ""configurationElementName"": ""mean90"", 
            ""isDefault"": true 
          }, 
          { 
            ""configurationElementId"": 7, 
            ""configurationElementName"": ""deviation90"", 
            ""isDefault"": true 
          }
        ]
      },
	  {
	    ""configurationId"": 2,
		""configurationElements"": [
          { 
            ""configurationElementId"": 1, 
            ""configurationElementName"": ""average"", 
            ""isDefault"": true 
          }
        ]
      },
	  {
	    ""configurationId"": 3,
		""configurationElements"": [
		  { 
            ""configurationElementId"": 1, 
            ""configurationElementName"": ""Throughput (Requests per Second)"",
			""subConfigurationId"": 2
          }, 
          { 
            ""configurationElementId"": 2, 
            ""configurationElementName"": ""Request Processing Time (Roundtrip)"",
			""subConfigurationId"": 1			
          }
        ]
      }
    ],
	""rootConfigurationId"": 3
  }, 
  ""resourceConsumptionMetrics"": {
     ""configurations"": [
	                  {
	                    ""configurationId"": 1,
		                ""configurationElements"": [
                          { 
                            ""configurationElementId"": 6, 
                            ""configurationElementName"": ""delta"", 
                            ""isDefault"": false 
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 2,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""percent"",
			                ""subConfigurationId"": 1
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 3,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""resident"",
			                ""subConfigurationId"": 1
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 4,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""CPU"",
			                ""subConfigurationId"": 2
                          }, 
                          { 
                            ""configurationElementId"": 2, 
                            ""configurationElementName"": ""Memory"",
			                ""subConfigurationId"": 3			
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 5,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""MC Processor *"",
			                ""subConfigurationId"": 4
                          }, 
		                  { 
                            ""configurationElementId"": 2, 
                            ""configurationElementName"": ""MC Reader"",
			                ""subConfigurationId"": 4
                          },
		                  { 
                            ""configurationElementId"": 3, 
                            ""configurationElementName"": ""MC CMD Executor"",
			                ""subConfigurationId"": 4
                          },
		                  { 
                            ""configurationElementId"": 4, 
                            ""configurationElementName"": ""MC2 Worker *"",
			                ""subConfigurationId"": 4
                          },
		                  { 
                            ""configurationElementId"": 5, 
                            ""configurationElementName"": ""MC2 LB"",
			                ""subConfigurationId"": 4
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 6,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""CPU"",
			                ""subConfigurationId"": 7
                          }, 
                          { 
                            ""configurationElementId"": 2, 
                            ""configurationElementName"": ""Memory"",
			                ""subConfigurationId"": 8			
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 7,
		                ""configurationElements"": [
		                  { 
                            ""configurationElementId"": 1, 
                            ""configurationElementName"": ""combined"",
			                ""subConfigurationId"": 1
                          }
                        ]
                      },
	                  {
	                    ""configurationId"": 8,
		                ""configurationElements"": [
                          { 
                            ""configurationElementId"": 3, 
                            ""configurationElementName"": ""used"",
			                ""subConfigurationId"": 1
                          }
                        ]
                      }
                    ],
	                ""rootConfigurationId"": 5
                  }
}
                ");
    }
}
