/*
 * Publishes the editor that is currently open to the region, opens editor tabs in this control,
 * and filters the results tree by test plan name. Publishing begins at one of the two public
 * PublishToRegion methods, chosen by whether the region version supports test suites. Those
 * methods either hand the editor to a helper that renames its region listing or publish it
 * directly through PublishFunc. Filtering shares two fields: testPlanNameColumnFilterApply records
 * whether a filter is active, and testPlanNamesFilteredValues holds the checked names.
 * ContextMenu_Opened fills the filter list from these fields, the OK handler stores the new
 * selection and calls ApplyFilter, and ClearFilter and UpdateColumnsIcons bring the rows and the
 * column header style back in line with the flag.
 */
using Aga.Controls.Tree;
using SolmeNex.DataExchange;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using RegressionTool.Components;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.View;
using RegressionTool.Components.Workbench;
using RegressionTool.Editors;
using RegressionTool.Editors.ADHOCComparisons;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static RegressionTool.TableWriter;

namespace RegressionTool
{
    using static RegressionTool.Utils;


    /// <summary>
    /// Interaction logic for EMLRegressionRegionDialog.xaml
    /// </summary>
    public partial class EMLRegressionRegionDialog : UserControl
    {
        /// <summary>
        /// Moves the region listing from the old name to the new one when the editor was renamed,
        /// then publishes to "\" + CurrentName through PublishFunc. Example: with PrevName "A" and
        /// CurrentName "B" on a test plan, testsuitesinfo/A.cfg becomes B.cfg, the save path
        /// becomes "\B", the failure name becomes "B" and isListingWasRenamed is passed as true.
        /// </summary>
        private bool PublishTestPlan(IEditorWindow editorWindow, ref HashSet<string> allRelevantFiles, bool forceCopyProfile)
        {
            bool isListingWasRenamed = false;
            // This default failure name is the file name of the existing region path, and it is
            // only kept when the item is unchanged and already in the region.
            string savePathNameWhenFailed = Path.GetFileName(editorWindow.SavePathInRegion);

            // The item is either renamed or not yet in the region, so its current name is the name
            // to report if publishing fails.
            if (editorWindow.PrevName != editorWindow.CurrentName || !editorWindow.IsExsistInRegion)
            {
                savePathNameWhenFailed = editorWindow.CurrentName;

                // An empty PrevName means a new item with no listing to move.
                if (!string.IsNullOrEmpty(editorWindow.PrevName) && editorWindow.PrevName != editorWindow.CurrentName)
                {
                    // Only test plans and simple test sets are renamed on the region, so only they
                    // set isListingWasRenamed.
                    if ((editorWindow is TestSuiteEditor && ((editorWindow as TestSuiteEditor).TestType == TestSuiteTypeEnum.TestPlan)) || editorWindow is SimpleTestSetEditor)
                    {
                        isListingWasRenamed = true;
                        // One route sends a batch of move records to the region. The other route
                        // renames the entries one by one through FileManager, using paths without
                        // the "dynamic/msgcenter" prefix.
                        if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsGetFoldersListing())
                        {
                            // The first argument is true for the .cfg record and false for the
                            // folder record that may follow.
                            var regionDirectoriesAndFilesToMove = new List<String[]>
                            {
                                getConfigRecordForFileSystemBatchFileOperation(true,
                                    "dynamic/msgcenter/auto_tester/testsuitesinfo/" + editorWindow.PrevName + ".cfg", "dynamic/msgcenter/auto_tester/testsuitesinfo/" + editorWindow.CurrentName + ".cfg", true)
                            };
                            // Add the simple test set subdirectory if editorWindow is a SimpleTestSetEditor
                            if (editorWindow is SimpleTestSetEditor)
                            {
                                regionDirectoriesAndFilesToMove.Add(getConfigRecordForFileSystemBatchFileOperation(false, "dynamic/msgcenter/auto_tester/" + editorWindow.PrevName, "dynamic/msgcenter/auto_tester/" + editorWindow.CurrentName, true));
                            }
                            // This route never returns false early, because the result of
                            // CopyListOfPathsInRegion is not examined here.
                            CopyListOfPathsInRegion(regionDirectoriesAndFilesToMove);
                        }
                        else
                        {
                            FileManager fileManager = new FileManager();
                            // A failed rename returns false before PublishFunc runs and before
                            // SavePathInRegion changes.
                            if (!fileManager.RenameFile("/auto_tester/testsuitesinfo/" + editorWindow.PrevName + ".cfg", "/auto_tester/testsuitesinfo/" + editorWindow.CurrentName + ".cfg"))
                            {
                                return false;
                            }

                            // The folder is renamed only after the .cfg rename has succeeded, so a
                            // failure at this point leaves the .cfg under its new name.
                            if (editorWindow is SimpleTestSetEditor && !fileManager.RenameFile("/auto_tester/" + editorWindow.PrevName + "/", "/auto_tester/" + editorWindow.CurrentName + "/"))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // The save path is set before publishing, whatever PublishFunc then returns.
            editorWindow.SavePathInRegion = "\\" + editorWindow.CurrentName;
            return PublishFunc(editorWindow, editorWindow.SavePathInRegion, savePathNameWhenFailed, isListingWasRenamed, allRelevantFiles, forceCopyProfile);
        }

        /// <summary>
        /// Publishes the current editor on region versions that support test suites and returns
        /// true only when the chosen publish path returns true. When throwExceptions is false,
        /// every exception becomes a dialog and the method returns false. allRelevantFiles starts
        /// out null and is handed on unchanged.
        /// </summary>
        public bool PublishToRegionInVersionSupportingTestSuites(string remoteFolderName = null, bool forceCopyProfile = false, bool throwExceptions = false, bool skipNameCheck = false)
        {
            bool versionSupportsTestSuites = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
            IEditorWindow editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog;
            HashSet<string> allRelevantFiles = null;

            try
            {
                // A missing editor becomes an exception so that the generic failure report below
                // handles it.
                if (editorWindow == null) { throw new NullReferenceException(); }

                if (!skipNameCheck)
                {
                    // Legacy test cases skip the name check. Other editors are checked when they
                    // are new (empty PrevName) or renamed, and a name already in use returns false
                    // without showing a dialog here.
                    if ((editorWindow as IEditorTestCaseWindow)?.IsLegacy != true
                        && (string.IsNullOrEmpty(editorWindow.PrevName) || editorWindow.PrevName != editorWindow.CurrentName))
                    {
                        var nameTaken = Utils.IsNameExists(editorWindow);
                        if (nameTaken) return false;
                    }
                }

                // A null folder means publishing under the editor's own name. A folder name
                // publishes a copy into that folder, which is how SaveAs uses this method.
                if (remoteFolderName == null)
                {
                    // Legacy test cases are published at their existing SavePathInRegion with no
                    // rename handling, and the success message is shown only on this path.
                    if (editorWindow is IEditorTestCaseWindow && (editorWindow as IEditorTestCaseWindow).IsLegacy)
                    {
                        bool performed = false;
                        if (PublishFunc(editorWindow, editorWindow.SavePathInRegion, editorWindow.CurrentName, false, allRelevantFiles, forceCopyProfile))
                        {
                            DialogService.ReportSuccess("Test case has been published", "");
                            performed = true;
                        }

                        return performed;
                    }
                    else if (editorWindow is IEditorTestCaseWindow)
                    {
                        return PublishTestCaseOrADHOC(editorWindow, ref allRelevantFiles, forceCopyProfile);
                    }
                    else
                    {
                        return PublishTestPlan(editorWindow, ref allRelevantFiles, forceCopyProfile);
                    }
                }
                else
                {
                    // A test case published into an explicit folder without an ID gets a new one.
                    // The info files are loaded first so that GetRandomId receives the IDs already
                    // in use, which matters after SaveAs has cleared the ID.
                    if (editorWindow is IEditorTestCaseWindow && string.IsNullOrEmpty((editorWindow as IEditorTestCaseWindow).TestCaseID))
                    {
                        LoadTestCasesInfoFiles();
                        var idSet = ReadTestCasesIdsList();
                        (editorWindow as IEditorTestCaseWindow).TestCaseID = GetRandomId(30, idSet);
                    }

                    // The folder name serves both as the path after the backslash and as the name
                    // to report if publishing fails.
                    return PublishFunc(editorWindow, "\\" + remoteFolderName, remoteFolderName, false, allRelevantFiles, forceCopyProfile);
                }
            }
            catch (WarningException w)
            {
                // WarningException comes from System.ComponentModel and is shown as a warning
                // rather than as an error.
                if (throwExceptions) throw w;

                DialogService.ReportWarning(w);
                return false;
            }
            catch (Exception e)
            {
                if (throwExceptions) throw e;

                // A cancellation shows only its own message, without the generic "Failed to
                // publish" text.
                if (e is OperationCanceledException)
                {
                    DialogService.ReportException(e.Message);
                }
                else
                {
                    DialogService.ReportException("Failed to publish to the region", e);
                }
                return false;
            }
        }

        /// <summary>
        /// Publishes on older region versions: there is no name check and no ID generation, and the
        /// legacy helpers handle the default folder. With throwExceptions set, non-warning
        /// exceptions are wrapped in a new Exception whose message carries the cause.
        /// </summary>
        public bool PublishToRegionInVersionUnsupportingTestSuites(string remoteFolderName = null, bool forceCopyProfile = false, bool throwExceptions = false)
        {
            IEditorWindow editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog;
            HashSet<string> allRelevantFiles = null;

            try
            {
                if (editorWindow == null) { throw new NullReferenceException(); }

                if (remoteFolderName == null)
                {
                    if (editorWindow is IEditorTestCaseWindow) { return PublishLegacyTestCase(editorWindow, allRelevantFiles, forceCopyProfile); }
                    return PublishLegacyTestSet(editorWindow, allRelevantFiles, forceCopyProfile);
                }
                else
                {
                    return PublishFunc(editorWindow, "\\" + remoteFolderName, remoteFolderName, false, allRelevantFiles, forceCopyProfile);
                }
            }
            catch (WarningException ex)
            {
                if (throwExceptions) { throw ex; }
                DialogService.ReportWarning(ex);
                return false;
            }
            catch (Exception ex)
            {
                // The original exception stays available as the inner exception of the wrapper.
                if (throwExceptions) { throw new Exception($"Failed to publish to the region. Reason: {ex.Message}", ex); }
                DialogService.ReportException("Failed to publish to the region", ex);
                return false;
            }
        }

        /// <summary>
        /// Publishes the current editor as a copy under a new name. Because PrevName keeps the old
        /// value, the name check in the publish method applies unless skipNameCheck is set. Editors
        /// that are neither test cases nor test suites return false without publishing.
        /// </summary>
        public bool SaveAs(string name, bool skipNameCheck)
        {
            IEditorWindow editorWindow = GlobalConfigs.toolbarInfo.CurrentEditorDialog;
            // PrevName is read before CurrentName is set and is written back afterwards, so it
            // holds its value from before SaveAs.
            var oldName = editorWindow.PrevName;
            editorWindow.CurrentName = name;

            if (editorWindow is IEditorTestCaseWindow)
            {
                // The copy drops its links, its ID and its run profiles. The empty ID then causes
                // a new ID to be generated during the publish.
                editorWindow.PrevName = oldName;
                (editorWindow as IEditorTestCaseWindow).JiraLink = null;
                (editorWindow as IEditorTestCaseWindow).SourceControlLink = null;
                (editorWindow as IEditorTestCaseWindow).DataFilesStorageLink = null;
                (editorWindow as IEditorTestCaseWindow).TestCaseID = null;
                // Run profiles are reset to an empty sequence rather than null.
                if (editorWindow is IRunnableWithOverrides) { (editorWindow as IRunnableWithOverrides).RunProfiles = Enumerable.Empty<RunProfileRecord>(); }

                // Validation runs before publishing; the result is the publish's own.
                bool published = false;
                // The && chain stops at an invalid editor or a background action that did not
                // complete. The lambda stores the publish result in published, and it passes
                // forceCopyProfile as true and throwExceptions as false, so any errors are
                // reported inside the publish.
                return GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid(true)
                    && ExecuteActionInBackground(() => { published = GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(name, true, false, skipNameCheck); },
                    "Publishing to region...", "Publish", "Cancel", null, false) && published;
            }
            else if (editorWindow is TestSuiteEditor)
            {
                (editorWindow as TestSuiteEditor).TestType = TestSuiteTypeEnum.TestPlan;
                (editorWindow as TestSuiteEditor).JiraLink = null;
                (TabControl.SelectedItem as TabItem).Header = "Test Plan Designer";

                bool published = false;
                // This follows the same validate, publish in the background and check result chain
                // as the test case branch.
                return GlobalConfigs.toolbarInfo.CurrentEditorDialog.IsValid(true)
                    && ExecuteActionInBackground(() => { published = GlobalConfigs.toolbarInfo.CurrentRegionDialog.PublishToRegionInVersionSupportingTestSuites(name, true, false, skipNameCheck); },
                    "Publishing to region...", "Publish", "Cancel", null, false) && published;
            }

            // Other editor types are not supported by SaveAs.
            return false;
        }


        /// <summary>
        /// Adds an Export Data tab built from this dialog's Configs and selects it.
        /// </summary>
        public void openExportDataTab()
        {
            var extractorDemand = new ExtractorDemandForm(Configs);
            var exportDataTab = new TabItem
            {
                Header = "Export Data",
                Content = extractorDemand,
                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
            };

            TabControl.Items.Add(exportDataTab);
            TabControl.SelectedItem = exportDataTab;
        }

        /// <summary>
        /// Opens an empty pattern-based test case editor when no definition is given; otherwise the
        /// editor is loaded from the definition, the folder and the region path.
        /// </summary>
        public void OpenDISTestCaseEditorTab(JObject testCaseDefinitionObject = null, DirectoryInfo testCaseFolder = null, bool tmp = false, string savePathInRegion = null)
        {
            string tabHeader = "Test Case by Patterns";

            DISTestCaseEditor testCaseGridDesigner = testCaseDefinitionObject == null ?
                new DISTestCaseEditor(true) : new DISTestCaseEditor(testCaseDefinitionObject, testCaseFolder, savePathInRegion, true);

            // Version support is checked when the run is requested, and the run uses the name of
            // whichever editor is current at that moment.
            testCaseGridDesigner.RunRequested += () =>
            {
                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites())
                {
                    DialogService.ReportWarning("Run of test case unsupported in RT version before 1.0.0.166", "");
                }
                else
                    Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
            };

            var testCaseGridDesignerTab = new TabItem
            {
                Header = tabHeader,
                Content = testCaseGridDesigner,
                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
            };

            // The header reads "Test Case by Patterns - <id>", or only "Test Case by Patterns"
            // when the ID is empty.
            testCaseGridDesigner.TestNameChanged += (string newTestCaseId) =>
            {
                testCaseGridDesignerTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestCaseId) ? " - " + newTestCaseId : "");
            };

            TabControl.Items.Add(testCaseGridDesignerTab);
            TabControl.SelectedItem = testCaseGridDesignerTab;
        }

