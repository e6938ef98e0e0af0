using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using SolmeNex.Core;

namespace MonitoringControls.Data
{
    /// <summary>
    /// Builds the WelriLor RunTaskRequest texts the monitoring screens send through IRequestManager.
    /// </summary>
    public static class MonitoringRequestDefinitions
    {
        public const string ControlMessageService = "http://www.eagleinvsys.com/welrilor-2-0_default_cm_control_message";
        public const string ExecWorkflowStream = "welrilor-2-0_default_cm_execwkfl";

        /// <summary>
        /// The envelope shared by every request: header, task identifier and the task parameters in order.
        /// </summary>
        static string GenerateRunTaskRequest(string sendTo, string businessTaskPrefix, IEnumerable<KeyValuePair<string, string>> pars, bool synchronous, string correlationId = null)
        {
            string msgId = Utils.GenerateUID();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<WelriLor welrilorVersion=""2-0"" welrilorType=""RunTaskRequest"" xsi:schemaLocation=""http://www.eagleinvsys.com/2011/WelriLor-2-0 welrilor-main-2-0.xsd"" xsi:type=""RunTaskRequest"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://www.eagleinvsys.com/2011/WelriLor-2-0"">");
            sb.Append("<header><messageId>" + msgId + "</messageId><sentBy>http://www.eagleinvsys.com/</sentBy><sendTo>" + SecurityElement.Escape(sendTo) + "</sendTo><creationTimestamp>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszz:00") + "</creationTimestamp></header>");
            sb.Append("<taskIdentifier><correlationId>" + SecurityElement.Escape(string.IsNullOrEmpty(correlationId) ? msgId : correlationId) + "</correlationId><businessTaskId>" + businessTaskPrefix + "_" + msgId + "</businessTaskId></taskIdentifier>");
            sb.Append("<taskTypeEnum>NEW</taskTypeEnum><synchronousExecution>" + (synchronous ? "yes" : "no") + "</synchronousExecution><taskParameters>");
            foreach (var p in pars)
                sb.Append("<taskParameter><name>" + SecurityElement.Escape(p.Key) + "</name><dataType>S</dataType><value>" + SecurityElement.Escape(p.Value ?? "") + "</value></taskParameter>");
            sb.Append("</taskParameters></WelriLor>");
            return sb.ToString();
        }

        static KeyValuePair<string, string> Par(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// Sends an EagleDBMLRequest to the ExecuteDBRequest stream; the answer is the dbResponse XML with its rows.
        /// </summary>
        public static string GenerateWSDBRequest(string dbRequest)
        {
            return GenerateRunTaskRequest(ControlMessageService, "DB_REQUEST", new[] { Par("ActionType", "EXECUTE"), Par("StreamName", "ExecuteDBRequest"), Par("DBRequest", dbRequest) }, true);
        }

        /// <summary>
        /// Downloads folder + path from the server; the answer is the file content.
        /// </summary>
        public static string GenerateDownloadRequestText(string folder, string path)
        {
            return GenerateRunTaskRequest(ControlMessageService, "DOWNLOAD", new[] { Par("ActionType", "DOWNLOAD"), Par("FileName", (folder ?? "") + path) }, true);
        }

        /// <summary>
        /// Lists the files of a folder of the user's files (where GenerateDownloadRequestText reads them,
        /// as WSWelriLor.WSListFiles names it), one name a line. An empty folder is refused through error.
        /// </summary>
        public static string GenerateListFilesRequestText(string folder, out string error, string ns, bool synchronous)
        {
            error = string.IsNullOrEmpty(folder) ? "No folder given." : "";
            return GenerateRunTaskRequest(string.IsNullOrEmpty(ns) ? ControlMessageService : ns, "LIST_FILES", new[] { Par("ActionType", "LISTFILES"), Par("FileName", folder) }, synchronous);
        }

        /// <summary>
        /// A monitor API call: nodes[0] is the method, the rest are its arguments in order
        /// (for instance GetEJMTasks, user, start date, end date, start time, end time).
        /// </summary>
        public static string GenerateMonitorAPIRequestText(string[] nodes, string ns)
        {
            var pars = new List<KeyValuePair<string, string>> { Par("ActionType", "MONITOR"), Par("Method", nodes[0]) };
            for (int i = 1; i < nodes.Length; i++)
                pars.Add(Par("Param" + i, nodes[i]));
            return GenerateRunTaskRequest(string.IsNullOrEmpty(ns) ? ControlMessageService : ns, "MONITOR_" + nodes[0].ToUpper(), pars, true);
        }

        /// <summary>
        /// Runs a workflow (or a rule service) at stream with the given parameters; an empty workflow
        /// name leaves WorkflowName to the parameters. A workflow given here is executed by the workflow
        /// stream, as WSWelriLor.WSRunWorkflow asks, unless the parameters name their own StreamName and
        /// ActionType. error is empty when the request could be built.
        /// </summary>
        public static string GenerateRunRequest(Dictionary<string, string> pars, out string error, string stream, string workflow, bool synchronous)
        {
            error = string.IsNullOrEmpty(stream) ? "No stream given." : "";
            var all = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(workflow))
            {
                if (!pars.ContainsKey("StreamName"))
                    all.Add(Par("StreamName", ExecWorkflowStream));
                if (!pars.ContainsKey("ActionType"))
                    all.Add(Par("ActionType", "EXECUTE"));
            }
            if (!string.IsNullOrEmpty(workflow) && !pars.ContainsKey("WorkflowName"))
                all.Add(Par("WorkflowName", workflow));
            all.AddRange(pars);
            return GenerateRunTaskRequest(stream, "RUN", all, synchronous);
        }

        /// <summary>
        /// Cancels the running instance corrId of a workflow, or all of its instances when corrId is empty.
        /// </summary>
        public static string GenerateCancelRequest(string workflow, Dictionary<string, string> pars, out string error, string corrId, bool synchronous)
        {
            error = string.IsNullOrEmpty(workflow) ? "No workflow given." : "";
            var all = new List<KeyValuePair<string, string>> { Par("ActionType", "CANCEL"), Par("StreamName", ExecWorkflowStream), Par("CancelWorkflowName", workflow), Par("CancelEvents", "1") };
            if (!string.IsNullOrEmpty(corrId))
                all.Add(Par("CancelCorrelationId", corrId));
            all.AddRange(pars);
            return GenerateRunTaskRequest(ControlMessageService, "CANCEL", all, synchronous);
        }
    }
}
