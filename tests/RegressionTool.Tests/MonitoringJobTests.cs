/*
 * Checks the monitoring screen's request path against a region server started on the local host.
 * Serve starts a host that serves one canned answer, wrapped by Envelope, and signs in to it, so
 * it must run before the read it answers. RequestManager.ReadAnswer, or a DataStorage driven
 * through ReadingRequestManager, then turns that answer into text or into rows of the
 * OrchestrationDetails and SubTasksData tables. ReadingRequestManager runs each request
 * synchronously and calls its callback before WSRequestAsync returns, so Load can check the single
 * completion event as soon as DoRequest returns. The last test instead runs a full region server
 * on a temporary copy of its folder, starts workflows there and cancels them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zlib;
using MonitoringControls.Communications;
using MonitoringControls.Data;
using WSWelriLor = SolmeNex.DataExchange.WSWelriLor;
using SolmeNex.Windows.WorkflowsPropertiesUniform.Data;
using Xunit;

namespace RegressionTool.Tests
{
    /// <summary>The monitoring window's requests and answers, against a region server started on 127.0.0.1.</summary>
    public class MonitoringJobTests
    {
        /// <summary>Reads each answer as RequestManager's worker does, then calls back at once (no dispatcher under Mono).</summary>
        class ReadingRequestManager : IRequestManager
        {
            /// <summary>
            /// Ignores actionType and sessionUID and always reads the answer as base64Binary;
            /// unlike WSRequestAsync, it does not catch, so an exception from ReadAnswer reaches
            /// the caller.
            /// </summary>
            public string WSRequest(string request, string parameters, string actionType, out string error, string sessionUID = "")
            {
                return RequestManager.ReadAnswer(request, parameters, "base64Binary", null, out error);
            }

            /// <summary>
            /// Passes baseRequestType through to ReadAnswer, and turns any exception into an error
            /// message so that the callback is always invoked.
            /// </summary>
            public void WSRequestAsync(string request, string parameters, string actionType, Action<string, bool> OnExecuted, string baseRequestType = "base64Binary", string sessionUID = "")
            {
                string error, result;
                try
                {
                    result = RequestManager.ReadAnswer(request, parameters, baseRequestType, null, out error);
                }
                catch (Exception e)
                {
                    // An empty result marks the failure; only the error text is handed on.
                    result = "";
                    error = e.Message;
                }
                // Success is decided by an empty error alone. The callback gets the answer and
                // true, or the error text and false.
                OnExecuted(error == "" ? result : error, error == "");
            }
        }

        static string Envelope(string status, string body)
        {
            // The status element comes first and the body is appended verbatim, so a test controls
            // the success flag and the payload separately.
            return "<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>" + status + "</status>" + body + "</WelriLor>";
        }

        /// <summary>
        /// Returns the host without a scheme, in the form SignIn takes.
        /// </summary>
        static string Serve(string answer)
        {
            string host;
            SolmeNexTests.ServeOnce(answer, out host);
            SolmeNexTests.SignIn(host);
            return host;
        }

        /// <summary>The tree's data after the monitoring screen's request, which must succeed.</summary>
        static List<System.Data.DataRow> Monitor(string apiRequest)
        {
            // Rows are returned in table order, which the assertions on the Status column depend
            // on.
            return Load(apiRequest).OrchestrationDetails.Rows.Cast<System.Data.DataRow>().ToList();
        }

        static DataStorage Load(string apiRequest)
        {
            var storage = new DataStorage();
            storage.SetRequestManager(new ReadingRequestManager());
            var results = new List<ResultEventArg>();
            // Subscribes before DoRequest, because with ReadingRequestManager the event fires
            // inside DoRequest itself.
            storage.DataUpdateCompleted += (s, e) => results.Add(e);
            storage.DoRequest(apiRequest);
            // Single() also fails the test if the request raised no completion event or more than
            // one; the event's Message becomes the failure text.
            Assert.True(results.Single().Success, results.Single().Message);
            return storage;
        }

        [Theory]
        [InlineData("zlib")]
        [InlineData("bom")]
        public void MonitoringAnswer_WithFinishedAndRunningProcesses_FillsTheTreeDataWithBoth(string packing)
        {
            // One finished row and one row still running, so the test proves both kinds reach the
            // tree's data.
            string tasks = "<EJMTasks><OrchestrationDetails>" +
                "<row><CorrelationId>C1</CorrelationId><WorkflowName>wf_done</WorkflowName><Status>SUCCESS</Status></row>" +
                "<row><CorrelationId>C2</CorrelationId><WorkflowName>wf_running</WorkflowName><Status>ACK</Status></row>" +
                "</OrchestrationDetails></EJMTasks>";
            // Each packing must decode to the same XML: "zlib" compresses the text, and "bom"
            // prefixes the plain UTF-8 bytes with the three-byte UTF-8 byte order mark.
            byte[] data = packing == "zlib" ? ZlibStream.CompressString(tasks) : new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(tasks)).ToArray();
            Serve(Envelope("SUCCESS", "<base64Binary>" + Convert.ToBase64String(data) + "</base64Binary>"));

            var rows = Monitor("GetEJMTasks~jdoe~2026-12-01~2026-12-02~0000~2359");

            // The statuses come back in the order the rows appear in the answer.
            Assert.Equal(new[] { "SUCCESS", "ACK" }, rows.Select(r => (string)r["Status"]));
        }

        /// <summary>
        /// A string element is read as text whatever base type is asked for, and an empty body or
        /// an empty element yields an empty result with no error.
        /// </summary>
        [Theory]
        [InlineData("<string>a.profile\nb.profile</string>", "string", "a.profile\nb.profile")]
        [InlineData("<string>a.profile\nb.profile</string>", "base64Binary", "a.profile\nb.profile")]
        [InlineData("", "base64Binary", "")]
        [InlineData("<string></string>", "string", "")]
        public void ListFilesAndCancelAnswers_GiveWhatTheirStringElementHolds(string body, string baseType, string expected)
        {
            Serve(Envelope("SUCCESS", body));
            string error;

            // The generator's out error is overwritten by ReadAnswer's, so the assertion below
            // checks only the read.
            string result = RequestManager.ReadAnswer(MonitoringRequestDefinitions.GenerateListFilesRequestText("/profile/workflows/", out error, "", true),
                "/profile/workflows/", baseType, null, out error);

            Assert.Equal("", error);
            Assert.Equal(expected, result);
        }

        [Fact]
        public void ARefusedRequest_FailsWithTheServersMessage()
        {
            Serve(Envelope("FAILED", "<errorMessage>No workflow wf_x</errorMessage>"));
            string error;

            // A FAILED status makes ReadAnswer throw rather than report through its out parameter,
            // and the errorMessage text becomes the exception message.
            var e = Assert.ThrowsAny<Exception>(() => RequestManager.ReadAnswer("<x/>", "", "base64Binary", null, out error));

            Assert.Equal("No workflow wf_x", e.Message);
        }

        [Fact]
        public void RunNowOfAWorkflow_IsRecordedByTheRegion_AndMonitoringListsItInTheTreesData()
        {
            // The stand-in region server on a copy of its folder, since the run is written there.
            var server = RegionServerJobTests.ServeCopy(out string address, out string folder);
            // SignIn takes host and port without the scheme.
            string host = address.Substring("http://".Length);
            try
            {
                SolmeNexTests.SignIn(host);
                // As RunWithTagsWindow's Workflow action builds it and its Run Now sends it.
                var pars = new Dictionary<string, string> { { "Region", "EU" }, { "ProfileName", "daily.profile" } };
                string error;
                string request = MonitoringRequestDefinitions.GenerateRunRequest(pars, out error, "welrilor-2-0_default_cm_control_message", "wf_load", false);
                Assert.Contains("<name>StreamName</name><dataType>S</dataType><value>" + WSWelriLor.ExecWorkflowStream + "</value>", request);

                // The answer to a run request is the new run's correlation id, and it is used
                // below as the key into the monitoring rows.
                string correlationId = RequestManager.ReadAnswer(request, "workflow", "base64Binary", null, out error);

                Assert.Equal("", error);
                // ToDictionary throws on a repeated CorrelationId, so this also checks that each
                // run is listed once.
                var rows = Monitor("GetEJMTasks~u~2026-01-01~2026-12-31~0000~2359").ToDictionary(r => (string)r["CorrelationId"]);
                Assert.Equal("wf_load", rows[correlationId]["WorkflowName"]);
                Assert.Equal("SUCCESS", rows[correlationId]["Status"]);
                // The run already present in the shipped folder stays listed next to the new one.
                Assert.Equal("welrilor_regression_workflow", rows["5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21"]["WorkflowName"]);

                // A run of the test case started as the run tab starts it runs while its progress file says so; its steps are
                // its workflow's tasks; Stop Process ends it.
                string run = Guid.NewGuid().ToString();
                // Result blocks until the run request completes, and a false isNegative means the
                // region accepted it.
                Assert.False(WSWelriLor.WSRunWorkflow(GlobalConfigs.BACK_END_WORKFLOW_NAME, new Dictionary<string, string> { { "TestName", "Sample_TC" }, { "TestType", "TEST_CASE" } }, guid: run).Result.isNegative);
                var storage = Load("GetEJMTasks~u~2026-01-01~2026-12-31~0000~2359");
                // DataTable.Select takes a filter expression, so the run id is quoted inside it.
                var steps = storage.SubTasksData.Select("correlation_id = '" + run + "'");
                Assert.Equal(new[] { "Load", "Extract", "Compare" }, steps.Select(r => (string)r["msg_stream_title"]));
                Assert.Equal(new[] { "ACK", "ACK", "ACK" }, steps.Select(r => (string)r["processing_status"]));
                Assert.Equal("ACK", storage.OrchestrationDetails.Select("CorrelationId = '" + run + "'").Single()["Status"]);
                // The action type argument is ignored by ReadingRequestManager.WSRequest, so only
                // the correlation id inside the cancel request selects the run.
                new ReadingRequestManager().WSRequest(MonitoringRequestDefinitions.GenerateCancelRequest("welrilor_regression_workflow", new Dictionary<string, string>(), out error, run, true),
                    "welrilor_regression_workflow", "cancelling", out error);
                Assert.Equal("", error);
                Assert.Equal("FAILED", Monitor("GetEJMTasks~u~2026-01-01~2026-12-31~0000~2359").Single(r => (string)r["CorrelationId"] == run)["Status"]);

                // Stop All Instances (no correlation id) ends the runs in progress and leaves the finished ones.
                string other = Guid.NewGuid().ToString();
                Assert.False(WSWelriLor.WSRunWorkflow(GlobalConfigs.BACK_END_WORKFLOW_NAME, new Dictionary<string, string> { { "TestName", "Sample_TC" }, { "TestType", "TEST_CASE" } }, guid: other).Result.isNegative);
                // An empty correlation id asks for every run in progress to be cancelled.
                new ReadingRequestManager().WSRequest(MonitoringRequestDefinitions.GenerateCancelRequest("welrilor_regression_workflow", new Dictionary<string, string>(), out error, "", true),
                    "welrilor_regression_workflow", "cancelling all", out error);
                rows = Monitor("GetEJMTasks~u~2026-01-01~2026-12-31~0000~2359").ToDictionary(r => (string)r["CorrelationId"]);
                // The cancelled run reads FAILED, while the finished shipped run keeps SUCCESS.
                Assert.Equal(new[] { "FAILED", "SUCCESS" }, new[] { other, "5b7e0c1a-2f4d-4c3b-9e61-0a8d7c5f3e21" }.Select(id => (string)rows[id]["Status"]));
            }
            finally
            {
                // The server is stopped before its folder is deleted, because it serves files from
                // there.
                server.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
