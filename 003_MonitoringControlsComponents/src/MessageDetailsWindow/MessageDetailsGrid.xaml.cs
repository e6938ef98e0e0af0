/*
 * Shows message detail rows for one message stat id or one stream in a filterable, paged WPF grid.
 * A Show method builds an XML request, stores it as the latest request and sends it
 * asynchronously. ShowAsyncCompleted ignores replies to older requests, then ParseData rebuilds
 * gridItems, sorts them and selects the first row, which raises SelectionChanged for the host.
 * Page counts come from a row in the shared DataStorage at 500 records per page, and the Prev/Next
 * handlers re-send the last stat id request with a new start record. Loader, error and paging
 * visibility are notifying properties for the XAML bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Data;
using System.Xml.Linq;
using System.Data;
using SolmeNex.DataExchange;
using SolmeNex;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using Path = System.IO.Path;
using MonitoringControls.Components.CommonGrid;
using MonitoringControls.Data;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    public partial class MessageDetailsGrid : UserControl, INotifyPropertyChanged
    {
        public MessageDetailsGrid()
        {
            InitializeComponent();

            // The XAML binds to this control's own properties, such as LoaderVisibility and
            // PagingCountText, so the control is its own data context and changes reach the view
            // through PropertyChanged.
            DataContext = this;
            // Set Grid View Items
            dataGrid.ItemsSource = gridItems;
            // The default view is taken after ItemsSource is set, so the filter is attached to the
            // view the grid actually shows.
            var view = (CollectionView) CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            view.Filter = MsgStatFilter;
        }
        /// <summary>
        /// Backing list of displayed rows; ParseData clears and refills it on each successful
        /// reply.
        /// </summary>
        public ObservableCollection<MsgDetailsGridItem> gridItems = new ObservableCollection<MsgDetailsGridItem>();

        /// <summary>
        /// Detail id to show, or -1 for no filtering.
        /// </summary>
        private int msgDetailFilter = -1;

        /// <summary>
        /// Setting or clearing the value does not refresh the view; the predicate is applied to
        /// rows as they are added or when the view is next refreshed.
        /// </summary>
        public void SetMsgDetailFilter(int MsgDetail)
        {
            msgDetailFilter = MsgDetail;
        }
        public void ClearFilter()
        {
            msgDetailFilter = -1;
        }
        /// <summary>
        /// Predicate for the default view: every row passes while the filter is -1, otherwise only
        /// rows whose msg_detail_id equals it.
        /// </summary>
        private bool MsgStatFilter(object item)
        {
            var filterItem = item as MsgDetailsGridItem;
            if (msgDetailFilter == -1) return true;
            if ((filterItem == null) && ((item as MsgDetailsGridItem).msg_detail_id == -1)) return true;
            return (filterItem.msg_detail_id == msgDetailFilter);
        }

        /// <summary>
        /// Raised with no arguments when a successful reply yields no rows.
        /// </summary>
        public event Action MsgDetailsGridProperty;

        protected virtual void OnMsgDetailsGridProperty()
        {
            Action handler = MsgDetailsGridProperty;
            if (handler != null) handler();
        }

        public event SelectionChangedHandler SelectionChanged;
        public delegate void SelectionChangedHandler(object sender, MsgDetailsGridEventArgs e);
        public class MsgDetailsGridEventArgs : EventArgs
        {
            public MsgDetailsGridItem SelectedItem { get; set; }
        }
        /// <summary>
        /// Forwards the grid selection to SelectionChanged subscribers and skips the case where the
        /// selection becomes null, for example when gridItems is cleared.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((SelectionChanged != null) && (dataGrid.SelectedItem != null))
                SelectionChanged(this, new MsgDetailsGridEventArgs() { SelectedItem = dataGrid.SelectedItem as MsgDetailsGridItem });
        }

        /// <summary>
        /// The message stat id of the last paged request. The Prev/Next buttons re-issue
        /// ShowDetails or ShowFaild with it.
        /// </summary>
        public String msg_stat_id_pub = null;
        /// <summary>
        /// True when the last stat id request was for failed messages, so the paging buttons call
        /// ShowFaild instead of ShowDetails.
        /// </summary>
        private bool showingFailed = false;

        #region Dependency properties
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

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
        /// One-based page index and the record total used to compute the page count, at 500 records
        /// per page.
        /// </summary>
        private int currentPage = 1;
        private int totalRecords = 0;

        private Visibility _pagingPanelVisability = Visibility.Collapsed;
        public Visibility PagingPanelVisability
        {
            get { return _pagingPanelVisability; }
            set
            {
                _pagingPanelVisability = value;
                NotifyPropertyChanged("PagingPanelVisability");
            }
        }

        private string _pagingCountText = "0/0";
        public string PagingCountText
        {
            get { return _pagingCountText; }
            set
            {
                _pagingCountText = value;
                NotifyPropertyChanged("PagingCountText");
            }
        }

        private string _errorBoxDescr = "" ;
        public string ErrorBoxDescr
        {
            get { return _errorBoxDescr; }
            set
            {
                _errorBoxDescr = value;
                NotifyPropertyChanged("ErrorBoxDescr");
            }
        }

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

        private void ShowError(string error)
        {
            ErrorBoxDescr = error;
            ErrorBoxVisibility = Visibility.Visible;
        }

        private void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }
        #endregion

        #region Data

        private string _lastRequest = "";

        /// <summary>
        /// Builds the XML request for one page of detail rows for a stat id. fromRecord is
        /// one-based, so page n starts at 500 * (n - 1) + 1, which matches the fixed page size of
        /// 500 sent in no_of_records.
        /// </summary>
        internal string GetRequest(string stat_id, int fromRecord)
        {
            StringBuilder sbBody = new StringBuilder();

            sbBody.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sbBody.AppendLine("<EagleDBMLRequest version=\"2\">");
            sbBody.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");

            sbBody.AppendLine("<REQUEST>");
            sbBody.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            sbBody.AppendLine("<SUB_MSG_TYPE>rtrdescription</SUB_MSG_TYPE>");
            sbBody.AppendLine("<INPUT_PAR>");
            sbBody.AppendLine("<PAR><TAG>no_of_records</TAG><VAL>500</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>start_record</TAG><VAL>" + fromRecord + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>msg_stat_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
            sbBody.AppendLine("</INPUT_PAR>");
            sbBody.AppendLine("</REQUEST>");

            sbBody.AppendLine("</EagleDBMLRequest>");
            return sbBody.ToString();
        }

        /// <summary>
        /// Builds a request filtered by stream, application and start and end date and time instead
        /// of a stat id. It carries no start_record, so it asks for the first recordcount rows, and
        /// it adds a status parameter of 3 only when showFailed is set.
        /// </summary>
        internal string GetRequestForStreams(string streamid, string app_id, string start_time, string start_date, string end_time, string end_date, int recordcount = 50, bool showFailed = false )
        {
            StringBuilder sbBody = new StringBuilder();

            sbBody.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sbBody.AppendLine("<EagleDBMLRequest version=\"2\">");
            sbBody.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");

            sbBody.AppendLine("<REQUEST>");
            sbBody.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            sbBody.AppendLine("<SUB_MSG_TYPE>rtrdescription</SUB_MSG_TYPE>");
            sbBody.AppendLine("<INPUT_PAR>");
            sbBody.AppendLine("<PAR><TAG>app_id</TAG><VAL>" + app_id + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>end_occurance_date</TAG><VAL>" + end_date + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>end_time</TAG><VAL>" + end_time + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>start_occurance_date</TAG><VAL>" + start_date + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>start_time</TAG><VAL>" + start_time + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>stream_id</TAG><VAL>" + streamid + "</VAL></PAR>");
            if (showFailed)
                sbBody.AppendLine("<PAR><TAG>status</TAG><VAL>3</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>no_of_records</TAG><VAL>" + recordcount + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            sbBody.AppendLine("</INPUT_PAR>");
            sbBody.AppendLine("</REQUEST>");

            sbBody.AppendLine("</EagleDBMLRequest>");
            return sbBody.ToString();
        }

        /// <summary>
        /// Identical to GetRequest except for the added status parameter of 3; ShowFaild uses it.
        /// </summary>
        internal string GetFaildRequest(string stat_id, int fromRecord)
        {
            StringBuilder sbBody = new StringBuilder();

            sbBody.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sbBody.AppendLine("<EagleDBMLRequest version=\"2\">");
            sbBody.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");

            sbBody.AppendLine("<REQUEST>");
            sbBody.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            sbBody.AppendLine("<SUB_MSG_TYPE>rtrdescription</SUB_MSG_TYPE>");
            sbBody.AppendLine("<INPUT_PAR>");
            sbBody.AppendLine("<PAR><TAG>no_of_records</TAG><VAL>500</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_by</TAG><VAL>7</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>order_desc</TAG><VAL>1</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>status</TAG><VAL>3</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>start_record</TAG><VAL>" + fromRecord + "</VAL></PAR>");
            sbBody.AppendLine("<PAR><TAG>msg_stat_id</TAG><VAL>" + stat_id + "</VAL></PAR>");
            sbBody.AppendLine("</INPUT_PAR>");
            sbBody.AppendLine("</REQUEST>");

            sbBody.AppendLine("</EagleDBMLRequest>");
            return sbBody.ToString();
        }

        #region Public
        /// <summary>
        /// Applied to each occurance_time while parsing; every Show method sets it before its
        /// request is sent.
        /// </summary>
        private TimeSpan timeOffset;
        public TimeSpan TimeOffset
        {
            get { return timeOffset; }
            set { timeOffset = value; }
        }

        public DataStorage EJMDataStorage { get; set; }

        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        /// <summary>
        /// When isNewReq is true, the page resets to 1 and paging is recomputed from storage. The
        /// Prev/Next handlers pass false with their own startRecord, so the current page and total
        /// are kept.
        /// </summary>
        public void ShowDetails(string msg_stat_id, DataStorage ds, TimeSpan ts, bool isNewReq = true, int startRecord = 1)
        {
            // Storage is adopted only once; later calls keep the first storage even if they pass a
            // different one.
            if (EJMDataStorage == null)
                SetDataStorage(ds);

            if (isNewReq)
            {
                currentPage = 1;
                PagingPanelVisability = Visibility.Collapsed;
                GetPagingData(msg_stat_id);
            }
            LoaderVisibility = Visibility.Collapsed;
            HideError();

            timeOffset = ts;

            // Remembered so the paging buttons can repeat the request with this id.
            msg_stat_id_pub = msg_stat_id;
            showingFailed = false;

            LoaderVisibility = Visibility.Visible;
            var cb = new Action<WSWelriLorAnsw, string>(ShowAsyncCompleted);

            var str = GetRequest(msg_stat_id, startRecord);
            // Stored before sending so ShowAsyncCompleted can tell this reply from replies to
            // earlier requests.
            _lastRequest = str;

            headerLabel.Visibility = Visibility.Visible;
            msgStatLabel.Text = msg_stat_id;
            LoadBoxDescr = "Loading details for message " + msg_stat_id;
            WSWelriLor.WSSendDBRequestAsync(str, cb, "");
        }

        /// <summary>
        /// Stream overload: std, stt, et and ed go to GetRequestForStreams as start date, start
        /// time, end time and end date. It does not compute paging, and it leaves msg_stat_id_pub
        /// and showingFailed unchanged, so the paging buttons still refer to the last stat id
        /// request.
        /// </summary>
        public void ShowDetails(string streamid, string std, string et, string stt, string ed, DataStorage ds, TimeSpan ts, bool showFailed, string app_id, bool isNewReq = true)
        {
            if (EJMDataStorage == null)
                SetDataStorage(ds);

            if (isNewReq)
            {
                currentPage = 1;
                PagingPanelVisability = Visibility.Collapsed;
            }
            LoaderVisibility = Visibility.Collapsed;
            HideError();

            timeOffset = ts;

            LoaderVisibility = Visibility.Visible;
            var cb = new Action<WSWelriLorAnsw, string>(ShowAsyncCompleted);

            var str = GetRequestForStreams(streamid, app_id, stt, std, et, ed, 50, showFailed);
            _lastRequest = str;

            headerLabel.Visibility = Visibility.Collapsed;
            msgStatLabel.Text = "> Stream ID: " + streamid ;
            LoadBoxDescr = "Loading details for stream id " + streamid;
            WSWelriLor.WSSendDBRequestAsync(str, cb, "");
        }
        /// <summary>
        /// Failed-messages variant of the stat id overload: paging uses the no_of_failed count, and
        /// showingFailed is set so Prev/Next stay on failed rows.
        /// </summary>
        public void ShowFaild(string msg_stat_id, DataStorage ds, TimeSpan ts, bool isNewReq = true, int startRecord = 1)
        {
            if (EJMDataStorage == null)
                SetDataStorage(ds);

            if (isNewReq)
            {
                currentPage = 1;
                PagingPanelVisability = Visibility.Collapsed;
                GetErrorPagingData(msg_stat_id);
            }

            timeOffset = ts;

            LoaderVisibility = Visibility.Collapsed;
            HideError();

            msg_stat_id_pub = msg_stat_id;
            showingFailed = true;

            LoaderVisibility = Visibility.Visible;
            var cb = new Action<WSWelriLorAnsw, string>(ShowAsyncCompleted);

            var str = GetFaildRequest(msg_stat_id, startRecord);
            _lastRequest = str;
            msgStatLabel.Text = msg_stat_id ;
            LoadBoxDescr = "Loading details for message " + msg_stat_id;
            WSWelriLor.WSSendDBRequestAsync(str, cb, "");
        }
        #endregion

        /// <summary>
        /// Finds the stat id's row in SubTasksData, reads its no_of_records text as the total, and
        /// shows the paging panel when the total exceeds one page of 500. Single quotes are doubled
        /// so the id is a valid string literal in the DataTable filter expression. Any exception,
        /// such as missing storage or a non-numeric count, is swallowed and leaves the panel
        /// collapsed; if the column is absent or null, totalRecords keeps its earlier value.
        /// </summary>
        private void GetPagingData(string msg_stat_id)
        {
            try
            {
                var item = EJMDataStorage.SubTasksData.Select("msg_stat_id = '" + (msg_stat_id ?? "").Replace("'", "''") + "'").FirstOrDefault();
                if (item != null)
                {
                    if (item.Table.Columns.Contains("no_of_records"))
                        if (item.Field<string>("no_of_records") != null)
                            totalRecords = int.Parse(item.Field<string>("no_of_records"));
                    if (totalRecords > 500)
                    {
                        PagingPanelVisability = Visibility.Visible;
                        PagingCountText = GetPageText(totalRecords);
                    }
                }
            }
            catch
            {
            } 
        }
        /// <summary>
        /// Same steps as GetPagingData, but it reads the no_of_failed column.
        /// </summary>
        private void GetErrorPagingData(string msg_stat_id)
        {
            try
            {
                var item = EJMDataStorage.SubTasksData.Select("msg_stat_id = '" + (msg_stat_id ?? "").Replace("'", "''") + "'").FirstOrDefault();
                if (item != null)
                {
                    if (item.Table.Columns.Contains("no_of_failed"))
                        if (item.Field<string>("no_of_failed") != null)
                            totalRecords = int.Parse(item.Field<string>("no_of_failed"));
                    if (totalRecords > 500)
                    {
                        PagingPanelVisability = Visibility.Visible;
                        PagingCountText = GetPageText(totalRecords);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Formats the current page over the page count. Example: a total of 1234 gives 1234 /
        /// 500.0 = 2.468, rounded up to 3, so page 1 shows 1/3.
        /// </summary>
        private String GetPageText(int total)
        {
            return currentPage + "/" + Math.Ceiling(Convert.ToDouble(total / 500.0));
        }

        /// <summary>
        /// Callback for every request this control sends. After the staleness check it hides the
        /// loader, then either shows a negative reply's message in the error box or parses the
        /// rows; a parse failure also goes to the error box.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, string path)
        {
            if (path != _lastRequest) return; // если это не последний запуск, то отбрасывем результат.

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

                    // An empty result is reported to the host through MsgDetailsGridProperty.
                    if (gridItems.Count == 0)
                    {
                        OnMsgDetailsGridProperty();
                    }
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }
        
       /// <summary>
       /// Replaces gridItems with one item per row element found anywhere in the reply, maps known
       /// child element names to item fields and ignores the rest. The list is cleared first, so a
       /// reply that fails midway leaves only the rows read before the failure.
       /// </summary>
       private void ParseData(string data)
        {
            gridItems.Clear();
            XDocument xmlDocument = XDocument.Parse(data);
            var rg = new Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')");

            if (xmlDocument.Root != null)
            {
                var rows = xmlDocument.Root.Descendants("row");


                foreach (XElement element in rows)
                {
                    var jm = new MsgDetailsGridItem();


                    var valuesLocal = element.Nodes().OfType<XElement>();

                    foreach (XNode node in valuesLocal)
                    {
                        String value = (((XElement)node).Name.LocalName);

                        // Convert.ToInt32 throws on non-numeric text; the exception reaches
                        // ShowAsyncCompleted and is shown as an error.
                        if (value == "msg_detail_id")
                            jm.msg_detail_id = Convert.ToInt32(((XElement)node).Value);

                        else if (value == "message_format")
                            jm.message_format = ((XElement)node).Value;
                        else if (value == "message_direction")
                            jm.message_direction = ((XElement)node).Value;
                        else if (value == "occurance_time")
                            if (TimeOffset != null)
                            {
                                // DateTime.Parse uses the current culture. Only the Hours and
                                // Minutes parts of the offset are added before the time is
                                // reformatted, so 10:15:00 with an offset of 2:30 becomes
                                // 12:45:00.
                                jm.occurance_time = DateTime.Parse(((XElement)node).Value).AddHours(TimeOffset.Hours).AddMinutes(TimeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            else
                                jm.occurance_time = ((XElement)node).Value;

                        else if (value == "stream_name")
                            jm.stream_name = ((XElement)node).Value;
                        else if (value == "to_id_text")
                            jm.to_id_text = ((XElement)node).Value;
                        else if (value == "status")
                            jm.status = ((XElement)node).Value;
                        else if (value == "reference_no")
                            jm.reference_no = ((XElement)node).Value;
                    }
                    if (!String.IsNullOrEmpty(jm.msg_detail_id.ToString()))
                        gridItems.Add(jm);

                }
            }
            // Rows are ordered by msg_detail_id descending, then the first row is selected, which
            // raises SelectionChanged so the host can show that message.
            dataGrid.Sort(new SortDescription("msg_detail_id", ListSortDirection.Descending));
            msgCountLabel.Text = " Message Count: " + gridItems.Count;
            if (gridItems.Count > 0)
                dataGrid.SelectedIndex = 0;
        }

        #region Events
        /// <summary>
        /// Moves back one page and re-requests it with startRecord 500 * (page - 1) + 1; for
        /// example, returning to page 2 asks from record 501. The request type follows
        /// showingFailed.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                PagingCountText = GetPageText(totalRecords);
                if (showingFailed)
                    ShowFaild(msg_stat_id_pub, EJMDataStorage, TimeOffset, false, 500 * (currentPage - 1) + 1);
                else
                    ShowDetails(msg_stat_id_pub, EJMDataStorage, TimeOffset, false, 500 * (currentPage - 1) + 1);
            }
        }
        /// <summary>
        /// Moves forward only while the current page is below the page count. With 1234 records
        /// there are 3 pages, so page 3 asks from record 1001 and Next then does nothing.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage < Convert.ToInt32(Math.Ceiling(Convert.ToDouble(totalRecords / 500.0))))
            {
                currentPage++;
                PagingCountText = GetPageText(totalRecords);
                if (showingFailed)
                    ShowFaild(msg_stat_id_pub, EJMDataStorage, TimeOffset, false, 500 * (currentPage - 1) + 1);
                else
                    ShowDetails(msg_stat_id_pub, EJMDataStorage, TimeOffset, false, 500 * (currentPage - 1) + 1);
            }
        }
        #endregion

        /// <summary>
        /// Clears the header texts only; gridItems and paging state stay as they are.
        /// </summary>
        public void ClearView()
        {
            msgStatLabel.Text = "";
            msgCountLabel.Text = "";
        }
        #endregion
    }
}
