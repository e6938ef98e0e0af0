/*
 * Tests that pin how panels are built from schema text and how export text is generated from a row
 * table. Rows() builds a fixed table, and the Imports helpers turn it into extension lines, schema
 * text and include files; one test reads the generated schema back through XMLPanel to check the
 * round trip. The Panel constant is a schema with a base type, an inline nested type, a
 * self-reference and a group reference. The getPanel, getXSDBasePanel, PanelWorker and ExcelWorker
 * tests all read it. Tests that change static settings put them back in finally blocks so that
 * later tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using SolmeNex.Core;
using XPanels;
using XPanels.Controls;
using XPanels.Controls.Export_And_Import.Extensions.Controls;
using XSpreadSheet.Tests;
using Xunit;

namespace RegressionTool.Tests
{
    public class XPanelsTests
    {
        /// <summary>
        /// Appinfo source used in Panel; the getPanel test expects the appinfo text under this
        /// source, T.ID, to appear in the COL_DB column.
        /// </summary>
        const string DB = "http://www.elderen.com/2011/WelriLor-2-0/DB";

        /// <summary>
        /// Deep 2 places the field under the Deep 1 group row, and Tag carries the type name that
        /// the generators turn into type codes.
        /// </summary>
        static DataCell Field(string name, string type) => new DataCell { Text = name, Deep = 2, Tag = type };

        /// <summary>
        /// A model "grp" with three mapped fields, in the row layout Imports reads (row[1] mapping).
        /// </summary>
        static List<List<DataCell>> Rows() => new List<List<DataCell>>
        {
            new List<DataCell> { new DataCell { Text = "grp", Deep = 1 }, new DataCell(), new DataCell() },
            new List<DataCell> { Field("px", "decimal"), new DataCell { Text = "POS.PX" }, new DataCell { Text = "POS.PX" } },
            new List<DataCell> { Field("dt", "date"), new DataCell { Text = "POS.DT" }, new DataCell { Text = "POS.DT" } },
            new List<DataCell> { Field("nm", "string"), new DataCell { Text = "TRD.NM" }, new DataCell { Text = "TRD.NM" } },
        };

        [Fact]
        public void GetXSDPanel_ReadsBackTheExtensionThatImportsWrites()
        {
            // The schema is generated from Rows() and then parsed back, so any field, depth, type
            // or mapping lost on either side fails one of the checks below.
            string xsd = Imports.GetXSDContent(Rows(), "bond", "ReferenceTransaction", "Bond");

            List<List<DataCell>> rows = new XMLPanel().getXSDPanel("bond", xsd, "", XMLPanel.PanelDataTypes.xml_welrilorxsd);

            Assert.Equal(new[] { "grp", "px", "dt", "nm" }, rows.Select(r => r[0].Text));
            Assert.Equal(new[] { 1, 2, 2, 2 }, rows.Select(r => r[0].Deep));
            // The group row has no Tag, while each field keeps its type name through the round
            // trip.
            Assert.Equal(new object[] { null, "decimal", "date", "string" }, rows.Select(r => r[0].Tag));
            Assert.Equal(new[] { "", "POS.PX", "POS.DT", "TRD.NM" }, rows.Select(r => r[1].Text));
            // Rows() puts the same mapping in columns 1 and 2, so the read-back must fill both
            // alike.
            Assert.Equal(rows.Select(r => r[1].Text), rows.Select(r => r[2].Text));
            // Comparing whole extension outputs catches differences that the per-column checks
            // above could miss.
            Assert.Equal(Imports.GetExtContent(Rows(), "bond", "ReferenceTransaction", "Bond"), Imports.GetExtContent(rows, "bond", "ReferenceTransaction", "Bond"));
        }

        const string Panel =
            "<xsd:schema xmlns:xsd='http://www.w3.org/2001/XMLSchema'>" +
            "<xsd:complexType name='Base'><xsd:sequence><xsd:element name='id' type='xsd:string'>" +
            "<xsd:annotation><xsd:documentation>Key</xsd:documentation><xsd:appinfo source='" + DB + "'>T.ID</xsd:appinfo></xsd:annotation>" +
            "</xsd:element></xsd:sequence></xsd:complexType>" +
            "<xsd:complexType name='Bond'><xsd:complexContent><xsd:extension base='Base'><xsd:sequence>" +
            "<xsd:element name='coupon' minOccurs='0'><xsd:complexType><xsd:sequence>" +
            "<xsd:element name='rate' type='xsd:decimal' minOccurs='0'/><xsd:element name='bond' type='Bond' minOccurs='0'/>" +
            "</xsd:sequence></xsd:complexType></xsd:element>" +
            "<xsd:group ref='pay.model'/></xsd:sequence></xsd:extension></xsd:complexContent></xsd:complexType>" +
            "<xsd:group name='pay.model'><xsd:sequence><xsd:element name='due' type='xsd:date' minOccurs='0'/></xsd:sequence></xsd:group>" +
            "</xsd:schema>";

        [Fact]
        public void GetPanel_Complex_WalksBaseTypesGroupsAndNestedTypes()
        {
            XMLPanel panel = new XMLPanel();
            // The trailing name is passed in lower case, yet the root label comes out as the
            // schema type name Bond.
            List<List<DataCell>> rows = panel.getPanel(Panel, "", XMLPanel.PanelDataTypes.COMPLEX, false, false, "bond");

            Assert.Equal("Bond", panel.getRootElement().label);
            // The base type comes first; a type already being walked (Bond inside Bond) is a plain row.
            Assert.Equal(new[] { "id:2", "coupon:2", "rate:3", "bond:3", "pay:1", "due:2" }, rows.Select(r => r[XMLPanel.COL_HEADERS].Text + ":" + r[XMLPanel.COL_HEADERS].Deep));
            // Depth trace: coupon's inline type puts rate and the nested bond at depth 3, and the
            // group reference shows as pay at depth 1 with due at 2. Rows with no simple type have
            // null or empty field text, which ?? folds to empty.
            Assert.Equal(new[] { "string", "", "decimal", "", "", "date" }, rows.Select(r => r[XMLPanel.COL_FIELDS].Text ?? ""));
            // Only id carries an annotation in Panel, so its row alone holds a DB mapping, a
            // description and the key flag.
            Assert.Equal("T.ID", rows[0][XMLPanel.COL_DB].Text);
            Assert.Equal("Key", rows[0][XMLPanel.COL_DESCRIPTION].Text);
            Assert.True(rows[0][0].IsKeyField);
            Assert.False(rows[2][0].IsKeyField);
        }

        [Fact]
        public void GetPanel_Complex_InAProfileLeavesTheCheckBoxColumnEmptyAndShowsTheMapping()
        {
            // COL_FIELDS and COL_HEADERS are static, so this swap affects every XMLPanel; the
            // finally block restores 1 and 0, which the other tests index by.
            try
            {
                XMLPanel.COL_FIELDS = 0;
                XMLPanel.COL_HEADERS = 1;
                // With the columns swapped and the fifth argument true, the header name lands in
                // column 1, column 0 stays empty, and the DB mapping shows in the description
                // column.
                List<List<DataCell>> rows = new XMLPanel().getPanel(Panel, "", XMLPanel.PanelDataTypes.COMPLEX, false, true, "Bond");

                Assert.Equal("id", rows[0][1].Text);
                Assert.Equal("", rows[0][0].Text);
                Assert.Equal("T.ID", rows[0][XMLPanel.COL_DESCRIPTION].Text);
            }
            finally
            {
                XMLPanel.COL_FIELDS = 1;
                XMLPanel.COL_HEADERS = 0;
            }
        }

        [Fact]
        public void GetXSDBasePanel_TakesOnlyTheExtensionsOwnContent()
        {
            // Only Bond's own extension content is listed; the id inherited from Base, which
            // getPanel shows first, is left out.
            List<List<DataCell>> rows = new XMLPanel().getXSDBasePanel("bond", Panel, "", XMLPanel.PanelDataTypes.COMPLEX);

            Assert.Equal(new[] { "coupon", "rate", "bond", "pay", "due" }, rows.Select(r => r[0].Text));
            // An unknown name gives an empty list rather than an exception.
            Assert.Empty(new XMLPanel().getXSDPanel("none", Panel, "", XMLPanel.PanelDataTypes.COMPLEX));
        }

        [Fact]
        public void XmlTools_FindsTheExtensionsOfThePanelType()
        {
            string xsd = "<xsd:complexType name='Bond'><xsd:sequence><xsd:element name='id' type='xsd:string'/>" +
                "<xsd:element name='customExtensions'><xsd:complexType><xsd:choice><xsd:element ref='bondExt'/><xsd:element ref='cpnExt'/></xsd:choice></xsd:complexType></xsd:element>" +
                "</xsd:sequence></xsd:complexType>";

            // The type is found through the Bond part of the menu link, even though this schema
            // fragment has no schema root element.
            var type = XmlTools.getBaseComplexTypeFromLookedUp(xsd, "WelriLor-2-0:Bond:gettype=x", null, "", null);
            var custom = XmlTools.getXElements(type).Single(x => (string)x.Attribute("name") == "customExtensions");

            Assert.Equal(new[] { "bondExt", "cpnExt" }, XmlTools.getXElements(custom.Element(XMLPanel.ns + "complexType")).Select(x => (string)x.Attribute("ref")));
            // With no link and an empty schema set, looking up Other gives null.
            Assert.Null(XmlTools.getBaseComplexTypeFromLookedUp(xsd, null, new System.Xml.Schema.XmlSchemaSet(), "", "Other"));
        }

        [Fact]
        public void PanelWorker_TakesNamesFromTheMenuLinkAndKeepsMappedRows()
        {
            // Name, transaction type and base element are all read from the link: Bond between the
            // colons, ReferenceTransaction at the end of gettype, and bond from s_referenceObject.
            var worker = new PanelWorker("WelriLor-2-0:Bond:gettype=http://www.elderen.com/2011/WelriLor-2-0:ReferenceTransaction&s_referenceObject=bond&schema=WelriLor-2-0&xslt=transform-smf-2.xsl");
            Assert.Equal(new[] { "Bond", "ReferenceTransaction", "bond" }, new[] { worker.name, worker.transactionType, worker.baseElement });
            // IsValid is false before any data has been set.
            Assert.False(worker.IsValid);

            // BuildPanel works from data, so data has to be assigned first.
            worker.data = Panel;
            worker.BuildPanel(false);
            Assert.Equal("Bond", worker.rootElement.label);
            // Only id has a DB mapping in Panel, so the filter keeps that single row.
            Assert.Equal(new[] { "id" }, worker.FiltredGridByDBMapping().Select(r => r[0].Text));
            Assert.Equal("Entity List", PanelWorker.MakeNameForPanel("EntityList"));
        }

        [Fact]
        public void ExcelWorker_WritesThePanelRowsToTheNamedFile()
        {
            var rows = new XMLPanel().getPanel(Panel, "", XMLPanel.PanelDataTypes.COMPLEX, false, false, "Bond");
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                // Writes to a fresh temp file so that parallel runs do not collide.
                new XPanels.Controls.ExcelArea.ExcelWorker(XPanels.Controls.ExcelArea.ExportType.ALL).FillRange(rows, "Bond", "ReferenceTransaction", file);

                using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(file)))
                {
                    var sheet = package.Workbook.Worksheets["Bond"];
                    // Two rows precede the data, so rows[0] is sheet row 3 (T.ID in column 3) and
                    // rate, rows[2], is sheet row 5, shown with four leading spaces at depth 3.
                    Assert.Equal(2 + rows.Count, sheet.Dimension.End.Row);
                    Assert.Equal("    rate", sheet.Cells[5, 1].Text);
                    Assert.Equal("decimal", sheet.Cells[5, 2].Text);
                    Assert.Equal("T.ID", sheet.Cells[3, 3].Text);
                }
            }
            finally
            {
                // Removes the temp file even when an assertion fails.
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void GetExtContent_MapsEachTableToItsFields()
        {
            // The line holds bondExt, then each table prefix followed by its fields as
            // name!code!mapping. Here decimal gives F, date gives D and string gives S, and the
            // fields are grouped by their POS or TRD prefix.
            Assert.Equal("bondExt|POS|px!F!POS.PX;dt!D!POS.DT;TRD|nm!S!TRD.NM;" + Environment.NewLine,
                Imports.GetExtContent(Rows(), "bond", "ReferenceTransaction", "Bond"));

            // Warehouse transactions produce tagged markup instead, with the table as SUB_MSG_TYPE
            // and each field as a P element.
            string wh = Imports.GetExtContent(Rows(), "bond", "WarehouseTransaction", "warehousePosition");
            Assert.Contains("<SUB_MSG_TYPE>POS</SUB_MSG_TYPE>", wh);
            Assert.Contains("<P n=\"PX\" t=\"F\" >", wh);
            // A warehouse transaction with an object it does not support throws a plain Exception
            // that names the object.
            Assert.Equal("Unsupported warehouse object Bond",
                Assert.Throws<Exception>(() => Imports.GetExtContent(Rows(), "bond", "WarehouseTransaction", "Bond")).Message);
        }

        [Fact]
        public void GetXSDContent_WritesTheGroupsAndTypedElements()
        {
            string xsd = Imports.GetXSDContent(Rows(), "bond", "ReferenceTransaction", "Bond");

            Assert.StartsWith("<xsd:complexType name=\"Bond\">", xsd);
            Assert.Contains("substitutionGroup=\"referenceObject\"", xsd);
            // The group name grp gets the .model suffix when referenced.
            Assert.Contains("<xsd:group ref=\"grp.model\" minOccurs=\"0\"/>", xsd);
            Assert.Contains("<xsd:element name=\"px\" type=\"xsd:decimal\" minOccurs=\"0\" ", xsd);

            var rows = Rows();
            rows[0][0].Text = "grp.model";
            // A name that already ends in .model is not suffixed a second time.
            Assert.DoesNotContain("grp.model.model", Imports.GetXSDContent(rows, "bond", "ReferenceTransaction", "Bond"));
        }

        [Fact]
        public void GetExtractIncludeList_GivesTheThreeIncludeFiles()
        {
            var files = Imports.GetExtractIncludeList(Rows(), "bond", "Bond");

            Assert.Equal(3, files.Count);
            // The three files hold the column tags, one output per field (EXTNS_PX from px), and a
            // code section.
            Assert.Contains("COL TAG=\"20001\"", files[0].FileData);
            Assert.Contains("<OUTPUT VAR=\"EXTNS_PX\"", files[1].FileData);
            Assert.Contains("<CODE>", files[2].FileData);
        }

        [Theory]
        [InlineData("market value", "Marketvalue")]
        [InlineData("", "")]
        public void GetWelriLorNameForXSD(string name, string expected)
        {
            // Trace: "market value" becomes "Marketvalue", with spaces removed and the first
            // letter raised; an empty name stays empty.
            Assert.Equal(expected, Imports.GetWelriLorNameForXSD(name));
        }

        [Theory]
        [InlineData("WarehouseTransaction", true)]
        [InlineData("warehousetransaction", true)]
        [InlineData("ReferenceTransaction", false)]
        [InlineData(null, false)]
        public void IsWarehouseType(string group, bool expected)
        {
            // The match ignores case, and null gives false rather than throwing.
            Assert.Equal(expected, Imports.IsWarehouseType(group));
        }

        [Fact]
        public void GetXPanelXSDContent_WrapsTheSchemaPart()
        {
            // The extension element, base element and group become attributes around the schema
            // part, which is placed unchanged inside.
            Assert.Equal("<xpanel xmlns:xsd=\"http\" extElement=\"e\" baseElement=\"B\" baseGroup=\"G\"><x/></xpanel>",
                Imports.GetXPanelXSDContent("e", "G", "B", "<x/>"));
        }

        [Fact]
        public void WelriLorObjects_ListsEveryPanelSorted()
        {
            // Passing false as the second argument puts EntityList first instead of
            // CompositeEntityList, so that flag changes the ordering.
            Assert.Equal(106, WelriLorObjects.getPanelList(WelriLorObjects.WelriLorBase.ALL).Length);
            Assert.Equal("CompositeEntityList", WelriLorObjects.getPanelList(WelriLorObjects.WelriLorBase.ENTITY)[0].Split(':')[1]);
            Assert.Equal("EntityList", WelriLorObjects.getPanelList(WelriLorObjects.WelriLorBase.ENTITY, false)[0].Split(':')[1]);
        }

        [Fact]
        public void SortableObservableCollection_SortsByMoves()
        {
            var list = new SortableObservableCollection<int>(new List<int> { 3, 1, 2 });
            var moves = 0;
            // Counts only Move notifications, which shows that sorting reorders items in place
            // instead of resetting the list.
            list.CollectionChanged += (s, e) => moves += e.Action == NotifyCollectionChangedAction.Move ? 1 : 0;

            list.Sort(x => x);
            Assert.Equal(new[] { 1, 2, 3 }, list);
            list.SortDescending(x => x);
            Assert.Equal(new[] { 3, 2, 1 }, list);
            // Together the two sorts raise six moves.
            Assert.Equal(6, moves);
        }

        [Fact]
        public void SortableObservableCollection_SortsInterleavedEqualItems()
        {
            // Equal values interleaved with others must still end up grouped.
            var list = new SortableObservableCollection<int>(new List<int> { 2, 1, 2, 1 });

            list.Sort(x => x);
            Assert.Equal(new[] { 1, 1, 2, 2 }, list);
        }

        [Theory]
        [InlineData(1.24, "welrilor-custom-2-0.xsd")]
        [InlineData(1.23, "../schema/welrilor-custom-2-0.xsd")]
        public void Config_ExtensionFileFollowsTheSchemaVersion(double version, string expected)
        {
            // The schema version is static, so the old value is saved and restored in finally.
            double old = ZenraRel.xpanels_schema_version;
            try
            {
                ZenraRel.xpanels_schema_version = version;
                // At 1.24 the file name stands alone; at 1.23 it carries the relative schema
                // folder.
                Assert.Equal(expected, Config.EXTENSION_FILENAME);
            }
            finally
            {
                ZenraRel.xpanels_schema_version = old;
            }
        }
    }
}
