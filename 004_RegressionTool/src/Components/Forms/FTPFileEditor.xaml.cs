/*
 * Edits the FTP settings of a ConfigRecord. The constructor copies a given record's values into
 * the form's fields. The Apply handler checks that all four text fields are non-empty, then writes
 * every field back to that same record and closes the hosting window. Because the record is
 * changed in place, a caller that passed one sees the edits through its own reference.
 */
using System;
using System.Windows;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// Interaction logic for FTPFileEditor.xaml
    /// </summary>
    public partial class FTPFileEditor
    {
        /// <summary>
        /// Replaced by the constructor's argument when one is given, so Apply writes into the
        /// caller's record rather than this new one.
        /// </summary>
        private ConfigRecord configRecord = new ConfigRecord(DataFileType.FTP);

        /// <summary>
        /// Without a record, the fields keep their XAML defaults: empty text and unchecked boxes,
        /// and Apply fills a new FTP record.
        /// </summary>
        public FTPFileEditor(ConfigRecord configRecord = null)
        {
            InitializeComponent();
            if (configRecord != null)
            {
                this.configRecord = configRecord;
                IsSecureFtpCheckBox.IsChecked = configRecord.IsSecureFTP;
                TextBoxUser.Text = configRecord.User;
                TextBoxServer.Text = configRecord.Server;
                TextBoxPassword.Text = configRecord.Password;
                IsPasswordEncryptedCheckBox.IsChecked = configRecord.IsPasswordEncrypted;
                TextBoxPath.Text = configRecord.SourceFile;
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var validationFailed = false;
            // Collects a line for every empty field, so one dialog reports all failures at once
            // instead of only the first.
            var reasons = "Reasons:" + Environment.NewLine;

            if (string.IsNullOrEmpty(TextBoxPassword.Text))
            {
                reasons += "Password field can't be empty." + Environment.NewLine;
                validationFailed = true;
            }
            if (string.IsNullOrEmpty(TextBoxServer.Text))
            {
                reasons += "Server field can't be empty." + Environment.NewLine;
                validationFailed = true;
            }
            if (string.IsNullOrEmpty(TextBoxUser.Text))
            {
                reasons += "User field can't be empty." + Environment.NewLine;
                validationFailed = true;
            }
            if (string.IsNullOrEmpty(TextBoxPath.Text))
            {
                reasons += "Path field can't be empty." + Environment.NewLine;
                validationFailed = true;
            }

            // On failure the record stays untouched and the window stays open for correction.
            if (validationFailed)
                DialogService.ReportException("Validation failed", reasons, "");
            else
            {
                configRecord.IsSecureFTP = IsSecureFtpCheckBox.IsChecked.Value;
                configRecord.User = TextBoxUser.Text;
                configRecord.Server = TextBoxServer.Text;
                configRecord.Password = TextBoxPassword.Text;
                configRecord.IsPasswordEncrypted = IsPasswordEncryptedCheckBox.IsChecked.Value;
                configRecord.SourceFile = TextBoxPath.Text;
                // Runs only after every field has been written, so it works from the new values.
                configRecord.SetDisplayParameters();
                // Closes whatever window hosts this editor, ending the edit.
                Window.GetWindow(this).Close();
            }
        }
    }
}
