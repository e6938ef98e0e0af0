/*
 * Hosts an edit form for one destination entry. It sets a DestinationEntry_VM as the DataContext
 * and closes the hosting window when the view model raises CloseWindow.
 */
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Forms.DestinationManagerForms.ViewModels;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.DestinationManagerForms
{
    /// <summary>
    /// Interaction logic for EditDestinationEntryView.xaml
    /// </summary>
    public partial class EditDestinationEntryView : UserControl
    {
        /// <summary>
        /// Builds the view model from the object entry.Clone() returns rather than from the
        /// caller's entry instance.
        /// </summary>
        public EditDestinationEntryView(DestinationEntry entry) : this(new DestinationEntry_VM(entry.Clone() as DestinationEntry))
        {
        }

        public EditDestinationEntryView(DestinationEntry_VM viewModel)
        {
            // GetWindow returns null when the control is not inside a window, and the close
            // request is then skipped.
            viewModel.CloseWindow += () => System.Windows.Window.GetWindow(this)?.Close();
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
