/*
 * Reads lists from the region on background threads and publishes them through properties and
 * events. The constructor starts two jobs. One reads workflows, streams, matching definitions and
 * endpoints in that order, then sets IsInitialLoad_Finished and raises InitialLoad_Finished. The
 * other loads destinations and notification profiles through the property setters, which raise
 * their change events. Each Refresh method reruns one reader on a new thread. All these threads
 * are tracked in one list so InterruptAllThreads can reach them. Every event is raised on the
 * background thread that did the reading, not on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.NotificationProfilesForms.Models;
using RegressionTool.Editors.TestCaseTemplates;
using SolmeNex.DataExchange;

namespace RegressionTool.EMLRegressionTool
{
    /// <summary>
    /// What the designers offer from the region: workflows, message streams, matching definitions,
    /// endpoints, core files, destinations and notification profiles. All of it is read in the
    /// background; the *_Changed events tell when a list has been read again.
    /// </summary>
    public class RegionDetails
    {
        /// <summary>
        /// The item paths are built by appending a file name to this folder, so the trailing slash
        /// is needed.
        /// </summary>
        private const string MATCHINGS_FOLDER = "dynamic/msgcenter/auto_tester/matchingdefs/";

        /// <summary>A message stream of the region.</summary>
        public class StreamInfo
        {
            public string Name { get; set; }
            public string Direction { get; set; }
            public string DeliveryMethod { get; set; }
        }

        /// <summary>
        /// Guarded by a lock on itself in both RunInBackground and InterruptAllThreads.
        /// </summary>
        private readonly List<Thread> threads = new List<Thread>();
        private NotificationsModel notificationModel;
        private DestinationManager destinationManager;

        public IEnumerable<string> AvailableWorkflows { get; private set; }
        public IEnumerable<StreamInfo> AvailableStreams { get; private set; }
        /// <summary>Null until the matching definitions have been read.</summary>
        public List<MatchingItem> AvailableMatchingDefinitions { get; private set; }
        public Dictionary<string, string> AvailableEndpoints { get; private set; } = new Dictionary<string, string>();
        public HashSet<string> CoreDatasets { get; private set; } = new HashSet<string>();
        public HashSet<string> CoreMatchings { get; private set; } = new HashSet<string>();
        public bool IsInitialLoad_Finished { get; private set; }

        public event Action AvailableWorkflows_Changed;
        public event Action AvailableStreams_Changed;
        public event Action AvailableMatchingDefinitions_Changed;
        public event Action InitialLoad_Finished;
        public event Action<NotificationsModel> NotificationModel_Changed;
        public event Action<DestinationManager> DestinationManager_Changed;

        /// <summary>
        /// The setter raises NotificationModel_Changed on every set, even when the value is the
        /// same, and on the thread that sets it.
        /// </summary>
        public NotificationsModel NotificationModel
        {
            get { return notificationModel; }
            set
            {
                notificationModel = value;
                NotificationModel_Changed?.Invoke(value);
            }
        }

        public DestinationManager DestinationManager
        {
            get { return destinationManager; }
            set
            {
                destinationManager = value;
                DestinationManager_Changed?.Invoke(value);
            }
        }

        public RegionDetails()
        {
            // One thread runs these steps in order. If any step throws, for example on a negative
            // workflow listing, RunInBackground swallows the exception and the later steps are
            // skipped. IsInitialLoad_Finished then stays false and InitialLoad_Finished never
            // fires.
            RunInBackground(() =>
            {
                ReadWorkflows();
                ReadStreams();
                ReadMatchingDefinitions();
                AvailableEndpoints = Utils.ReadEndpointsConfig();
                IsInitialLoad_Finished = true;
                InitialLoad_Finished?.Invoke();
            });
            // This is a separate thread, so destinations and notification profiles do not wait on
            // the lists above or depend on their success.
            RefreshDestinationsAndNotificationProfilesInBackground();
        }

        /// <summary>Runs the action on a background thread; its failure leaves the lists as they were.</summary>
        private void RunInBackground(Action action)
        {
            // Every exception is dropped here, including the ThreadInterruptedException that
            // InterruptAllThreads can cause, so a failed read never ends the process.
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception) { }
            }) { IsBackground = true };
            lock (threads)
            {
                // Finished threads are pruned on each start, so the list holds only the new thread
                // and those still alive at that moment.
                threads.RemoveAll(t => !t.IsAlive);
                threads.Add(thread);
            }
            thread.Start();
        }

        public void InterruptAllThreads()
        {
            lock (threads)
            {
                // A thread only reacts to Interrupt when it blocks. Because the list is cleared,
                // threads that ignore the interrupt are no longer tracked.
                threads.ForEach(t => t.Interrupt());
                threads.Clear();
            }
        }

        private void ReadWorkflows()
        {
            // Lists files under dynamic\msgcenter. After the extension drop, "flow.xml" and
            // "flow.json" both become "flow"; Distinct keeps it once and OrderBy sorts the names.
            WSWelriLorAnsw answer = WSWelriLor.WSListFiles("welrilor-2-0_workflows", @"EXPR#GetDirRoot() + 'dynamic\msgcenter\'").Result;
            if (answer.isNegative)
                throw new Exception(answer.message);
            // A workflow is saved as several files of one name, so the extensions are dropped.
            AvailableWorkflows = answer.message.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Contains(".") ? item.Substring(0, item.LastIndexOf('.')) : item).Distinct().OrderBy(x => x).ToList();
            AvailableWorkflows_Changed?.Invoke();
        }

        private void ReadStreams()
        {
            // A row that lacks one of the columns gets an empty string for that field instead of
            // failing; the streams are then sorted by name.
            WSWelriLorAnsw answer = WSWelriLor.WSSendDBRequest(WSWelriLor.GenerateStreamListRequest()).Result;
            if (answer.isNegative)
                throw new Exception(answer.message);
            AvailableStreams = WSWelriLor.ParseDBAnswerAsCursor(answer.message).Select(row => new StreamInfo
            {
                Name = row.TryGetValue("msg_stream_title", out string name) ? name : string.Empty,
                Direction = row.TryGetValue("stream_direction", out string direction) ? direction : string.Empty,
                DeliveryMethod = row.TryGetValue("delivery_method", out string method) ? method : string.Empty
            }).OrderBy(x => x.Name).ToList();
            AvailableStreams_Changed?.Invoke();
        }

        private void ReadMatchingDefinitions()
        {
            // The core files are optional; without them no matching is core.
            try
            {
                // If LoadCoreDatasets throws, both sets keep their previous contents. If only
                // LoadCoreMatchings throws, the datasets are new but the matchings are old.
                CoreDatasets = Utils.LoadCoreDatasets();
                CoreMatchings = Utils.LoadCoreMatchings();
            }
            catch (Exception) { }
            // Stays null until the first successful listing. Names are not filtered, and "x.json"
            // gets the path "dynamic/msgcenter/auto_tester/matchingdefs/x.json".
            AvailableMatchingDefinitions = Tester.GetFilesList(MATCHINGS_FOLDER, "EXPR#GetDirRoot()")
                .Select(name => new MatchingItem(name, MATCHINGS_FOLDER + name)).ToList();
            AvailableMatchingDefinitions_Changed?.Invoke();
        }

        /// <summary>
        /// Each call starts its own thread, so two quick refreshes can overlap and whichever
        /// finishes last sets the list.
        /// </summary>
        public void RefreshAvailableWorkflows()
        {
            RunInBackground(ReadWorkflows);
        }

        public void RefreshAvailableStreams()
        {
            RunInBackground(ReadStreams);
        }

        public void RefreshAvailableMatchingDefinitions()
        {
            RunInBackground(ReadMatchingDefinitions);
        }

        public void RefreshDestinationsInBackground()
        {
            // Assigns through the property so DestinationManager_Changed fires with the loaded
            // manager.
            RunInBackground(() => DestinationManager = DestinationManager.LoadDestinationsManager());
        }

        public void RefreshDestinationsAndNotificationProfilesInBackground()
        {
            RunInBackground(() =>
            {
                // If loading destinations throws, the notification profiles are not loaded in this
                // run.
                DestinationManager = DestinationManager.LoadDestinationsManager();
                NotificationModel = NotificationsModel.LoadNotificationModel();
            });
        }
    }
}
