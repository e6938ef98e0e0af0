using System.Windows.Controls;

namespace MonitoringControls.Components.Dashboard
{
    /// <summary>
    /// The pie of the process totals of the monitoring screen, one slice a status.
    /// </summary>
    public partial class DashBoard : UserControl
    {
        public DashBoard()
        {
            InitializeComponent();
        }

        public void SetTotallStatistic(int success, int failed, int noData, int nack, int active)
        {
            piePlotter.SetData(AssetClass.ConstructTestData(failed, success, active, noData, nack));
        }
    }
}
