/*
 * Lists the workflow and map files of a remote folder and lets the user preview, run or inspect
 * the selected one. Refres (first call only) and the refresh button call LoadAllData, which sends
 * an asynchronous ListFiles request through RequestManager; FillContentByData receives the
 * newline-separated reply and FillDebugWindow rebuilds _tempColl, the ItemsSource of lv, plus the
 * static ScheduledWorkflowsList. Context-menu handlers act on lv's selected item, either opening
 * popups or calling runNowTags and runWithTags, which check run permissions first. Loader and
 * error-box state reach the XAML through INotifyPropertyChanged, and RequestManager must be
 * assigned before any load or run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using MonitoringControls.Data;
using Microsoft.Win32;

using SolmeNex.Core;
using SolmeNex.DataExchange;
using TaskDialogInterop;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Threading;

namespace MonitoringControls.Components.DebugControl
{
    /// <summary>
    /// Interaction logic for ExistingI2IWorkflowsControl.xaml
    /// </summary>
    public partial class ExistingI2IWorkflowsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Carries the text of the first newly selected item when SelectionChanged is raised.
        /// </summary>
        public class EWCEventArgs : EventArgs
        {
            public string SelectedItem { get; set; }
        }
        public delegate void SelectionChangedHandler(object sender, EWCEventArgs e);
        /// <summary>
        /// Static, so it is shared by every instance of the control; each FillDebugWindow call
        /// clears it and refills it with base names that have no ".wrf" extension.
        /// </summary>
        public static List<string> ScheduledWorkflowsList = new List<string>();
        /// <summary>
        /// Set by the background worker in SendTaskRequest and polled by ReadInfo on each dialog
        /// timer tick, so the two static methods talk only through this field.
        /// </summary>
        private static bool _isRequestCompleted = false;
        public event SelectionChangedHandler SelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so the XAML bindings refresh; it is called by each bindable
        /// property setter below.
        /// </summary>
        void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public IRequestManager RequestManager { get; set; }
        /// <summary>
        /// Must be called (or the property set) before LoadAllData, PreviewWorkflowByName or
        /// runWithTags, since they call RequestManager without a null check.
        /// </summary>
        public void SetRequestManager(IRequestManager rm)
        {
            RequestManager = rm;
        }
        /// <summary>
        /// Starts Visible so the loader shows until the first list response arrives.
        /// </summary>
        Visibility _loaderVisibility = Visibility.Visible;
        public Visibility LoaderVisibility
        {
            get
            {
                return _loaderVisibility;
            }
            set
            {
                _loaderVisibility = value;
                NotifyPropertyChanged("LoaderVisibility");
            }
        }
        Visibility _errorBoxVisibility = Visibility.Visible;
        public Visibility ErrorBoxVisibility
        {
            get
            {
                return _errorBoxVisibility;
            }
            set
            {
                _errorBoxVisibility = value;
                NotifyPropertyChanged("ErrorBoxVisibility");
            }
        }
        string _errorBoxDescr = "";
        public string ErrorBoxDescr
        {
            get
            {
                return _errorBoxDescr;
            }
            set
            {
                _errorBoxDescr = value;
                NotifyPropertyChanged("ErrorBoxDescr");
            }
        }
        string _loadBoxDescr = "Refreshing";
        public string LoadBoxDescr
        {
            get
            {
                return _loadBoxDescr;
            }
            set
            {
                _loadBoxDescr = value;
                NotifyPropertyChanged("LoadBoxDescr");
            }
        }
        /// <summary>
        /// Holds the callback for the list request; LoadAllData replaces it on each call.
        /// </summary>
        private Action<string, bool> processRequest = null;

        /// <summary>
        /// Substring every listed name must contain; while it is empty every non-empty entry passes
        /// the Contains check in FillDebugWindow.
        /// </summary>
        string wrfFilter = "";

        private Grid _tempBarGrid = new Grid();
        private TextBlock _tempErrorBlock = new TextBlock();
        private ProgressBar _tempbar = new ProgressBar();
        private ObservableCollection<string> _tempColl = new ObservableCollection<string>();
        /// <summary>
        /// Receives the base names that have both a ".wrf" and a ".map" file in the latest listing.
        /// </summary>
        private ObservableCollection<string> _processes = new ObservableCollection<string>();
        private bool isFirstrequest = true;

        /// <summary>
        /// Remembers the name last passed to PreviewWorkflowByName.
        /// </summary>
        private string processingWrf = "";
        /// <summary>
        /// The path has leading and trailing slashes, and file names are appended directly, e.g.
        /// "/welrilor-2-0_workflows/a.wrf".
        /// </summary>
        private string workflowFolderPreview = "/welrilor-2-0_workflows/";

        public ExistingI2IWorkflowsControl()
        {
            InitializeComponent();

            // The control is its own binding source, so the XAML can bind directly to
            // LoaderVisibility, ErrorBoxDescr and the other properties.
            this.DataContext = this;

            // In the designer, setup returns here and skips the ZenraRel checks and the list
            // binding.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            if (ZenraRel.isReadOnlyModeEnabled)
                ProcessIWSReadOnlyMode();

            InitDebugWindow();
        }

        void ProcessIWSReadOnlyMode()
        {
            this.Loaded += new RoutedEventHandler(ToolBox_Loaded_IWSReadOnlyMode);
        }

        /// <summary>
        /// Both mode methods reset the filter to empty, so the next fill keeps every non-empty
        /// entry.
        /// </summary>
        public void GetFullModeProcesses()
        {
            wrfFilter = "";
        }
        public void GetDeltaModeProcesses()
        {
            wrfFilter = "";
        }

        void ToolBox_Loaded_IWSReadOnlyMode(object sender, RoutedEventArgs e)
        {
        }

        void InitDebugWindow()
        {
            // Binding lv to _tempColl here means later Clear and Add calls in FillDebugWindow
            // update the display without reassigning ItemsSource.
            lv.ItemsSource = _tempColl;
        }

        /// <summary>
        /// Rebuilds the displayed list from the raw listing: ".wrf" names go into _tempColl in
        /// input order, ".map" names are held back and appended after all of them. A ".wrf" entry
        /// counts as scheduled if its name contains "_restart" or "_schd", or if a companion
        /// "&lt;base&gt;_restart.wrf" or "&lt;base&gt;_schd.wrf" appears anywhere in the input. For
        /// ["a.wrf", "a_schd.wrf", "a.map"] the list becomes a.wrf, a_schd.wrf, a.map;
        /// ScheduledWorkflowsList gets "a" (companion found) and "a_schd" (contains "_schd");
        /// _processes gets "a".
        /// </summary>
        public void FillDebugWindow(string[] aItemsAsStr)
        {
            _tempColl.Clear();
            _processes.Clear();
            ScheduledWorkflowsList.Clear();
            var maps = new ObservableCollection<string>();
            for (int i = 0; i < aItemsAsStr.Length; ++i)
            {
                // Empty entries, for example from a trailing newline in the response, are skipped.
                if (aItemsAsStr[i].Length == 0)
                {
                }
                else
                {
                    if (aItemsAsStr[i].Contains(wrfFilter))
                    {
                        if (aItemsAsStr[i].EndsWith(".map")) maps.Add(aItemsAsStr[i]);
                        if (aItemsAsStr[i].EndsWith(".wrf"))
                        {
                            _tempColl.Add(aItemsAsStr[i]);
                            if (aItemsAsStr[i].Contains("_restart") || aItemsAsStr.Contains(aItemsAsStr[i].Replace(".wrf", "") + "_restart.wrf") || aItemsAsStr[i].Contains("_schd") || aItemsAsStr.Contains(aItemsAsStr[i].Replace(".wrf", "") + "_schd.wrf"))
                            {
                                 ScheduledWorkflowsList.Add(aItemsAsStr[i].Replace(".wrf", ""));
                            }
                                
                        }
                    }
                }
            }


            // need to check which wrf has .map
            foreach (string m in maps)
            {
                string name = m.Replace(".map", "");
                // A map is recorded as a process only when its matching ".wrf" was listed, but the
                // map itself is added to the list in either case.
                if (_tempColl.Contains(name + ".wrf"))
                {
                    _processes.Add(name);
                }
                _tempColl.Add(m);
            }
        }

        /// <summary>
        /// Shows a message and stops when nothing is selected; otherwise it starts an asynchronous
        /// download whose result ProcessAsyncRequest shows.
        /// </summary>
        private void ViewSource()
        {
            if (lv.SelectedItem == null)
            {
                MessageBox.Show("Please select file to process", "No file selected");
                return;
            }

            string fullFileName = lv.SelectedItem as string;
            if (!string.IsNullOrEmpty(fullFileName))
            {
                PreviewWorkflowByName(fullFileName);
            }
        }

        private void MakeCancelRequest()
        {
            if (lv.SelectedItem == null)
            {
                MessageBox.Show("Please select file to process", "No file selected");
                return;
            }


            // Opens a popup at 70% of the parent window size with the selected item's text and
            // mode 2, unlike ShowInWindow, which passes the downloaded content and mode 1.
            var previewWindow = new PreviewWindow(lv.SelectedItem as string, 2);

            var popupconfig = new PopupShowConfig
            {
                caption = "MakeCancelRequest",
                content = previewWindow,
                isResizable = true,
                widthByParentPercent = 0.7,
                heightByParentPercent = 0.7,
                backgroundWindowColor = "#FFBEC1C3",
                isWithScroller = false
            };

            PopupGlobalChildWindow.Show(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow, popupconfig);
        }

        /// <summary>
        /// Loads only on the first call; later calls do nothing, so only the refresh button reloads
        /// after that.
        /// </summary>
        public void Refres()
        {
            if (isFirstrequest)
            {
                LoadAllData();
                isFirstrequest = false;
            }
        }

        private void RefreshButtonClick(object sender, RoutedEventArgs e)
        {
            LoadAllData();
        }

        /// <summary>
        /// Shows the loader and hides any earlier error before the request, so a slow reply shows
        /// only the loader; FillContentByData later hides it or shows the error.
        /// </summary>
        void LoadAllData()
        {
            LoaderVisibility = Visibility.Visible;
            ErrorBoxDescr = "";
            ErrorBoxVisibility = Visibility.Collapsed;

            processRequest = new Action<string, bool>(FillContentByData);
            string outErrMes = "";
            // The list request targets workflowFolderPreview and asks for the reply as "string",
            // which FillContentByData splits on '\n'.
            RequestManager.WSRequestAsync(
                MonitoringRequestDefinitions.GenerateListFilesRequestText(workflowFolderPreview, out outErrMes, "", true), workflowFolderPreview,
                "ListFiles",
                processRequest,
                "string");
        }

        /// <summary>
        /// Downloads workflowFolderPreview + name as "base64Binary"; for "a.wrf" the path is
        /// "/welrilor-2-0_workflows/a.wrf".
        /// </summary>
        void PreviewWorkflowByName(string name)
        {
            processingWrf = name;
            Action<string, bool> processAyncRequest = new Action<string, bool>(ProcessAsyncRequest);
            RequestManager.WSRequestAsync(
                MonitoringRequestDefinitions.GenerateDownloadRequestText("",
                workflowFolderPreview + name), "", "Download File",
                processAyncRequest,
                "base64Binary");
        }

        /// <summary>
        /// The flag reports success: on false the text is an error message shown in a box, on true
        /// it is the downloaded content shown in a preview popup.
        /// </summary>
        void ProcessAsyncRequest(string res, bool flag)
        {
            if (!flag)
            {
                MessageBox.Show(res, "Error downloading workflow file");
            }
            else
            {
                try
                {

                    var binfolderName = res;
                    ShowInWindow(binfolderName);

                }
                catch (Exception ex)
                {
                    // A failure while building or showing the popup is reported in a message box
                    // and not rethrown.
                    MessageBox.Show(ex.Message, "Error processing workflow file");
                }
            }
        }

        /// <summary>
        /// On failure the loader is hidden and the reply text becomes the visible error
        /// description; the list keeps its earlier contents.
        /// </summary>
        void FillContentByData(string res, bool flag)
        {
            if (!flag)
            {
                LoaderVisibility = Visibility.Collapsed;
                ErrorBoxDescr = res;
                ErrorBoxVisibility = Visibility.Visible;
            }
            else
            {
                // An empty successful response clears the list; the loader is hidden either way.
                if (res.Length > 0)
                {
                    string[] strArr = res.Split('\n');
                    FillDebugWindow(strArr);
                }
                else
                    FillDebugWindow(new string[0]);
                LoaderVisibility = Visibility.Collapsed;
            }
        }

        private void ShowInWindow(string str)
        {
            var previewWindow = new PreviewWindow(str, 1);

            var popupconfig = new PopupShowConfig
            {
                caption = "Preview",
                content = previewWindow,
                isResizable = true,
                widthByParentPercent = 0.7,
                heightByParentPercent = 0.7,
                backgroundWindowColor = "#FFBEC1C3",
                isWithScroller = false
            };

            PopupGlobalChildWindow.Show(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow, popupconfig);
        }

        /// <summary>
        /// Runs WSExecuteTask with a 30000 timeout on a BackgroundWorker while a modal task dialog
        /// shows elapsed time, then blocks until the worker signals or the user cancels. Any
        /// exception is swallowed, so callers get no error signal.
        /// </summary>
        public static void SendTaskRequest(string str, string name)
        {
            try
            {
                WSWelriLorAnsw result = new WSWelriLorAnsw();
                string request = str;
                // Reset before starting so ReadInfo does not close the new dialog because of an
                // earlier request.
                _isRequestCompleted = false;
                var reqResetEvent = new AutoResetEvent(false);

                BackgroundWorker bw = new BackgroundWorker();
                DoWorkEventHandler workerHandler = null;
                workerHandler = (o, args) =>
                {
                    // The handler removes itself so the worker runs it only once.
                    bw.DoWork -= workerHandler; //Release handler
                    Task<WSWelriLorAnsw> _task = SolmeNex.DataExchange.WSWelriLor.WSExecuteTask(30000, null, request, "base64Binary", false);
                    // Task.Result blocks the worker thread, not the UI thread, which is held by
                    // the modal dialog.
                    result = _task.Result;
                    _isRequestCompleted = true;
                    reqResetEvent.Set();
                };

                bw.DoWork += workerHandler;
                bw.RunWorkerAsync();

                TaskDialogOptions tdo = new TaskDialogOptions()
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Getting source preview...",
                    MainInstruction = "Requesting extract fields for " + name,
                    Content = "Time elapsed: 00:00",
                    CustomButtons = new[] { "&Cancel" },
                    AllowDialogCancellation = false,
                    EnableCallbackTimer = true,
                    Callback = ReadInfo,
                };
                TaskDialogResult res = TaskDialog.Show(tdo);
                // The first custom button is Cancel; choosing it marks the result and signals the
                // event so the WaitOne below returns without waiting for the worker.
                if (res.CustomButtonResult == 0) // Cancel clicked
                {
                    result.message = "Request was cancelled";
                    reqResetEvent.Set();
                }

                // After a normal close the worker has already called Set, so this returns at once;
                // the dialog closes only once ReadInfo sees the completed flag.
                reqResetEvent.WaitOne();
                if (result.isNegative)
                {
                    MessageBox.Show("Could not get source columns:" + Environment.NewLine + result.message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Timer callback for the task dialog: it writes the elapsed time as h:mm:ss, so a tick
        /// count of 75000 ms shows "0:01:15". It returns the completed flag, and true closes the
        /// dialog.
        /// </summary>
        private static bool ReadInfo(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
        {
            bool isRequestCompleted = _isRequestCompleted;

            // Update time on the task dialog
            dialog.SetContent(string.Format("Time elapsed: {0}",
              TimeSpan.FromMilliseconds(args.TimerTickCount).ToString("h\\:mm\\:ss")));

            args.Notification = VistaTaskDialogNotification.TDN_VERIFICATION;

            // Return true to close the task dialog once the request is completed.
            return isRequestCompleted;
        }

        private void vsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ViewSource();
        }

        /// <summary>
        /// Strips ".wrf" before calling runWithTags; Replace removes every occurrence, so "x.wrf"
        /// gives "x" while a ".map" name is passed unchanged.
        /// </summary>
        private void rvoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string file = lv.SelectedItem as string;
                string wrfName = (file.EndsWith(".wrf") ? file.Replace(".wrf", "") : file);
                runWithTags(wrfName);
            }
        }

        /// <summary>
        /// Reads the profile "/eis/profiles/&lt;name&gt;.ejmspf" through FileManager; if it has
        /// data, a SolutionPropertiesWindow opens and the method returns early, otherwise an
        /// information dialog appears. A read error is caught and leads to the same dialog.
        /// </summary>
        private void mfMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string file = lv.SelectedItem as string;
                string wrfName = (file.EndsWith(".wrf") ? file.Replace(".wrf", "") : file);

                string msg = "There are no missing files settings for current workflow";
                if (!string.IsNullOrEmpty(wrfName))
                {
                    SolmeNex.DataExchange.FileManager fmanager = new FileManager();
                    try
                    {
                        List<FileManager.FileInfo> infolist = fmanager.ReadByList(new List<string>() { "/eis/profiles/" + wrfName + ".ejmspf" });
                        // An empty result list or an empty FileData both count as no settings.
                        if (infolist.Count > 0 && !string.IsNullOrEmpty(infolist[0].FileData))
                        {
                            var window = new SolutionPropertiesWindow(wrfName, infolist[0].FileData);
                            window.Show();
                            return;
                        }
                        else
                        {
                            msg = "There are no missing files settings for current workflow";
                        }
                    }
                    catch
                    {
                        msg = "There are no missing files settings for current workflow";
                    }
                }
                var tawin = TaskDialog.Show(new TaskDialogOptions()
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Information",
                    MainInstruction = msg,
                    CommonButtons = TaskDialogCommonButtons.Close,
                    AllowDialogCancellation = true,
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
        }

        private void caMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MakeCancelRequest();
        }

        /// <summary>
        /// Same name stripping as rvoMenuItem_Click, then runNowTags.
        /// </summary>
        private void rnMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string file = lv.SelectedItem as string;
                string wrfName = (file.EndsWith(".wrf") ? file.Replace(".wrf", "") : file);
                runNowTags(wrfName);
            }

        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from these casts, such as a null sender, is caught so opening the
                // menu cannot throw.
                ContextMenu cm = sender as ContextMenu;
                MTWindow pi = cm.DataContext as MTWindow;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only additions raise the event; clearing the selection or a fill that removes the
        /// selected item raises nothing.
        /// </summary>
        private void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null && e.AddedItems.Count > 0)
                SelectionChanged(this, new EWCEventArgs() { SelectedItem = e.AddedItems[0].ToString() });
        }

        /// <summary>
        /// Case-insensitive substring filter: both sides are upper-cased, so typing "abc" matches
        /// "X_ABC.wrf", and empty text matches every item.
        /// </summary>
        private void ProfilesFilter_KeyUp(object sender, KeyEventArgs e)
        {
            var filterText = ((TextBox)sender).Text.ToUpper();
            // The default view belongs to _tempColl itself, so the filter stays applied after
            // later refills of the collection.
            var ss = System.Windows.Data.CollectionViewSource.GetDefaultView(_tempColl);
            ss.Filter = i => ((string)i).ToUpper().Contains(filterText);
            lv.ItemsSource = ss;

        }


        /// <summary>
        /// Blocked only when a user manager exists, supports users and its "IWS_ALLOW_RUN" entry is
        /// exactly "NO"; otherwise RunNow is called on a RunWithTagsWindow for a non-empty name.
        /// </summary>
        public void runNowTags(string wrfName)
        {

            if (ZenraRel.IWSUserManager != null && (ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RUN"] == "NO"))
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to RunNow. Please contact your System Administrator.");
            }
            else
            {

                if (!string.IsNullOrEmpty(wrfName))
                {
                    RunWithTagsWindow w = new RunWithTagsWindow(wrfName, RequestManager);
                    w.RunNow();
                    w = null;
                }
            }
        }

        /// <summary>
        /// Blocked under the same conditions with "IWS_ALLOW_RUN_WITH_OVERRIDES". It then makes two
        /// blocking downloads on the calling thread, the ".ovrd" override file and the ".ejmspf"
        /// profile, and opens a modal RunWithTagsWindow with the profile defaults and the parsed
        /// overrides.
        /// </summary>
        public void runWithTags(string wrfName)
        {

            if (ZenraRel.IWSUserManager != null && (ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RUN_WITH_OVERRIDES"] == "NO"))
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Run With Overrides. Please contact your System Administrator.");
            }
            else
            {

                if (!string.IsNullOrEmpty(wrfName))
                {
                    try
                    {

                        string outErrMes = "";
                        string contentStr = RequestManager.WSRequest(
                                    MonitoringRequestDefinitions.GenerateDownloadRequestText("/welrilor-2-0_workflows/", wrfName + ".ovrd"),
                                    "/welrilor-2-0_workflows/" + wrfName + ".ovrd", "downloading override file", out outErrMes, "");

                        string contentStrOut = "";
                        // A download counts only if it returned non-null content and no error
                        // message; otherwise its text stays empty.
                        if (contentStr != null && string.IsNullOrEmpty(outErrMes))
                        {
                            contentStrOut = contentStr;
                        }

                        outErrMes = "";
                        contentStr = RequestManager.WSRequest(
                                    MonitoringRequestDefinitions.GenerateDownloadRequestText("/eis/profiles/", wrfName + ".ejmspf"),
                                    "/eis/profiles/" + wrfName + ".ejmspf", "downloading alerts list", out outErrMes, "");

                        string contentDfStr = "";
                        if (contentStr != null && string.IsNullOrEmpty(outErrMes))
                        {
                            contentDfStr = contentStr;
                        }

                        // Both collections start empty, so if neither download yields content the
                        // window still opens with no defaults and no overrides.
                        Dictionary<string, string> defaultOvreridesColl = new Dictionary<string, string>();
                        SortedDictionary<string, string> coll = new SortedDictionary<string, string>();
                        if (!string.IsNullOrEmpty(contentStrOut) || !string.IsNullOrEmpty(contentDfStr))
                        {
                            if (!string.IsNullOrEmpty(contentDfStr))
                            {
                                // solName is set before load on the shared ProfileDataModel
                                // instance, so its workflowDefaultParams relate to this workflow.
                                SolmeNex.Profile.ProfileDataModel.Instance.solName = wrfName;
                                SolmeNex.Profile.ProfileDataModel.Instance.load(contentDfStr, false);
                                defaultOvreridesColl = SolmeNex.Profile.ProfileDataModel.Instance.workflowDefaultParams;
                            }
                            if (!string.IsNullOrEmpty(contentStrOut))
                            {
                                coll = Utils.ParseTagValueParams(contentStrOut);
                            }
                            // Guards against ParseTagValueParams returning null.
                            if (coll == null) coll = new SortedDictionary<string, string>();
                        }

                        // The sorted overrides are copied into a plain Dictionary for the window
                        // constructor.
                        RunWithTagsWindow w = new RunWithTagsWindow(wrfName, defaultOvreridesColl, coll.Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToDictionary(x => x.Key, x => x.Value), RequestManager);
                        w.Owner = Utils.ActiveWindow;
                        w.ShowDialog();
                    }
                    catch
                    {

                    }
                }
            }
        }
    }
}
