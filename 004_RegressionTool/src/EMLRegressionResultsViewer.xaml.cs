using System.IO;
using System.Windows.Controls;

namespace RegressionTool
{
    /// <summary>A tab that shows the results of a finished run, downloaded into a local folder.</summary>
    public partial class EMLRegressionResultsViewer : UserControl
    {
        private readonly RunResults results;

        public Utils.TestPlanTypeEnum TestPlanType => results.TestPlanType;

        /// <summary>Results of a run kept on the region: its files are downloaded first.</summary>
        public EMLRegressionResultsViewer(Configs configs, string resultsName, string correlationId)
            : this(configs, Download(configs, resultsName, correlationId), resultsName, correlationId)
        {
        }

        /// <summary>Downloads the run's files into a download sub-folder named after the results.</summary>
        internal static string Download(Configs configs, string resultsName, string correlationId)
        {
            string folder = Path.Combine(GlobalConfigs.DownloadFolder, resultsName);
            RunResults.Download(configs, resultsName, correlationId, folder);
            return folder;
        }

        public EMLRegressionResultsViewer(Configs configs, string resultsFolder, string resultsName, string correlationId)
        {
            InitializeComponent();
            results = new RunResults(configs, resultsFolder, resultsName, correlationId);
            results.Show(resultsTable, plansTable, TabControl, false);
        }

        public bool IsTestcaseBasedTreeGridWriter() => results.Writer is TestcaseBasedTreeGridWriter;

        public bool exportToExcel() => results.ExportToExcel();

        public void openMonitoring() => results.OpenMonitoring();

        public void DeleteResults() => results.Delete();

        public void ClearAllFiltersAndSorting() => results.Writer.clearFilterByStatus();

        /// <summary>Marks this run as the baseline of its test plan on the region.</summary>
        public void markAsBaseline() => MarkRun("baseline");

        /// <summary>Marks this run as the last known good one of its test plan on the region.</summary>
        public void markAsLastKnownGood() => MarkRun("lastKnownGood");

        /// <summary>
        /// The marks are kept in baselines_and_lng.cfg next to the runs' results (the region's results
        /// storage location), a JSON object with the correlation ids of the marked runs by mark and
        /// test plan; a file that cannot be read is not replaced.
        /// </summary>
        private void MarkRun(string mark)
        {
            Utils.ExecuteActionInBackground(() =>
            {
                string path = results.Configs.GetResultsURL(GlobalConfigs.BASELINES_AND_LNG_CONFIG, false);
                bool exists = SolmeNex.DataExchange.Tester.GetFilesList(results.Configs.resultsStorageLocation, "EXPR#GetDirRoot()").Contains(GlobalConfigs.BASELINES_AND_LNG_CONFIG);
                var marks = exists ? Newtonsoft.Json.Linq.JObject.Parse(Utils.ReadFileFromRegion(path, true)) : new Newtonsoft.Json.Linq.JObject();
                if (!(marks[mark] is Newtonsoft.Json.Linq.JObject marked))
                    marks[mark] = marked = new Newtonsoft.Json.Linq.JObject();
                // The results are named "<test plan>_<correlation id>_...".
                int planEnd = results.Name.IndexOf("_" + results.CorrelationId);
                marked[planEnd > 0 ? results.Name.Substring(0, planEnd) : results.Name] = results.CorrelationId;
                SolmeNex.DataExchange.Tester.SaveFile("EXPR#GetDirRoot()", path, System.Text.Encoding.UTF8.GetBytes(marks.ToString()));
            }, "Marking the run...", "Saving", throwException: false);
        }

        public void UpdateToolbarStatus(TabItem tab) => RunResults.UpdateToolbarStatus(TabControl, tab);

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == TabControl)
                UpdateToolbarStatus(null);
        }
    }
}
