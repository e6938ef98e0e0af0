/*
 * Shows file-processing runs as a tree and lets the user drill into their messages. A filter form
 * builds a request string, and DoRefresh hands it to a BackgroundWorker. LoadFileProcessingItems
 * sends the request through WSWelriLor.WSSendDBRequest off the UI thread, and ParseData turns the
 * returned XML rows into ProcDetailsItemModel trees, nesting a row under another row whose file
 * name is contained in its own. Each UI change made from the worker thread goes through the
 * Dispatcher, and the finished list replaces ProcessingGridItems in one assignment. Selecting a
 * run clears the message and log panes and loads that run's messages; selecting a message loads
 * its log view.
 */
using SolmeNex.DataExchange;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MonitoringControls.Components.FileProcessingGrid
{
    /// <summary>
    /// Interaction logic for FileProcessingWindow.xaml
    /// </summary>
    public partial class FileProcessingWindow : UserControl
    {
        #region AditionalProperties
        #region ErrorBoxVisibility
        /// <summary>
        /// ShowError sets this to Visible, and each refresh collapses it again; the Collapsed
        /// default means no error box shows before the first failure.
        /// </summary>
        public Visibility ErrorBoxVisibility
        {
            get { return (Visibility)GetValue(ErrorBoxVisibilityProperty); }
            set { SetValue(ErrorBoxVisibilityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ErrorBoxVisibility.  This enables animation, styling, binding, etc...
       public static readonly DependencyProperty ErrorBoxVisibilityProperty =
            DependencyProperty.Register("ErrorBoxVisibility", typeof(Visibility), typeof(FileProcessingWindow), new UIPropertyMetadata(Visibility.Collapsed));
        #endregion

        #region ErrorBoxText
        public string ErrorBoxText
        {
            get { return (string)GetValue(ErrorBoxTextProperty); }
            set { SetValue(ErrorBoxTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ErrorBoxText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ErrorBoxTextProperty =
            DependencyProperty.Register("ErrorBoxText", typeof(string), typeof(FileProcessingWindow), new UIPropertyMetadata(null));
        #endregion

        #region ProgressBarVisibility
        /// <summary>
        /// Visible from the start of DoRefresh until the worker completes or fails to start.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get { return (Visibility)GetValue(ProgressBarVisibilityProperty); }
            set { SetValue(ProgressBarVisibilityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ProgressBarVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProgressBarVisibilityProperty =
            DependencyProperty.Register("ProgressBarVisibility", typeof(Visibility), typeof(FileProcessingWindow), new UIPropertyMetadata(Visibility.Collapsed));
        #endregion

        #region ProcessingGridItems
        /// <summary>
        /// ParseData replaces the whole collection rather than editing it in place, so bindings see
        /// one change per refresh.
        /// </summary>
        public ObservableCollection<ProcDetailsItemModel> ProcessingGridItems
        {
            get { return (ObservableCollection<ProcDetailsItemModel>)GetValue(ProcessingGridItemsProperty); }
            set { SetValue(ProcessingGridItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ProcessingGridItems.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProcessingGridItemsProperty =
            DependencyProperty.Register("ProcessingGridItems", typeof(ObservableCollection<ProcDetailsItemModel>),
            typeof(FileProcessingWindow), new UIPropertyMetadata(new ObservableCollection<ProcDetailsItemModel>()));
        #endregion
        #endregion

        #region Setting Event Storage
        /// <summary>
        /// Null until SetDataStorage is called, and processDetailsGrid_SelectionChanged passes it
        /// on as it is, so the storage has to be set before a run is selected.
        /// </summary>
        private MonitoringControls.Data.DataStorage EJMDataStorage { get; set; }

        public void SetDataStorage(MonitoringControls.Data.DataStorage ds)
        {
            EJMDataStorage = ds;
        }
        #endregion

        public FileProcessingWindow()
        {
            InitializeComponent();

            // Applying the filter form reloads the grid with the form's current request.
            filterForm.OnApply += (s, e) =>
            {
                DoRefresh();
            };
        }
        
        /// <summary>
        /// Fills the filter form, then optionally locks it and reloads; maxRecords defaults to 100.
        /// Locking only sets IsFilterUnlocked to false and nothing here sets it back, so a later
        /// call with lockFilter false leaves a locked form locked.
        /// </summary>
        public void SetFilter(DateTime? fromDate, DateTime? toDate, int maxRecords = 100, string processingFileName = null, bool refresh = false, bool lockFilter = false)
        {
            filterForm.SetFilter(fromDate, toDate, maxRecords, processingFileName);

            if (lockFilter)
                filterForm.IsFilterUnlocked = false;

            if (refresh)
                DoRefresh();
        }

        /// <summary>
        /// Clears the error box and shows the progress bar, then loads on a new BackgroundWorker so
        /// the UI thread stays free during the web request. The request is read here on the UI
        /// thread and passed in as the worker argument, so later edits to the filter do not affect
        /// a load already running.
        /// </summary>
        private void DoRefresh()
        {
            ProgressBarVisibility = Visibility.Visible;
            ErrorBoxVisibility = Visibility.Collapsed;
            ErrorBoxText = "";

            var request = filterForm.GetRequest();

            BackgroundWorker worker = new BackgroundWorker();
            // Runs on a thread-pool thread; any exception that escapes it arrives as e.Error in
            // worker_RunWorkerCompleted.
            worker.DoWork += (s, e) =>
            {
                LoadFileProcessingItems(e.Argument as string);
            };

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            try
            {
                worker.RunWorkerAsync(request);
            }
            catch (Exception ex)
            {
                // A worker that fails to start never raises RunWorkerCompleted, so the progress
                // bar has to be hidden here as well.
                ShowError(ex.GetBaseException().Message);
                ProgressBarVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker, here the UI thread, so the dependency
        /// properties can be set directly. LoadFileProcessingItems catches its own parse errors, so
        /// e.Error mostly carries failures of the request call itself.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarVisibility = Visibility.Collapsed;
            if (e.Error != null)
                ShowError(e.Error.GetBaseException().Message);
        }

        /// <summary>
        /// Runs on the worker thread, so every error display goes through Dispatcher.Invoke,
        /// because WPF dependency properties may only be set on their owning UI thread. A negative
        /// result shows its message and stops; otherwise the message is parsed as the XML payload.
        /// </summary>
        public void LoadFileProcessingItems(string request)
        {
            var result = WSWelriLor.WSSendDBRequest(request, "");

            if (result.Result.isNegative)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        ShowError(result.Result.message);
                    }));
                return;
            }

            try
            {
                var res = result.Result.message;
                ParseData(res);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                       delegate()
                       {
                           // Parse failures show only the top-level exception message, not the
                           // base exception used for worker failures.
                           ShowError(ex.Message);
                       }));
            }
        }

        /// <summary>
        /// Reads each row element into a ProcDetailsGridItem, then groups the rows by file name: a
        /// row whose extensionless name strictly contains another row's extensionless name becomes
        /// a child of such a row. For example, with BATCH.xml and BATCH_01.xml, BATCH_01 finds
        /// BATCH as a candidate parent. If BATCH is already top level it takes the child; otherwise
        /// BATCH is promoted first. When BATCH itself comes up later, it is not added again. Rows
        /// with no candidate parent stay top level.
        /// </summary>
        private void ParseData(string data)
        {
            XDocument listXDoc = XDocument.Parse(data);
            Regex tokenRegex = new Regex(@"(?:""(?<text>[^""]*)"")|(?:'(?<text>[^']*)')");
            List<ProcDetailsItemModel> items = new List<ProcDetailsItemModel>();
            List<ProcDetailsItemModel> gridRows = new List<ProcDetailsItemModel>();
            
            // Descendants finds row elements at any depth in document order, and that order
            // decides which candidate gets promoted below.
            var rows = listXDoc.Root.Descendants("row");
            foreach (XElement row in rows)
            {
                var l = new ProcDetailsGridItem();
                var lst = row.Nodes().OfType<XElement>();
                foreach (var ll in lst)
                {
                    var it = ll.Name.LocalName;
                    // Element names are matched exactly; unknown names are ignored and a missing
                    // element leaves its property null. processing_status maps 1 to SUCCESS, 2 to
                    // ACK and every other value to FAILED.
                    if (it == "msg_stat_id")
                        l.msgStatId = ll.Value;

                    else if (it == "file_name") //file_name
                        l.file_name = ll.Value;

                    else if (it == "start_processing_time")
                        l.start_time = ll.Value;

                    else if (it == "end_processing_time")
                        l.end_time = ll.Value;

                    else if (it == "no_of_records")
                        l.no_records = ll.Value;

                    else if (it == "msg_stream_title")
                        l.title = ll.Value;

                    else if (it == "processing_status")
                        l.Status = (String.Compare(ll.Value,"1")==0 ? "SUCCESS" : 
                            (String.Compare(ll.Value,"2")==0?"ACK":"FAILED"));

                    else if (it == "no_of_failed")
                        l.fail_records = ll.Value;
                }
                // Each row is first wrapped with no parent; these wrappers are the ones that may
                // be promoted into gridRows below.
                items.Add(new ProcDetailsItemModel(l,null));


            }

            foreach(var itn in items){
                try
                {
                    // Directory and extension are dropped before comparing, and Contains and
                    // Equals compare case-sensitively.
                    var nameToCompare = System.IO.Path.GetFileNameWithoutExtension(itn.Node.file_name);
                    // Candidate parents are rows whose name is a strict substring of this one;
                    // equal names are excluded, so a row never parents itself or a same-named
                    // twin.
                    var tmpList = items.Where(i => i.Node.file_name != null && nameToCompare.Contains(System.IO.Path.GetFileNameWithoutExtension(i.Node.file_name)) && !nameToCompare.Equals(System.IO.Path.GetFileNameWithoutExtension(i.Node.file_name))).ToList();
                    if (tmpList.Count > 0)
                    {

                        // If a matching parent is already top level, the child goes under it, so
                        // later siblings share that one entry.
                        var nd = gridRows.Where(i => nameToCompare.Contains(System.IO.Path.GetFileNameWithoutExtension(i.Node.file_name)) && !nameToCompare.Equals(System.IO.Path.GetFileNameWithoutExtension(i.Node.file_name))).FirstOrDefault();
                        if (nd != null)
                        {
                            nd.Children.Add(new ProcDetailsItemModel(itn.Node, tmpList[tmpList.Count - 1]));
                            nd.IsExpanded = true;
                        }
                        else
                        {
                            // With no matching parent on top yet, the last candidate in document
                            // order is promoted and the child is added beneath it, expanded so the
                            // nesting shows.
                            gridRows.Add(tmpList[tmpList.Count - 1]);
                            tmpList[tmpList.Count - 1].Children.Add(new ProcDetailsItemModel(itn.Node, tmpList[tmpList.Count - 1]));
                            tmpList[tmpList.Count - 1].IsExpanded = true;
                        }
                    }
                    else
                    {
                        // Compares the rows themselves, so a parent already promoted above is not
                        // added a second time, while two rows of one file name both stay.
                        if (gridRows.All(x=>x.Node != itn.Node))
                            gridRows.Add(new ProcDetailsItemModel(itn.Node, null));
                    }

                }
                catch (Exception e)
                {
                    // A failure on one row, such as a row without a file name being compared
                    // against named rows, is reported and leaves that row out, while the other
                    // rows still load.
                    SolmeNex.Core.Utils.ReportException(e);
                }
                
            }


                // Only this final assignment touches the UI, so the tree appears complete rather
                // than row by row.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        ProcessingGridItems = new ObservableCollection<ProcDetailsItemModel>(gridRows); 
                    }));
        }

        /// <summary>
        /// Sets dependency properties, so it must run on the UI thread; callers on the worker
        /// thread go through the Dispatcher.
        /// </summary>
        void ShowError(string error)
        {
            ErrorBoxText = error;
            ErrorBoxVisibility = Visibility.Visible;
        }

        void HideError()
        {
            ErrorBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Passes the selected message's detail id and reference number to the log view, together
        /// with a zero TimeSpan and the original event args.
        /// </summary>
        private void messageDetailsGrid_SelectionChanged(object sender, MessageDetailsWindow.MessageDetailsGrid.MsgDetailsGridEventArgs e)
        {
            messageLogView1.ShowDetails(e.SelectedItem.msg_detail_id.ToString(), e.SelectedItem.reference_no, default(TimeSpan), e);
        }

        /// <summary>
        /// Clears the message grid and both message panes first, so details from the previously
        /// selected run never mix with the new one. It then loads the messages for the selected
        /// run's msgStatId from the stored data storage.
        /// </summary>
        private void processDetailsGrid_SelectionChanged(object sender, ProcessDetails.ProcDetailsGridEventArgs e)
        {
            messageDetailsGrid1.gridItems.Clear();
            messageLogView1.outMsgItems.Clear();
            messageLogView1.logItems.Clear();
            messageLogView1.IncomingMsg.Document = null;
            messageLogView1.OutgoingMsg.Document = null;

            messageDetailsGrid1.ShowDetails(e.SelectedItem.msgStatId, this.EJMDataStorage, default(TimeSpan));
        }
    }
}
