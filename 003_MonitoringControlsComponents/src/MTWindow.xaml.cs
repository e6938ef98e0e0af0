/*
 * Hosts the monitoring tool's main window: a custom-chrome WPF window whose tab buttons switch
 * between activity, statistics, message-detail, setup and maintenance views built from child
 * controls. The parameterless constructor gives the activity and events grids one request manager,
 * registers global and routed event handlers, and arranges for a Win32 message hook once the
 * native handle exists. Public Set…Filter, Reset… and Refresh… methods push the same filter values
 * into all four filter forms, or act on all four grids, so callers can seed every view at once.
 * Events from the shared data storage, the stream-statistic view and grid context menus move the
 * user between tabs and preload the target view. The hook clamps resizing to MinWidth/MinHeight
 * and fits maximize to the monitor work area, while the Resize and DragWindow handlers stand in
 * for the missing native frame.
 */
using SolmeNex.Core;
using MonitoringControls.Components.DataFileStatisticGrid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using MonitoringControls.Data;
using MonitoringControls.Components.StreamStatistic;
using MonitoringControls.Components.ActivityWindow;
using System.IO;
using System.ComponentModel.Design;
using MonitoringControls.Components.SetupControls;
using MonitoringControls.Components.FileProcessingGrid;
using TaskDialogInterop;
using MonitoringControls.Components.EJMComponents;
using MonitoringControls.Components.FilterForm;
using System.Windows.Media.Animation;
using MonitoringControls.Components.MessageDetailsWindow;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Interaction logic for MTWindow.xaml
    /// </summary>
    public partial class MTWindow : Window, IWindowCanPopupGlobalChildWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Two sequential ints, laid out like the Win32 POINT so it can sit inside MINMAXINFO when
        /// that is marshaled; it also stores the last accepted window position.
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Last top-left position that WindowProc let through without clamping. It stays at (-1,-1)
        /// until the first unclamped WM_WINDOWPOSCHANGING, and it is written back into the position
        /// whenever a size has to be clamped.
        /// </summary>
        POINT lastXCoord = new POINT(-1, -1);
        /// <summary>
        /// Static brushes shared by every instance; meMaxNormal compares the button's Tag to them
        /// by reference, so the XAML must assign these same objects and not new brushes built from
        /// the same images.
        /// </summary>
        public static ImageBrush _IconWinNormal = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/win_norm.png")));
        public static ImageBrush _IconWinMax = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/MonitoringControls;component/Icons/win_max.png")));

        /// <summary>
        /// Set to the loaded window in Window_Loaded and cleared by the finalizer.
        /// </summary>
        public static MTWindow MainWindow = null;

        /// <summary>
        /// The activity grid and the events grid get the same manager instance, so replacing it
        /// affects both views together.
        /// </summary>
        public void SetRequestManager(MonitoringControls.Data.IRequestManager manager)
        {
            activityGrid1.SetRequestManager(manager);
            eventsGrid.SetRequestManager(manager);
        }

        /// <summary>
        /// The order matters: InitializeComponent must run before any named child control is
        /// touched, and the request manager is assigned before any grid can send a request.
        /// </summary>
        public MTWindow()
        {
            // The handler is static and is added again on each construction, so each live or past
            // instance adds one more subscription to the AppDomain event.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitializeComponent();
            SetRequestManager(new MonitoringControls.Communications.RequestManager());
            // Both handlers run when the native handle is created; win_SourceInitialized also
            // hooks WindowProc, and both store the HwndSource that ResizeWindow depends on.
            this.SourceInitialized += new EventHandler(win_SourceInitialized);
            this.SourceInitialized += new EventHandler(InitializeWindowSource);

            // Handler for offline buttons: Ctrl+F in this window only, so other windows keep their Find.
            CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Find, new ExecutedRoutedEventHandler((x, y) => OfflineBtnHotKey())));

            //Subscription to <<Show Msg Detal>> stream statistic event
            this.AddHandler(StreamStatisticView.ShowStreamMessagesEvent, new StreamStatisticView.ShowStreamMessagesEventHandler(ShowStreamDetails_handler));
            //Subscription to <<Show Processes>> stream statistic event
            this.AddHandler(StreamStatisticView.ShowProcessesEvent, new StreamStatisticView.ShowProcessesEventHandler(ShowProcesses_handler));

            // Bindings in the XAML resolve against this window, which is why it implements
            // INotifyPropertyChanged.
            this.DataContext = this;

            // A Preview handler runs before the list view handles the click, so the context menu
            // is rebuilt for the row under the pointer before it opens.
            dataFileStatisticControl.dataFileStatisticGrid.dataGrid.PreviewMouseRightButtonDown += new MouseButtonEventHandler(DataFileStatGrid_PreviewMouseRightButtonDown);

            // Lets the step-details final-status view ask the activity grid to highlight the row
            // whose message-stat ID it sends.
            activityGrid1.stepDetailsViewer.FinalStatusView.OnHighlightRequested += new Action<string>(FinalStatusView_OnHighlightRequested);
        }

        private  void FinalStatusView_OnHighlightRequested(string obj)
        {
            activityGrid1.activityGrid.HighlightByMsgStatID(obj);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so every filter form exists before it is
        /// filled. Default empty strings blank the ID and name boxes, and the status default maps
        /// to "All".
        /// </summary>
        public MTWindow(DateTime from, DateTime to, string corrid = "", string bustaksid = "", string processname = "", string taskStatus = "ALL") : this()
        {
            SetTaskStatusFilter(taskStatus);
            SetDateTimeFilter(from, to);
            SetCorrIdFilter(corrid);
            SetBussTaskIdFilter(bustaksid);
            SetProcessNameFilter(processname);
        }

        /// <summary>
        /// Clears only the four filter forms; loaded grid rows stay until ResetAllData or a refresh
        /// replaces them.
        /// </summary>
        public void ResetFilters()
        {
            activityGrid1.filterForm.ClearFilter();
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.ClearFilter();
            streamStatisticsControl.filterFormControl.ClearFilter();
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.ClearFilter();
        }

        /// <summary>
        /// Empties the bound item collections in place, so each grid shows nothing until
        /// RefreshAllData or a tab's InitData loads rows again.
        /// </summary>
        public void ResetAllData()
        {
            activityGrid1.activityGrid.gridItems.Clear();
            fileStatisticsControl.dataFileStatisticGrid.gridItems.Clear();
            streamStatisticsControl.gridItems.Clear();
            dataFileStatisticControl.dataFileStatisticGrid.gridItems.Clear();
        }

        public void RefreshAllData()
        {
            activityGrid1.Refresh();
            fileStatisticsControl.dataFileStatisticGrid.Refresh();
            streamStatisticsControl.Refresh();
            dataFileStatisticControl.dataFileStatisticGrid.Refresh();
        }

        /// <summary>
        /// Each form's date picker and time control both receive the full DateTime; presumably the
        /// picker shows the date part and the time control the time part, so callers pass the
        /// combined moment once.
        /// </summary>
        public void SetDateTimeFilter(DateTime from, DateTime to)
        {
            activityGrid1.filterForm.fromdate.SelectedDate = from;
            activityGrid1.filterForm.todate.SelectedDate = to;
            activityGrid1.filterForm.fromtime.Value = from;
            activityGrid1.filterForm.totime.Value = to;

            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.fromdate.SelectedDate = from;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.todate.SelectedDate = to;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.fromtime.Value = from;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.totime.Value = to;

            streamStatisticsControl.filterFormControl.fromdate.SelectedDate = from;
            streamStatisticsControl.filterFormControl.todate.SelectedDate = to;
            streamStatisticsControl.filterFormControl.fromtime.Value = from;
            streamStatisticsControl.filterFormControl.totime.Value = to;

            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.fromdate.SelectedDate = from;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.todate.SelectedDate = to;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.fromtime.Value = from;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.totime.Value = to;
        }

        /// <summary>
        /// The same text goes into all four forms; an empty string clears them.
        /// </summary>
        public void SetCorrIdFilter(string corrid)
        {
            activityGrid1.filterForm.corrIdBox.Text = corrid;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.corrIdBox.Text = corrid;
            streamStatisticsControl.filterFormControl.corrIdBox.Text = corrid;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.corrIdBox.Text = corrid;
        }

        public void SetBussTaskIdFilter(string bustaksid)
        {
            activityGrid1.filterForm.busIdBox.Text = bustaksid;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.busIdBox.Text = bustaksid;
            streamStatisticsControl.filterFormControl.busIdBox.Text = bustaksid;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.busIdBox.Text = bustaksid;
        }

        public void SetProcessNameFilter(string processname)
        {
            activityGrid1.filterForm.procNameBox.Text = processname;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.procNameBox.Text = processname;
            streamStatisticsControl.filterFormControl.procNameBox.Text = processname;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.procNameBox.Text = processname;
        }

        /// <summary>
        /// Maps an upper-case status code to the display text the status boxes use. Matching is
        /// exact and case-sensitive, so "FAILED" gives "Only Failed", while "failed", null or any
        /// unknown code falls to default and gives "All".
        /// </summary>
        public void SetTaskStatusFilter(string taskstatus = "ALL")
        {
            var ts = "";
            switch (taskstatus)
            {
                case "SUCCESS":
                    ts = "Only Succesed"; break;
                case "FAILED":
                    ts ="Only Failed"; break;
                case "INPROGRESS":
                    ts = "Only Active"; break;
                case "NODATA":
                    ts = "Only With No Result Data"; break;
                case "NOSTATUS":
                    ts = "Only With NACK Status"; break;
                case "WARNING":
                    ts= "Only With Warnings"; break;
                default:
                    ts = "All"; break;

            }

            // The mapped text is written to all four forms, so every view filters on the same
            // status.
            activityGrid1.filterForm.TaskStatusBox.Text = ts;
            fileStatisticsControl.dataFileStatisticGrid.filterFormControl.TaskStatusBox.Text = ts;
            streamStatisticsControl.filterFormControl.TaskStatusBox.Text = ts;
            dataFileStatisticControl.dataFileStatisticGrid.filterFormControl.TaskStatusBox.Text = ts;
        }

        /// <summary>
        /// Finalizers run on the GC thread at a time that cannot be predicted; this only drops the
        /// static reference.
        /// </summary>
        ~MTWindow()
        {
            MainWindow = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the calling thread when at least one handler is attached; info
        /// is the name of the changed property.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Reacts to the stream-statistic view's routed "show messages" event. Checking MsgDetBtn
        /// switches to the message-details tab first, the view is cleared and its loader shown, and
        /// then details load for the stream's time range using the stream view's time offset.
        /// </summary>
        private void ShowStreamDetails_handler(object sender, StreamStatisticView.ShowStreamMessagesEventArgs e)
        {
            try
            {
                MsgDetBtn.IsChecked = true;
                messageDetailsControl.ClearView();
                messageDetailsControl.messageLogView.LoadBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderVisibility = Visibility.Visible;

                // The stream ID, the date and time bounds, the failed-only flag and the
                // application ID come straight from the event arguments; the final true is passed
                // through unchanged.
                messageDetailsControl.messageDetailsGrid.ShowDetails(e.streamid, e.start_d, e.end_t, e.start_t, e.end_d, activityGrid1.EJMDataStorage, streamStatisticsControl.TimeOffset, e.show_faild, e.app_id, true);
            }
            catch (Exception ex)
            {
                SolmeNex.Core.Utils.ReportException(ex);
            }
        }

        /// <summary>
        /// Reacts to the stream-statistic "show processes" event by resetting the activity filter
        /// to the event's time range, filtering, refreshing and switching to the workflow tab.
        /// </summary>
        private void ShowProcesses_handler(object sender, StreamStatisticView.ShowProcessessEventArgs e)
        {
            try
            {
                activityGrid1.filterForm.ClearFilter();
                activityGrid1.filterForm.fromdate.SelectedDate = e.fromd;
                activityGrid1.filterForm.todate.SelectedDate = e.tod;
                activityGrid1.filterForm.fromtime.Value = e.fromt;
                activityGrid1.filterForm.totime.Value = e.tot;

                // A workflow name takes precedence: when it is set, only the workflow is passed
                // and the profile is ignored; when it is null or empty, the profile is used.
                if (string.IsNullOrEmpty(e.workflow))
                   activityGrid1.ApplyFilter(null, e.profile, null);
                else
                    activityGrid1.ApplyFilter(null, null, e.workflow);

                // Refresh runs after the filter is applied so the request uses the new criteria;
                // the tab switch happens last, once the data is on its way.
                activityGrid1.Refresh();
                EJMBtn.IsChecked = true;
            }
            catch (Exception ex)
            {
                SolmeNex.Core.Utils.ReportException(ex);
            }
        }

        /// <summary>
        /// Shows the exception message in a fatal-error box and shuts the application down. If
        /// ExceptionObject is not an Exception, the cast throws, yet the finally block still
        /// requests shutdown.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                MessageBox.Show("A fatal error has occurred.  Please contact Northwind Systems with the following information:\n\n" + ex.Message, "Fatal Error");
                Application.Current.Shutdown();
            }
            finally
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Shows the tab buttons kept hidden: the Dimensions tab, and the i2i setup button that its
        /// Cancel hides.
        /// </summary>
        private void OfflineBtnHotKey()
        {
            // Both are collapsed in the normal layout; Ctrl+F is bound only in this window's
            // CommandBindings.
            DimensionsBtn.Visibility = Visibility.Visible;
            i2iSetupBtn.Visibility = Visibility.Visible;
        }

        #region WinFormsMax
        /// <summary>
        /// System-command message that ResizeWindow sends to start a native edge resize.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Null until SourceInitialized fires; ResizeWindow dereferences it, so it must not run
        /// before the handle exists.
        /// </summary>
        private HwndSource hwndSource;

        /// <summary>
        /// Adds WindowProc when an HwndSource already exists at template time.
        /// win_SourceInitialized adds the same hook on its own, so the resize and maximize logic
        /// does not depend on this override.
        /// </summary>
        public override void OnApplyTemplate()
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            if (source != null)
                source.AddHook(new HwndSourceHook(WindowProc));
        }
        /// <summary>
        /// Native hook that edits two messages in place: the maximize bounds and the pending
        /// size/position of a move or resize. It always returns zero and sets handled only in the
        /// cases it changed.
        /// </summary>
        private IntPtr WindowProc(
              IntPtr hwnd,
              int msg,
              IntPtr wParam,
              IntPtr lParam,
              ref bool handled)
        {
            
              switch (msg)
              {

                  // 0x24 is WM_GETMINMAXINFO. Marking it handled keeps the default processing from
                  // replacing the work-area bounds written by WmGetMinMaxInfo.
                  case 0x24:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    
                    break;
                  // Clamps a pending size to MinWidth/MinHeight. When it clamps, it also pins the
                  // position to the last unclamped one, so dragging the left or top edge past the
                  // minimum does not slide the window. Example: MinWidth 800, a drag asks for
                  // x=130, cx=750; cx becomes 800 and x returns to the last accepted x, say 100.
                  case 0x0046: //WM_WINDOWPOSCHANGING
                    WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                    //Don't process the message if the SWP_NOMOVE flag is set
                    if ((pos.flags & (int)SWP.NOMOVE) != 0)
                    {
                        return IntPtr.Zero;
                    }

                    // Leaves the message unhandled if the source has no root Window yet.
                    HwndSource source = HwndSource.FromHwnd(hwnd);
                    if (source != null)
                    {
                        Window window = (Window)source.RootVisual;
                        if (window == null)
                        {
                            return IntPtr.Zero;
                        }
                    }

                    // Set when either dimension was raised to its minimum; it decides between
                    // recording the position and restoring the earlier one.
                    bool updPosSize = false;
                    if (pos.cx < this.MinWidth)
                    {
                        pos.cx = (int)this.MinWidth;
                        updPosSize = true;
                    }
                    if (pos.cy < this.MinHeight)
                    {
                        pos.cy = (int)this.MinHeight;
                        updPosSize = true;
                    }

                    // Nothing was clamped: remember this position as the one to restore later and
                    // let the message through unchanged.
                    if (!updPosSize)
                    {
                        lastXCoord.x = pos.x;
                        lastXCoord.y = pos.y;
                        return IntPtr.Zero;
                    }
                    // If the very first size change was clamped, lastXCoord still holds (-1,-1),
                    // and that becomes the window position.
                    pos.x = lastXCoord.x;
                    pos.y = lastXCoord.y;
                    // Copies the edited struct back into the native buffer so Windows uses the
                    // clamped size and pinned position.
                    Marshal.StructureToPtr(pos, lParam, true);
                    handled = true;
                    break;
              }
              return (IntPtr)0;
        }
        /// <summary>
        /// Makes a maximized borderless window fill the work area of its nearest monitor instead of
        /// covering the taskbar. Example: monitor 0,0–1920,1080 with a 40-pixel taskbar at the
        /// bottom gives work area 0,0–1920,1040, so the maximized position is (0,0) and the size
        /// 1920×1040; a 60-pixel taskbar on the left gives position (60,0) and size 1860×1080.
        /// </summary>
        void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO m = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // When no monitor is found the struct is written back unchanged and Windows keeps its
            // defaults.
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // Position is relative to the monitor's own origin, which is why work-area edges
                // are subtracted from monitor edges rather than used directly.
                m.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                m.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                m.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                m.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }
            Marshal.StructureToPtr(m, lParam, true);
        }
        /// <summary>
        /// Fills the MONITORINFO passed by reference; cbSize must hold the struct size before the
        /// call.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// Flag 2 (MONITOR_DEFAULTTONEAREST) returns the monitor closest to the window even when
        /// the window lies on none.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);

        /// <summary>
        /// Declared as a class so the marshaler passes it by reference and GetMonitorInfo can fill
        /// it; the field initializer sets cbSize, which the native call requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// Computed from this type's own sequential layout, so adding or reordering fields
            /// changes what the native side is told.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        /// <summary>
        /// Matches the Win32 RECT: four sequential ints in left, top, right, bottom order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            public static readonly RECT Empty = new RECT();
            public int Width
            {
                get { return Math.Abs(right - left); }  // Abs needed for BIDI OS 
            }
            public int Height
            {
                // Unlike Width this is not wrapped in Abs, so a rect with top below bottom reports
                // a negative height.
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {

                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// True for zero or negative width or height, which is broader than being equal to
            /// Empty: RECT(10,10,10,50) is empty here yet differs from Empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }
            public override string ToString()
            {
                // Only the all-zero rect prints as {Empty}; other empty rects print their
                // coordinates.
                if (this == Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object obj)
            {
                if (!(obj is RECT))
                {
                    return false;
                }
                return (this == (RECT)obj);
            }

            /// <summary>
            /// Equal rects always hash equal, since the sum depends only on the four fields;
            /// different rects can share a sum, for example (0,0,1,2) and (2,1,0,0).
            /// </summary>
            public override int GetHashCode()
            {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }
            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }
            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        
        /// <summary>
        /// Used only by ResizeWindow to post a system command synchronously to this window.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Window-position flags as Win32 defines them; only NOMOVE is checked by WindowProc.
        /// </summary>
        private enum SWP : uint
        {
            NOSIZE = 0x0001,
            NOMOVE = 0x0002,
            NOZORDER = 0x0004,
            NOREDRAW = 0x0008,
            NOACTIVATE = 0x0010,
            FRAMECHANGED = 0x0020,  /* The frame changed: send WM_NCCALCSIZE */
            SHOWWINDOW = 0x0040,
            HIDEWINDOW = 0x0080,
            NOCOPYBITS = 0x0100,
            NOOWNERZORDER = 0x0200,  /* Don't do owner Z ordering */
            NOSENDCHANGING = 0x0400  /* Don't send WM_WINDOWPOSCHANGING */
        }

        /// <summary>
        /// Field order must match the native MINMAXINFO, because Marshal.PtrToStructure maps fields
        /// by position; WmGetMinMaxInfo sets only ptMaxSize and ptMaxPosition.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        /// <summary>
        /// Must match the native WINDOWPOS field for field; WindowProc reads and writes x, y, cx,
        /// cy and flags through it.
        /// </summary>
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        /// <summary>
        /// Values are the Win32 sizing-edge codes, added to the SC_SIZE command in ResizeWindow to
        /// choose which edge or corner follows the mouse.
        /// </summary>
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }

     
        /// <summary>
        /// Stores the HwndSource of the window that raised SourceInitialized; win_SourceInitialized
        /// stores the same source as well.
        /// </summary>
        private void InitializeWindowSource(object sender, EventArgs e)
        {
            this.hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
        }

        /// <summary>
        /// 61440 is SC_SIZE (0xF000); adding the edge code picks the edge, so Right sends 61442 and
        /// BottomRight 61448, and Windows then runs its own modal resize loop.
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }


        /// <summary>
        /// Presumably attached to the edge shapes' mouse-leave so the cursor goes back to the arrow
        /// once the pointer leaves a resize strip.
        /// </summary>
        protected void ResetCursor(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts a native resize from whichever edge shape was pressed. The edge comes only from
        /// the shape's Name, so XAML names must match these strings exactly; other senders or names
        /// are ignored.
        /// </summary>
        protected void Resize(object sender, MouseButtonEventArgs e)
        {
            Shape control = sender as Shape;
            if (control != null)
                switch (control.Name)
                {
                    case "ResizeN":
                        this.Cursor = Cursors.SizeNS;
                        ResizeWindow(ResizeDirection.Top);
                        break;
                    case "ResizeE":
                        this.Cursor = Cursors.SizeWE;
                        ResizeWindow(ResizeDirection.Right);
                        break;
                    case "ResizeS":
                        this.Cursor = Cursors.SizeNS;
                        ResizeWindow(ResizeDirection.Bottom);
                        break;
                    case "ResizeW":
                        this.Cursor = Cursors.SizeWE;
                        ResizeWindow(ResizeDirection.Left);
                        break;
                    case "ResizeNW":
                        this.Cursor = Cursors.SizeNWSE;
                        ResizeWindow(ResizeDirection.TopLeft);
                        break;
                    case "ResizeNE":
                        this.Cursor = Cursors.SizeNESW;
                        ResizeWindow(ResizeDirection.TopRight);
                        break;
                    case "ResizeSE":
                        this.Cursor = Cursors.SizeNWSE;
                        ResizeWindow(ResizeDirection.BottomRight);
                        break;
                    case "ResizeSW":
                        this.Cursor = Cursors.SizeNESW;
                        ResizeWindow(ResizeDirection.BottomLeft);
                        break;
                }
        }

        /// <summary>
        /// The cursor is changed only while the left button is up, so passing over another strip
        /// during a drag does not change the cursor mid-resize.
        /// </summary>
        protected void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Shape control = sender as Shape;
                if (control != null)
                    switch (control.Name)
                    {
                        case "ResizeN":
                        case "ResizeS":
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case "ResizeE":
                        case "ResizeW":
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case "ResizeNW":
                        case "ResizeSE":
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        case "ResizeNE":
                        case "ResizeSW":
                            this.Cursor = Cursors.SizeNESW;
                            break;
                    }
            }
        }

        /// <summary>
        /// DragMove throws InvalidOperationException unless the left mouse button is down, so this
        /// must stay attached to a left-button press.
        /// </summary>
        protected void DragWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        /// <summary>
        /// Runs after the visual tree is built: sets the titles, registers the power-resume
        /// handler, publishes the static MainWindow and wires the shared data storage into the
        /// views that need it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WndTitle.Text = "EJM Monitoring Tool";
            // The caption shows the current user and host as user@host.
            fakeTitle.Text = ZenraRel.GetUser() + "@" + ZenraRel.GetHost();
            this.Title =  ZenraRel.GetUser() + "@" + ZenraRel.GetHost();

            // SystemEvents is process-wide and static; this handler is not removed in
            // MainWindowMT_Closing.
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            //Set Global Main Window
            MainWindow = this;
            // Only the activity grid's storage is used; the file-statistic and file-processing
            // views receive the same instance, so all three read one data set. The four
            // subscriptions added here are the ones the Closing handler removes.
            if (activityGrid1.EJMDataStorage != null)
            {
                activityGrid1.EJMDataStorage.OnShowMessageDetails += EJMDataStorage_OnShowMessageDetails;
                activityGrid1.EJMDataStorage.OnShowFailedMessageDetails +=EJMDataStorage_OnShowFailedMessageDetails;
                activityGrid1.EJMDataStorage.OnRefreshProcessesRequested += EJMDataStorage_OnRefreshProcessesRequested;
                activityGrid1.EJMDataStorage.OnShowFileStatistic += EJMDataStorage_OnShowFileStatistic;
                fileStatisticsControl.SetDataStorage(activityGrid1.EJMDataStorage);
                fileprocessingGrid.SetDataStorage(activityGrid1.EJMDataStorage);
            }

            // Entitlements are shown grouped by each item's GroupHeader property through the
            // default collection view.
            UserRestrictionsList.ItemsSource = ZenraRel.IWSUserManager.GetMTEntitlments();
            var GroupedUsers = (CollectionView)CollectionViewSource.GetDefaultView(UserRestrictionsList.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupHeader");
            GroupedUsers.GroupDescriptions.Add(groupDescription);

            // Shows the entitlements info notice when the user manager is not supported.
            if (!ZenraRel.IWSUserManager.UserManagerSupported)
            {
                EntitlmentsInfo.Visibility = Visibility.Visible;
            }

            // With the RS setup flag the Dimensions tab is shown at load, without needing Ctrl+F.
            if (ZenraRel.IS_RS_SETUP)
            {
                DimensionsBtn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches from the shared storage so its events stop reaching this window after it
        /// closes.
        /// </summary>
        private void MainWindowMT_Closing(object sender, CancelEventArgs e)
        {
            if (activityGrid1.EJMDataStorage != null)
            {
                activityGrid1.EJMDataStorage.OnShowMessageDetails -= EJMDataStorage_OnShowMessageDetails;
                activityGrid1.EJMDataStorage.OnShowFailedMessageDetails -=EJMDataStorage_OnShowFailedMessageDetails;
                activityGrid1.EJMDataStorage.OnRefreshProcessesRequested -= EJMDataStorage_OnRefreshProcessesRequested;
                activityGrid1.EJMDataStorage.OnShowFileStatistic -= EJMDataStorage_OnShowFileStatistic;
            }
        }

        /// <summary>
        /// Opens the file-statistics tab for a time range. arg1 is the start and arg2 the end, both
        /// as text; arg3 fills the message-stat ID box and arg4 is matched anywhere in the file
        /// name. The range is widened by one hour on each side, so a start of 10:30 and an end of
        /// 11:00 give 09:30 to 12:00. If arg1 does not parse, nothing happens.
        /// </summary>
        private void EJMDataStorage_OnShowFileStatistic(string arg1, string arg2, String arg3, string arg4, DataStorage ds)
        {
            try
            {
                DateTime startDate = new DateTime();
                DateTime endDate = new DateTime();

                if (DateTime.TryParse(arg1, out startDate))
                {
                    // Old criteria are cleared first so only the values from this event take part
                    // in the request.
                    fileStatisticsControl.dataFileStatisticGrid.filterFormControl.ClearFilter();

                    FileStatisticsBtn.IsChecked = true;
                    fileStatisticsControl.dataFileStatisticGrid.LoaderVisibility = Visibility.Visible;

                    if (!string.IsNullOrEmpty(arg3))
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.msgStatIdBox.Text = arg3;

                    if (!string.IsNullOrEmpty(arg4))
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.fileNameBox.Text = "*" + arg4 + "*";

                    fileStatisticsControl.dataFileStatisticGrid.filterFormControl.fromdate.SelectedDate = startDate.AddHours(-1);
                    fileStatisticsControl.dataFileStatisticGrid.filterFormControl.fromtime.Value = startDate.AddHours(-1);
                    if (DateTime.TryParse(arg2, out endDate))
                    {
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.todate.SelectedDate = endDate.AddHours(1);
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.totime.Value = endDate.AddHours(1);
                    }
                    else
                    {
                        // With no parsable end, the to-date is one day after the start, and the
                        // to-time is 23:59:59 of that next day; a start of 10:30 gives a to-time
                        // of 23:59:59 the following day.
                        DateTime endDateDayStart = new DateTime(startDate.Year, startDate.Month, startDate.Day, 23, 59, 59);
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.todate.SelectedDate = startDate.AddDays(1);
                        fileStatisticsControl.dataFileStatisticGrid.filterFormControl.totime.Value = endDateDayStart.AddDays(1);
                    }

                    // The request is sent only after every filter field is set, so it reads the
                    // final criteria.
                    fileStatisticsControl.dataFileStatisticGrid.DoRequest();
                }
            }
            catch (Exception e)
            {
                SolmeNex.Core.Utils.ReportException(e);
            }
        }

        /// <summary>
        /// Raised by the shared storage when it wants the process list reloaded.
        /// </summary>
        void EJMDataStorage_OnRefreshProcessesRequested()
        {
            activityGrid1.Refresh();
        }

        /// <summary>
        /// Opens the message-details tab for a failed message. All three loaders, general, inbound
        /// and outbound, are shown before the load starts.
        /// </summary>
        void EJMDataStorage_OnShowFailedMessageDetails(string msgStatId, string msgDetailId, DataStorage ds)
        {
            try
            {
                MsgDetBtn.IsChecked = true;

                messageDetailsControl.ClearView();
                messageDetailsControl.messageLogView.LoadBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderVisibility = Visibility.Visible;
                messageDetailsControl.messageLogView.LoadInBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderInVisibility = Visibility.Visible;
                messageDetailsControl.messageLogView.LoadOutBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderOutVisibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(msgDetailId))
                {
                    // A non-numeric msgDetailId makes Convert.ToInt32 throw; the catch reports it,
                    // ShowFaild is not called, and the loaders stay visible.
                    messageDetailsControl.messageDetailsGrid.SetMsgDetailFilter(Convert.ToInt32(msgDetailId));
                }
                // Uses the activity grid's time offset; the trailing true and 1 are passed through
                // unchanged.
                messageDetailsControl.messageDetailsGrid.ShowFaild(msgStatId, ds, activityGrid1.activityGrid.TimeOffset, true, 1);
            }
            catch (Exception e)
            {
                SolmeNex.Core.Utils.ReportException(e);
            }
        }

        /// <summary>
        /// Same flow as the failed-message handler, but it calls ShowDetails, so the detail grid is
        /// not limited to failures.
        /// </summary>
        void EJMDataStorage_OnShowMessageDetails(string msgStatId, string msgDetailId, DataStorage ds)
        {
            try
            {
                MsgDetBtn.IsChecked = true;

                messageDetailsControl.ClearView();
                messageDetailsControl.messageLogView.LoadBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderVisibility = Visibility.Visible;
                messageDetailsControl.messageLogView.LoadInBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderInVisibility = Visibility.Visible;
                messageDetailsControl.messageLogView.LoadOutBoxDescr = "Loading details for message";
                messageDetailsControl.messageLogView.LoaderOutVisibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(msgDetailId))
                {
                    messageDetailsControl.messageDetailsGrid.SetMsgDetailFilter(Convert.ToInt32(msgDetailId));
                }

                messageDetailsControl.messageDetailsGrid.ShowDetails(msgStatId, ds, activityGrid1.activityGrid.TimeOffset, true, 1);
            }
            catch (Exception e)
            {
                SolmeNex.Core.Utils.ReportException(e);
            }
        }


        /// <summary>
        /// After the system resumes from sleep, a forced layout pass redraws the window.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Hooks WindowProc once the native handle exists, which is the earliest point
        /// HwndSource.FromHwnd can return a source, and stores the HwndSource for ResizeWindow.
        /// </summary>
        void win_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
            HwndSource mainWindowSrc = HwndSource.FromHwnd(mainWindowPtr);
            if (mainWindowSrc != null)
                mainWindowSrc.AddHook(WindowProc);
            this.hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
        }

        /// <summary>
        /// Shuts the application down only when the application's window collection is empty at the
        /// moment this window's Closed event runs.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            int count = Application.Current.Windows.Count;
            if (count == 0)
            {
                Application.Current.Shutdown();
            }
        }

        //--- Min-Max-Norm ----------------------------------------------------
        private void meMaxNormal(object sender, RoutedEventArgs e)
        {
            // The Tag doubles as state: the "normal" icon means the window is maximized now, so
            // clicking restores it, and the reverse. If Tag holds neither brush, nothing happens.
            if (MaxNormalWndStateBtn.Tag == _IconWinNormal)
            {
                this.WindowState = WindowState.Normal;
                MaxNormalWndStateBtn.Tag = _IconWinMax;
            }
            else if (MaxNormalWndStateBtn.Tag == _IconWinMax)
            {
                this.WindowState = WindowState.Maximized;
                MaxNormalWndStateBtn.Tag = _IconWinNormal;
            }
        }

        /// <summary>
        /// Minimizes without changing the maximize button's Tag, so restoring returns to the
        /// earlier state.
        /// </summary>
        private void meMin(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// A double click on the custom title bar toggles maximize; any other press starts a window
        /// drag.
        /// </summary>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                meMaxNormal(sender, e);
            else
                this.DragMove();
        }

        /// <summary>
        /// Child popups are added to the root grid, so they render inside this window above its
        /// content; the result is always true.
        /// </summary>
        public bool AddPopupChildWindow(PopupChildWindow popChildWnd)
        {
            RootGrid.Children.Add(popChildWnd);
            return true;
        }

        public bool AddCustomPopupWindow(UIElement popupCustomPopupWnd)
        {
            RootGrid.Children.Add(popupCustomPopupWnd);
            return true;
        }

        /// <summary>
        /// The window's XAML Name serves as its ID for the popup interface.
        /// </summary>
        public string GetWindowUID()
        {
            return this.Name;
        }

        public double GetActualWidth()
        {
            return this.ActualWidth;
        }

        public double GetActualHeight()
        {
            return this.ActualHeight;
        }

        /// <summary>
        /// Shows the log entries for the detail row the user selected, using the activity grid's
        /// time offset.
        /// </summary>
        private void messageDetailsGrid_SelectionChanged(object sender, MessageDetailsGrid.MsgDetailsGridEventArgs e)
        {
            messageDetailsControl.messageLogView.ShowDetails(e.SelectedItem.msg_detail_id.ToString(), e.SelectedItem.reference_no, activityGrid1.activityGrid.TimeOffset);
        }

        /// <summary>
        /// Builds a fresh context menu on each right-click. "Show in new window" is enabled only
        /// when a message-stat ID is loaded, and its click does nothing unless a detail row is
        /// selected.
        /// </summary>
        private void MsgDetBtn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu ctx = new ContextMenu();
            MenuItem mi_open_window = new MenuItem();
            mi_open_window.Header = "Show in new window";

            if (string.IsNullOrEmpty(messageDetailsControl.messageDetailsGrid.msg_stat_id_pub))
                mi_open_window.IsEnabled = false;
            else
                mi_open_window.IsEnabled = true;

            mi_open_window.Click += (sender1, e1) =>
            {
               var res = messageDetailsControl.messageDetailsGrid.dataGrid.SelectedItem as MsgDetailsGridItem;
               // The new window gets its own copy of the current message ID, stream name, storage
               // and offset, so it keeps showing them after the main view changes.
               if(res != null)
                   new MessageDetailsWindow.MessageDetailsWindow(messageDetailsControl.messageDetailsGrid.msg_stat_id_pub, res.stream_name, activityGrid1.EJMDataStorage, activityGrid1.activityGrid.TimeOffset).Show();
            };

            ctx.Items.Add(mi_open_window);

            MsgDetBtn.ContextMenu = ctx;
        }

        #region DataFeeds
        /// <summary>
        /// Finds the row under the right-click and builds a per-row context menu for it. Any
        /// failure while walking the visual tree is swallowed, leaving the grid with no context
        /// menu.
        /// </summary>
        private void DataFileStatGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first so a click on empty space or a header opens no menu left over from the
            // last row.
            dataFileStatisticControl.dataFileStatisticGrid.dataGrid.ContextMenu = null;
            int currentRowIndex = -1;
            ListViewItem lvItem = null;

            try
            {
                // Depends on the ListView template: first child a Border, its first child a
                // ScrollViewer exposing PART_ScrollContentPresenter. A different template makes a
                // cast throw, and the empty catch then leaves no menu.
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild((Border)VisualTreeHelper.GetChild(dataFileStatisticControl.dataFileStatisticGrid.dataGrid, 0), 0);
                ScrollContentPresenter scrollContentPresenter = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                System.Windows.Point point = e.GetPosition(scrollContentPresenter);
                // Hit-tests each row container's layout slot against the click point. Rows without
                // a generated container, such as those virtualized off screen, return null and are
                // skipped.
                for (int i = 0; i < dataFileStatisticControl.dataFileStatisticGrid.dataGrid.Items.Count; i++)
                    {
                        lvItem = dataFileStatisticControl.dataFileStatisticGrid.dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                        if (lvItem != null)
                        {
                            if (LayoutInformation.GetLayoutSlot(lvItem).Contains(point))
                            {
                                currentRowIndex = i;
                                break;
                            }
                        }
                    }

                // lvItem is trusted only when a row was matched, since the loop breaks with lvItem
                // on that row.
                if (currentRowIndex != -1)
                {
                    if (lvItem != null)
                    {
                        DataFileStatisticGridItem node = lvItem.Content as DataFileStatisticGridItem;
                        ContextMenu ctx = new ContextMenu();
                        // Download is disabled when the row has no data item or its status is "3".
                        MenuItem mi_download = new MenuItem
                        {
                            Header = "Download",
                            IsEnabled = node != null ? !node.status.Equals("3") : false
                        };
                        mi_download.Click += (m_sender1, m_e1) =>
                        {
                            // The extra true is what this Download click adds to the call the
                            // Locate item makes.
                            if (node != null)
                                dataFileStatisticControl.dataFileStatisticGrid.GetOriginatinCorrId(node.msg_stat_id.ToString(), true);
                        };


                        ctx.Items.Add(mi_download);

                        MenuItem mi_show_details = new MenuItem() { Header = "Show Message Detail" };
                        // Clears the details view, loads the row's message using this grid's time
                        // offset, then switches to the tab.
                        mi_show_details.Click += (m_sender, m_e) =>
                        {
                            messageDetailsControl.ClearView();
                            if (node != null)
                                messageDetailsControl.ShowDetails(node.msg_stat_id.ToString(), activityGrid1.EJMDataStorage, dataFileStatisticControl.dataFileStatisticGrid.TimeOffset);

                            MsgDetBtn.IsChecked = true;
                        };

                        ctx.Items.Add(mi_show_details);

                        // Locate is enabled only when the storage has no request in progress, the
                        // activity tree already has rows to search, and the row's status is not
                        // "3".
                        MenuItem mi_locate_corr_id = new MenuItem
                        {
                            Header = "Locate",
                            IsEnabled =  node!= null ? ((!activityGrid1.EJMDataStorage.IsRequestInProgress) && activityGrid1.activityGrid.activityTree.Items.Count > 0 && !node.status.Equals("3")) : false
                        };
                        // The lookup starts before LocatedataFile is subscribed, so a result
                        // raised synchronously inside the call would not reach it. LocatedataFile
                        // removes itself, so each click adds one subscription for one answer.
                        mi_locate_corr_id.Click += (m_sender, m_e) =>
                        {
                            if (node != null)
                                dataFileStatisticControl.dataFileStatisticGrid.GetOriginatinCorrId(node.msg_stat_id.ToString());
                            dataFileStatisticControl.dataFileStatisticGrid.OnUpdateStatus += new MonitoringControls.Components.DataFileStatisticGrid.DataFileStatisticGrid.CorrIdUpdateHandler(LocatedataFile);
                        };

                        ctx.Items.Add(mi_locate_corr_id);

                        dataFileStatisticControl.dataFileStatisticGrid.dataGrid.ContextMenu = ctx;
                    }
                }
            }
            catch
            {
            
            }
        }

        /// <summary>
        /// Takes the first event whose OriginatingCorrelationId equals the resolved ID and
        /// highlights its target in the activity tree, using the target correlation ID when set and
        /// the process correlation ID otherwise. If none matches, a dialog asks the user to align
        /// the time periods of the two tabs.
        /// </summary>
        private void LocatedataFile(object sender, MonitoringControls.Components.DataFileStatisticGrid.DataFileStatisticGrid.CorrIdUpdateEventArgs e)
        {
            var el = activityGrid1.dataEventsGrid.gridItems.Where(s => s.OriginatingCorrelationId.Equals(e.originCorrId)).FirstOrDefault();

            // Unsubscribed before any further work, so a later status update from another lookup
            // does not call this again.
            dataFileStatisticControl.dataFileStatisticGrid.OnUpdateStatus -= LocatedataFile;

            if (el != null)
            {
                if (!string.IsNullOrEmpty(el.TargetCorrelationId))
                    activityGrid1.activityGrid.HighlightItemByCorrID(el.TargetCorrelationId, true);
                else
                    activityGrid1.activityGrid.HighlightItemByCorrID(el.TargetProcessCorrelationId, true);

                EJMBtn.IsChecked = true;
                // The tab is switched before the event row is selected, so the selection happens
                // in the now-visible view.
                activityGrid1.dataEventsGrid.eventsGrid.SelectedItem = el;
            }
            else
            {
                var res = TaskDialog.Show(new TaskDialogOptions
                {
                    MainIcon = VistaTaskDialogIcon.Information,
                    Title = "Information",
                    Content = "File not found. Please check that the time period in the \"Workflow\" tab matches or includes the time period in the \"External Data\" tab",
                    CustomButtons = new string[] { "&OK" },
                    AllowDialogCancellation = false
                });
            }
        }

        #endregion

        #region Entitlements


        /// <summary>
        /// Opens the clicked button's context menu directly below it on a left click; the button
        /// must already have a ContextMenu assigned.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button s = sender as Button;

            if (s != null)
            {
                s.ContextMenu.IsEnabled = true;

                s.ContextMenu.PlacementTarget = sender as Button;
                s.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                s.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes this window; Window_Closed then shuts the application down if no other windows
        /// remain.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Reinit jcache
        /// <summary>
        /// Asks the shared storage to rebuild its full step-details cache.
        /// </summary>
        private void reinitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            activityGrid1.EJMDataStorage.ReinitFullStepDetailsCache();
        }
        #endregion

        #region Json test

        /// <summary>
        /// Sends the fixed request from GetRequest asynchronously, with ShowAsyncCompletedJ as the
        /// completion callback and an empty path argument.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Action<SolmeNex.DataExchange.WSWelriLorAnsw, string> ded = new Action<SolmeNex.DataExchange.WSWelriLorAnsw, string>(ShowAsyncCompletedJ);
            var req = GetRequest();
            SolmeNex.DataExchange.WSWelriLor.WSSendDBRequestAsync(req, ded, "");
        }

        private void ShowAsyncCompletedJ(SolmeNex.DataExchange.WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
            }
            else
            {
            }
        }

        /// <summary>
        /// Returns a constant XML request holding one SQL query for the OCI driver and one for
        /// OLEDB, both returning the database or server name as out_client_id.
        /// </summary>
        internal string GetRequest(string instance = "")
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><EVENT><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">SELECT ora_database_name AS out_client_id FROM dual</IMPL><IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">select @@SERVERNAME as out_client_id</IMPL><INPUT_PAR></INPUT_PAR><RESULT_PAR></RESULT_PAR></EVENT><REQUEST><MSG_TYPE>MTQUERY</MSG_TYPE><SUB_MSG_TYPE>EXEC_CUSTOM_SQL</SUB_MSG_TYPE><INPUT_PAR></INPUT_PAR></REQUEST></EagleDBMLRequest>";
        }

        #endregion

        #region i2iSetup

        /// <summary>
        /// Opening the i2i tab shows whether this environment is a hub or a spoke.
        /// </summary>
        private void i2iBtn_Click(object sender, RoutedEventArgs e)
        {
            i2iControl.RefreshStatus();
        }

        private void RunDeltabtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the delta-reset dialog modally, owned by this window so it stays above it.
        /// </summary>
        internal void ResetDelta_Click(object sender, RoutedEventArgs e)
        {
            DeltaReset form = new DeltaReset();
            form.Owner = this;
            form.ShowDialog();
        }

        private void RunFullbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the profile dialog modally, owned by this window.
        /// </summary>
        internal void Openbtn_Click(object sender, RoutedEventArgs e)
        {
            OpenProfileWindow form = new OpenProfileWindow();
            form.Owner = this;
            form.ShowDialog();
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Ctrl+F (OfflineBtnHotKey) makes it visible again.
        /// </summary>
        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            i2iSetupBtn.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Each time the tab button becomes checked, the view loads its data again.
        /// </summary>
        private void StreamStatisticsBtn_Checked(object sender, RoutedEventArgs e)
        {
            streamStatisticsControl.InitData();
        }

        private void FileStatisticsBtn_Checked(object sender, RoutedEventArgs e)
        {
            fileStatisticsControl.dataFileStatisticGrid.InitData();
        }

        private void maintenanceBtn_Checked(object sender, RoutedEventArgs e)
        {
            maintananceGrid.InitData();
        }

        /// <summary>
        /// Copies a screenshot of the whole window to the clipboard. The size is the window's
        /// actual width and height rounded by Convert.ToInt32, which rounds halves to even, so
        /// 1023.5 gives 1024 and 1022.5 gives 1022, rendered at 96 DPI.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            RenderTargetBitmap rtb = new RenderTargetBitmap(Convert.ToInt32(this.ActualWidth), Convert.ToInt32(this.ActualHeight), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(this);

            PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

            // The render is round-tripped through an in-memory PNG; OnLoad caching decodes it
            // fully during EndInit, so the image stays usable after the stream is disposed.
            BitmapImage bitmapImage = new BitmapImage();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                pngEncoder.Save(ms);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
            }

            System.Windows.Clipboard.SetImage(bitmapImage);
        }

        /// <summary>
        /// Loads the events grid when its tab is checked, the same pattern as the other tab
        /// buttons.
        /// </summary>
        private void TestBtn_Checked(object sender, RoutedEventArgs e)
        {
            eventsGrid.InitData();
        }

        #region RSSetup
        /// <summary>
        /// Loads the dimensions view when its tab is checked; the button is visible only with the
        /// RS setup flag or after Ctrl+F.
        /// </summary>
        private void DimensionsBtn_Checked(object sender, RoutedEventArgs e)
        {
            DimensionsGrid.InitData();
        }
        #endregion
    }

}
