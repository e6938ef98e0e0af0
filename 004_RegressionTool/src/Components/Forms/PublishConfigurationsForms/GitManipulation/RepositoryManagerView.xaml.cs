/*
 * Hosts the repository manager UI. It binds to the given view model and closes the window that
 * contains it when the view model raises CloseForm; if it is not inside a window, nothing is
 * closed.
 */
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>
    /// Interaction logic for RepositoryManagerView.xaml
    /// </summary>
    public partial class RepositoryManagerView : UserControl
    {
        public RepositoryManagerViewModel ViewModel { get; }

        public RepositoryManagerView(RepositoryManagerViewModel viewModel)
        {
            ViewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings declared in XAML resolve
            // against the view model as soon as they are created.
            DataContext = ViewModel;
            ViewModel.CloseForm += () =>
            {
                System.Windows.Window.GetWindow(this)?.Close();
            };
            InitializeComponent();
        }
    }
}
