/*
 * Builds a list of data-file entries from the orchestration, on-hold and expected tables of a
 * DataStorage, and shows them in a list view filtered to one process correlation id.
 * SetDataStorage must be called before ApplyData, and SetRequestManager before any Download click.
 * ApplyData rebuilds the shared gridItems collection in three passes: caught arrivals, then
 * on-hold arrivals, then expected files, where the later passes skip entries that match earlier
 * ones. ApplyFilter stores the process id and cancel flag and refreshes the view, and UserFilter
 * then decides which items show. A right-click builds a Download menu for the row under the mouse,
 * and a click on a destination cell raises DestinationCellClick with the row's item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using MonitoringControls.Data;
using SolmeNex.Core;
using System.ComponentModel;
using System.Data;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Interaction logic for EJMDataFilesControl.xaml
    /// </summary>
    public partial class EJMDataFilesControl : UserControl, INotifyPropertyChanged
    {
        #region Private Methods
        /// <summary>
        /// Lets bindings on FilterEnabled and IsProcessCanceled pick up changes; nothing is raised
        /// when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal of a DataTable.Select
        /// expression, e.g. O'Neil becomes O''Neil; a null value is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        #endregion

        #region System Defined Methods
        /// <summary>
        /// The Download menu handler calls WSRequest on this manager, so it must be set before a
        /// user can click Download.
        /// </summary>
        public void SetRequestManager(IRequestManager rm)
        {
            RequestManager = rm;
        }

        /// <summary>
        /// ApplyData reads OrchestrationDetails, OnHoldData and ExpectedData directly from this
        /// storage, so it must be set before ApplyData runs.
        /// </summary>
        public void SetDataStorage(DataStorage storage) {
            this.EJMDataStorage = storage;

        }
        #endregion
        
        #region Public Variables
        public IRequestManager RequestManager { get; set; }
        public DataStorage EJMDataStorage { get; set; }
        #endregion

        #region Systme Defined Variables
        /// <summary>
        /// Starts true, so UserFilter filters from construction on; with the process id still
        /// empty, no item shows until ApplyFilter supplies one.
        /// </summary>
        bool _filterEnabled = true;
        /// <summary>
        /// Starts true, so on-hold items stay hidden until ApplyFilter is called with isCanceled
        /// false.
        /// </summary>
        bool _isProcessCanceled = true;
        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor; ApplyData clears and refills it, and
        /// its default view applies UserFilter to every item.
        /// </summary>
        public ObservableCollection<EJMDataFilesItem> gridItems = new ObservableCollection<EJMDataFilesItem>();
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region System Defined Properties
        /// <summary>
        /// Process correlation id that UserFilter compares with each item's
        /// TargetProcessCorrelationId; only ApplyFilter changes it.
        /// </summary>
        String _filterByProcessId = "";
        public bool FilterEnabled
        {
            get { return _filterEnabled; }
            set
            {
                _filterEnabled = value;
                NotifyPropertyChanged("FilterEnabled");
            }
        }

        public bool IsProcessCanceled
        {
            get { return _isProcessCanceled; }
            set
            {
                _isProcessCanceled = value;
                NotifyPropertyChanged("IsProcessCanceled");
            }
        }

        #endregion
        #region Events
        public delegate void  DestinationClickHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised with the clicked EJMDataFilesItem as sender, not this control, and with empty
        /// EventArgs.
        /// </summary>
        public event DestinationClickHandler DestinationCellClick;
        #endregion

        #region Module Constructor
        public EJMDataFilesControl()
        {
            InitializeComponent();

            //assign the itemssourc
            eventsGrid.ItemsSource = gridItems;

            //set the filtering 
            System.Windows.Data.CollectionView view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(eventsGrid.ItemsSource);
            // The default view belongs to the collection, so Refresh on the same default view
            // re-runs UserFilter for every item.
            view.Filter = UserFilter;

            // The context menu is rebuilt on each right-click, so it always reflects the row under
            // the mouse.
            eventsGrid.PreviewMouseRightButtonDown += new MouseButtonEventHandler(eventsGrid_PreviewMouseRightButtonDown); 
        }

        private void eventsGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the menu first means a right-click outside any row, or one that throws
            // below, shows no menu.
            this.eventsGrid.ContextMenu = null;
            int rowIndex = -1;
            ListViewItem row = null;
            try
            {
                // Walks the ListView template (Border, then ScrollViewer) to reach the content
                // presenter, because row layout slots are relative to it; any unexpected template
                // shape throws and is swallowed by the empty catch.
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(eventsGrid, 0), 0);
                ScrollContentPresenter scrollContentPresenter = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                System.Windows.Point p = e.GetPosition(scrollContentPresenter);

                for (var i = 0; i < eventsGrid.Items.Count; i++)
                {
                    // ContainerFromIndex returns null for rows without a generated container, e.g.
                    // virtualized ones, so those rows are skipped.
                    row = eventsGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (row != null)
                    {
                        // Both the mouse point and the layout slot are in the presenter's
                        // coordinates, so a plain Contains test finds the hit row.
                        if (LayoutInformation.GetLayoutSlot(row).Contains(p))
                        {
                            rowIndex = i;
                            break;
                        }
                    }
                }
                if (rowIndex != -1)
                {
                    // When the loop breaks on a hit, row still holds the matched container, so its
                    // Content is the item that was right-clicked.
                    EJMDataFilesItem nodeToDownload = row.Content as EJMDataFilesItem;
                    ContextMenu menuCont = new ContextMenu();
                    // Enabled only for arrivals with an originating correlation id; expected items
                    // have IsArrival false, so their Download entry is disabled.
                    MenuItem item = new MenuItem() {
                        Header = "Download",
                        IsEnabled = nodeToDownload.IsArrival && !String.IsNullOrEmpty(nodeToDownload.OriginatingCorrelationId)
                    };
                    // The lambda captures nodeToDownload, so the click acts on the row that was
                    // right-clicked even if the selection changes later.
                    item.Click +=  (m_sender, m_e) => {
                        if (!String.IsNullOrEmpty(nodeToDownload.OriginatingCorrelationId))
                            try
                            {
                                string sErr = "";
                                // Request nodes are the command, the folder and a pattern with
                                // asterisks around the correlation id, so any file in cmw/in/
                                // whose name contains that id is requested.
                                string[] reqNodes = new string[]{
                                  "DownloadDataFile"
                                , "cmw/in/"
                                , "*" + nodeToDownload.OriginatingCorrelationId  + "*"
                            };

                                // An empty sErr after the call means success, and res then holds
                                // the file content as text.
                                string res = RequestManager.WSRequest(MonitoringRequestDefinitions.GenerateMonitorAPIRequestText(reqNodes, "")
                                    , "", "downloading file cmw/in/" + nodeToDownload.DataMask, out sErr, "");

                                if (String.IsNullOrEmpty(sErr))
                                {
                                    // The dialog proposes DataMask as the file name; the text is
                                    // written only when the user confirms, and a cancel discards
                                    // the downloaded content.
                                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                                    dlg.FileName = nodeToDownload.DataMask;
                                    if (dlg.ShowDialog() == true)
                                        System.IO.File.WriteAllText(dlg.FileName, res);

                                }
                                else
                                {
                                    // A non-empty error string from the request is reported
                                    // instead of opening the save dialog.
                                    Utils.ReportException(sErr, null);
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.ReportException(ex, null);
                            }
                    };
                    menuCont.Items.Add(item);
                    this.eventsGrid.ContextMenu = menuCont;
                }
            }
            catch { }
        }

        #endregion

        #region Data manipulation methods
        public void ApplyData()
        {
            // Cleared first so that repeated calls rebuild the list instead of appending to it.
            gridItems.Clear();

            // process records with status = event/received/delivered
            // checking setEvent and MCWorkflowTrigger events
            if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("ActionType") || this.EJMDataStorage.OrchestrationDetails.Columns.Contains("MCWorkflowTrigger"))
            {
                // The filter uses only the columns that exist; with both it reads "ActionType =
                // 'SetEvent' OR MCWorkflowTrigger = '1'". The outer check ensures at least one
                // part, so the filter is never empty.
                string sFilter = "";
                if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("ActionType"))
                    sFilter = "ActionType = 'SetEvent'";
                if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("MCWorkflowTrigger"))
                {
                    if (sFilter.Length > 0)
                    {
                        sFilter += " OR ";
                    }

                    sFilter += "MCWorkflowTrigger = '1'";
                }
                DataRow[] sArrivalRows = this.EJMDataStorage.OrchestrationDetails.Select(sFilter);
                foreach (DataRow r in sArrivalRows)
                {
                    // Every row picked up here is shown as an arrival in the Caught state.
                    EJMDataFilesItem dfItem = new EJMDataFilesItem()
                    {
                        // let's consider all these rows as arrival finally
                        IsArrival = true,
                        // by default the setEvent is considered caught
                        State = EJMDataFilesItem.States.Caught
                    };
                    // for arrivals 
                    if (r.Table.Columns.Contains("BusinessTaskId"))
                    {
                        // Strips the marker, e.g. "file#orders.csv" becomes "orders.csv"; Replace
                        // removes every occurrence, not only the leading one.
                        dfItem.DataMask = r.Field<String>("BusinessTaskId");
                        // remove file# from arrival's tasks
                        if (dfItem.DataMask.StartsWith("file#"))
                            dfItem.DataMask = dfItem.DataMask.Replace("file#", "");
                    }
                    // parse CG_TASK_PARAMS to get filename
                    if (r.Table.Columns.Contains("MCWorkflowTrigger") && r.Field<string>("MCWorkflowTrigger") == "1")
                    {
                        if (r.Table.Columns.Contains("ProcessCorrelationId"))
                            dfItem.TargetProcessCorrelationId = r.Field<String>("ProcessCorrelationId");
                        if (r.Table.Columns.Contains("TaskParams"))
                        {
                            String sTaskParams = r.Field<String>("TaskParams");
                            if (!String.IsNullOrEmpty(sTaskParams))
                            {
                                // For trigger rows the file name is cut out of TaskParams and
                                // replaces the BusinessTaskId value, e.g.
                                // "A;x!RemoteFileName;in.dat!B;y" gives "in.dat"; with no later
                                // "!" the whole remainder is taken.
                                int iIndex = sTaskParams.IndexOf("RemoteFileName;");
                                if (iIndex != -1)
                                {
                                    sTaskParams = sTaskParams.Substring(iIndex + "RemoteFileName;".Length);
                                    iIndex = sTaskParams.IndexOf("!");
                                    if (iIndex != -1) sTaskParams = sTaskParams.Substring(0, iIndex);
                                    dfItem.DataMask = sTaskParams;
                                }
                            }
                        }
                    }
                    if (r.Table.Columns.Contains("TimeStamp"))
                        dfItem.ArrivalDt = r.Field<String>("TimeStamp");
                    // Only 14-character stamps in yyyyMMddHHmmss form are reformatted to
                    // yyyy-MM-dd HH:mm:ss; any other length is shown as stored.
                    if (dfItem.ArrivalDt.Length == 14)
                        dfItem.ArrivalDt = dfItem.ArrivalDt.Substring(0, 4) + "-" +
                            dfItem.ArrivalDt.Substring(4, 2) + "-" +
                            dfItem.ArrivalDt.Substring(6, 2) + " " +
                            dfItem.ArrivalDt.Substring(8, 2) + ":" +
                            dfItem.ArrivalDt.Substring(10, 2) + ":" +
                            dfItem.ArrivalDt.Substring(12, 2);
                    // find target info for the arrival
                    if (r.Table.Columns.Contains("WorkflowName"))
                        dfItem.WaitBy = r.Field<string>("WorkflowName");
                    // WaitBySubProc starts as the workflow name; only the EventsCorrId lookup
                    // below can change it.
                    dfItem.WaitBySubProc = dfItem.WaitBy;
                    if (r.Table.Columns.Contains("Instance"))
                        dfItem.WaitByInstance = r.Field<string>("Instance");
                    if (r.Table.Columns.Contains("OriginatingCorrelationId"))
                        dfItem.OriginatingCorrelationId = r.Field<string>("OriginatingCorrelationId");
                    // When both columns exist, CorrelationId overwrites the
                    // OriginatingCorrelationId value read just before.
                    if (r.Table.Columns.Contains("CorrelationId"))
                        dfItem.OriginatingCorrelationId = r.Field<string>("CorrelationId");
                    // try to find target correlationid and event name for current arrival
                    if (!String.IsNullOrEmpty(dfItem.OriginatingCorrelationId))
                    {
                        // resolve target by eventCorrId
                        if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("EventsCorrId"))
                        {
                            // Finds rows whose EventsCorrId contains this correlation id; only the
                            // first match supplies the target correlation id, task name and target
                            // process id.
                            DataRow[] targetRows = this.EJMDataStorage.OrchestrationDetails.Select("EventsCorrId LIKE '*" + EscapeFilterValue(dfItem.OriginatingCorrelationId) + "*'");
                            if (targetRows.Length > 0)
                            {
                                if (targetRows[0].Table.Columns.Contains("CorrelationId"))
                                {
                                    dfItem.TargetCorrelationId = targetRows[0].Field<string>("CorrelationId");
                                    dfItem.TargetSubProcCorrelationId = targetRows[0].Field<string>("CorrelationId");
                                }
                                if (targetRows[0].Table.Columns.Contains("TaskId"))
                                    if (!String.IsNullOrEmpty(targetRows[0].Field<string>("TaskId")))
                                    {
                                        dfItem.WaitBy = targetRows[0].Field<string>("TaskId");
                                        dfItem.WaitBySubProc = dfItem.WaitBy;
                                    }
                                if (targetRows[0].Table.Columns.Contains("ProcessCorrelationId"))
                                    dfItem.TargetProcessCorrelationId = targetRows[0].Field<string>("ProcessCorrelationId");
                            }
                        }
                        // resolve target by WrfFiles
                        if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("WrfFiles"))
                        {
                            // The second lookup needs the id followed by "DATA" in WrfFiles and
                            // runs after the first, so a match here overwrites
                            // TargetCorrelationId, WaitBy and TargetProcessCorrelationId, while
                            // WaitBySubProc and TargetSubProcCorrelationId keep the first lookup's
                            // values.
                            DataRow[] targetRows = EJMDataStorage.OrchestrationDetails.Select("WrfFiles LIKE '*" + EscapeFilterValue(dfItem.OriginatingCorrelationId) + "DATA*'");
                            if (targetRows.Length > 0)
                            {
                                if (targetRows[0].Table.Columns.Contains("CorrelationId"))
                                    dfItem.TargetCorrelationId = targetRows[0].Field<string>("CorrelationId");

                                if (targetRows[0].Table.Columns.Contains("TaskId"))
                                    if (!String.IsNullOrEmpty(targetRows[0].Field<string>("TaskId")))
                                        dfItem.WaitBy = targetRows[0].Field<string>("TaskId");
                                if (targetRows[0].Table.Columns.Contains("ProcessCorrelationId"))
                                    dfItem.TargetProcessCorrelationId = targetRows[0].Field<string>("ProcessCorrelationId");
                            }
                        }
                    }

                    // for arrivals which are caught parse target's taskParams to get event id 
                    // parse task params
                    if (r.Table.Columns.Contains("TaskParams"))
                    {
                        // EventProcessCorrelationId fills the target process only when no lookup
                        // found one, while EventId is taken whenever the parsed parameters contain
                        // it.
                        Dictionary<String, String> taskParams = DataStorage.ParseTaskParam(r.Field<string>("TaskParams"));
                        if (String.IsNullOrEmpty(dfItem.TargetProcessCorrelationId) & taskParams.ContainsKey("EventProcessCorrelationId"))
                            dfItem.TargetProcessCorrelationId = taskParams["EventProcessCorrelationId"];
                        // for event with 3.0 version assign event Id
                        if (taskParams.ContainsKey("EventId"))
                            dfItem.EventId = taskParams["EventId"];
                    }
                    // Appended after all lookups so the suffix shows the final target, e.g. WaitBy
                    // "LoadTask" with target "C1" shows as "LoadTask {C1}".
                    if (!String.IsNullOrEmpty(dfItem.TargetCorrelationId))
                        dfItem.WaitBy = dfItem.WaitBy + " {" + dfItem.TargetCorrelationId + "}";

                    gridItems.Add(dfItem);
                }
            }

            // Maps root process correlation ids to workflow names; the on-hold and expected passes
            // iterate it, and the first name seen for an id is kept.
            Dictionary<String, String> dictProcessWorkflow = new Dictionary<string, string>();
            // collecting processes and instances
            if (this.EJMDataStorage.OrchestrationDetails.Columns.Contains("CorrelationId"))
            {
                // A row whose CorrelationId equals its ProcessCorrelationId is a process root;
                // rows missing either value are not selected.
                DataRow[] processRows =EJMDataStorage.OrchestrationDetails.Select("CorrelationId = ProcessCorrelationId");
                foreach (DataRow r in processRows)
                {
                    String sWorkflowName = "";
                    String sCorrelationᵢd = "";
                    if (r.Table.Columns.Contains("CorrelationId"))
                        sCorrelationᵢd = r.Field<string>("CorrelationId");
                    if (r.Table.Columns.Contains("WorkflowName"))
                        sWorkflowName = r.Field<string>("WorkflowName");
                    if (!String.IsNullOrEmpty(sWorkflowName) && !String.IsNullOrEmpty(sCorrelationᵢd))
                    {
                        if (!dictProcessWorkflow.ContainsKey(sCorrelationᵢd))
                            dictProcessWorkflow[sCorrelationᵢd] = sWorkflowName;
                    }
                }
            }
            // arrivals on ONHOLD 
            if (this.EJMDataStorage.OnHoldData.Columns.Contains("processworkflowname"))
            {
                foreach (KeyValuePair<String, String> item in dictProcessWorkflow)
                {
                    // For each collected process, takes on-hold rows with isset '1' for its
                    // workflow name; an empty map means this pass adds nothing.
                    DataRow[] processRows = EJMDataStorage.OnHoldData.Select("isset='1' AND processworkflowname = '" + EscapeFilterValue(item.Value) + "'");
                    foreach (DataRow r in processRows)
                    {
                        EJMDataFilesItem dfItem = new EJMDataFilesItem()
                        {
                            IsArrival = true,
                            State = EJMDataFilesItem.States.OnHold
                        };
                        if (r.Table.Columns.Contains("remotefilename"))
                            dfItem.DataMask = r.Field<String>("remotefilename");
                        if (r.Table.Columns.Contains("workflow"))
                            dfItem.WaitBy = r.Field<string>("workflow");
                        if (r.Table.Columns.Contains("eventinstance"))
                            dfItem.WaitByInstance = r.Field<string>("eventinstance");
                        if (r.Table.Columns.Contains("event"))
                            dfItem.EventId = r.Field<string>("event");
                        dfItem.WaitBySubProc = dfItem.WaitBy;
                        // Both correlation ids are set to the process id, so these items pass
                        // UserFilter when that process is selected.
                        dfItem.OriginatingCorrelationId = item.Key;
                        dfItem.TargetProcessCorrelationId = item.Key;
                        if (r.Table.Columns.Contains("updtimestamp"))
                            dfItem.ArrivalDt = r.Field<String>("updtimestamp");
                        // Spaces are removed before the length test, so a stamp stored as
                        // "yyyyMMdd HHmmss" becomes 14 characters and is reformatted.
                        dfItem.ArrivalDt = dfItem.ArrivalDt.Replace(" ", "");
                        if (dfItem.ArrivalDt.Length == 14)
                            dfItem.ArrivalDt = dfItem.ArrivalDt.Substring(0, 4) + "-" +
                                dfItem.ArrivalDt.Substring(4, 2) + "-" +
                                dfItem.ArrivalDt.Substring(6, 2) + " " +
                                dfItem.ArrivalDt.Substring(8, 2) + ":" +
                                dfItem.ArrivalDt.Substring(10, 2) + ":" +
                                dfItem.ArrivalDt.Substring(12, 2);
                        // check whether item already exists
                        if (gridItems.Where(d => d.WaitByInstance == dfItem.WaitByInstance && d.EventId == dfItem.EventId && d.TargetProcessCorrelationId == dfItem.TargetProcessCorrelationId).ToList().Count == 0)
                        {
                            // Added only when no existing item has the same instance, event id and
                            // target process, so a caught arrival from the first pass suppresses
                            // its on-hold copy.
                            gridItems.Add(dfItem);
                        }
                    }
                }
            }
            // expected arrivals rows
            if (this.EJMDataStorage.ExpectedData.Columns.Contains("processworkflowname"))
            {
                foreach (KeyValuePair<String, String> item in dictProcessWorkflow)
                {
                    // Expected rows are matched by workflow name against every collected process,
                    // so one expected row can produce an item for each process of that workflow.
                    DataRow[] processRows = this.EJMDataStorage.ExpectedData.Select("processworkflowname = '" + EscapeFilterValue(item.Value) + "'");
                    foreach (DataRow r in processRows)
                    {
                        EJMDataFilesItem dfItem = new EJMDataFilesItem()
                        {
                            IsArrival = false,
                            State = EJMDataFilesItem.States.Expected
                        };
                        // The file name is wrapped in asterisks and shown as a pattern, e.g.
                        // "orders" becomes "*orders*".
                        if (r.Table.Columns.Contains("filename"))
                            dfItem.DataMask = "*" + r.Field<String>("filename") + "*";
                        if (r.Table.Columns.Contains("workflowname"))
                            dfItem.WaitBy = r.Field<string>("workflowname");
                        if (r.Table.Columns.Contains("instance"))
                            dfItem.WaitByInstance = r.Field<string>("instance");
                        if (r.Table.Columns.Contains("eventid"))
                            dfItem.EventId = r.Field<string>("eventid");
                        if (r.Table.Columns.Contains("workflowname"))
                            dfItem.WaitBySubProc = r.Field<string>("workflowname");
                        dfItem.OriginatingCorrelationId = item.Key;
                        dfItem.TargetProcessCorrelationId = item.Key;

                        // Without an instance, any item with the same event and process counts as
                        // a match; with one, the instance must match too. So an expected event E1
                        // with no instance is dropped once E1 has an item in any instance.
                        int currentCount = 0;
                        if (String.IsNullOrEmpty(dfItem.WaitByInstance))
                        {
                            currentCount = gridItems.Where(d =>  d.EventId == dfItem.EventId && d.TargetProcessCorrelationId == dfItem.TargetProcessCorrelationId).ToList().Count;
                        }
                        else
                        {
                            currentCount = gridItems.Where(d => d.WaitByInstance == dfItem.WaitByInstance && d.EventId == dfItem.EventId && d.TargetProcessCorrelationId == dfItem.TargetProcessCorrelationId).ToList().Count;
                        }

                        
                        // check whether item already exists
                        if (currentCount == 0)
                        {
                            gridItems.Add(dfItem);
                        }
                    }
                }
            }
        }
        #endregion

        #region Grid Filtering methods
        /// <summary>
        /// apply filter per process
        /// </summary>
        /// <param name="processId"></param>
        public void ApplyFilter(String processId, bool isCanceled = false)
        {
            // Filtering is forced on, and both values are stored before Refresh so that UserFilter
            // sees the new id and cancel flag together.
            FilterEnabled = true;
            _filterByProcessId = processId;
            IsProcessCanceled = isCanceled;

            // Refresh re-evaluates UserFilter for every item in the collection's default view.
            Refresh();
        }

        /// <summary>
        /// refresh the current results
        /// </summary>
        public void Refresh()
        {
            // refresh data
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.eventsGrid.ItemsSource).Refresh();
        }
        /// <summary>
        /// fitling logic
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool UserFilter(object item)
        {
            // The checks run in order: a disabled filter shows everything, a canceled process
            // hides on-hold items, an empty process id hides everything, and otherwise the target
            // process must match.
            if (!FilterEnabled)
                return true;
            // State values are compared by their names; the cast throws if a non-EJMDataFilesItem
            // item reaches the view.
            if (IsProcessCanceled && ((EJMDataFilesItem)item).State.ToString().Equals(EJMDataFilesItem.States.OnHold.ToString()))
                return false;
            if (String.IsNullOrEmpty(_filterByProcessId))
                return false;
            return ((EJMDataFilesItem)item).TargetProcessCorrelationId == _filterByProcessId;
        }
        #endregion

        #region Cell methods
        /// <summary>
        /// Expects sender to be the destination cell's TextBlock; it selects that row's item in the
        /// grid before raising DestinationCellClick with the item as sender.
        /// </summary>
        private void DestinationCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 
            EJMDataFilesItem _destifitem = (sender as TextBlock).DataContext as EJMDataFilesItem;
            this.eventsGrid.SelectedItem = _destifitem;
            if (DestinationCellClick != null)
                DestinationCellClick(_destifitem, new EventArgs());
        }
        #endregion

    }
}
