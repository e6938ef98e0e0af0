/*
 * This is the WPF view of a performance extract test case. It wraps a PerformanceExtractModel,
 * which serves both as the TemplateEditorView's Template and as the DataContext. Run profiles, the
 * external interface, launch parameters and info-file updates are forwarded to the model. The
 * parameters button edits the extract's parameters in CustomExtractParametersForm and marks the
 * model dirty on apply. The sample response button builds its view from the model's request
 * parameters. Derived editors can supply their own model through the protected constructor and
 * override CreateSampleResponseView.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.SampleResponceForm;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TestCaseTemplates;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.PerformanceExtractEditor
{
    /// <summary>
    /// The tab of an MC/MC2 performance test case: one extract sent to the Message Center or the
    /// Extract Service by many users many times (see PerformanceExtractModel).
    /// </summary>
    public partial class PerformanceExtractTestCaseEditor : TemplateEditorView, IRunnableWithOverridesTc
    {
        protected PerformanceExtractModel Model { get; }

        public PerformanceExtractTestCaseEditor() : this(new PerformanceExtractModel()) { }

        public PerformanceExtractTestCaseEditor(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, bool isLegacy, string savePathInRegion = null)
            : this(new PerformanceExtractModel(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion) { IsLegacy = isLegacy }) { }

        protected PerformanceExtractTestCaseEditor(PerformanceExtractModel model)
        {
            // The model is stored before InitializeComponent, and only afterwards are the named
            // controls available for the setup below.
            Template = Model = model;
            InitializeComponent();
            DataContext = model;
            // The service choice is shown only when the model allows it.
            ServicePanel.Visibility = model.IsServiceSelectable ? Visibility.Visible : Visibility.Collapsed;
            ServiceBox.ItemsSource = Enum.GetValues(typeof(ServiceType));
            RequestTypeBox.ItemsSource = PerformanceExtractModel.REQUEST_TYPES;
            OutputFormatBox.ItemsSource = Enum.GetValues(typeof(OutputFormat));
        }

        /// <summary>The launch parameters of any MC/MC2 performance test case, without defaults.</summary>
        public static IEnumerable<TcLaunchParameter> GetHardcodedParameters()
        {
            // Passes every ServiceType name as the choices and null in place of a model, so no
            // instance is needed.
            return PerformanceExtractModel.BuildLaunchParameters(Enum.GetNames(typeof(ServiceType)), null);
        }

        public IEnumerable<RunProfileRecord> RunProfiles { get => Model.RunProfiles; set => Model.RunProfiles = value; }
        public TcExternalInterface ExternalInterface => Model.ExternalInterface;
        public IEnumerable<LaunchParameter> GetLaunchParameters() => Model.GetLaunchParameters();
        public void UpdateInfoFile(string newProfilePath) => Model.UpdateInfoFile(newProfilePath);

        private void Parameters_Click(object sender, RoutedEventArgs e)
        {
            // The last argument is false, so the runs, users and ramp-up panel stays hidden; the
            // model's feed type lets the form add the parameters the service offers. Apply
            // replaces the extract's parameters and sets Dirty so the change is saved.
            var form = new CustomExtractParametersForm(Model.Extract.Parameters, Model.FeedType, false);
            form.Apply_Click += parameters => { Model.Extract.Parameters = parameters; Model.Dirty = true; };
            DialogService.ShowDialog(form, new WindowOptions { Title = "Extract Parameters" });
        }

        private void SampleResponse_Click(object sender, RoutedEventArgs e)
        {
            DialogService.ShowDialog(CreateSampleResponseView(), new WindowOptions { Title = "Sample Response" });
        }

        /// <summary>A view that sends the extract request once and shows the response.</summary>
        protected virtual SampleResponseView CreateSampleResponseView()
        {
            // The service, request type index and output format come from the model's current
            // extract, so the sample reflects unsaved edits.
            return new SampleResponseView(new SampleResponseExtractTemplate_VM(Model.GetRequestParameters(), Model.Extract.ServiceType,
                Model.Extract.RequestTypeIndex, Model.Extract.OutputFormat));
        }
    }
}
