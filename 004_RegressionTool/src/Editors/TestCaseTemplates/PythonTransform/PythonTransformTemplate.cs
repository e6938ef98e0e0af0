/*
 * Holds the editable state of a Python-transformation regression test case and converts it to and
 * from its saved JSON definition. The loading constructor reads a definition object through the
 * TestCaseDefinition readers and ReadTemplateData, which restores the module, class, incoming
 * file, comparison records and metric expectations. Save sets the in-region folder prefix and then
 * calls SaveTestCase, which writes the test case info file, copies static incoming and baseline
 * files, writes AcquireConfiguration.cfg and finally writes testcase_definition.cfg. The
 * definition is built by BuildTestCaseDefinition and nests the template data as a compact JSON
 * string. CheckOnErrors and IsValid gate publishing, and Dirty compares the current name and
 * description against snapshots taken when it is cleared.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TestCaseTemplates;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
    /// <summary>
    /// Editor model that both the editor window interfaces use; property setters raise change
    /// notifications so bound views refresh, and the in-region folder prefix set by Save is shared
    /// by every path the definition builders produce.
    /// </summary>
    public class PythonTransformTemplate : NotifyPropertyChangedHelper, IEditorTestCaseWindow, IEditorWindow
    {
        /// <summary>
        /// Workflow name passed to BuildProcessingWorkflow as the processing step of every saved
        /// definition.
        /// </summary>
        private const string PROCESSING_WORKFLOW = "welrilor_autotest_py_transformation";

        /// <summary>
        /// Backing field for CurrentName; the setter also raises TestNameChanged.
        /// </summary>
        private string _CurrentName;
        /// <summary>
        /// When non-empty, the file name of this path picks the profile entries written by
        /// BuildTestCaseDefinition; otherwise the default profile.cfg names are used.
        /// </summary>
        private string _ComparisonProfilePath;
        #region IEditorWindow
        /// <summary>
        /// Get or set description of test case
        /// </summary>
        public string TestCaseDescription { get { return _TestCaseDescription; } set { _TestCaseDescription = value; NotifyPropertyChanged("TestCaseDescription"); } }
        private string _TestCaseDescription = string.Empty;

        /// <summary>
        /// Get or set ID of test case
        /// </summary>
        public string TestCaseID { get { return _TestCaseID; } set { _TestCaseID = value; } }
        /// <summary>
        /// Written to the definition and info JSON only when the toolbar reports test suite
        /// support; its setter raises no change notification.
        /// </summary>
        private string _TestCaseID = string.Empty;

        /// <summary>
        /// Indicates legacy test case or not
        /// </summary>
        public bool IsLegacy { get { return _IsLegacy; } set { _IsLegacy = value; NotifyPropertyChanged("IsLegacy"); } }
        /// <summary>
        /// The loading constructor always resets this to false.
        /// </summary>
        private bool _IsLegacy = false;

        /// <summary>
        /// Gets or sets the test case description prev. (for checking change)
        /// </summary>
        /// <value>
        /// The test case description prev.
        /// </value>
        public string TestCaseDescriptionPrev { get; set; } = string.Empty;

        /// <summary>
        /// Build string contains testcase_definition.cfg xml
        /// Could raise exception
        /// </summary>
        /// <returns>Content of testcase_definition.cfg xml</returns>
        public string BuildTestCaseDefinition()
        {
            // Builds the whole definition as one JObject; every path in it is the in-region folder
            // prefix plus a fixed relative part, so Save must set that prefix before this runs.
            JObject testCase = new JObject();
            // Lists the acquire config, the static incoming file and the static baseline files,
            // each already prefixed with the region folder.
            JArray dataFiles = CollectDataFilesJArray();
            testCase.Add("name", CurrentName);
            // The id key is included only when the toolbar supports test suites, matching
            // BuildTestCaseInfo.
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                testCase.Add("id", TestCaseID);
            }
            testCase.Add("description", TestCaseDescription);
            testCase.Add("testCaseType", TestCaseModule.pythonTransform.ToString());
            testCase.Add("testCaseCategory", Category);
            testCase.Add("routeType", CurrentName); // for legacy
            // Paths are concatenated without adding a separator, so a prefix "tests/A/" gives
            // "tests/A/definition/testcase_definition.cfg", while the default empty prefix gives
            // just "definition/testcase_definition.cfg".
            testCase.Add("testCaseFolder", _FolderPathInRegionForTestCase);
            testCase.Add("definitionFile", _FolderPathInRegionForTestCase + "definition/testcase_definition.cfg");
            testCase.Add("dataFiles", dataFiles);

            // Template data is stored as a compact JSON string value, not as a nested object;
            // ReadTemplateData parses it back with JObject.Parse.
            string templateData = BuildTemplateData().ToString(Newtonsoft.Json.Formatting.None);
            testCase.Add("templateData", templateData);

            // Save and SaveTestCaseDefinition both replace ExportConfigurations with
            // GetWorkflowItems, which returns an empty list, so this array is built from that list
            // when saving.
            JArray exportConfigurations = TestCaseDefinition.BuildExportConfigurationsArray(ExportConfigurations);
            testCase.Add("exportConfigurations", exportConfigurations);

            JObject externalLinks = TestCaseDefinition.BuildExternalLinksObject(this);
            testCase.Add("externalLinks", externalLinks);

            // saving AcquireConfiguration
            JObject acquireWorkflow = TestCaseDefinition.BuildAcquireWorkflow(ConfigRecords);
            testCase.Add("acquireWorkflow", acquireWorkflow);

            Dictionary<string, string> workflowParameters = BuildWorkflowsParameters();
            // The incoming file is the only data file passed to the processing workflow; the
            // parameters carry Module, Class and, when the dataset is limited, MaxRows.
            JObject processingWorkflow = TestCaseDefinition.BuildProcessingWorkflow(PROCESSING_WORKFLOW, false, new List<DataFile>() { IncomingFile }, null, false, workflowParameters, ActionType.CustomWorkflow);
            // RunsCount is stored here for the workflow and also inside templateData for the
            // editor.
            processingWorkflow.Add("runsCount", RunsCount);
            JArray metricsCollection = BuildMetricsColectionArray();
            processingWorkflow.Add("metricsCollection", metricsCollection);

            testCase.Add("processingWorkflow", processingWorkflow);

            // Each record builds its detail using the current ComparisonMethod; the Select is lazy
            // and is enumerated inside BuildComparisonWorkflow.
            IEnumerable<ComparisonDetail> comparisonDetails = ComparisonRecords.Select(x => x.BuildComparisonDetail(ComparisonMethod));
            // BaselineFiles is empty under checksum comparison, so baseline files reach the
            // comparison workflow only when comparing files.
            JObject comparisonWorkflow = TestCaseDefinition.BuildComparisonWorkflow(out JArray matchingDefinitions, "welrilor_compare_workflow", false, BaselineFiles.ToList(), comparisonDetails);
            testCase.Add("comparisonWorkflow", comparisonWorkflow);

            // The out array may come back null, in which case the key is omitted entirely rather
            // than written as null.
            if (matchingDefinitions != null)
            {
                testCase.Add("matchingDefinitions", matchingDefinitions);
            }

            // The profile name comes from the file name of the path; for "C:\p\cmp.cfg" the
            // entries are "profiles/cmp.cfg", "profiles/cmp_current.dat" and
            // "profiles/cmp_prior.dat" under the region prefix.
            if (!String.IsNullOrEmpty(_ComparisonProfilePath))
            {
                FileInfo file = new FileInfo(_ComparisonProfilePath);
                string profileName = file.Name;
                testCase.Add("profileName", profileName);
                JArray mismatchesProfiles = new JArray();
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/" + profileName);
                // Only the last dot is cut, so "a.b.cfg" gives "a.b", and a name without a dot is
                // kept whole.
                string fileName = profileName.Contains('.') ? profileName.Substring(0, profileName.LastIndexOf('.')) : profileName;
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/" + fileName + "_current.dat");
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/" + fileName + "_prior.dat");
                testCase.Add("mismatchesProfiles", mismatchesProfiles);
            }
            else
            {
                // Without a profile path the same three entries are written using the fixed base
                // name "profile".
                testCase.Add("profileName", "profile.cfg");

                JArray mismatchesProfiles = new JArray();
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/profile.cfg");
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/profile_current.dat");
                mismatchesProfiles.Add(_FolderPathInRegionForTestCase + "profiles/profile_prior.dat");
                testCase.Add("mismatchesProfiles", mismatchesProfiles);
            }

            // The definition is indented, while BuildTestCaseInfo writes compact JSON.
            return testCase.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Builds test case info. Could raise exception.
        /// </summary>
        /// <returns>Test case info file content</returns>
        public string BuildTestCaseInfo()
        {
            // Builds the shorter per-test-case info record written by SaveTestCaseInfo; it shares
            // name, type, category and links with the definition but also records user and
            // modification time.
            JObject testCase = new JObject();
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                testCase.Add("id", TestCaseID);
            }
            testCase.Add("name", CurrentName);
            testCase.Add("testCaseType", TestCaseModule.pythonTransform.ToString());
            testCase.Add("testCaseCategory", Category);
            testCase.Add("description", TestCaseDescription);
            testCase.Add("testCaseDefinitionFile", _FolderPathInRegionForTestCase + "definition/testcase_definition.cfg");
            // The user id comes from GetUser on ZenraRel at the time of building, not from the
            // UserID property.
            testCase.Add("userID", SolmeNex.Core.ZenraRel.GetUser());
            DateTime dateTime;
            try
            {
                // Converts the local current time into a custom zone whose offset is
                // TimeSpan.Parse of serverTimeZone; a value "03:00" yields UTC+3. Any failure,
                // such as an unparsable or null value, falls to the catch.
                dateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.CreateCustomTimeZone("serverTimeZone", TimeSpan.Parse(SolmeNex.Core.ZenraRel.serverTimeZone), "serverTimeZone", "serverTimeZone"));
            }
            catch
            {
                // On any conversion failure the stored serverTime value is used instead.
                dateTime = SolmeNex.Core.ZenraRel.serverTime;
            }
            // The escaped slashes are written literally whatever the culture's date separator is,
            // giving month/day/year with a 24-hour time.
            testCase.Add("dateModified", dateTime.ToString("MM\\/dd\\/yyyy HH:mm:ss"));
            testCase.Add("testCaseFolder", _FolderPathInRegionForTestCase);

            JObject externalLinks = TestCaseDefinition.BuildExternalLinksObject(this);
            testCase.Add("externalLinks", externalLinks);

            return testCase.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Gets the files that must be placed to static data folder.
        /// Could raise exception.
        /// </summary>
        /// <returns>Dictionary pair (file path, isNotReady flag) of files relevant to static data</returns>
        public Dictionary<DataFile, bool> GetStaticDataFiles(bool getDuplicateFiles)
        {
            // Returns a new empty dictionary on every call, whatever getDuplicateFiles is.
            Dictionary<DataFile, bool> relativeFiles = new Dictionary<DataFile, bool>();
            // quality controls are not supported by py transofrmation test case
            return relativeFiles;
        }

        /// <summary>
        /// Reports changes even when _Dirty is false: renaming "A" to "B" makes it true, and
        /// renaming back to "A" makes it false again unless _Dirty itself was set.
        /// </summary>
        public bool Dirty
        {
            get
            {
                if (CurrentName != PrevName || TestCaseDescriptionPrev != TestCaseDescription)
                    return true;
                return _Dirty;
            }
            set
            {
                _Dirty = value;
                // Clearing the flag takes new snapshots of name and description, so later
                // comparisons are against the saved state; setting it to true leaves the snapshots
                // alone.
                if (value == false)
                {
                    PrevName = CurrentName;
                    TestCaseDescriptionPrev = _TestCaseDescription;
                }
            }
        }
        private bool _Dirty = false;

        /// <summary>
        /// Raised by the CurrentName setter, including while the loading constructor assigns the
        /// name.
        /// </summary>
        public event Action<string> TestNameChanged;

        /// <summary>
        /// Raised by Run; this class only signals and does not execute anything itself.
        /// </summary>
        public event Action RunRequested;

        /// <summary>
        /// Replaced with the result of GetWorkflowItems by Save and SaveTestCaseDefinition; the
        /// loading constructor fills it from the definition.
        /// </summary>
        public List<WorkflowItem> ExportConfigurations { get; set; } = new List<WorkflowItem>();

        /// <summary>
        /// Set by the loading constructor to true exactly when a savePathInRegion was supplied.
        /// </summary>
        public bool IsExsistInRegion { get; set; } = false;

        public string Category { get { return _Category; } set { _Category = value; NotifyPropertyChanged("Category"); } }
        /// <summary>
        /// Defaults to Performance; the loading constructor overrides it only when the definition
        /// has a testCaseCategory key.
        /// </summary>
        private string _Category = TestCaseCategory.Performance.ToString();

        #endregion //IEditorWindow

        /// <summary>
        /// Gets or sets the current name of test case. Name can be changed by user.
        /// </summary>
        /// <value>
        /// The current name.
        /// </value>
        public string CurrentName
        {
            get { return _CurrentName; }
            // There is no equality check, so assigning the same name still notifies and raises
            // TestNameChanged with the new value.
            set { _CurrentName = value; NotifyPropertyChanged("CurrentName"); TestNameChanged?.Invoke(value); }
        }

        /// <summary>
        /// Gets the name of the previous. (for checking change)
        /// </summary>
        /// <value>
        /// The name of the previous.
        /// </value>
        public string PrevName { get; set; } = "";

        #region IEditorTestCaseWindow
        /// <summary>
        /// Returns test case description. Set and bind it via <see cref="IEditorTestCaseWindow.TestCaseDescription"/>
        /// </summary>
        public string Description { get { return TestCaseDescription; } }

        /// <summary>
        /// Save testcase_definition.cfg and package file and files from Static Data Area, could raise exception
        /// </summary>
        /// <param name="saveFolderPath"></param>
        /// <param name="addNamePart"></param>
        /// <returns></returns>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "",bool saveTestPlanInNewDirect = false)
        {
            // Any failure while saving is reported through DialogService and turns into a false
            // result; nothing escapes to the caller.
            try
            {
                // The extended-length prefix is added before appending the name, so the subfolder
                // inherits it.
                saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);
                if (addNamePart)
                {
                    // With addNamePart the files go into a subfolder named after the test case,
                    // e.g. "...\out\MyCase".
                    saveFolderPath = Path.Combine(saveFolderPath, CurrentName);
                }
                // Must be set before SaveTestCase, because the definition builders read this
                // prefix for every path they write.
                _FolderPathInRegionForTestCase = folderPathInRegion;
                ExportConfigurations = GetWorkflowItems();
                SaveTestCase(new DirectoryInfo(saveFolderPath));
                return true;
            }
            catch (System.ComponentModel.WarningException ex)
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
        /// The loading constructor either copies the supplied region path or derives it from the
        /// test case folder.
        /// </summary>
        public string SavePathInRegion { get; set; } = string.Empty;

        /// <summary>
        /// Source control link.
        /// </summary>
        /// <value>
        /// The source control link.
        /// </value>
        public ISourceControlLink SourceControlLink { get; set; }

        /// <summary>
        /// Gets or sets the data files storage link.
        /// </summary>
        /// <value>
        /// The data files storage link.
        /// </value>
        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        /// <summary>
        /// Gets or sets the jira link.
        /// </summary>
        /// <value>
        /// The jira link.
        /// </value>
        public JiraLink JiraLink { get; set; }

        /// <summary>
        /// Filled from the summary by the loading constructor, not from the definition JSON.
        /// </summary>
        public string UserID { get; set; }

        public string DateModified { get; set; }

        public string DefinitionFileName { get; set; } = "";
        #endregion //IEditorTestCaseWindow
        /// <summary>
        /// Returns false with an error dialog when CheckOnErrors finds anything; otherwise
        /// warnings, if any, are put to the user as a yes/no question.
        /// </summary>
        public bool IsValid(bool checkName)
        {
            string errorString = string.Empty;
            if (string.IsNullOrEmpty(errorString))
            {
                // CheckOnErrors returns every message concatenated; any non-empty result blocks
                // publishing.
                errorString = CheckOnErrors(checkName);
            }

            if (!string.IsNullOrEmpty(errorString))
            {
                DialogService.ReportException("Failed to publish test case", errorString);
                return false;
            }
            else
            {
                string warning = null;
                // CheckOnWarnings in this class always returns true, so the dialog branch is not
                // reached with it.
                if (!CheckOnWarnings(out warning))
                {
                    // The user's answer decides the result: yes continues, no cancels.
                    return DialogService.YesNoDialogResult(warning, "Warning", TaskDialogInterop.VistaTaskDialogIcon.Warning);
                }
                return true;
            }

        }


        #region private data

        /// <summary>
        /// Region path prefix used by all definition paths; empty until Save assigns it.
        /// </summary>
        private string _FolderPathInRegionForTestCase = string.Empty;
        #endregion
        /// <summary>
        /// Sets a blank editor state: empty module and class, no comparison records and an incoming
        /// file with an empty name, so validation reports missing values instead of hitting nulls.
        /// </summary>
        public PythonTransformTemplate()
        {
            PY_Class = string.Empty;
            PY_Module = string.Empty;
            _ComparisonRecords = new ObservableCollection<ComparisonRecord>();
            IncomingFile = new DataFile();
            IncomingFile.Name = string.Empty;
        }
        /// <summary>
        /// Loading constructor; chaining to this() ensures the collections and incoming file exist
        /// even if parsing below fails partway.
        /// </summary>
        public PythonTransformTemplate(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion) : this()
        {
            // Any exception while reading is reported and leaves the fields loaded so far; the
            // lines after the catch still run.
            try
            {
                // The string casts give null for missing keys, so an absent description or id
                // simply becomes null.
                CurrentName = (string)testCaseDefinitionObject["name"];
                TestCaseDescription = (string)testCaseDefinitionObject["description"];
                TestCaseID = (string)testCaseDefinitionObject["id"];

                if (testCaseDefinitionObject["testCaseCategory"] != null)
                {
                    Category = (string)testCaseDefinitionObject["testCaseCategory"];
                }
                // The root path gets a trailing separator so removing it from the folder path
                // leaves no leading separator behind.
                string rootPath = new DirectoryInfo(GlobalConfigs.TempFolder + @"\").FullName;

                // With no region path supplied, it is derived from the folder relative to the temp
                // root: "C:\Temp\suite\case" with root "C:\Temp\" becomes "\suite\case"; the
                // replaces also turn "\\?\UNC\" into "\\" and drop a bare "\\?\".
                SavePathInRegion = savePathInRegion ?? System.IO.Path.DirectorySeparatorChar + testCaseFolder.FullName.Replace(rootPath, String.Empty).Replace("\\\\?\\UNC\\", "\\\\").Replace("\\\\?\\", ""); ; // for long path UNC path;
                IsExsistInRegion = savePathInRegion != null;
   
                IsLegacy = false; // new format directory is not typical legacy template

                // Fills the link properties of this object from the definition.
                TestCaseDefinition.ReadExternalLinks(testCaseDefinitionObject, this);

                ExportConfigurations = TestCaseDefinition.ReadExportConfigurations(testCaseDefinitionObject);

                // The acquire workflow becomes the editable config records, replacing the empty
                // default collection.
                IEnumerable<ConfigRecord> acquireWorkflow = TestCaseDefinition.ReadAcquireWorkflow(testCaseDefinitionObject);

            ConfigRecords = new ObservableCollection<ConfigRecord>(acquireWorkflow);

                // Restores module, class, files, comparison records and metrics from the
                // templateData string.
                ReadTemplateData(testCaseDefinitionObject, testCaseFolder);

            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open python transform template", ex);
            }

            // Clearing Dirty after loading snapshots the loaded name and description, so a freshly
            // opened test case reads as unchanged; this also runs after a load failure.
            Dirty = false;
            UserID = summary.UserID;
            DateModified = summary.DateModified;
        }

        /// <summary>
        /// Adds comparison record to expected results list
        /// </summary>
        /// <param name="record"></param>
        public void AddChecksum(ComparisonRecord record)
        {
            // Null records are ignored; duplicates are accepted here and flagged later by
            // CheckOnErrors when their file masks repeat.
            if (record == null)
                return;
            ComparisonRecords.Add(record);
        }

        /// <summary>
        /// Removes comparison record from expected results list
        /// </summary>
        /// <param name="record"></param>
        public void RemoveChecksum(ComparisonRecord record)
        {
            // Null records are ignored; Remove takes out the first matching record and does
            // nothing if none matches.
            if (record == null)
                return;
            ComparisonRecords.Remove(record);
        }




        /// <summary>
        /// Tries to run the test case on test cases execution service.
        /// </summary>
        public void Run()
        {
            // Only signals subscribers; with none attached the call does nothing.
            RunRequested?.Invoke();
        }

        /// <summary>
        /// Gets the workflow items used as export configurations.
        /// </summary>
        /// <returns>Workflow items</returns>
        public List<WorkflowItem> GetWorkflowItems()
        {
            // Returns a new empty list on every call.
            return new List<WorkflowItem>();
        }



        #region Advancing Banner

        /// <summary>
        /// Gets or sets the comparison records.
        /// </summary>
        /// <value>
        /// The comparison records.
        /// </value>
        public ObservableCollection<ComparisonRecord> ComparisonRecords
        {
            // Replacing the collection notifies bindings; ReadTemplateData replaces it as a whole
            // rather than editing it in place.
            get { return _ComparisonRecords; }
            set { _ComparisonRecords = value; NotifyPropertyChanged("ComparisonRecords"); }
        }
        private ObservableCollection<ComparisonRecord> _ComparisonRecords;

        /// <summary>
        /// Gets the baseline files of comparison records.
        /// </summary>
        public IEnumerable<DataFile> BaselineFiles
        {
            get
            {
                // Re-evaluated on each enumeration; under checksum comparison it is empty, so
                // baseline copying and baseline data file entries happen only with COMPARE_FILES.
                return ComparisonMethod == ComparisonPolicyEnum.COMPARE_FILES ? ComparisonRecords.Select(x => x.BaselineFile) : Enumerable.Empty<DataFile>();
            }
        }


        /// <summary>
        /// Gets or sets the comparison method.
        /// </summary>
        /// <value>
        /// The comparison method.
        /// </value>
        public ComparisonPolicyEnum ComparisonMethod
        {
            get { return _ComparisonMethod; }
            set { _ComparisonMethod = value; NotifyPropertyChanged("ComparisonMethod"); }
        }
        /// <summary>
        /// Checksum comparison is the default; ReadTemplateData changes it only when the template
        /// data has a comparisonMethod key.
        /// </summary>
        private ComparisonPolicyEnum _ComparisonMethod = ComparisonPolicyEnum.COMPARE_CHECKSUMS;

        /// <summary>
        /// Gets or sets the Py module.
        /// </summary>
        /// <value>
        /// The Py module.
        /// </value>
        public String PY_Module { get { return _PY_Module; } set { _PY_Module = value; NotifyPropertyChanged("PY_Module"); } }
        private String _PY_Module;

        /// <summary>
        /// Gets or sets the name of the py class.
        /// </summary>
        /// <value>
        /// The name of the py class.
        /// </value>
        public String PY_Class { get { return _PY_Class; } set { _PY_Class = value; NotifyPropertyChanged("PY_Class"); } }
        private String _PY_Class;

        /// <summary>
        /// Gets or sets the incoming file.
        /// </summary>
        /// <value>
        /// The incoming file.
        /// </value>
        public DataFile IncomingFile { get { return _IncomingFile; } set { _IncomingFile = value; NotifyPropertyChanged("IncomingFile"); } }
        /// <summary>
        /// Only a Static incoming file is copied into dataset and listed as a data file; its Name
        /// is written as dataFileID.
        /// </summary>
        private DataFile _IncomingFile;

        /// <summary>
        /// Has no change notification; the loading constructor replaces it with the records read
        /// from the acquire workflow.
        /// </summary>
        public ObservableCollection<ConfigRecord> ConfigRecords { get; set; } = new ObservableCollection<ConfigRecord>();

        /// <summary>
        /// Gets or sets the partition count.
        /// </summary>
        /// <value>
        /// The partition count.
        /// </value>
        public int PartitionCount { get { return _PartitionCount; } set { _PartitionCount = value; NotifyPropertyChanged("PartitionCount"); } }
        /// <summary>
        /// Stored only in templateData; it is not passed to the processing workflow.
        /// </summary>
        private int _PartitionCount = 1;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dataset limited.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dataset limited; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatasetLimited { get { return _IsDatasetLimited; } set { _IsDatasetLimited = value; NotifyPropertyChanged("IsDatasetLimited"); } }
        /// <summary>
        /// Decides whether MaxRows is sent as a workflow parameter; ReadTemplateData treats a
        /// missing key as true.
        /// </summary>
        private bool _IsDatasetLimited = false;

        /// <summary>
        /// Gets or sets the max rows.
        /// </summary>
        /// <value>
        /// The max rows.
        /// </value>
        public int MaxRows { get { return _MaxRows; } set { _MaxRows = value; NotifyPropertyChanged("MaxRows"); } }
        /// <summary>
        /// Always saved in templateData, but used by the workflow only while IsDatasetLimited is
        /// true.
        /// </summary>
        private int _MaxRows = 100000;

        /// <summary>
        /// Gets or sets the runs count.
        /// </summary>
        /// <value>
        /// The runs count.
        /// </value>
        public int RunsCount { get { return _RunsCount; } set { _RunsCount = value; NotifyPropertyChanged("RunsCount"); } }
        /// <summary>
        /// Written both to templateData and as runsCount on the processing workflow.
        /// </summary>
        private int _RunsCount = 1;

        public int ExpectedExecutionTime { get { return _ExpectedExecutionTime; } set { _ExpectedExecutionTime = value; NotifyPropertyChanged("ExpectedExecutionTime"); } }
        /// <summary>
        /// Base value of the TRANSFORMATION_TIME metric; its tolerance below becomes that
        /// baseline's right margin in percent.
        /// </summary>
        private int _ExpectedExecutionTime = 1;

        public double ToleranceForExecutionTime { get { return _ToleranceForExecutionTime; } set { _ToleranceForExecutionTime = value; NotifyPropertyChanged("ToleranceForExecutionTime"); } }
        private double _ToleranceForExecutionTime = 0.0;

        public int ExpectedMemoryConsumption { get { return _ExpectedMemoryConsumption; } set { _ExpectedMemoryConsumption = value; NotifyPropertyChanged("ExpectedMemoryConsumption"); } }
        /// <summary>
        /// Base value of the TRANSFORMATION_MEMORY metric, paired with
        /// ToleranceForMemoryConsumption in the same way.
        /// </summary>
        private int _ExpectedMemoryConsumption = 1;

        public double ToleranceForMemoryConsumption { get { return _ToleranceForMemoryConsumption; } set { _ToleranceForMemoryConsumption = value; NotifyPropertyChanged("ToleranceForMemoryConsumption"); } }
        private double _ToleranceForMemoryConsumption = 0.0;

        #endregion

        /// <summary>
        /// Lists the same files as CollectDataFilesJArray plus the definition file, but as relative
        /// paths without the region prefix; the set drops duplicates such as two baselines with the
        /// same name.
        /// </summary>
        public HashSet<string> GetRelevantFiles()
        {
            HashSet<string> files = new HashSet<string>();

            if (IncomingFile.Type == FileType.Static)
            {
                files.Add("dataset/" + IncomingFile.Name);
            }

            foreach (DataFile file in BaselineFiles.Where(x => x.Type == FileType.Static))
            {
                files.Add("baseline/" + file.Name);
            }

            // AcquireConfiguration.cfg is listed only when there are config records, matching when
            // SaveConfigFiles may write it.
            if (ConfigRecords.Count > 0)
            {
                files.Add("dataset/AcquireConfiguration.cfg");
            }

            // The definition file is always listed because SaveTestCaseDefinition always writes
            // it.
            files.Add("definition/testcase_definition.cfg");

            return files;
        }

        /// <summary>
        /// Checks on errors for deravative classes. For example file uploader validation
        /// Must not raise any exception and be +- fast.
        /// </summary>
        /// <param name="checkName">Flag for checking test case name correctness.</param>
        /// <returns>Error message</returns>
        public string CheckOnErrors(bool checkName)
        {
            // Collects every problem instead of stopping at the first; each message ends with a
            // newline and an empty result means valid.
            string errorString = string.Empty;
            if (checkName)
            {
                if (string.IsNullOrEmpty(CurrentName))
                {
                    errorString += "Test case name can't be empty." + Environment.NewLine;
                }
                else
                {
                    // The length and character checks are independent, so a long name with bad
                    // characters gets both messages.
                    if (CurrentName.Length > 100)
                    {
                        errorString += "Test case name length can't be longer than 100 characters" + Environment.NewLine;
                    }
                    if (!_NameAndDescRegex.IsMatch(CurrentName))
                    {
                        errorString += "Test case name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _" + Environment.NewLine;
                    }
                }
            }

            // Config records are validated only when there are any; an empty list is allowed.
            if (ConfigRecords.Any())
            {
                errorString += AdvancedAcquireForm.ValidateConfigRecords(ConfigRecords);
            }

            if (string.IsNullOrEmpty(PY_Module))
            {
                errorString += "Python transformation module is not specified." + Environment.NewLine;
            }
            if (string.IsNullOrEmpty(PY_Class))
            {
                errorString += "Python transformation class is not specified." + Environment.NewLine;
            }
            if (string.IsNullOrEmpty(IncomingFile.Name))
            {
                errorString += "Incoming file name is not specified." + Environment.NewLine;
            }
            // Comparison problems are gathered separately so the header line is added only when at
            // least one exists.
            string expectedChecksumsError = string.Empty;
            if (ComparisonRecords.Any(x => string.IsNullOrEmpty(x.FileMask)))
            {
                expectedChecksumsError += "File Mask field can not be empty." + Environment.NewLine;
            }
            // Checksums are required only in checksum mode, and baseline files only in file mode.
            if (ComparisonMethod == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
                if (ComparisonRecords.Any(x => string.IsNullOrEmpty(x.Checksum)))
                {
                    expectedChecksumsError += "Checksum field can not be empty." + Environment.NewLine;
                }

            if (ComparisonMethod == ComparisonPolicyEnum.COMPARE_FILES)
                if (ComparisonRecords.Any(x => (x.BaselineFile == null) || string.IsNullOrEmpty(x.BaselineFile.Name)))
                {
                    expectedChecksumsError += "Baseline File Name is not specified." + Environment.NewLine;
                }
            // Pairwise check where ReferenceEquals keeps a record from matching itself; masks
            // compare case-sensitively, so "*.csv" twice is flagged while "*.csv" and "*.CSV" is
            // not.
            if (ComparisonRecords.Any(x => ComparisonRecords.Any(y => (!ReferenceEquals(x,y) && (x.FileMask == y.FileMask)))))
            {
                expectedChecksumsError += "Expected results contains record with non-unique File Mask." + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(expectedChecksumsError))
            {
                errorString += "Expected results contains a few errors:" + Environment.NewLine  + expectedChecksumsError ;
            }
            
            return errorString;
        }

        /// <summary>
        /// Checks on warnings. This test case has none.
        /// </summary>
        /// <param name="warning"></param>
        /// <returns></returns>
        public bool CheckOnWarnings(out string warning)
        {
            // This test case defines no warnings, so it always succeeds with an empty warning.
            warning = string.Empty;
            return true; 

        }

        /// <summary>
        /// Anchored at both ends, so the whole name must be one or more letters, digits,
        /// underscores or hyphens; "my-case_1" passes, "my case" does not.
        /// </summary>
        private static Regex _NameAndDescRegex = new Regex(@"^[A-Za-z0-9_-]+$");

        /// <summary>
        /// Order is acquire config, incoming file, then baselines, each prefixed with the region
        /// folder.
        /// </summary>
        private JArray CollectDataFilesJArray()
        {
            JArray dataFiles = new JArray();
            if (ConfigRecords.Count > 0)
            {
                dataFiles.Add(_FolderPathInRegionForTestCase + "dataset/AcquireConfiguration.cfg");
            }
            if (IncomingFile.Type == FileType.Static)
            {
                dataFiles.Add(_FolderPathInRegionForTestCase + "dataset/" + IncomingFile.Name);
            }
            foreach (DataFile file in BaselineFiles.Where(x => x.Type == FileType.Static))
            {
                dataFiles.Add(_FolderPathInRegionForTestCase + "baseline/" + file.Name);
            }
            return dataFiles;
        }

        /// <summary>
        /// Builds two delegated metrics on the max particle with percent tolerance; the left margin
        /// is negative infinity and the right margin is the configured tolerance, e.g. expected 10
        /// with tolerance 20 gives BaseValue 10 and RightMargin 20.
        /// </summary>
        private JArray BuildMetricsColectionArray()
        {
            MetricItem executionTimeMetric = new MetricItem();
            executionTimeMetric.Name = "TRANSFORMATION_TIME";
            executionTimeMetric.IsDelegated = true;
            executionTimeMetric.Baselines = new BaselineItem[] { new BaselineItem() { Particle = MetricParticleEnum.max, BaseValue = ExpectedExecutionTime, ToleranceType = ToleranceTypeEnum.Percent, LeftMargin = double.NegativeInfinity, RightMargin = ToleranceForExecutionTime } };

            MetricItem memoryMetric = new MetricItem();
            memoryMetric.Name = "TRANSFORMATION_MEMORY";
            memoryMetric.IsDelegated = true;
            memoryMetric.Baselines = new BaselineItem[] { new BaselineItem() { Particle = MetricParticleEnum.max, BaseValue = ExpectedMemoryConsumption, ToleranceType = ToleranceTypeEnum.Percent, LeftMargin = double.NegativeInfinity, RightMargin = ToleranceForMemoryConsumption } };

            JArray metricsCollection = new JArray();
            metricsCollection.Add(executionTimeMetric.BuildJSON());
            metricsCollection.Add(memoryMetric.BuildJSON());
            return metricsCollection;
        }

        /// <summary>
        /// Dataset limiting adds MaxRows as a string, e.g. "100000"; without it only Module and
        /// Class are sent.
        /// </summary>
        private Dictionary<string, string> BuildWorkflowsParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["Module"] = PY_Module;
            parameters["Class"] = PY_Class;
            if (IsDatasetLimited)
            {
                parameters["MaxRows"] = MaxRows.ToString();
            }
            return parameters;
        }

        /// <summary>
        /// Serializes one record for templateData; fields depend on the method, and for a method
        /// that is neither checksums nor files only fileMask is written.
        /// </summary>
        private JObject BuildExpectedResultObj(ComparisonRecord record, ComparisonPolicyEnum comparisonMethod)
        {
            JObject comparisonRecordObj = new JObject();
            comparisonRecordObj.Add("fileMask", record.FileMask);
            if (comparisonMethod == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
            {
                comparisonRecordObj.Add("algorithm", record.ChecksumAlgorithm.ToString());
                comparisonRecordObj.Add("checksum", record.Checksum);
            }
            if (comparisonMethod == ComparisonPolicyEnum.COMPARE_FILES)
            {
                JObject baselineObj = TestCaseDefinition.BuildDataFileTypeObject(record.BaselineFile);
                comparisonRecordObj.Add("baseline", baselineObj);

                // The matching definition is written even when null, which becomes a JSON null.
                comparisonRecordObj.Add("matchingDefinition", record.MatchingDefinition);

                // XPaths are written only without a matching definition, as an empty array when
                // there are none, which ReadComparisonRecord expects to find.
                if (string.IsNullOrEmpty(record.MatchingDefinition))
                {
                    JArray xpathsToCompare = new JArray();
                    if (record.XPathsToCompare != null && record.XPathsToCompare.Count() > 0)
                    {
                        foreach (string path in record.XPathsToCompare)
                        {
                            xpathsToCompare.Add(path);
                        }
                    }
                    comparisonRecordObj.Add("xPathsToCompare", xpathsToCompare);
                }
            }
            return comparisonRecordObj;
        }

        /// <summary>
        /// Key names here must match those ReadTemplateData reads; expected results go under
        /// expectedResults.
        /// </summary>
        private JObject BuildTemplateData()
        {
            JObject templateData = new JObject();
            templateData.Add("pyModule", PY_Module);
            templateData.Add("pyClass", PY_Class);
            templateData.Add("isDatasetLimited", IsDatasetLimited);
            templateData.Add("maxRows", MaxRows);
            templateData.Add("partitionCount", PartitionCount);
            templateData.Add("runsCount", RunsCount);


            JObject incomingFileObj = new JObject();
            incomingFileObj.Add("dataFileID", IncomingFile.Name);
            incomingFileObj.Add("dataFileType", IncomingFile.Type.ToString());
            templateData.Add("incomingFile", incomingFileObj);

            templateData.Add("comparisonMethod", ComparisonMethod.ToString());

            // Records are written with the current method, so switching method before saving drops
            // the other method's fields.
            JArray expectedResults = new JArray();

            foreach (ComparisonRecord record in ComparisonRecords)
            {
                JObject comparisonRecordObj = BuildExpectedResultObj(record, ComparisonMethod);
                expectedResults.Add(comparisonRecordObj);
            }

            templateData.Add("expectedResults", expectedResults);

            JObject metricsObj = new JObject();
            JObject executionTimeObj = new JObject();
            executionTimeObj.Add("expected", ExpectedExecutionTime);
            executionTimeObj.Add("tolerance", ToleranceForExecutionTime); 
            metricsObj.Add("executionTime", executionTimeObj);

            JObject memoryConsumptionObj = new JObject();
            memoryConsumptionObj.Add("expected", ExpectedMemoryConsumption);
            memoryConsumptionObj.Add("tolerance", ToleranceForMemoryConsumption);
            metricsObj.Add("memoryConsumption", memoryConsumptionObj);

            templateData.Add("metrics", metricsObj);

            return templateData;
        }

        private void ReadTemplateData(JObject testCaseDefinitionObj, DirectoryInfo testCaseFolder)
        {
            // Without templateData every editor field keeps its constructor default.
            if (testCaseDefinitionObj["templateData"] != null)
            {
                // templateData is stored as a string, so it is parsed a second time into its own
                // object.
                string templateData = testCaseDefinitionObj["templateData"].ToString();
                JObject templateDataObj = JObject.Parse(templateData);

                PY_Module = templateDataObj["pyModule"].ToString();
                PY_Class = templateDataObj["pyClass"].ToString();
                // A missing isDatasetLimited key is read as true.
                IsDatasetLimited = templateDataObj["isDatasetLimited"] != null ? (bool)templateDataObj["isDatasetLimited"] : true;
                MaxRows = (int)templateDataObj["maxRows"];
                PartitionCount = (int)templateDataObj["partitionCount"];
                RunsCount = (int)templateDataObj["runsCount"];

                // The method is read before the records because ReadComparisonRecord branches on
                // it; parsing ignores case.
                if (templateDataObj["comparisonMethod"] != null)
                {
                    ComparisonPolicyEnum comparisonMethod = ComparisonPolicyEnum.COMPARE_CHECKSUMS;
                    Enum.TryParse(templateDataObj["comparisonMethod"].ToString(), true, out comparisonMethod);
                    ComparisonMethod = comparisonMethod;
                }

                #region INCOMING FILE
                JObject incomingFileObj = (JObject)templateDataObj["incomingFile"];
                // The incoming file is resolved relative to the test case folder.
                IncomingFile = TestCaseDefinition.ReadDataFile(incomingFileObj, testCaseFolder);
                #endregion

                #region expectedChecksums
                List<ComparisonRecord> comparisonRecords = new List<ComparisonRecord>();
                // expectedChecksums is checked first and, if present, expectedResults is ignored;
                // BuildTemplateData only ever writes expectedResults.
                if (templateDataObj["expectedChecksums"] != null)
                {
                    JArray checksumsArr = (JArray)templateDataObj["expectedChecksums"];
                    foreach (JObject comparisonRecordObj in checksumsArr)
                    {
                        ComparisonRecord record = ReadComparisonRecord(comparisonRecordObj, ComparisonMethod, testCaseFolder);
                        comparisonRecords.Add(record);
                    }
                }
                else if (templateDataObj["expectedResults"] != null)
                {
                    JArray comparisonRecordsArr = (JArray)templateDataObj["expectedResults"];
                    foreach (JObject comparisonRecordObj in comparisonRecordsArr)
                    {
                        ComparisonRecord record = ReadComparisonRecord(comparisonRecordObj, ComparisonMethod, testCaseFolder);
                        comparisonRecords.Add(record);
                    }
                }
                // Replacing the collection notifies bindings in one step rather than once per
                // record.
                ComparisonRecords = new ObservableCollection<ComparisonRecord>(comparisonRecords);
                #endregion

                #region metrics
                // The metrics block and both sub-objects are read without null checks.
                JObject metricsObj = (JObject)templateDataObj["metrics"];
                JObject executionTimeObj = (JObject)metricsObj["executionTime"];
                ExpectedExecutionTime = (int)executionTimeObj["expected"];
                ToleranceForExecutionTime = (double)executionTimeObj["tolerance"];

                JObject memoryConsumptionObj = (JObject)metricsObj["memoryConsumption"];
                ExpectedMemoryConsumption = (int)memoryConsumptionObj["expected"];
                ToleranceForMemoryConsumption = (double)memoryConsumptionObj["tolerance"];
                #endregion
            }
        }

        /// <summary>
        /// Reads only the fields of the given method, mirroring BuildExpectedResultObj.
        /// </summary>
        private ComparisonRecord ReadComparisonRecord(JObject comparisonRecordObj, ComparisonPolicyEnum comparisonMethod, DirectoryInfo testCaseFolder)
        {
            ComparisonRecord record = new ComparisonRecord();
            record.FileMask = comparisonRecordObj["fileMask"].ToString();
            if (comparisonMethod == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
            {
                string checksumAlgo = comparisonRecordObj["algorithm"].ToString();
                RegressionTool.Components.Controls.Forms.ChecksumCalculationAlgorithmEnum calgoEnum = RegressionTool.Components.Controls.Forms.ChecksumCalculationAlgorithmEnum.CRC32;
                // Algorithm names are matched ignoring case.
                Enum.TryParse(checksumAlgo, true, out calgoEnum);
                record.ChecksumAlgorithm = calgoEnum;
                record.Checksum = comparisonRecordObj["checksum"].ToString();
            }
            else if (comparisonMethod == ComparisonPolicyEnum.COMPARE_FILES)
            {
                if (comparisonRecordObj["baseline"] != null)
                {
                    record.BaselineFile = TestCaseDefinition.ReadDataFile(comparisonRecordObj["baseline"] as JObject, testCaseFolder, true);
                }
                // The string cast gives null when the key is missing, which then triggers reading
                // the xPaths.
                record.MatchingDefinition = (string)comparisonRecordObj["matchingDefinition"];
                if (string.IsNullOrEmpty(record.MatchingDefinition))
                {
                    JArray xpathsToCompare = (JArray)comparisonRecordObj["xPathsToCompare"];
                    // The Select is deferred, so paths are produced from the JArray when
                    // XPathsToCompare is enumerated.
                    record.XPathsToCompare = xpathsToCompare.Select(x => x.ToString());
                }
            }
            return record;
        }

        /// <summary>
        /// Writes testcase_definition.cfg under a definition subfolder, creating it when needed and
        /// overwriting an existing file.
        /// </summary>
        private void SaveTestCaseDefinition(DirectoryInfo testCaseFolder)
        {
            testCaseFolder = new DirectoryInfo(Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName));
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "definition"));
            if (!dir.Exists)
            {
                dir.Create();
            }
            // ExportConfigurations is refreshed here as well as in Save, so direct callers of
            // SaveTestCase get the same value.
            ExportConfigurations = GetWorkflowItems();
            string testCaseDefinition = BuildTestCaseDefinition();

            string testCaseDefinitionFilePath = Path.Combine(dir.FullName, "testcase_definition.cfg");

            File.WriteAllText(testCaseDefinitionFilePath, testCaseDefinition);
        }
        /// <summary>
        /// Writes one line per non-null config record; the file goes into the dataset folder, which
        /// SaveDatasetAndBaseline creates earlier in SaveTestCase.
        /// </summary>
        private void SaveConfigFiles(DirectoryInfo testCaseFolder)
        {
            if (ConfigRecords.Count > 0)
            {
                string acquireConfig = string.Empty;
                foreach (ConfigRecord record in ConfigRecords)
                {
                    if (record != null)
                    {
                        acquireConfig += record.GetRecordString() + Environment.NewLine;
                    }
                }
                // Nothing is written when every record is null.
                if (!String.IsNullOrEmpty(acquireConfig))
                {
                    string acquireConfigPath = testCaseFolder + @"\dataset\" + "AcquireConfiguration.cfg";
                    acquireConfigPath = Utils.AddExtendedLengthPathPrefix(acquireConfigPath);
                    File.WriteAllText(acquireConfigPath, acquireConfig);
                }
               
            }
        }
        /// <summary>
        /// Saves the incoming and baseline files, could raise exception
        /// </summary>
        /// <param name="testCaseFolder"></param>
        private void SaveDatasetAndBaseline(DirectoryInfo testCaseFolder)
        {
            // dataset, baseline and prior folders are always created, even when nothing is copied
            // into them.
            DirectoryInfo dataFolder = new DirectoryInfo(testCaseFolder.FullName + @"\dataset");
            if (!dataFolder.Exists)
            {
                dataFolder.Create();
            }
            DirectoryInfo baselineFolder = new DirectoryInfo(testCaseFolder.FullName + @"\baseline");
            if (!baselineFolder.Exists)
            {
                baselineFolder.Create();
            }

            DirectoryInfo priorFolder = new DirectoryInfo(testCaseFolder.FullName + @"\prior");
            if (!priorFolder.Exists)
            {
                priorFolder.Create();
            }

            try
            {
                if (IncomingFile.Type == FileType.Static)
                {
                    FileInfo fromPath = Utils.GetFileInfoForLocalFile(IncomingFile.FileInfo.FullName);
                    string fileName = fromPath.Name;
                    string fullTargetPath = Path.Combine(dataFolder.FullName, fileName);

                    // The copy is skipped when source and target are the same path (the file is
                    // already in place) or the source is missing; otherwise an existing target is
                    // overwritten.
                    if ((!fullTargetPath.Equals(fromPath.FullName, StringComparison.OrdinalIgnoreCase)) && fromPath.Exists)
                    {
                        fromPath.CopyTo(fullTargetPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Copy failures are rethrown with context and end up in Save's error dialog.
                throw new Exception("Failed to copy incoming file. Reason " + ex.Message, ex);
            }

            try
            {
                foreach (DataFile file in BaselineFiles.Where(x => x.Type == FileType.Static))
                {
                    // Adds the extended-length prefix by hand: "\\srv\share\b.xml" becomes
                    // "\\?\UNC\srv\share\b.xml", "C:\x\b.xml" becomes "\\?\C:\x\b.xml", and an
                    // already prefixed path is kept.
                    string path = (file.FileInfo.FullName.StartsWith(@"\\?\") ? string.Empty : @"\\?\") + ((file.FileInfo.FullName.StartsWith(@"\\") && !file.FileInfo.FullName.StartsWith(@"\\?\")) ? "UNC\\" + file.FileInfo.FullName.Substring(2) : file.FileInfo.FullName);
                    FileInfo fileInfo = new FileInfo(path);
                    string fullTargetPath = Path.Combine(baselineFolder.FullName, fileInfo.Name);
                    if ((!fullTargetPath.Equals(fileInfo.FullName, StringComparison.OrdinalIgnoreCase)) && fileInfo.Exists)
                    {
                        fileInfo.CopyTo(fullTargetPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to copy baseline files. Reason " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs only with test suite support and writes to a shared testcaseinfo folder under the
        /// temp folder, named after CurrentName, so two test cases with the same name write to the
        /// same file.
        /// </summary>
        private void SaveTestCaseInfo(DirectoryInfo testCaseFolder)
        {
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
            {
                string testCaseInfoDir = GlobalConfigs.TempFolder + @"\testcaseinfo\";
                testCaseInfoDir = Utils.AddExtendedLengthPathPrefix(testCaseInfoDir);
                DirectoryInfo newTestCaseInfoFolder = new DirectoryInfo(testCaseInfoDir);
                if (!newTestCaseInfoFolder.Exists)
                {
                    newTestCaseInfoFolder.Create();
                }
                try
                {

                    string testCaseInfo = BuildTestCaseInfo();
                    File.WriteAllText(Path.Combine(testCaseInfoDir, CurrentName + ".cfg"), testCaseInfo);
                }
                catch (Exception ex)
                {
                    throw new Exception("Errors during test plan config file writing: " + ex.Message, ex);
                }
            }

        }

        /// <summary>
        /// Steps run in this order: the info file, then folders and data copies, then the acquire
        /// config that needs the dataset folder, then the definition. Called directly, it uses
        /// whatever region prefix Save last set, empty by default.
        /// </summary>
        public void SaveTestCase(DirectoryInfo testCaseFolder)
        {
            string folderPath = Utils.AddExtendedLengthPathPrefix(testCaseFolder.FullName);
            testCaseFolder = new DirectoryInfo(folderPath);
            SaveTestCaseInfo(testCaseFolder);
            SaveDatasetAndBaseline(testCaseFolder);
            SaveConfigFiles(testCaseFolder);
            SaveTestCaseDefinition(testCaseFolder);
        }
    }
}
