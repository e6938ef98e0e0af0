// Stand-in for the region server's workflow runs: a run is recorded, not executed. It gets a folder under the
// results named by its correlation id, test, type and start time, holding run.json (what LISTRUNS and MONITOR
// answer) and the progress and results files prepared for its test (else those of a run that finished with
// nothing compared). A run is in progress while its progress file says so (cancelling it marks it FAILED there);
// MONITOR gives it the steps of its workflow's file. Mismatches profiles and live worksheet check-outs are kept as
// files in the run's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RegionServer
{
    public class Runs
    {
        public const string Results = "data/msgcenter/auto_tester/results";
        /// <summary>The files prepared for the runs of a test, one folder a test; nothing_compared for the others.</summary>
        public const string Prepared = "data/msgcenter/auto_tester/prepared";
        const string Stamp = "yyyy-MM-dd-HH-mm-ss";
        /// <summary>The workflows' files, as ExportWorkflow.Make writes them: one step element a step.</summary>
        const string Workflows = "dynamic/msgcenter/welrilor-2-0_workflows";

        readonly Region region;

        public Runs(Region region)
        {
            this.region = region;
        }

        /// <summary>The recorded runs: their folders and run.json.</summary>
        IEnumerable<KeyValuePair<string, JObject>> All()
        {
            string results = region.Full(Results);
            if (!Directory.Exists(results)) return new KeyValuePair<string, JObject>[0];
            return Directory.GetDirectories(results).Where(d => File.Exists(Path.Combine(d, "run.json"))).OrderBy(d => d)
                .Select(d => new KeyValuePair<string, JObject>(Results + "/" + Path.GetFileName(d), Follow(d, JObject.Parse(File.ReadAllText(Path.Combine(d, "run.json"))))))
                .ToList();
        }

        /// <summary>
        /// The run, IN_PROGRESS while its progress file says so, as the results reader takes it: fewer test cases
        /// started than counted, or a status IN_PROGRESS. A cancelled run stays cancelled.
        /// </summary>
        static JObject Follow(string folder, JObject run)
        {
            string path = Path.Combine(folder, "progress_statuses.xml");
            if ((string)run["runStatus"] != "COMPLETED" || !File.Exists(path)) return run;
            XElement progress = XElement.Load(path);
            if (progress.Descendants("status").Any(s => s.Value == "IN_PROGRESS")
                || int.TryParse((string)progress.Descendants("testCasesCount").FirstOrDefault(), out int count) && progress.Descendants("progressStatus").Count() < count)
                run["runStatus"] = "IN_PROGRESS";
            return run;
        }

        KeyValuePair<string, JObject> Find(string correlationId)
        {
            var run = All().FirstOrDefault(r => (string)r.Value["correlationID"] == correlationId);
            if (run.Key == null) throw new ArgumentException("No run with the correlation id " + correlationId + ".");
            return run;
        }

        void Save(string folder, JObject run, string logLine)
        {
            region.Write(folder + "/run.json", Encoding.UTF8.GetBytes(run.ToString()));
            File.AppendAllText(region.Full(folder + "/run-log.log"), DateTime.Now.ToString("HH:mm:ss") + " " + logLine + Environment.NewLine);
        }

        public void Record(string correlationId, string workflow, string test, string type, string runProfilePath, string user)
        {
            DateTime now = DateTime.Now;
            string folder = Results + "/" + test + "_" + correlationId + "_" + user + "_" + now.ToString(Stamp);
            region.Copy(Prepared + "/" + (test != "" && Directory.Exists(region.Full(Prepared + "/" + test)) ? test : "nothing_compared"), folder, false);
            var run = new JObject
            {
                { "correlationID", correlationId }, { "testPlanName", test }, { "testType", type }, { "workflowName", workflow }, { "username", user },
                { "startDate", now.ToString(Stamp) }, { "duration", "0" }, { "runStatus", "COMPLETED" },
                { "runProfilePath", runProfilePath }, { "runProfileName", Path.GetFileNameWithoutExtension(runProfilePath) },
                { "resultFolderPath", folder }, { "resultArchivePath", "" }
            };
            Save(folder, run, "Recorded the run of " + test + " by " + user + ": the stand-in region server does not execute it.");
        }

        /// <summary>Marks the run cancelled, or every run of the workflow still in progress when no id is given.</summary>
        public void Cancel(string correlationId, string workflow)
        {
            var runs = string.IsNullOrEmpty(correlationId) ? All().Where(r => (string)r.Value["workflowName"] == workflow && (string)r.Value["runStatus"] == "IN_PROGRESS").ToList() : new List<KeyValuePair<string, JObject>> { Find(correlationId) };
            foreach (var run in runs)
            {
                run.Value["runStatus"] = "CANCELLED";
                string progress = region.Full(run.Key + "/progress_statuses.xml");
                if (File.Exists(progress)) File.WriteAllText(progress, File.ReadAllText(progress).Replace("<status>IN_PROGRESS</status>", "<status>FAILED</status>"));
                Save(run.Key, run.Value, "Cancelled.");
            }
        }

        public void Delete(string correlationId)
        {
            region.Delete(Find(correlationId).Key);
        }

        /// <summary>The run's files: their names below the run's folder and their paths; top level only unless recursive.</summary>
        public IEnumerable<KeyValuePair<string, string>> Files(string correlationId, bool recursive)
        {
            string folder = Find(correlationId).Key;
            return region.Files(folder, !recursive).Select(f => new KeyValuePair<string, string>(f.Substring(folder.Length + 1), f)).ToList();
        }

        /// <summary>The running marks of the regions before run listing, &lt;id&gt;.trigger beside the runs' folders: one a run in progress.</summary>
        public IEnumerable<string> Triggers()
        {
            return All().Where(r => (string)r.Value["runStatus"] == "IN_PROGRESS").Select(r => (string)r.Value["correlationID"] + ".trigger").ToList();
        }

        /// <summary>LISTRUNS: the runs (those of the ids when given) by day, oldest first, as the region dialog reads them.</summary>
        public JArray List(IEnumerable<string> correlationIds)
        {
            var ids = new HashSet<string>(correlationIds);
            return new JArray(All().Select(r => r.Value).Where(r => ids.Count == 0 || ids.Contains((string)r["correlationID"]))
                .OrderBy(r => (string)r["startDate"]).GroupBy(r => ((string)r["startDate"]).Substring(0, 10))
                .Select(day => new JObject { { "runDate", day.Key }, { "runs", new JArray(day) } }));
        }

        /// <summary>MONITOR: the runs as the monitoring screen's orchestration tables.</summary>
        public XElement Monitor()
        {
            Func<JObject, string> time = r => DateTime.ParseExact((string)r["startDate"], Stamp, null).ToString("yyyy-MM-dd HH:mm:ss");
            // The monitoring screen knows the task statuses ACK (running), SUCCESS and FAILED.
            Func<JObject, string> status = r => (string)r["runStatus"] == "COMPLETED" ? "SUCCESS" : (string)r["runStatus"] == "IN_PROGRESS" ? "ACK" : "FAILED";
            var runs = All().Select(r => r.Value).ToList();
            return new XElement("EJMTasks",
                new XElement("Orchestration", runs.Select(r => new XElement("row",
                    new XElement("correlation_id", (string)r["correlationID"]), new XElement("status", status(r))))),
                new XElement("OrchestrationDetails", runs.Select(r => new XElement("row",
                    new XElement("CorrelationId", (string)r["correlationID"]), new XElement("WorkflowName", (string)r["workflowName"]),
                    new XElement("BusinessTaskId", (string)r["testPlanName"]), new XElement("Status", status(r)),
                    new XElement("StartTime", time(r)), new XElement("EndTime", time(r)), new XElement("ActionType", "EXECUTE")))),
                new XElement("SubTasksData", Steps(runs, time, status)));
        }

        /// <summary>
        /// SubTasksData: the steps of each run, one a task of its workflow's file (its steps after the first, the
        /// begin shape), with the run's status and times (a workflow without a file gives none); msg_stat_id numbers them all.
        /// </summary>
        List<XElement> Steps(List<JObject> runs, Func<JObject, string> time, Func<JObject, string> status)
        {
            var rows = new List<XElement>();
            foreach (JObject r in runs)
            {
                string wrf = region.Full(Workflows + "/" + (string)r["workflowName"] + ".wrf");
                if (!File.Exists(wrf)) continue;
                foreach (XElement step in XElement.Load(wrf).Elements("step").Skip(1))
                    rows.Add(new XElement("row",
                        new XElement("correlation_id", (string)r["correlationID"]), new XElement("msg_stat_id", rows.Count + 1),
                        new XElement("msg_stream_title", (string)step.Attribute("name")), new XElement("processing_status", status(r)),
                        new XElement("start_processing_time", time(r)), new XElement("end_processing_time", time(r))));
            }
            return rows;
        }

        /// <summary>MISMATCHES_PROFILES_OPERATIONS: revisions 1, 2, ... of a comparison's profile, kept as files, each the one before merged with the updates sent.</summary>
        public JObject ProfileOperation(string operation, string correlationId, string testCase, string comparison, Dictionary<string, string> p)
        {
            string folder = Find(correlationId).Key + "/profiles/" + testCase + "/" + comparison;
            var revisions = Directory.Exists(region.Full(folder))
                ? Directory.GetFiles(region.Full(folder), "*.json").Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).OrderBy(n => n).ToList() : new List<int>();
            if (operation == "GET_REVISION")
            {
                int revision = string.IsNullOrEmpty(p["Revision"]) ? revisions.LastOrDefault() : int.Parse(p["Revision"]);
                if (!revisions.Contains(revision)) return new JObject();
                string path = folder + "/" + revision + ".json";
                JObject reply = JObject.Parse(Encoding.UTF8.GetString(region.Read(path)));
                reply["profilePath"] = path;
                reply["sourceTestCaseName"] = testCase;
                reply["runSequence"] = revision;
                return reply;
            }
            if (operation != "CREATE_REVISION") throw new NotSupportedException("The stand-in region server does not do the profile operation " + operation + ".");
            var saved = Merge(revisions.Count == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(region.Read(folder + "/" + revisions.Last() + ".json"))), p, comparison);
            region.Write(folder + "/" + (revisions.LastOrDefault() + 1) + ".json", Encoding.UTF8.GetBytes(saved.ToString()));
            // Done at once: the region answers a request id only for a request it runs later.
            return new JObject { { "requestStatus", "COMPLETED" }, { "estimatedTimeout", 0 } };
        }

        /// <summary>
        /// A new revision as the region merges it (MismatchesProfile.MergeProfiles of the updates into the previous
        /// revision, for the comparison only): the comments libraries merged by message, the updates' comment ids
        /// renumbered to the merged library's; an entry sent replaces the one of the same identity (ProfileEntry.Equals:
        /// target, comparison, key values and, for a cell, its comment's mismatch type, name-path type and node; a
        /// comparison configuration by its target).
        /// </summary>
        static JObject Merge(JObject previous, Dictionary<string, string> p, string comparison)
        {
            Func<string, JToken> read = text => JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            var merged = new JObject();
            var ids = new Dictionary<string, Dictionary<int, int>>();
            foreach (string kind in new[] { "Current", "Prior" })
            {
                var library = ((JArray)read((string)previous[kind.ToLower() + "Comments"] ?? "[]")).Cast<JObject>().ToList();
                JObject entry = library.FirstOrDefault(e => (string)e["leftFileID"] == comparison);
                if (entry == null) library.Add(entry = new JObject { { "leftFileID", comparison }, { "comments", new JArray() } });
                var comments = (JArray)entry["comments"];
                var renumbered = ids[kind.ToLower() + "CommentID"] = new Dictionary<int, int>();
                foreach (JObject sent in read(p[kind + "Comments"]).Where(e => (string)e["leftFileID"] == comparison).SelectMany(e => e["comments"]))
                {
                    JObject same = comments.Cast<JObject>().FirstOrDefault(c => (string)c["message"] == (string)sent["message"]);
                    if (same == null)
                        comments.Add(same = new JObject { { "id", Enumerable.Range(1, comments.Count + 1).First(n => comments.All(c => (int)c["id"] != n)) }, { "message", sent["message"] } });
                    renumbered[(int)sent["id"]] = (int)same["id"];
                }
                entry["comments"] = new JArray(comments.OrderBy(c => (int)c["id"]));
                merged[kind.ToLower() + "Comments"] = new JArray(library).ToString(Formatting.None);
            }
            Func<string, IEnumerable<JObject>> lines = text => (text ?? "").Split('\r', '\n').Where(l => l.Trim().StartsWith("{")).Select(l => (JObject)read(l));
            Func<JObject, string> identity = e => e["target"] + "|" + e["testCaseName"] + "|" + ((string)e["entryType"] == "comparisonConfiguration" ? ""
                : e["keyValues"].ToString(Formatting.None) + ((string)e["target"] == "cell" ? "|" + e["mismatchType"] + "|" + e["namePathType"] + "|" + e["node"] : ""));
            var profile = new Dictionary<string, JObject>();
            foreach (JObject e in lines((string)previous["profile"])) profile[identity(e)] = e;
            foreach (JObject e in lines(p["Profile"]).Where(e => (string)e["testCaseName"] == comparison))
            {
                foreach (JObject c in (e["comments"] ?? new JArray()).Append(e))
                    foreach (var renumbered in ids)
                        if (c[renumbered.Key] != null && renumbered.Value.TryGetValue((int)c[renumbered.Key], out int id)) c[renumbered.Key] = id;
                profile[identity(e)] = e;
            }
            // As MismatchesProfile.ToString writes it: a ";comparison" line before each comparison's entries.
            merged["profile"] = string.Concat(profile.Values.GroupBy(e => (string)e["testCaseName"]).OrderBy(g => g.Key)
                .Select(g => ";" + g.Key + Environment.NewLine + string.Concat(g.Select(e => e.ToString(Formatting.None) + Environment.NewLine))));
            return merged;
        }

        /// <summary>
        /// LIVE_WORKSHEET_OPERATIONS: the check-outs of a comparison (user, expression and the records it asks
        /// for) kept in a file. A check-out holds its records and fails with reason 1, naming them, only where
        /// another user holds one of them.
        /// </summary>
        public JObject WorksheetOperation(string operation, string correlationId, string testCase, string comparison, string expression, string user)
        {
            string path = Find(correlationId).Key + "/livesheet/" + testCase + "_" + comparison + ".json";
            var checkOuts = File.Exists(region.Full(path)) ? JArray.Parse(File.ReadAllText(region.Full(path))).Cast<JObject>().ToList() : new List<JObject>();
            var others = checkOuts.Where(c => (string)c["user"] != user).ToList();
            Func<string, int, string, JObject, JObject> status = (s, code, reason, data) => new JObject
            {
                { "statusItem", new JObject { { "status", s }, { "reasonCode", code }, { "reasonDescription", reason } } }, { "additionalData", data }
            };
            // The answers name a record's key columns by reference to keyIdentifiers (a key column named alike on both sides).
            var asked = Records(expression);
            var names = asked.SelectMany(r => r.Properties().Select(k => k.Name)).Distinct().ToList();
            var keyIdentifiers = new JArray(names.Select((n, i) => new JObject { { "id", i }, { "key", new JObject { { "l", n }, { "r", n } } } }));
            Func<IEnumerable<JObject>, JArray> named = records => new JArray(records.Select(r => new JArray(r.Properties().Select(k => new JObject { { "keyRef", names.IndexOf(k.Name) }, { "value", k.Value } }))));
            if (operation == "CHECKOUT")
            {
                var held = others.Select(o => new { o, records = ((JArray)o["records"]).Cast<JObject>().Where(r => asked.Any(a => JToken.DeepEquals(a, r))).ToList() })
                    .Where(h => h.records.Count > 0).ToList();
                if (held.Count > 0)
                    return status("FAILED", 1, "The records are checked out by another user", new JObject
                    {
                        { "intersections", new JArray(held.Select(h => new JObject { { "expression", h.o["expression"] }, { "user", h.o["user"] }, { "records", named(h.records) } })) },
                        { "keyIdentifiers", keyIdentifiers }
                    });
                others.Add(new JObject { { "user", user }, { "expression", expression }, { "records", new JArray(asked) } });
            }
            else if (operation != "CHECKIN")
                throw new NotSupportedException("The stand-in region server does not do the live worksheet operation " + operation + ".");
            region.Write(path, Encoding.UTF8.GetBytes(new JArray(others).ToString()));
            return status("SUCCESS", 0, "", new JObject { { "keyIdentifiers", keyIdentifiers }, { "records", named(asked) } });
        }

        /// <summary>
        /// The records an expression asks for, each its key columns and values: the groups joined by OR whose
        /// conditions, joined by AND, all read "PK_column" = "value" (as the grids write them); other groups name none.
        /// </summary>
        static List<JObject> Records(string expression)
        {
            return (expression ?? "").Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries)
                .Select(group => group.Split(new[] { " AND " }, StringSplitOptions.None).Select(c => Regex.Match(c.Trim(), "^\"PK_(.+?)\" = \"(.*)\"$")).ToList())
                .Where(conditions => conditions.All(m => m.Success))
                .Select(conditions => new JObject(conditions.Select(m => new JProperty(m.Groups[1].Value, m.Groups[2].Value)))).ToList();
        }
    }
}
