using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using Aga.Controls.Tree;
using OfficeOpenXml;
using RegressionTool.PRIVARARegressionTool;

namespace RegressionTool
{
    /// <summary>
    /// The results of one run kept in a local folder (progress statuses, comparison results,
    /// summary and the files they name), shown as a results table. The run and results tabs
    /// both show their run through it.
    /// </summary>
    public class RunResults
    {
        public Configs Configs { get; }
        public string Folder { get; }
        public string Name { get; }
        public string CorrelationId { get; }
        public TableWriter Writer { get; private set; }
        public Utils.TestPlanTypeEnum TestPlanType { get; private set; } = Utils.TestPlanTypeEnum.SIMPLE;
        /// <summary>False while a progress status is still in progress or a test case has not started.</summary>
        public bool IsFinished { get; private set; }

        public RunResults(Configs configs, string folder, string name, string correlationId)
        {
            Configs = configs;
            Folder = folder.EndsWith("\\") ? folder : folder + "\\";
            Name = name;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// The name the results tree gives the run's results (plan_id_user_time): made of the run's listing
        /// where the region lists runs, else the entry of the results storage location named with the
        /// correlation id, without its extension.
        /// </summary>
        public static string NameOf(Configs configs, string correlationId)
        {
            if (configs.IsVersionSupportsGetListingRuns())
            {
                var run = Utils.GetListOfRuns(new[] { correlationId }).SelectMany(day => day["runs"]).First(r => (string)r["correlationID"] == correlationId);
                return (string)run["testPlanName"] + "_" + correlationId + "_" + (string)run["username"] + "_" + (string)run["startDate"];
            }
            return Path.GetFileNameWithoutExtension(SolmeNex.DataExchange.Tester.GetFilesList(configs.resultsStorageLocation, "EXPR#GetDirRoot()").First(f => f.Contains("_" + correlationId + "_")));
        }

        /// <summary>
        /// Downloads the run's files into folder: through GET_INITIAL_FILES_FOR_RUN where the region has
        /// the file operations API, otherwise the run's folder (resultsName) under the region's results
        /// storage location with its subfolders.
        /// </summary>
        public static void Download(Configs configs, string resultsName, string correlationId, string folder)
        {
            if (configs.IsVersionSupportsFileOperationsAPI())
            {
                Utils.GetInitialFilesForRunAndSave(correlationId, folder, out string message, out string details, out int? code, throwException: true);
                return;
            }
            SolmeNex.DataExchange.Tester.ExportFromRegion(configs.GetResultsURL(resultsName, false), folder, "EXPR#GetDirRoot()");
        }

        /// <summary>
        /// Reads the folder's results into the table (plansTable for JMS and performance plans); the writer opens the comparison dialogs as
        /// tabs of tabControl. The progress document's root names the plan type (testPlanType)
        /// and the comparison document version (version, 1.0 when absent).
        /// </summary>
        public void Show(TreeList table, DataGrid plansTable, TabControl tabControl, bool isForLiveMonitoring)
        {
            var progress = new XmlDocument();
            progress.Load(Utils.AddExtendedLengthPathPrefix(Folder + GlobalConfigs.PROGRESS_STATUSES_FILE_NAME));
            XmlElement root = progress.DocumentElement;
            TestPlanType = Enum.TryParse(root.GetAttribute("testPlanType"), true, out Utils.TestPlanTypeEnum type) ? type : Utils.TestPlanTypeEnum.SIMPLE;
            string version = root.HasAttribute("version") ? root.GetAttribute("version") : "1.0";
            if (Writer == null)
            {
                Writer = TestPlanType == Utils.TestPlanTypeEnum.SIMPLE ? new FileBasedTreeGridWriter(tabControl, isForLiveMonitoring, Configs)
                    : TestPlanType == Utils.TestPlanTypeEnum.JMS_INBOUND || TestPlanType == Utils.TestPlanTypeEnum.JMS_OUTBOUND ? new JMSTreeGridWriter(tabControl, isForLiveMonitoring, Configs.canUserApprove, Configs)
                    : TestPlanType == Utils.TestPlanTypeEnum.PERFORMANCE || TestPlanType == Utils.TestPlanTypeEnum.PERFORMANCE_EXTRACT ? new PerformanceTreeGridWriter(tabControl, isForLiveMonitoring, Configs.canUserApprove, Configs)
                    : (TableWriter)new TestcaseBasedTreeGridWriter(tabControl, isForLiveMonitoring, Configs.canUserApprove, Configs);
                Writer.setRunCorrId(CorrelationId);
                Writer.setCorrId(CorrelationId);
                Writer.setRemoteFolder(Name);
                // The JMS and performance writers fill a data grid, the others the tree.
                bool inGrid = Writer is JMSTreeGridWriter || Writer is PerformanceTreeGridWriter;
                plansTable.Visibility = inGrid ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                table.Visibility = inGrid ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                Writer.assignToTable(inGrid ? (Control)plansTable : table);
            }
            // Every file of the folder is offered by name to the rows that refer to one.
            Dictionary<string, string> files = new DirectoryInfo(Utils.AddExtendedLengthPathPrefix(Folder)).EnumerateFiles("*", SearchOption.AllDirectories)
                .GroupBy(f => f.Name).ToDictionary(g => g.Key, g => g.First().FullName);
            Utils.composeTableByDiffDocAndProgressDoc(Writer, Folder + GlobalConfigs.ITOO_COMPARISON_RESULTS_NAME, progress, Folder, version, TestPlanType,
                Folder + GlobalConfigs.SUMMARY_NAME, files, out var statistics, out bool hasStatistics, out int testCasesCount, out int notCompletedPrior,
                out int notCompletedCurrent, out string priorRunCorrelationId);
            Writer.finalizeStatuses();
            int started = root.GetElementsByTagName("progressStatus").Count;
            IsFinished = started >= testCasesCount && !root.GetElementsByTagName("status").Cast<XmlNode>().Any(s => s.InnerText == ProgressStatus.State.IN_PROGRESS.ToString());
        }

        /// <summary>Saves the results table as an Excel sheet where the user chooses; false when cancelled.</summary>
        public bool ExportToExcel()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = Name + ".xlsx", DefaultExt = ".xlsx", Filter = "Microsoft Excel 2007-2013 XML (.xlsx)|*.xlsx" };
            if (Writer == null || dialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) != true)
                return false;
            using (var package = new ExcelPackage())
            {
                Writer.addTableAsSheet(package, "Results", Folder, TableWriter.ExportStrategy.FULL, true);
                package.SaveAs(new FileInfo(dialog.FileName));
            }
            return true;
        }

        /// <summary>
        /// Opens the monitoring tool on the run, for the day the run started until now: the date the
        /// results name ends with (after its last '_', as the writers read it), else the download's date.
        /// </summary>
        public void OpenMonitoring()
        {
            DateTime started = DateTime.TryParseExact(Name.Split('_').Last(), new[] { "yyyy-MM-dd-HH-mm-ss", "yyyy-MM-dd" },
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime stamp)
                ? stamp.Date : File.GetCreationTime(Utils.AddExtendedLengthPathPrefix(Folder + GlobalConfigs.PROGRESS_STATUSES_FILE_NAME)).Date;
            (GlobalConfigs.mainWindow as EMLRegressionMainWindow).openMonitoring(CorrelationId, started, DateTime.Now, 0);
        }

        public void Delete()
        {
            Utils.DeleteFolder(Folder);
        }

        /// <summary>
        /// Sets the ribbon for the inner tab shown (or the selected one when null): the comments
        /// library and filters belong to comparison results.
        /// </summary>
        public static void UpdateToolbarStatus(TabControl tabControl, TabItem tab)
        {
            object content = (tab ?? tabControl.SelectedItem as TabItem)?.Content;
            var comparison = content as ComparisonResultsDialog;
            GlobalConfigs.toolbarInfo.IsCommentsLibraryEnabled = comparison != null;
            GlobalConfigs.toolbarInfo.IsClearAllFiltersEnabled = comparison?.FindDataGridView() != null;
            GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = content is IMultiComparisonResultsDialog && GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet;
        }
    }
}
