/*
 * Builds pipe-delimited data map text from workflow definitions. Each workflow's lines are scanned
 * for event-wait steps, which become DataEventLine records, and for execute-workflow call steps,
 * which become Caller records. GenerateDataMap pairs each event with the callers that target its
 * workflow. It merges their file masks, instance and auto-start settings into DataMapLine entries,
 * sorts them longest filename first, collapses adjacent duplicates and renders each one with its
 * ToString. A restart-comment marker in any scanned line also makes generateRestartStream add a
 * restart stream package to the dictionary given to the constructor, at most once per name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;


namespace SolmeNex.Export
{
    public class ExportWorkflowDataMap
    {
        /// <summary>
        /// One output row of the data map; GenerateDataMap fills its public fields directly and
        /// ToString renders it as one line.
        /// </summary>
        public class DataMapLine : IComparable<DataMapLine>
        {
            private readonly ExportWorkflowDataMap outerInstance;
            public string filename;
            public bool? exactfilename;
            public string workflowname;
            public string eventid;
            public string instance;
            public string processWorkflowName;
            /// <summary>
            /// Starts as an empty string so the Equals("1") checks in ToString and GenerateDataMap
            /// work even when nothing assigns it.
            /// </summary>
            public string autoCreateInstance = "";
            public bool? autostartonfilename;
            public bool? autostartglobal;

            public DataMapLine(ExportWorkflowDataMap outerInstance)
            {
                this.outerInstance = outerInstance;
            }

            /// <summary>
            /// Compares trimmed, lower-cased filenames and negates the result so larger names come
            /// first, e.g. "b.csv" orders before "A.csv".
            /// </summary>
            public virtual int CompareTo(DataMapLine o)
            {
                return (-1) * filename.Trim().ToLower().CompareTo(o.filename.Trim().ToLower());
            }

            /// <summary>
            /// Always writes the filename, workflowname and eventid pairs, then adds optional
            /// pairs: exactfilename and autostart only when true, instance and processworkflowname
            /// only when non-empty, autocreateinstance only when exactly "1". For example, filename
            /// "in*.txt", workflow "W", event "E" and instance "ANY" give
            /// "filename|in*.txt|workflowname|W|eventid|E|instance|ANY" followed by a newline.
            /// autostartonfilename is written under the key "autostart".
            /// </summary>
            public virtual string ToString()
            {
                string line = string.Format("filename|{0}|workflowname|{1}|eventid|{2}", filename, workflowname, eventid);
                if (exactfilename != null && exactfilename.Value)
                {
                    line += "|exactfilename|1";
                }
                if (string.IsNullOrEmpty(instance) == false)
                {
                    line += string.Format("|instance|{0}", instance);
                }
                if (string.IsNullOrEmpty(processWorkflowName) == false)
                {
                    line += string.Format("|processworkflowname|{0}", processWorkflowName);
                }
                if (autoCreateInstance.Equals("1"))
                {
                    line += "|autocreateinstance|1";
                }
                if (autostartonfilename != null && autostartonfilename.Value)
                {
                    line += "|autostart|1";
                }
                line += "\n";
                return line;
            }

            /// <summary>
            /// Compares only filename, workflowname, eventid and exactfilename, so lines that
            /// differ just in instance, autoCreateInstance or autostart count as equal;
            /// GenerateDataMap relies on this to merge them. Two null exactfilename values compare
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {

                if (obj is DataMapLine)
                {
                    DataMapLine objAsDataMap = (DataMapLine)obj;
                    if (filename.Equals(objAsDataMap.filename) && workflowname.Equals(objAsDataMap.workflowname) &&
                        eventid.Equals(objAsDataMap.eventid) && exactfilename.Equals(objAsDataMap.exactfilename))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Starts from the outer instance's hash, then folds in each field by multiplying by
            /// 397 and XOR-ing; null strings add 0, and a null nullable bool's GetHashCode is 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked // Overflow is fine, just wrap
                {
                    int hash = this.outerInstance != null ? this.outerInstance.GetHashCode() : 0;
                    hash = (hash * 397) ^ (this.filename != null ? this.filename.GetHashCode() : 0);
                    hash = (hash * 397) ^ this.exactfilename.GetHashCode();
                    hash = (hash * 397) ^ (this.workflowname != null ? this.workflowname.GetHashCode() : 0);
                    hash = (hash * 397) ^ (this.eventid != null ? this.eventid.GetHashCode() : 0);
                    hash = (hash * 397) ^ (this.instance != null ? this.instance.GetHashCode() : 0);
                    hash = (hash * 397) ^ (this.processWorkflowName != null ? this.processWorkflowName.GetHashCode() : 0);
                    hash = (hash * 397) ^ (this.autoCreateInstance != null ? this.autoCreateInstance.GetHashCode() : 0);
                    hash = (hash * 397) ^ this.autostartonfilename.GetHashCode();
                    return hash;
                }
            }
        }

        /// <summary>
        /// Parsed form of one event-wait step line; every parsed field defaults to an empty string
        /// or false, so later Equals and IsNullOrEmpty checks never see null here.
        /// </summary>
        private class DataEventLine
        {
            private readonly ExportWorkflowDataMap outerInstance;
            public string eventID;
            public string workflowName;
            public string dataMask;
            public bool? exactfilename;
            public string stepID;
            public string fileName;
            public string processWorkflowName;
            public string autoCreateInstance;
            public string nextStep;

            public DataEventLine(ExportWorkflowDataMap outerInstance, string processWorkflowName, string workflowName, string line)
            {
                this.outerInstance = outerInstance;
                this.workflowName = workflowName;

                dataMask = "";
                eventID = "";
                stepID = "";
                fileName = "";
                this.processWorkflowName = processWorkflowName;
                autoCreateInstance = "";
                exactfilename = false;
                nextStep = "";

                // The line is read as alternating key|value tokens: each even-index token is a key
                // matched case-insensitively and the next token is its value, and a repeated key
                // overwrites the earlier value. E.g. "stepid|S1|EventWait|E1|datamask|*.csv" gives
                // stepID "S1", eventID "E1" and dataMask "*.csv".
                String[] inParts = line.Split('|');
                for (int i = 0; i < inParts.Length; i += 2)
                {
                    // A trailing key with no value token after it is ignored.
                    if ((i + 1) >= inParts.Length) break;

                    if (inParts[i].ToLower().Equals("stepid"))
                        stepID = inParts[i + 1];

                    if (inParts[i].ToLower().Equals("eventwait"))
                        eventID = inParts[i + 1];

                    if (inParts[i].ToLower().Equals("datamask"))
                        dataMask = inParts[i + 1];

                    if (inParts[i].ToLower().Equals("autocreateinstance"))
                        autoCreateInstance = inParts[i + 1];

                    // Only the literal value "1" turns exactfilename on; any other value leaves it
                    // false.
                    if (inParts[i].ToLower().Equals("exactfilename") && "1".Equals(inParts[i + 1]))
                        exactfilename = true;

                    if (inParts[i].ToLower().Equals("nextstep"))
                        nextStep = inParts[i + 1];
                }
            }
        }

        /// <summary>
        /// Parsed form of one execute-workflow call line; the target workflow and its options come
        /// from the cmparameters token, and stepID comes from the stepid token.
        /// </summary>
        private class Caller
        {
            private readonly ExportWorkflowDataMap outerInstance;
            public string targetWorkflow;
            public string instance;
            public string dataMask;
            public bool? exactfilename;
            public string processWorkflowName;
            public string autoCreateInstance = "";
            public string stepID;
            public bool? autostartonfilename;
            
            public Caller(ExportWorkflowDataMap outerInstance, string processWorkflowName, string line)
            {
                this.outerInstance = outerInstance;
                targetWorkflow = "";
                instance = "";
                dataMask = "";
                this.processWorkflowName = processWorkflowName;
                exactfilename = false;
                autostartonfilename = false;
                stepID = "";

                String[] inParts = line.Split('|');
                for (int i = 0; i < inParts.Length; i += 2)
                {
                    if ((i + 1) >= inParts.Length) break;

                    if (inParts[i].ToLower().Equals("cmparameters"))
                    {
                        // The cmparameters value holds '!'-separated entries, each split on ':'
                        // into exactly four parts: the second is the parameter name
                        // (case-insensitive) and the fourth its value, and entries with any other
                        // part count are skipped. E.g. "a:workflowname:b:W2!a:instance:b:I1" sets
                        // targetWorkflow "W2" and instance "I1".
                        String[] paramParts = inParts[i + 1].Split('!');

                        foreach (string s in paramParts)
                        {
                            string[] paramValPair = s.Split(':');

                            if (paramValPair.Length == 4)
                            {
                                if (paramValPair[1].ToLower().Equals("workflowname"))
                                {
                                    targetWorkflow = paramValPair[3];
                                }

                                if (paramValPair[1].ToLower().Equals("instance"))
                                {
                                    instance = paramValPair[3];
                                }

                                if (paramValPair[1].ToLower().Equals("datamask"))
                                {
                                    dataMask = paramValPair[3];
                                }

                                if (paramValPair[1].ToLower().Equals("autocreateinstance"))
                                {
                                    autoCreateInstance = paramValPair[3];
                                }

                                if (paramValPair[1].ToLower().Equals("exactfilename") && "1".Equals(paramValPair[3]))
                                {
                                    exactfilename = true;
                                }

                                // The parameter is named autostartonfile here, and the flag is set
                                // only for the value "1".
                                if (paramValPair[1].ToLower().Equals("autostartonfile") && "1".Equals(paramValPair[3]))
                                {
                                    autostartonfilename = true;
                                }
                            }
                        }
                    }
                    if (inParts[i].ToLower().Equals("stepid"))
                    {
                        stepID = inParts[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// The marker is matched case-sensitively, unlike the key parsing in DataEventLine.
        /// </summary>
        private bool? IsDataEventLine(string line)
        {
            return line.Contains("|EventWait|");
        }

        private bool? IsCallerLine(string line)
        {
            return line.Contains("|welrilor-2-0_default_cm_execwkfl|");
        }

        /// <summary>
        /// Holds the same dictionary reference passed to the constructor, so packages added by
        /// generateRestartStream appear in the caller's dictionary.
        /// </summary>
        private IDictionary<string, string> fileMap;
        private string solName;

        public ExportWorkflowDataMap(string solname, IDictionary<string, string> files)
        {
            fileMap = files;
            solName = solname;
        }

        /// <summary>
        /// files maps each workflow name to its definition text, and overrideMap is placed verbatim
        /// at the top of the result. dataFiles must be a non-null list; it receives every filename,
        /// including ones later dropped as duplicates. Workflows named in autoStartList are forced
        /// to autostart.
        /// </summary>
        public virtual string GenerateDataMap(Dictionary<string, string> files, string overrideMap, ref List<string> dataFiles, List<String> autoStartList)
        {
            List<DataEventLine> eventLines = new List<DataEventLine>();
            List<Caller> callers = new List<Caller>();

            foreach (KeyValuePair<string, string> kvp in files)
            {
                string wfname = kvp.Key;
                // The solution's own schedule and restart workflows are not scanned.
                if (wfname.Equals(solName + "_schd") || wfname.Equals(solName + "_restart"))
                    continue;

                string[] bLines = kvp.Value.Split('\n');
                for (int i = 0; i < bLines.Length; i++)
                {

                    // The event check runs first, so a line with both markers counts only as an
                    // event line. The restart-marker check below runs on every line either way.
                    bool? foundDataEvent = IsDataEventLine(bLines[i]);
                    if (foundDataEvent != null && foundDataEvent.Value)
                    {
                        // The file key is passed as both processWorkflowName and workflowName.
                        DataEventLine ev = new DataEventLine(this, wfname, kvp.Key, bLines[i]);
                        eventLines.Add(ev);
                    }
                    else
                    {
                        bool? caller = IsCallerLine(bLines[i]);
                        if (caller != null && caller.Value)
                        {
                            callers.Add(new Caller(this, wfname, bLines[i]));
                        }
                    }

                    if (bLines[i].Contains("stepid|iws_info_restart|stepType|COMMENT|comment|1"))
                    {
                        generateRestartStream();
                    }
                }
            }

            // A non-empty override map gets its own trailing newline so the first generated line
            // starts on a new line.
            string dataMapDef = string.IsNullOrEmpty(overrideMap) ? "" : overrideMap + "\n";

            List<DataMapLine> fullList = new List<DataMapLine>();
            bool? dataMapExists = false;
            foreach (DataEventLine ev in eventLines)
            {
                bool? found = false;


                // Each caller whose target matches the event's workflow yields one candidate line.
                // An event with no matching callers falls through to the fallback below.
                foreach (var caller in callers.Where(x => x.targetWorkflow.Equals(ev.workflowName)).ToList())
                {

                    var dml = new DataMapLine(this);
                    dml.filename = ev.dataMask;
                    dml.exactfilename = ev.exactfilename;

                    // At a START step, a non-empty caller dataMask replaces the event's mask, and
                    // the caller's exactfilename replaces the event's flag with it. E.g. event
                    // mask "*.dat" with caller mask "in_*.dat" gives "in_*.dat"; other steps keep
                    // the event's mask.
                    if (ev.stepID.Equals("START"))
                    {
                        //use caller'd filename over global filename
                        dml.filename = caller.dataMask == null || caller.dataMask.Length == 0 ? ev.dataMask : caller.dataMask;
                        dml.exactfilename = caller.dataMask == null || caller.dataMask.Length == 0 ? ev.exactfilename : caller.exactfilename;
                    }
                    // The caller's value wins only when it is "1"; otherwise the event's value is
                    // used.
                    dml.autoCreateInstance = (caller.autoCreateInstance.Equals("1")) ? caller.autoCreateInstance : ev.autoCreateInstance;
                    dml.workflowname = ev.workflowName;
                    dml.processWorkflowName = solName;
                    dml.eventid = ev.eventID;

                    // When the instance is auto-created, instance stays null, so ToString leaves
                    // it out.
                    if (dml.autoCreateInstance.Equals("1") == false) 
                    {
                        dml.instance = caller.instance;
                    }

                    // Membership in autoStartList forces true; otherwise the caller's flag is
                    // used.
                    dml.autostartonfilename = autoStartList.Contains(ev.workflowName) ? true : caller.autostartonfilename;

                    // The candidate is dropped when an event line in the caller's own workflow has
                    // a non-empty data mask and a nextStep equal to the caller's stepID. found is
                    // still set, so no fallback line is added for this event.
                    dataMapExists = false;
                    foreach (DataEventLine ev2 in eventLines)
                    {
                        if (caller.processWorkflowName.Equals(ev2.processWorkflowName) && caller.stepID.Equals(ev2.nextStep) && !string.IsNullOrEmpty(ev2.dataMask) )
                        {
                            dataMapExists = true;
                            break;
                        }
                    }
                    if (dataMapExists == false) {
                        fullList.Add(dml);
                    }
                    found = true;

                }

                // This fallback line uses the event's own mask, has no instance and has autostart
                // false.
                if (!found.Value)
                {

                    DataMapLine dml = new DataMapLine(this);
                    dml.filename = ev.dataMask;
                    dml.exactfilename = ev.exactfilename;
                    dml.workflowname = ev.workflowName;
                    dml.processWorkflowName = solName;
                    dml.autoCreateInstance = ev.autoCreateInstance;
                    dml.eventid = ev.eventID;
                    dml.autostartonfilename = false;

                    fullList.Add(dml);
                }
            }

            // Sorts longest filenames first and breaks ties by filename descending with the
            // default string comparer. OrderBy is stable, so equal keys keep their insertion
            // order. E.g. "abc.txt", "a.txt", "b.txt" becomes "abc.txt", "b.txt", "a.txt".
            fullList = fullList.OrderByDescending(x => x.filename.Length).ThenByDescending(x => x.filename).ToList();

            // Tracks the last line kept in uniqueDMLList.
            DataMapLine previousLine = null;
            
            List<DataMapLine> uniqueDMLList = new List<DataMapLine>();
            foreach (DataMapLine dml in fullList)
            {

                // Every filename is recorded here, before duplicates are removed.
                dataFiles.Add(dml.filename);
                bool? foundFilename = false;
                if (previousLine != null)
                {
                    // Each line is compared only with the last kept line, so only adjacent equal
                    // lines after sorting are merged. On a match, the kept line's instance becomes
                    // "ANY" and the current line is dropped. previousLine does not move on a
                    // match, so a run of three equal lines collapses into the first.
                    if (previousLine.Equals(dml))
                    {
                        previousLine.instance = "ANY";
                        foundFilename = true;
                    }
                    else
                    {
                        previousLine = dml;
                    }
                }
                else
                {
                    previousLine = dml;
                }

                if (!foundFilename.Value)
                {
                    uniqueDMLList.Add(dml);
                }
            }

            // Each rendered line already ends in a newline, so plain concatenation gives one map
            // entry per line.
            foreach (var dml in uniqueDMLList)
            {
                dataMapDef += dml.ToString();
            }

            return dataMapDef;

        }

        /// <summary>
        /// Builds package text for the stream solName + "_schd" and stores it under that name plus
        /// ".pkg" in fileMap only when the key is absent. Repeated markers therefore produce one
        /// package, and an existing package is never replaced.
        /// </summary>
        private void generateRestartStream()
        {
            string streamName = solName + "_schd";
            // Uses the local time, written as yyyyMMddHHmmss in the Update Date field.
            DateTime updateDate = DateTime.Now;

            StringBuilder sb = new StringBuilder();
            if (fileMap.ContainsKey(streamName + ".pkg") == false)
            {
                // Each row is a field name and its value, rendered as one fld element inside the
                // stream element in this order. The Stream Parameters value is already
                // entity-escaped, so it goes in as text.
                string[,] streamFields = new string[,]
                {
                    { "Msg Stream Id", "8003" },
                    { "Msg Stream Title", streamName },
                    { "Delivery Method", "FILE" },
                    { "Delivery Format", "TAGVALUE" },
                    { "Stream Direction", "O" },
                    { "Ruleset Dir", "welrilor-2-0_cm/out/tagvalue" },
                    { "Ruleset File", "workflow_restart.rsf" },
                    { "Stream Parameters", "&lt;PARAMETERS&gt;&lt;delivery_folder&gt;&lt;/delivery_folder&gt;&lt;results_folder&gt;&lt;/results_folder&gt;&lt;max_concurrently_processing_files&gt;&lt;/max_concurrently_processing_files&gt;&lt;databaseupdatelevel&gt;All information&lt;/databaseupdatelevel&gt;&lt;failure_tolerance&gt;20&lt;/failure_tolerance&gt;&lt;executeon&gt;OnSchedule&lt;/executeon&gt;&lt;/PARAMETERS&gt;" },
                    { "Priority", "0" },
                    { "Processing Rate", "1" },
                    { "App Id", "1" },
                    { "Split Type", "0" },
                    { "Split Rule", "" },
                    { "Instance Name", "" },
                    { "Schedule Rule", "welrilor-2-0_cm/schedule/workflow_restart.sch" },
                    { "Validation Rule", "" },
                    { "Stream Status", "" },
                    { "Stream Category 1", "" },
                    { "Stream Category 2", "" },
                    { "Stream Category 3", "" },
                    { "Interface Type", "" },
                    { "Rule Storage", "" },
                    { "Visibleonly", "" },
                    { "Update Date", updateDate.ToString("yyyyMMddHHmmss") },
                    { "Update Source", "IWS" },
                    { "Schedule Type", "MC" }
                };

                string[] trailerLines = new string[]
                {
                    "    <ruleset>/tpe/dynamic/msgcenter/welrilor-2-0_cm/out/tagvalue/workflow_restart.rsf</ruleset>",
                    "    <schedulerule>/tpe/dynamic/msgcenter/welrilor-2-0_cm/schedule/workflow_restart.sch</schedulerule>",
                    "    <event>",
                    "      <fld name=\"Create PACE Event\">1</fld>",
                    "    </event>",
                    "  </main_info>",
                    "  <rules>",
                    "    <rule parentitemname=\"welrilor-2-0_cm/out/tagvalue/workflow_restart.rsf\">/tpe/dynamic/msgcenter/welrilor-2-0_cm/out/tagvalue/workflow_restart.xml</rule>",
                    "  </rules>",
                    "  <panels>",
                    "    <panel parentitemname=\"/welrilor-2-0_cm/out/tagvalue/workflow_restart.xml\"></panel>",
                    "  </panels>",
                    "  <overlays />",
                    "  <profiles />",
                    "  <lookups />",
                    "  <others>",
                    "    <other parentitemname=\"eagle/messagecenter/pan-lookup-q_msg_streams.htm\"></other>",
                    "  </others>",
                    "  <datafiles />",
                    "  <includefiles>",
                    "    <includefile parentitemname=\"welrilor-2-0_cm/create_cm.inc\"></includefile>",
                    "    <includefile parentitemname=\"welrilor-2-0_cm/get_stream_name.inc\"></includefile>",
                    "  </includefiles>"
                };

                // The header and field elements are appended without newlines, while each trailer
                // line ends with a newline; the closing package tag follows the last trailer line.
                sb.Append(string.Format("<package name=\"{0}\" skip-stream-path=\"0\">", streamName));
                sb.Append("<description/><include />");
                sb.Append("<main_info>");
                sb.Append("\t<stream>");
                // GetLength(0) is the number of rows, so each name-value pair is written once.
                for (int i = 0; i < streamFields.GetLength(0); i++)
                {
                    sb.Append(string.Format("    <fld name=\"{0}\">{1}</fld>", streamFields[i, 0], streamFields[i, 1]));
                }
                sb.Append("  </stream>");
                foreach (string trailerLine in trailerLines)
                {
                    sb.AppendLine(trailerLine);
                }
                sb.Append("</package>");

                fileMap[streamName + ".pkg"] = sb.ToString();
            }
        }
    }
}
