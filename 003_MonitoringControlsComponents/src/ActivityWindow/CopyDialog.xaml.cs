/*
 * Edits the name for a profile copy and keeps the source ProfileGridItem in Profile; the parent
 * must be a Window. OK closes only when the name is non-empty, ends with .profile and its base
 * passes IsValidFilename. Cancel empties the name, so empty text after closing marks a
 * cancellation.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace MonitoringControls.Components.ActivityWindow
{
    public partial class CopyDialog : UserControl
    {
        public ProfileGridItem Profile { get; set; }

        public CopyDialog() { InitializeComponent(); }
        public CopyDialog(string newName, ProfileGridItem profile)
        {
            InitializeComponent();
            NameDialog.Text = newName;
            Profile = profile;
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            NameDialog.Text = "";
            ((Window)(this.Parent)).Close();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(NameDialog.Text))
            {
                ErrorDialog.Text = "Profile name cannot be empty";
            }
            else if(!NameDialog.Text.EndsWith(".profile"))
            {
                ErrorDialog.Text = "Profile should have .profile extension";
            }
            else
            {
                // Replace removes every ".profile", not just the suffix, so "a.profile.profile" is
                // checked as "a".
                var tmp = SolmeNex.Core.Utils.IsValidFilename(NameDialog.Text.Replace(".profile",""));
                if (!String.IsNullOrEmpty(tmp))
                {
                    ErrorDialog.Text = "Profile name cannot contain any of the following characters: " + tmp;
                }
                else
                {
                    ((Window)(this.Parent)).Close();
                }
            }
        }
    }



}
