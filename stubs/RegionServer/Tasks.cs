// Stand-in for the region server's task services: answers a WelriLor RunTaskRequest (its taskParameters) in
// the envelope the programs' WSWelriLor.ReadAnswer reads: status, the payload in "string" or "base64Binary"
// ("z64" payloads are base64 of zlib data), errors in errorMessage. File operations work on the folder;
// database requests are answered from the files db/MSG_TYPE.SUB_MSG_TYPE.* or db/SUB_MSG_TYPE.* of the folder;
// the deploy workflow unpacks an imported package into the folder.
// Extract requests (EXTRACT) are answered with the records of the folder's file extract/FEEDTYPE.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace RegionServer
{
    public class Tasks
    {
        static readonly XNamespace W = "http://www.elderen.com/2011/WelriLor-2-0";
        const string EmptyCursor = "<dbResponse><record><cursor><columns/></cursor></record></dbResponse>";

        readonly Region region;
        readonly Runs runs;

        public Tasks(Region region)
        {
            this.region = region;
            runs = new Runs(region);
        }

        /// <summary>A payload: text, or bytes sent as base64Binary.</summary>
        class Payload
        {
            public string Element = "string", Text = "";
            public static Payload Of(string text) => new Payload { Text = text ?? "" };
            /// <summary>The answer of a task that returns nothing: "ok", as XPanels' uploads and the monitoring screen's cancel read it.</summary>
            public static Payload Done => Of("ok");
            public static Payload Base64(string base64) => new Payload { Element = "base64Binary", Text = base64 };
            public static Payload Z64(byte[] data) => Base64(Region.Z64(data));
            public static Payload Z64(string text) => Base64(Region.Z64(text));
        }

        /// <summary>The answer envelope to a task message; what names the task for the log.</summary>
        public string Answer(string body, string user, out string what)
        {
            what = "";
            XElement status, data;
            try
            {
                var message = XElement.Parse(body);
                var pars = new Dictionary<string, string>();
                foreach (XElement p in message.Descendants().Where(e => e.Name.LocalName == "taskParameter"))
                    pars[p.Elements().First(e => e.Name.LocalName == "name").Value] = p.Elements().FirstOrDefault(e => e.Name.LocalName == "value")?.Value ?? "";
                string correlationId = message.Descendants().FirstOrDefault(e => e.Name.LocalName == "correlationId")?.Value;
                what = string.Join(" ", new[] { "Action", "ActionType", "FileOperation", "Operation", "StreamName", "WorkflowName", "Method" }
                    .Where(pars.ContainsKey).Select(k => pars[k]));
                Payload payload;
                // One task at a time, so runs and check-outs are read and written whole.
                lock (runs) payload = Run(pars, correlationId, user);
                status = new XElement(W + "status", "SUCCESS");
                data = new XElement(W + payload.Element, payload.Text);
            }
            catch (Exception e)
            {
                what += " failed: " + e.Message;
                status = new XElement(W + "status", "FAILED");
                data = new XElement(W + "errorMessage", e.Message);
            }
            return new XElement(W + "WelriLor", new XAttribute("welrilorVersion", "2-0"), new XAttribute("welrilorType", "RunTaskResponse"), status, data)
                .ToString(SaveOptions.DisableFormatting);
        }

        static string Get(Dictionary<string, string> pars, string name)
        {
            return pars.TryGetValue(name, out string v) ? v : "";
        }

        /// <summary>A zip entry for file, named by its path below folder when it is there.</summary>
        static KeyValuePair<string, string> Below(string folder, string file)
        {
            return new KeyValuePair<string, string>(folder != "" && file.StartsWith(folder + "/") ? file.Substring(folder.Length + 1) : file, file);
        }

        static IEnumerable<string> List(string commaSeparated)
        {
            return commaSeparated.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
        }

        Payload Run(Dictionary<string, string> p, string correlationId, string user)
        {
            string action = Get(p, "Action"), actionType = Get(p, "ActionType");
            switch (action)
            {
                case "GETFILES":
                    return Payload.Z64(region.Zip(List(Get(p, "FilesList")).SelectMany(f => region.Files(f)).Distinct().Select(f => Below("", f))));
                case "GETFOLDERSLISTING":
                    return Payload.Z64(string.Join("\n", List(Get(p, "FilesList")).SelectMany(region.Names)));
                case "LISTFILES":
                    return Payload.Z64(string.Join("\n", List(Get(p, "FilesList")).SelectMany(f => region.Files(f))));
                case "DELETEFILES":
                    foreach (string f in List(Get(p, "FilesList"))) region.Delete(f);
                    return Payload.Done;
                case "DELETEFOLDER":
                    region.Delete(Get(p, "Path"));
                    return Payload.Done;
                case "SAVEFILES":
                    // An archive put on the region is unpacked and removed; its entries are "estar/tpe/" and the path.
                    region.Unpack(Get(p, "FileName"));
                    return Payload.Done;
                case "FS_BATCH_FILE_OPERATION":
                    foreach (JObject o in JArray.Parse(Get(p, "Operations")))
                        region.Copy((string)o["source"], (string)o["target"], (string)o["operation"] == "MOVE");
                    return Payload.Done;
                case "FILE_OPERATIONS":
                    return FileOperation(p);
                case "LISTRUNS":
                    return Payload.Z64(runs.List(List(Get(p, "RunCorrelationID"))).ToString());
                case "MISMATCHES_PROFILES_OPERATIONS":
                    return Payload.Z64(runs.ProfileOperation(Get(p, "Operation"), Get(p, "RunCorrelationID"), Get(p, "TestCase"), Get(p, "ComparisonID"), p).ToString());
                case "LIVE_WORKSHEET_OPERATIONS":
                    return Payload.Z64(runs.WorksheetOperation(Get(p, "Operation"), Get(p, "RunCorrelationID"), Get(p, "TestCaseID"), Get(p, "ComparisonID"), Get(p, "Expression"), user).ToString());
            }
            // A file without a folder is one of the user's files (e.g. "/auto_tester/testcaseinfo/x.cfg").
            string Target(string name = "FileName") => Region.Rel(Get(p, "Folder") == "" ? Region.UserFiles : Get(p, "Folder"), Get(p, name));
            switch (actionType)
            {
                case "DOWNLOAD":
                    return Payload.Z64(region.Read(Target()));
                case "UPLOAD":
                    region.Write(Target(), Region.FromZ64(Get(p, "Data")));
                    return Payload.Done;
                case "DELETE":
                    region.Delete(Target());
                    return Payload.Done;
                case "RENAME":
                    region.Copy(Target(), Target("NewFileName"), true);
                    return Payload.Done;
                case "LISTFILES":
                    // The results folder also names its runs in progress by their running marks, as the results tree reads them.
                    return Payload.Of(string.Join("\n", region.Names(Target()).Concat(Target() == Runs.Results ? runs.Triggers() : new string[0])));
                case "DOWNLOADFOLDER":
                    // Entries are named by the folder as asked and the path below it; "FilesOnly" leaves its subfolders out.
                    string folder = Region.Rel(Get(p, "Root"), Get(p, "FileName"));
                    return Payload.Z64(region.Zip(region.Files(folder, Get(p, "Mode") == "FilesOnly")
                        .Select(f => new KeyValuePair<string, string>(Get(p, "FileName").TrimEnd('/') + "/" + Below(folder, f).Key, f))));
                case "CACHE":
                    // Entries are named by the paths asked, below the root given.
                    return Payload.Z64(region.Zip(Get(p, "FileName").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .SelectMany(path => region.Files(Region.Rel(Get(p, "Root"), path)).Select(f => Below(Region.Rel(Get(p, "Root")), f)))));
                case "EXECUTE":
                    if (Get(p, "StreamName") == "ExecuteDBRequest")
                        return Payload.Of(DBAnswer(Get(p, "DBRequest")));
                    if (Get(p, "StreamName") == "GetDBProcedures")
                        return Payload.Of(EmptyCursor);
                    if (Get(p, "WorkflowName") == "eagle_wrf_deploy")
                        return Deploy(Get(p, "ArtifactName"), correlationId);
                    if (p.ContainsKey("WorkflowName"))
                    {
                        runs.Record(correlationId, Get(p, "WorkflowName"), Get(p, "TestName"), Get(p, "TestType"), Get(p, "RunProfilePath"), user);
                        return Payload.Of(correlationId);
                    }
                    break;
                case "CANCEL":
                    runs.Cancel(Get(p, "CancelCorrelationId"), Get(p, "CancelWorkflowName"));
                    return Payload.Done;
                case "MONITOR":
                    return Payload.Base64(Convert.ToBase64String(Encoding.UTF8.GetBytes(runs.Monitor().ToString())));
                case "EXTRACT":
                    return Payload.Of(Extract(p));
            }
            throw new NotSupportedException("The stand-in region server does not do " + (action + " " + actionType).Trim() + ".");
        }

        /// <summary>
        /// The deploy workflow: the package put under data/msgcenter/cmw/in is unpacked into the folder as SAVEFILES
        /// archives are (its test files below "estar/tpe/") and removed; no run is recorded.
        /// </summary>
        Payload Deploy(string artifact, string correlationId)
        {
            region.Unpack("data/msgcenter/cmw/in/" + artifact);
            return Payload.Of(correlationId);
        }

        /// <summary>The run's files: FILE_OPERATIONS of the programs' run and results code.</summary>
        Payload FileOperation(Dictionary<string, string> p)
        {
            string id = Get(p, "RunCorrelationID");
            switch (Get(p, "FileOperation"))
            {
                case "LIST_FILES":
                    return Payload.Z64(new JArray(runs.Files(id, Get(p, "Recursive") == "Y").Select(f => f.Key)).ToString());
                case "GET_INITIAL_FILES_FOR_RUN":
                    return Payload.Z64(region.Zip(runs.Files(id, true)));
                case "GET_FILES_FOR_RUN_BY_LIST":
                    var files = runs.Files(id, true).ToDictionary(f => f.Key, f => f.Value);
                    var wanted = JArray.Parse(Get(p, "FilesToList")).Select(t => (string)t).ToList();
                    string missing = wanted.FirstOrDefault(w => !files.ContainsKey(w));
                    if (missing != null && Get(p, "FailOnNotFoundFiles") == "Y")
                        throw new FileNotFoundException("No such file in the run: " + missing);
                    return Payload.Z64(region.Zip(wanted.Where(files.ContainsKey).Select(w => new KeyValuePair<string, string>(w, files[w]))));
                case "DELETE_RUNS_RESULTS":
                    foreach (string run in List(id)) runs.Delete(run);
                    return Payload.Done;
                case "CANCEL_RUN":
                    runs.Cancel(id, null);
                    return Payload.Done;
            }
            throw new NotSupportedException("The stand-in region server does not do the file operation " + Get(p, "FileOperation") + ".");
        }

        /// <summary>
        /// EXTRACT, the Export Data tab's request: the feed type's extract (extract/FEEDTYPE.xml, a WelriLor message with one
        /// element a record) with the records whose elements named by the request's other parameters hold the values given.
        /// </summary>
        string Extract(Dictionary<string, string> p)
        {
            XDocument extract = XDocument.Parse(Encoding.UTF8.GetString(region.Read("extract/" + Get(p, "FeedType") + ".xml")));
            var filters = p.Where(f => !new[] { "ActionType", "StreamName", "FeedType", "OutputFormat" }.Contains(f.Key)).ToList();
            extract.Root.Elements().Where(r => filters.Any(f => (string)r.Element(r.Name.Namespace + f.Key) != f.Value)).Remove();
            return extract.ToString();
        }

        /// <summary>
        /// The answer file of an EagleDBMLRequest, by the MSG_TYPE and SUB_MSG_TYPE of its REQUEST; an
        /// empty cursor when the folder has none.
        /// </summary>
        string DBAnswer(string dbRequest)
        {
            XElement request = XElement.Parse(dbRequest).Element("REQUEST");
            string msgType = request?.Element("MSG_TYPE")?.Value, subType = request?.Element("SUB_MSG_TYPE")?.Value;
            string db = region.Full("db");
            if (string.IsNullOrEmpty(subType) || !Directory.Exists(db)) return EmptyCursor;
            string file = Directory.GetFiles(db, msgType + "." + subType + ".*").Concat(Directory.GetFiles(db, subType + ".*")).FirstOrDefault();
            return file == null ? EmptyCursor : File.ReadAllText(file);
        }
    }
}
