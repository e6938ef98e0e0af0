/*
 * Edits an advancedTemplated test case as five phase models: Acquire, Setup, Processing, Reporting
 * and Compare. They are kept in Phases in that fixed order, and the save, validation and
 * JSON-building loops walk them in that order. The JSON constructor fills the phases through the
 * TestCaseDefinition readers, then refreshes parameters and the bound tables and clears the dirty
 * state. Save runs UpdateParameters and uploads generated workflow files, then writes copied data
 * files, the acquire configuration and the definition JSON under the chosen folder. Dirty compares
 * the name and description against snapshots taken whenever it is set to false.
 */
namespace RegressionTool.Editors.TemplatedTestCase
{
    using LibGit2Sharp;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RegressionTool.Components.Controls.Forms;
    using RegressionTool.Components.Forms;
    using RegressionTool.Components.Forms.ParametersOverrideForms;
    using RegressionTool.Components.Forms.PublishConfigurationsForms;
    using RegressionTool.Components.Helpers;
    using RegressionTool.Editors.TestSuites;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TaskDialogInterop;

    /// <summary>
    /// Interaction logic for TemplatedTestCaseEditor.xaml
    /// </summary>
    public partial class TemplatedTestCaseEditor : UserControl, IEditorTestCaseWindow, INotifyPropertyChanged, IRunnableWithOverridesTc
    {
        /// <summary>
        /// Whole-string match of one or more letters, digits, underscores or hyphens, used by
        /// CheckOnErrors on the name: "my-test_1" passes, while "my test" (a space) and an empty
        /// string fail.
        /// </summary>
        private static Regex _NameAndDescRegex = new Regex(@"^[A-Za-z0-9_-]+$");

        /// <summary>
        /// Backing store for RunProfiles, starting as an empty sequence so readers get no null
        /// until something assigns one.
        /// </summary>
        private IEnumerable<RunProfileRecord> _RunProfilesPaths = Enumerable.Empty<RunProfileRecord>();

        /// <summary>
        /// Region folder prefix concatenated with no separator into the paths written by
        /// BuildTestCaseDefinition: "reg/tc/" gives "reg/tc/definition/testcase_definition.cfg",
        /// and an empty prefix gives the bare relative "definition/testcase_definition.cfg". Save
        /// sets it before the definition is built.
        /// </summary>
        public string FolderPathInRegionForTestCase { get; set; } = string.Empty;

        private TcExternalInterface _ExternalInterface;

        private string _TestCaseName = string.Empty;

        private string _ComparePhase_Comment = string.Empty;

        public const string DEFAULT_workflowsStorageLocation = "/dynamic/msgcenter";

        /// <summary>
        /// Explicit edit flag; the Dirty getter returns it only when name and description still
        /// equal their snapshots.
        /// </summary>
        private bool dirty = false;

        private string _TestCaseDescription = string.Empty;

        private bool _IsLegacy = false;

        /// <summary>
        /// Description snapshot taken when Dirty is set to false; the Dirty getter compares it with
        /// TestCaseDescription.
        /// </summary>
        public string TestCaseDescriptionPrev { get; set; } = string.Empty;

        private string _TestCaseID = string.Empty;

        public List<WorkflowItem> ExportConfigurations { get; set; } = new List<WorkflowItem>();

        /// <summary>
        /// Set by the JSON constructor to true only when the caller passed a save path in the
        /// region.
        /// </summary>
        public bool IsExsistInRegion { get; set; } = false;

        /// <summary>
        /// Name snapshot taken when Dirty is set to false; the Dirty getter compares it with
        /// CurrentName.
        /// </summary>
        public string PrevName { get; set; } = "";

        /// <summary>
        /// Starts as the Functional category text and is replaced by the JSON constructor only when
        /// the definition has a testCaseCategory key.
        /// </summary>
        private string _Category = TestCaseCategory.Functional.ToString();

        /// <summary>
        /// When the JSON constructor gets no region path, it sets this to the directory separator
        /// followed by the test case name.
        /// </summary>
        public string SavePathInRegion { get; set; } = string.Empty;

        public string DefinitionFileName { get; set; } = "";

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscriber nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts from GetAdditionalParameters and appends each external interface parameter whose
        /// name is not yet in the list. For example, if the interface also defines
        /// ProcessingEndpoint, the phase-generated entry stays and the interface one is dropped. A
        /// name repeated inside the interface itself is also kept only once, because its first copy
        /// has already been added.
        /// </summary>
        public IEnumerable<LaunchParameter> GetLaunchParameters()
        {
            var launchParams = new List<TcLaunchParameter>(GetAdditionalParameters());

            foreach (var parameter in ExternalInterface.Parameters)
            {
                if (launchParams.Any(x => x.Name == parameter.Name))
                {
                    // do nothing, let first occurance be win
                }
                else
                {
                    launchParams.Add(parameter);
                }
            }

            return launchParams;
        }

        /// <summary>
        /// Profile records shown for the test case, replaced as a whole by the JSON constructor and
        /// UpdateInfoFile.
        /// </summary>
        public IEnumerable<RunProfileRecord> RunProfiles
        {
            get
            {
                return _RunProfilesPaths;
            }

            set
            {
                _RunProfilesPaths = value;
                // The change notification is raised under the name RunProfilesPaths rather than
                // the property's own name.
                NotifyPropertyChanged("RunProfilesPaths");
            }
        }

        /// <summary>
        /// Builds a summary from the editor's current state, lets it update the info file with the
        /// new profile path, then copies the summary's profile list back so the editor shows the
        /// updated records.
        /// </summary>
        public void UpdateInfoFile(string newProfilePath)
        {
            var testCaseSummary = new TestCaseSummary(this);
            testCaseSummary.UpdateInfoFile(newProfilePath);
            RunProfiles = testCaseSummary.RunProfiles;
        }

