/*
 * Hosts the main window of the panel editor: a custom-chromed WPF window that opens a panel chosen
 * in a popup menu, loads it on a background task, fills the xPanel spreadsheet with it, and
 * switches the view between extension editing and profile editing when the ribbon tab changes. The
 * ribbon tab index drives ResetTabContent, which flips the shared XMLPanel column constants and
 * the visible inner tabs; Ribbon_SelectionChanged then reloads the current panelWorker data for
 * that mode. panelWorker is the shared state: each menu choice replaces it, and the save, preview
 * and reload handlers read its url, data and transaction type. A Win32 message hook keeps the
 * maximized window within the monitor work area and stops the window sliding while it is shrunk
 * below its minimum size, and named edge shapes start system resizing.
 */
using System;
using System.IO.Compression;
using SolmeNex;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using TaskDialogInterop;
using XSpreadSheet;
using XSpreadSheet.Grid;
using XPanels.Controls.Export_And_Import.Extensions;
using XPanels.Controls.Export_and_Import.Profiles;
using XPanels.Controls.Preview;
using System.Collections.Generic;
using XSpreadSheet.Tests;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Effects;

namespace XPanels
{
    /// <summary>
    /// *
    /// * XPanels main application class
    /// *
    /// </summary>
    public partial class MainWindow : Window, IWindowCanPopupGlobalChildWindow, INotifyPropertyChanged
    {

        /// <summary>
        /// Holds the url, data and expand flag of the panel last chosen and is replaced on every
        /// menu choice; the constructor gives it a parameterless instance so handlers that read it
        /// before any choice have an object to read.
        /// </summary>
        public XPanels.Controls.PanelWorker panelWorker;
        /// <summary>
        /// The popup host shared by every dialog opened here (panel menu, export, SQL preview,
        /// migration); the constructor adds it to RootGrid.
        /// </summary>
        public SolmeNex.Core.PopupChildWindow subWindow = new SolmeNex.Core.PopupChildWindow(false);
        /// <summary>
        /// Recreated by showPanelMenu each time the menu opens; panelMenu_OnNext writes the chosen
        /// panel's group and base element back into it.
        /// </summary>
        public PanelMenu panelMenu = null;
        ExportWindow ew = null;
        /// <summary>
        /// Maps a state name to a ControlsRuleState that UpdateRibbonControlsStates can apply.
        /// </summary>
        public Dictionary<String, ControlsRuleState> SavedControlsRuleStates = new Dictionary<string, ControlsRuleState>();
        /// <summary>
        /// Filled by CreateAvailableRibbonControlsArray with ribbon buttons, check boxes and
        /// application menu items keyed by their Name; a later control with the same name
        /// overwrites an earlier one.
        /// </summary>
        public Dictionary<string, object> AvailableRibbonControls = new Dictionary<string, object>();

        /// <summary>
        /// Static brushes shared by all windows; the two window-state icons also act as markers in
        /// MaxNormalWndStateBtn.Tag, which meMaxNormal compares by reference.
        /// </summary>
        public static ImageBrush _IconToMinRibbonBtn = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/to_min_ribbon.png")));
        public static ImageBrush _IconToMaxRibbonBtn = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/to_max_ribbon.png")));
        public static ImageBrush _IconWinNormal = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/win_norm.png")));
        public static ImageBrush _IconWinMax = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/XPanels;component/icons/win_max.png")));

        private bool _isEnabledElement = true;
        private string _nameMenuSave = "";
        private Canvas canvas = new Canvas();
        private PointCollection lst = new PointCollection();
        public string version = "";

        /// <summary>
        /// The link of the loaded panel, and the schemas whose types a panel may extend.
        /// </summary>
        public string PanelLookup { get { return panelWorker.url; } }
        public System.Xml.Schema.XmlSchemaSet CurrentSchemaSet { get; } = new System.Xml.Schema.XmlSchemaSet();

        // Code for Window Resize
        private HwndSource hwndSource;
        /// <summary>
        /// Screen position from the last position-change message whose size was at or above the
        /// minimum; WindowProc moves the window back here when it clamps a size, and the value
        /// stays (-1, -1) until the first such message arrives.
        /// </summary>
        private POINT lastXCoord = new POINT(-1, -1);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed must match the
        /// property so bindings against the DataContext set in the constructor refresh.
        /// </summary>
        public void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Bound through the window's DataContext; the setter notifies on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsEnabledElement
        {
            get { return _isEnabledElement; }
            set
            {
                _isEnabledElement = value;
                OnPropertyChanged("IsEnabledElement");
            }
        }

