/*
 * Walks the test-design flows: listing a region's test cases and plans from their info files,
 * building a workflow worksheet from step definitions, and detecting column types from a delimited
 * sample. Each test gets its own temp folder, and Dispose deletes it with its contents. The region
 * test starts a local server on a free port, signs in, exports the info folder and then one case
 * folder through Tester.ExportFromRegion. It checks the paths that ReadInfoFilesItems returns and
 * the type stored in the case's definition file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CanvasLib;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.Workbench;
using RegressionTool.Editors.Workflows;
using SolmeNex.Core.Managers;
using SolmeNex.DataExchange;
using SolmeNex.Serialization;
using Xunit;

namespace RegressionTool.Tests
{
    public class TestDesignJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so no two tests share this folder.
        /// </summary>
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "design-" + Guid.NewGuid().ToString("N")));

        public void Dispose() => folder.Delete(true);

        [Fact]
        public void OpenTestCase_ListsTheRegionsCasesAndExportsTheFolderHoldingTheirDefinition()
        {
            // The stand-in region server serving its shipped folder, signed in to as the program's start does.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The server serves RegionServer.Program.DefaultFolder at the free-port address.
            var server = new RegionServer.Server(address + "/", RegionServer.Program.DefaultFolder, null);
            server.Start();
            try
            {
                // Waiting for sign-in ensures the session exists before the exports run.
                IWSLoginManager.SignIn("region", address, "admin", "secret").Wait();

                // Utils.LoadTestCasesInfoFiles downloads the info files (its folder export runs the same request on the WPF dispatcher).
                var infos = new DirectoryInfo(Path.Combine(folder.FullName, "testcaseinfo"));
                Tester.ExportFromRegion("auto_tester/testcaseinfo/", infos.FullName);
                // An invalid JSON info file is added, yet a single item is still listed below, so
                // files that cannot be parsed are skipped.
                File.WriteAllText(Path.Combine(infos.FullName, "broken.cfg"), "{");

                var items = Utils.ReadInfoFilesItems(infos, true);

                // OpenLegacyTestCaseFromRegion exports that folder, reads the .cfg of its "definition" folder and opens it by its type.
                Assert.Equal("auto_tester/Sample_TC/", Assert.Single(items).Value);
                // The value of the single item is the case's region folder, used here as the
                // export source.
                string testCase = Path.Combine(folder.FullName, "Sample_TC");
                Tester.ExportFromRegion(items["Sample_TC"], testCase);
                // The definition folder holds exactly one .cfg, and it is read as JSON to get the
                // case type.
                var definition = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(testCase, "definition"), "*.cfg").Single()));
                Assert.Equal("advancedTemplated", (string)definition["testCaseType"]);
                Assert.Equal("/Sample_TC/", items["Sample_TC"].Substring("auto_tester".Length));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void OpenTestPlan_ListsSuitesByTheIdTheirInfoFilesKeep()
        {
            // Two plan info files are written, but only the one with an id is listed.
            File.WriteAllText(Path.Combine(folder.FullName, "Plan1.cfg"), new JObject { { "id", "Plan1" }, { "class", "TestPlan" } }.ToString());
            File.WriteAllText(Path.Combine(folder.FullName, "unnamed.cfg"), new JObject { { "class", "TestPlan" } }.ToString());

            var items = Utils.ReadInfoFilesItems(folder, false);

            // With false, the listed value is the plan's info file path under the region's
            // testsuitesinfo folder.
            Assert.Equal("dynamic/msgcenter/auto_tester/testsuitesinfo/Plan1.cfg", Assert.Single(items).Value);
        }

        [Fact]
        public void TemplatedPhase_WorksheetRestoresToABeginShapeLeadingThroughOneTaskAStep()
        {
            // The step definitions as TestCaseDefinition.BuildStepsDefinitionsArray gives them to TestCasePhase.GenerateWorkflowJSON.
            var steps = new Dictionary<string, JObject>
            {
                { "Step1", new JObject { { "name", "Step1" }, { "actionType", "Load" }, { "dataFileTypes", new JArray() } } },
                { "Step2", new JObject { { "name", "Step2" }, { "actionType", "CustomWorkflow" }, { "workflowOrStreamName", "custom_wrf" } } }
            };

            // DrawingCanvas.RestoreFromState reads the text this way, then builds each shape from its info.
            WorksheetObject worksheet = WorksheetSerializer.Deserialize(ExportWorkflow.Worksheet("Processing", steps));

            // A Begin shape comes first, then one workflow task shape per step in the order the
            // dictionary gives them.
            Assert.Equal(new[] { (int)EShapeTypes.SubType.Begin_Evaluation, (int)EShapeTypes.SubType.ShapeWorkflowTask, (int)EShapeTypes.SubType.ShapeWorkflowTask },
                worksheet.shapes.Select(x => x.GetInt32("type")));
            Assert.Equal(new[] { "Begin", "Step1", "Step2" }, worksheet.shapes.Select(x => x.GetString("title")));
            Assert.All(worksheet.shapes, x => Assert.True(x.GetDouble("x") > 0));
            // Connections chain Begin to Step1 to Step2. The from ids are the first two shapes and
            // the to ids the last two.
            var connections = worksheet.connections.Select(x => new CanvasLib.Objects.serialized_connection(x)).ToList();
            Assert.Equal(worksheet.shapes.Take(2).Select(x => x.GetString("uid")), connections.Select(x => x.fromUID));
            Assert.Equal(worksheet.shapes.Skip(1).Select(x => x.GetString("uid")), connections.Select(x => x.toUID));
            // Step fields are stored in shape_datastore as strings, so the empty JArray is kept as
            // "[]".
            Assert.Equal("[]", worksheet.shapes[1].GetObject<Dictionary<string, string>>("shape_datastore")["dataFileTypes"]);
            Assert.Equal("Load", worksheet.shapes[1].GetObject<Dictionary<string, string>>("shape_datastore")["actionType"]);
            Assert.Equal("custom_wrf", worksheet.shapes[2].GetObject<Dictionary<string, string>>("shape_datastore")["workflowOrStreamName"]);
        }

        [Fact]
        public void DetectDataTypes_OnADelimitedSample_TypesEachColumnAndKeepsTheDateForm()
        {
            string sample = Path.Combine(folder.FullName, "sample.csv");
            File.WriteAllText(sample, "id,amount,booked,note\n7,2.50,2024-01-15,late");
            var parser = new DelimitedParser(sample, "\n", ",");
            // CreateRecordsMarkup runs before GetRecord. Record 0 then gives the header names and
            // record 1 the values.
            parser.CreateRecordsMarkup();
            IList<string> names = parser.GetRecord(0), values = parser.GetRecord(1);
            // Every element starts as CHARACTER, so the first three columns must change type
            // during detection.
            var elements = names.Select((x, i) => new ElementInfo(DataTypeEnum.CHARACTER, x, values[i], false, i)).ToList();
            var changed = new List<string>();
            elements[2].PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            elements.ForEach(x => x.DetectDataType());

            // "7" and "2.50" become NUMERIC, "2024-01-15" DATE with its form kept, and "late"
            // stays CHARACTER; the type change raises PropertyChanged.
            Assert.Equal(new[] { "NUMERIC", "NUMERIC", "DATE", "CHARACTER" }, elements.Select(x => x.DataType.ToString()));
            Assert.Equal("yyyy-MM-dd", elements[2].DateFormat);
            Assert.Contains(nameof(ElementInfo.DataType), changed);
        }

        [Fact]
        public void ElementInfo_KeepsTheFormatsItIsBuiltWith()
        {
            var amount = new ElementInfo(DataTypeEnum.NUMERIC, "amount", "2.50", false, 0, null, null, "0.000");
            var booked = new ElementInfo(DataTypeEnum.DATE, "booked", "2024-01-15", false, 1, null, "yyyy-MM-dd");

            // A format passed to the constructor is kept. The other format takes a default:
            // "yyyyMMdd" for dates, "###.##" for numbers.
            Assert.Equal(("yyyyMMdd", "0.000"), (amount.DateFormat, amount.NumericFormat));
            Assert.Equal(("yyyy-MM-dd", "###.##"), (booked.DateFormat, booked.NumericFormat));
        }
    }
}
