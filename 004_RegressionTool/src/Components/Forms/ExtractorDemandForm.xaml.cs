/*
 * Fills the pickers once from the configuration and from fixed lists. It keeps the extract
 * parameters in a dictionary that the parameters dialog replaces on Apply, and on request builds a
 * response view from the current choices. The feed type is worked out from the object box's text
 * each time it is read, so it always follows what is typed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.Forms.SampleResponceForm;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// The Export Data tab: extracts data from the region on demand. The extract (its object,
    /// parameters, service, request type and output format) is chosen here; its request is then
    /// shown below to be sent, and the response saved to a file.
    /// </summary>
    public partial class ExtractorDemandForm : UserControl
    {
        /// <summary>
        /// Starts empty and is reassigned to whatever the parameters dialog applies.
        /// </summary>
        private Dictionary<string, string> _Parameters = new Dictionary<string, string>();

        public ExtractorDemandForm(Configs configs)
        {
            InitializeComponent();
            // When regionWindow is null, null is passed on as the Swagger source.
            ObjectNameBox.ItemsSource = FeedTypeConverter.GetFeedTypesList(configs.regionWindow?.Swagger, ActionType.Extract);
            ServiceBox.ItemsSource = Enum.GetValues(typeof(ServiceType));
            RequestTypeBox.ItemsSource = PerformanceExtractModel.REQUEST_TYPES;
            OutputFormatBox.ItemsSource = Enum.GetValues(typeof(OutputFormat));
            // The chained assignment selects the first entry in all three lists, so the casts in
            // GenerateRequest_Click find a selected item. The object name is left unselected.
            ServiceBox.SelectedIndex = RequestTypeBox.SelectedIndex = OutputFormatBox.SelectedIndex = 0;
        }

        private string FeedType => FeedTypeConverter.ObjectNameToFeedType(ObjectNameBox.Text, ActionType.Extract);

        private void Parameters_Click(object sender, RoutedEventArgs e)
        {
            var form = new CustomExtractParametersForm(_Parameters, FeedType, false);
            form.Apply_Click += parameters => _Parameters = parameters;
            DialogService.ShowDialog(form, new WindowOptions { Title = "Extract Parameters" });
        }

        private void GenerateRequest_Click(object sender, RoutedEventArgs e)
        {
            // An object name that does not convert gives a null or empty feed type, and no request
            // is built.
            if (string.IsNullOrEmpty(FeedType))
            {
                DialogService.ReportWarning("Choose the extract to export");
                return;
            }
            // FeedType is set on a copy of the parameters, overriding any FeedType entry there, so
            // the stored dictionary never gains that key.
            RequestContent.Content = new SampleResponseView(new SampleResponseExtractTemplate_VM(new Dictionary<string, string>(_Parameters) { ["FeedType"] = FeedType },
                (ServiceType)ServiceBox.SelectedItem, RequestTypeBox.SelectedIndex, (OutputFormat)OutputFormatBox.SelectedItem));
        }
    }
}
