/*
 * Ribbon and dataset menu handlers for the main regression window. None of them keeps its own
 * state: each reads the dialogs currently tracked in GlobalConfigs.toolbarInfo (the current
 * region, editor, run, results viewer and workbench windows) and passes the action to whichever
 * one is open, usually doing nothing when the needed dialog is null. Running and publishing check
 * the region's user permissions and whether the connected version supports file operations or test
 * suites, and pick a different path for each case. Export to Excel chooses between per-tab
 * exporters and the dialog-level exporter. Dataset definitions are written as indented JSON under
 * a folder named after their format, either in place or through a server file browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using RegressionTool.Editors;
using RegressionTool.Editors.ADHOCComparisons;
using RegressionTool.Editors.TestSets;
using RegressionTool.Editors.TestSuites;
using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.PerformanceDashboard;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Workbench;
using SolmeNex.Core;
using SolmeNex.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;

namespace RegressionTool
{
    /// <summary>
    /// Interaction logic for EMLRegressionMainWindow.xaml
    /// </summary>
    public partial class EMLRegressionMainWindow : Window, IWindowCanPopupGlobalChildWindow
    {

        #region Ribbon Events



        /// <summary>
        /// Starts a run from the ribbon, or opens the Run tab when nothing can be run yet. The
        /// editor wins over the run dialog when both are current. Warnings and errors thrown along
        /// the way are shown to the user and not rethrown.
        /// </summary>
        private void rBtnOpenRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Because && binds tighter than ||, this falls back to opening the Run tab in any
                // of these cases: neither an editor nor a run dialog is current, the region has no
                // configs, start cycle is disabled, or the editor is a legacy test case.
                if (GlobalConfigs.toolbarInfo.CurrentEditorDialog == null && GlobalConfigs.toolbarInfo.CurrentRunDialog == null ||
                    GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null || !GlobalConfigs.toolbarInfo.IsStartCycleEnabled ||
                    (GlobalConfigs.toolbarInfo.CurrentEditorDialog as IEditorTestCaseWindow)?.IsLegacy == true)
                {
                    if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
                    {
                        // Casting null to TestNameWithType picks that overload of OpenRunTab, so
                        // the tab opens with no test preselected.
                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenRunTab((TestNameWithType)null);
                    }
                    return;
                }
                // The permission is checked only after the fall-back above, so a user without run
                // rights can still open the Run tab but gets this warning when trying to start a
                // run.
                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserRunTestPlans)
                {
                    DialogService.ReportWarning("Failed to run test plan", "Current user is not allowed to run test plans on demand.");
                    return;
                }
                // A valid editor is run directly. The region's Run tab must pass CheckRunTab
                // first, and if it fails the run is silently dropped.
                if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid())
                {
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.CheckRunTab())
                    {
                        return;
                    }
                    GlobalConfigs.toolbarInfo.CurrentEditorDialog.Run();
                }
                else if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
                {
                    // On versions without the file operations API, the region config is re-read
                    // before testing starts. This is done through ExecuteActionInBackground with a
                    // progress message.
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                    {
                        Utils.ExecuteActionInBackground(() => GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig(),
                            "Reading region configurations...");
                    }
                    GlobalConfigs.toolbarInfo.CurrentRunDialog.StartTesting();
                }
            }
            catch (WarningException ex)
            {
                DialogService.ReportWarning("Warning", ex);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Error", ex);
            }
        }

        /// <summary>
        /// Start handler that accepts only a comparison definitions editor or a run dialog. A
        /// missing permission is raised as a WarningException so that the catch below shows it
        /// under the title "Failed to start testing".
        /// </summary>
        private void StartTestingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GlobalConfigs.toolbarInfo.CurrentRegionDialog == null || GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null)
                {
                    return;
                }
                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserRunTestPlans)
                {
                    throw new WarningException("Current user is not allowed to run test plans on demand");
                }
                // Only ComparisonDefinitions editors are started here. Any other editor type falls
                // through to the run dialog branch, or nothing happens.
                if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog is ComparisonDefinitions &&
                    GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid())
                {
                    // Unlike the run dialog branch below, the region config is re-read directly on
                    // the calling thread, before Run is called.
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                    {
                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig();
                    }
                    (GlobalConfigs.toolbarInfo.CurrentEditorDialog as ComparisonDefinitions).Run();
                }
                else if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
                {
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                    {
                        Utils.ExecuteActionInBackground(() => GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig(),
                            "Reading region configurations...");
                    }
                    GlobalConfigs.toolbarInfo.CurrentRunDialog.StartTesting();
                }
            }
            catch (WarningException ex)
            {
                DialogService.ReportWarning("Failed to start testing", ex);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to start testing", ex);
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when no run dialog is current. Exceptions
        /// from cancelling are reported, not rethrown.
        /// </summary>
        private void stopTestingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalConfigs.toolbarInfo.CurrentRunDialog?.CancelTesting();
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to stop testing", ex);
            }
        }

        /// <summary>
        /// Monitoring is opened on the results viewer when one is current, and only otherwise on
        /// the run dialog.
        /// </summary>
        private void openMonitoringResultsViewerClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.openMonitoring();
            }
            else if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRunDialog.openMonitoring();
            }
        }

        /// <summary>
        /// Only a results viewer can mark a baseline; with no results viewer open the click does
        /// nothing.
        /// </summary>
        private void markAsBaselineClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.markAsBaseline();
            }
        }

        private void markAsLastKnownGoodClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.markAsLastKnownGood();
            }
        }

        private void onCloseAllClicked(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.CloseAllTabs();
            }
        }

        /// <summary>
        /// Exports the selected results tab to Excel. When the selected tab of the run dialog or
        /// results viewer holds one of the five listed result views, the user picks an .xlsx file
        /// and the view exports itself to it. Otherwise the current dialog runs its own export,
        /// which returns whether it succeeded.
        /// </summary>
        private void exportToExcelClick(object sender, RoutedEventArgs e)
        {
            if ((GlobalConfigs.toolbarInfo.CurrentRunDialog != null &&
                (GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is IMultiComparisonResultsDialog ||
                 GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is PerformanceDashboardDetailsForm ||
                 GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is TwoSidedXmlComparisonDialog ||
                 GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is JSONDoublePaneComparisonDialog ||
                 GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent is XMLGridComparisonDialogFullNew)) ||
                (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null &&
                (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent is IMultiComparisonResultsDialog ||
                 GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent is PerformanceDashboardDetailsForm ||
                 GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent is TwoSidedXmlComparisonDialog ||
                 GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent is JSONDoublePaneComparisonDialog ||
                 GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent is XMLGridComparisonDialogFullNew)))
            {//new export to excel procedure
                // The save dialog suggests "Unnamed.xlsx". A cancelled or closed dialog returns
                // false or null, and then nothing is exported.
                Microsoft.Win32.SaveFileDialog DialogSaveAs = new Microsoft.Win32.SaveFileDialog();
                DialogSaveAs.FileName = "Unnamed.xlsx";
                DialogSaveAs.DefaultExt = ".xlsx";
                DialogSaveAs.Filter = "Microsoft Excel 2007-2013 XML (.xlsx)|*.xlsx";

                bool? result = DialogSaveAs.ShowDialog(SolmeNex.Core.Utils.ActiveWindow);

                if (result.HasValue && result.Value)
                {
                    try
                    {
                        string fileName = DialogSaveAs.FileName;

						// The results viewer's selected tab is used whenever a results viewer
						// exists; the run dialog's tab is used only when there is none.
						var tabSelectedContent = (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null) ? GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent : GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent;
						// The performance dashboard has its own exporter. Every other accepted
						// view is exported through ComparisonResultsDialog.exportToExcel.
						if (tabSelectedContent is PerformanceDashboardDetailsForm)
                        {
                            (tabSelectedContent as PerformanceDashboardDetailsForm).exportToExcel(fileName);
                        }
                        else
                        {
                            (tabSelectedContent as ComparisonResultsDialog).exportToExcel(fileName);
                        }

                        // CustomButtonResult is the index of the pressed custom button, so 0 means
                        // "Open Now" and 1 means "OK".
                        int? dialogButtonSelected = DialogService.ShowMessage(new TaskDialogInterop.TaskDialogOptions()
                        {
                            CustomButtons = new[] { "&Open Now", "&OK" },
                            Content = "Results have been successfully exported to excel",
                            Title = "Success",
                            MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
                        }).CustomButtonResult;

                        if (dialogButtonSelected == 0)
                        {
                            try
                            {
                                // With UseShellExecute set, the saved .xlsx is opened by whatever
                                // application the shell associates with it. A failure here is
                                // reported on its own and does not undo the export.
                                ProcessStartInfo OpenFileInformation = new ProcessStartInfo(fileName);
                                Process OpenFilePossessor = new Process();
                                OpenFileInformation.UseShellExecute = true;
                                OpenFilePossessor.StartInfo = OpenFileInformation;
                                OpenFilePossessor.Start();
                            }
                            catch (Exception ex)
                            {
                                DialogService.ReportException("Failed to open exported comparison results", ex.Message, "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner exception is reported when there is one, so the user sees the
                        // underlying cause instead of a wrapping exception.
                        DialogService.ReportException("Failed to export results to excel", (ex.InnerException != null) ? ex.InnerException : ex);
                    }
                }
            }
            else
            { //old export to Excel procedure
                try
                {
                    // Same preference as above: the results viewer exports when it exists,
                    // otherwise the run dialog does.
                    bool exportRes;
                    if (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog == null)
                        exportRes = GlobalConfigs.toolbarInfo.CurrentRunDialog.exportToExcel();
                    else
                        exportRes = GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.exportToExcel();

                    // A false result is not reported at all; only true shows the success message.
                    if (exportRes)
                    {
                        DialogService.ReportSuccess("Results have been successfully exported to excel");
                    }
                }
                catch (Exception ex)
                {
                    DialogService.ReportException("Failed to export results to excel", ex);
                }
            }
        }

        /// <summary>
        /// Creates a new test case of the type named by the clicked ribbon item. Clicks that do not
        /// come from a RibbonMenuItem are ignored.
        /// </summary>
        private void newTestCaseClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                RibbonMenuItem ribbonMenuItem = sender as RibbonMenuItem;
                if (ribbonMenuItem == null)
                {
                    return;
                }
                // The item's Tag must hold the name of a TestCaseType member. Enum.Parse throws
                // for any other text, and nothing in this handler catches it.
                TestCaseType testCaseType = (TestCaseType)Enum.Parse(typeof(TestCaseType), ribbonMenuItem.Tag.ToString());
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenNewTestCaseTab(testCaseType);
            }
        }

        private void openTestCaseClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestCaseDialogTab();
            }
        }

        /// <summary>
        /// Saves the current valid editor into a folder the user picks. For a test case, its
        /// profile files are also copied into "&lt;folder&gt;\&lt;name&gt;\profiles".
        /// </summary>
        private void publishLocallyClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid())
            {
                FolderBrowserDialog browseFileFolderDialog = new FolderBrowserDialog() { Description = "Choose folder to save to" };
                DialogResult result = System.Windows.Forms.DialogResult.None;
                // The folder dialog is shown through the application dispatcher, owned by the
                // active window cast to a WinForms IWin32Window.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                     result = browseFileFolderDialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow as IWin32Window));
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Dirty is cleared and profiles are copied only when Save returns true. A
                    // false Save ends the handler with no message.
                    if (GlobalConfigs.toolbarInfo.CurrentEditorDialog != null && GlobalConfigs.toolbarInfo.CurrentEditorDialog.Save(browseFileFolderDialog.SelectedPath))
                    {
                        GlobalConfigs.toolbarInfo.CurrentEditorDialog.Dirty = false;
                        // Only a test case has profiles: the list holds its name, and is empty for other editors.
                        List<string> profileNames = GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow testCaseEditor
                            ? new List<string> { testCaseEditor.CurrentName } : new List<string>();

                        foreach (string profileName in profileNames)
                        {
                            // For example, folder "C:\out" and test case "TC1" give "C:\out\TC1",
                            // and profiles go to "C:\out\TC1\profiles".
                            string testCaseFullPathFolder = browseFileFolderDialog.SelectedPath + @"\" + profileName;
                            try
                            {
                                DirectoryInfo profilesDirectory = new DirectoryInfo(testCaseFullPathFolder + @"\profiles");
                                if (!profilesDirectory.Exists)
                                {
                                    profilesDirectory.Create();
                                }

                                // The working copy of the profile lives under the user's
                                // LocalApplicationData, in
                                // "eis\regression_tool\tmp\<name>\profiles\profile.cfg".
                                string profilesDirectoryTmp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\eis\regression_tool\tmp\" + profileName + @"\profiles";
                                string profileFileTmp = System.IO.Path.Combine(profilesDirectoryTmp, "profile.cfg");
                                // The extended-length prefix lets the file be reached even when
                                // the temp path exceeds the classic path length limit.
                                profileFileTmp = Utils.AddExtendedLengthPathPrefix(profileFileTmp);
                                FileInfo profileInternalTmp = new FileInfo(profileFileTmp);

                                string profileFileDst = System.IO.Path.Combine(profilesDirectory.FullName, profileInternalTmp.Name);
                                // With no working profile, an empty profile.cfg is created at the
                                // destination, and its prior and current companion files are
                                // generated next to it.
                                if (!profileInternalTmp.Exists)
                                {
                                    FileInfo profileCfgDst = new FileInfo(profileFileDst);
                                    profileCfgDst.Create().Close();
                                    Utils.CreatePriorCurrentProfiles(profileCfgDst);
                                }
                                else
                                {
                                    // The extension is cut at the last dot: "profile.cfg" gives
                                    // "profile", so the companions are "profile_current.dat" and
                                    // "profile_prior.dat" in the temp directory.
                                    string profileFileFixName = profileInternalTmp.Name.Contains('.') ? profileInternalTmp.Name.Substring(0, profileInternalTmp.Name.LastIndexOf('.')) : profileInternalTmp.Name;
                                    string currentProfileTmp = profileInternalTmp.DirectoryName + @"\" + profileFileFixName + "_current.dat";
                                    string priorProfileTmp = profileInternalTmp.DirectoryName + @"\" + profileFileFixName + "_prior.dat";

                                    // The copy is skipped when the destination and the temp file
                                    // resolve to the same full path, ignoring case, because a file
                                    // cannot be copied onto itself. An existing destination file
                                    // is overwritten.
                                    if (!Path.GetFullPath(profileFileDst).Equals(Path.GetFullPath(profileFileTmp), StringComparison.OrdinalIgnoreCase)
                                        && profileInternalTmp.Exists)
                                    {
                                        profileInternalTmp.CopyTo(profileFileDst, true);
                                    }
                                    FileInfo currentProfileTmpInfo = new FileInfo(currentProfileTmp);
                                    FileInfo priorProfileTmpInfo = new FileInfo(priorProfileTmp);
                                    // The companion files are created only when both are missing;
                                    // if only one exists, it is left alone. FileInfo keeps the
                                    // existence it first read, so both are refreshed after creating.
                                    if (!currentProfileTmpInfo.Exists && !priorProfileTmpInfo.Exists)
                                    {
                                        Utils.CreatePriorCurrentProfiles(profileInternalTmp);
                                        currentProfileTmpInfo.Refresh();
                                        priorProfileTmpInfo.Refresh();
                                    }

                                    // The current and prior companions are copied into the
                                    // destination profiles folder with overwrite. Each is copied
                                    // only if it exists and its destination path differs from its
                                    // temp path.
                                    if (!Path.GetFullPath(profileFileDst + @"\" + currentProfileTmpInfo.Name).Equals(Path.GetFullPath(profileFileTmp + @"\" + currentProfileTmpInfo.Name), StringComparison.OrdinalIgnoreCase)
                                        && currentProfileTmpInfo.Exists)
                                    {
                                        currentProfileTmpInfo.CopyTo(profilesDirectory.FullName + @"\" + currentProfileTmpInfo.Name, true);
                                    }
                                    if (!Path.GetFullPath(profileFileDst + @"\" + priorProfileTmpInfo.Name).Equals(Path.GetFullPath(profileFileTmp + @"\" + priorProfileTmpInfo.Name), StringComparison.OrdinalIgnoreCase)
                                        && priorProfileTmpInfo.Exists)
                                    {
                                        priorProfileTmpInfo.CopyTo(profilesDirectory.FullName + @"\" + priorProfileTmpInfo.Name, true);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any copy failure is reported with its message, and no success
                                // is shown.
                                DialogService.ReportException("Failed to copy profile file", ex);
                                return;
                            }
                        }
                        // The message says "case" when the editor is a test case editor and "plan"
                        // for any other editor.
                        DialogService.ReportSuccess("Published locally",
                            "Test " + (GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow ? "case" : "plan") + " has been successfully published.");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the test suite dialog tab; this ribbon item opens suites, not single sets.
        /// </summary>
        private void openTestSetClick(object sender, RoutedEventArgs e)
        {

            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestSuiteDialogTab();
            }
        }

        private void newTestSetClick(object sender, RoutedEventArgs e)
        {

            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenNewTestSetTab();
            }
        }

        /// <summary>
        /// Always opens a new tab of the plain TestSuite kind.
        /// </summary>
        private void newTestSuiteClick(object sender, RoutedEventArgs e)
        {

            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenNewTestSuiteTab(TestSuiteTypeEnum.TestSuite);
            }
        }

        /// <summary>
        /// Publishes the current valid editor to the region. It publishes directly when the region
        /// lacks test suite support, when the editor is a legacy test case, or when the clicked
        /// item is the one headed "To Region". In every other case it opens the publish
        /// configurations dialog instead.
        /// </summary>
        private void publishToRegionClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IEditorWindow editor = GlobalConfigs.toolbarInfo.CurrentEditorDialog;
                if (editor == null || !editor.IsValid()) { return; }

                // The header is compared as exact text, so renaming the "To Region" menu item
                // changes which path this click takes.
                if (!GlobalConfigs.toolbarInfo.IsSupportsTestSuites || (editor as IEditorTestCaseWindow)?.IsLegacy == true ||
                    (sender as RibbonMenuItem)?.Header.ToString() == "To Region")
                {
                    bool result = true;
                    if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
                    {
                        // On versions with test suites, a test set editor is republished through
                        // the legacy test plan path instead of the background publish.
                        if (editor is TestSetEditor)
                        {
                            result = GlobalConfigs.toolbarInfo.CurrentRegionDialog.RePublshingLegacyTestPlan(editor);
                        }
                        else if (!Utils.ExecuteActionInBackground(() => result =
                                GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(null, false, false, false), "Publishing...", "Publish", null, null, false))
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        // Versions without test suites publish synchronously, with the same null
                        // and false arguments minus the last flag.
                        result = GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionUnsupportingTestSuites(null, false, false);
                    }

                    if (result)
                    {
                        // Comparison definitions are reported as a test "case", like test case
                        // editors. Every other editor is reported as a "plan".
                        DialogService.ReportSuccess("Test " + ((GlobalConfigs.toolbarInfo.CurrentEditorDialog is IEditorTestCaseWindow ||
                            GlobalConfigs.toolbarInfo.CurrentEditorDialog is ComparisonDefinitions) ? "case" : "plan") + " has been successfully published");
                    }
                }
                else
                {
                    PublishConfigurationsDialog.ShowDialog(editor);
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to publish test plan", ex);
            }
        }

        /// <summary>
        /// Opens the export data tab on the current region; it does nothing when no region is open.
        /// </summary>
        private void OpenExportDataTabClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.openExportDataTab();
            }
        }
        #endregion

        #region Datasets Events

        // open definition dataset tab
        private void OpenDefineDataset(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.openDefineDatasetTab();
            }
        }

        // open definition matching tab
        private void OpenMatchingDefinition(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
            {
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenMatchingDefinitionWindow(null, null);
            }
        }

		// save a dataset definition
		private void SaveDatasetClick(object sender, RoutedEventArgs e)
        {
            // Without a region or its configs there is nothing to check permissions against, so
            // the save is silently skipped.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog == null || GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null)
            {
                return;
            }
            if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserCreateDatasetsAndMatchings)
            {
                DialogService.ReportWarning("Failed to save dataset", "Current user is not allowed to create dataset definitions.");
                return;
            }
            // Only a DefineDataset workbench window can be saved; for any other workbench the
            // click is ignored.
            if (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null && GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow is DefineDataset)
            {
                try
                {
                    var defineDatasetForm = GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow as DefineDataset;

                    // A dataset already in the region is overwritten in place without asking for a
                    // name. A new dataset goes through the save-as browser in SaveDataset.
                    if (defineDatasetForm.IsExsistInRegion)
                    {//save for remote host
                        Newtonsoft.Json.Linq.JObject datasetObject = defineDatasetForm.GetDatasetObject();

                        // FormatIndex 0 to 3 maps to DELIMITED, TAGVALUE, XML and WELRILOR, and any
                        // other value maps to JSON. This mapping must stay the same as the one in
                        // SaveDataset.
                        string formatStr = (defineDatasetForm.FormatIndex == 0) ? "DELIMITED" : ((defineDatasetForm.FormatIndex == 1) ? "TAGVALUE" : ((defineDatasetForm.FormatIndex == 2) ? "XML" : ((defineDatasetForm.FormatIndex == 3) ? "WELRILOR" : "JSON")));

                        // For example, FormatIndex 2 and DatasetName "Orders" write
                        // "dynamic/msgcenter/auto_tester/datasetdefs/XML/Orders.json" with the
                        // indented JSON of the dataset.
                        SolmeNex.DataExchange.FileManager fManager = new SolmeNex.DataExchange.FileManager();
                        fManager.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>()
                        {
                            new SolmeNex.DataExchange.FileManager.FileInfo()
                            {
                                // FileFolder is an expression string that is handed to FileManager
                                // unchanged, together with the relative FileName.
                                FileFolder = "EXPR#GetDirRoot() + ''",
                                FileName = "dynamic/msgcenter/auto_tester/datasetdefs/" + formatStr + '/' + defineDatasetForm.DatasetName + ".json",
                                FileData = datasetObject.ToString(Newtonsoft.Json.Formatting.Indented)
                            }
                        });
                    }
                    else
                    {
                        SaveDataset(defineDatasetForm);
                    }

                }
                catch (Exception ex)
                {
                    DialogService.ReportException("Failed to save dataset", ex);
                }
            }
        }

        // save-as dataset definition
        private void SaveAsDatasetClick(object sender, RoutedEventArgs e)
        {
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog == null || GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs == null)
            {
                return;
            }
            if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.canUserCreateDatasetsAndMatchings)
            {
                DialogService.ReportWarning("Failed to save dataset", "Current user is not allowed to create dataset definitions.");
                return;
            }
            if (GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow != null && GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow is DefineDataset)
            {
                try
                {
                    var defineDatasetForm = GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow as DefineDataset;
                    SaveDataset(defineDatasetForm);
                }
                catch (Exception ex)
                {
                    DialogService.ReportException("Failed to save dataset", ex);
                }
            }
        }

        /// <summary>
        /// Shows the server file browser in save mode, opened in the folder for the dataset's
        /// format and prefilled with its name, and saves the definition under the chosen name. Core
        /// dataset names are refused. After a save, the form, its tab header and the ribbon's save
        /// state are updated.
        /// </summary>
        private void SaveDataset(DefineDataset defineDatasetForm)
        {
            // This uses the same FormatIndex to folder mapping as SaveDatasetClick, so both save
            // paths write into the same format folders.
            string formatStr = (defineDatasetForm.FormatIndex == 0) ? "DELIMITED" : ((defineDatasetForm.FormatIndex == 1) ? "TAGVALUE" : ((defineDatasetForm.FormatIndex == 2) ? "XML" : ((defineDatasetForm.FormatIndex == 3) ? "WELRILOR" : "JSON")));
            // The JSON is captured before the dialog opens, so edits made while the browser is
            // open are not part of what gets saved.
            Newtonsoft.Json.Linq.JObject datasetObject = defineDatasetForm.GetDatasetObject();

            Utils.SaveTempFile("auto_tester/datasetdefs/" + formatStr, "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");

            // The core dataset set is both passed to the browser and used below to refuse saving
            // over a core name. If reading it throws, the exception goes to the caller's catch and
            // no dialog opens.
            HashSet<string> coreDatasets = Utils.GetCoreDatasets();

            BrowseFileFolderWindow chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".json", "Dataset" } },
                BrowseFileFolderWindow.ItemsLocations.Server, BrowseFileFolderWindow.ItemsLocations.Server,
                "dynamic/msgcenter/auto_tester/datasetdefs/" + formatStr + "/", 0, 0,
                BrowseFileFolderWindow.BrowserMode.Save, defineDatasetForm.DatasetName ?? string.Empty,
                BrowseFileFolderWindow.ProcessMode.File, false, null, coreDatasets);
            // Runs when the user confirms a name in the browser. The name is saved as typed, with
            // ".json" appended if it is missing.
            chooseRemoteFolderDialog.ItemReadyToUpload += (s, arg) =>
            {
                string name = arg.Name;
                if (!name.EndsWith(".json"))
                {
                    name += ".json";
                }

                // The check compares the name with ".json" attached, by exact match. Refusing
                // leaves the browser open so the user can choose another name.
                if (coreDatasets.Contains(name))
                {
                    DialogService.ReportException("Failed to save dataset definition", "Modification of core dataset and matching definitions is prohibited.", "");
                    return;
                }

                //save definition as new config file
                SolmeNex.DataExchange.FileManager fManager = new SolmeNex.DataExchange.FileManager();
                fManager.SaveByList(new List<SolmeNex.DataExchange.FileManager.FileInfo>()
                {
                    new SolmeNex.DataExchange.FileManager.FileInfo()
                    {
                        FileFolder = "EXPR#GetDirRoot() + ''",
                        FileName = name,
                        FileData = datasetObject.ToString(Newtonsoft.Json.Formatting.Indented)
                    }
                });

                // After saving, the form counts as existing and not core. From now on, a plain
                // Save overwrites it in place through the branch in SaveDatasetClick.
                defineDatasetForm.IsExsistInRegion = true;
                // GetFileNameWithoutExtension drops any folder part and the extension:
                // "Orders.json" becomes "Orders", and the header becomes "Dataset - Orders".
                string withoutExt = System.IO.Path.GetFileNameWithoutExtension(arg.Name);
                defineDatasetForm.DatasetName = withoutExt;                
                defineDatasetForm.IsCore = false;
                TabItem tabItem = GlobalConfigs.toolbarInfo.CurrentRegionDialog.TabControl.SelectedItem as TabItem;
                if (tabItem != null)
                {
                    tabItem.Header = "Dataset - " + withoutExt;
                }
                // The save button state follows the IsCore flag of the current workbench window.
                GlobalConfigs.toolbarInfo.IsSaveDatasetEnabled = !GlobalConfigs.toolbarInfo.CurrentWorkbenchWindow.IsCore;

                // The browser's hosting window is closed only after a successful save; a refused
                // core name leaves it open.
                Window.GetWindow(chooseRemoteFolderDialog)?.Close();
            };
            WindowOptions windowOptions = new WindowOptions()
            {
                Title = "Save Dataset",
                ResizeMode = ResizeMode.NoResize,
                StartupLocation = WindowStartupLocation.CenterOwner,
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                Width = 0.5,
                Height = 0.8
            };
            // The browser is shown modally, at half the owner's width and 0.8 of its height, and
            // cannot be resized.
            DialogService.ShowDialog(chooseRemoteFolderDialog, windowOptions);
        }

        // open a dataset definition from a remote region
        private void OpenRemoteDatasetClick(object sender, RoutedEventArgs e)
        {
            // Lets the user pick a dataset definition JSON from the region's datasetdefs folder
            // and opens it in a define dataset tab.
            try
            {
                HashSet<string> coreDatasets = new HashSet<string>();
                try
                {
                    // If the core dataset list cannot be read, the user gets a warning and
                    // browsing continues with an empty set.
                    coreDatasets = Utils.GetCoreDatasets();
                }
                catch (Exception ex)
                {
                    DialogService.ReportWarning("Failed to get core datasets", ex);
                }
                BrowseFileFolderWindow chooseRemoteFolderDialog = new BrowseFileFolderWindow(new Dictionary<string, string> { { ".json", "Dataset" } },
                    BrowseFileFolderWindow.ItemsLocations.Server, BrowseFileFolderWindow.ItemsLocations.Server,
                    "dynamic/msgcenter/auto_tester/datasetdefs/", 0, -1, BrowseFileFolderWindow.BrowserMode.Read, "",
                    BrowseFileFolderWindow.ProcessMode.File, true, null, coreDatasets);
                // The browser window is closed first, then the downloaded definition is opened in
                // a new tab.
                chooseRemoteFolderDialog.ItemWasDownloaded += (s, arg) =>
                {
                    Window.GetWindow(chooseRemoteFolderDialog)?.Close();

                    string path = arg.Content;
                    string name = arg.Name;

                    // The folder part and the ".json" ending are stripped for the tab name:
                    // "XML/Orders.json" becomes "Orders".
                    if (name.Contains('/'))
                    {
                        name = name.Substring(name.LastIndexOf('/') + 1);
                    }
                    if (name.EndsWith(".json"))
                    {
                        name = name.Substring(0, name.LastIndexOf(".json"));
                    }
                    if (GlobalConfigs.toolbarInfo.CurrentRegionDialog != null)
                    {
                        // arg.Content is passed as the dataset path, and IsBoldName is passed
                        // through unchanged.
                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.openDefineDatasetTab(path, name, arg.IsBoldName);
                    }
                };
                // Unlike the save dialog, this browser can be resized, but not below 600 by 200.
                WindowOptions windowOptions = new WindowOptions()
                {
                    Title = "Open Dataset",
                    ResizeMode = ResizeMode.CanResize,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.5,
                    Height = 0.8,
                    MinWidth = 600,
                    MinHeight = 200
                };
                DialogService.ShowDialog(chooseRemoteFolderDialog, windowOptions);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to read datasets from region", ex);
            }

        }
        #endregion
    }
}
