using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SolmeNex.Core.Managers;
using SolmeNex.DataExchange;
using XPanels;
using XPanels.Controls.Export_And_Import.Extensions.Controls;
using XSpreadSheet.Tests;
using Xunit;

namespace RegressionTool.Tests
{
    public class XPanelsJobTests
    {
        [Fact]
        public void NodeElementJson_KeepsElementAndElementApart()
        {
            foreach (var kind in new[] { NodeElement.NodeType.Element, NodeElement.NodeType.element })
            {
                string json = "{" + new NodeElement { Type = kind, Path = "/a[1]" }.ToJSON() + "}";
                Assert.Equal(kind, NodeElement.FromJSON((JObject)JObject.Parse(json)["xsd_settings"]).Type);
            }
            // Names in another case are still read as the kind they name.
            Assert.Equal(NodeElement.NodeType.xText, NodeElement.FromJSON(JObject.Parse("{\"type\":\"XTEXT\"}")).Type);
        }

        [Fact]
        public void XMLPanel_GivesTheDiagramEditorsTypesTheKindsItsGridsRead()
        {
            List<List<DataCell>> rows = new XMLPanel().getPanel("<record><header><objectType>x</objectType></header><px/></record>", "/record[1]", XMLPanel.PanelDataTypes.panel, true, false);

            Assert.Equal(new[] { "record", "header", "objectType", "px" }, rows.Select(r => r[0].Text));
            Assert.Equal(new[] { "Element", "Element", "element", "element" }, rows.Select(r => r[0].xsd_element.Type.ToString()));
            Assert.Equal(rows.Select(r => r[0].xsd_element.Type), rows.Select(r => r[0].xsdType));
            Assert.Equal(new[] { true, true, false, false }, rows.Select(r => r[0].IsComplex));
            Assert.Equal("/record[1]/header[1]/objectType[1]", rows[2][0].xsdPath);

            // A panel schema without a type of the panel's name shows no other type's rows.
            string xsd = "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema'><xsd:complexType name='Base'><xsd:sequence><xsd:element name='id' type='xsd:string'/></xsd:sequence></xsd:complexType></xsd:schema>";
            Assert.Empty(new XMLPanel().getPanel(xsd, "", XMLPanel.PanelDataTypes.COMPLEX, false, false, "Bond"));
        }

        /// <summary>A model of fields mapped to a table's columns, in the rows an extension grid gives Imports.</summary>
        static List<List<DataCell>> Fields(string table, params string[] names) => new[] { new List<DataCell> { new DataCell { Text = "grp", Deep = 1 }, new DataCell(), new DataCell() } }
            .Concat(names.Select(n => new List<DataCell> { new DataCell { Text = n, Deep = 2, Tag = "string" }, new DataCell { Text = table + "." + n.ToUpper() }, new DataCell { Text = table + "." + n.ToUpper() } })).ToList();

        [Fact]
        public void SavedExtension_IsReadBackFromTheRegion()
        {
            // The stand-in region server on a copy of its folder, since the save writes there, signed in to as the start does.
            var server = RegionServerJobTests.ServeCopy(out string address, out string folder);
            try
            {
                IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();
                // The schema update as the import sends it (a panel save sends the same declarations).
                string declarations = Imports.GetXSDContent(Fields("BND", "isin", "rate"), "bond", "ReferenceTransaction", "EntityList");
                Assert.Equal("ok", WSWelriLor.WSWelriLorRequest("&schema=WelriLor-2-0&updatefile=" + Config.EXTENSION_FILENAME + "&updatefiledata=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(declarations)), true).Result.message);

                // Asked back as opening the extension and exporting it ask for it (XPanel.GetExtensionContent).
                WSWelriLorAnsw answer = WSWelriLor.WSWelriLorRequest("&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:BondCustomExtension", true).Result;

                Assert.False(answer.isNegative, answer.message);
                List<List<DataCell>> rows = new XMLPanel().getXSDPanel("bond", answer.message, "", XMLPanel.PanelDataTypes.xml_welrilorxsd);
                Assert.Equal(new[] { "grp", "isin", "rate" }, rows.Select(r => r[0].Text));
                Assert.Equal(new[] { "", "BND.ISIN", "BND.RATE" }, rows.Select(r => r[2].Text));

                // The panel's own type, asked for as loading the panel asks (PanelWorker.LoadData), offers the extension in the
                // choice its extension tabs are built from (XPanel._x_setPanel).
                string panel = WSWelriLor.WSWelriLorRequest("&schema=WelriLor-2-0&mode=editor&gettype=http://www.elderen.com/2011/WelriLor-2-0:EntityList", true).Result.message;
                var read = new XMLPanel();
                read.getPanel(panel, "", XMLPanel.PanelDataTypes.COMPLEX, false, false, "EntityList");
                XElement extensions = XmlTools.getXElements(XmlTools.getBaseComplexTypeFromLookedUp(panel, "WelriLor-2-0:EntityList", null, "", read.getRootElement().label)).Single(e => (string)e.Attribute("name") == "customExtensions");
                Assert.Equal(new[] { "sample", "bond" }, XmlTools.getXElements(extensions.Element(XMLPanel.ns + "complexType")).Select(e => (string)e.Attribute("ref")));
            }
            finally
            {
                server.Stop();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ImportedWarehouseExtensions_AreMergedIntoThePanelsStylesheet()
        {
            // Two extensions imported into one panel, then the first again with another table: each import
            // merges into what the one before wrote.
            string xsl = "";
            foreach (var ext in new[] { new[] { "first", "POS" }, new[] { "second", "TRD" }, new[] { "first", "LOT" } })
                xsl = Imports.BuildXSLcontent(xsl, Imports.GetExtContent(Fields(ext[1], "px"), ext[0], "WarehouseTransaction", "WarehousePosition"), ext[0], "WarehousePosition");

            var templates = XDocument.Parse(xsl).Root.Elements(XName.Get("template", "http://www.w3.org/1999/XSL/Transform"))
                .ToDictionary(t => (string)t.Attribute("match"));
            Assert.Equal(new[] { "welrilor:secondExt", "welrilor:firstExt" }, templates.Keys);
            Assert.All(templates.Values, t => Assert.Equal("warehousePosition_EXT", (string)t.Attribute("mode")));
            Assert.Equal("LOT", templates["welrilor:firstExt"].Element("REQUEST").Element("SUB_MSG_TYPE").Value);
            Assert.Equal("TRD", templates["welrilor:secondExt"].Element("REQUEST").Element("SUB_MSG_TYPE").Value);
        }
    }
}
