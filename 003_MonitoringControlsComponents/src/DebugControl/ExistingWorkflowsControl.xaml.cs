/*
 * Shows a collapsible WPF side panel that lists workflow files fetched asynchronously from a
 * remote folder, and opens previews and dialogs for the selected entry. At startup it builds a
 * progress overlay and an error text block, then requests the folder listing. The listing callback
 * either shows the error block or splits the reply into lines and fills two observable
 * collections: one with every ".wrf" and ".map" name, and one with the base names that have both
 * files. A checkbox switches the list between these collections, and a text box applies a
 * case-insensitive substring filter. Collapse and expand go through the IsCollapsed setter, which
 * resizes the panel and remembers the last expanded width.
 */
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaskDialogInterop;

namespace MonitoringControls.Components.DebugControl
{
    /// <summary>
    /// Панель с доступными процессами debug
    /// </summary>
    public partial class ExistingWorkflowsControl : System.Windows.Controls.UserControl
    {
        #region Consts
        /// <summary>
        /// Widths in pixels. The expanded and collapsed minimum widths are equal, so
        /// ControlMinWidth stays at 22 in both states.
        /// </summary>
        private const int _DefaultExpandedControlMinWidth = 22;
        private const int _DefaultCollapsedControlMinWidth = 22;
        private const int _DefaultCollapsedControlWidth = 22;

        /// <summary>
        /// Starting width of the control and of the progress bar. It is also the width the first
        /// expand restores, because the constructor's collapse saves the 230 px ControlWidth
        /// default.
        /// </summary>
        private const int _DefaultInitialWidth = 230;
        private const bool _DefaultIsCollapsed = false;

        /// <summary>
        /// Pack URIs that InitImageSource loads into ImagePin and ImagePinActive.
        /// </summary>
        private const string ImagePinSrc = "pack://application:,,,/MonitoringControls;component/Icons/close_min.png";
        private const string ImagePinActiveSrc = "pack://application:,,,/MonitoringControls;component/Icons/Close_min_active.png";
        #endregion
        #region Properties definitions
        /// <summary>
        /// Dependency properties behind ControlMinWidth, ControlWidth and IsCollapsed, with
        /// defaults of 22 px, 230 px and false.
        /// </summary>
        public static readonly DependencyProperty DefaultControlMinWidthProperty = DependencyProperty.Register("ControlMinWidth", typeof(GridLength), typeof(ExistingI2IWorkflowsControl), new PropertyMetadata(new GridLength(_DefaultCollapsedControlMinWidth, GridUnitType.Pixel)));
        public static readonly DependencyProperty ControlWidthProperty = DependencyProperty.Register("ControlWidth", typeof(GridLength), typeof(ExistingI2IWorkflowsControl), new PropertyMetadata(new GridLength(_DefaultInitialWidth, GridUnitType.Pixel)));
        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(ExistingI2IWorkflowsControl), new PropertyMetadata(_DefaultIsCollapsed));
        #endregion
        #region Fields definitions
        /// <summary>
        /// Static, so it is shared by all instances. The background worker in SendTaskRequest sets
        /// it when the web service returns, and ReadInfo reads it on each dialog timer tick.
        /// </summary>
        private static bool _isRequestCompleted = false;
        /// <summary>
        /// Callback kept for the pending listing request; LoadAllData sets it to FillContentByData.
        /// </summary>
        private Action<WSWelriLorAnsw, string> processRequest = null;
        /// <summary>
        /// Overlay that RefreshButtonClick places in MainGrid row 1 while the listing reloads; it
        /// holds _tempbar and a caption.
        /// </summary>
        private Grid _tempBarGrid = new Grid();
        /// <summary>
        /// Text shown in the same grid cell as the progress overlay when the listing request fails.
        /// </summary>
        private TextBlock _tempErrorBlock = new TextBlock();
        private ProgressBar _tempbar = new ProgressBar();
        /// <summary>
        /// Full list of ".wrf" names followed by ".map" names; this is lv's default ItemsSource.
        /// </summary>
        ObservableCollection<string> _tempColl = new ObservableCollection<string>();
        /// <summary>
        /// Base names that have both a ".map" and a ".wrf" entry; shown while the checkbox is
        /// checked.
        /// </summary>
        ObservableCollection<string> _processes = new ObservableCollection<string>();
        /// <summary>
        /// Current filter text, updated on each key release in the filter box and read by
        /// TextFilter.
        /// </summary>
        private string processfilter = "";
        #endregion

