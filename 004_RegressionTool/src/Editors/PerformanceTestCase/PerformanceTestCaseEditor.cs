/*
 * Edits and publishes a performance test case whose data lives in a PerformanceTestCaseModel. The
 * model is bound as the view's DataContext, and the editor's name, description and category
 * properties read and write straight through to it. Loading takes a parsed definition object,
 * fills the model, records the region save path and comparison profile, then marks the editor
 * clean. Saving validates through the model and may write a compact info file to the temp folder.
 * It then creates the test case folder layout, lets the model publish its JMeter dataset and
 * writes an indented JSON definition file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Controls;
using RegressionTool.Editors.TestSuites;
using System.Windows.Input;
using System.Security.Policy;
using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using Newtonsoft.Json;
using SolmeNex.Core;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Components.Controls.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Drawing.Text;
using System.Text.RegularExpressions;

namespace RegressionTool.Editors.PerformanceTestCase
{
    /// <summary>
    /// Interaction logic for PerformanceTestCaseEditor.xaml
    /// </summary>
    public partial class PerformanceTestCaseEditor : UserControl, IEditorTestCaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every edited value behind CurrentName, TestCaseDescription and Category; it is set
        /// only through UseModel, so the view binding and name-change forwarding stay attached to
        /// it.
        /// </summary>
        private PerformanceTestCaseModel _Model;

        /// <summary>
        /// Matches names made of one or more ASCII letters, digits, underscores or hyphens. For
        /// example, "load_test-1" passes, while "load test" or an empty string fails.
        /// </summary>
        private static Regex _NameAndDescRegex = new Regex(@"^[A-Za-z0-9_-]+$");

        /// <summary>
        /// Explicit dirty flag; the Dirty getter also reports true on its own when the name or
        /// description differ from their snapshots.
        /// </summary>
        private bool dirty = false;

        /// <summary>
        /// Region folder read by BuildTestCaseInfo and by part of the profile paths in
        /// BuildTestCaseDefinition. Save assigns it before either builder runs.
        /// </summary>
        private string folderPathInRegionForTestCase = string.Empty;

        public event Action<string> TestNameChanged;

        public event Action RunRequested;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Local path of the comparison profile file; when empty, the definition falls back to the
        /// default profile.cfg names.
        /// </summary>
        public string ComparisonProfilePath { get; set; } = string.Empty;
        /// <summary>
        /// Region-relative folder prefix that is joined directly onto sub-paths such as
        /// "definition/…". It therefore needs its own trailing separator, e.g. "tests/perf1/" gives
        /// "tests/perf1/definition/testcase_definition.cfg".
        /// </summary>
        public string FolderPathInRegionForTestCase { get; set; } = string.Empty;
        string _TestCaseDescription = string.Empty;

        private bool _IsLegacy = false;
        public string TestCaseDescriptionPrev { get; set; } = string.Empty;
        string _TestCaseID = string.Empty;
        /// <summary>
        /// Pass-through to the model's Description, so bound view edits and this property always
        /// show the same value.
        /// </summary>
        public string TestCaseDescription
        {
            get
            {
                return _Model.Description;
            }
            set
            {
                _Model.Description = value;
            }
        }
        public string TestCaseID
        {
            get
            {
                return _TestCaseID;
            }
            set
            {
                _TestCaseID = value;
            }
        }
        /// <summary>
        /// True only when the loading constructor was given an explicit region save path.
        /// </summary>
        public bool IsExsistInRegion { get; set; } = false;
        public bool IsLegacy
        {
            get; set;
        }

        /// <summary>
        /// Builds the full test case definition as indented JSON. All region paths are the folder
        /// prefix plus a fixed sub-path, and the single dataset file is "&lt;name&gt;.jmx" under
        /// "dataset/". The processing workflow gets the model's performance definition and metrics
        /// collection added after it is built.
        /// </summary>
        public string BuildTestCaseDefinition()
        {
            JObject result = new JObject();

            result.Add("name", CurrentName);
            // The id is written only when the toolbar supports test suites, matching
            // BuildTestCaseInfo.
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                result.Add("id", TestCaseID);
            }
            result.Add("description", TestCaseDescription);
            result.Add("testCaseType", RegressionTool.Editors.TestSuites.TestCaseModule.performance.ToString());
            result.Add("testCaseCategory", Category);
            // routeType carries the same value as name.
            result.Add("routeType", CurrentName);
            result.Add("testCaseFolder", FolderPathInRegionForTestCase);
            result.Add("definitionFile", FolderPathInRegionForTestCase + @"definition/testcase_definition.cfg");

            JArray dataFilesArray = new JArray();
            // Must name the same "<name>.jmx" file as the DataFile passed to the processing
            // workflow below, since both describe the one dataset the model publishes.
            dataFilesArray.Add(FolderPathInRegionForTestCase + @"dataset/" + CurrentName + ".jmx");
            result.Add("dataFiles", dataFilesArray);

            // Always an empty workflow list; workflow steps are carried by acquireWorkflow and
            // processingWorkflow instead.
            result.Add("workflows", new JArray());

            JObject externalLinks = TestCaseDefinition.BuildExternalLinksObject(this);
            result.Add("externalLinks", externalLinks);

            // Acquire (empty for now)
            JObject acquireWorkflow = TestCaseDefinition.BuildAcquireWorkflow();
            result.Add("acquireWorkflow", acquireWorkflow);

            // Processing
            var dataFiles = new List<DataFile>() { new DataFile($"{CurrentName}.jmx") };
            var processingWorkflow = TestCaseDefinition.BuildProcessingWorkflow("welrilor_autotest_jmeter", false, dataFiles);

            // Processing - Performance definition
            JArray performanceDefinitionArray = new JArray() { _Model.BuildPerformanceDefinition() };
            processingWorkflow.Add("performanceDefinitions", performanceDefinitionArray);

            // Processing - Metrics collection
            JArray metricsCollection = _Model.BuildMetricsCollection();
            processingWorkflow.Add("metricsCollection", metricsCollection);

            // Processing - Metrics calculation mode
            processingWorkflow.Add("metricsCalculationMode", "DELEGATE_TO_STEP");

            result.Add("processingWorkflow", processingWorkflow);

            // With a profile chosen, its file name and two .dat companions are derived from it;
            // otherwise the fixed profile.cfg trio is used.
            if (!string.IsNullOrEmpty(ComparisonProfilePath))
            {
                FileInfo profileInfo = new FileInfo(ComparisonProfilePath);
                result.Add("profileName", profileInfo.Name);

                JArray mismatchesArray = new JArray();
                mismatchesArray.Add(FolderPathInRegionForTestCase + @"profiles/" + profileInfo.Name);
                // Strips only the last extension: "base.v2.cfg" becomes "base.v2", giving
                // "base.v2_current.dat" and "base.v2_prior.dat". A name without a dot is used
                // unchanged.
                string profileName = profileInfo.Name.Contains('.') ? profileInfo.Name.Substring(0, profileInfo.Name.LastIndexOf('.')) : profileInfo.Name;
                mismatchesArray.Add(folderPathInRegionForTestCase + @"profiles/" + profileName + "_current.dat");
                mismatchesArray.Add(folderPathInRegionForTestCase + @"profiles/" + profileName + "_prior.dat");

                result.Add("mismatchesProfiles", mismatchesArray);
            }
            else
            {
                result.Add("profileName", "profile.cfg");

                JArray mismatchesArray = new JArray();
                mismatchesArray.Add(FolderPathInRegionForTestCase + @"profiles/profile.cfg");
                mismatchesArray.Add(FolderPathInRegionForTestCase + @"profiles/profile_current.dat");
                mismatchesArray.Add(FolderPathInRegionForTestCase + @"profiles/profile_prior.dat");

                result.Add("mismatchesProfiles", mismatchesArray);
            }

            return result.ToString(Formatting.Indented);
        }
        /// <summary>
        /// Builds the single-line JSON summary of the test case that Save writes to the temp
        /// testcaseinfo folder, including the current user and a modification timestamp.
        /// </summary>
        public string BuildTestCaseInfo()
        {
            JObject result = new JObject();
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                result.Add("id", TestCaseID);
            }
            result.Add("name", CurrentName);
            result.Add("testCaseType", RegressionTool.Editors.TestSuites.TestCaseModule.performance.ToString());
            result.Add("testCaseCategory", Category);
            result.Add("description", TestCaseDescription);
            result.Add("testCaseDefinitionFile", folderPathInRegionForTestCase + @"definition/testcase_definition.cfg");
            result.Add("userID", ZenraRel.GetUser());
            DateTime localDateTime;
            try
            {
                // Builds a fixed-offset zone from the server offset string. For example, "02:00"
                // yields UTC+2, and the local now is converted to it. Any parse or conversion
                // failure falls back to the stored server time.
                localDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.CreateCustomTimeZone("serverTimeZone", TimeSpan.Parse(ZenraRel.serverTimeZone), "serverTimeZone", "serverTimeZone"));
            }
            catch
            {
                localDateTime = ZenraRel.serverTime;
            }
            // The slashes are escaped so they stay literal "/" whatever the culture's date
            // separator, e.g. "03/15/2024 14:05:09".
            result.Add("dateModified", localDateTime.ToString(@"MM\/dd\/yyyy HH:mm:ss"));
            result.Add("testCaseFolder", folderPathInRegionForTestCase);
            JObject externalLinks = TestCaseDefinition.BuildExternalLinksObject(this);
            result.Add("externalLinks", externalLinks);

            return result.ToString(Formatting.None);
        }

        /// <summary>
        /// Performance test cases report no static data files, so the result is always a new empty
        /// dictionary.
        /// </summary>
        public Dictionary<DataFile, bool> GetStaticDataFiles(bool getDuplicateFiles)
        {
            return new Dictionary<DataFile, bool>();
        }
        public void ConvertStaticDataFilesToDynamic()
        {
        }
        /// <summary>
        /// Reports unsaved changes when the name or description differ from the snapshots taken at
        /// the last clean point, or when the flag has been set.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (CurrentName != PrevName || TestCaseDescriptionPrev != TestCaseDescription)
                {
                    return true;
                }
                return this.dirty;
            }
            set
            {
                // Setting false takes new snapshots of name and description, so later comparisons
                // start from the current values; setting true only raises the flag.
                this.dirty = value;
                if (!value)
                {
                    PrevName = CurrentName;
                    TestCaseDescriptionPrev = TestCaseDescription;
                }
            }
        }
        public string Category
        {
            get { return _Model.Category; }
            set { _Model.Category = value; }
        }
        public string PrevName { get; set; } = "";
        public string SavePathInRegion { get; set; } = string.Empty;
        /// <summary>
        /// Stored in the model, whose TestCaseName_Changed event is forwarded as TestNameChanged by
        /// UseModel.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return _Model.TestCaseName;
            }
            set
            {
                _Model.TestCaseName = value;
            }
        }
        public string DefinitionFileName { get; set; } = "";
        /// <summary>
        /// Read-only alias of TestCaseDescription for callers that use the interface's Description
        /// member.
        /// </summary>
        public string Description
        {
            get
            {
                return this.TestCaseDescription;
            }
        }

        public ISourceControlLink SourceControlLink { get; set; }

        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        public JiraLink JiraLink { get; set; }

        /// <summary>
        /// ExportConfigurations, UserID and DateModified are plain storage here; nothing in this
        /// class reads or writes them.
        /// </summary>
        public List<WorkflowItem> ExportConfigurations { get; set; }
        public string UserID { get; set; }
        public string DateModified { get; set; }

        /// <summary>
        /// Sets the editor's model, passes its name changes on and binds the view to it.
        /// </summary>
        private void UseModel(PerformanceTestCaseModel model)
        {
            _Model = model;
            // The subscription is added on every UseModel call. The constructors call it once per
            // instance, and a second time only when the first call never completed.
            this._Model.TestCaseName_Changed += name => { TestNameChanged?.Invoke(name); };
            // Set before InitializeComponent in both constructors, so the XAML bindings see the
            // model as soon as they are created.
            this.DataContext = _Model;
        }

        public PerformanceTestCaseEditor()
        {
            UseModel(new PerformanceTestCaseModel());
            InitializeComponent();
        }
        /// <summary>
        /// Loads an existing test case from its parsed definition and local folder. A null
        /// savePathInRegion means the region path is derived from the folder's place under the temp
        /// folder.
        /// </summary>
        public PerformanceTestCaseEditor(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, bool isLegacy, string savePathInRegion = null)
        {
            try
            {
                UseModel(new PerformanceTestCaseModel(testCaseDefinitionObject));
                this.CurrentName = (string)testCaseDefinitionObject["name"];
                this.TestCaseDescription = (string)testCaseDefinitionObject["description"];
                this.TestCaseID = (string)testCaseDefinitionObject["id"];

                // Category is assigned only when present, so an older definition without it keeps
                // whatever the model constructor set.
                if (testCaseDefinitionObject["testCaseCategory"] != null)
                {
                    this.Category = (string)testCaseDefinitionObject["testCaseCategory"];
                }

                DirectoryInfo tempInfo = new DirectoryInfo(GlobalConfigs.TempFolder + "\\");
                // Removes the temp folder prefix and long-path markers, then adds a leading
                // backslash. For example, "C:\Temp\Region\tc1" with temp folder "C:\Temp" becomes
                // "\Region\tc1".
                SavePathInRegion = savePathInRegion ?? ('\\' + testCaseFolder.FullName
                                                .Replace(tempInfo.FullName, "")
                                                .Replace(@"\\?\UNC\", @"\\")
                                                .Replace(@"\\?\", ""));
                IsExsistInRegion = !(savePathInRegion is null);

                IsLegacy = isLegacy;

                TestCaseDefinition.ReadExternalLinks(testCaseDefinitionObject, this);

                if (testCaseDefinitionObject["profileName"] != null)
                {
                    string profileName = (string)testCaseDefinitionObject["profileName"];
                    // Points at the profile inside the local folder's profiles subfolder, e.g.
                    // "<folder>\profiles\p.cfg", with any extended-length prefix removed.
                    this.ComparisonProfilePath = Path.Combine(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", ""), @"profiles", profileName);
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open performance test case", ex);
                // Falls back to an empty model only when the failure came before UseModel
                // finished. A later failure leaves the partly filled model in place.
                if (_Model == null)
                    UseModel(new PerformanceTestCaseModel());
            }

            // Snapshots the loaded name and description so a freshly opened test case does not
            // show as changed.
            this.Dirty = false;
            InitializeComponent();
        }
        #region IEditorWindow Members

        /// <summary>
        /// Returns true only when model validation passes and every write succeeds. Invalid input
        /// or any exception is reported through DialogService and returns false.
        /// </summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                string errorMessage;
                if (this._Model.IsValid(out errorMessage))
                {
                    // With addNamePart the test case name becomes the last folder, e.g.
                    // "<path>\perf1".
                    saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);

                    if (addNamePart)
                    {
                        saveFolderPath = saveFolderPath + @"\" + CurrentName;
                    }
                    // Must be assigned before BuildTestCaseInfo runs, because that method reads
                    // this field for its folder paths.
                    folderPathInRegionForTestCase = folderPathInRegion;

                    if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
                    {
                        string tempFolderPath = GlobalConfigs.TempFolder + "\\testcaseinfo\\";
                        tempFolderPath = Utils.AddExtendedLengthPathPrefix(tempFolderPath);
                        DirectoryInfo tempDirectory = new DirectoryInfo(tempFolderPath);
                        if (!tempDirectory.Exists)
                        {
                            tempDirectory.Create();
                        }

                        try
                        {
                            string config = BuildTestCaseInfo();
                            // The info file is named after the test case, e.g.
                            // "<temp>\testcaseinfo\perf1.cfg", so saving two cases with the same
                            // name overwrites the first.
                            File.WriteAllText(Path.Combine(tempFolderPath, CurrentName + ".cfg"), config);
                        }
                        catch (Exception exception)
                        {
                            // Rewraps the failure with context while keeping the original as the
                            // inner exception; the outer catch reports it.
                            throw new Exception("Errors during test plan config file writing: " + exception.Message, exception);
                        }
                    }

                    // Set before SaveTestCase because BuildTestCaseDefinition reads this property
                    // for every region path it writes.
                    FolderPathInRegionForTestCase = folderPathInRegion;
                    this.SaveTestCase(new DirectoryInfo(saveFolderPath));
                    return true;
                }
                else
                {
                    DialogService.ReportException(errorMessage, "", "");
                    return false;
                }
            }
            catch (Exception exception)
            {
                DialogService.ReportException("Failed to publish test case", exception);
                return false;
            }
        }

        private void ExportWorkflows(DirectoryInfo saveFolder, HashSet<string> workflowNames)
        {
            List<string> packages = workflowNames.Where(workflowName => !string.IsNullOrEmpty(workflowName)).Select(workflowName => workflowName + ".ejmsln").ToList<string>();

            if (packages.Count > 0)
            {
                string saveFile = saveFolder.FullName.StartsWith(@"\\?\") ? saveFolder.FullName.Substring(4) : saveFolder.FullName;
                saveFile = $"{saveFile}\\workflows\\";
                SolmeNex.Export.SolutionExport exporter = new SolmeNex.Export.SolutionExport();

                exporter.ProcessManualMultiExport(packages.ToArray(), saveFile, "MainPacakgeFileName");
            }
        }
        
        /// <summary>
        /// With checkName false nothing is checked and the result is true. Otherwise an empty name
        /// gives one message, and a long name or one breaking the pattern adds a line for each rule
        /// broken.
        /// </summary>
        public bool IsValid(bool checkName)
        {
            string message = string.Empty;

            if (checkName)
            {
                if (string.IsNullOrEmpty(this.CurrentName))
                {
                    message = "Test case can't be empty";
                }
                else
                {
                    // A 101-character name with a space fails both this length check and the
                    // pattern check, so both lines are reported together.
                    if (this.CurrentName.Length > 100)
                    {
                        message += "Test case name length can't be longer than 100 characters" + Environment.NewLine;
                    }

                    if (!_NameAndDescRegex.IsMatch(CurrentName))
                    {
                        message += "Test case name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _" + Environment.NewLine;
                    }
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                DialogService.ReportException("Failed to publish test case", message, "");
                return false;
            }
            return true;
        }

        public void Run()
        {
            RunRequested?.Invoke();
        }

        public HashSet<string> GetRelevantFiles()
        {
            return null;
        }

        #endregion

        #region TEST CASE definition, SAVE

        //Save basic methods(publish,archive)
        public void SaveTestCase(DirectoryInfo testCaseFolder)
        {
            // The dataset and profile folders are written before the definition, so the definition
            // is produced only after the model's dataset publish has run without throwing.
            string longFolderName = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(longFolderName);

            SaveDatasetAndProfile(testCaseFolder);
            SaveTestCaseDefinition(testCaseFolder);
        }

        private void SaveTestCaseDefinition(DirectoryInfo testCaseFolder)
        {
            // The JSON is built before any folder work, so a build failure leaves no definition
            // folder behind.
            string data = BuildTestCaseDefinition();

            string longFolderName = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(longFolderName);

            var definitionFolder = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "definition"));
            if (!definitionFolder.Exists)
            {
                definitionFolder.Create();
            }

            string file = Path.Combine(definitionFolder.FullName, "testcase_definition.cfg");
            // Overwrites any previous definition file in place.
            File.WriteAllText(file, data);
        }

        private void SaveDatasetAndProfile(DirectoryInfo testCaseFolder)
        {
            // Every folder named in the definition is created here if missing, so a new test case
            // starts with the full layout.
            string longFolderName = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(longFolderName);

            // Create dataset dir
            DirectoryInfo datasetDirectory = new DirectoryInfo(testCaseFolder.FullName + "\\dataset");
            if (!datasetDirectory.Exists)
            {
                datasetDirectory.Create();
            }

            // Create baseline dir
            DirectoryInfo baselineDirectory = new DirectoryInfo(testCaseFolder.FullName + "\\baseline");
            if (!baselineDirectory.Exists)
            {
                baselineDirectory.Create();
            }

            // Create prior dir
            DirectoryInfo priorDirectory = new DirectoryInfo(testCaseFolder.FullName + "\\prior");
            if (!priorDirectory.Exists)
            {
                priorDirectory.Create();
            }

            // Create profiles dir
            DirectoryInfo profilesDirectory = new DirectoryInfo(testCaseFolder.FullName + "\\profiles");
            if (!profilesDirectory.Exists)
            {
                profilesDirectory.Create();
            }

            // Create workflows dir
            DirectoryInfo workflowDirectory = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "workflows"));
            if (!workflowDirectory.Exists)
            {
                workflowDirectory.Create();
            }

            // Copy dataset, put to definition file path relativity
            _Model.PublishJMeterDefinition(datasetDirectory);
        }

        #endregion

        #region Control events

        /// <summary>
        /// Sets Handled to block any key not listed. Shifted letters stay allowed for uppercase,
        /// shifted digit keys are blocked, and the minus key is accepted with any modifier.
        /// </summary>
        private void TestCaseNameField_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool isLetter = e.Key >= Key.A && e.Key <= Key.Z;
            bool isDigit = e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers != ModifierKeys.Shift;
            bool isNumPadDigit = e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 && Keyboard.Modifiers != ModifierKeys.Shift;
            bool isEditingKey = e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right;
            bool isMinus = e.Key == Key.OemMinus;

            e.Handled = !(isLetter || isDigit || isNumPadDigit || isEditingKey || isMinus);
        }

        private void ServicesTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only nodes whose DataContext is an OperationItem are passed to the model; other tree
            // items are ignored.
            TreeViewItem tvi = sender as TreeViewItem;
            var dataOperation = tvi.DataContext;

            if(dataOperation is OperationItem)
            {
                _Model.ChooseOperation(dataOperation as OperationItem);
            }    
        }
        #endregion

        private void ConfigureBaselineButton_Click(object sender, RoutedEventArgs e)
        {
            _Model.ConfigureBaseline();
        }

        private void ReadServiceDefiniton_Click(object sender, RoutedEventArgs e)
        {
            _Model.ReadServiceDefinition_Click();
        }

        private void TestRequest_Click(object sender, RoutedEventArgs e)
        {
            _Model.TestRequest();
        }

        /// <summary>
        /// Always returns a new empty list; this editor exposes no workflow items.
        /// </summary>
        public List<WorkflowItem> GetWorkflowItems()
        {
            return new List<WorkflowItem>();
        }
    }
}
