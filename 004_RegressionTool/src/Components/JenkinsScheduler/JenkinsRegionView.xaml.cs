using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>The address and login of a region the Jenkins plugin server runs test plans on.</summary>
    public partial class JenkinsRegionView : UserControl
    {
        public JenkinsRegionView() : this(new RegionItem())
        {
        }

        public JenkinsRegionView(RegionItem_VM region) : this(region.Model)
        {
        }

        private JenkinsRegionView(RegionItem region)
        {
            DataContext = region;
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