        /// <summary>
        /// Opens a dataset editor tab titled "Dataset - New" when no name is given, then calls
        /// collapseTreeWithResult.
        /// </summary>
        public void openDefineDatasetTab(string datasetContent = null, string datasetName = null, bool isCore = false)
        {
            var defineDataset = new DefineDataset(datasetContent, datasetName, isCore);
            var defineDatasetTab = new TabItem
            {
                Header = "Dataset - " + (datasetName == null ? "New" : datasetName),
                Content = defineDataset,
                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
            };

            TabControl.Items.Add(defineDatasetTab);
            TabControl.SelectedItem = defineDatasetTab;
            collapseTreeWithResult();
        }
        /// <summary>
        /// Builds the dataset from raw data and its parsing settings. The header uses datasetName
        /// as it is, so a null name gives "Dataset - ".
        /// </summary>
        public void openDefineDatasetTab(string delimeter, string rowSeparator, string format, string rawdata, string datasetName, int countOfHeaderRows = 0,
            int countOfFooterRows = 0, int headerLinePosition = 0, string tagvalueSeparator = null)
        {
            var defineDataset = new DefineDataset(delimeter, rowSeparator, format, rawdata, datasetName, countOfHeaderRows, countOfFooterRows, headerLinePosition, tagvalueSeparator);
            var defineDatasetTab = new TabItem
            {

                Header = "Dataset - " + datasetName,
                Content = defineDataset,
                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
            };

            TabControl.Items.Add(defineDatasetTab);
            TabControl.SelectedItem = defineDatasetTab;
            collapseTreeWithResult();
        }

