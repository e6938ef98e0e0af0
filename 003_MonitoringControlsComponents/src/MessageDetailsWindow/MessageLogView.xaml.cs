/*
 * Shows the details of one message in three areas: a grid of status records with the error log of
 * the selected record, the incoming trigger text, and the outgoing message text, each followed by
 * any streaming data files named in orchestration task parameters. ShowDetails starts each load.
 * It resets state, derives the outgoing folder path and correlation id from the selected grid
 * item, and lists that folder. It then sends two log requests, whose replies ShowAsyncCompleted
 * pairs, and calls InOutRequest, which resolves task parameters before sending separate incoming
 * and outgoing requests. Reply callbacks build FlowDocuments through InitDocument, whose
 * hyperlinks expand text or download file content into the two content caches that the copy and
 * save handlers read. The static fields formatStream, dataToFileIn and dataToFileOut are shared by
 * every instance of the control.
 */
using CodeBoxControl;
using CodeBoxControl.Decorations;
using SolmeNex;
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using MonitoringControls.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    /// <summary>
    /// Логика взаимодействия для MessageLogView.xaml
    /// </summary>
    public partial class MessageLogView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// InOutRequest searches the OrchestrationDetails table of this storage by correlation id.
        /// When the storage is null, that lookup throws inside a swallowed try, and the task
        /// parameters are then fetched from the server instead.
        /// </summary>
        public MonitoringControls.Data.DataStorage EJMDataStorage { get; set; }
        /// <summary>
        /// Call this before ShowDetails so that InOutRequest can find task parameters locally
        /// instead of always querying the server.
        /// </summary>
        public void SetDataStorage(MonitoringControls.Data.DataStorage storage){
            EJMDataStorage = storage;
        }

        /// <summary>
        /// Property		: InMessageLoaded
        /// Description		: Define if In message was loaded
        /// </summary>
        public bool InMessageLoaded
        {
            // ParsingData sets this to true when a message element is present, and ShowDetails
            // resets it to false at the start of every load.
            get { return _inMsgLoaded; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged, so
                // bindings are refreshed each time.
                _inMsgLoaded = value;
                NotifyPropertyChanged("InMessageLoaded");
            }
        }
        /// <summary>
        /// Property		: OutMessageLoaded
        /// Description		: Define if Out message was loaded
        /// </summary>
        public bool OutMessageLoaded
        {
            // Set to true by ParsingData and by ShowAsyncCompletedOut. MenuItem_Click_Out uses it
            // to choose the folder-files save path when dataToFileOut is null.
            get { return _outMsgLoaded; }
            set
            {
                _outMsgLoaded = value;
                NotifyPropertyChanged("OutMessageLoaded");
            }
        }
        /// <summary>
        /// Property		: InStrMessageLoaded
        /// Description		: Define if In streaming data file was loaded
        /// </summary>
        public Visibility InStrMessageLoaded
        {
            // Set to Visible by ExpandFileClick once incoming file content has been cached, so a
            // save menu bound to it can appear. ShowDetails collapses it again.
            get { return _inStrMsgLoaded; }
            set
            {
                _inStrMsgLoaded = value;
                NotifyPropertyChanged("InStrMessageLoaded");
            }
        }

        /// <summary>
        /// Property		: OutStrMessageLoaded
        /// Description		: Define if Out streaming data file was loaded
        /// </summary>
        public Visibility OutStrMessageLoaded
        {
            // The outgoing counterpart of InStrMessageLoaded. ExpandFileClick sets it to Visible
            // when a paragraph tagged OUT gets its content cached.
            get { return _outStrMsgLoaded; }
            set
            {
                _outStrMsgLoaded = value;
                NotifyPropertyChanged("OutStrMessageLoaded");
            }
        }

        /// <summary>
        /// Property		: OutMessageGrid
        /// Description		: Outgoing Data Message Grid
        /// </summary>
        public ObservableCollection<OutMsgDetailsGridItem> outMsgItems = new ObservableCollection<OutMsgDetailsGridItem>();

        /// <summary>
        /// Property		: LogMessageGrid
        /// Description		: Outgoing Log Message Grid
        /// </summary>
        public ObservableCollection<LogGridItem> logItems = new ObservableCollection<LogGridItem>();

        // Inner Data and Language format for saving
        public static string dataToFileIn = null;
        /// <summary>
        /// Static, so every instance shares it. It is written by ParsingData from the first
        /// result_message element and by GetFilesFromFolder from a single folder file. SaveToFile
        /// writes it when the second tab is selected.
        /// </summary>
        public static string dataToFileOut = null;
        /// <summary>
        /// Static and never reset by ShowDetails, so a format set by one load stays in effect for
        /// later loads whose selected item has no message_format. GetFormatFile maps it to a file
        /// extension.
        /// </summary>
        private static string formatStream = "XML";

        /// <summary>
        /// ParseData and ParseLogData add only the Hours and Minutes components of this offset to
        /// parsed times. An offset of 1.02:30 therefore adds 2 hours 30 minutes and ignores the
        /// day.
        /// </summary>
        private TimeSpan timeOffset;
        /// <summary>
        /// Set by HandlingDetailsData. GetFilesFromOutgoingFolder reads it on a pool thread to keep
        /// only listing lines that contain it, so it must be assigned before that call starts.
        /// </summary>
        private String corrId = "";
        /// <summary>
        /// Passed unchanged as the folder argument to the FileManager calls and the SaveDialog.
        /// Relative paths such as pathToOutgoing are resolved against it.
        /// </summary>
        private string mcData_fileFolder = "EXPR#:w_mcdata_dir:";
        /// <summary>
        /// Built by HandlingDetailsData. For example, direction "I", format "CSV" and stream "S1"
        /// give "in/CSV/S1/outgoing/". It keeps its previous value when ShowDetails gets no grid
        /// args.
        /// </summary>
        private string pathToOutgoing = "";
        /// <summary>
        /// Filled by the await in ShowDetails. After that it is never null and holds at least one
        /// element, with a single "" placeholder meaning no files; ShowAsyncCompletedOut and
        /// GetFilesFromFolder test for that placeholder.
        /// </summary>
        private string[] filesList = null;
        private bool _inMsgLoaded = false;
        private bool _outMsgLoaded = false;
        private Visibility _inStrMsgLoaded = Visibility.Collapsed;
        private Visibility _outStrMsgLoaded = Visibility.Collapsed;

        /// <summary>
        /// DataContext is set to the control itself so that the XAML binds to the notifying
        /// properties below. The grids get their collections once, and later loads clear and refill
        /// those same collections instead of replacing them.
        /// </summary>
        public MessageLogView()
        {
            InitializeComponent();
            this.DataContext = this;
            // Init Outgoing Data Message Grid
            outMsgGrid.ItemsSource = outMsgItems;
            // Init Outgoing Log Message Grid
            logItemsGrid.ItemsSource = logItems;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying to a local is not done here, so a handler removed on another thread between the
        /// check and the call is not guarded against; all setters call this from code paths that
        /// the UI events start.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Property		: LoaderVisibility
        /// Description		: Visibility of Grid data loader
        /// </summary>
        private Visibility _loaderOutVisibility = Visibility.Collapsed;
        /// <summary>
        /// Shown by InOutRequest while the outgoing request is pending, and collapsed first thing
        /// in ShowAsyncCompletedOut whether the reply succeeded or not.
        /// </summary>
        public Visibility LoaderOutVisibility
        {
            get { return _loaderOutVisibility; }
            set
            {
                _loaderOutVisibility = value;
                NotifyPropertyChanged("LoaderOutVisibility");
            }
        }
        /// <summary>
        /// Property		: LoaderVisibility
        /// Description		: Visibility of Grid incoming data loader
        /// </summary>
        private Visibility _loaderInVisibility = Visibility.Collapsed;
        /// <summary>
        /// Shown by InOutRequest and collapsed by ShowAsyncCompletedIn as soon as the incoming
        /// reply arrives.
        /// </summary>
        public Visibility LoaderInVisibility
        {
            get { return _loaderInVisibility; }
            set
            {
                _loaderInVisibility = value;
                NotifyPropertyChanged("LoaderInVisibility");
            }
        }
        /// <summary>
        /// Property		: LoaderVisibility
        /// Description		: Visibility of Grid data loader
        /// </summary>
        private Visibility _loaderVisibility = Visibility.Collapsed;
        /// <summary>
        /// Covers the status-record grid. ShowDetails shows it after its own reset, and
        /// ShowAsyncCompleted hides it once both log replies are paired or one of them fails.
        /// </summary>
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
        /// Property		: ErrorBoxVisibility
        /// Description		: Visibility of error box
        /// </summary>
        private Visibility _errorBoxVisibility = Visibility.Collapsed;
        /// <summary>
        /// Only the permission check in ShowDetails makes this visible. HideError collapses it on
        /// every later reply.
        /// </summary>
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
        /// Property		: ErrorBoxVisibility
        /// Description		: Visibility of error box for incoming data
        /// </summary>
        private Visibility _errorBoxDescrInVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxDescrInVisibility
        {
            get { return _errorBoxDescrInVisibility; }
            set
            {
                _errorBoxDescrInVisibility = value;
                NotifyPropertyChanged("ErrorBoxDescrInVisibility");
            }
        }
        /// <summary>
        /// Property		: ErrorBoxVisibility
        /// Description		: Visibility of error box for outgoing data messages
        /// </summary>
        private Visibility _errorBoxDescrOutVisibility = Visibility.Collapsed;
        public Visibility ErrorBoxDescrOutVisibility
        {
            get { return _errorBoxDescrOutVisibility; }
            set
            {
                _errorBoxDescrOutVisibility = value;
                NotifyPropertyChanged("ErrorBoxDescrOutVisibility");
            }
        }

        /// <summary>
        /// Property		: ErrorBoxDescr
        /// Description		: Set error description incoming data
        /// </summary>
        private string _errorBoxDescrIn = "";
        public string ErrorBoxDescrIn
        {
            get { return _errorBoxDescrIn; }
            set
            {
                _errorBoxDescrIn = value;
                NotifyPropertyChanged("ErrorBoxDescrIn");
            }
        }
        /// <summary>
        /// Property		: ErrorBoxDescr
        /// Description		: Set error description for outgoing data messages
        /// </summary>
        private string _errorBoxDescrOut = "";
        /// <summary>
        /// ShowError writes this text for failures of the log-grid requests.
        /// </summary>
        public string ErrorBoxDescrOut
        {
            get { return _errorBoxDescrOut; }
            set
            {
                _errorBoxDescrOut = value;
                NotifyPropertyChanged("ErrorBoxDescrOut");
            }
        }

        /// <summary>
        /// Property		: ErrorBoxDescr
        /// Description		: Set error description for logs
        /// </summary>
        private string _errorBoxDescr = "";
        /// <summary>
        /// Shared by the permission message, ShowErrorIn and ShowErrorOut. Whichever side failed
        /// last supplies the text, and the visibility flags decide which box shows it.
        /// </summary>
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
        /// Property		: LoadBoxDescr
        /// Description		: Set load box description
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
        /// Property		: LoadBoxDescr
        /// Description		: Set load box incoming message description
        /// </summary>
        private string _loadInBoxDescr = "";
        public string LoadInBoxDescr
        {
            get { return _loadInBoxDescr; }
            set
            {
                _loadInBoxDescr = value;
                NotifyPropertyChanged("LoadInBoxDescr");
            }
        }
        /// <summary>
        /// Property		: LoadBoxDescr
        /// Description		: Set load box outgoing message description
        /// </summary>
        private string _loadOutBoxDescr = "";
        public string LoadOutBoxDescr
        {
            get { return _loadOutBoxDescr; }
            set
            {
                _loadOutBoxDescr = value;
                NotifyPropertyChanged("LoadOutBoxDescr");
            }
        }

        /// <summary>
        /// Used for log-grid failures in ShowAsyncCompleted and ShowAsyncCompletedOutFiles. It
        /// pairs the outgoing description with the outgoing visibility flag.
        /// </summary>
        private void ShowError(String error)
        {
            ErrorBoxDescrOut = error;
            ErrorBoxDescrOutVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Writes the shared ErrorBoxDescr text and opens the incoming box. Parse exceptions from
        /// ShowAsyncCompletedIn come through here as well.
        /// </summary>
        private void ShowErrorIn(String error)
        {
            ErrorBoxDescr = error;
            ErrorBoxDescrInVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Uses the same text property as ShowErrorIn; only the visibility flag differs.
        /// </summary>
        private void ShowErrorOut(String error)
        {
            ErrorBoxDescr = error;
            ErrorBoxDescrOutVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Collapses all three boxes. Every reply callback calls it first, so a reply for one side
        /// also hides an error already shown for the other side.
        /// </summary>
        private void HideError()
        {
            ErrorBoxDescrInVisibility = Visibility.Collapsed;
            ErrorBoxDescrOutVisibility = Visibility.Collapsed;
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        //строим запрос для получения лога соообщения
        internal string GetRequest(string msg_id)
        {
            // Asks for message records (msg_rec) with return_messages 2. msg_id is inserted into
            // the VAL element as is. ShowDetails sends this together with GetRequestNew through
            // the same callback.
            var rt = new StringBuilder();
            rt.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            rt.AppendLine("<EagleDBMLRequest version=\"2\">");
            rt.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            rt.AppendLine("<REQUEST>");
            rt.AppendLine("<MSG_TYPE>msg_rec</MSG_TYPE>");
            rt.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            rt.AppendLine("<INPUT_PAR>");
            rt.AppendLine("<PAR><TAG>return_messages</TAG><VAL>2</VAL></PAR>");
            rt.AppendLine("<PAR><TAG>msg_detail_id</TAG><VAL>" + msg_id + "</VAL></PAR>");
            rt.AppendLine("</INPUT_PAR>");
            rt.AppendLine("</REQUEST>");
            rt.AppendLine("</EagleDBMLRequest>");

            return rt.ToString();
        }

        //строим запрос для получения лога соообщения, newIWS
        internal string GetRequestNew(string msg_id)
        {
            // Differs from GetRequest only in MSG_TYPE msg_dtl and return_messages 1.
            // ShowAsyncCompleted keeps whichever of the two replies carries the longer
            // status_message section.
            var rt = new StringBuilder();
            rt.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            rt.AppendLine("<EagleDBMLRequest version=\"2\">");
            rt.AppendLine("<RESULTFORMAT>EAGLEDBML</RESULTFORMAT>");
            rt.AppendLine("<REQUEST>");
            rt.AppendLine("<MSG_TYPE>msg_dtl</MSG_TYPE>");
            rt.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            rt.AppendLine("<INPUT_PAR>");
            rt.AppendLine("<PAR><TAG>return_messages</TAG><VAL>1</VAL></PAR>");
            rt.AppendLine("<PAR><TAG>msg_detail_id</TAG><VAL>" + msg_id + "</VAL></PAR>");
            rt.AppendLine("</INPUT_PAR>");
            rt.AppendLine("</REQUEST>");
            rt.AppendLine("</EagleDBMLRequest>");

            return rt.ToString();
        }

        /// <summary>
        /// Holds the GetRequest text of the latest ShowDetails call. ShowAsyncCompletedOutFiles
        /// ignores any reply whose path argument is not equal to it.
        /// </summary>
        private String _lastRequest = "";
        /// <summary>
        /// Builds one request that carries two SQL variants, chosen by driver (OCI or OLEDB). Each
        /// variant joins request definitions to queue rows on the instance and filters by
        /// correlation id. TAGVALUE output is requested, and GetTaskParamsByCorrIdAsync splits that
        /// output on ':'.
        /// </summary>
        internal string GetOrchestrationRequest(string corrid)
        {
            // A null id becomes "", and each single quote is doubled so the id stays inside the
            // SQL string literal. For example, a'b becomes a''b, which the SQL reads back as a'b.
            string safeCorrId = (corrid ?? "").Replace("'", "''");
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\">"
              + "<EVENT><MSG_TYPE>adhoc</MSG_TYPE><SUB_MSG_TYPE>adhoccall</SUB_MSG_TYPE>"
              + "<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">select  "
              + "req_def.instance, queue_def.orch_state_clob from PACE_MASTERDBO.ORCH_REQUEST_DEF req_def, "
              + "(select  q.ORCH_REQ_DEF_INSTANCE, q.orch_state_clob "
              + "from PACE_MASTERDBO.ORCH_queue q) queue_def "
              + "where req_def.instance = queue_def.orch_req_def_instance AND req_def.CORRELATION_ID = '" + safeCorrId + "'"
              + "</IMPL>"
              + "<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"sql\">"
              + "select r.instance,q.ORCH_STATE_CLOB,q.orch_req_def_instance,r.CORRELATION_ID "
              + "FROM PACE_MASTER.DBO.ORCH_REQUEST_DEF r, PACE_MASTER.DBO.ORCH_QUEUE q  "
              + "where r.instance = q.orch_req_def_instance  and r.CORRELATION_ID = '" + safeCorrId + "'</IMPL>"
              + "<PARAMETERS></PARAMETERS></EVENT>"
              + "<REQUEST><MSG_TYPE>adhoc</MSG_TYPE><SUB_MSG_TYPE>adhoccall</SUB_MSG_TYPE><INPUT_PAR>"
              + "</INPUT_PAR></REQUEST><RESULTFORMAT>TAGVALUE</RESULTFORMAT></EagleDBMLRequest>";
        }

        /// <summary>
        /// "In" selects msg_dtl with return_messages 2; any other value, null included, selects
        /// msg_rec with 5. The XML result format lets ShowAsyncCompletedIn and
        /// ShowAsyncCompletedOut parse the reply with XDocument.
        /// </summary>
        internal string GetRequestInOut(string msg_id, string InOrOut)
        {
            string returnMess = null;
            // The comparison is exact and case-sensitive, so "in" takes the outgoing branch.
            if (InOrOut == "In")
            {
                InOrOut = "msg_dtl";
                returnMess = "2";
            }
            else
            {
                InOrOut = "msg_rec";
                returnMess = "5";
            }

            var rt = new StringBuilder();
            rt.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            rt.AppendLine("<EagleDBMLRequest version=\"2\">");
            rt.AppendLine("<RESULTFORMAT>XML</RESULTFORMAT>");
            rt.AppendLine("<REQUEST>");
            rt.AppendLine("<MSG_TYPE>" + InOrOut + "</MSG_TYPE>");
            rt.AppendLine("<SUB_MSG_TYPE>rtr</SUB_MSG_TYPE>");
            rt.AppendLine("<INPUT_PAR>");
            rt.AppendLine("<PAR><TAG>return_messages</TAG><VAL>" + returnMess + "</VAL></PAR>");
            rt.AppendLine("<PAR><TAG>msg_detail_id</TAG><VAL>" + msg_id + "</VAL></PAR>");
            rt.AppendLine("</INPUT_PAR>");
            rt.AppendLine("</REQUEST>");
            rt.AppendLine("</EagleDBMLRequest>");

            return rt.ToString();
        }
        
        
        /// <summary>
        /// Property		: InFileStreaming
        /// Description		: Save incoming streaming files links and content
        /// </summary>
        public Dictionary<string, string> InFileStreaming
        {
            // Returns the same dictionary instance that ExpandFileClick fills. The setter replaces
            // the backing field, so the copy and save handlers read the new dictionary afterwards.
            get { return _inFileStreamingContent; }
            set
            {
                _inFileStreamingContent = value;
                NotifyPropertyChanged("InFileStreaming");
            }
        }
        /// <summary>
        /// Property		: OutFileStreaming
        /// Description		: Save outgoing streaming files links and content
        /// </summary>
        public Dictionary<string, string> OutFileStreaming
        {
            get { return _outFileStreamingContent; }
            set
            {
                _outFileStreamingContent = value;
                NotifyPropertyChanged("OutFileStreaming");
            }
        }
        /// <summary>
        /// Paths parsed from task parameters, kept in order. InitDocument renders one numbered
        /// paragraph per entry, and InOutRequest clears both lists at the start of each load.
        /// </summary>
        List<string> _inFileStreaming = new List<string>();
        List<string> _outFileStreaming = new List<string>();
        /// <summary>
        /// Caches downloaded file content keyed by the trimmed path. ExpandFileClick checks here
        /// before downloading, and copy and save read from here. InOutRequest clears the caches, so
        /// a new load downloads files again.
        /// </summary>
        Dictionary<string, string> _inFileStreamingContent = new Dictionary<string, string>();
        Dictionary<string, string> _outFileStreamingContent = new Dictionary<string, string>();

        /// <summary>
        /// Method			: ShowDetails
        /// Description		: Show Message Details (log)
        /// </summary>
        public async void ShowDetails(string msg_det_id, string corr_id, TimeSpan ts, MessageDetailsGrid.MsgDetailsGridEventArgs messGrid = null)
        {
            // The permission gate applies only when a user manager exists and supports the
            // feature. Only the exact value "NO" stops the load, and it does so before any state
            // is reset, so whatever was shown before stays visible under the error.
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported)
            {
                if (ZenraRel.IWSUserManager["IWS_ALLOW_VIEW_MESSAGE_DETAILS"] == "NO")
                {
                    LoaderVisibility = Visibility.Collapsed;
                    ErrorBoxVisibility = Visibility.Visible;
                    ErrorBoxDescr = "User " + ZenraRel.GetUser() + " has no permissions to view Message Details. Please contact your System Administrator.";
                    return;
                }

            }

            // Flags and saved texts are reset before any request is sent, so a save started during
            // loading cannot write data from the previous message.
            InMessageLoaded = false;
            InStrMessageLoaded = Visibility.Collapsed;
            OutMessageLoaded = false;
            OutStrMessageLoaded = Visibility.Collapsed;

            dataToFileOut = null;
            dataToFileIn = null;

            // When grid args are passed, SelectedItem is dereferenced without a check, so the args
            // must carry a selected item. An empty format keeps the previous formatStream.
            if (messGrid != null && !String.IsNullOrEmpty(messGrid.SelectedItem.message_format))
                formatStream = messGrid.SelectedItem.message_format;

            // Must run before GetFilesFromOutgoingFolder, because it sets pathToOutgoing and
            // corrId, and the listing task reads both.
            HandlingDetailsData(messGrid);

            LoaderVisibility = Visibility.Collapsed;
            HideError();

            // Stored for the time shifts in ParseData and ParseLogData, which run when the log
            // replies arrive.
            timeOffset = ts;

            LoadBoxDescr = "Loading details for message " + msg_det_id;
            LoaderVisibility = Visibility.Visible;

            // Getting files from folder
            filesList = null;

            // The await lets the UI thread continue while the folder is listed. No request is sent
            // until the listing is done, so filesList is already set when ShowAsyncCompletedOut
            // reads it.
            filesList = await GetFilesFromOutgoingFolder(mcData_fileFolder, pathToOutgoing);

            // Both log requests share one callback. ShowAsyncCompleted uses statusLogMessageTemp
            // to hold the first reply until the second one arrives.
            Action<WSWelriLorAnsw, string> processRequest = ShowAsyncCompleted;
            string cmd = GetRequest(msg_det_id);
            string cmd1 = GetRequestNew(msg_det_id);

            _lastRequest = cmd;
            WSWelriLor.WSSendDBRequestAsync(cmd, processRequest);
            WSWelriLor.WSSendDBRequestAsync(cmd1, processRequest);
            // The corr_id parameter is used here for the task-parameter lookup, while the folder
            // filter used the corrId field taken from the grid item. InOutRequest is async void
            // and is not awaited.
            InOutRequest(msg_det_id, corr_id);
        }

        /// <summary>
        /// Method			: HandlingDetailsData
        /// Description		: Handling Details data 
        /// </summary>
        private void HandlingDetailsData(MessageDetailsGrid.MsgDetailsGridEventArgs dataForPass)
        {
            // With null args, pathToOutgoing and corrId keep the values from the previous call.
            if (dataForPass == null) return;
            // Direction "I" maps to "in" and any other value maps to "out". Format and stream name
            // are inserted as they are, giving for example "out/XML/S2/outgoing/".
            pathToOutgoing = (dataForPass.SelectedItem.message_direction == "I" ? "in" : "out")
                + "/" + dataForPass.SelectedItem.message_format + "/" + dataForPass.SelectedItem.stream_name + "/outgoing/";

            // The correlation id falls back first to the static MonitoringScreen.streamCorrId and
            // then to "", so it is never null.
            corrId = dataForPass.SelectedItem.reference_no ?? MonitoringScreen.streamCorrId ?? "";
        }

        /// <summary>
        /// Method			: InOutRequest
        /// Description		: Make separately requests for In and Out data
        /// </summary>
        private async void InOutRequest(string msg_details_id, string corr_id)
        {
            // Both documents and all four streaming collections are cleared first, so that reply
            // callbacks from this load render only the files parsed below.
            LoaderInVisibility = Visibility.Visible;
            LoadInBoxDescr = "Loading incoming details for message " + msg_details_id;
            IncomingMsg.Document = null;
            LoaderOutVisibility = Visibility.Visible;
            LoadOutBoxDescr = "Loading outgoing details for message " + msg_details_id;
            OutgoingMsg.Document = null;
            _inFileStreaming.Clear();
            _outFileStreaming.Clear();
            _inFileStreamingContent.Clear();
            _outFileStreamingContent.Clear();

            DataRow[] orchDataRows = null;
            try
            {
                // DataTable.Select takes a filter expression, and doubling the quotes keeps the id
                // inside the string literal. Any exception here, including a null storage or a
                // missing column, leaves orchDataRows null.
                orchDataRows = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + (corr_id ?? "").Replace("'", "''") + "'");
            }
            catch { }

            string orchDataTaskParams = "";

            // When no local row exists, the server query is used. If that query faults,
            // orchDataTaskParams stays "", and parsing "" adds no files.
            if (orchDataRows == null || orchDataRows.Length == 0)
            {
                try
                {
                    orchDataTaskParams = await GetTaskParamsByCorrIdAsync(corr_id);
                }
                catch { }

                this.ParseInOutStreaming(orchDataTaskParams);
            }
            else
            {
                // Only the first matching row is used. A DBNull or any value that is not a string
                // makes the as-cast give null, and parsing is then skipped.
                DataRow row = orchDataRows[0];
                if (row.Table.Columns.Contains("TaskParams"))
                {
                    object rawval = row.Field<object>("TaskParams");

                    string taskparams = rawval as string;
                    if (taskparams != null)
                    {
                        this.ParseInOutStreaming(taskparams);
                    }
                }
            }

            // Incoming data
            Action<WSWelriLorAnsw, string> processRequestIn = ShowAsyncCompletedIn;
            // These requests are sent only after task parameters have been parsed, so the
            // streaming lists are already filled when InitDocument renders the replies.
            string InTxt = GetRequestInOut(msg_details_id, "In");
            WSWelriLor.WSSendDBRequestAsync(InTxt, processRequestIn);

            // Outgoing data
            Action<WSWelriLorAnsw, string> processRequestOut = ShowAsyncCompletedOut;
            string OutTxt = GetRequestInOut(msg_details_id, "Out");
            WSWelriLor.WSSendDBRequestAsync(OutTxt, processRequestOut);
        }

        /// <summary>
        /// Method			: ParseInOutStreaming
        /// Description		: Parsing taskparams param for streaming data files
        /// </summary>
        private void ParseInOutStreaming(string pars)
        {
            // pars must be non-null; InOutRequest passes at least "". Fields are separated by '!'
            // and each has the form name;value. For example,
            // "StreamingInDataFile;~C:\x\data\msgcenter\f.csv~" becomes "data/msgcenter/f.csv"
            // after the backslashes are replaced, the '~' characters are trimmed and the path is
            // cut at the data/msgcenter/ segment.
            string taskparams = pars;
            string[] vals = taskparams.Split(new char[] { '!' });
            if (taskparams.Contains("StreamingInDataFile"))
            {
                // The first field that contains the name anywhere is taken, so a value that
                // mentions the name can also match.
                var paramInFile = vals.Where(s => s.Contains("StreamingInDataFile")).FirstOrDefault();
                if (!String.IsNullOrEmpty(paramInFile) && taskparams.Contains("StreamingInDataFile"))
                {
                    // The field must contain ';', otherwise index 1 throws. Only the text between
                    // the first and second ';' is used.
                    var inData = paramInFile.Split(new char[] { ';' })[1];
                    if (!String.IsNullOrEmpty(inData))
                    {
                        var inFile = inData.Replace("\\", "/").Replace("\\5C3A", ":").Trim(new char[] { '~' });
                        // A path is shortened to start at the data/msgcenter/ segment when that
                        // segment appears. Otherwise the whole path is kept. ExpandFileClick later
                        // strips the same prefix before downloading.
                        if (inFile.StartsWith(@"data/msgcenter/"))
                        {
                            _inFileStreaming.Add(inFile);
                        }
                        else if (inFile.Contains(@"data/msgcenter/"))
                        {
                            int ind = inFile.IndexOf(@"data/msgcenter/");
                            inFile = inFile.Substring(ind, inFile.Length - ind);
                            _inFileStreaming.Add(inFile);
                        }
                        else
                            _inFileStreaming.Add(inFile);
                    }
                }
            }

            if (taskparams.Contains("StreamingOutDataFile"))
            {
                var paramOutFile = vals.Where(s => s.Contains("StreamingOutDataFile")).FirstOrDefault();
                if (!String.IsNullOrEmpty(paramOutFile) && taskparams.Contains("StreamingOutDataFile"))
                {
                    var OutData = paramOutFile.Split(new char[] { ';' })[1];
                    // The outgoing value may list several files separated by '~'. For example,
                    // "~a/data/msgcenter/x.xml~b.xml~" adds "data/msgcenter/x.xml" and "b.xml",
                    // and the empty pieces are skipped.
                    string[] outDataArr = OutData.Split(new char[] { '~' });
                    foreach (var item in outDataArr)
                    {
                        if (!String.IsNullOrEmpty(item))
                        {
                            var OutFile = item.Replace("\\", "/").Replace("\\5C3A", ":");
                            if (OutFile.StartsWith(@"data/msgcenter/"))
                                _outFileStreaming.Add(OutFile);
                            else if (OutFile.Contains(@"data/msgcenter/"))
                            {
                                int ind = OutFile.IndexOf(@"data/msgcenter/");
                                OutFile = OutFile.Substring(ind, OutFile.Length - ind);
                                _outFileStreaming.Add(OutFile);
                            }
                            else
                                _outFileStreaming.Add(OutFile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Method			: ShowAsyncCompletedIn
        /// Description		: Processing wsSender result incoming data
        /// </summary>
        private void ShowAsyncCompletedIn(WSWelriLorAnsw res, string path)
        {
            // The loader is collapsed before parsing so it disappears on both success and failure.
            // If parsing throws, IncomingMsg stays null, which InOutRequest set, and any streaming
            // files are not rendered either.
            LoaderInVisibility = Visibility.Collapsed;
            HideError();
            if (res.isNegative)
            {
                ShowErrorIn(res.message);
            }
            else
            {
                try
                {
                    String data1 = res.message;
                    // ParsingData joins the text of all message elements. As a side effect it sets
                    // dataToFileIn and InMessageLoaded.
                    InitDocument(ParsingData(data1, "message"), 0);
                }
                catch (Exception e)
                {
                    ShowErrorIn(e.Message);
                }
            }
        }

        /// <summary>
        /// Method			: ShowAsyncCompletedOut
        /// Description		: Processing wsSender result outgoing data
        /// </summary>
        private void ShowAsyncCompletedOut(WSWelriLorAnsw res, string path)
        {
            LoaderOutVisibility = Visibility.Collapsed;
            HideError();
            if (res.isNegative)
            {
                ShowErrorOut(res.message);
            }
            else
            {
                try
                {
                    String data = res.message;

                    // The tag must appear after the first character, which is the case when it
                    // sits inside a root element. In that case the result_message text is shown,
                    // and ParsingData also sets dataToFileOut.
                    if (!string.IsNullOrEmpty(data) && data.IndexOf("<result_message") > 0)
                    {
                        InitDocument(ParsingData(data, "result_message"), 1);
                        OutMessageLoaded = true;
                    }
                    else
                    {
                        // Otherwise the folder listing is shown instead. For example,
                        // {"a.xml","b.xml"} gives "Found 2 outgoing messages:" followed by the two
                        // names, while the {""} placeholder gives "" and leaves OutMessageLoaded
                        // unchanged.
                        if (filesList.Count() > 0 && filesList[0] != "")
                            data = "Found " + filesList.Count() + " outgoing messages:\n" + string.Join("\n", filesList);
                        else
                            data = "";

                        InitDocument(data, 1);

                        if (!string.IsNullOrEmpty(data))
                            OutMessageLoaded = true;
                    }
                }
                catch
                {
                    // Any exception still renders the outgoing document with empty text, so the
                    // streaming file entries appear even when the reply could not be parsed.
                    InitDocument("", 1);
                }
            }
        }

        /// <summary>
        /// Method			: InitDocument
        /// Description		: Initialize docs for incoming data and outgoing data
        /// </summary>
        public void InitDocument(string fileData, int type) {
            // Type 0 builds the incoming document and heading; any other value builds the outgoing
            // one. Empty text with no streaming files yields an empty but non-null document.
            string docText = "";
            if (type == 0) docText = "Incoming trigger:"; else docText = "Outgoing message:";
            BrushConverter bc = new BrushConverter();
            FlowDocument doc = new FlowDocument();
            doc.PagePadding = new Thickness(0, 10, 5, 0);
            doc.FontFamily = new FontFamily("Segoe UI");
            doc.FontSize = 12;
            if (!String.IsNullOrEmpty(fileData))
            {
                Paragraph p1 = new Paragraph(new Run(docText));
                p1.Margin = new Thickness(10, 20, 0, 5);
                p1.FontWeight = FontWeights.Bold;
                p1.TextAlignment = TextAlignment.Left;
                doc.Blocks.Add(p1);
                Paragraph p = new Paragraph();
                p.Margin = new Thickness(20, 0, 0, 5);
                p.TextAlignment = TextAlignment.Left;

                ContextMenu cm_m = new ContextMenu();
                MenuItem mi_m = new MenuItem();
                mi_m.Header = "Copy to clipboard...";
                // The tag has the form "content$$" followed by the text, and copyMessage_Click
                // splits on "$$" to decide what to copy.
                mi_m.Tag = "content$$" + fileData;
                mi_m.Click += new RoutedEventHandler(copyMessage_Click);
                cm_m.Items.Add(mi_m);
                p.ContextMenu = cm_m;

                // Text longer than 300 characters shows its first 300 characters plus "..." and a
                // link whose Tag holds the full text. ExpandClick and CollapseClick then swap
                // between the two forms.
                if (fileData.Length > 300)
                {
                    p.Inlines.Add(fileData.Substring(0, 300) + "..." + Environment.NewLine);
                    Hyperlink helpLink = new Hyperlink();
                    helpLink.Inlines.Add("show full message");
                    helpLink.ToolTip = "Show Full Message";
                    helpLink.Tag = fileData;
                    helpLink.Click += new RoutedEventHandler(ExpandClick);
                    p.Inlines.Add(helpLink);
                }
                else {
                    p.Inlines.Add(fileData);
                }
                doc.Blocks.Add(p);
            }
            if ((_inFileStreaming.Count != 0 && type == 0) || (_outFileStreaming.Count != 0 && type == 1))
            {
                var fileStreaming = type == 0 ? _inFileStreaming : _outFileStreaming;
                
                int i = 1;
                foreach (var file in fileStreaming)
                {
                    Paragraph p1 = new Paragraph(new Run("Streaming data file " + i + ":"));
                    p1.Margin = new Thickness(10, 20, 0, 5);
                    p1.FontWeight = FontWeights.Bold;
                    p1.TextAlignment = TextAlignment.Left;
                    doc.Blocks.Add(p1);
                    Paragraph p = new Paragraph();
                    p.Margin = new Thickness(20, 0, 0, 5);
                    p.TextAlignment = TextAlignment.Left;
                    // The path run ends with a newline. ExpandFileClick reads this run through
                    // PreviousInline and trims it before every cache lookup, so the dictionary
                    // keys never include the newline.
                    p.Inlines.Add(file + Environment.NewLine);

                    ContextMenu cm_m = new ContextMenu();
                    MenuItem mi_m = new MenuItem();
                    mi_m.Header = "Copy to clipboard...";
                    mi_m.Tag = "link$$" + file;
                    mi_m.Click += new RoutedEventHandler(copyMessage_Click);
                    cm_m.Items.Add(mi_m);
                    p.ContextMenu = cm_m;

                    Hyperlink helpLink = new Hyperlink();
                    helpLink.Inlines.Add("show file content");
                    helpLink.ToolTip = "Show File Content";
                    // The link tag is left empty because ExpandFileClick takes the path from the
                    // preceding run, not from the tag.
                    helpLink.Tag = "";
                    helpLink.Click += new RoutedEventHandler(ExpandFileClick);
                    p.Inlines.Add(helpLink);
                    // The paragraph tag "IN" or "OUT" tells ExpandFileClick which cache and which
                    // visibility flag to update.
                    p.Tag = type == 0 ? "IN" : "OUT";
                    doc.Blocks.Add(p);
                    i++;
                }
            }
            if (type == 0)
            {
                IncomingMsg.Document = doc;
            }
            else
            {
                OutgoingMsg.Document = doc;
            }
        }

        /// <summary>
        /// Handles the two tag forms that InitDocument sets. Content that itself contains "$$"
        /// splits into more than two parts, and then nothing is copied.
        /// </summary>
        private void copyMessage_Click(object sender, RoutedEventArgs e) {
            MenuItem mi = sender as MenuItem;
            if(mi != null && mi.Tag is string) {
                string[] tag = (mi.Tag as String).Split(new []{ "$$" }, StringSplitOptions.None);
                if (tag.Length == 2) {
                    if (tag[0].Equals("content"))
                    {
                        Clipboard.SetText(tag[1]);
                    }
                    else if (tag[0].Equals("link"))
                    {
                        string content = "";
                        // A "link" tag copies cached file content, looking in the incoming cache
                        // first and then the outgoing one. A file that has not yet been expanded
                        // copies "NO_DATA".
                        if (_inFileStreamingContent.TryGetValue(tag[1].Trim(), out content) ||
                            _outFileStreamingContent.TryGetValue(tag[1].Trim(), out content)
                            )
                        {
                            Clipboard.SetText(content);
                        }
                        else
                        {
                            Clipboard.SetText("NO_DATA");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method			: ExpandFileClick
        /// Description		: Expand link to file content
        /// </summary>
        private async void ExpandFileClick(object sender, RoutedEventArgs e)
        {
            // The handler is detached at once so that repeated clicks cannot start a second
            // download. The path run is taken from PreviousInline, and the handler returns early
            // if the structure InitDocument built is missing.
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            link.Click -= new RoutedEventHandler(ExpandFileClick);
            Paragraph p = link.Parent as Paragraph;
            if (p == null) return;
            Run prevItem = link.PreviousInline as Run;
            if (prevItem == null) return;
            p.Inlines.Remove(link);
            LoadingScreen loader = new LoadingScreen();
            loader.LoadBoxDescr = "Loading " + prevItem.Text;
            loader.LoaderVisibility = Visibility.Visible;
            // InlineCollection.Add with a UIElement wraps it in an InlineUIContainer, so the
            // loader sits inside the text flow while the download runs.
            p.Inlines.Add(loader);
            string content = "";
            Hyperlink newLink = new Hyperlink(new Run("fold content"));
            newLink.Click += new RoutedEventHandler(CollapseFileClick);
            newLink.Tag = prevItem.Text;
            // The paragraph becomes a fold link, a line break, the path run, a line break and the
            // loader, in that order. The fold link's Tag keeps the untrimmed path text for
            // CollapseFileClick.
            p.Inlines.InsertBefore(prevItem, newLink);
            p.Inlines.InsertAfter(newLink, new LineBreak());
            p.Inlines.InsertAfter(prevItem, new LineBreak());
            try {
                // On a cache hit the out parameter already holds the content, which is why this
                // branch is empty and no download is made.
                if (_inFileStreamingContent.TryGetValue(prevItem.Text.Trim(), out content) ||
                    _outFileStreamingContent.TryGetValue(prevItem.Text.Trim(), out content)
                    )
                {
                }
                else{
                    if (!String.IsNullOrEmpty(prevItem.Text))
                    {
                        // The path is cut to the part after data/msgcenter/. For example,
                        // "x/data/msgcenter/in/f.csv" becomes "in/f.csv", which ReadFileAsync
                        // resolves against the data directory expression.
                        var path = prevItem.Text.Replace("\\", "/");
                        if (path.StartsWith(@"data/msgcenter/"))
                        {
                            path = path.Replace(@"data/msgcenter/", "");
                        }
                        else if (path.Contains(@"data/msgcenter/"))
                        {
                            int ind = path.IndexOf(@"data/msgcenter/") + @"data/msgcenter/".Length;
                            path = path.Substring(ind, path.Length - ind);

                        }
                        
                        // The await resumes on the UI thread, so the inline edits below run on the
                        // dispatcher.
                        content = await ReadFileAsync(path);
                    }
                }
                // The last inline at this point is the loader container, so only the loader is
                // removed. On the exception path the loader stays and shows the error.
                p.Inlines.Remove(p.Inlines.LastInline);
                prevItem.FontWeight = FontWeights.Bold;

                if (!String.IsNullOrEmpty(content))
                {
                    // Content is cached only on first fetch, and ContainsKey keeps Add from
                    // throwing when the same path appears twice. The matching visibility flag then
                    // enables the save menu.
                    if (p.Tag is string && (p.Tag as string).Equals("IN") && !_inFileStreamingContent.ContainsKey(prevItem.Text.Trim()))
                    {
                        _inFileStreamingContent.Add(prevItem.Text.Trim(), content);
                        InStrMessageLoaded = Visibility.Visible;
                    }
                    else if (p.Tag is string && (p.Tag as string).Equals("OUT") && !_outFileStreamingContent.ContainsKey(prevItem.Text.Trim()))
                    {
                        _outFileStreamingContent.Add(prevItem.Text.Trim(), content);
                        OutStrMessageLoaded = Visibility.Visible;
                    }
                    // A "save as" link is placed right after the fold link. Its tag is the trimmed
                    // path that SaveFileClick looks up in the caches.
                    Run run1 = new Run("   ");
                    p.Inlines.InsertAfter(newLink, run1);
                    newLink = new Hyperlink(new Run("save as"));
                    newLink.Click += new RoutedEventHandler(SaveFileClick);
                    newLink.Tag = prevItem.Text.Trim();
                    p.Inlines.InsertAfter(run1, newLink);
                    // At most 100000 characters plus "..." are displayed, while the cache and the
                    // save paths keep the full content.
                    if (content.Length > 100000)
                    {
                        p.Inlines.Add(new Run(content.Substring(0, 100000) + "..."));
                    }
                    else
                    {
                        p.Inlines.Add(new Run(content));
                    }
                }
                else
                {
                    // Empty content is neither cached nor given a save link, so copy and save
                    // return "NO_DATA" or do nothing for this path.
                    p.Inlines.Add(new Run("NO_DATA"));
                }
                
            }
            catch (Exception ex)
            {
                // Download errors whose message starts with this prefix are reworded for the user;
                // any other error text is shown as it is.
                if (ex.Message.StartsWith("Error making a copy of file"))
                    loader.ErrorBoxDescr = "File does not exist on the server. Probably the file was purged.";
                else
                    loader.ErrorBoxDescr = ex.Message;
                loader.ErrorBoxVisibility = Visibility.Visible;
                loader.LoaderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Method			: ShowAsyncCompletedS
        /// Description		: Processing wsSender result
        /// </summary>
        private void ShowAsyncCompletedS(WSWelriLorAnsw res, string path)
        {
            // Only a failure whose text contains this phrase produces a message box. Other
            // negative replies cause no UI change.
            if (res.isNegative)
            {
                if (res.message.Contains("No stream with name 'ExecuteDBRequest' exists"))
                {
                    MessageBox.Show("Cant't show EagleAccounting details. Not supported by this environment.",
                        "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                try
                {
                    String data = res.message;
                }
                catch (Exception e)
                {
                    Utils.ReportException(e);
                }
            }
        }

        /// <summary>
        /// Method			: getTaskParamsByCorrIdAsync
        /// Description		: make async request whoth callback for (SQL) acquiring orchestration details with given correlation ID
        /// </summary>
        private Task<String> GetTaskParamsByCorrIdAsync(string corrid)
        {
            // A TaskCompletionSource lets the blocking server call run on a pool thread while
            // InOutRequest awaits it. A negative reply or an exception faults the task, and
            // InOutRequest catches that and continues with "".
            var tcs = new TaskCompletionSource<String>();
            Task.Run(() =>
            {
                String pars = "";
                try
                {
                    //1 create XML query 
                    string cmd = GetOrchestrationRequest(corrid);

                    // Result blocks this pool thread until the reply arrives; the UI thread is not
                    // blocked.
                    Task<WSWelriLorAnsw> wsRes = WSWelriLor.WSSendDBRequest(cmd, vstrProtocol: "");

                    //прочтем результат ответных параметров
                    var mess = wsRes.Result.message;
                    if (wsRes.Result.isNegative)
                        tcs.SetException(new Exception(mess));
                    else
                    {
                        //3 парсим значения taskParams 
                        string[] vals = mess.Split(':');

                        //4 поискать значение ORCH_STATE_CLOB
                        if (vals.Contains("ORCH_STATE_CLOB"))
                        {
                            //5 взять следующее значение 
                            var VV = vals.ToList();
                            var ind = VV.IndexOf("ORCH_STATE_CLOB");
                            // When the tag is the last token, ind + 1 is out of range, and the
                            // catch faults the task.
                            var taskparams = VV[ind + 1];
                            taskparams = taskparams.Replace(@"\3A", ":");

                            //6 распарсить строку taskparams
                            List<string> ls2 = taskparams.Split(':').ToList();

                            //7 найти taskParams
                            if (ls2.Contains("TaskParams"))
                            {
                                var ind2 = ls2.IndexOf("TaskParams");
                                pars = ls2[ind2 + 1];
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    tcs.SetException(exc);
                }

                // If either tag is missing, pars stays "" and the task completes with an empty
                // string.
                tcs.SetResult(pars);
            });
            return tcs.Task;
        }
        /// <summary>
        /// Method			: ReadFileAsync
        /// Description		: make async request for reading file whith callback
        /// </summary>
        private Task<String> ReadFileAsync(string path)
        {
            // Follows the same TaskCompletionSource pattern as GetTaskParamsByCorrIdAsync. The
            // downloaded reply is Base64 text, which is decoded, unzipped with Utils.UnzipToBytes
            // and read as UTF-8.
            var tcs = new TaskCompletionSource<String>();
            Task.Run(() =>
            {
                string txt = "";
                try
                {
                    // The path is relative to the data directory expression given as the second
                    // argument. The numeric argument is passed through unchanged.
                    Task<SolmeNex.DataExchange.WSWelriLorAnsw> wsRes = WSWelriLor.WSDownloadFile(path, "EXPR#GetDataDir()", 600000, "");

                    if (wsRes.Result.isNegative)
                        tcs.SetException(new Exception(wsRes.Result.message));
                    else
                    {
                        //прочтем результат ответных параметров
                        var mess = wsRes.Result.message;

                        var bytes = Convert.FromBase64String(mess);
                        var unpacked = Utils.UnzipToBytes(bytes);
                        txt = Encoding.UTF8.GetString(unpacked);
                    }
                }
                catch (Exception exc)
                {
                    tcs.SetException(exc);
                }

                tcs.SetResult(txt);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Method			: CollapseFileClick
        /// Description		: Processing click on link to hide file content
        /// </summary>
        private void CollapseFileClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds the paragraph as the path run followed by a "show file content" link,
            // matching what InitDocument produced. Content stays cached, so expanding again skips
            // the download. Clearing only Inlines keeps the paragraph's Tag and context menu.
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            link.Click -= new RoutedEventHandler(CollapseFileClick);
            Paragraph p = link.Parent as Paragraph;
            if (p != null)
            {
                p.Inlines.Clear();
                Hyperlink helpLink = new Hyperlink(new Run("show file content"));
                helpLink.Click += new RoutedEventHandler(ExpandFileClick);
                helpLink.Tag = link.Tag;
                // link.Tag still holds the untrimmed path with its newline, so the rebuilt run
                // keeps the line break before the link.
                p.Inlines.Add(new Run(link.Tag as string));
                p.Inlines.Add(helpLink);
            }
        }

        /// <summary>
        /// Method			: SaveFileClick
        /// Description		: Save link to file content
        /// </summary>
        private void SaveFileClick(object sender, RoutedEventArgs e)
        {
            // Saves cached content only; a name not in either cache does nothing. The dialog
            // filter comes from the file's own extension, while DefaultExt comes from the stream
            // format.
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            var name = link.Tag as string;
            var fileData = "";
            if (!String.IsNullOrEmpty(name) && 
                (_inFileStreamingContent.TryGetValue(name.Trim(), out fileData) ||
                _outFileStreamingContent.TryGetValue(name.Trim(), out fileData)))
            {
                var ext = GetFormatFile();

                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                string file = null;
                // For example, "data/msgcenter/f.csv" gives the default name "f.csv" and the
                // filter "File(*.csv) | *.csv".
                dlg.FileName = System.IO.Path.GetFileName(name.Trim());
                var fileExt = System.IO.Path.GetExtension(name.Trim());
                dlg.Filter = "File(*" + fileExt + ") | *" + fileExt;
                dlg.DefaultExt = ext.Replace(".", "");

                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    file = dlg.FileName;
                    // StreamWriter with a path writes UTF-8 and replaces any existing file.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
                    {
                        sw.Write(fileData);
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Method			: SaveStrFile
        /// Description		: Save file content
        /// </summary>
        private void SaveStrFile(string name)
        {
            // Does the same as SaveFileClick but takes the cache key directly, from the
            // DataContext of the menu handlers below.
            var fileData = "";
            if (!String.IsNullOrEmpty(name) &&
                (_inFileStreamingContent.TryGetValue(name.Trim(), out fileData) ||
                _outFileStreamingContent.TryGetValue(name.Trim(), out fileData)))
            {
                var ext = GetFormatFile();

                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                string file = null;
                dlg.FileName = System.IO.Path.GetFileName(name.Trim());
                var fileExt = System.IO.Path.GetExtension(name.Trim());
                dlg.Filter = "File(*" + fileExt + ") | *" + fileExt;
                dlg.DefaultExt = ext.Replace(".", "");

                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    file = dlg.FileName;
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
                    {
                        sw.Write(fileData);
                        sw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Method			: ExpandClick
        /// Description		: Selectable last link for showing all textblock with document view
        /// </summary>
        private void ExpandClick(object sender, RoutedEventArgs e)
        {
            // The paragraph starts as the truncated run followed by this link. It becomes a "fold
            // message" link followed by the full text from link.Tag, and the fold link's Tag keeps
            // the truncated text so CollapseClick can restore it.
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            link.Click -= new RoutedEventHandler(ExpandClick);
            Paragraph p = link.Parent as Paragraph;
            if (p == null) return;
            Run prevItem = link.PreviousInline as Run;
            if (prevItem == null) return;
            Hyperlink helpLink = new Hyperlink(new Run("fold message" + Environment.NewLine));
            helpLink.Click += new RoutedEventHandler(CollapseClick);
            helpLink.Tag = prevItem.Text;
            p.Inlines.Remove(prevItem);
            p.Inlines.Remove(link);
            p.Inlines.Add(helpLink);
            p.Inlines.Add(new Run(link.Tag as string));
        }

        /// <summary>
        /// Method			: CollapseClick
        /// Description		: Processing click on link to hide textblock with document view
        /// </summary>
        private void CollapseClick(object sender, RoutedEventArgs e)
        {
            // The reverse of ExpandClick: the full-text run after the link is replaced by the
            // truncated text held in link.Tag, followed by a new "show full message" link whose
            // Tag holds the full text.
            Hyperlink link = sender as Hyperlink;
            if (link == null) return;
            link.Click -= new RoutedEventHandler(CollapseClick);
            Paragraph p = link.Parent as Paragraph;
            if (p == null) return;
            Run nextItem = link.NextInline as Run;
            if (nextItem == null) return;
            Hyperlink helpLink = new Hyperlink(new Run("show full message"));
            helpLink.Click += new RoutedEventHandler(ExpandClick);
            helpLink.Tag = nextItem.Text;
            p.Inlines.Remove(nextItem);
            p.Inlines.Remove(link);
            p.Inlines.Add(new Run(link.Tag as string));
            p.Inlines.Add(helpLink);
        }

        /// <summary>
        /// Method			: ParsingData
        /// Description		: Parse data for show data in incoming/outgoing textboxes
        /// </summary>
        private string ParsingData(string data, String descendants)
        {
            // XDocument.Parse throws on malformed input, and both callers catch the exception.
            // Value returns text that has already been unescaped once.
            XDocument mGrid = XDocument.Parse(data);

            String result = "";

            // The text of every matching element is concatenated in document order without
            // separators.
            foreach (var row in mGrid.Descendants(descendants))
                result += row.Value;
            
            // This undoes a second level of escaping. For example, "&amp;lt;a&amp;gt;" in the XML
            // gives the Value "&lt;a&gt;", which is shown as "<a>".
            result = result.Replace("&lt;", "<").Replace("&gt;", ">");

            // The saved text comes from the first element only and skips the replacement above, so
            // it can differ from the shown text when there are several elements or doubly escaped
            // markup.
            if (descendants.Equals("result_message"))
            {
                XElement result_message = mGrid.Descendants("result_message").FirstOrDefault();
                if (result_message != null)
                {
                    dataToFileOut = result_message.Value;
                    OutMessageLoaded = true;
                }
            }
            else if (descendants.Equals("message"))
            {
                XElement message = mGrid.Descendants("message").FirstOrDefault();
                if (message != null)
                {
                    dataToFileIn = message.Value;
                    InMessageLoaded = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Method			: ShowAsyncCompleted
        /// Description		: check time of request if multi async request and processing wsSender result table with message details
        /// </summary>
        private string statusLogMessageTemp = "";
        /// <summary>
        /// Pairs the replies to the two log requests. The first successful reply is stored, and
        /// when the second arrives the reply with the longer status_message section is parsed. Only
        /// the success branches clear statusLogMessageTemp.
        /// </summary>
        private void ShowAsyncCompleted(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                HideError();
                LoaderVisibility = Visibility.Collapsed;
                ShowError(res.message);
            }
            else
            {
                // An empty first reply stores "", so the next reply is treated as the first one
                // again.
                if (String.IsNullOrEmpty(statusLogMessageTemp))
                {
                    statusLogMessageTemp = res.message;
                    return;
                }
                else if (!String.IsNullOrEmpty(res.message) && !String.IsNullOrEmpty(statusLogMessageTemp))
                {
                    var str = "";
                    
                    var i1 = res.message.IndexOf("<status_message>");
                    var i2 = res.message.IndexOf("</status_message>");
                    var j1 = statusLogMessageTemp.IndexOf("<status_message>");
                    var j2 = statusLogMessageTemp.IndexOf("</status_message>");

                    // If either reply lacks the tags, the other one is used. Each section length
                    // counts from the opening tag up to the closing tag.
                    if (i1 == -1 || i2 == -1)
                    {
                        str = statusLogMessageTemp;
                    }
                    else if (j1 == -1 || j2 == -1)
                    {
                        str = res.message;
                    }
                    else
                    {
                    var res1 = res.message.Substring(i1, i2 - i1);
                    var res2 = statusLogMessageTemp.Substring(j1, j2 - j1);
                        // For example, sections of 120 and 80 characters pick the 120-character
                        // reply. On equal lengths the stored reply wins.
                        if (res1.Length > res2.Length)
                            str = res.message;
                        else
                            str = statusLogMessageTemp;
                    }
                    statusLogMessageTemp = "";
                    HideError();
                    LoaderVisibility = Visibility.Collapsed;
                    try
                    {
                        ParseData(str);
                    }
                    catch (Exception exc)
                    {
                        ShowError(exc.Message);
                    }

                }
                else
                {
                    statusLogMessageTemp = "";
                    ShowError("Empty Message");
                }
            }
        }
        /// <summary>
        /// Method			: ShowAsyncCompletedOutFiles
        /// Description		: Processing wsSender result table with message details
        /// </summary>
        private void ShowAsyncCompletedOutFiles(WSWelriLorAnsw res, string path)
        {
            // Replies are accepted only when their path matches the last request sent. An empty
            // reply collapses the whole control, not just the grid.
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
                    if (String.IsNullOrEmpty(res.message))
                        Visibility = Visibility.Collapsed;
                    else
                    {
                        var data = res.message;

                        if (data != "")
                            ParseData(data);
                    }
                }
                catch (Exception exc)
                {
                    ShowError(exc.Message);
                }
            }
        }

        /// <summary>
        /// Method			: ParseData 
        /// Description		: Parse mess details result and fill data grid
        /// </summary>
        private void ParseData(string data)
        {
            // The grid is cleared first, so a parse exception leaves it empty; the callers catch
            // the exception and show it with ShowError.
            outMsgItems.Clear();
            // Parse Xml data 
            XDocument mGrid = XDocument.Parse(data);
            if (mGrid.Root != null)
            {
                IEnumerable<XElement> rows = mGrid.Root.Descendants("row");
                foreach (var row in rows)
                {
                    OutMsgDetailsGridItem mgi = new OutMsgDetailsGridItem();
                    IEnumerable<XNode> nodes = row.Nodes().OfType<XElement>();
                    foreach (var node in nodes)
                    {
                        string name = ((XElement)node).Name.LocalName;
                        // record_id must be an integer, otherwise Int32.Parse throws and the whole
                        // parse stops.
                        if (name == "record_id") { mgi.record_id = Int32.Parse(((XElement)node).Value); }
                        else if (name == "status")
                            mgi.status = ((XElement)node).Value;
                        else if (name == "occurance_time")
                        {
                            //ts
                            if (timeOffset != null)
                            {
                                var ots = DateTime.Parse(((XElement)node).Value);
                                // Adds the hours and minutes of timeOffset and formats the time to
                                // milliseconds. For example, 10:15:00 with an offset of 02:30
                                // becomes 12:45:00.000.
                                ots = ots.AddHours(timeOffset.Hours);
                                ots = ots.AddMinutes(timeOffset.Minutes);
                                mgi.occurance_time = ots.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            }
                            else
                                mgi.occurance_time = ((XElement)node).Value;
                        }
                        else if (name == "status_message")
                            mgi.status_message = ((XElement)node).Value;
                    }
                    outMsgItems.Add(mgi);

                }
            }
            // After sorting by record_id, the last index is selected, which raises
            // outMsgGrid_SelectionChanged and loads that record's log.
            outMsgGrid.Sort(new SortDescription("record_id", ListSortDirection.Ascending));
            if (outMsgItems.Count > 0) outMsgGrid.SelectedIndex = outMsgItems.Count - 1;
        }
        
        /// <summary>
        /// Processing change selection event
        /// </summary>
        private void outMsgGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // status_message holds an XML log document, which ParseLogData turns into the log grid
            // and the raw text.
            if (outMsgGrid.SelectedItem != null)
            {
                OutMsgDetailsGridItem selItem = outMsgGrid.SelectedItem as OutMsgDetailsGridItem;
                if (selItem != null)
                    ParseLogData(selItem.status_message);
            }
        }

        /// <summary>
        /// Method			: ParseLogData
        /// Description		: Parse mess details data and fill log data grid
        /// </summary>
        private void ParseLogData(string data)
        {
            // clear collection
            logItems.Clear();

            // An empty status message leaves both the log grid and the raw text from the previous
            // record. Only the collection was cleared above.
            if (String.IsNullOrEmpty(data))
            {
                return;
            }
            var sb = new StringBuilder();

            XDocument mGrid = null;
            // Parse Xml data 
            XmlReaderSettings settings = new XmlReaderSettings();
            // With character checking off, characters that are not valid in XML text are read
            // instead of making the load throw.
            settings.CheckCharacters = false;
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(data), settings))
            {
                reader.MoveToContent();
                mGrid = XDocument.Load(reader);
            }
            if (mGrid.Root != null)
            {
                int i = 0;
                // Each error element becomes one log row, whatever its depth under the root.
                IEnumerable<XElement> rows = mGrid.Root.Descendants("error");
                foreach (var row in rows)
                {
                    i++;
                    LogGridItem mgi = new LogGridItem();
                    IEnumerable<XNode> nodes = row.Nodes().OfType<XElement>();
                    foreach (var node in nodes)
                    {
                        string name = ((XElement)node).Name.LocalName;
                        if (name == "severity")
                        {
                            mgi.severity = ((XElement)node).Value;
                            // Severity is matched exactly. "Error" is shown in red, "Warning" in
                            // goldenrod, and any other value in black.
                            if (mgi.severity.ToString() == "Error")
                            {
                                mgi.brush = Brushes.Red;
                            }
                            else if (mgi.severity.ToString() == "Warning")
                                mgi.brush = Brushes.Goldenrod;
                            else
                                mgi.brush = Brushes.Black;

                        }
                        else if (name == "task")
                            mgi.task = ((XElement)node).Value;
                        else if (name == "code")
                            mgi.code = ((XElement)node).Value;
                        else if (name == "message")
                        {
                            mgi.message_full = ((XElement)node).Value;
                            if (string.IsNullOrEmpty(mgi.message_full))
                                mgi.message_full = "";
                            // The grid shows only the first line, capped at 256 characters, while
                            // message_full keeps the whole text for the preview. For example,
                            // "Timeout\nat step 3" shows "Timeout".
                            mgi.message = mgi.message_full;
                            if (mgi.message.IndexOf('\n') > -1)
                                mgi.message = mgi.message.Substring(0, mgi.message.IndexOf('\n')).Trim('\n');
                            if (mgi.message.Length > 256)
                                mgi.message = mgi.message.Substring(0, 256);
                        }
                        else if (name == "action")
                            mgi.action = ((XElement)node).Value;
                        else if (name == "localtime")
                        {
                            // ts
                            if (timeOffset != null)
                            {
                                var ots = DateTime.Parse(((XElement)node).Value);
                                ots = ots.AddHours(timeOffset.Hours);
                                ots = ots.AddMinutes(timeOffset.Minutes);
                                mgi.localtime = ots.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            }
                            else
                                mgi.localtime = ((XElement)node).Value;
                        }
                        else if (name == "location")
                        {
                            // The first child element gives the file and the last gives the line
                            // number. With only one child, both come from the same element.
                            string file = (node as XElement).FirstNode == null ? "" : (((node as XElement).FirstNode as XElement).Value);
                            string number = (node as XElement).LastNode == null ? "" : (((node as XElement).LastNode as XElement).Value);
                            mgi.location = file;
                            mgi.location_line = number;
                        }
                    }
                    logItems.Add(mgi);
                    // Each row adds its ToString line to the raw text; the last row's line gets
                    // trailing spaces appended.
                    if (i == rows.Count())
                        sb.AppendLine(mgi.ToString() + "                          ");
                    else
                        sb.AppendLine(mgi.ToString());
                }

            }
            // Clearing the search box raises SearchBox_TextChanged when it held text, which drops
            // old highlights and positions before the raw text changes.
            SearchBox.Text = "";
            rawLog.ScrollToHome();
            rawLog.Text = sb.ToString();
            if (logItems.Count > 0) logItemsGrid.SelectedIndex = 0;
        }

        /// <summary>
        /// Processing change selection event for log grid
        /// </summary>
        private void logItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview shows the full message. The location panel appears only when the row has
            // a location, shown as file(line).
            previewLog.Text = "";
            if (logItemsGrid.SelectedItem != null)
            {
                LogGridItem selItem = logItemsGrid.SelectedItem as LogGridItem;
                if (selItem != null)
                    previewLog.Text = selItem.message_full;
                if (!String.IsNullOrEmpty(selItem.location)){
                    locationLog.Text = selItem.location + "(" + selItem.location_line + ")";
                    LocationGridDetail.Visibility = Visibility.Visible;
                } else { 
                    LocationGridDetail.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Switching RAW-Grid view
        /// </summary>
        private void RAWLog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The label text doubles as the state: "RAW View" means the grid is showing, and a
            // click switches to the raw text and relabels the control.
            if (RAWLog.Text == "RAW View")
            {
                RAWLog.Text = "Grid View";
                RawlogGrid.Visibility = Visibility.Visible;
            }
            else
            {
                RAWLog.Text = "RAW View";
                RawlogGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Method			: SaveToFile
        /// Description		: Save incoming or outgoing data to file
        /// </summary>
        public void SaveToFile(string InOrOutFile)
        {
            // The filter label comes from the extension, with ".tv" shown as TAGVALUE. For
            // example, ".csv" gives "CSV file|*.csv".
            var ext = GetFormatFile();
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            string file = null;
            dlg.FileName = InOrOutFile;
            dlg.Filter = String.Format((ext == ".tv" ? "tagvalue" : ext.Replace(".", "")).ToUpper() + " file" + "|*" + ext);
            dlg.DefaultExt = ext.Replace(".", "");

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                file = dlg.FileName;
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
                {
                    // The tab decides what is written, dataToFileIn on the first tab and
                    // dataToFileOut otherwise. InOrOutFile only sets the default file name.
                    if (tabControl.SelectedIndex == 0)
                        sw.Write(dataToFileIn);
                    else
                    {
                        sw.Write(dataToFileOut);
                    }
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Method			: GetFormatFile
        /// Description		: Get format file by stream data format
        /// </summary>
        private string GetFormatFile()
        {
            // The match ignores case. For example, "TagValue" gives ".tv", and any unknown format
            // gives ".txt".
            string result = "";
            switch (formatStream.ToLower()){
                case "csv":
                    result = ".csv";
                    break;
                case "xml":
                    result = ".xml";
                    break;
                case "tagvalue":
                    result = ".tv";
                    break;
                default:
                    result = ".txt";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Method			: GetOutgoingMsgFromFolder
        /// Description		: Get outgoing message data from folder
        /// </summary>
        private String GetOutgoingMsgFromFolder(String path, String fileName)
        {
            // Reads synchronously on the calling thread and uses only the first returned entry. A
            // failure returns "Error: " plus the message, and that text becomes the saved content.
            string fileContent = "";
            if (string.IsNullOrEmpty(fileName)) return "";
            // Getting file from folder
            FileManager file_mgr = new FileManager();
            file_mgr.CustomErrorPopupOwner = Utils.SubActiveWindow;
            try
            {
                // Read file content
                var fl = file_mgr.ReadByList(new List<FileManager.FileInfo>()
                                { new FileManager.FileInfo() { FileFolder = path, FileName = fileName } },
                                    FileManager.ProcessMode.AUTO, true);
                var th = fl[0];
                fileContent = th.FileData;

            }
            catch (Exception exc)
            {
                fileContent = "Error: " + exc.Message;
            }

            return fileContent;
        }

        /// <summary>
        /// Method			: GetFilesFromOutgoingFolder
        /// Description		: Get Files list from out folder
        /// </summary>
        private Task<string[]> GetFilesFromOutgoingFolder(String fileFilder, String path)
        {
            // Lists the folder on a pool thread. The result always has at least one element: when
            // the listing is missing, filters to nothing or throws, the task completes with {""}.
            var tcs = new TaskCompletionSource<string[]>();
            Task.Run(() =>
            {
                var fl = "";
                string[] list = null;
                try
                {
                    FileManager file_mgr = new FileManager();
                    file_mgr.CustomErrorPopupOwner = Utils.SubActiveWindow;
                    fl = file_mgr.GetListFiles(path, true, fileFilder);
                    if (fl != null)
                    {

                        // With a correlation id, a line is kept only when the id appears after its
                        // first character. For example, "a_C1.xml\nb.xml" with id C1 keeps
                        // "a_C1.xml".
                        if (String.IsNullOrEmpty(corrId))
                            list = fl.Split('\n');
                        else
                            list = fl.Split('\n').Where(x => x.IndexOf(corrId) > 0).ToArray();
                        if (list.Count() == 0)
                            tcs.SetResult(new string[] { "" });
                        else
                        {
                            tcs.SetResult(list);
                        }
                    }
                    else
                        tcs.SetResult(new string[] { "" });
                }
                catch
                {
                    list = new string[] { "" };
                    tcs.TrySetResult(list);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Method			: Image_MouseLeftButtonDown
        /// Description		: Save message or file as
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The save button follows the selected tab and does nothing until that tab's document
            // has been built.
            if (tabControl.SelectedIndex == 0)
            {
                if (IncomingMsg.Document != null)
                    SaveToFile("Incoming_default_message");
            }
            else
            {
                if (OutgoingMsg.Document != null)
                    SaveToFile("Outgoing_default_message");
            }
        }

        /// <summary>
        /// Method			: GetFilesFromFolder
        /// Description		: Get files from msgcenter folder
        /// </summary>
        private async void GetFilesFromFolder()
        {
            // Getting files from folder
            String pathToFolder = mcData_fileFolder + pathToOutgoing;
            // The {""} placeholder means no files, which is reported as an exception. Several
            // files open the SaveDialog in a borderless, transparent modal window.
            if (filesList.Count() > 0 && filesList[0] != "")
            {
                if (filesList.Count() > 1)
                {
                    SaveDialog sd = new SaveDialog(pathToOutgoing, mcData_fileFolder, filesList);
                    Window w = new Window()
                    {
                        Owner = Utils.ActiveWindow,
                        Title = "Select files to save on local drive",
                        Height = 300,
                        Width = 700,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Background = Brushes.Transparent,
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    w.Content = sd;
                    w.Owner = SolmeNex.Core.Utils.ActiveWindow;
                    w.ShowDialog();
                }
                else if (filesList.Count() == 1)
                {
                    // A single file is read into dataToFileOut, so that SaveToFile writes it when
                    // the outgoing tab is selected.
                    dataToFileOut = GetOutgoingMsgFromFolder(mcData_fileFolder, pathToOutgoing + filesList[0]);
                    try
                    {
                        // The default name is the part before the first '.'. For example,
                        // "out_C1.xml" gives "out_C1". A name without a '.' makes Substring throw
                        // and falls back to "Default_message".
                        string file = filesList[0].Substring(0, filesList[0].IndexOf("."));
                        SaveToFile(file);
                    }
                    catch
                    {
                        SaveToFile("Default_message");
                    }
                }
            }
            else
                SolmeNex.Core.Utils.ReportException(new Exception("Files or path to outgoing folder was not found!"));
        }

        /// <summary>
        /// Method			: SearchBox_TextChanged
        /// Description		: Processing serach change
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var rawLog1 = rawLog;
                TextBlock MatchBlock = matchBlock;
                var text = sender as TextBox;
                // Any edit restarts match navigation, so the next Next click goes to the first
                // match.
                currentPos = -1;
                // Under 3 characters, highlights, the match count and positions are cleared, and
                // no search runs.
                if (text != null && text.Text.Length < 3)
                {
                    if (rawLog1 != null)
                    {
                        rawLog1.Decorations.Clear();
                        rawLog1.InvalidateVisual();
                    }
                    positions = null;
                    if (MatchBlock != null) MatchBlock.Text = "";
                    return;
                }

                // The first search replaces all decorations with one case-insensitive yellow
                // highlight of the search text.
                if (text != null &&
                    rawLog1 != null &&
                    !rawLog1.Decorations.Any(x => x is StringDecoration) &&
                    !string.IsNullOrEmpty(text.Text))
                {
                    var sd = new StringDecoration();
                    sd.DecorationType = EDecorationType.Foreground;
                    sd.String = text.Text;
                    sd.StringComparison = StringComparison.CurrentCultureIgnoreCase;
                    sd.Brush = Brushes.Yellow;
                    rawLog1.Decorations.Clear();
                    rawLog1.Decorations.Add(sd);
                    rawLog1.InvalidateVisual();
                }
                else if (text != null && !String.IsNullOrEmpty(text.Text))
                {
                    // Later edits update the existing highlight text and remove the current-match
                    // marker, so the marker never points at an old position. ToList lets the loop
                    // remove items from Decorations.
                    if (rawLog1 != null)
                    {
                        foreach (var item in rawLog1.Decorations.ToList())
                        {
                            if (item is StringDecoration)
                            {
                                (item as StringDecoration).String = text.Text;
                                rawLog1.InvalidateVisual();
                                positions = null;
                            }
                            else if (item is ExplicitDecoration)
                            {
                                rawLog1.Decorations.Remove(item);
                                rawLog1.InvalidateVisual();
                            }
                        }
                    }
                }
                if (rawLog1 != null)
                    if (text != null) positions = GetPositions(rawLog1.Text, text.Text);

                if (positions != null && positions.Count > 0)
                {
                    if (MatchBlock != null) MatchBlock.Text = @"Matches: " + positions.Count;
                }
                else
                {
                    if (MatchBlock != null) MatchBlock.Text = "";
                }
            }
            catch (Exception exc)
            {
                Utils.ReportException(exc);
            }
        }

        /// <summary>
        /// Method			: btnPrev_Click
        /// Description		: Processing previous match
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Prev requires at least one character. It adds a single gray ExplicitDecoration as
            // the current-match marker when none exists and computes positions lazily.
            try
            {
                var rawLog1 = rawLog;
                TextBox Search = SearchBox;
                if (Search != null && Search.Text.Length < 1) return;
                if (rawLog1 != null && !rawLog1.Decorations.Any(x => x is ExplicitDecoration))
                {
                    var ed = new ExplicitDecoration();
                    ed.DecorationType = EDecorationType.Foreground;
                    ed.Brush = Brushes.Gray;
                    rawLog1.Decorations.Add(ed);
                }

                if (positions == null)
                {
                    if (rawLog1 != null)
                        if (Search != null) positions = GetPositions(rawLog1.Text, Search.Text);
                }

                if (positions != null && positions.Count == 0)
                {
                    return;
                }

                // Moving back wraps around. From the initial -1 with 3 matches, currentPos goes to
                // -2 and then to the last index, 2.
                currentPos--;
                if (currentPos < 0)
                {
                    if (positions != null) currentPos = positions.Count - 1;
                }
                if (rawLog1 != null)
                {
                    foreach (var item in rawLog1.Decorations)
                    {
                        if (item is ExplicitDecoration)
                        {
                            if (positions != null)
                            {
                                (item as ExplicitDecoration).Start = positions[currentPos];
                                rawLog1.CaretIndex = positions[currentPos];
                            }
                            if (Search != null) (item as ExplicitDecoration).Length = Search.Text.Length;

                            rawLog1.InvalidateVisual();
                        }

                    }
                    if (positions != null)
                    {
                        var line = rawLog1.GetLineIndexFromCharacterIndex(positions[currentPos]);
                        rawLog1.ScrollToLine(line);
                    }

                    if (positions != null)
                    {
                        var r = rawLog1.GetRectFromCharacterIndex(positions[currentPos]);
                        if (Search != null)
                        {
                            var r1 = rawLog1.GetRectFromCharacterIndex(positions[currentPos] + Search.Text.Length);
                            // Centres the match horizontally. For a match from x 900 to 960 in a
                            // 400-wide viewport at offset 0, the new offset is (900 + 960 - 400) /
                            // 2 + 0 = 730, which puts the match midpoint at the viewport centre.
                            var offset = (r.Left + r1.Right - rawLog1.ViewportWidth) / 2 + rawLog1.HorizontalOffset;
                        rawLog1.ScrollToHorizontalOffset(offset);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.ReportException(exc);
            }
        }

        /// <summary>
        /// Method			: btnNext_Click
        /// Description		: Processing next match
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors btnPrev_Click but moves forward, adding the same gray marker when none
            // exists.
            try
            {
                var rawLog1 = rawLog;
                TextBox Search = SearchBox;
                if (Search != null && Search.Text.Length < 1) return;
                if (rawLog1 != null && !rawLog1.Decorations.Any(x => x is ExplicitDecoration))
                {
                    var ed = new ExplicitDecoration();
                    ed.DecorationType = EDecorationType.Foreground;
                    ed.Brush = Brushes.Gray;
                    rawLog1.Decorations.Add(ed);
                }

                if (positions == null)
                {
                    if (rawLog1 != null)
                        if (Search != null) positions = GetPositions(rawLog1.Text, Search.Text);
                }

                if (positions != null && positions.Count == 0)
                {
                    return;
                }
                // Moving forward wraps around. From -1 it goes to 0, and with 3 matches, index 2
                // goes to 3 and wraps to 0.
                currentPos++;
                if (positions != null && currentPos >= positions.Count)
                {
                    currentPos = 0;
                }
                if (rawLog1 != null)
                {
                    foreach (var item in rawLog1.Decorations)
                    {
                        if (item is ExplicitDecoration)
                        {
                            if (currentPos >= 0)
                            {
                                if (positions != null)
                                {
                                    (item as ExplicitDecoration).Start = positions[currentPos];
                                    rawLog1.CaretIndex = positions[currentPos];
                                }
                                if (Search != null) (item as ExplicitDecoration).Length = Search.Text.Length;
                                rawLog1.InvalidateVisual();
                            }
                        }
                    }
                    if (positions != null)
                    {
                        var line = rawLog1.GetLineIndexFromCharacterIndex(positions[currentPos]);
                        rawLog1.ScrollToLine(line);
                    }

                    if (positions != null)
                    {
                        var r = rawLog1.GetRectFromCharacterIndex(positions[currentPos]);
                        if (Search != null)
                        {
                            var r1 = rawLog1.GetRectFromCharacterIndex(positions[currentPos] + Search.Text.Length);
                            // Uses the same centring as btnPrev_Click, with the match midpoint
                            // moved to the middle of the viewport.
                            var offset = (r.Left + r1.Right - rawLog1.ViewportWidth) / 2 + rawLog1.HorizontalOffset;
                        rawLog1.ScrollToHorizontalOffset(offset);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.ReportException(exc);
            }
        }

        /// <summary>
        /// Method			: GetPositions
        /// Description		: Get match string positions from raw log data
        /// </summary>
        public List<int> GetPositions(string source, string searchString)
        {
            // Finds non-overlapping, case-insensitive matches from index 0. For example, "aaaa"
            // with "aa" gives 0 and 2. An empty search string would never advance, so callers pass
            // only text of length 1 or more.
            List<int> lst = new List<int>();
            int lenSearchString = searchString.Length;
            int startIndex = -lenSearchString;
            while (true)
            {
                startIndex = source.ToLower().IndexOf(searchString.ToLower(), startIndex + lenSearchString);
                if (startIndex == -1)
                {
                    break;
                }
                lst.Add(startIndex);
            }
            return lst;
        }

        /// <summary>
        /// Null means the positions have not been computed for the current search text. Text edits
        /// reset it and the navigation buttons fill it lazily.
        /// </summary>
        private List<int> positions;

        /// <summary>
        /// Index into positions of the current match; -1 before the first navigation after an edit.
        /// </summary>
        private int currentPos = -1;

        /// <summary>
        /// Handlers OpenClick for in/out default message and multiple outgoing messages
        /// </summary>

        private void MenuItem_Click_In(object sender, RoutedEventArgs e)
        {
            // Saves the incoming text once its document exists; SaveToFile picks the content by
            // the selected tab.
            if (IncomingMsg.Document != null)
                SaveToFile("Incoming_default_message");
        }
        private void MenuItem_Click_Out(object sender, RoutedEventArgs e)
        {
            // When a result_message was received, dataToFileOut is saved directly. Otherwise, when
            // the folder listing was shown, GetFilesFromFolder saves the listed files.
            if (dataToFileOut != null) {
                if (OutgoingMsg.Document != null)
                    SaveToFile("Outgoing_default_message");
            } else if(OutMessageLoaded) { 
                GetFilesFromFolder();
            }
        }
        private void MenuItem_Click_In_Str(object sender, RoutedEventArgs e)
        {
            // The DataContext of the clicked menu item must be the file path string, which
            // SaveStrFile uses as the cache key.
            if (e.OriginalSource != null && e.OriginalSource is MenuItem)
            {
                if ((e.OriginalSource as MenuItem).DataContext != null && (e.OriginalSource as MenuItem).DataContext is String)
                {
                    SaveStrFile((e.OriginalSource as MenuItem).DataContext as String);
                }
            }
        }
        private void MenuItem_Click_Out_Str(object sender, RoutedEventArgs e)
        {
            // Works the same way as the incoming handler. Both caches are searched, so either
            // handler can save any cached path.
            if (e.OriginalSource != null && e.OriginalSource is MenuItem)
            {
                if ((e.OriginalSource as MenuItem).DataContext != null && (e.OriginalSource as MenuItem).DataContext is String)
                {
                    SaveStrFile((e.OriginalSource as MenuItem).DataContext as String);
                }
            }
        }
    }
}