        /// <summary>
        /// Static list that needs no editor instance: endpoint and sync entries for all three
        /// phases, whether or not a phase exists, then ProhibitExecutionOptimizations. That makes
        /// seven entries, ordered SetupEndpoint, SetupIsSync, ProcessingEndpoint, ProcessingIsSync,
        /// ReportingEndpoint, ReportingIsSync, ProhibitExecutionOptimizations. Unlike
        /// GetAdditionalParameters, the endpoint and sync entries get no default, and the endpoint
        /// choices come from the Values of AvailableEndpoints instead of its Keys.
        /// </summary>
        public static IEnumerable<TcLaunchParameter> GetHardcodedParams()
        {
            var resList = new List<TcLaunchParameter>();

            //endpoints
            var phaseNames = new string[] { "Setup", "Processing", "Reporting" };
            foreach (var pn in phaseNames)
            {
                TcLaunchParameter currd;

                currd = new TcLaunchParameter()
                {
                    Name = pn + "Endpoint",
                    AvailableValues = RegressionTool.GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.Values,
                    IsCustomValueAllowed = false,
                    IsEndpoint = true,
                    Description = $"Defines a name of the endpoint to be used for launching {pn} step of the test case",
                };
                resList.Add(currd);

                //sync params
                currd = new TcLaunchParameter()
                {
                    Name = pn + "IsSync",
                    AvailableValues = new string[] { "Y", "N" },
                    IsCustomValueAllowed = false,
                    Description = $"Defines whether launch requests for {pn} step of the test case sent to the specified endpoint should be synchronous or asynchronous",
                };
                // Each phase contributes its endpoint entry and then its sync entry, so the pairs
                // stay together in phase order.
                resList.Add(currd);
            }

            // execution optimizations
            var tcl = new TcLaunchParameter()
            {
                Name = "ProhibitExecutionOptimizations",
                DefaultValue = "N",
                AvailableValues = new[] { "N", "Y" },
                IsCustomValueAllowed = false,
                Description = $"Determines whether MC extractor's substitution with MC2 extractor during execution is prohibited"
            };
            resList.Add(tcl);

            return resList;
        }

        /// <summary>
        /// Builds launch parameters from the current phases. Each phase that is present in the
        /// template and enabled gives an endpoint entry defaulting to its Endpoint and a sync entry
        /// defaulting to "Y" or "N" from IsSync. The optimization flag is appended last. For
        /// example, with only Processing enabled, endpoint "E1" and IsSync true, the result is
        /// ProcessingEndpoint = E1, ProcessingIsSync = Y, ProhibitExecutionOptimizations = N.
        /// </summary>
        public IEnumerable<TcLaunchParameter> GetAdditionalParameters()
        {
            var launchParams = new List<TcLaunchParameter>();

            #region

            var phaseNames = new string[] { "Setup", "Processing", "Reporting" };
            foreach (var pn in phaseNames)
            {
                // Maps the phase name to its model; any name other than Setup or Processing
                // resolves to ReportingPhase, which covers the third entry of the array.
                TestCasePhase testCasePhase = pn == "Setup" ? SetupPhase : pn == "Processing" ? ProcessingPhase : ReportingPhase;

                // Phases missing from the template or switched off contribute no endpoint or sync
                // parameter.
                if (!TestCaseDefinition.IsPhasePresentsInTemplatedTestCase(testCasePhase) || !testCasePhase.IsEnabled)
                    continue;

                TcLaunchParameter currd;

                currd = new TcLaunchParameter()
                {
                    Name = pn + "Endpoint",
                    DefaultValue = testCasePhase.Endpoint,
                    AvailableValues = RegressionTool.GlobalConfigs.toolbarInfo.Details.AvailableEndpoints.Keys,
                    IsCustomValueAllowed = false,
                    Description = $"Defines a name of the endpoint to be used for launching {pn} step of the test case",
                };
                launchParams.Add(currd);

                //sync params
                currd = new TcLaunchParameter()
                {
                    Name = pn + "IsSync",
                    AvailableValues = new string[] { "Y", "N" },
                    DefaultValue = testCasePhase.IsSync ? "Y" : "N",
                    IsCustomValueAllowed = false,
                    Description = $"Defines whether launch requests for {pn} step of the test case sent to the specified endpoint should be synchronous or asynchronous",
                };
                launchParams.Add(currd);
            }

            #endregion

            // execution optimizations
            var tcl = new TcLaunchParameter()
            {
                Name = "ProhibitExecutionOptimizations",
                DefaultValue = "N",
                AvailableValues = new[] { "N", "Y" },
                IsCustomValueAllowed = false,
                Description = $"Determines whether MC extractor's substitution with MC2 extractor during execution is prohibited",
            };
            launchParams.Add(tcl);

            return launchParams;
        }

        /// <summary>
        /// Prepares phases before they are read or saved. It is called by the JSON constructor
        /// after all reads and by PreSaveOperations before publishing. Generate-mode Setup,
        /// Processing and Reporting phases refresh special-type parameters on every step, and an
        /// Existing-mode phase refreshes its existing workflow definition instead. Phases in any
        /// other mode are left as they are.
        /// </summary>
        private void UpdateParameters()
        {
            foreach (var testCasePhase in Phases)
            {
                if (testCasePhase.Mode == TestCasePhase.ModeEnum.Generate)
                {
                    // Acquire and Compare are excluded even when they are in Generate mode, so
                    // their steps are not touched.
                    if (testCasePhase.PhaseType != TestCasePhase.Phase.Compare && testCasePhase.PhaseType != TestCasePhase.Phase.Acquire)
                    {
                        foreach (var step in testCasePhase.Steps)
                        {
                            step.UpdateParametersForSpecialTypes();
                            if (step.ActionType == GenerateActionType.Extract)
                            {
                                // Extract steps get a new empty list here, so any data files
                                // listed on them are dropped.
                                step.DataFiles = new List<DataFile>();
                            }
                        }
                    }
                }
                else if (testCasePhase.Mode == TestCasePhase.ModeEnum.Existing)
                {
                    testCasePhase.ExistingWorkflowDefinition.UpdateParametersForSpecialTypes();
                }
            }
        }

        public TcExternalInterface ExternalInterface
        {
            get => _ExternalInterface;
            set
            {
                _ExternalInterface = value;
                NotifyPropertyChanged("ExternalInterface");
            }
        }

        public TestCasePhase AcquirePhase { get; set; }

        public TestCasePhase SetupPhase { get; set; }

        public TestCasePhase ProcessingPhase { get; set; }

        public TestCasePhase ReportingPhase { get; set; }

        public TestCasePhase ComparePhase { get; set; }

        /// <summary>
        /// Raised with the current name each time the name text box changes.
        /// </summary>
        public event Action<string> TestNameChanged;

        public string TestCaseName
        {
            get => _TestCaseName;
            set
            {
                _TestCaseName = value;
                NotifyPropertyChanged("TestCaseName");
            }
        }

        /// <summary>
        /// Filled once by the default constructor in the order Acquire, Setup, Processing,
        /// Reporting, Compare. The private setter keeps outside code from swapping the list, and
        /// every loop over it depends on that order.
        /// </summary>
        public List<TestCasePhase> Phases { get; private set; }

        /// <summary>
        /// Raised by Run; the editor itself does not start any run.
        /// </summary>
        public event Action RunRequested;

        public string TestCaseDescription
        {
            get => _TestCaseDescription;
            set
            {
                _TestCaseDescription = value;
                NotifyPropertyChanged("TestCaseDescription");
            }
        }

        /// <summary>
        /// Unlike the other text properties, setting the ID raises no PropertyChanged.
        /// </summary>
        public string TestCaseID
        {
            get => _TestCaseID;
            set
            {
                _TestCaseID = value;
            }
        }

