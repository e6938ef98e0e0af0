using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XSpreadSheet.Tests
{
    /// <summary>
    /// XSD panels: rows of name, type, DB mapping and description read from an XML Schema (a whole
    /// schema, or a fragment of top-level definitions). Schema elements are matched by local name,
    /// so any prefix binding works.
    /// </summary>
    public partial class XMLPanel
    {
        /// <summary>
        /// Column of each part of an XSD panel row. XPanels swaps COL_FIELDS and COL_HEADERS for its
        /// profile view, where COL_FIELDS holds the check box.
        /// </summary>
        public static int COL_HEADERS = 0, COL_FIELDS = 1, COL_DB = 2, COL_DESCRIPTION = 3;

        public static XNamespace ns = "http://www.w3.org/2001/XMLSchema";

        const string DB_SOURCE = "http://www.elderen.com/2011/WelriLor-2-0/DB";

        public NodeElement getRootElement()
        {
            return rootElement;
        }

        /// <summary>
        /// COMPLEX data is a panel schema: the complexType named after the panel (no rows when it
        /// has none) with its base types. In a profile the field column is left empty for the check box
        /// and the description column carries the DB mapping. Other types go to the XML reader.
        /// </summary>
        public List<List<DataCell>> getPanel(string data, string path, PanelDataTypes dataType, bool isNeedBuildAttributesAsItems, bool isProfile, string name)
        {
            if (dataType != PanelDataTypes.COMPLEX) return getPanel(data, path, dataType, isNeedBuildAttributesAsItems);
            return getXSDRows(name, data, path, name, true, isProfile, false);
        }

        /// <summary>
        /// Rows of an extension: the complexType "[Name]Ext" with its model groups (depth 1) and
        /// fields (depth 2). A row holds the name (its XSD type in Tag), the DB mapping twice (read
        /// as row[1] by Imports, as row[2] by the extension grid) and the description.
        /// </summary>
        public List<List<DataCell>> getXSDPanel(string name, string data, string path, PanelDataTypes dataType)
        {
            return getXSDRows(name, data, path, name + "Ext", false, false, true);
        }

        /// <summary>
        /// Rows of a base-object extension: the complexType "[Name]" without its base type.
        /// </summary>
        public List<List<DataCell>> getXSDBasePanel(string name, string data, string path, PanelDataTypes dataType)
        {
            return getXSDRows(name, data, path, name, false, false, true);
        }

        private List<List<DataCell>> getXSDRows(string name, string data, string path, string typeName, bool withBase, bool isProfile, bool isExtension)
        {
            XDocument doc = document = parseSchema(data);
            XElement type = xsdDefinition(doc, "complexType", typeName);
            var rows = new List<List<DataCell>>();
            rootElement = new NodeElement { Name = name, label = (string)type?.Attribute("name"), Path = path, IsRoot = true, Type = NodeElement.NodeType.xContainer };
            var children = new List<NodeElement>();
            if (type != null) addXSDRows(doc, type, 1, path, withBase, isProfile, isExtension, rows, children, new HashSet<XElement>());
            rootElement.children = children.ToArray();
            return rows;
        }

        /// <summary>
        /// A whole document, or a fragment of definitions wrapped in an xsd:schema root.
        /// </summary>
        public static XDocument parseSchema(string data)
        {
            try { return XDocument.Parse(data); }
            catch (XmlException) { return XDocument.Parse("<xsd:schema xmlns:xsd=\"" + ns.NamespaceName + "\">" + data + "</xsd:schema>"); }
        }

        /// <summary>
        /// The definition of the kind (complexType, group ...) with the name, prefix and case
        /// ignored, or null.
        /// </summary>
        public static XElement xsdDefinition(XDocument doc, string kind, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Substring(name.IndexOf(':') + 1);
            return doc.Descendants().FirstOrDefault(x => x.Name.LocalName == kind && string.Equals((string)x.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A group reference is a model row at level deep, its elements go one level deeper; an
        /// element of a complex type is followed by its own content. Types already on the way down
        /// are not entered again.
        /// </summary>
        private void addXSDRows(XDocument doc, XElement container, int deep, string path, bool withBase, bool isProfile, bool isExtension, List<List<DataCell>> rows, List<NodeElement> nodes, HashSet<XElement> visiting)
        {
            if (!visiting.Add(container)) return;
            foreach (XElement x in container.Elements())
            {
                string local = x.Name.LocalName;
                if (local == "extension" || local == "restriction")
                {
                    XElement baseType = withBase ? xsdDefinition(doc, "complexType", (string)x.Attribute("base")) : null;
                    if (baseType != null) addXSDRows(doc, baseType, deep, path, withBase, isProfile, isExtension, rows, nodes, visiting);
                    addXSDRows(doc, x, deep, path, withBase, isProfile, isExtension, rows, nodes, visiting);
                }
                else if (local == "sequence" || local == "choice" || local == "all" || local == "complexContent")
                    addXSDRows(doc, x, deep, path, withBase, isProfile, isExtension, rows, nodes, visiting);
                else if (local == "group" && x.Attribute("ref") != null)
                {
                    string groupName = stripPrefix((string)x.Attribute("ref"));
                    if (groupName.EndsWith(".model", StringComparison.OrdinalIgnoreCase)) groupName = groupName.Substring(0, groupName.Length - 6);
                    NodeElement node = addXSDRow(x, groupName, null, deep, path, isProfile, isExtension, rows, nodes);
                    XElement def = xsdDefinition(doc, "group", (string)x.Attribute("ref"));
                    var children = new List<NodeElement>();
                    if (def != null) addXSDRows(doc, def, deep, node.Path, withBase, isProfile, isExtension, rows, children, visiting);
                    node.children = children.ToArray();
                }
                else if (local == "element")
                {
                    string elementName = stripPrefix((string)x.Attribute("name") ?? (string)x.Attribute("ref"));
                    XElement complex = x.Elements().FirstOrDefault(c => c.Name.LocalName == "complexType") ?? xsdDefinition(doc, "complexType", (string)x.Attribute("type"));
                    NodeElement node = addXSDRow(x, elementName, complex == null ? stripPrefix((string)x.Attribute("type") ?? "string") : null, deep + 1, path, isProfile, isExtension, rows, nodes);
                    var children = new List<NodeElement>();
                    if (complex != null) addXSDRows(doc, complex, deep + 1, node.Path, withBase, isProfile, isExtension, rows, children, visiting);
                    node.children = children.ToArray();
                }
            }
            visiting.Remove(container);
        }

        private NodeElement addXSDRow(XElement x, string name, string simpleType, int deep, string path, bool isProfile, bool isExtension, List<List<DataCell>> rows, List<NodeElement> nodes)
        {
            var appinfo = x.Elements().Where(a => a.Name.LocalName == "annotation").Elements().ToList();
            string db = appinfo.Where(a => a.Name.LocalName == "appinfo" && (string)a.Attribute("source") == DB_SOURCE).Select(a => a.Value.Trim()).FirstOrDefault() ?? "";
            string description = string.Join(" ", appinfo.Where(a => a.Name.LocalName == "documentation").Select(a => a.Value.Trim()));
            NodeElement node = new NodeElement
            {
                Name = name,
                Path = path + "/" + name,
                label = simpleType ?? stripPrefix((string)x.Attribute("type")),
                DataType = simpleType,
                Type = simpleType == null ? NodeElement.NodeType.xContainer : simpleType == "date" ? NodeElement.NodeType.xDatepick : NodeElement.NodeType.xText,
                Min = int.TryParse((string)x.Attribute("minOccurs") ?? "1", out int min) ? min : 0,
                Max = (string)x.Attribute("maxOccurs") == "unbounded" ? -1 : int.TryParse((string)x.Attribute("maxOccurs") ?? "1", out int max) ? max : 1,
                xmlElement = x,
                Description = description
            };
            nodes.Add(node);
            var nameCell = new DataCell { Text = name, Deep = deep, IsComplex = simpleType == null, Tag = simpleType, IsKeyField = simpleType != null && node.Min > 0, xsd_element = node, xsdPath = node.Path };
            var row = new DataCell[4];
            if (isExtension)
                row = new[] { nameCell, new DataCell { Text = db }, new DataCell { Text = db }, new DataCell { Text = description } };
            else
            {
                row[COL_HEADERS] = nameCell;
                row[COL_FIELDS] = new DataCell { Text = isProfile ? "" : simpleType };
                row[COL_DB] = new DataCell { Text = db };
                row[COL_DESCRIPTION] = new DataCell { Text = isProfile ? db : description };
            }
            rows.Add(row.ToList());
            return node;
        }

        private static string stripPrefix(string name)
        {
            return name == null ? null : name.Substring(name.IndexOf(':') + 1);
        }
    }
}
