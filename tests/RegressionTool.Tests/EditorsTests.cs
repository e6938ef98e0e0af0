/*
 * Tests for the test-case editor models: each fact builds a model in memory, calls one conversion
 * or formatting member, and asserts the exact strings, dictionaries or JSON it yields. Several
 * facts write a record to JSON and read it back with its JSON constructor, so writer and reader
 * are checked as a pair. One fact switches the thread culture and restores it in a finally block.
 * The last drives a suite editor view model in a fixed order: fill the available list, include a
 * case, then move entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestCaseTemplates;
using RegressionTool.Editors.TestCaseTemplates.JMSTemplates;
using Xunit;

namespace RegressionTool.Tests
{
    public class EditorsTests
    {
        /// <summary>
        /// Builds a SimpleExtract with the given name and object name and assigns each key/value
        /// pair into its Parameters.
        /// </summary>
        private static SimpleExtract Extract(string name, string objectName, params (string key, string value)[] parameters)
        {
            var extract = new SimpleExtract { Name = name, ObjectName = objectName };
            foreach (var (key, value) in parameters) extract.Parameters[key] = value;
            return extract;
        }

        [Fact]
        public void ExtractParameters_SingleGenericExtractPassesItsOwnParameters()
        {
            // A generic workflow with one extract is neither SOAP nor performance, and its
            // parameters come back unnumbered and unchanged.
            var model = new ComplexExtract(ComplexExtract.GENERIC_EXTRACT_WRF, new[] { Extract("e", "ENTITY", ("FeedType", "ENTITY"), ("Date", "2024")) });

            Assert.Equal(RequestType.ExtractorWorkflow, model.RequestType);
            Assert.False(model.IsPerformance);
            Assert.Equal(new Dictionary<string, string> { ["FeedType"] = "ENTITY", ["Date"] = "2024" }, model.GenerateExtractsParameters(null));
        }

        [Fact]
        public void ExtractParameters_SoapPerformanceExtractsAreNumbered_AndKeepTheirOwnFeedType()
        {
            // FeedType OTHER is set on purpose: the assertions below show Extract1_FeedType taken
            // from the object name ENTITY, not from this parameter.
            var first = Extract("a", "ENTITY", ("FeedType", "OTHER"), ("Date", "1"));
            first.UsersCount = 4; first.RunsCount = 2; first.RampUpPeriod = 2; first.IsSync = true; first.ExtractWaitTimeout = 30;
            // The second extract sets nothing, so it shows the defaults: its FeedType comes from
            // the object name TRADE and its Sync flag is N.
            var model = new ComplexExtract(ComplexExtract.SOAP_EXTRACT_WRF, new[] { first, Extract("b", "TRADE") });

            // Performance keys take the form Extract{n}_{name}, with n counting from 1, beside a
            // total ExtractsCount; IsSync true becomes Y.
            var parameters = model.GenerateExtractsParameters(null);

            Assert.Equal(RequestType.SOAP, model.RequestType);
            Assert.True(model.IsPerformance);
            Assert.Equal(ComplexExtract.SOAP_EXTRACT_WRF, model.WorkflowName);
            Assert.Equal("2", parameters["ExtractsCount"]);
            Assert.Equal("ENTITY", parameters["Extract1_FeedType"]);
            Assert.Equal("Y", parameters["Extract1_Sync"]);
            Assert.Equal("30", parameters["Extract1_ExtractWaitTimeout"]);
            Assert.Equal("4", parameters["Extract1_Users"]);
            Assert.Equal("1", parameters["Extract1_Date"]);
            Assert.Equal("TRADE", parameters["Extract2_FeedType"]);
            Assert.Equal("N", parameters["Extract2_Sync"]);
            // No Resource key is produced for an extract, so a consumer must not expect one.
            Assert.DoesNotContain("Extract1_Resource", parameters.Keys);
        }

        [Fact]
        public void SimpleExtract_StoresTheBaselineByFileName()
        {
            // Path.Combine keeps the test independent of the platform's separator; only the last
            // segment is expected back as the file name.
            var extract = new SimpleExtract { BaselineFilePath = Path.Combine("dir", "base.jtl") };
            Assert.Equal("base.jtl", extract.BaselineFileName);

            // Setting the file name replaces the whole path with the bare name, dropping the "dir"
            // folder.
            extract.BaselineFileName = "read.jtl";
            Assert.Equal("read.jtl", extract.BaselineFilePath);
        }

        [Fact]
        public void Labels_ParameterLabelLeavesOutFeedType_EmptyLabelsAreEmpty()
        {
            // The SortedDictionary orders the keys A, B, giving a "; " joined label in key order;
            // FeedType is left out of the text.
            var label = new ParameterLabel { Parameters = new SortedDictionary<string, string> { ["FeedType"] = "X", ["B"] = "2", ["A"] = "1" } };
            Assert.Equal("A=1; B=2", label.DisplayLabel);
            // A dictionary holding only FeedType leaves nothing to show, so the label is an empty
            // string rather than null.
            Assert.Equal("", new ParameterLabel { Parameters = new SortedDictionary<string, string> { ["FeedType"] = "X" } }.DisplayLabel);

            // A zero user count alone still produces text; the label is empty when both counts are
            // zero.
            Assert.Equal("3 runs x 0 users", new PerfomanceLabel(3, 0).DisplayLabel);
            Assert.Equal("", new PerfomanceLabel(0, 0).DisplayLabel);
        }

        [Fact]
        public void DataFile_StaticFileIsItsLocalPath_DynamicFileIsItsName()
        {
            // FileInfo does not need the file to exist, so no temporary file is created here.
            var local = new FileInfo(Path.Combine(Path.GetTempPath(), "data.xml"));
            var dataFile = new DataFile("remote.xml");
            Assert.Equal(FileType.Dynamic, dataFile.Type);
            Assert.Equal("remote.xml", dataFile.Path);

            // Setting a local file turns a dynamic entry static: Name becomes the short file name
            // and Path the full local path.
            dataFile.SetDataFile(local);
            Assert.Equal(FileType.Static, dataFile.Type);
            Assert.Equal("data.xml", dataFile.Name);
            Assert.Equal(local.FullName, dataFile.Path);
        }

        [Fact]
        public void ConfigRecord_RoundTripsThroughItsJsonObject_OnOneLine()
        {
            var record = new ConfigRecord(DataFileType.Artifactory) { URL = "http://localhost/art", SourceFile = "/rt/tc/baseline/b.txt", TargetFileName = "b.txt", FileFolder = DataFileFolder.baseline };

            // The record is written to one line of JSON and parsed back through the JObject
            // constructor.
            var line = record.GetRecordString();
            var read = new ConfigRecord(JObject.Parse(line));

            Assert.DoesNotContain("\n", line);
            // The file type is stored by enum name, not by number.
            Assert.Equal("Artifactory", (string)record.GetRecordJObject()["FileType"]);
            Assert.Equal(DataFileType.Artifactory, read.FileType);
            Assert.Equal(DataFileFolder.baseline, read.FileFolder);
            Assert.Equal("/rt/tc/baseline/b.txt", read.SourceFile);
            // The display text joins URL and source file directly, then an arrow to folder/target
            // name.
            Assert.Equal("Artifactory: http://localhost/art/rt/tc/baseline/b.txt -> baseline/b.txt", read.DisplayText);
        }

        [Fact]
        public void DistributionLocation_RoundTrips_AndDefaultsToFolder()
        {
            var json = new JObject { ["type"] = "Folder", ["location"] = "/out" };
            // DeepEquals compares structure and values, so BuildJson must write back exactly the
            // type and location it read, with no extra properties.
            Assert.True(JToken.DeepEquals(json, new DistributionLocationsRecord(json).BuildJson()));
            // An empty object has no type, and the record falls back to Folder.
            Assert.Equal(DistributionLocationTypeEnum.Folder, new DistributionLocationsRecord(new JObject()).Type);
        }

        [Fact]
        public void BaselineItem_LeavesOutTheOpenSide()
        {
            // Only RightMargin is set, making the tolerance one-sided; the JSON then carries no
            // leftMargin property at all.
            var json = new BaselineItem { Particle = MetricParticleEnum.max, BaseValue = 10, ToleranceType = ToleranceTypeEnum.Percent, RightMargin = 20 }.BuildJSON();

            Assert.Equal("max", (string)json["particle"]);
            Assert.Equal("Percent", (string)json["toleranceType"]);
            Assert.Equal(20d, (double)json["rightMargin"]);
            Assert.Null(json["leftMargin"]);
        }

        [Fact]
        public void JMSCompareRecord_KeepsADynamicBaselineThroughItsJson()
        {
            // The baseline is a dynamic DataFile built from a bare name, so the round trip must
            // keep it dynamic rather than turn it into a local path.
            var record = new JMSCompareRecord { CompareType = JMSCompareType.BASELINE, BaselineFile = new DataFile("acks.xml"), MatchingDefinition = "m1" };

            var read = new JMSCompareRecord(record.ToJSON());

            Assert.Equal(FileType.Dynamic, read.BaselineFile.Type);
            Assert.Equal("acks.xml", read.BaselineFile.Name);
            Assert.Equal("m1", read.MatchingDefinition);
            // IsValid returns an empty string for a complete record and a message otherwise; a
            // BASELINE comparison without a baseline file is rejected.
            Assert.Equal("", read.IsValid());
            Assert.NotEqual("", new JMSCompareRecord { CompareType = JMSCompareType.BASELINE }.IsValid());
        }

        [Fact]
        public void ExtractStep_ReadsAFractionalToleranceOnACommaDecimalMachine()
        {
            // Json.NET accepts the unquoted names and single quotes; the tolerance 0.5 is a JSON
            // number whose reading must not depend on culture.
            var definition = JObject.Parse("{processingWorkflow:{name:'wf',actionType:'Extract',performanceDefinitions:[{name:'e',tolerances:{averageCPU:0.5}}]}}");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so running under it shows the step reader
            // does not parse with the current culture; finally restores the old culture for later
            // tests on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var step = new RegressionTool.Editors.TestCaseStep();
                RegressionTool.Editors.TestCaseDefinition.ReadProcessingWorkflow(definition, null, step);
                // Each Assert.Single demands exactly one extract and one baseline parameter from
                // the single performance definition.
                Assert.Equal(0.5, Assert.Single(Assert.Single(step.ExtractModel.Extracts).BaselineParameters).Tolerance);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TestSuiteEditor_FillsIncludedCasesFromTheRegionAndListsTheRestInNameOrder()
        {
            var model = new RegressionTool.Editors.TestSuites.TestSuiteModel(RegressionTool.Editors.TestSuites.TestSuiteTypeEnum.TestPlan);
            model.IncludedTestCases.Add(new RegressionTool.Editors.TestSuites.TestCaseSummary { ID = "b", StopTestSuiteOnFailure = true });
            // "gone" has no match in the available set given below.
            model.IncludedTestCases.Add(new RegressionTool.Editors.TestSuites.TestCaseSummary { ID = "gone" });
            var viewModel = new RegressionTool.Editors.TestSuites.TestSuiteEditorViewModel(model);

            // Each string is split on ':' into ID and name: a is Zeta, b is Beta, c is Alpha.
            viewModel.SetAvailableTestCases(new[] { "a:Zeta", "b:Beta", "c:Alpha" }.Select(x => x.Split(':'))
                .ToDictionary(x => x[0], x => new RegressionTool.Editors.TestSuites.TestCaseSummary { ID = x[0], Name = x[1] }));

            // Included entries take their names from the matching available cases; "gone" has none
            // and keeps an empty name, while order and the stop flag are kept.
            Assert.Equal(new[] { "Beta", "" }, model.IncludedTestCases.Select(x => x.Name));
            Assert.True(model.IncludedTestCases[0].StopTestSuiteOnFailure);
            // Available lists only the cases not included, sorted by name: Alpha (c) before Zeta
            // (a), not by ID.
            Assert.Equal(new[] { "Alpha", "Zeta" }, viewModel.AvailableTestCases.Select(x => x.Name));

            // Trace: Include appends c, giving b, gone, c; moving c by -2 gives c, b, gone; moving
            // the first entry by -1 leaves the order unchanged.
            viewModel.Include(viewModel.AvailableTestCases[0]);
            viewModel.Move(model.IncludedTestCases[2], -2);
            viewModel.Move(model.IncludedTestCases[0], -1);
            Assert.Equal(new[] { "c", "b", "gone" }, model.IncludedTestCases.Select(x => x.ID));
        }
    }
}
