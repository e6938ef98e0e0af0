// Stand-in for the outside Ookii.Dialogs.Wpf library: its folder picker, shown here through the
// Windows Forms folder browser.
using System;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = string.Empty;
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>True when a folder was chosen; it is then in SelectedPath.</summary>
        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Description, RootFolder = RootFolder, SelectedPath = SelectedPath })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
