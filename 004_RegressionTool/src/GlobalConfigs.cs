using SolmeNex.Core;
using RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace RegressionTool
{
    public static class GlobalConfigs
    {
        /// <summary>
        /// All of these paths are suffixes that are appended to LocalApplicationData, which is why
        /// each starts with a backslash.
        /// </summary>
        public const string TOOL_DATA_FOLDER = @"\eis\regression_tool";
        public const string CONFIG_FILE_NAME = "config.conf";
        public const string FOLDERS_CACHE_NAME = "cached_folders.dat";
        public const string DOWNLOAD_FOLDER = @"\eis\regression_tool\downloaded_results";
        public const string RESULTS_FOLDER = @"\eis\regression_tool\results";
        public const string TEMP_FOLDER = @"\eis\regression_tool\tmp";

        // Remote folder definitions used by software
        public const string DISTRIBUTION_DEFINITIONS = "distributiondefs";
        public const string TEST_DEFINITIONS_FILE_PREFIX = "test_definition";
        public const string TESTSET_ROOT_FOLDER = "testsets";
        public const string REMOTE_PROFILES_FOLDER_NAME = "profiles";
        public const string REMOTE_DATASET_FOLDER_NAME = "dataset";
        public const string REMOTE_BASELINE_FOLDER_NAME = "baseline";
        public const string REMOTE_DEFINITION_FOLDER_NAME = "definition";
        public const string BASELINES_AND_LNG_CONFIG = "baselines_and_lng.cfg";

        // Tool configuration
        public const string CURRENT_VERSION = "1.0.23.190";
        public const string BACK_END_WORKFLOW_NAME = "welrilor_regression_workflow";

        // Results file names
        public const string ITOO_COMPARISON_RESULTS_NAME = "I-to-O_results.xml";
        public const string ECTB_NAME = "ectb.xml";
        public const string ECTP_NAME = "ectp.xml";
        public const string SUMMARY_NAME = "testplan-results-summary.json";
        public const string PROGRESS_STATUSES_FILE_NAME = "progress_statuses.xml";
        public const string LOG_FILE_NAME = "run-log.log";

        // Component names
        public const string ART_BACK_END_COMPONENT_NAME = "ART-BACKEND";
        public const string ART_JMETER_COMPONENT_NAME = "ART-JMETER";

        /// <summary>
        /// 20971520 bytes = 20 × 1024 × 1024, that is, 20 MiB.
        /// </summary>
        public const long MAX_FILE_SIZE_FOR_FULL_RESULTS = 20971520L; // in bytes.

        /// <summary>
        /// The folder which results will be saved into, after test selection by tool user.
        /// </summary>
        public static string ToolDataFolder
        {
            // Built again on every read, not cached.
            get { return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + TOOL_DATA_FOLDER); }
        }

        /// <summary>
        /// The folder which results will be downloaded into, after remote run invokation.
        /// </summary>
        public static string DownloadFolder
        {
            get { return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DOWNLOAD_FOLDER); }
        }

        /// <summary>
        /// The folder which results will be saved into, after remote run results retrieval.
        /// </summary>
        public static string ResultsFolder
        {
            get { return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + RESULTS_FOLDER); }
        }

        /// <summary>
        /// The folder with temporary files.
        /// </summary>
        public static string TempFolder
        {
            get { return (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + TEMP_FOLDER); }
        }

        /// <summary>
        /// During a data files generation phase this path will save the generated MSG files.
        /// </summary>
        public const string GENERATED_DATA_FILES = @"\generated_data_files";

        public static string GeneratedDataFilesFolder
        {
            get { return (TempFolder + GENERATED_DATA_FILES); }
        }

        public static string TempWorkflowsFolder
        {
            // Some temp folder paths end with a trailing backslash and others do not, so callers
            // must not add a separator of their own without checking which form they have.
            get { return (TempFolder + @"\workflows\"); }
        }

        public static string TempDistributionDefsFolder
        {
            get { return (TempFolder + @"\distributiondefs"); }
        }

        public static string TempTestCaseInfoFolder
        {
            get { return (TempFolder + @"\testcaseinfo\"); }
        }

        public static string TempTestSuitesInfoFolder
        {
            get { return (TempFolder + @"\testsuitesinfo\"); }
        }

        public static string TempTestCaseDefinitionsFolder
        {
            get { return (TempFolder + @"\testcasedefs\"); }
        }

        public static string TempExportFolder
        {
            get
            {
                return TempFolder + @"\estar\";
            }
        }

        public static string TempCompareReleasesFolder
        {
            get { return TempFolder + @"\CompareReleases"; }
        }

        public static string TempCompareReleasesLeftFolder
        {
            get { return TempCompareReleasesFolder + "\\Left"; }
        }

        public static string TempCompareReleasesRightFolder
        {
            get { return TempCompareReleasesFolder + "\\Right"; }
        }

        // Holds the server's local current file system regression tool EML definitions path for all plateforms.
        public const string CORE_MATCHINGS_FILE = @"/auto_tester/cfg/core_files.json";

        public static RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation.RepositoryManager RepositoryManager;

        /// <summary>
        /// All timing values in this group are milliseconds unless noted. For example, 180_000 ms
        /// is 3 minutes and 1200_000 ms is 20 minutes.
        /// </summary>
        public const int checkForStatesUnitWaitTimeDefault = 15_000; // When checking for cycle state: wait between every attempt in milliseconds.
        public const int saveRetrieveFileUnitWaitTimeDefault = 10_000; // When saving / retrieving test input files: wait between attempts in milliseconds.
        public const int maxTimeToGetStatesDefault = 180_000; // Max time for state updates by server (e.g. get state requests) in milliseconds.
        public const int maxInactivityWaitingTimeDefault = 1200_000; // Max time for server inactivity between connections in milliseconds.
        public const int saveRetrieveFileRetriesDefault = 5; // Amount of retries allowed when saving file to workspace / retrieve local file from server. 
        public const int listFilesRetriesDefault = 10; // Amount of retries allowed when getting remote folder contents.
        /// <summary>
        /// 15_000 ms is 15 seconds.
        /// </summary>
        public const int WAIT_BEFORE_RERUN_TIME = 15_000; // Wait some time before checking for status if it was requested by the user
                                                         // so the server will have time to change the cycle state to 'RUNNING' and avoid recursion loop on the same state
        public const int comparisonResultCheckoutExpirationTimeDefault = 600; // in seconds.
        public const int comparisonResultCheckoutExpireConfirmationTimeDefault = 60; // in seconds.

        /// <summary>
        /// The upper bound on cachedFolders. The oldest entry is dropped once the list is full.
        /// </summary>
        public const int MAX_FOLDERS_TO_CACHE = 20; // How many recent opened folders (in open / save as etc..) will be cached to easier navigation.

        public const int MINIMUM_ART_JMETER_REVISION_SUPPORTING_PARAMETERS_OVERRIDES = 22; // The first version of JMeter that supported parameter overriding

        /// <summary>
        /// Shared toolbar state bound by the UI. Each setter raises change notification so that
        /// bound buttons refresh.
        /// </summary>
        public class ToolbarInfo : RegressionTool.Components.Helpers.NotifyPropertyChangedHelper
        {
            public Action View_Changed;
            private EMLRegressionRunDialog _CurrentRunDialog;
            private bool isViewerControlEnabled = false;
            private bool isRegionalControlEnabled = true;
            private bool isMainEnabled = true;
            private bool isStartCycleEnabled = true;
            private bool isStopCycleEnabled = false;
            private bool isOpenMonitoringEnabled = false;
            private bool isPublishEnabled = false;
            private bool _IsSupportsTestSuites = false;
            private bool _IsSupportsLiveWorksheet = false;
            private bool _IsMismatchesOnly = false;
            private bool _IsFull = true;
            private bool _IsExportToExcelEnabled = false;
            private bool _IsExportAndImportBtnEnabled = false;
            private bool _IsCommentsLibraryEnabled = false;
            private bool _IsClearAllFiltersEnabled = false;
            private bool _IsLiveWorksheetEnabled = false;
            private bool isSaveAsEnabled = false;
            private bool isPublishLocallyEnabled = true;
            private bool _IsMatchingEnabled = true;
            private bool _IsSaveMatchingEnabled = true;
            private bool _IsDatasetEnabled = true;
            private bool _IsSaveDatasetEnabled = true;
            private bool _IsRunWithOverridesEnabled = false;
            private bool _IsSupportReportDistribution = false;
            private string _ExportToolTip = "Export";
            private int _SelectedToolbarTabIndex = 0;
            private EMLRegressionRegionDialog _CurrentRegionDialog = null;

            /// <summary>
            /// The current EMLRegressionResultsViewer dialog, who the user is handling at the moment.
            /// </summary>
            public EMLRegressionResultsViewer CurrentResultsViewerDialog { get; set; } = null;

            /// <summary>
            /// The current OpenTestCaseOrSuiteForm dialog, who the user is handling at the moment.
            /// </summary>
            public RegressionTool.Components.Forms.OpenTestCaseOrSuiteForm CurrentOpenTestCaseOrSuiteDialog { get; set; } = null;

            /// <summary>
            /// The region details of the current EMLRegressionRegionDialog dialog.
            /// </summary>
            public RegressionTool.EMLRegressionTool.RegionDetails Details { get; private set; }

            /// <summary>
            /// The RegionDialog we are currently using
            /// </summary>
            public EMLRegressionRegionDialog CurrentRegionDialog
            {
                // Setting the dialog also copies its Swagger and Details, and both become null
                // when it is set to null. Those two properties have only private setters, so this
                // is the only way to change them.
                get { return _CurrentRegionDialog; }
                set 
                { 
                    _CurrentRegionDialog = value;
                    Swagger = _CurrentRegionDialog?.Swagger;
                    Details = _CurrentRegionDialog?.Details;
                }
            }

            /// <summary>
            /// The current EMLRegressionRunDialog dialog, who the user is handling at the moment.
            /// </summary>
            public EMLRegressionRunDialog CurrentRunDialog { get; set; } = null;

            /// <summary>
            /// The current SchedulesPresenter dialog, who the user is handling at the moment.
            /// </summary>
            public RegressionTool.Components.Scheduler.SchedulesPresenter CurrentSchedulesPresenterDialog { get; set; } = null;

            /// <summary>
            /// The current IEditorWindow dialog, who the user is handling at the moment.
            /// </summary>
            public RegressionTool.Editors.IEditorWindow CurrentEditorDialog { get; set; } = null;
            /// <summary>
            /// The workbench window the user is currently using / viewing
            /// </summary>
            public RegressionTool.Components.Workbench.WorkbenchWindow CurrentWorkbenchWindow { get; set; } = null;

            public string OpenPath { get; set; } = "";
            public RegressionTool.Components.Helpers.Swagger Swagger { get; private set; }

            /// <summary>
            /// By setting this to true, mismatches will be highlighted in view.
            /// </summary>
            public bool IsMismatchesOnly
            {
                get { return _IsMismatchesOnly; }
                set
                {
                    // Changing this property also raises View_Changed so the view can redraw;
                    // setting it to the same value does nothing.
                    if (_IsMismatchesOnly != value)
                    {
                        _IsMismatchesOnly = value;
                        NotifyPropertyChanged("IsMismatchesOnly");
                        View_Changed?.Invoke();
                    }
                }
            }
            /// <summary>
            /// By setting this to false, full mode results will be shown instead of common results.
            /// </summary>
            public bool IsFull
            {
                get { return _IsFull; }
                set
                {
                    if (_IsFull != value)
                    {
                        _IsFull = value;
                        NotifyPropertyChanged("IsFull");
                    }
                }
            }
            //Retain a reference to the selected toolbar tab index
            public int SelectedToolbarTabIndex
            {
                get
                {
                    return _SelectedToolbarTabIndex;
                }
                set
                {
                    _SelectedToolbarTabIndex = value;
                    NotifyPropertyChanged("SelectedToolbarTabIndex");
                }
            }
            /// <summary>
            /// Set to true to indicate the current results view allows to export to Excel
            /// </summary>
            public bool IsExportToExcelEnabled
            {
                get
                {
                    return _IsExportToExcelEnabled;
                }
                set
                {
                    _IsExportToExcelEnabled = value;
                    NotifyPropertyChanged("IsExportToExcelEnabled");
                }
            }
            /// <summary>
            /// Set to true to enable all buttons related to export AND import test options.
            /// </summary>
            public bool IsExportAndImportBtnEnabled
            {
                get
                {
                    return _IsExportAndImportBtnEnabled;
                }
                set
                {
                    _IsExportAndImportBtnEnabled = value;
                    NotifyPropertyChanged("IsExportAndImportBtnEnabled");
                }
            }
            /// <summary>
            /// Set the export button tooltip to indicate whether it's EXCEL or WORD export
            /// </summary>
            public string ExportToolTip
            {
                get
                {
                    return _ExportToolTip;
                }
                set
                {
                    _ExportToolTip = value;
                    NotifyPropertyChanged("ExportToolTip");
                }
            }
            
            /// <summary>
            /// Indicates whether the matching file option should be enabled on / off
            /// </summary>
            public bool IsMatchingEnabled
            {
                get { return _IsMatchingEnabled; }
                set
                {
                    _IsMatchingEnabled = value;
                    NotifyPropertyChanged("IsMatchingEnabled");
                }
            }
            /// <summary>
            /// Indicates whether the dataset file dropdown should be enabled on / off
            /// </summary>
            public bool IsDatasetEnabled
            {
                get { return _IsDatasetEnabled; }
                set
                {
                    _IsDatasetEnabled = value;
                    NotifyPropertyChanged("IsDatasetEnabled");
                }
            }

            /// <summary>
            /// Indicates whether the dataset file save button should be enabled on / off.
            /// </summary>
            public bool IsSaveDatasetEnabled
            {
                get { return _IsSaveDatasetEnabled; }
                set
                {
                    _IsSaveDatasetEnabled = value;
                    NotifyPropertyChanged("IsSaveDatasetEnabled");
                }
            }

            /// <summary>
            /// Indicates whether the matching file save button should be enabled on / off.
            /// </summary>
            public bool IsSaveMatcingEnabled
            {
                get { return _IsSaveMatchingEnabled; }
                set
                {
                    _IsSaveMatchingEnabled = value;
                    // The property name is passed with the same spelling as the property itself,
                    // so binding to "IsSaveMatcingEnabled" works.
                    NotifyPropertyChanged("IsSaveMatcingEnabled");
                }
            }

            /// <summary>
            /// Enables the comments library button in toolbar.
            /// </summary>
            public bool IsCommentsLibraryEnabled
            {
                get { return _IsCommentsLibraryEnabled; }
                set
                {
                    _IsCommentsLibraryEnabled = value;
                    NotifyPropertyChanged("IsCommentsLibraryEnabled");
                }
            }

            /// <summary>
            /// Enable the button to clear out any grid filters, that might have been used.
            /// </summary>
            public bool IsClearAllFiltersEnabled
            {
                get
                {
                    return _IsClearAllFiltersEnabled;
                }
                set
                {
                    _IsClearAllFiltersEnabled = value;
                    NotifyPropertyChanged("IsClearAllFiltersEnabled");
                }
            }
            public bool IsLiveWorksheetEnabled
            {
                get { return _IsLiveWorksheetEnabled; }
                set
                {
                    _IsLiveWorksheetEnabled = value;
                    NotifyPropertyChanged("IsLiveWorksheetEnabled");
                }
            }

            /// <summary>
            /// Puts start, stop and monitoring into the same state together; it does not enable one
            /// and disable another.
            /// </summary>
            public void setRunControlsEnabledStatus(bool enabledStatus)
            {
                IsStartCycleEnabled = enabledStatus;
                IsStopCycleEnabled = enabledStatus;
                IsOpenMonitoringEnabled = enabledStatus;
            }

            public bool IsViewerControlEnabled
            {
                get { return isViewerControlEnabled; }
                set { isViewerControlEnabled = value; NotifyPropertyChanged("IsViewerControlEnabled"); }
            }

            public bool IsRegionalControlEnabled
            {
                get { return isRegionalControlEnabled; }
                set { isRegionalControlEnabled = value; NotifyPropertyChanged("IsRegionalControlEnabled"); }
            }

            public bool IsMainEnabled
            {
                get { return isMainEnabled; }
                set { isMainEnabled = value; NotifyPropertyChanged("IsMainEnabled"); }
            }

            public bool IsStartCycleEnabled
            {
                get { return isStartCycleEnabled; }
                set { isStartCycleEnabled = value; NotifyPropertyChanged("IsStartCycleEnabled"); }
            }

            public bool IsStopCycleEnabled
            {
                get { return isStopCycleEnabled; }
                set { isStopCycleEnabled = value; NotifyPropertyChanged("IsStopCycleEnabled"); }
            }

            public bool IsOpenMonitoringEnabled
            {
                get { return isOpenMonitoringEnabled; }
                set { isOpenMonitoringEnabled = value; NotifyPropertyChanged("IsOpenMonitoringEnabled"); }
            }

            public bool IsPublishEnabled
            {
                get { return isPublishEnabled; }
                set { isPublishEnabled = value; NotifyPropertyChanged("IsPublishEnabled"); }
            }

            public bool IsSaveAsEnabled
            {
                get { return isSaveAsEnabled; }
                set { isSaveAsEnabled = value; NotifyPropertyChanged("IsSaveAsEnabled"); }
            }

            public bool IsPublishLocallyEnabled
            {
                get { return isPublishLocallyEnabled; }
                set { isPublishLocallyEnabled = value; NotifyPropertyChanged("IsPublishLocallyEnabled"); }
            }

            public bool IsRunWithOverridesEnabled
            {
                get { return _IsRunWithOverridesEnabled; }
                set { _IsRunWithOverridesEnabled = value; NotifyPropertyChanged("IsRunWithOverridesEnabled"); }
            }

            public bool IsSupportsTestSuites
            {
                get { return _IsSupportsTestSuites; }
                set { _IsSupportsTestSuites = value; NotifyPropertyChanged("IsSupportsTestSuites"); }
            }

            public bool IsSupportReportDistribution
            {
                get { return _IsSupportReportDistribution; }
                set { _IsSupportReportDistribution = value; NotifyPropertyChanged("IsSupportReportDistribution"); }
            }

            public bool IsSupportsLiveWorksheet
            {
                get { return _IsSupportsLiveWorksheet; }
                set { _IsSupportsLiveWorksheet = value; NotifyPropertyChanged("IsSupportsLiveWorksheet"); }
            }
        }

        public static EMLRegressionRegionDialog regionControlOfRunningCycle = null;

        /// <summary>
        /// A single shared instance used throughout the application.
        /// </summary>
        public static ToolbarInfo toolbarInfo = new ToolbarInfo();

        public class FolderListItem : RegressionTool.Components.Helpers.NotifyPropertyChangedHelper
        {
            private string itemString;

            public string ItemString
            {
                get { return this.itemString; }
                set
                {
                    if (this.itemString == null || !this.itemString.Equals(value))
                    {
                        this.itemString = value;
                        NotifyPropertyChanged("ItemString");
                    }
                }
            }

            public FolderListItem(string itemString)
            {
                this.ItemString = itemString;
            }
        }

        /// <summary>
        /// The list keeps the display order, newest first, and the set gives fast membership tests.
        /// Both must always hold the same strings.
        /// </summary>
        private static ObservableCollection<FolderListItem> cachedFolders = new ObservableCollection<FolderListItem>();
        private static HashSet<string> cachedFoldersSet = new HashSet<string>();

        /// <summary>
        /// Moves folderToCache to the front of the recent-folders list, adding it first if it is
        /// new, then saves the whole list with one folder per line. If the save reports failure, an
        /// exception is thrown after the in-memory list has already been changed.
        /// </summary>
        public static void addCachedFolder(string folderToCache)
        {
            // Add new folder to top of list if needed / or move it to top if it was already there
            StringBuilder sb = new StringBuilder();
            // The collection is observable and bound to the UI, so it is changed on the dispatcher
            // thread. The text to save is also built there, so it is a snapshot taken after the
            // change.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (!cachedFoldersSet.Contains(folderToCache))
                {

                    // Uses equality with the limit, not greater-than-or-equal, because the list
                    // never grows past MAX_FOLDERS_TO_CACHE.
                    if (cachedFolders.Count == MAX_FOLDERS_TO_CACHE)
                    {
                        // The last item is the least recently used one, since every use moves its
                        // folder to index 0.
                        GlobalConfigs.FolderListItem lastTestItem = cachedFolders.ElementAt(cachedFolders.Count - 1);
                        cachedFolders.Remove(lastTestItem);
                        cachedFoldersSet.Remove(lastTestItem.ItemString);
                    }

                    cachedFolders.Insert(0, new GlobalConfigs.FolderListItem(folderToCache));
                    cachedFoldersSet.Add(folderToCache);
                }
                else
                {
                    GlobalConfigs.FolderListItem foundItemModel = null;
                    foreach (GlobalConfigs.FolderListItem model in cachedFolders)
                    {
                        if (model.ItemString.Equals(folderToCache))
                        {
                            foundItemModel = model;
                            break;
                        }
                    }
                    // Removing and then inserting at index 0 gives move-to-front without a
                    // duplicate, so the set does not need to change.
                    cachedFolders.Remove(foundItemModel);
                    cachedFolders.Insert(0, foundItemModel);
                }

                // Save folder cache again locally
                foreach (GlobalConfigs.FolderListItem testItem in cachedFolders)
                {
                    sb.Append(testItem.ItemString + Environment.NewLine);
                }
            }));

            // Blocks on the upload task. The path is relative to TOOL_DATA_FOLDER.
            SolmeNex.DataExchange.WSWelriLorAnsw answ = SolmeNex.DataExchange.LocalFS.UploadFile(TOOL_DATA_FOLDER + "/" + GlobalConfigs.FOLDERS_CACHE_NAME, sb.ToString()).Result;
            if (answ.isNegative)
            {
                throw new Exception(answ.message);
            }
        }

        public static IWindowCanPopupGlobalChildWindow mainWindow = null;
    }
}
