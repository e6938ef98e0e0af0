using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;

namespace RegressionTool.Components.Forms.DataFiles
{
    /// <summary>
    /// The XML of a file to generate as a grid: one row per element without child elements, by its
    /// path, whose value can be filled in. GetData gives the XML with the values entered.
    /// </summary>
    public class XSDGridForGeneratePanel : UserControl
    {
        public class Row
        {
            private readonly XElement element;

            public Row(XElement element, string path)
            {
                this.element = element;
                Path = path;
            }

            public string Path { get; }

            public string Value
            {
                get { return element.Value; }
                set { element.Value = value ?? string.Empty; }
            }
        }

        private XDocument document;
        private readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };

        public XSDGridForGeneratePanel()
        {
            grid.Columns.Add(new DataGridTextColumn { Header = "Element", Binding = new Binding(nameof(Row.Path)), IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = "Value", Binding = new Binding(nameof(Row.Value)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            Content = grid;
        }

        /// <summary>Shows the leaf elements of the document, their paths led by rootPath; the sample flag is not used by this panel.</summary>
        public void ComposeByXML(XDocument document, string rootPath, bool showSample)
        {
            this.document = document;
            grid.ItemsSource = document.Root.DescendantsAndSelf().Where(x => !x.HasElements)
                .Select(x => new Row(x, rootPath + string.Join("/", x.AncestorsAndSelf().Reverse().Select(a => a.Name.LocalName))))
                .ToList();
        }

        /// <summary>The composed XML with the values entered; null before anything was composed.</summary>
        public XmlDocument GetData()
        {
            if (document == null)
                return null;
            var xml = new XmlDocument();
            xml.LoadXml(document.ToString());
            return xml;
        }
    }
}
