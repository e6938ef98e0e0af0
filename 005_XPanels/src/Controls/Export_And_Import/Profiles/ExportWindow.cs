using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using XPanels.Controls.ExcelArea;

namespace XPanels.Controls.Export_and_Import.Profiles
{
    /// <summary>
    /// Exports the loaded panel to an Excel file: all its rows for "Extensions", the rows mapped
    /// to the database for "Profiles".
    /// </summary>
    public class ExportWindow : UserControl
    {
        readonly ExportType type;
        readonly TextBox path = new TextBox();
        readonly CheckBox openNow = new CheckBox { Content = "Open after export", IsChecked = true, Margin = new Thickness(0, 5, 0, 0) };

        public ExportWindow(string kind)
        {
            type = kind == "Profiles" ? ExportType.PROFILE : ExportType.EXTENSION;
            StackPanel panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(new TextBlock { Text = "Excel file" });
            DockPanel file = new DockPanel();
            Button browse = new Button { Content = "...", Width = 30 };
            browse.Click += (s, e) =>
            {
                SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = path.Text };
                if (dialog.ShowDialog() == true) path.Text = dialog.FileName;
            };
            DockPanel.SetDock(browse, Dock.Right);
            file.Children.Add(browse);
            file.Children.Add(path);
            panel.Children.Add(file);
            panel.Children.Add(openNow);
            Button export = new Button { Content = "Export", Width = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            export.Click += (s, e) => Export();
            panel.Children.Add(export);
            Content = panel;
        }

        void Export()
        {
            MainWindow main = (MainWindow)Window.GetWindow(this);
            PanelWorker worker = main.panelWorker;
            if (string.IsNullOrEmpty(worker.data))
            {
                MessageBox.Show("Open a panel first.", "Export to Excel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            worker.BuildPanel(false);
            // The workbook is always .xlsx, and the worker takes only such a name for a file.
            string file = path.Text.Trim();
            if (file.Length > 0 && !file.EndsWith(".xlsx", System.StringComparison.OrdinalIgnoreCase)) file += ".xlsx";
            if (ExcelDefiner.TryCreateExcel(PriorityForOpen.NEW, type))
                ExcelDefiner.TryFillRangeForExcel(type == ExportType.PROFILE ? worker.FiltredGridByDBMapping() : worker.grid, worker.name, worker.transactionType, file, openNow.IsChecked == true);
            else
                ExcelDefiner.TryVisibleExcel();
            main.subWindow.Close();
        }
    }
}