        /// <summary>
        /// Caption of the save command; ResetTabContent sets it to "Save Profile" or "Save
        /// Extension" to match the selected ribbon tab.
        /// </summary>
        public string NameMenuSave
        {
            get { return _nameMenuSave; }
            set
            {
                _nameMenuSave = value;
                OnPropertyChanged("NameMenuSave");
            }
        }
        
        /// <summary>
        /// Sets up the window in extension mode, matching the else branch of ResetTabContent.
        /// InitializeComponent has to run first because the lines after it use named XAML elements
        /// such as xPanel and RootGrid.
        /// </summary>
        public MainWindow()
        {
            
            InitializeComponent();
            // Makes the window its own binding source for IsEnabledElement and NameMenuSave.
            DataContext = this;

            xPanel.ParentControl = this;
            xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected = false;
            panelWorker = new XPanels.Controls.PanelWorker();

            // Extension mode puts fields in column 1 and headers in column 0; these static values
            // are shared by all XMLPanel instances and are swapped in profile mode.
            XMLPanel.COL_FIELDS = 1;
            XMLPanel.COL_HEADERS = 0;
            NameMenuSave = "Save Extension";
            SolmeNex.Core.Utils.SubActiveWindow = this;

            UpdateUserInfo(ZenraRel.user, ZenraRel.host);

            // In offline mode the version is not fetched, and UpdateUserInfo does not fill the
            // user label; otherwise the version is read on a worker thread that the constructor
            // does not wait for.
            if (!SolmeNex.Core.ZenraRel.isOfflineModeEnabled)
                Task.Factory.StartNew(() => this.version = XPanels.Controls.WConfigData.profileVersion);

            //Window Resize
            SourceInitialized += win_SourceInitialized;

            // Both SourceInitialized handlers store hwndSource, which ResizeWindow needs; the
            // window handle exists only once the source is initialized.
            this.SourceInitialized += new EventHandler(this.InitializeWindowSource);

            // Runs after InitializeComponent, so the ribbon's tabs, groups and menus already exist
            // to be collected.
            CreateAvailableRibbonControlsArray();

            // Adds the shared popup to RootGrid and makes it the global popup target.
            AddPopupChildWindow(subWindow);
            popup.GlobalWindow = subWindow;
        }

        #region Resize main Window

        /// <summary>
        /// Installs WindowProc on the native window and keeps its HwndSource for ResizeWindow; this
        /// can only happen after the window handle exists.
        /// </summary>
        private void win_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
            this.hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
        }

