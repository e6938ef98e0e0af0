/*
 * Lets a dialog edit copies of the given tolerance records; the Apply button hands the copied list
 * to the Apply_Click callback and closes the hosting window, while the Close button closes it
 * without passing anything on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RegressionTool.Editors.PerformanceTestCase
{
    /// <summary>
    /// Interaction logic for PerformanceBaselineForm.xaml
    /// </summary>
    public partial class PerformanceBaselineForm : UserControl
    {
        public PerformanceBaselineForm(IEnumerable<ToleranceRecord> toleranceRecords)
        {
            Records= new List<ToleranceRecord>();
            foreach (var t in toleranceRecords)
            {
                // Copying keeps edits away from the caller's records until Apply hands the list
                // over.
                Records.Add(new ToleranceRecord(t));
            }
            InitializeComponent();
        }

        public List<ToleranceRecord> Records { get; set; }
        public Action<List<ToleranceRecord>> Apply_Click;

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Apply_Click?.Invoke(Records);
            var wnd = Window.GetWindow(this);
            wnd.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var wnd = Window.GetWindow(this);
            wnd.Close();
        }
    }
}
