/*
 * Binds the add-repository form to its view model and closes the hosting window when the model
 * asks to close.
 */
namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddNewRepositoryView.xaml
    /// </summary>
    public partial class AddNewRepositoryView : UserControl
    {
        private AddNewRepositoryViewModel ViewModel { get; }

        public AddNewRepositoryView(AddNewRepositoryViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // The null-conditional call skips closing when the control has no hosting window.
            this.ViewModel.CloseForm += () => Window.GetWindow(this)?.Close();
            this.DataContext = this.ViewModel;
            InitializeComponent();
        }
    }
}
