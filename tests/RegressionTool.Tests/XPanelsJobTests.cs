using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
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
    }
}
