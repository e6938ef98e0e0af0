/*
 * Hosts one region's workspace as a tabbed control. At construction it loads the region's swagger
 * and result tree, then opens run, designer and chooser tabs on request. Each editor is wrapped in
 * a TabItem whose header follows the editor's current name, and a run request from the editor
 * calls Run with a test name. Plans stored on the region are exported to a temporary folder and
 * opened like local folders; new-style suites are read from a region .cfg file as JSON. The
 * backend version in Configs decides which editors and columns are offered, and several paths read
 * or write shared state in GlobalConfigs.toolbarInfo; most open methods report errors through
 * DialogService instead of throwing.
 */
using SolmeNex.Core;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms;
using RegressionTool.Editors;
using RegressionTool.Editors.AdvancedTestSetEditor;
using RegressionTool.Editors.TestSuites;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Markup;
using System.ComponentModel;
using System.Threading;
using static RegressionTool.Utils;
using System.Windows.Documents;
using Newtonsoft.Json;
using LibGit2Sharp;
using System.Windows.Threading;
using System.Windows.Media;
using SolmeNex;
using RegressionTool.Editors.TestCaseTemplates;
using Microsoft.Win32;

namespace RegressionTool
{
    public partial class EMLRegressionRegionDialog : UserControl
    {
        #region fields
        Thread refreshTreeThread = null;
        /// <summary>
        /// Created with the control, so it is not null even when reading the swagger in the
        /// constructor fails.
        /// </summary>
        public Swagger Swagger { get; private set; } = new Swagger();
        private bool firstTreeLoad = true;
        private bool testPlanNameColumnFilterApply = false;
        private IEnumerable<string> testPlanNamesFilteredValues = null;
        /// <summary>
        /// Holds each available plan name once, in sorted order, for the plan-name column filter.
        /// </summary>
        private SortedSet<string> testPlanNamesAvailableValues = new SortedSet<string>();
        #endregion

        #region events
        public event EventHandler OnRequestMonitoring;
        #endregion

        #region properties
        /// <summary>
        /// Assigned in the constructor only after the result tree has been loaded.
        /// </summary>
        public EMLRegressionTool.RegionDetails Details { get; }

        /// <summary>
        /// Replaced wholesale by UpdateRegionCredentials; the open methods read the version checks
        /// from it.
        /// </summary>
        public Configs Configs { get; private set; }
        #endregion

        /// <summary>
        /// Builds the control for one region and wires global handlers; the steps run in the order
        /// of the code below.
        /// </summary>
        public EMLRegressionRegionDialog(Configs configs)
        {
            InitializeComponent();
            this.Configs = configs;
            // Gives the configs a back-reference to this dialog.
            this.Configs.regionWindow = this;
            // A failure to read the swagger is reported, and construction carries on to the tree
            // load with the default Swagger instance.
            try
            {
                Utils.ExecuteActionInBackground(() =>
                {
                    Swagger.ReadSwagger();
                }, "Loading region configurations...", "Initializing", "Cancel", useCancellation: true);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to read swagger from region", e);
            }
            LoadTreeWithResultsWithErrorNotifications();
            Details = new EMLRegressionTool.RegionDetails();
            int versionNumber;
            if (int.TryParse(this.Configs.backEndVersion.Split(new[] { '.' }).Last(), out versionNumber) && versionNumber >= 123)
            {
                GridViewResultTable.Columns.Add(new GridViewColumn() { Header = "Run Profile", CellTemplate = (DataTemplate)Resources["RunProfileCellTemplate"] });
            }
            // Each construction adds another handler to the global View_Changed event. The handler
            // prefers the selected tab of the current results viewer when that tab is an
            // IMultiComparisonResultsDialog, falls back to the current run dialog's selected tab,
            // and does nothing if neither qualifies.
            GlobalConfigs.toolbarInfo.View_Changed += () => (GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog?.TabControl.SelectedContent as IMultiComparisonResultsDialog ?? GlobalConfigs.toolbarInfo.CurrentRunDialog?.TabControl.SelectedContent as IMultiComparisonResultsDialog)?.ViewChanged();
            PreviewKeyDown += EMLRegressionRegionDialog_PreviewKeyDown;
        }

