using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RegressionTool.Components.JIRAJenkinsDashboard
{
    /// <summary>
    /// The CI dashboard tab: the commits of a Jenkins job's build against the JIRA issues and test
    /// cases their junit reports name.
    /// </summary>
    public partial class CI_Dashboard : UserControl
    {
        public CI_DashboardModel Model { get; private set; }

        public CI_Dashboard(Jenkins_User user, List<string> availableJobs)
        {
            Model = new CI_DashboardModel(user, availableJobs);
            DataContext = Model;
            InitializeComponent();
        }

        private void ChangeUser_Click(object sender, RoutedEventArgs e)
        {
            Model.ChangeUser();
        }

        /// <summary>Opens the JIRA issue or test case link in the default browser.</summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
