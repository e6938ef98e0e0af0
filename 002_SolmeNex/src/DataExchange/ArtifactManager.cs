/*
 * Keeps an in-memory cache of map definitions grouped by workflow name and checks new file masks
 * against it. The cache is filled from map files downloaded from the server, or from a single
 * edited map file. RefreshMapsCache starts an asynchronous read whose callback ProcessMapsAnsw
 * decodes the payload and hands it to ParseData, which rebuilds the cache from pipe-separated
 * lines; UpdateCurrentData does the same for one workflow. SetMask adds or edits entries and
 * GetArtifacts reads them. ValidateMask compares a mask with the masks of workflows ordered before
 * a given one and reports overlaps as warnings. The cache dictionary and the pending-request flag
 * are the state these methods share.
 */
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using static TaskDialogInterop.TaskDialog;

namespace SolmeNex.DataExchange
{
    public class ArtifactManager
    {
        /// <summary>
        /// Set while an asynchronous refresh is outstanding, so a second RefreshMapsCache call
        /// returns at once; cleared in ProcessMapsAnsw or when starting the request throws.
        /// </summary>
        private bool _requestInProgress = false;
        /// <summary>
        /// Maps a workflow name to its map definitions. ParseData and UpdateCurrentData replace it
        /// with a dictionary built from the key-sorted pairs, and ValidateMask uses a key's
        /// position in Keys as that workflow's priority.
        /// </summary>
        private Dictionary<string, List<MapDefinition>> MapDefinitions = new Dictionary<string, List<MapDefinition>>();

        public ArtifactManager() { }

        /// <summary>
        /// Returns the cached list itself, not a copy, so edits by the caller change the cache;
        /// returns null when the workflow has no entry.
        /// </summary>
        public List<MapDefinition> GetArtifacts(string workflowName)
        {
            if (MapDefinitions.ContainsKey(workflowName))
            {
                return MapDefinitions[workflowName];
            }
            return null;
        }

        /// <summary>
        /// Adds or updates the entry for eventId under workflow wrf, creating the workflow's list
        /// on first use. When an entry with that EventId exists, only the FileName of the first
        /// match changes and the other arguments are ignored; otherwise a new definition is built
        /// from all the arguments. Example: two calls with the same eventId and masks "*a*" then
        /// "*b*" leave one entry whose FileName is "*b*".
        /// </summary>
        public void SetMask(string wrf, string processWorkflow, string eventId, string instance, string mask)
        {
            if (MapDefinitions.ContainsKey(wrf) == false)
                MapDefinitions.Add(wrf, new List<MapDefinition>());

            // This is a lazy query: Count and First each run the filter again over the current
            // list, and both run before any Add to it.
            var sel = MapDefinitions[wrf].Where(x => x.EventId.Equals(eventId));

            if (sel.Count() == 0)
            {
                MapDefinition map = new MapDefinition();
                map.FileName = mask;
                map.WorkflowName = wrf;
                map.ProcessWorkflowName = processWorkflow;
                map.Instance = instance;
                map.EventId = eventId;
                MapDefinitions[wrf].Add(map);
            }
            else
            {
                sel.First().FileName = mask;
            }
        }

