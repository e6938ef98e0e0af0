/*
 * Lists the region's test-plan schedules in a data grid and lets the user create, edit, delete,
 * export and import them. Construction builds the columns, then asks the database whether
 * schedules use the newer parameter model (`scheduleVersionUsingAC`), then `loadResults` fills the
 * grid. `loadResults` reads the test-plan `.cfg` files, finds the workflow stream and its
 * schedule-definition instance, and queries the schedule rows. Editing goes through a `Scheduler`
 * editor. The presenter snapshots the schedule into `backupSchedule` before the editor opens and
 * copies it back on close, so the order snapshot-then-edit matters. `existingSchedulesNames`,
 * `stream_id` and `spd_instatce` are shared state that every editor receives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using RegressionTool.Components.Converters;
using Utils = SolmeNex.Core.Utils;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Scheduler.Job;
using RegressionTool.Components.View;
using RegressionTool.Components.ViewModel;
using RegressionTool.Editors.TestSuites;
using TaskDialogInterop;
using Newtonsoft.Json.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using static RegressionTool.Components.Scheduler.Scheduler;

using System.Text;

namespace RegressionTool.Components.Scheduler
{
    /// <summary>
    /// Логика взаимодействия для SchedulesPresenter.xaml
    /// </summary>
    public partial class SchedulesPresenter : UserControl
    {
        /// <summary>
        /// Static, so every `SchedulesPresenter` shares the view model that was assigned last. It
        /// is read from `DataContext` right after `InitializeComponent`, and `buildView`
        /// dereferences it, so it must be set by then.
        /// </summary>
        private static RTViewModel dc;

        /// <summary>
        /// Supplies the `canUserScheduleTestPlans` permission checked before a delete or a new
        /// schedule. It is also passed to each `Scheduler` editor.
        /// </summary>
        public Configs RegionConfigs { get; private set; }
        public PlanAddedToJobPresenter_VM JobPresenterViewModel { get; private set; }

        /// <summary>
        /// The grid's rows. `buildView` hands this same instance to the view model, so adding or
        /// removing here updates the grid directly.
        /// </summary>
        private ObservableCollection<Scheduler.Schedule> schedulesCollection = new ObservableCollection<Scheduler.Schedule>();
        /// <summary>
        /// Names of the listed schedules, handed by reference to each editor. It must follow
        /// renames, adds and deletes; `onSaveClicked` and `DeleteScheduleClick` keep it in step.
        /// </summary>
        private HashSet<String> existingSchedulesNames = new HashSet<String>();

        /// <summary>
        /// Test plans parsed from the region's `.cfg` files. It is null while
        /// `loadTestSetDefinitions` runs, and editors then receive null.
        /// </summary>
        private IEnumerable<TestSuiteModel> availableTestPlans;

        /// <summary>
        /// Message-stream id found by `loadResults`. It stays null if neither stream name is found;
        /// `JobPresenterView_Loaded` only forwards it when set.
        /// </summary>
        private string stream_id;

        /// <summary>
        /// Maps a test-plan name to a file path. `DeleteScheduleClick` prefers this map over the
        /// default folders.
        /// </summary>
        private Dictionary<string, string> curTestPlanDefinitions = new Dictionary<String, String>();

        /// <summary>
        /// Key is the stream name that was found; value is the highest schedule-definition instance
        /// for it, or "-1" when the database returns an empty value. If the lookup returns no rows
        /// the default pair stays, with a null value, which is not "-1".
        /// </summary>
        private KeyValuePair<string, string> spd_instatce = new KeyValuePair<string, string>();

        /// <summary>
        /// True while a background test-plan reload runs. `loadTestSetDefinitions` returns early
        /// while it is set.
        /// </summary>
        private bool IsLoadingTestSets = false;

        /// <summary>
        /// Result of `loadResults`. It is false only when the region folder could not be read or no
        /// workflow stream was found.
        /// </summary>
        public bool IsInitializedSuccessfully = false;
        /// <summary>
        /// Chooses between the newer parameter-table schedule model (true) and the legacy
        /// single-table model (false). It defaults to true and `buildView` may overwrite it before
        /// any query uses it.
        /// </summary>
        public bool scheduleVersionUsingAC = true;

        /// <summary>
        /// `regionConfigs` is stored before `buildView` runs, but `buildView` does not read it. All
        /// loading happens inside this constructor, so creating the control blocks until the
        /// database queries finish.
        /// </summary>
        public SchedulesPresenter(Configs regionConfigs)
        {
            InitializeComponent();
            // Single selection plus `CanUserAddRows` lets the grid show its add-row button. That
            // button is restyled below and raises `paramsDataGrid_DG_AddNewRow_Click`.
            paramsDataGrid.parametersDataGrid.SelectionMode = System.Windows.Controls.DataGridSelectionMode.Single;
            paramsDataGrid.parametersDataGrid.CanUserAddRows = true;
            // The grid's own add-row button style raises DG_AddNewRow_Click.
            AddNewScheduleButton.Style = (Style)paramsDataGrid.parametersDataGrid.FindResource("AddNewRowButtonStyle");
            // A schedule cell opens the schedule menu (Edit, Export) instead of the comparison-cell menu.
            paramsDataGrid.UseScheduleContextMenu();

            RegionConfigs = regionConfigs;

            // `dc` must be non-null here, because `buildView` uses `dc.DataGridSchedules`
            // immediately.
            dc = this.DataContext as RTViewModel;
            buildView();
        }

        /// <summary>
        /// Binds the grid to the view model's schedule list, builds the columns, detects the
        /// schedule model, then loads the rows. Columns must exist before `loadResults` fills
        /// `schedulesCollection`.
        /// </summary>
        private void buildView()
        {
            // The binding path reads `ListItemsSchedule` from `dc.DataGridSchedules`, and the next
            // lines set that property to the local collection. The grid therefore shows exactly
            // `schedulesCollection`.
            var val = new Binding("ListItemsSchedule") { Source = dc.DataGridSchedules };
            BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, val);

            dc.DataGridSchedules.ListItemsSchedule = schedulesCollection;
            // Clearing first keeps columns from piling up, since `dc` is static and may already
            // hold columns from an earlier presenter.
            dc.DataGridSchedules.Columns.Clear();

            getColumnsAsView(schedulesCollection);

            string errorString = "";
            // Sends the parameters query with an empty request text. The error output is not
            // checked, so a failed call leaves the default model choice unless the answer still
            // parses into rows.
            string result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectParameters, "", out errorString);
          
            var inf = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(result);
            if (inf.Count > 0)
            {
                int val1;
                // Only the first value of the first row is read. For example, "1" selects the
                // parameter-table model, while "0" or a negative number selects the legacy one. A
                // non-numeric value or no rows keeps the default of true.
                bool isInt = int.TryParse(inf[0].Values.First(), out val1);
                if (isInt)
                {
                    scheduleVersionUsingAC = val1 > 0 ? true : false;
                }
            }

            // Loading must come after the model flag is known, because `loadResults` picks both
            // the query text and the request type from `scheduleVersionUsingAC`.
            IsInitializedSuccessfully = loadResults();

            paramsDataGrid.parametersDataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            DataGridBehavior.SetDisplayRowNumber(paramsDataGrid.parametersDataGrid, true);
            
        }

        /// <summary>
        /// Adds one read-only, unsortable column per shown schedule field, in display order. The
        /// Run Profile column appears only when the current region's configuration reports support
        /// for separate listing paths.
        /// </summary>
        private void getColumnsAsView(ObservableCollection<Schedule> items)
        {
            var scheduleNameColumn = new DataGridTextColumn()
            {
                Header = "Schedule Name",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("ScheduleName")
            };
            dc.DataGridSchedules.Columns.Add(scheduleNameColumn);
            var testPlanNameColumn = new DataGridTextColumn()
            {
                Header = "Test Plan Name",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("TestPlanName")
            };
            dc.DataGridSchedules.Columns.Add(testPlanNameColumn);
            // This check reads the region dialog's configs from `GlobalConfigs`, not
            // `RegionConfigs`.
            if (GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsSeparatePathsListForGetListingFiles())
            {
                var runProfileColumn = new DataGridTextColumn()
                {
                    Header = "Run Profile",
                    CanUserSort = false,
                    IsReadOnly = true,
                    Binding = new Binding("RunProfile.Name")
                };
                dc.DataGridSchedules.Columns.Add(runProfileColumn);
            }
            var isEnabledColumn = new DataGridTemplateColumn()
            {
                Header = "Is Enabled",
                IsReadOnly = true,
                CanUserSort = false,
                SortMemberPath = "IsEnabled"
            };
            // The cell templates come from this control's XAML resources; a missing key makes the
            // cast return null.
            isEnabledColumn.CellTemplate = (DataTemplate)Resources["CheckBoxIsEnabledColumn"];
            dc.DataGridSchedules.Columns.Add(isEnabledColumn);
            var recurrenceColumn = new DataGridTextColumn()
            {
                Header = "Recurrence Pattern",
                IsReadOnly = true,
                CanUserSort = false,
                Binding = new Binding("RecurrencePattern") { Mode = BindingMode.OneWay }
            };
            dc.DataGridSchedules.Columns.Add(recurrenceColumn);
            var startTimeColumn = new DataGridTextColumn()
            {
                Header = "Start Time",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("StartTime") { Converter = new LongTimeConverter() },
                SortMemberPath = "StartTime"
            };
            dc.DataGridSchedules.Columns.Add(startTimeColumn);
            var stopTimeColumn = new DataGridTextColumn()
            {
                Header = "Stop Time",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("StopTime") { Converter = new LongTimeConverter() },
                SortMemberPath = "StopTime"
            };
            dc.DataGridSchedules.Columns.Add(stopTimeColumn);
            var runContinuouslyColumn = new DataGridTemplateColumn()
            {
                Header = "Run Continuously",
                IsReadOnly = true,
                CanUserSort = false,
                SortMemberPath = "RunContinuously"
            };
            runContinuouslyColumn.CellTemplate = (DataTemplate) Resources["CheckBoxRunContinuously"];
            dc.DataGridSchedules.Columns.Add(runContinuouslyColumn);
            // A single style shared by the Every Time and From Time columns. It binds the text
            // foreground to `RunContinuously` through `BoolToVisibilityConverter`.
            var everyTimeFromTimeStyle = new Style(typeof(TextBlock));
            everyTimeFromTimeStyle.Setters.Add(
                new Setter
                {
                    Property = TextBlock.ForegroundProperty,
                    Value = new Binding("RunContinuously") {Converter = new BoolToVisibilityConverter()}
                });
            var everyTimeColumn = new DataGridTextColumn()
            {
                Header = "Every Time",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("EveryTime") { Converter = new LongTimeConverter() },
                SortMemberPath = "EveryTime",
                ElementStyle = everyTimeFromTimeStyle
            };
            dc.DataGridSchedules.Columns.Add(everyTimeColumn);
            var fromTimeColumn = new DataGridTextColumn()
            {
                Header = "From Time",
                CanUserSort = false,
                IsReadOnly = true,
                Binding = new Binding("FromTime") { Converter = new FromTimeConverter() },
                ElementStyle = everyTimeFromTimeStyle
            };
            dc.DataGridSchedules.Columns.Add(fromTimeColumn);

            var deleteColumn = new DataGridTemplateColumn()
            {
                IsReadOnly = true,
                CanUserSort = false,
                SortMemberPath = "AllowConcurrentRuns"
            };
            // The `DeleteScheduleColumn` template has no header, which `Click_ColumnHeader` relies
            // on when it skips headers with null content.
            deleteColumn.CellTemplate = (DataTemplate)Resources["DeleteScheduleColumn"];
            dc.DataGridSchedules.Columns.Add(deleteColumn);
            // Runs after every column is added so the widths can fit the headers.
            paramsDataGrid.FitToHeader();
        }

        /// <summary>
        /// Builds the schedule list in four steps. It downloads and extracts the test-plan `.cfg`
        /// files, maps each schedule name to its plan and profiles, finds the workflow stream and
        /// definition instance, then queries the schedule rows and merges them into
        /// `schedulesCollection`. It returns false only on a folder-read failure or a missing
        /// stream. Any other exception is reported and still yields true, with the schedules loaded
        /// so far kept.
        /// </summary>
        private bool loadResults()
        {
            try
            {
                var testPlans = new List<TestSuiteModel>();

                Utils.SaveTempFile("auto_tester/testsuitesinfo", "EXPR#GetDirRoot() + 'dynamic/msgcenter/'");
                string error = "";

                // Per-user temp folder for the extracted `.cfg` files. Its name differs from the
                // `testsuitesinfo` folder that `loadTestSetDefinitions` uses, so the two loads do
                // not share files.
                String path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\eis\\regression_tool\\tmp\\testplandefs\\";
                path = Utils.AddExtendedLengthPathPrefix(path);

                DirectoryInfo di = new DirectoryInfo(path);
                // The folder is wiped before extraction. Only files from this download are
                // scanned, and `ExtractToFile`, which does not overwrite, does not fail on
                // leftovers.
                if (di.Exists)
                {
                    Utils.DeleteFolder(di);
                }
                List<string> pathsList = new List<string>();
                pathsList.Add("/../auto_tester/testsuitesinfo/");
                var fileManager = new FileManager();
                List<SolmeNex.DataExchange.FileManager.FileInfo> files = new List<SolmeNex.DataExchange.FileManager.FileInfo>();
                try
                {
                    files = fileManager.ReadFolderByList(pathsList, "EisPath", "All");
                }
                catch (Exception eeea)
                {
                    DialogService.ReportException("Failed to open Schedule Presenter", eeea);
                    return false;
                }

                // Assumes the first returned entry holds the zipped folder. An empty file list
                // makes `files[0]` throw, which the outer catch reports, and the method still
                // returns true.
                using (var stream = new MemoryStream(files[0].BinaryFileData))
                {
                    var zFile = new ZipArchive(stream);
                    foreach (var file in zFile.Entries)
                    {
                        // Zip directory entries have an empty `Name` and are skipped. Entries are
                        // placed by `Name` alone, so nested folders are flattened, and a second
                        // entry with the same name fails to extract; that message is appended to
                        // `error`.
                        if (file.Name.Length > 0)
                        {
                            if (file.Name.EndsWith(".cfg"))
                            {
                                var fileNamePath = System.IO.Path.Combine(path, file.Name);
                                string directoryPath = System.IO.Path.GetDirectoryName(fileNamePath);
                                try
                                {
                                    if (!Directory.Exists(directoryPath))
                                    {
                                        Directory.CreateDirectory(directoryPath);
                                    }
                                    file.ExtractToFile(fileNamePath);
                                }
                                catch (Exception ex)
                                {
                                    error += "\n" + ex.Message;
                                }
                            }
                        }
                    }
                }

                var info = new DirectoryInfo(path);

                var scheduleIdName = new Dictionary<string, Tuple<string, string, string>>();
                var instances = new HashSet<string>();

                // Enumerates the freshly extracted files. Each `.cfg` is read as a JSON object.
                foreach (var file in info.EnumerateFiles())
                {
                    if (file.Name.ToString().EndsWith(".cfg"))
                    {
                        String sFileName = System.IO.File.ReadAllText(file.FullName);
                        // Parsing sits outside the inner `try`, so a malformed file reaches the
                        // outer catch and ends the whole load. Missing fields inside a valid file
                        // are skipped by the inner catch instead.
                        JObject jsonObj = JObject.Parse(sFileName);
                        try
                        {
                            // A test plan with no schedules yet is listed too, for its first schedule.
                            if ((string) jsonObj["class"] == "TestPlan")
                            {
                                var testPlan = new TestSuiteModel(jsonObj);

                                testPlans.Add(testPlan);
                            }

                            // Files without a `schedules` array contribute only their test plan,
                            // if they have one.
                            if (jsonObj["schedules"] == null)
                            {
                                continue;
                            }
                            var schedules = jsonObj["schedules"] as JArray;
                            foreach (JObject schedule in schedules)
                            {
                                // Keys are wrapped in single quotes, for example `'nightly'`, and
                                // the row merge below looks them up with the same quoting. A name
                                // repeated across files keeps the last file's test-plan id and
                                // profile paths. The tuple holds the test-plan `id`, the
                                // run-profile path and the notification definition, with "" for
                                // absent fields.
                                scheduleIdName["'" + (string) schedule["scheduleName"] + "'"] = new Tuple<string, string, string>((string) jsonObj["id"],
                                    schedule["ParameterOverridesProfilePath"] == null
                                        ? ""
                                        : (string) schedule["ParameterOverridesProfilePath"],
                                        schedule["DistributionDefinition"] == null
                                            ? ""
                                            : (string)schedule["DistributionDefinition"]);
                                // Collects the schedule instances recorded in the files. Database
                                // rows whose `INSTANCE` is not among them are ignored in the merge
                                // below.
                                instances.Add((string)schedule["scheduleInstance"]);
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                availableTestPlans = testPlans;

                // Tries this stream first. When it has no id, the `else` branch repeats the same
                // three queries for the fallback stream name.
                String stream_name = "welrilor_autotest_workflow_restart";
                var request = GetStreamIdFromDBMSSQLRequest(stream_name);
                string result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectStreamId, request, out error, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                var res = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(result);
                string errorString = String.Empty;

                if (res.Count > 0)
                {
                    // The stream id is the first value of the first row.
                    stream_id = res.First().Values.First();

                    request = GetSPDInstanceFromDBMSSQLRequest(stream_name);
                    result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectSPDInstance, request, out errorString, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                    // The column label in the answer is rewritten from the aggregate expression to
                    // `SPD_INSTANCE` before parsing. Only the first value is read, and an empty
                    // value becomes "-1".
                    var spd_inst = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(result.Replace("MAX(DEF.SPD_INSTANCE)", "SPD_INSTANCE"));
                    if (spd_inst.Count > 0)
                    {
                        spd_instatce = new KeyValuePair<string, string>(stream_name, string.IsNullOrEmpty(spd_inst.First().Values.First()) ? "-1" : spd_inst.First().Values.First());
                    }

                    request = GetChangeTypeOnDataToOnScheduleMSSQLRequest(stream_name);
                    // Sends the update built by `GetChangeTypeOnDataToOnScheduleMSSQLRequest` for
                    // this stream. The answer is not read.
                    result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectFEATURE, request, out errorString, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                }
                else
                {
                    stream_name = "welrilor_autotest_workflow_schd";
                    fileManager = new FileManager();
                    request = GetStreamIdFromDBMSSQLRequest(stream_name);
                    result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectStreamId, request, out errorString, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                    res = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(result);

                    if (res.Count > 0)
                    {
                        stream_id = res.First().Values.First();

                        request = GetSPDInstanceFromDBMSSQLRequest(stream_name);
                        result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectSPDInstance, request, out errorString, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                        var spd_inst = SolmeNex.DataExchange.WSWelriLor.ParseDBAnswerAsCursor(result.Replace("MAX(DEF.SPD_INSTANCE)", "SPD_INSTANCE"));
                        if (spd_inst.Count > 0)
                        {
                            spd_instatce = new KeyValuePair<string, string>(stream_name, string.IsNullOrEmpty(spd_inst.First().Values.First()) ? "-1" : spd_inst.First().Values.First());
                        }

                        request = GetChangeTypeOnDataToOnScheduleMSSQLRequest(stream_name);
                        result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(SubMsgTypeEnum.SQLSelectFEATURE, request, out errorString, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("streamName", "S", stream_name) });
                    }
                    else
                    {
                        TaskDialog.Show(new TaskDialogOptions()
                        {
                            Owner = SolmeNex.Core.Utils.ActiveWindow,
                            Title = "Error",
                            Content = "Neither 'welrilor_autotest_workflow_restart' or 'welrilor_autotest_workflow_schd' streams are found. Please, check that at least 2017.06.12.1 WelriLor package or at least 1.0.0.101 ART-BackEnd package is installed on the region.",
                            AllowDialogCancellation = true,
                            ShowProgressBar = false,
                            MainIcon = VistaTaskDialogIcon.Error
                        });
                        // Without a stream id no schedule can be listed, so the presenter reports
                        // failure through `IsInitializedSuccessfully`.
                        return false;
                    }
                }

                // The request type must match the query text from
                // `GetSchedulesFromDBMSSQLRequest`. Parameter-table model with instance "-1" gives
                // PERIODIC; parameter-table model with any other instance value, null included,
                // gives DIURNAL; the legacy model gives LEGACY.
                SubMsgTypeEnum tempReqType = SubMsgTypeEnum.SQLSelectMULTIPLE_SCHEDULES_LEGACY;
                //тут проверяем используем ли мы новую версию 2017.06.12.1, где изменена логика передачи параметров в schedule
                if (scheduleVersionUsingAC)
                {
                    //если спд инстанс равен -1, то это старая логика
                    if (spd_instatce.Value == "-1")
                    {
                        tempReqType = SubMsgTypeEnum.SQLSelectMULTIPLE_SCHEDULES_AND_ALL_PARAMETERS_PERIODIC;
                    }
                    else
                    {
                        tempReqType = SubMsgTypeEnum.SQLSelectMULTIPLE_SCHEDULES_AND_ALL_PARAMETERS_DIURNAL;
                    }
                }
                else
                {
                    tempReqType = SubMsgTypeEnum.SQLSelectMULTIPLE_SCHEDULES_LEGACY;
                }

                // The quoted keys go both into the query text, re-quoted by `QuoteListItem`, and
                // into a bind parameter as a comma-joined string that keeps its quotes. With no
                // schedules in any file, the list in the query is empty.
                request = GetSchedulesFromDBMSSQLRequest(scheduleIdName.Keys.ToArray(), scheduleVersionUsingAC);
                result = SolmeNex.Core.SQLRequests.SendDBRequestBackground(tempReqType, request, out error, MsgTypeEnum.DBRequest, new[] { new SQLBindInputParameter("schedulesNames", "S", string.Join(",", scheduleIdName.Keys)) });
                
                // A non-empty error skips the merge without a message, and the grid stays empty.
                if (string.IsNullOrEmpty(error))
                {
                    var schedules = Scheduler.ParseDBAnswerAsCursor(result);

                    // With the parameter-table model the left join returns one row per parameter,
                    // so one schedule can span several rows. The first row creates the schedule
                    // and later rows only add parameters to it.
                    foreach (var row in schedules)
                    {
                        if (!instances.Contains(row["INSTANCE"])) continue;

                        Schedule schedule = schedulesCollection.Where(x => x.ScheduleName == (scheduleVersionUsingAC ? row["SCHEDULE_COMMENTS"] : row["CUSTOM_PROC_NAME"])).FirstOrDefault();
                        if (schedule == null)
                        {
                            Schedule sched = new Schedule();
                            

                            sched.Instance = row["INSTANCE"];
                            sched.ScheduleName = scheduleVersionUsingAC ? row["SCHEDULE_COMMENTS"] : row["CUSTOM_PROC_NAME"].Replace(" ", "");
                            // All three lookups throw `KeyNotFoundException` when the database
                            // name has no entry from the files. The outer catch then reports it
                            // and stops the merge.
                            sched.TestPlanName = scheduleIdName["'" + sched.ScheduleName + "'"].Item1;
                            sched.RunProfile = new RunProfileRecord(scheduleIdName["'" + sched.ScheduleName + "'"].Item2, false);
                            sched.NotificationProfilePath = scheduleIdName["'" + sched.ScheduleName + "'"].Item3;
                            // The parameter-table model stores enabled as "1", the legacy one as
                            // "Y"; any other value means disabled.
                            sched.IsEnabled = (scheduleVersionUsingAC && row["ENABLE"] == "1") || (!scheduleVersionUsingAC && row["ENABLE"] == "Y") ? true : false;

                            if (!String.IsNullOrEmpty(row["STOP_TIME"])) sched.StopTime = Convert.ToDateTime(row["STOP_TIME"]);
                            if (!String.IsNullOrEmpty(row["START_TIME"])) sched.StartTime = Convert.ToDateTime(row["START_TIME"]);
                            // `TIME_FREQ` is in seconds, and 0 means the schedule does not repeat.
                            // Its sign selects which end the interval counts from: -3600 gives
                            // `EveryTime` 01:00:00 with `FromTime` 0 ("Start Time"), while 90
                            // gives 00:01:30 with `FromTime` 1 ("Stop Time").
                            if (!String.IsNullOrEmpty(row["TIME_FREQ"]))
                            {
                                int timeFreq;
                                timeFreq = Convert.ToInt32(row["TIME_FREQ"]);
                                sched.RunContinuously = timeFreq != 0;
                                if (sched.RunContinuously)
                                {
                                    var time = TimeSpan.FromSeconds(timeFreq);
                                    // Subtracting a negative span adds its size, so `EveryTime`
                                    // always holds `DateTime.MinValue` plus the absolute number of
                                    // seconds.
                                    sched.EveryTime = timeFreq < 0 ? DateTime.MinValue - time : DateTime.MinValue + time;
                                    sched.FromTime = timeFreq < 0 ? 0 : 1;
                                    sched.RunContinuously = true;
                                }
                            }
                            // Parameter-table rows carry one parameter each. Legacy rows pack day
                            // numbers into `SCHED_USER_DATA`, where the first `~`-separated part
                            // starting with "NR=" is read. For example, "NR=1,3~..." gives
                            // ["1","3"], which clears Monday and Wednesday.
                            if (scheduleVersionUsingAC && !string.IsNullOrEmpty(row["PARAMETER_TYPE"]))
                            {
                                SetSchedulesParams(sched, row["PARAMETER_TYPE"], row["NUMBER_VALUE"]);
                            }
                            else if (!scheduleVersionUsingAC && !string.IsNullOrEmpty(row["SCHED_USER_DATA"]))
                            {
                                var values = row["SCHED_USER_DATA"].Split('~');
                                if (values.Count() > 0 && values.First().StartsWith("NR="))
                                {
                                    var numbericalValues = values.First().Substring(3).Split(',').ToList();
                                    SetSchedulesParams(sched, numbericalValues);
                                }
                            }

                            // Adding the name here lets editors see it as taken.
                            existingSchedulesNames.Add(sched.ScheduleName);
                            schedulesCollection.Add(sched);
                        }
                        else
                        {
                            if (scheduleVersionUsingAC && !string.IsNullOrEmpty(row["PARAMETER_TYPE"]))
                            {
                                SetSchedulesParams(schedule, row["PARAMETER_TYPE"], row["NUMBER_VALUE"]);
                            }
                            else if (!scheduleVersionUsingAC && !string.IsNullOrEmpty(row["SCHED_USER_DATA"]))
                            {
                                var values = row["SCHED_USER_DATA"].Split('~');
                                if (values.Count() > 0 && values.First().StartsWith("NR="))
                                {
                                    var numbericalValues = values.First().Substring(3).Split(',').ToList();
                                    SetSchedulesParams(schedule, numbericalValues);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Following error occurred during the load", ex);
            }
            // Reached after the outer catch too, so a partly failed load still reports success.
            return true;
        }

        /// <summary>
        /// Applies one parameter-table row. Type "8" with value "1" sets `AllowConcurrentRuns`.
        /// Type "1" with a day number from "1" (Monday) to "7" (Sunday) clears that weekday flag.
        /// Anything else is ignored, so the flags can only be cleared, never set, here.
        /// </summary>
        public void SetSchedulesParams(Schedule schedule, string parameter_type, string number_value)
        {
            if (parameter_type.Equals("8") && number_value.Equals("1"))
                schedule.AllowConcurrentRuns = true;
            else if (parameter_type.Equals("1"))
            {
                switch (number_value)
                {
                    case "1":
                        schedule.IsOnMonday = false;
                        break;
                    case "2":
                        schedule.IsOnTuesday = false;
                        break;
                    case "3":
                        schedule.IsOnWednesday = false;
                        break;
                    case "4":
                        schedule.IsOnThursday = false;
                        break;
                    case "5":
                        schedule.IsOnFriday = false;
                        break;
                    case "6":
                        schedule.IsOnSaturday = false;
                        break;
                    case "7":
                        schedule.IsOnSunday = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Legacy counterpart of the overload above. Each entry of `number_values` from "1" to "7"
        /// clears one weekday flag, Monday first; other entries, such as empty strings, are
        /// ignored.
        /// </summary>
        public void SetSchedulesParams(Schedule schedule, List<string> number_values)
        {
            foreach (var number_value in number_values)
            switch (number_value)
            {
                    case "1":
                        schedule.IsOnMonday = false;
                        break;
                    case "2":
                        schedule.IsOnTuesday = false;
                        break;
                    case "3":
                        schedule.IsOnWednesday = false;
                        break;
                    case "4":
                        schedule.IsOnThursday = false;
                        break;
                    case "5":
                        schedule.IsOnFriday = false;
                        break;
                    case "6":
                        schedule.IsOnSaturday = false;
                        break;
                    case "7":
                        schedule.IsOnSunday = false;
                        break;
                }
        }

        /// <summary>
        /// Returns the schedule query whose columns the merge in `loadResults` reads. With the
        /// parameter-table model and instance "-1", schedules are found through process definitions
        /// whose `PROCESS_NAME` is listed. With the parameter-table model otherwise,
        /// `SCHEDULE_COMMENTS` is matched. With the legacy model, `SCHEDULE_DEF.custom_proc_name`
        /// is matched. The branches must stay in step with the request type chosen in
        /// `loadResults`.
        /// </summary>
        public string GetSchedulesFromDBMSSQLRequest(string[] schedulesNames, bool scheduleLogicUsingAC)
        {
            // `QuoteListItem` accepts names with or without surrounding quotes, so `'a'` and `a`
            // both become `'a'`.
            string namesList = string.Join(",", schedulesNames.Select(QuoteListItem));
            if (scheduleLogicUsingAC)
            {
                if (spd_instatce.Value == "-1")
                {
                    return "SELECT def.INSTANCE, def.SCHEDULE_COMMENTS, def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, params.PARAMETER_TYPE, params.NUMBER_VALUE FROM PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF espd, PACE_MASTER.DBO.EGL_SCHED_DEF def left JOIN PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS params ON params.SD_INSTANCE = def.INSTANCE where def.SPD_INSTANCE = espd.INSTANCE and espd.PROCESS_NAME in (" + namesList + ")";
                }
                else
                {
                    return "SELECT def.INSTANCE, def.SCHEDULE_COMMENTS, def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, params.PARAMETER_TYPE, params.NUMBER_VALUE FROM PACE_MASTER.DBO.EGL_SCHED_DEF def left JOIN PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS params ON params.SD_INSTANCE = def.INSTANCE where def.SCHEDULE_COMMENTS in (" + namesList + ")";
                }
            }
            else
            {
                return "SELECT def.INSTANCE, def.custom_proc_name, def.STOP_TIME, def.START_TIME, def.TIME_FREQ, def.ENABLE, def.sched_user_data FROM PACE_MASTER.DBO.SCHEDULE_DEF def where def.custom_proc_name in (" + namesList + ")";
            }
        }

        /// <summary>
        /// Strips one pair of surrounding single quotes, doubles any quotes left inside, then wraps
        /// the result again. For example, `'it's'` becomes `'it''s'`. A lone `'` is shorter than
        /// two characters, so it is not stripped and becomes `''''`.
        /// </summary>
        private static string QuoteListItem(string quoted)
        {
            string inner = quoted.Length >= 2 && quoted[0] == '\'' && quoted[quoted.Length - 1] == '\''
                ? quoted.Substring(1, quoted.Length - 2)
                : quoted;
            return "'" + inner.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Parses the text as an invariant-culture 64-bit integer and prints it back. For example,
        /// " 42 " becomes "42" and "+7" becomes "7". Non-numeric text throws `FormatException` and
        /// values outside the `long` range throw `OverflowException`, so only digits reach the
        /// delete query.
        /// </summary>
        private static string ToSqlInteger(string value)
        {
            return long.Parse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GenerateMSSQLRequestForGettingVersionOfSchedule()
        {
            return "SELECT PACE_MASTER.DBO.EAGLE_SCHEDULER.GET_SCHED_VERSION() as version";
        }

        public static string GetStreamIdFromDBMSSQLRequest(string stream_name)
        {
            // The stream name is inserted between quotes as given. The callers here also send the
            // name as the `streamName` bind parameter.
            return "SELECT def.MSG_STREAM_ID FROM MSGCENTER.DBO.MSG_STREAMS def where def.MSG_STREAM_TITLE = '" + stream_name + "'";
        }

        /// <summary>
        /// Builds the delete batch for one schedule. The instance is normalised by `ToSqlInteger`
        /// first, so an invalid instance throws before any text is built.
        /// </summary>
        public static string DeleteDBMSSQLRequest(string name, string instance, bool scheduleLogicUsingAC)
        {
            StringBuilder sb = new StringBuilder();
            instance = ToSqlInteger(instance);
            
            // Clears the schedule's parameter rows of types 1 and 8, the two types
            // `SetSchedulesParams` reads. It is appended only in the parameter-table branch.
            string body = "delete FROM PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS where PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS.SD_INSTANCE = " + instance + " and (PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 1 or PACE_MASTER.DBO.EGL_SCHED_DEF_PARAMS.PARAMETER_TYPE = 8);";
            if (scheduleLogicUsingAC)
            {
                sb.Append("begin ");
                // Removes the definition row only when it links to a process definition.
                sb.Append("delete from PACE_MASTER.DBO.EGL_SCHED_DEF where PACE_MASTER.DBO.EGL_SCHED_DEF.INSTANCE = " + instance + " and exists ( select PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.INSTANCE from PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF where PACE_MASTER.DBO.EGL_SCHED_DEF.SPD_INSTANCE = PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.INSTANCE ); ");
                // When the run-parameters table exists, its rows for the instance are deleted.
                // Otherwise the process definition with the schedule's name is deleted. Both
                // statements run through dynamic `EXECUTE`, so the text parses even when the table
                // is missing.
                sb.Append("IF OBJECT_ID('PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS') is not null EXECUTE ('DELETE FROM PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS WHERE PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS.SD_INSTANCE = " + instance + "');");
                sb.AppendLine("ELSE EXECUTE ('");
                // The name sits inside a literal that is itself inside the `EXECUTE` literal, so
                // each quote is written four times. For example, O'Neil becomes O''''Neil, which
                // the outer literal reduces to O''Neil and the inner statement reads as O'Neil.
                sb.Append("delete from PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF where PACE_MASTER.DBO.EGL_SCHED_PROCESS_DEF.PROCESS_NAME = ''" + name.Replace("'", "''''") + "''; ");
                sb.AppendLine("'); ");
                sb.Append(body);
                sb.Append("end;");
            }
            else
            {
                sb.Append("declare @l_new_spd_instance int;");
                sb.Append("begin ");
                // The legacy model keeps the schedule in a single row, so one delete by instance
                // is enough.
                sb.Append("delete from PACE_MASTER.DBO.SCHEDULE_DEF def where def.INSTANCE = " + instance + ";");
                sb.Append("end;");
            }
            return sb.ToString();
        }

        #region test sets definitions loading
        /// <summary>
        /// Reloads the test plans on a `BackgroundWorker` and passes them to `update` when done. A
        /// call made while a reload is flagged returns at once, and `update` is not called.
        /// `availableTestPlans` is cleared first so editors opened meanwhile get no stale list.
        /// </summary>
        public void loadTestSetDefinitions(Action<IEnumerable<TestSuiteModel>> update)
        {
            if (IsLoadingTestSets) return;

            availableTestPlans = null;
            var testPlans = new List<TestSuiteModel>();
            var worker = new BackgroundWorker();

            DoWorkEventHandler handler = null;
            handler = (sender, args) =>
            {
                // The handler unsubscribes itself, so the worker runs it only once.
                worker.DoWork -= handler;
                IsLoadingTestSets = true;
                try
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\eis\\regression_tool\\tmp\\testsuitesinfo\\";
                    path = Utils.AddExtendedLengthPathPrefix(path);

                    string br_path = "auto_tester/testsuitesinfo/";
                    // Copies the region folder into the local temp folder, which is then scanned
                    // for `.cfg` files.
                    Tester.ExportFromRegion(br_path, path);
                    DirectoryInfo info = new DirectoryInfo(path);

                    foreach (var file in info.EnumerateFiles())
                    {
                        if (file.Name.ToString().EndsWith(".cfg"))
                        {
                            String sFileName = System.IO.File.ReadAllText(file.FullName);
                            JObject jsonObj;
                            try
                            {
                                // Unparseable files and files without an `id` are skipped one by
                                // one. Any other exception stops the scan silently, and the plans
                                // gathered so far are still delivered.
                                jsonObj = JObject.Parse(sFileName);
                            }
                            catch
                            {
                                continue;
                            }
                            if ((string)jsonObj["id"] == null)
                            {
                                continue;
                            }
                            var id = (string)jsonObj["id"];
                            if ((string) jsonObj["class"] == "TestPlan")
                            {
                                var testPlan = new TestSuiteModel(jsonObj);

                                testPlans.Add(testPlan);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            };
            worker.DoWork += handler;
            // `RunWorkerCompleted` is raised through the caller's synchronization context, on the
            // UI thread when started from it. The flag is cleared only after `update` has run.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                availableTestPlans = testPlans;
                update?.Invoke(testPlans);
                IsLoadingTestSets = false;
            };
            worker.RunWorkerAsync();
        }
        #endregion

       

        /// <summary>
        /// Copies each public property of `source` onto the same-named, writable, type-compatible
        /// property of `destination`. Values are assigned, not cloned, so reference-typed
        /// properties such as `RunProfile` end up shared. It is used for the editor backup and
        /// restore and for export and import.
        /// </summary>
        public static void CopyPropertyValues(object source, object destination)
        {
            var destProperties = destination.GetType().GetProperties();

            foreach (var sourceProperty in source.GetType().GetProperties())
            {
                foreach (var destProperty in destProperties)
                {
                    if (destProperty.Name == sourceProperty.Name &&
                        destProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType) &&
                        destProperty.CanWrite)
                    {
                        destProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// A single snapshot, overwritten each time an editor opens. Restoring is correct only for
        /// the schedule edited last.
        /// </summary>
        Schedule backupSchedule = new Schedule();


        /// <summary>
        /// The editor edits the schedule object in place, so saving only updates the bookkeeping. A
        /// new schedule is added to the grid and its name recorded. An existing one drops the name
        /// from the snapshot and records the current one; renaming "A" to "B" removes "A" and adds
        /// "B".
        /// </summary>
        void onSaveClicked(Schedule schedule)
        {
            if (!schedulesCollection.Contains(schedule))
            {
                schedulesCollection.Add(schedule);
                existingSchedulesNames.Add(schedule.ScheduleName);
            }
            else
            {
                existingSchedulesNames.Remove(backupSchedule.ScheduleName);
                if (!existingSchedulesNames.Contains(schedule.ScheduleName))
                {
                    existingSchedulesNames.Add(schedule.ScheduleName);
                }
            }
        }

        /// <summary>
        /// Undoes unsaved in-place edits by copying the snapshot back. A new schedule that was
        /// never added is not in the collection and is left alone.
        /// </summary>
        void onCloseClicked(Schedule schedule)
        {
            if (schedulesCollection.Contains(schedule))
            {
                int index = schedulesCollection.IndexOf(schedule);
                CopyPropertyValues(backupSchedule, schedulesCollection[index]);
            }
        }

        /// <summary>
        /// Removes the schedule from its test-plan file and from the region database. The file is
        /// written back only after the database accepted the delete, and the row disappears from
        /// the grid only after both succeed.
        /// </summary>
        private void DeleteScheduleClick(object sender, MouseButtonEventArgs e)
        {
            if (!RegionConfigs.canUserScheduleTestPlans)
            {
                TaskDialog.Show(new TaskDialogOptions()
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "You are not allowed to schedule test plans execution",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
                return;
            }
            // The delete template places an `Image` whose data context is the row's schedule.
            var img = sender as Image;
            object temp = img.DataContext;
            var currentSchedule = temp as Schedule;

            var res = TaskDialog.Show(new TaskDialogOptions()
            {
                Owner = SolmeNex.Core.Utils.ActiveWindow,
                Title = "Information",
                Content = "Do you really want to delete the schedule: '" + currentSchedule.ScheduleName + "'?",
                CommonButtons = TaskDialogCommonButtons.YesNo,
                AllowDialogCancellation = false,
                MainIcon = VistaTaskDialogIcon.Warning
            });
            if (res.Result != TaskDialogSimpleResult.Yes) return;
            try
            {
                if (schedulesCollection != null && currentSchedule != null)
                {
                    var fileManager = new FileManager();
                    SolmeNex.DataExchange.FileManager.FileInfo file = new SolmeNex.DataExchange.FileManager.FileInfo();

                    string path = string.Empty;


                    // curTestPlanDefinitions is never filled here, so the path is always taken
                    // from the testsuitesinfo folder, which the schedules are listed from and
                    // saved to, with testplandefs as the fallback.
                    if (curTestPlanDefinitions != null && curTestPlanDefinitions.ContainsKey(currentSchedule.TestPlanName))
                    {
                        file = fileManager.GetDataFromFile(new FileManager.FileInfo { FileName = curTestPlanDefinitions[currentSchedule.TestPlanName] });
                        path = curTestPlanDefinitions[currentSchedule.TestPlanName];
                    }
                    else
                    {
                        // The file is looked up in the `testsuitesinfo` folder first. If that
                        // returns no data, the `testplandefs` folder is used instead, and `path`
                        // records where the copy will be written.
                        file = fileManager.GetDataFromFile(new FileManager.FileInfo { FileName = "/auto_tester/testsuitesinfo/" + currentSchedule.TestPlanName + ".cfg" });
                        path = "/auto_tester/testsuitesinfo/" + currentSchedule.TestPlanName + ".cfg";
                        if (file.FileData == null) 
                        {
                            file = fileManager.GetDataFromFile(new FileManager.FileInfo { FileName = "/auto_tester/testplandefs/" + currentSchedule.TestPlanName + ".cfg" });
                            path = "/auto_tester/testplandefs/" + currentSchedule.TestPlanName + ".cfg";
                        }
                    }

                    var testPlan = JObject.Parse(file.FileData);

                    List<SolmeNex.DataExchange.FileManager.FileInfo> outFiles = new List<SolmeNex.DataExchange.FileManager.FileInfo>();

                    // The array is copied before it is cleared, so every schedule except the one
                    // with the matching `scheduleName` can be added back.
                    var oldShedulesCollection = new JArray((JArray)testPlan["schedules"]);
                    ((JArray)testPlan["schedules"]).Clear();

                    foreach (var schedule in oldShedulesCollection)
                    {
                        if (((JValue)schedule["scheduleName"]).ToString() != currentSchedule.ScheduleName)
                        {
                            ((JArray)testPlan["schedules"]).Add(schedule);
                        }
                    }
                    outFiles.Add(new SolmeNex.DataExchange.FileManager.FileInfo { FileData = testPlan.ToString(Newtonsoft.Json.Formatting.None), FileName = path });

                    // Builds the delete from the schedule's name and instance. An instance that is
                    // not an integer throws here, and the catch below reports it.
                    string query = DeleteDBMSSQLRequest(currentSchedule.ScheduleName, currentSchedule.Instance, scheduleVersionUsingAC);


                    // The parameter-table model sends the instance and name as bind parameters.
                    // The legacy model sends only the instance, which matches what its query uses.
                    string sCmdRequest = scheduleVersionUsingAC?SolmeNex.Core.SQLRequests.GenerateEventRequest(SubMsgTypeEnum.SQLRequestSchedService, query, MsgTypeEnum.DBRequest, new List<SQLBindInputParameter>() {
                            new SQLBindInputParameter("instance", "I", currentSchedule.Instance),
                            new SQLBindInputParameter("name", "S", currentSchedule.ScheduleName)
                    }): SolmeNex.Core.SQLRequests.GenerateEventRequest(SubMsgTypeEnum.SQLRequestOldSchedService, query, MsgTypeEnum.DBRequest, new List<SQLBindInputParameter>() {
                            new SQLBindInputParameter("instance", "I", currentSchedule.Instance)
                    });

                    String error = "";
                    fileManager = new FileManager();
                    var result = fileManager.SendDBRequest(sCmdRequest, ref error);
                    // A non-empty error text from the database request becomes the exception
                    // reported below.
                    Exception exc = string.IsNullOrEmpty(error) ? null : new Exception(error);
                    // The test-plan file is saved only when the region deleted the schedule.
                    if (exc == null)
                        Utils.SaveByList(outFiles, out exc, true);
                    if (exc != null)
                    {
                        DialogService.ReportException(exc.Message, "", "");
                        return;
                    }
                    // Local state changes last, so a failed delete leaves both the grid and the
                    // taken names unchanged.
                    existingSchedulesNames.Remove(currentSchedule.ScheduleName);
                    schedulesCollection.Remove(currentSchedule);
                }

            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to delete schedule", ex);
            }
        }

        /// <summary>
        /// Opens the editor on a left click on a schedule cell. The event is marked handled before
        /// the checks, so other buttons are consumed too.
        /// </summary>
        private void EditScheduleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            var eventSender = sender as DataGridCell;
            if (eventSender == null)
            {
                return;
            }
            var schedule = eventSender.DataContext as Schedule;
            if (schedule == null)
            {
                return;
            }
            openScheduleEditor(schedule);
        }

        Scheduler openScheduler;
        /// <summary>
        /// Creates the editor over the existing or new schedule object. It receives null test plans
        /// while a background reload runs. The snapshot must be taken before the dialog opens,
        /// because the close handler restores from it.
        /// </summary>
        private void openScheduleEditor(Schedule schedule)
        {
            var editor = IsLoadingTestSets ? new Scheduler(RegionConfigs, stream_id, spd_instatce, existingSchedulesNames, scheduleVersionUsingAC, schedule, true, null) : new Scheduler(RegionConfigs, stream_id, spd_instatce, existingSchedulesNames, scheduleVersionUsingAC, schedule, true, availableTestPlans);
            
            editor.saveRequested += o => { onSaveClicked(o); };
            // Clears the loading flag before calling `loadTestSetDefinitions`, so an editor's
            // refresh request always starts a reload even if one is running.
            editor.refreshTestDefinitionsRequested += update => {
                IsLoadingTestSets = false;
                loadTestSetDefinitions(update);
                
            };
            // Restores the schedule this editor was opened for, which is the one just copied into
            // `backupSchedule`.
            editor.closeRequested += () => { onCloseClicked(schedule); };

            CopyPropertyValues(schedule, backupSchedule);
            openScheduler = editor;

            var options = new WindowOptions()
            {
                Title = "Schedule Editor",
                SizeType = WindowOptions.SizeTypeEnum.OwnerRelative,
                Height = 0.7,
                Width = 0.8,
                MinHeight = 150,
                MinWidth = 250,
                StartupLocation = WindowStartupLocation.CenterOwner
            };

            DialogService.ShowDialog(editor, options);
        }

        /// <summary>
        /// Closes the window, then restores the schedule shown in its `Scheduler` content from the
        /// snapshot. This discards unsaved edits the same way the editor's own close does.
        /// </summary>
        public void OnCloseWindow(object target, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var window = target as Window;

            SystemCommands.CloseWindow(window);
            var schedule =
                     (window.Content as Scheduler).ScheduleContext.Model;
            if (schedule != null)
            {
                onCloseClicked(schedule);
            }
        }

        /// <summary>
        /// Context-menu entry for the same editor; the schedule comes from the menu item's data
        /// context.
        /// </summary>
        private void EditScheduleClick(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu == null)
            {
                return;
            }
            var schedule = menu.DataContext as Schedule;
            if (schedule == null)
            {
                return;
            }
            openScheduleEditor(schedule);
        }

        /// <summary>
        /// Run once after the stream lookup in `loadResults`. The update is skipped unless the
        /// run-parameters table exists, and is executed dynamically so the text parses without that
        /// table.
        /// </summary>
        public static string GetChangeTypeOnDataToOnScheduleMSSQLRequest(string stream_name)
        {
            return "begin IF OBJECT_ID('PACE_MASTER.DBO.EGL_SCHED_DEF_RUNPARAMS') is not null EXECUTE ('UPDATE PACE_MASTER.DBO.EGL_SCHED_DEF SET PACE_MASTER.DBO.EGL_SCHED_DEF.FREQ_TYPE = 3 where PACE_MASTER.DBO.EGL_SCHED_DEF.SCHEDULE_COMMENTS = ''" + stream_name + "'''); end; ";
        }

        /// <summary>
        /// `MAX` gives a single value even when several definitions share the stream name.
        /// `loadResults` renames that column before parsing.
        /// </summary>
        public static string GetSPDInstanceFromDBMSSQLRequest(string stream_name)
        {
            return "SELECT MAX(def.SPD_INSTANCE) FROM PACE_MASTER.DBO.EGL_SCHED_DEF def where def.SCHEDULE_COMMENTS = '" + stream_name + "'";
        }

        /// <summary>
        /// Shared by export and import, so a file saved by one is offered by the other.
        /// </summary>
        private const string SchedulesFileFilter = "Schedules (*.json)|*.json|All files (*.*)|*.*";

        private void ExportScheduleClick(object sender, RoutedEventArgs e)
        {
            // Works from either a row's context menu or another element whose data context is a
            // schedule; other senders do nothing.
            var schedule = (sender as FrameworkElement)?.DataContext as Schedule;
            if (schedule != null)
            {
                ExportSchedules(new[] { schedule });
            }
        }

        private void ExportAllSchedulesClick(object sender, RoutedEventArgs e)
        {
            ExportSchedules(schedulesCollection);
        }

        /// <summary>
        /// Writes the schedules to a file the user picks, with the fields the editor saves; the
        /// instance and the schedule profile belong to the region and are left out.
        /// </summary>
        private void ExportSchedules(IEnumerable<Schedule> schedules)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog() { Filter = SchedulesFileFilter, FileName = "schedules.json" };
            if (dialog.ShowDialog() != true) return;
            try
            {
                // For example, an `EveryTime` of 01:30:00 is written as 5400 seconds. The
                // notification profile is reduced to its file name without extension.
                // `CopyPropertyValues` runs after the initializer, so a same-named writable
                // property of `Schedule` would replace an initializer value.
                ScheduleExport.Write(dialog.FileName, schedules.Select(schedule =>
                {
                    var item = new ScheduleExport()
                    {
                        RunProfilePath = schedule.RunProfile?.Path ?? string.Empty,
                        NotificationProfileId = System.IO.Path.GetFileNameWithoutExtension(schedule.NotificationProfilePath ?? string.Empty),
                        EveryTime = schedule.EveryTime.TimeOfDay.TotalSeconds
                    };
                    CopyPropertyValues(schedule, item);
                    return item;
                }).ToList());
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to export schedules", ex);
            }
        }

        /// <summary>
        /// Creates each schedule of the file the user picks as a new one, through the editor's
        /// save, which refuses bad or taken names, missing test plans and users not allowed to
        /// schedule. The schedules it refuses are listed at the end.
        /// </summary>
        private void ImportSchedulesClick(object sender, RoutedEventArgs e)
        {
            // The whole file is read before the first schedule is saved, but each schedule is
            // saved on its own, so a failure partway through keeps the ones already saved.
            var dialog = new Microsoft.Win32.OpenFileDialog() { Filter = SchedulesFileFilter };
            if (dialog.ShowDialog() != true) return;
            var refused = new StringBuilder();
            try
            {
                foreach (var item in ScheduleExport.Read(dialog.FileName))
                {
                    // A fresh `Schedule` has no instance, so the editor creates it rather than
                    // updating an existing one.
                    var schedule = new Schedule();
                    CopyPropertyValues(item, schedule);
                    // Reverses the export: 5400 becomes `DateTime.MinValue` plus 01:30:00.
                    schedule.EveryTime = DateTime.MinValue + TimeSpan.FromSeconds(item.EveryTime);
                    if (!string.IsNullOrEmpty(item.RunProfilePath))
                        schedule.RunProfile = new RunProfileRecord(item.RunProfilePath, false);
                    var editor = new Scheduler(RegionConfigs, stream_id, spd_instatce, existingSchedulesNames, scheduleVersionUsingAC, schedule, true, availableTestPlans);
                    // Hooking the save event adds each accepted schedule to the grid and to the
                    // taken names. A later item with the same name is then refused.
                    editor.saveRequested += onSaveClicked;
                    string error;
                    try
                    {
                        // `SaveAsNewSchedule` returns an error text, empty on success. An
                        // exception from it counts as a refusal of that item only.
                        error = editor.SaveAsNewSchedule();
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                    if (!string.IsNullOrEmpty(error))
                        refused.AppendLine("'" + item.ScheduleName + "': " + error);
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to import schedules", ex);
                return;
            }
            if (refused.Length > 0)
                DialogService.ShowInfo("These schedules were not imported:" + Environment.NewLine + refused, "");
        }

        /// <summary>
        /// Mirrors the grid selection in each schedule's `InSelect` flag. Removed cells are
        /// processed before added ones, so a row that is in both ends up selected. With full-row
        /// selection each row arrives once per cell, which just sets the same flag again.
        /// </summary>
        private void paramsDataGrid_DG_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (dc == null) return;

            if (e.RemovedCells.Count > 0)
            {
                foreach (var removedCell in e.RemovedCells)
                {
                    var removedSchedule = removedCell.Item as Schedule;
                    if (removedSchedule != null)
                    {
                        removedSchedule.InSelect = false;
                    }
                }
            }

            if (e.AddedCells.Count > 0)
            {
                foreach (var addedCell in e.AddedCells)
                {
                    var addedSchedule = addedCell.Item as Schedule;
                    if (addedSchedule != null)
                    {
                        addedSchedule.InSelect = true;
                    }
                }
            }
        }

        private void Click_ColumnHeader(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader sen = sender as DataGridColumnHeader;

            if (sen == null) return;

            if (sen.Content == null) return;

            // Matches the clicked header text against the grid's columns. The first column with an
            // equal header becomes current, or null when none matches.
            dc.DataGridSchedules.CurrentColumn = paramsDataGrid.parametersDataGrid.Columns.Where(x => x.Header.Equals(sen.Content)).FirstOrDefault();
        }

        /// <summary>
        /// Starts a new schedule in the editor. The schedule reaches the grid only through
        /// `onSaveClicked`, so closing without saving leaves nothing behind.
        /// </summary>
        private void paramsDataGrid_DG_AddNewRow_Click(object sender, RoutedEventArgs e)
        {
            if (!RegionConfigs.canUserScheduleTestPlans)
            {
                TaskDialog.Show(new TaskDialogOptions()
                {
                    CustomButtons = new[] { "&OK" },
                    Content = "You are not allowed to schedule test plans execution",
                    Owner = SolmeNex.Core.Utils.ActiveWindow,
                    Title = "Warning",
                    MainIcon = VistaTaskDialogIcon.Warning
                });
                return;
            }
            var schedule = new Schedule();
            openScheduleEditor(schedule);
        }

        /// <summary>
        /// Loads the job view once, and only when its tab is selected. The flag is cleared before
        /// refreshing so later `Loaded` events skip the reload.
        /// </summary>
        private void JobPresenterView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!JobTabItem.IsSelected)
                return;

            var view = sender as PlanAddedToJobPresenterView;
            if (!view.RequireLoading)
                return;

            var viewModel = view.ViewModel;

            // `stream_id` is null when `loadResults` found no stream; the view model then keeps
            // its own value.
            if (stream_id != null)
            {
                viewModel.StreamId = stream_id;
            }

            view.RequireLoading = false;

            viewModel.RefreshAvailableRecords();
        }

        private void paramsDataGrid_DG_PART_SelectAllHeaderButton_PreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Swallows the release on the grid's select-all corner button so it has no effect.
            e.Handled = true;
        }


        #region value converters
        /// <summary>
        /// Formats a `DateTime` as a 24-hour time of day, for example `DateTime.MinValue` plus 5400
        /// s gives "01:30:00". Any other value, null included, shows as an empty string. It only
        /// converts one way.
        /// </summary>
        public class LongTimeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                var time = value as DateTime?;
                return time != null ? time.Value.ToString("HH:mm:ss") : String.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps the stored `FromTime` to a label: 0 gives "Start Time", any other integer gives
        /// "Stop Time", and a non-integer gives null.
        /// </summary>
        class FromTimeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                var fromTime = value as int?;
                return fromTime != null ? (fromTime.Value == 0 ? "Start Time" : "Stop Time") : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        
    }
}
