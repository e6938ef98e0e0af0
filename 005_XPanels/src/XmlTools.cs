using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using XSpreadSheet.Tests;

namespace XPanels
{
    public static class XmlTools
    {
        /// <summary>
        /// The xsd:element particles under x (through sequence, choice, all, groups of content and
        /// extensions), without entering the elements themselves.
        /// </summary>
        public static IEnumerable<XElement> getXElements(XElement x)
        {
            if (x == null) yield break;
            foreach (XElement child in x.Elements())
            {
                if (child.Name.LocalName == "element") yield return child;
                else if (child.Name.LocalName != "annotation" && child.Name.LocalName != "attribute")
                    foreach (XElement e in getXElements(child)) yield return e;
            }
        }

        /// <summary>
        /// The complexType of the looked-up panel: the type named label (else the panel named in the
        /// lookup link) in the panel schema, else the global one in the schemas of nsUri.
        /// </summary>
        public static XElement getBaseComplexTypeFromLookedUp(string xml, string panelLookup, XmlSchemaSet schemaSet, string nsUri, string label)
        {
            if (string.IsNullOrEmpty(label) && !string.IsNullOrEmpty(panelLookup) && panelLookup.Split(':').Length > 1) label = panelLookup.Split(':')[1];
            XElement type = string.IsNullOrEmpty(xml) ? null : XMLPanel.xsdDefinition(XMLPanel.parseSchema(xml), "complexType", label);
            if (type != null || schemaSet == null) return type;
            foreach (XmlSchema schema in schemaSet.Schemas(nsUri))
            {
                StringWriter w = new StringWriter();
                schema.Write(w);
                type = XMLPanel.xsdDefinition(XDocument.Parse(w.ToString()), "complexType", label);
                if (type != null) return type;
            }
            return null;
        }
    }
}