        #region Help classes
        /// <summary>
        /// Класс с данными элемента
        /// </summary>
        public class EWCEventArgs : EventArgs
        {
            public string SelectedItem { get; set; }
            public EWCEventArgs() { }
        }

        /// <summary>
        /// Делегат междуу клиентом и контролом
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SelectionChangedHandler(object sender, EWCEventArgs e);
        #endregion
        #region Constructor
        /// <summary>
        /// Конструктор контола.
        /// </summary>
        public ExistingWorkflowsControl()
        {
            // Must run first, because the steps below use named elements such as lv, MainGrid and
            // ProcessFilter.
            InitializeComponent();

            // В дизайн-моде выходим.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            InitImageSource();

            this.Width = _DefaultInitialWidth;
            // In read-only mode, collapsing and disabling the collapsed panel are deferred to the
            // Loaded event.
            if (ZenraRel.isReadOnlyModeEnabled)
                ProcessIWSReadOnlyMode();

            // The setter runs CollapseProcessing, which saves the 230 px default as the width to
            // restore and shrinks the control to 22 px.
            IsCollapsed = true;

            // Builds the overlays and starts the first asynchronous listing; the list fills when
            // the callback arrives.
            InitDebugWindow();
        }

        private void ProcessIWSReadOnlyMode()
        {
            this.Loaded += ToolBox_Loaded_IWSReadOnlyMode;
        }
        /// <summary>
        /// This second collapse runs while the panel is already collapsed, so
        /// LastWidthBeforeCollapse becomes 22. It then disables ToolBoxCollapsedPanel.
        /// </summary>
        private void ToolBox_Loaded_IWSReadOnlyMode(object sender, RoutedEventArgs e)
        {
            Collapse();
            ToolBoxCollapsedPanel.IsEnabled = false;
        }
        #endregion
        #region Debug_Window_Handlers
        /// <summary>
        /// Init custom controls
        /// </summary>
        private void InitDebugWindow()
        {
            // The bar is indeterminate, so it animates without progress values. RefreshButtonClick
            // resets its width to the control width.
            _tempbar.Height = 20;
            _tempbar.Width = _DefaultInitialWidth;
            _tempbar.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _tempbar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _tempbar.IsIndeterminate = true;
            _tempbar.BorderBrush = System.Windows.Media.Brushes.Black;
            _tempbar.BorderThickness = new Thickness(1);
            _tempbar.Margin = new Thickness(1);
            // The caption sits in the same grid cell as the bar, centred over it.
            TextBlock t = new TextBlock();
            t.Text = "Data update...";
            t.FontSize = 10;
            t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            t.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            _tempBarGrid.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _tempBarGrid.Children.Add(_tempbar);
            _tempBarGrid.Children.Add(t);
            // The error block wraps long messages and has a small left margin.
            _tempErrorBlock.Foreground = Brushes.Red;
            _tempErrorBlock.FontSize = 10;
            _tempErrorBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _tempErrorBlock.TextWrapping = TextWrapping.Wrap;
            _tempErrorBlock.Margin = new Thickness(5, 0, 0, 0);
            // lv starts bound to the full list; the checkbox handlers swap it with _processes.
            lv.ItemsSource =_tempColl;

            #region Context menu
            ContextMenu menu = new ContextMenu();

            #endregion

            // Starts the asynchronous listing; FillContentByData handles the reply.
            LoadAllData();
        }

