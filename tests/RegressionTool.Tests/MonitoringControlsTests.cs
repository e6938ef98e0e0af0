/*
 * Tests for the monitoring data layer: a storage object that sends a task query through a request
 * manager and loads the answer into tables, the builders of the XML service requests, the answer
 * decoder, and a few view helpers. A fake request manager answers synchronously with fixed text,
 * so the storage raises DataUpdateCompleted before DoRequest returns and each test can assert
 * right after the call. The storage gets its manager and completion handler before the first
 * DoRequest. Sent requests are checked by parsing their taskParameter elements into a name to
 * value dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using MonitoringControls.Communications;
using MonitoringControls.Data;
using SolmeNex.Windows.WorkflowsPropertiesUniform.Data;
using Xunit;

namespace RegressionTool.Tests
{
    public class MonitoringControlsTests
    {
        /// <summary>Answers every request at once with the text and flag it was given.</summary>
        class AnsweringRequestManager : IRequestManager
        {
            /// <summary>
            /// Returned as the answer when Ok is true, and used as the error text when Ok is false.
            /// </summary>
            public string Answer;
            public bool Ok = true;
            /// <summary>
            /// Every request text is kept in call order, so tests can parse what was sent.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public string WSRequest(string request, string parameters, string actionType, out string error, string sessionUID = "")
            {
                Requests.Add(request);
                // The answer goes either to the return value or to error, and the other gets an
                // empty string.
                error = Ok ? "" : Answer;
                return Ok ? Answer : "";
            }

            public void WSRequestAsync(string request, string parameters, string actionType, Action<string, bool> OnExecuted, string baseRequestType = "base64Binary", string sessionUID = "")
            {
                Requests.Add(request);
                // The callback runs before this method returns, so a caller using the asynchronous
                // path sees its completion at once.
                OnExecuted(Answer, Ok);
            }
        }

        /// <summary>
        /// Two orchestration rows, with C2 a child of C1, and one subtask row for C2; the
        /// TaskParams of C1 hold two '!' separated pairs used by the step details cache test.
        /// </summary>
        const string Answer =
            "<EJMTasks>" +
            "<OrchestrationDetails>" +
            "<row><CorrelationId>C1</CorrelationId><WorkflowName>wf_load</WorkflowName><TaskParams>RemoteFileName;in.dat!cm;CM7</TaskParams></row>" +
            "<row><CorrelationId>C2</CorrelationId><WorkflowName>wf_load</WorkflowName><ParentCorrelationId>C1</ParentCorrelationId></row>" +
            "</OrchestrationDetails>" +
            "<SubTasksData><row><msg_stat_id>11</msg_stat_id><correlation_id>C2</correlation_id></row></SubTasksData>" +
            "</EJMTasks>";

        /// <summary>
        /// The results list goes through a local because a lambda cannot capture an out parameter;
        /// the handler is attached before any request, so no completion event is missed.
        /// </summary>
        static DataStorage Storage(string answer, out AnsweringRequestManager manager, out List<ResultEventArg> results, bool ok = true)
        {
            var storage = new DataStorage();
            var answers = new List<ResultEventArg>();
            manager = new AnsweringRequestManager { Answer = answer, Ok = ok };
            storage.SetRequestManager(manager);
            storage.DataUpdateCompleted += (s, e) => answers.Add(e);
            results = answers;
            return storage;
        }

        [Fact]
        public void Refresh_SendsTheTaskQuery_AndFillsTheTablesFromTheAnswer()
        {
            var storage = Storage(Answer, out var manager, out var results);

            // The request string is split on '~': the first part becomes Method and the next five
            // become Param1 to Param5.
            storage.DoRequest("GetEJMTasks~jdoe~2026-12-01~2026-12-02~0800~1730");

            XNamespace ns = "http://www.eagleinvsys.com/2011/WelriLor-2-0";
            // The namespace is required because taskParameter, name and value are qualified
            // elements; without it Descendants finds nothing.
            var values = XDocument.Parse(manager.Requests.Single()).Descendants(ns + "taskParameter")
                .ToDictionary(p => (string)p.Element(ns + "name"), p => (string)p.Element(ns + "value"));
            Assert.Equal("GetEJMTasks", values["Method"]);
            Assert.Equal(new[] { "jdoe", "2026-12-01", "2026-12-02", "0800", "1730" }, Enumerable.Range(1, 5).Select(i => values["Param" + i]));

            Assert.True(results.Single().Success);
            Assert.True(storage.IsTablesLoaded());
            Assert.False(storage.IsRequestInProgress);
            // Both orchestration rows load, and the filter expression finds exactly the one child
            // of C1.
            Assert.Equal(2, storage.OrchestrationDetails.Rows.Count);
            Assert.Single(storage.OrchestrationDetails.Select("ParentCorrelationId = 'C1'"));
            Assert.Equal("11", storage.SubTasksData.Rows[0]["msg_stat_id"]);
            // ExpectedData is absent from the answer and is left with no columns.
            Assert.Empty(storage.ExpectedData.Columns.Cast<object>());
        }

        [Theory]
        [InlineData("", true, "Set the start and end")]
        [InlineData("GetEJMTasks~u~d~d~t~t", false, "No stream with name")]
        [InlineData("GetEJMTasks~u~d~d~t~t", true, "Unreadable answer")]
        public void Refresh_ReportsAFailure_WhenThePeriodIsMissing_TheRequestFails_OrTheAnswerIsNoXml(string request, bool ok, string message)
        {
            // With ok true the fake answers "not xml"; with ok false its failure text becomes the
            // error.
            var storage = Storage(ok ? "not xml" : "No stream with name 'x' exists", out var manager, out var results, ok);

            storage.DoRequest(request);

            // Each failure raises exactly one completion event with Success false and leaves the
            // tables unloaded; the empty request fails with a message about the period.
            Assert.False(results.Single().Success);
            Assert.StartsWith(message, results.Single().Message);
            Assert.False(storage.IsTablesLoaded());
        }

        [Fact]
        public void ANewAnswer_ReplacesTheRowsAndColumnsOfTheLastOne()
        {
            var storage = Storage(Answer, out var manager, out var results);
            storage.DoRequest("GetEJMTasks");
            // The second answer has only a TaskId column and no SubTasksData element.
            manager.Answer = "<EJMTasks><OrchestrationDetails><row><TaskId>T</TaskId></row></OrchestrationDetails></EJMTasks>";

            storage.DoRequest("GetEJMTasks");

            // Columns are rebuilt rather than merged: CorrelationId from the first answer is gone,
            // and SubTasksData is emptied even though the new answer does not mention it.
            Assert.Single(storage.OrchestrationDetails.Rows.Cast<object>());
            Assert.False(storage.OrchestrationDetails.Columns.Contains("CorrelationId"));
            Assert.Empty(storage.SubTasksData.Rows.Cast<object>());
        }

        [Theory]
        [InlineData("A;1!RemoteFileName;in.dat!B;2", "RemoteFileName", "in.dat", 3)]
        [InlineData("A;1!noseparator!A;2", "A", "2", 1)]
        [InlineData("Expr;x;y", "Expr", "x;y", 1)]
        [InlineData(null, null, null, 0)]
        public void ParseTaskParam_SplitsPairsOnBangAndTheFirstSemicolon(string text, string key, string value, int count)
        {
            // Traces: "A;1!RemoteFileName;in.dat!B;2" gives three pairs; in "A;1!noseparator!A;2"
            // the part without ';' is dropped and the later A wins; "Expr;x;y" splits only on the
            // first ';'; null gives an empty result.
            var pars = DataStorage.ParseTaskParam(text);

            Assert.Equal(count, pars.Count);
            if (key != null) Assert.Equal(value, pars[key]);
        }

        [Fact]
        public void StepDetailsCache_HoldsTheTaskParametersOfACorrelationId_Once()
        {
            var storage = Storage(Answer, out var manager, out var results);
            storage.DoRequest("GetEJMTasks");
            var rows = storage.OrchestrationDetails.Select("CorrelationId = 'C1'");

            // The second call for C1 must not add another row, so the cache keeps one row per
            // correlation id.
            storage.GetStepDetailsCache(rows, "C1");
            storage.GetStepDetailsCache(rows, "C1");

            var cached = storage.StepDetailsCache.Select("correlationId = 'C1'");
            Assert.Single(cached);
            // The cm column is filled from the cm;CM7 pair in the TaskParams of C1.
            Assert.Equal("CM7", cached[0]["cm"]);

            // Rebuilding the full cache gives one row for each of the two orchestration rows.
            storage.ReinitFullStepDetailsCache();
            Assert.Equal(2, storage.StepDetailsCache.Rows.Count);
        }

        [Fact]
        public void Raisers_HandTheirArgumentsAndTheStorageToTheScreens()
        {
            var storage = new DataStorage();
            var seen = new List<string>();
            storage.OnShowMessageDetails += (id, det, ds) => seen.Add("all " + id + " " + det + " " + (ds == storage));
            storage.OnShowFailedMessageDetails += (id, det, ds) => seen.Add("failed " + id);
            storage.OnShowFileStatistic += (s, e, id, file, ds) => seen.Add("stat " + s + " " + e + " " + id + " " + file);
            storage.OnRefreshProcessesRequested += () => seen.Add("refresh");

            // Each Rise method passes its arguments on to the subscribed handler, and the message
            // details event also hands over the storage itself.
            storage.RiseOnShowMessageDetailsChanged("5", "6");
            storage.RiseOnShowFailedMessageDetailsChanged("7", null);
            // The null third argument prints as nothing, which is why the expected text has a
            // double space.
            storage.RiseOnShowFileStatisticChanged("a", "b", null, "C1");
            storage.RiseOnRefreshProcessesRequested();

            Assert.Equal(new[] { "all 5 6 True", "failed 7", "stat a b  C1", "refresh" }, seen);
        }

        /// <summary>
        /// Maps each namespaced taskParameter name in a generated request to its value; a repeated
        /// name would make ToDictionary throw.
        /// </summary>
        static Dictionary<string, string> Parameters(string request)
        {
            XNamespace ns = "http://www.eagleinvsys.com/2011/WelriLor-2-0";
            return XDocument.Parse(request).Descendants(ns + "taskParameter")
                .ToDictionary(p => (string)p.Element(ns + "name"), p => (string)p.Element(ns + "value"));
        }

        [Fact]
        public void CancelRequest_NamesTheWorkflow_AndTheInstanceOnlyWhenGiven()
        {
            string error;
            // The same flag is passed in every call here; only the workflow name and correlation
            // id vary.
            var one = Parameters(MonitoringRequestDefinitions.GenerateCancelRequest("wf_load", new Dictionary<string, string>(), out error, "C1", true));
            var all = Parameters(MonitoringRequestDefinitions.GenerateCancelRequest("wf_load", new Dictionary<string, string>(), out error, "", true));

            Assert.Equal("", error);
            Assert.Equal("CANCEL", one["ActionType"]);
            Assert.Equal("wf_load", one["CancelWorkflowName"]);
            Assert.Equal("C1", one["CancelCorrelationId"]);
            // With an empty correlation id the parameter is left out entirely rather than sent
            // empty.
            Assert.False(all.ContainsKey("CancelCorrelationId"));
            // An empty workflow name is reported through error.
            MonitoringRequestDefinitions.GenerateCancelRequest("", new Dictionary<string, string>(), out error, "", true);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void RunRequest_GoesToTheStream_AndKeepsAWorkflowNameGivenInTheParameters()
        {
            string error;
            // With the last argument false the request asks for asynchronous execution and is
            // addressed to the given stream URL.
            string request = MonitoringRequestDefinitions.GenerateRunRequest(new Dictionary<string, string> { { "ActionType", "EXECUTE" }, { "Note", "a<b&c" } }, out error, "http://host/stream", "wf_run", false);
            var pars = Parameters(request);
            var kept = Parameters(MonitoringRequestDefinitions.GenerateRunRequest(new Dictionary<string, string> { { "WorkflowName", "mine" } }, out error, "http://host/stream", "wf_run", false));

            Assert.Contains("<sendTo>http://host/stream</sendTo>", request);
            Assert.Contains("<synchronousExecution>no</synchronousExecution>", request);
            Assert.Equal("wf_run", pars["WorkflowName"]);
            // The value a<b&c reads back intact, which shows it was escaped in the XML; unescaped,
            // XDocument.Parse would fail.
            Assert.Equal("a<b&c", pars["Note"]);
            // A WorkflowName already in the parameters wins over the workflow name argument.
            Assert.Equal("mine", kept["WorkflowName"]);
        }

        [Fact]
        public void DownloadDbAndListRequests_CarryTheirTarget()
        {
            string error;
            // FileName is the folder and file name joined as given, with no separator added.
            Assert.Equal("/eis/profiles/wf.ejmspf", Parameters(MonitoringRequestDefinitions.GenerateDownloadRequestText("/eis/profiles/", "wf.ejmspf"))["FileName"]);
            // The database request XML travels as the text value of DBRequest and reads back
            // unchanged.
            Assert.Equal("<EagleDBMLRequest/>", Parameters(MonitoringRequestDefinitions.GenerateWSDBRequest("<EagleDBMLRequest/>"))["DBRequest"]);
            Assert.Equal("/welrilor-2-0_workflows/", Parameters(MonitoringRequestDefinitions.GenerateListFilesRequestText("/welrilor-2-0_workflows/", out error, "", true))["FileName"]);
            Assert.Equal("", error);
        }

        /// <summary>
        /// Builds a one-entry zip archive in memory and returns it as base64, the packed form the
        /// parser must unpack.
        /// </summary>
        static string Zip(string name, string text)
        {
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddEntry(name, Encoding.UTF8.GetBytes(text));
                zip.Save(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        [Theory]
        [InlineData("zip", "base64Binary", "line1\nline2", "")]
        [InlineData("plain", "base64Binary", "<x>é</x>", "")]
        [InlineData("raw", "string", "a.wrf\nb.wrf", "")]
        [InlineData("raw", "dbResponse", "<rows><row><a>1</a></row></rows>", "")]
        [InlineData("zip", "dbResponse", "<rows><ERROR>ORA-00942</ERROR></rows>", "ORA-00942")]
        [InlineData("raw", "base64Binary", "not base64!", "The answer is not base64Binary data.")]
        [InlineData("raw", "string", "", "The server returned an empty answer.")]
        public void ParseRequest_DecodesTheAnswerByItsBaseType(string packing, string baseType, string text, string expectedError)
        {
            // "zip" and "plain" give base64 text, zipped or not; "raw" passes the text unchanged,
            // which for base64Binary is the invalid input case.
            string raw = packing == "zip" ? Zip("answer.xml", text) : packing == "plain" ? Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) : text;
            string error;

            // Traces from the rows: base64Binary accepts zipped or plain base64 and decodes UTF-8,
            // accented character included; string returns the text as is; dbResponse accepts raw
            // or zipped XML, and an ERROR element becomes the error with an empty result; bad
            // base64 and an empty answer each give a fixed message.
            string result = MonitoringRequestParser.ParseRequest(raw, out error, baseType);

            Assert.Equal(expectedError, error);
            Assert.Equal(expectedError == "" ? text : "", result);
        }

        [Fact]
        public void DashboardClasses_ComeInStatusOrder_WhateverTheArgumentOrder()
        {
            // Trace: arguments 2, 5, 1, 0, 3 come back as SUCCESS 5, FAILED 2, ACK 1, NO_DATA 0,
            // NACK 3, so each count is tied to its class by argument position and the output order
            // is fixed.
            var classes = MonitoringControls.Components.Dashboard.AssetClass.ConstructTestData(2, 5, 1, 0, 3);

            Assert.Equal(new[] { "SUCCESS 5", "FAILED 2", "ACK 1", "NO_DATA 0", "NACK 3" }, classes.Select(c => c.ClassDescr + " " + c.Total));
        }

        [Theory]
        [InlineData("<!DOCTYPE x SYSTEM \"a.dtd\"><x/>", "<x/>")]
        [InlineData("<x/>", "<x/>")]
        [InlineData("<!DOCTYPE x [<!ENTITY a 'b'>]><x/>", "<!DOCTYPE x [<!ENTITY a 'b'>]><x/>")]
        [InlineData(null, null)]
        public void ReplaceDOCTYPEinXML_DropsAnExternalDoctypeOnly(string xml, string expected)
        {
            // Rows: a SYSTEM doctype is removed, a document without one is unchanged, a doctype
            // with an internal subset is kept, and null returns null.
            Assert.Equal(expected, SolmeNex.Core.Utils.ReplaceDOCTYPEinXML(xml));
        }

        [Fact]
        public void ProcessInstancesItem_ReadsKnownKeysWithoutCase_AndIgnoresATrailingKey()
        {
            // The text alternates key and value on '|'; keys match without case, and the last key,
            // dangling, has no value and is ignored.
            var item = new TableDefs.ProcessInstancesItem("Workflow|W1|correlationId|C9|ProcessCorrelationId|P1|parentcorrelationid|X|dangling");
            // A repeated key keeps its last value, and a key never given stays null.
            var repeated = new TableDefs.ProcessInstancesItem("workflow|A|workflow|B");

            Assert.Equal(new[] { "W1", "C9", "P1", "X" }, new[] { item.workflow, item.correlationid, item.processcorrelationid, item.parentcorrelationid });
            Assert.Equal("B", repeated.workflow);
            Assert.Null(repeated.correlationid);
        }

        [Fact]
        public void FiltrableCollection_RemoveAtAndInsertUnderAFilter_KeepOriginAndTheVisibleListInStep()
        {
            var items = new MonitoringControls.Components.EJMComponents.TreeViewItemViewModel.FiltrableObservableCollection<string>(new[] { "a1", "b1", "a2", "b2" });
            // Visible items become b1 and b2, while the full list stays a1, b1, a2, b2.
            items.Filter = o => ((string)o).StartsWith("b");

            // Trace: RemoveAt(0) removes b1, the first visible item, from both lists; Insert(2,
            // "b3") places b3 at position 2 of the full list a1, a2, b2, so it shows before b2.
            items.RemoveAt(0);
            items.Insert(2, "b3");
            Assert.Equal(new[] { "b3", "b2" }, items);

            items.ClearFilter();
            // Clearing the filter shows the full list, confirming both edits reached it.
            Assert.Equal(new[] { "a1", "a2", "b3", "b2" }, items);
        }
    }
}
