/*
 * A WPF user control shows copies of workflow items for review before export and passes the
 * resulting list back through the Apply_Click callback. The static ShowDialog skips the dialog
 * when no item is enabled. Otherwise it builds the control with enabled items first, hosts it
 * through DialogService, and records the list handed to Apply_Click. The Apply and Cancel buttons
 * invoke their callbacks and then close the hosting window.
 */
namespace RegressionTool.Components.Forms
{
    using Components.Helpers;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExportWorkflowsDialog.xaml
    /// </summary>
    public partial class ExportWorkflowsDialog : UserControl, INotifyPropertyChanged
    {
        private List<WorkflowItem> _Workflows;

        public Action<List<WorkflowItem>> Apply_Click;

        public Action Cancel_Click;

        public ExportWorkflowsDialog()
        {
            // Set before InitializeComponent because this property's setter raises no change
            // notification.
            this.ButtonsPanel_Visibility = Visibility.Collapsed;
            this.InitializeComponent();
        }

        public ExportWorkflowsDialog(IEnumerable<WorkflowItem> workflows)
        {
            // Workflows is assigned before InitializeComponent, so it already holds the list of
            // clones when the view is built.
            this.Workflows = workflows.Select(x => x.Clone()).ToList();
            this.InitializeComponent();
        }
        #region Properties ==========================================================================

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only replacing the whole list raises PropertyChanged; adding or editing items inside it
        /// does not.
        /// </summary>
        public List<WorkflowItem> Workflows { get { return _Workflows; } set { _Workflows = value; this.NotifyPropertyChanged(nameof(Workflows)); } }

        public Visibility ButtonsPanel_Visibility { get => _ButtonsPanel_Visibility; set => _ButtonsPanel_Visibility = value; }
        private Visibility _ButtonsPanel_Visibility = Visibility.Visible;
        #endregion Properties =======================================================================


        #region Events ==============================================================================

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The callback receives the dialog's own list, the same one the view works on.
            this.Apply_Click?.Invoke(this.Workflows);
            Window.GetWindow(this).Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel_Click?.Invoke();
            Window.GetWindow(this).Close();
        }

        #endregion Events ===========================================================================

        public static bool ShowDialog(IEnumerable<WorkflowItem> workflowItems, out List<WorkflowItem> appliedItems)
        {
            // All is true for an empty input too, so an empty sequence returns true with an empty
            // list and no dialog.
            if (workflowItems.All(x => !x.IsEnabled))
            {
                appliedItems = workflowItems.ToList();
                return true;
            }

            bool isApply = false;
            var result = new List<WorkflowItem>();
            // Descending order on a bool puts true first, and OrderByDescending is stable, so
            // enabled items lead in their original order.
            ExportWorkflowsDialog dialog = new ExportWorkflowsDialog(workflowItems.OrderByDescending(x => x.IsEnabled));
            WindowOptions options = new WindowOptions()
            {
                Title = "Export Workflows Dialog",
                ResizeMode = ResizeMode.CanResize,
                StartupLocation = WindowStartupLocation.CenterScreen,
                Height = 0.5,
                Width = 0.3,
                MinWidth = 300,
                MinHeight = 300
            };
            // The handler writes to the method's locals, and those values are read after
            // DialogService.ShowDialog returns.
            dialog.Apply_Click += (items) =>
            {
                result = items;
                isApply = true;
            };
            Helpers.DialogService.ShowDialog(dialog, options);
            // If Apply was never pressed, this is the empty list created above and the method
            // returns false.
            appliedItems = result;
            return isApply;
        }
    }
}
