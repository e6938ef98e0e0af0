using System.Windows.Controls;

namespace RegressionTool.Components.NotificationForms
{
    /// <summary>The Notifications tab of the region window.</summary>
    public partial class NotificationsView : UserControl
    {
        public NotificationsView(Notification_VM viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
