/*
 * Shows message-stream statistics, or per-workflow and per-profile run counts, in two list grids
 * driven by a shared filter form. On construction it trims the filter form to the fields this view
 * uses, starts an asynchronous load of the stream list into streamInfo and the stream and category
 * pickers, and tracks the display time-zone offset. DoRequest picks the mode from the radio
 * buttons, builds an XML request (GetRequest for streams, GetRequestForWorkflow for workflows and
 * profiles), stores it in _lastRequest and sends it asynchronously. The completion callbacks parse
 * the returned rows into gridItems or workflowGridItems and rewrite the header text. Right-click
 * menus on either grid raise bubbling routed events that carry the filter range converted to
 * server time, and InitData runs the first request only once.
 */
using SolmeNex;
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using MonitoringControls.Components.FilterForm;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using TaskDialogInterop;
using MessageBox = System.Windows.MessageBox;

namespace MonitoringControls.Components.StreamStatistic
{
    /// <summary>
    /// Логика взаимодействия для StreamStatisticView.xaml
    /// </summary>
    public partial class StreamStatisticView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by each settable property below so that bindings using this control as their
        /// DataContext refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Loader overlay visibility; DoRequest shows it before each send and the completion
        /// callbacks collapse it.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Collapsed;
        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set
            {
                _loaderVisibility = value;
                NotifyPropertyChanged("LoaderVisibility");
            }
        }

        /// <summary>
        /// Switched by ShowError, HideError and the permission check in DoRequest.
        /// </summary>
        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set
            {
                _errorBoxVisibility = value;
                NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }

        /// <summary>
        /// ShowError fills this with the failure text of a negative answer, and DoRequest fills it
        /// with the permission message.
        /// </summary>
        private string _errorBoxDescr = "";
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set
            {
                _errorBoxDescr = value;
                NotifyPropertyChanged("ErrorBoxDescr");
            }
        }

        /// <summary>
        /// Caption shown while a request is pending, set per mode in DoRequest, for example
        /// "Updating Workflows Statistics".
        /// </summary>
        private string _loadBoxDescr = "";
        public string LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set
            {
                _loadBoxDescr = value;
                NotifyPropertyChanged("LoadBoxDescr");
            }
        }

        /// <summary>
        /// Called at the start of DoRequest and of both completion callbacks, so an old error is
        /// cleared before new results or a new error appear.
        /// </summary>
        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The text is set before the box is made visible, so the box appears with the new message
        /// already in place.
        /// </summary>
        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Difference between the user's local UTC offset and the server's, or zero when another
        /// time-zone entry is chosen. Every conversion subtracts its hours and then its minutes to
        /// turn entered local times into server times; for example, an offset of 2:30 moves 12:00
        /// to 09:30.
        /// </summary>
        private TimeSpan timeOffset = new TimeSpan();
        public TimeSpan TimeOffset { get { return timeOffset; } }
        /// <summary>
        /// Rows of the stream grid, bound in the constructor; ParseData clears and refills it on
        /// each stream answer.
        /// </summary>
        public ObservableCollection<StreamStatisticsGridItem> gridItems = new ObservableCollection<StreamStatisticsGridItem>();
        /// <summary>
        /// Rows of the workflow and profile grid; ParseDataWorkflows clears and refills it on each
        /// answer.
        /// </summary>
        public ObservableCollection<WorkflowStatisticsGridItem> workflowGridItems = new ObservableCollection<WorkflowStatisticsGridItem>();
         
        /// <summary>
        /// Maps a stream title to its msg_stream_id, delivery_format, stream_direction and
        /// stream_category_1, filled by ProcessStreamsListAnswer. DoRequest reads the id to filter
        /// by stream, and It3_Click reads format and direction to build an upload path; titles
        /// absent here get neither.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> streamInfo = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Raised by dataGrid_SelectionChanged with the selected stream row, and only while a row
        /// is selected.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        public delegate void SelectionChangedHandler(object sender, StreamStatisticsGridEventArgs e);
        public class StreamStatisticsGridEventArgs : EventArgs
        {
            public StreamStatisticsGridItem SelectedItem { get; set; }
        }
        /// <summary>
        /// The exact XML of the most recent request. ShowAsyncCompleted compares the request string
        /// it is handed back with this value and drops any answer to an older request.
        /// </summary>
        private string _lastRequest = "";
        /// <summary>
        /// Stream title chosen in the streams picker, or "All" for no stream filter. The picker's
        /// SelectionChanged handler updates it, DoRequest and GetRequest read it, and
        /// ProcessStreamsListAnswer places it at the top of the rebuilt picker list.
        /// </summary>
        private string _lastReauestStreamName = "All";
        /// <summary>
        /// Set by InitData so that its request and header run only on the first call.
        /// </summary>
        private bool onStart = false;
        /// <summary>
        /// Wires the view to the shared filter form. It hides the form's process, status, bus,
        /// correlation, active-only and auto-refresh parts, shows the stream and statistic-mode
        /// parts, and hooks up the buttons, mode radios and time-zone picker. The stream list load
        /// started here is asynchronous, so streamInfo is still empty until its answer arrives.
        /// </summary>
        public StreamStatisticView()
        {
            
            InitializeComponent();
            // Making the control its own DataContext lets bindings in its markup resolve against
            // properties such as LoaderVisibility and ErrorBoxDescr.
            this.DataContext = this;
            // The grids read the observable collections directly, so clearing and adding items in
            // the parse methods updates them without rebinding.
            dataGrid.ItemsSource = gridItems;
            dataGridWorkflows.ItemsSource = workflowGridItems;
            filterFormControl.onlyactive_chk.Visibility = Visibility.Collapsed;
            filterFormControl.AutoRefreshPanel.Visibility = Visibility.Collapsed;
            filterFormControl.StreamsPanel.Visibility = Visibility.Visible;
            filterFormControl.streamCategory.Visibility = Visibility.Visible;
            // Starts the asynchronous stream-list load that fills streamInfo, the streams picker
            // and the category box.
            SetStreamList(); 
            // Refresh reloads the stream list and then sends the request at once. The request is
            // therefore built from the picker state of that moment, because the list answer
            // arrives later.
            filterFormControl.refreshBtn.Click += (sender, e) =>
            { 
                SetStreamList();
                DoRequest();   
            };
            // Collapsing the filter expander rewrites the one-line header summary of the current
            // filter.
            filterFormControl.expander.Collapsed += (sender, e) =>
            {
                SetHeader();
            };
            filterFormControl.btnApply.Click += OnApply;
            filterFormControl.procNamePanel.Visibility = Visibility.Collapsed;
            filterFormControl.TaskStatusPanel.Visibility = Visibility.Collapsed;
            filterFormControl.busIdPanel.Visibility = Visibility.Collapsed;
            filterFormControl.corIdPanel.Visibility = Visibility.Collapsed;
            filterFormControl.StatisticModePanel.Visibility = Visibility.Visible;
            filterFormControl.StreamModeRb.Checked += StreamModeRb_Checked;
            filterFormControl.WorkflowModeRb.Checked += WorkflowModeRb_Checked;
            filterFormControl.ProfileModeRb.Checked += ProfileModeRb_Checked;
            // Choosing the first entry shows times as local, setting the offset to the local UTC
            // offset minus the server's. For example, local +03:00 and server +01:00 give 2:00, so
            // a local 10:30 is sent as 08:30. Any other entry sets the offset to zero. If parsing
            // fails, the exception is swallowed and the previous offset stays.
            filterFormControl.TimeZonePicker.SelectionChanged += (sender, e) =>
            {
                var c = sender as ComboBox;
                // Only a ComboBox sender is handled.
                if (c == null) return;
                try
                {
                    // The local offset is read for the current moment, so it reflects daylight
                    // saving as of when the entry is chosen.
                    TimeSpan currentTz = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    // serverTimeZone must parse as a TimeSpan such as "01:00" or "-05:00";
                    // otherwise the catch below keeps the old offset.
                    TimeSpan _serverTimeZone = TimeSpan.Parse(ZenraRel.serverTimeZone);
                    if (c.SelectedIndex == 0)
                    {
                        // Hours and minutes are subtracted separately; for example, local +05:30
                        // and server +01:00 give 4 hours 30 minutes.
                        timeOffset = new TimeSpan(currentTz.Hours - _serverTimeZone.Hours, currentTz.Minutes - _serverTimeZone.Minutes, 0);
                    }
                    else
                    {
                        timeOffset = new TimeSpan();
                    }
                }
                catch
                {
                }
            };
        }

        /// <summary>
        /// Profile and workflow modes do not filter by stream, so the stream and category panels
        /// are hidden and the name column header is relabelled.
        /// </summary>
        private void ProfileModeRb_Checked(object sender, RoutedEventArgs e)
        {
            filterFormControl.StreamsPanel.Visibility = Visibility.Collapsed;
            filterFormControl.streamCategory.Visibility = Visibility.Collapsed;
            name.Content = "Profile Name";
        }

        /// <summary>
        /// Same as ProfileModeRb_Checked apart from the header label.
        /// </summary>
        private void WorkflowModeRb_Checked(object sender, RoutedEventArgs e)
        {
            filterFormControl.StreamsPanel.Visibility = Visibility.Collapsed;
            filterFormControl.streamCategory.Visibility = Visibility.Collapsed;
            name.Content = "Workflow Name";
        }

        /// <summary>
        /// Stream mode brings back the stream and category panels; the name header keeps the text
        /// set by the last other mode.
        /// </summary>
        private void StreamModeRb_Checked(object sender, RoutedEventArgs e)
        {
            filterFormControl.StreamsPanel.Visibility = Visibility.Visible;
            filterFormControl.streamCategory.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The header is written immediately from the current filter, and written again by the
        /// completion callback once the answer is parsed.
        /// </summary>
        public void Refresh()
        {
            DoRequest();
            SetHeader();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Builds the msg_stat request for stream statistics. Stream parameters are added only when
        /// a stream other than "All" is chosen. The time window is either a server-time date range
        /// (tag10000 = 1) or last_n_minutes (tag10000 = 2). stream_category_1 is added when the
        /// category box has text.
        /// </summary>
        internal string GetRequest(string stat_id)
        {
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<EagleDBMLRequest version=\"2\">");
            sb.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            sb.AppendLine("<REQUEST>");
            sb.AppendLine("<MSG_TYPE>msg_stat</MSG_TYPE>");
            sb.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            sb.AppendLine("<INPUT_PAR>");
            
            // stat_id is the msg_stream_id that DoRequest looked up in streamInfo; with "All" no
            // stream parameter is sent.
            if (filterFormControl.streams.SelectedValue != null)
            {
                if (_lastReauestStreamName != "All")
                {
                    sb.AppendLine("<PAR><TAG>stream_name</TAG><VAL>" + _lastReauestStreamName + "</VAL></PAR>");
                    // stream_name carries the title, and stream_id_list carries the id found in
                    // streamInfo.
                    sb.AppendLine("<PAR><TAG>stream_id_list</TAG><VAL>" + stat_id + "</VAL></PAR>");
                }
            }

            // querybasedon must have a ComboBoxItem selected; "Date" picks the explicit range, and
            // anything else picks the last-N-minutes window.
            if ((filterFormControl.querybasedon.SelectedValue as ComboBoxItem).Content.ToString() == "Date")
            {
                // Each date is joined with its time before shifting, so the date moves to the
                // previous day only when the shifted time crosses midnight, as when a time of
                // 01:00 with a +2:00 offset becomes "2300". fromdate,
                // todate, fromtime and totime must all hold values, because .Value on an empty
                // Nullable throws InvalidOperationException.
                sb.AppendLine("<PAR><TAG>start_date</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value)) + "</VAL></PAR>");
                sb.AppendLine("<PAR><TAG>end_date</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value)) + "</VAL></PAR>");
                // Only the time of day of these shifted values is sent; the HHmm format drops the
                // date part that the shift may have moved, for example 14:05 is sent as "1405".
                sb.AppendLine("<PAR><TAG>start_time</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
                sb.AppendLine("<PAR><TAG>end_time</TAG><VAL>" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
                // The value 1 marks the date-range form of the request.
                sb.AppendLine("<PAR><TAG>tag10000</TAG><VAL>1</VAL></PAR>");
            }
            else
            {
                // The value 2 marks the last-N-minutes form; the lastnminutes text is inserted
                // exactly as typed.
                sb.AppendLine("<PAR><TAG>tag10000</TAG><VAL>2</VAL></PAR>");
                sb.AppendLine("<PAR><TAG>last_n_minutes</TAG><VAL>" + filterFormControl.lastnminutes.Text + "</VAL></PAR>");
            }
            if(!string.IsNullOrEmpty(filterFormControl.streamCategoryBox.Text))
                sb.AppendLine("<PAR><TAG>stream_category_1</TAG><VAL>" + filterFormControl.streamCategoryBox.Text + "</VAL></PAR>");
            sb.AppendLine("</INPUT_PAR>");
            sb.AppendLine("</REQUEST>");
            sb.AppendLine("</EagleDBMLRequest>");
            return sb.ToString();
        }


        /// <summary>
        /// Builds a custom-SQL request listing orchestration queue entries created in the filter
        /// window, joined to their request definitions, with one SQL text for the OCI driver and
        /// one for OLEDB. Workflow and profile modes send the same query; ParseDataWorkflows tells
        /// them apart by reading names from the returned ORCH_STATE text. All four date and time
        /// pickers must hold values.
        /// </summary>
        internal string GetRequestForWorkflow()
        {
            string tf = "yyyy-MM-dd";
            // Uses the same server-time conversion as GetRequest: fd and td are the date parts of
            // the shifted start and end, and ft and tt are their time parts.
            string fd = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value));
            string td = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value));
            // HHmm pairs with the Oracle 'YYYY-MM-DD HH24MI' mask used in the OCI query, for
            // example 09:30 becomes "0930".
            string ft = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            string tt = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            // HH:mm:ss pairs with the date for SQL Server CONVERT style 120, which reads
            // 'yyyy-mm-dd hh:mi:ss'.
            string ftd = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HH:mm:ss", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            string ttd = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HH:mm:ss", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            // The SQL sits inside XML IMPL elements, so > and < are written as &gt; and &lt;. The
            // Oracle text extracts the id that follows ':ProcessCorrelationId:' in the state clob,
            // where 22 is that marker's length, up to the next ':', and joins on it. The OLEDB
            // text instead matches the marker, the correlation id and then ':' or 'DATA:', and
            // limits request updates to one day after the queue entry. Both return the state clob
            // as ORCH_STATE.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<EagleDBMLRequest version=\"2\">" +
                            "<EVENT>" +
                                "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
                                "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
                                "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">" + 
                                "select " +
                                    "req_def.INSTANCE, " +
                                    "req_def.SCHED_DEF_INSTANCE, " +
                                    "req_def.CORRELATION_ID, " +
                                    "case when INSTR( queue_def.ProcessCorrelationId, 'DATA' ) &gt; 0 " +
                                    " then substr(queue_def.ProcessCorrelationId,1,INSTR( queue_def.ProcessCorrelationId, 'DATA' )) " +
                                    "else queue_def.ProcessCorrelationId " +
                                    "end as PROCESS_CORRELATION_ID, " +
                                    "req_def.BUS_TASK_ID, " +
                                    "req_def.PROC_STATUS, " +
                                    "req_def.CF_NAME, " +
                                    "to_char(req_def.UPDATE_DATE,'YYYY-MM-DD HH24:MI:SS') UPDATE_DATE, " +
                                    "req_def.UPDATE_SOURCE, " +
                                    "queue_def.SCHED_QUEUE_INSTANCE , " +
                                    "queue_def.ORCH_REQ_DEF_INSTANCE, " +
                                    "queue_def.orch_state_clob ORCH_STATE, " +
                                    "to_char(queue_def.CREATE_DATE,'YYYY-MM-DD HH24:MI:SS') CREATE_DATE " +
                                "from " +
                                     "PACE_MASTERDBO.ORCH_REQUEST_DEF req_def, " +
                                     "(" +
                                        "select  " +
                                             "q.SCHED_QUEUE_INSTANCE , " +
                                             "q.ORCH_REQ_DEF_INSTANCE, " +
                                             "q.orch_state_clob, " +
                                             "q.CREATE_DATE, " +
                                              "case when INSTR( q.orch_state_clob, ':ProcessCorrelationId:' ) &gt; 0 " +
                                              " then to_char(substr(q.orch_state_clob,INSTR( q.orch_state_clob, ':ProcessCorrelationId:' )+22,INSTR( q.orch_state_clob, ':', INSTR( q.orch_state_clob, ':ProcessCorrelationId:' )+22 ) - INSTR( q.orch_state_clob, ':ProcessCorrelationId:' ) -22 )) " +
                                              "else '' " +
                                              "end as ProcessCorrelationId " +
                                         "from " +
                                             "PACE_MASTERDBO.ORCH_queue q " +
                                        "where " +
                                         " q.CREATE_DATE &gt;= TO_DATE('" + fd + " " + ft + "','YYYY-MM-DD HH24MI') " +
                                         "and q.CREATE_DATE &lt;= TO_DATE('" + td + " " + tt + "','YYYY-MM-DD HH24MI')) queue_def " +
                                    "where " +
                                     " req_def.instance = queue_def.orch_req_def_instance " +
                                     "and queue_def.ProcessCorrelationId = req_def.CORRELATION_ID " +
                                    "order by queue_def.ProcessCorrelationId</IMPL>" +
                                "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">" + 
                                    "select " + 
                                        "req_def.INSTANCE, " +
                                        "req_def.SCHED_DEF_INSTANCE, " +
                                        "req_def.CORRELATION_ID, " +
                                        "req_def.BUS_TASK_ID, " +
                                        "req_def.PROC_STATUS, " +
                                        "req_def.CF_NAME, " +
                                        "convert(varchar(20), req_def.UPDATE_DATE, 120) UPDATE_DATE, " +
                                        "req_def.UPDATE_SOURCE, " +
                                        "queue_def.SCHED_QUEUE_INSTANCE, " +
                                        "queue_def.ORCH_REQ_DEF_INSTANCE, " +
                                        "queue_def.orch_state_clob ORCH_STATE, " +
                                        "convert(varchar(20), queue_def.CREATE_DATE, 120) CREATE_DATE " +
                                    "from " +
                                        "PACE_MASTER.DBO.ORCH_REQUEST_DEF req_def, " +
                                        "PACE_MASTER.DBO.ORCH_QUEUE queue_def, " +
                                        "(select  r.INSTANCE, r.CORRELATION_ID, q.ORCH_REQ_DEF_INSTANCE, q.CREATE_DATE, q.orch_state_clob from PACE_MASTER.DBO.ORCH_REQUEST_DEF r, PACE_MASTER.DBO.ORCH_QUEUE q  " +
                                        "where r.instance = q.orch_req_def_instance " +
                                        " and q.CREATE_DATE &gt;= CONVERT(DATETIME,'" + fd + " " + ftd + "',120) " +
                                        "and q.CREATE_DATE &lt;= CONVERT(DATETIME,'" + td + " " + ttd + "',120) " +
                                         " and (CHARINDEX(':ProcessCorrelationId:'+r.CORRELATION_ID+':',q.orch_state_clob) &gt; 0 OR CHARINDEX(':ProcessCorrelationId:'+r.CORRELATION_ID+'DATA:',q.orch_state_clob) &gt; 0)) s " +
                                    "where " +
                                        " req_def.instance = queue_def.orch_req_def_instance AND s.CORRELATION_ID = req_def.CORRELATION_ID AND " +
                                        " queue_def.CREATE_DATE &gt;= s.CREATE_DATE AND " +
                                        "req_def.UPDATE_DATE &lt;=DATEADD(day,1,s.CREATE_DATE) AND " + 
                                     "(req_def.CORRELATION_ID = s.CORRELATION_ID OR CHARINDEX(':ProcessCorrelationId:'+s.CORRELATION_ID+':',queue_def.orch_state_clob)&gt;0)</IMPL>" +
                                "<INPUT_PAR></INPUT_PAR>" +
                                "<RESULT_PAR></RESULT_PAR>" +
                                "</EVENT>" +
                                "<REQUEST>" +
                                "<MSG_TYPE>MTQUERY</MSG_TYPE>" +
                                "<SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE>" +
                                "<INPUT_PAR></INPUT_PAR>" +
                                "</REQUEST>" +
                        "</EagleDBMLRequest>";
        }

        

        /// <summary>
        /// Clicking a clear image empties the LookUpTextBox inside each Border beside it in the
        /// same DockPanel, stopping at the first Border without a child. The sender must be an
        /// Image whose parent is a DockPanel.
        /// </summary>
        private void ClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dp = (sender as Image).Parent as DockPanel;
            var col = dp.Children;
            if (col == null) return;
            foreach (var c in col)
            {
                if (c is Border)
                {
                    Border b = c as Border;
                    if (b.Child == null) return;
                    (b.Child as LookUpTextBox).Text = "";
                }
            }
        }

        /// <summary>
        /// Writes a one-line summary of the filter into the form's header, for example " Last N
        /// Minutes='30'; Statistic Mode='Stream Statistic';". Dates and times are shown as entered,
        /// not shifted, and a missing time shows as 00:00 because it falls back to new DateTime().
        /// </summary>
        private void SetHeader()
        {
            FilterFormControl ff = filterFormControl;
            string val = "";
            if ((filterFormControl.querybasedon.SelectedValue as ComboBoxItem).Content.ToString() == "Date")
            {
                val += " From Date='" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", ff.fromdate.SelectedDate) + " " +
                    (ff.fromtime.Value ?? new DateTime()).ToString("HH:mm") + "';";
                val += " To Date='" + DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", ff.todate.SelectedDate) + " " +
                    (ff.totime.Value ?? new DateTime()).ToString("HH:mm") + "';";
            }
            else
                val += " Last N Minutes='" + ff.lastnminutes.Text + "';";
            // IsChecked is a nullable bool, so .Value needs each radio button's state to be set;
            // when none is checked, no mode text is added.
            if(ff.StreamModeRb.IsChecked.Value)
                val += " Statistic Mode='Stream Statistic';";
            else if(ff.WorkflowModeRb.IsChecked.Value)
                val += " Statistic Mode='Workflow Statistic';";
            else if (ff.ProfileModeRb.IsChecked.Value)
                val += " Statistic Mode='Profile Statistic';";

            if (!string.IsNullOrEmpty(ff.streams.Text))
                val += " Stream='" + ff.streams.Text + "';";
            if (!string.IsNullOrEmpty(ff.streamCategoryBox.Text))
                val += " Stream Category='" + ff.streamCategoryBox.Text + "';";
            // ShowTimeAs repeats the time-zone picker's shown entry, and ServerTime comes from the
            // form's timer_dateTime.
            val += "    ShowTimeAs='" + filterFormControl.TimeZonePicker.SelectionBoxItem.ToString() + "';";
            val += " ServerTime='" + filterFormControl.timer_dateTime.ToString("yyyy-MM-dd HH:mm")+"';";
            ff.headerText.Text = val;
        }

        /// <summary>
        /// Sends the request for the selected mode, unless the user manager exists, is supported
        /// and has IWS_ALLOW_VIEW_STREAM_STATISTICS set to "NO", in which case only the error box
        /// is shown. Stream mode shows the stream grid and answers through ShowAsyncCompleted.
        /// Workflow and profile modes show the workflow grid and answer through
        /// ShowAsyncCompletedWorkflows.
        /// </summary>
        public void DoRequest()
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_VIEW_STREAM_STATISTICS"] == "NO")
            {
                LoaderVisibility = Visibility.Collapsed;
                ErrorBoxVisibility = Visibility.Visible;
                ErrorBoxDescr = "User " + ZenraRel.GetUser() + " has no permissions to view Stream Statistics. Please contact your System Administrator.";
            }
            else
            {
                HideError();
                if (filterFormControl.StreamModeRb.IsChecked.Value)
                {
                    dataGridWorkflows.Visibility = Visibility.Collapsed;
                    dataGrid.Visibility = Visibility.Visible;
                    // The picker's last selection decides the stream, and it is looked up in
                    // streamInfo for its msg_stream_id.
                    string streamName = _lastReauestStreamName;
                    string streamStatId = "";
                    // A known stream with a non-empty id is requested with that id, and a known
                    // stream with an empty id gets an error dialog and no request. A title missing
                    // from streamInfo is requested only when it is "All"; any other unknown title
                    // sends nothing, as happens before the stream list has loaded.
                    if (streamInfo.ContainsKey(streamName) && streamInfo[streamName].TryGetValue("msg_stream_id", out streamStatId))
                    {
                        if (!string.IsNullOrEmpty(streamStatId))
                        {
                            LoaderVisibility = Visibility.Visible;
                            Action<WSWelriLorAnsw, string> act = ShowAsyncCompleted;
                            // _lastRequest is stored before sending so that ShowAsyncCompleted can
                            // match the answer to it.
                            string req = GetRequest(streamStatId);
                            _lastRequest = req;
                            _lastReauestStreamName = streamName;
                            LoadBoxDescr = "Updating Stream Statistics";
                            // The answer arrives later through ShowAsyncCompleted; nothing here
                            // waits for it.
                            WSWelriLor.WSSendDBRequestAsync(req, act);
                        }
                        else
                        {
                            var result = TaskDialog.Show(new TaskDialogOptions
                            {
                                MainIcon = VistaTaskDialogIcon.Error,
                                Title = "Error",
                                Content = "Cannot find file details",
                                CustomButtons = new[] { "&OK" },
                                AllowDialogCancellation = false
                            });
                        }
                    }
                    else if (_lastReauestStreamName == "All")
                    {
                        // "All" calls GetRequest with an empty id, and GetRequest adds no stream
                        // parameters in that case.
                        LoaderVisibility = Visibility.Visible;
                        Action<WSWelriLorAnsw, string> act = ShowAsyncCompleted;
                        string req = GetRequest("");
                        _lastRequest = req;
                        _lastReauestStreamName = streamName;
                        LoadBoxDescr = "Updating Stream Statistics";
                        WSWelriLor.WSSendDBRequestAsync(req, act);
                    }
                }
                else if (filterFormControl.WorkflowModeRb.IsChecked.Value)
                {
                    // Workflow and profile results share dataGridWorkflows, so the stream grid is
                    // hidden.
                    dataGridWorkflows.Visibility = Visibility.Visible;
                    dataGrid.Visibility = Visibility.Collapsed;
                    LoaderVisibility = Visibility.Visible;
                    Action<WSWelriLorAnsw, string> act = ShowAsyncCompletedWorkflows;
                    string req = GetRequestForWorkflow();
                    _lastRequest = req;
                    LoadBoxDescr = "Updating Workflows Statistics";
                    WSWelriLor.WSSendDBRequestAsync(req, act);
                }
                else if (filterFormControl.ProfileModeRb.IsChecked.Value)
                {
                    // Profile mode shares the workflow grid, query and callback;
                    // ParseDataWorkflows reads the radio buttons to decide which name to group by.
                    dataGridWorkflows.Visibility = Visibility.Visible;
                    dataGrid.Visibility = Visibility.Collapsed;
                    LoaderVisibility = Visibility.Visible;
                    Action<WSWelriLorAnsw, string> act = ShowAsyncCompletedWorkflows;
                    string req = GetRequestForWorkflow();
                    _lastRequest = req;
                    LoadBoxDescr = "Updating Profiles Statistics";
                    WSWelriLor.WSSendDBRequestAsync(req, act);
                }
            }
        }
        
        /// <summary>
        /// Handles the workflow and profile answer. Unlike ShowAsyncCompleted, it does not compare
        /// the request with _lastRequest, so every answer that arrives is parsed. Exceptions from
        /// parsing or SetHeader are passed to Utils.ReportException.
        /// </summary>
        private void ShowAsyncCompletedWorkflows(WSWelriLorAnsw res, string path)
        {
            HideError();
            LoaderVisibility = Visibility.Collapsed;
            // A negative answer carries its error text in message, and a positive one carries the
            // XML rows.
            if (res.isNegative)
            {
                ShowError(res.message);
            }
            else
            {
                try
                {
                    string xml = res.message;
                    ParseDataWorkflows(xml);
                    SetHeader();
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
            }
        }

        /// <summary>
        /// Counts, per workflow or profile name, how many rows ended in each status, then rebuilds
        /// workflowGridItems from the counts. Each row's ORCH_STATE text is split on ':' and the
        /// value of a key is the next element. For example,
        /// "a:1:WorkflowName:Load:WrfStatus:SUCCESS" gives the name "Load" and the status
        /// "SUCCESS". Empty or null data leaves the grid untouched.
        /// </summary>
        private void ParseDataWorkflows(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                workflowGridItems.Clear();
                // Workflow mode groups by the value after "WorkflowName"; profile mode looks
                // inside TaskParams for "ProfileName".
                string parseParameter = (filterFormControl.WorkflowModeRb.IsChecked.Value)?"WorkflowName":"ProfileName";
                List<string> names = new List<string>();
                // The five maps share the keys in names, and each new name gets a zero in all five
                // before any count is added.
                Dictionary<string, int> sucessDict = new Dictionary<string, int>();
                Dictionary<string, int> failedDict = new Dictionary<string, int>();
                Dictionary<string, int> ackDict = new Dictionary<string, int>();
                Dictionary<string, int> nodataDict = new Dictionary<string, int>();
                Dictionary<string, int> nackDict = new Dictionary<string, int>();

                // The rows are every "row" element under the root, at any depth.
                var xDoc = XDocument.Parse(data);
                var cursorElements = xDoc.Root.Descendants("row");
                foreach (var cursorEl in cursorElements)
                {
                    // Rows without an ORCH_STATE element are skipped.
                    var items = cursorEl.Descendants("ORCH_STATE").FirstOrDefault();
                    if (items != null)
                    {
                        string orchState = items.Value;
                        var values = orchState.Split(':').ToList<string>();
                        if (filterFormControl.WorkflowModeRb.IsChecked.Value)
                        {
                            int pnIdx = values.IndexOf(parseParameter);
                            // A row whose state lacks the name key, or has an empty name after it,
                            // is skipped.
                            if (pnIdx == -1 || values.Count <= pnIdx) continue;
                            string wrfName = values[pnIdx + 1];
                            if (String.IsNullOrEmpty(wrfName)) continue;
                            if (!names.Contains(wrfName))
                            {
                                names.Add(wrfName);
                                sucessDict.Add(wrfName, 0);
                                failedDict.Add(wrfName, 0);
                                ackDict.Add(wrfName, 0);
                                nodataDict.Add(wrfName, 0);
                                nackDict.Add(wrfName, 0);
                            }
                            // The status is the element after "WrfStatus". Statuses other than the
                            // five below are counted in none of them, and so they are not in the
                            // total either.
                            int responceIdx = values.IndexOf("WrfStatus");
                            string status = values[responceIdx + 1];
                            switch (status)
                            {
                                case "SUCCESS":
                                    sucessDict[wrfName] = sucessDict[wrfName] + 1;
                                    break;
                                case "FAILED":
                                    failedDict[wrfName] = failedDict[wrfName] + 1;
                                    break;
                                case "NO_DATA":
                                    nodataDict[wrfName] = nodataDict[wrfName] + 1;
                                    break;
                                case "ACK":
                                    ackDict[wrfName] = ackDict[wrfName] + 1;
                                    break;
                                case "NACK":
                                    nackDict[wrfName] = nackDict[wrfName] + 1;
                                    break;
                            }
                        }
                        else
                            if (filterFormControl.ProfileModeRb.IsChecked.Value)
                            {
                                // TaskParams holds '!'-separated entries. The entry starting with
                                // "ProfileName;" gives the name once ".profile" is removed, so
                                // "ProfileName;Daily.profile!Mode;X" yields "Daily".
                                int tpIdx = values.IndexOf("TaskParams");
                                if (tpIdx == -1 || values.Count <= tpIdx) continue;
                                string tpValue = values[tpIdx + 1];
                                // Rows whose TaskParams text does not contain ProfileName are
                                // skipped.
                                if (!tpValue.Contains(parseParameter)) continue;
                                List<string> tpValues = tpValue.Split(new[] { '!' }).ToList<string>();
                                string param = tpValues.Where(x => x.StartsWith(parseParameter + ";")).FirstOrDefault();
                                string wrfName = param.Replace(parseParameter + ";", "");
                                wrfName = wrfName.Replace(".profile", "");
                                if (!names.Contains(wrfName))
                                {
                                    names.Add(wrfName);
                                    sucessDict.Add(wrfName, 0);
                                    failedDict.Add(wrfName, 0);
                                    ackDict.Add(wrfName, 0);
                                    nodataDict.Add(wrfName, 0);
                                    nackDict.Add(wrfName, 0);
                                }
                                int responceIdx = values.IndexOf("WrfStatus");
                                string status = values[responceIdx + 1];
                                switch (status)
                                {
                                    case "SUCCESS":
                                        sucessDict[wrfName] = sucessDict[wrfName] + 1;
                                        break;
                                    case "FAILED":
                                        failedDict[wrfName] = failedDict[wrfName] + 1;
                                        break;
                                    case "NO_DATA":
                                        nodataDict[wrfName] = nodataDict[wrfName] + 1;
                                        break;
                                    case "ACK":
                                        ackDict[wrfName] = ackDict[wrfName] + 1;
                                        break;
                                    case "NACK":
                                        nackDict[wrfName] = nackDict[wrfName] + 1;
                                        break;
                                }
                            }
                    }
                }
                // The total is the sum of the five counts, and ACK counts appear in the inprogress
                // column.
                foreach (var wrf in names)
                {
                    WorkflowStatisticsGridItem n = new WorkflowStatisticsGridItem();
                    n.name = wrf;

                    n.success = sucessDict[wrf];

                    n.failed = failedDict[wrf];

                    n.inprogress = ackDict[wrf];

                    n.nodata = nodataDict[wrf];

                    n.nack = nackDict[wrf];
                    n.totall = n.success + n.failed + n.inprogress + n.nodata + n.nack;
                    workflowGridItems.Add(n);
                }
                // The grid gets an ascending sort on name, and its first row is selected when any
                // rows exist.
                dataGridWorkflows.Sort(new SortDescription("name", ListSortDirection.Ascending));
                if (workflowGridItems.Count > 0) dataGridWorkflows.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                Utils.ReportException(e);
            }
        }

        /// <summary>
        /// Handles the stream statistics answer. The loader is hidden first, then any answer whose
        /// request text differs from _lastRequest is dropped, so an older request cannot overwrite
        /// the grid after a newer one was sent. A negative answer shows its message; otherwise the
        /// rows are parsed and the header is rewritten.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, string path)
        {
            HideError();
            LoaderVisibility = Visibility.Collapsed;
            if (path != _lastRequest) return;
            if (res.isNegative)
            {
                ShowError(res.message);
            }
            else
            {
                try
                {                    
                    string xml = res.message;
                    ParseData(xml);
                    SetHeader();
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
            }
        }

        /// <summary>
        /// Rebuilds gridItems from the answer. Each "row" element becomes one
        /// StreamStatisticsGridItem, and each child element's local name picks the field, for
        /// example app_id goes into instance_id, system_errors into data_error and onhold into
        /// on_hold. Unknown tags are ignored. A non-numeric count makes Convert.ToInt32 throw, and
        /// the grid then keeps only the rows added before that row.
        /// </summary>
        private void ParseData(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                gridItems.Clear();
                // XDocument.Parse throws on malformed XML, and the catch reports it after the grid
                // has already been cleared.
                var xDoc = XDocument.Parse(data);
                var cursorElements = xDoc.Root.Descendants("row");
                foreach (var cursorEl in cursorElements)
                {
                    StreamStatisticsGridItem item = new StreamStatisticsGridItem();
                    // Only element children are read; text and comment nodes are passed over.
                    var compsNodes = cursorEl.Nodes().OfType<XElement>();
                    foreach (var dataComponent in compsNodes)
                    {
                        string tag = dataComponent.Name.LocalName;
                        if (tag == "msg_stream_id") item.msg_stream_id = Convert.ToInt32(dataComponent.Value);
                        if (tag == "msg_stream_title") item.msg_stream_title = dataComponent.Value;
                        if (tag == "app_id") item.instance_id = dataComponent.Value;
                        if (tag == "instance_name") item.instance_name = dataComponent.Value;
                        if (tag == "total") item.totall = Convert.ToInt32(dataComponent.Value);
                        if (tag == "success") item.success  = Convert.ToInt32(dataComponent.Value);
                        if (tag == "fail") item.failed = Convert.ToInt32(dataComponent.Value);
                        if (tag == "ignored") item.ignored = Convert.ToInt32(dataComponent.Value);
                        if (tag == "system_errors") item.data_error = Convert.ToInt32(dataComponent.Value);
                        if (tag == "reprocessed") item.reprocessed = Convert.ToInt32(dataComponent.Value);
                        if (tag == "auto_reprocessed") item.auto_reprocessed = Convert.ToInt32(dataComponent.Value);
                        if (tag == "closed") item.closed = Convert.ToInt32(dataComponent.Value);
                        if (tag == "manual_processing") item.manual_processing = Convert.ToInt32(dataComponent.Value);
                        if (tag == "onhold") item.on_hold = Convert.ToInt32(dataComponent.Value);
                    }
                    gridItems.Add(item);
                }
                // The grid gets an ascending sort on stream title, and its first row is selected
                // when rows exist.
                dataGrid.Sort(new SortDescription("msg_stream_title", ListSortDirection.Ascending));
                if (gridItems.Count > 0) dataGrid.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                Utils.ReportException(e);
            }
        }

        /// <summary>
        /// Returns before the list arrives, because the load is asynchronous.
        /// </summary>
        private void SetStreamList()
        {
            GetStreamList();
        }

        /// <summary>
        /// Synchronous lookup of one stream by title: sends the stream-list request built with that
        /// title and returns the first parsed row. It returns null when the call reports an error,
        /// returns an empty response, or parses to no rows.
        /// </summary>
        public static Dictionary<string, string> GetStreamInfo(string title)
        {
            string fileCursor = WSWelriLor.GenerateStreamListRequest(title, "");
            FileManager fm = new FileManager();
            string err = "";
            string response = fm.SendDBRequest(fileCursor, ref err);
            if(string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(response))
            {
                var res = WSWelriLor.ParseDBAnswerAsCursor(response);
                if (res != null && res.Count > 0)
                    return res.First();
            }
            return null;
        }

        /// <summary>
        /// Requests the stream list asynchronously, and ProcessStreamsListAnswer receives the
        /// answer.
        /// </summary>
        private void GetStreamList()
        {
            string fileCursor = WSWelriLor.GenerateStreamListRequest("", "");
            FileManager fm = new FileManager();
            Action<WSWelriLorAnsw, string> act = ProcessStreamsListAnswer;
            fm.SendDBRequestAsync(fileCursor, act, default(FileManager.ProcessMode));
        }

        /// <summary>
        /// Rebuilds streamInfo, the category box and the stream picker from the stream-list answer;
        /// a negative answer leaves them as they were. A row is kept only when it has
        /// msg_stream_title and msg_stream_id, and only the first row for each title is used.
        /// </summary>
        private void ProcessStreamsListAnswer(WSWelriLorAnsw response, string originalRequest)
        {
            if (!response.isNegative)
            {
                try
                {
                    // Both are cleared before the refill, so entries missing from this answer
                    // disappear from the pickers.
                    filterFormControl.streamCategoryBox.ClearItems();
                    streamInfo.Clear();
                    List<string> Cat = new List<string>();
                    // Each parsed row maps column names to their string values.
                    var list = WSWelriLor.ParseDBAnswerAsCursor(response.message);
                    foreach (var item in list)
                    {   
                        if (item.ContainsKey("msg_stream_title") && item.ContainsKey("msg_stream_id"))
                        {
                            if (!streamInfo.ContainsKey(item["msg_stream_title"])) 
                            { 
                                // The title is round-tripped through ASCII with an empty
                                // replacement, which drops every non-ASCII character. If the
                                // result differs, the title contained such characters and the
                                // stream is skipped; for example, "Straße" becomes "Strae" and is
                                // left out.
                                string str = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(item["msg_stream_title"])));
                                if (!str.Equals(item["msg_stream_title"]))
                                    continue;
                                // The row must also carry delivery_format, stream_direction and
                                // stream_category_1; a missing key throws, and the catch below
                                // abandons the rest of the list.
                                streamInfo.Add(item["msg_stream_title"], 
                                    new Dictionary<string, string> { 
                                        { "msg_stream_id", item["msg_stream_id"] } ,
                                        { "delivery_format", item["delivery_format"] } ,
                                        { "stream_direction", item["stream_direction"] } ,
                                        { "stream_category_1", item["stream_category_1"] } 
                                    });
                                // Each category is collected once, and empty ones are skipped.
                                if (!Cat.Contains(item["stream_category_1"]) && !string.IsNullOrEmpty(item["stream_category_1"]))
                                    Cat.Add(item["stream_category_1"].Trim());
                            }
                        }
                    }
                    List<string> l1 = streamInfo.Keys.ToList();
                    l1.Sort();
                    // The picker shows the sorted titles with the current _lastReauestStreamName
                    // on top, which is "All" on the first load. That entry is reselected, so a
                    // reload keeps the user's choice.
                    l1.Insert(0, _lastReauestStreamName);
                    ObservableCollection<string> itemsSource = new ObservableCollection<string>(l1);

                    Cat.Sort();
                    foreach(var c in Cat)
                    {
                        // Categories go into the autocomplete box in sorted order.
                        filterFormControl.streamCategoryBox.AddItem(new AutoCompleteEntry(c));
                    }
                    filterFormControl.streams.ItemsSource = itemsSource;
                    filterFormControl.streams.UpdateLayout();
                    filterFormControl.streams.SelectedItem = _lastReauestStreamName;
                    // Choosing a stream stores its title in _lastReauestStreamName, which the next
                    // DoRequest uses; empty selections are ignored.
                    filterFormControl.streams.SelectionChanged += (sender, e) =>
                    {
                        var cb = sender as ComboBox;
                        if (cb != null)
                        {
                            string val = cb.SelectedItem as string;
                            if (!string.IsNullOrEmpty(val))
                                _lastReauestStreamName = val;
                        }
                    };
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
            }
        }
        /// <summary>
        /// Bubbling routed event raised by ShowMessages and ShowFailedMessages, so handlers on
        /// containing elements receive the stream id and the server-time window.
        /// </summary>
        public static readonly RoutedEvent ShowStreamMessagesEvent = EventManager.RegisterRoutedEvent("ShowStreamMessages", RoutingStrategy.Bubble, typeof(ShowStreamMessagesEventHandler), typeof(StreamStatisticView));
        public delegate void ShowStreamMessagesEventHandler(object sender, ShowStreamMessagesEventArgs e);
        public event ShowStreamMessagesEventHandler ShowStreamMessages { add { AddHandler(ShowStreamMessagesEvent, value); } remove { RemoveHandler(ShowStreamMessagesEvent, value); } }
        /// <summary>
        /// Dates are formatted as yyyy-MM-dd and times as HHmm, all in server time; show_faild is
        /// true only when the event comes from ShowFailedMessages.
        /// </summary>
        public class ShowStreamMessagesEventArgs : RoutedEventArgs
        {
            public string start_t = null;
            public string start_d = null;
            public string end_t = null;
            public string end_d = null;
            public string streamid = null;
            public string app_id = null;
            public bool show_faild = false;
        }
        /// <summary>
        /// Bubbling routed event raised through ShowProcessesByName or ShowProcessesByProfile when
        /// a workflow row's menu entry is clicked.
        /// </summary>
        public static readonly RoutedEvent ShowProcessesEvent = EventManager.RegisterRoutedEvent("ShowProcesses", RoutingStrategy.Bubble, typeof(ShowProcessesEventHandler), typeof(StreamStatisticView));
        public delegate void ShowProcessesEventHandler(object sender, ShowProcessessEventArgs e);
        public event ShowProcessesEventHandler ShowProcesses { add { AddHandler(ShowProcessesEvent, value); } remove { RemoveHandler(ShowProcessesEvent, value); } }
        /// <summary>
        /// The raisers in this class set either workflow or profile. fromd and tod hold the shifted
        /// date plus time, while fromt and tot hold the shifted time on the time picker's own date.
        /// </summary>
        public class ShowProcessessEventArgs : RoutedEventArgs
        {
            public DateTime fromd;
            public DateTime tod;
            public DateTime fromt;
            public DateTime tot;
            public string workflow = null;
            public string profile = null;
        }

        /// <summary>
        /// Joins the date part of date with the time of day of time, then subtracts the offset's
        /// hours and minutes. For example, 01:00 on some day with a 2:00 offset gives 23:00 on the
        /// day before.
        /// </summary>
        private DateTime ToServerTime(DateTime date, DateTime time)
        {
            return date.Date.Add(time.TimeOfDay).AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes);
        }

        /// <summary>
        /// Raises ShowStreamMessages for one stream and instance, with the filter range in server
        /// time; all four date and time pickers must hold values.
        /// </summary>
        public void ShowMessages(string streamid, string instanceid)
        {
            string tf = "yyyy-MM-dd";
            string start_d = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value));
            string end_d = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value));
            string start_t = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            string end_t = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            var StatisticsEventArgs = new ShowStreamMessagesEventArgs() { RoutedEvent = StreamStatisticView.ShowStreamMessagesEvent, streamid = streamid, start_t = start_t, start_d = start_d, end_t = end_t, end_d = end_d, app_id = instanceid };
            RaiseEvent(StatisticsEventArgs);
        }
        /// <summary>
        /// Same as ShowMessages, but with show_faild set to true.
        /// </summary>
        public void ShowFailedMessages(string streamid, string instanceid)
        {
            string tf = "yyyy-MM-dd";
            string start_d = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value));
            string end_d = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString(tf, ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value));
            string start_t = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            string end_t = DatePickerDateFormat.DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes));
            var StatisticsEventArgs = new ShowStreamMessagesEventArgs() { RoutedEvent = StreamStatisticView.ShowStreamMessagesEvent, streamid = streamid, start_t = start_t, start_d = start_d, end_t = end_t, end_d = end_d, show_faild = true, app_id = instanceid };
            RaiseEvent(StatisticsEventArgs);
        }
        /// <summary>
        /// Raises ShowProcesses for a workflow name with the server-time range. start_t and end_t
        /// keep the time picker's own date, so only their time of day lines up with start_d and
        /// end_d.
        /// </summary>
        public void ShowProcessesByName(string workflow)
        {
            DateTime start_d = ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value);
            DateTime end_d = ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value);
            DateTime start_t = filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes);
            DateTime end_t = filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes);
            var StatisticsEventArgs = new ShowProcessessEventArgs() { RoutedEvent = StreamStatisticView.ShowProcessesEvent, workflow = workflow, fromd = start_d,tod=end_d,tot=end_t,fromt=start_t };
            RaiseEvent(StatisticsEventArgs);
        }
        /// <summary>
        /// Same as ShowProcessesByName, but fills profile instead of workflow.
        /// </summary>
        public void ShowProcessesByProfile(string profile)
        {
            DateTime start_d = ToServerTime(filterFormControl.fromdate.SelectedDate.Value, filterFormControl.fromtime.Value.Value);
            DateTime end_d = ToServerTime(filterFormControl.todate.SelectedDate.Value, filterFormControl.totime.Value.Value);
            DateTime start_t = filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes);
            DateTime end_t = filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes);
            var StatisticsEventArgs = new ShowProcessessEventArgs() { RoutedEvent = StreamStatisticView.ShowProcessesEvent, profile = profile, fromd = start_d, tod = end_d, tot = end_t, fromt = start_t };
            RaiseEvent(StatisticsEventArgs);
        }




        /// <summary>
        /// Builds the stream grid's context menu for the row under the mouse. The old menu is
        /// cleared first, so a click outside any row shows none. The mouse position in the grid's
        /// content presenter is compared with each realized row's layout slot, and rows without a
        /// container are skipped. Any cast or lookup failure lands in the catch and leaves no menu.
        /// </summary>
        private void DataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            dataGrid.ContextMenu = null;
            int rowIndex = -1;
            ListViewItem listBoxItem = null;
            try
            {
                // Depends on the grid's template: the first visual child is a Border whose first
                // child is the ScrollViewer.
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(dataGrid, 0), 0);
                ScrollContentPresenter cp = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                Point mousePosition = e.GetPosition(cp);
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    listBoxItem = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (listBoxItem != null)
                    {
                        var bounds = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(listBoxItem);
                        if (bounds.Contains(mousePosition))
                        {
                            rowIndex = i;
                            break;
                        }
                    }
                }
                // With no row under the mouse, the menu stays cleared.
                if (rowIndex == -1)
                    return;
                if (listBoxItem != null)
                {
                    StreamStatisticsGridItem item = listBoxItem.Content as StreamStatisticsGridItem;
                    ContextMenu cm = new ContextMenu();
                    MenuItem parent = new MenuItem() { Header = "Show Messages" };


                    MenuItem m1 = new MenuItem() { Header = "Show Last 50 Messages", Tag = item };
                    m1.Click += showMessages;
                    // The failed-messages entry is enabled only when the row has failures.
                    MenuItem m2 = new MenuItem() { Header = "Show Failed Messages", IsEnabled = item.failed > 0, Tag = item };
                    m2.Click += showFailedMessages;

                    // Each entry carries the row in Tag, and the click handlers read it back from
                    // there.
                    MenuItem m3 = new MenuItem() { Header = "Send Data...", Tag = item,
                        Icon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/Send_Max.png")), Width = 16, Height = 16 } };
                    m3.Click += It3_Click;
                    parent.Items.Add(m1);
                    parent.Items.Add(m2);
                    cm.Items.Add(parent);

                    cm.Items.Add(m3);
                    dataGrid.ContextMenu = cm;
                }
            }
            catch
            {
                // no item selected
            }
        }
        /// <summary>
        /// Uploads a chosen file for the stream held in the menu entry's Tag, but only when
        /// streamInfo has that stream's delivery_format and stream_direction; otherwise no dialog
        /// opens. The target path starts with "/in" for direction "I" and "/out" otherwise,
        /// followed by the upper-cased format, the title, "incoming" and the file name. For
        /// example, "I", "csv" and "Orders" give "/in/CSV/Orders/incoming/a.txt". Read or save
        /// errors are swallowed.
        /// </summary>
        private void It3_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            StreamStatisticsGridItem item = mi.Tag as StreamStatisticsGridItem;
            if (item == null) return;
            string streamDirection = "";
            string streamFormat = "";
            if (streamInfo.ContainsKey(item.msg_stream_title) && streamInfo[item.msg_stream_title].TryGetValue("delivery_format", out streamFormat) && streamInfo[item.msg_stream_title].TryGetValue("stream_direction", out streamDirection))
            {
                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.Multiselect = false;
                openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var showResult = openFileDlg.ShowDialog();
                if (showResult == true)
                {
                    try
                    {
                        byte[] fileData = File.ReadAllBytes(openFileDlg.FileName);
                        string fileToSend = "/" + (streamDirection.Equals("I") ? "in" : "out") + "/" + streamFormat.ToUpper() + "/" + item.msg_stream_title + "/incoming/" + System.IO.Path.GetFileName(openFileDlg.FileName);
                        List<FileManager.FileInfo> list = new List<FileManager.FileInfo>();
                        list.Add(new FileManager.FileInfo { FileName = fileToSend, FileFolder = "EXPR#\\5C3Aw_mcdata_dir\\5C3A", BinaryFileData = fileData });
                        FileManager fm = new FileManager();
                        fm.SaveByList(list);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Same hit test as DataGrid_OnPreviewMouseRightButtonDown, applied to the workflow grid
        /// and offering a single "Show Processes" entry.
        /// </summary>
        private void DataGridWorkflows_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            dataGridWorkflows.ContextMenu = null;
            int rowIndex = -1;
            ListViewItem listBoxItem = null;
            try
            {
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(dataGridWorkflows, 0), 0);
                ScrollContentPresenter cp = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                Point mousePosition = e.GetPosition(cp);
                for (int i = 0; i < dataGridWorkflows.Items.Count; i++)
                {
                    listBoxItem = dataGridWorkflows.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (listBoxItem != null)
                    {
                        var bounds = System.Windows.Controls.Primitives.LayoutInformation.GetLayoutSlot(listBoxItem);
                        if (bounds.Contains(mousePosition))
                        {
                            rowIndex = i;
                            break;
                        }
                    }
                }
                if (rowIndex == -1)
                    return;
                if (listBoxItem != null)
                {
                    // The workflow row found under the mouse is stored in the entry's Tag for
                    // showProcesses.
                    WorkflowStatisticsGridItem item = listBoxItem.Content as WorkflowStatisticsGridItem;
                    ContextMenu cm = new ContextMenu();
                    MenuItem m4 = new MenuItem() { Header = "Show Processes" };
                    m4.Tag = item;
                    m4.Click += showProcesses;
                    cm.Items.Add(m4);
                    dataGridWorkflows.ContextMenu = cm;
                }
            }
            catch
            {
                // no item selected
            }
        }



        /// <summary>
        /// The mode radio decides whether the row's name is sent on as a workflow or as a profile.
        /// </summary>
        private void showProcesses(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            WorkflowStatisticsGridItem item = mi.Tag as WorkflowStatisticsGridItem;
            if (item == null) return;
            if(filterFormControl.WorkflowModeRb.IsChecked.Value)
                ShowProcessesByName(item.name);
            else ShowProcessesByProfile(item.name);
        }
        /// <summary>
        /// Passes the row's numeric stream id as text, together with its instance id.
        /// </summary>
        private void showMessages(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            StreamStatisticsGridItem item = mi.Tag as StreamStatisticsGridItem;
            if (item == null) return;
            ShowMessages(item.msg_stream_id.ToString(), item.instance_id);
        }
        private void showFailedMessages(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            StreamStatisticsGridItem item = mi.Tag as StreamStatisticsGridItem;
            if (item == null) return;
            ShowFailedMessages(item.msg_stream_id.ToString(), item.instance_id);
        }

        /// <summary>
        /// Forwards a selection change in the stream grid to SelectionChanged subscribers; clearing
        /// the selection raises nothing.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null && dataGrid.SelectedItem != null)
            {
                SelectionChanged(this, new StreamStatisticsGridEventArgs { SelectedItem = dataGrid.SelectedItem as StreamStatisticsGridItem });
            }
        }

        /// <summary>
        /// First-load entry point: onStart makes the request and header run once, and later loads
        /// go through Refresh or the form's buttons.
        /// </summary>
        public void InitData()
        {
            if (!onStart)
            {
                onStart = true;
                DoRequest();
                SetHeader();
            }
        }
    }
}
