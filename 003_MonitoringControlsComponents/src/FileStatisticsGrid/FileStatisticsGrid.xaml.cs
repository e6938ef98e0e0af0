/*
 * Shows file processing statistics in a list grid driven by a filter form, and traces a chosen
 * file back to its originating correlation id. Filter values are turned into an XML request string
 * that is sent asynchronously. The reply's row elements become grid items, shifted by timeOffset,
 * sorted and summed up in the filter header. A stream list loaded at startup fills streamInfo,
 * which DoRequest uses to turn the chosen stream title into an id. A second chain, started by
 * GetOriginatinCorrId, runs dependent requests in order and shares the download and
 * isLocateInProgress flags between their callbacks.
 */
using SolmeNex;
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using MonitoringControls.Components.FilterForm;
using static MonitoringControls.Components.FilterForm.DatePickerDateFormat;
using MonitoringControls.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace MonitoringControls.Components.FileStatisticsGrid
{
    /// <summary>
    /// Interaction logic for FileStatisticsGrid.xaml
    /// </summary>
    public partial class FileStatisticsGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Items shown in dataGrid; the same instance stays as ItemsSource while ParseData clears
        /// and refills it on each reply.
        /// </summary>
        public ObservableCollection<FileStatisticsGridItem> gridItems = new ObservableCollection<FileStatisticsGridItem>();
        /// <summary>
        /// Stream titles for the streams combo box; replaced by a new collection on every
        /// successful stream-list reply.
        /// </summary>
        private ObservableCollection<string> streams = new ObservableCollection<string>();
        /// <summary>
        /// Maps stream title to stream id; filled by ProcessStreamsListAnswer, where a repeated
        /// title keeps its first id, and read by DoRequest to find the id for the chosen title.
        /// </summary>
        public Dictionary<string, string> streamInfo = new Dictionary<string, string>();
        /// <summary>
        /// Stat id most recently passed to ShowDetails.
        /// </summary>
        public string msg_stat_id_pub = null;
        /// <summary>
        /// Mode of the corr-id chain: true ends it in DownloadData, false makes it a locate run
        /// that ends by raising OnUpdateStatus. GetOriginatinCorrId sets it per call and every
        /// callback of the chain reads it.
        /// </summary>
        private bool download = true;
        /// <summary>
        /// While true, GetOriginatinCorrId returns at once; each exit path of a locate run clears
        /// it again.
        /// </summary>
        private bool isLocateInProgress = false;
        private string _msgDetailId = "";
        private string _origCorrId = "";
        private string _dataFileName = "";
        private Visibility _loaderVisibility = Visibility.Collapsed;
        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        private string _errorBoxDescr = "";
        private string _loadBoxDescr = "";
      
        /// <summary>
        /// Client UTC offset minus server UTC offset, or zero when TimeZonePicker is not on its
        /// first entry; added to times read from replies and subtracted from times sent in
        /// requests.
        /// </summary>
        private TimeSpan timeOffset = new TimeSpan();
        /// <summary>
        /// Lets InitData do its first load only once.
        /// </summary>
        private bool onStart = false;
        /// <summary>
        /// Text of the latest grid request; ShowAsyncCompleted drops replies whose second argument
        /// differs from it.
        /// </summary>
        private string _lastRequest = "";
        /// <summary>
        /// Stream title used by the next grid request; "All" means no stream filter. The handler
        /// attached in ProcessStreamsListAnswer keeps it equal to the combo's choice.
        /// </summary>
        private string _lastReauestStreamName = "All";
        /// <summary>
        /// File names already offered in the file name autocomplete box, so each one is added only
        /// once across all refreshes.
        /// </summary>
        private List<string> _listFilenames = new List<string>();
        /// <summary>
        /// Set by DoRequest and cleared when the matching reply is handled; while set, the
        /// right-click menu is not built.
        /// </summary>
        private bool requestInProgress = false;
        #region Events
        /// <summary>
        /// Raised with the newly selected grid item whenever the grid's selection becomes non-null.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        public class FileStatisticsGridEventArgs : EventArgs
        {
            public FileStatisticsGridItem SelectedItem { get; set; }
        }
        public delegate void SelectionChangedHandler(object sender, FileStatisticsGridEventArgs e);

        /// <summary>
        /// Raised at the end of a locate run when an originating corr id was found, carrying it and
        /// the data file name.
        /// </summary>
        public event CorrIdUpdateHandler OnUpdateStatus;
        public class CorrIdUpdateEventArgs : EventArgs
        {
            public string originCorrId { get; set; }
            public string dataFileName { get; set; }
        }
        public delegate void CorrIdUpdateHandler(object sender, CorrIdUpdateEventArgs e);
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; the bound setters below depend on it, since
        /// the XAML sees their new values only through this event.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string MsgDetailId 
        { 
            get { return _msgDetailId; } 
            set { 
                _msgDetailId = value;
                NotifyPropertyChanged("MsgDetailId");
            } 
        }

        public string OrigCorrId
        {
            get { return _origCorrId; }
            set
            {
                _origCorrId = value;
                NotifyPropertyChanged("OrigCorrId");
            }
        }

        public string DataFileName
        {
            get { return _dataFileName; }
            set
            {
                _dataFileName = value;
                NotifyPropertyChanged("DataFileName");
            }
        }

        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set
            {
                _loaderVisibility = value;
                NotifyPropertyChanged("LoaderVisibility");
            }
        }

        public Visibility ErrorBoxVisibility
        {
            get { return _errorBoxVisibility; }
            set
            {
                _errorBoxVisibility = value;
                NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }

        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set
            {
                _errorBoxDescr = value;
                NotifyPropertyChanged("ErrorBoxDescr");
            }
        }

        public string LoadBoxDescr
        {
            get { return _loadBoxDescr; }
            set
            {
                _loadBoxDescr = value;
                NotifyPropertyChanged("LoadBoxDescr");
            }
        }



        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Receives the stat id from the context menu through RiseOnShowMessageDetailsChanged; has
        /// to be set with SetDataStorage before that menu is used.
        /// </summary>
        public DataStorage EJMDataStorage { get; set; }

        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        /// <summary>
        /// Read-only view of timeOffset for callers that need to shift times the same way the grid
        /// does.
        /// </summary>
        public TimeSpan TimeOffset
        {
            get { return timeOffset; }
        }

        public FilterFormControl GetFilterControl()
        {
            return filterFormControl;
        }

        /// <summary>
        /// Sets itself as DataContext so the XAML binds to the properties above, shows only the
        /// filter panels this grid uses, starts the stream-list load and wires the filter form's
        /// buttons and time zone picker.
        /// </summary>
        public FileStatisticsGrid()
        {
            InitializeComponent();
            this.DataContext = this;
            dataGrid.ItemsSource = gridItems;
            filterFormControl.onlyactive_chk.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.AutoRefreshPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.StreamsPanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.msgStatIdPanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.recordToStart.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.noOfRecords.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.ProcessingStatus.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.QueryBasedOn.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.OrderDataByColumn.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.OrderDirection.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.MaxRecord.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.streamCategory.Visibility = System.Windows.Visibility.Visible;
            // Starts the asynchronous stream-list load; the combo is filled later, when
            // ProcessStreamsListAnswer gets the reply.
            SetStreamList();
            // Refresh reloads the stream list and sends a grid request at once; that request uses
            // the streamInfo already in memory, because the new list arrives later.
            filterFormControl.refreshBtn.Click += delegate { SetStreamList(); DoRequest(); };
            // Collapsing the expander rebuilds the summary text shown in its header.
            filterFormControl.expander.Collapsed += (s, e) => { SetHeader(); };

            filterFormControl.btnApply.Click += OnApply;

            filterFormControl.procNamePanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.filenamePanel.Visibility = System.Windows.Visibility.Visible;
            filterFormControl.TaskStatusPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.busIdPanel.Visibility = System.Windows.Visibility.Collapsed;
            filterFormControl.corIdPanel.Visibility = System.Windows.Visibility.Collapsed;

            // Recomputes timeOffset whenever the time zone choice changes.
            filterFormControl.TimeZonePicker.SelectionChanged += delegate(object sender, SelectionChangedEventArgs e)
            {
                ComboBox cb = sender as ComboBox;
                if (cb == null) return;
                try
                {
                    //парсинг смещения
                    //серверного времени
                    //и время на машине клиента
                    TimeSpan clientOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    // ZenraRel.serverTimeZone must parse as a TimeSpan; if parsing fails, the
                    // empty catch keeps the previous timeOffset.
                    TimeSpan serverTimeZone = TimeSpan.Parse(ZenraRel.serverTimeZone);
                    // The first entry shows times in client time. Example: a client at +03:00 and
                    // a server at +01:00 give an offset of 2 hours. Any other entry keeps server
                    // time with a zero offset.
                    if (cb.SelectedIndex == 0)
                    {
                        timeOffset = new TimeSpan(clientOffset.Hours - serverTimeZone.Hours, clientOffset.Minutes - serverTimeZone.Minutes, 0);
                    }
                    else { timeOffset = new TimeSpan(); }
                }
                catch { }
            };
        }

        /// <summary>
        /// Reselects the stored title each time the drop-down opens, so the combo shows the stream
        /// the next request will use.
        /// </summary>
        private void Streams_DropDownOpened(object sender, EventArgs e)
        {
            filterFormControl.streams.SelectedItem = _lastReauestStreamName;
        }

        /// <summary>
        /// Detaches itself on its first call, so it runs only once.
        /// </summary>
        private void filterControlLoaded(object sender, RoutedEventArgs e)
        {
            filterFormControl.Loaded -= filterControlLoaded;
        }

        /// <summary>
        /// Forwards the selection to SelectionChanged subscribers; a cleared selection raises
        /// nothing.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null
               && dataGrid.SelectedItem != null)
            {
                SelectionChanged(this,
                    new FileStatisticsGridEventArgs
                    { SelectedItem = dataGrid.SelectedItem as FileStatisticsGridItem });
            }
        }

        /// <summary>
        /// Apply takes the same path as Refresh.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        /// <summary>
        /// Sends the grid request and rebuilds the header now; ShowAsyncCompleted rebuilds it again
        /// when the reply arrives, because the row count decides the limit notice.
        /// </summary>
        public void Refresh()
        {
            DoRequest();
            SetHeader();
        }
        /// <summary>
        /// The first call loads data and header; later calls do nothing, so a reload has to go
        /// through Refresh.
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

        /// <summary>
        /// Clears each LookUpTextBox wrapped in a Border beside the clicked image in its DockPanel,
        /// and stops at the first Border with no child. The sender must be an Image whose parent is
        /// a DockPanel.
        /// </summary>
        private void ClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var img_clear = sender as Image;
            var dockPanel = img_clear.Parent as DockPanel;
            var tg_panel = dockPanel.Children;
            if (tg_panel == null) return;
            foreach (var it in tg_panel)
            {
                if (it is Border)
                {
                    var border = it as Border;
                    if (border.Child == null) return;
                    var data = border.Child as LookUpTextBox;
                    data.Text = "";
                }
            }
        }

        #region ListViewContextMenu
        /// <summary>
        /// Builds the context menu only when the right click lands on a row.
        /// </summary>
        private void DataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so a click outside any row, or one made while a request runs, shows
            // no menu.
            dataGrid.ContextMenu = null;
            int rowIndex = -1;
            ListViewItem row = null;
            if (requestInProgress) return;
            try
            {
                // Reaches the content presenter through the ListView template, Border then
                // ScrollViewer; if the template has another shape the cast throws and the empty
                // catch leaves no menu.
                var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(dataGrid, 0), 0); // Border -> ScrollViewer
                var scrollContentPresenter = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                // Mouse position in presenter coordinates, the same space as the row layout slots
                // tested below.
                var pos = e.GetPosition(scrollContentPresenter);
                for (var i = 0; i < gridItems.Count; i++)
                {
                    // Rows the container generator has not realized give null and are skipped.
                    row = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (row != null)
                    {
                        var bounds = LayoutInformation.GetLayoutSlot(row);

                        if (bounds.Contains(pos))
                        {
                            rowIndex = i;
                            break;
                        }
                    }
                }

                if (rowIndex != -1)
                {
                    if (row != null)
                    {
                        var item = row.Content as FileStatisticsGrid;
                        var menu = new ContextMenu();

                        var menuItem = new MenuItem();
                        menuItem.Header = "Show Message Details";
                        menuItem.Click += new RoutedEventHandler(menuItem_ShowAllMessage);
                        menu.Items.Add(menuItem);

                       
                        dataGrid.ContextMenu = menu;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Uses the grid's current selection and passes its msg_stat_id as text to EJMDataStorage.
        /// </summary>
        private void menuItem_ShowAllMessage(object sender, RoutedEventArgs e)
        {
            var curItem = dataGrid.SelectedItem as FileStatisticsGridItem;
            string msgId = curItem.msg_stat_id.ToString();
            if (!string.IsNullOrEmpty(msgId))
            {
                EJMDataStorage.RiseOnShowMessageDetailsChanged(msgId);
            }
        }
        #endregion

        /// <summary>
        /// Looks up a stream id synchronously through GetStreamInfo. Returns null when no stream
        /// row came back, and the null that TryGetValue leaves when the row has no msg_stream_id.
        /// </summary>
        private string GetStreamId(string name = "welrilor-2-0_default_cm_ndfa_exec")
        {
            string mstream_id = "";
            var streamInfo = GetStreamInfo(name);
            if (streamInfo != null)
            {
                streamInfo.TryGetValue("msg_stream_id", out mstream_id);
                return mstream_id;
            }
            return null;
        }


#region FilterActions
        /// <summary>
        /// Writes a one-line summary of the filter values into the filter form's header text, as
        /// Key='value'; pairs, and adds the record-limit notice.
        /// </summary>
        private void SetHeader()
        {
            var filters = filterFormControl;
            string filtersAsText = "";
            // querybasedon must hold a ComboBoxItem. With "Date" the date and time range is shown,
            // otherwise the last-N-minutes text.
            if ((filterFormControl.querybasedon.SelectedValue as ComboBoxItem).Content.ToString() == "Date")
            {
                // A null time is printed as 00:00 through the default DateTime.
                filtersAsText += " From Date='" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filters.fromdate.SelectedDate) + " " +
                    (filters.fromtime.Value ?? new DateTime()).ToString("HH:mm") + "';";
                filtersAsText += " To Date='" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filters.todate.SelectedDate) + " " +
                    (filters.totime.Value ?? new DateTime()).ToString("HH:mm") + "';";
            }
            else
                filtersAsText += " Last N Minutes='" + filters.lastnminutes.Text + "';";
            if (!string.IsNullOrEmpty(filters.streams.Text)) filtersAsText += " Stream='" + filters.streams.Text + "';";
            if (!string.IsNullOrEmpty(filters.procNameBox.Text)) filtersAsText += " Process Name='" + filters.procNameBox.Text + "';";
            if (!string.IsNullOrEmpty(filters.msgStatIdBox.Text)) filtersAsText += " Msg Stat ID='" + filters.msgStatIdBox.Text + "';";
            if (!string.IsNullOrEmpty(filters.recordToStartBox.Text)) filtersAsText += " Records To Start='" + filters.recordToStartBox.Text + "';";
            if (!string.IsNullOrEmpty(filters.noOfRecordsBox.Text)) filtersAsText += " No Of Records='" + filters.noOfRecordsBox.Text + "';";
            if (!string.IsNullOrEmpty(filters.processingstatus.Text)) filtersAsText += " Processing Status='" + filters.processingstatus.Text + "';";
            if (!string.IsNullOrEmpty(filters.streamCategoryBox.Text)) filtersAsText += " Stream Category='" + filters.streamCategoryBox.Text + "';";
            if (!string.IsNullOrEmpty(filters.maxrecord.Text)) filtersAsText += " Max Records='" + filters.maxrecord.Text + "';";
            filtersAsText += "    ShowTimeAs='" + filterFormControl.TimeZonePicker.SelectionBoxItem.ToString() + "';";
            filtersAsText += " ServerTime='" + filterFormControl.timer_dateTime.ToString("yyyy-MM-dd HH:mm") + "';";

            // Empty or non-numeric maxrecord text counts as 0. The limit notice is shown when
            // more than 500 records are asked for or 500 rows came back.
            int maxRecords;
            int.TryParse(filters.maxrecord.Text, out maxRecords);
            if ((maxRecords > 500
               || gridItems.Count >= 500)
               && !filtersAsText.EndsWith("The number of records returned by the SQL query is limited by 500."))
            {
                filtersAsText += "           The number of records is limited by 500.";
                filters.LimitedError.Visibility = Visibility.Visible;
            }
            else filters.LimitedError.Visibility = Visibility.Collapsed;
            filters.headerText.Text = filtersAsText;
        }
