/*
 * Edits an ad hoc comparison of two local files and stores it through a wrapped
 * TemplatedTestCaseEditor. The constructor disables every phase except the compare phase and
 * forwards the editor's name changes. The IEditorWindow members simply delegate to the wrapped
 * editor. Before validating or saving, ApplyComparison copies the chosen files and matching into
 * the compare phase, so the test case reflects what the boxes currently hold. Save then adds a
 * testplandefs entry of type ADHOC that names a single test case with the same name. Matching
 * names are read from the region on demand, and choosing one shows its datasets and key columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Workbench;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.ADHOCComparisons
{
    /// <summary>
    /// An ad hoc comparison: two local files compared with a matching definition of the region. It is kept as
    /// a templated test case (testCaseEditor) whose only phase compares the two files as baseline files, listed
    /// in testplandefs as a plan of type ADHOC.
    /// </summary>
    public partial class ComparisonDefinitions : UserControl, IEditorWindow
    {
        /// <summary>
        /// Created with this control and never replaced, so it holds all of the IEditorWindow
        /// state.
        /// </summary>
        public TemplatedTestCaseEditor testCaseEditor { get; } = new TemplatedTestCaseEditor();

        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        public ComparisonDefinitions()
        {
            // Only the other phases are disabled; the compare phase keeps whatever enabled state
            // the editor gave it.
            foreach (TestCasePhase phase in testCaseEditor.Phases.Where(x => x != testCaseEditor.ComparePhase))
                phase.IsEnabled = false;
            // Re-raised so that listeners of this control hear about renames made in the wrapped
            // editor.
            testCaseEditor.TestNameChanged += name => TestNameChanged?.Invoke(name);
            InitializeComponent();
        }

        #region IEditorWindow
        public string CurrentName { get => testCaseEditor.CurrentName; set => testCaseEditor.CurrentName = value; }
        public string PrevName { get => testCaseEditor.PrevName; set => testCaseEditor.PrevName = value; }
        public string SavePathInRegion { get => testCaseEditor.SavePathInRegion; set => testCaseEditor.SavePathInRegion = value; }
        public bool IsExsistInRegion { get => testCaseEditor.IsExsistInRegion; set => testCaseEditor.IsExsistInRegion = value; }
        public bool Dirty { get => testCaseEditor.Dirty; set => testCaseEditor.Dirty = value; }
        public string DefinitionFileName { get => testCaseEditor.DefinitionFileName; set => testCaseEditor.DefinitionFileName = value; }
        public JiraLink JiraLink { get => testCaseEditor.JiraLink; set => testCaseEditor.JiraLink = value; }
        public ISourceControlLink SourceControlLink { get => testCaseEditor.SourceControlLink; set => testCaseEditor.SourceControlLink = value; }
        public IDataFilesStorageLink DataFilesStorageLink { get => testCaseEditor.DataFilesStorageLink; set => testCaseEditor.DataFilesStorageLink = value; }

        /// <summary>Both files must exist and a matching be chosen; the rest is the test case's own check.</summary>
        public bool IsValid(bool checkName = true)
        {
            // File.Exists is false for empty text, so empty boxes fail here. This returns before
            // ApplyComparison, so invalid paths never reach the compare phase.
            if (!File.Exists(LeftFileBox.Text) || !File.Exists(RightFileBox.Text) || string.IsNullOrEmpty(MatchingBox.Text))
            {
                DialogService.ReportException("Failed to publish test case", "Choose both files to compare and a matching definition");
                return false;
            }
            // Must run first, or the editor would validate the previous files and matching.
            ApplyComparison();
            return testCaseEditor.IsValid(checkName);
        }

        /// <summary>Saves the test case, then lists it in testplandefs as an ADHOC plan of its own name.</summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            // Applied again so Save stores the current boxes even when IsValid has not run first.
            ApplyComparison();
            // A failed test case save returns before testplandefs is written, so no plan lists an
            // unsaved test case.
            if (!testCaseEditor.Save(saveFolderPath, addNamePart, folderPathInRegion, saveTestPlanInNewDirect))
                return false;
            try
            {
                // For the name "cmp1" this writes
                // {"name":"cmp1","type":"ADHOC","testCases":["cmp1"]}, on one line because of
                // Formatting.None.
                var definition = new JObject
                {
                    { "name", CurrentName },
                    { "type", Utils.TestPlanTypeEnum.ADHOC.ToString() },
                    { "testCases", new JArray(CurrentName) }
                };
                TestSuiteEditor.WriteInfoFile("testplandefs", CurrentName, definition.ToString(Formatting.None));
                return true;
            }
            catch (Exception ex)
            {
                // The test case is already saved at this point; only its listing as a plan failed.
                DialogService.ReportException("Failed to save test case", ex);
                return false;
            }
        }

        public void Run()
        {
            // Only raises the event; whoever handles it does the running.
            RunRequested?.Invoke();
        }

        public HashSet<string> GetRelevantFiles()
        {
            return testCaseEditor.GetRelevantFiles();
        }
        #endregion

        /// <summary>Puts both files as the compare phase's baseline files and compares them with the chosen matching.</summary>
        private void ApplyComparison()
        {
            // These two become the compare phase's only baseline files, replacing whatever list it
            // had before.
            var left = new DataFile(new FileInfo(LeftFileBox.Text));
            var right = new DataFile(new FileInfo(RightFileBox.Text));
            testCaseEditor.ComparePhase.BaselineFiles = new List<DataFile> { left, right };
            // A single detail compares the two baseline files by name, both raw, using the
            // matching in MatchingBox.
            testCaseEditor.ComparePhase.ComparisonModel.SetDetails(new[]
            {
                new ComparisonDetail("ADHOC", FileTypeEnum.Raw, FileSourceEnum.Baseline, left.Name, FileTypeEnum.Raw, FileSourceEnum.Baseline, right.Name, MatchingBox.Text, null, false)
            });
        }

        private void BrowseLeft_Click(object sender, RoutedEventArgs e)
        {
            Browse(LeftFileBox);
        }

        private void BrowseRight_Click(object sender, RoutedEventArgs e)
        {
            Browse(RightFileBox);
        }

        private static void Browse(TextBox target)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = "File to compare" };
            // The box changes only when the user confirms; cancelling keeps the previous path.
            if (dialog.ShowDialog() == true)
                target.Text = dialog.FileName;
        }

        private void Name_Changed(object sender, TextChangedEventArgs e)
        {
            // Each text change renames the wrapped test case right away.
            CurrentName = NameBox.Text;
        }

        /// <summary>Lists the matching definitions of the region.</summary>
        private void RefreshMatchings_Click(object sender, RoutedEventArgs e)
        {
            string[] listing = null;
            // The list is updated only when the background read reports success, and non-JSON
            // entries are dropped. For example, "b.json", "a.json" and "notes.txt" become "a" and
            // "b".
            if (Utils.ExecuteActionInBackground(() => listing = Utils.DownloadFolderListing("dynamic/msgcenter/auto_tester/matchingdefs", false), "Reading matching definitions...", "Loading", null, null, false))
                MatchingBox.ItemsSource = listing.Where(x => x.EndsWith(".json")).Select(Path.GetFileNameWithoutExtension).OrderBy(x => x).ToList();
        }

        /// <summary>Shows the datasets and key columns of the chosen matching definition.</summary>
        private void Matching_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or a non-string item, ends the handler without touching the
            // info text.
            if (!(MatchingBox.SelectedItem is string matching))
                return;
            try
            {
                // ReadMatching fills keys from the temporary copy of the definition; the other two
                // sets are thrown away. The info then reads like "A / B, keys: id, date".
                var keys = new HashSet<string>();
                string content = Utils.ReadFileFromRegion("dynamic/msgcenter/auto_tester/matchingdefs/" + matching + ".json");
                JObject definition = MatchingDefinition.ReadThroughTempFile(content, path => Components.ComparisonDialogs.ComparisonDefinitions.ReadMatching(path, keys, new HashSet<string>(), new HashSet<string>()));
                MatchingInfo.Text = $"{definition["leftDataset"]} / {definition["rightDataset"]}, keys: {string.Join(", ", keys)}";
            }
            catch (Exception ex)
            {
                // Cleared so the text does not keep describing the previously chosen matching.
                MatchingInfo.Text = string.Empty;
                DialogService.ReportException("Failed to read matching definition", ex);
            }
        }
    }
}