        /// <summary>
        /// Rebuilds both collections from the reply lines. Empty lines are skipped, ".wrf" names
        /// are added in order, and then each ".map" name is appended after them. Example: lines
        /// "a.wrf", "a.map", "b.map" give _tempColl = a.wrf, a.map, b.map and _processes = a,
        /// because only "a" has a matching ".wrf".
        /// </summary>
        private void FillDebugWindow(string[] aItemsAsStr)
        {
            // The collections are cleared in place, so lv stays bound to the same instances
            // whichever one is currently shown.
            _tempColl.Clear();
            _processes.Clear();
            ObservableCollection<string> maps = new ObservableCollection<string>();
            for (int i = 0; i < aItemsAsStr.Length; i++)
            {
                if (aItemsAsStr[i].Length == 0)
                    continue;
                if (aItemsAsStr[i].EndsWith(".map"))
                    maps.Add(aItemsAsStr[i]);
                if (aItemsAsStr[i].EndsWith(".wrf"))
                {
                    _tempColl.Add(aItemsAsStr[i]);
                }
            }
            foreach (var item in maps)
            {
                // Replace removes every ".map" occurrence, so "a.map" gives "a", which is then
                // checked against "a.wrf".
                string mapName = item.Replace(".map", "");
                if (_tempColl.Contains(mapName + ".wrf"))
                {
                    _processes.Add(mapName);
                }
                _tempColl.Add(item);
            }
            // Shows the list and removes whichever overlay (progress or error) is present.
            lv.Visibility = System.Windows.Visibility.Visible;
            RemoveAllGridChilds();
        }

        private void MyMouseWheelH(object sender, RoutedEventArgs e)
        {
            MouseWheelEventArgs eargs = (MouseWheelEventArgs)e;
            double Preview = eargs.Delta;
        }
        /// <summary>
        /// Просмотр исходного кода
        /// </summary>
        private void ViewSource()
        {
            // A null selection shows a message. A non-string or empty selection becomes null or
            // empty after the cast and does nothing.
            if (lv.SelectedItem == null)
                MessageBox.Show("Please select file to process", "No file selected");
            else
            {
                string name = lv.SelectedItem as string;
                if (!string.IsNullOrEmpty(name))
                {
                    PreviewWorkflowByName(name);
                }
            }
        }
        /// <summary>
        /// Make cancellation request for currently selected workflow or submit
        /// </summary>
        private void MakeCancelRequest()
        {
            if (lv.SelectedItem == null)
                MessageBox.Show("Please select file to process", "No file selected");
            else
            {
                // PreviewWindow receives the selected name with mode 2, whereas ShowInWindow
                // passes decoded file content with mode 1. The popup takes 70% of the parent's
                // width and height.
                PreviewWindow pw = new PreviewWindow(lv.SelectedItem as string,2);
                PopupShowConfig config = new PopupShowConfig()
                {
                    caption = "MakeCancelRequest",
                    content = pw,
                    isResizable = true,
                    widthByParentPercent = 0.7,
                    heightByParentPercent = 0.7,
                    backgroundWindowColor = "#FFBEC1C3",
                    isWithScroller = false,
                };
                PopupGlobalChildWindow.Show(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow, config);
            }
        }

        /// <summary>
        /// Filter callback method
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public bool TextFilter(object o)
        {
            // Case-insensitive substring match of the item's text against processfilter. For
            // example, the filter "ab" keeps "xAB.wrf" and drops "c.map". An empty filter matches
            // everything, but ProcessesFilter_KeyUp removes the filter in that case instead.
            bool retVal = false;
            string value = o.ToString();
            if (value == null)
                return retVal;
            else
            if (value.ToUpper().Contains(processfilter.ToString().ToUpper()))
                retVal = true;
            return retVal;
        }
        /// <summary>
        /// Filter apply method
        /// </summary>
        private void ApplyProcessFilter()
        {

            // Assigning a predicate makes the list view run TextFilter on each item of the current
            // ItemsSource.
            lv.Items.Filter = TextFilter;
        }
        /// <summary>
        /// Filter clear method
        /// </summary>
        private void ClearProcessFilter()
        {
            // A null filter shows every item again.
            lv.Items.Filter = null;
        }
        #endregion
        #region Fields defnition

