using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.JenkinsScheduler
{
    /// <summary>The form that adds or edits one Jenkins schedule.</summary>
    public partial class JenkinsSchedulerItemView : UserControl
    {
        public JenkinsSchedulerItemView(JenkinsSchedulerItem_VM viewModel)
        {
            viewModel.Close = () => Window.GetWindow(this)?.Close();
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
