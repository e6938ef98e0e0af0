using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RegressionTool.Components.Workbench
{
    /// <summary>The XML format: the elements are the paths of the values of a sample record.</summary>
    public class XMLDatasetForm : DatasetFormBase
    {
        protected override IEnumerable<KeyValuePair<string, string>> ReadSample()
        {
            return LeafValues(XDocument.Parse(XmlViewer.Text).Root, string.Empty);
        }

        /// <summary>Each element without child elements, by its path below the root, such as "trade/amount".</summary>
        protected static IEnumerable<KeyValuePair<string, string>> LeafValues(XElement root, string rootPath)
        {
            return root.Descendants().Where(x => !x.HasElements)
                .Select(x => new KeyValuePair<string, string>(rootPath + string.Join("/", x.AncestorsAndSelf().TakeWhile(a => a != root).Reverse().Select(a => a.Name.LocalName)), x.Value))
                .GroupBy(x => x.Key).Select(x => x.First());
        }
    }
}