        /// <summary>
        /// Name of the workflow most recently requested for preview.
        /// </summary>
        private string processingWrf = "";
        /// <summary>
        /// Remote folder used both for the listing and as the prefix of preview read paths.
        /// </summary>
        private string workflowFolderPreview = "/welrilor-2-0_workflows/";


        private BitmapImage ImagePin = null;
        private BitmapImage ImagePinActive = null;
        #endregion

        /// <summary>
        /// Load pin button images
        /// </summary>
        private void InitImageSource()
        {
            // BeginInit and EndInit bracket the setup, so UriSource is applied before the image
            // loads from the pack URI.
            ImagePin = new BitmapImage();
            ImagePin.BeginInit();
            ImagePin.UriSource = new Uri(ImagePinSrc);
            ImagePin.EndInit();
            ImagePinActive = new BitmapImage();
            ImagePinActive.BeginInit();
            ImagePinActive.UriSource = new Uri(ImagePinActiveSrc);
            ImagePinActive.EndInit();
        }

        #region Collapse mechanism

        #region Properties

        /// <summary>
        /// Ширина контрола (при отображении).
        /// </summary>
        public GridLength ControlWidth
        {
            get { return (GridLength)GetValue(ControlWidthProperty); }
            set { SetValue(ControlWidthProperty, value); }
        }

