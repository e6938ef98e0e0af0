/*
 * Builds the right-click context menu for a process node in the monitoring tree, as a WPF
 * multi-value converter used from XAML. Convert reads the node, a request manager and a data
 * storage from the bound values, and keeps the last two on a per-call instance. It then adds menu
 * groups depending on whether the node is a root item, a stream, has children, waits for a fix or
 * has an extract file, and each item carries the node in its Tag. The click handlers read that Tag
 * and resolve the workflow name through the storage's OrchestrationDetails table. They then send
 * cancel requests, open run, restart or profile windows, raise storage events for message and file
 * statistics, or shift the activity grid's filter. Run, cancel and restart actions first check the
 * user manager's permission flags, so these handlers depend on the fields that Convert set for
 * their menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using SolmeNex.Core;
using System.Globalization;
using System.Windows.Markup;
using System.Data;
using System.Collections.Generic;
using SolmeNex.Profile;
using MonitoringControls.Data;
using SolmeNex.Windows;
using SolmeNex.DataExchange;
using System.Linq;
using SolmeNex.Windows.WorkflowsPropertiesUniform;
using TaskDialogInterop;


namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// One shared instance serves every binding, because ProvideValue hands back the same
    /// converter. Convert on it builds each menu through a fresh instance, so click handlers use
    /// the RequestManager and EJMDataStorage of the Convert that built their menu.
    /// </summary>
    public class NodeCtxMenuConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Set only by ProvideValue. Convert compares itself with this reference and hands the work
        /// to a new instance, so the shared one never keeps RequestManager or EJMDataStorage from a
        /// previous menu.
        /// </summary>
        private static NodeCtxMenuConverter _instance;

        /// <summary>
        /// Assigned by Convert from value[1]. The handlers use it to send cancel and download
        /// requests, so a handler sees the manager that was bound when its menu was built.
        /// </summary>
        private IRequestManager RequestManager { get; set; }
        /// <summary>
        /// Assigned by Convert from value[2]. Every handler that looks up a workflow name, locks or
        /// selects orchestration rows, or raises a show or refresh event reads it. Convert does not
        /// check it for null, only the manager and the node.
        /// </summary>
        private DataStorage EJMDataStorage { get; set; }

        /// <summary>
        /// Expects the bound values in a fixed order: [0] the grid item, [1] the request manager,
        /// [2] the data storage. value[2] is indexed directly, so at least three entries are
        /// required. The result is an empty ContextMenu when the manager or node is missing,
        /// otherwise the filled menu. Each group after the first is preceded by a Separator, so
        /// separators only appear between groups.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each click delegate subscribed below references the instance it belongs to.
            // Delegating to a fresh instance therefore gives each menu its own pair of fields, and
            // that instance stays reachable for as long as the menu holds the delegates.
            if (this == _instance)
                return new NodeCtxMenuConverter().Convert(value, targetType, parameter, culture);

            // The `as` casts yield null on a wrong type instead of throwing, so a misbound value
            // shows up as an empty menu or a null field rather than a binding exception.
            EJMDataStorage = value[2] as DataStorage;
            RequestManager = value[1] as IRequestManager;

            EJMProcessGridItem node = value[0] as EJMProcessGridItem;

            // Created before the null checks so that the early return below still hands the
            // binding a ContextMenu object rather than null.
            ContextMenu Menu = new ContextMenu();

            if (RequestManager == null || node == null)
                return Menu;

            // Only root items get the run, stop, restart, missing-files and profile entries. Child
            // items skip straight to the stream and non-stream groups below.
            if (node.IsRootItem)
            {
                // The enabled state is read from ZenraRel.UserCanRun once, when the menu is built.
                // The click path checks the IWS_ALLOW_RUN flag again inside runNowTags.
                MenuItem mnuRunNow = new MenuItem
                {
                    Header = "RunNow",
                    Tag = node,
                    IsEnabled = ZenraRel.UserCanRun,
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/go_Max.png", UriKind.RelativeOrAbsolute)),
                        Width = 16,
                        Height = 16,
                    }
                };
                // Bound to a method of this per-call instance, so the handler later reads the
                // RequestManager and EJMDataStorage set above.
                mnuRunNow.Click += new RoutedEventHandler(runNowTags_Click);
                Menu.Items.Add(mnuRunNow);

                // Enabled from ZenraRel.UserCanRunWithTags. The click goes through runWithTags,
                // which checks IWS_ALLOW_RUN_WITH_OVERRIDES before downloading anything.
                MenuItem mnuRunWTags = new MenuItem
                {
                    Header = "Run With Overrides...",
                    Tag = node,
                    IsEnabled = ZenraRel.UserCanRunWithTags,
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/go_Max.png", UriKind.RelativeOrAbsolute)),
                        Width = 16,
                        Height = 16,
                    }
                };
                mnuRunWTags.Click += new RoutedEventHandler(runWithTags_Click);
                Menu.Items.Add(mnuRunWTags);

                // The stop entries appear only when Status is exactly "ACK". string.Equals is
                // ordinal and case-sensitive, so "ack" does not qualify.
                if (node.Status.Equals("ACK"))
                {
                    // Disabled once the error description mentions "Task cancelled".
                    // stopProcess_Click applies the same text test again, so a click on a stale
                    // menu does nothing.
                    MenuItem mnuStopProcess = new MenuItem
                    {
                        Header = "Stop Process",
                        IsEnabled = !node.ErrorDescr.Contains("Task cancelled") && ZenraRel.UserCanRun,
                        Tag = node,
                        Icon = new System.Windows.Controls.Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/Cancel_32.png", UriKind.RelativeOrAbsolute)),
                            Width = 16,
                            Height = 16,
                        }
                    };
                    mnuStopProcess.Click += new RoutedEventHandler(stopProcess_Click);
                    Menu.Items.Add(mnuStopProcess);
                    // Unlike Stop Process, this entry has no "Task cancelled" test, because
                    // stopAll_Click cancels by workflow name with an empty correlation id rather
                    // than by this one instance.
                    MenuItem mnuStopAll = new MenuItem
                    {
                        Header = "Stop All Instances",
                        IsEnabled = ZenraRel.UserCanRun,
                        Tag = node,
                        Icon = new System.Windows.Controls.Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/Cancel_32.png", UriKind.RelativeOrAbsolute)),
                            Width = 16,
                            Height = 16,
                        }
                    };
                    mnuStopAll.Click += new RoutedEventHandler(stopAll_Click);
                    Menu.Items.Add(mnuStopAll);
                }
                // Offered whatever the status. restartProc_Click sends a cancel first only when
                // the status is "ACK", then opens the restart window.
                MenuItem mnuRestartProc = new MenuItem
                {
                    Header = "Restart Process...",
                    Tag = node,
                    IsEnabled = ZenraRel.UserCanRun,
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/Reprocess_32.png", UriKind.RelativeOrAbsolute)),
                        Width = 16,
                        Height = 16,
                    }
                };
                mnuRestartProc.Click += new RoutedEventHandler(restartProc_Click);
                Menu.Items.Add(mnuRestartProc);

                // Has no enabled rule or icon. The handler looks for a profile file named after
                // the workflow and reports when none exists.
                MenuItem mnuFixMissingFiles = new MenuItem
                {
                    Header = "Missing files settings...",
                    Tag = node,
                };
                mnuFixMissingFiles.Click += new RoutedEventHandler(missingfiles_Click);
                Menu.Items.Add(mnuFixMissingFiles);

                // Open Profile is added only when the node names a profile, because
                // openProfile_Click builds its download path from ProfileName.
                if (!String.IsNullOrEmpty(node.ProfileName))
                {
                    MenuItem mnuOpenProfile = new MenuItem
                    {
                        Header = "Open Profile...",
                        Tag = node,
                        Icon = new System.Windows.Controls.Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/Open_24.png", UriKind.RelativeOrAbsolute)),
                            Width = 16,
                            Height = 16,
                        }
                    };
                    mnuOpenProfile.Click += new RoutedEventHandler(openProfile_Click);
                    Menu.Items.Add(mnuOpenProfile);
                }
            }

            // Non-stream nodes get the re-run entry (child nodes only) and a file statistic keyed
            // by correlation id. The stream block below is the exact opposite test, so exactly one
            // of the two blocks runs.
            if (!node.IsStream)
            {
                // For example, a root non-stream node already has the run entries, so a separator
                // goes first. A child non-stream node starts with an empty menu and gets no
                // leading separator.
                if (Menu.Items.Count > 0)
                    Menu.Items.Add(new Separator());

                if (!node.IsRootItem)
                {
                    // Only for child nodes. The handler resolves the step command from the
                    // step-details cache by correlation id and opens a sub-workflow run window.
                    MenuItem mnuRerunWfStep = new MenuItem
                    {
                        Header = "Re-Run Step of Workflow as New Process...",
                        Tag = node,
                        Icon = new System.Windows.Controls.Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MonitoringControls;component/Icons/Reset_32.png", UriKind.RelativeOrAbsolute)),
                            Width = 16,
                            Height = 16,
                        }
                    };
                    mnuRerunWfStep.Click += new RoutedEventHandler(reRunWorkflowStep);
                    Menu.Items.Add(mnuRerunWfStep);
                }

                // Wired to showFileStatistic, which passes the correlation id. The stream variant
                // further down passes MsgStatId instead.
                MenuItem mnuShowFileStat = new MenuItem
                {
                    Header = "Show File Statistic...",
                    Tag = node,
                };
                mnuShowFileStat.Click += new RoutedEventHandler(showFileStatistic);
                Menu.Items.Add(mnuShowFileStat);
            }

            // Stream nodes are identified by their message-statistic id. Both message entries are
            // disabled without it, and their handlers test it again before raising events.
            if (node.IsStream)
            {
                if (Menu.Items.Count > 0)
                    Menu.Items.Add(new Separator());

                MenuItem mnuShowAllMsg = new MenuItem
                {
                    Header = "Show All Messages...",
                    IsEnabled = !string.IsNullOrEmpty(node.MsgStatId),
                    Tag = node
                };
                mnuShowAllMsg.Click += new RoutedEventHandler(showAllMsg_Click);
                Menu.Items.Add(mnuShowAllMsg);

                // The failed-messages entry exists only when the node reports failed records. Its
                // enabled rule is the same as Show All Messages.
                if (node.IsWithFaildRecords)
                {
                    MenuItem mnuShowFaildMsg = new MenuItem
                    {
                        Header = "Show Failed Messages...",
                        IsEnabled = !string.IsNullOrEmpty(node.MsgStatId),
                        Tag = node
                    };
                    mnuShowFaildMsg.Click += new RoutedEventHandler(showFaildMsg_Click);
                    Menu.Items.Add(mnuShowFaildMsg);
                }

                MenuItem mnuShowFileStat = new MenuItem
                {
                    Header = "Show File Statistic...",
                    Tag = node
                };
                mnuShowFileStat.Click += new RoutedEventHandler(showStreamFileStatistic);
                Menu.Items.Add(mnuShowFileStat);
            }

            // Both delegates capture node directly instead of using Tag, and they act on the tree
            // view the node belongs to.
            if (node.ChildItems.Count > 0)
            {
                if (Menu.Items.Count > 0)
                    Menu.Items.Add(new Separator());

                MenuItem mnuExpandAll = new MenuItem
                {  
                  Header = "Expand All Children",                    
                };
                mnuExpandAll.Click += delegate(object sender, RoutedEventArgs e){                    
                    node.TreeView.ExpandAll(node);
                };
                Menu.Items.Add(mnuExpandAll);

                MenuItem mnuColapsedAll = new MenuItem
                {
                    Header = "Collapse All Children",
                };
                mnuColapsedAll.Click += delegate(object sender, RoutedEventArgs e){
                    node.TreeView.CollapseAll(node);
                };
                Menu.Items.Add(mnuColapsedAll);
            }

            // Added for nodes waiting for a fix. The handler moves the activity grid's filter end
            // time past the node's end, then refreshes the grid.
            if (node.IsWaitForFix)
            {
                if (Menu.Items.Count > 0)
                    Menu.Items.Add(new Separator());

                MenuItem mnuRestartWaitForFix = new MenuItem
                {
                    Header = "Fix filter time range...",
                    Tag = node,
                };
                mnuRestartWaitForFix.Click += new RoutedEventHandler(filterrange_Click);
                Menu.Items.Add(mnuRestartWaitForFix);
            }

            // Offered only when there is a file name to copy, so the clipboard handler never
            // receives an empty name from this menu.
            if (!String.IsNullOrEmpty(node.ExtractFileName))
            {
                if (Menu.Items.Count > 0)
                    Menu.Items.Add(new Separator());

                MenuItem mnuCopyExtractFile = new MenuItem
                {
                    Header = "Copy extract file name to clipboard...",
                    Tag = node
                };
                mnuCopyExtractFile.Click += new RoutedEventHandler(copyExtract_Click);
                Menu.Items.Add(mnuCopyExtractFile);
            }

            if (Menu.Items.Count == 0) return null;
            return Menu;
        }

        /// <summary>
        /// The converter is one-way, so any attempt to write back through the binding throws
        /// NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use gets this single instance. Convert keeps the per-call state of each
            // menu in a fresh instance.
            return _instance ?? (_instance = new NodeCtxMenuConverter());
        }

        /// <summary>
        /// Copies the node's extract file name to the system clipboard. Any exception from the
        /// clipboard call is swallowed, so a failure shows no message.
        /// </summary>
        void copyExtract_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            if (mnuItem != null)
            {
                EJMProcessGridItem activityItem = mnuItem.Tag as EJMProcessGridItem;
                try
                {
                    if (activityItem != null)
                    {
                        System.Windows.Clipboard.SetText(activityItem.ExtractFileName);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Extends the activity grid filter so that the node's end falls inside it: the "to" time
        /// becomes EndDt plus one hour. For example, an end time of 10:15 sets the filter to 11:15
        /// on the same day. The header and grid are then refreshed, and any exception along the way
        /// is swallowed.
        /// </summary>
        void filterrange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            if (mnuItem != null)
            {
                EJMProcessGridItem activityItem = mnuItem.Tag as EJMProcessGridItem;
                try
                {
                    if (activityItem != null)
                    {
                        // Walks every open application window, so every MTWindow's activity grid
                        // is adjusted, not only the one that showed the menu.
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w is MTWindow)
                            {
                                MTWindow mTWindow = w as MTWindow;
                                if (mTWindow == null)
                                    return;

                                try
                                {
                                    // DateTime.Parse uses the current culture. An empty or
                                    // unparsable EndDt throws, and the catch below falls back to
                                    // shifting the current filter values instead.
                                    DateTime temp = DateTime.Parse(activityItem.EndDt);                                    
                                    mTWindow.activityGrid1.filterForm.totime.Value = temp.AddHours(1);                                                      
                                    mTWindow.activityGrid1.filterForm.todate.SelectedDate = temp.AddHours(1);
                                }
                                catch
                                {
                                    // Fallback: the stored totime is moved forward by one hour. If
                                    // a date is selected and an old time existed, DisplayDate
                                    // becomes that date plus the old hour + 1, minute and second.
                                    // For example, a selected day at 00:00 with an old time of
                                    // 10:15:30 displays 11:15:30 on that day.
                                    DateTime? temp = mTWindow.activityGrid1.filterForm.totime.Value;
                                    if (mTWindow.activityGrid1.filterForm.totime.Value.HasValue)
                                        mTWindow.activityGrid1.filterForm.totime.Value = mTWindow.activityGrid1.filterForm.totime.Value.Value.AddHours(1);

                                    if (mTWindow.activityGrid1.filterForm.todate.SelectedDate.HasValue)
                                        if (temp.HasValue)
                                        mTWindow.activityGrid1.filterForm.todate.DisplayDate = mTWindow.activityGrid1.filterForm.todate.SelectedDate.Value.
                                            AddHours(temp.Value.Hour + 1).AddMinutes(temp.Value.Minute).AddSeconds(temp.Value.Second);                                   
                                }

                                // Runs after either branch, so the header text and grid data
                                // always match the filter values just written.
                                mTWindow.activityGrid1.filterForm.UpdateHeader();
                                mTWindow.activityGrid1.Refresh();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        } 
        /// <summary>
        /// Resolves the workflow name and reads its profile file from the remote profiles folder.
        /// If the file has data, it opens a non-modal properties window on it and returns. The
        /// profile-file path is built from the workflow name, not from the node's ProfileName.
        /// </summary>
        void missingfiles_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            if (mnuItem != null)
            {
                EJMProcessGridItem activityItem = mnuItem.Tag as EJMProcessGridItem;
                String wrfname = GetWorkflowName(activityItem);
                String warninginfo = "There are no missing files settings for current workflow";
                TaskDialogResult result;

                if (!String.IsNullOrEmpty(wrfname))
                {
                    FileManager fm = new FileManager();
                    try
                    {
                        // ReadByList takes a list of paths, and only the first returned entry is
                        // used. An empty list or empty FileData counts as "no settings".
                        List<SolmeNex.DataExchange.FileManager.FileInfo> profileFiles =
                            fm.ReadByList(new List<string>() { "/eis/profiles/" + wrfname + ".ejmspf" },
                                FileManager.ProcessMode.MANUAL_REMOTE_MODE);
                        if (profileFiles.Count > 0 && !String.IsNullOrEmpty(profileFiles[0].FileData))
                        {
                            var editPropertiesWindow = new SolutionPropertiesWindow(wrfname, profileFiles[0].FileData);
                            // Show is non-modal, and the return skips the information dialog
                            // below.
                            editPropertiesWindow.Show();
                            return;
                        }
                        else
                        {
                            warninginfo = "There are no missing files settings for current workflow";
                        }
                    }
                    catch
                    {
                        warninginfo = "There are no missing files settings for current workflow";
                    }
                }
                // Reached when no workflow name resolves, the file is empty or missing, or the
                // read throws. Every one of these paths shows the same information text.
                result = TaskDialog.Show(new TaskDialogOptions
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Information",
                    MainInstruction = warninginfo,
                    CommonButtons = TaskDialogCommonButtons.OK,
                    AllowDialogCancellation = true,
                    MainIcon = VistaTaskDialogIcon.Information
                });
            }
        }
        
        /// <summary>
        /// Downloads the node's workflow profile and shows its parameters in a resizable popup. Any
        /// failure, including a missing file, ends in the warning dialog.
        /// </summary>
        void openProfile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = sender as MenuItem;
            if (mnuItem != null)
            {
                EJMProcessGridItem activityItem = mnuItem.Tag as EJMProcessGridItem;
                String warninginfo = "Can't download profile for selected process";
                TaskDialogResult result;

                if (activityItem != null)
                {
                    if (!String.IsNullOrEmpty(activityItem.ProfileName))
                    {
                        FileManager fm = new FileManager();
                        try
                        {
                            // The path is the profile workflows folder plus the node's ProfileName
                            // as it stands, with no extension added, unlike the workflow-name
                            // paths in the other handlers.
                            List<SolmeNex.DataExchange.FileManager.FileInfo> profileFiles =
                                fm.ReadByList(new List<string>() { "/profile/workflows/" + activityItem.ProfileName },
                                    FileManager.ProcessMode.MANUAL_REMOTE_MODE);
                            if (profileFiles.Count > 0 && !String.IsNullOrEmpty(profileFiles[0].FileData))
                            {
                                // Entries are separated by '!' and fields by ':'. An entry is kept
                                // only with exactly four fields: part 1 is the key and part 3 the
                                // value. For example, "a:K:b:V!" splits into "a:K:b:V" and an
                                // empty string; the empty one is skipped and K maps to the decoded
                                // V. A raw ':' inside a value would add a field, which is why
                                // values store it escaped.
                                var strs = profileFiles[0].FileData.Split('!');
                                var ProfFromFile = new Dictionary<string, string>();
                                foreach (var s in strs)
                                {
                                    if (s != null && !String.IsNullOrEmpty(s))
                                    {
                                        var strpair = s.Split(':');
                                        if (strpair.Count() == 4)
                                        {
                                                // The value is XML-decoded first, then the escaped
                                                // separators are turned back into '!' and ':'.
                                                // Dictionary.Add throws on a repeated key, which
                                                // lands in the catch below.
                                                ProfFromFile.Add(strpair[1], Utils.XMLDecode(strpair[3]).Replace("\\5C21", "!").Replace("\\5C3A", ":"));
                                        }
                                    }
                                }
                                var profilePreview = new ParametersForm(true);
                                profilePreview.setParams(ProfFromFile);

                                // The popup is sized to 70% of the parent's width and height.
                                var displayConfig = new PopupShowConfig
                                {
                                    caption = "Profile preview: " + activityItem.ProfileName,
                                    content = profilePreview,
                                    isResizable = true,
                                    widthByParentPercent = 0.7,
                                    heightByParentPercent = 0.7,
                                    backgroundWindowColor = "#FFBEC1C3",
                                    isWithScroller = false,
                                };

                                PopupGlobalChildWindow.Show((Utils.ActiveWindow) as IWindowCanPopupGlobalChildWindow,
                                    displayConfig);
                                // Returning here skips the warning dialog, which is reached only
                                // when nothing was shown.
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // After the exception is reported, control falls through to the
                            // warning dialog, so the user sees both messages.
                            Utils.ReportException(ex);
                        }
                    }
                }
                result = TaskDialog.Show(new TaskDialogOptions
                {
                    Owner = Utils.ActiveWindow,
                    Title = "Warning",
                    MainInstruction = warninginfo,
                    CommonButtons = TaskDialogCommonButtons.OK,
                    AllowDialogCancellation = true,
                    MainIcon = VistaTaskDialogIcon.Warning
                });
            }
        } 
        
        /// <summary>
        /// Asks the data storage to show all messages for the stream's message-statistic id. Nodes
        /// without an id are ignored, which matches the disabled menu entry.
        /// </summary>
        void showAllMsg_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;
            if (activityItem == null) return;

            string msgStatId = activityItem.MsgStatId;            
            if (!string.IsNullOrEmpty(msgStatId)) 
            {
                EJMDataStorage.RiseOnShowMessageDetailsChanged(msgStatId, null);
            }
        }
          
        /// <summary>
        /// Re-runs one workflow step as a new process. Orchestration rows for the item's
        /// correlation id are loaded into the storage's step cache, the first cached row gives the
        /// command id in column "cm", and a modal sub-workflow window opens with that id and the
        /// item's ProcessName.
        /// </summary>
        void reRunWorkflowStep(object sender, RoutedEventArgs e)
        {
            // The permission check runs before the sender is inspected. A user denied
            // IWS_ALLOW_RUN gets the message, and nothing else happens.
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RUN"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to RunNow. Please contact your System Administrator.");
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;
            if (activityItem == null) return;

            DataRow[] query;
            // Locks on the DataTable objects themselves, so these Selects are serialised with any
            // other code that locks the same tables. Only the Select itself is inside the lock.
            lock (EJMDataStorage.OrchestrationDetails)
            {
                query = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + activityItem.CorellationID + "'");
            }
            if (query.Length > 0)
            {
                // Fills the step-details cache for the matched rows. It must run before the cache
                // Select below, which reads what this call stored.
                EJMDataStorage.GetStepDetailsCache(query, activityItem.CorellationID);
                DataRow firstDr;
                lock (EJMDataStorage.StepDetailsCache)
                {
                    firstDr = EJMDataStorage.StepDetailsCache.Select("correlationId = '" + activityItem.CorellationID + "'").FirstOrDefault();
                }
                // A DBNull in "cm" turns into an empty string through ToString, so rows without a
                // command id open nothing.
                if (firstDr != null && !String.IsNullOrEmpty(firstDr["cm"].ToString()))
                {
                    string cmdId = firstDr["cm"].ToString();
                    RunSubWorkflowWindow subWorkflowWindow = new RunSubWorkflowWindow(cmdId, activityItem.ProcessName);
                    subWorkflowWindow.ResizeMode = ResizeMode.CanResize;
                    subWorkflowWindow.Owner = Utils.ActiveWindow;
                    // ShowDialog is modal, owned by the active window.
                    subWorkflowWindow.ShowDialog();
                }
            }

        }

        /// <summary>
        /// Asks the storage to show file statistics for a non-stream node over its start and end
        /// times, keyed by correlation id. Items without a correlation id are ignored.
        /// </summary>
        void showFileStatistic(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;
            if (activityItem == null) return;

            string corellationId = activityItem.CorellationID;
            if (!string.IsNullOrEmpty(corellationId))
            {
                EJMDataStorage.RiseOnShowFileStatisticChanged(activityItem.StartDt, activityItem.EndDt, null, corellationId);
            }
        }
        /// <summary>
        /// Stream counterpart of showFileStatistic. It passes MsgStatId in the third argument and
        /// null for the correlation id, the reverse of the non-stream call.
        /// </summary>
        void showStreamFileStatistic(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;
            if (activityItem == null) return;

            string msgStatId = activityItem.MsgStatId;
            if (!string.IsNullOrEmpty(msgStatId))
            {
                EJMDataStorage.RiseOnShowFileStatisticChanged(activityItem.StartDt, activityItem.EndDt, msgStatId, null);
            }
        }

        /// <summary>
        /// Asks the storage to show only the failed messages for the stream's message-statistic id.
        /// Items without an id are ignored.
        /// </summary>
        void showFaildMsg_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;

            EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;
            if (activityItem == null) return;

            string msgStatId = activityItem.MsgStatId;
            if (!string.IsNullOrEmpty(msgStatId))
            {
                EJMDataStorage.RiseOnShowFailedMessageDetailsChanged(msgStatId, null);
            }
        }
        /// <summary>
        /// Cancels the one instance identified by the item's correlation id. Users denied
        /// IWS_ALLOW_CANCEL_PROCESS get a message and nothing is sent. A dialog reports the result,
        /// but only when a workflow name resolved and the item is not already marked cancelled;
        /// otherwise the click does nothing visible.
        /// </summary>
        void stopProcess_Click(object sender, RoutedEventArgs e)
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_CANCEL_PROCESS"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Cancel Process. Please contact your System Administrator.");
                return;
            }


            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {

                EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;

                string wrfName = GetWorkflowName(activityItem);
                if (activityItem != null)
                {
                    string cId = activityItem.CorellationID;

                    if (!String.IsNullOrEmpty(wrfName) && !activityItem.ErrorDescr.Contains("Task cancelled"))
                    {
                        // The error text and icon are the defaults. They are replaced only after a
                        // request comes back with no error, so an exception or server error leaves
                        // them in place.
                        string warninginfo = "There are some errors during execution. Please,try later.";
                        VistaTaskDialogIcon icon = VistaTaskDialogIcon.Error;
                        try
                        {
                            string err = "";
                            // The request carries the correlation id, so only this instance is
                            // targeted. stopAll_Click passes an empty id instead.
                            string req_cancel = MonitoringRequestDefinitions.GenerateCancelRequest(wrfName, 
                                new Dictionary<string, string>(), out err, cId, true);

                                string req_Result_err = "";
                                string req_cancel_res = RequestManager.WSRequest(req_cancel, wrfName, "cancelling " + wrfName + " workflow", out req_Result_err);
                                // Success is decided only by the error output being empty.
                                if (String.IsNullOrEmpty(req_Result_err))
                                {
                                    warninginfo = wrfName + " workflow was cancelled successfully!";
                                    icon = VistaTaskDialogIcon.Information;
                                    // After a successful cancel, the storage's refresh event lets
                                    // listeners reload the process list.
                                    RefreshProcesses();
                                }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Inside finally, so the dialog appears after success, a reported
                            // error or a swallowed exception alike.
                            TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
                            {
                                Owner = Utils.ActiveWindow,
                                Title = "Information",
                                MainInstruction = warninginfo,
                                CommonButtons = TaskDialogCommonButtons.OK,
                                AllowDialogCancellation = true,
                                MainIcon = icon
                            });
                        }
                    }
                }
            }                

        }
        /// <summary>
        /// Raises the data storage's refresh-requested event. Both cancel handlers call it after a
        /// successful request.
        /// </summary>
        void RefreshProcesses() {
            EJMDataStorage.RiseOnRefreshProcessesRequested();
        }

        /// <summary>
        /// Cancels all instances of the item's workflow by sending a cancel request with an empty
        /// correlation id. It uses the same permission flag, default error text and final dialog as
        /// stopProcess_Click, but has no check on the workflow name or on "Task cancelled".
        /// </summary>
        void stopAll_Click(object sender, RoutedEventArgs e)
        {
            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_CANCEL_PROCESS"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Cancel Process. Please contact your System Administrator.");
                return;
            }

            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {

                EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;

                string wrfName = GetWorkflowName(activityItem);
                string warninginfo = "There are some errors during execution. Please,try later.";
                VistaTaskDialogIcon icon = VistaTaskDialogIcon.Error;
                try
                {
                    string err = "";
                    string req_cancel = MonitoringRequestDefinitions.GenerateCancelRequest(wrfName,
                        new Dictionary<string, string>(), out err, "", true);

                        string req_Result_err = "";
                        string req_cancel_res = RequestManager.WSRequest(req_cancel, wrfName, "cancelling all instances of " + wrfName + " workflow", out req_Result_err);
                        if (String.IsNullOrEmpty(req_Result_err))
                        {
                            warninginfo = "All instances of the workflow were cancelled successfully!";
                            icon = VistaTaskDialogIcon.Information;
                            RefreshProcesses();
                        }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Shown in every case once past the permission check and sender test, because
                    // it sits in finally.
                    TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
                    {
                        Owner = Utils.ActiveWindow,
                        Title = "Information",
                        MainInstruction = warninginfo,
                        CommonButtons = TaskDialogCommonButtons.OK,
                        AllowDialogCancellation = true,
                        MainIcon = icon
                    });
                }
            }

        }

        /// <summary>
        /// Passes the workflow name and the item's own RequestManager to runWithTags, which shows
        /// the override dialog.
        /// </summary>
        void runWithTags_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {

                EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;

                string wrfName = GetWorkflowName(activityItem);

                // The manager handed on is activityItem.RequestManager, not this converter's
                // RequestManager field.
                if (activityItem != null)
                    runWithTags(wrfName, activityItem.CorellationID, activityItem.RequestManager);
            }

        }
        /// <summary>
        /// Restarts a process. When the item's status is "ACK", its instance is cancelled first.
        /// Overrides are then rebuilt from the orchestration row's TaskParams, and a modal
        /// RunWithTagsWindow opens with the profile name, ProcessName, those overrides and the
        /// item's manager. Users denied IWS_ALLOW_RESTART_PROCESS get a message instead.
        /// </summary>
        void restartProc_Click(object sender, RoutedEventArgs e)
        {

            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RESTART_PROCESS"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Restart Process. Please contact your System Administrator.");
                return;

            }
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {

                EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;

                string wrfName = GetWorkflowName(activityItem);

                if (activityItem != null)
                {
                    string cId = activityItem.CorellationID;
                    // The resolved workflow name only gates this path. The restart window itself
                    // is given ProcessName.
                    if (!String.IsNullOrEmpty(wrfName))
                    {
                        try
                        {
                            // Only a running ("ACK") instance is cancelled before the restart. The
                            // window opens afterwards whatever the cancel returned.
                            if (activityItem.Status.Equals("ACK"))
                            {
                                string err = "";

                                string req_cancel = MonitoringRequestDefinitions.GenerateCancelRequest(wrfName,
                                    new Dictionary<string, string>(), out err, cId, true);

                                    string req_Result_err = "";
                                    string req_cancel_res = RequestManager.WSRequest(req_cancel, wrfName, "cancelling " + wrfName + " workflow", out req_Result_err);

                            }

                            Dictionary<string, string> ovrds = new Dictionary<string, string>();

                            // Stays empty when the item has no profile name, and the window is
                            // then given an empty profile.
                            string wrfProfile = "";
                            if (!String.IsNullOrEmpty(activityItem.ProfileName))
                                wrfProfile = activityItem.ProfileName;
                            string wrfNameForRunWithTags = activityItem.ProcessName;

                            var query = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + cId + "'");
                            var firstQuery = query.FirstOrDefault();


                            if (firstQuery != null)
                            {
                                // TaskParams is optional. When the column is missing, or its value
                                // is not a string (for example DBNull), the window opens with no
                                // overrides.
                                if (firstQuery.Table.Columns.Contains("TaskParams"))
                                {

                                    object objTaskParams = firstQuery.Field<object>("TaskParams");
                                    if (objTaskParams is string)
                                    {
                                        // Entries are separated by '!' and name/value pairs by
                                        // ';'. Only pairs with exactly two parts are kept, and the
                                        // first occurrence of a name wins. For example,
                                        // "A;1!B;2!A;3" gives A=1 and B=2, and an entry "C" is
                                        // skipped. Values are decoded the same way as in
                                        // openProfile_Click.
                                        string[] taskParams = (objTaskParams as string).Split('!');
                                        foreach (string s in taskParams)
                                        {
                                            if (s.Length == 0)
                                            {
                                                continue;
                                            }

                                            string[] temp = s.Split(';');
                                            if (temp != null && temp.Count() == 2 && !ovrds.ContainsKey(temp[0]))
                                            {
                                                ovrds.Add(temp[0],
                                                    Utils.XMLDecode(temp[1]).Replace("\\5C21", "!").Replace("\\5C3A", ":"));
                                            }
                                        }
                                    }
                                }
                            }
                            RunWithTagsWindow restartProcessWindow = new RunWithTagsWindow(wrfProfile, wrfNameForRunWithTags, ovrds, activityItem.RequestManager);
                            restartProcessWindow.ResizeMode = ResizeMode.CanResize;
                            restartProcessWindow.Owner = Utils.ActiveWindow;
                            restartProcessWindow.ShowDialog();

                        }
                        catch (Exception exc)
                        {
                            // Errors from the cancel, the parsing or the window are reported here.
                            // The restart dialog is then not shown.
                            Utils.ReportException(exc);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Runs the item's workflow immediately through runNowTags, using the item's own
        /// RequestManager.
        /// </summary>
        void runNowTags_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                EJMProcessGridItem activityItem = menuItem.Tag as EJMProcessGridItem;

                string wrfName = GetWorkflowName(activityItem);

                if (activityItem != null)
                    runNowTags(wrfName, activityItem.CorellationID, activityItem.RequestManager);
            }
        }

        /// <summary>
        /// Starts the workflow at once. A RunWithTagsWindow is constructed only so that RunNow can
        /// be called on it, and the reference is dropped afterwards. Users denied IWS_ALLOW_RUN get
        /// a message, and an empty name does nothing.
        /// </summary>
        public void runNowTags(String wrfName, String corrId, IRequestManager manager)
        {

            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RUN"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to RunNow. Please contact your System Administrator.");
                return;
            }

            if (!String.IsNullOrEmpty(wrfName))
            {
                RunWithTagsWindow runWithTagsWindow = new RunWithTagsWindow(wrfName, manager);
                runWithTagsWindow.RunNow();
                runWithTagsWindow = null;
            }
        }

        /// <summary>
        /// Downloads the workflow's override file and its profile file. If either has content, it
        /// opens a modal RunWithTagsWindow with the profile's default parameters and the override
        /// tag/value list. Otherwise, or when any step throws, an information dialog says there is
        /// no profile. The IWS_ALLOW_RUN_WITH_OVERRIDES flag is checked first.
        /// </summary>
        public void runWithTags(String wrfName, String corrId, IRequestManager manager)
        {

            if (ZenraRel.IWSUserManager != null && ZenraRel.IWSUserManager.UserManagerSupported && ZenraRel.IWSUserManager["IWS_ALLOW_RUN_WITH_OVERRIDES"] == "NO")
            {
                Utils.ReportException("User " + ZenraRel.GetUser() + " has no permissions to Run With Overrides. Please contact your System Administrator.");
                return;
            }

            string warninginfo = "There is no profile for current workflow";
            TaskDialogResult result;

            if (!String.IsNullOrEmpty(wrfName))
            {
                try
                {
                    string err_ = "";
                    // Downloads use the RequestManager captured by the Convert that built the menu. The manager
                    // argument is only handed on to the dialog.
                    String defp = RequestManager.WSRequest(MonitoringRequestDefinitions.GenerateDownloadRequestText("/welrilor-2-0_workflows/", wrfName + ".ovrd"), 
                        "/welrilor-2-0_workflows/" + wrfName + ".ovrd", "downloading override file", out err_);

                    string wrfOverrides = "";

                    // A download counts only when it returned text and no error. Otherwise that
                    // part stays an empty string.
                    if (defp != null && string.IsNullOrEmpty(err_))
                    {
                        wrfOverrides = defp;
                    }

                    err_ = "";
                    defp = RequestManager.WSRequest(MonitoringRequestDefinitions.GenerateDownloadRequestText("/eis/profiles/", wrfName + ".ejmspf"),
                    "/eis/profiles/" + wrfName + ".ejmspf", "downloading alerts list", out err_);

                    string wrfAlert = "";
                    if (defp != null && string.IsNullOrEmpty(err_))
                    {
                        wrfAlert = defp;
                    }


                    // For example, a missing override file with a present profile opens the window
                    // with the profile defaults and an empty override list. When both are missing,
                    // control falls through to the information dialog.
                    if (!String.IsNullOrEmpty(wrfOverrides) || !String.IsNullOrEmpty(wrfAlert))
                    {

                        Dictionary<string, string> defWfParams = new Dictionary<string, string>();
                        SortedDictionary<string, string> BaseAlertList = new SortedDictionary<string, string>();
                        if (!String.IsNullOrEmpty(wrfAlert))
                        {
                            // ProfileDataModel.Instance is a shared singleton. Its solName is set
                            // and the profile is loaded into it before workflowDefaultParams is
                            // read from it.
                            ProfileDataModel.Instance.solName = wrfName;
                            ProfileDataModel.Instance.load(wrfAlert, false);
                            defWfParams = ProfileDataModel.Instance.workflowDefaultParams;
                        }

                        if (!String.IsNullOrEmpty(wrfOverrides))
                        {
                            BaseAlertList = Utils.ParseTagValueParams(wrfOverrides);
                        }
                        // A null parse result becomes an empty list, because ToDictionary below
                        // throws on a null source.
                        if (BaseAlertList == null)
                            BaseAlertList = new SortedDictionary<string, string>();

                        // The sorted tag/value list is copied into a plain Dictionary for the
                        // window's constructor.
                        RunWithTagsWindow runWithTagsWindow = new RunWithTagsWindow(wrfName, defWfParams, BaseAlertList.ToDictionary(x => x.Key, x => x.Value), manager);
                        runWithTagsWindow.Owner = Utils.ActiveWindow;
                        runWithTagsWindow.ShowDialog();
                        return;
                    }
                }

                catch { }
            }
            // Reached when the name is empty, both downloads came back empty, or any step threw,
            // since the catch above swallows every exception.
            result = TaskDialog.Show(new TaskDialogOptions
            {
                Owner = Utils.ActiveWindow,
                Title = "Information",
                MainInstruction = warninginfo,
                CommonButtons = TaskDialogCommonButtons.OK,
                AllowDialogCancellation = true,
                MainIcon = VistaTaskDialogIcon.Information
            });
        }      

        /// <summary>
        /// Finds the workflow name for an item by selecting OrchestrationDetails rows that have its
        /// correlation id. Empty-string names are skipped, and the first other name stops the
        /// search. For example, rows "" then "X" give "X". It returns null rather than an empty
        /// string when nothing is found or the CorrelationId column is absent, and callers test the
        /// result with IsNullOrEmpty.
        /// </summary>
        private string GetWorkflowName(EJMProcessGridItem activityItem)
        {
            string wrfName = "";

            string corrId = activityItem.CorellationID;

            if (EJMDataStorage.OrchestrationDetails.Columns.Contains("CorrelationId"))
            {
                var query = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + corrId + "'");
                foreach (DataRow dr in query.ToList())
                {
                    if (dr.Table.Columns.Contains("WorkflowName"))
                        if (dr.Field<string>("WorkflowName") != "")
                        {
                            wrfName = dr.Field<string>("WorkflowName");
                            break;
                        }
                }
            }

            if (String.IsNullOrEmpty(wrfName))
            {
                return null;
            } else return wrfName;

        }
    }
}
