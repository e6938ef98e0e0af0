/*
 * WPF control for the DIS test case editor. It creates a DISTestCaseEditorViewModel as its
 * DataContext and forwards its name, description, steps and UI events to it. When
 * readAvailableWorkflows is set, the workflow list loads on a background worker while a progress
 * dialog runs, and the two share the loadingCompleted flag; the second constructor then opens an
 * existing definition into the view model. Save requires at least one step and writes through the
 * view model. On regions that support test suites, it also writes an info file stamped by
 * BuildTestCaseInfo. IsValid checks only the name, and a key filter limits typed input to letters,
 * digits and a few editing keys.
 */
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegressionTool.Editors.DISTestCase
{
    public partial class DISTestCaseEditor : UserControl, IEditorTestCaseWindow
    {

        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        public string TestCaseDescriptionPrev {get;set;} = string.Empty;

        /// <summary>
        /// Reads come from the view model; assignments have no effect.
        /// </summary>
        public string TestCaseDescription { get { return viewModel?.TestCaseDescription; } set { return; } }

        private DISTestCaseEditorViewModel viewModel;

        /// <summary>
        /// Set to false before each workflow load and to true by the background worker when it
        /// ends, whether or not the load succeeded; the progress dialog callback returns it on each
        /// timer tick.
        /// </summary>
        private bool loadingCompleted = false;

        #region IEditorTestCaseWindow interface members

        public string Description { get { return viewModel?.TestCaseDescription; } }

        public bool IsLegacy { get { return _IsLegacy; } set { _IsLegacy = value; } }
        private bool _IsLegacy = false;

        /// <summary>
        /// Both constructors create viewModel before anything else, so this property uses it
        /// without the null check that Description has.
        /// </summary>
        public string CurrentName
        {
            get
            {
                return viewModel.TestCaseName;
            }
            set
            {
                viewModel.TestCaseName = value;
            }
        }

        public string TestCaseID { get; set; } = string.Empty;

        public List<WorkflowItem> ExportConfigurations { get; set; } = new List<WorkflowItem>();

        /// <summary>
        /// Starts true, so a newly created editor counts as changed.
        /// </summary>
        public bool Dirty { get; set; } = true;

        public bool IsExsistInRegion { get; set; } = false;

        public string PrevName { get; set; } = "";

        public string Category { get; set; } = TestCaseCategory.Functional.ToString();

        public ISourceControlLink SourceControlLink { get; set; }

        public IDataFilesStorageLink DataFilesStorageLink { get; set; }

        public JiraLink JiraLink { get; set; }

        public string LinkedJIRAIssueID { get; set; } = string.Empty;

        public string UserID { get; set; }

        public string DateModified { get; set; }

        public string SavePathInRegion { get; set; } = string.Empty;

        public string DefinitionFileName { get; set; } = string.Empty;
        #endregion

        public DISTestCaseEditor(bool readAvailableWorkflows = false)
        {
            InitializeComponent();
            viewModel = new DISTestCaseEditorViewModel();
            // The view model must be the DataContext before RefreshWorkflowsList runs, because the
            // loaded list is handed to it.
            DataContext = viewModel;
            if (readAvailableWorkflows)
            {
                RefreshWorkflowsList();
            }
        }

        public DISTestCaseEditor(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion = null, bool readAvailableWorkflows = false) :
            this(readAvailableWorkflows)
        {
            SavePathInRegion = savePathInRegion;
            try
            {
                // An open failure is reported and leaves the control constructed with the view
                // model's initial state.
                viewModel.OpenTestCase(testCaseDefinitionObject, testCaseFolder);
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to open test case", ex);
            }
        }

        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                // A test case with no steps is refused before anything is written.
                if (viewModel.Steps.Count == 0) { DialogService.ReportException("Test case can't be empty!", "", ""); return false; }

                // The long-path prefix is applied before the name is appended; e.g. with
                // addNamePart and a name of Login, the folder becomes the prefixed save folder
                // followed by \Login.
                saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);
                if (addNamePart)
                {
                    saveFolderPath = Path.Combine(saveFolderPath, viewModel.TestCaseName);
                }
                // Set before SaveTestCase so the value is already in the view model when it
                // writes.
                viewModel.FolderPathInRegionForTestCase = folderPathInRegion;
                viewModel.SaveTestCase(new DirectoryInfo(saveFolderPath));
                // As the templated editor does, the info file that publishing uploads on regions with test suites.
                if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
                    TestSuiteEditor.WriteInfoFile("testcaseinfo", CurrentName, BuildTestCaseInfo());
                return true;
            }
            catch (Exception ex)
            {
                // Any exception while writing, including while writing the info file, is reported
                // and turns into false.
                DialogService.ReportException("Failed to publish test case", ex);
                return false;
            }
        }

        /// <summary>
        /// Matches one or more ASCII letters, digits, underscores or hyphens and nothing else, so
        /// names with spaces or dots fail.
        /// </summary>
        private static Regex _NameAndDescRegex = new Regex("^[A-Za-z0-9_-]+$");

        public bool IsValid(bool showErrorMessage)
        {
            // An empty name yields a single message; otherwise the length and character checks
            // both run and their lines accumulate, so a 120-character name containing a space
            // reports both.
            var errorMessage = string.Empty;

            // validate name
            if (string.IsNullOrEmpty(CurrentName))
            {
                errorMessage = "Test case can't be empty";
            }
            else
            {
                if (CurrentName.Length > 100)
                {
                    errorMessage += "Test case name length can't be longer than 100 characters" + Environment.NewLine;
                }
                if (!_NameAndDescRegex.IsMatch(CurrentName))
                {
                    errorMessage += "Test case name contains forbidden characters. Allowed characters are: A-Z, a-z, 0-9, -, _" + Environment.NewLine;
                }
            }

            // Showing the dialog is optional, but the result is false whenever any message was
            // built.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                if (showErrorMessage)
                {
                    DialogService.ReportException("Failed to publish test case", errorMessage, "");
                }
                return false;
            }
            return true;
        }

        public void Run()
        {
            // Nothing runs here; with no subscriber the call does nothing.
            RunRequested?.Invoke();
        }

        public HashSet<string> GetRelevantFiles()
        {
            return null;
        }

        #region Refresh available workflows list
        /// <summary>
        /// Callback processing function for the progress dialog
        /// </summary>
        private bool LoadingRequestInfo(TaskDialogInterop.IActiveTaskDialog dialog, TaskDialogInterop.VistaTaskDialogNotificationArgs args, object callbackData)
        {
            // Called on each dialog timer tick; it keeps the marquee running and hands back the
            // flag that the worker sets when it finishes.
            dialog.SetProgressBarMarquee(true, 0);
            args.Notification = TaskDialogInterop.VistaTaskDialogNotification.TimerTick;
            return loadingCompleted;
        }

        public void RefreshWorkflowsList()
        {
            // Reset first so a true left by an earlier load is not seen by the new dialog.
            loadingCompleted = false;
            var td = new TaskDialogInterop.TaskDialogOptions
            {
                Title = "Loading",
                Content = "Loading list of available workflows...",
                CustomButtons = new[] { "&Cancel" },
                AllowDialogCancellation = false,
                ShowMarqueeProgressBar = true,
                EnableCallbackTimer = true,
                Callback = LoadingRequestInfo
            };

            var bw = new BackgroundWorker();

            DoWorkEventHandler dwHandler = null;
            dwHandler = (o, args) =>
            {
                // The handler detaches itself on its first run.
                bw.DoWork -= dwHandler;
                SolmeNex.DataExchange.WSWelriLorAnsw retVal = null;

                try
                {
                    retVal = SolmeNex.DataExchange.WSWelriLor.WSListFiles($"welrilor-2-0_workflows", @"EXPR#GetDirRoot() + 'dynamic\msgcenter\'").Result;

                    // A negative answer is thrown so it lands in the catch below with any other
                    // failure; the view model is then not given a new list.
                    if (retVal.isNegative)
                    {
                        throw new Exception(retVal.message);
                    }

                    // Each line loses everything from its last dot and duplicates are dropped;
                    // e.g. "a.xml\nb.json\na.txt" gives a and b, the empty entry is added, and
                    // sorting yields "", a, b. A name like x.y.z becomes x.y.
                    var availableWorkflows = new List<string>(retVal.message.Split('\n')).Select(item => item.Contains(".") ? item.Substring(0, item.LastIndexOf('.')) : item).Distinct().ToList();
                    if (!availableWorkflows.Contains(""))
                    {
                        availableWorkflows.Add("");
                    }
                    availableWorkflows.Sort();

                    // This code runs on the worker thread, so the list is passed to the bound view
                    // model through the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        viewModel.SetAvailableWorkflows(availableWorkflows);
                    });
                }
                catch (Exception) { }

                // Set after the catch, so the dialog callback sees completion on success and on
                // failure alike.
                loadingCompleted = true;
            };

            bw.DoWork += dwHandler;

            RunWorkerCompletedEventHandler bwCompletedHandler = null;
            // Detaches itself and disposes the worker when the work ends.
            bwCompletedHandler = (s, e) =>
            {
                bw.RunWorkerCompleted -= bwCompletedHandler;
                bw.Dispose();
            };
            try
            {
                bw.RunWorkerAsync();
            }
            catch (Exception)
            {
                // If the worker cannot be started, no dialog is shown and the workflow list is
                // left as it was.
                bw.Dispose();
                return;
            }
            var tdResult = DialogService.ShowMessage(td);
            // Once the dialog call returns, the worker is also detached and disposed here,
            // independently of the completion handler.
            bw.DoWork -= dwHandler;
            bw.Dispose();
        }
        #endregion

        #region Control events
        private void AddDataFiles(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is passed on as a TestCaseStep; any other kind of
            // context becomes null.
            var dataContext = (sender as Button).DataContext;
            viewModel.ShowDataFilesForm(dataContext as TestCaseStep);
        }

        private void AddNewRow(object sender, MouseEventArgs e)
        {
            viewModel.AddNewStep();
        }

        private void DeleteRow(object sender, MouseEventArgs e)
        {
            var dataContext = (sender as Image).DataContext;
            viewModel.DeleteStep(dataContext as TestCaseStep);
        }

        private void AddParameters(object sender, RoutedEventArgs e)
        {
            var dataContext = (sender as Button).DataContext;
            viewModel.AddParameters(dataContext as TestCaseStep);
        }

        private void ActionTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataContext = (sender as ComboBox).DataContext;
            // A step whose action type became compare must be last: Yes removes the steps after
            // it, No restores the previously selected type when there was one.
            if (viewModel.CompareActionTypeChecked(dataContext as TestCaseStep) && !viewModel.IsLastStep(dataContext as TestCaseStep))
            {
                string messageBoxText =
                    @"Compare must be a last step. Delete all steps after this?";
                string caption = "Warning!";
                MessageBoxResult result = MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                    viewModel.DeleteStepsAfterCompare();
                else if (e.RemovedItems.Count > 0)
                    (sender as ComboBox).SelectedItem = e.RemovedItems[0];
            }
        }   

        private void testCaseNameField_TextChanged(object sender, TextChangedEventArgs e)
        {
            TestNameChanged?.Invoke(viewModel.TestCaseName);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is swallowed unless it is a letter, a digit typed without Shift on the top
            // row or keypad, Back, Delete, Left, Right, OemMinus, Home or End; e.g. Shift+D1 is
            // blocked while Shift+A passes.
            e.Handled =
                (e.Key < Key.A || e.Key > Key.Z) &&
                (e.Key < Key.D0 || e.Key > Key.D9 || Keyboard.Modifiers == ModifierKeys.Shift) &&
                (e.Key < Key.NumPad0 || e.Key > Key.NumPad9 || Keyboard.Modifiers == ModifierKeys.Shift) &&
                e.Key != Key.Back &&
                e.Key != Key.Delete &&
                e.Key != Key.Left &&
                e.Key != Key.Right &&
                e.Key != Key.OemMinus &&
                e.Key != Key.Home &&
                e.Key != Key.End;
        }
        #endregion

        #region IEditorTestCaseWindow interface members
        public string BuildTestCaseDefinition()
        {
            // Serialises the view model's definition object to JSON text.
            return viewModel.BuildTestCaseDefinition().ToString();
        }

        /// <summary>The info file of the test case, stamped with the user and date as the templated editor's is.</summary>
        public string BuildTestCaseInfo()
        {
            // The new user and date are copied back onto this editor, so its properties match the
            // info string just built.
            var summary = new TestCaseSummary(this);
            summary.UpdateDateAndUser();
            UserID = summary.UserID;
            DateModified = summary.DateModified;
            return summary.GetTestCaseInfoString();
        }


        public List<WorkflowItem> GetWorkflowItems()
        {
            // Returns a new empty list on each call, without consulting ExportConfigurations.
            return new List<WorkflowItem>();
        }

        public void ConvertStaticDataFilesToDynamic()
        {
            throw new NotImplementedException();
        }

        public Dictionary<DataFile, bool> GetStaticDataFiles(bool getDuplicateFiles)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
