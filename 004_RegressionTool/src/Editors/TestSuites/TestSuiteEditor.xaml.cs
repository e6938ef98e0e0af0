/*
 * Edits a test suite or plan through a view model over its model, and turns that model into the
 * JSON info file that publishing reads. The constructor connects the model's name changes to
 * TestNameChanged and its case list to the dirty flag, then loads the available test cases in the
 * background for the picker. Save and UpdateInfoFile both go through BuildInfo, which also stamps
 * the user and date on the model. The static helpers BuildInfo, IsValidName and WriteInfoFile are
 * shared with the folder-based plan editors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.AdvancedTestSetEditor;

namespace RegressionTool.Editors.TestSuites
{
    /// <summary>
    /// Editor of a test suite or test plan: its name, description, category and the ordered test cases it
    /// runs. Saving writes the info file (testsuitesinfo/NAME.cfg) that the region dialog publishes.
    /// </summary>
    public partial class TestSuiteEditor : UserControl, ITestSuiteEditor, IRunnableWithOverrides
    {
        /// <summary>
        /// The whole name must be one or more letters, digits, underscores or hyphens: "Nightly_1"
        /// passes, while "Nightly 1" fails.
        /// </summary>
        private static readonly Regex NamePattern = new Regex(@"^[A-Za-z0-9_-]+$");
        /// <summary>
        /// Set by list changes and field edits; the Dirty property also counts a renamed suite.
        /// </summary>
        private bool dirty;

        public TestSuiteEditorViewModel ViewModel { get; }

        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        public TestSuiteEditor(TestSuiteModel model)
        {
            ViewModel = new TestSuiteEditorViewModel(model);
            PrevName = model.CurrentName;
            // An unnamed model is taken as new, not yet in the region.
            IsExsistInRegion = !string.IsNullOrEmpty(model.CurrentName);
            SavePathInRegion = "\\" + model.CurrentName;
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TestSuiteModel.CurrentName))
                    TestNameChanged?.Invoke(model.CurrentName);
            };
            model.IncludedTestCases.CollectionChanged += (s, e) => dirty = true;
            DataContext = ViewModel;
            InitializeComponent();
            CategoryBox.ItemsSource = Enum.GetValues(typeof(TestSuiteCategory));

            Dictionary<string, TestCaseSummary> allTestCases = null;
            // The available cases are set only when the background load reports success; otherwise
            // they are not set.
            if (Utils.ExecuteActionInBackground(() => allTestCases = Utils.LoadAllAvailableTestCasesData(), "Loading test cases...", "Loading", null, null, false))
                ViewModel.SetAvailableTestCases(allTestCases);
            // Clears whatever the handlers may have flagged while the view was built and cases
            // loaded, so a freshly opened suite is not dirty.
            dirty = false;
        }

        public TestSuiteModel GetModel()
        {
            return ViewModel.Model;
        }

        public TestSuiteTypeEnum TestType
        {
            // Type decides the wording of errors, plan or suite, and the "class" written to the
            // info file.
            get { return ViewModel.Model.Type; }
            set { ViewModel.Model.Type = value; }
        }

        #region IEditorWindow
        public string CurrentName
        {
            get { return ViewModel.Name; }
            set { ViewModel.Name = value; }
        }
        public string PrevName { get; set; }
        public string SavePathInRegion { get; set; }
        public bool IsExsistInRegion { get; set; }
        public string DefinitionFileName { get; set; }

        /// <summary>A changed name counts as dirty whatever the flag says; clearing the flag takes the name as saved.</summary>
        public bool Dirty
        {
            get { return dirty || CurrentName != PrevName; }
            set
            {
                dirty = value;
                if (!value)
                    PrevName = CurrentName;
            }
        }

        /// <summary>
        /// Links are stored on the model, so BuildInfo writes whatever the host sets here.
        /// </summary>
        public JiraLink JiraLink { get => ViewModel.Model.JiraLink; set => ViewModel.Model.JiraLink = value; }
        public ISourceControlLink SourceControlLink { get => ViewModel.Model.SourceControlLink; set => ViewModel.Model.SourceControlLink = value; }
        public IDataFilesStorageLink DataFilesStorageLink { get => ViewModel.Model.DataFilesStorageLink; set => ViewModel.Model.DataFilesStorageLink = value; }

        public bool IsValid(bool checkName = true)
        {
            // With checkName false the name is not checked and the editor counts as valid.
            return !checkName || IsValidName(CurrentName, "Failed to publish test " + (TestType == TestSuiteTypeEnum.TestPlan ? "plan" : "suite"));
        }

        /// <summary>
        /// Writes the info file to the temp testsuitesinfo folder, where publishing reads it. The folder
        /// arguments are not used: a suite has no files of its own.
        /// </summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                // Any exception from building or writing the file is reported and turned into
                // false.
                WriteInfoFile("testsuitesinfo", CurrentName, BuildTestSuiteInfo());
                return true;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save test " + (TestType == TestSuiteTypeEnum.TestPlan ? "plan" : "suite"), ex);
                return false;
            }
        }

        public void Run()
        {
            RunRequested?.Invoke();
        }

        public HashSet<string> GetRelevantFiles()
        {
            return new HashSet<string>();
        }
        #endregion

        public string BuildTestSuiteInfo()
        {
            return BuildInfo(ViewModel.Model);
        }

        /// <summary>
        /// The info file as the readers of TestSuiteInfo expect it: the name under "id", the type under "class",
        /// the cases as testCaseId objects, and the cases that stop the plan in the testCasesFailingTestPlan param.
        /// Also stamps the user and date on the model.
        /// </summary>
        internal static string BuildInfo(TestSuiteModel model)
        {
            // A throwaway summary supplies the stamp, and the model keeps it, so the model shows
            // the same user and date as the written file.
            var stamp = new TestCaseSummary();
            stamp.UpdateDateAndUser();
            model.UserID = stamp.UserID;
            model.DateModified = stamp.DateModified;
            // testCases follows the order of IncludedTestCases. Cases with IDs A and B, where only
            // B stops the plan on failure, give testCases [{testCaseId:A},{testCaseId:B}] and a
            // testCasesFailingTestPlan value of [B].
            var info = new JObject
            {
                { "id", model.CurrentName },
                { "class", model.Type.ToString() },
                { "description", model.Description },
                { "category", model.Category.ToString() },
                { "userID", model.UserID },
                { "dateModified", model.DateModified },
                { "testCases", new JArray(model.IncludedTestCases.Select(x => new JObject { { "testCaseId", x.ID } })) },
                { "params", new JArray(new JObject
                    {
                        { "name", "testCasesFailingTestPlan" },
                        { "value", new JArray(model.IncludedTestCases.Where(x => x.StopTestSuiteOnFailure).Select(x => x.ID)) }
                    }) },
                { "externalLinks", TestCaseDefinition.BuildExternalLinksObject(new List<IExternalLink> { model.JiraLink, model.SourceControlLink, model.DataFilesStorageLink }) },
                { "externalInterface", TestSuiteInfo.BuildExternalInterfaceObject(model.ExternalInterface) },
                { "runProfiles", TestCaseInfo.BuildRunProfilesArray(model.RunProfiles) }
            };
            return info.ToString(Formatting.None);
        }

        /// <summary>Reports a test name that is empty or holds characters other than A-Z, a-z, 0-9, - and _.</summary>
        internal static bool IsValidName(string name, string failure)
        {
            // Empty or null is checked first, so it gets its own message rather than the pattern
            // one.
            string error = string.IsNullOrEmpty(name) ? "Name can not be empty" :
                NamePattern.IsMatch(name) ? null : "Name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _";
            if (error != null)
                DialogService.ReportException(failure, error);
            // The error has already been shown to the user here; callers only get the boolean.
            return error == null;
        }

        /// <summary>Writes an info or definition file to TempFolder\folder\NAME.cfg, where publishing reads it.</summary>
        internal static void WriteInfoFile(string folder, string name, string content)
        {
            // For folder testsuitesinfo and name Nightly the file is
            // TempFolder\testsuitesinfo\Nightly.cfg; the folder is created if missing and the file
            // is overwritten if present.
            string path = Utils.AddExtendedLengthPathPrefix(GlobalConfigs.TempFolder + "\\" + folder + "\\");
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name + ".cfg"), content);
        }

        #region IRunnableWithOverrides
        public IEnumerable<RunProfileRecord> RunProfiles
        {
            get { return ViewModel.Model.RunProfiles; }
            set { ViewModel.Model.RunProfiles = value; }
        }

        public IEnumerable<LaunchParameter> GetLaunchParameters()
        {
            return ViewModel.Model.ExternalInterface.Parameters;
        }

        /// <summary>Adds a run profile path and rewrites the info file in the region; a failed save takes it out again.</summary>
        public void UpdateInfoFile(string newProfilePath)
        {
            // A path already among the profiles changes nothing and uploads nothing.
            if (RunProfiles.Any(x => x.Path == newProfilePath))
                return;
            var record = new RunProfileRecord(newProfilePath, false);
            // RunProfiles is replaced with a new list rather than added to, so the model gets a
            // fresh sequence with the new record last.
            RunProfiles = RunProfiles.Concat(new[] { record }).ToList();
            // Only the info file is uploaded, straight to the region testsuitesinfo folder; the
            // temp copy is not rewritten.
            Utils.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>
            {
                new SolmeNex.DataExchange.FileManager.FileInfo
                {
                    FileFolder = @"EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testsuitesinfo/'",
                    FileName = CurrentName + ".cfg",
                    FileData = BuildTestSuiteInfo()
                }
            }, out Exception exc, true);
            if (exc != null)
            {
                // Rolls the profiles back to everything but the new record before throwing, so the
                // model no longer lists a profile whose upload failed.
                RunProfiles = RunProfiles.Where(x => !x.Equals(record)).ToList();
                // The upload exception becomes the inner exception, and callers must catch the
                // wrapper.
                throw new Exception("Failed to update info file", exc);
            }
        }
        #endregion

        #region Handlers
        private void Include_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list before the loop, since including or excluding may
            // change the lists it comes from.
            foreach (TestCaseSummary testCase in AvailableList.SelectedItems.Cast<TestCaseSummary>().ToList())
                ViewModel.Include(testCase);
        }

        private void Exclude_Click(object sender, RoutedEventArgs e)
        {
            foreach (TestCaseSummary testCase in IncludedGrid.SelectedItems.Cast<TestCaseSummary>().ToList())
                ViewModel.Exclude(testCase);
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            Move(-1);
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            Move(1);
        }

        private void Move(int offset)
        {
            // Moving needs one selected included case; the selection is set again afterwards so
            // the moved row stays selected.
            if (IncludedGrid.SelectedItem is TestCaseSummary testCase)
            {
                ViewModel.Move(testCase, offset);
                IncludedGrid.SelectedItem = testCase;
            }
        }

        private void Field_Changed(object sender, RoutedEventArgs e)
        {
            // Any call marks the suite dirty without comparing old and new values.
            dirty = true;
        }
        #endregion
    }
}
