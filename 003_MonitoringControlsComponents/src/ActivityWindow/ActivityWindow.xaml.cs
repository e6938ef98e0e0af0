using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MonitoringControls.Data;

namespace MonitoringControls.Components.ActivityWindow
{
    /// <summary>
    /// The Events tab: the profiles of the server's profile folder.
    /// </summary>
    public partial class ActivityWindow : UserControl
    {
        public const string ProfilesFolder = "/profile/workflows/";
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
                errorBox.Visibility = ok ? Visibility.Collapsed : Visibility.Visible;
                errorBox.Text = ok ? "" : res;
                gridItems.Clear();
                if (ok)
                    foreach (string line in res.Split('\n').Select(x => x.Trim()).Where(x => x != ""))
                        gridItems.Add(new ProfileGridItem { Name = line, Folder = ProfilesFolder });
            }, "string");
        }
    }
}
