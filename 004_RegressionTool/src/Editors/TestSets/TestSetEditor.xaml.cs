using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSets;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors
{
    /// <summary>
    /// Editor of a legacy advanced test plan: a folder whose subfolders are its test cases and whose definition
    /// file holds one JSON line per plan. Saving writes that folder and the plan's testplandefs file; saving in
    /// the new layout converts the plan into test cases with info files and a test plan info file.
    /// </summary>
    public partial class TestSetEditor : TestPlanEditor, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>Folders of a plan folder that are not test cases.</summary>
        private static readonly HashSet<string> SystemFolders = new HashSet<string> { "dataset", "definition", "initialsetup", "profiles" };

        /// <summary>Every plan of the definition file, by name, as its JSON line.</summary>
        private readonly Dictionary<string, string> testPlanDefinitions;
        private readonly JObject definition;
        private bool isEnabledMode = true;

        public ObservableCollection<TestSetTestCase> testCases { get; } = new ObservableCollection<TestSetTestCase>();

        /// <summary>Progress of a conversion to the new layout: the step reached and what it does.</summary>
        public string CurrentConvertingProgressMessage { get; set; }
        public double StepConverting { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>A new, empty plan.</summary>
        public TestSetEditor() : this(null, null, new Dictionary<string, string>(), "testplan_definition.cfg", true)
        {
        }

        public TestSetEditor(DirectoryInfo testSetFolder, string testPlanName, Dictionary<string, string> testPlanDefinitions, string definitionFileName, bool isLocal)
        {
            this.testPlanDefinitions = testPlanDefinitions;
            DefinitionFileName = definitionFileName;
            definition = testPlanName == null ? new JObject { { "name", "" }, { "type", Utils.TestPlanTypeEnum.ADVANCED.ToString() } } : JObject.Parse(testPlanDefinitions[testPlanName]);
            CurrentName = PrevName = testPlanName ?? string.Empty;
            IsExsistInRegion = testPlanName != null && !isLocal;
            SavePathInRegion = "\\" + CurrentName;
            if (testSetFolder != null)
            {
                foreach (DirectoryInfo folder in testSetFolder.EnumerateDirectories().Where(x => !SystemFolders.Contains(x.Name)))
                    testCases.Add(new TestSetTestCase { TestCaseName = folder.Name, TestCaseDirectory = folder });
            }
            testCases.CollectionChanged += (s, e) => dirty = true;
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>Off for a legacy plan opened in a region that supports test suites: it can be viewed and converted only.</summary>
        public bool IsEnabledMode
        {
            get { return isEnabledMode; }
            set
            {
                isEnabledMode = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsEnabledMode)));
            }
        }

        public string Description
        {
            get { return (string)definition["description"] ?? string.Empty; }
            set { definition["description"] = value; dirty = true; }
        }

        /// <summary>
        /// Copies the test case folders under saveFolderPath (plus the name when addNamePart is set), rewrites the
        /// definition file with this plan under its current name, and writes the plan to the temp testplandefs
        /// folder. With saveTestPlanInNewDirect the plan is converted instead.
        /// </summary>
        public override bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                if (saveTestPlanInNewDirect)
                {
                    ConvertToTestCases();
                    return true;
                }
                string target = Utils.AddExtendedLengthPathPrefix(addNamePart ? Path.Combine(saveFolderPath, CurrentName) : saveFolderPath);
                foreach (TestSetTestCase testCase in testCases)
                    CopyTestCase(testCase, Path.Combine(target, testCase.TestCaseName));
                definition["name"] = CurrentName;
                if (!string.IsNullOrEmpty(PrevName))
                    testPlanDefinitions.Remove(PrevName);
                testPlanDefinitions[CurrentName] = definition.ToString(Formatting.None);
                Directory.CreateDirectory(Path.Combine(target, "definition"));
                File.WriteAllLines(Path.Combine(target, "definition", DefinitionFileName), testPlanDefinitions.Values);
                TestSuiteEditor.WriteInfoFile("testplandefs", CurrentName, testPlanDefinitions[CurrentName]);
                return true;
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save test plan", ex);
                return false;
            }
        }

        public override HashSet<string> GetRelevantFiles()
        {
            return new HashSet<string> { "definition/" + DefinitionFileName };
        }

        /// <summary>
        /// The conversion to the new layout: each test case is copied to the temp folder under its name and gets a
        /// new id and a testcaseinfo file; the plan gets a testsuitesinfo file listing them. One progress step per
        /// test case, and one for the plan.
        /// </summary>
        private void ConvertToTestCases()
        {
            var plan = new TestSuiteModel(TestSuiteTypeEnum.TestPlan) { CurrentName = CurrentName, Description = Description };
            HashSet<string> ids = Utils.GetTestCasesIdsList();
            foreach (TestSetTestCase testCase in testCases)
            {
                CurrentConvertingProgressMessage = "Converting test case " + testCase.TestCaseName + "...";
                CopyTestCase(testCase, Path.Combine(GlobalConfigs.TempFolder, testCase.TestCaseName));
                var summary = new TestCaseSummary
                {
                    ID = Utils.GetRandomId(30, ids),
                    Name = testCase.TestCaseName,
                    FolderPathInRegion = "/" + testCase.TestCaseName + "/",
                    RunProfiles = Enumerable.Empty<RunProfileRecord>(),
                    ExternalInterface = new TcExternalInterface()
                };
                ids.Add(summary.ID);
                summary.UpdateDateAndUser();
                TestSuiteEditor.WriteInfoFile("testcaseinfo", testCase.TestCaseName, summary.GetTestCaseInfoString());
                plan.IncludedTestCases.Add(summary);
                StepConverting++;
            }
            CurrentConvertingProgressMessage = "Writing test plan info...";
            TestSuiteEditor.WriteInfoFile("testsuitesinfo", CurrentName, TestSuiteEditor.BuildInfo(plan));
            StepConverting++;
        }

        private static void CopyTestCase(TestSetTestCase testCase, string target)
        {
            target = Utils.AddExtendedLengthPathPrefix(target);
            if (!string.Equals(Path.GetFullPath(testCase.TestCaseDirectory.FullName), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                Utils.RecursiveCopyFiles(testCase.TestCaseDirectory, target);
        }

        private void AddTestCase_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new VistaFolderBrowserDialog { Description = "Test case folder" };
            if (dialog.ShowDialog() != true)
                return;
            var folder = new DirectoryInfo(dialog.SelectedPath);
            if (testCases.Any(x => x.TestCaseName == folder.Name))
            {
                DialogService.ReportWarning("Failed to add test case", "The test plan already has a test case named " + folder.Name);
                return;
            }
            testCases.Add(new TestSetTestCase { TestCaseName = folder.Name, TestCaseDirectory = folder });
        }

        private void RemoveTestCase_Click(object sender, RoutedEventArgs e)
        {
            foreach (TestSetTestCase testCase in TestCasesList.SelectedItems.Cast<TestSetTestCase>().ToList())
                testCases.Remove(testCase);
        }

    }
}
