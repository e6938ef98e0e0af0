/*
 * Shows the details of a selected pace step or pace job and fetches them through two separate
 * chains of asynchronous database requests sent through RequestManager. The first chain loads the
 * child queue rows: GetEventChilds builds its request, ShowAsyncCompletedJ receives the reply, and
 * ParseJobsData fills the sub-step grid and the job-run details. The second chain loads the
 * workflow: GetEventDetails and ShowAsyncCompletedDetails extract a REFERENCE_INSTANCE, which
 * GetEventGroupDetails and ShowAsyncCompletedGroups then pass to JobDef. Both chains share
 * timeOffset, pendingSelection and the two detail collections. RequestManager must be set before
 * ShowDetails is called.
 */
using SolmeNex.Controls;
using SolmeNex.Core;
using MonitoringControls.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Interaction logic for EJMPaceEventTaskDetailsControl.xaml
    /// </summary>
    public partial class EJMPaceEventTaskDetailsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting DataContext to the control itself lets the XAML bind directly to
        /// LoaderVisibility, ErrorBoxVisibility and the other notifying properties below.
        /// </summary>
        public EJMPaceEventTaskDetailsControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        /// <summary>
        /// Registers a bubbling routed event named ItemsLoaded with ItemsLoadedEventHandler as its
        /// handler type; ParseJobsData invokes the ItemsLoaded delegate field declared below.
        /// </summary>
        public static readonly RoutedEvent ItemsLoadedEvent =
        EventManager.RegisterRoutedEvent("ItemsLoaded", RoutingStrategy.Bubble, typeof(ItemsLoadedEventHandler), typeof(EJMPaceEventTaskDetailsControl));

        public class ItemsLoadedEventArgs : RoutedEventArgs
        {
            public ItemsLoadedEventArgs()
                : base()
            { }
        }
        public delegate void ItemsLoadedEventHandler(object sender, ItemsLoadedEventArgs e);
        /// <summary>
        /// ParseJobsData raises this after it has added the child rows and applied any pending
        /// selection; an empty response or an exception does not raise it.
        /// </summary>
        public event ItemsLoadedEventHandler ItemsLoaded;
        public IRequestManager RequestManager { get; set; }

        /// <summary>
        /// Every Get* request method calls RequestManager without a null check, so this must run
        /// before ShowDetails.
        /// </summary>
        public void SetRequestManager(IRequestManager rm)
        {
            RequestManager = rm;
        }
        public DataStorage EJMDataStorage { get; set; }
        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly, or bindings to that property
        /// will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// The loader starts visible, and the error box below also starts visible with empty text
        /// until HideError or ShowError runs.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Visible;
        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set { _loaderVisibility = value; NotifyPropertyChanged("LoaderVisibility"); }
        }
        private Visibility _errorBoxVisibility = Visibility.Visible;
        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set { _errorBoxVisibility = value; NotifyPropertyChanged("ErrorBoxVisibility"); }
        }
        private string _errorBoxDescr = "";
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set { _errorBoxDescr = value; NotifyPropertyChanged("ErrorBoxDescr"); }
        }
        private string _loadBoxDescr = "";
        public string LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set { _loadBoxDescr = value; NotifyPropertyChanged("LoadBoxDescr"); }
        }

        /// <summary>
        /// Set by ShowDetails before any request is sent, and added to the start and stop times in
        /// ParseJobsData.
        /// </summary>
        private TimeSpan timeOffset;
        /// <summary>
        /// Holds the sub-step name to select once the child rows arrive; only a PACEJOB sets it,
        /// and each ShowDetails call clears it first.
        /// </summary>
        private string pendingSelection;

        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }

        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// selectedItem must be an EJMProcessGridEventItem, because the 'as' cast below yields null
        /// for any other type and reading EventSDInstance on null throws. Only PACESTEP and PACEJOB
        /// clear the earlier data; any other type keeps it.
        /// </summary>
        public void ShowDetails(EJMProcessGridItem selectedItem, EventType type, TimeSpan ts)
        {
            pendingSelection = null;
            if (type == EventType.PACESTEP)
            {
                Clear();
                tabControl.SelectedIndex = 0;
                tabDetails.SelectedIndex = 1;
                tabControl.Tag = "> EagleWarehouseJobName:      " + selectedItem.EventName;
            }
            else if (type == EventType.PACEJOB)
            {
                Clear();
                tabDetails.SelectedIndex = 1;
                tabControl.SelectedIndex = 0;
                pendingSelection = selectedItem.EventName;
            }
            // Both grids are bound to the same collection instances on every call, so later Clear
            // and Add calls on those collections update the grids in place.
            dataGridStepDetails.ItemsSource = detailItems;
            dataGridJobDetails.ItemsSource = detailJobItems;
            timeOffset = ts;
            // When a sub-step row is selected, by the user or by SetSelected, its eight detail
            // rows fill the step grid and tabDetails switches to its first tab.
            subSteps.dataGrid.SelectionChanged += (sender, e) =>
            {
                if (e.AddedItems.Count > 0)
                {
                    var vm = e.AddedItems[0] as EventSubStepsGridItem;
                    if (vm != null)
                    {
                        EventDetailsGridSelectionChanged(vm);
                        tabDetails.SelectedIndex = 0;
                    }
                }
            };
            // After these three assignments the loader is visible and the error box is collapsed;
            // the completion callbacks collapse the loader again.
            LoaderVisibility = Visibility.Collapsed;
            HideError();
            LoaderVisibility = Visibility.Visible;
            // Both requests use the same instance and go out back to back, and nothing in this
            // code orders their replies relative to each other.
            GetEventChilds((selectedItem as EJMProcessGridEventItem).EventSDInstance);
            GetEventDetails((selectedItem as EJMProcessGridEventItem).EventSDInstance);
            LoadBoxDescr = "Loading step details for " + selectedItem.EventName;
        }
        /// <summary>
        /// Compares names with string.Equals, which is case-sensitive and ordinal, and does not
        /// stop at the first match, so the last matching row stays selected. Any exception, such as
        /// a null schedule_name or a row of another type, ends the loop silently.
        /// </summary>
        public void SetSelected(string name)
        {
            try
            {
                foreach (EventSubStepsGridItem vm in subSteps.dataGrid.Items)
                {
                    if (vm != null && vm.schedule_name.Equals(name))
                        subSteps.dataGrid.SelectedItem = vm;
                }
            }
            catch { }
        }
        /// <summary>
        /// detailItems feeds dataGridStepDetails with the selected sub-step, and detailJobItems
        /// feeds dataGridJobDetails with the top-level run.
        /// </summary>
        private ObservableCollection<DetailsGridItem> detailItems = new ObservableCollection<DetailsGridItem>();
        private ObservableCollection<DetailsGridItem> detailJobItems = new ObservableCollection<DetailsGridItem>();

        /// <summary>
        /// Rebuilds the step list as eight label/value rows in a fixed order and shows the sub-step
        /// name in the tabDetails header.
        /// </summary>
        private void EventDetailsGridSelectionChanged(EventSubStepsGridItem itm)
        {
            detailItems.Clear();
            tabDetails.Tag = "> EventName:      " + itm.schedule_name;
            detailItems.Add(new DetailsGridItem("Effective Date", itm.effective_date));
            detailItems.Add(new DetailsGridItem("Parent QID", itm.parent_qid));
            detailItems.Add(new DetailsGridItem("Actual Start Date/Time", itm.start_date));
            detailItems.Add(new DetailsGridItem("Actual End Date/Time", itm.end_date));
            detailItems.Add(new DetailsGridItem("Submitted By", itm.update_source));
            detailItems.Add(new DetailsGridItem("Queue ID", itm.qid));
            detailItems.Add(new DetailsGridItem("Status Info", itm.status_info));
            detailItems.Add(new DetailsGridItem("Log File", itm.log_file));
        }

        /// <summary>
        /// Same eight rows as EventDetailsGridSelectionChanged, but written to the job collection;
        /// ParseJobsData calls it for rows whose parent QID is "0".
        /// </summary>
        private void SetJobRunDetails(EventSubStepsGridItem itm)
        {
            detailJobItems.Clear();
            tabDetails.Tag = "> EventName:      " + itm.schedule_name;
            detailJobItems.Add(new DetailsGridItem("Effective Date", itm.effective_date));
            detailJobItems.Add(new DetailsGridItem("Parent QID", itm.parent_qid));
            detailJobItems.Add(new DetailsGridItem("Actual Start Date/Time", itm.start_date));
            detailJobItems.Add(new DetailsGridItem("Actual End Date/Time", itm.end_date));
            detailJobItems.Add(new DetailsGridItem("Submitted By", itm.update_source));
            detailJobItems.Add(new DetailsGridItem("Queue ID", itm.qid));
            detailJobItems.Add(new DetailsGridItem("Status Info", itm.status_info));
            detailJobItems.Add(new DetailsGridItem("Log File", itm.log_file));
        }

        /// <summary>
        /// Re-formats the value as an invariant-culture integer so that only digits and an optional
        /// sign reach the SQL text. For example, "  42 " becomes "42", "-7" stays "-7", and null,
        /// "12a" or a number beyond the range of long becomes "NULL".
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            if (long.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// The OCI variant walks the whole queue tree from the given schedule instance with START
        /// WITH/CONNECT BY. The OLEDB variant returns parent queue rows joined to their direct
        /// children only, with the parent columns aliased as parent_*, which is what the itemParent
        /// branches in ParseJobsData read.
        /// </summary>
        internal string GetJobsRequest(string instance)
        {
            string wsMessage = "";
            instance = SqlNumber(instance);
            /* DB DRIVER=\"OCI\" = Oracle , DRIVER=\"OLEDB\" = MS SQL */

            wsMessage += "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">SELECT ev.PROCESS_LONG_DESC,espd.EVENT_INSTANCE,esd.SCHEDULE_COMMENTS, esd.PARENT_SQ_INSTANCE, esd.ENABLE, esd.UPDATE_SOURCE, T.* FROM(SELECT esq.* FROM pace_masterdbo.egl_sched_queue esq START WITH esq.SD_INSTANCE = " + instance + " CONNECT BY PRIOR esq.INSTANCE = esq.PARENT_SQ_INSTANCE) T INNER JOIN pace_masterdbo.egl_sched_def esd ON esd.INSTANCE = T.SD_INSTANCE INNER JOIN pace_masterdbo.egl_sched_process_def espd on espd.INSTANCE = esd.SPD_INSTANCE INNER JOIN pace_masterdbo.events ev ON ev.INSTANCE = espd.EVENT_INSTANCE</IMPL><IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">SELECT ev.process_long_desc, espd.event_instance, sd1.schedule_comments as parent_name, esq.parent_sq_instance as parent_sq, esq.instance as parent_instance_sq, esq.sd_instance AS parent_sd_instance, esq.update_source AS parent_update_source, esq.status AS parent_status, esq.effective_date AS parent_effective_date, esq.log_file_name AS parent_log_file_name, esq.user_data AS parent_user_data, esq.actual_start_time AS parent_start_time, esq.actual_stop_time AS parent_stop_time, sd.schedule_comments, esq1.status, esq1.actual_start_time, esq1.actual_stop_time, esq1.parent_sq_instance, esq1.sd_instance, esq1.instance, esq1.update_source, esq1.effective_date, esq1.log_file_name, esq1.user_data FROM pace_master.dbo.egl_sched_queue esq LEFT JOIN pace_master.dbo.egl_sched_queue esq1 on esq1.parent_sq_instance = esq.instance LEFT JOIN pace_master.dbo.egl_sched_def sd ON sd.instance = esq1.sd_instance LEFT JOIN pace_master.dbo.egl_sched_def sd1 ON sd1.instance = esq.sd_instance LEFT JOIN pace_master.dbo.egl_sched_process_def espd on espd.instance = sd.spd_instance LEFT JOIN pace_master.dbo.events ev ON ev.instance = espd.event_instance WHERE esq.sd_instance = " + instance + "</IMPL><INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";

            return wsMessage;
        }

        internal string GetJobsDetailsRequest(string instance)
        {
            string wsMessage = "";
            instance = SqlNumber(instance);
            // Looks up the REFERENCE_INSTANCE of the schedule definition;
            // ShowAsyncCompletedDetails passes that value on to GetEventGroupDetails.
            wsMessage += "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
                        "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select espd.REFERENCE_INSTANCE from pace_masterdbo.egl_sched_def esd INNER JOIN pace_masterdbo.egl_sched_process_def espd on espd.instance = esd.SPD_INSTANCE where esd.INSTANCE = " + instance + "</IMPL>" +
                        "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select espd.REFERENCE_INSTANCE from pace_master.dbo.egl_sched_def esd INNER JOIN pace_master.dbo.egl_sched_process_def espd on espd.instance = esd.SPD_INSTANCE where esd.INSTANCE = " + instance + "</IMPL>" +
                        "<INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
            return wsMessage;
        }
        internal string GetJobsGroupsRequest(string reference)
        {
            string wsMessage = "";
            reference = SqlNumber(reference);
            // Selects the workflow rows for the reference, including run group and next group on
            // success and on failure; the reply goes unchanged to JobDef.ApplyData.
            wsMessage += ("<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
                           "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select ev.PROCESS_LONG_DESC, spd.PROCESS_NAME, spd.DESCRIPTION, spd.instance, wf.RUN_GROUP,wf.NEXT_GROUP_SUCCESS,wf.NEXT_GROUP_FAIL,wf.UPDATE_SOURCE " +
                           "from rulesdbo.workflow_details wf inner join pace_masterdbo.egl_sched_process_def spd on wf.sd_instance = spd.instance INNER JOIN pace_masterdbo.events ev ON ev.INSTANCE = spd.EVENT_INSTANCE WHERE wf.WF_INSTANCE = " + reference + "</IMPL>" +
                           "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">SELECT ev.process_long_desc, spd.process_name, spd.description, spd.instance, wf.run_group,wf.next_group_success,wf.next_group_fail ,wf.update_source " +
                           "from rules.dbo.workflow_details wf inner join pace_master.dbo.egl_sched_process_def spd on wf.sd_instance = spd.instance INNER JOIN pace_master.dbo.events ev ON ev.instance = spd.event_instance WHERE wf.wf_instance= " + reference + "</IMPL>" +
                           "<INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>");
            return wsMessage;
        }

        /// <summary>
        /// Starts the workflow chain; its reply lands in ShowAsyncCompletedDetails.
        /// </summary>
        public void GetEventDetails(string instance)
        {
            Action<string, bool> completedDetails = new Action<string, bool>(ShowAsyncCompletedDetails);
            string requestDetails = GetJobsDetailsRequest(instance);

            // The SQL request XML is wrapped by GenerateWSDBRequest, and the callback receives the
            // response text together with a success flag.
            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateWSDBRequest(requestDetails), "",
                "DB Request", completedDetails, "dbResponse", "");
        }
        public void GetEventGroupDetails(string reference)
        {
            Action<string, bool> completedGroupDetails = new Action<string, bool>(ShowAsyncCompletedGroups);
            string requestGroupDetails = GetJobsGroupsRequest(reference);

            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateWSDBRequest(requestGroupDetails), "",
                "DB Request", completedGroupDetails, "dbResponse", "");
        }
        public void GetEventChilds(string instance)
        {
            Action<string, bool> completed = new Action<string, bool>(ShowAsyncCompletedJ);
            string request = GetJobsRequest(instance);

            RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateWSDBRequest(request), "",
                "DB Request", completed, "dbResponse", "");
        }
        /// <summary>
        /// Completion callback for GetEventChilds; when flag is false, res is shown as the error
        /// text.
        /// </summary>
        private void ShowAsyncCompletedJ(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;
                ShowError(res);
            }
            else
            {
                try
                {
                    string response = res;

                    // A reply without the text "row" is treated as empty, so the sub-step grid
                    // stays as Clear left it and only the loader is hidden.
                    if (response.Contains("row"))
                    {
                        ParseJobsData(response);
                    }
                    // ParseJobsData catches its own exceptions, so this line still runs after a
                    // parse failure; only an exception here, such as a null res, leaves the loader
                    // visible.
                    LoaderVisibility = Visibility.Collapsed;
                }
                catch (Exception exp)
                {
                    Utils.ReportException(exp);
                }
            }
        }
        private void ShowAsyncCompletedGroups(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;
                // A missing 'ExecuteDBRequest' stream on the server is reported with a fixed
                // message instead of the raw reply.
                if (res.Contains("No stream with name 'ExecuteDBRequest' exists"))
                {
                    ShowError("Cant't show EagleAccounting details. Not supported by this environment.");
                }
                else
                {
                    ShowError(res);
                }
            }
            else
            {
                try
                {
                    string response = res;
                    // On success this callback leaves the loader untouched; ShowAsyncCompletedJ is
                    // the one that hides it.
                    JobDef.ApplyData(response);
                }
                catch (Exception exp)
                {
                    Utils.ReportException(exp);
                }
            }
        }

        /// <summary>
        /// Completion callback for GetEventDetails; it reads every row and keeps the last
        /// REFERENCE_INSTANCE found.
        /// </summary>
        private void ShowAsyncCompletedDetails(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;

                ShowError(res);
            }
            else
            {
                try
                {
                    string reference = "";
                    string response = res;

                    XDocument xdoc = XDocument.Parse(response);

                    var vList = from de in xdoc.Root.Descendants("row")
                                select de;

                    foreach (var elem in vList)
                    {
                        var v2 = from c in elem.Nodes().OfType<XElement>() select c;
                        foreach (var de in v2)
                        {
                            string nodeName = de.Name.LocalName;
                            // Matched case-sensitively against the upper-case name, unlike
                            // ParseJobsData, which upper-cases names before comparing.
                            if (nodeName == "REFERENCE_INSTANCE")
                                reference = de.Value;
                        }
                    }
                    // An empty reference shows an error but does not hide the loader.
                    if (!string.IsNullOrEmpty(reference))
                        GetEventGroupDetails(reference);
                    else
                        ShowError("Events workflow reference is missing");
                }
                catch (Exception exp)
                {
                    Utils.ReportException(exp);
                }
            }
        }

        /// <summary>
        /// Clears the sub-step grid before anything else, so a failed or empty parse leaves the
        /// grid empty. A single itemParent is shared by all rows, and each row overwrites whichever
        /// parent fields it carries.
        /// </summary>
        private void ParseJobsData(string data)
        {
            try
            {
                subSteps.ClearData();
                EventSubStepsGridItem itemParent = new EventSubStepsGridItem();
                // Returning here skips the pending selection and the ItemsLoaded event.
                if (String.IsNullOrEmpty(data))
                {
                   return; 
                }

                XDocument xdoc = XDocument.Parse(data);

                var vList = from de in xdoc.Root.Descendants("row")
                            select de;

                foreach (var elem in vList)
                {
                    EventSubStepsGridItem item = new EventSubStepsGridItem();
                    var v2 = from c in elem.Nodes().OfType<XElement>() select c;
                    foreach (var de in v2)
                    {
                        // Upper-casing makes the match work for both the upper-case OCI column
                        // names and the lower-case OLEDB aliases.
                        string nodeName = de.Name.LocalName.ToUpper();
                        if (nodeName == "SCHEDULE_COMMENTS")
                            item.schedule_name = de.Value;
                        else if (nodeName == "STATUS")
                            item.status = de.Value;
                        else if (nodeName == "UPDATE_SOURCE")
                            item.update_source = de.Value;
                        else if (nodeName == "ACTUAL_STOP_TIME")
                            item.end_date = DateTime.Parse(de.Value).AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        else if (nodeName == "ACTUAL_START_TIME")
                            item.start_date = DateTime.Parse(de.Value).AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        else if (nodeName == "CAPACITY_GROUP")
                            item.schedule_group = de.Value;
                        else if (nodeName == "EFFECTIVE_DATE")
                            item.effective_date = de.Value;
                        else if (nodeName == "LOG_FILE_NAME")
                            item.log_file = de.Value;
                        else if (nodeName == "PARENT_SQ_INSTANCE")
                            item.parent_qid = de.Value;
                        else if (nodeName == "INSTANCE")
                            item.qid = de.Value;
                        else if (nodeName == "USER_DATA")
                            item.status_info = de.Value;
                        else if (nodeName == "PROCESS_LONG_DESC")
                            item.event_type = de.Value.Trim();

                        //EVENT - events
                        else if (nodeName == "PARENT_STATUS")
                            itemParent.status = de.Value;
                        else if (nodeName == "PARENT_UPDATE_SOURCE")
                            itemParent.update_source = de.Value;
                        else if (nodeName == "PARENT_STOP_TIME")
                            itemParent.end_date = DateTime.Parse(de.Value).AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        else if (nodeName == "PARENT_START_TIME")
                            itemParent.start_date = DateTime.Parse(de.Value).AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        else if (nodeName == "PARENT_CAPACITY_GROUP")
                            itemParent.schedule_group = de.Value;
                        else if (nodeName == "PARENT_EFFECTIVE_DATE")
                            itemParent.effective_date = de.Value;
                        else if (nodeName == "PARENT_LOG_FILE_NAME")
                            itemParent.log_file = de.Value;
                        else if (nodeName == "PARENT_SQ")
                            itemParent.parent_qid = de.Value;
                        else if (nodeName == "PARENT_INSTANCE_SQ")
                            itemParent.qid = de.Value;
                        else if (nodeName == "PARENT_USER_DATA")
                            itemParent.status_info = de.Value;
                    }
                    // Rows without a schedule name are skipped. A parent QID of "0" marks the
                    // top-level run, which goes to the job details; every other row becomes a
                    // sub-step.
                    if (!string.IsNullOrEmpty(item.schedule_name))
                    {
                        if (item.parent_qid.Equals("0"))
                            SetJobRunDetails(item);
                        else
                            subSteps.AddDataItem(item);
                    }
                    // With OLEDB replies every row carries the same parent columns, so the job
                    // details are rewritten on each row with the same values.
                    if (!string.IsNullOrEmpty(itemParent.parent_qid) && itemParent.parent_qid.Equals("0"))
                        SetJobRunDetails(itemParent);
                }
                // Applied only after all rows are added; the resulting selection fires the
                // SelectionChanged handler set up in ShowDetails.
                if (pendingSelection != null)
                    SetSelected(pendingSelection);
                if (ItemsLoaded != null)
                {
                    ItemsLoaded(this, new ItemsLoadedEventArgs());
                }
            }
            catch (Exception exp)
            {
                Utils.ReportException(exp);
            }
        }

        /// <summary>
        /// Empties the sub-step grid, the workflow control and both detail lists; the tab header
        /// tags keep their previous text.
        /// </summary>
        internal void Clear()
        {
            subSteps.ClearData();
            JobDef.ClearData();
            detailItems.Clear();
            detailJobItems.Clear();
        }
    }
}
