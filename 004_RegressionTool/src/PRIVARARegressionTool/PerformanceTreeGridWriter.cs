/*
 * Collects each test case's performance results into rows for a WPF data grid and an Excel sheet.
 * updateStatus creates a row the first time it sees a test case name, then fills that row from the
 * status and comparison arrays on the UI thread. It also keeps the raw measured values for the
 * details tab and the sheet export. allRows holds every row in creation order, and the grid-bound
 * rows collection is refilled from it by the status filter methods. The profile, comparison-detail
 * and correlation setters store values that the matching overrides read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using OfficeOpenXml;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.PerformanceDashboard;

namespace RegressionTool.PRIVARARegressionTool
{
    /// <summary>
    /// The results table of a performance test plan: one grid row per test case with the
    /// measured request times and resource use, as Utils.composeTableByDiffDocAndProgressDoc
    /// passes them to updateStatus.
    /// </summary>
    public class PerformanceTreeGridWriter : TableWriter
    {
        /// <summary>A test case's row; JMS rows add their message counts to it.</summary>
        public class PerformanceTableRow : NotifyPropertyChangedHelper
        {
            /// <summary>
            /// Backing store for every row property, keyed by property name through
            /// CallerMemberName. A property that was never set reads as its type's default.
            /// </summary>
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public PerformanceTableRow(int depth)
            {
                Depth = depth;
            }

            public int Depth { get; }

            /// <summary>
            /// Example: before it is set, Users reads null and ContainsFailedRequests reads false.
            /// Each property reads back only what its own setter stored, so the cast matches the
            /// stored type.
            /// </summary>
            private T Get<T>([CallerMemberName] string name = null) => values.TryGetValue(name, out object value) ? (T)value : default(T);

            /// <summary>
            /// Raises the change notification on every set, even when the value is the same.
            /// </summary>
            private void Set(object value, [CallerMemberName] string name = null)
            {
                values[name] = value;
                NotifyPropertyChanged(name);
            }

            public string ExpandText { get => Get<string>(); set => Set(value); }
            public string TestCaseDescription { get => Get<string>(); set => Set(value); }
            public string CorrelationId { get => Get<string>(); set => Set(value); }
            public string Duration { get => Get<string>(); set => Set(value); }
            public string WorkflowStatus { get => Get<string>(); set => Set(value); }
            public SolidColorBrush WorkflowStatusColor { get => Get<SolidColorBrush>(); set => Set(value); }
            public string ErrorMessage { get => Get<string>(); set => Set(value); }
            public string FeedType { get => Get<string>(); set => Set(value); }
            public string Parameters { get => Get<string>(); set => Set(value); }
            public string Users { get => Get<string>(); set => Set(value); }
            public string Runs { get => Get<string>(); set => Set(value); }
            public string Records { get => Get<string>(); set => Set(value); }
            public string Rate { get => Get<string>(); set => Set(value); }
            public string AverageResourceConsumption { get => Get<string>(); set => Set(value); }
            public string MemoryOverall { get => Get<string>(); set => Set(value); }
            public string CPUOverall { get => Get<string>(); set => Set(value); }
            public string MemoryPerProcess { get => Get<string>(); set => Set(value); }
            public string CPUPerProcess { get => Get<string>(); set => Set(value); }
            public string URL { get => Get<string>(); set => Set(value); }
            public string PerformanceLogFileName { get => Get<string>(); set => Set(value); }
            public string RequestFileName { get => Get<string>(); set => Set(value); }
            public string Mean { get => Get<string>(); set => Set(value); }
            public string Deviation { get => Get<string>(); set => Set(value); }
            public string Mean90 { get => Get<string>(); set => Set(value); }
            public string Deviation90 { get => Get<string>(); set => Set(value); }
            public string TotalRequests { get => Get<string>(); set => Set(value); }
            public string FailedRequests { get => Get<string>(); set => Set(value); }
            public string TotalRequestsProcessingTime { get => Get<string>(); set => Set(value); }
            public bool ContainsFailedRequests { get => Get<bool>(); set => Set(value); }
            public string ComparisonID { get => Get<string>(); set => Set(value); }
            public string ComparisonType { get => Get<string>(); set => Set(value); }
            public string ComparisonDetails { get => Get<string>(); set => Set(value); }
            public SolidColorBrush ComparisonDetailsColor { get => Get<SolidColorBrush>(); set => Set(value); }
            public string LinkAddress { get => Get<string>(); set => Set(value); }
            public string ButtonText { get => Get<string>(); set => Set(value); }
            /// <summary>
            /// default(Visibility) is Visible, so without the ContainsKey check rows with no
            /// comparison link would show a button. The button stays Collapsed until a link sets
            /// it.
            /// </summary>
            public Visibility ButtonVisibility { get => values.ContainsKey(nameof(ButtonVisibility)) ? Get<Visibility>() : Visibility.Collapsed; set => Set(value); }
            public Command ButtonCommand { get => Get<Command>(); set => Set(value); }
        }

        /// <summary>The grid columns, in the order of the values updateStatus receives after the status.</summary>
        private static readonly string[] COLUMNS = { "Feed Type", "Parameters", "Users", "Runs", "Records", "Rate", "Average Resource Consumption", "Memory Overall",
            "CPU Overall", "Memory Per Process", "CPU Per Process", "URL", "Log File", "Request File", "Result Metrics File", "Request Payload", "Request Headers",
            "Request Method", "LSCPU", "Mount", "Mean", "Deviation", "Mean 90%", "Deviation 90%", "Total Requests", "Failed Requests", "Total Requests Processing Time" };

        /// <summary>
        /// Every row, in creation order; the status filters rebuild the visible rows from this
        /// list.
        /// </summary>
        private readonly List<PerformanceTableRow> allRows = new List<PerformanceTableRow>();
        private readonly ObservableCollection<PerformanceTableRow> rows = new ObservableCollection<PerformanceTableRow>();
        /// <summary>
        /// One row per test case name, so repeated updateStatus calls update the same row.
        /// </summary>
        private readonly Dictionary<string, PerformanceTableRow> rowsByTestCaseName = new Dictionary<string, PerformanceTableRow>();
        /// <summary>
        /// The status array without its first entry, so index c lines up with COLUMNS[c]; the
        /// details tab and the sheet read it.
        /// </summary>
        private readonly Dictionary<string, string[]> valuesByTestCaseName = new Dictionary<string, string[]>();
        private readonly Dictionary<string, MismatchesProfileParser.MismatchesProfile> mismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();
        private readonly Dictionary<string, MismatchesProfileParser.MismatchesProfile> newMismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();
        private readonly Dictionary<string, string> testCaseToMismatchesProfilePath = new Dictionary<string, string>();
        private readonly Dictionary<string, Dictionary<string, string>> testCaseToComparisonDetailsName = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, Dictionary<string, string>> leftDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, Dictionary<string, string>> rightDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, Dictionary<string, string>> matchingDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private readonly TabControl tabControl;
        private readonly bool isForLiveMonitoring;
        private readonly bool canUserApprove;
        private readonly Configs configs;
        private string remoteFolderName;
        private string correlationId;
        private string runCorrelationId;

        public PerformanceTreeGridWriter(TabControl tabControl, bool isForLiveMonitoring, bool canUserApprove, Configs configs)
        {
            this.tabControl = tabControl;
            this.isForLiveMonitoring = isForLiveMonitoring;
            this.canUserApprove = canUserApprove;
            this.configs = configs;
        }

        /// <summary>
        /// These overrides expose the private state set by the methods below.
        /// </summary>
        public override Dictionary<string, Dictionary<string, string>> TestCaseToComparisonDetailsName => testCaseToComparisonDetailsName;
        public override bool IsForLiveMonitoring => isForLiveMonitoring;
        public override bool CanUserApprove => canUserApprove;
        public override Dictionary<string, Dictionary<string, string>> LeftDatasetDefinitionName => leftDatasetDefinitionName;
        public override Dictionary<string, Dictionary<string, string>> RightDatasetDefinitionName => rightDatasetDefinitionName;
        public override Dictionary<string, Dictionary<string, string>> MatchingDefinitionName => matchingDefinitionName;
        public override Configs Configs => configs;
        public override string RemoteFolderName => remoteFolderName;
        public override string CorrelationId => correlationId;
        public override string RunCorrelationId => runCorrelationId;
        public override TabControl TabControl => tabControl;
        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> MismatchesProfiles => mismatchesProfiles;
        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> NewMismatchesProfiles => newMismatchesProfiles;
        public override Dictionary<string, string> TestCaseToMismatchesProfilePath => testCaseToMismatchesProfilePath;

        public override void setMismatchesProfile(string testCaseName, MismatchesProfileParser.MismatchesProfile mismatchesProfile)
        {
            mismatchesProfiles[testCaseName] = mismatchesProfile;
            // Each call replaces both entries; the new profile is constructed from the given
            // profile's current and prior comments libraries.
            newMismatchesProfiles[testCaseName] = new MismatchesProfileParser.MismatchesProfile(mismatchesProfile.CurrentCommentsLibrary, mismatchesProfile.PriorCommentsLibrary);
        }

        public override MismatchesProfileParser.MismatchesProfile getMismatchesProfile(string testCaseName)
        {
            // An unknown test case name gives null rather than an exception.
            return mismatchesProfiles.TryGetValue(testCaseName, out var profile) ? profile : null;
        }

        public override void setMismatchesProfilePath(string testCaseName, string mismatchesProfilePath)
        {
            // Only the first non-empty path for a test case is kept; later paths, and null or
            // empty ones, are ignored.
            if (!string.IsNullOrEmpty(mismatchesProfilePath) && !testCaseToMismatchesProfilePath.ContainsKey(testCaseName))
                testCaseToMismatchesProfilePath.Add(testCaseName, mismatchesProfilePath);
        }

        public override void setComparisonResultsData(string comparisonResultPath, XmlDocument additionalComparisonDoc = null)
        {
        }

        public override void setComparisonDetails(string testCaseName, Dictionary<string, string> comparisonDetailFilesByFileName, Dictionary<string, string> leftDatasetDefinitions, Dictionary<string, string> rightDatasetDefinitions, Dictionary<string, string> matchingDefinitions)
        {
            // The first call for a test case wins. All four dictionaries are set together, so they
            // always hold the same test case keys.
            if (!testCaseToComparisonDetailsName.ContainsKey(testCaseName))
            {
                testCaseToComparisonDetailsName.Add(testCaseName, comparisonDetailFilesByFileName);
                leftDatasetDefinitionName[testCaseName] = leftDatasetDefinitions;
                rightDatasetDefinitionName[testCaseName] = rightDatasetDefinitions;
                matchingDefinitionName[testCaseName] = matchingDefinitions;
            }
        }

        public override void setJIRALink(string testCaseName, JiraLink jiraLink, string testCaseDescription)
        {
        }

        /// <summary>
        /// The last call wins for each of these three values.
        /// </summary>
        public override void setRemoteFolder(string remoteFolderPath) => remoteFolderName = remoteFolderPath;
        public override void setCorrId(string correlationId) => this.correlationId = correlationId;
        public override void setRunCorrId(string correlationId) => runCorrelationId = correlationId;

        /// <summary>
        /// Shows the rows in a data grid; other controls are left as they are. A double-clicked
        /// row opens its measured values as a details tab.
        /// </summary>
        public override void assignToTable(Control table)
        {
            // The grid binds to the rows collection itself, so rows added later and filter refills
            // appear without reassigning ItemsSource. Each call attaches another double-click
            // handler, but ShowTab reuses a tab with the same header.
            if (table is DataGrid grid)
            {
                grid.ItemsSource = rows;
                grid.MouseDoubleClick += (sender, e) =>
                {
                    // The lookup key is ExpandText, which holds the test case name. A row that
                    // never got a full status array has no stored values and opens nothing.
                    if (grid.SelectedItem is PerformanceTableRow row && valuesByTestCaseName.TryGetValue(row.ExpandText, out string[] values))
                    {
                        // Zip stops at the shorter sequence. Because updateStatus stores at least
                        // COLUMNS.Length values, every column gets a value and any extra values
                        // are dropped.
                        var details = new[] { new SumParameter("Test Case", row.ExpandText), new SumParameter("Status", row.WorkflowStatus), new SumParameter("Message", row.ErrorMessage) }
                            .Concat(COLUMNS.Zip(values, (name, value) => new SumParameter(name, value)));
                        ShowTab(tabControl, row.ExpandText + " details", new PerformanceDashboardDetailsForm(details));
                    }
                };
            }
        }

        /// <summary>Selects the results tab of that header, or adds one holding the content.</summary>
        public static void ShowTab(TabControl tabControl, string header, object content)
        {
            // Only TabItem entries are searched, and a tab matches when its header equals the
            // given text.
            TabItem tab = tabControl.Items.OfType<TabItem>().FirstOrDefault(x => header.Equals(x.Header));
            if (tab == null)
            {
                // If no TabHeader resource is found, TryFindResource yields null and the tab uses
                // the default header template.
                tab = new TabItem { Header = header, Content = content, HeaderTemplate = tabControl.TryFindResource("TabHeader") as DataTemplate };
                tabControl.Items.Add(tab);
            }
            // The tab is selected whether it was found or just added.
            tabControl.SelectedItem = tab;
        }

        /// <summary>Shows only the rows whose workflow status is the given one.</summary>
        public override void filterByStatus(string status)
        {
            // Status must match the whole string exactly. Later updateStatus calls still append
            // new rows to rows, and a status change does not re-run the filter.
            rows.Clear();
            foreach (var row in allRows.Where(r => r.WorkflowStatus == status))
                rows.Add(row);
        }

        public override void clearFilterByStatus()
        {
            rows.Clear();
            // Restores every row in creation order.
            allRows.ForEach(rows.Add);
        }

        public override void finalizeStatuses()
        {
        }

        /// <summary>
        /// status[0] is "STATUS:message", the rest the measured values in COLUMNS order; colors[0]
        /// colours the status. Comparisons fill the row's comparison columns and its button.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void updateStatus(string testCaseName, int testNum, string correlationId, string testCaseDescription, TimeSpan duration, string[] status, Color[] colors,
            List<string[]> comparisonStatuses = null, List<Color[]> comparisonColors = null, string statusDetails = null)
        {
            // Invoke runs the update on the UI thread and blocks the caller until it finishes; the
            // Synchronized attribute also makes calls on one instance run one at a time.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The first call for a name creates a depth-0 row and adds it to all three
                // collections. The description is taken only at that point.
                if (!rowsByTestCaseName.TryGetValue(testCaseName, out PerformanceTableRow row))
                {
                    row = new PerformanceTableRow(0) { ExpandText = testCaseName, TestCaseDescription = testCaseDescription };
                    rowsByTestCaseName.Add(testCaseName, row);
                    allRows.Add(row);
                    rows.Add(row);
                }
                // With 27 columns, status needs at least 28 entries: the status text plus one per
                // column. A shorter or null array leaves the status and measured values unchanged.
                if (status != null && status.Length > COLUMNS.Length)
                {
                    // The text is split at its first colon: "FAILED:timeout: 30s" gives status
                    // "FAILED" and message "timeout: 30s". With no colon, the whole text is the
                    // status and the message is empty. colors must hold at least one entry here.
                    int colon = status[0]?.IndexOf(':') ?? -1;
                    row.WorkflowStatus = colon < 0 ? status[0] : status[0].Substring(0, colon);
                    row.ErrorMessage = colon < 0 ? string.Empty : status[0].Substring(colon + 1);
                    row.WorkflowStatusColor = new SolidColorBrush(colors[0]);
                    // status[i] belongs to COLUMNS[i-1]; for example, status[21] is "Mean", which
                    // is COLUMNS[20].
                    valuesByTestCaseName[testCaseName] = status.Skip(1).ToArray();
                    row.FeedType = status[1]; row.Parameters = status[2]; row.Users = status[3]; row.Runs = status[4]; row.Records = status[5];
                    row.Rate = status[6]; row.AverageResourceConsumption = status[7]; row.MemoryOverall = status[8]; row.CPUOverall = status[9];
                    row.MemoryPerProcess = status[10]; row.CPUPerProcess = status[11]; row.URL = status[12]; row.PerformanceLogFileName = status[13];
                    // status[15] to status[20], "Result Metrics File" through "Mount", are not put
                    // on the row; they reach only the details tab and the sheet through the stored
                    // values.
                    row.RequestFileName = status[14]; row.Mean = status[21]; row.Deviation = status[22]; row.Mean90 = status[23]; row.Deviation90 = status[24];
                    row.TotalRequests = status[25]; row.FailedRequests = status[26]; row.TotalRequestsProcessingTime = status[27];
                    // Example: "3" sets true, while "0" or unparsable text sets false.
                    row.ContainsFailedRequests = int.TryParse(status[26], out int failed) && failed > 0;
                }
                // An empty correlation id or a zero duration keeps the earlier value, so partial
                // updates do not clear it.
                if (!string.IsNullOrEmpty(correlationId))
                    row.CorrelationId = correlationId;
                if (duration.Ticks != 0)
                    row.Duration = duration.ToString();
                // Each comparison overwrites the same row's comparison columns, so the last one in
                // the list is the one shown.
                for (int i = 0; comparisonStatuses != null && i < comparisonStatuses.Count; i++)
                {
                    string[] comparison = comparisonStatuses[i];
                    // When comparison[0] is null, the ID falls back to the left file ID in
                    // comparison[1], and the flag records this for ConfigureComparison.
                    bool comparisonIDPresents = comparison[0] != null;
                    string leftFileID = comparison[1];
                    row.ComparisonID = comparison[0] ?? leftFileID;
                    row.ComparisonType = comparison[3];
                    row.ComparisonDetails = comparison[5];
                    if (comparisonColors != null)
                        row.ComparisonDetailsColor = new SolidColorBrush(comparisonColors[i][5]);
                    // Takes the href value: after the 9-character prefix `<a href="`, `<a
                    // href="x/y">View</a>` yields "x/y". A comparison without a link leaves the
                    // earlier button settings as they were.
                    int link = comparison[6].IndexOf("<a href=\"");
                    if (link >= 0)
                    {
                        link += 9;
                        row.LinkAddress = comparison[6].Substring(link, comparison[6].IndexOf("\">", link) - link);
                        row.ButtonText = "View Comparison";
                        row.ButtonVisibility = Visibility.Visible;
                        // The lambda reads row.LinkAddress, ComparisonID and ComparisonType when
                        // clicked, so it uses the row's values at that moment. leftFileID and
                        // comparisonIDPresents are fixed for each loop pass.
                        row.ButtonCommand = new Command((sender, e) => ConfigureComparison(row.LinkAddress, testCaseName, row.ComparisonID, leftFileID, row.ComparisonType, comparisonIDPresents));
                    }
                }
            });
        }

        /// <summary>Writes one sheet row per test case: name, status, message and the measured values.</summary>
        public override void addTableAsSheet(ExcelPackage pkg, string sheetName, string folder, ExportStrategy exportStrategy, bool addStyles = false)
        {
            ExcelWorksheet sheet = pkg.Workbook.Worksheets.Add(sheetName);
            // Row 1 holds 30 headers: Test Case, Status, Message and the 27 columns.
            string[] headers = new[] { "Test Case", "Status", "Message" }.Concat(COLUMNS).ToArray();
            for (int c = 0; c < headers.Length; c++)
            {
                sheet.Cells[1, c + 1].Value = headers[c];
                sheet.Cells[1, c + 1].Style.Font.Bold = true;
            }
            int r = 2;
            // Writes every test case, including rows hidden by a status filter.
            foreach (var entry in rowsByTestCaseName)
            {
                sheet.Cells[r, 1].Value = entry.Key;
                sheet.Cells[r, 2].Value = entry.Value.WorkflowStatus;
                sheet.Cells[r, 3].Value = entry.Value.ErrorMessage;
                // Measured values start in column 4. A test case with no stored values keeps only
                // its name, status and message.
                if (valuesByTestCaseName.TryGetValue(entry.Key, out string[] values))
                    for (int c = 0; c < values.Length && c < COLUMNS.Length; c++)
                        sheet.Cells[r, c + 4].Value = values[c];
                r++;
            }
            // Fitting runs after every cell is filled, so the widths cover all rows.
            sheet.Cells.AutoFitColumns();
        }
    }
}
