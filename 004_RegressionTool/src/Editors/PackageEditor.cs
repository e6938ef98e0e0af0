using System.Xml;

namespace RegressionTool.Editors
{
    /// <summary>The package form of a legacy test plan: the cases of its catalog as one package document.</summary>
    public static class PackageEditor
    {
        public const string PlanNamespace = "http://testing.example/test_plan/1.0";

        /// <summary>
        /// A package element in the test plan namespace holding a copy of each case element of the catalog (an
        /// XmlNode), each with a version element; a case without one gets an empty version, which exports as
        /// age 0. The region's configs are not needed to build it.
        /// </summary>
        public static XmlDocument GetData(object carCatalog, Configs configs = null)
        {
            var package = new XmlDocument();
            XmlElement root = package.CreateElement("package", PlanNamespace);
            package.AppendChild(root);
            var ns = new XmlNamespaceManager(package.NameTable);
            ns.AddNamespace("ts", PlanNamespace);
            foreach (XmlNode testCase in ((XmlNode)carCatalog).SelectNodes(".//ts:case", ns))
            {
                XmlNode copy = root.AppendChild(package.ImportNode(testCase, true));
                if (copy.SelectSingleNode("ts:version", ns) == null)
                    copy.AppendChild(package.CreateElement("version", PlanNamespace));
            }
            return package;
        }
    }
}
