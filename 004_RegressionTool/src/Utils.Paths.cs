using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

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

        private static string Join(string path, string segment)
        {
            return string.IsNullOrEmpty(segment) ? path : string.IsNullOrEmpty(path) ? segment : path + "/" + segment;
        }
    }
}
