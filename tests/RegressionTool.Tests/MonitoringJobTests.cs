using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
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
            public string WSRequest(string request, string parameters, string actionType, out string error, string sessionUID = "")
            {
                return RequestManager.ReadAnswer(request, parameters, "base64Binary", null, out error);
            }

            public void WSRequestAsync(string request, string parameters, string actionType, Action<string, bool> OnExecuted, string baseRequestType = "base64Binary", string sessionUID = "")
            {
                string error, result;
                try
                {
                    result = RequestManager.ReadAnswer(request, parameters, baseRequestType, null, out error);
                }
                catch (Exception e)
                {
                    result = "";
                    error = e.Message;
                }
                OnExecuted(error == "" ? result : error, error == "");
            }
        }

        static string Envelope(string status, string body)
        {
            return "<WelriLor xmlns='http://www.elderen.com/2011/WelriLor-2-0'><status>" + status + "</status>" + body + "</WelriLor>";
        }

        static string Serve(string answer)
        {
            string host;
            SolmeNexTests.ServeOnce(answer, out host);
            SolmeNexTests.SignIn(host);
            return host;
        }

        [Theory]
        [InlineData("zlib")]
        [InlineData("bom")]
        public void MonitoringAnswer_WithFinishedAndRunningProcesses_FillsTheTreeDataWithBoth(string packing)
        {
            string tasks = "<EJMTasks><OrchestrationDetails>" +
                "<row><CorrelationId>C1</CorrelationId><WorkflowName>wf_done</WorkflowName><Status>SUCCESS</Status></row>" +
                "<row><CorrelationId>C2</CorrelationId><WorkflowName>wf_running</WorkflowName><Status>ACK</Status></row>" +
                "</OrchestrationDetails></EJMTasks>";
            byte[] data = packing == "zlib" ? ZlibStream.CompressString(tasks) : new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(tasks)).ToArray();
            Serve(Envelope("SUCCESS", "<base64Binary>" + Convert.ToBase64String(data) + "</base64Binary>"));
            var storage = new DataStorage();
            storage.SetRequestManager(new ReadingRequestManager());
            var results = new List<ResultEventArg>();
            storage.DataUpdateCompleted += (s, e) => results.Add(e);

            storage.DoRequest("GetEJMTasks~jdoe~2026-12-01~2026-12-02~0000~2359");

            Assert.True(results.Single().Success, results.Single().Message);
            Assert.Equal(new[] { "SUCCESS", "ACK" }, storage.OrchestrationDetails.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Status"]));
        }

        [Theory]
        [InlineData("<string>a.profile\nb.profile</string>", "string", "a.profile\nb.profile")]
        [InlineData("<string>a.profile\nb.profile</string>", "base64Binary", "a.profile\nb.profile")]
        [InlineData("", "base64Binary", "")]
        public void ListFilesAndCancelAnswers_GiveWhatTheirStringElementHolds(string body, string baseType, string expected)
        {
            Serve(Envelope("SUCCESS", body));
            string error;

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

            var e = Assert.ThrowsAny<Exception>(() => RequestManager.ReadAnswer("<x/>", "", "base64Binary", null, out error));

            Assert.Equal("No workflow wf_x", e.Message);
        }

        [Fact]
        public void RunNowOfAWorkflow_AsksTheWorkflowStreamToExecuteIt()
        {
            // As RunWithTagsWindow's Workflow action builds it: the form's parameters, the profile, the workflow name.
            var pars = new Dictionary<string, string> { { "Region", "EU" }, { "ProfileName", "daily.profile" } };
            string error;

            string request = MonitoringRequestDefinitions.GenerateRunRequest(pars, out error, "welrilor-2-0_default_cm_control_message", "wf_load", false);

            XNamespace ns = "http://www.eagleinvsys.com/2011/WelriLor-2-0";
            var values = XDocument.Parse(request).Descendants(ns + "taskParameter").ToDictionary(p => (string)p.Element(ns + "name"), p => (string)p.Element(ns + "value"));
            Assert.Equal("", error);
            Assert.Equal(WSWelriLor.ExecWorkflowStream, values["StreamName"]);
            Assert.Equal("EXECUTE", values["ActionType"]);
            Assert.Equal("wf_load", values["WorkflowName"]);
            Assert.Equal("daily.profile", values["ProfileName"]);
            Assert.Equal("EU", values["Region"]);
        }
    }
}
