/*
 * Tests for how XMLPanel turns plain XML, rule documents and binding documents into rows of
 * DataCell, and for the JSON and binary forms of the schema settings those cells carry. They also
 * cover the path and caption helpers and the CellsMatrix grid store. Each test builds its own
 * input inline.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;
using Xunit;

namespace RegressionTool.Tests
{
    public class XSpreadSheetTests
    {
        [Fact]
        public void GetPanelOnXmlGivesOneRowANodeWithAttributesBelowTheirElement()
        {
            var rows = new XMLPanel().getPanel("<r><a x='1'>t</a><a/><b/></r>", "", XMLPanel.PanelDataTypes.XML, true);

            // Each node gives one row, and the attribute @x sits one level below its element at
            // depth 3.
            Assert.Equal(new[] { "r:1", "a:2", "@x:3", "a:2", "b:2" }, rows.Select(r => r[0].Text + ":" + r[0].Deep));
            Assert.All(rows, r => Assert.Equal(6, r.Count));
            // The attribute's value is held in column 2 of its row.
            Assert.Equal("1", rows[2][2].Text);
        }

        [Fact]
        public void GetPanelOnXrwRuleMakesRepeatedAliasesUniqueAndReadsLimitsAndLists()
        {
            var panel = new XMLPanel();
            // y repeats the alias a, so it is renamed |a_1|. XRWMin gives y a Min of 2, x gets 0
            // and the root gets 1.
            var rows = panel.getPanel("<XRWElement XRWNodename='root'><x XRWAlias='a' XRWRestr_enumeration='p,q'/><y XRWAlias='a' XRWMin='2'/></XRWElement>",
                "", XMLPanel.PanelDataTypes.XRWRule);

            Assert.Equal(new[] { "root", "x", "y" }, rows.Select(r => r[0].Text));
            Assert.Equal(new[] { 1, 0, 2 }, rows.Select(r => r[0].xsd_element.Min));
            Assert.Equal(new[] { "a", "|a_1|" }, rows.Skip(1).Select(r => r[3].Text));
            // The root is a container; the enumeration makes x a combo, and y falls back to text.
            Assert.Equal(new[] { "xContainer", "xCombo", "xText" }, rows.Select(r => r[0].xsd_element.Type.ToString()));
            Assert.Equal(new List<string> { "a", "|a_1|" }, panel.GetAliases());
            // Splitting "p,q" yields a trailing empty entry in the list.
            Assert.Equal(new[] { "p", "q", "" }, rows[1][0].xsd_element.List);
        }

        [Fact]
        public void GetPanelOnDbBindNamesElementsByTheirNamingAttribute()
        {
            var rows = new XMLPanel().getPanel("<R><P n='Foo' v='1'/></R>", "", XMLPanel.PanelDataTypes.DBBind);

            // P is named by its n attribute, so n itself gets no row while v does.
            Assert.Equal(new[] { "R", "Foo", "@v" }, rows.Select(r => r[0].Text));
            Assert.Equal(new[] { "/Foo[1]", "/Foo[1]/@v" }, rows.Skip(1).Select(r => r[0].xsdPath));
        }

        [Fact]
        public void NodeElementJsonRoundTripKeepsTheWrittenFields()
        {
            var node = new NodeElement { Min = 1, Max = 2, Used = 0, Type = NodeElement.NodeType.xText, Path = "/a[1]", IsRoot = true };

            string json = node.ToJSON();
            // ToJSON writes a bare property without braces, so the test wraps it in braces before
            // parsing.
            var back = NodeElement.FromJSON((JObject)JObject.Parse("{" + json + "}")["xsd_settings"]);

            Assert.Equal("\"xsd_settings\":{\"min\":1,\"max\":2,\"used\":0,\"type\":\"xText\",\"path\":\"/a[1]\",\"isRoot\":true}", json);
            // Used is written to the JSON but is not compared after reading back.
            Assert.Equal(new object[] { 1, 2, NodeElement.NodeType.xText, "/a[1]", true }, new object[] { back.Min, back.Max, back.Type, back.Path, back.IsRoot });
        }

        [Theory]
        [InlineData("{\"min\":1,\"type\":\"XTEXT\"}", 1, NodeElement.NodeType.xText)]
        [InlineData("{\"min\":\"1\",\"type\":\"nothing\"}", 0, NodeElement.NodeType.xUndef)]
        public void NodeElementFromJsonReadsTypesCaseInsensitivelyAndSkipsWrongTokens(string json, int min, NodeElement.NodeType type)
        {
            var node = NodeElement.FromJSON(JObject.Parse(json));

            Assert.Equal(min, node.Min);
            Assert.Equal(type, node.Type);
        }

        [Fact]
        public void PathsDropTheSyntheticChoiceAndGroupSegments()
        {
            var node = new NodeElement { Path = "a/XRWChoice1/XRWChItem2/b" };

            // The XRWChoice and XRWChItem segments are dropped unless getPath(true) asks for the
            // full path; makePath drops XRWGroup in the same way.
            Assert.Equal("a/b", node.getPath());
            Assert.Equal("a/XRWChoice1/XRWChItem2/b", node.getPath(true));
            Assert.Equal("a/b", XMLPanel.makePath("a/XRWGroup/b"));
        }

        [Fact]
        public void MakeCaptionSplitsCamelCaseAndCapitalRuns()
        {
            // Trace: "orgInfoXMLData" splits before each capital that starts a word. The capital
            // run XML stays whole, and the first letter is raised.
            Assert.Equal("Org Info XML Data", XMLPanel.makeCaption("orgInfoXMLData"));
        }

        [Fact]
        public void CellsMatrixInsertRowShiftsCellsAndGetMaxFollows()
        {
            var matrix = new CellsMatrix<List<int>>();
            var value = new List<int> { 7 };
            // The second index is the row, so this cell is at column 3, row 4.
            matrix[3, 4] = value;
            Assert.Equal(new SPoint(3, 4), matrix.GetMax());

            // Inserting at row 1 shifts every cell at or below it down by one.
            matrix.InsertRow(1);

            Assert.Same(value, matrix[3, 5]);
            // Reading an empty cell gives an empty list rather than null.
            Assert.Empty(matrix[3, 4]);
            Assert.Equal(new SPoint(3, 5), matrix.GetMax());
        }

        [Fact]
        public void DataCellLoadedFromASaveKeepsItsSchemaLimits()
        {
            var stream = new MemoryStream();
            // A binary round trip through BinaryFormatter must keep xsdMin, xsdMax and xsdUsed.
            new BinaryFormatter().Serialize(stream, new DataCell { Text = "a", xsdMin = 1, xsdMax = 3, xsdUsed = 1, xsdPath = "/a[1]" });
            stream.Position = 0;

            var back = (DataCell)new BinaryFormatter().Deserialize(stream);

            Assert.Equal(new[] { 1, 3, 1 }, new[] { back.xsdMin, back.xsdMax, back.xsdUsed });
        }

        [Fact]
        public void GetPanelNumbersSameNamedSiblingsAcrossOtherSiblings()
        {
            var rows = new XMLPanel().getPanel("<r><a/><b/><a/></r>", "", XMLPanel.PanelDataTypes.XML);

            // Same-named siblings are numbered across the b between them, so the second a gets
            // [2].
            Assert.Equal(new[] { "/a[1]", "/b[1]", "/a[2]" }, rows.Skip(1).Select(r => r[0].xsdPath));
        }
    }
}
