/*
 * Holds the editable steps of a legacy test case and converts them to and from the JSON definition
 * through TestCaseDefinition's read and build helpers. OpenTestCase fills Steps by trying the
 * preprocessing, processing, reporting and comparison readers in turn. BuildTestCaseDefinition
 * maps the non-compare steps back by position and the first compare step to the comparison
 * workflow. SaveTestCase copies static data files into dataset or baseline and then writes the
 * definition under definition, which is the same layout the built file paths describe. The dialog
 * helpers replace a step's parameters or data files through their apply callbacks.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.DataFiles;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>
    /// A legacy ("templated") test case: a list of workflow steps. The steps before the compare step fill the
    /// preprocessing, processing and reporting workflows in that order; a compare step, always last, is the comparison.
    /// </summary>
    public class DISTestCaseEditorViewModel : NotifyPropertyChangedHelper
    {
        private string _TestCaseName = string.Empty, _TestCaseDescription = string.Empty;
        private List<string> _AvailableWorkflows = new List<string>();

        public string TestCaseName { get => _TestCaseName; set { _TestCaseName = value; NotifyPropertyChanged(nameof(TestCaseName)); } }
        public string TestCaseDescription { get => _TestCaseDescription; set { _TestCaseDescription = value; NotifyPropertyChanged(nameof(TestCaseDescription)); } }
        public ObservableCollection<TestCaseStep> Steps { get; } = new ObservableCollection<TestCaseStep>();
        public List<string> AvailableWorkflows => _AvailableWorkflows;
        public string FolderPathInRegionForTestCase { get; set; } = string.Empty;

        /// <summary>
        /// AvailableWorkflows has no setter, so this method is the way to replace the list; it
        /// raises the change notification so bound views reread it.
        /// </summary>
        public void SetAvailableWorkflows(List<string> workflows)
        {
            _AvailableWorkflows = workflows;
            NotifyPropertyChanged(nameof(AvailableWorkflows));
        }

        public void AddNewStep() => Steps.Add(new TestCaseStep());

        public void DeleteStep(TestCaseStep step)
        {
            // A null step, such as when nothing is selected, is ignored.
            if (step != null) Steps.Remove(step);
        }

        public void AddParameters(TestCaseStep step)
        {
            // The callback replaces the step's dictionary with the one the dialog hands back
            // rather than editing the old one in place.
            CustomWorkflowParametersForm.ShowDialog(step.WorkflowParameters, parameters => step.WorkflowParameters = parameters);
        }

        public void ShowDataFilesForm(TestCaseStep step)
        {
            // The returned files are copied into a new list, so the step does not share the
            // dialog's collection.
            DataFilesView.ShowDialog(step.DataFiles, files => step.DataFiles = files.ToList(), "Data Files");
        }

        public bool CompareActionTypeChecked(TestCaseStep step) => step?.ActionType == ActionType.Compare;

        /// <summary>
        /// On an empty list LastOrDefault gives null, so IsLastStep(null) is then true.
        /// </summary>
        public bool IsLastStep(TestCaseStep step) => Steps.LastOrDefault() == step;

        /// <summary>Drops every step after the first compare step.</summary>
        public void DeleteStepsAfterCompare()
        {
            // ToList is used because the collection has no FindIndex. For example, with Load,
            // Compare, Extract, Delete the index is 1 and the loop removes index 2 twice, leaving
            // Load, Compare. With no compare step the index is -1 and nothing is removed.
            var compareIndex = Steps.ToList().FindIndex(x => x.ActionType == ActionType.Compare);
            while (compareIndex >= 0 && Steps.Count > compareIndex + 1)
                Steps.RemoveAt(compareIndex + 1);
        }

        public void OpenTestCase(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder)
        {
            TestCaseName = TestCaseDefinition.ReadTestCaseName(testCaseDefinitionObject) ?? string.Empty;
            TestCaseDescription = (string)testCaseDefinitionObject["description"] ?? string.Empty;
            Steps.Clear();
            // The order of the readers fixes the order of Steps. Each reader fills a fresh step
            // and reports whether its workflow was there, so a missing workflow yields one step
            // fewer, not an empty step.
            var readers = new Func<JObject, DirectoryInfo, TestCaseStep, bool>[] { TestCaseDefinition.ReadPreprocessingWorkflow,
                TestCaseDefinition.ReadProcessingWorkflow, TestCaseDefinition.ReadReportingWorkflow, TestCaseDefinition.ReadComparisonWorkflow };
            foreach (var read in readers)
            {
                var step = new TestCaseStep();
                if (read(testCaseDefinitionObject, testCaseFolder, step)) Steps.Add(step);
            }
        }

        /// <summary>The definition as saved in definition/testcase_definition.cfg.</summary>
        public JObject BuildTestCaseDefinition()
        {
            // Region paths are built by plain concatenation, so FolderPathInRegionForTestCase
            // needs its trailing separator. For example, "tc/" gives "tc/definition/" plus the
            // file name. Only static files are listed, under baseline/ for the compare step and
            // dataset/ otherwise. Distinct drops repeats when two steps name the same file.
            var definition = new JObject
            {
                ["name"] = TestCaseName,
                ["description"] = TestCaseDescription,
                ["testCaseType"] = TestCaseModule.templated.ToString(),
                ["testCaseFolder"] = FolderPathInRegionForTestCase,
                ["definitionFile"] = FolderPathInRegionForTestCase + "definition/" + TestCaseDefinition.TESTCASE_DEFINITION_FILENAME,
                ["dataFiles"] = new JArray(Steps.SelectMany(x => x.DataFiles.Where(f => f.Type == FileType.Static)
                    .Select(f => FolderPathInRegionForTestCase + (x.ActionType == ActionType.Compare ? "baseline/" : "dataset/") + f.Name)).Distinct())
            };
            // Non-compare steps are mapped by position: the first is preprocessing, the second
            // processing and the third reporting; a fourth or later step is not written. For
            // example, Load, Extract, Compare writes preprocessing, processing and comparison
            // only.
            var workflows = Steps.Where(x => x.ActionType != ActionType.Compare).ToList();
            if (workflows.Count > 0) definition.Add(TestCaseDefinition.PREPROCESSING_WORKFLOW, TestCaseDefinition.BuildPreprocessingWorkflow(workflows[0]));
            if (workflows.Count > 1) definition.Add(TestCaseDefinition.PROCESSING_WORKFLOW, TestCaseDefinition.BuildProcessingWorkflow(workflows[1]));
            if (workflows.Count > 2)
                definition.Add(TestCaseDefinition.REPORTING_WORKFLOW, TestCaseDefinition.BuildReportingWorkflow(workflows[2].WorkflowName, false, workflows[2].DataFiles,
                    false, workflows[2].WorkflowParameters, workflows[2].ActionType, workflows[2].Comment));
            // Only the first compare step is written. Its matching definitions become a top-level
            // entry only when the builder returns them.
            var compare = Steps.FirstOrDefault(x => x.ActionType == ActionType.Compare);
            if (compare != null)
            {
                definition.Add(TestCaseDefinition.COMPARISON_WORKFLOW, TestCaseDefinition.BuildComparisonWorkflow(compare, out JArray matchingDefinitions));
                if (matchingDefinitions != null) definition.Add("matchingDefinitions", matchingDefinitions);
            }
            return definition;
        }

        /// <summary>Copies the static files into dataset (baseline for the compare step) and writes the definition.</summary>
        public void SaveTestCase(DirectoryInfo testCaseFolder)
        {
            foreach (var step in Steps)
            {
                // CreateSubdirectory returns the folder when it already exists, so each step may
                // call it again.
                var folder = testCaseFolder.CreateSubdirectory(step.ActionType == ActionType.Compare ? "baseline" : "dataset");
                // Files that no longer exist on disk are skipped rather than copied.
                foreach (var file in step.DataFiles.Where(x => x.Type == FileType.Static && x.FileInfo.Exists))
                {
                    var target = Path.Combine(folder.FullName, file.Name);
                    // A file already at its target path is not copied onto itself; the paths are
                    // compared case-insensitively. Any other file of the same name in the target
                    // folder is overwritten.
                    if (!string.Equals(target, file.FileInfo.FullName, StringComparison.OrdinalIgnoreCase))
                        file.FileInfo.CopyTo(target, true);
                }
            }
            var definitionFolder = testCaseFolder.CreateSubdirectory("definition");
            // The definition is written after the files are copied and replaces any earlier
            // definition file.
            File.WriteAllText(Path.Combine(definitionFolder.FullName, TestCaseDefinition.TESTCASE_DEFINITION_FILENAME), BuildTestCaseDefinition().ToString());
        }
    }
}
