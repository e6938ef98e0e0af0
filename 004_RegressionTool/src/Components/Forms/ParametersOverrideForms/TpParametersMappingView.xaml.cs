/*
 * Hosts the mapping dialog's content. The given view model becomes the DataContext before the XAML
 * loads, and the view closes whichever window contains it when that view model raises Close.
 */
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>
    /// Interaction logic for TpParametersMappingView.xaml
    /// </summary>
    public partial class TpParametersMappingView : UserControl
    {
        #region Properties

        public TpParametersMapping_VM ViewModel { get; }

        #endregion

        #region Constructors

        public TpParametersMappingView(TpParametersMapping_VM viewModel)
        {
            ViewModel = viewModel;
            ViewModel.Close += () => Window.GetWindow(this)?.Close();

            DataContext = ViewModel;
            InitializeComponent();
        }

        #endregion
    }
}
