/*
 * Holds one phase of a templated test case. In Generate mode the phase is its Steps list, and in
 * Existing mode it is ExistingWorkflowDefinition. Steps should be changed through AddStep,
 * InsertStep and DeleteStep, which keep each step's rename handler wired and end with
 * StepsCollectionChanged. That call recomputes which earlier steps each step can draw data from.
 * Acquire and Compare always use fixed workflow names. The remaining methods derive export items,
 * the generated workflow JSON, delete-activity data files and validation results from this state.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.DataFiles;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.Workflows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>
    /// One phase of a templated test case. Acquire holds config records, Compare baseline files and comparison
    /// details; Setup, Processing and Reporting either generate a workflow from their steps or run an existing one.
    /// </summary>
    public class TestCasePhase : NotifyPropertyChangedHelper
    {
        public enum ModeEnum { Generate, Existing }

        public enum Phase { Acquire, Setup, Processing, Reporting, Compare }

        private ModeEnum _Mode;
        private bool _IsEnabled = true, _IsExpanded;

        public Phase PhaseType { get; set; }
        public ModeEnum Mode { get => _Mode; set { _Mode = value; NotifyPropertyChanged(nameof(Mode)); } }
        public bool IsEnabled { get => _IsEnabled; set { _IsEnabled = value; NotifyPropertyChanged(nameof(IsEnabled)); } }
        public bool IsExpanded { get => _IsExpanded; set { _IsExpanded = value; NotifyPropertyChanged(nameof(IsExpanded)); } }

        /// <summary>
        /// Get-only, so the list is never replaced and handlers attached to its steps stay valid.
        /// </summary>
        public ObservableCollection<PhaseStep> Steps { get; } = new ObservableCollection<PhaseStep>();
        public ExistingPhaseStep ExistingWorkflowDefinition { get; set; } = new ExistingPhaseStep();
        public ObservableCollection<ConfigRecord> ConfigRecords { get; set; } = new ObservableCollection<ConfigRecord>();
        public List<DataFile> BaselineFiles { get; set; } = new List<DataFile>();
        public Dictionary<string, string> WorkflowParameters { get; set; } = new Dictionary<string, string>();
        public ComparisonDetailsModel ComparisonModel { get; } = new ComparisonDetailsModel();
        public string ComparisonProfilePath { get; set; }
        public IEnumerable<DistributionLocationsRecord> DistributionLocations { get; set; } = Enumerable.Empty<DistributionLocationsRecord>();
        public Dictionary<string, List<KeyValuePair<int?, string>>> SourceNegativeTestingDescriptions { get; set; }
        public string Comment { get; set; } = string.Empty;
        public string Endpoint { get; set; }
        public bool IsSync { get; set; }
        public bool AllowErrors { get; set; }
        public bool AllowNoData { get; set; }
        public bool AllowFailedComparisons { get; set; }
        public bool DelegateToTestPlan { get; set; }

        /// <summary>The phase's data files: those of all its steps, or of the existing workflow.</summary>
        public List<DataFile> DataFiles => Mode == ModeEnum.Generate ? Steps.SelectMany(x => x.DataFiles).ToList() : ExistingWorkflowDefinition.DataFiles;

        public TestCasePhase() { }

        public TestCasePhase(Phase phaseType, ModeEnum mode)
        {
            PhaseType = phaseType;
            Mode = mode;
        }

        /// <summary>The workflow the phase runs: a generated one named after the test case, or the existing one.</summary>
        public string GetWorkflowName(string testCaseName)
        {
            switch (PhaseType)
            {
                case Phase.Acquire: return "welrilor_acquire_workflow";
                case Phase.Compare: return "welrilor_compare_workflow";
                // For example, test case "TC1" in Processing with Generate gives "TC1_Processing".
                // In Existing mode the result is the chosen workflow name, which may be empty.
                default: return Mode == ModeEnum.Generate ? $"{testCaseName}_{PhaseType}" : ExistingWorkflowDefinition.WorkflowName;
            }
        }

        /// <summary>The workflows the phase uses, for the export configurations: its own and those its steps run.</summary>
        public IEnumerable<WorkflowItem> GetWorkflowsItems(string testCaseName)
        {
            // Phases missing from the test case contribute nothing, but Acquire and Compare are
            // always listed.
            if (!TestCaseDefinition.IsPhasePresentsInTemplatedTestCase(this) && PhaseType != Phase.Acquire && PhaseType != Phase.Compare)
                return Enumerable.Empty<WorkflowItem>();
            var names = new List<string> { GetWorkflowName(testCaseName) };
            if (Mode == ModeEnum.Generate)
                names.AddRange(Steps.Where(x => x.IsWorkflow).Select(x => x.WorkflowOrStreamName));
            // Empty names are dropped and duplicates merged, so a step calling the phase's own
            // workflow yields one item.
            return names.Where(x => !string.IsNullOrEmpty(x)).Distinct().Select(x => new WorkflowItem(x)).ToList();
        }

        /// <summary>The workflow generated from the steps, as the canvas worksheet that publishing restores (ExportWorkflow.Worksheet).</summary>
        public string GenerateWorkflowJSON()
        {
            var definitions = TestCaseDefinition.BuildStepsDefinitionsArray(this);
            // Pairs each step's name with the definition at the same index, so the array must hold
            // one JObject per step, in step order.
            return ExportWorkflow.Worksheet(PhaseType.ToString(), Steps.Select((x, i) => new KeyValuePair<string, JObject>(x.Name, (JObject)definitions[i])));
        }

        public void AddStep() => InsertStep(Steps.Count);

        public void AddStep(PhaseStep step)
        {
            // Subscribing makes a rename of this step refresh the other steps' AvailableSteps.
            step.StepNameChanged += StepsCollectionChanged;
            Steps.Add(step);
            StepsCollectionChanged();
        }

        /// <summary>
        /// IndexOf gives -1 for a step not in the list, so the new step then goes to the start.
        /// </summary>
        public void AddStepAfter(PhaseStep step) => InsertStep(Steps.IndexOf(step) + 1);

        /// <summary>
        /// Max turns IndexOf's -1 into 0. Otherwise the new step takes the given step's place and
        /// pushes it down one.
        /// </summary>
        public void AddStepBefore(PhaseStep step) => InsertStep(Math.Max(Steps.IndexOf(step), 0));

        private void InsertStep(int index)
        {
            // Numbering starts at count+1 and counts up past taken names. For example, with Step1
            // and Step3 present, 3 is taken, so the new step is Step4.
            var number = Steps.Count + 1;
            while (Steps.Any(x => x.Name == $"Step{number}")) number++;
            // The new step is handed the same refresh callback that AddStep attaches.
            Steps.Insert(index, new PhaseStep($"Step{number}", StepsCollectionChanged));
            StepsCollectionChanged();
        }

        public void DeleteStep(PhaseStep step)
        {
            // Remove returns false for a step not in the list, and nothing is unsubscribed or
            // refreshed then.
            if (step != null && Steps.Remove(step))
            {
                step.StepNameChanged -= StepsCollectionChanged;
                StepsCollectionChanged();
            }
        }

        /// <summary>Each step may take its data from the steps before it.</summary>
        public void StepsCollectionChanged()
        {
            for (int i = 0; i < Steps.Count; i++)
                Steps[i].AvailableSteps = Steps.Take(i).Select(x => x.Name).ToList();
            // Raised even though the collection notifies on its own, so bindings to Steps re-read
            // it after renames too.
            NotifyPropertyChanged(nameof(Steps));
        }

        public void RefreshWorkflowsAndStreams()
        {
            GlobalConfigs.toolbarInfo.Details?.RefreshAvailableWorkflows();
            GlobalConfigs.toolbarInfo.Details?.RefreshAvailableStreams();
        }

        public void ShowBaselineFilesForm()
        {
            // The form's result replaces the list with a fresh copy.
            DataFilesView.ShowDialog(BaselineFiles, files => BaselineFiles = files.ToList(), "Baseline Files");
        }

        public void ShowCustomWorkflowParametersForm()
        {
            CustomWorkflowParametersForm.ShowDialog(WorkflowParameters, parameters => WorkflowParameters = parameters);
        }

        /// <summary>Writes the delete-activity messages of the steps' entities into the dataset folder.</summary>
        public void GenerateAccountingDeleteDataFiles(DirectoryInfo datasetFolder)
        {
            // Existing-mode phases write no files, even if ExistingWorkflowDefinition has
            // entities.
            if (Mode != ModeEnum.Generate) return;
            foreach (var step in Steps.Where(x => x.Entities != null && x.Entities.Any()))
                step.GenerateDeleteActivityFilesForEntities(datasetFolder);
        }

        /// <summary>True when an existing-workflow phase has parameters or files but no workflow to run them.</summary>
        public bool LoseData()
        {
            var step = ExistingWorkflowDefinition;
            // Acquire and Compare are excluded because their workflow names are fixed.
            return Mode == ModeEnum.Existing && PhaseType != Phase.Acquire && PhaseType != Phase.Compare && string.IsNullOrEmpty(step.WorkflowName)
                && (step.WorkflowParameters.Any() || step.DataFiles.Any());
        }

        public bool ValidatePhase(out string error)
        {
            error = string.Empty;
            // Compare checks its comparison details whatever its mode. Acquire and Existing-mode
            // phases pass without any checks.
            if (PhaseType == Phase.Compare)
            {
                foreach (var detail in ComparisonModel.Details)
                    if (!detail.IsValid(out error)) { error = $"{PhaseType}: {error}"; return false; }
            }
            else if (Mode == ModeEnum.Generate && PhaseType != Phase.Acquire)
            {
                foreach (var step in Steps)
                {
                    // Reads each step's error for these four properties through its indexer,
                    // dropping empty and repeated messages, and stops at the first step that has
                    // any.
                    var stepError = string.Join(" ", new[] { nameof(PhaseStep.Name), nameof(PhaseStep.ObjectName), nameof(PhaseStep.WorkflowOrStreamName), nameof(PhaseStep.DataSource) }
                        .Select(x => step[x]).Where(x => !string.IsNullOrEmpty(x)).Distinct());
                    if (stepError.Length > 0) { error = $"{PhaseType}, step '{step.Name}': {stepError}"; return false; }
                }
            }
            // Reached only when no detail or step reported an error, with error left empty.
            return true;
        }
    }
}
