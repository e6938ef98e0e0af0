using System.Windows.Controls;

namespace MonitoringControls.Components.Dashboard.PieChart
{
    /// <summary>
    /// The legend of the pie: one line an AssetClass, with its colour; selecting a line selects its slice.
    /// </summary>
    public partial class Legend : UserControl
    {
        public Legend()
        {
            InitializeComponent();
        }
    }
}
