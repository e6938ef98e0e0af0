using RegressionTool.Components.Helpers;
using RegressionTool.Editors.PerformanceExtractEditor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms
{
    /// <summary>Edits the parameters a workflow is started with, one name and value a row.</summary>
    public partial class CustomWorkflowParametersForm : UserControl
    {
        private readonly ObservableCollection<WorkflowParameter> _Parameters;
        private Action<Dictionary<string, string>> _Apply;

        public CustomWorkflowParametersForm(Dictionary<string, string> parameters)
        {
            InitializeComponent();
            // A null dictionary starts with no rows. Each pair becomes one editable row.
            _Parameters = new ObservableCollection<WorkflowParameter>((parameters ?? new Dictionary<string, string>()).Select(x => new WorkflowParameter(x.Key, x.Value)));
            ParametersGrid.ItemsSource = _Parameters;
        }

        public static void ShowDialog(Dictionary<string, string> parameters, Action<Dictionary<string, string>> apply)
        {
            var form = new CustomWorkflowParametersForm(parameters) { _Apply = apply };
            DialogService.ShowDialog(form, new WindowOptions { Title = "Workflow Parameters", SizeType = WindowOptions.SizeTypeEnum.Absolute, Width = 600, Height = 400 });
        }

        /// <summary>Rows without a name are dropped; of two rows with one name the last wins.</summary>
        private Dictionary<string, string> GetParameters()
        {
            var parameters = new Dictionary<string, string>();
            // Names are trimmed, so " a" and "a" count as the same name and the later row wins. A
            // null value is stored as an empty string.
            foreach (var parameter in _Parameters.Where(x => !string.IsNullOrWhiteSpace(x.ParameterName)))
                parameters[parameter.ParameterName.Trim()] = parameter.ParameterValue ?? string.Empty;
            return parameters;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // This commits a row still being edited, so its typed name and value are in
            // _Parameters before they are read.
            ParametersGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // _Apply is set only by ShowDialog. A form built directly just closes.
            _Apply?.Invoke(GetParameters());
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