        /// <summary>
        /// Состояние контрола - схлопнут или развёрнут.
        /// </summary>
        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set
            {
                // Layout changes run before the value is stored, so the getter still returns the
                // old state inside CollapseProcessing and ExpandProcessing. Only code that goes
                // through this wrapper runs the resize; a binding or a direct SetValue on
                // IsCollapsedProperty stores the flag without it.
                if (value)
                {
                    CollapseProcessing();
                }
                else
                {
                    if (!value)
                    {
                        ExpandProcessing();
                    }
                }

                SetValue(IsCollapsedProperty, value);
            }
        }

        /// <summary>
        /// Минимальная ширина контрола (в схлопнутом состоянии).
        /// </summary>
        public GridLength ControlMinWidth
        {
            get { return (GridLength)GetValue(DefaultControlMinWidthProperty); }
            set { SetValue(DefaultControlMinWidthProperty, value); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Свернуть проекты.
        /// </summary>
        public void Collapse()
        {
            IsCollapsed = true;
        }

        /// <summary>
        /// Развернуть проекты.
        /// </summary>
        public void Expand()
        {
            IsCollapsed = false;
        }

        /// <summary>
        /// Width that ExpandProcessing restores. It starts at 230 and is overwritten by each
        /// collapse.
        /// </summary>
        private double LastWidthBeforeCollapse = _DefaultInitialWidth;
        /// <summary>
        /// Collapse Processing Panel event
        /// </summary>
        private void CollapseProcessing()
        {
            ColumnToolBoxCollapsedState.Width = new System.Windows.GridLength(1, GridUnitType.Auto); //Show collapsed face
            ColumnToolBoxCollapsedState.MinWidth = 20;
            // Must be read before ControlWidth is overwritten on the next line, otherwise the 22
            // px collapsed width would be saved as the width to restore.
            LastWidthBeforeCollapse = ControlWidth.Value;
            ControlWidth = new System.Windows.GridLength(_DefaultCollapsedControlWidth, GridUnitType.Pixel);
            ControlMinWidth = new System.Windows.GridLength(_DefaultCollapsedControlMinWidth, GridUnitType.Pixel);
            // The element's own Width is set from the new value directly, e.g. 22 px when
            // collapsed.
            this.Width = ControlWidth.Value;
            // The filter box is hidden while the panel is collapsed.
            ProcessFilter.Visibility = System.Windows.Visibility.Collapsed;
            if (this.Parent is Grid)
            {
                double desiredWidth = (this.Parent as Grid).Width;
            }
        }
        /// <summary>
        /// Expand Processing Panel event
        /// </summary>
        private void ExpandProcessing()
        {
            // A zero-width column hides the collapsed face.
            ColumnToolBoxCollapsedState.Width = new System.Windows.GridLength(0, GridUnitType.Pixel);
            ColumnToolBoxCollapsedState.MinWidth = 0;
            // Restores the saved width as pixels, e.g. 230 after the constructor's collapse.
            ControlWidth = new System.Windows.GridLength(LastWidthBeforeCollapse, GridUnitType.Pixel);
            ControlMinWidth = new System.Windows.GridLength(_DefaultExpandedControlMinWidth, GridUnitType.Pixel);
            this.Width = ControlWidth.Value;
            ProcessFilter.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion
        #endregion 
        #region Window events

        private void ToolBoxCollapsedState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Toggles through the property setter, so the resize logic runs on every click.
        /// </summary>
        private void PinBtn_Click(object sender, RoutedEventArgs e)
        {
            IsCollapsed = !IsCollapsed;
        }

        #endregion


        private void RefreshButtonClick(object sender, RoutedEventArgs e)
        {
            // Removes any earlier overlay first, because adding _tempBarGrid while it is already a
            // child of MainGrid would throw.
            RemoveAllGridChilds();
            _tempbar.Width = this.Width;
            // Row 1, column 0 is the cell the error block also uses, so only one overlay occupies
            // it at a time.
            Grid.SetRow(_tempBarGrid, 1);
            Grid.SetColumn(_tempBarGrid, 0);
            MainGrid.Children.Add(_tempBarGrid);
            // The list stays hidden until FillDebugWindow makes it visible again.
            lv.Visibility = System.Windows.Visibility.Collapsed;
            // Resets the filter: clears the text, moves focus to the next element, shows the
            // watermark, empties processfilter and removes the view filter. Clearing the text in
            // code raises no key-up, so processfilter has to be emptied here as well.
            ProcessFilter.Text = "";
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
            TraversalRequest request = new TraversalRequest(focusDirection);
            ProcessFilter.MoveFocus(request);
            SolmeNex.Controls.TextBlockHelpers.WatermarkService.ShowWatermark(ProcessFilter);
            processfilter = "";
            ClearProcessFilter();
            LoadAllData();
        }

        private void LoadAllData()
        {
            // A new FileManager is created per request; it calls FillContentByData with the reply
            // and the path when the listing finishes.
            processRequest = FillContentByData;
            FileManager fileManager = new FileManager();
            fileManager.GetListFilesAsync(workflowFolderPreview, processRequest);
        }
        private void PreviewWorkflowByName(string name)
        {
            // Remembers the name before the asynchronous read starts.
            processingWrf = name;
            Action<WSWelriLorAnsw, string> preview = ProcessAsyncRequest;
            FileManager fileManager = new FileManager();
            // The read path is the workflow folder plus the selected name, e.g.
            // "/welrilor-2-0_workflows/a.wrf".
            fileManager.ReadAsync(workflowFolderPreview+name, null, preview);
        }
        /// <summary>
        /// A successful reply carries the file as base64 text. It is decoded to bytes, passed to
        /// Utils.Unzip, and the returned string is shown in a popup. A reply marked negative shows
        /// its message instead. Decode or unzip exceptions are caught and shown as an error.
        /// </summary>
        private void ProcessAsyncRequest(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                MessageBox.Show(res.message, "Error downloading workflow file");
            }
            else
            {
                try
                {
                    var base64decoded = res.message;
                    byte[] bytes = System.Convert.FromBase64String(base64decoded);
                    base64decoded = Utils.Unzip(bytes);
                    ShowInWindow(base64decoded);
                }
                catch (Exception excn)
                {
                    MessageBox.Show(excn.Message, "Error processing workflow file");
                }
            }
        }
        /// <summary>
        /// On failure, the progress overlay is replaced by the error block in the same cell; lv's
        /// visibility is not changed here. On success, the reply text becomes the list content.
        /// </summary>
        private void FillContentByData(WSWelriLorAnsw res, string path)
        {
            if (res.isNegative)
            {
                RemoveAllGridChilds();
                _tempErrorBlock.Text = res.message;
                Grid.SetRow(_tempErrorBlock, 1);
                Grid.SetColumn(_tempErrorBlock, 0);
                MainGrid.Children.Add(_tempErrorBlock);
            }
            else
            {
                // An empty success message clears the list and removes the progress bar.
                if (res.message.Length > 0)
                {
                    // Splitting on '\n' gives one entry per line. For example, "a.wrf\nb.map\n"
                    // gives "a.wrf", "b.map" and "", and FillDebugWindow skips the empty entry.
                    string[] tmpString = (res.message.Split('\n'));
                    FillDebugWindow(tmpString);
                }
                else
                    FillDebugWindow(new string[0]);
            }
        }
        /// <summary>
        /// The Contains checks let this run when neither overlay is present; if both are present,
        /// both are removed.
        /// </summary>
        private void RemoveAllGridChilds()
        {
            if (MainGrid.Children.Contains(_tempBarGrid))
                MainGrid.Children.Remove(_tempBarGrid);
            if (MainGrid.Children.Contains(_tempErrorBlock))
                MainGrid.Children.Remove(_tempErrorBlock);
        }
        private void ShowInWindow(string str)
        {
            // Mode 1 with the decoded file text, shown at 70% of the parent's size.
            PreviewWindow pw = new PreviewWindow(str, 1);
            PopupShowConfig config = new PopupShowConfig()
            {
                caption = "Preview",
                content = pw,
                isResizable = true,
                widthByParentPercent = 0.7,
                heightByParentPercent = 0.7,
                backgroundWindowColor = "#FFBEC1C3",
                isWithScroller = false,
            };
            PopupGlobalChildWindow.Show(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow, config);
        }
        /// <summary>
        /// Runs WSWelriLor.WSExecuteTask on a BackgroundWorker while the calling thread shows a
        /// TaskDialog with a Cancel button and a timer. After the dialog closes, the method blocks
        /// on reqResetEvent until the worker finishes or Cancel releases it, then warns if the
        /// result is negative. Any exception is swallowed.
        /// </summary>
        public static void SendTaskRequest(string str, string name)
        {
            try
            {
                WSWelriLorAnsw result = new WSWelriLorAnsw();
                string request = str;

                #region ActiveTaskDialog section
                // Cleared before the worker starts, so ReadInfo reports false until this request
                // completes.
                _isRequestCompleted = false;

                //Call Web Service API
                System.Threading.AutoResetEvent reqResetEvent = new System.Threading.AutoResetEvent(false);

                BackgroundWorker bw = new BackgroundWorker();
                DoWorkEventHandler handler = null;
                // The handler detaches itself first, so it runs once for this worker. temp.Result
                // blocks the worker thread, not the dialog thread, until the task ends.
                handler = (o, args) =>
                {
                    bw.DoWork -= handler;
                    Task<WSWelriLorAnsw> temp = WSWelriLor.WSExecuteTask(30000, null, request, "base64Binary");
                    result = temp.Result;
                    _isRequestCompleted = true;
                    reqResetEvent.Set();
                };
                bw.DoWork += handler;
                bw.RunWorkerAsync();

                // ReadInfo is called on each timer tick. The only custom button is Cancel, at
                // index 0.
                TaskDialogOptions tdo;
                tdo = new TaskDialogOptions()
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Getting source preview...",
                    MainInstruction = "Requesting extract fields for " + name,
                    Content = "Time elapsed: 00:00",
                    CustomButtons = new string[] { "&Cancel" },
                    AllowDialogCancellation = false,
                    EnableCallbackTimer = true,
                    Callback = ReadInfo,
                };

                TaskDialogResult tdr = TaskDialog.Show(tdo);
                // Index 0 is Cancel. The message is set and the event released, so WaitOne below
                // returns without waiting for the worker.
                if (tdr.CustomButtonResult == 0)
                {
                    result.message = "Request was cancelled";
                    reqResetEvent.Set();
                }

                #endregion

                // Waits for whichever comes first: the worker's Set or the Cancel path's Set.
                reqResetEvent.WaitOne();
                if (result.isNegative)
                {
                    System.Windows.MessageBox.Show("Could not get source columns:" + Environment.NewLine + result.message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Timer callback that updates the dialog text with the elapsed time, e.g. 65000 ms shows
        /// "0:01:05". It returns the completion flag as read at entry.
        /// </summary>
        private static bool ReadInfo(IActiveTaskDialog dialog,
                                                        VistaTaskDialogNotificationArgs args,
                                                        object callbackData)
        {

            bool requestCompleteFlag = _isRequestCompleted;

            dialog.SetContent(string.Format("Time elapsed: {0}",
                    TimeSpan.FromMilliseconds(args.TimerTickCount).ToString(@"h\:mm\:ss")));

            args.Notification = VistaTaskDialogNotification.TimerTick;

            return requestCompleteFlag;
        }

        /// <summary>
        /// Guards against lv being null, which happens if this handler runs before lv is created.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (lv != null)
            {
                // Shows only the base names that have both a ".map" and a ".wrf" file.
                lv.ItemsSource = _processes;
                lv.UpdateLayout();
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Restores the full list of file names.
            lv.ItemsSource = _tempColl;
            lv.UpdateLayout();
        }

        private void vsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ViewSource();
        }

        private void rvoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string fullName = lv.SelectedItem as string;
                string configName = fullName.EndsWith(".wrf")?fullName.Replace(".wrf",""):fullName;
            }
        }

        /// <summary>
        /// Looks for a profile named after the workflow without ".wrf" under /brilelin/profiles/,
        /// e.g. a.wrf gives "/brilelin/profiles/a.ejmspf". The settings dialog opens only when the
        /// first result has data; otherwise, or on any read error, an information dialog is shown.
        /// </summary>
        private void mfMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string fullName = lv.SelectedItem as string;
                // Replace removes every ".wrf" occurrence, so "a.wrf" gives "a". Other names are
                // kept whole, so "a.map" gives the path "/brilelin/profiles/a.map.ejmspf".
                string configName = fullName.EndsWith(".wrf") ? fullName.Replace(".wrf", "") : fullName;
                string message = "There are no missing files settings for current workflow";
                // An empty name, such as a selection of just ".wrf", skips the read and goes
                // straight to the information dialog.
                if (!string.IsNullOrEmpty(configName))
                {
                    FileManager fm = new FileManager();
                    try
                    {
                        // ReadByList returns its results directly, so the UI waits for the read;
                        // only the first result is inspected.
                        var tmp = fm.ReadByList(new List<string> { "/brilelin/profiles/" + configName + ".ejmspf" });
                        if (tmp.Count > 0 && !string.IsNullOrEmpty(tmp[0].FileData))
                        {
                            SolutionPropertiesWindow dlg = new SolutionPropertiesWindow(configName, tmp[0].FileData);
                            dlg.Owner = Utils.ActiveWindow;
                            dlg.ShowDialog();
                            // Returning here skips the information dialog after the settings
                            // dialog closes.
                            return;
                        }
                        else
                            message = "There are no missing files settings for current workflow";
                    }
                    catch
                    {
                        message = "There are no missing files settings for current workflow";
                    }
                }
                // Shown when no profile data was found or the read failed; the message text is the
                // same in every such branch.
                TaskDialogResult tdr = TaskDialog.Show(
new TaskDialogOptions
{
    Owner = Utils.ActiveWindow,
    Title = "Information",
    MainIcon=VistaTaskDialogIcon.Information,
    MainInstruction = message,
    CommonButtons = TaskDialogCommonButtons.Close,
    AllowDialogCancellation = true,
});
            }
        }

        private void caMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MakeCancelRequest();
        }

        private void rnMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (lv.SelectedItem != null)
            {
                string fullName = lv.SelectedItem as string;
                string configName = fullName.EndsWith(".wrf") ? fullName.Replace(".wrf", "") : fullName;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on each key release, so the filter is re-applied on every keystroke. Empty text
        /// removes the filter rather than applying a match-all predicate.
        /// </summary>
        private void ProcessesFilter_KeyUp(object sender, KeyEventArgs e)
        {
            processfilter = (sender as TextBox).Text;

            if (string.IsNullOrEmpty(processfilter))
                ClearProcessFilter();
            else
            ApplyProcessFilter();
        }
    }
}