        private void EMLRegressionRegionDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Shift, so Ctrl+Shift+F5 does not toggle; marking the event
            // handled keeps F5 from reaching other handlers.
            if (e.Key == Key.F5 && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                GlobalConfigs.toolbarInfo.IsSupportReportDistribution = !GlobalConfigs.toolbarInfo.IsSupportReportDistribution;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the connection settings from Configs into the static session store, each keyed by
        /// sessionID, and activates that session only after all of them are written.
        /// </summary>
        public void UpdateCredentials()
        {
            SolmeNex.Core.ZenraRel.isUsingStarAuthorisation = this.Configs.isUsingStarAuthorization;
            SolmeNex.Core.ZenraRel.SetProtocol(this.Configs.protocol, this.Configs.sessionID);
            SolmeNex.Core.ZenraRel.SetHost(this.Configs.host, this.Configs.sessionID);
            SolmeNex.Core.ZenraRel.SetUser(this.Configs.username, this.Configs.sessionID);
            SolmeNex.Core.ZenraRel.SetPwd(this.Configs.password, this.Configs.sessionID);
            SolmeNex.Core.ZenraRel.SetCookies(this.Configs.cookies == null ? null : this.Configs.cookies, this.Configs.sessionID);
            SolmeNex.Core.ZenraRel.UseSQLBindsOnRegion = this.Configs.isUseSQLBinds;
            SolmeNex.Core.ZenraRel.ActivateSession(this.Configs.sessionID);
        }

        /// <summary>
        /// Only swaps the Configs reference; the static session settings stay as they were until
        /// UpdateCredentials is called, and regionWindow is not set on the new configs.
        /// </summary>
        public void UpdateRegionCredentials(Configs regionConfigs)
        {
            this.Configs = regionConfigs;
        }


        public void OpenRunTab(string testPlanName)
        {
            OpenRunTab(new TestNameWithType(testPlanName));
        }

        /// <summary>
        /// Only one run tab exists at a time: if any tab already holds a run dialog, that tab is
        /// selected and returned and the given test is ignored. Otherwise a new run dialog is
        /// created for the test, registered as the global current run dialog, and selected. Returns
        /// null after reporting a failure.
        /// </summary>
        public TabItem OpenRunTab(TestNameWithType test = null)
        {
            TabItem runTestPlanTab = null;
            try
            {
                foreach (TabItem tab in TabControl.Items)
                {
                    if (tab.Content is EMLRegressionRunDialog)
                    {
                        TabControl.SelectedItem = tab;
                        return tab;
                    }
                }
                EMLRegressionRunDialog regressionRunWindow = new EMLRegressionRunDialog(this.Configs, null, null, EMLRegressionRunDialog.RunType.NEW, test);
                runTestPlanTab = new TabItem
                {
                    Header = "Run",
                    Content = regressionRunWindow,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };
                TabControl.Items.Add(runTestPlanTab);
                GlobalConfigs.toolbarInfo.CurrentRunDialog = regressionRunWindow;
                TabControl.SelectedItem = runTestPlanTab;
                return runTestPlanTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open run tab", e);
                return null;
            }
        }

        /// <summary>
        /// Opens an empty suite designer of the given type; creation failures stop the method
        /// before any tab is added.
        /// </summary>
        public void OpenNewTestSuiteTab(TestSuiteTypeEnum testSuiteType = TestSuiteTypeEnum.TestSuite)
        {
            try
            {
                string tabHeader = "Test Suite Designer";

                TestSuiteEditor testSuiteEditor = null;

                try
                {
                    TestSuiteModel testSuiteModel = new TestSuiteModel(testSuiteType);
                    testSuiteEditor = new TestSuiteEditor(testSuiteModel);
                }
                catch (Exception e)
                {
                    // When the thrown exception wraps another, the inner one is reported so the
                    // message shows the underlying cause.
                    DialogService.ReportException("Failed to open a Test Suite designer", e.InnerException != null ? e.InnerException : e);
                    return;
                }

                testSuiteEditor.RunRequested += () =>
                {
                    // Runs whatever name the global current editor reports, which is not read from
                    // this editor instance.
                    Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
                };

                TabItem testSuiteEditorTab = new TabItem
                {
                    Header = tabHeader,
                    Content = testSuiteEditor,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };

                // With an empty current name the header is just "Test Suite Designer"; with
                // "Nightly" it becomes "Test Suite Designer - Nightly". The TestNameChanged
                // handler below keeps the header in sync after that.
                testSuiteEditorTab.Header = tabHeader + (string.IsNullOrEmpty(testSuiteEditor.CurrentName) ? "" : " - " + testSuiteEditor.CurrentName);
                testSuiteEditor.TestNameChanged += (newTestSuiteName) =>
                {
                    testSuiteEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestSuiteName) ? " - " + newTestSuiteName : "");
                };

                TabControl.Items.Add(testSuiteEditorTab);
                TabControl.SelectedItem = testSuiteEditorTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open test plan editor tab", e);
            }
        }

