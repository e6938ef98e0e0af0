/*
 * A phase step that runs a workflow already on the region. It holds the workflow name, with change
 * notification for bindings, along with the action type, data files, parameters and the extract or
 * accounting events model. The parameterless constructor ties AvailableWorkflows to the shared
 * toolbar details, and the full constructor runs it first. UpdateParametersForSpecialTypes merges
 * parameters derived from the model into WorkflowParameters, overwriting any matching keys, so it
 * is meant to be called before the parameters are used.
 */
using System.Collections.Generic;
using System.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Editors.DISTestCase;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>A phase run by one workflow that already exists on the region.</summary>
    public class ExistingPhaseStep : PhaseStepBase
    {
        /// <summary>
        /// Starts empty rather than null, so string checks on the name do not have to handle null.
        /// </summary>
        private string workflowName = string.Empty;

        public string WorkflowName
        {
            get { return workflowName; }
            set
            {
                workflowName = value;
                // Only WorkflowName and AvailableWorkflows raise change notifications. The other
                // properties do not.
                NotifyPropertyChanged(nameof(WorkflowName));
            }
        }

        public ExistingActionType ActionType { get; set; } = ExistingActionType.CustomWorkflow;
        public List<DataFile> DataFiles { get; set; } = new List<DataFile>();
        public Dictionary<string, string> WorkflowParameters { get; set; } = new Dictionary<string, string>();
        public ComplexExtract ExtractModel { get; set; }
        public IEnumerable<string> Entities { get; set; } = Enumerable.Empty<string>();
        public AccountingEventsModel AccountingEventsModel { get; set; }

        /// <summary>
        /// Null while the toolbar details are missing.
        /// </summary>
        public IEnumerable<string> AvailableWorkflows => GlobalConfigs.toolbarInfo.Details?.AvailableWorkflows;

        public ExistingPhaseStep()
        {
            // If the details are null at construction, the step never subscribes, so later
            // workflow list changes will not notify it.
            if (GlobalConfigs.toolbarInfo.Details != null)
                GlobalConfigs.toolbarInfo.Details.AvailableWorkflows_Changed += () => NotifyPropertyChanged(nameof(AvailableWorkflows));
        }

        /// <summary>A missing list of data files or parameters is taken as empty.</summary>
        public ExistingPhaseStep(string workflowName, ExistingActionType actionType, List<DataFile> dataFiles, Dictionary<string, string> workflowParameters,
            ComplexExtract extractModel, IEnumerable<string> entities, AccountingEventsModel accountingEventsModel) : this()
        {
            // Set through the property, so the change notification fires during construction as
            // well.
            WorkflowName = workflowName;
            ActionType = actionType;
            DataFiles = dataFiles ?? new List<DataFile>();
            WorkflowParameters = workflowParameters ?? new Dictionary<string, string>();
            ExtractModel = extractModel;
            Entities = entities ?? Enumerable.Empty<string>();
            AccountingEventsModel = accountingEventsModel;
        }

        public void RefreshWorkflowsList()
        {
            GlobalConfigs.toolbarInfo.Details?.RefreshAvailableWorkflows();
        }

        /// <summary>
        /// Writes the parameters an extract or an accounting processing workflow takes from its
        /// model, as the generated steps do, and where custom replies go.
        /// </summary>
        public void UpdateParametersForSpecialTypes()
        {
            if (ActionType == ExistingActionType.Extract && ExtractModel != null)
            {
                // Built from the shared Swagger definition that PhaseStepBase exposes.
                var extractsParameters = ExtractModel.GenerateExtractsParameters(_Swagger);
                // Whatever output folder the model produced is replaced by a workflow expression.
                extractsParameters["OutputFolder"] = "EXPR#:param_OutputFolder:";
                // Merged key by key: model values overwrite same-named entries, and every other
                // parameter is kept.
                foreach (var kvp in extractsParameters)
                    WorkflowParameters[kvp.Key] = kvp.Value;
            }
            else if (ActionType == ExistingActionType.AccountingProcessing && AccountingEventsModel != null)
            {
                // The one-line JSON config, Base64-encoded so it travels as a single parameter
                // value.
                WorkflowParameters["StarEventsConfigBase64"] = Utils.Base64Encode(AccountingEventsModel.GenerateConfig());
            }
            // Written for every action type, replacing any value the user entered under this key.
            WorkflowParameters["CustomReplyLocation"] = "EXPR#:varCustomReplyLocation:";
        }
    }
}