        public bool IsLegacy
        {
            get => _IsLegacy;
            set
            {
                _IsLegacy = value;
                NotifyPropertyChanged(nameof(IsLegacy));
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates all five phase models before InitializeComponent, then wires the tables and
        /// fills Phases. Both the table wiring and the list order rely on this sequence.
        /// </summary>
        public TemplatedTestCaseEditor()
        {
            // Setup, Processing and Reporting start in Generate mode, as the step tables of the view edit them
            // (and as an advancedTemplated definition without a mode reads back).
            AcquirePhase = new TestCasePhase(TestCasePhase.Phase.Acquire, TestCasePhase.ModeEnum.Existing);
            SetupPhase = new TestCasePhase(TestCasePhase.Phase.Setup, TestCasePhase.ModeEnum.Generate);
            ProcessingPhase = new TestCasePhase(TestCasePhase.Phase.Processing, TestCasePhase.ModeEnum.Generate);
            ReportingPhase = new TestCasePhase(TestCasePhase.Phase.Reporting, TestCasePhase.ModeEnum.Generate);
            // Acquire and Compare start in Existing mode.
            ComparePhase = new TestCasePhase(TestCasePhase.Phase.Compare, TestCasePhase.ModeEnum.Existing);
            ExternalInterface = new TcExternalInterface();

            // Setup starts collapsed, while Processing, Reporting and Compare start expanded.
            SetupPhase.IsExpanded = false;
            ProcessingPhase.IsExpanded = true;
            ReportingPhase.IsExpanded = true;
            ComparePhase.IsExpanded = true;

            // The named controls used below (_AcquireTable, _SetupTable, ComparisonDetailsPanel
            // and the others) exist only after this call, so all wiring must follow it.
            InitializeComponent();
            Phases = new List<TestCasePhase>();

            Phases.Add(AcquirePhase);

            // The acquire table is shown without its Apply button.
            _AcquireTable.ApplyButton_Visibility = Visibility.Collapsed;

            // The acquire table is bound by handing it the record collection directly rather than
            // through DataContext, so it must be reassigned whenever the collection is replaced.
            // The JSON constructor does this after loading.
            _AcquireTable.Records = AcquirePhase.ConfigRecords;

            // Setup, Processing and Reporting tables bind to their phase models through
            // DataContext, and each phase is appended to Phases right after its table is wired.
            _SetupTable.DataContext = SetupPhase;
            Phases.Add(SetupPhase);

            _ProcessingTable.DataContext = ProcessingPhase;
            Phases.Add(ProcessingPhase);

            _ReportingTable.DataContext = ReportingPhase;
            Phases.Add(ReportingPhase);

            Phases.Add(ComparePhase);

            // The comparison view is built in code around the Compare phase's ComparisonModel and
            // added to the panel, so it shares that model with the phase.
            var comparisonDetailsView = new Components.Controls.ComparisonDetailsView(ComparePhase.ComparisonModel);
            ComparisonDetailsPanel.Children.Add(comparisonDetailsView);
        }

        /// <summary>
        /// Chains to the default constructor so that the phases and controls exist, then loads them
        /// from the definition object. Any exception is reported in a dialog instead of thrown,
        /// leaving the editor with whatever was read before the failure. Dirty is cleared after the
        /// try block in both cases, so a freshly opened test case counts as unchanged.
        /// </summary>
        public TemplatedTestCaseEditor(TestCaseSummary summary, JObject testCaseDefinitionObject, bool isLegacy, DirectoryInfo testCaseFolder, string savePathInRegion = null) : this()
        {
            try
            {
                #region
                //general properties
                TestCaseName = (string)testCaseDefinitionObject["name"];
                // A missing description or id becomes an empty string, while a missing name is
                // stored as null.
                TestCaseDescription = (string)testCaseDefinitionObject["description"] ?? string.Empty;
                TestCaseID = (string)testCaseDefinitionObject["id"] ?? string.Empty;
                if (testCaseDefinitionObject["testCaseCategory"] != null)
                {
                    Category = (string)testCaseDefinitionObject["testCaseCategory"];
                }

                // Without a region path, the save path becomes the separator plus the name: on
                // Windows a test case named "Case1" gives "\Case1".
                SavePathInRegion = savePathInRegion ?? Path.DirectorySeparatorChar + TestCaseName;

                // Passing any region path, even an empty one, marks the test case as already
                // existing in the region.
                IsExsistInRegion = savePathInRegion != null;
                
                IsLegacy = isLegacy;
                #endregion

                // The external links are read first; the export configurations are read next and
                // later merged into GetWorkflowItems, which carries over their checked state.
                TestCaseDefinition.ReadExternalLinks(testCaseDefinitionObject, this);

                //export configurations
                ExportConfigurations = TestCaseDefinition.ReadExportConfigurations(testCaseDefinitionObject);

                // acquire phase
                TestCaseDefinition.ReadAcquireWorkflow(testCaseDefinitionObject, AcquirePhase);

                // setup phase
                TestCaseDefinition.ReadPreprocessingWorkflow(testCaseDefinitionObject, testCaseFolder, SetupPhase);

                // processing phase
                TestCaseDefinition.ReadProcessingWorkflow(testCaseDefinitionObject, testCaseFolder, ProcessingPhase);

                // reporting phase
                TestCaseDefinition.ReadReportingWorkflow(testCaseDefinitionObject, testCaseFolder, ReportingPhase);

                // compare phase
                TestCaseDefinition.ReadComparisonWorkflow(testCaseDefinitionObject, testCaseFolder, ComparePhase);

                // The external interface is read last, after all phases, and replaces the one
                // created by the default constructor.
                ExternalInterface = TestCaseDefinition.ReadExternalInterface(testCaseDefinitionObject);

                // Runs after all phases are loaded, so extract steps start with empty data file
                // lists and special-type parameters are refreshed.
                UpdateParameters();

                // Rebinds the acquire table to the collection left on AcquirePhase after reading.
                _AcquireTable.Records = AcquirePhase.ConfigRecords;

                // The four table-backed and comparison phases are told their step collections
                // changed; Acquire is not included.
                SetupPhase.StepsCollectionChanged();
                ProcessingPhase.StepsCollectionChanged();
                ReportingPhase.StepsCollectionChanged();
                ComparePhase.StepsCollectionChanged();

                // A null summary leaves empty run profiles and empty user and date strings.
                RunProfiles = summary?.RunProfiles ?? Enumerable.Empty<RunProfileRecord>();
                UserID = summary?.UserID ?? string.Empty;
                DateModified = summary?.DateModified ?? string.Empty;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open templated test case", ex);
            }

            // Clearing Dirty here snapshots the loaded name and description for later change
            // detection.
            Dirty = false;
        }
        #endregion

        #region onChangeFunctions and data storages
        private void testCaseNameField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reports the current bound name to listeners of TestNameChanged.
            TestNameChanged?.Invoke(TestCaseName);
        }

        /// <summary>
        /// Keystroke filter for the name box: letters, digits from the top row and numpad,
        /// Backspace, Delete, Left, Right, Home, End and the minus key pass, and any other key is
        /// swallowed. Digits are blocked only when Shift alone is held, so Shift+1 is blocked while
        /// Shift with the minus key still passes. Text entering by other routes is not filtered
        /// here; CheckOnErrors checks the final name against the regex.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = !(e.Key >= Key.A && e.Key <= Key.Z ||
                          e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers != ModifierKeys.Shift ||
                          e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 && Keyboard.Modifiers != ModifierKeys.Shift ||
                          e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.OemMinus || e.Key == Key.Home || e.Key == Key.End);
        }
        #endregion

