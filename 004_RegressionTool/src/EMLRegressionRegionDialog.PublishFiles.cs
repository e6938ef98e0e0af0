/*
 * Keeps a shared toolbar state object in step with whichever tab is selected, shows or hides the
 * results-tree pane, and builds the lists of files to upload when an editor is published to a
 * region. The two CaseOf methods read the editor's info .cfg from the local temp folder, walk its
 * local folder through ListFiles, and hand back the editor's relevant-file set through a ref
 * parameter. That set holds subfolder-relative keys such as "dataset/d1.csv". ListFiles uses it to
 * filter what is uploaded, and DeleteFiles uses the same key format to pick region files to
 * remove.
 */
namespace RegressionTool
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using SolmeNex;
    using SolmeNex.DataExchange;
    using static SolmeNex.DataExchange.FileManager;
    using Ionic.Zip;
    using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;
    using RegressionTool.Editors;
    using RegressionTool.Components.Workbench;
    using RegressionTool.Components.Forms;
    using Newtonsoft.Json.Linq;
    using Ookii.Dialogs.Wpf;

    public partial class EMLRegressionRegionDialog : UserControl
    {
        /// <summary>
        /// Starts by switching off six flags (matching, dataset, save for each, run with overrides,
        /// clear filters) so every branch begins from off, then branches on the type of the
        /// selected tab's content. If the content matches none of the branches, only those six
        /// resets and the three version flags at the end change; every other toolbar field keeps
        /// its previous value.
        /// </summary>
        public void UpdateToolbarInfo()
        {
            // Null both when nothing is selected and when the selected item is not a TabItem, and
            // both cases take the first branch.
            var currentTab = this.TabControl.SelectedItem as TabItem;
            GlobalConfigs.toolbarInfo.IsMatchingEnabled = false;
            GlobalConfigs.toolbarInfo.IsSaveMatcingEnabled = false;
            GlobalConfigs.toolbarInfo.IsDatasetEnabled = false;
            GlobalConfigs.toolbarInfo.IsSaveDatasetEnabled = false;
            GlobalConfigs.toolbarInfo.IsRunWithOverridesEnabled = false;       
            GlobalConfigs.toolbarInfo.IsClearAllFiltersEnabled = false;

            // With no tab, the run, viewer, editor and workbench references are cleared and most
            // commands are disabled.
            if (currentTab == null)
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
            }
            else if (currentTab.Content is EMLRegressionRunDialog)
            {
                GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
                GlobalConfigs.toolbarInfo.IsPublishEnabled = false;
                GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
                GlobalConfigs.toolbarInfo.CurrentEditorDialog = null;
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow = null;
                GlobalConfigs.toolbarInfo.CurrentRunDialog = currentTab.Content as EMLRegressionRunDialog;
                // Clear-all-filters is on only when the run dialog's own selected inner tab is a
                // ComparisonResultsDialog that finds a data grid; any other inner tab gives false.
                GlobalConfigs.toolbarInfo.IsClearAllFiltersEnabled =
                    GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is ComparisonResultsDialog
                        ? (GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent as
                            ComparisonResultsDialog).FindDataGridView() != null
                        : false;
                // The run dialog's UpdateToolbarStatus call that follows reads the shared state,
                // so it has to come after CurrentRunDialog and the flags above are set.
                GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = false;
                (currentTab.Content as EMLRegressionRunDialog).UpdateToolbarStatus(null);
            }
            else if (currentTab.Content is RegressionTool.Components.Scheduler.SchedulesPresenter)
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
                // The scheduler branch stores its presenter so toolbar commands can reach it. The
                // other dialog references are cleared as in the no-tab case.
                GlobalConfigs.toolbarInfo.CurrentSchedulesPresenterDialog =
                    currentTab.Content as RegressionTool.Components.Scheduler.SchedulesPresenter;
            }
            else if (currentTab.Content is IEditorWindow)
            {
                GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
                GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
                // Publish starts on for every editor. The legacy test case check further down can
                // turn it off again.
                GlobalConfigs.toolbarInfo.IsPublishEnabled = true;
                GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow = null;
                GlobalConfigs.toolbarInfo.CurrentEditorDialog = currentTab.Content as IEditorWindow;
                GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
                // Export/import is on for every editor except the DIS test case editor; later
                // checks may still switch it off.
                GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled =
                    !(GlobalConfigs.toolbarInfo.CurrentEditorDialog is Editors.DISTestCase.DISTestCaseEditor);
                GlobalConfigs.toolbarInfo.CurrentOpenTestCaseOrSuiteDialog = null;

                if (GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled)
                {
                    // Test-case windows get "Export Current Test Case", and every other exportable
                    // editor gets "Export Current Test Plan".
                    GlobalConfigs.toolbarInfo.ExportToolTip = (currentTab.Content is IEditorTestCaseWindow ? "Export Current Test Case" : "Export Current Test Plan");
                }

                GlobalConfigs.toolbarInfo.IsPublishLocallyEnabled = true;
                // On versions that support test suites, start-cycle is on for every editor;
                // otherwise it is on only for an ad-hoc ComparisonDefinitions editor.
                GlobalConfigs.toolbarInfo.IsStartCycleEnabled = Configs.IsVersionSupportingTestSuites() || (currentTab != null && currentTab.Content is RegressionTool.Editors.IEditorWindow   && currentTab.Content is Editors.ADHOCComparisons.ComparisonDefinitions);
                // A legacy test case on a suite-supporting version is read-only from the toolbar:
                // save-as, export, publish, overrides and start-cycle go off. Publish-locally, set
                // just above, stays on.
                if ((Configs.IsVersionSupportingTestSuites() && currentTab.Content is IEditorTestCaseWindow &&
                     (currentTab.Content as IEditorTestCaseWindow).IsLegacy))
                {
                    GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
                    GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = false;
                    GlobalConfigs.toolbarInfo.IsPublishEnabled = false;
                    GlobalConfigs.toolbarInfo.IsRunWithOverridesEnabled = false;
                    GlobalConfigs.toolbarInfo.IsStartCycleEnabled = false;
                }
                else if (currentTab.Content is IEditorTestCaseWindow)
                {
                    // Run-with-overrides is enabled only when the test case window also implements
                    // IRunnableWithOverrides.
                    GlobalConfigs.toolbarInfo.IsSaveAsEnabled = true;
                    GlobalConfigs.toolbarInfo.IsRunWithOverridesEnabled = (currentTab.Content as IEditorTestCaseWindow) is Components.Forms.ParametersOverrideForms.IRunnableWithOverrides;
                }
                else if (currentTab.Content is RegressionTool.Editors.TestSuites.TestSuiteEditor)
                {
                    // Every suite is saved by publishing it; only a suite of type TestPlan can be saved as,
                    // exported or run with overrides. Publish-locally is off for every suite type.
                    var isTestPlan =
                        (currentTab.Content as RegressionTool.Editors.TestSuites.TestSuiteEditor).TestType ==
                        RegressionTool.Editors.TestSuites.TestSuiteTypeEnum.TestPlan;
                    GlobalConfigs.toolbarInfo.IsSaveAsEnabled = isTestPlan;
                    GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = isTestPlan;
                    GlobalConfigs.toolbarInfo.IsPublishEnabled = true;
                    GlobalConfigs.toolbarInfo.IsPublishLocallyEnabled = false;
                    GlobalConfigs.toolbarInfo.IsRunWithOverridesEnabled = isTestPlan;
                }

                // These apply to every editor branch, whatever the inner checks decided.
                GlobalConfigs.toolbarInfo.SelectedToolbarTabIndex = 0;
                GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = false;
                GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = false;
                GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = false;
            }
            else if (currentTab.Content is EMLRegressionResultsViewer)
            {
                // Results viewer branch: run controls, publish and save-as are off, and the viewer
                // becomes the current results dialog.
                GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
                GlobalConfigs.toolbarInfo.IsPublishEnabled = false;
                GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
                GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
                GlobalConfigs.toolbarInfo.CurrentEditorDialog = null;
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow = null;
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = currentTab.Content as EMLRegressionResultsViewer;
                // Clear-all-filters follows whether the viewer is using a test-case based tree
                // grid writer.
                GlobalConfigs.toolbarInfo.IsClearAllFiltersEnabled =
                    GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.IsTestcaseBasedTreeGridWriter();
                // Viewer controls are offered only when the viewer's plan type is SIMPLE.
                GlobalConfigs.toolbarInfo.IsViewerControlEnabled =
                    GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TestPlanType ==
                    Utils.TestPlanTypeEnum.SIMPLE;
                // Toolbar tab indexes used in this method: 0 for the no-tab, scheduler, editor and
                // open-form cases, 1 here, 2 for DefineDataset and 3 for MatchingDefinition.
                GlobalConfigs.toolbarInfo.SelectedToolbarTabIndex = 1;
                GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = true;
                GlobalConfigs.toolbarInfo.IsOpenMonitoringEnabled = true;
                GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = false;
                (currentTab.Content as EMLRegressionResultsViewer).UpdateToolbarStatus(null);
            }
            else if (currentTab.Content is WorkbenchWindow)
            {
                // Workbench branch: the content becomes the current workbench window, and the run,
                // editor and viewer references are cleared.
                GlobalConfigs.toolbarInfo.setRunControlsEnabledStatus(false);
                GlobalConfigs.toolbarInfo.IsPublishEnabled = false;
                GlobalConfigs.toolbarInfo.IsSaveAsEnabled = false;
                GlobalConfigs.toolbarInfo.CurrentRunDialog = null;
                GlobalConfigs.toolbarInfo.CurrentEditorDialog = null;
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog = null;
                GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow = currentTab.Content as WorkbenchWindow;
                GlobalConfigs.toolbarInfo.IsViewerControlEnabled = false;
                GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = false;
                // A workbench that is neither DefineDataset nor MatchingDefinition leaves
                // SelectedToolbarTabIndex at whatever it was before.
                if (currentTab.Content is DefineDataset)
                {
                    GlobalConfigs.toolbarInfo.SelectedToolbarTabIndex = 2;
                    GlobalConfigs.toolbarInfo.IsDatasetEnabled = true;
                    // Saving a dataset is allowed only for a non-core workbench; a core one can be
                    // viewed but not saved.
                    GlobalConfigs.toolbarInfo.IsSaveDatasetEnabled =
                        !GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow.IsCore;
                }
                else if (currentTab.Content is MatchingDefinition)
                {
                    GlobalConfigs.toolbarInfo.SelectedToolbarTabIndex = 3;
                    GlobalConfigs.toolbarInfo.IsMatchingEnabled = true;
                    // Same rule as for datasets: a core matching definition cannot be saved.
                    GlobalConfigs.toolbarInfo.IsSaveMatcingEnabled =
                        !GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow.IsCore;
                }

                GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = false;
                GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = false;
                GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = false;
            }
            else if (currentTab.Content is OpenTestCaseOrSuiteForm)
            {
                // The open-test-case-or-suite form clears every other reference, including the
                // scheduler one, and leaves clear-all-filters on for its own lists.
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
                GlobalConfigs.toolbarInfo.CurrentSchedulesPresenterDialog = null;
                GlobalConfigs.toolbarInfo.IsClearAllFiltersEnabled = true;
                GlobalConfigs.toolbarInfo.CurrentOpenTestCaseOrSuiteDialog = currentTab.Content as OpenTestCaseOrSuiteForm;
            }

            // Runs after all branches, so a tooltip written by the editor branch does not stay on
            // a tab whose export is off.
            if (!GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled)
            {
                GlobalConfigs.toolbarInfo.ExportToolTip = "Export";
            }

            // Version capabilities are refreshed on every call, whatever tab is shown.
            GlobalConfigs.toolbarInfo.IsSupportsTestSuites = Configs.IsVersionSupportingTestSuites();
            GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet = Configs.IsVersionIsSupportingLiveWorksheet();
            GlobalConfigs.toolbarInfo.IsSupportReportDistribution = Configs.IsVersionSupportsReportDistribution();
        }
       
        
        /// <summary>
        /// SelectionChanged is a routed event that bubbles up from nested selectors such as lists
        /// and combo boxes. The Source check keeps those from triggering a toolbar refresh.
        /// </summary>
        private void tabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                // Dispatcher.Invoke runs the focus call synchronously on the UI thread before the
                // toolbar is recomputed.
                Application.Current.Dispatcher.Invoke(new Action(() => { ((TabControl)e.Source).Focus(); }));
                UpdateToolbarInfo();
            }
        }
        /// <summary>
        /// Gives the tree column and the tab column star widths of 1 and 2, so they share width in
        /// a 1:2 ratio. The tree grid is then shown, the expand handle hidden, and the splitter
        /// enabled.
        /// </summary>
        private void expandTreeWithResults()
        {
            ResultsTreeColumn.Width = new GridLength(1, GridUnitType.Star);
            TabControlColumn.Width = new GridLength(2, GridUnitType.Star);
            ResultsTreeInnerColumn.Width = new GridLength(1, GridUnitType.Star);
            ExpandResultsTreeColumn.Width = GridLength.Auto;
            ResultsTreeGrid.Visibility = Visibility.Visible;
            ResultsTreeExpandGrid.Visibility = Visibility.Collapsed;
            ResultsTreeSplitter.IsEnabled = true;
        }
        private void expandTreeClick(object sender, MouseButtonEventArgs e)
        {
            expandTreeWithResults();
        }
        /// <summary>
        /// The splitter is disabled first so it cannot resize columns while they collapse. With
        /// Auto widths and the tree grid collapsed, the column shrinks to the visible expand
        /// handle.
        /// </summary>
        private void collapseTreeWithResult()
        {
            ResultsTreeSplitter.IsEnabled = false;
            ResultsTreeColumn.Width = GridLength.Auto;
            ExpandResultsTreeColumn.Width = GridLength.Auto;
            ResultsTreeInnerColumn.Width = GridLength.Auto;
            ResultsTreeGrid.Visibility = Visibility.Collapsed;
            ResultsTreeExpandGrid.Visibility = Visibility.Visible;
        }
        private void collapseTreeClick(object sender, MouseButtonEventArgs e)
        {
            collapseTreeWithResult();
        }
        /// <summary>
        /// Collects region files under "dynamic/msgcenter/auto_tester" plus folderPath whose
        /// subfolder-relative key is not in allRelevantFiles, then deletes them in one batch.
        /// folderPath is appended with no separator, so it must start with one: for example
        /// "\\Plans\\A" gives "dynamic/msgcenter/auto_tester/Plans/A". If a listing throws, that
        /// branch queues nothing and the method goes on.
        /// </summary>
        private void DeleteFiles(RegressionTool.Editors.IEditorWindow editorWindow, string folderPath,
            HashSet<string> allRelevantFiles)
        {
            var deleteDelta = new List<string>();
            var posixPath = folderPath.Replace("\\", "/");
            var autoTesterFolder = "dynamic/msgcenter/auto_tester";

            // Newer versions take one recursive listing of the whole folder. Older ones are asked
            // for the dataset, definition and baseline folders one at a time.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetListingFiles())
            {
                try
                {
                    var listToCheck = new List<string>();
                    listToCheck.Add(autoTesterFolder + posixPath);
                    
                    // Listing entries can carry line breaks and backslashes. These are removed or
                    // converted so the substring searches below match.
                    var existingFiles = Utils.ListFiles(listToCheck).Select(x => x.Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\\","/"));
                    
                    // Only entries inside the dataset, baseline or definition subfolders are
                    // candidates. This branch checks baseline for every editor type, while the
                    // older branch does so only for test cases.
                    foreach (var existing in existingFiles.Where(x => x.Contains(autoTesterFolder + posixPath + "/dataset/") || x.Contains(autoTesterFolder + posixPath + "/baseline/") || x.Contains(autoTesterFolder + posixPath + "/definition/")))
                    {
                        var startIndex = existing.IndexOf(autoTesterFolder + posixPath);
                        if (startIndex < 0) continue;
                        
                        // Turns the entry into a relative key. For example,
                        // ".../auto_tester/Plans/A/dataset/d1.csv" becomes "dataset/d1.csv"; the
                        // +1 skips the slash after the folder path. A key that ends up empty is
                        // skipped.
                        var fileToCompare = existing.Substring(startIndex + (autoTesterFolder + posixPath).Length + 1);
                        if (string.IsNullOrEmpty(fileToCompare)) continue;

                        if (allRelevantFiles.Contains(fileToCompare))
                        {
                            continue;
                        }

                        // Queues the path from "dynamic/msgcenter/auto_tester" onward and drops
                        // anything the listing put before it.
                        deleteDelta.Add(existing.Substring(startIndex));
                    }
                    
                }
                catch 
                {
                }
            }
            else
            {
                try
                {
                    // Older listing returns bare file names for one folder, so each name is
                    // prefixed with "dataset/" before the lookup. The path queued for deletion is
                    // rebuilt from the folder prefix.
                    var existingFiles = Tester.GetFilesList("dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/") +"/dataset","EXPR#GetDirRoot()");
                    var currentFolderToCheck = "dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/")+"/dataset/";
                    foreach (var existing in existingFiles)
                    {

                        if (string.IsNullOrEmpty(existing)) continue;
                        if (!allRelevantFiles.Contains("dataset/" + existing))
                        {
                            deleteDelta.Add(currentFolderToCheck + existing);
                        }

                    }
                }
                catch
                {
                }
                try
                {
                    // Same check for the definition folder, using "definition/" keys.
                    var existingFiles = Tester.GetFilesList("dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/")+"/definition","EXPR#GetDirRoot()");
                    var currentFolderToCheck = "dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/") + "/definition/";
                    foreach (var existing in existingFiles)
                    {

                        if (string.IsNullOrEmpty(existing)) continue;
                        if (!allRelevantFiles.Contains("definition/" + existing))
                        {
                            deleteDelta.Add(currentFolderToCheck + existing);
                        }

                    }
                }
                catch
                {
                }
                
                // On this path, baseline files are checked only for test case windows, so other
                // editors never lose baseline files here.
                if (editorWindow is IEditorTestCaseWindow)
                {
                    try
                    {
                        var existingFiles = Tester.GetFilesList("dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/")+"/baseline","EXPR#GetDirRoot()");
                        var currentFolderToCheck = "dynamic/msgcenter/auto_tester" + folderPath.Replace("\\", "/") + "/baseline/";
                        foreach (var existing in existingFiles)
                        {

                            if (string.IsNullOrEmpty(existing)) continue;
                            if (!allRelevantFiles.Contains("baseline/" + existing))
                            {
                                deleteDelta.Add(currentFolderToCheck + existing);
                            }

                        }
                    }
                    catch
                    {
                    }
                }


            }


            // The whole batch is sent as one comma-joined string, and nothing is sent when no
            // stale file was found.
            if (deleteDelta.Count > 0)
            {
                Utils.PerformOperationOnFilesList(string.Join(",", deleteDelta), Utils.ActionType.DELETEFILES);
            }

        }
        /// <summary>
        /// Walks sourceFolder recursively and builds one upload entry per file. The region folder
        /// is the expression "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester" plus targetFolder
        /// plus the file's directory relative to localTempFolder. For example, with localTempFolder
        /// "C:\\tmp\\A", targetFolder "/Plans/A" and a file in "C:\\tmp\\A\\dataset", the folder
        /// becomes ".../auto_tester/Plans/A/dataset/'".
        /// </summary>
        private List<FileInfo> ListFiles(DirectoryInfo sourceFolder, string localTempFolder,
            string targetFolder, HashSet<string> allRelevantFiles)
        {
            List<FileInfo> resultFilesList = new List<FileInfo>();
            targetFolder = targetFolder.Replace("\\", "/");
            foreach (var file in sourceFolder.EnumerateFiles())
            {
                var fileFolder = file.DirectoryName;
                // The trailing separator makes every relative folder end in "/" once converted. A
                // file at the top level therefore yields "/Plans/A/".
                if (!fileFolder.EndsWith("/") && !fileFolder.EndsWith("\\")) fileFolder += "\\";

                FileInfo fileInfo = new FileInfo
                {
                    FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester" + targetFolder +
                                 fileFolder.Substring(localTempFolder.Length).Replace("\\", "/") + "'",
                    FileName = file.Name
                };


                var longPathForFileData = Utils.AddExtendedLengthPathPrefix(file.FullName);
                // The whole file is read into memory and sent as binary data.
                var currentData = File.ReadAllBytes(file.FullName);
                // A zero-length file is sent as a single zero byte rather than an empty array.
                fileInfo.BinaryFileData = currentData.Count() == 0 ? new byte[1] : currentData;

                var dirName = Path.GetFileName(file.DirectoryName);
                // A file whose immediate folder is named baseline, dataset or definition is
                // uploaded only if its key, such as "dataset/d1.csv", is in the relevant set.
                // Files in any other folder are always uploaded. A null set turns the filter off.
                if (allRelevantFiles != null && (dirName == "baseline" || dirName == "dataset" || dirName == "definition") && !allRelevantFiles.Contains(dirName +"/"+file.Name))
                    continue;

                resultFilesList.Add(fileInfo);
            }

            //Recursive call to list internal folders
            foreach (var folder in sourceFolder.EnumerateDirectories())
            {
                // The same localTempFolder is passed down, so the relative paths of nested files
                // stay rooted at the top folder.
                foreach (var x in ListFiles(folder, localTempFolder, targetFolder, allRelevantFiles))
                {
                    resultFilesList.Add(x);
                }
            }

            return resultFilesList;
        }


        /// <summary>
        /// Handles test suite editors and simple test set editors. It uploads the suite's .cfg into
        /// testsuitesinfo and regenerates schedule workflow profiles when the name has changed. For
        /// a simple test set it also uploads the folder contents. allRelevantFiles is replaced only
        /// in the simple test set case; for a suite the caller's set is left as passed.
        /// </summary>
        private List<FileInfo> CaseOfTestPlanSuiteSimple(RegressionTool.Editors.IEditorWindow editorWindow,
            string folderPath, string folderName,ref HashSet<string> allRelevantFiles)
        {

            if (editorWindow is RegressionTool.Editors.TestSuites.TestSuiteEditor || editorWindow is Editors.SimpleTestSetEditor)
            {
                List<FileInfo> filesList = new List<FileInfo>();
                var infoFile = new FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testsuitesinfo/'",
                    FileName = editorWindow.CurrentName + ".cfg"
                };

                //Allow upload of large files, the Base path, adding \\?\ will remove any limitations.
                var localSuiteInfoFileFolder = GlobalConfigs.TempFolder + "\\testsuitesinfo\\" + editorWindow.CurrentName + ".cfg";
                localSuiteInfoFileFolder = Utils.AddExtendedLengthPathPrefix(localSuiteInfoFileFolder);
                try
                {
                    // The .cfg must already exist in the temp folder; a missing or unreadable file
                    // aborts the publish with a wrapped exception.
                    infoFile.FileData = File.ReadAllText(localSuiteInfoFileFolder);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to save info file. Reason: " + e.Message, e);
                }


                //Handle schedules profiles copy on rename
                try
                {
                    // A rename is detected when PrevName is set and differs from CurrentName. Each
                    // entry in the info file's "schedules" array then gets its profile regenerated
                    // under the current name and uploaded into the workflows folder. It keeps the
                    // file name taken from "scheduleProfile".
                    if (!string.IsNullOrEmpty(editorWindow.PrevName) && editorWindow.PrevName != editorWindow.CurrentName)//this is a nameChange, move profiles
                    {
                        var testPlanInfoJson = JObject.Parse(infoFile.FileData);
                        if (testPlanInfoJson["schedules"] != null)
                        {
                            var testPlanSchedules = testPlanInfoJson["schedules"] as JArray;
                            foreach (JObject currentSchedule in testPlanSchedules)
                            {
                                // A missing override-profile or distribution key becomes an empty
                                // string instead of failing the cast.
                                var pathOverride = currentSchedule["ParameterOverridesProfilePath"] == null ? "" : (string)currentSchedule["ParameterOverridesProfilePath"];
                                var reportDistribution = currentSchedule["DistributionDefinition"] == null ? "" : (string)currentSchedule["DistributionDefinition"];
                                var scheduleProfileContent = RegressionTool.Components.Scheduler.Scheduler.GetScheduleProfile(editorWindow.CurrentName, pathOverride, reportDistribution); 
                                var profilePath = (string)currentSchedule["scheduleProfile"];
                                FileInfo workFlowFile = new FileInfo
                                {
                                    FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/profile/workflows/'",
                                    FileName = System.IO.Path.GetFileName(profilePath),
                                    FileData = scheduleProfileContent
                                };
                                filesList.Add(workFlowFile);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure here, including a schedules entry that is not a JSON object, is
                    // rethrown with this message.
                    throw new Exception("Failed to save schedule profile. Reason: " + e.Message, e);
                }

                if (editorWindow is Editors.SimpleTestSetEditor)
                {
                    DirectoryInfo localFolder;
                    var isSuppSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
                    var localTempFolder = GlobalConfigs.TempFolder + "\\";
                    // Same local-folder choice as in CaseOfTestCaseUnsuppTestPlanADHOC: folderPath
                    // converted to a relative Windows path only for a test-case window on a
                    // version without suites, otherwise folderName.
                    localFolder = Utils.GetDirectoryInfoForLocalFolder(localTempFolder + (!(isSuppSuites || !(editorWindow is IEditorTestCaseWindow)) ? (folderPath.StartsWith("/") ? folderPath.Substring(1) : folderPath).Replace("/", "\\") : folderName));
                    var posixPath = folderPath.Replace("\\", "/");
                    // Assigning through ref hands the editor's relevant-file set back to the
                    // caller.
                    allRelevantFiles = editorWindow.GetRelevantFiles();
                    filesList.AddRange(ListFiles(localFolder, localFolder.FullName, posixPath, allRelevantFiles));

                }

                // The info file is added after any folder files, so it is the last entry in the
                // list.
                filesList.Add(infoFile);
                return filesList;
            }
            // Reached for any editor that is not a suite or simple test set editor.
            throw new Exception("CaseOfTestPlanSuiteSimple Failed");
        }

        /// <summary>
        /// Handles test cases, ad-hoc comparisons and test plans on versions without suites. It
        /// always uploads the editor's local folder filtered by its relevant files. A test case on
        /// a suite-supporting version also gets its testcaseinfo .cfg and three profile files.
        /// Every other case gets a testplandefs .cfg instead.
        /// </summary>
        private List<FileInfo> CaseOfTestCaseUnsuppTestPlanADHOC(IEditorWindow editorWindow,
            string folderPath, string folderName, bool forceCopyProfile, ref HashSet<string> allRelevantFiles)
        {
            var isSuppSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
            var localTempFolder = GlobalConfigs.TempFolder + "\\";
            // The condition equals "no suite support and a test-case window". For example,
            // folderPath "/Plans/A" then maps to "Plans\\A" under the temp folder; every other
            // case uses folderName.
            DirectoryInfo localFolder = Utils.GetDirectoryInfoForLocalFolder(localTempFolder + (!(isSuppSuites || !(editorWindow is IEditorTestCaseWindow)) ? (folderPath.StartsWith("/") ? folderPath.Substring(1) : folderPath).Replace("/", "\\") : folderName));
            List<FileInfo> filesList = new List<FileInfo>();
            
            var posixPath = folderPath.Replace("\\", "/");
            allRelevantFiles = editorWindow.GetRelevantFiles();
            // The folder walk's list replaces the empty one, and the info and profile entries are
            // appended to it.
            filesList = ListFiles(localFolder, localFolder.FullName, posixPath, allRelevantFiles);

            if (((editorWindow is IEditorTestCaseWindow) & isSuppSuites))
            {
                if (isSuppSuites)
                {
                    var infoFile = new FileInfo()
                    {
                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testcaseinfo/'",
                        FileName = editorWindow.CurrentName + ".cfg"
                    };

                    //Allow upload of large files, the Base path, adding \\?\ will remove any limitations.
                    var localSuiteInfoFileFolder = GlobalConfigs.TempFolder + "\\testcaseinfo\\" +
                                                   editorWindow.CurrentName + ".cfg";
                    localSuiteInfoFileFolder = Utils.AddExtendedLengthPathPrefix(localSuiteInfoFileFolder);
                    try
                    {
                        infoFile.FileData = File.ReadAllText(localSuiteInfoFileFolder);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to save test case info file", e);
                    }

                    filesList.Add(infoFile);
                }

                try
                {
                    // Region-relative profile folder, for example "auto_tester/Plans/A/profiles"
                    // for folderPath "/Plans/A".
                    var profileFolder = "auto_tester" + posixPath + "/profiles";
                    if (!forceCopyProfile)
                    {
                        // Without forcing, the folder is listed first and only profile files it
                        // does not already contain are added, so existing profile data is kept.
                        Utils.SaveTempFile(profileFolder, "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");
                        var files = Tester.GetFilesList("dynamic/msgcenter/" + profileFolder, "EXPR#GetDirRoot()");
                        if (!files.Contains("profile.cfg"))
                        {
                            // profile.cfg is seeded as a single zero byte, and the two .dat files
                            // start as an empty JSON array.
                            filesList.Add(new FileInfo()
                            {
                                BinaryFileData = new byte[1],
                                FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                                FileName = "profile.cfg"
                            });
                        }
                        if (!files.Contains("profile_current.dat"))
                        {
                            filesList.Add(new FileInfo()
                            {
                                FileData = "[]",
                                FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                                FileName = "profile_current.dat"
                            });
                        }

                        if (!files.Contains("profile_prior.dat"))
                            filesList.Add(new FileInfo()
                            {
                                FileData = "[]",
                                FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                                FileName = "profile_prior.dat"
                            });
                    }
                    else
                    {
                        // Forcing copies the folder from PrevName to CurrentName in the region
                        // when the editor already exists there. All three profile files are then
                        // added as fresh placeholders, whatever the folder held.
                        if (editorWindow.IsExsistInRegion)
                        {
                            Utils.CopyFolderInRegion("dynamic/msgcenter/auto_tester/" + editorWindow.PrevName,
                                "dynamic/msgcenter/auto_tester/" + editorWindow.CurrentName, false);
                        }

                        filesList.Add(new FileInfo()
                        {
                            FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                            FileName = "profile.cfg",
                            BinaryFileData = new byte[1]
                        });
                        filesList.Add(new FileInfo()
                        {
                            FileData = "[]",
                            FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                            FileName = "profile_current.dat"
                        });
                        filesList.Add(new FileInfo()
                        {
                            FileData = "[]",
                            FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/" + profileFolder + "/'",
                            FileName = "profile_prior.dat"
                        });
                    }
                }
                catch (Exception e)
                {
                    // Any failure in listing, copying or building profile entries aborts with this
                    // message and the original as inner exception.
                    throw new Exception("Failed to profile files", e);
                }
            }
            else
            {
                // Test plans, ad-hoc comparisons and test cases on versions without suites upload
                // their definition .cfg into testplandefs. It is read from the matching temp
                // subfolder.
                var infoFile = new FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testplandefs/'",
                    FileName = editorWindow.CurrentName + ".cfg"
                };

                //Allow upload of large files, the Base path, adding \\?\ will remove any limitations.
                var localSuiteInfoFileFolder = GlobalConfigs.TempFolder + "\\testplandefs\\" + editorWindow.CurrentName + ".cfg";
                localSuiteInfoFileFolder = Utils.AddExtendedLengthPathPrefix(localSuiteInfoFileFolder);
                try
                {
                    infoFile.FileData = File.ReadAllText(localSuiteInfoFileFolder);
                }
                catch (Exception e)
                {
                    // A missing or unreadable local .cfg aborts the publish.
                    throw new Exception("Failed to save test suite info file", e);
                }

                filesList.Add(infoFile);

                // An ad-hoc comparison is exported as its inner test case, from that case's info file
                // (written by its save), so the info file goes up with it.
                if (isSuppSuites && editorWindow is Editors.ADHOCComparisons.ComparisonDefinitions)
                    filesList.Add(new FileInfo
                    {
                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testcaseinfo/'",
                        FileName = editorWindow.CurrentName + ".cfg",
                        FileData = File.ReadAllText(Utils.AddExtendedLengthPathPrefix(GlobalConfigs.TempFolder + "\\testcaseinfo\\" + editorWindow.CurrentName + ".cfg"))
                    });
            }

            // The list holds the folder files first and then the info and profile entries, in the
            // order they were added.
            return filesList;
        }
    }
}
