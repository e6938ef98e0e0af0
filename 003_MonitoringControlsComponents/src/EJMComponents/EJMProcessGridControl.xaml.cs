/*
 * Turns the orchestration rows held in a DataStorage into a tree of processes with their child
 * tasks and message streams, then filters, counts and highlights rows and loads event steps.
 * SetDataStorage and SetRequestManager must come first. ApplyData rebuilds gridItems from the
 * storage's OrchestrationDetails and SubTasksData tables. Filters live in
 * activityTree.FilterObjects and are applied by its FilterFunction. Selecting a row raises
 * OnSelectionChanged, and a right-click asks MenuConverter for the row's menu.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using MonitoringControls.Data;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// The process tree of the monitoring screen: builds its rows from the storage's tables, filters
    /// and counts them, highlights a row and reports the selected row.
    /// </summary>
    public partial class EJMProcessGridControl : UserControl
    {
        /// <summary>
        /// Keys of activityTree.FilterObjects; ApplyFilter always matches TaskStatus exactly.
        /// </summary>
        public enum FilterBy { TaskStatus, ProcessName, BusTaskID, CorrId, ProfileName, ChildWarnings }

        /// <summary>Added to the server times shown in the rows.</summary>
        public TimeSpan TimeOffset { get; set; }
        public DateTime FilterEndDate { get; set; }
        /// <summary>
        /// Bound to the tree once; ApplyData clears it and refills it with root rows only.
        /// </summary>
        public TreeViewItemViewModel.FiltrableObservableCollection<EJMProcessGridItem> gridItems = new TreeViewItemViewModel.FiltrableObservableCollection<EJMProcessGridItem>();
        /// <summary>
        /// Like the two lists below, these are replaced on each ApplyData with the distinct
        /// non-empty values of every non-stream row.
        /// </summary>
        public List<string> busTaskIdList = new List<string>();
        public List<string> corrIdList = new List<string>();
        public List<string> procNameList = new List<string>();
        public NodeCtxMenuConverter MenuConverter { get; set; }
        /// <summary>
        /// Set by the caller to the event row whose steps GetEventChilds loads; cleared when the
        /// answer arrives.
        /// </summary>
        public EJMProcessGridItem LastSelectedEvent { get; set; }
        public event Action<EJMProcessGridItem> OnSelectionChanged;

        public DataStorage EJMDataStorage { get; set; }
        public IRequestManager RequestManager { get; set; }

        public EJMProcessGridControl()
        {
            InitializeComponent();
            activityTree.ItemsSource = gridItems;
        }

        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        public void SetRequestManager(IRequestManager manager)
        {
            RequestManager = manager;
        }

        /// <summary>Asks the storage for the processes of the request; DataUpdateCompleted follows.</summary>
        public void DoRequest(string request)
        {
            EJMDataStorage.DoRequest(request);
        }

        #region Counters (over the rows shown)
        /// <summary>
        /// Only the tree's top-level items are counted, not children or streams; statuses are
        /// compared ignoring case.
        /// </summary>
        int CountShown(string status)
        {
            return activityTree.Items.OfType<EJMProcessGridItem>().Count(x => x.Status.Equals(status, StringComparison.OrdinalIgnoreCase));
        }
        public int SuccessCount { get { return CountShown("SUCCESS"); } }
        public int FaildCount { get { return CountShown("FAILED"); } }
        /// <summary>
        /// In-progress rows are those with status ACK.
        /// </summary>
        public int InProgCount { get { return CountShown("ACK"); } }
        public int NackCount { get { return CountShown("NACK"); } }
        public int NorecCount { get { return CountShown("NO_DATA"); } }
        #endregion

        string Shift(string serverTime)
        {
            DateTime dt;
            // A parsable time is moved by TimeOffset and rewritten in a fixed format; text that
            // does not parse is returned unchanged, and null becomes "".
            return DateTime.TryParse(serverTime, out dt) ? dt.Add(TimeOffset).ToString("yyyy-MM-dd HH:mm:ss") : serverTime ?? "";
        }

        static string Col(DataRow r, string name)
        {
            // A missing column or a non-string value such as DBNull reads as "", so tables lacking
            // some columns still load.
            return r.Table.Columns.Contains(name) ? r[name] as string ?? "" : "";
        }

        /// <summary>
        /// Rebuilds the tree: one row a task of OrchestrationDetails under its ParentCorrelationId
        /// (a task without a known parent is a root), its streams (SubTasksData rows of its correlation
        /// id) below it. onlyActive keeps the roots still in progress (ACK). Expansion and selection
        /// survive by correlation id.
        /// </summary>
        public void ApplyData(bool onlyActive)
        {
            // Captured before Clear, since clearing the items drops their expansion and selection.
            List<string> expanded = activityTree.GetAllExpanedNodes();
            string selected = (activityTree.SelectedItem as EJMProcessGridItem)?.CorellationID;
            gridItems.Clear();
            var byCorrId = new Dictionary<string, EJMProcessGridItem>();
            var rows = new List<KeyValuePair<DataRow, EJMProcessGridItem>>();
            // Locked on the table itself while reading, so other code locking the same table
            // cannot change its rows meanwhile.
            lock (EJMDataStorage.OrchestrationDetails)
                foreach (DataRow r in EJMDataStorage.OrchestrationDetails.Rows)
                {
                    // A row with any EventType becomes an event item; only PACE and STAR set a
                    // kind, and any other type leaves both false.
                    EJMProcessGridItem item = Col(r, "EventType") == "" ? new EJMProcessGridItem() : new EJMProcessGridEventItem
                    {
                        IsPaceEvent = Col(r, "EventType") == "PACE",
                        IsStarEvent = Col(r, "EventType") == "STAR",
                    };
                    item.CorellationID = Col(r, "CorrelationId");
                    item.ProcessCorrelationId = Col(r, "ProcessCorrelationId");
                    item.ProcessName = Col(r, "WorkflowName");
                    // Shows the TaskId, or the workflow name when the row has none.
                    item.Process = Col(r, "TaskId") != "" ? Col(r, "TaskId") : item.ProcessName;
                    item.BusTaskId = Col(r, "BusinessTaskId");
                    item.Status = Col(r, "Status");
                    item.StartDt = Shift(Col(r, "StartTime"));
                    item.EndDt = Shift(Col(r, "EndTime"));
                    item.ErrorDescr = Col(r, "ErrorDescr");
                    item.ProfileName = Col(r, "ProfileName");
                    item.ActionType = Col(r, "ActionType");
                    EJMProcessGridEventItem ev = item as EJMProcessGridEventItem;
                    if (ev != null)
                    {
                        ev.EventName = Col(r, "EventName");
                        ev.EventSDInstance = Col(r, "EventSDInstance");
                    }
                    // The duration is set only when StartDate is set and EndDate is later:
                    // 10:00:00 to 11:30:15 gives "01:30:15".
                    if (item.EndDate > item.StartDate && item.StartDate != DateTime.MinValue)
                        item.DurationSpan = (item.EndDate - item.StartDate).ToString(@"hh\:mm\:ss");
                    item.TreeView = activityTree;
                    item.RequestManager = RequestManager;
                    item.EJMDataStorage = EJMDataStorage;
                    // The first row with a correlation id wins; later rows with the same id stay
                    // in the tree but cannot be parents or receive streams.
                    if (item.CorellationID != "" && !byCorrId.ContainsKey(item.CorellationID))
                        byCorrId[item.CorellationID] = item;
                    rows.Add(new KeyValuePair<DataRow, EJMProcessGridItem>(r, item));
                }
            foreach (var kv in rows)
            {
                EJMProcessGridItem parent;
                // Parents are looked up only after all rows are read, so row order does not
                // matter; a row naming itself as parent becomes a root. DeepInTree is 1 at every
                // depth.
                if (byCorrId.TryGetValue(Col(kv.Key, "ParentCorrelationId"), out parent) && parent != kv.Value)
                {
                    kv.Value.Parent = parent;
                    kv.Value.DeepInTree = 1;
                    parent.ChildItems.Add(kv.Value);
                }
                else if (!onlyActive || kv.Value.Status == "ACK")
                {
                    // With onlyActive, roots other than ACK are dropped, but their children are
                    // still attached to them, out of view.
                    kv.Value.IsRootItem = true;
                    gridItems.Add(kv.Value);
                }
            }
            lock (EJMDataStorage.SubTasksData)
                foreach (DataRow r in EJMDataStorage.SubTasksData.Rows)
                {
                    EJMProcessGridItem task;
                    // Streams of an unknown correlation id are skipped.
                    if (!byCorrId.TryGetValue(Col(r, "correlation_id"), out task)) continue;
                    int failed;
                    // A stream copies its task's ids and name, and IsWithFaildRecords is set when
                    // no_of_failed parses as more than 0.
                    task.ChildItems.Add(new EJMProcessGridItem
                    {
                        IsStream = true,
                        Parent = task,
                        TreeView = activityTree,
                        RequestManager = RequestManager,
                        EJMDataStorage = EJMDataStorage,
                        CorellationID = task.CorellationID,
                        ProcessCorrelationId = task.ProcessCorrelationId,
                        MsgStatId = Col(r, "msg_stat_id"),
                        Process = Col(r, "msg_stream_title"),
                        ProcessName = task.ProcessName,
                        Status = Col(r, "processing_status"),
                        StartDt = Shift(Col(r, "start_processing_time")),
                        EndDt = Shift(Col(r, "end_processing_time")),
                        IsWithFaildRecords = int.TryParse(Col(r, "no_of_failed"), out failed) && failed > 0,
                    });
                }
            // Streams are left out, so the lists below hold task values only.
            var all = gridItems.SelectMany(ActivityItemModelExtension.GetDescendants).Where(x => !x.IsStream).ToList();
            corrIdList = all.Select(x => x.CorellationID).Where(x => x != "").Distinct().ToList();
            busTaskIdList = all.Select(x => x.BusTaskId).Where(x => x != "").Distinct().ToList();
            procNameList = all.Select(x => x.ProcessName).Where(x => x != "").Distinct().ToList();
            // Restored only once the tree is fully built, so keys of nested rows can be found.
            activityTree.ExpanedNodesByList(expanded);
            if (!string.IsNullOrEmpty(selected))
                activityTree.SelectByKey(selected);
        }

        #region Filter
        /// <summary>
        /// Adds the filters to those in force. A value "*x*" matches containing x, "*x" ending, "x*"
        /// starting; the fields listed in exact, and the status, match whole values.
        /// </summary>
        public void ApplyFilter(Dictionary<FilterBy, string> filters, List<FilterBy> exact = null)
        {
            foreach (var kv in filters)
            {
                string value = kv.Value ?? "";
                // A value without stars also matches by containing, and "*" alone becomes Contains
                // "", which matches everything.
                EJMProcessesTreeView.FilterMode mode = EJMProcessesTreeView.FilterMode.Contains;
                if (kv.Key == FilterBy.TaskStatus || (exact != null && exact.Contains(kv.Key)))
                    mode = EJMProcessesTreeView.FilterMode.Equals;
                else if (value.StartsWith("*") && !value.EndsWith("*"))
                    mode = EJMProcessesTreeView.FilterMode.End;
                else if (value.EndsWith("*") && !value.StartsWith("*"))
                    mode = EJMProcessesTreeView.FilterMode.Start;
                // Stars are trimmed from both ends even in exact mode; a new filter for a field
                // replaces the earlier one.
                activityTree.FilterObjects[kv.Key] = new EJMProcessesTreeView.FilterObject(value.Trim('*'), mode);
            }
            // Applied once, after all filters are stored.
            activityTree.FilterFunction();
        }

        /// <summary>Drops the filter of one field.</summary>
        public void ClearFilter(FilterBy filterBy)
        {
            activityTree.FilterObjects.Remove(filterBy);
            // The remaining filters are applied again at once.
            activityTree.FilterFunction();
        }

        /// <summary>Drops every filter.</summary>
        public void ClearFilter()
        {
            activityTree.FilterObjects.Clear();
            activityTree.FilterFunction();
        }
        #endregion

        #region Highlight
        public void HighlightItemByCorrID(string corrId, bool expand = false)
        {
            // Nothing is scrolled when no row has that id.
            EJMProcessGridItem item = activityTree.SelectByKey(corrId, expand);
            if (item != null)
                activityTree.BringIntoView(item);
        }

        /// <summary>Selects the stream row of the message statistic id.</summary>
        public void HighlightByMsgStatID(string msgStatId)
        {
            // Roots are searched in order, and the first match ends the search.
            foreach (EJMProcessGridItem root in gridItems)
            {
                EJMProcessGridItem item = activityTree.SelectStreamByKey(msgStatId, root, true);
                if (item != null)
                {
                    activityTree.BringIntoView(item);
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Loads the steps of the event row LastSelectedEvent: a pace event's steps by its schedule
        /// instance, a star event's by its name and time window. The steps come as rows of a
        /// dbResponse (name, status, start_date, end_date).
        /// </summary>
        public void GetEventChilds(string key, bool isStar, string start = null, string end = null)
        {
            // Captured at the call, so the steps go to the row selected then; if that row is not
            // an event row, nothing is added.
            EJMProcessGridEventItem parent = LastSelectedEvent as EJMProcessGridEventItem;
            // The query name comes first, followed by its arguments; start and end are sent only
            // for star events.
            string[] nodes = isStar ? new[] { "GetStarEventSteps", key, start, end } : new[] { "GetPaceEventSteps", key };
            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateMonitorAPIRequestText(nodes, ""), "", "Loading event steps", (res, ok) =>
            {
                // Cleared whether or not the request succeeded.
                LastSelectedEvent = null;
                if (!ok || parent == null)
                    return;
                // childPos numbers the steps 0, 1, 2… in the order of the answer.
                int pos = 0;
                foreach (XElement row in XDocument.Parse(res).Descendants("row"))
                {
                    // A missing element reads as "".
                    Func<string, string> val = n => (string)row.Element(n) ?? "";
                    parent.ChildItems.Add(new EJMProcessGridEventItem
                    {
                        isEventStep = true,
                        childPos = pos++,
                        IsPaceEvent = !isStar,
                        IsStarEvent = isStar,
                        Parent = parent,
                        TreeView = activityTree,
                        RequestManager = RequestManager,
                        EJMDataStorage = EJMDataStorage,
                        CorellationID = parent.CorellationID,
                        Process = val("name"),
                        Status = val("status"),
                        StartDt = Shift(val("start_date")),
                        EndDt = Shift(val("end_date")),
                        ParentName = parent.EventName,
                        ParentStartDate = parent.StartDt,
                        ParentEndDate = parent.EndDt,
                    });
                }
                // Expanded only once all steps are added; a failed answer adds and expands
                // nothing.
                parent.IsExpanded = true;
            }, "dbResponse");
        }

        private void activityTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared selection (NewValue null) raises nothing.
            EJMProcessGridItem item = e.NewValue as EJMProcessGridItem;
            if (item != null)
                OnSelectionChanged?.Invoke(item);
        }

        /// <summary>The menu of the row under the mouse, from MenuConverter.</summary>
        private void activityTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Handled first, so the tree's default menu never opens, even with no row under the
            // mouse.
            e.Handled = true;
            EJMProcessGridItem item = (e.OriginalSource as FrameworkElement)?.DataContext as EJMProcessGridItem;
            // The converter receives the row, the request manager and the storage, in that order;
            // a result that is not a ContextMenu shows nothing.
            ContextMenu menu = item == null || MenuConverter == null ? null
                : MenuConverter.Convert(new object[] { item, RequestManager, EJMDataStorage }, typeof(ContextMenu), null, null) as ContextMenu;
            if (menu != null)
            {
                // Placed against the tree and opened by hand, since the default opening was
                // cancelled.
                menu.PlacementTarget = activityTree;
                menu.IsOpen = true;
            }
        }
    }
}
