/*
 * Toolbar command handlers for the main regression window, all working through the shared
 * GlobalConfigs.toolbarInfo, which holds the active region, workbench, run, results viewer and
 * test case dialogs. The import handlers unpack an .mth zip archive into a dictionary of entry
 * name to text. They send each entry to the dataset or the matching definitions folder, refuse
 * entries that would overwrite core definitions, and save through FileManager or Tester. Saving a
 * matching first validates the active MatchingDefinition form, then either overwrites its existing
 * file or lets the user pick a new server name. The comparison handlers find the selected
 * comparison tab and pass it check-in, check-out, filter and refresh requests, and the CI
 * dashboard handler signs in with a stored credential or an authorization form before opening a
 * dashboard tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Deployment.Application;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;

using SolmeNex;
using SolmeNex.DataExchange;
using SolmeNex.Core;
using SolmeNex.Windows;



using MonitoringControls;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ookii.Dialogs.Wpf;

using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.JIRAJenkinsDashboard;
using RegressionTool.Components.Workbench;
using RegressionTool.Components.View;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool;


using TaskDialogInterop;


namespace RegressionTool
{
    public partial class EMLRegressionMainWindow : Window, SolmeNex.Core.IWindowCanPopupGlobalChildWindow
    {
        #region Import/Export

        /// <summary>
        /// Choose and Import the matching (MTH) file as the MatchingDefinition tab
        /// The matching files are used for mapping data in dataset to reference data.
        /// Here it reads the entries of the MTH archive as text and passes them to the ImportMatching function.
        /// </summary>        
        private void ImportMatchingClick(object sender, RoutedEventArgs e)
        {
            // Both the region dialog and its Configs must exist because the permission flag below
            // is read from them; with no region open the command does nothing.
            if ((GlobalConfigs.toolbarInfo.CurrentRegionDialog == null) || (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null))
                return;
            if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserCreateDatasetsAndMatchings) // if the User preference does not allow User to create dataset and matchings.
            {
                // The warning is a modal task dialog owned by the active window; after it closes
                // the handler returns without opening the file picker.
                TaskDialog.Show(new TaskDialogOptions
                {
                    CustomButtons = new string[] { "&OK" },
                    Content = "You are not allowed to create matching definitions",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
                return;
            }
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "Import Matching";
                openFileDialog.CheckPathExists = true;
                // Only .mth files are listed, but the chosen file is always read as a zip archive,
                // so a file that is not a zip makes ZipArchive throw and the catch below reports
                // it.
                openFileDialog.Filter = "Matching|*.mth";
                openFileDialog.SupportMultiDottedExtensions = false;
                System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow as System.Windows.Forms.IWin32Window);
                if (result != System.Windows.Forms.DialogResult.OK)
                    return;
                // Keys are the archive entry full names, including any folder part written with
                // forward slashes, and values are the entry text; the folder part later decides
                // whether an entry is a dataset or a matching.
                Dictionary<string, string> upFiles = new Dictionary<string, string>();
                using (FileStream zipToOpen = System.IO.File.OpenRead(openFileDialog.FileName))
                {
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry item in archive.Entries)
                        {
                            using (Stream unzippedEntryStream = item.Open())
                            {
                                // StreamReader is built with only the stream, so it decodes as
                                // UTF-8 unless a byte order mark selects another encoding.
                                StreamReader reader = new StreamReader(unzippedEntryStream);
                                // Dictionary.Add throws on a duplicate key, so an archive with two
                                // entries of the same full name ends in the catch block before
                                // anything is saved.
                                upFiles.Add(item.FullName, reader.ReadToEnd());
                            }
                        }
                    }
                }
                // An archive with no entries ends quietly, without any message.
                if (upFiles.Count == 0)
                    return;
                ImportMatching(upFiles);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Error occurred while importing matching", ex);
            }
        }

        /// <summary>
        /// Import Matching defination (JSON) Text and file name, saves the JSON files as File
        /// </summary>
        public void ImportMatching(Dictionary<string, string> Files)
        {
            // The whole save list is built first and written with one SaveByList call after the
            // loop, so an entry that aborts the import leaves nothing from this archive saved.
            try
            {
                // The lookups below compare these sets against the entry name prefixed with its
                // definitions folder, so they must hold root-relative paths in that form.
                HashSet<string> coreMatchings = Utils.GetCoreMatchings();
                HashSet<string> coreDatasets = Utils.GetCoreDatasets();
                FileManager fileManager = new FileManager();
                List<FileManager.FileInfo> fileList = new List<FileManager.FileInfo>();
                // Names of dataset entries skipped because they match core datasets; they are
                // listed in the success message instead of failing the import.
                List<string> ignored = new List<string>();
                foreach (var item in Files)
                {
                    // if split dataset file
                    if (item.Key.Split(Path.AltDirectorySeparatorChar).Count() > 1)
                    {
                        // Any entry whose name contains a forward slash counts as a split dataset
                        // file: "datasets/a.json" splits into two parts and comes here, while
                        // "a.json" or a backslash-only path goes to the matching branch. These
                        // names keep their folder part, so they are checked first to make sure
                        // they cannot climb out of the datasetdefs folder.
                        if (!IsRelativeEntryPath(item.Key))
                        {
                            // One bad entry aborts the whole import, and since saving happens
                            // after the loop, no entry of this archive is written.
                            DialogService.ReportException("Failed to import matching definition", $"Entry '{ item.Key }' points outside of the dataset definitions folder.", "");
                            return;
                        }
                        // A core dataset is skipped, not rejected; only its bare name without
                        // folder or extension is recorded, so "sub/a.json" is reported as "a".
                        if (coreDatasets.Contains("dynamic/msgcenter/auto_tester/datasetdefs/" + item.Key))
                        {
                            ignored.Add(Path.GetFileNameWithoutExtension(item.Key));
                            continue;
                        }
                        // The full relative name, folder part included, is kept as FileName, so
                        // the entry lands in that subfolder under datasetdefs.
                        fileList.Add(new FileManager.FileInfo
                        {
                            FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/datasetdefs/'",
                            FileName = item.Key,
                            FileData = item.Value
                        });
                    }
                    else // matching file
                    {
                        // Matching entries are reduced to their file name, so any folder part is
                        // dropped before the core check and the save.
                        string fileName = Path.GetFileName(item.Key);
                        // Unlike a core dataset, a core matching aborts the whole import with an
                        // error, so nothing from this archive is saved.
                        if (coreMatchings.Contains("dynamic/msgcenter/auto_tester/matchingdefs" + Path.AltDirectorySeparatorChar + fileName))
                        {
                            DialogService.ReportException("Failed to import matching definition", "Modification of core dataset and matching definitions is prohibited.", "");
                            return;
                        }
                        fileList.Add(new FileManager.FileInfo
                        {
                            FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/matchingdefs/'",
                            FileName = fileName,
                            FileData = item.Value
                        });
                    }
                }
                // All collected files are saved in one call; an exception here is reported by the
                // catch block instead of the success message.
                fileManager.SaveByList(fileList);
                // The success message gets a detail line only when at least one core dataset was
                // skipped, for example ending in ": a, b".
                DialogService.ReportSuccess("Matching have been successfully imported", ignored.Count > 0 ? $"Following datasets haven't been imported since they are core datasets: { string.Join(", ", ignored) }" : "");
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to import matching definition", ex);
            }
        }

        /// <summary>
        /// Import the dataset defination (JSON) files into the region
        /// </summary>  
        public void ImportDataset(Dictionary<string, string> Files)
        {
            // Each entry is written as soon as it passes its checks, so when a later entry is
            // rejected, the earlier entries of the same dictionary are already saved.
            try
            {
                HashSet<string> coreDatasets = Utils.GetCoreDatasets();
                foreach (var item in Files)
                {
                    // Entry names may contain subfolders, but the path check keeps them below the
                    // datasetdefs folder.
                    if (!IsRelativeEntryPath(item.Key))
                    {
                        DialogService.ReportException("Failed to import dataset definition", $"Entry '{ item.Key }' points outside of the dataset definitions folder.", "");
                        return;
                    }
                    // Unlike ImportMatching, a core dataset here ends the import with an error
                    // instead of being skipped.
                    if (coreDatasets.Contains("dynamic/msgcenter/auto_tester/datasetdefs/" + item.Key))
                    {
                        DialogService.ReportException("Failed to import dataset definition", "Modification of core dataset and matching definitions is prohibited.", "");
                        return;
                    }
                    // The text is encoded as UTF-8 and saved under datasetdefs with its relative
                    // name kept, so "sub/a.json" becomes datasetdefs/sub/a.json.
                    Tester.SaveFile("EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/'", $"datasetdefs/{ item.Key }", Encoding.UTF8.GetBytes(item.Value));
                }
                DialogService.ReportSuccess("Dataset have been successfully imported", "");
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to import matching definition", ex);
            }
        }

        /// <summary>
        /// Checks that an entry name stays below the folder it is stored in (not rooted, no ".." segments).
        /// </summary>
        private static bool IsRelativeEntryPath(string entryName)
        {
            // Null or empty names are refused outright.
            if (string.IsNullOrEmpty(entryName))
                return false;
            // Rejects rooted names and any colon, which covers drive letters; "/a.json", "\a.json"
            // and "C:\a.json" all return false.
            if (entryName.StartsWith("/") || entryName.StartsWith("\\") || entryName.Contains(":"))
                return false;
            // Splitting on both separators catches "a\..\b" and "a/../b" alike, and each segment
            // is trimmed, so " .. " also counts as a parent step. "sub/a.json" passes, while
            // "sub/../../x" fails.
            return !entryName.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Any(segment => segment.Trim() == "..");
        }

        #endregion

        #region Commands
        /// <summary>
        /// Triggers the refreshing of the dataset in the current workbench window
        /// </summary>
        private void RefreshClick(object sender, RoutedEventArgs e)
        {
            // Like the handlers below, this one acts on whichever workbench window toolbarInfo
            // currently points to and does nothing when none is set.
            if (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null)
            {
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow.RefreshDataset();
            }
        }

        /// <summary>
        /// Restores the order of the file in the current workbench window.
        /// </summary>
        private void RestoreFileOrderClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null)
            {
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow.RestoreFileOrder();
            }
        }

        /// <summary>
        /// Save the existing Matching file by using the function SaveMatching()
        /// </summary>
        private void SaveMatchingClick(object sender, RoutedEventArgs e)
        {
            SaveMatching(false);
        }
        /// <summary>
        /// Save the matching file as a new file by using the function SaveMatching() by setting isSaveAs = true.
        /// </summary>   
        private void SaveAsMatchingClick(object sender, RoutedEventArgs e)
        {
            SaveMatching(true);
        }

        /// <summary>
        /// Saves the matching file using the matching definition form. The matching forms verifies if the matching file is exisitng and decides if the changes need to overrie the matching or save as new matching file.
        /// </summary>
        private void SaveMatching(bool isSaveAs = false)
        {
            // The same region and permission checks as the import apply, but here a denied user
            // gets a warning through DialogService.
            if ((GlobalConfigs.toolbarInfo.CurrentRegionDialog == null) || (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null))
                return;
            if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserCreateDatasetsAndMatchings)
            {
                DialogService.ReportWarning("Failed to save matching definition", "Current user is not allowed to create matching definitions");
                return;
            }
            // Only a MatchingDefinition workbench can be saved; with any other workbench window
            // the command silently does nothing.
            if ((GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null) && (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow is MatchingDefinition))
            {
                try
                {
                    MatchingDefinition matchingDefinitionForm = (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow as MatchingDefinition);

                    //validate matching definition
                    MatchingDefinition.ValidationStatus status = matchingDefinitionForm.ValidateMatching(out var validationResultMsg);
                    // ERROR stops the save and shows the validation text, WARNING asks the user,
                    // and any other status saves without asking.
                    switch (status)
                    {
                        case MatchingDefinition.ValidationStatus.ERROR:
                            DialogService.ReportException("Validation of a matching definition has failed", validationResultMsg, "");
                            return;
                        case MatchingDefinition.ValidationStatus.WARNING:
                            var validationResult = DialogService.ShowMessage(new TaskDialogOptions
                            {
                                CustomButtons = new[] { "&PROCEED", "&CANCEL" },
                                MainInstruction = "Validation of a matching definition has finished with following warnings:",
                                Content = validationResultMsg,
                                Title = "Validation Warning",
                                MainIcon = VistaTaskDialogIcon.Warning
                            });
                            // CustomButtonResult is the index of the clicked custom button, so
                            // only 0, the PROCEED button, lets the save go on.
                            if (validationResult.CustomButtonResult != 0)
                            {
                                return;
                            }
                            break;
                    }

                    // The matching is turned into JSON once, before any dialog, and this same
                    // object is written by both save paths below.
                    JObject convertedMatching = matchingDefinitionForm.GetMatchingObject();
                    // A matching that already exists in the region is overwritten in place unless
                    // Save As was chosen; new matchings and Save As go through the server file
                    // browser.
                    if (matchingDefinitionForm.IsExsistInRegion && !isSaveAs)
                    {
                        // For a matching named "abc" this gives
                        // "dynamic/msgcenter/auto_tester/matchingdefs/abc.json"; the whole
                        // relative path is passed as FileName with an empty folder part in the
                        // expression.
                        string defFilePath = "dynamic/msgcenter/auto_tester/matchingdefs/" + matchingDefinitionForm.MatchingDefinitionName + ".json";
                        FileManager fileManager = new FileManager();
                        fileManager.SaveByList(new List<FileManager.FileInfo>()
                        {
                            new FileManager.FileInfo
                            {
                              FileFolder ="EXPR#GetDirRoot() + ''",
                              FileName = defFilePath,
                              FileData = convertedMatching.ToString(Newtonsoft.Json.Formatting.Indented)
                            }
                        });
                    }
                    else
                    {
                        Utils.SaveTempFile("auto_tester/matchingdefs", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");

                        // The same set is given to the browser window and checked again in the
                        // upload handler below.
                        HashSet<string> coreMatchings = Utils.GetCoreMatchings();

                        // The browser opens in Save mode on the server's matchingdefs folder,
                        // limited to .json files and filled in with the current matching name, or
                        // an empty name when the matching has none.
                        var chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string>() { { ".json", "Matching" } }, BrowseFileFolderWindow.ItemsLocations.Server, BrowseFileFolderWindow.ItemsLocations.Server, "dynamic/msgcenter/auto_tester/matchingdefs/",
                            0, 0, BrowseFileFolderWindow.BrowserMode.Save, matchingDefinitionForm.MatchingDefinitionName ?? string.Empty, BrowseFileFolderWindow.ProcessMode.File, false, null, coreMatchings);
                        // This runs when the user confirms a name and does the actual write, so
                        // closing the browser without confirming saves nothing.
                        chooseRemoteFolderDialog.ItemReadyToUpload += new BrowseFileFolderWindow.ItemUploadEventHandler((s, arg) =>
                        {
                            string fileName = arg.Name;
                            // The extension is added only when missing: "abc" becomes "abc.json",
                            // while "abc.json" stays as it is.
                            if (!fileName.EndsWith(".json"))
                            {
                                fileName += ".json";
                            }
                            // A rejected name leaves the browser open, because the close call at
                            // the end of this handler is skipped.
                            if (coreMatchings.Contains(fileName))
                            {
                                DialogService.ReportException("Failed to save matching definition", "Modification of core dataset and matching definitions is prohibited.", "");
                                return;
                            }
                            FileManager fileManager = new FileManager();
                            List<FileManager.FileInfo> fileInfo = new List<FileManager.FileInfo>()
                            {
                                new FileManager.FileInfo
                                {
                                  FileFolder = "EXPR#GetDirRoot() + ''",
                                  FileName = fileName,
                                  FileData = convertedMatching.ToString(Newtonsoft.Json.Formatting.Indented)
                                }
                            };
                            fileManager.SaveByList(fileInfo);
                            // After the write the form is marked as an existing, non-core matching
                            // under the new name, so the next plain Save overwrites this file
                            // instead of opening the browser again.
                            matchingDefinitionForm.IsExsistInRegion = true;
                            // The stored name drops the extension and any folder part from the
                            // typed name, so "abc" and "abc.json" both give "abc".
                            string newName = Path.GetFileNameWithoutExtension(arg.Name);
                            matchingDefinitionForm.MatchingDefinitionName = newName;
                            matchingDefinitionForm.IsCore = false;

                            // The selected tab of the region dialog is retitled, for example to
                            // "Matching - abc"; when nothing is selected, only the form state
                            // changes.
                            TabItem tabItem = GlobalConfigs.toolbarInfo.CurrentRegionDialog.TabControl.SelectedItem as TabItem;
                            if (tabItem != null)
                            {
                                tabItem.Header = "Matching - " + newName;
                            }
                            // The plain Save command is enabled now that the matching has a file
                            // in the region.
                            GlobalConfigs.toolbarInfo.IsSaveMatcingEnabled = true;

                            //close popup window
                            Window.GetWindow(chooseRemoteFolderDialog)?.Close();

                        });

                        // The browser is sized relative to its owner, half its width and 80% of
                        // its height, but never smaller than 600 by 200.
                        var settings = new WindowOptions()
                        {
                            Title = "Save Matching",
                            ResizeMode = ResizeMode.NoResize,
                            StartupLocation = WindowStartupLocation.CenterOwner,
                            SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                            Width = 0.5,
                            Height = 0.8,
                            MinWidth = 600,
                            MinHeight = 200
                        };

                        // Shown modally; the upload handler above closes it after a successful
                        // save.
                        DialogService.ShowDialog(chooseRemoteFolderDialog, settings);
                    }
                }
                catch (Exception ex)
                {
                    DialogService.ReportException("Failed to save matching definition", ex);
                }
            }
        }

        /// <summary>
        /// Invokes the adhoc comparison to canvas event - to open As Adhoc Comparison Tab
        /// </summary>
        private void newAdhocComparisonClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                // Opens an ad hoc comparison tab in the current region; with no region the click
                // does nothing.
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenAdhocComparisonTab();
            }
        }

        /// <summary>
        /// Clear all the applied filters and changes restoring the order to its default.
        /// </summary>
        private void rBtnClearAllFilters_Click(object sender, RoutedEventArgs e)
        {
            // clear all filters on the dataGrid
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            // The comparison comes from the results viewer's selected tab when a results viewer is
            // open, otherwise from the run dialog's selected tab. When that content is not a
            // ComparisonResultsDialog, the later branches clear filters on the whole results
            // viewer or test case dialog instead.
            if (comparisonDialog != null)
            {
                // Without a grid nothing is reset, not even the type-specific filters further
                // down.
                DataGridView dataGridView = comparisonDialog.FindDataGridView();

                if (dataGridView == null)
                    return;

                // Every item in the grid's source must implement IFilterable; each one is made
                // visible again, which undoes row filtering done through RecordVisibility.
                foreach (IFilterable dataRowView in dataGridView.parametersDataGrid.ItemsSource)
                {
                    dataRowView.RecordVisibility = Visibility.Visible;
                }

                // When the first two columns have different header styles, column 2's style is
                // used, otherwise column 0's. The chosen style is then given to every column so
                // all headers look alike again. The grid therefore needs at least two columns, and
                // three when the first two differ.
                Style headerStyle = new Style();
                System.Collections.ObjectModel.ObservableCollection<DataGridColumn> columns = dataGridView.parametersDataGrid.Columns;
                if (columns[0].HeaderStyle != columns[1].HeaderStyle)
                {
                    headerStyle = columns[2].HeaderStyle;
                }
                else
                {
                    headerStyle = columns[0].HeaderStyle;
                }

                foreach (DataGridColumn column in columns)
                {
                    column.HeaderStyle = headerStyle;
                    // The "L Row#" column is set to ascending and every other column has its sort
                    // direction cleared.
                    if (column.Header.ToString().Equals("L Row#"))
                    {
                        column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                    else
                    {
                        column.SortDirection = null;
                    }

                }


                // Each dialog type has its own paramsDataGrid, so the types are tested in turn;
                // any other ComparisonResultsDialog keeps only the visibility and header resets
                // above.
                if (comparisonDialog is DelimitedComparisonMultiRowDialog)
                {

                    (comparisonDialog as DelimitedComparisonMultiRowDialog).paramsDataGrid.ClearFilters();

                }
                else if (comparisonDialog is XMLGridComparisonDialogFullNew)
                {
                    (comparisonDialog as XMLGridComparisonDialogFullNew).paramsDataGrid.ClearFilters();
                }
                else if (comparisonDialog is TagValueComparisonGridDialog)
                {
                    (comparisonDialog as TagValueComparisonGridDialog).paramsDataGrid.ClearFilters();
                }
                else if (comparisonDialog is JSONGridComparisonDialog)
                {
                    (comparisonDialog as JSONGridComparisonDialog).paramsDataGrid.ClearFilters();
                }
            }
            else if (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null)
            {
                // Reached when no comparison tab was found but a results viewer is open; the
                // viewer clears its own filters and sorting.
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.ClearAllFiltersAndSorting();
            }
            else if (GlobalConfigs.toolbarInfo.CurrentOpenTestCaseOrSuiteDialog != null)
            {
                // Used only when there is neither a comparison tab nor a results viewer.
                GlobalConfigs.toolbarInfo.CurrentOpenTestCaseOrSuiteDialog.ClearAllFiltersAndSorting();
            }
        }

        /// <summary>
        /// Check in all the Checked out rows
        /// </summary>
        private void CheckInAllCheckedOutRows_Click(object sender, RoutedEventArgs e)
        {
            // The comparison is found the same way as in the clear-filters handler; only dialogs
            // that implement IMultiComparisonResultsDialog check records in, and other types
            // ignore the click.
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            if (comparisonDialog == null)
                return;

            if (comparisonDialog is IMultiComparisonResultsDialog)
            {
                (comparisonDialog as IMultiComparisonResultsDialog).CheckInRecords(true);
            }
        }

        /// <summary>
        /// Checkout the selected rows
        /// </summary>
        private void rBtnCheckOut_Click(object sender, RoutedEventArgs e)
        {
            // Only the rows selected in a multi-record comparison are checked out; other dialog
            // types ignore the click.
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            if (comparisonDialog == null)
                return;

            if (comparisonDialog is IMultiComparisonResultsDialog)
            {
                (comparisonDialog as IMultiComparisonResultsDialog).CheckOutSelectedRecords();
            }
        }

        /// <summary>
        /// Checkout rows by using the expression editor
        /// </summary>
        private void rBtnCheckOutByExpressionEditor_Click(object sender, RoutedEventArgs e)
        {
            // Check-out by expression is also limited to dialogs that implement
            // IMultiComparisonResultsDialog.
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            if (comparisonDialog == null)
                return;

            if (comparisonDialog is IMultiComparisonResultsDialog)
            {
                (comparisonDialog as IMultiComparisonResultsDialog).CheckOutRecordsByExpressionEditor();
            }
            // Set whenever a comparison dialog was found, whether or not it supports expression
            // check-out, so the click does not bubble up to parent elements.
            e.Handled = true;
        }

        private void rBtnApplyLatestProfile_Click(object sender, RoutedEventArgs e)
        {
            // The latest profile is applied only to multi-record comparison dialogs; for other
            // tabs the click does nothing.
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            if (comparisonDialog == null)
                return;

            if (comparisonDialog is IMultiComparisonResultsDialog)
            {
                (comparisonDialog as IMultiComparisonResultsDialog).ApplyLatestProfile(true);
            }
        }

        private void rBtnRefreshComparisonData_Click(object sender, RoutedEventArgs e)
        {
            ComparisonResultsDialog comparisonDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent :
            ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null) ?
            GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null))
            as ComparisonResultsDialog;

            if (comparisonDialog == null)
                return;

            // Only the delimited multi-row comparison can reload its comparison data; other dialog
            // types ignore the command.
            if (comparisonDialog is DelimitedComparisonMultiRowDialog)
            {
                (comparisonDialog as DelimitedComparisonMultiRowDialog).paramsDataGrid.RefreshComparisonData();
            }
        }

        private void DetectDataTypesClick(object sender, RoutedEventArgs e)
        {
            // Data type detection works only on a DefineDataset workbench.
            if ((GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null) && (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow is DefineDataset))
            {
                try
                {
                    DefineDataset defineDatasetForm = (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow as DefineDataset);
                    // FormatIndex 0 is the delimited format; for any other format detection is
                    // skipped.
                    if (defineDatasetForm.FormatIndex != 0) // not Delimited
                        return;

                    // Any exception during detection is swallowed without a message, so a failure
                    // shows no visible result.
                    defineDatasetForm.DelimitedDataset.DetectDataTypes();
                }
                catch { }

            }

        }

        private void ScheduleClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                // Opens the scheduler tab of the current region, if one is open.
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenAutomationCenterSchedulerTab();
            }
        }

        private void CiDashboardClick(object sender, RoutedEventArgs e)
        {
            // An open dashboard tab is selected again instead of creating a second one, and no
            // sign-in happens.
            foreach (TabItem tabItem in TabControl.Items)
            {
                if (tabItem.Content is CI_Dashboard)
                {
                    TabControl.SelectedItem = tabItem;
                    return;
                }
            }

            // The form is created first with the default server; it supplies the current server,
            // the list of recent servers and, when needed, the sign-in dialog.
            var jenkinsAuthorizationForm = new JenkinsAuthorizationForm("http://ci-server.example:8080", "");

            Credential cred = null;
            // A credential that cannot be read is treated as missing, which leads to the
            // authorization form.
            try
            {
                cred = CredentialManager.ReadCredential(jenkinsAuthorizationForm.CurrentServer);
            }
            catch { }
            // Only a stored credential with a non-empty password is tried automatically; otherwise
            // the user signs in through the form.
            if (cred != null && !string.IsNullOrEmpty(cred.Password))
            {
                try
                {
                    // One timestamp is used for the new user and for every usage time updated
                    // below, so they all match.
                    var timestamp = DateTime.UtcNow;
                    var currentUser = new Jenkins_User(jenkinsAuthorizationForm.CurrentServer, cred.UserName, cred.Password, timestamp);
                    List<string> availableJobs = null;
                    // The job list is fetched off the UI thread behind a progress message, then
                    // sorted in descending order and assigned through the dispatcher so
                    // availableJobs is set on the UI thread. A false return carries the failure in
                    // exception.
                    if (!Utils.ExecuteActionInBackground(() =>
                    {
                        var jobs = JenkinsAuthorizationForm.GetJobsList(jenkinsAuthorizationForm.CurrentServer + "/view/esd-ci-pipelines",
                                                                        currentUser.Authorization, new System.Net.CookieContainer());
                        Application.Current.Dispatcher.Invoke(() => availableJobs = jobs.OrderByDescending(x => x).ToList());
                    }, "Retrieving available jobs...", "Loading", null, out Exception exception))
                    {
                        // Throwing here lands in the catch below, which falls back to the
                        // authorization form, so a stored password that no longer works makes the
                        // user sign in again.
                        throw new Exception("Failed to retrieve available jobs. Reason: " + exception.Message);
                    }

                    // Recent servers are updated only after the job list loads, so a failed
                    // sign-in is not recorded. A known server gets a fresh timestamp and its user
                    // is refreshed or added; an unknown server is added with this single user.
                    if (jenkinsAuthorizationForm.RecentJenkinsServers.Any(x => x.URL == jenkinsAuthorizationForm.CurrentServer))
                    {
                        var server = jenkinsAuthorizationForm.RecentJenkinsServers.First(x => x.URL == jenkinsAuthorizationForm.CurrentServer);
                        server.LastUsageTimestamp = timestamp;
                        if (server.Users.Any(x => x.Name == cred.UserName))
                        {
                            var user = server.Users.First(x => x.Name == cred.UserName);
                            user.LastUsageTimestamp = timestamp;
                        }
                        else
                        {
                            server.Users.Add(currentUser);
                        }
                    }
                    else
                    {
                        var users = new List<Jenkins_User> { currentUser };
                        jenkinsAuthorizationForm.RecentJenkinsServers.Add(new JenkinsAuthorizationForm.Jenkins_Server(jenkinsAuthorizationForm.CurrentServer, users, timestamp));
                    }
                    // The updated list of recent servers is written out before the tab opens.
                    jenkinsAuthorizationForm.WriteIntoRecentJenkinsServers();

                    OpenCiDashboardTab(currentUser, availableJobs);
                }
                catch
                {
                    // Any failure in the automatic path, including the job fetch, leads to manual
                    // sign-in.
                    showJenkinsAuthForm(jenkinsAuthorizationForm);
                }
            }
            else
            {
                showJenkinsAuthForm(jenkinsAuthorizationForm);
            }
        }
        private void showJenkinsAuthForm(JenkinsAuthorizationForm view)
        {
            // The handler is attached before the dialog is shown, so a successful sign-in opens
            // the dashboard with the user and jobs it returns.
            view.OnSuccessfulAuth += (user, jobs) => {
                OpenCiDashboardTab(user, jobs);
            };

            // The window has a fixed size: the view's own width plus 20 and its height plus 30.
            var settings = new WindowOptions()
            {
                Title = "Jenkins Authorization",
                ResizeMode = ResizeMode.NoResize,
                StartupLocation = WindowStartupLocation.CenterOwner,
                SizeType = WindowOptions.SizeTypeEnum.Absolute,
                Width = view.Width + 20,
                Height = view.Height + 30
            };
            DialogService.ShowDialog(view, settings);
        }
        private void OpenCiDashboardTab(Jenkins_User user, List<string> availableJobs)
        {
            var model = new CI_Dashboard(user, availableJobs);
            var dashboardTab = new TabItem() { Header = "CI Dashboard", Content = model };
            // The header follows the chosen job and build. A job name longer than 30 characters
            // keeps its first 30 plus "...", so a 42-character name shows as 33 characters. The
            // build appears only after a job, as "CI Dashboard - job - build", and an empty job
            // leaves just "CI Dashboard".
            model.Model.JobOrBuildChanged += (job, build) => {
                job = job == null || job.Length <= 30 ? job : job.Substring(0, 30) + "...";
                dashboardTab.Header = "CI Dashboard" + (!string.IsNullOrEmpty(job) ? $" - {job}" + (!string.IsNullOrEmpty(build) ? $" - {build}" : "") : "");
            };
            // The new tab is added to this window's tab control and selected at once.
            TabControl.Items.Add(dashboardTab);
            TabControl.SelectedItem = dashboardTab;
        }
        #endregion
    }
}
