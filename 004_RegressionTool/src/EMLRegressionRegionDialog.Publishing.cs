/*
 * Publishes the content of an editor tab to the remote region. The publish entry points first
 * settle the region path, the folder name and any pending rename on the region. Each then calls
 * PublishFunc unless it stops earlier. PublishFunc saves the editor into a folder under
 * GlobalConfigs.TempFolder on the UI thread, builds the upload list through
 * CaseOfTestPlanSuiteSimple or CaseOfTestCaseUnsuppTestPlanADHOC, uploads it with Utils.SaveByList
 * and only then marks the editor clean. RePublshingLegacyTestPlan converts a legacy test set on a
 * BackgroundWorker while a TaskDialog polls shared flags for progress. The editor's PrevName,
 * CurrentName and SavePathInRegion are read and rewritten along the way, so the order of these
 * steps matters.
 */
#region Imports

using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Windows;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using RegressionTool.Editors;
using RegressionTool.Editors.DISTestCase;
using TaskDialogInterop;
using wpfUI = Microsoft.Win32;
using Ookii.Dialogs.Wpf;

#endregion Imports



namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for EMLRegressionRegionDialog.xaml
    /// </summary>
    public partial class EMLRegressionRegionDialog : UserControl
    {
        /// <summary>
        /// Returns false only when the local save fails. A SimpleTestSetEditor returns true right
        /// after its local save, with nothing uploaded. Every other editor is uploaded, and upload
        /// errors are thrown instead of returned. The caller's allRelevantFiles set is handed by
        /// ref to the list builder and then to DeleteFiles.
        /// </summary>
        bool PublishFunc(IEditorWindow editorWindow, string folderPath, string folderName,
            bool saveTestPlanInNewDirect, HashSet<string> allRelevantFiles, bool forceCopyProfile)
        {
            // Chooses between the legacy layout, where a test case is staged under its full region
            // path, and the suite layout, where it is staged under its folder name alone.
            bool isSupportingTestSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
            // The trailing backslash lets folder names be appended directly when building the
            // staging paths below.
            string tmpFolder = GlobalConfigs.TempFolder + "\\";
            bool success = false;

            // Legacy test case example: folderPath "/Plans/Case1" loses its leading slash and
            // becomes "Plans\Case1" under tmpFolder. In every other case, folderName alone is
            // appended, for example tmpFolder + "Case1".
            DirectoryInfo localTempFolderInfo = Utils.GetDirectoryInfoForLocalFolder(
               tmpFolder + ((!isSupportingTestSuites && editorWindow is IEditorTestCaseWindow) //Legacy structure
                   ? (folderPath.StartsWith("/") ? folderPath.Substring(1) : folderPath).Replace("/", "\\")
                   : folderName));

            bool isSaveFailed = false;
            // Save touches WPF editor state, so it runs through the dispatcher. Invoke is
            // synchronous, so isSaveFailed is set before it is tested. The region path is passed
            // with forward slashes and a trailing slash, so "\Plans" becomes "/Plans/".
            Application.Current.Dispatcher.Invoke(() =>
            {
                isSaveFailed = !editorWindow.Save(localTempFolderInfo.FullName, false,
                    Path.Combine((folderPath.Replace("\\", "/")) + "/"), saveTestPlanInNewDirect);
            });

            // On a region without test suites a test case is listed in testplandefs as a plan of its own name,
            // where its upload (CaseOfTestCaseUnsuppTestPlanADHOC) reads it.
            if (!isSaveFailed && !isSupportingTestSuites && editorWindow is IEditorTestCaseWindow)
            {
                // The two performance editors get their own plan types; any other test case editor
                // is written as an ADVANCED plan.
                var planType = editorWindow is Editors.PerformanceTestCase.PerformanceTestCaseEditor ? Utils.TestPlanTypeEnum.PERFORMANCE
                    : editorWindow is Editors.PerformanceExtractEditor.PerformanceExtractTestCaseEditor ? Utils.TestPlanTypeEnum.PERFORMANCE_EXTRACT : Utils.TestPlanTypeEnum.ADVANCED;
                Editors.TestSuites.TestSuiteEditor.WriteInfoFile("testplandefs", editorWindow.CurrentName,
                    new JObject { { "name", editorWindow.CurrentName }, { "type", planType.ToString() }, { "testCases", new JArray(editorWindow.CurrentName) } }.ToString(Newtonsoft.Json.Formatting.None));
            }

            // A failed local save stops here, before the testplandefs entry is written and before
            // any upload.
            if (isSaveFailed)
            {
                return false;
            }
            else if (editorWindow is SimpleTestSetEditor)
            {
                // A SimpleTestSetEditor ends after its local save; Dirty, PrevName and the region
                // flags are left unchanged.
                return true;
            }

            // Filled by exactly one of the two builders below; the result goes straight to
            // SaveByList.
            List<global::SolmeNex.DataExchange.FileManager.FileInfo> files = null;

            if (editorWindow is Editors.TestSuites.TestSuiteEditor || editorWindow is SimpleTestSetEditor)
            {
                try
                {
                    // Suite and simple set editors take the plan or suite builder; every other
                    // editor takes the test case or ad hoc builder. The builder may replace
                    // allRelevantFiles through the ref parameter, and the replacement is what
                    // DeleteFiles receives later.
                    files = CaseOfTestPlanSuiteSimple(editorWindow, folderPath, folderName, ref allRelevantFiles);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is passed to the caller unchanged.
                    throw;
                }
            }
            else
            {
                try
                {
                    // forceCopyProfile is used only by this builder, not by the suite builder.
                    files = CaseOfTestCaseUnsuppTestPlanADHOC(editorWindow, folderPath, folderName, forceCopyProfile, ref allRelevantFiles);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
            }

            // The whole list is uploaded in one call. On failure, the exception reported by
            // SaveByList is thrown as is.
            if (!Utils.SaveByList(files, out Exception ex))
            {
                throw ex;
            }

            // Editor state is marked clean and present on the region only once the upload is
            // confirmed; a failed upload above leaves it as it was.
            Application.Current.Dispatcher.Invoke(() =>
            {
                editorWindow.Dirty = false;
                editorWindow.PrevName = editorWindow.CurrentName;
                editorWindow.IsExsistInRegion = true;
            });

            // After a successful publish, export and import stay disabled for a DIS test case and
            // are enabled for every other editor.
            GlobalConfigs.toolbarInfo.IsExportAndImportBtnEnabled = !(editorWindow is DISTestCaseEditor);

            // On a region that supports suites, a published test case is now stored in the new
            // layout, so it stops being flagged as legacy.
            if (isSupportingTestSuites && editorWindow is IEditorTestCaseWindow)
            {
                (editorWindow as IEditorTestCaseWindow).IsLegacy = false;
            }

            // A null set skips DeleteFiles entirely; it is called only after the upload and the
            // state updates above have completed.
            if (allRelevantFiles != null)
            {
                DeleteFiles(editorWindow, folderPath, allRelevantFiles);
            }

            success = true;
            return success;
        }

        /// <summary>
        /// Publish Legacy Plan
        /// </summary>
        /// <param name="editorWindow">EditorWindow</param>
        /// <returns>bool</returns>
        public bool RePublshingLegacyTestPlan(IEditorWindow editorWindow)
        {
            bool isSupportingTestSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
            // Staging root for the worker below; both the plan folder and each test case folder
            // are created under it by name.
            string tmpFolder = GlobalConfigs.TempFolder + "\\";

            // Stays false when the user answers No, when a warning stops the conversion, or when
            // the worker cannot be started. It becomes true only after the tab has been reopened
            // from the region.
            bool isRepublished = false;
            if (DialogService.YesNoDialogResult("Test Plan will be converted to the latest format. Proceed?",
                "Information"))
            {
                bool workCompleted = false;
                Exception exception = null;

                // The method treats the editor as a TestSetEditor throughout. The progress total
                // is five steps plus one per test case, so a plan with 3 test cases has 8 steps.
                double summarySteps = 5 + (editorWindow as TestSetEditor).testCases.Count();
                (editorWindow as TestSetEditor).CurrentConvertingProgressMessage = "Checking test plan name...";
                (editorWindow as TestSetEditor).StepConverting = 0.0;
                TaskDialogOptions tdOptions = new TaskDialogOptions();

                // Holds the last computed percentage between callback calls, so ticks that arrive
                // before any progress keep showing 0.
                int _downloadedPercent = 0;

                // Runs for each dialog notification and shares workCompleted and exception with
                // the worker's completion handler. This shared state is the only way the dialog
                // learns the outcome. The percentage is recomputed only once StepConverting is
                // above zero.
                TaskDialogCallback callback = (TaskDialogInterop.IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData) =>
                {
                    if ((editorWindow as TestSetEditor).StepConverting > 0)
                    {
                        double persentage = (editorWindow as TestSetEditor).StepConverting / summarySteps;
                        // Example: StepConverting 2 of 8 steps gives 0.25, which rounds to 25.
                        _downloadedPercent = (int)Math.Round((persentage * 100));
                    }
                    switch (args.Notification)
                    {
                        // The bar range is set once, when the dialog is created; later positions
                        // are plain percentages.
                        case VistaTaskDialogNotification.Created:
                            dialog.SetProgressBarRange(0, 100);
                            dialog.SetWindowTitle("0% Complete Converting...");
                            break;

                        // On each timer tick, the flags set by the completion handler are checked.
                        // A finished run that failed is turned into a button click at once,
                        // without refreshing the progress display.
                        case VistaTaskDialogNotification.Timer:
                            if (workCompleted && exception != null)
                            {
                                workCompleted = true;
                                args.Notification = VistaTaskDialogNotification.ButtonClicked;
                            }
                            else
                            {
                                dialog.SetProgressBarPosition(_downloadedPercent);
                                // The title formats the percentage with P0, so 25 becomes 0.25 and
                                // shows as "25%" under an English culture.
                                dialog.SetWindowTitle($"{Convert.ToDouble(_downloadedPercent) / 100.0:P0} Complete Converting...");
                                dialog.SetContent((editorWindow as TestSetEditor).CurrentConvertingProgressMessage);
                                // A successful finish forces the bar and title to 100 before the
                                // tick is turned into a button click.
                                if (workCompleted)
                                {
                                    dialog.SetProgressBarPosition(100);
                                    dialog.SetWindowTitle("100% Complete Converting...");
                                    args.Notification = VistaTaskDialogNotification.ButtonClicked;
                                }
                            }
                            break;
                        // Destruction is also reported as a button click.
                        case VistaTaskDialogNotification.Destroyed:
                            args.Notification = VistaTaskDialogNotification.ButtonClicked;
                            break;
                    }
                    return true;
                };

                // Cancellation is allowed, so the user can close the dialog before the worker
                // ends; that case is detected after Show returns.
                tdOptions.Owner = SolmeNex.Core.Utils.ActiveWindow;
                tdOptions.Title = "Publishing...";
                tdOptions.Content = (editorWindow as TestSetEditor).CurrentConvertingProgressMessage;
                tdOptions.AllowDialogCancellation = true;
                tdOptions.ShowProgressBar = true;
                tdOptions.EnableCallbackTimer = true;
                tdOptions.Callback += callback;

                BackgroundWorker bw = new BackgroundWorker();

                DoWorkEventHandler handler = null;
                // The worker body runs off the UI thread. Every failure is thrown so that it
                // reaches the completion handler as e.Error. WarningException is kept for
                // conflicts the user can resolve.
                handler = new DoWorkEventHandler((object o, DoWorkEventArgs args) =>
                {
                    // The handler unsubscribes itself so that a second run of the same worker
                    // would not execute it again.
                    bw.DoWork -= handler;

                    string testPlanName = editorWindow.CurrentName; //New name

                    // Example: a plan named "Nightly" goes to region path "/Nightly" and is staged
                    // in tmpFolder + "Nightly".
                    string folderPath = "/" + testPlanName;

                    DirectoryInfo localTempFolderInfo = Utils.GetDirectoryInfoForLocalFolder(tmpFolder + testPlanName);

                    //Save current state locally
                    if (editorWindow != null && Utils.IsNameExists(editorWindow.CurrentName, true, false))
                    {
                        throw new WarningException("Unable to convert a test plan since following name already exist: " + editorWindow.CurrentName +
                            " \nPlease, rename or remove test plan with current name to avoid collisions");
                    }

                    ISet<string> existingFolderNames = Utils.GetExistingNames(false); //Existing folders on the region

                    //Checking for existing folders with the same name across testcases of the test plan
                    IEnumerable<string> existingTestNames = (editorWindow as TestSetEditor).testCases.Where(x =>
                        existingFolderNames.Contains(x.TestCaseName.ToUpper())).Select(x => x.TestCaseName);
                    // Any test case whose folder name already exists on the region aborts the
                    // conversion. The message lists every clashing name.
                    if (existingTestNames != null && existingTestNames.Count() > 0)
                    {
                        throw new WarningException("Unable to convert a test plan since following folders already exist in the 'dynamic/msgcenter/auto_tester/' folder: " + string.Join(", ", existingTestNames) +
                            " \nPlease, rename or remove those folders to avoid collisions");
                    }

                    bool isSaveFailed = false;
                    // The editor is saved on the UI thread, with the last argument true so that
                    // the plan is saved in its new directory.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        isSaveFailed = editorWindow == null || !editorWindow.Save(localTempFolderInfo.FullName, false, folderPath, true);
                    });

                    if (isSaveFailed)
                    {
                        throw new Exception("Failed to publish test plan to the region.");
                    }

                    // Read after Save returns; it names the suite info file uploaded below.
                    string newName = editorWindow.CurrentName;

                    // Preparing files for the conversion process
                    List<SolmeNex.DataExchange.FileManager.FileInfo> Files = new List<SolmeNex.DataExchange.FileManager.FileInfo>();
                    // Each test case has its profile files staged, all its files listed for
                    // upload, and its testcaseinfo entry added.
                    foreach (var item in (editorWindow as TestSetEditor).testCases)
                    {
                        DirectoryInfo testCaseFolderInfo = Utils.GetDirectoryInfoForLocalFolder(tmpFolder + item.TestCaseName);
                        // The profiles folder in the staging copy is created when missing, so that
                        // the profile files can be copied or created there.
                        DirectoryInfo currentTestCaseProfile = new DirectoryInfo(testCaseFolderInfo.FullName + "\\profiles");
                        if (!currentTestCaseProfile.Exists)
                        {
                            currentTestCaseProfile.Create();
                        }
                        string pathToProfile = item.TestCaseDirectory.FullName + "\\profiles";
                        string FullPathToConfigFile = Path.Combine(pathToProfile, "profile.cfg");
                        FullPathToConfigFile = Utils.AddExtendedLengthPathPrefix(FullPathToConfigFile);
                        FileInfo config = new FileInfo(FullPathToConfigFile);

                        string pathToConfigDestination = Path.Combine(currentTestCaseProfile.FullName, config.Name);

                        // Without a source profile.cfg, an empty one is created in the staging
                        // folder and the prior and current profiles are generated from it.
                        if (!config.Exists)
                        {
                            FileInfo c = new FileInfo(pathToConfigDestination);
                            c.Create().Close();
                            Utils.CreatePriorCurrentProfiles(c);
                        }
                        else
                        {
                            // Example: "profile.cfg" gives the base "profile", so the companions
                            // are "profile_current.dat" and "profile_prior.dat" beside the source
                            // config.
                            string name = config.Name.Contains(".") ? config.Name.Substring(0, config.Name.LastIndexOf('.')) : config.Name;

                            FileInfo current = new FileInfo(config.DirectoryName + "\\" + name + "_current.dat");
                            FileInfo prior = new FileInfo(config.DirectoryName + "\\" + name + "_prior.dat");

                            // The copy happens only when staging and source are different files,
                            // compared as full paths ignoring case, so a file is never copied onto
                            // itself.
                            if (!Path.GetFullPath(pathToConfigDestination).Equals(Path.GetFullPath(FullPathToConfigFile), StringComparison.OrdinalIgnoreCase) && config.Exists)
                            {
                                config.CopyTo(pathToConfigDestination, true);
                            }
                            // Prior/current profiles are generated only when neither exists. If
                            // one exists, it is kept as it is. FileInfo keeps the existence it
                            // first read, so both are refreshed after generating.
                            if (!current.Exists && !prior.Exists)
                            {
                                Utils.CreatePriorCurrentProfiles(config);
                                current.Refresh();
                                prior.Refresh();
                            }
                            // Both sides append the same file name to the two config paths, so
                            // this repeats the staging-versus-source check above. The copy happens
                            // only when the .dat file exists.
                            if (!Path.GetFullPath(pathToConfigDestination + "\\" + current.Name).Equals(Path.GetFullPath(FullPathToConfigFile + "\\" + current.Name), StringComparison.OrdinalIgnoreCase) &&
                                current.Exists)
                            {
                                current.CopyTo(currentTestCaseProfile.FullName + "\\" + current.Name, true);
                            }
                            if (!Path.GetFullPath(pathToConfigDestination + "\\" + prior.Name).Equals(Path.GetFullPath(FullPathToConfigFile + "\\" + prior.Name), StringComparison.OrdinalIgnoreCase) &&
                                prior.Exists)
                            {
                                prior.CopyTo(currentTestCaseProfile.FullName + "\\" + prior.Name, true);
                            }
                        }

                        // List of All testCase files
                        var tempFiles = ListFiles(testCaseFolderInfo, testCaseFolderInfo.FullName, "/" + item.TestCaseName, null);
                        // Files are listed from the staging folder, with region paths under "/"
                        // plus the test case name.
                        Files.AddRange(tempFiles);

                        // Testcase info
                        string nameCf = item.TestCaseName + ".cfg";
                        // The test case info is read from the temp testcaseinfo folder. A missing
                        // or unreadable file aborts the whole conversion before anything is
                        // uploaded.
                        var fileCf = new SolmeNex.DataExchange.FileManager.FileInfo()
                        {
                            FileFolder = @"EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testcaseinfo/'",
                            FileName = nameCf
                        };
                        string resultCf = GlobalConfigs.TempFolder + "\\" + "testcaseinfo\\" + nameCf;
                        resultCf = Utils.AddExtendedLengthPathPrefix(resultCf);
                        try
                        {
                            fileCf.FileData = File.ReadAllText(resultCf);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to save test case info file. Reason: " + ex.Message, ex);
                        }
                        Files.Add(fileCf);
                    }

                    // Testsuite info
                    string suiteInfoName = newName + ".cfg";
                    // The suite info file is found the same way, under the name read after the
                    // save, and an unreadable file also stops the conversion before upload.
                    var fileSuiteinfo = new SolmeNex.DataExchange.FileManager.FileInfo()
                    {
                        FileFolder = @"EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testsuitesinfo/'",
                        FileName = suiteInfoName
                    };

                    string result = GlobalConfigs.TempFolder + "\\" + "testsuitesinfo\\" + suiteInfoName;
                    result = Utils.AddExtendedLengthPathPrefix(result);

                    try
                    {
                        fileSuiteinfo.FileData = File.ReadAllText(result);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to save info file. Reason: " + ex.Message, ex);
                    }
                    Files.Add(fileSuiteinfo);

                    // All collected files for every test case, plus the suite info, are uploaded
                    // in a single call.
                    if (!Utils.SaveByList(Files, out Exception saveException))
                    {
                        throw saveException;
                    }
                    // Removes the plan entry and folder stored under the old name. Errors here are
                    // swallowed, so a cleanup failure after a successful upload does not fail the
                    // conversion. A negative answer from the list-based delete falls back to
                    // FileManager.DeleteFile. A failed folder delete removes only the old
                    // definition file.
                    try
                    {
                        SolmeNex.DataExchange.FileManager fileManeger = new SolmeNex.DataExchange.FileManager();
                        SolmeNex.DataExchange.WSWelriLorAnsw answ = Utils.PerformOperationOnFilesList("dynamic/msgcenter/auto_tester/testplandefs/" + editorWindow.PrevName + ".cfg", Utils.ActionType.DELETEFILES);
                        if (answ.isNegative)
                        { fileManeger.DeleteFile("/auto_tester/testplandefs/" + editorWindow.PrevName + ".cfg"); }

                        if (!Utils.DeleteFolderOnRegion("dynamic/msgcenter/auto_tester/" + editorWindow.PrevName, out saveException))
                        {
                            fileManeger = new SolmeNex.DataExchange.FileManager();
                            fileManeger.DeleteFile("dynamic/msgcenter/auto_tester/" + editorWindow.PrevName + "/definition/" + editorWindow.DefinitionFileName);
                        }
                    }
                    catch
                    {
                    }
                });
                bw.DoWork += handler;

                RunWorkerCompletedEventHandler bwCompletedHandler = null;
                // Runs when the worker finishes. It sets the flags that the dialog timer polls,
                // then disposes the worker.
                bwCompletedHandler = new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs e) =>
                {
                    bw.RunWorkerCompleted -= bwCompletedHandler;

                    workCompleted = true;
                    if (e != null && e.Error != null)
                    {
                        exception = e.Error;
                    }
                    bw.Dispose();
                });
                bw.RunWorkerCompleted += bwCompletedHandler;

                try
                {
                    // A worker that cannot start ends the method with false, and the dialog is
                    // never shown.
                    bw.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    exception = ex;
                    bw.Dispose();
                    return false;
                }

                // Blocks until the dialog closes, either through a button-click notification or
                // because the user cancelled.
                TaskDialog.Show(tdOptions);

                // Both handlers normally remove themselves already; this repeats the cleanup for
                // the case where the dialog closed before the worker finished.
                bw.DoWork -= handler;
                bw.Dispose();

                // The dialog closed before the completion handler ran, so the outcome is unknown
                // and the method reports cancellation.
                if (!workCompleted)
                {
                    throw new Exception("Operation has been cancelled");
                }

                // Conflicts found by the worker are shown as warnings and return false; any other
                // error is rethrown to the caller.
                if (exception != null)
                {
                    if (exception is WarningException)
                    {
                        DialogService.ReportWarning(exception);
                        return false;
                    }
                    else
                    {
                        throw exception;
                    }
                }

                // The legacy tab is closed and the converted plan is reopened from the region
                // under its current name.
                TabControl.Items.Remove(TabControl.SelectedItem);
                OpenTestSuiteFromRegion(editorWindow.CurrentName);
                isRepublished = true;
            }

            return isRepublished;
        }

        /// <summary>
        /// PublishLegacyTestCase
        /// </summary>
        /// <param name="editorWindow">EditorWindow for saving</param>
        /// <returns>bool</returns>
        bool PublishLegacyTestCase(IEditorWindow editorWindow, HashSet<string> allRelevantFiles, bool forceCopyProfile)
        {
            bool isSupportingTestSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
            // Set inside the selection handler; it is read only after the modal dialog below
            // returns.
            bool success = false;

            // The browser shows only folders on the remote region, starting at /auto_tester/, in
            // publish-test-case mode.
            SolmeNex.Windows.BrowseFileFolderWindow browseFileFolderDialog = new BrowseFileFolderWindow(
                new Dictionary<string, string> { { ";", "Folder" } }, false, BrowseFileFolderWindow.ItemsLocations.RemoteRegion,
                BrowseFileFolderWindow.ItemsLocations.RemoteRegion, "/auto_tester/", processMode: BrowseFileFolderWindow.ProcessMode.PublishTestCase,
                browserMode: BrowseFileFolderWindow.BrowserMode.FoldersOnly);
            browseFileFolderDialog.ItemWasSelected += (s, arg) =>
            {
                // Publishing runs in the background with a progress message. When
                // ExecuteActionInBackground reports failure, success is forced back to false.
                if (!Utils.ExecuteActionInBackground(
                    action: () =>
                    {
                        // The folder is chosen in the user files ("/auto_tester/NAME"); the region path
                        // is what follows "auto_tester" ("/NAME"). auto_tester itself (OK with nothing chosen)
                        // or a shorter path throws before anything is saved.
                        string path = arg.FullPath.TrimStart('/').Substring(11);
                        if (path.Length == 0) { throw new WarningException("Choose the test case's folder in auto_tester."); }
                        // The chosen region path is stored on the editor before PublishFunc runs,
                        // and the picked item's name becomes the staging folder name.
                        editorWindow.SavePathInRegion = path;
                        success = PublishFunc(editorWindow, path,
                            arg.NameItem, false, allRelevantFiles, forceCopyProfile);
                    },
                    dialogMessage: "Publishing...", dialogCaption: "Publish"))
                {
                    success = false;
                }
            };
            Window myDlg = new Window();
            myDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            myDlg.Title = "Choose Remote Folder";
            myDlg.Content = browseFileFolderDialog;
            // Modal: the selection handler, and with it the publish, runs while this call is still
            // open.
            DialogService.ShowDialog(myDlg);
            if (browseFileFolderDialog == null)
            {
                myDlg.Close();
            }
            browseFileFolderDialog = null;
            myDlg = null;
            return success;
        }

        /// <summary>
        /// PublishLegacyTestSet
        /// </summary>
        /// <param name="editorWindow">EditorWindow for saving</param>
        /// <returns>bool</returns>
        bool PublishLegacyTestSet(IEditorWindow editorWindow, HashSet<string> allRelevantFiles, bool forceCopyProfile)
        {
            bool success = false;

            // Becomes true only when the user keeps the old plan, so that Save writes into a new
            // directory.
            bool saveTestPlanInNewDirect = false;
            // Example: a region path of "\Plans\Nightly" gives the folder name "Nightly".
            string fileName = Path.GetFileName(editorWindow.SavePathInRegion);
            // Folder and path rules apply only to a renamed plan or one not yet on the region;
            // otherwise the existing path and folder name are used.
            if (editorWindow.PrevName != editorWindow.CurrentName || !editorWindow.IsExsistInRegion)
            {
                if (editorWindow.IsExsistInRegion)
                {
                    // The old-name cfg is deleted from the local staging folder. Its name comes
                    // from the toolbar's current editor dialog, not from editorWindow.
                    string fileCfg = new DirectoryInfo(GlobalConfigs.TempFolder + "\\" + fileName) + "\\" +
                        GlobalConfigs.toolbarInfo.CurrentEditorDialog.PrevName + ".cfg";
                    fileCfg = Utils.AddExtendedLengthPathPrefix(fileCfg);
                    if (File.Exists(fileCfg))
                    {
                        File.Delete(fileCfg);
                    }
                    // No keeps the old plan and publishes under the new name in a new directory,
                    // stopping if that name is taken. Yes leaves the folder and path unchanged.
                    var res = DialogService.YesNoDialogResult("Do you want to remove the test plan with old name?", "Information");
                    if (!res)
                    {
                        saveTestPlanInNewDirect = true;
                        fileName = editorWindow.CurrentName;
                        if (Utils.IsNameExists(fileName, false, true))
                        {
                            return success;
                        }
                        editorWindow.SavePathInRegion = "\\" + editorWindow.CurrentName;
                    }
                }
                else
                {
                    // A plan not yet on the region is refused when its name already exists.
                    // Otherwise its name is appended to the chosen path, so "\Plans" becomes
                    // "\Plans\Nightly".
                    bool isExist = Utils.IsNameExists(editorWindow);
                    if (isExist)
                    {
                        return success;
                    }
                    fileName = editorWindow.CurrentName;
                    editorWindow.SavePathInRegion += "\\" + editorWindow.CurrentName;
                }
            }

            // Publishing runs in the background with a progress dialog; a failure reported by the
            // helper sets the result to false.
            if (!Utils.ExecuteActionInBackground(
                action: () => success = PublishFunc(editorWindow, editorWindow.SavePathInRegion, fileName,
                    saveTestPlanInNewDirect, allRelevantFiles, forceCopyProfile),
                dialogMessage: "Publishing...", dialogCaption: "Publish"))
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// PublishTestCaseOrADHOC
        /// </summary>
        /// <param name="editorWindow">EditorWindow for saving</param>
        /// <returns>bool</returns>
        bool PublishTestCaseOrADHOC(IEditorWindow editorWindow, ref HashSet<string> allRelevantFiles, bool forceCopyProfile)
        {
            // Only test case editors are accepted; any other editor throws before anything is
            // touched.
            if (!(editorWindow is IEditorTestCaseWindow))
            {
                throw new Exception("Unsupported type for 'PublishTestCaseOrADHOC' method");
            }
            if (editorWindow is IEditorTestCaseWindow)
            {
                string id = (editorWindow as IEditorTestCaseWindow).TestCaseID;
                JObject testCaseInfoObject = new JObject();
                // A test case without an id gets a random one that avoids the ids already listed.
                // Such a test case skips the rename handling below.
                if (string.IsNullOrEmpty(id))
                {
                    // Generate a id for test case
                    try
                    {
                        Utils.LoadTestCasesInfoFiles();
                        HashSet<string> list = Utils.ReadTestCasesIdsList();
                        (editorWindow as IEditorTestCaseWindow).TestCaseID = Utils.GetRandomId(30, list);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to load test case info files", ex);
                    }
                }
                else
                {
                    //For renaming
                    if (!string.IsNullOrEmpty(editorWindow.PrevName) && editorWindow.PrevName != editorWindow.CurrentName)
                    {
                        // Trying to find new test case name, also saves
                        try
                        {
                            // First try to find info about the test case using prev name, which is the same name of file
                            string json = Utils.ReadFileFromRegion("dynamic/msgcenter/auto_tester/testcaseinfo/" + editorWindow.PrevName + ".cfg", false);

                            testCaseInfoObject = JObject.Parse(json);
                            var foundId = (string)testCaseInfoObject["id"];
                            if (foundId != id)
                            {
                                // Prev name test case info because it is outdated
                                throw new Exception("go to search test case info with current id");
                            }
                        }
                        catch
                        {
                            // If name of test case info is too old or it doesn't exist anymore that try to find info about testcase using id
                            try
                            {
                                // Fallback search: every local info .cfg is scanned in parallel
                                // for the same id. Unreadable files are skipped, and a match stops
                                // further iterations through Break. The lock serialises the write
                                // to the shared object.
                                Utils.LoadTestCasesInfoFiles();

                                object _lockObj = new object();
                                string testCaseIdToSearch = (editorWindow as IEditorTestCaseWindow).TestCaseID;

                                DirectoryInfo dInfo = new DirectoryInfo(GlobalConfigs.TempTestCaseInfoFolder);
                                Parallel.ForEach(dInfo.EnumerateFiles("*.cfg"), (fileInfo, state) =>
                                {
                                    JObject jObject = null;
                                    // Skip if file is corrupted or not a json file
                                    try
                                    {
                                        string json = File.ReadAllText(fileInfo.FullName);
                                        jObject = JObject.Parse(json);
                                    }
                                    catch
                                    {
                                        return;
                                    }
                                    if (jObject != null && jObject["id"] != null && testCaseIdToSearch == (string)jObject["id"])
                                    {
                                        lock (_lockObj)
                                        {
                                            testCaseInfoObject = jObject;
                                            state.Break();
                                        }
                                    }
                                });

                                if (testCaseInfoObject != null)
                                {
                                    // PrevName takes the name recorded in the info found, so the
                                    // moves below start from the name actually used on the region.
                                    editorWindow.PrevName = (string)testCaseInfoObject["name"];
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Failed to load test case info files", ex);
                            }
                        }
                        //Updating test case info
                        try
                        {
                            // Example: PrevName "Old" and CurrentName "New". Splitting
                            // "/Old/definition/testcase_definition.cfg" on "/Old" gives two parts,
                            // so the path becomes "/New/definition/testcase_definition.cfg".
                            testCaseInfoObject["name"] = editorWindow.CurrentName;
                            testCaseInfoObject["testCaseFolder"] = "/" + editorWindow.CurrentName + "/";

                            string testCaseInfoDefinitionFile = (string)testCaseInfoObject["testCaseDefinitionFile"];
                            string testCaseFolderRelPath = "/" + editorWindow.PrevName;
                            string[] testCaseInfoDefinitionFileParts = testCaseInfoDefinitionFile.Split(new string[] { testCaseFolderRelPath }, StringSplitOptions.None);

                            // If the definition path does not contain "/" plus the old name, the
                            // split gives one part. In that case neither the info file nor the
                            // definition file is uploaded here.
                            if (testCaseInfoDefinitionFileParts.Count() > 1)
                            {
                                // If it's possible to find the relative path of source file in definition file
                                testCaseInfoObject["testCaseDefinitionFile"] = "/" + editorWindow.CurrentName +
                                    testCaseInfoDefinitionFile.Substring(testCaseFolderRelPath.Length);

                                //Updating testcase definition file (to avoid naming problems, where name is used inside the config file)
                                string jsonDefinition = Utils.ReadFileFromRegion("dynamic/msgcenter/auto_tester/" + editorWindow.PrevName + "/definition/testcase_definition.cfg", false);
                                JObject testcaseDefinition = JObject.Parse(jsonDefinition);
                                testcaseDefinition["name"] = editorWindow.CurrentName;
                                testcaseDefinition["testCaseFolder"] = "/" + editorWindow.CurrentName + "/";
                                testcaseDefinition["definitionFile"] = testCaseInfoObject["testCaseDefinitionFile"];

                                if (testcaseDefinition["routeType"] != null)
                                {
                                    //Legacy test_compare_MAIN 
                                    //It already has CurrentName value, but, if the name of the test case was modified, we need to refresh that field
                                    testcaseDefinition["routeType"] = editorWindow.CurrentName;
                                }

                                // Each entry loses as many leading characters as "/" plus the old
                                // name has, and gets "/" plus the new name instead. Entries are
                                // therefore expected to start with the old folder, for example
                                // "/Old/data/a.txt" becomes "/New/data/a.txt".
                                if (testcaseDefinition["dataFiles"] != null)
                                {
                                    JArray cfgDataFiles = new JArray();
                                    JArray dataFiles = (JArray)testcaseDefinition["dataFiles"];
                                    for (int i = 0, len = dataFiles.Count; i < len; i++)
                                    {
                                        string oldPath = (string)dataFiles[i];
                                        cfgDataFiles.Add("/" + editorWindow.CurrentName + oldPath.Substring(testCaseFolderRelPath.Length));
                                    }
                                    testcaseDefinition["dataFiles"] = cfgDataFiles;
                                }

                                if (testcaseDefinition["mismatchesProfiles"] != null)
                                {
                                    JArray msmProfilesArr = new JArray();
                                    JArray msmProfiles = (JArray)testcaseDefinition["mismatchesProfiles"];
                                    for (int i = 0, len = msmProfiles.Count; i < len; i++)
                                    {
                                        string oldPath = (string)msmProfiles[i];
                                        msmProfilesArr.Add("/" + editorWindow.CurrentName + oldPath.Substring(testCaseFolderRelPath.Length));
                                    }
                                    testcaseDefinition["mismatchesProfiles"] = msmProfilesArr;
                                }

                                // Both files are written under the old name and folder; the move
                                // or rename below carries them to the new name.
                                List<SolmeNex.DataExchange.FileManager.FileInfo> files = new List<SolmeNex.DataExchange.FileManager.FileInfo>
                                {
                                    new SolmeNex.DataExchange.FileManager.FileInfo
                                    {
                                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/testcaseinfo/'",
                                        FileName = editorWindow.PrevName + ".cfg",
                                        FileData = testCaseInfoObject.ToString(Newtonsoft.Json.Formatting.None)
                                    },
                                    new SolmeNex.DataExchange.FileManager.FileInfo
                                    {
                                        FileFolder = "EXPR#GetDirRoot() + 'dynamic/msgcenter/auto_tester/" + editorWindow.PrevName + "/definition/'",
                                        FileName = "testcase_definition.cfg",
                                        FileData = testcaseDefinition.ToString(Newtonsoft.Json.Formatting.None)
                                    }
                                };

                                if (!Utils.SaveByList(files, out Exception ex))
                                {
                                    throw ex;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to rename test case", ex);
                        }

                        bool isRenameFailed = false;

                        // Regions that support folder listings get a batch copy of the test case
                        // folder and its info file. Other regions rename both on the UI thread
                        // through FileManager.
                        if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsGetFoldersListing())
                        {
                            // Use automatical recursive movement of all files and directories of test case folder
                            List<string[]> config = new List<string[]>()
                            {
                                Utils.getConfigRecordForFileSystemBatchFileOperation(false, "dynamic/msgcenter/auto_tester/" + editorWindow.PrevName,
                                "dynamic/msgcenter/auto_tester/" + editorWindow.CurrentName, true),
                                Utils.getConfigRecordForFileSystemBatchFileOperation(true, "dynamic/msgcenter/auto_tester/testcaseinfo/" + editorWindow.PrevName + ".cfg",
                                "dynamic/msgcenter/auto_tester/testcaseinfo/" + editorWindow.CurrentName + ".cfg", true)
                            };
                            Utils.CopyListOfPathsInRegion(config);
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                FileManager fileManager = new FileManager();

                                bool testCaseFolderRenameResult = fileManager.RenameFile("/auto_tester/" + editorWindow.PrevName, "/auto_tester/" + editorWindow.CurrentName);
                                bool testCaseInfoRenameResult = fileManager.RenameFile("/auto_tester/testcaseinfo/" + editorWindow.PrevName + ".cfg", "/auto_tester/testcaseinfo/" + editorWindow.CurrentName + ".cfg");

                                // A failure in either rename stops publishing before PublishFunc
                                // runs, and PrevName keeps the old name.
                                isRenameFailed = !testCaseFolderRenameResult || !testCaseInfoRenameResult;
                            });
                        }

                        if (isRenameFailed)
                        {
                            return false;
                        }

                        // With PrevName equal to CurrentName, a later publish sees no pending
                        // rename.
                        editorWindow.PrevName = editorWindow.CurrentName;
                    }
                }
            }

            // The region path is always reset to the current name, so "New" publishes to "\New"
            // with "New" as the staging folder name.
            editorWindow.SavePathInRegion = "\\" + editorWindow.CurrentName;
            return PublishFunc(editorWindow, editorWindow.SavePathInRegion, editorWindow.CurrentName, false, allRelevantFiles, forceCopyProfile);
        }
    }
}