        /// <summary>
        /// Versions that support test suites get a TestSuiteEditor in plan mode; older ones get the
        /// legacy TestSetEditor. Both are used through IEditorWindow, so the wiring below is
        /// shared.
        /// </summary>
        public void OpenNewTestSetTab()
        {
            try
            {
                string tabHeader = "Test Plan Designer";
                IEditorWindow advancedTestSetEditor = null;

                if (Configs.IsVersionSupportingTestSuites())
                {
                    TestSuiteModel testSetModel = new TestSuiteModel(TestSuiteTypeEnum.TestPlan);
                    advancedTestSetEditor = new TestSuiteEditor(testSetModel);
                }
                else
                {
                    advancedTestSetEditor = new TestSetEditor();
                }

                advancedTestSetEditor.RunRequested += () =>
                {
                    Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
                };

                TabItem testSetEditorTab = new TabItem
                {
                    Header = tabHeader,
                    Content = advancedTestSetEditor,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };

                // The header stays plain until the editor raises TestNameChanged.
                testSetEditorTab.Header = tabHeader;
                advancedTestSetEditor.TestNameChanged += (newTestSetName) =>
                {
                    testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestSetName) ? " - " + newTestSetName : "");
                };

                TabControl.Items.Add(testSetEditorTab);
                TabControl.SelectedItem = testSetEditorTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open new test plan designer", e);
            }
        }

        /// <summary>
        /// Opens a plan folder that is already on disk. Unlike the other open methods it has no
        /// catch, so missing folders or definitions throw to the caller. isLocal is passed through
        /// to the editor so it knows whether the folder came from the region.
        /// </summary>
        public void OpenTestSetTab(string testSetFolderPath, bool isLocal = true)
        {
            // The extended-length prefix is added only to non-empty paths.
            if (!String.IsNullOrEmpty(testSetFolderPath))
                testSetFolderPath = Utils.AddExtendedLengthPathPrefix(testSetFolderPath);
            string tabHeader = "Test Plan Designer";
            TestSetEditor advancedTestSetEditor = null;
            SimpleTestSetEditor simpleTestSetEditor = null;
            // Utils.IsAdvancedTestPlan picks between the advanced editor, which reads a definition
            // .cfg, and the simple editor in the else branch.
            bool isLoadForAdvanstedTestSetEditor = Utils.IsAdvancedTestPlan(testSetFolderPath);
            if (isLoadForAdvanstedTestSetEditor)
            {
                DirectoryInfo testSetFolder = new DirectoryInfo(testSetFolderPath);
                DirectoryInfo testSetDefinitionFolder = new DirectoryInfo(System.IO.Path.Combine(testSetFolder.FullName, "definition"));
                if (!testSetDefinitionFolder.Exists)
                    throw new Exception("'definition' folder not found");
                FileInfo testSetDefinitionFile = null;
                // Takes the first file ending in ".cfg" in enumeration order; any other .cfg files
                // in the folder are ignored.
                foreach (FileInfo file in testSetDefinitionFolder.EnumerateFiles())
                {
                    if (file.Name.EndsWith(".cfg"))
                    {
                        testSetDefinitionFile = file;
                        break;
                    }
                }
                if (testSetDefinitionFile == null)
                    throw new Exception("Test plan definition file not found");
                Dictionary<string, string> testPlanDefinitions = new Dictionary<string, string>();
                List<string> testPlansNames = new List<string>();
                string curLine = null;
                // The definition file holds one JSON object per line, and each object names one
                // plan. The name list keeps file order for the selector, and the dictionary maps
                // each name to its raw line.
                using (var stream = new StreamReader(testSetDefinitionFile.FullName))
                {
                    while ((curLine = stream.ReadLine()) != null)
                    {
                        try
                        {
                            // A line that fails to parse or add is skipped silently by the empty
                            // catch. The return for a PERFORMANCE_EXTRACT plan sits inside the
                            // try, so it still ends the whole method and no tab is opened.
                            JObject testSetDefinition = JObject.Parse(curLine);
                            testPlansNames.Add((string)testSetDefinition["name"]);
                            testPlanDefinitions.Add((string)testSetDefinition["name"], curLine);
                            if (testSetDefinition["type"] != null)
                            {
                                string type = (string)testSetDefinition["type"];
                                if (type == "PERFORMANCE_EXTRACT")
                                {
                                    DialogService.ReportWarning("Opening of the selected test plan type is unsupported", "");
                                    return;
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                // The plan count picks the path: none throws, exactly one opens directly, and more
                // than one shows a selector popup.
                if (testPlansNames.Count == 0)
                    throw new Exception("Test plan definitions is not found in a file '" + testSetDefinitionFile.Name + "'");
                else if (testPlansNames.Count == 1)
                {
                    TabItem testSetEditorTab;
                    string curName;
                    Action<string> action;
                    advancedTestSetEditor = new TestSetEditor(testSetFolder, testPlansNames[0], testPlanDefinitions, testSetDefinitionFile.Name, isLocal);
                    if (Configs.IsVersionSupportingTestSuites())
                    {
                        // When suites are supported, the legacy editor is opened with editing
                        // turned off.
                        advancedTestSetEditor.IsEnabledMode = false;
                    }
                    testSetEditorTab = new TabItem
                    {
                        Header = tabHeader,
                        Content = advancedTestSetEditor,
                        HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                    };
                    curName = advancedTestSetEditor.CurrentName;
                    testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(curName) ? " - " + curName : "");
                    action = (name) => testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(name) ? " - " + name : "");
                    advancedTestSetEditor.TestNameChanged += action;
                    TabControl.Items.Add(testSetEditorTab);
                    TabControl.SelectedItem = testSetEditorTab;
                }
                else
                {
                    TestPlanSelector testPlanSelector = new TestPlanSelector(testPlansNames);
                    var sizeForm = new PopupShowConfig()
                    {
                        caption = "Select Test Plan",
                        content = testPlanSelector,
                        widthByParentPercent = 0.6, heightByParentPercent = 0.6,
                        isWithScroller = false
                    };
                    // Runs on each selection from the popup, with the loading icon shown while the
                    // editor is built. The finally block restores the icon even when construction
                    // throws.
                    Action<string> open = (s) =>
                    {
                        CanvasLib.ImageHelper.SetIcon(Constants.IMG_LOADING, CanvasLib.BuilderLibConstants.LOGO_SIZE);

                        try
                        {
                            // Reassigns the shared captured variable, so each selection replaces
                            // the editor that this closure sees.
                            advancedTestSetEditor = new TestSetEditor(testSetFolder, s, testPlanDefinitions, testSetDefinitionFile.Name, isLocal);
                        
                            TabItem testSetEditorTab = new TabItem
                            {
                                Header = tabHeader,
                                Content = advancedTestSetEditor,
                                HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                            };
                            if (Configs.IsVersionSupportingTestSuites())
                            {
                                advancedTestSetEditor.IsEnabledMode = false;
                            }

                            string curName = advancedTestSetEditor.CurrentName;

                            testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(curName) ? " - " + curName : "");
                            Action<string> name = (newTestSetName) => testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestSetName) ? " - " + newTestSetName : "");
                            advancedTestSetEditor.TestNameChanged += name;
                            // Copies the editor to a local so the run handler stays bound to this
                            // tab's editor even after a later selection reassigns
                            // advancedTestSetEditor.
                            TestSetEditor selectedEditor = advancedTestSetEditor;
                            selectedEditor.RunRequested += () => this.Run(
                                    selectedEditor.CurrentName
                                    );
                            TabControl.Items.Add(testSetEditorTab);
                            TabControl.SelectedItem = testSetEditorTab;
                        }
                        finally
                        {
                            CanvasLib.ImageHelper.ChangeIcon();
                        }
                    };
                    // The selector passes the chosen plan name as arg.TestPlanName.
                    testPlanSelector.ItemWasSelected += (sender, arg) => open(arg.TestPlanName);
                    // The popup stays open and asynchronous, so the method returns at once and
                    // tabs are added only when the user picks a plan.
                    PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, sizeForm);
                    return;
                    
                }
                // The selector branch attaches its run handler inside the selection callback and
                // returns before this point. When the editor is still null here, no run handler is attached.
                if (advancedTestSetEditor == null)
                {
                    return;
                }
                // Reached only from the single-plan branch, so the editor is not reassigned after
                // this point and the handler runs with its name.
                advancedTestSetEditor.RunRequested += () => this.Run(
                        advancedTestSetEditor.CurrentName
                        );
            }
            else
            {
                // The simple editor is opened live (the true argument) on the folder itself and
                // needs no definition file.
                simpleTestSetEditor = new SimpleTestSetEditor(new DirectoryInfo(testSetFolderPath), true, isLocal);

                TabItem testSetEditorTab = new TabItem
                {
                    Header = tabHeader,
                    Content = simpleTestSetEditor,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };

                string curName = simpleTestSetEditor.CurrentName;

                testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(curName) ? " - " + curName : "");
                Action<string> name = (newTestSetName) => testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestSetName) ? " - " + newTestSetName : "");
                simpleTestSetEditor.TestNameChanged += name;
                TabControl.Items.Add(testSetEditorTab);
                TabControl.SelectedItem = testSetEditorTab;

                // This run handler reads the global current editor's name instead of this
                // editor's.
                simpleTestSetEditor.RunRequested += () => this.Run(
                    GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName
                    );
            }
        }

        /// <summary>
        /// Takes the JSON text of a suite info file. The JSON must have "class" and "id"; otherwise
        /// the method throws, and the catch reports the error. Parse errors are reported the same
        /// way.
        /// </summary>
        public void OpenTestSuiteTab (string data)
        {
            try
            {
                JObject suiteDefinition = JObject.Parse(data);
                if (suiteDefinition["class"] != null && suiteDefinition["id"] != null)
                {
                    TabItem testSetEditorTab = new TabItem();
                    Action<string> name = null;
                    // The header reads "Test Plan Designer" when class equals the name of
                    // TestSuiteTypeEnum.TestPlan, and "Test Suite Designer" for any other class.
                    string tabHeader = "Test " + ((string)suiteDefinition["class"] == TestSuiteTypeEnum.TestPlan.ToString() ? "Plan" : "Suite" )+ " Designer";
                    TestSuiteModel testSuiteModel;
                    TestSuiteEditor testSuiteEditor;
                    string curName;

                    if (suiteDefinition["type"] != null)
                    {
                        string type = (string)suiteDefinition["type"];
                        if (type == "PERFORMANCE_EXTRACT")
                        {
                            DialogService.ReportWarning("Opening of the selected test plan type is unsupported", "");
                            return;
                        }
                        // mode is checked only when a type is present; the type variable is reused
                        // to hold the mode value.
                        if (suiteDefinition["mode"] != null)
                        {
                            type = (string)suiteDefinition["mode"];
                            if (type == "simple")
                            {
                                // folderPath is appended directly to "auto_tester" with no
                                // separator added. The folder is exported into the temp folder
                                // under a subfolder named by the suite id, so reopening the same
                                // id targets the same folder.
                                string path = "auto_tester" + (string)suiteDefinition["folderPath"];
                                string folderPath = GlobalConfigs.TempFolder + "\\" + (string)suiteDefinition["id"];
                                folderPath = Utils.AddExtendedLengthPathPrefix(folderPath); // works around long file name problem
                                Utils.ExportFolderFromRegion(path, folderPath);
                                // Opened as not live and not local, because the folder is a
                                // temporary copy of region content.
                                SimpleTestSetEditor simpleTestSetEditor = new SimpleTestSetEditor(new DirectoryInfo(folderPath), live: false, isLocal: false);
                                testSetEditorTab = new TabItem
                                {
                                    Header = tabHeader,
                                    Content = simpleTestSetEditor,
                                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                                };

                                curName = simpleTestSetEditor.CurrentName;

                                testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(curName) ? " - " + curName : "");
                                name = (newTestSetName) => testSetEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestSetName) ? " - " + newTestSetName : "");
                                simpleTestSetEditor.TestNameChanged += name;
                                TabControl.Items.Add(testSetEditorTab);
                                TabControl.SelectedItem = testSetEditorTab;

                                simpleTestSetEditor.RunRequested += () => this.Run(
                                                                                    GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName
                                                                ); 
                                // Returns so the simple-mode suite is not also opened in a
                                // TestSuiteEditor below.
                                return;
                            }
                        }
                    }

                    // Every other definition, including ones without type or mode, is built into a
                    // full suite model and editor.
                    testSuiteModel = new TestSuiteModel(suiteDefinition);
                    testSuiteEditor = new TestSuiteEditor(testSuiteModel);

                    TabItem testsSuitePlanEditor = new TabItem
                    {
                        Header = tabHeader,
                        Content = testSuiteEditor,
                        HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                    };

                    testSuiteEditor.RunRequested += () =>
                    {
                        Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
                    };

                    TabItem testSuitePlanEditor1 = testsSuitePlanEditor; 
                    curName = testSuiteEditor.CurrentName;
                    testSuitePlanEditor1.Header = tabHeader + (!string.IsNullOrEmpty(curName) ? " - " + curName : "");
                    name = (newTestSetName) => testSuitePlanEditor1.Header = tabHeader + (!string.IsNullOrEmpty(newTestSetName) ? " - " + newTestSetName : "");
                    testSuiteEditor.TestNameChanged += name;
                    TabControl.Items.Add(testSuitePlanEditor1);
                    TabControl.SelectedItem = testSuitePlanEditor1;
                }
                else
                {
                    throw new Exception("Test suite info file is not valid.");
                }
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open Test Plan", e);
            }

        }

        /// <summary>
        /// Maps each supported test case type to an editor and a header label.
        /// </summary>
        public void OpenNewTestCaseTab(TestCaseType TestCaseType)
        {
            try
            {

                string tabHeader = string.Empty;
                IEditorTestCaseWindow testCaseEditor = null;

                if(TestCaseType == TestCaseType.Templated)
                {
                    testCaseEditor = new Editors.TemplatedTestCase.TemplatedTestCaseEditor();
                    tabHeader = "Templated";
                }
                else if (TestCaseType == TestCaseType.Performance) 
                {
                    testCaseEditor = new Editors.PerformanceTestCase.PerformanceTestCaseEditor();
                    tabHeader = "Generic Performance";
                }
                else if (TestCaseType == TestCaseType.PerformanceMC)
                {
                    testCaseEditor = new Editors.PerformanceExtractEditor.PerformanceExtractTestCaseEditor();
                    tabHeader = "MC/MC2 Performance";
                }
                else if (TestCaseType == TestCaseType.PY_Template)
                {
                    testCaseEditor = new Editors.TestCaseTemplates.PythonTransform.PythonTransformTemplateView();
                    tabHeader = "Python Transform";
                }
                else if (TestCaseType == TestCaseType.EBSHoldings)
                {
                    testCaseEditor = new Editors.TestCaseTemplates.EBS_Holdings.EBSHoldingsTemplateView();
                    tabHeader = "EBS";
                }
                else if (TestCaseType == TestCaseType.JMSOutbound)
                {
                    testCaseEditor = new Editors.TestCaseTemplates.JMSTemplates.JMSOutboundTemplateView();
                    tabHeader = "JMS Outbound";
                }

                // An enum value not listed above leaves the editor null, so this subscription
                // throws and the catch below reports it.
                testCaseEditor.RunRequested += () =>
                {
                    // The version is read from the global current region dialog, not from this
                    // instance's Configs, so running a case is blocked when that dialog's backend
                    // does not support suites.
                    if (!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites())
                    {
                        DialogService.ReportWarning("Run of test case unsupported in RT version before 1.0.0.166", "");
                        return;
                    }

                    Run(GlobalConfigs.toolbarInfo.CurrentEditorDialog.CurrentName);
                };

                TabItem testCaseEditorTab = new TabItem
                {
                    Header = tabHeader,
                    Content = testCaseEditor,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };

                testCaseEditorTab.Header = tabHeader;
                testCaseEditor.TestNameChanged += (newTestCaseName) =>
                {
                    testCaseEditorTab.Header = tabHeader + (!string.IsNullOrEmpty(newTestCaseName) ? " - " + newTestCaseName : "");
                };

                TabControl.Items.Add(testCaseEditorTab);
                TabControl.SelectedItem = testCaseEditorTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open a test case designer", e);
            }
        }

        /// <summary>
        /// Reuses an open case chooser if one exists, so repeated calls never stack chooser tabs.
        /// Case choosers and plan choosers are told apart by TestType, so both can be open
        /// together.
        /// </summary>
        public void OpenTestCaseDialogTab()
        {
            try
            {
                foreach (TabItem tab in TabControl.Items)
                {
                    if (tab.Content is OpenTestCaseOrSuiteForm && (tab.Content as OpenTestCaseOrSuiteForm).TestType == TestType.TEST_CASE)
                    {
                        TabControl.SelectedItem = tab;
                        return;
                    }
                }
                bool isSupportSelectLegacyTestCase = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
                string tabHeader = "Choose Test Case";
                var cntScreen = new OpenTestCaseOrSuiteForm(isSupportSelectLegacyTestCase, TestType.TEST_CASE);
                if (!isSupportSelectLegacyTestCase)
                {
                    // Older backends put the chooser into its old-version mode.
                    cntScreen.SupportOfOldVersion = true;
                }
                TabItem TestCaseDialogTab = new TabItem
                {
                    Header = tabHeader,
                    Content = cntScreen,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };
                // Every selection, legacy or not, goes through the export-and-open path below,
                // with the legacy flag passed through.
                cntScreen.ItemWasSelected += (object s, OpenTestCaseOrSuiteForm.RoutedEventArgsForSelectItem arg) => OpenLegacyTestCaseFromRegion(arg.FullPath, arg.NameItem, arg.IsLegacy);

                TestCaseDialogTab.Header = tabHeader;

                TabControl.Items.Add(TestCaseDialogTab);
                TabControl.SelectedItem = TestCaseDialogTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open a test case designer", e);
            }
        }

        /// <summary>
        /// Exports the region folder into a local temp folder named after the item. It then reads
        /// the first .cfg in its definition folder as a single JSON object, unlike plan
        /// definitions, which have one object per line.
        /// </summary>
        private void OpenLegacyTestCaseFromRegion(string folderPath, string folderName, bool isLegacy)
        {
            try
            {
                string tmpFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\brilelin\\regression_tool\\tmp\\" + folderName;
                tmpFolder = Utils.AddExtendedLengthPathPrefix(tmpFolder);
                Utils.ExportFolderFromRegion(folderPath, tmpFolder);
                DirectoryInfo testSetDefinitionFolder = new DirectoryInfo(System.IO.Path.Combine(tmpFolder, "definition"));
                if (!testSetDefinitionFolder.Exists)
                    throw new Exception("'definition' folder not found");
                FileInfo testSetDefinitionFile = null;
                foreach (FileInfo file in testSetDefinitionFolder.EnumerateFiles())
                {
                    if (file.Name.EndsWith(".cfg"))
                    {
                        testSetDefinitionFile = file;
                        break;
                    }
                }
                if (testSetDefinitionFile == null)
                    throw new Exception("Test case definition file not found");

                JObject testCaseDefinition = JObject.Parse(System.IO.File.ReadAllText(testSetDefinitionFile.FullName));

                // Opens the case in the global current region dialog. The "auto_tester" length is
                // stripped from the region path, so "auto_tester/cases/a" becomes "/cases/a"; a
                // path shorter than that prefix makes Substring throw, and the catch reports it.
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestCase(null, testCaseDefinition, isLegacy, tmpFolder, true, folderPath.Substring("auto_tester".Length));
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open test case", e);
            }
        }

        /// <summary>
        /// Same reuse rule as the case chooser, but for TEST_SUITE choosers, and the selection is
        /// routed by the legacy flag.
        /// </summary>
        public void OpenTestSuiteDialogTab()
        {
            try
            {
                foreach (TabItem tab in TabControl.Items)
                {
                    if (tab.Content is OpenTestCaseOrSuiteForm && (tab.Content as OpenTestCaseOrSuiteForm).TestType == TestType.TEST_SUITE)
                    {
                        TabControl.SelectedItem = tab;
                        return;
                    }
                }
                bool isSupportSelectLegacyTestSuite = GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportingTestSuites();
                string tabHeader = "Choose Test Plan";
                var cntScreen = new OpenTestCaseOrSuiteForm(isSupportSelectLegacyTestSuite, TestType.TEST_SUITE);
                if (!isSupportSelectLegacyTestSuite)
                {
                    cntScreen.SupportOfOldVersion = true;
                }
                TabItem TestSuiteDialogTab = new TabItem
                {
                    Header = tabHeader,
                    Content = cntScreen,
                    HeaderTemplate = TabControl.FindResource("TabHeader") as DataTemplate,
                };
                cntScreen.ItemWasSelected += (object s, OpenTestCaseOrSuiteForm.RoutedEventArgsForSelectItem arg) =>
                {
                    // Legacy plans are exported folders and go through OpenTestSetTab; newer
                    // suites are loaded by name from the suite info folder.
                    if (arg.IsLegacy)
                    {
                        OpenTestPlanFromRegion(arg.FullPath, arg.NameItem); 
                    }
                    else
                    {
                        OpenTestSuiteFromRegion(arg.NameItem);
                    }
                };

                TestSuiteDialogTab.Header = tabHeader;

                TabControl.Items.Add(TestSuiteDialogTab);
                TabControl.SelectedItem = TestSuiteDialogTab;
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open test plan", e);
            }
        }

        /// <summary>
        /// Copies the region folder into the temp folder under folderName and opens it as a
        /// non-local plan. Any exception OpenTestSetTab throws is reported here.
        /// </summary>
        private void OpenTestPlanFromRegion(string folderPath, string folderName)
        {
            try
            {
                string tmpFolder = GlobalConfigs.TempFolder + "\\" + folderName;
                tmpFolder = Utils.AddExtendedLengthPathPrefix(tmpFolder);
                Utils.ExportFolderFromRegion(folderPath, tmpFolder);
                // Goes through the global current region dialog, so the tab opens there, which may
                // not be this instance.
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestSetTab(tmpFolder, false);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open test plan", e);
            }
        }

        public void OpenTestSuiteFromRegion(string name)
        {
            string data;
            try
            {
                // The suite name maps to a fixed region path; "Nightly" reads
                // "dynamic/msgcenter/auto_tester/testsuitesinfo/Nightly.cfg".
                string path = "dynamic/msgcenter/auto_tester/testsuitesinfo/" + name + ".cfg";

                data = Utils.ReadFileFromRegion(path, false);
                
                // The raw text is handed on as JSON; OpenTestSuiteTab reports its own parse and
                // validation failures, so this catch sees only read errors.
                GlobalConfigs.toolbarInfo.CurrentRegionDialog.OpenTestSuiteTab(data);
            }
            catch (Exception e)
            {
                DialogService.ReportException("Failed to open test plan", e);
            }
        }
    }
}
