/*
 * Checks the performance editors' models: a performance extract written by
 * BuildPerformanceDefinition reads back with the same settings, launch parameters combine the test
 * case's values with the interface defaults, EBS holdings requests are fixed to one service, and
 * tolerance records round-trip through the metrics collection. Each test builds a model in memory
 * and reads the result back through the model's JSON constructor or through a helper such as
 * RunProfile, so no server or file is involved.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.PerformanceExtractEditor;
using RegressionTool.Editors.PerformanceTestCase;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using Xunit;

namespace RegressionTool.Tests
{
    public class PerformanceTests
    {
        /// <summary>
        /// Request type index 1 and request mode index 2 read back below as "REST" and "Async via
        /// WelriLor API Client", so these indexes select entries of the editor's lists.
        /// </summary>
        private static PerformanceExtractModel NewMC2RestModel()
        {
            var model = new PerformanceExtractModel { CurrentName = "Perf1" };
            model.Extract.ObjectName = "ENTITYEXTRACT";
            model.Extract.Parameters = new Dictionary<string, string> { ["EntityId"] = "42" };
            model.Extract.ServiceType = ServiceType.ExtractService;
            model.Extract.RequestTypeIndex = 1;
            model.Extract.OutputFormat = OutputFormat.EagleJSON;
            model.Extract.RequestModeIndex = 2;
            model.Extract.UsersCount = 10;
            model.Extract.RunsCount = 5;
            model.Extract.IsSaveResponse = true;
            return model;
        }

        [Fact]
        public void PerformanceExtract_DefinitionReadsBackAsSaved()
        {
            // Wraps the single definition in the shape the reading constructor expects: a name,
            // plus a performanceDefinitions array under processingWorkflow.
            var definition = new JObject
            {
                ["name"] = "Perf1",
                ["processingWorkflow"] = new JObject { ["performanceDefinitions"] = new JArray(NewMC2RestModel().BuildPerformanceDefinition()) }
            };

            var read = new PerformanceExtractModel(null, definition, null, null);

            Assert.Equal("Perf1", read.CurrentName);
            Assert.Equal("ENTITYEXTRACT", read.Extract.ObjectName);
            Assert.Equal(new Dictionary<string, string> { ["EntityId"] = "42" }, read.Extract.Parameters);
            Assert.Equal(ServiceType.ExtractService, read.Extract.ServiceType);
            Assert.Equal("REST", read.RequestType);
            Assert.Equal(OutputFormat.EagleJSON, read.Extract.OutputFormat);
            Assert.Equal("Async via WelriLor API Client", read.RequestMode);
            Assert.Equal(10, read.Extract.UsersCount);
            Assert.Equal(5, read.Extract.RunsCount);
            Assert.True(read.Extract.IsSaveResponse);
            // A model just read from its definition must not count as changed.
            Assert.False(read.Dirty);
        }

        /// <summary>
        /// A run with overrides starts from the test case's values, and a performance run profile
        /// is named after them: a REST call asks for JSON, not EagleJSON.
        /// </summary>
        [Fact]
        public void PerformanceExtract_RunProfileIsNamedAfterTheTestCaseValues()
        {
            var model = NewMC2RestModel();
            // Index 0 is the mode that appears as "Sync" in the profile name below.
            model.Extract.RequestModeIndex = 0;
            model.ExternalInterface = new TcExternalInterface(new[]
            {
                new TcLaunchParameter { Name = "Users", DefaultValue = "99" },
                new TcLaunchParameter { Name = "Region", DefaultValue = "R1" }
            });

            var parameters = model.GetLaunchParameters().ToList();

            // Users takes the model's UsersCount of 10 over the interface default of 99, while
            // Region, which the model does not set, keeps its default.
            Assert.Equal("10", parameters.Single(x => x.Name == "Users").DefaultValue);
            Assert.Equal("R1", parameters.Single(x => x.Name == "Region").DefaultValue);
            // The name is built from the parameters: REST type, JSON because a REST call turns
            // EagleJSON into JSON, Sync mode, then 10 users as "10U" and 5 runs as "5R".
            Assert.Equal("MC2_REST_JSON_Sync_Jmeter_10U_5R", new RunProfile(parameters).GenerateRunProfileNameForPerf());
        }

        [Fact]
        public void EBSHoldings_RequestsGoToTheRuleServiceOnly()
        {
            var template = new EBSHoldingsTemplate();
            template.Extract.ObjectName = "HOLDINGS";

            var request = template.GetRequestParameters();

            // Service offers only the one value, so a holdings request cannot be sent anywhere
            // else.
            Assert.Equal(new[] { "EBS" }, EBSHoldingsTemplate.GetHardcodedParameters().Single(x => x.Name == "Service").AvailableValues);
            Assert.Equal("EBS", request["ActionType"]);
            // The object name set on the template is sent as the feed type.
            Assert.Equal("HOLDINGS", request["FeedType"]);
            Assert.Equal("WelriLor", request["OutputFormat"]);
        }

        /// <summary>Only the tolerances with a bound are saved, grouped by metric, and read back onto the same records.</summary>
        [Fact]
        public void PerformanceTestCase_BoundedTolerancesRoundTripThroughTheMetricsCollection()
        {
            var model = new PerformanceTestCaseModel();
            // A new model already holds a record for each metric and particle, named
            // "metric/particle".
            var mean = model.ToleranceRecords.Single(x => x.MetricName == "Response Time/mean");
            mean.BaseValue = 200;
            mean.ToleranceType = ToleranceTypeEnum.Percent;
            // Only the right margin is set, so the left side stays unbounded.
            mean.RightMargin = 10;

            // The record's name is split at the slash: "Response Time" becomes the metric entry,
            // and "mean" becomes its baseline particle.
            JArray metrics = model.BuildMetricsCollection();
            var read = new PerformanceTestCaseModel(new JObject { ["name"] = "P", ["processingWorkflow"] = new JObject { ["metricsCollection"] = metrics } });

            Assert.Equal("Response Time", (string)metrics.Single()["name"]);
            Assert.Equal("mean", (string)metrics.Single()["metricDetails"]["baselines"].Single()["particle"]);
            var readMean = read.ToleranceRecords.Single(x => x.MetricName == "Response Time/mean");
            Assert.Equal(200, readMean.BaseValue);
            Assert.Equal(ToleranceTypeEnum.Percent, readMean.ToleranceType);
            Assert.Equal(10, readMean.RightMargin);
            // An unset margin reads back as negative infinity, which is what unbounded means on
            // the left side.
            Assert.Equal(double.NegativeInfinity, readMean.LeftMargin);
        }
    }
}
