using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.CompareReleases
{
    /// <summary>
    /// Compares two releases, each an exported package (.rt) or any zip archive: both are unpacked
    /// into the Left and Right compare-releases temp folders and every file is listed that exists
    /// on one side only or whose bytes differ.
    /// </summary>
    public partial class CompareReleasesView : UserControl
    {
        public CompareReleasesView()
        {
            InitializeComponent();
        }

        public static void ShowDialog()
        {
            DialogService.ShowDialog(new CompareReleasesView(), new WindowOptions { Title = "Compare Releases" });
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "RT Package (*.rt)|*.rt|Zip archive (*.zip)|*.zip|All Files (*.*)|*.*" };
            // A button whose Tag is "Left" fills the left box; any other tag fills the right one.
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                ((string)(sender as Button).Tag == "Left" ? LeftPathTextBox : RightPathTextBox).Text = dialog.FileName;
            }
        }

        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both folders are emptied and re-extracted on every compare, so files from an
                // earlier compare never mix in.
                string left = Unpack(LeftPathTextBox.Text, GlobalConfigs.TempCompareReleasesLeftFolder);
                string right = Unpack(RightPathTextBox.Text, GlobalConfigs.TempCompareReleasesRightFolder);
                // This makes paths relative to the folder, and the +1 drops the separator. For
                // example, "C:\t\Left\a\b.xml" under "C:\t\Left" becomes "a\b.xml". It relies on
                // Unpack returning a full path with no trailing separator.
                var leftFiles = Directory.GetFiles(left, "*", SearchOption.AllDirectories).Select(x => x.Substring(left.Length + 1));
                var rightFiles = Directory.GetFiles(right, "*", SearchOption.AllDirectories).Select(x => x.Substring(right.Length + 1));
                // The union ignores case, so "A.xml" and "a.xml" are listed once. Files with equal
                // bytes get a null status and are filtered out. Both files are read whole into
                // memory.
                DifferencesGrid.ItemsSource = leftFiles.Union(rightFiles, StringComparer.OrdinalIgnoreCase).OrderBy(x => x)
                    .Select(x => new
                    {
                        File = x,
                        Status = !File.Exists(Path.Combine(right, x)) ? "Left only"
                            : !File.Exists(Path.Combine(left, x)) ? "Right only"
                            : File.ReadAllBytes(Path.Combine(left, x)).SequenceEqual(File.ReadAllBytes(Path.Combine(right, x))) ? null : "Different"
                    })
                    .Where(x => x.Status != null).ToList();
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to compare releases", ex);
            }
        }

        /// <summary>Empties the folder and unpacks the archive into it.</summary>
        private static string Unpack(string archive, string folder)
        {
            // The folder is deleted recursively, so everything in it is lost.
            if (Directory.Exists(folder)) { Directory.Delete(folder, true); }
            Directory.CreateDirectory(folder);
            using (var zip = ZipFile.Read(archive))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
            // The full path is returned without a trailing separator, so callers can strip exactly
            // Length + 1 characters.
            return new DirectoryInfo(folder).FullName.TrimEnd('\\', '/');
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