        /// <summary>
        /// Opens a matching definition tab titled "Matching - New" when no name is given, then
        /// calls collapseTreeWithResult.
        /// </summary>
        public void OpenMatchingDefinitionWindow(string matchingContent = null, string matchingName = null, bool IsCore = false)
        {
            var defineDataset = new MatchingDefinition(matchingContent, matchingName, IsCore);
            var defineDatasetTab = new TabItem
            {

                Header = "Matching - " + (matchingName == null ? "New" : matchingName),
                Content = defineDataset,
                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
            };

            TabControl.Items.Add(defineDatasetTab);
            TabControl.SelectedItem = defineDatasetTab;
            collapseTreeWithResult();
        }

        /// <summary>
        /// Creates an ADHOC comparison tab whose run request follows a different path on older
        /// region versions. Errors while building the tab and errors during a run are reported
        /// separately.
        /// </summary>
        public void OpenAdhocComparisonTab()
        {
            try
            {
                var comparisonDefinition = new ComparisonDefinitions();
                comparisonDefinition.RunRequested += () =>
                {
                    try
                    {
                        if (!Configs.IsVersionSupportingTestSuites())
                        {
                            // When CheckRunTab returns true, publishing is skipped. Otherwise the
                            // comparison is published under its name first, and a failed publish
                            // stops the run.
                            if (!CheckRunTab() && !PublishToRegionInVersionUnsupportingTestSuites(comparisonDefinition.CurrentName, false, false))
                                return;

                            OpenRunTab(comparisonDefinition.CurrentName);
                            if (GlobalConfigs.toolbarInfo.CurrentRunDialog != null)
                            {
                                // Without the file operations API, the region configuration is
                                // reread in the background before the run starts.
                                if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsFileOperationsAPI())
                                {
                                    Utils.ExecuteActionInBackground(() =>
                                    {
                                        GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.ReadRegionConfig();
                                    },
                                    "Reading region configurations...", "Loading", null, null, true);
                                }
                                // Starts a new run that treats the comparison as a legacy test
                                // plan.
                                GlobalConfigs.toolbarInfo.CurrentRunDialog.StartTesting(null, null, EMLRegressionRunDialog.RunType.NEW,
                                    new TestNameWithType(comparisonDefinition.CurrentName, TestType.LEGACY_TEST_PLAN));
                            }
                        }
                        else
                            Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
                    }
                    catch (WarningException w)
                    {
                        DialogService.ReportWarning(w);
                    }
                    catch (Exception ex)
                    {
                        DialogService.ReportException("Failed to run ADHOC test", ex);
                    }
                };

                var adhocComparisonTab = new TabItem
                {
                    Header = "ADHOC Comparison",
                    Content = comparisonDefinition,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };
                TabControl.Items.Add(adhocComparisonTab);
                TabControl.SelectedItem = adhocComparisonTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to create new ADHOC test case", e);
            }
        }

