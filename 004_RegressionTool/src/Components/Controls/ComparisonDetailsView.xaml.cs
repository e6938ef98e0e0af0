/*
 * Shows the model's comparison details in a grid and opens a dialog to edit them. The form gets
 * its own list built from the details, and the model is updated only when the form raises
 * SaveForm, with what the form returns.
 */
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TemplatedTestCase;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Controls
{
    /// <summary>Shows the comparison details of a compare phase; they are edited in the comparison details form.</summary>
    public partial class ComparisonDetailsView : UserControl
    {
        private readonly ComparisonDetailsModel _Model;

        public ComparisonDetailsView(ComparisonDetailsModel model)
        {
            InitializeComponent();
            _Model = model;
            DetailsGrid.ItemsSource = model.Details;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var form = new ComparisonDetailsForm(_Model.Details.ToList());
            // Nothing reaches the model unless the form saves.
            form.SaveForm += (s, args) => _Model.SetDetails(form.GetComparisonDetails());
            DialogService.ShowDialog(form, new WindowOptions { Title = "Comparison Details" });
        }
    }
}
