/*
 * Keeps ViewModel in step with whatever DataContext the control receives, and sets it to null when
 * the new context is not a TpExternalInterface_VM. The handler is attached before
 * InitializeComponent, so a context set during loading is still caught.
 */
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.ParametersOverrideForms
{
    /// <summary>
    /// Interaction logic for TpExternalInterfaceView.xaml
    /// </summary>
    public partial class TpExternalInterfaceView : UserControl
    {
        #region Properties

        public TpExternalInterface_VM ViewModel { get; set; }

        #endregion

        #region Constructors

        public TpExternalInterfaceView()
        {
            DataContextChanged += (s, e) => ViewModel = (e.NewValue as TpExternalInterface_VM);
            InitializeComponent();
        }

        #endregion
    }
}
