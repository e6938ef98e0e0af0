/*
 * Holds the settings of one step as a bindable object: ActionType and WorkflowName raise change
 * notifications through the base helper when set, so bound views refresh, while Comment, the data
 * files, workflow parameters, extract model and comparison details are plain properties that
 * notify nothing.
 */
using System.Collections.Generic;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;

namespace RegressionTool.Editors
{
    /// <summary>One workflow step of a legacy (DIS) test case: its workflow, files and parameters.</summary>
    public class TestCaseStep : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// A new step defaults to a custom workflow with an empty name, so neither property starts
        /// null.
        /// </summary>
        private ActionType actionType = ActionType.CustomWorkflow;
        private string workflowName = string.Empty;

        public ActionType ActionType
        {
            get { return actionType; }
            set
            {
                // The value is stored and the event raised on every set, even when the value is
                // unchanged.
                actionType = value;
                NotifyPropertyChanged(nameof(ActionType));
            }
        }

        public string WorkflowName
        {
            get { return workflowName; }
            set
            {
                workflowName = value;
                NotifyPropertyChanged(nameof(WorkflowName));
            }
        }

        public string Comment { get; set; } = string.Empty;
        public List<DataFile> DataFiles { get; set; } = new List<DataFile>();
        public Dictionary<string, string> WorkflowParameters { get; set; } = new Dictionary<string, string>();
        public ComplexExtract ExtractModel { get; set; }
        public List<ComparisonDetail> ComparisonDetails { get; set; } = new List<ComparisonDetail>();
        /// <summary>Whether an extract step measures performance (through JMeter) rather than results.</summary>
        public bool IsJMeterStep { get; set; }
    }
}
