using RegressionTool.Components.Controls.Forms;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// Edits the SQL record of an SQL step: the connection it runs on (Server), the request (SourceFile) and the file
    /// the result is written to (TargetFileName). The record changes only on Apply.
    /// </summary>
    public partial class SQLRequestEditorForm : UserControl
    {
        private readonly ConfigRecord _Record;

        public SQLRequestEditorForm(ConfigRecord record)
        {
            InitializeComponent();
            _Record = record;
            ConnectionBox.Text = record.Server;
            RequestBox.Text = record.SourceFile;
            TargetFileBox.Text = record.TargetFileName;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            _Record.Server = ConnectionBox.Text;
            _Record.SourceFile = RequestBox.Text;
            _Record.TargetFileName = TargetFileBox.Text;
            _Record.SetDisplayParameters();
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
