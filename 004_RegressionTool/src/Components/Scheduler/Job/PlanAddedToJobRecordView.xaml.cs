/*
 * WPF code-behind that hooks the view model's Close event to close the hosting window, sets the
 * view model as data context, and refreshes jobs before loading the XAML.
 */
using RegressionTool.Components.Controls.CustomComboBox;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Scheduler.Job
{
    public partial class PlanAddedToJobRecordView : UserControl
    {
        public PlanAddedToJob_VM ViewModel { get; }

        public PlanAddedToJobRecordView() : this(new PlanAddedToJob_VM())
        {

        }
        public PlanAddedToJobRecordView(PlanAddedToJob_VM viewModel)
        {
            ViewModel = viewModel;
            ViewModel.Close += () =>
            {
                // GetWindow returns null when the control is not hosted in a window, so Close then
                // does nothing.
                var window = Window.GetWindow(this);
                window?.Close();
            };
            this.DataContext = viewModel;
            ViewModel.RefreshJobs();
            this.InitializeComponent();

        }

    }
}
