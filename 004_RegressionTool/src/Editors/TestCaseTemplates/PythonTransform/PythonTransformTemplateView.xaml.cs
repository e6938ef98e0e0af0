/*
 * Shows a Python transform template in its tab and keeps two lists in step: the template's
 * comparison records and an observable list of view models that wrap them for the grid. Adding or
 * removing a record goes to the template first and then to the grid list, so both change together.
 * The incoming file is chosen through an open-file dialog and handed to the template.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
    /// <summary>The tab of a Python transform test case; its expected results are edited through one view model each.</summary>
    public partial class PythonTransformTemplateView : TemplateEditorView
    {
        private readonly PythonTransformTemplate _Template;
        private readonly ObservableCollection<ComparisonRecord_VM> _Records;

        public PythonTransformTemplateView() : this(new PythonTransformTemplate()) { }

        public PythonTransformTemplateView(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion)
            : this(new PythonTransformTemplate(summary, testCaseDefinitionObject, testCaseFolder, savePathInRegion)) { }

        private PythonTransformTemplateView(PythonTransformTemplate template)
        {
            // The template is kept both in the base Template property and in the typed field that
            // the click handlers use.
            Template = _Template = template;
            InitializeComponent();
            DataContext = template;
            AcquireTable.Records = template.ConfigRecords;
            ComparisonMethodBox.ItemsSource = Enum.GetValues(typeof(ComparisonPolicyEnum));
            // Each existing record is wrapped once here; records added later are wrapped by
            // AddRecord_Click.
            _Records = new ObservableCollection<ComparisonRecord_VM>(template.ComparisonRecords.Select(x => new ComparisonRecord_VM(x)));
            RecordsGrid.ItemsSource = _Records;
        }

        private void SelectIncomingFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
                _Template.IncomingFile.SetDataFile(new FileInfo(dialog.FileName));
        }

        private void AddRecord_Click(object sender, RoutedEventArgs e)
        {
            var record = new ComparisonRecord_VM();
            _Template.AddChecksum(record.Model);
            _Records.Add(record);
        }

        private void RemoveRecord_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected or the selected item is not a record view
            // model.
            if (RecordsGrid.SelectedItem is ComparisonRecord_VM record)
            {
                _Template.RemoveChecksum(record.Model);
                _Records.Remove(record);
            }
        }
    }
}
