/*
 * Models one step of a templated test-case phase for a WPF editor. It holds the step's action
 * type, target workflow or stream, data source, data files and workflow parameters, raises change
 * notifications for bindings, and reports field errors through IDataErrorInfo. Setting ActionType
 * drives most of the state: it clears parameters and files, resets the enable flags, then picks a
 * workflow name, seeds default parameters and enables or disables fields for the chosen type.
 * Several setters cascade into one another. Commands open dialogs whose callbacks replace the
 * step's parameters, models or files, and UpdateParametersForSpecialTypes and
 * GenerateDeleteActivityFilesForEntities derive final parameters and files from them.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.DataFiles;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RegressionTool.Editors.TemplatedTestCase
{
    public class PhaseStep : PhaseStepBase, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Workflow name that the ActionType setter assigns when the step becomes an Extract.
        /// </summary>
        private const string GENERIC_EXTRACT_WRF = "eagle_wrf_generic_extract";
        private const string REST_EXTRACT_WRF = "eagle_autotest_rest_call";
        private const string SOAP_EXTRACT_WRF = "eagle_autotest_soap_call_wrf";

        private GenerateActionType _ActionType = GenerateActionType.CustomWorkflow;
        private string _Name = string.Empty;
        private string _DataSource = string.Empty;
        private string _CMDeliveryStream = string.Empty;
        private string _DataFileMask = string.Empty;
        private string _WorkFlowName = string.Empty;
        private string _FeedType = string.Empty;
        private string _ObjectName = string.Empty;
        /// <summary>
        /// Stays null until UID is first read, when a new GUID is generated and kept.
        /// </summary>
        private string _UID = null;
        private string _Comment = string.Empty;
        private bool _StreamingMode = false;

        /// <summary>
        /// Filled only when ActionType becomes ExtractCM; the ObjectName validation checks against
        /// it.
        /// </summary>
        private List<string> _FeedTypesList;
        private List<DataFile> _DataFiles;
        private IEnumerable<string> _AvailableSteps;
        private Dictionary<string, string> _WorkflowParameters;
        private ConfigRecord _SQLConfigRecord;
        private AccountingEventsModel _AccountingEventsModel;

        /// <summary>
        /// Starting values for the UI flags; the constructor sets ActionType, which overwrites most
        /// of them straight away.
        /// </summary>
        private bool _IsActionTypeComboBox_Enabled = true;
        private bool _IsWorkFlowOrStreamName_Editable = true;
        private bool _FeedTypeField_Enabled = false;
        private bool _IsDataFiles_Available = true;
        private bool _IsDataSource_Enabled = true;
        private bool _IsWorkflowParameters_Available = true;
        private bool _IsDataFileMask_Enabled = false;
        private bool _IsStreamingMode_Enabled = false;

        /// <summary>
        /// Starts as an empty sequence, so the display text and the delete-activity loop work
        /// before any entities are chosen.
        /// </summary>
        private IEnumerable<string> _Entities = Enumerable.Empty<string>();

        #endregion

        #region Properties

        /// <summary>
        /// WPF bindings call this indexer with a property name after that property raises a change.
        /// An empty string means the field is valid, and any other text is shown as its error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;

                switch (columnName)
                {
                    case nameof(Name):
                        if (string.IsNullOrEmpty(Name))
                        {
                            result = "This field can't be empty";
                        }
                        break;

                    case nameof(ObjectName):
                        // "N/A" is the value IsFeedTypeField_Enabled writes when the field is
                        // disabled, so it passes. Any other non-empty value must appear in
                        // FeedTypesList.
                        if (string.IsNullOrEmpty(ObjectName))
                        {
                            result = "This field can't be empty";
                        }
                        else if (ObjectName != "N/A" && !FeedTypesList.Any(x => x == ObjectName))
                        {
                            result = "This is unavailable Feed Type";
                        }
                        break;

                    case nameof(WorkflowOrStreamName):
                        if (string.IsNullOrEmpty(WorkflowOrStreamName))
                        {
                            result = "This field can't be empty";
                        }
                        break;
                    case nameof(DataSource):
                    case nameof(AvailableSteps):
                        // The result is an error flag. An empty DataSource never errors. A
                        // non-empty one errors when AvailableSteps is null or lacks it. For
                        // example, DataSource "S1" with AvailableSteps {"S2"} gives the error,
                        // while {"S1","S2"} gives none.
                        var isDataSourceAvailableInSteps = !string.IsNullOrEmpty(_DataSource) && (_AvailableSteps == null || !_AvailableSteps.Contains(_DataSource));
                        if (isDataSourceAvailableInSteps)
                        {
                            result = "This is unavailable Data Source";
                        }
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// There is no object-level error; only the per-property checks in the indexer report
        /// problems.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Read from shared toolbar details; the constructor's InitialLoad_Finished handler
        /// re-raises this property so bindings pick up the change.
        /// </summary>
        public bool IsInitialLoad_Finished => GlobalConfigs.toolbarInfo.Details.IsInitialLoad_Finished;

        /// <summary>
        /// True only for an Extract step whose ExtractModel exists and uses REST; SOAP is checked
        /// the same way just below.
        /// </summary>
        public bool IsREST_Extract => this.ActionType == GenerateActionType.Extract &&
                                      this.ExtractModel != null &&
                                      this.ExtractModel.RequestType == RequestType.REST;

        public bool IsSOAP_Extract => this.ActionType == GenerateActionType.Extract &&
                                      this.ExtractModel != null &&
                                      this.ExtractModel.RequestType == RequestType.SOAP;

        /// <summary>
        /// These six action types run as workflows. Every other type counts as a translator step
        /// when it has a data source, and as an execute-CM step when it has none.
        /// </summary>
        public bool IsWorkflow => ActionType == GenerateActionType.Extract || ActionType == GenerateActionType.Load ||
                                  ActionType == GenerateActionType.Delete || ActionType == GenerateActionType.AccountingSetup ||
                                  ActionType == GenerateActionType.AccountingProcessing || ActionType == GenerateActionType.CustomWorkflow;

        /// <summary>
        /// For example, a Copy step has its data source disabled and cleared, so it is execute-CM
        /// and keeps its CMDeliveryStream.
        /// </summary>
        public bool IsExecuteCM => !IsWorkflow && !HasDataSource;

        public bool IsTranslator => !IsWorkflow && HasDataSource;

        public bool HasDataSource => !string.IsNullOrEmpty(DataSource);

        /// <summary>
        /// Lazily generated on the first read and then fixed for the life of the object.
        /// </summary>
        public string UID => _UID ?? (_UID = Guid.NewGuid().ToString());

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;

                // Listeners hear about the rename before bindings are notified.
                StepNameChanged?.Invoke();

                NotifyPropertyChanged(nameof(Name));
            }
        }

        public string DataSource
        {
            get => _DataSource;
            set
            {
                _DataSource = value;

                // The file mask is only editable while a data source is set, so clearing the
                // source also disables the mask.
                IsDataFileMask_Enabled = !string.IsNullOrEmpty(value);

                // CMDeliveryStream only applies to execute-CM steps. Setting a data source makes
                // the step a translator and clears the stream.
                if (!IsExecuteCM)
                {
                    CMDeliveryStream = string.Empty;
                }

                // AvailableSteps and DataSource share one validation case, so both names are
                // raised and bindings re-query the indexer for each.
                NotifyPropertyChanged(nameof(AvailableSteps));
                NotifyPropertyChanged(nameof(DataSource));
                NotifyPropertyChanged(nameof(HasDataSource));
                NotifyPropertyChanged(nameof(IsTranslator));
                NotifyPropertyChanged(nameof(IsExecuteCM));
            }
        }

        public string CMDeliveryStream
        {
            get => _CMDeliveryStream;
            set
            {
                _CMDeliveryStream = value;

                NotifyPropertyChanged(nameof(CMDeliveryStream));
            }
        }
        public string DataFileMask
        {
            get => _DataFileMask;
            set
            {
                _DataFileMask = value;

                NotifyPropertyChanged(nameof(DataFileMask));
            }
        }

        public bool IsDataFileMask_Enabled
        {
            get => _IsDataFileMask_Enabled;
            set
            {
                _IsDataFileMask_Enabled = value;

                NotifyPropertyChanged(nameof(IsDataFileMask_Enabled));
            }
        }

        public bool IsStreamingMode_Enabled
        {
            get => _IsStreamingMode_Enabled;
            set
            {
                _IsStreamingMode_Enabled = value;

                NotifyPropertyChanged(nameof(IsStreamingMode_Enabled));
            }
        }

        public bool IsDataSource_Enabled
        {
            get => _IsDataSource_Enabled;
            set
            {
                _IsDataSource_Enabled = value;

                // Disabling the field also clears its value through the DataSource setter, which
                // cascades into the mask flag and CMDeliveryStream.
                if (!value)
                {
                    DataSource = string.Empty;
                }

                NotifyPropertyChanged(nameof(IsDataSource_Enabled));
            }

        }

        public IEnumerable<string> AvailableSteps
        {
            get => _AvailableSteps;
            set
            {
                _AvailableSteps = value;

                // Streaming is only offered for MessageStream steps whose data source is one of
                // the available steps. For example, DataSource "S1" with steps {"S1"} enables it,
                // but {"S2"} or a null list does not.
                IsStreamingMode_Enabled = this.HasDataSource && value != null &&
                                          value.Contains(DataSource) && this.ActionType == GenerateActionType.MessageStream;

                NotifyPropertyChanged(nameof(AvailableSteps));
                // DataSource is raised as well so its validation error is recomputed against the
                // new list.
                NotifyPropertyChanged(nameof(DataSource));
            }
        }

        public bool IsDataFiles_Available
        {
            get => _IsDataFiles_Available;
            set
            {
                _IsDataFiles_Available = value;

                NotifyPropertyChanged(nameof(IsDataFiles_Available));
            }
        }

        /// <summary>
        /// MessageStream steps choose from stream names and every other type chooses from
        /// workflows. The result is null while the shared stream list is null.
        /// </summary>
        public IEnumerable<string> AvailableWorkflowsOrStreams => ActionType == GenerateActionType.MessageStream
                                                                      ? GlobalConfigs.toolbarInfo.Details.AvailableStreams?.Select(x => x.Name)
                                                                      : GlobalConfigs.toolbarInfo.Details.AvailableWorkflows;

        public IEnumerable<string> AvailableStreams => GlobalConfigs.toolbarInfo.Details.AvailableStreams?.Select(x => x.Name);


        /// <summary>
        /// Only this class assigns the list, during the ExtractCM branch of the ActionType setter.
        /// </summary>
        public List<string> FeedTypesList
        {
            get => _FeedTypesList;
            private set
            {
                _FeedTypesList = value;
                NotifyPropertyChanged(nameof(FeedTypesList));
            }
        }

        public List<DataFile> DataFiles
        {
            get => _DataFiles;
            set
            {
                _DataFiles = value;

                // Only the display text is notified. The list itself is replaced, so bindings to
                // it read the new instance through the text.
                NotifyPropertyChanged(nameof(DataFiles_DisplayText));
            }
        }

        /// <summary>
        /// Joins file names with ", "; for example, files "a.xml" and "b.xml" show as "a.xml,
        /// b.xml".
        /// </summary>
        public string DataFiles_DisplayText
            => string.Join(", ", DataFiles.Select(x => x.Name));

        public Dictionary<string, string> WorkflowParameters
        {
            get => _WorkflowParameters;
            set
            {
                _WorkflowParameters = value;

                NotifyPropertyChanged(nameof(WorkflowParameters_DisplayText));
            }
        }

        public IEnumerable<string> Entities
        {
            get => _Entities;
            set
            {
                _Entities = value;

                // AccountingSetup steps show their entities in the parameters text, so a change
                // here refreshes that text.
                NotifyPropertyChanged(nameof(WorkflowParameters_DisplayText));
            }
        }

        public ConfigRecord SQLConfigRecord
        {
            get => _SQLConfigRecord;
            set
            {
                _SQLConfigRecord = value;
                NotifyPropertyChanged(nameof(SQLConfigRecord));
            }
        }

        public AccountingEventsModel AccountingEventsModel
        {
            get => _AccountingEventsModel;
            set
            {
                _AccountingEventsModel = value;
                NotifyPropertyChanged(nameof(AccountingEventsModel));
            }
        }

        public string WorkflowParameters_DisplayText
        {
            get
            {
                // AccountingSetup lists its entities in quotes, e.g. {"E1","E2"} shows as
                // Entities: "E1", "E2". Every other type formats its parameter dictionary with the
                // inherited GetParametersString.
                switch (this.ActionType)
                {
                    case GenerateActionType.AccountingSetup:
                        return Entities != null
                                   ? $"Entities: {string.Join(", ", Entities.Select(x => $"\"{x}\""))}"
                                   : string.Empty;
                    default:
                        return GetParametersString(WorkflowParameters);
                }
            }
        }

        public ComplexExtract ExtractModel { get; set; }

        public GenerateActionType ActionType
        {
            get => _ActionType;
            set
            {
                _ActionType = value;

                // Null-conditional because the constructor sets ActionType before the parameter
                // dictionary and file list are created.
                WorkflowParameters?.Clear();
                NotifyPropertyChanged(nameof(WorkflowParameters_DisplayText));

                DataFiles?.Clear();
                NotifyPropertyChanged(nameof(DataFiles_DisplayText));

                // Every flag is reset to a baseline first, so each case below only has to state
                // what differs from it.
                IsDataSource_Enabled = true;
                IsFeedTypeField_Enabled = false;
                IsDataFiles_Available = true;
                // Fixed workflow names are locked; only the MessageStream and CustomWorkflow cases
                // make the name editable again.
                IsWorkflowOrStreamName_Editable = false;
                IsWorkflowParameters_Available = true;
                // Computed from the current source. A case that disables the data source clears it
                // afterwards, which turns the mask off again.
                IsDataFileMask_Enabled = !string.IsNullOrEmpty(DataSource);
                IsStreamingMode_Enabled = false;

                switch (value)
                {
                    case GenerateActionType.AccountingSetup:
                        WorkflowOrStreamName = "welrilor_autotest_accounting_setup";
                        break;

                    case GenerateActionType.AccountingProcessing:
                        WorkflowOrStreamName = "welrilor_autotest_accounting_processing";
                        // An existing events model is kept, so switching away and back does not
                        // lose configured events.
                        this.AccountingEventsModel = this.AccountingEventsModel ?? new AccountingEventsModel();
                        break;

                    case GenerateActionType.Extract:
                        WorkflowOrStreamName = GENERIC_EXTRACT_WRF;
                        IsDataSource_Enabled = false;
                        IsDataFiles_Available = false;
                        break;

                    case GenerateActionType.ExtractCM:
                        WorkflowOrStreamName = "welrilor-2-0_default_out_q";
                        IsDataSource_Enabled = false;
                        IsDataFiles_Available = false;
                        IsFeedTypeField_Enabled = true;
                        // Enabling the feed-type field first blanks ObjectName, so the validation
                        // requires the user to pick one of these feed types.
                        FeedTypesList = FeedTypeConverter.GetFeedTypesList(_Swagger, value);
                        break;

                    case GenerateActionType.Delete:
                        WorkflowOrStreamName = "eagle_wrf_generic_delete";
                        break;

                    case GenerateActionType.Load:
                        WorkflowOrStreamName = "eagle_wrf_generic_load";
                        break;
                    case GenerateActionType.Copy:
                        {
                            WorkflowOrStreamName = "eagle_autotester_utils_tv";
                            // These Add calls follow the Clear above, so the keys do not already
                            // exist when the type is chosen.
                            WorkflowParameters.Add("OperationType", "COPY");
                            WorkflowParameters.Add("SourceFile", "");
                            WorkflowParameters.Add("TargetFolder", "data/msgcenter/cmw/extracts");
                            WorkflowParameters.Add("TargetFileName", "");
                            WorkflowParameters.Add("RemoveAfterCopy", "N");
                            IsDataSource_Enabled = false;
                            IsDataFiles_Available = false;
                        }
                        break;
                    case GenerateActionType.SQL:
                        {
                            WorkflowOrStreamName = "eagle_autotester_utils_tv";
                            WorkflowParameters.Add("OperationType", "EXECUTEDBREQUEST");
                            WorkflowParameters.Add("SQLConfigBase64", string.Empty);
                            IsDataSource_Enabled = false;
                            IsDataFiles_Available = false;
                        }
                        break;
                    case GenerateActionType.MessageStream:
                        {
                            WorkflowOrStreamName = "";
                            IsWorkflowOrStreamName_Editable = true;
                            // Same rule as the AvailableSteps setter, applied again here because
                            // the step has just become a MessageStream.
                            IsStreamingMode_Enabled = HasDataSource && AvailableSteps != null && AvailableSteps.Contains(DataSource);
                            break;
                        }

                    case GenerateActionType.STAREvent:
                        {
                            WorkflowOrStreamName = "eagle_autotester_utils_tv";
                            WorkflowParameters.Add("OperationType", "EXECUTE_STAR_EVENTS");
                            WorkflowParameters.Add("StarEventsConfigBase64", string.Empty);
                            break;
                        }

                    case GenerateActionType.Zip:
                        {
                            WorkflowOrStreamName = "welrilor-2-0_default_cm_packer";
                            WorkflowParameters.Add("FromFolder", "");
                            WorkflowParameters.Add("OutputZipFileName", "");
                            WorkflowParameters.Add("ToFolder", "");
                            break;
                        }

                    case GenerateActionType.UnZip:
                        {
                            WorkflowOrStreamName = "welrilor-2-0_default_cm_unpacker";
                            // UnZip is the only type that hides the parameters editor.
                            IsWorkflowParameters_Available = false;
                            break;
                        }

                    case GenerateActionType.CustomWorkflow:
                        {
                            WorkflowOrStreamName = "";
                            IsWorkflowOrStreamName_Editable = true;
                            break;
                        }
                }

                // Streaming mode only has meaning for MessageStream, so any other type switches it
                // off.
                if (value != GenerateActionType.MessageStream)
                {
                    StreamingMode = false;
                }

                // Runs after the switch so it sees the final data source. For example, Extract
                // clears the source and, as a workflow, is not execute-CM, so the stream is
                // cleared.
                if (!IsExecuteCM)
                {
                    CMDeliveryStream = string.Empty;
                }

                NotifyPropertyChanged(nameof(ActionType));
                NotifyPropertyChanged(nameof(IsWorkflow));
                NotifyPropertyChanged(nameof(IsTranslator));
                NotifyPropertyChanged(nameof(IsExecuteCM));
                NotifyPropertyChanged(nameof(IsREST_Extract));
                NotifyPropertyChanged(nameof(IsSOAP_Extract));
                NotifyPropertyChanged(nameof(AvailableWorkflowsOrStreams));
            }
        }

        public string ObjectName
        {
            get => _ObjectName;
            set
            {
                // Spaces are stripped, so "Feed Type" is stored as "FeedType" and must match
                // FeedTypesList in that form.
                _ObjectName = value.Replace(" ", "");

                NotifyPropertyChanged(nameof(ObjectName));
            }
        }

        public string WorkflowOrStreamName
        {
            get => _WorkFlowName;

            set
            {
                _WorkFlowName = value;

                NotifyPropertyChanged(nameof(WorkflowOrStreamName));
            }
        }

        public string Comment
        {
            get => _Comment;

            set
            {
                _Comment = value;

                NotifyPropertyChanged(nameof(Comment));
            }
        }

        public bool StreamingMode
        {
            get => _StreamingMode;

            set
            {
                _StreamingMode = value;

                NotifyPropertyChanged(nameof(StreamingMode));
            }
        }

        public bool IsWorkflowOrStreamName_Editable
        {
            get => _IsWorkFlowOrStreamName_Editable;
            set
            {
                _IsWorkFlowOrStreamName_Editable = value;

                NotifyPropertyChanged(nameof(IsWorkflowOrStreamName_Editable));
            }
        }

        public bool IsActionTypeComboBox_Enabled
        {
            get => _IsActionTypeComboBox_Enabled;
            set
            {
                _IsActionTypeComboBox_Enabled = value;

                NotifyPropertyChanged(nameof(IsActionTypeComboBox_Enabled));
            }
        }

        public bool IsFeedTypeField_Enabled
        {
            get => _FeedTypeField_Enabled;
            set
            {
                _FeedTypeField_Enabled = value;

                // An enabled feed type starts blank for the user to fill. When disabled, it is set
                // to "N/A", which the validation accepts.
                if (value)
                {
                    ObjectName = string.Empty;
                }
                else
                {
                    ObjectName = "N/A";
                }

                NotifyPropertyChanged(nameof(IsFeedTypeField_Enabled));
            }
        }

        public bool IsWorkflowParameters_Available
        {
            get => _IsWorkflowParameters_Available;
            set
            {
                _IsWorkflowParameters_Available = value;

                NotifyPropertyChanged(nameof(IsWorkflowParameters_Available));
            }
        }

        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
        /// instance.
        /// </summary>
        public SimpleCommand ChangeDataFilesCommand => _ChangeDataFilesCommand ??
            (_ChangeDataFilesCommand =
             new SimpleCommand(obj =>
             {
                 ShowDataFilesForm();
             }));

        public SimpleCommand ChangeWorkflowParametersCommand => _ChangeWorkflowParametersCommand ??
            (_ChangeWorkflowParametersCommand =
             new SimpleCommand(obj =>
             {
                 // Each action type that keeps its parameters in a dedicated model gets its own
                 // dialog. All other types, including SQL and Copy, use the generic parameters
                 // form.
                 switch (ActionType)
                 {
                     case GenerateActionType.Extract:
                         ShowMultiExtractForm();
                         break;

                     case GenerateActionType.ExtractCM:
                         ShowCustomExtractParametersForm();
                         break;

                     case GenerateActionType.AccountingSetup:
                         ShowEntitiesListForm();
                         break;

                     case GenerateActionType.AccountingProcessing:
                         ShowAccountingProcessingParametersForm();
                         break;

                     case GenerateActionType.STAREvent:
                         ShowAccountingEventsForm();
                         break;

                     default:
                         ShowCustomWorkflowParametersForm();
                         break;
                 }
             }));

        private SimpleCommand _ChangeDataFilesCommand;
        private SimpleCommand _ChangeWorkflowParametersCommand;

        public event Action StepNameChanged;

        /// <summary>
        /// Invoked by RefreshWorkflowsList; nothing is subscribed to it within this class.
        /// </summary>
        private event Action _RefreshWorkflowsAndStreamsRequested;
        #endregion

        #region Methods

        public PhaseStep()
        {
            // Set first to establish the default flags and an editable, empty workflow name; at
            // this point the collections are still null.
            ActionType = GenerateActionType.CustomWorkflow;
            DataFiles = new List<DataFile>();
            WorkflowParameters = new Dictionary<string, string>();
            ExtractModel = new ComplexExtract();
            // A new step gets an empty SQL-typed config record, which the SQL editor dialog works
            // on.
            SQLConfigRecord = SQLConfigRecord ?? new ConfigRecord { FileType = DataFileType.SQL };
            this.AccountingEventsModel = this.AccountingEventsModel ?? new AccountingEventsModel();

            // Each handler captures this step and refreshes only the list that matches its current
            // type: streams for MessageStream steps, workflows for all others.
            GlobalConfigs.toolbarInfo.Details.AvailableStreams_Changed += delegate
            {
                if (ActionType == GenerateActionType.MessageStream)
                {
                    NotifyPropertyChanged(nameof(AvailableWorkflowsOrStreams));
                    NotifyPropertyChanged(nameof(AvailableStreams));
                }
            };

            GlobalConfigs.toolbarInfo.Details.AvailableWorkflows_Changed += delegate
            {
                if (ActionType != GenerateActionType.MessageStream)
                {
                    NotifyPropertyChanged(nameof(AvailableWorkflowsOrStreams));
                }
            };

            GlobalConfigs.toolbarInfo.Details.InitialLoad_Finished += delegate
            {
                NotifyPropertyChanged(nameof(IsInitialLoad_Finished));
            };
        }

        public PhaseStep(string name, Action stepNameChanged)
            : this()
        {
            Name = name;
            // Name is set before the handler is attached, so the initial name does not raise
            // StepNameChanged to the caller.
            this.StepNameChanged += stepNameChanged;
        }

        public void GenerateDeleteActivityFilesForEntities(DirectoryInfo dataFilesDir)
        {
            // Files from an earlier run are removed by their name prefix, so repeated calls
            // replace the delete-activity files instead of piling them up.
            DataFiles = DataFiles.Where(x => !x.Name.StartsWith(DELETEACTIVITY_MASK)).ToList();

            foreach (var entityName in this.Entities)
            {
                var deleteMessage = GenerateDeleteActivityMessage(entityName);
                // The first eight characters of a GUID string are hex digits, giving a name like
                // the mask followed by "3f2a9c1b".
                var fileGuid = Guid.NewGuid().ToString().Substring(0, 8);
                var filePath = Path.Combine(dataFilesDir.FullName, $"{DELETEACTIVITY_MASK}{fileGuid}");

                File.WriteAllText(filePath, deleteMessage);

                var fileInfo = new FileInfo(filePath);

                // The file is checked after writing; if it is missing, the method throws and
                // stops, and entities after it get no file.
                if (fileInfo.Exists)
                {
                    var dataFile = new DataFile(fileInfo);
                    this.DataFiles.Add(dataFile);
                }
                else
                {
                    throw new Exception($"DELETEACTIVITY for Entity '{entityName}' was not created.");
                }
            }

            // Add on the list raises nothing, so the display text is refreshed once after the
            // loop. With no entities, only the old files are removed.
            NotifyPropertyChanged(nameof(DataFiles_DisplayText));
        }

        public void RefreshWorkflowsList() => _RefreshWorkflowsAndStreamsRequested?.Invoke();

        public void UpdateParametersForSpecialTypes()
        {
            if (this.ActionType == GenerateActionType.Extract)
            {
                var extractsParameters = this.ExtractModel?.GenerateExtractsParameters(_Swagger);

                // Generated extract parameters overwrite existing keys, and OutputFolder is then
                // forced to the fixed expression.
                extractsParameters["OutputFolder"] = "EXPR#:param_OutputFolder:";

                foreach (var kvp in extractsParameters)
                {
                    this.WorkflowParameters[kvp.Key] = kvp.Value;
                }
            }
            else if (ActionType == GenerateActionType.AccountingProcessing)
            {
                // The accounting events model is turned into a config and stored Base64-encoded,
                // replacing any earlier value.
                var starEvents = this.AccountingEventsModel.GenerateConfig();
                this.WorkflowParameters["StarEventsConfigBase64"] = Utils.Base64Encode(starEvents);
            }

            // Applies to every action type. Indexer assignment means repeated calls overwrite the
            // value instead of throwing on a duplicate key.
            WorkflowParameters["CustomReplyLocation"] = "EXPR#:varCustomReplyLocation:";
        }

        private void ShowCustomWorkflowParametersForm()
        {
            // Restores the required Copy keys that may have been removed, without overwriting
            // values the user already set, and always forces OperationType.
            if (this.ActionType == GenerateActionType.Copy)
            {
                WorkflowParameters["OperationType"] = "COPY";
                if (!WorkflowParameters.ContainsKey("SourceFile")) WorkflowParameters.Add("SourceFile", "");
                if (!WorkflowParameters.ContainsKey("TargetFolder")) WorkflowParameters.Add("TargetFolder", "data/msgcenter/cmw/extracts");
                if (!WorkflowParameters.ContainsKey("TargetFileName")) WorkflowParameters.Add("TargetFileName", "");
                if (!WorkflowParameters.ContainsKey("RemoveAfterCopy")) WorkflowParameters.Add("RemoveAfterCopy", "N");
            }
            switch (ActionType)
            {
                case GenerateActionType.SQL:
                    {
                        var form = new SQLRequestEditorForm(SQLConfigRecord);
                        var windowOptions = new WindowOptions
                        {
                            SizeType = WindowOptions.SizeTypeEnum.Absolute,
                            MinHeight = 100,
                            MinWidth = 100,
                            Width = 800,
                            Height = 600,
                            Title = "SQL Request Editor Form",
                            ResizeMode = System.Windows.ResizeMode.CanResize,
                            StartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                        };

                        DialogService.ShowDialog(form, windowOptions);
                        // The dialog edits the record it was given; after it closes, the record is
                        // read back, encoded and stored whatever the dialog result.
                        WorkflowParameters["SQLConfigBase64"] = Utils.Base64Encode(SQLConfigRecord.GetRecordString());
                        NotifyPropertyChanged(nameof(WorkflowParameters_DisplayText));
                        break;
                    }

                default:
                    {
                        // The form's callback replaces the whole dictionary, and the setter
                        // refreshes the display text. Copy steps have OperationType forced back
                        // because the form may have changed it.
                        Action<Dictionary<string, string>> action = (parameters) => {
                            WorkflowParameters = parameters;
                            if (this.ActionType == GenerateActionType.Copy)
                            {
                                WorkflowParameters["OperationType"] = "COPY";
                            }
                        };
                        CustomWorkflowParametersForm.ShowDialog(WorkflowParameters, action);
                        break;
                    }
            }
        }

        private void ShowAccountingEventsForm()
        {
            // STAREvent steps encode the events config as soon as the dialog returns, unlike
            // AccountingProcessing, which encodes in UpdateParametersForSpecialTypes.
            Action<AccountingEventsModel> action = (model) => {
                this.AccountingEventsModel = model;
                var config = this.AccountingEventsModel.GenerateConfig();
                WorkflowParameters["StarEventsConfigBase64"] = Utils.Base64Encode(config);
                NotifyPropertyChanged(nameof(WorkflowParameters_DisplayText));
            };
            AccountingEventsView.ShowSTAREventsDialog(this.AccountingEventsModel, action);
        }

        private void ShowCustomExtractParametersForm()
        {
            Action<Dictionary<string, string>> action = (parameters) => {
                WorkflowParameters = parameters;
            };


            // The feed type chosen in ObjectName is passed so the form can offer parameters for
            // it.
            CustomExtractParametersForm.ShowDialog(WorkflowParameters, ObjectName, action);
        }

        public void ShowDataFilesForm()
        {
            Action<IEnumerable<DataFile>> action = (files) => {
                // The files are copied into a new list, and the setter refreshes the display text.
                DataFiles = files.ToList();
            };


            DataFilesView.ShowDialog(DataFiles, action, "Data Files");
        }

        public void ShowMultiExtractForm()
        {
            // Default parameters passed to the form alongside the current ones.
            var workflowParameters = new Dictionary<string, string>
            {
                { "OutputFolder", "EXPR#:param_OutputFolder:" },
                { "CustomReplyLocation", "EXPR#:varCustomReplyLocation:" }
            };

            Action<ComplexExtract, Dictionary<string, string>> action = (extractModel, parameters) => {
                ExtractModel = extractModel;
                WorkflowParameters = parameters;
                // The workflow name follows whatever the extract model chose, so an Extract step's
                // name may move away from the generic one set by ActionType.
                WorkflowOrStreamName = ExtractModel.WorkflowName;
            };

            MultiExtractForm.ShowDialog(ExtractModel, WorkflowParameters, action, workflowParameters);
        }

        public void ShowEntitiesListForm()
        {
            Action<IEnumerable<string>> action = (entities) => {
                Entities = entities;
            };

            // The callback assigns the chosen list through Entities, which refreshes the
            // parameters text.
            AvailableValuesForm.ShowDialog(Entities, action, "Entity List", "Add a new entity...");
        }

        public void ShowAccountingProcessingParametersForm()
        {
            // Only the model and dictionary are replaced here; the encoded events config is added
            // later by UpdateParametersForSpecialTypes.
            var action = new Action<AccountingEventsModel, Dictionary<string, string>>(
                (AccountingEventsModel eventsModel, Dictionary<string, string> parameters) => {
                    this.AccountingEventsModel = eventsModel;
                    this.WorkflowParameters = parameters;
                });

            AccountingProcessingParametersView.ShowDialog(this.AccountingEventsModel, this.WorkflowParameters, action);
        }

        #endregion
    }
}
