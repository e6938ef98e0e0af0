/*
 * Hosts a monitoring screen that ties a process tree (activityGrid), a workflow diagram, a
 * data-events grid, three detail panels, a filter form, a pie-chart dashboard and a tools panel
 * into one view. The constructor creates a DataStorage, hands it to the child controls and
 * subscribes to its DataUpdateCompleted event. DoRefresh checks the view permission, builds the
 * end date and calls activityGrid.DoRequest. When the storage reports completion, RefreshDone runs
 * on the UI thread, loads the data into both grids, rebuilds the autocomplete lists, reapplies the
 * form's filters and recounts the statistics. Selecting a tree row shows the row's path and picks
 * one of three detail panels by row type. The static monitoringScreen field holds the instance
 * that loaded first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MonitoringControls.Components.EJMComponents;
using System.Collections.ObjectModel;
using MonitoringControls.Data;
using SolmeNex.Windows.WorkflowsPropertiesUniform.Data;
using SolmeNex;
using SolmeNex.Controls;
using SolmeNex.Core;
using System.Windows.Threading;
using MonitoringControls.Components.Dashboard;
using MonitoringControls.Components.FilterForm;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Interaction logic for MonitoringScreen.xaml
    /// </summary>
    public partial class MonitoringScreen : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set once in the constructor from ZenraRel.serverTimeZone; the time-zone handler parses
        /// its own local value instead of reading this field.
        /// </summary>
        private TimeSpan serverOffset;
        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached.
        /// </summary>
        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region RequestManager
        public IRequestManager RequestManager { get; set; }
        /// <summary>
        /// Passes the manager to each child control and to EJMDataStorage, so EJMDataStorage must
        /// already exist; the constructor sets it, and a storage swapped in later gets the manager
        /// only if this method is called again.
        /// </summary>
        public void SetRequestManager(IRequestManager manager)
        {
            this.RequestManager = manager;
            activityGrid.SetRequestManager(manager);
            workflowViewer.SetRequestManager(manager);
            dataEventsGrid.SetRequestManager(manager);
            eventStepDetail.SetRequestManager(manager);
            starEventDetails.SetRequestManager(manager);
            stepDetailsViewer.SetRequestManager(manager);
            DPanel.SetRequestManager(manager);
            EJMDataStorage.SetRequestManager(manager);
        }
        #endregion

        #region Data storage
        public DataStorage EJMDataStorage { get; set; }
        /// <summary>
        /// Gives the storage to six child controls, but not to DPanel. The DataUpdateCompleted
        /// subscription and the IsRequestInProgress resource are set up only for the storage
        /// created in the constructor, not by this method.
        /// </summary>
        public void SetDataStorage(DataStorage storage)
        {
            this.EJMDataStorage = storage;
            activityGrid.SetDataStorage(storage);
            workflowViewer.SetDataStorage(storage);
            dataEventsGrid.SetDataStorage(storage);
            eventStepDetail.SetDataStorage(storage);
            starEventDetails.SetDataStorage(storage);
            stepDetailsViewer.SetDataStorage(storage);
            RaisePropertyChangeEvent("EJMDataStorage");
        }

        /// <summary>
        /// Returns the same value as the EJMDataStorage property, null when no storage has been
        /// set.
        /// </summary>
        public DataStorage GetEJMDataStorage()
        {
            if (EJMDataStorage != null)
                return EJMDataStorage;

            return null;
        }
        #endregion

        public MonitoringScreen()
        {
            InitializeComponent();
            // Must come first, because the next statements and the DataUpdateCompleted
            // subscription below dereference EJMDataStorage.
            SetDataStorage(new DataStorage());
            // Resources.Add throws on a duplicate key, so this runs only once per instance, which
            // the constructor guarantees.
            this.Resources.Add("IsRequestInProgress", EJMDataStorage.IsRequestInProgress);
            stepDetailsViewer.subSteps.MTMode = true;
            
            // Two selection paths: OnSelectionChanged passes the chosen item into the detail
            // logic, and the tree's SelectedItemChanged only clears the path when the selection
            // becomes null.
            activityGrid.OnSelectionChanged += ActivityGrid_OnSelectionChanged;
            activityGrid.activityTree.SelectedItemChanged += activityTree_SelectionChanged;
            // Apply in the filter form sends a new server request, not just a local re-filter.
            filterForm.OnApply += (sender, e) => DoRefresh();
            EJMDataStorage.DataUpdateCompleted += OnRefreshDone;
            // A destination click highlights the target task by TargetCorrelationId and falls back
            // to TargetProcessCorrelationId when that is empty; a sender of any other type does
            // nothing.
            dataEventsGrid.DestinationCellClick += (sender, e) =>
            {
                if (sender is EJMDataFilesItem)
                    if (!string.IsNullOrEmpty((sender as EJMDataFilesItem).TargetCorrelationId))
                        activityGrid.HighlightItemByCorrID((sender as EJMDataFilesItem).TargetCorrelationId);
                    else
                        activityGrid.HighlightItemByCorrID((sender as EJMDataFilesItem).TargetProcessCorrelationId);
            };

            // The shape's sender is read as the correlation id string; a non-string sender passes
            // null to HighlightItemByCorrID.
            workflowViewer.ShapeDblClick += (sender, e) => {
                activityGrid.HighlightItemByCorrID(sender as string);
            };
            // Closing the tools panel is wired here and not in markup; HideProcessesBtn_Click
            // reverses ToolBoxCollapsedPanel_MouseLeftButtonDown.
            DPanel.hideProcessesBtn.MouseLeftButtonDown += HideProcessesBtn_Click;
            DashBoard.piePlotter.Legend.legend.SelectionChanged += DashBoard_SelectionChanged;
            filterForm.btnClean.Click += BtnClean_Click;
            // Index 0 shifts tree times by local minus server offset, computed separately on hours
            // and minutes; any other index sets a zero offset.
            filterForm.TimeZonePicker.SelectionChanged += (sender, e) => 
            {
                ComboBox cb = sender as ComboBox;
                if (cb == null)
                    return;

                try
                {
                    // Example: local +02:00 and server 05:30 give hours 2-5=-3 and minutes
                    // 0-30=-30, so TimeSpan(-3,-30,0) is -3:30. An empty or malformed server zone
                    // makes TimeSpan.Parse throw, the catch swallows it, and the previous offset
                    // stays.
                    TimeSpan localOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    TimeSpan serverOffset = TimeSpan.Parse(ZenraRel.serverTimeZone);
                    if (cb.SelectedIndex == 0)
                    {
                        activityGrid.TimeOffset = new TimeSpan(localOffset.Hours - serverOffset.Hours, localOffset.Minutes - serverOffset.Minutes, 0);
                    }
                    else
                    {
                        activityGrid.TimeOffset = new TimeSpan();
                    }
                }
                catch
                {

                }
            };
            // Parsed only when non-empty; a malformed value throws a FormatException out of the
            // constructor.
            if(!string.IsNullOrEmpty(ZenraRel.serverTimeZone))
            {
                serverOffset = TimeSpan.Parse(ZenraRel.serverTimeZone);
            }
            activityGrid.MenuConverter = new NodeCtxMenuConverter();
        }
        /// <summary>
        /// Static, so shared by all instances; it holds the correlation id of the last plain task
        /// row shown in stepDetailsViewer and is not set for event rows.
        /// </summary>
        public static string streamCorrId = "";
        /// <summary>
        /// Routes a selected row to a detail panel. A plain task (not an EJMProcessGridEventItem)
        /// uses the task panel once the storage tables are loaded; an event row uses the PACE or
        /// STAR panel. obj must not be null, because its correlation id is read unconditionally.
        /// </summary>
        void ActivityGrid_OnSelectionChanged(EJMProcessGridItem obj)
        {
            // Cleared first so a root row, or a row that fails the checks below, never keeps the
            // previous row's path.
            CleareWorkflowPath();
            // A row below a root shows its path from the root above the diagram.
            List<EJMProcessGridItem> path = new List<EJMProcessGridItem>();
            // Each parent is inserted at the front, so selecting C under B under root A yields [A,
            // B, C]; the walk stops at the first parent that is not an EJMProcessGridItem. A root
            // alone yields one entry and leaves the path hidden.
            for (EJMProcessGridItem node = obj; node != null; node = node.Parent as EJMProcessGridItem)
                path.Insert(0, node);
            if (path.Count > 1)
                SetWorkflowPath(path);
            EJMProcessGridEventItem item = obj as EJMProcessGridEventItem;

            TaskDetailsTag.Text = "CorrelationId: " + obj.CorellationID;

            // set process observed details to showed grid from current data
            if (EJMDataStorage.IsTablesLoaded() && item == null)
            {
                streamCorrId = obj.CorellationID;
                stepDetailsViewer.ShowDetails(streamCorrId, obj, activityGrid.TimeOffset);

                // cannot use Process instead of activity: because of mapping improvemets ( workflow (context logger) has [next stream name] property - now is Other  
                if (!obj.Process.Contains("_schd"))
                {
                    // Processes whose name contains "_schd" get no diagram: the error text and
                    // loader are hidden and the diagram is emptied instead.
                    workflowViewer.Show(obj, dataEventsGrid.gridItems);
                }
                else
                {
                    workflowViewer.ErrorDescr.Visibility = System.Windows.Visibility.Hidden;
                    workflowViewer.Loader.Visibility = System.Windows.Visibility.Hidden; ;
                    workflowViewer.Clear();
                }

                // A "Task cancelled" error description selects the two-argument ApplyFilter with
                // true; any other description uses the one-argument call.
                if(!string.IsNullOrEmpty(obj.ErrorDescr) && obj.ErrorDescr.Contains("Task cancelled"))
                {
                    dataEventsGrid.ApplyFilter(obj.ProcessCorrelationId, true);
                }
                else
                {
                    dataEventsGrid.ApplyFilter(obj.ProcessCorrelationId);
                }
                // The task panel is shown last, after its data was handed over.
                ShowTaskDetailsDialog();
            }
            else // show observed event details from event file
            if (item != null)
            {
                // Child events are fetched only for a non-step event that has no children yet, and
                // only while activityGrid.LastSelectedEvent is null; the item is stored there
                // before the fetch. A childless event selected while another event is still stored
                // matches none of the three branches and changes no panel.
                if (!item.isEventStep && item.ChildItems.Count == 0 && activityGrid.LastSelectedEvent == null)
                {
                    activityGrid.LastSelectedEvent = item;
                    if (item.IsPaceEvent)
                    {
                        ShowPaceEventDetailsDialog();
                        // PACE children are fetched by EventSDInstance with false; the STAR branch
                        // below fetches by name and time range with true.
                        activityGrid.GetEventChilds(item.EventSDInstance, false);
                        eventStepDetail.ShowDetails(obj, EventType.PACEJOB, activityGrid.TimeOffset);
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }
                    else
                    {
                        ShowStarEventDetailsDialog();
                        activityGrid.GetEventChilds(item.EventName, true, item.StartDt, item.EndDt);
                        starEventDetails.ShowDetails(item.EventName, item.StartDt, item.EndDt, EventType.STARJOB, activityGrid.TimeOffset);
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }

                }
                else if (!item.isEventStep && item.ChildItems.Count != 0)
                {
                    if (item.IsPaceEvent)
                    {
                        ShowPaceEventDetailsDialog();
                        eventStepDetail.ShowDetails(obj, EventType.PACEJOB, activityGrid.TimeOffset);
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }
                    else
                    {
                        starEventDetails.ShowDetails(item.EventName, item.StartDt, item.EndDt, EventType.STARJOB, activityGrid.TimeOffset);
                        ShowStarEventDetailsDialog();
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }
                }
                else if (item.isEventStep)
                {
                    if (item.IsStarEvent)
                    {
                        ShowStarEventDetailsDialog();
                        starEventDetails.ShowDetails(item.ParentName, item.ParentStartDate, item.ParentEndDate, EventType.STARSTEP, activityGrid.TimeOffset);
                        // StarEventsLoaded detaches itself after it runs, so each subscription
                        // here serves one load.
                        starEventDetails.ItemsLoaded += StarEventsLoaded;
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }
                    else if (item.IsPaceEvent)
                    {
                        eventStepDetail.ShowDetails(obj, EventType.PACESTEP, activityGrid.TimeOffset);
                        eventStepDetail.ItemsLoaded += PaceEventsLoaded;
                        ShowPaceEventDetailsDialog();
                        workflowViewer.Show(obj, dataEventsGrid.gridItems);
                    }
                }

            }
        }

        #region Dashboard
        /// <summary>
        /// Clears the shared static reference when an instance is finalized.
        /// </summary>
        ~MonitoringScreen()
        {
            monitoringScreen = null;
        }
        /// <summary>
        /// Acts only while the dashboard is expanded and the first added legend item is an
        /// AssetClass with a non-empty ClassDescr. The slice's status replaces any earlier status
        /// filter rather than stacking with it.
        /// </summary>
        private void DashBoard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if (DashExpander.IsExpanded && e.AddedItems.Count > 0 && e.AddedItems[0] is AssetClass)
            {
                AssetClass item = e.AddedItems[0] as AssetClass;
                if (!string.IsNullOrEmpty(item.ClassDescr))
                {
                    Dictionary<EJMProcessGridControl.FilterBy, string> filterBy = new Dictionary<EJMProcessGridControl.FilterBy, string>();
                    filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, item.ClassDescr);

                    if (filterBy.Count > 0)
                    {
                        // Removing the old status first means clicking a second slice swaps the
                        // filter instead of combining two statuses.
                        ClearFilter(EJMProcessGridControl.FilterBy.TaskStatus);
                        activityGrid.ApplyFilter(filterBy);

                        //update filter combo box
                        switch (item.ClassDescr)
                        {
                            case "SUCCESS":
                                filterForm.TaskStatusBox.SelectedIndex = 1;
                                break;
                            case "ACK":
                                filterForm.TaskStatusBox.SelectedIndex = 2;
                                break;
                            case "FAILED":
                                filterForm.TaskStatusBox.SelectedIndex = 3;
                                break;
                            case "NO_DATA":
                                filterForm.TaskStatusBox.SelectedIndex = 4;
                                break;
                            case "NACK":
                                filterForm.TaskStatusBox.SelectedIndex = 5;
                                break;
                        }

                        CountStatistic();
                    }
                }
                // The header takes the selected legend entry's Class, e.g. "EJM Process Summary:"
                // followed by that class name.
                var header = DashBoard.piePlotter.Legend.legend.SelectedItem as AssetClass;
                if (header != null)
                {
                    taskSummaryBlock.Text = "EJM Process Summary:" + (header == null ? "" : header.Class);
                }
            }
        }

        #endregion
        public void Refresh()
        {
            DoRefresh();
        }
        /// <summary>
        /// A user manager that supports permissions and returns "NO" for the EJM view flag gets an
        /// error text and no request. Otherwise the progress bar shows until RefreshDone hides it.
        /// </summary>
        private void DoRefresh()
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_VIEW_EJM_PROCESSES"] == "NO")
            {
                pBar.Visibility = Visibility.Hidden;
                errorBox.Visibility = Visibility.Visible;
                errorBox.Text = "User " + ZenraRel.GetUser() + " has no permissions to view EJM Processes. Please contact your System Administrator.";
                return;

            }
            pBar.Visibility = Visibility.Visible;
            errorBox.Visibility = Visibility.Hidden;
            errorBox.Text = "";
            // Collapsing the dashboard also clears the pie selection, so a stale slice does not
            // stay highlighted over new data.
            HideDashboard();
            if (filterForm.todate.SelectedDate.HasValue)
            {
                // The picked date is reduced to midnight by subtracting its own hour, minute,
                // second and millisecond, then the picked time is added: a date at 00:00 plus a
                // time of 17:45:30 gives that date at 17:45:30. FilterEndDate is set only when
                // both date and time are present, otherwise it keeps its earlier value.
                DateTime endDate = filterForm.todate.SelectedDate.Value;
                endDate = endDate.AddHours(-endDate.Hour);
                endDate = endDate.AddMinutes(-endDate.Minute);
                endDate = endDate.AddSeconds(-endDate.Second);
                endDate = endDate.AddMilliseconds(-endDate.Millisecond);
                if (filterForm.totime.Value.HasValue)
                {
                    endDate = endDate.AddHours(filterForm.totime.Value.Value.Hour);
                    endDate = endDate.AddMinutes(filterForm.totime.Value.Value.Minute);
                    endDate = endDate.AddSeconds(filterForm.totime.Value.Value.Second);
                    endDate = endDate.AddMilliseconds(filterForm.totime.Value.Value.Millisecond);
                    activityGrid.FilterEndDate = endDate;
                }
            }
            // The result arrives asynchronously through the storage's DataUpdateCompleted event,
            // which leads to OnRefreshDone.
            activityGrid.DoRequest(filterForm.GetRequestAPI());
        }

        public void OnRefreshDone(object sender, ResultEventArg args)
        {
            // Dispatcher.Invoke runs RefreshDone on the control's thread and blocks the raising
            // thread until it returns, so controls can be touched whichever thread raises the
            // event.
            this.Dispatcher.Invoke(() => RefreshDone(args));
        }
        /// <summary>
        /// The progress bar is hidden before anything else, so it also disappears on failure or
        /// when an exception is reported. On failure no data is applied, but the filter lists,
        /// filters and statistics are still rebuilt.
        /// </summary>
        public void RefreshDone(ResultEventArg args)
        {
            
            pBar.Visibility = Visibility.Hidden;
            try
            {
                CleareWorkflowPath();
                if (!args.Success)
                {
                    errorBox.Text = args.Message;
                    errorBox.Visibility = Visibility.Visible;
                }
                else
                {
                    // An indeterminate checkbox (null) counts as unchecked, and so does a hidden one,
                    // as in the filter form's summary.
                    activityGrid.ApplyData(filterForm.onlyactive_chk.Visibility == Visibility.Visible && (filterForm.onlyactive_chk.IsChecked ?? false));
                    // The events grid is filled after the tree so the diagram below can draw with
                    // the new gridItems.
                    dataEventsGrid.ApplyData();

                    if (activityGrid.activityTree.SelectedItem != null)
                    {
                        workflowViewer.Show(activityGrid.activityTree.SelectedItem as EJMProcessGridItem, dataEventsGrid.gridItems);
                    }

                    if (isFirstRun)
                    {
                        isFirstRun = false;
                    }
                }

                // With no selected row after reload, the task panel, diagram and correlation id
                // text are emptied.
                if (activityGrid.activityTree.SelectedItem == null)
                {
                    stepDetailsViewer.Clear();
                    workflowViewer.Clear();
                    TaskDetailsTag.Text = "";
                }

                // Order matters: autocomplete lists are rebuilt from the new data, filters are
                // cleared and reapplied from the form, and the counts are then taken from the
                // filtered tree.
                MakeFilterCollection();
                CheckFilterState();
                CountStatistic();
            }
            catch (Exception excp)
            {
                // Exceptions are reported here, so none escapes through Dispatcher.Invoke into the
                // storage's event.
                Utils.ReportException(excp);
            }
        }

        /// <summary>
        /// Clears the path when the tree loses its selection; any exception is swallowed.
        /// </summary>
        private void activityTree_SelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender is TreeView)
                    if ((sender as TreeView).SelectedItem == null)
                    {
                        CleareWorkflowPath();
                    }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A fresh collection is bound each time, and the path replaces the diagram header while
        /// visible.
        /// </summary>
        private void SetWorkflowPath(List<EJMProcessGridItem> path)
        {
            WorkflowPath.ItemsSource = new ObservableCollection<EJMProcessGridItem>(path);
            WorkflowPath.Visibility = Visibility.Visible;
            WorkflowViewverHeader.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Inverse of SetWorkflowPath: binds an empty collection, hides the path and brings the
        /// header back.
        /// </summary>
        private void CleareWorkflowPath()
        {
            WorkflowPath.ItemsSource = new ObservableCollection<EJMProcessGridItem>();
            WorkflowPath.Visibility = Visibility.Hidden;
            WorkflowViewverHeader.Visibility = Visibility.Visible;
        }

        #region Event Loaded
        /// <summary>
        /// Runs after a PACE step's parent list loads, marks the selected step by its Process name
        /// and then unsubscribes, so each subscription made on selection fires once.
        /// </summary>
        private void PaceEventsLoaded(object sender, EJMPaceEventTaskDetailsControl.ItemsLoadedEventArgs e)
        {
            EJMProcessGridItem item_ = activityGrid.activityTree.SelectedItem as EJMProcessGridItem;
            if (item_ != null)
            {
                EJMProcessGridEventItem item = item_ as EJMProcessGridEventItem;
                if (item != null)
                {
                    eventStepDetail.SetSelected(item.Process);
                }
            }

            eventStepDetail.ItemsLoaded -= PaceEventsLoaded;
        }

        /// <summary>
        /// Same as PaceEventsLoaded for STAR steps, with the row's childPos passed alongside its
        /// Process name.
        /// </summary>
        private void StarEventsLoaded(object sender, EJMStarEventTaskDetailsControl.ItemsLoadedEventArgs e)
        {
            EJMProcessGridItem item_ = activityGrid.activityTree.SelectedItem as EJMProcessGridItem;
            if (item_ != null)
            {
                EJMProcessGridEventItem item = item_ as EJMProcessGridEventItem;
                if (item != null)
                {
                    starEventDetails.SetSelected(item.Process, item.childPos);

                }
            }

            starEventDetails.ItemsLoaded -= StarEventsLoaded;
        }
        #endregion

        private bool initialized = false;
        public static MonitoringScreen monitoringScreen = null;
        /// <summary>
        /// Loaded can fire each time the control rejoins the visual tree; the flag makes the static
        /// registration and the automatic first refresh happen only once, and only when the tree is
        /// still empty.
        /// </summary>
        private void UserControl_Loaded(object sender, EventArgs e)
        {
            if (!initialized)
            {
                initialized = true;
                monitoringScreen = this;
                if (activityGrid.activityTree.Items.Count == 0)
                    DoRefresh();
            }


        }

        #region Expand\Collapse
        /// <summary>
        /// The sender's Tag picks the action. Expand sets that section's row (0 chart, 2 files, 4
        /// details) to 3*, and collapse sets it to 0* so it takes no space; the state checks then
        /// adjust the buttons of the other sections.
        /// </summary>
        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Expand_Chart")
            {
                Expand_Chart.Visibility = Visibility.Hidden;
                Collapse_Chart.Visibility = Visibility.Visible;

                RightGrid.RowDefinitions[0].Height = new GridLength(3, GridUnitType.Star);
                CheckExpandStates();




            }
            else
            if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Expand_Files")
            {
                Expand_Files.Visibility = Visibility.Hidden;
                Collapse_Files.Visibility = Visibility.Visible;
                RightGrid.RowDefinitions[2].Height = new GridLength(3, GridUnitType.Star);
                CheckExpandStates();




            }
            else
            if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Expand_Details")
            {
                Expand_Details.Visibility = Visibility.Hidden;
                Collapse_Details.Visibility = Visibility.Visible;
                RightGrid.RowDefinitions[4].Height = new GridLength(3, GridUnitType.Star);
                CheckExpandStates();





            }
            else
            if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Collapse_Chart")
            {
                Expand_Chart.Visibility = Visibility.Visible;
                Collapse_Chart.Visibility = Visibility.Hidden;
                RightGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Star);
                CheckCollapsedStates();


            }
            else if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Collapse_Files")
            {
                Expand_Files.Visibility = Visibility.Visible;
                Collapse_Files.Visibility = Visibility.Hidden;
                RightGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
                CheckCollapsedStates();


            }
            else if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "Collapse_Details")
            {
                Expand_Details.Visibility = Visibility.Visible;
                Collapse_Details.Visibility = Visibility.Hidden;
                RightGrid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Star);
                CheckCollapsedStates();
            }
        }

        /// <summary>
        /// Once two sections are collapsed, both buttons of the third are hidden, so the last open
        /// section cannot be collapsed. Example: chart and files collapsed hides both detail
        /// buttons.
        /// </summary>
        private void CheckCollapsedStates()
        {
            if (Expand_Chart.Visibility == System.Windows.Visibility.Visible && Expand_Files.Visibility == System.Windows.Visibility.Visible)
            {
                Expand_Details.Visibility = System.Windows.Visibility.Hidden;
                Collapse_Details.Visibility = System.Windows.Visibility.Hidden;
            }
            if (Expand_Details.Visibility == System.Windows.Visibility.Visible && Expand_Files.Visibility == System.Windows.Visibility.Visible)
            {
                Expand_Chart.Visibility = System.Windows.Visibility.Hidden;
                Collapse_Chart.Visibility = System.Windows.Visibility.Hidden;
            }
            if (Expand_Chart.Visibility == System.Windows.Visibility.Visible && Expand_Details.Visibility == System.Windows.Visibility.Visible)
            {
                Expand_Files.Visibility = System.Windows.Visibility.Hidden;
                Collapse_Files.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Brings a section's Collapse button back once the other two are no longer both collapsed.
        /// Example: from chart and files collapsed, expanding chart makes Expand_Chart differ from
        /// Expand_Files, so Collapse_Details shows again.
        /// </summary>
        private void CheckExpandStates()
        {
            if (Expand_Chart.Visibility != Expand_Files.Visibility)
            {
                Collapse_Details.Visibility = Visibility.Visible;
            }
            if (Expand_Details.Visibility != Expand_Files.Visibility)
            {
                Collapse_Chart.Visibility = Visibility.Visible;
            }
            if (Expand_Chart.Visibility != Expand_Details.Visibility)
            {
                Collapse_Files.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns off the events grid's filter and redraws it; ShowCurrentData turns it back on.
        /// </summary>
        private void ShowAllData_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dataEventsGrid.FilterEnabled = false;
            dataEventsGrid.Refresh();
        }
        private void ShowCurrentData_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dataEventsGrid.FilterEnabled = true;
            dataEventsGrid.Refresh();
        }
        #endregion

        private void DebugSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // After a drag the column returns to Auto width and sizes to its content instead of
            // keeping the dragged width.
            DebugColumn.Width = GridLength.Auto;
        }

        private void CheckWaitForFixState()
        {

        }

        #region EJMProcess statistic
        /// <summary>
        /// Reads the five status counts from activityGrid and pushes them to the text blocks and
        /// the dashboard. The percentage is success over all five, rounded up: 7 of 9 gives 700/9 =
        /// 77.8, shown as 78%. A zero total makes 0/0.0 NaN, shown as 0%. DashTotall shows the
        /// success count, not the total.
        /// </summary>
        private void CountStatistic()
        {
            int sucCount = activityGrid.SuccessCount;
            successStatBlock.Text = "Successfull Task Count: " + sucCount;
            int fdCount = activityGrid.FaildCount;
            faildStatBlock.Text = "Failed Task Count: " + fdCount;
            int actCount = activityGrid.InProgCount;
            inProgStatBlock.Text = "In Progress Task Count: " + actCount;
            int noDataCount = activityGrid.NorecCount;
            nDataStatBlock.Text = "No Data Task Count: " + noDataCount;
            int nackCount = activityGrid.NackCount;
            nackStatBlock.Text = "NACK Task Count: " + nackCount;

            DashBoard.SetTotallStatistic(sucCount, fdCount, noDataCount, nackCount, actCount);
            DashTotall.Text = sucCount.ToString();
            double rate = Math.Ceiling((sucCount * 100) / ((double)(sucCount + fdCount + noDataCount + nackCount + actCount)));
            DashTotalPercent.Text = double.IsNaN(rate) ? "0%" : rate.ToString() + "%";

            // The span uses the pickers' DisplayDate, not SelectedDate, plus each time of day;
            // 08:00 to 17:30 on the same day gives 09:30:00, and a negative span shows 00:00:00.
            // Without both times the previous span text stays.
            DateTime? firstDt = filterForm.fromtime.Value;
            DateTime? endDt = filterForm.totime.Value;
            if (firstDt.HasValue && endDt.HasValue)
            {
                DateTime start = filterForm.fromdate.DisplayDate.Date.Add(firstDt.Value.TimeOfDay);
                DateTime end = filterForm.todate.DisplayDate.Date.Add(endDt.Value.TimeOfDay);
                TimeSpan span = end - start;
                if (span.TotalSeconds >= 0)
                    DashTimeSpan.Text = span.ToString();
                else
                    DashTimeSpan.Text = (new TimeSpan()).ToString();
            }
        }
        #endregion

        #region Detais screen switch
        /// <summary>
        /// Exactly one of the three panels is visible at a time. Collapsed frees the others' layout
        /// space, while the STAR variant below uses Hidden, which keeps it.
        /// </summary>
        private void ShowTaskDetailsDialog()
        {
            stepDetailsViewer.Visibility = Visibility.Visible;
            eventStepDetail.Visibility = Visibility.Collapsed;
            starEventDetails.Visibility = Visibility.Collapsed;
        }

        private void ShowPaceEventDetailsDialog()
        {
            stepDetailsViewer.Visibility = Visibility.Collapsed;
            eventStepDetail.Visibility = Visibility.Visible;
            starEventDetails.Visibility = Visibility.Collapsed;
        }

        private void ShowStarEventDetailsDialog()
        {
            starEventDetails.Visibility = Visibility.Visible;
            stepDetailsViewer.Visibility = Visibility.Hidden;
            eventStepDetail.Visibility = Visibility.Hidden;
        }
        #endregion

        bool isFirstRun = true;

        #region Filter
        /// <summary>
        /// Each clear icon blanks its box and removes only that key, and blanking the box keeps
        /// CheckFilterState from adding the key back after a refresh.
        /// </summary>
        private void corIdClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            filterForm.corrIdBox.Text = "";
            ClearFilter(EJMProcessGridControl.FilterBy.CorrId);
        }

        private void busIdClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            filterForm.busIdBox.Text = "";
            ClearFilter(EJMProcessGridControl.FilterBy.BusTaskID);
        }

        private void procNameClearFilterImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            filterForm.procNameBox.Text = "";
            ClearFilter(EJMProcessGridControl.FilterBy.ProcessName);
           
        }

        /// <summary>
        /// Clearing before applying makes the form the only source of the tree's filters after a
        /// reload.
        /// </summary>
        private void CheckFilterState()
        {
            ClearFilter();
            ApplyFilter();
        }

        private ObservableCollection<EJMProcessGridItem> originalColl = new ObservableCollection<EJMProcessGridItem>();
        /// <summary>
        /// Refills the three autocomplete boxes from activityGrid's lists, each entry with no extra
        /// keywords; the profile box is not filled.
        /// </summary>
        private void MakeFilterCollection()
        {
            originalColl.Clear();
            filterForm.busIdBox.ClearItems();
            filterForm.corrIdBox.ClearItems();
            filterForm.procNameBox.ClearItems();
            foreach(string item in activityGrid.corrIdList)
            {
                filterForm.corrIdBox.AddItem(new AutoCompleteEntry(item, new string[] { }));
            }

            foreach (string item in activityGrid.busTaskIdList)
            {
                filterForm.busIdBox.AddItem(new AutoCompleteEntry(item, new string[] { }));
            }

            foreach (string item in activityGrid.procNameList)
            {
                filterForm.procNameBox.AddItem(new AutoCompleteEntry(item, new string[] { }));
            }
        }
        #endregion

        #region Filter

        /// <summary>
        /// Optional arguments first write into the form, and the last non-empty one decides
        /// listFilterBy, so with all three given only ProcessName is passed there although every
        /// non-empty box is in the dictionary. With nothing to filter, the grid and the status text
        /// are left untouched.
        /// </summary>
        public void ApplyFilter(string busID = null, string profile = null, string process = null)
        {
            List<EJMProcessGridControl.FilterBy> listFilterBy = null;
            if (!string.IsNullOrEmpty(busID))
            {
                filterForm.busIdBox.Text = busID;
                listFilterBy = new List<EJMProcessGridControl.FilterBy> { EJMProcessGridControl.FilterBy.BusTaskID };
            }

            if (!string.IsNullOrEmpty(profile))
            {
                filterForm.pforileNameBox.Text = profile;
                listFilterBy = new List<EJMProcessGridControl.FilterBy> { EJMProcessGridControl.FilterBy.ProfileName };
            }

            if (!string.IsNullOrEmpty(process))
            {
                filterForm.procNameBox.Text = process;
                listFilterBy = new List<EJMProcessGridControl.FilterBy> { EJMProcessGridControl.FilterBy.ProcessName };
            }
            
            int originalCount = activityGrid.gridItems.Count;
            // insertText is set and TextChanged run on the three autocomplete boxes before their
            // Text is read; the profile box gets neither.
            filterForm.busIdBox.insertText = true;
            filterForm.busIdBox.TextChanged();
            filterForm.corrIdBox.insertText = true;
            filterForm.corrIdBox.TextChanged();
            filterForm.procNameBox.insertText = true;
            filterForm.procNameBox.TextChanged();
            Dictionary<EJMProcessGridControl.FilterBy, string> filterBy = new Dictionary<EJMProcessGridControl.FilterBy, string>();

            if (!string.IsNullOrEmpty(filterForm.busIdBox.Text))
            {
                filterBy.Add(EJMProcessGridControl.FilterBy.BusTaskID, filterForm.busIdBox.Text);
            }

            if (!string.IsNullOrEmpty(filterForm.corrIdBox.Text))
            {
                filterBy.Add(EJMProcessGridControl.FilterBy.CorrId, filterForm.corrIdBox.Text);
            }

            if (!string.IsNullOrEmpty(filterForm.pforileNameBox.Text))
            {
                filterBy.Add(EJMProcessGridControl.FilterBy.ProfileName, filterForm.pforileNameBox.Text);
            }

            if (!string.IsNullOrEmpty(filterForm.procNameBox.Text))
            {
                filterBy.Add(EJMProcessGridControl.FilterBy.ProcessName, filterForm.procNameBox.Text);
            }

            // Index 0 means no status filter. Other entries are matched by their text: "Only With
            // Warnings" filters on ChildWarnings instead of TaskStatus, and unmatched text adds
            // nothing.
            if (filterForm.TaskStatusBox.SelectedIndex != 0)
            {
                ComboBoxItem cbItem = filterForm.TaskStatusBox.SelectedValue as ComboBoxItem;
                if (cbItem != null)
                {
                    switch (cbItem.Content as string)
                    {
                        case "Only Succesed":
                            filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, "SUCCESS");
                            break;

                        case "Only Active":
                            filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, "ACK");
                            break;

                        case "Only Failed":
                            filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, "FAILED");
                            break;

                        case "Only With Warnings":
                            filterBy.Add(EJMProcessGridControl.FilterBy.ChildWarnings, "WARNINGS");
                            break;
                        case "Only With NACK Status":
                            filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, "NACK");
                            break;

                        case "Only With No Result Data":
                            filterBy.Add(EJMProcessGridControl.FilterBy.TaskStatus, "NO_DATA");
                            break;
                    }
                }
            }

            if (filterBy.Count > 0)
            {
                if (listFilterBy != null)
                {
                    activityGrid.ApplyFilter(filterBy, listFilterBy);

                }else
                {
                    activityGrid.ApplyFilter(filterBy);
                }

                // The total is counted before filtering and the current count after, e.g. 40 items
                // with 12 left shows "Filtered / Total: 12/40".
                int currentCount = activityGrid.activityTree.Items.Count;

                FilterTaskStatus.Visibility = Visibility.Visible;
                FilterTaskStatus.Text = "Filtered / Total: " + currentCount + "/" + originalCount;

                CountStatistic();
            }
        }

        /// <summary>
        /// Filters by process name with a default pattern, leaving the form unchanged. An empty
        /// pattern returns at once, and the next refresh drops this filter because CheckFilterState
        /// rebuilds only from the form.
        /// </summary>
        public void ApplyProcessFilter(string process = "eagle_i2i_*")
        {
            if (String.IsNullOrEmpty(process))
                return;

            int originalCount = activityGrid.gridItems.Count;
            Dictionary<EJMProcessGridControl.FilterBy, string> filterBy = new Dictionary<EJMProcessGridControl.FilterBy, string>();
            if (!string.IsNullOrEmpty(process))
            {
                filterBy.Add(EJMProcessGridControl.FilterBy.ProcessName, process);
            }
            if (filterBy.Count > 0)
            {
                activityGrid.ApplyFilter(filterBy);

                int currentCount = activityGrid.activityTree.Items.Count;

                FilterTaskStatus.Visibility = Visibility.Visible;
                FilterTaskStatus.Text = "Filtred / Total: " + currentCount + "/" + originalCount;

                CountStatistic();
            }
        }

        private void BtnClean_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        /// <summary>
        /// Removes one filter key. When the counts then match, the status text is hidden; otherwise
        /// its text is updated but its visibility is left as it was.
        /// </summary>
        public void ClearFilter(EJMProcessGridControl.FilterBy filterBy)
        {
            activityGrid.ClearFilter(filterBy);
            int originalCount = activityGrid.gridItems.Count;
            int currentCount = activityGrid.activityTree.Items.Count;
            if (originalCount == currentCount)
                FilterTaskStatus.Visibility = Visibility.Hidden;
            else
                FilterTaskStatus.Text = "Filtred / Total: " + currentCount + "/" + originalCount;
            
            CountStatistic();
        }

        /// <summary>
        /// Removes every filter and hides the status text. Form fields are not changed here, so the
        /// next refresh reapplies whatever the form still holds.
        /// </summary>
        public void ClearFilter()
        {
            activityGrid.ClearFilter();
            FilterTaskStatus.Visibility = Visibility.Hidden;
            
            CountStatistic();
        }

        /// <summary>
        /// Intersects the non-empty lists and skips the empty ones; all empty gives an empty array.
        /// Example: [1,2,3], [], [2,3,4] gives [2,3]. A single non-empty list is returned as given,
        /// duplicates included, while two or more pass through Intersect, which removes duplicates
        /// and is evaluated lazily.
        /// </summary>
        public static IEnumerable<T> IntersectAllIfEmpty<T>(params IEnumerable<T>[] lists)
        {
            IEnumerable<T> excludeResult = Enumerable.Empty<T>();

            var nonEmptyLists = lists.Where(l => l.Any()).ToArray();
            if (nonEmptyLists.Length > 0)
            {
                excludeResult = nonEmptyLists[0];
                for (int i = 1; i < nonEmptyLists.Length; i++)
                    excludeResult = excludeResult.Intersect(nonEmptyLists[i]);
            }
            else
            {
                excludeResult = new T[0];
            }

            return excludeResult;
        }
        #endregion

        /// <summary>
        /// Collapses the dashboard, resets its header, clears the pie selection and brings back the
        /// statistics panel that DashExpander_Expanded collapsed.
        /// </summary>
        private void HideDashboard()
        {
            DashExpander.IsExpanded = false;
            taskSummaryBlock.Text = "EJM Process Summary";
            DashBoard.piePlotter.pPlotter.ClearSelection();
            StatisticPanel.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HideDashboard();
            // Clear removes only the status filter that a pie click added, and the status it set in the
            // form, so a refresh does not put the filter back.
            filterForm.TaskStatusBox.SelectedIndex = 0;
            ClearFilter(EJMProcessGridControl.FilterBy.TaskStatus);
            CountStatistic();
        }

        /// <summary>
        /// Closes the dashboard and leaves any status filter set by a pie slice in place, unlike
        /// Button_Click.
        /// </summary>
        private void Button_Click1(object sender, RoutedEventArgs e)
        {
            HideDashboard();
        }

        /// <summary>
        /// The statistics panel and the expanded dashboard never show together; HideDashboard makes
        /// the panel visible again.
        /// </summary>
        private void DashExpander_Expanded(object sender, RoutedEventArgs e)
        {
            StatisticPanel.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// A node of the path selects its row in the process tree.
        /// </summary>
        private void PathNode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on a path element whose DataContext is not a process item is ignored.
            EJMProcessGridItem node = (sender as FrameworkElement)?.DataContext as EJMProcessGridItem;
            if (node == null)
                return;
            node.IsSelected = true;
            activityGrid.activityTree.BringIntoView(node);
        }

        private void WPopup_OnOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tag decides the direction. Expanding restores the tree column to a fixed 740 px, so any
        /// earlier dragged width is lost; collapsing narrows it to a 25 px strip, zeroes the next
        /// column and hides the tree, summary and dashboard.
        /// </summary>
        private void CollapseMainGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "ExpandMainGrid")
            {
                ExpandMainGrid.Visibility = Visibility.Hidden;
                CollapseMainGrid.Visibility = Visibility.Visible;
                
                ActGridBorder.Visibility = Visibility.Visible;
                taskSummaryBlock.Visibility = Visibility.Visible;
                AcGridCollapsedHeader.Visibility = Visibility.Hidden;
                DashExpander.Visibility = Visibility.Visible;
                MainMTGrid.ColumnDefinitions[0].Width = new GridLength(740);
                MainMTGrid.ColumnDefinitions[1].Width = new GridLength(3);
            }
            else if (sender != null && sender is FrameworkElement && (sender as FrameworkElement).Tag.ToString() == "CollapseMainGrid")
            {
                ExpandMainGrid.Visibility = Visibility.Visible;
                CollapseMainGrid.Visibility = Visibility.Hidden;

                ActGridBorder.Visibility = Visibility.Hidden;
                taskSummaryBlock.Visibility = Visibility.Hidden;
                AcGridCollapsedHeader.Visibility = Visibility.Visible;
                DashExpander.Visibility = Visibility.Hidden;
                MainMTGrid.ColumnDefinitions[0].Width = new GridLength(25);
                MainMTGrid.ColumnDefinitions[1].Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Opens the tools column at 240 px with a 210 px minimum, shows DPanel and its splitter,
        /// hides the collapsed strip and reloads the panel.
        /// </summary>
        private void ToolBoxCollapsedPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainMTGrid.ColumnDefinitions[4].MinWidth = 210;
            MainMTGrid.ColumnDefinitions[4].Width = new GridLength(240, GridUnitType.Pixel);
            DPanel.Visibility = Visibility.Visible;
            DebugSplitter.Visibility = Visibility.Visible;
            DebugToolsGrid.Visibility = Visibility.Collapsed;
            DPanel.Refres();
        }


        /// <summary>
        /// Reverses ToolBoxCollapsedPanel_MouseLeftButtonDown: the column shrinks to a 23 px strip
        /// and the collapsed tool strip shows again.
        /// </summary>
        private void HideProcessesBtn_Click(object sender, RoutedEventArgs e)
        {
            MainMTGrid.ColumnDefinitions[4].MinWidth = 23;
            MainMTGrid.ColumnDefinitions[4].Width = new GridLength(23, GridUnitType.Pixel);
            DPanel.Visibility = Visibility.Collapsed;
            DebugSplitter.Visibility = Visibility.Collapsed;
            DebugToolsGrid.Visibility = Visibility.Visible;
        }
    }
    
}
