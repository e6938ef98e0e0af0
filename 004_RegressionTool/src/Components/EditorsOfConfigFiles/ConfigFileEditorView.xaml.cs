using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.EditorsOfConfigFiles
{
    /// <summary>
    /// Edits configuration files as text, one at a time: the file chosen in the list is read, and
    /// Save writes the text back to it.
    /// </summary>
    public partial class ConfigFileEditorView : UserControl
    {
        /// <summary>
        /// _Read and _Write are assigned in the constructor before any item is selected, because
        /// selecting an item can run the selection handler, which calls _Read.
        /// </summary>
        private readonly Func<string, string> _Read;
        private readonly Action<string, string> _Write;

        public ConfigFileEditorView(IEnumerable<string> files, Func<string, string> read, Action<string, string> write)
        {
            InitializeComponent();
            _Read = read;
            _Write = write;
            FilesComboBox.ItemsSource = files;
            FilesComboBox.SelectedIndex = 0;
        }

        /// <summary>Opens the editor in a dialog.</summary>
        public static void Show(string title, IEnumerable<string> files, Func<string, string> read, Action<string, string> write)
        {
            DialogService.ShowDialog(new ConfigFileEditorView(files, read, write), new WindowOptions { Title = title });
        }

        private void FilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection the box is cleared instead of read. The selected item is
                // itself the file name passed to _Read.
                ConfigTextBox.Text = FilesComboBox.SelectedItem == null ? string.Empty : _Read((string)FilesComboBox.SelectedItem);
            }
            catch (Exception ex)
            {
                // When the read fails, the text box keeps whatever it showed before.
                DialogService.ReportException("Failed to read configuration file", ex);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written while no file is chosen.
            if (FilesComboBox.SelectedItem == null) { return; }
            try
            {
                // Success is reported only when _Write returns without throwing.
                _Write((string)FilesComboBox.SelectedItem, ConfigTextBox.Text);
                DialogService.ReportSuccess("Configuration file has been saved");
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to save configuration file", ex);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
