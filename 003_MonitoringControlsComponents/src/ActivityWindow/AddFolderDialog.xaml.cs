/*
 * Collects a folder name in a control whose parent must be a Window. OK closes the window only for
 * a non-empty name that IsValidFilename accepts; otherwise it shows the reason and stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace MonitoringControls.Components.ActivityWindow
{
    public partial class AddFolderDialog : UserControl
    {
        public AddFolderDialog() { InitializeComponent(); }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the text empty, which OK never does, so empty text after closing marks
            // a cancelled dialog.
            FolderDialog.Text = "";
            ((Window)(this.Parent)).Close();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(FolderDialog.Text))
            {
                ErrorDialog.Text = "Folder name cannot be empty";
            }
            else
            {

                var tmp = SolmeNex.Core.Utils.IsValidFilename(FolderDialog.Text);
                if (!String.IsNullOrEmpty(tmp))
                {
                    ErrorDialog.Text = "Folder name cannot contain any of the following characters: " + tmp;
                }
                else
                {
                    ((Window)(this.Parent)).Close();
                }
            }
        }
    }



}
