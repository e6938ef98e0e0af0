/*
 * Runs the regression tool's main window, which does its own resizing, dragging and caption
 * buttons, and keeps one tab per region host. The constructor builds configs for the current
 * session, grants permissions and opens the first region tab. Later logins add a tab or refocus an
 * existing one through openNewRegionTab, which matches tabs by their shortened host name. A hook
 * on the window procedure fits the maximized window to the monitor work area and holds
 * MinWidth/MinHeight while resizing. GlobalConfigs.toolbarInfo is the state shared with the rest
 * of the program: each tab selection rewrites its flags and current dialogs, and
 * GlobalConfigs.regionControlOfRunningCycle blocks switching or opening regions while a cycle
 * runs. On close, every region dialog is closed first, then the local result folders are deleted
 * and the application shuts down.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Core.Managers;
using MonitoringControls.Components;
using MonitoringControls.Components.FilterForm;
using Newtonsoft.Json;
using RegressionTool.Components.EditorsOfConfigFiles;
using RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation;
using RegressionTool.Components.Helpers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using static MonitoringControls.Components.MTWindow;
namespace RegressionTool
{
	public partial class EMLRegressionMainWindow : Window, IWindowCanPopupGlobalChildWindow, System.Windows.Forms.IWin32Window
	{
		/// <summary>
		/// Win32 system-command message; ResizeWindow sends it to start the system's own sizing
		/// loop.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;
		/// <summary>
		/// Null until SourceInitialized runs; ResizeWindow reads its Handle, so resizing can only
		/// start after the window's Win32 source exists.
		/// </summary>
		private HwndSource hwndSource;

		#region <MultipleRegionsManager>
		/// <summary>
		/// MONITORINFO is passed without ref, and WmGetMinMaxInfo reads rcWork and rcMonitor from
		/// the same instance after the call.
		/// </summary>
		[DllImport("user32", EntryPoint = "GetMonitorInfo")]
		internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

		[DllImport("User32")]
		internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		#endregion

		#region <WindowStructure>
		/// <summary>
		/// Implements System.Windows.Forms.IWin32Window so WinForms code can use this window as an
		/// owner; a new helper is made on each read, and the value is zero until the Win32 window
		/// has been created.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
				return windowInteropHelper.Handle;
			}
		}

		/// <summary>
		/// The window's XAML Name serves as its identifier for the popup interface.
		/// </summary>
		public string GetWindowUID()
		{
			return Name;
		}

		public double GetActualWidth() { return ActualWidth; }
		public double GetActualHeight() { return ActualHeight; }

		/// <summary>
		/// Popups are added as children of RootGrid, so they are drawn over the window content
		/// rather than as separate windows; the call always reports true.
		/// </summary>
		public bool AddPopupChildWindow(PopupChildWindow window)
		{
			RootGrid.Children.Add(window);
			return true;
		}

		public bool AddCustomPopupWindow(UIElement customWindow)
		{
			RootGrid.Children.Add(customWindow);
			return true;
		}
		#endregion

		/// <summary>
		/// The order matters: the dialog parent is registered before the XAML loads, and the named
		/// version text block only exists after InitializeComponent.
		/// </summary>
		public EMLRegressionMainWindow()
		{
			Title = "Regression Tool";

			DialogService.SetMainParent(this);
			InitializeComponent();
			SetFrontEndVersion("1.0.23.190");
			GlobalConfigs.mainWindow = this;
			SourceInitialized += win_SourceInitialized;
			SourceInitialized += new EventHandler(InitializeWindowSource);
			// The toolbar bindings in XAML read from the shared toolbarInfo object, which
			// tabSelectionChanged later updates.
			DataContext = GlobalConfigs.toolbarInfo;

			// set "ReadOnly Mode" FALSE always
			ZenraRel.isReadOnlyModeEnabled = false;

			// The first tab is built from the session already open in ZenraRel; later tabs come
			// from new logins in onLoginClicked.
			Configs regionConfigs = Utils.BuildRegionConfigs(ZenraRel.SSID);
			setUserPermissions(regionConfigs);

			// The repository manager is set up before the first region tab is created.
			GlobalConfigs.RepositoryManager = new RepositoryManager();
			openNewRegionTab(regionConfigs);
		}

		public void SetFrontEndVersion(string version)
		{
			regressionToolVersion.Text = "Front-End v" + version;
		}

		public void SetBackEndVersion(string version)
		{
			regressionToolBackEndVersion.Text = "ART-BackEnd v" + version;
		}

		public void SetJMeterBackEndVersion(string version)
		{
			regressionToolJMeterVersion.Text = "ART-JMeter v" + version;
		}

		/// <summary>
		/// Adds WindowProc as a hook on the Win32 window so its size and position messages can be
		/// changed, then stores the source for ResizeWindow.
		/// </summary>
		private void win_SourceInitialized(object sender, EventArgs e)
		{
			IntPtr handle = new WindowInteropHelper(this).Handle;
			HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));

			hwndSource = PresentationSource.FromVisual(sender as System.Windows.Media.Visual) as HwndSource;
		}

		public void CanExportAsText(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Grants every permission flag and reads the two module versions; any exception is
		/// swallowed, so flags set before a failing version lookup stay set and the versions keep
		/// their earlier values.
		/// </summary>
		private void setUserPermissions(Configs regionConfigs)
		{
			try
			{
				regionConfigs.canUserApprove = true;

				regionConfigs.canUserCreateDatasetsAndMatchings = true;
				regionConfigs.canUserScheduleTestPlans = true;
				regionConfigs.canUserRunTestPlans = true;

				regionConfigs.backEndVersion = Utils.GetModuleVersion("ART-BACKEND");
				regionConfigs.jmeterBackEndVersion = Utils.GetModuleVersion("ART-JMETER");
			}
			catch
			{ }
		}

		/// <summary>
		/// Each region tab's dialog is closed before the window goes away; tabs holding other
		/// content are left as they are.
		/// </summary>
		private void WindowClosing(object sender, EventArgs args)
		{
			PopupGlobalChildWindow.Destruct();

			foreach (TabItem tabItem in TabControl.Items)
			{
				if (tabItem.Content is EMLRegressionRegionDialog)
				{
					(tabItem.Content as EMLRegressionRegionDialog).Close();
				}
			}
		}

		/// <summary>
		/// The download, results and temp folders under local application data are deleted on exit,
		/// and any failure there is ignored so that shutdown still happens.
		/// </summary>
		private void WindowClosed(object sender, EventArgs args)
		{
			try
			{
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				System.IO.DirectoryInfo directoryToDownloadResults = new System.IO.DirectoryInfo(appData + @"\eis\regression_tool\downloaded_results");
				System.IO.DirectoryInfo directoryToResults = new System.IO.DirectoryInfo(appData + @"\eis\regression_tool\results");
				System.IO.DirectoryInfo directoryToTemp = new System.IO.DirectoryInfo(appData + @"\eis\regression_tool\tmp");

				Utils.DeleteFolder(directoryToDownloadResults);
				Utils.DeleteFolder(directoryToResults);
				Utils.DeleteFolder(directoryToTemp);
			}
			catch (Exception)
			{ }

			ZenraRel.Reset();
			Application.Current.Shutdown();
		}

		private void onConfigurationEditorMenuItemClick(object sender, RoutedEventArgs e)
		{
			FrontEndConfigEditor.ShowDialog();
		}

		public override void OnApplyTemplate()
		{
			IntPtr handle = new WindowInteropHelper(this).Handle;

			HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
		}

		/// <summary>
		/// Position from the last WINDOWPOSCHANGING message that needed no clamping; it starts at
		/// (-1, -1) and is what a clamped resize falls back to.
		/// </summary>
		private POINT lastXCoord = new POINT(-1, -1);

		/// <summary>
		/// Handles two messages and leaves every other message to WPF by returning zero with
		/// handled left false.
		/// </summary>
		private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case 36://WM_GETMINMAXINFO:
					WmGetMinMaxInfo(hwnd, lParam);
					handled = true;
					break;
				case 70: /* WM_WINDOWPOSCHANGING */
					WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));

					// Flag 2 is SWP_NOMOVE: with no move there is no position to keep, so the
					// message passes unchanged.
					if ((wp.flags & 2) != 0)
						return IntPtr.Zero;

					var source = HwndSource.FromHwnd(hwnd);

					if (!(source.RootVisual is Window window))
						return IntPtr.Zero;

					bool hasValueChanged = false;

					// A size below the WPF minimum is raised to it here, because the system sizing
					// loop started by ResizeWindow does not know about MinWidth/MinHeight.
					if (wp.cx < MinWidth)
					{
						wp.cx = (int)MinWidth;
						hasValueChanged = true;
					}

					if (wp.cy < MinHeight)
					{
						wp.cy = (int)MinHeight;
						hasValueChanged = true;
					}

					// Unclamped changes are recorded as the last good position and passed through.
					if (hasValueChanged == false)
					{
						lastXCoord.x = wp.x;
						lastXCoord.y = wp.y;

						return IntPtr.Zero;
					}

					// When a size was clamped, the position is put back to the last good one. For
					// example, with MinWidth 800, dragging the left edge to width 750 also moves x
					// right by 50; restoring x keeps the window from sliding while it stays 800
					// wide.
					wp.x = lastXCoord.x;
					wp.y = lastXCoord.y;
					Marshal.StructureToPtr((object)wp, lParam, true);
					handled = true;
					break;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Fits the maximized window to the work area of the monitor nearest to it. Example: a
		/// monitor at 0,0–1920,1080 with work area 0,0–1920,1040 gives ptMaxPosition (0,0) and
		/// ptMaxSize 1920×1040. On a second monitor at 1920,0 the position is still 0,0, because
		/// ptMaxPosition is counted from the monitor's own corner.
		/// </summary>
		private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
		{
			MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));


			int MONITOR_DEFAULTTONEAREST = 2;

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

			// The structure is written back even when no monitor was found, so the message keeps
			// the system's own values.
			Marshal.StructureToPtr(mmi, lParam, true);
		}

		// Resize Windows for XAML Window
		private void InitializeWindowSource(object sender, EventArgs e)
		{
			hwndSource = PresentationSource.FromVisual(sender as System.Windows.Media.Visual) as HwndSource;
		}

		private void ResizeWindow(ResizeDirection direction)
		{
			// 61440 is the SC_SIZE system command; the ResizeDirection's numeric value is added to
			// it to select the edge or corner the system sizes from.
			SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
		}

		protected void ResetCursor(object sender, MouseEventArgs e)
		{
			Cursor = System.Windows.Input.Cursors.Arrow;
		}

		/// <summary>
		/// Wired to the edge shapes: the shape's Name picks both the cursor and the sizing
		/// direction; a shape with any other name does nothing.
		/// </summary>
		protected void Resize(object sender, MouseButtonEventArgs e)
		{
			var rect = sender as System.Windows.Shapes.Shape;
			switch (rect.Name)
			{
				case "ResizeN":
					Cursor = System.Windows.Input.Cursors.SizeNS;
					ResizeWindow(ResizeDirection.Top);
					break;

				case "ResizeE":
					Cursor = System.Windows.Input.Cursors.SizeWE;
					ResizeWindow(ResizeDirection.Right);
					break;

				case "ResizeS":
					Cursor = System.Windows.Input.Cursors.SizeNS;
					ResizeWindow(ResizeDirection.Bottom);
					break;

				case "ResizeW":
					Cursor = System.Windows.Input.Cursors.SizeWE;
					ResizeWindow(ResizeDirection.Left);
					break;

				case "ResizeNW":
					Cursor = System.Windows.Input.Cursors.SizeNWSE;
					ResizeWindow(ResizeDirection.TopLeft);
					break;

				case "ResizeNE":
					Cursor = System.Windows.Input.Cursors.SizeNESW;
					ResizeWindow(ResizeDirection.TopRight);
					break;

				case "ResizeSE":
					Cursor = System.Windows.Input.Cursors.SizeNWSE;
					ResizeWindow(ResizeDirection.BottomRight);
					break;

				case "ResizeSW":
					Cursor = System.Windows.Input.Cursors.SizeNESW;
					ResizeWindow(ResizeDirection.BottomLeft);
					break;
			}
		}

		protected void DisplayResizeCursor(object sender, MouseEventArgs e)
		{
			// The cursor only changes while the left button is up, so it stays put during an
			// active drag or resize.
			if (!(Mouse.LeftButton == MouseButtonState.Pressed))
			{
				var rect = sender as System.Windows.Shapes.Shape;
				switch (rect.Name)
				{
					case "ResizeN":
					case "ResizeS":
						Cursor = System.Windows.Input.Cursors.SizeNS;
						break;

					case "ResizeE":
					case "ResizeW":
						Cursor = System.Windows.Input.Cursors.SizeWE;
						break;

					case "ResizeNW":
					case "ResizeSE":
						Cursor = System.Windows.Input.Cursors.SizeNWSE;
						break;

					case "ResizeNE":
					case "ResizeSW":
						Cursor = System.Windows.Input.Cursors.SizeNESW;
						break;
				}
			}
		}


		protected void DragWindow(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The button's Tag holds the icon for the state the button will switch to, so the window
		/// state and the icon change together.
		/// </summary>
		private void meMaxNormal(object sender, RoutedEventArgs e)
		{
			if (MaxNormalWndStateBtn.Tag == _IconWinNormal)
			{
				WindowState = WindowState.Normal;
				MaxNormalWndStateBtn.Tag = _IconWinMax;
			}
			else if (MaxNormalWndStateBtn.Tag == _IconWinMax)
			{
				WindowState = WindowState.Maximized;
				MaxNormalWndStateBtn.Tag = _IconWinNormal;
			}
		}

		private void meMin(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// A double click on the title toggles maximize; a single press starts a window drag.
		/// </summary>
		private void title_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				meMaxNormal(sender, e);
			}
			else
			{
				DragMove();
			}
		}

		/// <summary>
		/// Only one monitoring window exists at a time; it is reused across calls until it closes.
		/// </summary>
		private MTWindow monitoringWindow = null;

		public void openMonitoring(string corrId, DateTime fromDate, DateTime toDate, int timeZoneIndex)
		{
			try
			{
				// The monitoring window is built and wired only on first use or after it has
				// closed; later calls just show it again and set new filters.
				if (monitoringWindow == null)
				{
					ZenraRel.IWSUserManager = new UserManager("<xml/>");

					monitoringWindow = new MTWindow();

					Version version = Assembly.GetAssembly(typeof(MTWindow)).GetName().Version;
					TextBlock MTVersion = (TextBlock)monitoringWindow.FindName("MTVersion");
					if (MTVersion != null) MTVersion.Text = "v" + version.ToString();

					// Closing clears the field so that the next call builds a new window.
					monitoringWindow.Closing += (object sender_1, CancelEventArgs e_1) => { monitoringWindow = null; };
					Button CloseButton = (Button)monitoringWindow.FindName("CloseButton");
					if (CloseButton != null)
					{
						// The close button only hides the window, so the instance and its state
						// stay available for the next call.
						CloseButton.Click += (object sender1, RoutedEventArgs e3) =>
						{
							monitoringWindow.Hide();
						};
					}

					monitoringWindow.Icon = Icon;
				}
				monitoringWindow.Show();
				monitoringWindow.Activate();

				MonitoringScreen activityGrid = monitoringWindow.FindName("activityGrid1") as MonitoringScreen;
				TextBlock fakeTitle = monitoringWindow.FindName("fakeTitle") as TextBlock;
				fakeTitle.Text = ZenraRel.GetUser() + "@" + ZenraRel.GetHost();

				// Filters are cleared first so that values from an earlier call do not mix with
				// the new correlation id and date range.
				monitoringWindow.ResetFilters();
				monitoringWindow.SetCorrIdFilter(corrId);

				FilterFormControl filterForm = activityGrid.FindName("filterForm") as FilterFormControl;
				ComboBox timeZonePicker = filterForm.FindName("TimeZonePicker") as ComboBox;
				// The time zone is selected before the date filter is applied.
				timeZonePicker.SelectedIndex = timeZoneIndex;
				monitoringWindow.SetDateTimeFilter(fromDate, toDate);

				Expander expander = filterForm.FindName("expander") as Expander;

				// Expanding and then collapsing leaves the filter form collapsed once it has been
				// opened one time.
				expander.IsExpanded = true;
				expander.IsExpanded = false;

				// Data is refreshed only after every filter has been set.
				monitoringWindow.RefreshAllData();
			}
			catch (Exception ex)
			{
				DialogService.ReportException("Failed to open 'Monitoring Tool'", ex);
			}
		}

		public void openNewRegionTab(Configs regionConfigs)
		{
			// The domain suffix is dropped from the tab header, so "host.elderen.com" becomes
			// "host". Headers are also the key for finding an existing region tab.
			string newHostHeader = regionConfigs.host;
			if (newHostHeader.EndsWith(".elderen.com"))
			{
				newHostHeader = newHostHeader.Substring(0, newHostHeader.IndexOf(".elderen.com"));
			}


			// Every tab header is expected to be a string here; the first tab whose header matches
			// wins.
			foreach (TabItem tabItem in TabControl.Items)
			{
				if ((tabItem.Header as string).Equals(newHostHeader))
				{
					// Header already exists, so set focus to the existing tab and update its credentials
					(tabItem.Content as EMLRegressionRegionDialog).UpdateRegionCredentials(regionConfigs);
					TabControl.SelectedItem = tabItem;
					return;
				}
			}

			TabItem newTabItem = new TabItem()
			{
				Header = newHostHeader,
				Content = new EMLRegressionRegionDialog(regionConfigs)
			};

			// A new tab is appended at the end and selected at once, which runs
			// tabSelectionChanged for it.
			TabControl.Items.Add(newTabItem);
			TabControl.SelectedItem = newTabItem;
		}

		private void onDeleteTabClick(object sender, RoutedEventArgs e)
		{
			// The tab's close button passes its own TabItem as CommandParameter; the region dialog
			// is closed before the tab is removed.
			TabItem tabItem = (sender as Button).CommandParameter as TabItem;
			if (tabItem.Content is EMLRegressionRegionDialog)
			{
				(tabItem.Content as EMLRegressionRegionDialog).Close();
			}

			TabControl.Items.Remove(tabItem);
		}

		private void onLoginClicked(object sender, RoutedEventArgs e)
		{
			// No new region can be opened while a regression cycle is running on any region.
			if (GlobalConfigs.regionControlOfRunningCycle != null)
			{
				DialogService.ReportException("Failed to open Region Tab", "Unable to open a tab for another region when the regression cycle is in progress.", "");
				return;
			}

			string sessionID = SolmeNex.Core.Utils.GenerateUID();
			// Both handlers are declared as null first so that each lambda can unsubscribe both,
			// making a login attempt fire at most one of them.
			Action<bool, string> IWSLoginManager_OnLoginEnded = null;
			Action IWSLoginManager_OnLoginCancelled = null;
			IWSLoginManager_OnLoginEnded = (bool state, string message) =>
			{
				IWSLoginManager.OnLoginEnded -= IWSLoginManager_OnLoginEnded;
				IWSLoginManager.OnLoginCancelled -= IWSLoginManager_OnLoginCancelled;

				if (state)
				{
					// The main toolbar is re-enabled on success, failure and cancel alike; on
					// success the configs are built for this login's session id.
					GlobalConfigs.toolbarInfo.IsMainEnabled = true;

					Configs regionConfigs = Utils.BuildRegionConfigs(sessionID);
					setUserPermissions(regionConfigs);

					openNewRegionTab(regionConfigs);
				}
				else
				{
					GlobalConfigs.toolbarInfo.IsMainEnabled = true;
					throw new SimpleException(message);
				}
			};
			IWSLoginManager_OnLoginCancelled = () =>
			{
				IWSLoginManager.OnLoginEnded -= IWSLoginManager_OnLoginEnded;
				IWSLoginManager.OnLoginCancelled -= IWSLoginManager_OnLoginCancelled;

				GlobalConfigs.toolbarInfo.IsMainEnabled = true;
			};
			IWSLoginManager.OnLoginEnded += IWSLoginManager_OnLoginEnded;
			IWSLoginManager.OnLoginCancelled += IWSLoginManager_OnLoginCancelled;

			// The main toolbar is disabled while the login is in progress.
			GlobalConfigs.toolbarInfo.IsMainEnabled = false;

			IWSLoginManager.Login(sessionID, null, null);
		}

		private void tabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from selectors inside tab content, such as combo boxes,
			// so only events raised by the tab control itself are handled.
			if (!(e.Source is TabControl))
			{
				return;
			}

			var tabControl = sender as TabControl;
			// Keyboard focus is moved to the tab control after the current selection work
			// finishes.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				Keyboard.Focus(tabControl);
			}));

			var item = tabControl.SelectedItem as TabItem;

			// With no tab selected, toolbar controls tied to a region, run or viewer are turned
			// off and the current dialogs are cleared.
			if (item == null)
			{
				GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
				GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
				GlobalConfigs.toolbarInfo.IsRegionalControlEnabled = false;
				GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
				GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
				GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = false;
				GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentRegionDialog = null;
				return;
			}
			if (item.Content is EMLRegressionRegionDialog)
			{
				GlobalConfigs.toolbarInfo.CurrentRegionDialog = item.Content as EMLRegressionRegionDialog;
				GlobalConfigs.toolbarInfo.IsRegionalControlEnabled = true;
				GlobalConfigs.toolbarInfo.CurrentRegionDialog.UpdateToolbarInfo();
			}
			else if (item.Content is RegressionTool.Components.JIRAJenkinsDashboard.CI_Dashboard)
			{
				GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
				GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
				GlobalConfigs.toolbarInfo.IsPublishEnabled = false;
				GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
				GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
				GlobalConfigs.toolbarInfo.CurrentEditorDialog = null;
				GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow = null;
				GlobalConfigs.toolbarInfo.SelectedToolbarTabIndex = 0;
				GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = false;
				GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = false;
				GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = false;
				GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = false;
				GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = false;
				GlobalConfigs.toolbarInfo.IsRegionalControlEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentRegionDialog = null;
			}
			else
			{
				GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
				GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
				GlobalConfigs.toolbarInfo.IsRegionalControlEnabled = false;
				GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
				GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
				GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = false;
				GlobalConfigs.toolbarInfo.CurrentRegionDialog = null;
			}

			// Credentials and the shown back-end versions are refreshed only for region tabs.
			var selectedTabItem = item.Content as EMLRegressionRegionDialog;

			if (selectedTabItem == null) return;
			selectedTabItem.UpdateCredentials();
			SetBackEndVersion(selectedTabItem.Configs.backEndVersion);
			SetJMeterBackEndVersion(selectedTabItem.Configs.jmeterBackEndVersion);
		}

		/// <summary>
		/// A drag starts only when the mouse moves over a tab with the left button down, and not
		/// from its close button.
		/// </summary>
		private void tabItemMouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
			{
				TabItem tabItem = e.Source as TabItem;
				Button closureButton = e.OriginalSource as Button;
				if (tabItem != null && closureButton == null)
				{
					DragDrop.DoDragDrop(tabItem, tabItem, DragDropEffects.All);
				}
			}
		}

		/// <summary>
		/// Runs on the preview pass, so marking the event handled stops the tab from being selected
		/// at all.
		/// </summary>
		private void TabItemPreviewMouseDown(object sender, MouseEventArgs e)
		{
			if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed &&
				!(e.Source is Button) && !(e.Source is Image))
			{
				var dockPanel = sender as DockPanel;
				if (dockPanel == null)
				{
					return;
				}

				DependencyObject parent = dockPanel;
				// Walks up the visual tree from the header's dock panel until it reaches the
				// enclosing TabItem or the root.
				while (parent != null && VisualTreeHelper.GetParent(parent) != null && !(parent is TabItem))
				{
					parent = VisualTreeHelper.GetParent(parent);
				}

				var currentTab = parent as TabItem;
				if (!(currentTab.Content is EMLRegressionRegionDialog selectedRegion))
				{
					return;
				}

				// Switching is blocked only toward a region other than the one running the cycle;
				// other tab content is never blocked here.
				if (GlobalConfigs.regionControlOfRunningCycle != null && selectedRegion != GlobalConfigs.regionControlOfRunningCycle)
				{
					DialogService.ReportException("Unable to open tab for another region while a regression cycle is in progress", "", "");
					e.Handled = true;
				}
			}
		}

		private void tabItemDrop(object sender, DragEventArgs e)
		{
			TabItem tabItemTarget = e.Source as TabItem;
			if (tabItemTarget == null)
				return;

			TabItem tabItemSource = e.Data.GetData(typeof(TabItem)) as TabItem;

			// Drops are only accepted between tabs of the same TabControl, so a tab is never moved
			// into another control; a payload that is not a tab is ignored.
			if (tabItemSource == null || !tabItemTarget.Parent.Equals(tabItemSource.Parent))
				return;


			// Swaps source and target using indexes taken before any removal. Example: [A,B,C],
			// dragging A onto C: remove A then insert at 2 gives [B,C,A]; remove C then insert at
			// 0 gives [C,B,A].
			if (!tabItemTarget.Equals(tabItemSource))
			{
				TabControl tabControl = tabItemTarget.Parent as TabControl;
				int sourceIndex = tabControl.Items.IndexOf(tabItemSource);
				int targetIndex = tabControl.Items.IndexOf(tabItemTarget);


				tabControl.Items.Remove(tabItemSource);
				tabControl.Items.Insert(targetIndex, tabItemSource);


				tabControl.Items.Remove(tabItemTarget);
				tabControl.Items.Insert(sourceIndex, tabItemTarget);

				tabItemSource.IsSelected = true;
			}
		}

		/// <summary>
		/// Nothing opens unless a region tab is current; the event is marked handled in either
		/// case.
		/// </summary>
		private void openRunTabClick(object sender, RoutedEventArgs e)
		{
			if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
			{
				// The run tab runs the test open in the editor, as Run does: a test case as one, a test plan by its name.
				Editors.IEditorWindow editor = GlobalConfigs.toolbarInfo.CurrentEditorDialog;
				GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenRunTab(editor == null ? null
					: new TestNameWithType(editor.CurrentName, editor is Editors.IEditorTestCaseWindow ? TestType.TEST_CASE : TestType.NONE));
			}
			e.Handled = true;
		}
	}
}
