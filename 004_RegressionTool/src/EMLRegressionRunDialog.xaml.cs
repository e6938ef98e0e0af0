using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using SolmeNex.DataExchange;

namespace RegressionTool
{
    /// <summary>
    /// The run tab: starts a test case or test plan on the region through the back-end workflow
    /// (or follows a run already going), and shows the run's progress and log until it ends.
    /// </summary>
    public partial class EMLRegressionRunDialog : UserControl
    {
        public enum RunType { NEW, RESUME }

        private readonly Configs configs;
        private TestNameWithType test;
        private string resultsName;
        private string runProfilePath;
        private string correlationId;
        private RunResults results;
        private Thread poller;
        private int logLinesShown;
        private readonly OutputWriter log;

        /// <summary>resultsName names the run's results folder on a region without the file operations API.</summary>
        public EMLRegressionRunDialog(Configs configs, string correlationId, TestSet testSet, RunType runType, TestNameWithType test, string runProfilePath = null, string resultsName = null)
        {
            InitializeComponent();
            this.configs = configs;
            this.resultsName = resultsName;
            log = new OutputWriterToRichTextBox(logBox);
            this.test = test;
            this.runProfilePath = runProfilePath;
            if (runType == RunType.RESUME)
                StartTesting(correlationId, testSet, runType, test, runProfilePath);
        }

        private bool IsRunning => poller != null;

        /// <summary>A run started with a run profile can be run again with the same overrides.</summary>
        public bool IsRunWithOverridesEnable => test != null && !string.IsNullOrEmpty(runProfilePath) && !IsRunning;

        public void RunWithOverrides() => StartTesting(null, null, RunType.NEW, test, runProfilePath);

        /// <summary>Runs the test of this tab again.</summary>
        public void StartTesting() => StartTesting(null, null, RunType.NEW, test, runProfilePath);

        /// <summary>
        /// NEW starts the back-end workflow for the test (with the run profile's overrides when
        /// given), under a new correlation id; RESUME follows the run with the given id.
        /// </summary>
        public void StartTesting(string correlationId, TestSet testSet, RunType runType, TestNameWithType test, string runProfilePath = null)
        {
            StopTesting();
            this.test = test ?? this.test;
            this.runProfilePath = runProfilePath;
            if (runType == RunType.NEW)
            {
                if (this.test == null)
                    throw new WarningException("Open the test case or test plan to run first.");
                correlationId = Guid.NewGuid().ToString();
                resultsName = null;
                var parameters = new Dictionary<string, string> { { "TestName", this.test.Name }, { "TestType", this.test.Type.ToString() } };
                if (!string.IsNullOrEmpty(runProfilePath))
                    parameters["RunProfilePath"] = runProfilePath;
                WSWelriLorAnsw answer = WSWelriLor.WSRunWorkflow(GlobalConfigs.BACK_END_WORKFLOW_NAME, parameters, guid: correlationId).Result;
                if (answer.isNegative)
                    throw new Exception("Failed to start the run. Reason: " + answer.message);
                log.println("Started " + this.test.Name + " (" + correlationId + ")", null);
            }
            this.correlationId = correlationId;
            results = null;
            logLinesShown = 0;
            GlobalConfigs.regionControlOfRunningCycle = configs.regionWindow;
            poller = new Thread(FollowRun) { IsBackground = true };
            poller.Start();
            UpdateToolbarStatus(null);
        }

        /// <summary>
        /// Downloads the run's progress, results and log every little while and shows them, until
        /// the run has finished or the tab stops following it.
        /// </summary>
        private void FollowRun()
        {
            // A poller that StopTesting let go touches the tab no more.
            Thread self = Thread.CurrentThread;
            string folder = Path.Combine(GlobalConfigs.DownloadFolder, correlationId);
            try
            {
                string name = resultsName ?? RunResults.NameOf(configs, correlationId);
                do
                {
                    RunResults.Download(configs, name, correlationId, folder);
                    Dispatcher.Invoke(() =>
                    {
                        if (poller != self)
                            return;
                        results = results ?? new RunResults(configs, folder, name, correlationId);
                        results.Show(resultsTable, plansTable, TabControl, true);
                        string logFile = Utils.AddExtendedLengthPathPrefix(Path.Combine(folder, GlobalConfigs.LOG_FILE_NAME));
                        string[] lines = File.Exists(logFile) ? File.ReadAllLines(logFile) : new string[0];
                        foreach (string line in lines.Skip(logLinesShown))
                            log.println(line, null, true);
                        logLinesShown = lines.Length;
                    });
                    if (poller == self && !results.IsFinished)
                        Thread.Sleep(GlobalConfigs.WAIT_BEFORE_RERUN_TIME);
                }
                while (poller == self && !results.IsFinished);
                if (poller == self)
                    log.println("The run has finished.", null);
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception e)
            {
                log.println("Failed to read the run's progress. Reason: " + e.Message, Colors.Red, null);
            }
            finally
            {
                // Posted, so the poller never waits on the UI thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (poller != self)
                        return;
                    poller = null;
                    GlobalConfigs.regionControlOfRunningCycle = null;
                    UpdateToolbarStatus(null);
                }));
            }
        }

        /// <summary>Stops following the run without waiting for the poller; the run itself goes on.</summary>
        public void StopTesting()
        {
            if (IsRunning)
            {
                poller.Interrupt();
                poller = null;
                GlobalConfigs.regionControlOfRunningCycle = null;
            }
        }

        /// <summary>Cancels the run on the region.</summary>
        public void CancelTesting()
        {
            if (correlationId == null)
                return;
            Utils.CancelRun(correlationId, out string message, out string details, out int? code, throwException: true);
            log.println("Cancelled the run.", null);
        }

        public void DeleteResults() => results?.Delete();

        public bool exportToExcel() => results?.ExportToExcel() ?? false;

        public void openMonitoring() => results?.OpenMonitoring();

        public void UpdateToolbarStatus(TabItem tab)
        {
            RunResults.UpdateToolbarStatus(TabControl, tab);
            GlobalConfigs.toolbarInfo.IsStartCycleEnabled = !IsRunning && test != null;
            GlobalConfigs.toolbarInfo.IsStopCycleEnabled = IsRunning;
            GlobalConfigs.toolbarInfo.IsOpenMonitoringEnabled = correlationId != null;
            GlobalConfigs.toolbarInfo.IsExportToExcelEnabled = results != null;
            GlobalConfigs.toolbarInfo.IsRunWithOverridesEnabled = IsRunWithOverridesEnable;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == TabControl)
                UpdateToolbarStatus(null);
        }
    }
}
