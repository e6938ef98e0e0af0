/*
 * Lists past regression runs as a two-level tree of date rows and run rows, opens a chosen run,
 * deletes selected runs, and starts new runs from the open editor. A chosen run opens either as a
 * resumed run tab or as a downloaded results viewer tab. Listing runs on a background thread,
 * using a per-file parser for older regions and a JSON listing call for newer ones, and sends
 * every tree change and status message to the UI dispatcher. The refreshTreeThread field is set
 * while a listing is in progress and cleared on every exit path, and Close interrupts it before
 * closing all tabs and the session. Tab contents that hold run data are stopped and have their
 * results deleted before their tab is removed.
 */
using Aga.Controls.Tree;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using Newtonsoft.Json.Linq;
using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static RegressionTool.TableWriter;

namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for EMLRegressionRegionDialog.xaml
    /// </summary>
    public partial class EMLRegressionRegionDialog : UserControl
    {
        #region UTILS

        #region OPEN_RESULTS
        /// <summary>
        /// Opens a result row in a tab. The title joins test plan, correlation ID, user, the parent
        /// date row's date and the start time with colons turned into dashes, so plan P, ID C1,
        /// user u, date D and time 10:20:30 give "P_C1_u_D-10-20-30". An existing tab with that
        /// exact header is reselected instead of opening a duplicate.
        /// </summary>
        private void openSelectedResult(ResultTreeRow clickedNodeTag)
        {
            string tabTitle = clickedNodeTag.TestPlanName + "_" + clickedNodeTag.CorrId + "_" + clickedNodeTag.User + "_" + clickedNodeTag.ParentRow.Date + "-" + clickedNodeTag.StartTime.Replace(':', '-');
            foreach (TabItem tab in TabControl.Items)
            {
                // The as-cast gives null for headers that are not strings, so such tabs never
                // match the title.
                if (tab.Header as string == tabTitle)
                {
                    TabControl.SelectedItem = tab;
                    return;
                }
            }

            string corrId = clickedNodeTag.CorrId;
            TabItem tabItem;
            // Only one run tab can exist. Any tab whose content is a run dialog counts, whatever
            // run it shows, so the user must agree to close it before this run can be resumed.
            if (clickedNodeTag.Status == "IN_PROGRESS")
            {
                TabItem runTab = null;
                foreach (TabItem tab in TabControl.Items)
                {
                    if (tab.Content is EMLRegressionRunDialog)
                    {
                        runTab = tab;
                        break;
                    }
                }
                if (runTab != null)
                {
                    var confirmTabClosing =
                        DialogService.YesNoDialogResult("Cannot open run tab as it is already opened. Would you like to close it?",
                                                        "Cannot Open Run Tab");
                    // Declining leaves the existing run tab untouched and opens nothing.
                    if (!confirmTabClosing) //user agreement
                    {
                        return;
                    }
                    (runTab.Content as EMLRegressionRunDialog).StopTesting();
                    (runTab.Content as EMLRegressionRunDialog).DeleteResults();
                    // The old run was stopped and its results deleted just above, the same cleanup
                    // CloseTab does, before its tab is removed.
                    TabControl.Items.Remove(runTab);
                }
                // The resumed run gets an empty test set and is identified by correlation ID and
                // test plan name, with RunType.RESUME.
                TabItem runTabItem = new TabItem()
                {
                    Header = "Run",
                    Content = new EMLRegressionRunDialog(Configs, corrId, new TestSet(), EMLRegressionRunDialog.RunType.RESUME, new TestNameWithType(clickedNodeTag.TestPlanName)),
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate
                };
                tabItem = runTabItem;
                TabControl.Items.Add(tabItem);
                TabControl.SelectedItem = tabItem;
            }
            else
            {
                try
                {
                    // Switches the tree area to the message panel while the archive is fetched. A
                    // failure of this UI call is ignored, so the download still goes ahead.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        InitialTreePanel.Visibility = Visibility.Visible;
                        resultsTable.Visibility = Visibility.Collapsed;
                        TreeMessageBox.Text = "Opening run results...";
                    });
                }
                catch (Exception)
                {
                }
                string folderName = null;

                try
                {
                    // Downloads and unpacks the archive for this correlation ID and returns the
                    // local folder that the viewer reads from.
                    folderName = Utils.DownloadAndUnpackResult(corrId);
                    try
                    {
                        // The results table is shown again on success and on failure alike, so the
                        // tree does not stay hidden behind the message panel.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            resultsTable.Visibility = Visibility.Visible;
                            InitialTreePanel.Visibility = Visibility.Collapsed;
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            resultsTable.Visibility = Visibility.Visible;
                            InitialTreePanel.Visibility = Visibility.Collapsed;
                        });
                    }
                    catch { }
                    // The error dialog is owned by the active window and shows only the exception
                    // message; the method then returns without opening a tab.
                    TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions()
                    {
                        CustomButtons = new string[] { "&OK" },
                        Content = "Failed to download and unpack results. Reason: " + e.Message,
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Error Downloading and Unpacking Results",
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error
                    };
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TaskDialogInterop.TaskDialog.Show(options);
                        });
                    }
                    catch (Exception)
                    {
                    }
                    return;
                }

                EMLRegressionResultsViewer resultsViewer = null;
                try
                {
                    // The viewer is built from the unpacked folder, a title equal to tabTitle and
                    // the correlation ID. If its constructor throws, an error dialog is shown and
                    // no tab is added.
                    resultsViewer = new EMLRegressionResultsViewer(Configs, folderName,
                        clickedNodeTag.TestPlanName + "_" + clickedNodeTag.CorrId + "_" + clickedNodeTag.User + "_" +
                        clickedNodeTag.ParentRow.Date + "-" + clickedNodeTag.StartTime.Replace(':', '-'),
                        clickedNodeTag.CorrId);
                }
                catch (Exception e)
                {
                    TaskDialogInterop.TaskDialogOptions options = new TaskDialogInterop.TaskDialogOptions()
                    {
                        CustomButtons = new string[] { "&OK" },
                        Content = "Failed to open downloaded results. Reason: " + e.Message,
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "Error Opening Downloaded Results",
                        MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error
                    };
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TaskDialogInterop.TaskDialog.Show(options);
                        });
                    }
                    catch (Exception)
                    {

                    }
                    return;
                }

                // The new tab uses the shared TabHeader template and is selected at once, so a
                // later double click on the same row finds it by header and just reselects it.
                TabItem resultTabItem = new TabItem()
                {
                    Header = tabTitle,
                    Content = resultsViewer,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate
                };
                tabItem = resultTabItem;
                TabControl.Items.Add(tabItem);
                TabControl.SelectedItem = tabItem;
            }
        }

        // handles the double click on a result in the tree
        // logic behind : if statics in the date click -> gui expands/retracts it
        // if result is clicked -> create a tab inside the tab control and show it selected
        private void ShowResultsClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled first keeps it from reaching further handlers on the
            // route, even when the click is then ignored.
            e.Handled = true;
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            TreeListItem ticSender = sender as TreeListItem;
            if (ticSender == null)
            {
                return;
            }
            if (!(ticSender.DataContext is TreeNode clickedNode))
            {
                return;
            }
            // Level 0 nodes are date rows. Deeper nodes carry a ResultTreeRow for one run in their
            // Tag.
            if (clickedNode.Level == 0)
            {
                clickedNode.IsExpanded = !clickedNode.IsExpanded;
            }
            else
            {
                ResultTreeRow clickedNodeTag = clickedNode.Tag as ResultTreeRow;
                // Regions whose version supports the file operations API use the
                // download-and-unpack path above; others use the legacy opener.
                if (Configs.IsVersionSupportsFileOperationsAPI())
                {
                    openSelectedResult(clickedNodeTag);
                }
                else
                {
                    openSelectedResultLegacy(clickedNodeTag);
                }
            }
        }

        #endregion OPEN_RESULTS

        #region DELETE_RESULTS
        /// <summary>
        /// Deletes the runs behind the selected rows and the right-clicked row after asking the
        /// user. Date rows expand to all their runs, hash sets merge duplicates, and the tree is
        /// reloaded once the delete call returns.
        /// </summary>
        private void DeleteResultsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                //get the node to be deleted
                TreeNode node = (sender as MenuItem)?.DataContext as TreeNode;

                // SelectedItems holds TreeNode objects. A null collection ends the handler with
                // nothing deleted.
                IList selectedNodes = resultsTable.SelectedItems;

                if (selectedNodes == null)
                {
                    return;
                }

                //begin to determine the nodes to be deleted

                HashSet<TreeNode> allNodes = new HashSet<TreeNode>();

                foreach (TreeNode selectedNode in selectedNodes)
                {
                    allNodes.Add(selectedNode);
                }

                if (node != null)//right click on a node, when the selection does not contain it
                {
                    allNodes.Add(node);
                }

                //give the nodes some messages
                HashSet<string> inProgressNodes = new HashSet<string>();
                HashSet<string> completedNodes = new HashSet<string>();

                foreach (TreeNode currentNode in allNodes)
                {
                    ResultTreeRow currentNodeTag = currentNode.Tag as ResultTreeRow;

                    if (currentNodeTag == null)
                    {
                        continue;
                    }

                    // A row with no children and a correlation ID is a single run. Any other row,
                    // such as a date row, is treated as a group, and each child with a correlation
                    // ID is collected instead. Selecting a date together with one of its runs
                    // therefore still lists that run only once.
                    if ((currentNodeTag.ChildRows?.Count ?? 0) == 0 &&
                        !String.IsNullOrEmpty(currentNodeTag.CorrId))
                    {
                        // Runs are split by status so the prompt can list running ones separately
                        // and raise a warning icon for them.
                        if (currentNodeTag.Status == "IN_PROGRESS")
                        {
                            inProgressNodes.Add(currentNodeTag.CorrId);
                        }
                        else
                        {
                            completedNodes.Add(currentNodeTag.CorrId);
                        }
                    }
                    else
                    {
                        if (currentNodeTag.ChildRows != null)
                        {
                            foreach (ResultTreeRow child in currentNodeTag.ChildRows)
                            {
                                if (!String.IsNullOrEmpty(child.CorrId))
                                {
                                    if (child.Status == "IN_PROGRESS")
                                    {
                                        inProgressNodes.Add(child.CorrId);
                                    }
                                    else
                                    {
                                        completedNodes.Add(child.CorrId);
                                    }
                                }
                            }
                        }
                    }
                }

                //build prompt
                if (inProgressNodes.Count + completedNodes.Count == 0)
                {
                    // Rows without a correlation ID add nothing. If no ID was found, no prompt is
                    // shown.
                    return;
                }

                // With in-progress A and completed B and C the details read "Selected runs in
                // progress:\nA\n\nSelected completed runs:\nB, C". The blank line is added
                // whenever any run is in progress.
                var confMessage = (inProgressNodes.Count > 0 ? "Selected runs in progress:\n" +
                                              String.Join(", ", inProgressNodes) : String.Empty) +
                                  (inProgressNodes.Count > 0 ? "\n\n" : String.Empty) +
                                  (completedNodes.Count > 0
                                       ? "Selected completed runs:\n" + String.Join(", ", completedNodes)
                                       : String.Empty);

                // The icon is a warning when at least one run is still in progress and
                // informational otherwise. The joined ID lists go into the dialog's details text.
                var confirmDialog = DialogService.YesNoDialogResult("Run results for following Correlation IDs will be deleted. Proceed?",
                                                                    "Confirmation",
                                                                    inProgressNodes.Count > 0
                                                                        ? TaskDialogInterop.VistaTaskDialogIcon.Warning
                                                                        : TaskDialogInterop.VistaTaskDialogIcon.Information,
                                                                    confMessage);

                //prompt user confirmation

                if (!confirmDialog)
                {
                    return;
                }

                // In-progress and completed IDs are merged into one set for a single delete
                // request.
                HashSet<string> allCorrelationIds = new HashSet<string>(inProgressNodes);
                allCorrelationIds.UnionWith(completedNodes);

                // The three out values from the delete call are discarded; only an exception from
                // it reaches the error report below.
                Utils.DeleteRunsResultsBackground(allCorrelationIds, out _, out _, out _);

                //refresh the tree with results
                LoadTreeWithResultsWithErrorNotifications(); //refresh after delete
            }
            catch (Exception ex)
            {
                // Any failure while collecting, confirming, deleting or reloading is reported with
                // this one message.
                DialogService.ReportException("Failed to delete selected run results", ex);
            }
        }
        #endregion DELETE_RESULTS

        #region RETRIEVE_RUN_RESULTS
        /// <summary>
        /// Builds date rows for older regions from a flat listing of the results storage. A ".dat"
        /// file named ID_end-time, or ID_end-time_cancel, gives a run's end time and its completed
        /// or cancelled status. A ".trigger" file named after an ID marks that run as in progress.
        /// Other entries named plan_ID_user_start-time, with an optional extension, become run rows
        /// grouped by start day.
        /// </summary>
        private void getRunResultsLegacy(ResultTreeRow rootRow)
        {
            // Keys are yyyy-MM-dd strings, so the sorted dictionary orders days from oldest to
            // newest.
            var dateSortedFiles = new SortedDictionary<string, List<string>>();
            HashSet<string> archivesWithResults = new HashSet<string>();

            try
            {
                // The listing is copied into a set so that later checks for "<ID>.trigger" and
                // "<name>.zip" are direct lookups.
                Tester.GetFilesList(Configs.resultsStorageLocation, "EXPR#GetDirRoot()").ForEach(resultName => archivesWithResults.Add(resultName));
            }
            catch (Exception e)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string fullDetails = Utils.GetErrorDetails(e);
                        TreeMessageBox.Text = "Failed to retrieve listing of results. Reason: " + e.Message + (!String.IsNullOrEmpty(fullDetails) ? "\nDetails: " + fullDetails : String.Empty);
                    });
                }
                catch (Exception)
                {
                }

                // Clearing the field marks that no listing is running. Every early exit of this
                // method and of LoadTreeWithResults does the same.
                refreshTreeThread = null;
                return;
            }

            // Maps a correlation ID to the end time and final status read from ".dat" files. The
            // first file seen for an ID wins.
            var correlationToEndDate = new Dictionary<string, KeyValuePair<DateTime, RunStatus>>();
            foreach (var file in archivesWithResults)
            {
                //don't add trigger to list
                if (file.EndsWith(".trigger"))
                {
                    continue;
                }

                if (file.EndsWith(".dat"))
                {
                    var niceName = file.Substring(0, file.Length - 4).Split('_');
                    // "C1_<yyyy-MM-dd-HH-mm-ss>.dat" splits into two parts and gives COMPLETED,
                    // while "C1_<yyyy-MM-dd-HH-mm-ss>_cancel.dat" gives CANCELLED. Other shapes
                    // are skipped.
                    if (niceName.Length == 2 || niceName.Length == 3 && niceName[2].Equals("cancel"))
                    {
                        if (!correlationToEndDate.ContainsKey(niceName[0]))
                        {
                            // An end time that does not match the exact format leaves the ID
                            // without an entry, so its row later shows "-" for elapsed.
                            try
                            {
                                correlationToEndDate.Add(niceName[0],
                                                         new KeyValuePair<DateTime, RunStatus>(
                                                             DateTime.ParseExact(niceName[1], "yyyy-MM-dd-HH-mm-ss", null),
                                                             niceName.Length == 2 ? RunStatus.COMPLETED : RunStatus.CANCELLED));
                            }
                            catch (FormatException)
                            {
                            }
                        }
                    }

                    // ".dat" files are only status markers and never become rows themselves.
                    continue;
                }

                // An ".ext" file must split into exactly four underscore parts, plan_ID_user_time,
                // or it is skipped. Files that pass go on through the general handling below.
                if(file.EndsWith(".ext"))
                {
                    var niceName = file.Substring(0, file.Length - 4).Split('_');
                    if (niceName.Length != 4)
                    {
                        continue;
                    }
                }
                string fileWithoutExt = file;
                if (!fileWithoutExt.Contains(".") && archivesWithResults.Contains(fileWithoutExt + ".zip"))
                {
                    // if we have a zip with the same name, then skip the file
                    continue;
                }
                // remove file extension
                if (fileWithoutExt.Contains("."))
                {
                    // Only the last extension is removed, so the final underscore part is the time
                    // stamp.
                    fileWithoutExt = fileWithoutExt.Substring(0, fileWithoutExt.LastIndexOf('.'));
                }

                var tests = fileWithoutExt.Split('_');

                int last = tests.Length - 1;
                DateTime result;
                try
                {
                    // The last part may be a full time stamp or just a day. Entries where neither
                    // format parses are not listed.
                    result = DateTime.ParseExact(tests[last], "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    try
                    {
                        result = DateTime.ParseExact(tests[last], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                // Both formats reduce to the day string used as the grouping key.
                var date = result.ToString("yyyy-MM-dd");

                List<string> currentFiles = null;
                if (!dateSortedFiles.ContainsKey(date))
                {
                    currentFiles = new List<string>();
                    dateSortedFiles[date] = currentFiles;
                }
                else
                {
                    currentFiles = dateSortedFiles[date];
                }

                currentFiles.Add(file);
            }

            if (dateSortedFiles.Keys.Count == 0)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TreeMessageBox.Text = "No testing results found";
                    });
                }
                catch (Exception)
                {
                }

                refreshTreeThread = null;
                return;
            }

            foreach (var date in dateSortedFiles.Keys)
            {
                ResultTreeRow dateRow = new ResultTreeRow(date);

                List<string> filesPerDate = dateSortedFiles[date];

                // Runs within a day are ordered by the text after the last underscore. That text
                // starts with the time stamp, so runs read earliest first.
                filesPerDate.Sort((String firstElem, String secondElem) =>
                {
                    String firstTime = firstElem.Substring(firstElem.LastIndexOf('_') + 1);
                    String secondTime = secondElem.Substring(secondElem.LastIndexOf('_') + 1);

                    return firstTime.CompareTo(secondTime);
                });

                foreach (string result in filesPerDate)
                {
                    string niceName = result;

                    string ext = "";
                    bool hasNicknameOrResult = true;

                    // An entry with no dot has no extension and is flagged as having neither
                    // nickname nor result. Otherwise the extension is kept for the row.
                    if (!niceName.Contains("."))
                    {
                        hasNicknameOrResult = false;
                    }
                    else
                    {
                        ext = niceName.Substring(niceName.LastIndexOf('.') + 1);
                        niceName = niceName.Substring(0, niceName.LastIndexOf('.'));
                    }

                    string[] tests = niceName.Split('_');

                    int last = tests.Length;

                    // Counting from the end, the last three parts are ID, user and start time, and
                    // everything before the ID is rejoined as the plan name. For example,
                    // "my_plan_C1_u_T.zip" yields plan "my_plan", ID "C1" and user "u".
                    string id = tests[last - 3];
                    string statusName = id + ".trigger";
                    // A run counts as running when a trigger file named after its ID is in the
                    // listing.
                    bool running = archivesWithResults.Contains(statusName);

                    string name = String.Join("_", tests, 0, last - 3);

                    // The start time accepts both formats. A day-only value gives midnight, which
                    // the row then shows as 00:00:00.
                    DateTime dateTime = DateTime.ParseExact(tests[last - 1], new[] { "yyyy-MM-dd-HH-mm-ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

                    KeyValuePair<DateTime, RunStatus> testComputeTimeAndStatus;
                    string elapsed; string status;
                    // When a .dat end time exists, elapsed is end minus start as a TimeSpan
                    // string. For example, a run ending an hour, two minutes and five seconds
                    // after it began shows 01:02:05.
                    if (correlationToEndDate.TryGetValue(id, out testComputeTimeAndStatus))
                    {
                        elapsed = (testComputeTimeAndStatus.Key - dateTime).ToString();
                        status = testComputeTimeAndStatus.Value == RunStatus.CANCELLED ? "Canceled" : "Completed";
                    }
                    else
                    {
                        // Without an end time the elapsed value is unknown, and the status follows
                        // the trigger file.
                        elapsed = "-";
                        status = running ? "In progress" : "Completed";
                    }

                    // Each plan name seen is collected into testPlanNamesAvailableValues, which
                    // LoadTreeWithResults clears before each reload.
                    testPlanNamesAvailableValues.Add(name);

                    // The two empty strings fill the run profile name and path slots, which the
                    // JSON listing fills from the server.
                    ResultTreeRow testPlanRow = new ResultTreeRow(dateRow, name, id, tests[last - 2], dateTime.ToString("HH:mm:ss"), elapsed, status,
                        niceName, hasNicknameOrResult, running, ext, "", "");

                    dateRow.ChildRows.Add(testPlanRow);
                }

                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Inserting each day at index 0 while iterating from oldest to newest
                        // leaves the newest day at the top of the tree.
                        rootRow.ChildRows.Insert(0, dateRow);
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds the results tree on a new background thread and returns at once. It first
        /// records the selected run's date row index and run index, so the selection and expansion
        /// can be restored on the new model.
        /// </summary>
        public void LoadTreeWithResults()
        {
            int expandedNodeIndex = -1, selectedNodeIndex = -1;

            if (resultsTable.SelectedIndex >= 0)
            {
                TreeNode selectedNode = resultsTable.SelectedValue as TreeNode;
                if (selectedNode != null)
                {
                    // For a run row these are the date row's index and the run's index within it.
                    // When the parent's index is negative, only selectedNodeIndex is kept, and the
                    // restore treats it as a top-level row.
                    expandedNodeIndex = selectedNode.Parent.Index;
                    selectedNodeIndex = selectedNode.Index;
                }
            }

            // Cleared on the calling thread before the worker refills it from the listing.
            testPlanNamesAvailableValues.Clear();

            //load results into tree on background thread
            refreshTreeThread = new Thread(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        InitialTreePanel.Visibility = Visibility.Visible;
                        resultsTable.Visibility = Visibility.Collapsed;
                        TreeMessageBox.Text = "Listing run results...";
                    });                    
                }
                catch
                {
                }   

                // The new root is filled while the table is hidden, and it only becomes the
                // table's model at the end.
                ResultTreeRow rootRow = new ResultTreeRow();

                // The choice of listing method reads the configs of the current region dialog held
                // in GlobalConfigs. On older versions the region config is reread, then the
                // file-based parser runs.
                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsGetListingRuns())
                {
                    Configs.ReadRegionConfig();
                    getRunResultsLegacy(rootRow);
                    // An empty root ends the load with the message panel still showing.
                    if (rootRow.ChildRows.Count == 0)
                    {
                        refreshTreeThread = null;
                        return;
                    }
                }
                else
                {
                    //load file list (from eps)
                    JArray getListOutput = null;
                    try
                    {
                        // Newer regions return a JSON array with one object per day, each holding
                        // a runDate string and a runs array.
                        getListOutput = Utils.GetListOfRuns(null);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                string fullDetails = Utils.GetErrorDetails(e);
                                TreeMessageBox.Text = "Failed to retrieve listing of results. Reason: " + e.Message + (!String.IsNullOrEmpty(fullDetails) ? "\nDetails: " + fullDetails : String.Empty);
                            });
                        }
                        catch
                        {
                        }

                        refreshTreeThread = null;
                        return;
                    }

                    // A null or empty array is shown as a plain message rather than an error.
                    if (getListOutput == null || getListOutput.Count == 0)
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                TreeMessageBox.Text = "No run results found";
                            });
                        }
                        catch
                        {
                        }

                        refreshTreeThread = null;
                        return;
                    }

                    try
                    {
                        for (int indexDate = 0, countDates = getListOutput.Count; indexDate < countDates; ++indexDate)
                        {
                            var dateNode = (JObject)getListOutput[indexDate];

                            ResultTreeRow dateRow = new ResultTreeRow((String)dateNode["runDate"]);

                            var runs = (JArray)dateNode["runs"];

                            // Runs are reordered by their startDate string, which in
                            // yyyy-MM-dd-HH-mm-ss form sorts the same as the times themselves.
                            runs = new JArray(runs.OrderBy(obj => (String)obj["startDate"]));

                            for (int indexTest = 0, countTests = runs.Count; indexTest < countTests; ++indexTest)
                            {
                                var run = (JObject)runs[indexTest];

                                var runId = (String)run["resultFolderPath"];

                                //update old eps
                                if (!String.IsNullOrEmpty(runId))
                                {
                                    // Only the last path segment of resultFolderPath is kept as
                                    // the run ID, so a full path and a bare folder name give the
                                    // same value.
                                    runId = Path.GetFileName(runId);
                                }

                                string extension = "";

                                var archivePath = (String)run["resultArchivePath"];
                                // A run has a result only when an archive path is present. Its
                                // extension is the text after the last dot.
                                var hasResult = !String.IsNullOrEmpty(archivePath);
                                if (hasResult)
                                {
                                    extension = archivePath.Substring(archivePath.LastIndexOf('.') + 1);
                                }

                                var correlationID = (String)run["correlationID"];
                                var testPlanName = (String)run["testPlanName"];
                                // ParseExact throws on a missing or differently formatted
                                // startDate, which aborts the whole listing into the parse error
                                // message below.
                                var startDate = DateTime.ParseExact((String)run["startDate"], "yyyy-MM-dd-HH-mm-ss", null);

                                String elapsed = (String)run["duration"];
                                if (String.IsNullOrEmpty(elapsed))
                                {
                                    elapsed = "-";
                                }
                                else
                                {
                                    try
                                    {
                                        // duration is a number of seconds, so "3725" becomes
                                        // 01:02:05. A value that does not convert is kept as the
                                        // raw string.
                                        elapsed = TimeSpan.FromSeconds(
                                            Convert.ToDouble(elapsed)).ToString(@"hh\:mm\:ss");
                                    }
                                    catch
                                    {
                                    }
                                }

                                String status = (String)run["runStatus"];

                                var runProfileName = (String)run["runProfileName"];
                                var runProfilePath = (String)run["runProfilePath"];

                                //handle runProfile being a complete file path
                                if (Configs.IsVersionSupportsFileOperationsAPI() &&
                                    !String.IsNullOrEmpty(runProfilePath) &&
                                    runProfilePath.StartsWith("data"))
                                {
                                    // When the file operations API is supported and the stored
                                    // path starts with "data", the path is rebuilt from the
                                    // profile name, so profile P becomes runProfiles/P.cfg.
                                    runProfilePath = "runProfiles/" + runProfileName + ".cfg";
                                }

                                testPlanNamesAvailableValues.Add(testPlanName);

                                // The run is flagged as running exactly when runStatus is
                                // IN_PROGRESS, the same value that openSelectedResult and
                                // DeleteResultsClick test.
                                ResultTreeRow testPlanRow = new ResultTreeRow(dateRow, testPlanName,
                                    correlationID, (String)run["username"], startDate.ToString("HH:mm:ss"), elapsed, status,
                                    runId, hasResult, status == "IN_PROGRESS", extension, runProfileName, runProfilePath);

                                dateRow.ChildRows.Add(testPlanRow);
                            }

                            try
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // As in the legacy parser, inserting each day at index 0
                                    // reverses the server's day order in the tree.
                                    rootRow.ChildRows.Insert(0, dateRow);
                                });
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A cast or parse failure anywhere in the loop stops the load, and the
                        // days already built are never shown, since rootRow never becomes the
                        // model.
                        try
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                TreeMessageBox.Text = "Failed to parse results objects. Reason: "
                                    + Environment.NewLine + e.Message;
                            });
                        }
                        catch
                        {
                        }

                        refreshTreeThread = null;
                        return;
                    }
                }

                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        resultsTable.Visibility = Visibility.Visible;
                        InitialTreePanel.Visibility = Visibility.Collapsed;
                        // The model is swapped on the UI thread in the same step as the visibility
                        // change.
                        resultsTable.Model = rootRow;

                        if (testPlanNameColumnFilterApply)
                        {
                            // A pending filter on the test plan name column is applied once the
                            // new model is in place.
                            applyFilterForFirstTime();
                        }

                        // sets the correct state of expanded/collapsed nodes and the right selected node
                        // also it moves the scroll down if possible to show the node
                        if (expandedNodeIndex >= 0)
                        {
                            // Restores the previous selection. The date row at the saved index is
                            // expanded, and the run at the saved child index is scrolled into view
                            // and marked selected through RecordIsSelected.
                            TreeNode currentCollection = resultsTable.Items[expandedNodeIndex] as TreeNode;
                            currentCollection.IsExpanded = true;

                            ResultTreeRow currentResult = currentCollection.Nodes[selectedNodeIndex].Tag as ResultTreeRow;
                            resultsTable.ScrollIntoView(currentCollection.Nodes[selectedNodeIndex]);
                            currentResult.RecordIsSelected = true;
                        }
                        else if (selectedNodeIndex >= 0)
                        {
                            TreeNode currentCollection = resultsTable.Items[selectedNodeIndex] as TreeNode;
                            resultsTable.ScrollIntoView(currentCollection);
                            ResultTreeRow currentResult = currentCollection.Tag as ResultTreeRow;
                            currentResult.RecordIsSelected = true;
                        }
                        else if (rootRow.ChildRows.Count() > 0 && firstTreeLoad)
                        {
                            ((TreeNode)(resultsTable.Items[0])).IsExpanded = true;
                            // On the first load with no prior selection, only the topmost, newest
                            // day is expanded. Clearing the flag keeps later reloads from
                            // expanding it again.
                            firstTreeLoad = false;
                        }
                    });
                }
                catch
                {
                }

                // This runs on the worker thread after the dispatcher block, and clearing
                // refreshTreeThread last marks the load as finished.
                resultsTable.UpdateTreeList();
                refreshTreeThread = null;
            });
            refreshTreeThread.Start();
        }

        /// <summary>
        /// Wraps LoadTreeWithResults so that a failure while starting the load is reported in a
        /// dialog. Errors inside the worker thread appear in TreeMessageBox instead.
        /// </summary>
        public void LoadTreeWithResultsWithErrorNotifications()
        {
            try
            {
                LoadTreeWithResults();
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to build tree with results", e);
            }
        }
        #endregion RETRIEVE_RUN_RESULTS
        /// <summary>
        /// Closes one tab after cleaning up its content. A run dialog is stopped and its results
        /// deleted, a results viewer has its results deleted, and any other content is just
        /// removed. A null item is ignored.
        /// </summary>
        public void CloseTab(TabItem item)
        {
            if (item == null)
            {
                return;
            }
            if (item.Content is EMLRegressionRunDialog)
            {
                (item.Content as EMLRegressionRunDialog).StopTesting();
                (item.Content as EMLRegressionRunDialog).DeleteResults();
            }
            else if (item.Content is EMLRegressionResultsViewer)
            {
                (item.Content as EMLRegressionResultsViewer).DeleteResults();
            }
            TabControl.Items.Remove(item);
        }

        public void CloseSelectedTab()
        {
            CloseTab(TabControl.SelectedItem as TabItem);
        }

        public void CloseAllTabs()
        {
            // The items are copied first because CloseTab removes from TabControl.Items, which
            // must not change while it is being enumerated.
            List<TabItem> items = new List<TabItem>();
            foreach (TabItem item in TabControl.Items)
            {
                items.Add(item);
            }
            foreach (TabItem item in items)
            {
                CloseTab(item);
            }
        }

        public void Close()
        {
            try
            {
                // Interrupting affects the listing thread and the Details threads when they block
                // or wait. Exceptions from either call are ignored, so tab cleanup and session
                // closing still run.
                refreshTreeThread?.Interrupt();
                Details?.InterruptAllThreads();
            }
            catch
            {
            }

            CloseAllTabs();
            // The session identified by Configs.sessionID is closed last, after every tab has been
            // cleaned up.
            ZenraRel.CloseSession(Configs.sessionID);
        }

        public void OpenMonitoring(string corrId, DateTime fromDate, DateTime toDate, int timeZoneIndex)
        {
            // Raises OnRequestMonitoring with this dialog as sender and the correlation ID, time
            // range and time zone index packed into FilterEventArgs.
            OnRequestMonitoring(this, new FilterEventArgs(corrId, fromDate, toDate, timeZoneIndex));
        }

        /// <summary>
        /// Starts a new run of the open editor's content. It returns early when CheckRunTab refuses
        /// and does nothing without an editor window. Otherwise it publishes to the region in the
        /// background, opens a run tab, and starts testing in the run dialog that GlobalConfigs
        /// then reports.
        /// </summary>
        public void Run(string testName)
        {
            try
            {
                IEditorWindow editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog;

                // if not allowed to run, return; 
                if (!CheckRunTab()) return;

                // if there is an editor window open
                if (editorWindow != null)
                {
                    Utils.ExecuteActionInBackground(() =>
                    {
                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites();
                    }, "Publishing to region...", "Publish");

                    TestNameWithType testNameWithType = null;

                    //build testNameWithType
                    if (Configs.IsVersionSupportingTestSuites() &&
                        editorWindow is IEditorTestCaseWindow)
                    {
                        // With test suite support and a test case editor, the run is described by
                        // a summary parsed from the editor's JSON test case info. Otherwise only
                        // the given test name is used.
                        string TestCaseInfo = (editorWindow as IEditorTestCaseWindow).BuildTestCaseInfo();
                        TestCaseSummary testCaseSummary = new TestCaseSummary(JObject.Parse(TestCaseInfo));
                        testNameWithType = new TestNameWithType(testCaseSummary);
                    }
                    else
                    {
                        testNameWithType = new TestNameWithType(testName);
                    }

                    OpenRunTab(testNameWithType);

                    // StartTesting is called only if opening the tab left a current run dialog in
                    // GlobalConfigs.
                    if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
                    {
                        // read region configs once test will start, to validate that the API version is the latest
                        if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                        {
                            // Regions without the file operations API have their config reread
                            // before the run starts; newer ones start straight away.
                            Utils.ExecuteActionInBackground(() =>
                            {
                                GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig();
                            },
                                             "Reading region configurations...",
                                             "Loading");
                        }

                        // Both leading arguments are null, and RunType.NEW is passed with the test
                        // description built above.
                        GlobalConfigs.toolbarInfo.CurrentRunDialog.StartTesting(null, null, EMLRegressionRunDialog.RunType.NEW, testNameWithType);
                    }
                }
            }
            catch (WarningException e)
            {
                // A WarningException is shown as a warning rather than as an error report.
                DialogService.ReportWarning(e);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to run testing", e);
            }
        }
        /// <summary>
        /// Works like Run, but passes a run profile path to StartTesting and does not publish
        /// first. The test description comes from the editor's current name on older regions, a
        /// test case summary for test case editors, or the test suite model for test suite editors.
        /// With test suite support and any other editor, it stays null.
        /// </summary>
        public void RunWithOverrides(string runProfilePath)
        {
            try
            {
                if (!CheckRunTab()) // if not allowed to run, return;
                    return;
                IEditorWindow editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog; // editor window
                // CurrentName is read before any type check, for every kind of editor.
                string name = editorWindow.CurrentName; // editor tab name
                TestNameWithType testNameWithType = null;

                // build testNameWithType
                if (Configs.IsVersionSupportingTestSuites())
                {
                    if (editorWindow is IEditorTestCaseWindow)
                    {
                        string TestCaseInfo = (editorWindow as IEditorTestCaseWindow).BuildTestCaseInfo();
                        TestCaseSummary testCaseSummary = new TestCaseSummary(JObject.Parse(TestCaseInfo));
                        testNameWithType = new TestNameWithType(testCaseSummary);
                    }
                    else if (editorWindow is TestSuiteEditor)
                    {
                        TestSuiteModel testSuiteModel = (editorWindow as TestSuiteEditor).ViewModel.Model;
                        testNameWithType = new TestNameWithType(testSuiteModel);
                    }
                }
                else
                {
                    testNameWithType = new TestNameWithType(name);
                }

                // The tab that OpenRunTab returns is selected after testing starts, if there is
                // one.
                TabItem item = OpenRunTab(testNameWithType);
                if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
                {
                    // read region configs once test will start, to validate that the API version is the latest
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                    {
                        Utils.ExecuteActionInBackground(() =>
                        {
                            GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig();
                        },
                                         "Reading region configurations...",
                                         "Loading");
                    }
                    GlobalConfigs.toolbarInfo.CurrentRunDialog.StartTesting(null, null, EMLRegressionRunDialog.RunType.NEW, testNameWithType, runProfilePath);
                }

                if (item != null)
                {
                    TabControl.SelectedItem = item;
                }
            }
            catch (WarningException e)
            {
                DialogService.ReportWarning(e);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to run with overrides", e);
            }
        }
        #endregion UTILS

    }
}
