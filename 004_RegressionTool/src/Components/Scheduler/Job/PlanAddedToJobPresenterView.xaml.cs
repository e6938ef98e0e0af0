/*
 * WPF code-behind whose three constructors all lead to the view-model constructor, which keeps the
 * view model and sets it as the data context before loading the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Scheduler.Job
{
    public partial class PlanAddedToJobPresenterView : UserControl
    {
        public PlanAddedToJobPresenter_VM ViewModel { get; }

        public PlanAddedToJobPresenterView() : this(new PlanAddedToJobPresenter_VM())
        {

        }
        public PlanAddedToJobPresenterView(PlanAddedToJobPresenter model) : this(new PlanAddedToJobPresenter_VM(model))
        {
        }
        public bool RequireLoading { get; set; } = true;
        public PlanAddedToJobPresenterView(PlanAddedToJobPresenter_VM viewModel)
        {
            ViewModel = viewModel;
            // Set before InitializeComponent so bindings made while the XAML loads already resolve
            // against the view model.
            this.DataContext = ViewModel;
            InitializeComponent();
        }

    }
}
