using MonitoringControls.Data;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.FileStatisticsGrid
{
    /// <summary>
    /// Interaction logic for FileStatisticsWindow.xaml
    /// </summary>
    public partial class FileStatisticsWindow : UserControl
    {
        public FileStatisticsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get file statistic grid
        /// </summary>
        /// <returns></returns>
        public FileStatisticsGrid GetDataFileGrid()
        {
            return this.dataFileStatisticGrid;
        }

        /// <summary>
        /// Set DataStorage class
        /// </summary>
        /// <param name="storage"></param>
        public void SetDataStorage(DataStorage storage)
        {
            // The window keeps no storage of its own; it hands it straight to the grid declared in
            // the XAML, which callers can also reach through GetDataFileGrid.
            this.dataFileStatisticGrid.SetDataStorage(storage);
        }
    }
}