#endregion

#region OriginatingInformation
        private void SetStreamList()
        {
            GetStreamList();
        }
        #endregion

        #region StreamDetails
        /// <summary>
        /// Starts the corr-id chain: ShowDetails, then ParseDetails, InRequest and
        /// ParsingDataInMessage, each started from the previous reply. With download false the call
        /// is a locate run, which is refused while another one runs and marks itself as running.
        /// </summary>
        public void GetOriginatinCorrId(string stat_id, bool download = true)
        {
            // Cleared so that ParseDetails cannot reuse the id from an earlier run when the new
            // reply has none.
            MsgDetailId = "";
            if (isLocateInProgress) return;
            if (!download)
                isLocateInProgress = true;
            // Kept in a field because the chain's callbacks get the mode only from here.
            this.download = download;
            ShowDetails(stat_id);
            
        }
        #endregion
        #region Requests
        #region StreamDetails
        /// <summary>
        /// Builds the grid's XML request from the filter form; stat_id goes into the stream_id
        /// parameter. Text from free-entry boxes passes through SecurityElement.Escape, so
        /// characters such as &lt; and &amp; stay valid inside the XML.
        /// </summary>
        internal string GetRequest(string stat_id)
        {
            var request = new StringBuilder();
            request.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>
<EagleDBMLRequest version=""2"">
<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>
<REQUEST>
<MSG_TYPE>msg_message_stat</MSG_TYPE>
<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>
<INPUT_PAR>");
            // The maxrecord text goes in as typed, also when it is empty.
            request.AppendLine("<PAR><TAG>number_returning_records</TAG><VAL>" + filterFormControl.maxrecord.Text + "</VAL></PAR>");

            if (!string.IsNullOrEmpty(filterFormControl.msgStatIdBox.Text)) request.AppendLine("<PAR><TAG>msg_stat_id</TAG><VAL>" + SecurityElement.Escape(filterFormControl.msgStatIdBox.Text) + "</VAL></PAR>");
            if (!string.IsNullOrEmpty(filterFormControl.fileNameBox.Text)) request.AppendLine("<PAR><TAG>file_name</TAG><VAL>" + SecurityElement.Escape(filterFormControl.fileNameBox.Text) + "</VAL></PAR>");

            // Stream parameters are added only when the combo has a selection and the stored title
            // is not "All".
            if (filterFormControl.streams.SelectedValue != null)
            {
                if (_lastReauestStreamName != "All")
                {
                    request.AppendLine("<PAR><TAG>stream_name</TAG><VAL>" + SecurityElement.Escape(_lastReauestStreamName) + "</VAL></PAR>");
                    request.AppendLine(@"<PAR><TAG>stream_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
                }
            }
            if (!string.IsNullOrEmpty(filterFormControl.recordToStartBox.Text)) request.AppendLine("<PAR><TAG>start_record</TAG><VAL>" + SecurityElement.Escape(filterFormControl.recordToStartBox.Text) + "</VAL></PAR>");

            // The status code comes from GetProcessStatus, for example "3" for Failed.
            request.AppendLine("<PAR><TAG>processing_status</TAG><VAL>" + GetProcessStatus() + "</VAL></PAR>");

            if (!string.IsNullOrEmpty(filterFormControl.noOfRecordsBox.Text)) request.AppendLine("<PAR><TAG>no_of_records</TAG><VAL>" + SecurityElement.Escape(filterFormControl.noOfRecordsBox.Text) + "</VAL></PAR>");
            request.AppendLine("<PAR><TAG>order_by</TAG><VAL>4</VAL></PAR>");
            // Date mode needs both date pickers and both time pickers to hold values, or .Value
            // throws. Each bound is the picked day plus the picked time, shifted back by
            // timeOffset into server time. Example: 00:30 with a 2-hour offset becomes 22:30 of
            // the day before, so the date moves back one day and the time becomes 2230.
            if ((filterFormControl.querybasedon.SelectedValue as ComboBoxItem).Content.ToString() == "Date")
            {
                request.AppendLine("<PAR><TAG>from_start_date</TAG><VAL>" +
                   DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filterFormControl.fromdate.SelectedDate.Value.Date.Add(filterFormControl.fromtime.Value.Value.TimeOfDay).AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
                request.AppendLine("<PAR><TAG>to_start_date</TAG><VAL>" +
                    DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filterFormControl.todate.SelectedDate.Value.Date.Add(filterFormControl.totime.Value.Value.TimeOfDay).AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
                request.AppendLine("<PAR><TAG>from_start_time</TAG><VAL>" +
                   DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
                request.AppendLine("<PAR><TAG>to_start_time</TAG><VAL>" +
                    DatePickerDateTimeConverter.DateTimeToString("HHmm", filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
            }
            else
                request.AppendLine("<PAR><TAG>last_n_minutes</TAG><VAL>" + filterFormControl.lastnminutes.Text + "</VAL></PAR>");
            request.AppendLine("<PAR><TAG>tag10000</TAG><VAL>1</VAL></PAR>");
            if (!string.IsNullOrEmpty(filterFormControl.streamCategoryBox.Text)) request.AppendLine("<PAR><TAG>stream_category_1</TAG><VAL>" + SecurityElement.Escape(filterFormControl.streamCategoryBox.Text) + "</VAL></PAR>");

            request.AppendLine(@"</INPUT_PAR>
</REQUEST>
</EagleDBMLRequest>");
            return request.ToString();
        }
        #endregion
        #region OriginatingInformation
        /// <summary>
        /// Builds the message request for one detail id and asks for XML rather than the row
        /// format; ShowAsyncCompletedIn reads the reply.
        /// </summary>
        internal string GetRequestIn(string msg_id)
        {
            var request = new StringBuilder();
            request.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>
<EagleDBMLRequest version=""2"">
<RESULTFORMAT>XML</RESULTFORMAT>
<REQUEST>
<MSG_TYPE>msg_dtl</MSG_TYPE>
<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>
<INPUT_PAR>
<PAR><TAG>return_messages</TAG><VAL>2</VAL></PAR>");
            request.AppendLine(@"<PAR><TAG>msg_detail_id</TAG><VAL>" + msg_id + "</VAL></PAR>");
            request.AppendLine(@"</INPUT_PAR>
</REQUEST>
</EagleDBMLRequest>");
            return request.ToString();
        }
        #endregion
        #region OriginatingInformation
        /// <summary>
        /// Synchronous lookup of one stream by title. Returns the first row of the reply as
        /// column-to-value pairs, or null when the call reports an error, returns nothing or yields
        /// no rows.
        /// </summary>
        public static Dictionary<string, string> GetStreamInfo(string title)
        {
            var request = WSWelriLor.GenerateStreamListRequest(title, "");
            FileManager fm = new FileManager();
            string error = "";
            var answ = fm.SendDBRequest(request, ref error);
            if (String.IsNullOrEmpty(error) && !String.IsNullOrEmpty(answ))
            {
                var answList = WSWelriLor.ParseDBAnswerAsCursor(answ);
                if (answList != null && answList.Count > 0) return answList.First();
            }
            return null;
        }
        #endregion
        #region OriginatingInformation
        /// <summary>
        /// Asks for the whole stream list asynchronously; ProcessStreamsListAnswer receives the
        /// reply.
        /// </summary>
        private void GetStreamList()
        {
            var request = WSWelriLor.GenerateStreamListRequest("", "");
            FileManager fm = new FileManager();
            Action<WSWelriLorAnsw, string> action = ProcessStreamsListAnswer;
            fm.SendDBRequestAsync(request, action, FileManager.ProcessMode.AUTO);
        }
        /// <summary>
        /// Rebuilds streamInfo, the streams combo and the stream category suggestions from a
        /// stream-list reply. A negative reply leaves them as they were, and any exception is
        /// reported and stops the rebuild.
        /// </summary>
        void ProcessStreamsListAnswer(WSWelriLorAnsw response, string originalRequest)
        {
            if (!response.isNegative)
            {
                try
                {
                    streams.Clear();
                    streamInfo.Clear();
                    List<string> names = new List<string>();
                    List<string> categories = new List<string>();
                    var answList = WSWelriLor.ParseDBAnswerAsCursor(response.message);
                    foreach (var row in answList)
                    {
                        // Rows without a title or an id are skipped, and a repeated title keeps
                        // its first id.
                        if (row.ContainsKey("msg_stream_title") && row.ContainsKey("msg_stream_id"))
                        {
                            if (!streamInfo.ContainsKey(row["msg_stream_title"]))
                            {
                                //ADDED TO NOT SHOW STREAM_NAMES WITH RUSSIAN SYMBOLS
                                string res = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(
                                  Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()),
                                  Encoding.UTF8.GetBytes(row["msg_stream_title"])));
                                // The converted copy drops every non-ASCII character through the
                                // empty replacement fallback, so it equals the title only when the
                                // title is pure ASCII.
                                if (res.Equals(row["msg_stream_title"]))
                                {
                                    streamInfo.Add(row["msg_stream_title"], row["msg_stream_id"]);
                                    names.Add(row["msg_stream_title"]);
                                    // Non-empty categories are collected once each and offered
                                    // sorted below.
                                    if (!categories.Contains(row["stream_category_1"]) && !string.IsNullOrEmpty(row["stream_category_1"]))

                                        categories.Add(row["stream_category_1"]);
                                }
                            }
                        }
                    }
                    names.Sort();
                    // The current title goes first, ahead of the sorted names; on the first load
                    // that title is "All".
                    names.Insert(0, _lastReauestStreamName);
                    streams = new ObservableCollection<string>(names);
                    categories.Sort();
                    foreach (var e in categories)
                    {
                        filterFormControl.streamCategoryBox.AddItem(new AutoCompleteEntry(e));
                    }
                    filterFormControl.streams.ItemsSource = streams;
                    filterFormControl.streams.UpdateLayout();
                    filterFormControl.streams.SelectedItem = _lastReauestStreamName;

                    // Keeps _lastReauestStreamName equal to the user's choice and ignores null or
                    // empty selections, such as the one caused by swapping the item list. A new
                    // handler is attached on each successful reply, and each makes the same
                    // assignment.
                    filterFormControl.streams.SelectionChanged += delegate (object sender, SelectionChangedEventArgs e)
                    {
                        ComboBox cb = sender as ComboBox;
                        if (cb != null)
                        {
                            string cbValue = cb.SelectedItem as string;
                            if (!string.IsNullOrEmpty(cbValue)) _lastReauestStreamName = cbValue;
                        }
                    };
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
            }
        }
        #endregion
        #region Schedule
        /// <summary>
        /// Builds a schedule list request with fixed parameters.
        /// </summary>
        internal string GetSchedRequest()
        {
            var request = new StringBuilder();
            request.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>
<EagleDBMLRequest version=""2"">
<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>
<REQUEST>
<MSG_TYPE>MTQUERY</MSG_TYPE>
<SUB_MSG_TYPE>LST_PACE_SCHD</SUB_MSG_TYPE>
<INPUT_PAR>
<PAR><TAG>proc_type</TAG><VAL>0</VAL></PAR>
<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");
            request.AppendLine(@"</INPUT_PAR>
</REQUEST>
</EagleDBMLRequest>");
            return request.ToString();
        }
        #endregion
        #region Schedule
        /// <summary>
        /// Sends the schedule request with ShowAsyncCompleted as callback, the same handler the
        /// grid request uses.
        /// </summary>
        public void loadSchedule()
        {
            Action<WSWelriLorAnsw, string> action = ShowAsyncCompleted;
            var request = GetSchedRequest();
            WSWelriLor.WSSendDBRequestAsync(request, action, "");
        }
        #endregion
#endregion
#region RequestProcessing
        #region StreamDetails
        /// <summary>
        /// Sends the grid request for the stored title. A known title with a non-empty id is sent
        /// with that id, and a known title with an empty id shows an error dialog. A title missing
        /// from streamInfo is sent, without an id, only when it is "All". Each send stores its text
        /// in _lastRequest, so older replies can be told apart.
        /// </summary>
        public void DoRequest()
        {
            HideError();
            string llastReauestStreamName = _lastReauestStreamName;
            string streamId = "";
            // Set before the branches; ShowAsyncCompleted clears it when it handles the matching
            // reply.
            requestInProgress = true;
            if (streamInfo.TryGetValue(llastReauestStreamName, out streamId))
            {
                if (!string.IsNullOrEmpty(streamId))
                {
                    LoaderVisibility = System.Windows.Visibility.Visible;
                    Action<WSWelriLorAnsw, string> action = ShowAsyncCompleted;
                    var request = GetRequest(streamId);
                    _lastRequest = request;
                    _lastReauestStreamName = llastReauestStreamName;
                    LoadBoxDescr = "Updating File Statistics";
                    WSWelriLor.WSSendDBRequestAsync(request, action, "");
                }
                else
                {
                    var taskDialogRes = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                    {
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                        Title = "Error",
                        Content = "Cannot find file details",
                        CustomButtons = new string[] { "&OK" },
                        AllowDialogCancellation= false
                    });
                }
            }
            else if (_lastReauestStreamName == "All")
            {
                LoaderVisibility = System.Windows.Visibility.Visible;
                Action<WSWelriLorAnsw, string> action = ShowAsyncCompleted;
                var request = GetRequest("");
                _lastRequest = request;
                _lastReauestStreamName = llastReauestStreamName;
                LoadBoxDescr = "Updating File Statistics";
                WSWelriLor.WSSendDBRequestAsync(request, action, "");
            }
        }

        /// <summary>
        /// Handles a grid reply. The loader is hidden for every reply, but a reply whose second
        /// argument differs from _lastRequest is otherwise ignored, so a newer pending request
        /// keeps requestInProgress set. A negative reply fills the error box. A positive one
        /// refills the grid and header, and requestInProgress is cleared even when that throws.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, string path)
        {
            HideError();
            LoaderVisibility = System.Windows.Visibility.Collapsed;
            if (path != _lastRequest)
                return;

            if (res.isNegative)
            {
                requestInProgress = false;
                ShowError(res.message);
            }
            else
            {
                try
                {
                    var data = res.message;
                    ParseData(data);
                    SetHeader();

                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
                finally
                {
                    requestInProgress = false;
                }
            }
        }
        /// <summary>
        /// Replaces the grid rows with one item per row element in the reply, matching each child
        /// element by local name. An empty reply leaves the grid as it was. An exception, for
        /// example a non-numeric msg_stat_id or no_of_records, is reported and keeps the rows added
        /// before it.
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
                XDocument doc = XDocument.Parse(data);
                Regex rx = new Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')");
                IEnumerable<XElement> streams = doc.Root.Descendants("row");
                foreach (var stream in streams)
                {
                    FileStatisticsGridItem item = new FileStatisticsGridItem();

                    var descendants = stream.Nodes().OfType<XElement>();
                    foreach (var d in descendants)
                    {
                        string name = d.Name.LocalName;
                        if (name == "msg_stat_id") item.msg_stat_id = Convert.ToInt32(d.Value);
                        else if (name == "start_processing_time")
                        {
                            DateTime startDate;
                            // Server times are shifted forward by timeOffset into display time,
                            // the reverse of GetRequest. Example: 08:30:00 with a 2-hour offset
                            // shows as 10:30:00. A value that does not parse is shown as received.
                            if (DateTime.TryParse(d.Value, out startDate)) item.start_processing_time = startDate.AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");

                            else item.start_processing_time = d.Value;
                        }
                        else if (name == "end_processing_time")
                        {
                            DateTime endDate;
                            if (DateTime.TryParse(d.Value, out endDate)) item.end_processing_time = endDate.AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");

                            else item.end_processing_time = d.Value;
                        }
                        else if (name == "file_name")
                        {
                            // Both fragments are removed wherever they occur; for example
                            // processing\abc.trg becomes abc.
                            item.file_name = d.Value.Replace("processing\\", "").Replace(".trg", "");
                            if (!_listFilenames.Contains(item.file_name))
                            {
                                _listFilenames.Add(item.file_name);
                                filterFormControl.fileNameBox.AddItem(new AutoCompleteEntry(item.file_name));
                            }
                        }
                        else if (name == "processing_status")
                        {
                            // The code is shown as text through GetFileProcessStatus, while status
                            // keeps the raw code.
                            item.file_processing_status = GetFileProcessStatus(d.Value);
                            item.status = d.Value;
                        }
                        else if (name == "stream_id") item.stream_id = d.Value;
                        else if (name == "msg_stream_title") item.msg_stream_title = d.Value;
                        else if (name == "no_of_records") item.no_of_records = Convert.ToInt32(d.Value);
                        else if (name == "delivery_format") item.delivery_format = d.Value;
                        else if (name == "delivery_method") item.delivery_method = d.Value;
                        else if (name == "app_id") item.app_id = d.Value;
                        else if (name == "file_processing_time") item.file_processing_time = d.Value + "s";

                        else if (name == "no_of_failed") item.no_of_failed = d.Value;

                        else if (name == "update_source") item.update_source = d.Value;

                        else if (name == "failure_tol_pct") item.failure_tolerance = d.Value;

                        else if (name == "stream_direction")
                        {
                            if (d.Value == "I") item.direction = "Inbound";
                            else if (d.Value == "O") item.direction = "Outbound";
                            else item.direction = d.Value;
                        }

                    }
                        gridItems.Add(item);
                }
                // Sorts descending by the member chosen in the order-by combo; GetOrderById gives
                // an empty name for a caption it does not know.
                dataGrid.Sort(new SortDescription(GetOrderById(), ListSortDirection.Descending));
                // Selecting the first row raises SelectionChanged for that item.
                if (gridItems.Count > 0) dataGrid.SelectedIndex = 0;
               
                // Applies the same record-limit rule as SetHeader to the header text as it stands
                // now.
                var filters = filterFormControl;
                string filtersAsText = filters.headerText.Text;
                int maxRecords;
                int.TryParse(filters.maxrecord.Text, out maxRecords);
                if ((maxRecords > 500
                    || gridItems.Count >= 500)
                    && !filtersAsText.EndsWith("The number of records returned by the SQL query is limited by 500."))
                {
                    filtersAsText += "           The number of records is limited by 500.";
                    filters.headerText.Text = filtersAsText;
                    filters.LimitedError.Visibility = Visibility.Visible;
                }
                else filters.LimitedError.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }
        }
        #endregion

        #region OriginatingInformation
        #region GetInfo
        /// <summary>
        /// Detail request for one stat id, asking for at most 100 rows in descending order;
        /// ShowAsyncCompletedDetails receives the reply.
        /// </summary>
        internal string GetRequestForDetail(string stat_id)
        {
            var request = new StringBuilder();
            request.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>
<EagleDBMLRequest version=""2"">
<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>
<REQUEST>
<MSG_TYPE>msg_dtl</MSG_TYPE>
<SUB_MSG_TYPE>rtrdescription</SUB_MSG_TYPE>
<INPUT_PAR>
<PAR><TAG>no_of_records</TAG><VAL>100</VAL></PAR>
<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>
<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            request.AppendLine("<PAR><TAG>msg_stat_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
            request.AppendLine(@"</INPUT_PAR>
</REQUEST>
</EagleDBMLRequest>");
            return request.ToString();
        }

        private void ShowDetails(string msg_stat_id)
        {
            msg_stat_id_pub = msg_stat_id;
            Action<WSWelriLorAnsw, string> action = ShowAsyncCompletedDetails;
            var request = GetRequestForDetail(msg_stat_id);
            WSWelriLor.WSSendDBRequestAsync(request, action, "");
        }

        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }

        /// <summary>
        /// First callback of the corr-id chain. A negative reply shows its message, and that or any
        /// exception in parsing ends a locate run. A positive reply goes on through ParseDetails.
        /// </summary>
        private void ShowAsyncCompletedDetails(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                ShowError(res.message);
                if (!download)
                    isLocateInProgress = false;
            }
            else
            {
                try
                {
                    var data = res.message;
                    ParseDetails(data);
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                    if (!download)
                        isLocateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Takes msg_detail_id from the first row only and, when it is found, starts the message
        /// request. With no id an error dialog is shown and a locate run ends. A reply that is not
        /// XML throws to the caller's catch.
        /// </summary>
        private void ParseDetails(string data)
        {
            XDocument doc = XDocument.Parse(data);
            Regex rx = new Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')");
            IEnumerable<XElement> streams = doc.Root.Descendants("row");
            if (!download && isLocateInProgress && streams.Count() == 0)
            {
                isLocateInProgress = false;
            }
            var stream = streams.FirstOrDefault();
            if (stream != null)
            {
                var descendants = stream.Nodes().OfType<XElement>();
                foreach (var d in descendants)
                {
                    string name = d.Name.LocalName;
                    if (name == "msg_detail_id")
                    {
                        MsgDetailId = d.Value;
                        break;
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(MsgDetailId)) InRequest(MsgDetailId);
            else
            {
                var taskDialogRes = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                {
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                    Title = "Error",
                    Content = "File not found - MessageDetailsId is missing",
                    CustomButtons = new string[] { "&OK" },
                    AllowDialogCancellation = false
                });
                if (!download)
                    isLocateInProgress = false;
            }
        }
        #endregion
        #region GetCorrId
        private void InRequest(string msg_details_id)
        {
            Action<WSWelriLorAnsw, string> action = ShowAsyncCompletedIn;
            var request = GetRequestIn(msg_details_id);
            WSWelriLor.WSSendDBRequestAsync(request, action, "");
        }

        /// <summary>
        /// Second callback, for the message reply. An empty reply ends a locate run without a
        /// message. The reply is parsed here first, so malformed XML goes to the catch. In locate
        /// mode the event is raised only when a corr id was found, then the mode goes back to
        /// download and the locate flag is cleared.
        /// </summary>
        private void ShowAsyncCompletedIn(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                ShowError(res.message);
                if (!download)
                    isLocateInProgress = false;
            }
            else
            {
                try
                {
                    var data = res.message;
                    if (string.IsNullOrEmpty(data))
                    {
                        if (!download)
                            isLocateInProgress = false;
                        return;
                    }
                    XDocument doc = XDocument.Parse(data);
                    ParsingDataInMessage(data, "message");
                    if(!download)
                    {
                        if (OnUpdateStatus != null
                           && !string.IsNullOrEmpty(OrigCorrId))
                            OnUpdateStatus(this, new CorrIdUpdateEventArgs { originCorrId = OrigCorrId, dataFileName = DataFileName });
                        download = true;
                        isLocateInProgress = false;
                    }
                   
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                    if (!download)
                        isLocateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Takes cmOriginatingCorrId and remoteFileName from the joined text of every element with
        /// the given name. The text is split on colons, and each value is the segment right after
        /// the one equal to its key. Example: a:cmOriginatingCorrId:X1DATA:b gives X1 once the
        /// trailing DATA is removed.
        /// </summary>
        private void ParsingDataInMessage(string data, string descendants)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                XDocument doc = XDocument.Parse(data);

                string str = "";
                string correlationIdForFileName = "";
                string correlationIdForFileName_2 = "";

                foreach (XElement node in doc.Descendants(descendants)) str += node.Value;
                // Only &lt; and &gt; are unescaped; other entities stay as they are.
                str = str.Replace("&lt;", "<").Replace("&gt;", ">");
                var array = str.Split(':').ToList();
                if (array.IndexOf("cmOriginatingCorrId") >= 0 && array.Count > array.IndexOf("cmOriginatingCorrId") + 1)
                {
                    correlationIdForFileName = array[array.IndexOf("cmOriginatingCorrId") + 1];
                }
                if (array.IndexOf("remoteFileName") >= 0 && array.Count > array.IndexOf("remoteFileName") + 1)
                {
                    correlationIdForFileName_2 = array[array.IndexOf("remoteFileName") + 1];
                }
                OrigCorrId = correlationIdForFileName.EndsWith("DATA") ? correlationIdForFileName.Substring(0, correlationIdForFileName.Length - 4) : correlationIdForFileName;
                // Keeps the remoteFileName value minus its first 16 characters; when the key is
                // missing or the value is shorter, Substring throws and the catch below shows a
                // warning.
                DataFileName = correlationIdForFileName_2.Substring(16, correlationIdForFileName_2.Length-16);
                // Download mode goes on to DownloadData; locate mode only clears the flag here and
                // leaves the event to ShowAsyncCompletedIn.
                if (download)
                    DownloadData();
                else
                    isLocateInProgress = false;
            }
            catch (Exception)
            {
                if(download)
                {
                    var taskDialogRes = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                    {
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                        Title = "Warning",
                        Content = "Cannot load file. \"cmOriginatingCorrId\" is empty.",
                        CustomButtons = new string[] { "&OK" },
                        AllowDialogCancellation = false
                    });
                }
                else
                {
                    var taskDialogRes = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                    {
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                        Title = "Warning",
                        Content = "Cannot locate file. \"cmOriginatingCorrId\" is empty.",
                        CustomButtons = new string[] { "&OK" },
                        AllowDialogCancellation = false
                    });
                    DataFileName = "";
                    isLocateInProgress = false;
                }
            }

        }
        #endregion

        #region DownloadConfig
        /// <summary>
        /// Acts only when both OrigCorrId and DataFileName are non-empty.
        /// </summary>
        private void DownloadData()
        {
            try
            {
                if (!String.IsNullOrEmpty(OrigCorrId) && !String.IsNullOrEmpty(DataFileName))
                {
                    string[] parameters = { "DownloadDataFile", "cmw/in/", "*" + OrigCorrId + "*" };
                }
            }
            catch (Exception ex)
            {
                Utils.ReportException(ex);
            }
        }
        #endregion
        #endregion
#endregion


        #region Enums
        /// <summary>
        /// Maps the order-by caption to the FileStatisticsGridItem member that ParseData sorts on;
        /// an unknown caption gives an empty string. orderdatabycolumn must hold a ComboBoxItem.
        /// </summary>
        private string GetOrderById()
        {
            var o_name = "";
            switch ((filterFormControl.orderdatabycolumn.SelectedValue as ComboBoxItem).Content.ToString())
            {
                case "Msg Stat ID":
                    o_name = "msg_stat_id";
                    break;
                case "Stream ID":
                    o_name = "stream_id";
                    break;
                case "File Name":
                    o_name = "file_name";
                    break;
                case "Start Processing Time":
                    o_name = "start_processing_time";
                    break;
                case "End Processing Time":
                    o_name = "end_processing_time";
                    break;
                case "Number Of Records":
                    o_name = "no_of_records";
                    break;
                case "Message Stream Title":
                    o_name = "msg_stream_title";
                    break;
                case "Delivery Format":
                    o_name = "delivery_format";
                    break;
                case "Delivery Method":
                    o_name = "delivery_method";
                    break;
                case "Stream Direction":
                    o_name = "direction";
                    break;
                case "Instance":
                    o_name = "app_id";
                    break;
                case "File Processing Time":
                    o_name = "file_processing_time";
                    break;
                case "Processing Status":
                    o_name = "file_processing_status";
                    break;
            }
            return o_name;
        }

        /// <summary>
        /// Maps the processing-status caption to the code sent as processing_status: "All Records"
        /// is 0, and an unknown caption sends an empty value.
        /// </summary>
        private string GetProcessStatus()
        {
            var status = "";
            switch ((filterFormControl.processingstatus.SelectedValue as ComboBoxItem).Content.ToString())
            {
                case "All Records":
                    status = "0";
                    break;
                case "Success":
                    status = "1";
                    break;
                case "In Progress":
                    status = "2";
                    break;
                case "Failed":
                    status = "3";
                    break;

            }
            return status;
        }
        /// <summary>
        /// Reverse of GetProcessStatus for codes in a reply; any other code, including 0, is
        /// returned unchanged.
        /// </summary>
        private string GetFileProcessStatus(string status)
        {
            switch (status)
            {
                case "1":
                    status = "Success";
                    break;
                case "2":
                    status = "In Progress";
                    break;
                case "3":
                    status = "Failed";
                    break;

            }
            return status;
        }
        #endregion
    }
}