        private void showPanelMenu()
        {
            // Builds a fresh menu each time and tells it whether profile mode is active; its
            // OnNext event leads to panelMenu_OnNext.
            panelMenu = new PanelMenu(this.xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected);
            panelMenu.OnNext += panelMenu_OnNext;
            subWindow.Show("Select Panel", panelMenu, 300, 250, -1, -1, true, false, true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            subWindow.Close();
        }

        #region - handler next panel

        /// <summary>
        /// Loads the chosen panel. The menu popup closes and the wait block shows before the work
        /// moves to a background thread in LoadPanelInBackground.
        /// </summary>
        private async void panelMenu_OnNext(object sender, PanelMenu.PanelLoadArgs e)
        {
            subWindow.Close();

            xPanel.ShowWaitingBlockWithoutText();

            // Replaces the shared worker before loading, so later tab switches and saves act on
            // this panel even if its load fails.
            panelWorker = new XPanels.Controls.PanelWorker(e.link);
            // The expand flag travels with the worker to setPanel, both here and in SetPanels.
            panelWorker.isExpand = e.isExpandAll.Value;

            if (panelMenu != null)
            {
                panelMenu.baseGroupName = panelWorker.transactionType;
                panelMenu.baseElement = panelWorker.baseElement;
            }


            // Awaiting keeps the handler on the UI thread while LoadData and setPanel run on a
            // pool thread.
            await Task.Factory.StartNew(LoadPanelInBackground);
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change goes through Dispatcher.Invoke. On success
        /// it enables Expand and Collapse and hides the wait block; an invalid worker or a thrown
        /// exception instead shows DescribeError in the wait block.
        /// </summary>
        private void LoadPanelInBackground()
        {
            panelWorker.LoadData();

            if (panelWorker.IsValid)
            {
                try
                {
                    xPanel.setPanel(panelWorker.data, panelWorker.url, panelWorker.isExpand);

                    this.Dispatcher.Invoke(() =>
                    {
                        SetAnotherEnabled();
                        xPanel.HideWatingBlock();
                        xPanel.spreadSheet.SpreadSheet.UpdateVisabilePropertyToCheckBox();
                    });
                }
                catch (Exception fault)
                {
                    // Storing the message on the worker lets both failure paths show the error the
                    // same way, through DescribeError.
                    panelWorker.DescribeError = fault.Message;
                    this.Dispatcher.Invoke(() => xPanel.ShowWaitingBlockWithText(panelWorker.DescribeError, true));
                }
            }
            else
            {
                this.Dispatcher.Invoke(() => xPanel.ShowWaitingBlockWithText(panelWorker.DescribeError, true));
            }
            

        }

        #endregion
        /// <summary>
        /// After a successful load, Expand and Collapse are enabled; Save As waits for a profile
        /// to be chosen or saved.
        /// </summary>
        private void SetAnotherEnabled()
        {
            rBtnSaveAsPanel.IsEnabled = false;
            rBtnExpand.IsEnabled = true;
            rBtnCollapse.IsEnabled = true;
        }

        #region - Handlers for Menu-form
        private void AddExtensionBtn_Click(object sender, RoutedEventArgs e)
        {
            xPanel.AddNewExtension();
        }

        private void SaveAllBtn_Click(object sender, RoutedEventArgs e)
        {
            xPanel.SaveAllExtensions();
        }

        /// <summary>
        /// The application-menu Save follows the mode: in extension mode it saves the selected
        /// extension, and in profile mode it runs the same path as the Save Profile ribbon button.
        /// </summary>
        private void SaveBtnApp_Click(object sender, RoutedEventArgs e)
        {
            if(!this.xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected)
                xPanel.SaveSelectedExtension();
            else
                rBtnSavePanel_Click(sender, e);
        }
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            xPanel.SaveSelectedExtension();
        }

        private void OpenBtn_Click(object sender, RoutedEventArgs e)
        {
            showPanelMenu();
        }

        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region - main menu interaction handlers
        /// <summary>
        /// A double-click on the title bar toggles between maximized and normal; any other press
        /// drags the window.
        /// </summary>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                meMaxNormal(sender, e);
            else
                DragMove();
        }

        /// <summary>
        /// The button's Tag holds the icon for the state a click will switch to; if Tag holds
        /// neither shared brush, a click does nothing.
        /// </summary>
        private void meMaxNormal(object sender, RoutedEventArgs e)
        {
            if (MaxNormalWndStateBtn.Tag == _IconWinNormal)
            {
                WindowState = WindowState.Normal;
                MaxNormalWndStateBtn.Tag = _IconWinMax;
            }
            else if(MaxNormalWndStateBtn.Tag == _IconWinMax)
            {
                WindowState = WindowState.Maximized;
                MaxNormalWndStateBtn.Tag = _IconWinNormal;
            }

            
        }

