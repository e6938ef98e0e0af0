using RegressionTool.Components.Helpers;
using RegressionTool.Editors.PerformanceExtractEditor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Editors.DISTestCase
{
    /// <summary>
    /// Edits the parameters of an extract: those the region's service offers for its feed type, then any added by
    /// hand; for a performance extract also its runs, users and ramp-up period. Empty values are dropped on Apply.
    /// </summary>
    public partial class CustomExtractParametersForm : UserControl
    {
        private readonly ObservableCollection<WorkflowParameter> _Parameters = new ObservableCollection<WorkflowParameter>();

        /// <summary>Raised on Apply with the parameters that have a value.</summary>
        public event Action<Dictionary<string, string>> Apply_Click;

        private static Swagger _Swagger => GlobalConfigs.toolbarInfo.Swagger;

        public CustomExtractParametersForm(Dictionary<string, string> parameters, string feedType, bool isPerformance)
        {
            InitializeComponent();
            var all = new SortedDictionary<string, string>();
            if (!string.IsNullOrEmpty(feedType)) PrepareDefaultParameters(feedType, all, WebServiceTypeEnum.SOAP);
            foreach (var parameter in parameters ?? new Dictionary<string, string>()) all[parameter.Key] = parameter.Value;
            foreach (var parameter in all) _Parameters.Add(new WorkflowParameter(parameter.Key, parameter.Value));
            ParametersGrid.ItemsSource = _Parameters;
            PerformancePanel.Visibility = isPerformance ? Visibility.Visible : Visibility.Collapsed;
        }

        public CustomExtractParametersForm(SimpleExtract extract, bool isPerformance)
            : this(extract.Parameters, extract.FeedType, isPerformance)
        {
            RunsBox.Text = extract.RunsCount.ToString();
            UsersBox.Text = extract.UsersCount.ToString();
            RampUpBox.Text = extract.RampUpPeriod.ToString();
        }

        public static void ShowDialog(Dictionary<string, string> parameters, string objectName, Action<Dictionary<string, string>> apply)
        {
            var form = new CustomExtractParametersForm(parameters, FeedTypeConverter.ObjectNameToFeedType(objectName, ActionType.Extract), false);
            form.Apply_Click += apply;
            DialogService.ShowDialog(form, new WindowOptions { Title = "Extract Parameters", SizeType = WindowOptions.SizeTypeEnum.Absolute, Width = 600, Height = 500 });
        }

        /// <summary>Adds, with an empty value, each parameter the service offers for the feed type that is not there yet.</summary>
        public void PrepareDefaultParameters(string feedType, SortedDictionary<string, string> parameters, WebServiceTypeEnum serviceType)
        {
            foreach (var name in _Swagger?.GetParametersList(feedType, serviceType) ?? new List<string>())
                if (!parameters.ContainsKey(name)) parameters[name] = string.Empty;
        }

        private Dictionary<string, string> GetParameters()
        {
            var parameters = new Dictionary<string, string>();
            foreach (var parameter in _Parameters.Where(x => !string.IsNullOrWhiteSpace(x.ParameterName) && !string.IsNullOrEmpty(x.ParameterValue)))
                parameters[parameter.ParameterName.Trim()] = parameter.ParameterValue;
            return parameters;
        }

        /// <summary>Writes the edited parameters, and the counts that parse, into the extract.</summary>
        public void GetAllValues(SimpleExtract extract)
        {
            extract.Parameters = GetParameters();
            if (int.TryParse(RunsBox.Text, out int runs)) extract.RunsCount = runs;
            if (int.TryParse(UsersBox.Text, out int users)) extract.UsersCount = users;
            if (int.TryParse(RampUpBox.Text, out int rampUp)) extract.RampUpPeriod = rampUp;
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            ParametersGrid.CommitEdit(DataGridEditingUnit.Row, true);
            Apply_Click?.Invoke(GetParameters());
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
