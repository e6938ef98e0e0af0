using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CanvasLib;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.Workbench;
using RegressionTool.Editors.Workflows;
using SolmeNex.Serialization;
using Xunit;

namespace RegressionTool.Tests
{
    public class TestDesignJobTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "design-" + Guid.NewGuid().ToString("N")));

        public void Dispose() => folder.Delete(true);

        [Fact]
        public void OpenTestCase_ListsEachCaseWithTheFolderTheOpenHandlerReadsItsDefinitionFrom()
        {
            // As TestCaseSummary and the test case editors write an info file.
            File.WriteAllText(Path.Combine(folder.FullName, "Case1.cfg"), new JObject { { "name", "Case1" }, { "testCaseDefinitionFile", "/Case1/definition/testcase_definition.cfg" } }.ToString());
            File.WriteAllText(Path.Combine(folder.FullName, "broken.cfg"), "{");

            var items = Utils.ReadInfoFilesItems(folder, true);

            // OpenLegacyTestCaseFromRegion exports the folder and hands the editor the part after "auto_tester".
            Assert.Equal("auto_tester/Case1/", Assert.Single(items, x => x.Key == "Case1").Value);
            Assert.Equal("/Case1/definition/testcase_definition.cfg", items["Case1"].Substring("auto_tester".Length) + "definition/testcase_definition.cfg");
        }

        [Fact]
        public void OpenTestPlan_ListsSuitesByTheIdTheirInfoFilesKeep()
        {
            File.WriteAllText(Path.Combine(folder.FullName, "Plan1.cfg"), new JObject { { "id", "Plan1" }, { "class", "TestPlan" } }.ToString());
            File.WriteAllText(Path.Combine(folder.FullName, "unnamed.cfg"), new JObject { { "class", "TestPlan" } }.ToString());

            var items = Utils.ReadInfoFilesItems(folder, false);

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

            Assert.Equal(new[] { (int)EShapeTypes.SubType.Begin_Evaluation, (int)EShapeTypes.SubType.ShapeWorkflowTask, (int)EShapeTypes.SubType.ShapeWorkflowTask },
                worksheet.shapes.Select(x => x.GetInt32("type")));
            Assert.Equal(new[] { "Begin", "Step1", "Step2" }, worksheet.shapes.Select(x => x.GetString("title")));
            Assert.All(worksheet.shapes, x => Assert.True(x.GetDouble("x") > 0));
            var connections = worksheet.connections.Select(x => new CanvasLib.Objects.serialized_connection(x)).ToList();
            Assert.Equal(worksheet.shapes.Take(2).Select(x => x.GetString("uid")), connections.Select(x => x.fromUID));
            Assert.Equal(worksheet.shapes.Skip(1).Select(x => x.GetString("uid")), connections.Select(x => x.toUID));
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
            parser.CreateRecordsMarkup();
            IList<string> names = parser.GetRecord(0), values = parser.GetRecord(1);
            var elements = names.Select((x, i) => new ElementInfo(DataTypeEnum.CHARACTER, x, values[i], false, i)).ToList();
            var changed = new List<string>();
            elements[2].PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            elements.ForEach(x => x.DetectDataType());

            Assert.Equal(new[] { "NUMERIC", "NUMERIC", "DATE", "CHARACTER" }, elements.Select(x => x.DataType.ToString()));
            Assert.Equal("yyyy-MM-dd", elements[2].DateFormat);
            Assert.Contains(nameof(ElementInfo.DataType), changed);
        }
    }
}
