/*
 * Lists the profile files of ProfilesFolder on the server and opens one on double-click. InitData
 * asks for the listing asynchronously and refills gridItems, which the grid is bound to. The
 * double-click downloads the profile synchronously and shows one of two dialogs, chosen by the
 * content. SetRequestManager must be called before either one, since both go through
 * requestManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MonitoringControls.Components.ProfileControl;
using MonitoringControls.Data;

namespace MonitoringControls.Components.ActivityWindow
{
    /// <summary>
    /// The Events tab: the profiles of the server's profile folder.
    /// </summary>
    public partial class ActivityWindow : UserControl
    {
        /// <summary>
        /// Ends with "/" because a row's full path is Folder + Name.
        /// </summary>
        public const string ProfilesFolder = "/profile/workflows/";
        /// <summary>
        /// Bound to the grid once in the constructor; InitData only clears and refills it.
        /// </summary>
        public ObservableCollection<ProfileGridItem> gridItems = new ObservableCollection<ProfileGridItem>();
        IRequestManager requestManager;

        public ActivityWindow()
        {
            InitializeComponent();
            profilesGrid.ItemsSource = gridItems;
        }

        public void SetRequestManager(IRequestManager manager)
        {
            requestManager = manager;
        }

        /// <summary>Lists the folder again; the answer has one file a line.</summary>
        public void InitData()
        {
            string error;
            requestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateListFilesRequestText(ProfilesFolder, out error, "", true), ProfilesFolder, "ListFiles", (res, ok) =>
            {
                // On failure, res holds the error text and the list is left empty.
                errorBox.Visibility = ok ? Visibility.Collapsed : Visibility.Visible;
                errorBox.Text = ok ? "" : res;
                gridItems.Clear();
                // Each non-empty trimmed line becomes one row, so "p1\r\np2" gives two rows.
                if (ok)
                    foreach (string line in res.Split('\n').Select(x => x.Trim()).Where(x => x != ""))
                        gridItems.Add(new ProfileGridItem { Name = line, Folder = ProfilesFolder });
            }, "string");
        }

        /// <summary>
        /// Opens the profile double-clicked: a run wizard profile ("120::...") in AdvancedProfileDialog,
        /// any other in ProfilePreviewControl with its parameters. A profile saved there is listed again.
        /// </summary>
        private void profilesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProfileGridItem item = profilesGrid.SelectedItem as ProfileGridItem;
            if (item == null)
                return;
            string error;
            // Downloaded synchronously from Folder + Name; any error text other than "" is shown
            // and stops here.
            string content = requestManager.WSRequest(MonitoringRequestDefinitions.GenerateDownloadRequestText(item.Folder, item.Name), item.Folder + item.Name, "Download profile", out error);
            errorBox.Visibility = error == "" ? Visibility.Collapsed : Visibility.Visible;
            errorBox.Text = error;
            if (error != "")
                return;
            if (content.StartsWith("120::"))
            {
                // Shown modally, owned by this window; unlike the preview, nothing is listed again
                // afterwards.
                new Window { Title = item.Name, Owner = Window.GetWindow(this), Content = new AdvancedProfileDialog(item.Name, content) }.ShowDialog();
                return;
            }
            ProfilePreviewControl preview = new ProfilePreviewControl { Owner = Window.GetWindow(this) };
            preview.SetProfile(item.Name);
            // The profile's "PROFILEFOLDER:folder" record, which the preview writes back on save.
            preview.SetProfileFolder(content.Split('!').Select(r => r.Split(':')).Where(p => p.Length == 2 && p[0] == "PROFILEFOLDER").Select(p => p[1]).FirstOrDefault() ?? "");
            // Every tag-value pair of the profile becomes a form parameter, copied into a new
            // dictionary.
            preview.sv_form.setParams(new Dictionary<string, string>(SolmeNex.Core.Utils.ParseTagValueParams(content)));
            // After a save, the grid is filled again from the server.
            preview.OnProfileUpdated += (s, args) => InitData();
            preview.ShowDialog();
        }
    }
}
