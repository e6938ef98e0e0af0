using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms
{
    /// <summary>Edits the acquire configuration records of a test case: where each file comes from and where it goes.</summary>
    public partial class AdvancedAcquireForm : UserControl
    {
        private ObservableCollection<ConfigRecord> _Records = new ObservableCollection<ConfigRecord>();

        public AdvancedAcquireForm()
        {
            InitializeComponent();
            RecordsGrid.ItemsSource = _Records;
        }

        /// <summary>The records edited in place.</summary>
        public ObservableCollection<ConfigRecord> Records
        {
            get => _Records;
            set { _Records = value ?? new ObservableCollection<ConfigRecord>(); RecordsGrid.ItemsSource = _Records; }
        }

        public Visibility ApplyButton_Visibility { get => ApplyButton.Visibility; set => ApplyButton.Visibility = value; }

        /// <summary>An FTP record opens in the FTP file editor, which writes its fields back on Apply.</summary>
        private void RecordsGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (RecordsGrid.SelectedItem is ConfigRecord record && record.FileType == DataFileType.FTP)
            {
                RecordsGrid.CommitEdit(DataGridEditingUnit.Row, true);
                DialogService.ShowDialog(new FTPFileEditor(record), new WindowOptions() { Title = "FTP File", SizeToContent = SizeToContent.Height });
            }
        }

        /// <summary>
        /// One line for each missing field, empty when every record is complete: each record needs its source file and
        /// target file name, an FTP record its server and user, an Artifactory record its URL.
        /// </summary>
        public static string ValidateConfigRecords(IEnumerable<ConfigRecord> records)
        {
            var errors = string.Empty;
            var number = 0;
            foreach (var record in (records ?? Enumerable.Empty<ConfigRecord>()).Where(x => x != null))
            {
                number++;
                var missing = new List<string>();
                if (string.IsNullOrEmpty(record.SourceFile)) missing.Add("source file");
                if (string.IsNullOrEmpty(record.TargetFileName)) missing.Add("target file name");
                if (record.FileType == DataFileType.FTP && string.IsNullOrEmpty(record.Server)) missing.Add("server");
                if (record.FileType == DataFileType.FTP && string.IsNullOrEmpty(record.User)) missing.Add("user");
                if (record.FileType == DataFileType.Artifactory && string.IsNullOrEmpty(record.URL)) missing.Add("URL");
                if (missing.Count > 0)
                    errors += $"Acquire record {number} lacks {string.Join(", ", missing)}." + Environment.NewLine;
            }
            return errors;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            _Records.Add(new ConfigRecord());
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            foreach (var record in RecordsGrid.SelectedItems.OfType<ConfigRecord>().ToList())
                _Records.Remove(record);
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            RecordsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            var errors = ValidateConfigRecords(_Records);
            if (errors.Length > 0)
                DialogService.ReportException("Acquire configuration is not valid", errors, "");
            else
            {
                foreach (var record in _Records) record.SetDisplayParameters();
                Window.GetWindow(this)?.Close();
            }
        }
    }
}