        /// <summary>
        /// Appends map to the list for wrf without looking for an existing EventId, so repeated
        /// calls add duplicates. Any exception, such as a null key rejected by the dictionary, is
        /// swallowed and reported as false. ParseData and UpdateCurrentData pass each parsed line's
        /// WorkflowName, which is "" when the line had no workflowname item.
        /// </summary>
        public bool SetMask(string wrf, MapDefinition map)
        {
            try
            {
                if(MapDefinitions.ContainsKey(wrf))
                {
                    MapDefinitions[wrf].Add(map);
                }
                else
                {
                    MapDefinitions.Add(wrf, new List<MapDefinition>() { map });
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Checks mask against the masks stored for workflows whose key comes before
        /// processWorkflowName and adds one warning per match to problems. Returns true at once for
        /// a null or empty mask. Otherwise it returns false whenever problems is non-empty at the
        /// end, and that includes entries the caller had put in it before the call.
        /// </summary>
        public bool ValidateMask(string mask, string processWorkflowName, ref List<IWSWarning> problems)
        {
            if (string.IsNullOrEmpty(mask))
                return true;

            // The workflow's index in key order; only workflows at a lower index are checked. If
            // processWorkflowName is not a key, IndexOf gives -1 and no warning can be added.
            int maxWorkflowPriority = MapDefinitions.Keys.ToList().IndexOf(processWorkflowName);
            // Index of the workflow being scanned; it advances once per dictionary entry, even
            // when that entry's checks throw.
            int workflowPriority = 0;


            string maskF = "";
            // With exactly two '*' characters, only the text between the first and last star is
            // compared. For example, "*inv*" gives "inv" and "a*bc*d" gives "bc"; any other mask
            // is compared whole.
            if (mask.Where(f => f == '*').Count() == 2)
            {
                maskF = mask.Substring(mask.IndexOf("*") + 1, mask.LastIndexOf("*") - mask.IndexOf("*") - 1);
            }
            else
            {
                maskF = mask;
            }
            // Iterates a snapshot copy of the pairs, in the dictionary's key order.
            foreach (var keyValuePair in MapDefinitions.ToList())
            {
                try
                {
                    // Selects entries of another process workflow whose mask core equals maskF,
                    // ignoring case. A stored FileName containing '*' is first reduced to the text
                    // between its first and last star.
                    var EqualsMasks = keyValuePair.Value.Where(x =>
                        {
                            if (!string.IsNullOrEmpty(x.FileName))
                            {
                                bool b1 = x.FileName.Contains("*") ? x.FileName.ToLower().Substring(x.FileName.IndexOf("*") + 1, x.FileName.LastIndexOf("*") - x.FileName.IndexOf("*") - 1).Equals(maskF.ToLower()) && !string.Equals(x.ProcessWorkflowName, processWorkflowName) : x.FileName.ToLower().Equals(maskF.ToLower());
                                if (b1)
                                {
                                    return !string.Equals(x.ProcessWorkflowName, processWorkflowName);
                                }
                            }
                            return false;
                        });

                    // Selects entries of another process workflow whose core is contained in maskF
                    // without being equal to it, e.g. stored "*inv*" against maskF "invoice".
                    var IncludedMasks = keyValuePair.Value.Where(x =>
                        {
                            if (!string.IsNullOrEmpty(x.FileName))
                            {
                                bool b1 = x.FileName.Contains("*") ? !x.FileName.ToLower().Substring(x.FileName.IndexOf("*") + 1, x.FileName.LastIndexOf("*") - x.FileName.IndexOf("*") - 1).Equals(maskF.ToLower()) && maskF.ToLower().Contains(x.FileName.ToLower().Substring(x.FileName.IndexOf("*") + 1, x.FileName.LastIndexOf("*") - x.FileName.IndexOf("*") - 1)) : !x.FileName.ToLower().Equals(maskF.ToLower()) && maskF.ToLower().Contains(x.FileName.ToLower());
                                if (b1)
                                {
                                    return !string.Equals(x.ProcessWorkflowName, processWorkflowName);
                                }
                            }
                            return false;
                        });

                    // Selects entries of another process workflow whose core contains maskF
                    // without being equal to it, e.g. stored "invoice_eu" against maskF "invoice".
                    var InEnteredMasks = keyValuePair.Value.Where(x =>
                        {
                            if (!string.IsNullOrEmpty(x.FileName))
                            {
                                bool b1 = x.FileName.Contains("*") ? !x.FileName.ToLower().Substring(x.FileName.IndexOf("*") + 1, x.FileName.LastIndexOf("*") - x.FileName.IndexOf("*") - 1).Equals(maskF.ToLower()) && x.FileName.ToLower().Substring(x.FileName.IndexOf("*") + 1, x.FileName.LastIndexOf("*") - x.FileName.IndexOf("*") - 1).Contains(maskF.ToLower()) : !x.FileName.ToLower().Equals(maskF.ToLower()) && x.FileName.ToLower().Contains(maskF.ToLower());
                                if (b1)
                                {
                                    return !string.Equals(x.ProcessWorkflowName, processWorkflowName);
                                }
                            }
                            return false;
                        });
                    // The three filters are lazy and only run here, inside the try. An exception
                    // thrown by any of them therefore skips the rest of this workflow's checks
                    // through the empty catch below.
                    if (EqualsMasks != null && EqualsMasks.Count() > 0 && workflowPriority < maxWorkflowPriority)
                    {
                        foreach (MapDefinition mapDef in EqualsMasks)
                        {
                            // Trigger warnings carry the checking workflow's map file name in
                            // Object; other warnings leave Object unset.
                            if (mapDef.Trigger)
                            {
                                problems.Add(new IWSWarning() { Object = processWorkflowName + ".map", Message = "FileMask \"" + mapDef.FileName + "\" is currently used as trigger for the \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                            else
                            {
                                problems.Add(new IWSWarning() { Message = "FileMask \"" + mapDef.FileName + "\" is currently used by the \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                        }
                    }

                    // Same split as above, but the message names both the entered mask and the
                    // stored one.
                    if (IncludedMasks != null && IncludedMasks.Count() > 0 && workflowPriority < maxWorkflowPriority)
                    {
                        foreach (MapDefinition mapDef in IncludedMasks)
                        {
                            if (mapDef.Trigger)
                            {
                                problems.Add(new IWSWarning() { Object = processWorkflowName + ".map", Message = "FileMask \"" + mask + "\" intersects with mask \"" + mapDef.FileName + "\", used as trigger for the \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                            else
                            {
                                problems.Add(new IWSWarning() { Message = "FileMask \"" + mask + "\" intersects with mask \"" + mapDef.FileName + "\", used in \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                        }
                    }

                    if (InEnteredMasks != null && InEnteredMasks.Count() > 0 && workflowPriority < maxWorkflowPriority)
                    {
                        foreach (MapDefinition mapDef in InEnteredMasks)
                        {
                            if (mapDef.Trigger)
                            {
                                problems.Add(new IWSWarning() { Object = processWorkflowName + ".map", Message = "FileMask \"" + mask + "\" intersects with mask \"" + mapDef.FileName + "\", used as trigger for the \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                            else
                            {
                                problems.Add(new IWSWarning() { Message = "FileMask \"" + mask + "\" intersects with mask \"" + mapDef.FileName + "\", used in \"" + mapDef.WorkflowName + "\" workflow." });
                            }
                        }
                    }
                }
                catch { }
                // Incremented outside the try so the priority index stays aligned with key
                // position even after an exception.
                workflowPriority++;
            }
            if (problems.Count > 0)
                return false;
            else return true;
        }
        
        /// <summary>
        /// Starts an asynchronous download of all map files unless one is already pending; the
        /// result arrives in ProcessMapsAnsw, and the two OS branches pass different request
        /// arguments. A synchronous exception clears the flag so a later call can retry.
        /// UserCancelException is reported as it is, and any other exception as a generic message.
        /// </summary>
        public void RefreshMapsCache()
        {
            if (_requestInProgress)
            {
                return;
            }

            _requestInProgress = true;

            try
            {

                FileManager fileManager = new FileManager();

                if (ZenraRel.boxOS.Equals("UNIX"))
                {
                    fileManager.ReadSolutionCacheAsync(ProcessMapsAnsw, @"/../welrilor-2-0_workflows/*.map", "Eispath", "All", "Getfiles", "Y");
                }
                else if (ZenraRel.boxOS.Equals("WIN"))
                {
                    fileManager.ReadSolutionCacheAsync(ProcessMapsAnsw, @"/../welrilor-2-0_workflows", "Eispath", "All", "GetFolders", "N");
                }
            }
            catch (Exception ex)
            {
                if (ex is UserCancelException)
                    Utils.ReportException(ex, null);
                else
                    Utils.ReportException(new Exception("Can't download map cache"), null);
                _requestInProgress = false;
            }
        }

        /// <summary>
        /// Callback for the map download. It clears the pending flag first, so even a negative
        /// answer allows a new refresh. A positive answer's message is Base64 text of zipped data:
        /// it is decoded, unzipped to bytes, split into file entries and passed to ParseData. A
        /// negative answer leaves the cache unchanged.
        /// </summary>
        private void ProcessMapsAnsw(WSWelriLorAnsw res, string path)
        {
            _requestInProgress = false;
            if (!res.isNegative)
            {
                List<FileManager.FileInfo> _List2 = Utils.UnzipBinaryFileToList(Utils.UnzipToBytes(Convert.FromBase64String(res.message)));
                ParseData(_List2);
            }
        }
        /// <summary>
        /// Rebuilds the whole cache from the given files: each non-empty line of each file becomes
        /// one MapDefinition, added under its own workflowname.
        /// </summary>
        public void ParseData(List<FileManager.FileInfo> files)
        {
            MapDefinitions.Clear();
            foreach (FileManager.FileInfo file in files)
            {
                string[] mapFiles = file.FileData.Split('\n');

                foreach (string map in mapFiles)
                {
                    if (!string.IsNullOrEmpty(map))
                    {
                        MapDefinition mapDef = new MapDefinition();
                        
                        // Each line is a flat key|value sequence. A token that matches a known key
                        // takes the token after it as its value, and unknown tokens are skipped.
                        // Example: "filename|*inv*|workflowname|A|autocreateinstance|1" gives
                        // FileName "*inv*", WorkflowName "A" and Trigger true.
                        List<string> mapItems = map.Split('|').ToList();

                        int i = 0;
                        foreach (string item in mapItems)
                        {
                            switch (item)
                            {
                                case "filename":
                                    mapDef.FileName = mapItems[i + 1];
                                    break;
                                case "workflowname":
                                    mapDef.WorkflowName = mapItems[i + 1];
                                    break;
                                case "eventid":
                                    mapDef.EventId = mapItems[i + 1];
                                    break;
                                case "instance":
                                    mapDef.Instance = mapItems[i + 1];
                                    break;
                                case "processworkflowname":
                                    mapDef.ProcessWorkflowName = mapItems[i + 1];
                                    break;
                                case "autocreateinstance":
                                    // Only the exact text "1" gives true; any other value gives
                                    // false.
                                    mapDef.Trigger = mapItems[i + 1].Equals("1") ? true : false;
                                    break;
                                case "exactfilename":
                                    mapDef.NotAMask = mapItems[i + 1].Equals("1") ? true : false;
                                    break;
                            }
                            i++;
                        }

                        SetMask(mapDef.WorkflowName, mapDef);
                    }
                }
            }

            // Rebuilds the dictionary from pairs sorted by key with the default string comparer,
            // so ValidateMask's key positions follow that order.
            var items = from pair in MapDefinitions
                        orderby pair.Key 
                        select pair;

            MapDefinitions = items.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Replaces the cached entries of mainworkflow with the lines of mapFile, parsed the same
        /// way as in ParseData. Each line is filed under its own workflowname, so a line naming
        /// another workflow is appended to that workflow's list, and only mainworkflow's old
        /// entries are removed. If mainworkflow is not in the cache, nothing is removed.
        /// </summary>
        public void UpdateCurrentData(string mainworkflow, string mapFile)
        {
            MapDefinitions.Remove(mainworkflow);
            string[] mapFiles = mapFile.Split('\n');
            foreach (string map in mapFiles)
            {
                if (!string.IsNullOrEmpty(map))
                {
                    MapDefinition mapDef = new MapDefinition();

                    List<string> mapItems = map.Split('|').ToList();

                    int i = 0;
                    foreach (string item in mapItems)
                    {
                        switch (item)
                        {
                            case "filename":
                                mapDef.FileName = mapItems[i + 1];
                                break;
                            case "workflowname":
                                mapDef.WorkflowName = mapItems[i + 1];
                                break;
                            case "eventid":
                                mapDef.EventId = mapItems[i + 1];
                                break;
                            case "instance":
                                mapDef.Instance = mapItems[i + 1];
                                break;
                            case "processworkflowname":
                                mapDef.ProcessWorkflowName = mapItems[i + 1];
                                break;
                            case "autocreateinstance":
                                mapDef.Trigger = mapItems[i + 1].Equals("1") ? true : false;
                                break;
                            case "exactfilename":
                                mapDef.NotAMask = mapItems[i + 1].Equals("1") ? true : false;
                                break;
                        }
                        i++;
                    }

                    SetMask(mapDef.WorkflowName, mapDef);
                }
            }

            var items = from pair in MapDefinitions
                        orderby pair.Key
                        select pair;

            // Re-sorts so that key order, and with it ValidateMask's priorities, takes in any new
            // workflow names.
            MapDefinitions = items.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
