/*
 * Shows one source mapping row, made of an extract source name, a load source name and a
 * history-table flag, filled from a SourceMapValues. The row can remove itself from its parent
 * panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.SetupControls.SpokeControls
{
    /// <summary>
    /// Логика взаимодействия для SourceMappingItem.xaml
    /// </summary>
    public partial class SourceMappingItem : UserControl
    {
        public SourceMappingItem(SourceMapValues sourceMap)
        {
            InitializeComponent();
            // A null sourceMap leaves all three fields untouched.
            if (sourceMap != null)
            {
                ExtractSourseName_tb.Text = sourceMap.extractSourseName;
                LoadSourceName_tb.Text = sourceMap.loadSourceName;
                loadInHistoryTable_ChB.IsChecked = sourceMap.loadInHistory;
            }
        }

        private void RemoveSourceMappingItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Removal works only when the direct parent is a StackPanel; in any other container
            // the click does nothing.
            if (this.Parent != null && this.Parent is StackPanel)
            {
                (this.Parent as StackPanel).Children.Remove(this);
            }
        }
    }


    public class SourceMapValues
    {
        public bool loadInHistory { get; set; }
        public string loadSourceName { get; set; }
        public string extractSourseName { get; set; }
    }
}
