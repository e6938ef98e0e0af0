using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Maps the element and every element below it to its path in XPath form: the names from
        /// the root down, with the position (from 0) among same-named siblings where there are
        /// several, e.g. "a/b[1]/c". WelriLor elements are left out, as in getPathFromRoot.
        /// </summary>
        public static Dictionary<XmlNode, string> getPathsInXPathForm(XmlElement element, string parentPath)
        {
            Func<XmlElement, string> nameOf = e => e.Name == "WelriLor" ? null : e.Name;
            var paths = new Dictionary<XmlNode, string>();
            AddPathsInXPathForm(element, Join(parentPath, nameOf(element)), nameOf, paths);
            return paths;
        }

        /// <summary>
        /// The same for XMLDBAPI documents, whose elements are named by their only attribute "n"
        /// when they have one, and whose outermost element is left out, as in getXMLDBAPIPathFromRoot.
        /// </summary>
        public static Dictionary<XmlNode, string> getXMLDBAPIPathsInXPathForm(XmlElement element, string parentPath)
        {
            Func<XmlElement, string> nameOf = e => e.Attributes.Count == 1 && e.Attributes[0].Name == "n" ? e.Attributes[0].Value : e.Name;
            var paths = new Dictionary<XmlNode, string>();
            AddPathsInXPathForm(element, parentPath, nameOf, paths);
            return paths;
        }

        private static void AddPathsInXPathForm(XmlElement element, string path, Func<XmlElement, string> nameOf, Dictionary<XmlNode, string> paths)
        {
            paths[element] = path;
            List<XmlElement> children = element.ChildNodes.OfType<XmlElement>().ToList();
            foreach (XmlElement child in children)
            {
                string name = nameOf(child);
                List<XmlElement> sameNamed = children.Where(c => nameOf(c) == name).ToList();
                AddPathsInXPathForm(child, Join(path, name == null || sameNamed.Count == 1 ? name : name + "[" + sameNamed.IndexOf(child) + "]"), nameOf, paths);
            }
        }

        /// <summary>The text of a CDATA section ("&lt;![CDATA[text]]&gt;" gives "text"); other text comes back as it is.</summary>
        public static string CDATADecode(string data)
        {
            const string OPEN = "<![CDATA[", CLOSE = "]]>";
            string trimmed = data.Trim();
            return trimmed.StartsWith(OPEN) && trimmed.EndsWith(CLOSE) ? trimmed.Substring(OPEN.Length, trimmed.Length - OPEN.Length - CLOSE.Length) : data;
        }

        /// <summary>The object serialized as XML, without a declaration and without namespaces.</summary>
        public static string GetRawXMLSerilizationString(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                return text.ToString();
            }
        }

        private static string Join(string path, string segment)
        {
            return string.IsNullOrEmpty(segment) ? path : string.IsNullOrEmpty(path) ? segment : path + "/" + segment;
        }
    }
}
