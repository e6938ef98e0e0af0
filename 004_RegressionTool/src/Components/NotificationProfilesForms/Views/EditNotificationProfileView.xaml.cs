using System.Windows;
using System.Windows.Controls;
using RegressionTool.Components.NotificationProfilesForms.ViewModels;

namespace RegressionTool.Components.NotificationProfilesForms
{
    /// <summary>The form that edits a notification profile: its description and its entries.</summary>
    public partial class EditNotificationProfileView : UserControl
    {
        /// <summary>Offers applying the profile as an ad-hoc one, used by one run only.</summary>
        public bool ShowIsAdhoc
        {
            get { return AdhocButton.Visibility == Visibility.Visible; }
            set { AdhocButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public EditNotificationProfileView(NotificationProfile_VM viewModel)
        {
            InitializeComponent();
            viewModel.Close = () => Window.GetWindow(this)?.Close();
            DataContext = viewModel;
        }
    }

    /// <summary>The profile form as the schedulers open it, where the profile can be kept ad hoc.</summary>
    public class AdhocProfileView : EditNotificationProfileView
    {
        public AdhocProfileView(NotificationProfile_VM viewModel) : base(viewModel)
        {
            ShowIsAdhoc = true;
        }
    }
}
