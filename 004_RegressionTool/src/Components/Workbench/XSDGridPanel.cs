using System.Xml.Linq;

namespace RegressionTool.Components.Workbench
{
    /// <summary>The preview of a WelriLor dataset: the elements of the panel's XML, with their data types.</summary>
    public class XSDGridPanel : XMLDatasetForm
    {
        /// <summary>Shows the leaf elements of the document, named by their paths below the root (after <paramref name="rootPath"/>); with <paramref name="showSample"/> the XML is shown too.</summary>
        public void ComposeByXML(XDocument document, string rootPath, bool showSample)
        {
            XmlViewer.Text = showSample ? document.ToString() : string.Empty;
            XmlViewer.Visibility = showSample ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Elements.Clear();
            int index = 0;
            foreach (var element in LeafValues(document.Root, rootPath))
                Elements.Add(new ElementInfo(DataTypeEnum.CHARACTER, element.Key, element.Value, false, index++));
        }
    }
}