        #region interfaces implementation
        /// <summary>
        /// Uploads generated workflows for every enabled Generate-mode phase with at least one
        /// step, excluding Acquire and Compare. Each phase's workflow JSON is split by
        /// Utils.GenerateWorkflowFiles into a map from file name to content. All files go up in one
        /// SaveByList call, made only when there is at least one file. Any failure is rethrown as a
        /// new exception carrying only the original message, prefixed with "Failed to publish or
        /// generate workflows. Reason: ".
        /// </summary>
        public void PublishWorkflows()
        {
            try
            {
                // if Generate, workflow should be serialized and published
                var filesFroUpload = new List<SolmeNex.DataExchange.FileManager.FileInfo>();
                foreach (var phase in Phases.Where(x => ((x.IsEnabled && x.Mode == TestCasePhase.ModeEnum.Generate)
                                                        && x.Steps.Count > 0) && x.PhaseType != TestCasePhase.Phase.Acquire
                                                        && x.PhaseType != TestCasePhase.Phase.Compare))
                {
                    // Names of the workflow steps only; the HashSet built from them below removes
                    // repeats before generation.
                    IEnumerable<string> uniqueFileNames = phase.Steps.Where(x => x.IsWorkflow).Select(y => y.WorkflowOrStreamName);
                    var workflowName = phase.GetWorkflowName(TestCaseName);
                    string singleWorkflowVersion = phase.GenerateWorkflowJSON();
                    Dictionary<string, string> genWorkflow = Utils.GenerateWorkflowFiles(workflowName, singleWorkflowVersion, new HashSet<string>(uniqueFileNames));

                    foreach (var stream in genWorkflow)
                    {
                        // Every generated file goes to the same folder expression, with the map
                        // key as file name and the value as file content.
                        var fileInfo = new SolmeNex.DataExchange.FileManager.FileInfo() { FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter'", FileName = stream.Key, FileData = stream.Value };
                        filesFroUpload.Add(fileInfo);
                    }
                }
                if (filesFroUpload.Count > 0)
                {
                    // SaveByList reports failure through its out parameter; that exception is
                    // thrown here and then wrapped by the catch below.
                    if (!Utils.SaveByList(filesFroUpload, out Exception ex, true))
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to publish or generate workflows. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the definition JSON to definition/testcase_definition.cfg under the test case
        /// folder, creating the definition folder if needed and overwriting any existing file.
        /// ExportConfigurations is refreshed first so the JSON carries the current workflow items.
        /// </summary>
        private void SaveTestCaseDefinition(DirectoryInfo testCaseFolder)
        {
            // Adds the extended-length prefix so the folder and files below can exceed the classic
            // Windows path length limit.
            var testCaseFolderStr = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(testCaseFolderStr);

            var definitionFolder = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "definition"));
            if (!definitionFolder.Exists) { definitionFolder.Create(); }

            ExportConfigurations = GetWorkflowItems();
            string definition = BuildTestCaseDefinition();
            File.WriteAllText(Path.Combine(definitionFolder.FullName, "testcase_definition.cfg"), definition);
        }

        /// <summary>
        /// Creates the dataset, baseline, prior, profiles and workflows folders, then copies static
        /// files into them. Compare-phase baseline files go to baseline and other phases' data
        /// files go to dataset, overwriting existing copies. A data file that fails to copy is
        /// skipped, but a baseline copy error propagates to the caller. Every non-Compare phase
        /// then generates its accounting delete data files into dataset, whether enabled or not.
        /// </summary>
        private void SaveDatasetAndProfile(DirectoryInfo testCaseFolder)
        {
            var testCaseFolderStr = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(testCaseFolderStr);

            var datasetFolder = new DirectoryInfo(testCaseFolder.FullName + "\\dataset");
            if (!datasetFolder.Exists) { datasetFolder.Create(); }

            var baselineFolder = new DirectoryInfo(testCaseFolder.FullName + "\\baseline");
            if (!baselineFolder.Exists) { baselineFolder.Create(); }

            var priorFolder = new DirectoryInfo(testCaseFolder.FullName + "\\prior");
            if (!priorFolder.Exists) { priorFolder.Create(); }

            var profilesFolder = new DirectoryInfo(testCaseFolder.FullName + "\\profiles");
            if (!profilesFolder.Exists) { profilesFolder.Create(); }

            var workflowsFolder = new DirectoryInfo(testCaseFolder.FullName + "\\workflows");
            if (!workflowsFolder.Exists) { workflowsFolder.Create(); }

            // The comparison profile path is captured here and written back after the loop, so it
            // ends with the same value it had on entry.
            var comparisonProfilePath = ComparePhase.ComparisonProfilePath;

            foreach (var phase in Phases)
            {
                if (phase.PhaseType == TestCasePhase.Phase.Compare)
                {
                    foreach (var baselineFile in phase.BaselineFiles)
                    {
                        // Only static baseline files are copied; dynamic ones are left where they
                        // are.
                        if (baselineFile.Type != FileType.Static)
                        {
                            continue;
                        }

                        var fullName = baselineFile.FileInfo.FullName;
                        string sourcePath;
                        // Brings the source into extended-length form: a path already starting
                        // with \\?\ is kept, a UNC path \\srv\share\a.csv becomes
                        // \\?\UNC\srv\share\a.csv, and a local path C:\d\a.csv becomes
                        // \\?\C:\d\a.csv.
                        if (fullName.StartsWith(@"\\?\"))
                        {
                            sourcePath = fullName;
                        }
                        else if (fullName.StartsWith(@"\\"))
                        {
                            sourcePath = @"\\?\UNC\" + fullName.Substring(2);
                        }
                        else
                        {
                            sourcePath = @"\\?\" + fullName;
                        }

                        var sourceFile = new FileInfo(sourcePath);
                        var targetPath = Path.Combine(baselineFolder.FullName, sourceFile.Name);
                        // The case-insensitive comparison skips a file that already sits in the
                        // target folder, avoiding copying a file onto itself, and a missing source
                        // is skipped as well.
                        if (!targetPath.Equals(sourceFile.FullName, StringComparison.OrdinalIgnoreCase) && sourceFile.Exists)
                        {
                            sourceFile.CopyTo(targetPath, true);
                        }
                    }
                }
                else
                {
                    foreach (var dataFile in phase.DataFiles)
                    {
                        try
                        {
                            if (dataFile.Type == FileType.Static)
                            {
                                var sourceFile = new FileInfo(Utils.AddExtendedLengthPathPrefix(dataFile.FileInfo.FullName));
                                var targetPath = Path.Combine(datasetFolder.FullName, sourceFile.Name);
                                if (!targetPath.Equals(sourceFile.FullName, StringComparison.OrdinalIgnoreCase) && sourceFile.Exists)
                                {
                                    sourceFile.CopyTo(targetPath, true);
                                }
                            }
                        }
                        catch
                        {
                            // a data file that can't be copied is skipped
                        }
                    }

                    // Runs after the phase's data files are copied, for every non-Compare phase
                    // including Acquire.
                    phase.GenerateAccountingDeleteDataFiles(datasetFolder);
                }
            }

            ComparePhase.ComparisonProfilePath = comparisonProfilePath;
        }

        /// <summary>
        /// Saves a test case into the given folder and requires a non-empty name. When test suites
        /// are supported, the summary info is first written to testcaseinfo\&lt;name&gt;.cfg under
        /// the temp folder, and write errors are wrapped with their cause kept as the inner
        /// exception. Then data files are copied, the acquire configuration is written and the
        /// definition JSON is written, in that order. Finally, the data files of Extract steps in
        /// Generate-mode Setup, Processing and Reporting phases are cleared.
        /// </summary>
        public void SaveTestCase(DirectoryInfo testCaseFolder)
        {
            if (string.IsNullOrEmpty(TestCaseName))
            {
                throw new Exception("Test case name can not be empty");
            }

            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                var testcaseinfoFolder = GlobalConfigs.TempFolder + "\\testcaseinfo\\";
                testcaseinfoFolder = Utils.AddExtendedLengthPathPrefix(testcaseinfoFolder);
                DirectoryInfo testcaseinfoFolderpath = new DirectoryInfo(testcaseinfoFolder);
                if (!testcaseinfoFolderpath.Exists) { testcaseinfoFolderpath.Create(); }

                try
                {
                    // Building the info also stamps UserID and DateModified on the editor before
                    // the definition is written.
                    string info = BuildTestCaseInfo();
                    File.WriteAllText(Path.Combine(testcaseinfoFolder, TestCaseName + ".cfg"), info);
                }
                catch (Exception ex)
                {
                    throw new Exception("Errors during test plan config file writing: " + ex.Message, ex);
                }
            }

            var testCaseFolderStr = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(testCaseFolderStr);
            SaveDatasetAndProfile(testCaseFolder);

            SaveConfigFiles(testCaseFolder);
            SaveTestCaseDefinition(testCaseFolder);

            // Remove the extract files of generate phases from the UI list, as it is unnecessary anymore
            foreach (var phase in Phases.Where(x => x.Mode == TestCasePhase.ModeEnum.Generate && x.PhaseType != TestCasePhase.Phase.Compare && x.PhaseType != TestCasePhase.Phase.Acquire))
            {
                foreach (var step in phase.Steps.Where(x => x.ActionType == GenerateActionType.Extract))
                {
                    step.DataFiles.Clear();
                }
            }
        }

        /// <summary>
        /// Writes the records of the Acquire phase, one per line, to
        /// dataset\AcquireConfiguration.cfg, skipping null records. When the joined text is empty,
        /// no file is written and any existing one is left in place. Other phase types contribute
        /// nothing here.
        /// </summary>
        private void SaveConfigFiles(DirectoryInfo testCaseFolder)
        {
            foreach (var phase in Phases)
            {
                if (phase.PhaseType == TestCasePhase.Phase.Acquire)
                {
                    string fileString = string.Empty;
                    foreach (var config in phase.ConfigRecords)
                    {
                        if (config == null)
                        {
                            continue;
                        }

                        fileString += config.GetRecordString() + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(fileString))
                    {
                        var path = testCaseFolder + "\\dataset\\" + "AcquireConfiguration.cfg";
                        path = Utils.AddExtendedLengthPathPrefix(path);
                        File.WriteAllText(path, fileString);
                    }
                }
            }
        }


        #region Create configs
        /// <summary>
        /// Stamps the current date and user on a fresh summary, copies both back onto the editor,
        /// and returns the summary's info text.
        /// </summary>
        public string BuildTestCaseInfo()
        {
            var testPlanSummary = new TestCaseSummary(this);
            testPlanSummary.UpdateDateAndUser();
            UserID = testPlanSummary.UserID;
            DateModified = testPlanSummary.DateModified;
            return testPlanSummary.GetTestCaseInfoString();
        }

        /// <summary>
        /// Builds the definition JSON, starting with the basic fields, the export configurations,
        /// the external links and the overridable parameters. One workflow object is added per
        /// phase, under a DISABLED_ prefixed key when that phase is off. The matching definitions
        /// and the profile entries come last. JObject.Add throws on a repeated key; each key is
        /// added at most once because Phases holds each phase type once.
        /// </summary>
        public string BuildTestCaseDefinition()
        {
            var testCaseDef = new JObject();

            JArray dataFilesJArray = CollectDataFilesJArray();

            #region Add basic properties
            testCaseDef.Add("name", TestCaseName);
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                // The id is written only when test suites are supported; the name is reused as
                // routeType.
                testCaseDef.Add("id", TestCaseID);
            }
            testCaseDef.Add("description", TestCaseDescription);
            testCaseDef.Add("testCaseType", TestCaseModule.advancedTemplated.ToString());
            testCaseDef.Add("testCaseCategory", Category);
            testCaseDef.Add("routeType", TestCaseName);
            testCaseDef.Add("testCaseFolder", FolderPathInRegionForTestCase);
            testCaseDef.Add("definitionFile", FolderPathInRegionForTestCase + "definition/testcase_definition.cfg");
            testCaseDef.Add("dataFiles", dataFilesJArray);
            #endregion

            //saving export configurations
            JArray exportConfigurationsJArray = TestCaseDefinition.BuildExportConfigurationsArray(ExportConfigurations);
            testCaseDef.Add("exportConfigurations", exportConfigurationsJArray);

            // build external links object
            var externalLinksJObject = TestCaseDefinition.BuildExternalLinksObject(this);
            testCaseDef.Add("externalLinks", externalLinksJObject);

            //saving externatl interface
            var externalInterfaceArray = TestCaseDefinition.BuildExternalInterfaceArray(ExternalInterface);
            testCaseDef.Add("overridableParameters", externalInterfaceArray);

            JArray matchingDefinitionsJArray = null;

            #region Add workflows export configs
            foreach (var phase in Phases)
            {
                string workflowConfigName = string.Empty;
                string definitionName = phase.GetWorkflowName(TestCaseName);
                var dataFiles = phase.DataFiles;
                switch (phase.PhaseType)
                {
                    // The acquire workflow object is always written, even when the phase has no
                    // records.
                    case TestCasePhase.Phase.Acquire:

                        var acquireConfigJObject = TestCaseDefinition.BuildAcquireWorkflow(phase);

                        workflowConfigName = "acquireWorkflow";
                        testCaseDef.Add(workflowConfigName, acquireConfigJObject);
                        break;

                    case TestCasePhase.Phase.Setup:
                        // A Setup, Processing or Reporting phase absent from the template is left
                        // out of the JSON entirely; continue moves on to the next phase of the
                        // loop.
                        if (!TestCaseDefinition.IsPhasePresentsInTemplatedTestCase(phase))
                        {
                            continue;
                        }

                        var preprocessingConfigJObject = TestCaseDefinition.BuildPreprocessingWorkflow(phase, TestCaseName);

                        // A disabled phase keeps its content under a prefixed key: a disabled
                        // Setup is written as "DISABLED_preprocessingWorkflow".
                        workflowConfigName = SetupPhase.IsEnabled ? "preprocessingWorkflow" : "DISABLED_preprocessingWorkflow";
                        testCaseDef.Add(workflowConfigName, preprocessingConfigJObject);
                        break;

                    case TestCasePhase.Phase.Processing:
                        if (!TestCaseDefinition.IsPhasePresentsInTemplatedTestCase(phase))
                        {
                            continue;
                        }

                        var processingConfigJObject = TestCaseDefinition.BuildProcessingWorkflow(phase, TestCaseName);

                        workflowConfigName = ProcessingPhase.IsEnabled ? "processingWorkflow" : "DISABLED_processingWorkflow";
                        testCaseDef.Add(workflowConfigName, processingConfigJObject);
                        break;

                    case TestCasePhase.Phase.Reporting:
                        if (!TestCaseDefinition.IsPhasePresentsInTemplatedTestCase(phase))
                        {
                            continue;
                        }

                        var reportingConfigJObject = TestCaseDefinition.BuildReportingWorkflow(phase, TestCaseName);
                        workflowConfigName = ReportingPhase.IsEnabled ? "reportingWorkflow" : "DISABLED_reportingWorkflow";
                        testCaseDef.Add(workflowConfigName, reportingConfigJObject);
                        break;

                    case TestCasePhase.Phase.Compare:
                        // Compare is written only when its comparison model has details, and only
                        // then are matching definitions produced.
                        if (!phase.ComparisonModel.HasDetails)
                        {
                            continue;
                        }

                        // The builder also returns the matching definitions through the out
                        // argument, and the last argument passes true when comparison is disabled.
                        var comparisonConfigJObject = TestCaseDefinition.BuildComparisonWorkflow(phase, out matchingDefinitionsJArray, !ComparePhase.IsEnabled);

                        workflowConfigName = ComparePhase.IsEnabled ? "comparisonWorkflow" : "DISABLED_comparisonWorkflow";
                        testCaseDef.Add(workflowConfigName, comparisonConfigJObject);
                        break;
                }
            }

            //add matching definitions
            if (matchingDefinitionsJArray != null)
            {
                testCaseDef.Add("matchingDefinitions", matchingDefinitionsJArray);
            }
            #endregion

            // With a comparison profile, the profile name is its file name, and the two companion
            // files use the name without its last extension. For example, "cmp.v2.cfg" gives
            // "cmp.v2_current.dat" and "cmp.v2_prior.dat", and a name with no dot is used whole.
            // Without a profile, the fixed name profile.cfg and its _current and _prior files are
            // listed.
            if (!string.IsNullOrEmpty(ComparePhase.ComparisonProfilePath))
            {
                FileInfo comparisonProfilePathInfo = new FileInfo(ComparePhase.ComparisonProfilePath);
                testCaseDef.Add("profileName", comparisonProfilePathInfo.Name);

                var mismatchesProfilesJArray = new JArray();
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/" + comparisonProfilePathInfo.Name);
                // adding the additional profile files to be uploaded during submit
                string profileFileName = comparisonProfilePathInfo.Name.Contains('.') 
                                       ? comparisonProfilePathInfo.Name.Substring(0, comparisonProfilePathInfo.Name.LastIndexOf('.')) 
                                       : comparisonProfilePathInfo.Name;
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/" + profileFileName + "_current.dat");
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/" + profileFileName + "_prior.dat");

                testCaseDef.Add("mismatchesProfiles", mismatchesProfilesJArray);
            }
            else
            {
                testCaseDef.Add("profileName", "profile.cfg");

                var mismatchesProfilesJArray = new JArray();
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/profile.cfg");
                // adding the additional profile files to be uploaded during submit
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/profile_current.dat");
                mismatchesProfilesJArray.Add(FolderPathInRegionForTestCase + "profiles/profile_prior.dat");

                testCaseDef.Add("mismatchesProfiles", mismatchesProfilesJArray);
            }

            return testCaseDef.ToString(Formatting.Indented);
        }

        /// <summary>
        /// Lists the region paths of the files to publish. AcquireConfiguration.cfg is listed when
        /// any acquire record is non-null, matching when SaveConfigFiles can write it. Then each
        /// static file from GetStaticDataFiles(false) is listed under baseline/ or dataset/ by its
        /// flag.
        /// </summary>
        private JArray CollectDataFilesJArray()
        {
            var dataFilesJArray = new JArray();

            if (AcquirePhase.ConfigRecords.Count(x => x != null) != 0)
            {
                dataFilesJArray.Add(FolderPathInRegionForTestCase + "dataset/" + "AcquireConfiguration.cfg");
            }

            var staticFiles = GetStaticDataFiles(false);
            foreach (var staticFile in staticFiles)
            {
                if (staticFile.Value)
                {
                    dataFilesJArray.Add(FolderPathInRegionForTestCase + "baseline/" + staticFile.Key.Name);
                }
                else
                {
                    dataFilesJArray.Add(FolderPathInRegionForTestCase + "dataset/" + staticFile.Key.Name);
                }
            }

            return dataFilesJArray;
        }

        /// <summary>
        /// Maps each static file to true for a Compare baseline file or false for a data file of
        /// another phase. Without getDuplicateFiles, only the first file seen for each Path is
        /// kept, with data files and baseline files tracked in separate sets: a path listed by both
        /// Setup and Processing appears once, but the same path can still appear once as data and
        /// once as baseline.
        /// </summary>
        public Dictionary<DataFile, bool> GetStaticDataFiles(bool getDuplicateFiles)
        {
            var StaticFiles = new Dictionary<DataFile, bool>();

            var paths1 = new HashSet<string>();
            var paths2 = new HashSet<string>();
            foreach (var phase in Phases)
            {
                if (phase.PhaseType != TestCasePhase.Phase.Compare)
                {
                    var dataFiles = phase.DataFiles.Where(x => x.Type == FileType.Static);
                    foreach (var f in dataFiles)
                    {
                        if (!getDuplicateFiles && paths1.Contains(f.Path))
                        {
                            continue;
                        }

                        paths1.Add(f.Path);

                        StaticFiles.Add(f, false);
                    }
                }
                else
                {
                    var baselineFiles = phase.BaselineFiles.Where(x => x.Type == FileType.Static);
                    foreach (var f in baselineFiles)
                    {
                        if (!getDuplicateFiles && paths2.Contains(f.Path))
                        {
                            continue;
                        }

                        paths2.Add(f.Path);
                        StaticFiles.Add(f, true);
                    }
                }
            }

            return StaticFiles;
        }

        /// <summary>
        /// Only applies when the data-files storage is Artifactory. Each static file, including
        /// repeats, is turned into a storage path: repository "r", path "p/q" and baseline file
        /// "b.csv" give "/r/p/q/baseline/b.csv". One Artifactory acquire record is added per
        /// distinct path, and every visited file is marked Dynamic, so later saves neither copy
        /// these files nor list them as data files.
        /// </summary>
        public void ConvertStaticDataFilesToDynamic()
        {
            if (DataFilesStorageLink != null && DataFilesStorageLink.Type == DataFilesStorage.Artifactory)
            {
                var artifactoryLink = this.DataFilesStorageLink as ArtifactoryLink;

                var staticFiles = GetStaticDataFiles(true);
                var filesList = new HashSet<string>();

                foreach (var staticFile in staticFiles)
                {
                    var isBaseLineFile = staticFile.Value;
                    var fileName = staticFile.Key.Name;
                    var sourcePath = isBaseLineFile
                        ? "/" + artifactoryLink.RepositoryName + "/" + artifactoryLink.PathInRepository +
                          "/baseline/" + fileName
                        : "/" + artifactoryLink.RepositoryName + "/" + artifactoryLink.PathInRepository +
                          "/dataset/" + fileName;
                    // Repeated files share one storage path, so the set keeps the acquire record
                    // from being added twice.
                    if (!filesList.Contains(sourcePath))
                    {
                        filesList.Add(sourcePath);
                        var configRecord = new ConfigRecord(DataFileType.Artifactory)
                        {
                            TargetFileName = fileName,
                            FileFolder = isBaseLineFile
                                ? DataFileFolder.baseline
                                : DataFileFolder.dataset,
                            URL = artifactoryLink.Url,
                            SourceFile = sourcePath
                        };
                        configRecord.SetDisplayParameters();
                        AcquirePhase.ConfigRecords.Add(configRecord);
                    }

                    staticFile.Key.Type = FileType.Dynamic;
                    staticFile.Key.Name = fileName;
                }
            }
        }

        /// <summary>
        /// True when the name or description differs from its snapshot, otherwise the stored flag
        /// is returned. Setting false stores the flag and refreshes both snapshots, while setting
        /// true leaves them. Renaming "A" to "B" and back to "A" therefore reports no change from
        /// the name alone.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (CurrentName != PrevName || TestCaseDescriptionPrev != TestCaseDescription)
                {
                    return true;
                }
                return dirty;
            }
            set
            {
                dirty = value;
                if (!value)
                {
                    PrevName = CurrentName;
                    TestCaseDescriptionPrev = _TestCaseDescription;
                }
            }
        }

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
        /// Alias of TestCaseName, so setting it also raises the name's change notification.
        /// </summary>
        public string CurrentName { get => TestCaseName; set => TestCaseName = value; }

