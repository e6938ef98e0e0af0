/*
 * Loads the GetDimensions monitor query and shows its rows in a grid whose columns come from the
 * result. InitData sends the request asynchronously. The callback either shows the error, or turns
 * the answer's row elements into a DataTable through DataStorage.FillTable and binds the grid to
 * that table's view.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using MonitoringControls.Communications;
using MonitoringControls.Data;

namespace MonitoringControls.Components.DimensionsControl
{
    /// <summary>
    /// The Dimensions tab: the rows of the GetDimensions monitor query, one column a field.
    /// </summary>
    public partial class DimensionsView : UserControl
    {
        /// <summary>
        /// Builds its own RequestManager instead of taking one from outside.
        /// </summary>
        readonly IRequestManager requestManager = new RequestManager();

        public DimensionsView()
        {
            InitializeComponent();
        }

        public void InitData()
        {
            requestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateMonitorAPIRequestText(new[] { "GetDimensions" }, ""), "", "Loading dimensions", (res, ok) =>
            {
                errorBox.Visibility = ok ? Visibility.Collapsed : Visibility.Visible;
                errorBox.Text = ok ? "" : res;
                if (!ok) return;
                DataTable table = new DataTable("rows");
                DataStorage.FillTable(table, XDocument.Parse(res).Descendants("row"));
                columns.Columns.Clear();
                // Columns are rebuilt on each load, so a new set of fields replaces the old one; a
                // column "X" binds through the row indexer as "[X]".
                foreach (DataColumn c in table.Columns)
                    columns.Columns.Add(new GridViewColumn { Header = c.ColumnName, DisplayMemberBinding = new Binding("[" + c.ColumnName + "]") });
                dataGrid.ItemsSource = table.DefaultView;
            }, "dbResponse");
        }
    }
}