        private void meMin(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #endregion

        #region Resize main window

        /// <summary>
        /// Also hooks WindowProc when the template is applied; the handle comes from
        /// WindowInteropHelper.
        /// </summary>
        public override void OnApplyTemplate()
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Filters two window messages: the one handled by WmGetMinMaxInfo, and the one whose
        /// lParam points to a WINDOWPOS about to be applied. For the second, a requested size below
        /// MinWidth or MinHeight is raised to the minimum and the position reset to lastXCoord, so
        /// dragging the left or top edge past the minimum leaves the window in place instead of
        /// pushing it across the screen.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
                case 0x0046:
                    WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                    // With the no-move flag set, the x and y in the structure don't apply, so the
                    // message passes through untouched and lastXCoord isn't updated.
                    if ((wp.flags & (int)SWP.NOMOVE) != 0)
                    {
                        return IntPtr.Zero;
                    }

                    Window wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                    if (wnd == null)
                    {
                        return IntPtr.Zero;
                    }
                    bool isSetSize = false;
                    // Example: with MinWidth 800 and the window at x = 100, dragging the left edge
                    // to request x = 120, cx = 780 gives cx = 800 and x back at 100, the last
                    // unclamped position.
                    if (wp.cx < MinWidth)
                    {
                        wp.cx = (int)MinWidth;
                        isSetSize = true;
                    }
                    if (wp.cy < MinHeight)
                    {
                        wp.cy = (int)MinHeight;
                        isSetSize = true;
                    }

                    // An acceptable size just records the position and lets the message through
                    // unchanged.
                    if (!isSetSize)
                    {
                        lastXCoord.x = wp.x;
                        lastXCoord.y = wp.y;
                        return IntPtr.Zero;
                    }

                    wp.x = lastXCoord.x;
                    wp.y = lastXCoord.y;
                    // Writes the clamped structure back into the message memory so the new values
                    // take effect; handled marks the message as processed.
                    Marshal.StructureToPtr(wp, lParam, true);
                    handled = true;
                    break;
            }
            return (IntPtr)0;
        }
        /// <summary>
        /// Fills the maximized bounds from the nearest monitor: the position is the work area's
        /// offset from the monitor origin, and the size is the work area's size. Example: a monitor
        /// at 0,0–1920,1080 with a work area of 0,0–1920,1040 gives position (0,0) and size
        /// 1920×1040, so a maximized window stops above a 40-pixel taskbar. If no monitor is found,
        /// the structure is written back unchanged.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #region [DllImports] [Structures] [Enums]

        /// <summary>
        /// User32 imports that WmGetMinMaxInfo uses to find the monitor nearest the window and read
        /// its full and work rectangles.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// cbSize is set to the marshaled size of the class before the call, as GetMonitorInfo
        /// requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        /// <summary>
        /// A native rectangle stored as four edges; equality compares all four, Width takes the
        /// absolute difference of left and right, and Height takes the plain difference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public static readonly RECT Empty;
            public int left;
            public int top;
            public int right;
            public int bottom;

            public int Width { get { return Math.Abs(right - left); } }  // Abs needed for BIDI OS
            public int Height { get { return bottom - top; } }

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
            /// Empty when right is not past left or bottom is not past top, so a zero-width or
            /// inverted rectangle counts as empty.
            /// </summary>
            public bool IsEmpty { get { return left >= right || top >= bottom; } }
            /// <summary>
            /// Prints "RECT {Empty}" when all four edges are zero, otherwise each edge by name.
            /// </summary>
            public override string ToString()
            {
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }
            public override bool Equals(object obj)
            {
                if (!(obj is System.Windows.Rect)) { return false; }
                return (this == (RECT)obj);
            }
            public override int GetHashCode() { return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode(); }
            public static bool operator ==(RECT rect1, RECT rect2) { return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom); }
            public static bool operator !=(RECT rect1, RECT rect2) { return !(rect1 == rect2); }
        }
        /// <summary>
        /// Layout of the position record carried in the message lParam; cx and cy are the requested
        /// width and height that WindowProc clamps.
        /// </summary>
        internal struct WINDOWPOS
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
        /// A sequential pair of ints used for lastXCoord and inside MINMAXINFO; the field order
        /// follows the native layout.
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
        /// Five points in native order; only ptMaxSize and ptMaxPosition are changed here.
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
        /// Position-change flag bits; WindowProc tests only NOMOVE.
        /// </summary>
        private enum SWP : uint
        {
            NOSIZE = 0x0001,
            NOMOVE = 0x0002,
            NOZORDER = 0x0004,
            NOREDRAW = 0x0008,
            NOACTIVATE = 0x0010,
            FRAMECHANGED = 0x0020,
            SHOWWINDOW = 0x0040,
            HIDEWINDOW = 0x0080,
            NOCOPYBITS = 0x0100,
            NOOWNERZORDER = 0x0200,
            NOSENDCHANGING = 0x0400,
        }
        #endregion

        // Resize Window via mouse feature
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Sent by ResizeWindow to start a system resize loop from code.
        /// </summary>
        private const int WM_SYSCOMMAND = 274;
        /// <summary>
        /// Values 1 to 8 are added to the system command in ResizeWindow, so their order must match
        /// the edge codes the system expects for each side and corner.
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
            BottomRight = 8,
        }

        private void InitializeWindowSource(object sender, EventArgs e)
        {
            this.hwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
        }

        /// <summary>
        /// Asks the system to start resizing from the given edge; the base command value plus the
        /// direction chooses the edge. It needs hwndSource, which is set once the source is
        /// initialized.
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            SendMessage(this.hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        protected void ResetCursor(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// A mouse-down on one of the named edge shapes sets the matching cursor and starts the
        /// resize; a shape with any other name does nothing.
        /// </summary>
        protected void Resize(object sender, MouseButtonEventArgs e)
        {
            Shape rect = sender as Shape;
            switch (rect.Name)
            {
                case "ResizeN":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Top);
                    break;
                case "ResizeE":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Right);
                    break;
                case "ResizeS":
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Bottom);
                    break;
                case "ResizeW":
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Left);
                    break;
                case "ResizeNW":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;
                case "ResizeNE":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.TopRight);
                    break;
                case "ResizeSE":
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;
                case "ResizeSW":
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;
            }
        }

        /// <summary>
        /// Sets the hover cursor for an edge shape only while the left button is up, so crossing
        /// another edge during a drag doesn't change it; ResetCursor restores the arrow.
        /// </summary>
        protected void DisplayResizeCursor(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Shape rect = sender as Shape;
                switch (rect.Name)
                {
                    case "ResizeN":
                    case "ResizeS":
                        this.Cursor = System.Windows.Input.Cursors.SizeNS;
                        break;
                    case "ResizeE":
                    case "ResizeW":
                        this.Cursor = System.Windows.Input.Cursors.SizeWE;
                        break;
                    case "ResizeNW":
                    case "ResizeSE":
                        this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                        break;
                    case "ResizeNE":
                    case "ResizeSW":
                        this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                        break;
                }
            }
            
        }

        #endregion
        /// <summary>
        /// Lets other chrome areas move the window by dragging.
        /// </summary>
        protected void DragWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region - Dynamically created main menu buttons availability

        /// <summary>
        /// A named rule for ribbon control availability: a disable value per listed control, plus a
        /// default for every control not listed.
        /// </summary>
        public struct ControlsRuleState
        {
            public string StateName;
            public Dictionary<string, bool> Dic_ControlName_DisableValue;
            public bool DefaultDisableValue;
        }

        /// <summary>
        /// Walks the ribbon's logical tree (tabs, then groups, then their buttons and check boxes),
        /// then the quick access toolbar buttons and the application menu items, storing each under
        /// its Name. Only direct children at those levels are found, so controls nested below them
        /// aren't collected.
        /// </summary>
        public void CreateAvailableRibbonControlsArray()
        {
            //The RebbonTab don't have the children we need for backward process - so we use this function for getting them by dynamically creating

            foreach (object item in LogicalTreeHelper.GetChildren(this.Ribbon))
            {
                object item1 = item;
                if (item1 is RibbonTab)
                {

                    foreach (object item2 in LogicalTreeHelper.GetChildren((RibbonTab)item1))
                    {
                        if (item2 is RibbonGroup)
                        {
                            foreach (var item3 in LogicalTreeHelper.GetChildren((RibbonGroup)item2))
                            {
                                if (item3 is RibbonButton)
                                {
                                    AvailableRibbonControls[((RibbonButton)item3).Name] = (RibbonButton)item3;
                                }
                                if (item3 is RibbonCheckBox)
                                {
                                    AvailableRibbonControls[((RibbonCheckBox)item3).Name] = (RibbonCheckBox)item3;
                                }
                            }
                        }
                    }
                }
            }

            //Get buttons of another RibbonTab's parts
            if (this.Ribbon.QuickAccessToolBar != null)
            {
                foreach (object item in LogicalTreeHelper.GetChildren(this.Ribbon.QuickAccessToolBar))
                {
                    if (item is RibbonButton)
                    {
                        AvailableRibbonControls[((RibbonButton)item).Name] = (RibbonButton)item;
                    }
                }
            }

            foreach (object item in LogicalTreeHelper.GetChildren(this.Ribbon.ApplicationMenu))
            {
                if (item is RibbonApplicationMenuItem)
                {
                    AvailableRibbonControls[((RibbonApplicationMenuItem)item).Name] = (RibbonApplicationMenuItem)item;
                }
            }
        }

        /// <summary>
        /// Applies a rule to every collected control: a control listed in the rule's dictionary
        /// gets its own value, and all others get DefaultDisableValue. Example: a default of true
        /// with only rBtnExpand → false disables everything except rBtnExpand.
        /// </summary>
        public void UpdateRibbonControlsStates(ControlsRuleState ControlRuleStateToProcess)
        {
            foreach (string controlName in this.AvailableRibbonControls.Keys)
            {
                object control = this.AvailableRibbonControls[controlName];

                //clean variables for the next iteration
                bool disableValue = ControlRuleStateToProcess.DefaultDisableValue;
                bool dicDisableValue = false;

                //Find specific value of the disable for current control and if it not exist then set default value
                if (ControlRuleStateToProcess.Dic_ControlName_DisableValue.TryGetValue(controlName, out dicDisableValue)){
                    disableValue = dicDisableValue;
                }

                this.DisableRibbonControl(control, disableValue);
            }
        }

        /// <summary>
        /// Looks a control up by name in the ribbon's name scope and, when found, disables or
        /// enables it through the object overload.
        /// </summary>
        protected void DisableRibbonControl(string controlName, bool disable)
        {
            RibbonButton controlButton = (RibbonButton)this.Ribbon.FindName(controlName);

            if (controlButton != null)
            {
                this.DisableRibbonControl(controlButton, disable);
            }
        }

        /// <summary>
        /// Changes only the three collected control types and ignores any other object; disable =
        /// true sets IsEnabled to false.
        /// </summary>
        protected void DisableRibbonControl(object control, bool disable)
        {
            if (control is RibbonButton || control is RibbonCheckBox || control is RibbonApplicationMenuItem)
            {
                ((FrameworkElement)control).IsEnabled = !disable;
            }

            // You can add other controls into this function to disable.
        }

        #endregion

        private void MinMaxRibbonBtn_Click(object sender, RoutedEventArgs e)
        {
            Ribbon.IsMinimized = !Ribbon.IsMinimized;
        }

        #region - popup overrides - IWindowCanPopupGlobalChildWindow members - new floated popup
        /// <summary>
        /// Hosts popups as children of RootGrid so they draw over the window content; both add
        /// methods return true in every case.
        /// </summary>
        public bool AddPopupChildWindow(SolmeNex.Core.PopupChildWindow popChildWnd)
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
        /// Uses the window's XAML Name as its identifier for the popup host.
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
        #endregion

        #region - OS authorization controls

        /// <summary>
        /// In online mode shows "user@host" in the label; in offline mode the label keeps what the
        /// XAML defines.
        /// </summary>
        protected void UpdateUserInfo(String user = "", String host = "")
        {
            if (!SolmeNex.Core.ZenraRel.isOfflineModeEnabled)
                userHostLabel.Text = user + "@" + host;
        }

        #endregion

        #region - New Ribbon handlers


        private void rBtnOpenPanel_Click(object sender, RoutedEventArgs e)
        {
            showPanelMenu();
        }

        /// <summary>
        /// Splits the panel title on ':' and treats the second part as the profile name. With no
        /// colon, or nothing after it, the selected panel is saved without a name; otherwise the
        /// user confirms overwriting that profile, and No turns the save into Save As. Example:
        /// "Orders:Default" asks about overwriting "Default", while "Orders" or "Orders:" saves
        /// directly. An empty title does nothing.
        /// </summary>
        private void rBtnSavePanel_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(xPanel.panelName.Text))
                return;
            String[] arrTextBlockNameArgs = xPanel.panelName.Text.Split(':');

            if (arrTextBlockNameArgs.Count() == 1 || String.IsNullOrEmpty(arrTextBlockNameArgs[1]))//save profile by Profile name
            {
                xPanel.SaveSelectedPanel();
            }
            else
            {
                var questionDialogResult = TaskDialog.ShowMessage(Utils.SubActiveWindow, "Would you like  to overwrite this profile?", "Save", TaskDialogCommonButtons.YesNo, VistaTaskDialogIcon.Warning);
                if (questionDialogResult == TaskDialogSimpleResult.No)
                    rBtnSaveAsPanel_Click(sender, e);//save profile by Profile br_prft_nm
                else
                    xPanel.SaveSelectedPanel(arrTextBlockNameArgs[1]);//save profile by Profile name
            }
        }

        /// <summary>
        /// Runs setPanel on a pool thread behind a TaskCompletionSource and passes any exception to
        /// it, so the await in Ribbon_SelectionChanged rethrows the fault into that handler's
        /// catch.
        /// </summary>
        private Task<bool> SetPanels()
        {
            var retTask = new TaskCompletionSource<bool>();

            Task.Run(() =>
            {
                try
                {
                    xPanel.setPanel(panelWorker.data, panelWorker.url, panelWorker.isExpand);
                }
                catch (Exception fault)
                {
                    retTask.SetException(fault);
                }
                retTask.SetResult(true);
            } );

            return retTask.Task;
        }
        /// <summary>
        /// Ribbon index 1 is profile mode: the column constants swap, the profile tab is shown and
        /// selected, and the spreadsheet is told the profile tab is active. Any other index returns
        /// to extension mode with the first inner tab selected. The IsProfileTabSelected flag set
        /// here is what the later checks and menus read.
        /// </summary>
        private void ResetTabContent()
        {
            if (Ribbon.SelectedIndex == 1)
            {
                XMLPanel.COL_FIELDS = 0;
                XMLPanel.COL_HEADERS = 1;
                NameMenuSave = "Save Profile";

                xPanel.Ext.Visibility = Visibility.Hidden;
                xPanel.DB.Visibility = Visibility.Hidden;
                xPanel.Prof.Visibility = Visibility.Visible;
                // The profile page is shown for the Profiles ribbon.
                xPanel.tabs_1.SelectedItem = xPanel.Prof;

                xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected = true;
            }
            else
            {
                XMLPanel.COL_FIELDS = 1;
                XMLPanel.COL_HEADERS = 0;
                NameMenuSave = "Save Extension";

                xPanel.Ext.Visibility = Visibility.Visible;
                xPanel.DB.Visibility = Visibility.Visible;
                xPanel.Prof.Visibility = Visibility.Hidden;
                xPanel.tabs_1.SelectedIndex = 0;

                xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected = false;
            }
        }

        /// <summary>
        /// Empties the title, the matrix and the extension list and disables Save As, Expand and
        /// Collapse; it runs whenever the new mode has no panel to show. panelWorker itself is left
        /// unchanged.
        /// </summary>
        private void ClearXspreadSheet()
        {
            xPanel.panelName.Text = "";

            xPanel.spreadSheet.SpreadSheet.ClearMatrix();

            xPanel.extensionList.Children.Clear();
            rBtnSaveAsPanel.IsEnabled = false;
            rBtnExpand.IsEnabled = false;
            rBtnCollapse.IsEnabled = false;
        }

        /// <summary>
        /// Re-applies the current panel in the new mode when the ribbon tab changes. Pnl (profile
        /// branch) or Eer (extension branch) is disabled while the reload runs. With no data and no
        /// url the sheet is just cleared; a panel that fails the check for this mode prompts the
        /// user to pick another; a failed setPanel clears the sheet and shows the error. The wait
        /// block is hidden at the end in every branch.
        /// </summary>
        private async void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // xPanel can be null if the ribbon raises the event while the XAML is still loading,
            // before the named field is set.
            if (xPanel != null)
            {
                xPanel.ShowWaitingBlockWithoutText();

                if (Ribbon.SelectedIndex == 1)// Profile
                {
                    Pnl.IsEnabled = false;
                    // ResetTabContent runs before the check so that IsProfileTabSelected already
                    // reflects the new mode.
                    ResetTabContent();

                    if (String.IsNullOrEmpty(panelWorker.data) && String.IsNullOrEmpty(panelWorker.url))
                        ClearXspreadSheet();
                    else
                    {
                        if (WelriLorManager.CheckWelriLorSelectedType(panelWorker.url, xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected))
                        {
                            try
                            {
                                bool res = await SetPanels();

                                xPanel.spreadSheet.SpreadSheet.UpdateVisabilePropertyToCheckBox();
                            }
                            catch (Exception fault)
                            {
                                ClearXspreadSheet();
                                xPanel.HideWatingBlock();
                                TaskDialog.ShowMessage(Utils.SubActiveWindow, fault.Message, "Error at handling data", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);
                            }
                        }
                        else
                        {
                            TaskDialogSimpleResult result = TaskDialog.ShowMessage(Utils.SubActiveWindow, "The selected panel has been not found in Element Reduction. Do you want to choose another Panel?",
                                "Element Reduction", TaskDialogCommonButtons.YesNo, VistaTaskDialogIcon.Warning);
                            // Yes opens the panel menu; the current panel stays in panelWorker
                            // until a new choice replaces it.
                            if (result == TaskDialogSimpleResult.Yes)
                                showPanelMenu();
                            else
                            {
                                ClearXspreadSheet();
                            }
                        }
                    }
                    Pnl.IsEnabled = true;
                }
                else// Extension
                {
                    Eer.IsEnabled = false;
                    ResetTabContent();

                    
                    // In extension mode checkbox visibility is refreshed before reloading; in
                    // profile mode it is refreshed after setPanel.
                    xPanel.spreadSheet.SpreadSheet.UpdateVisabilePropertyToCheckBox();
                    

                    if (String.IsNullOrEmpty(panelWorker.data) && String.IsNullOrEmpty(panelWorker.url))
                        ClearXspreadSheet();
                    else
                    {
                        if (WelriLorManager.CheckWelriLorSelectedType(panelWorker.url, xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected))
                        {
                            try
                            {
                                bool res = await SetPanels();
                            }
                            catch (Exception fault)
                            {
                                ClearXspreadSheet();
                                xPanel.HideWatingBlock();
                                TaskDialog.ShowMessage(Utils.SubActiveWindow, fault.Message, "Error at handling data", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Error);
                            }
                        }
                        else
                        {
                            TaskDialogSimpleResult result = TaskDialog.ShowMessage(Utils.SubActiveWindow, "The selected panel has been not found in Extensions. Do you want to choose another Panel?", "Extensions", TaskDialogCommonButtons.YesNo, VistaTaskDialogIcon.Warning);
                            if (result == TaskDialogSimpleResult.Yes)
                                showPanelMenu();
                            else
                            {
                                ClearXspreadSheet();
                            }
                        }
                    }
                    Eer.IsEnabled = true;

                }

                
                xPanel.HideWatingBlock();
            }
        }

        /// <summary>
        /// Opens the export dialog for the current mode, passing "Profiles" or "Extensions".
        /// </summary>
        private void rBtnExportPanel_Click(object sender, RoutedEventArgs e)
        {
            if (xPanel != null)
            {
                ew = new ExportWindow(xPanel.spreadSheet.SpreadSheet.IsProfileTabSelected ? 
                    "Profiles" : "Extensions");
                subWindow.Show("Export to Excel", ew, 518, 300, -1, -1, true, false, true);
            }
        }

        /// <summary>
        /// Saves under the profile name after the ':' in the title, passing true as the second
        /// argument; an empty title does nothing.
        /// </summary>
        private void rBtnSaveAsPanel_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(xPanel.panelName.Text))
                return;
            String[] arrTextBlockNameArgs = xPanel.panelName.Text.Split(':');
            xPanel.SaveSelectedPanel(arrTextBlockNameArgs[1], true);
        }


        /// <summary>
        /// Uses the button label minus " All" as the command, so "Expand All" passes "Expand" and
        /// "Collapse All" passes "Collapse".
        /// </summary>
        private void rBtnExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            String opt = (sender as RibbonButton).Label.Replace(" All", "");
            xPanel.ExpandCollapse(opt);
        }

        /// <summary>
        /// Needs the selected inner tab to hold an XSpreadSheetCtrl, and shows a warning otherwise.
        /// The tab header gives the extension name; the cell matrix, the worker's transaction type
        /// and the worker's name are passed to PreviewControl.
        /// </summary>
        private void rBtnShowSQL_Click(object sender, RoutedEventArgs e)
        {
            if (xPanel != null && panelWorker != null)
            {
                var item = xPanel.tabControl.GetSelectedItem();
                if (item == null || !(item.Content is XSpreadSheetCtrl))
                {
                    MessageBox.Show("Can't find extension tab!", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                SpreadSheetCanvas spreadSheet = (item.Content as XSpreadSheetCtrl).SpreadSheet;

                XSpreadSheetCtrl xpanelGridCtrl = xPanel.FindParent<XSpreadSheetCtrl>(spreadSheet);

                string extensionName = (xpanelGridCtrl.Parent as TabItem).Header.ToString();

                List<List<DataCell>> extensionMatrix = xpanelGridCtrl.GetCellsMatrix();

                var previewWindowWindow = new XPanels.Controls.Preview.PreviewControl(extensionName, panelWorker.transactionType, panelWorker.name, extensionMatrix);
                subWindow.Show("Preview SQL for " + extensionName, previewWindowWindow, 518, 300, -1, -1);
            }
        }

        /// <summary>
        /// Opens the migration window in the shared popup.
        /// </summary>
        private void rBtnExport_Click(object sender, RoutedEventArgs e)
        {
            if (xPanel != null)
            {
                var m_window = new ExportAndImportWindow("Export");
                subWindow.Show("Migration", m_window, -1, -1, 0.9, 0.9, true, false, true);
            }
        }
        #endregion


    }
}