        public string Description => TestCaseDescription;


        public ISourceControlLink SourceControlLink { get; set; }

        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        public JiraLink JiraLink { get; set; }

        public string UserID { get; set; }

        public string DateModified { get; set; }

        #endregion
        #endregion

        /// <summary>
        /// Checks in a fixed order: name (only when checkName is set), then whether any phase is
        /// enabled, then the external interface, then each enabled phase in Phases order. It
        /// returns false at the first failing group. Name problems accumulate one per line: a
        /// 120-character name containing a space yields both the length and the character message.
        /// The error text keeps whatever the last check put there.
        /// </summary>
        public bool CheckOnErrors(bool checkName, out string error)
        {
            error = null;

            if (checkName)
            {
                if (string.IsNullOrEmpty(CurrentName))
                {
                    error = "Test case name can't be empty";
                }
                else
                {
                    if (CurrentName.Length > 100)
                    {
                        // Appending to a null string starts a new string, so the length and
                        // character messages can be combined.
                        error += "Test case name length can't be longer than 100 characters" + Environment.NewLine;
                    }

                    if (!_NameAndDescRegex.IsMatch(CurrentName))
                    {
                        error += "Test case name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _" + Environment.NewLine;
                    }
                }

                if (!string.IsNullOrEmpty(error))
                {
                    return false;
                }
            }

            // Fails when every phase is disabled.
            if (Phases.All(x => !x.IsEnabled))
            {
                error = "Test case can't be empty!";
                return false;
            }

            if (!ExternalInterface.IsValid(out error))
            {
                error = "Test case parameters is not valid. Errors: " + Environment.NewLine + error;
                return false;
            }

            // Stops at the first enabled phase that fails validation, leaving that phase's message
            // in error.
            foreach (var phase in Phases)
            {
                if (phase.IsEnabled && !phase.ValidatePhase(out error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the enabled phases whose LoseData check is true and returns false with one
        /// question naming them, such as "Setup, Reporting". Otherwise it returns true with an
        /// empty warning.
        /// </summary>
        public bool CheckOnWarnings(out string warning)
        {
            warning = String.Empty;

            var loseDataPhaseList = new List<string>();

            foreach (var phase in Phases)
            {
                if (!phase.IsEnabled)
                {
                    continue;
                }

                if (phase.LoseData())
                {
                    loseDataPhaseList.Add(phase.PhaseType.ToString());
                }
            }

            if (loseDataPhaseList.Any())
            {
                var loseDataPhasesStr = string.Join(", ", loseDataPhaseList);
                warning = $"No workflows are selected for {loseDataPhasesStr} step(s) - all specified parameters of these steps will be discarded. Do you want to continue?";
                return false;
            }

            return true;
        }

        /// <summary>
        /// save testcase in folder, with folder name as the testcase name
        /// </summary>
        /// <param name="saveFolderPath">saveFolderPath should be the region folder path</param>
        public bool Save(String saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                // Parameters are refreshed and workflows uploaded before any local file is
                // written, so a publishing failure stops the save with nothing written to the
                // folder.
                PreSaveOperations();
                PublishWorkflows();

                saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);

                if (addNamePart)
                {
                    // With addNamePart, the test case goes into a subfolder named after the test
                    // case.
                    saveFolderPath = Path.Combine(saveFolderPath, TestCaseName);
                }

                // Must be set before SaveTestCase, because BuildTestCaseDefinition puts this
                // prefix into every path in the JSON.
                FolderPathInRegionForTestCase = folderPathInRegion;

                ExportConfigurations = GetWorkflowItems();

                SaveTestCase(new DirectoryInfo(saveFolderPath));
                return true;
            }
            catch (WarningException ex)
            {
                DialogService.ReportWarning("Failed to save test case", ex);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save test case", ex);
            }

            return false;
        }

        /// <summary>
        /// Kept separate from Save so callers can refresh phase parameters without saving.
        /// </summary>
        public void PreSaveOperations()
        {
            UpdateParameters();
        }

        /// <summary>
        /// Reports any error from CheckOnErrors in a dialog and returns false. When only warnings
        /// remain, the result is the user's answer to the Yes/No dialog, and with neither it
        /// returns true.
        /// </summary>
        public bool IsValid(bool checkName)
        {
            var errorMes = string.Empty;
            if (string.IsNullOrEmpty(errorMes))
            {
                CheckOnErrors(checkName, out errorMes);
            }

            if (!string.IsNullOrEmpty(errorMes))
            {
                DialogService.ReportException("Failed to publish test case", errorMes);
                return false;
            }

            string warning = null;
            if (!CheckOnWarnings(out warning))
            {
                return DialogService.YesNoDialogResult(warning, "Warning");
            }

            return true;
        }

        #region Comparison

        private void AddBaselineFiles(object sender, RoutedEventArgs e)
        {
            // Opens the baseline files form owned by the Compare phase.
            ComparePhase.ShowBaselineFilesForm();
        }

        private void AddWorkflowParameters(object sender, RoutedEventArgs e)
        {
            // Opens the Compare phase's form for custom workflow parameters.
            ComparePhase.ShowCustomWorkflowParametersForm();
        }
        #endregion

        #region Side panel buttons actions

        public void Run()
        {
            // Only raises RunRequested; with no subscriber the call has no effect.
            RunRequested?.Invoke();
        }

        /// <summary>
        /// gets the names of publishable files(local)
        /// </summary>
        public HashSet<string> GetRelevantFiles()
        {
            var relevantFiles = new HashSet<string>();

            foreach (var phase in Phases)
            {
                // An Acquire phase with no non-null record fails this test and falls through to
                // the last branch, which is why the step loop there skips Acquire.
                if (phase.PhaseType == TestCasePhase.Phase.Acquire && phase.ConfigRecords.Where(x => x != null).FirstOrDefault() != null)
                {
                    relevantFiles.Add("dataset/AcquireConfiguration.cfg");
                }
                else if (phase.PhaseType == TestCasePhase.Phase.Compare)
                {
                    foreach (var bf in phase.BaselineFiles)
                    {
                        if (bf.Type == FileType.Static)
                        {
                            relevantFiles.Add("baseline/" + bf.Name);
                        }
                    }
                }
                else
                {
                    foreach (var df in phase.DataFiles)
                    {
                        if (df.Type == FileType.Static)
                        {
                            relevantFiles.Add("dataset/" + df.Name);
                        }
                    }

                    if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                    {
                        foreach (var step in phase.Steps)
                        {
                            // Only Extract steps of non-Acquire phases add REST or SOAP config
                            // files.
                            if (phase.PhaseType == TestCasePhase.Phase.Acquire || step.ActionType != GenerateActionType.Extract)
                            {
                                continue;
                            }

                            if (step.IsREST_Extract)
                            {
                                // The name combines the phase type and the step's first index in
                                // the list: a REST extract at index 2 of Processing gives
                                // "dataset/REST_config_Processing_2".
                                var configFileName = string.Format("REST_config_{0}_{1}", phase.PhaseType.ToString(), phase.Steps.IndexOf(step));
                                relevantFiles.Add("dataset/" + configFileName);
                            }
                            else if (step.IsSOAP_Extract)
                            {
                                var configFileName = string.Format("SOAP_config_{0}_{1}", phase.PhaseType.ToString(), phase.Steps.IndexOf(step));
                                relevantFiles.Add("dataset/" + configFileName);
                            }
                        }
                    }
                }
            }

            // The definition file is always listed, whatever the phases contain.
            relevantFiles.Add("definition/testcase_definition.cfg");

            return relevantFiles;
        }
        #endregion

        #region Export Configurations

        /// <summary>
        /// Collects workflow items from every phase. Each enabled item takes its checked state from
        /// the export configuration with the same name, or becomes unchecked when there is none,
        /// while disabled items keep their own state. Items with a repeated name merge into the
        /// first one: checked states are ORed and info items appended. For example, an unchecked
        /// "wf_A" from Setup and a checked "wf_A" from Processing become one checked item holding
        /// both info lists.
        /// </summary>
        public List<WorkflowItem> GetWorkflowItems()
        {
            List<WorkflowItem> workflowItems = new List<WorkflowItem>();

            foreach (var phase in Phases)
            {
                var generatedWorkflows = phase.GetWorkflowsItems(TestCaseName);
                foreach (var item in generatedWorkflows)
                {
                    if (item.IsEnabled)
                    {
                        var existingWF = ExportConfigurations.Any(x => x.Name == item.Name) ? ExportConfigurations.First(x => x.Name == item.Name) : null;

                        var oldCheck = false;
                        if(existingWF != null)
                        {
                            oldCheck = existingWF.IsChecked;
                        }

                        item.IsChecked = oldCheck;
                    }

                    // if the name repeats, only the first one is added
                    if (workflowItems.Any(x => x.Name == item.Name))
                    {
                        var f = workflowItems.First(x => x.Name == item.Name);
                        f.IsChecked |= item.IsChecked;
                        f.InfoItems.AddRange(item.InfoItems);
                    }
                    else
                    {
                        workflowItems.Add(item);
                    }
                }
            }

            return workflowItems;
        }
        #endregion

        #region Expanders

        private void SetupExpander_EnableOrDisable(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            // Each menu action flips the phase's enabled state and collapses its expander;
            // Processing, Reporting and Compare follow the same pattern.
            SetupPhase.IsEnabled = !SetupPhase.IsEnabled;
            _SetupExpander.IsExpanded = false;
        }

        private void ProcessingExpander_EnableOrDisable(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            ProcessingPhase.IsEnabled = !ProcessingPhase.IsEnabled;
            _ProcessingExpander.IsExpanded = false;
        }

        private void ReportingExpander_EnableOrDisable(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            ReportingPhase.IsEnabled = !ReportingPhase.IsEnabled;
            _ReportingExpander.IsExpanded = false;

        }

        private void ComparisonExpander_EnableOrDisable(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            ComparePhase.IsEnabled = !ComparePhase.IsEnabled;
            _ComparisonExpander.IsExpanded = false;

        }
        #endregion
    }
}