        /// <summary>
        /// A refresh starts only while refreshTreeThread is null.
        /// </summary>
        private void BtnRefreshTree_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (refreshTreeThread == null)
            {
                LoadTreeWithResultsWithErrorNotifications();
            }
        }

        /// <summary>
        /// Opens the button's own context menu under the button. Senders that are not buttons are
        /// ignored.
        /// </summary>
        private void ArrowImg_Click(object sender, RoutedEventArgs e)
        {
            Button arrowImgSender;

            if ((arrowImgSender = sender as Button) == null)
                return;

            var contextMenu = arrowImgSender.ContextMenu;

            contextMenu.PlacementTarget = arrowImgSender;
            contextMenu.IsOpen = true;
        }

        //Context Menu - For Filter
        private void ClearFilter_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        private void ColumnFilterDockPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is StackPanel stackPanel && !(stackPanel.DataContext is ColumnFilterModel))
            {
                // Each filter panel gets its own model once; ContextMenu_Opened (which can come
                // first) and the OK handler read that model back.
                stackPanel.DataContext = new ColumnFilterModel();
            }
        }

        /// <summary>"(Select All)" checks or unchecks every value the searched text shows.</summary>
        private void PART_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox selectAll = sender as CheckBox;
            // Only items matching the search text change, and hidden items keep their state. An
            // indeterminate check box counts as unchecked.
            foreach (ColumnFilterItem item in (selectAll.DataContext as ColumnFilterModel).FilterItems.Where(x => x.IsVisible))
                item.IsChecked = selectAll.IsChecked == true;
        }

        /// <summary>
        /// Finds the filter parts by name in the menu template and rebuilds the list each time the
        /// menu opens. Example: with available names [A, B, C], an active filter and checked set
        /// {A, C}, the list becomes A (checked, 0), B (unchecked, -1), C (checked, 1). With no
        /// active filter, every name is checked with -1.
        /// </summary>
        public void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = sender as ContextMenu;
            StackPanel contextMenuStackPanel = contextMenu.Template.FindName("ColumnFilter_StackPanel", contextMenu) as StackPanel;
            if (contextMenuStackPanel == null)
                return;

            ListBox listBox = contextMenu.Template.FindName("PART_FilterByTestPlanName", contextMenu) as ListBox;
            CheckBox selectAllCheckBox = contextMenu.Template.FindName("PART_SelectAll", contextMenu) as CheckBox;

            // The panel's model, made here when the menu opens before the panel has loaded, is
            // cleared and refilled every time the menu opens.
            ColumnFilterDockPanel_Loaded(contextMenuStackPanel, e);
            ColumnFilterModel columnFilterModel = contextMenuStackPanel.DataContext as ColumnFilterModel;
            columnFilterModel.SearchedText = string.Empty;
            columnFilterModel.ClearItems();

            if (testPlanNameColumnFilterApply)
            {
                int i = 0;
                foreach (string testPlanName in testPlanNamesAvailableValues)
                {
                    bool checkedValue = testPlanNamesFilteredValues.Contains(testPlanName);
                    columnFilterModel.AddFilterItem(testPlanName, checkedValue, false, checkedValue ? i++ : -1);
                }
            }
            else
            {
                foreach (string testPlanName in testPlanNamesAvailableValues)
                {
                    columnFilterModel.AddFilterItem(testPlanName, true, false, -1);
                }
            }
            // "(Select All)" starts checked only when every value is checked.
            selectAllCheckBox.IsChecked = columnFilterModel.IsAllValuesChecked();
        }

        /// <summary>
        /// The button's Tag holds its context menu. The menu is closed first, then the checked
        /// values become the stored selection and are applied.
        /// </summary>
        public void PART_OkButton_main_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ContextMenu contextMenu = button?.Tag as ContextMenu;

            if (contextMenu == null)
                return;

            contextMenu.IsOpen = false;

            FrameworkElement stackPanel = contextMenu.Template.FindName("ColumnFilter_StackPanel", contextMenu) as FrameworkElement;
            ColumnFilterModel model = stackPanel.DataContext as ColumnFilterModel;
            testPlanNamesFilteredValues = model.GetCheckedValues();
            ApplyFilter(model);
        }

        /// <summary>
        /// When a filter is already active and all values are checked, the filter is cleared.
        /// Otherwise each top-level row is shown only if one of its children has a selected test
        /// plan name, and the children of shown rows are set one by one. Example: with children P1
        /// and P2 and selection {P2}, the row is shown, P1 is collapsed and P2 is visible. The
        /// children of hidden rows are left as they were.
        /// </summary>
        public void ApplyFilter(ColumnFilterModel model)
        {
            var nodes = (resultsTable.Model as ResultTreeRow).ChildRows;

            if (testPlanNameColumnFilterApply)
            {
                if (model.IsAllValuesChecked())
                {
                    ClearFilter();
                }
                else
                {
                    foreach (ResultTreeRow row in nodes)
                    {
                        var childRows = row.ChildRows;
                        var filteredChildRows = childRows.Where(x => testPlanNamesFilteredValues.Any(y => y.Equals(x.TestPlanName)));
                        if (filteredChildRows.Count() == 0)
                        {
                            row.RecordVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            row.RecordVisibility = Visibility.Visible;
                            setChildsRowVisibility(testPlanNamesFilteredValues, row.ChildRows);
                        }
                    }
                    expandNodes();
                }
            }
            else
            {
                // With no active filter, the first-time path decides whether a filter is needed at
                // all.
                applyFilterForFirstTime();
            }
        }

        /// <summary>
        /// Collects the test plan names of the visible top-level rows. If every one of those names
        /// is selected, the method returns and the filter stays inactive. Otherwise it marks the
        /// header, sets the active flag and collapses every child whose name is not selected. It
        /// only collapses rows and never makes one visible.
        /// </summary>
        private void applyFilterForFirstTime()
        {
            var nodes = (resultsTable.Model as ResultTreeRow).ChildRows;

            var allTestPlanNamesValues = new SortedSet<string>();
            foreach (ResultTreeRow testCaseNode in nodes)
            {
                if (testCaseNode.RecordVisibility == Visibility.Visible)
                {
                    allTestPlanNamesValues.Add(testCaseNode.TestPlanName);
                }
            }

            bool isAllValuesChecked = allTestPlanNamesValues.All(x => testPlanNamesFilteredValues.Any(y => y.Equals(x)));
            if (isAllValuesChecked)
                return;

            PreparationForFiltering(FilterType.AcrossDataset, "Test Plan Name");
            testPlanNameColumnFilterApply = true;

            foreach (ResultTreeRow row in nodes)
            {
                var childRows = row.ChildRows;
                var filteredChildRows = childRows.Where(x => !testPlanNamesFilteredValues.Contains(x.TestPlanName));

                // A row is hidden when none of its children is selected. Example: with selection
                // {P1}, a row whose only child is P2 is collapsed along with P2, while a row with
                // P1 and P2 stays and loses only P2.
                if (filteredChildRows.Count() == childRows.Count)
                {
                    row.RecordVisibility = Visibility.Collapsed;
                }

                if (filteredChildRows.Count() == 0)
                    continue;

                setChildsRowVisibility(filteredChildRows, Visibility.Collapsed);
            }
            expandNodes();
        }

        /// <summary>
        /// Walks the flattened Items list and expands a top-level node when its row's
        /// RecordVisibility equals this control's Visibility. While the control is visible, shown
        /// rows expand and hidden rows fold.
        /// </summary>
        private void expandNodes()
        {
            for (int i = 0; i < resultsTable.Items.Count; i++)
            {
                TreeNode currentRow = resultsTable.Items[i] as TreeNode;
                if (currentRow.Level == 0)
                {
                    currentRow.IsExpanded = ((currentRow.Tag as ResultTreeRow).RecordVisibility == this.Visibility);
                }
            }
        }

        /// <summary>
        /// Gives every row in the sequence the same visibility.
        /// </summary>
        private void setChildsRowVisibility(IEnumerable<ResultTreeRow> childsRows, Visibility visible)
        {
            foreach (ResultTreeRow childRow in childsRows)
            {
                childRow.RecordVisibility = visible;
            }
        }

        /// <summary>
        /// Decides visibility per child: a child is visible when its test plan name is in
        /// checkedValues.
        /// </summary>
        private void setChildsRowVisibility(IEnumerable<string> checkedValues, IEnumerable<ResultTreeRow> childsRows)
        {
            foreach (ResultTreeRow childRow in childsRows)
            {
                childRow.RecordVisibility = checkedValues.Contains(childRow.TestPlanName) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marks the column whose header text equals columnName, and does nothing when no column
        /// matches.
        /// </summary>
        public void PreparationForFiltering(FilterType filterType, string columnName)
        {
            GridViewColumn columnToReplaceIcon = GridViewResultTable.Columns.Where(x => x.Header != null && x.Header.ToString().Equals(columnName)).FirstOrDefault();

            if (columnToReplaceIcon != null)
            {
                SetFilterIconToHeaderColumn(filterType, columnToReplaceIcon);
            }
        }

        /// <summary>
        /// Does nothing without an active filter. Otherwise it shows every row and child again,
        /// expands only the first item if it is top-level, folds the other top-level nodes and
        /// restores the header styles.
        /// </summary>
        public void ClearFilter()
        {
            if (!testPlanNameColumnFilterApply)
                return;

            var nodes = (resultsTable.Model as ResultTreeRow).ChildRows;

            testPlanNameColumnFilterApply = false;
            foreach (ResultTreeRow row in nodes)
            {
                row.RecordVisibility = Visibility.Visible;
                setChildsRowVisibility(row.ChildRows, Visibility.Visible);
            }
            for (int i = 0; i < resultsTable.Items.Count; i++)
            {
                TreeNode currentRow = resultsTable.Items[i] as TreeNode;
                if (currentRow.Level == 0 && i == 0)
                {
                    currentRow.IsExpanded = true;
                }
                else if (currentRow.Level == 0)
                {
                    currentRow.IsExpanded = false;
                }
            }
            UpdateColumnsIcons();
        }

        /// <summary>
        /// A null column resets every header to the normal style. None resets only the given
        /// column, AcrossDataset gives that column the filter style, and any other FilterType
        /// changes nothing.
        /// </summary>
        public void SetFilterIconToHeaderColumn(FilterType filter, GridViewColumn column)
        {
            Style style = new Style();
            if (column == null)
            {
                foreach (GridViewColumn col in GridViewResultTable.Columns)
                {
                    style = (Style)this.Resources["tvColumnHeaderStyle"];
                    col.HeaderContainerStyle = style;
                }
                return;
            }
            if (filter == FilterType.None)
            {
                foreach (GridViewColumn col in GridViewResultTable.Columns)
                {
                    if (col == column)
                    {
                        style = (Style)this.Resources["tvColumnHeaderStyle"];
                        col.HeaderContainerStyle = style;
                    }
                }
            }
            else if (filter == FilterType.AcrossDataset)
            {
                foreach (GridViewColumn col in GridViewResultTable.Columns)
                {
                    if (col == column)
                    {
                        col.HeaderContainerStyle = (Style)this.Resources["tvColumnHeaderStyleFilter"];
                    }
                }
            }
        }

        /// <summary>
        /// Styles only the first column whose header text matches, and changes nothing when no
        /// column matches.
        /// </summary>
        public void SetFilterIconToHeaderColumn(FilterType filter, string columnName)
        {
            foreach (GridViewColumn col in GridViewResultTable.Columns)
            {
                if (col.Header.ToString().Equals(columnName))
                {
                    SetFilterIconToHeaderColumn(filter, col);
                    break;
                }
            }
        }

        /// <summary>
        /// An active filter marks "Test Plan Name" without resetting the other columns. When no
        /// filter is active, every column returns to the normal style.
        /// </summary>
        public void UpdateColumnsIcons()
        {
            if (testPlanNameColumnFilterApply)
            {
                SetFilterIconToHeaderColumn(FilterType.AcrossDataset, "Test Plan Name");
            }
            else
            {
                foreach (GridViewColumn col in GridViewResultTable.Columns)
                {
                    SetFilterIconToHeaderColumn(FilterType.None, col);
                }
            }
        }

        /// <summary>
        /// Copies the selected row as one tab-separated line: test plan name, status, duration,
        /// start time, user, correlation id and profile file name. Nodes whose Tag is not a
        /// ResultTreeRow copy nothing.
        /// </summary>
        private void CtrlCCopyCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            var item = resultsTable.SelectedItem;
            if (item != null)
            {
                var node = item as TreeNode;
                var row = node.Tag as ResultTreeRow;
                if (row != null)

                    Clipboard.SetText(row.TestPlanName + '\t' + row.Status + '\t' + row.Duration + '\t' + row.StartTime + '\t' + row.User + '\t' + row.CorrId + '\t' + row.ProfileFileName);

            }
        }
        private void CtrlCCopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying is always enabled, and the executed handler ignores the case where nothing
            // is selected.
            e.CanExecute = true;
        }

        /// <summary>
        /// Reads the profile of the clicked row in the background and opens it in the overrides
        /// dialog at half the owner's width and height. With the file operations API, the bytes are
        /// looked up by ProfileFilePath in the returned map; otherwise the region text is encoded
        /// to UTF-8 and decoded again below.
        /// </summary>
        private void Hyperlink_Click_RunProfile(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Documents.Hyperlink senderHyperlink))
                return;

            var row = senderHyperlink.Tag as ResultTreeRow;
            try
            {
                byte[] content = null;
                ExecuteActionInBackground(() =>
                {
                    content = Configs.IsVersionSupportsFileOperationsAPI() ?
                    Utils.GetFilesForRunByList(row.CorrId, new HashSet<string>() { row.ProfileFilePath }, true, out var resultFolder, out var systemLogDirectory, out var hostSAId)[row.ProfileFilePath]
                    : Encoding.UTF8.GetBytes(ReadFileFromRegion(row.ProfileFilePath));
                }, "Reading profile...", "Loading", null, null, true);

                // If the background read leaves content null, GetString throws and the catch below
                // reports the failure.
                string str = Encoding.UTF8.GetString(content);

                RunProfile runProfile = new RunProfile(str, true);

                RunWithOverridesDialog runProfileWindow = new RunWithOverridesDialog(runProfile);
                WindowOptions windowOptions = new WindowOptions()
                {
                    Title = "Run with Overrides Dialog",
                    SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                    Width = 0.5,
                    Height = 0.5
                };

                DialogService.ShowDialog(runProfileWindow, windowOptions);
            }
            catch (Exception exception)
            {
                DialogService.ReportException("Failed to open 'Run with Overrides' Dialog", exception);
            }
        }

        /// <summary>
        /// The button's Tag holds the menu to close. A button without such a Tag does nothing.
        /// </summary>
        private void PART_ColumnContextMenu_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as Button).Tag is ContextMenu contextMenu))
                return;

            contextMenu.IsOpen = false;
        }

    }
}
