/*
 * A WPF user control that lists file-processing statistics for one stream within a chosen date and
 * time range, and that can trace a selected record back to its originating correlation id. Stream
 * titles and ids arrive asynchronously from the database service and are stored in streamInfo and
 * in the filter form's stream combo box. Apply, Refresh and loading the control all end in
 * DoRequest, which builds an XML request, sends it asynchronously and fills gridItems through
 * ShowAsyncCompleted and ParseData. A second path chains three asynchronous requests: ShowDetails,
 * then InRequest, then ParsingDataInMessage. That path sets OrigCorrId and DataFileName and, when
 * download is false, raises OnUpdateStatus. The two paths share timeOffset, the last requested
 * stream name and the download and isLocateInProgress flags.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using static MonitoringControls.Components.FilterForm.DatePickerDateFormat;
using System.IO;
using Ionic.Zip;
using System.Xml.Linq;
using System.Data;
using System.Text;
using SolmeNex.DataExchange;
namespace MonitoringControls.Components.DataFileStatisticGrid
{
    public partial class DataFileStatisticGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Carries the row selected in the grid to SelectionChanged subscribers. The value is null
        /// if the selected object is not a DataFileStatisticGridItem.
        /// </summary>
        public class DataFileStatisticGridEventArgs : EventArgs
        {
            public DataFileStatisticGridItem SelectedItem { get; set; }
        }

        /// <summary>
        /// Carries the outcome of a locate-only lookup, meaning a call with download set to false.
        /// The corr id has any trailing "DATA" already removed, and the file name has its first 16
        /// characters dropped.
        /// </summary>
        public class CorrIdUpdateEventArgs : EventArgs
        {
            public string originCorrId { get; set; }
            public string dataFileName { get; set; }
        }

        /// <summary>
        /// Used as the data grid's ItemsSource. ParseData clears it and refills it once for each
        /// answer.
        /// </summary>
        public ObservableCollection<DataFileStatisticGridItem> gridItems = new ObservableCollection<DataFileStatisticGridItem>();
        private ObservableCollection<string> streams = new ObservableCollection<string>();
        /// <summary>
        /// Maps each stream title to its msg_stream_id. Only titles made entirely of ASCII
        /// characters are stored, and when a title repeats, the first one seen is kept. DoRequest
        /// returns without any request while the stream name is missing here.
        /// </summary>
        public Dictionary<string, string> streamInfo = new Dictionary<string, string>();
        /// <summary>
        /// Holds the msg_stat_id most recently passed to ShowDetails.
        /// </summary>
        public string msg_stat_id_pub = null;
        /// <summary>
        /// True means a located record goes on to DownloadData, and false means only OrigCorrId and
        /// DataFileName are located. ShowAsyncCompletedIn sets it back to true after a successful
        /// locate-only run.
        /// </summary>
        private bool download = true;
        /// <summary>
        /// Set only for locate-only runs. While it is set, GetOriginatinCorrId ignores new calls.
        /// Every exit of the locate chain clears it: errors, empty answers, missing ids and
        /// success.
        /// </summary>
        private bool isLocateInProgress = false;

        /// <summary>
        /// Raised only when the grid has a selected item, so clearing the selection raises nothing.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        public delegate void SelectionChangedHandler(object sender, DataFileStatisticGridEventArgs e);
        /// <summary>
        /// Raised only after a locate-only run that found a non-empty OrigCorrId.
        /// </summary>
        public event CorrIdUpdateHandler OnUpdateStatus;
        public delegate void CorrIdUpdateHandler(object sender, CorrIdUpdateEventArgs e);
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every bindable property below calls this with its own name. Because the constructor
        /// makes the control its own DataContext, the XAML bindings to these properties refresh on
        /// each set.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        //public selected line
        #region public items
        private string _msgDetailId = "";
        public string MsgDetailId
        {
            get
            {
                return _msgDetailId;
            }
            set { _msgDetailId = value; NotifyPropertyChanged("MsgDetailId"); }
        }

        private string _origCorrId = "";
        public string OrigCorrId
        {
            get
            {
                return _origCorrId;
            }
            set { _origCorrId = value; NotifyPropertyChanged("OrigCorrId"); }
        }
        private string _dataFileName = "";
        public string DataFileName
        {
            get
            {
                return _dataFileName;
            }
            set { _dataFileName = value; NotifyPropertyChanged("DataFileName"); }
        }

        #endregion
        /// <summary>
        /// Bound to the loading indicator. DoRequest shows it before sending, and
        /// ShowAsyncCompleted hides it when the matching answer arrives.
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Collapsed;
        public Visibility LoaderVisibility
        {
            get
            {
                return _loaderVisibility;
            }
            set { _loaderVisibility = value; NotifyPropertyChanged("LoaderVisibility"); }
        }
        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxVisibility
        {
            get
            {
                return _errorBoxVisibility;
            }
            set { _errorBoxVisibility = value; NotifyPropertyChanged("ErrorBoxVisibility"); }
        }

        private string _errorBoxDescr = "";
        public string ErrorBoxDescr
        {
            get
            {
                return _errorBoxDescr;
            }
            set { _errorBoxDescr = value; NotifyPropertyChanged("ErrorBoxDescr"); }
        }
        private string _loadBoxDescr = "";
        public string LoadBoxDescr
        {
            get
            {
                return _loadBoxDescr;
            }
            set { _loadBoxDescr = value; NotifyPropertyChanged("LoadBoxDescr"); }
        }

        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Added to server times for display and subtracted from filter times before sending. It is
        /// zero unless the time zone picker's first entry is selected.
        /// </summary>
        private TimeSpan timeOffset = new TimeSpan();
        public TimeSpan TimeOffset
        {
            get
            {
                return timeOffset;
            }
        }

        /// <summary>
        /// The exact text of the last grid request sent. ShowAsyncCompleted drops any answer whose
        /// request text differs, so a slow answer to an older filter cannot overwrite newer rows.
        /// </summary>
        private string _lastRequest = "";
        /// <summary>
        /// The stream the next grid request targets. The combo box SelectionChanged handler changes
        /// it, and GetRequest writes it into the stream_name parameter.
        /// </summary>
        private string _lastReauestStreamName = "welrilor-2-0_default_cm_ndfa_exec";

        /// <summary>
        /// Makes the control its own binding source, adapts the shared filter form to this view,
        /// and starts the asynchronous stream list load.
        /// </summary>
        public DataFileStatisticGrid()
        {
            InitializeComponent();
            this.DataContext = this;
            dataGrid.ItemsSource = gridItems;

            filterFormControl.onlyactive_chk.Visibility = Visibility.Hidden;
            filterFormControl.AutoRefreshPanel.Visibility = Visibility.Hidden;
            filterFormControl.StreamsPanel.Visibility = Visibility.Visible;
            // The stream list reload is asynchronous, so the DoRequest right after it still uses
            // the streamInfo from before the reload.
            filterFormControl.refreshBtn.Click += (sender, e) =>
                                                      {
                                                          SetStreamList();
                                                          DoRequest();
                                                      };
            // Rebuilds the summary text so the collapsed expander shows the current filter.
            filterFormControl.expander.Collapsed += (sender, e) => { SetHeader(); };
            SetStreamList();

            filterFormControl.btnApply.Click += OnApply;
            // The combo box may still be empty here, because ProcessStreamsListAnswer selects the
            // stream again once the list arrives.
            filterFormControl.streams.SelectedItem = _lastReauestStreamName;
            filterFormControl.procNamePanel.Visibility = Visibility.Hidden;
            filterFormControl.TaskStatusPanel.Visibility = Visibility.Collapsed;
            filterFormControl.busIdPanel.Visibility = Visibility.Collapsed;
            filterFormControl.corIdPanel.Visibility = Visibility.Collapsed;

            // Recomputes timeOffset only. Rows already shown keep their old times until the next
            // request is parsed.
            filterFormControl.TimeZonePicker.SelectionChanged += (sender, e) =>
                {
                    var cb = sender as ComboBox;
                    if (cb == null) return;
                    try
                    {
                        TimeSpan localZone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                        TimeSpan eagleZone = TimeSpan.Parse(SolmeNex.Core.ZenraRel.serverTimeZone);
                        if (cb.SelectedIndex == 0) // local time
                        {
                            // The hours and minutes are subtracted separately. For example, a
                            // local zone of +03:00 and a server zone of +01:00 give an offset of
                            // +02:00, so a server time of 08:00 is shown as 10:00.
                            timeOffset = new TimeSpan(localZone.Hours - eagleZone.Hours, localZone.Minutes - eagleZone.Minutes, 0);
                        }
                        else
                        {
                            // Any other picker entry shows server time unchanged. If the server
                            // zone string cannot be parsed, the empty catch keeps the previous
                            // offset.
                            timeOffset = new TimeSpan();
                        }
                    }
                    catch { }

                };
        }

        /// <summary>
        /// Selects the last requested stream again whenever the list opens, so the combo box
        /// matches the stream the grid shows.
        /// </summary>
        private void Streams_DropDownOpened(object sender, EventArgs e)
        {
            filterFormControl.streams.SelectedItem = _lastReauestStreamName;
        }
        /// <summary>
        /// Unsubscribes itself, so this handler runs at most once.
        /// </summary>
        private void filterControlLoaded(object sender, RoutedEventArgs e)
        {
            filterFormControl.Loaded -= filterControlLoaded;
        }

        /// <summary>
        /// Forwards the selection only when both a subscriber and a selected row exist.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null && dataGrid.SelectedItem != null)
            {
                SelectionChanged(this, new DataFileStatisticGridEventArgs() { SelectedItem = dataGrid.SelectedItem as DataFileStatisticGridItem });
            }
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The header is rebuilt before the request so it describes the filter being sent.
        /// </summary>
        public void Refresh()
        {
            SetHeader();
            DoRequest();
        }

        /// <summary>
        /// Loading the control runs the first request. Until the asynchronous stream list arrives,
        /// streamInfo is empty and DoRequest does nothing.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Returns the msg_stream_id from the first row that GetStreamInfo returns for this title.
        /// It returns null if no row comes back, and also if the row has no such key, because
        /// TryGetValue then outputs null.
        /// </summary>
        private string GetStreamId(string name = "welrilor-2-0_default_cm_ndfa_exec")
        {
            string stat_id = "";
            Dictionary<string, string> res = GetStreamInfo(name);
            if (res != null)
            {
                res.TryGetValue("msg_stream_id", out stat_id);
                return stat_id;
            }
            else return null;
        }

        /// <summary>
        /// Missing times appear as 00:00 because a default DateTime stands in for a null value. The
        /// header is for display only and does not affect the request.
        /// </summary>
        private void SetHeader()
        {
            string header = "";
            header = " From Date='" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filterFormControl.fromdate.SelectedDate) + " " + (filterFormControl.fromtime.Value ?? new DateTime()).ToString("HH:mm") + "';";
            header += " To Date='" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd", filterFormControl.todate.SelectedDate) + " " + (filterFormControl.totime.Value ?? new DateTime()).ToString("HH:mm") + "';";
            header += " Stream='" + filterFormControl.streams.Text + "';";
            header += "    ShowTimeAs='" + filterFormControl.TimeZonePicker.SelectionBoxItem.ToString() + "';";
            header += " ServerTime='" + filterFormControl.timer_dateTime.ToString("yyyy-MM-dd HH:mm") + "';";
            filterFormControl.headerText.Text = header;
        }

        private void SetStreamList()
        {
            GetStreamList();
        }

        /// <summary>
        /// Entry point of the locate chain. With download true, a found record goes on to
        /// DownloadData. With download false, only OrigCorrId and DataFileName are filled and
        /// OnUpdateStatus is raised.
        /// </summary>
        public void GetOriginatinCorrId(string stat_id, bool download = true)
        {
            MsgDetailId = "";
            // MsgDetailId is cleared before this check, so ParseDetails later sees only an id that
            // was set from a new detail answer.
            if (isLocateInProgress) return;
            // Only locate-only runs take the lock, so several download runs may overlap.
            if (!download) isLocateInProgress = true;
            this.download = download;
            ShowDetails(stat_id);
        }

        //get filter request
        internal string GetRequest(string stat_id)
        {
            // Returns an empty string when any date or time is unset. DoRequest takes that as a
            // signal to send nothing.
            if (filterFormControl.fromtime.Value == null || filterFormControl.totime.Value == null
                || filterFormControl.fromdate.SelectedDate == null || filterFormControl.todate.SelectedDate == null)
                return "";
            StringBuilder res = new StringBuilder();
            res.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            res.AppendLine("<EagleDBMLRequest version=\"2\">");
            res.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            res.AppendLine("<REQUEST>");
            res.AppendLine("<MSG_TYPE>msg_message_stat</MSG_TYPE>");
            res.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            res.AppendLine("<INPUT_PAR>");
            // This row cap is the same 500 that ParseData checks before it warns that rows were
            // cut off.
            res.AppendLine("<PAR><TAG>number_returning_records</TAG><VAL>500</VAL></PAR>");
            // The stream name comes from the field, and only the id comes from the caller.
            res.AppendLine("<PAR><TAG>stream_name</TAG><VAL>" + _lastReauestStreamName + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>stream_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>processing_status</TAG><VAL>0</VAL></PAR>");
            res.AppendLine("<PAR><TAG>order_by</TAG><VAL>1</VAL></PAR>");
            // The filter is entered in the displayed zone, so the offset is subtracted to get
            // server time. ParseData adds it back for display. Example: with an offset of +2:00, a
            // From time of 10:00 is sent as 0800. The date is shifted together with its time, so
            // it changes only when the shift crosses midnight.
            res.AppendLine("<PAR><TAG>from_start_date</TAG><VAL>" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd",
                filterFormControl.fromdate.SelectedDate.Value.Date.Add(filterFormControl.fromtime.Value.Value.TimeOfDay).AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>to_start_date</TAG><VAL>" + DatePickerDateTimeConverter.DateTimeToString("yyyy-MM-dd",
                filterFormControl.todate.SelectedDate.Value.Date.Add(filterFormControl.totime.Value.Value.TimeOfDay).AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>tag10000</TAG><VAL>1</VAL></PAR>");
            // Only the time of day is shifted, so an offset that crosses midnight changes the date
            // parameters above but not these times. For example, with an offset of +02:00, a From
            // time of 01:00 is sent as 2300.
            res.AppendLine("<PAR><TAG>from_start_time</TAG><VAL>" + DatePickerDateTimeConverter.DateTimeToString("HHmm",
                filterFormControl.fromtime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>to_start_time</TAG><VAL>" + DatePickerDateTimeConverter.DateTimeToString("HHmm",
                filterFormControl.totime.Value.Value.AddHours(-timeOffset.Hours).AddMinutes(-timeOffset.Minutes)) + "</VAL></PAR>");
            res.AppendLine("<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            res.AppendLine("</INPUT_PAR>");
            res.AppendLine("</REQUEST>");
            res.AppendLine("</EagleDBMLRequest>");
            return res.ToString();

        }

        //входной запрос
        internal string GetRequestIn(string msg_id)
        {
            // Unlike the other requests here, this one asks for XML format. ShowAsyncCompletedIn
            // passes the answer on to ParsingDataInMessage, which reads its "message" elements.
            StringBuilder res = new StringBuilder();
            res.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            res.AppendLine("<EagleDBMLRequest version=\"2\">");
            res.AppendLine("<RESULTFORMAT>XML</RESULTFORMAT>");
            res.AppendLine("<REQUEST>");
            res.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            res.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            res.AppendLine("<INPUT_PAR>");
            res.AppendLine("<PAR><TAG>return_messages</TAG><VAL>2</VAL></PAR>");
            res.AppendLine("<PAR><TAG>msg_detail_id</TAG><VAL>" + msg_id + "</VAL></PAR>");
            res.AppendLine("</INPUT_PAR>");
            res.AppendLine("</REQUEST>");
            res.AppendLine("</EagleDBMLRequest>");
            return res.ToString();

        }



        /// <summary>
        /// Sends a blocking request for one stream's description and returns only the first result
        /// row. It returns null on an error, on an empty answer or when no rows come back.
        /// </summary>
        public static Dictionary<string, string> GetStreamInfo(string title)
        {
            var txDescr = WSWelriLor.GenerateStreamListRequest(title);
            FileManager fm = new FileManager();
            string error = "";
            var res = fm.SendDBRequest(txDescr, ref error);
            if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(res))
            {
                var tx = WSWelriLor.ParseDBAnswerAsCursor(res);
                if (tx != null && tx.Count > 0)
                    return tx.First();
            }
            return null;
        }

        /// <summary>
        /// Sends the request asynchronously, so the list is not yet loaded when this returns. The
        /// answer arrives in ProcessStreamsListAnswer.
        /// </summary>
        private void GetStreamList()
        {
            string txDescr = WSWelriLor.GenerateStreamListRequest();
            FileManager fm = new FileManager();
            var answerCallback = new Action<WSWelriLorAnsw, string>(ProcessStreamsListAnswer);
            fm.SendDBRequestAsync(txDescr, answerCallback);
        }
        /// <summary>
        /// Rebuilds streamInfo and the combo box items from a positive answer. A negative answer
        /// leaves the current list unchanged, and any parse error is reported without updating the
        /// combo box.
        /// </summary>
        private void ProcessStreamsListAnswer(WSWelriLorAnsw response, string originalRequest)
        {
            if (!response.isNegative)
            {
                try
                {
                    streams.Clear();
                    streamInfo.Clear();
                    List<string> result = new List<string>();
                    List<Dictionary<string, string>> receivedStreams = WSWelriLor.ParseDBAnswerAsCursor(response.message);
                    foreach (var dic in receivedStreams)
                    {
                        if (dic.ContainsKey("msg_stream_title") && dic.ContainsKey("msg_stream_id"))
                        {
                            // When a title appears more than once, only its first id is kept.
                            if (!streamInfo.ContainsKey(dic["msg_stream_title"]))
                            {
                                // Latin string convert
                                string bufStream = Encoding.ASCII.GetString(System.Text.Encoding.Convert(Encoding.UTF8,
                                    Encoding.GetEncoding(Encoding.ASCII.EncodingName,
                                    new EncoderReplacementFallback(string.Empty),
                                    new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(dic["msg_stream_title"])));

                                // The conversion replaces every non-ASCII character with an empty
                                // string. A title comes back unchanged only if it is pure ASCII,
                                // so any title with a non-ASCII character is left out of both the
                                // map and the list.
                                if (bufStream.Equals(dic["msg_stream_title"]))
                                {
                                    streamInfo.Add(dic["msg_stream_title"], dic["msg_stream_id"]);
                                    result.Add(dic["msg_stream_title"]);
                                }
                            }
                        }
                    }
                    // The titles are sorted alphabetically before they replace the combo box
                    // items.
                    result.Sort();
                    streams = new ObservableCollection<string>(result);
                    filterFormControl.streams.ItemsSource = streams;
                    filterFormControl.streams.UpdateLayout();
                    // Selection is set after UpdateLayout so that the new items exist when the
                    // name is matched.
                    filterFormControl.streams.SelectedItem = _lastReauestStreamName;
                    // Keeps the request stream in step with what the user picks. Null or empty
                    // selections are ignored, so this handler cannot clear the last stream name.
                    filterFormControl.streams.SelectionChanged += (sender, e) =>
                    {
                        var comboBox = sender as ComboBox;
                        if (comboBox != null)
                        {
                            var selectedString = comboBox.SelectedItem as string;
                            if (!string.IsNullOrEmpty(selectedString))
                                _lastReauestStreamName = selectedString;
                        }
                    };


                }
                catch (Exception ex)
                {
                    SolmeNex.Core.Utils.ReportException(ex);
                }
            }
        }

        internal string GetSchedRequest()
        {
            // Builds a schedule list query with fixed parameters and no filter input.
            StringBuilder res = new StringBuilder();
            res.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            res.AppendLine("<EagleDBMLRequest version=\"2\">");
            res.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            res.AppendLine("<REQUEST>");
            res.AppendLine("<MSG_TYPE>MTQUERY</MSG_TYPE>");
            res.AppendLine("<SUB_MSG_TYPE>LST_PACE_SCHD</SUB_MSG_TYPE>");
            res.AppendLine("<INPUT_PAR>");
            res.AppendLine("<PAR><TAG>proc_type</TAG><VAL>0</VAL></PAR>");
            res.AppendLine("<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");

            res.AppendLine("</INPUT_PAR>");
            res.AppendLine("</REQUEST>");
            res.AppendLine("</EagleDBMLRequest>");
            return res.ToString();
        }

        /// <summary>
        /// The answer goes to ShowAsyncCompleted, which parses it only if this request text equals
        /// _lastRequest. Only DoRequest assigns _lastRequest.
        /// </summary>
        public void loadSchedule()
        {
            var answerCallback = new Action<WSWelriLorAnsw, string>(ShowAsyncCompleted);
            string tx = GetSchedRequest();
            WSWelriLor.WSSendDBRequestAsync(tx, answerCallback);
        }

        //request
        public void DoRequest()
        {
            // When user management is supported and external data is set to NO, an error box is
            // shown instead of sending the request.
            if (SolmeNex.Core.ZenraRel.IWSUserManager != null &&
                SolmeNex.Core.ZenraRel.IWSUserManager.UserManagerSupported &&
                SolmeNex.Core.ZenraRel.IWSUserManager["IWS_ALLOW_VIEW_EXTERNAL_DATA"] == "NO")
            { //Имеются ограничения на просмотр внешних сообщений 
                LoaderVisibility = Visibility.Collapsed;
                ErrorBoxVisibility = Visibility.Visible;
                ErrorBoxDescr = "User " + SolmeNex.Core.ZenraRel.GetUser() + " has no permissions to view External Data. Please contact your System Administrator.";
            }
            else
            {
                HideError();
                var streamName = _lastReauestStreamName;
                string stat_id = "";
                // Nothing happens when the stream is not in streamInfo, for example before the
                // stream list has loaded.
                if (streamInfo.TryGetValue(streamName, out stat_id))
                {
                    if (!string.IsNullOrEmpty(stat_id))
                    {
                        LoaderVisibility = Visibility.Visible;
                        var answerCallback = new Action<WSWelriLorAnsw, string>(ShowAsyncCompleted);
                        string tx = GetRequest(stat_id);
                        // A date or time is missing, so the loader is hidden again and nothing is
                        // sent.
                        if (string.IsNullOrEmpty(tx))
                        {
                            LoaderVisibility = Visibility.Collapsed;
                            HideError();
                            return;
                        }

                        // The request text is stored before sending, so the answer can be matched
                        // against it in ShowAsyncCompleted.
                        _lastRequest = tx;
                        _lastReauestStreamName = streamName;
                        LoadBoxDescr = "Loading details for message " + streamName;
                        WSWelriLor.WSSendDBRequestAsync(tx, answerCallback);
                    }
                    else
                    {
                        // infobox
                        TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                        {
                            MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                            Title = "Error",
                            Content = "Cannot find file details",
                            CustomButtons = new string[] { "&OK" },
                            AllowDialogCancellation = false
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the answer to the latest grid request. It hides the loader, then either
        /// shows the error text or parses the rows.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, string path)
        {
            if (path != _lastRequest) return;
            HideError();
            LoaderVisibility = Visibility.Collapsed;
            if (res.isNegative)
            {
                ShowError(res.message);
            }
            else
            {
                try
                {
                    string data = res.message;
                    ParseData(data);
                }
                catch (Exception ex)
                {
                    SolmeNex.Core.Utils.ReportException(ex);
                }
            }
        }

        #region parse
        /// <summary>
        /// An empty answer returns before clearing, so the previous rows stay visible. Otherwise
        /// every "row" element becomes one grid item.
        /// </summary>
        private void ParseData(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                this.gridItems.Clear();
                var dbAnswerXMLDoc = XDocument.Parse(data);
                var rowElements = dbAnswerXMLDoc.Root.Descendants("row");
                foreach (var rowElement in rowElements)
                {
                    var item = new DataFileStatisticGridItem();
                    var items = rowElement.Nodes().OfType<XElement>();
                    foreach (XElement elem in items)
                    {
                        string name = elem.Name.LocalName;
                        // A value that is not numeric throws. The outer catch then reports it, and
                        // the grid keeps only the rows added before that one.
                        if (name == "msg_stat_id") item.msg_stat_id = Convert.ToInt32(elem.Value);
                        else
                            if (name == "start_processing_time")
                            {
                                DateTime date;
                                // A server time such as 2024-01-01 08:00:00 with an offset of
                                // +02:00 is shown as 2024-01-01 10:00:00. Text that cannot be
                                // parsed is shown as it came.
                                if (DateTime.TryParse(elem.Value, out date))
                                    item.start_processing_time = date.AddHours(timeOffset.Hours).AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                                else item.start_processing_time = elem.Value;
                            }
                            else
                                if (name == "file_name") item.file_name = elem.Value.Replace("processing\\", "").Replace(".trg", "");
                                else
                                    if (name == "processing_status") item.status = elem.Value;

                    }
                    // Elements with other names are ignored, so the item keeps its default values
                    // for those fields.
                    gridItems.Add(item);
                }
                // Newest statistics come first, and the first row is then selected, which raises
                // SelectionChanged.
                dataGrid.Sort(new SortDescription("msg_stat_id", ListSortDirection.Descending));
                if (gridItems.Count > 0) dataGrid.SelectedIndex = 0;
                // A count of 500 means the GetRequest cap was reached, so more matching rows may
                // exist on the server.
                if (gridItems.Count >= 500)
                {
                    TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                    {
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
                        Title = "Information",
                        Content = "The number of records returned by the SQL query is limited by 500. Some records are not displayed",
                        CustomButtons = new string[] { "&OK" },
                        AllowDialogCancellation = false
                    });
                }
            }
            catch (Exception ex)
            {
                SolmeNex.Core.Utils.ReportException(ex);
            }
        }
        #endregion

        #region details
        internal string GetRequestForDetail(string stat_id)
        {
            // Asks for details of one statistic record. ParseDetails reads only the first row of
            // the answer.
            StringBuilder res = new StringBuilder();
            res.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            res.AppendLine("<EagleDBMLRequest version=\"2\">");
            res.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            res.AppendLine("<REQUEST>");
            res.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            res.AppendLine("<SUB_MSG_TYPE>rtrdescription</SUB_MSG_TYPE>");
            res.AppendLine("<INPUT_PAR>");
            res.AppendLine("<PAR><TAG>no_of_records</TAG><VAL>100</VAL></PAR>");
            res.AppendLine("<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");
            res.AppendLine("<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            res.AppendLine("<PAR><TAG>msg_stat_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
            res.AppendLine("</INPUT_PAR>");
            res.AppendLine("</REQUEST>");
            res.AppendLine("</EagleDBMLRequest>");
            return res.ToString();
        }

        /// <summary>
        /// First step of the locate chain. The answer goes to ShowAsyncCompletedDetails, and this
        /// step has no stale-answer check.
        /// </summary>
        private void ShowDetails(string msg_stat_id)
        {
            msg_stat_id_pub = msg_stat_id;
            var answerCallback = new Action<WSWelriLorAnsw, string>(ShowAsyncCompletedDetails);
            string tx = GetRequestForDetail(msg_stat_id);
            WSWelriLor.WSSendDBRequestAsync(tx, answerCallback);
        }

        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }
        /// <summary>
        /// On an error or an exception, the locate lock is released only for locate-only runs,
        /// because only those runs set it.
        /// </summary>
        private void ShowAsyncCompletedDetails(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                ShowError(res.message);
                if (!download) isLocateInProgress = false;
            }
            else
            {
                try
                {
                    string data = res.message;
                    ParseDetails(data);
                }
                catch (Exception ex)
                {
                    SolmeNex.Core.Utils.ReportException(ex);
                    if (!download) isLocateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Takes msg_detail_id from the first row only and passes it to InRequest. When no id is
        /// found, it shows an error and the chain stops here.
        /// </summary>
        private void ParseDetails(string data)
        {
            var dbAnswerXMLDoc = XDocument.Parse(data);

            var rowElements = dbAnswerXMLDoc.Root.Descendants("row");
            // With no rows, the lock is released at once. MsgDetailId then stays empty, so the
            // error branch below runs.
            if (!download && isLocateInProgress && rowElements.Count() == 0)
            {
                isLocateInProgress = false;
            }
            var rowElement = rowElements.FirstOrDefault();
            if (rowElement != null)
            {
                var items = rowElement.Nodes().OfType<XElement>();
                foreach (XElement elem in items)
                {
                    string name = elem.Name.LocalName;
                    if (name == "msg_detail_id")
                    {
                        MsgDetailId = elem.Value;
                        break;
                    }
                }
            }
            if (!string.IsNullOrEmpty(MsgDetailId))
                InRequest(MsgDetailId);
            else
            {
                // infobox
                TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                {
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                    Title = "Error",
                    Content = "File not found - MessageDetailsId is missing",
                    CustomButtons = new string[] { "&OK" },
                    AllowDialogCancellation = false
                });
                // The chain ends here without an id, so the lock must be released or later locate
                // calls would be ignored.
                if (!download) isLocateInProgress = false;
            }
        }

        //incoming requests
        private void InRequest(string msg_details_id)
        {
            // Second step of the locate chain. The answer goes to ShowAsyncCompletedIn.
            var answerCallback = new Action<WSWelriLorAnsw, string>(ShowAsyncCompletedIn);
            string tx = GetRequestIn(msg_details_id);
            WSWelriLor.WSSendDBRequestAsync(tx, answerCallback);
        }

        /// <summary>
        /// Final step of the locate chain. For locate-only runs it publishes the result and puts
        /// the flags back to their defaults.
        /// </summary>
        private void ShowAsyncCompletedIn(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                {
                    MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
                    Title = "Error",
                    Content = "Cannot find target process",
                    CustomButtons = new string[] { "&OK" },
                    AllowDialogCancellation = false
                });
                if (!download) isLocateInProgress = false;
            }
            else
            {
                try
                {
                    string data = res.message;
                    // An empty answer ends the chain and releases the lock.
                    if (string.IsNullOrEmpty(data))
                    {
                        if (!download) isLocateInProgress = false;
                        return;
                    }
                    // Parsing here makes malformed XML throw before ParsingDataInMessage, which
                    // would otherwise handle the error itself with a warning.
                    var dbAnswerXMLDoc = XDocument.Parse(data);
                    // For locate-only runs this already clears isLocateInProgress. OrigCorrId and
                    // DataFileName are set before the check below.
                    ParsingDataInMessage(data, "message");
                    if (!download)
                    {
                        if (OnUpdateStatus != null && !string.IsNullOrEmpty(OrigCorrId))
                            OnUpdateStatus(this, new CorrIdUpdateEventArgs() { originCorrId = OrigCorrId, dataFileName = DataFileName });
                        // After a successful locate, download goes back to true, so the next call
                        // that gives no flag downloads again.
                        download = true;
                        isLocateInProgress = false;
                    }
                }
                catch (Exception ex)
                {
                    SolmeNex.Core.Utils.ReportException(ex);
                    if (!download) isLocateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Joins the text of every element with the given name and reads the values that follow the
        /// fields named cmOriginatingCorrId and remoteFileName. It stores these as OrigCorrId and
        /// DataFileName and then either downloads or ends the locate.
        /// </summary>
        private void ParsingDataInMessage(string data, string descendants)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }
                var dbAnswerXMLDoc = XDocument.Parse(data);
                string result = "";
                string origCorrId = "";
                string remoteFileName = "";
                foreach (XElement desc in dbAnswerXMLDoc.Descendants(descendants))
                    result += desc.Value;

                // Unescapes angle brackets that arrive as entities inside the message text, so the
                // text can be split into plain tokens.
                result = result.Replace("&lt;", "<").Replace("&gt;", ">");
                // The text is split on every colon, and a field name must be a whole token to
                // match. For example,
                // "x:cmOriginatingCorrId:AB12DATA:remoteFileName:0123456789ABCDEFdata.csv" gives
                // the tokens AB12DATA and 0123456789ABCDEFdata.csv.
                var res = result.Split(':').ToList();
                // Each value is taken only if a token follows the field name. Otherwise it stays
                // empty.
                if (res.IndexOf("cmOriginatingCorrId") >= 0 && res.Count > res.IndexOf("cmOriginatingCorrId") + 1)
                {
                    origCorrId = res[res.IndexOf("cmOriginatingCorrId") + 1];
                }
                if (res.IndexOf("remoteFileName") >= 0 && res.Count > (res.IndexOf("remoteFileName") + 1))
                {
                    remoteFileName = res[res.IndexOf("remoteFileName") + 1];
                }
                // A trailing "DATA" is removed, so AB12DATA becomes AB12.
                OrigCorrId = origCorrId.EndsWith("DATA") ? origCorrId.Substring(0, origCorrId.Length - 4) : origCorrId;
                // The first 16 characters are dropped, so 0123456789ABCDEFdata.csv becomes
                // data.csv. A value shorter than 16 characters, including an empty one, makes
                // Substring throw, and the catch below shows the warning.
                DataFileName = remoteFileName.Substring(16, remoteFileName.Length - 16);
                // Download runs continue to DownloadData, while locate-only runs end here and
                // release the lock.
                if (download)
                    DownloadData();
                else
                    isLocateInProgress = false;
            }
            catch (Exception)
            {
                // The warning wording depends on the mode. Only a locate-only failure clears
                // DataFileName and releases the lock.
                if (download)
                {
                    TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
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
                    TaskDialogInterop.TaskDialogResult result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions()
                    {
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Warning,
                        Title = "Warning",
                        Content = "Cannot locate file. \"cmOriginatingCorrId\" is empty.",
                        CustomButtons = new string[] { "&OK" },
                        AllowDialogCancellation = false
                    });
                    // Clearing the name keeps a value from an earlier locate from being reported
                    // with this failure.
                    DataFileName = "";
                    isLocateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Runs only when both OrigCorrId and DataFileName are non-empty, and reports any exception
        /// instead of throwing.
        /// </summary>
        private void DownloadData()
        {
            try
            {
                if (!string.IsNullOrEmpty(OrigCorrId) && !string.IsNullOrEmpty(DataFileName))
                {
                }
            }
            catch (Exception ex)
            {
                SolmeNex.Core.Utils.ReportException(ex);
            }
        }
        #endregion
    }
}
