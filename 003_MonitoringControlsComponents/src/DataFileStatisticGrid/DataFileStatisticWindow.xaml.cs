/*
 * Hosts the data file statistic grid in a user control whose layout comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.DataFileStatisticGrid
{
    /// <summary>
    /// Interaction logic for DataFileStatisticWindow.xaml
    /// </summary>
    public partial class DataFileStatisticWindow : UserControl
    {
        public DataFileStatisticWindow()
        {
            // Builds the controls declared in the XAML, so elements named there stay null until
            // this call returns.
            InitializeComponent();
        }

        private void dataFileStatisticGrid_SelectionChanged(object sender, DataFileStatisticGrid.DataFileStatisticGridEventArgs e)
        {
            
        }
    }
}
