/*
 * Fills a WPF DataGrid with one row per JMS test case, built from positional status arrays that
 * updateStatus receives, and opens a details tab when a row is double-clicked. updateStatus is
 * synchronized and marshals its work to the UI dispatcher. It creates or reuses a row keyed by
 * test case name, parses message counts into PercentileValue cells and derives a SUCCESS or
 * CRITICAL ISSUE workflow status. It then folds in comparison results, which may replace that
 * status. Rows only become visible once assignToTable binds a grid to rootRow.JMSRows; because
 * that collection is observable, rows added after binding still appear. The remaining setters
 * store per-test-case values that the overriding properties hand back, and several TableWriter
 * hooks do nothing for this table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolmeNex;
using OfficeOpenXml;
using RegressionTool.Components.Dashboards.JMSDashboard;
using RegressionTool.Components.Dashboards.JMSDashboard.JMSDashboardDetailsForm;
using RegressionTool.Components.Helpers;
using RegressionTool.Commands;
using TaskDialogInterop;

namespace RegressionTool.PRIVARARegressionTool
{
    using OfficeOpenXml = global::OfficeOpenXml;
    using XmlDocument = System.Xml.XmlDocument;

    /// <summary>
    /// TableWriter for JMS test cases. Its state lives in per-test-case dictionaries and one hidden
    /// root row, and the constructor flags are returned unchanged by the overriding properties.
    /// </summary>
    public class JMSTreeGridWriter : TableWriter
    {
        private Configs configs;

        #region public
        #region TreeGridUIClasses
        /// <summary>
        /// One count-out-of-total cell, fixed at construction. isPositive decides whether success
        /// means every item was counted (count equals total) or none was (count is zero).
        /// </summary>
        public class PercentileValue : NotifyPropertyChangedHelper
        {
            private int count;
            private int totalCount;
            private double percent;
            private bool isPositive;

            public PercentileValue(int totalCount,
                                   int count,
                                   bool isPositive = true)
            {
                this.totalCount = totalCount;
                this.count = count;
                this.isPositive = isPositive;

                // A zero or negative total gives 0 instead of dividing by zero. Example: count 3
                // of total 8 gives 0.375, which becomes 37.5 after scaling by 100 and rounding to
                // two decimals.
                this.percent = totalCount > 0 ? ((double)count / (double)totalCount) : 0;
                this.percent = Math.Round(this.percent * 100, 2);
            }

            public string DisplayValue
            {
                get
                {
                    // Count 3 of total 8 reads "37.5% (3/8)", and a total of zero shows an empty
                    // cell. The double is concatenated with the current culture's formatting, so
                    // the decimal separator follows that culture.
                    return totalCount == 0 ? "" : this.percent + "% (" + this.count + "/" + this.totalCount + ")";
                }
            }

            public SolidColorBrush Background
            {
                get
                {
                    // Black marks a zero total, where no verdict is shown; otherwise the brush is
                    // green on success and red on failure, following the same rule as IsSuccess. A
                    // new brush is created on every read.
                    return new SolidColorBrush(totalCount == 0
                        ? Colors.Black
                        : isPositive ? ((totalCount != count) ? Colors.Red : Colors.LimeGreen)
                                     : ((count == 0) ? Colors.LimeGreen : Colors.Red));
                }
            }

            public bool IsSuccess
            {
                get
                {
                    // totalCount is not checked here: with total 0 and count 0 the result is true
                    // in both modes, so an empty category never counts as a failure in the
                    // workflow status.
                    return isPositive ? totalCount == count : count == 0;
                }
            }
        }

        /// <summary>
        /// Grid row for one test case. updateStatus fills the source-side cells on every call with
        /// counts, and fills the Received* cells only when a destination count was reported. Every
        /// setter raises change notification so a bound grid refreshes.
        /// </summary>
        public class JMSTableRow : PerformanceTreeGridWriter.PerformanceTableRow
        {
            private PercentileValue _ACKs;
            private PercentileValue _TSRs;
            private PercentileValue _Extracts;
            private PercentileValue _SentMessages;

            /// <summary>
            /// These stay null until a status array carries the matching destination count; the
            /// workflow status and BuildDetailsRow both treat null as "not reported".
            /// </summary>
            private PercentileValue _ReceivedExtract;
            private PercentileValue _ReceivedTSR;
            private PercentileValue _ReceivedACK;

            private string _TotalCountOfMessages;
            private string _DetailedFileName;

            /// <summary>
            /// Only the root row's JMSRows is used as an item source; each test case row is added
            /// to it.
            /// </summary>
            private ObservableCollection<JMSTableRow> _JMSRows = new ObservableCollection<JMSTableRow>();
            private ObservableCollection<JMSDetailsRow> _JMSDetailsRows = new ObservableCollection<JMSDetailsRow>();
            private JMSTableRow _Details = null;
            private bool _IsProcessingStepComplete = false;

            /// <summary>
            /// Keyed by comparison ID, or by the left file ID when no comparison ID is given. A
            /// repeated key is overwritten, so the last status array for that key is kept.
            /// </summary>
            public Dictionary<string, string[]> ComparisonStatuses { get; set; } = new Dictionary<string, string[]>();

            public JMSTableRow(int depth) : base(depth)
            {
            }

            public ObservableCollection<JMSTableRow> JMSRows
            {
                get { return _JMSRows; }
                set
                {
                    // Notification is raised only when a different reference is assigned, so
                    // reassigning the same collection does not trigger a refresh.
                    if (_JMSRows != value)
                    {
                        _JMSRows = value;
                        NotifyPropertyChanged(nameof(JMSRows));
                    }
                }
            }

            public JMSTableRow Details
            {
                get { return _Details; }
                set
                {
                    if (_Details != value)
                    {
                        _Details = value;
                        NotifyPropertyChanged(nameof(Details));
                    }
                }
            }

            public string TotalCountOfMessages
            {
                get
                {
                    return _TotalCountOfMessages;
                }
                set
                {
                    // Unlike the collection and flag setters, the string and cell setters notify
                    // on every assignment, even when the value is unchanged.
                    _TotalCountOfMessages = value;
                    NotifyPropertyChanged(nameof(TotalCountOfMessages));
                }
            }

            public ObservableCollection<JMSDetailsRow> JMSDetailsRows
            {
                get { return _JMSDetailsRows; }
                set
                {
                    if (_JMSDetailsRows != value)
                    {
                        _JMSDetailsRows = value;
                        NotifyPropertyChanged(nameof(JMSDetailsRows));
                    }
                }
            }

            public bool IsProcessingStepComplete
            {
                get { return _IsProcessingStepComplete; }
                set
                {
                    if (_IsProcessingStepComplete != value)
                    {
                        _IsProcessingStepComplete = value;
                        NotifyPropertyChanged(nameof(IsProcessingStepComplete));
                    }
                }
            }

            public PercentileValue SentMessages
            {
                get
                {
                    return _SentMessages;
                }
                set
                {
                    _SentMessages = value;
                    NotifyPropertyChanged(nameof(SentMessages));
                }
            }

            public PercentileValue ACKs
            {
                get
                {
                    return _ACKs;
                }
                set
                {
                    _ACKs = value;
                    NotifyPropertyChanged(nameof(ACKs));
                }
            }

            public PercentileValue Extracts
            {
                get
                {
                    return _Extracts;
                }
                set
                {
                    _Extracts = value;
                    NotifyPropertyChanged(nameof(Extracts));
                }
            }

            public PercentileValue TSRs
            {
                get
                {
                    return _TSRs;
                }
                set
                {
                    _TSRs = value;
                    NotifyPropertyChanged(nameof(TSRs));
                }
            }

            public PercentileValue ReceivedACK
            {
                get
                {
                    return _ReceivedACK;
                }
                set
                {
                    _ReceivedACK = value;
                    NotifyPropertyChanged(nameof(ReceivedACK));
                }
            }
            public PercentileValue ReceivedTSR
            {
                get
                {
                    return _ReceivedTSR;
                }
                set
                {
                    _ReceivedTSR = value;
                    NotifyPropertyChanged(nameof(ReceivedTSR));
                }
            }
            public PercentileValue ReceivedExtract
            {
                get
                {
                    return _ReceivedExtract;
                }
                set
                {
                    _ReceivedExtract = value;
                    NotifyPropertyChanged(nameof(ReceivedExtract));
                }
            }

            public string DetailedFileName
            {
                get
                {
                    return _DetailedFileName;
                }
                set
                {
                    _DetailedFileName = value;
                    NotifyPropertyChanged(nameof(DetailedFileName));
                }
            }

            /// <summary>
            /// Matches the key this row has in rowsByTestCaseName; the details tab title is built
            /// from it.
            /// </summary>
            public string TestCaseName { get; set; }

            /// <summary>
            /// Set to the owning writer when updateStatus creates the row.
            /// </summary>
            public TableWriter Writer { get; set; }
        }
        #endregion
        /// <summary>
        /// Hidden depth-0 container. Only its JMSRows collection is shown, as the grid's item
        /// source.
        /// </summary>
        private JMSTableRow rootRow = new JMSTableRow(0);
        /// <summary>
        /// These overrides return the live dictionaries rather than copies, so callers see, and can
        /// change, the stored entries.
        /// </summary>
        public override Dictionary<string, Dictionary<string, string>> TestCaseToComparisonDetailsName { get { return testCaseToComparisonDetailsName; } }
        public override bool IsForLiveMonitoring { get { return isForLiveMonitoring; } }
        public override Dictionary<string, Dictionary<string, string>> LeftDatasetDefinitionName { get { return leftDatasetDefinitionName; } }
        public override Dictionary<string, Dictionary<string, string>> RightDatasetDefinitionName { get { return rightDatasetDefinitionName; } }
        public override Dictionary<string, Dictionary<string, string>> MatchingDefinitionName { get { return matchingDefinitionName; } }

        /// <summary>
        /// One row per test case name. updateStatus looks rows up here so repeated calls update the
        /// same row instead of adding another.
        /// </summary>
        private Dictionary<string, JMSTableRow> rowsByTestCaseName = new Dictionary<string, JMSTableRow>();
        private Dictionary<string, MismatchesProfileParser.MismatchesProfile> mismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();
        /// <summary>
        /// Holds, for each test case, a fresh profile built from the comment libraries of the
        /// profile passed to setMismatchesProfile.
        /// </summary>
        private Dictionary<string, MismatchesProfileParser.MismatchesProfile> newMismatchesProfiles = new Dictionary<string, MismatchesProfileParser.MismatchesProfile>();
        private string remoteFolderName = null;
        private string correlationId = null;
        private string runCorrelationId = null;
        private bool isForLiveMonitoring = false;
        private bool canUserApprove = false;
        /// <summary>
        /// These four maps keep the first dictionary given for each test case; see
        /// setComparisonDetails.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> testCaseToComparisonDetailsName = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> leftDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> rightDatasetDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> matchingDefinitionName = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, string> testCaseToMismatchesProfilePath = new Dictionary<string, string>();
        private TabControl tabControl;

        /// <summary>
        /// Only stores its arguments. Rows appear once updateStatus runs and assignToTable has
        /// bound a grid.
        /// </summary>
        public JMSTreeGridWriter(TabControl tabControl, bool isForLiveMonitoring, bool canUserApprove, Configs configs)
        {
            this.tabControl = tabControl;
            this.isForLiveMonitoring = isForLiveMonitoring;
            this.canUserApprove = canUserApprove;

            this.configs = configs;
        }

        public override Configs Configs
        {
            get
            {
                return this.configs;
            }
        }

        public override string RemoteFolderName
        {
            get
            {
                return this.remoteFolderName;
            }
        }

        public override string CorrelationId
        {
            get
            {
                return this.correlationId;
            }
        }

        public override string RunCorrelationId
        {
            get
            {
                return this.runCorrelationId;
            }
        }

        public override bool CanUserApprove
        {
            get
            {
                return this.canUserApprove;
            }
        }

        /// <summary>
        /// Returns the live dictionary that setMismatchesProfile fills.
        /// </summary>
        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> MismatchesProfiles
        {
            get
            {
                return this.mismatchesProfiles;
            }
        }
        public override Dictionary<string, MismatchesProfileParser.MismatchesProfile> NewMismatchesProfiles
        {
            get
            {
                return this.newMismatchesProfiles;
            }
        }

        public override TabControl TabControl
        {
            get
            {
                return tabControl;
            }
        }

        public override Dictionary<string, string> TestCaseToMismatchesProfilePath
        {
            get
            {
                return this.testCaseToMismatchesProfilePath;
            }
        }

        public override void setMismatchesProfile(string testCaseName, MismatchesProfileParser.MismatchesProfile mismatchesProfile)
        {
            // The indexer replaces any earlier profile for the same test case. The matching entry
            // in newMismatchesProfiles is rebuilt from the same two comment libraries on each
            // call. A null profile throws when its libraries are read, after the first map has
            // already been updated with null.
            this.mismatchesProfiles[testCaseName] = mismatchesProfile;
            this.newMismatchesProfiles[testCaseName] = new MismatchesProfileParser.MismatchesProfile(mismatchesProfile.CurrentCommentsLibrary,
                                                                                                     mismatchesProfile.PriorCommentsLibrary);
        }

        public override MismatchesProfileParser.MismatchesProfile getMismatchesProfile(string testCaseName)
        {
            MismatchesProfileParser.MismatchesProfile mismatchesProfile;
            // Returns null rather than throwing when the test case has no stored profile.
            return this.mismatchesProfiles.TryGetValue(testCaseName, out mismatchesProfile) ? mismatchesProfile : null;
        }

        /// <summary>
        /// Does nothing for this table; comparison results reach the row through the comparison
        /// lists given to updateStatus.
        /// </summary>
        public override void setComparisonResultsData(string comparisonResultPath, XmlDocument additionalComparisonDoc = null)
        {
        }

        public override void setRemoteFolder(string remoteFolderName)
        {
            this.remoteFolderName = remoteFolderName;
        }


        public override void setCorrId(string correlationId)
        {
            this.correlationId = correlationId;
        }

        public override void setRunCorrId(string correlationId)
        {
            this.runCorrelationId = correlationId;
        }

        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Status filtering has no effect on this table, and clearing it likewise does nothing.
        /// </summary>
        public override void filterByStatus(string status)
        {
        }
        public override void clearFilterByStatus()
        {
        }

        /// <summary>
        /// Controls other than a DataGrid are ignored. Binding to the live collection lets rows
        /// added later show up. A double-clicked test case opens the details of its request.
        /// </summary>
        public override void assignToTable(Control Table)
        {
            DataGrid gridView = Table as DataGrid;
            if (gridView == null) return;
            gridView.ItemsSource = rootRow.JMSRows;
            gridView.MouseDoubleClick += (sender, e) =>
            {
                // Rows without SentMessages have only been marked as in progress (their status
                // array was null), so there are no counts to show and the click is ignored.
                if (gridView.SelectedItem is JMSTableRow row && row.SentMessages != null)
                {
                    // The details collection is rebuilt on every double-click, so the form shows
                    // the row's counts as of that click rather than as of the first time it was
                    // opened.
                    row.JMSDetailsRows = new ObservableCollection<JMSDetailsRow> { BuildDetailsRow(row) };
                    // The tab title is the test case name followed by " request", and the form is
                    // bound to the single details row built just above.
                    PerformanceTreeGridWriter.ShowTab(tabControl, row.TestCaseName + " request", new JMSDashboardDetailsOfRequestForm(row.JMSDetailsRows[0]));
                }
            };
        }

        /// <summary>
        /// The test case's request as the details form shows it, from the counts and times
        /// updateStatus has read: each message kind shows its received count where one was
        /// reported, else its processed count.
        /// </summary>
        private static JMSDetailsRow BuildDetailsRow(JMSTableRow row)
        {
            // Converts a cell into display text and a colour. A null cell, meaning the category
            // was never filled, shows empty text on black.
            Func<PercentileValue, JMSDetailsRow.Status> status = value => new JMSDetailsRow.Status
            {
                DisplayStatus = value?.DisplayValue ?? string.Empty,
                Background = value?.Background ?? new SolidColorBrush(Colors.Black)
            };
            // Copied into a local so the clipboard command copies the ID the row had when the
            // details were built, even if the row's CorrelationId changes later.
            string correlationID = row.CorrelationId;
            return new JMSDetailsRow
            {
                ErrorMessage = row.ErrorMessage,
                RequestProcessingTime = row.TotalRequestsProcessingTime,
                CorrelationID = correlationID,
                StatusRow = new JMSDetailsRow.Status { DisplayStatus = row.WorkflowStatus, Background = row.WorkflowStatusColor },
                StatusInboundMessage = status(row.SentMessages),
                StatusACK = status(row.ReceivedACK ?? row.ACKs),
                StatusTSR = status(row.ReceivedTSR ?? row.TSRs),
                StatusExtract = status(row.ReceivedExtract ?? row.Extracts),
                IsInboundMessageSent = row.SentMessages.IsSuccess,
                IsACKReceived = row.ReceivedACK != null,
                IsTSRReceived = row.ReceivedTSR != null,
                CopyCorrelationIDCommand = new RelayCommand(obj => Clipboard.SetText(correlationID ?? string.Empty))
            };
        }

        /// <summary>
        /// addTableAsSheet
        /// </summary>
        /// <param name="sheetName">Name of the sheet</param>
        public override void addTableAsSheet(ExcelPackage pkg, string sheetName, string folder, ExportStrategy exportStrategy, bool addStyles= false)
        {
            //this function isn't support for JMS table
        }

        #region Producer

        /// <summary>
        /// update workflow status of the test case row from the received status values
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void updateStatus(string testCaseName,
                                          int rowStepNum,
                                          string correlationId,
                                          string testCaseDescription,
                                          TimeSpan duration,
                                          string[] status,
                                          Color[] colors,
                                          List<string[]> comparisonStatusesList = null,
                                          List<Color[]> comparisonColorsList = null,
                                          string statusDetails = null)
        {
            try
            {
                // Row lookup, creation and every property write run on the UI thread through
                // Dispatcher.Invoke, because the rows and their ObservableCollection are bound to
                // a DataGrid and WPF requires such changes on that thread. The Synchronized
                // attribute also serializes concurrent callers on this instance.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    JMSTableRow row;
                    // The first call for a name creates the row and appends it to the grid; later
                    // calls update that row in place.
                    if (!rowsByTestCaseName.TryGetValue(testCaseName, out row))
                    {
                        row = new JMSTableRow(0);
                        row.ExpandText = testCaseName;
                        row.TestCaseDescription = testCaseDescription;
                        //we set this as parent table
                        rootRow.JMSRows.Add(row);
                        rowsByTestCaseName.Add(testCaseName, row);
                        row.TestCaseName = testCaseName;
                        row.Writer = this;
                    }

                    // A null status array only marks the row. It becomes IN_PROGRESS if no status
                    // was set yet; an existing status such as SUCCESS is kept. In both cases the
                    // colour is reset to black.
                    if (status == null)
                    {
                        //status information will come later - mark as in process
                        row.WorkflowStatus = string.IsNullOrEmpty(row.WorkflowStatus) ? ProgressStatus.State.IN_PROGRESS.ToString() : row.WorkflowStatus;
                        row.WorkflowStatusColor = new SolidColorBrush(Colors.Black);
                        return;
                    }

                    // The status array is positional and must hold entries 0 through 25. A shorter
                    // array throws IndexOutOfRangeException, which the outer catch discards,
                    // leaving the row with whatever values were already set.
                    string itemPerfomanceLogFilename = status[25];
                    row.PerformanceLogFileName = itemPerfomanceLogFilename;

                    string dStamp = status[5];
                    row.DetailedFileName = dStamp;

                    string averageResourceConsumption = status[0];
                    string memoryOverall = status[1];
                    string cpuOverall = status[2];
                    string memPerProcess = status[3];
                    string cpuPerProcess = status[4];

                    string requestFileName = status[6];
                    string elapsedTime = status[8];

                    // Indexes 9 to 16 come as total/count pairs: sent messages, source ACKs,
                    // source TSRs and source extracts. int.Parse throws on null or non-numeric
                    // text, which ends the update at that point.
                    int totalSent = int.Parse(status[9]);
                    int sent = int.Parse(status[10]);
                    int totalAcks = int.Parse(status[11]);
                    int srcAck = int.Parse(status[12]);
                    int totalTsrs = int.Parse(status[13]);
                    int srcTsr = int.Parse(status[14]);
                    int totalExtracts = int.Parse(status[15]);
                    int srcExtr = int.Parse(status[16]);

                    string mean = status[17];
                    string deviation = status[18];
                    string mean90 = status[19];
                    string deviation90 = status[20];
                    string rate = status[21];

                    // Indexes 22 to 24 are optional destination counts. null means not reported,
                    // and in that case the matching Received* cell keeps its previous value.
                    int? destAck = null;
                    int? destTsr = null;
                    int? destExtr = null;

                    if (status[22] != null)
                    {
                        destAck = int.Parse(status[22]);
                    }
                    if (status[23] != null)
                    {
                        destTsr = int.Parse(status[23]);
                    }
                    if (status[24] != null)
                    {
                        destExtr = int.Parse(status[24]);
                    }

                    // Every cell is built with isPositive left true, so a category succeeds only
                    // when its count equals its total; for example, 9 of 10 ACKs shows "90%
                    // (9/10)" on red.
                    row.SentMessages = new PercentileValue(totalSent, sent);
                    row.TotalCountOfMessages = totalSent.ToString();
                    row.ACKs = new PercentileValue(totalAcks, srcAck);
                    row.TSRs = new PercentileValue(totalTsrs, srcTsr);
                    row.Extracts = new PercentileValue(totalExtracts, srcExtr);

                    row.AverageResourceConsumption = averageResourceConsumption;

                    row.MemoryOverall = memoryOverall;
                    row.MemoryPerProcess = memPerProcess;

                    row.CPUOverall = cpuOverall;
                    row.CPUPerProcess = cpuPerProcess;

                    row.RequestFileName = requestFileName;

                    row.Mean = mean;
                    row.Mean90 = mean90;
                    row.Deviation = deviation;
                    row.Deviation90 = deviation90;
                    row.Rate = rate;


                    if (destAck.HasValue)
                    {
                        // Received counts are measured against the same totals as the source
                        // counts, so 10 source ACKs with 8 received gives 80% on red.
                        row.ReceivedACK = new PercentileValue(totalAcks, destAck.Value);
                    }

                    if (destTsr.HasValue)
                    {
                        row.ReceivedTSR = new PercentileValue(totalTsrs, destTsr.Value);
                    }

                    if (destExtr.HasValue)
                    {
                        row.ReceivedExtract = new PercentileValue(totalExtracts, destExtr.Value);
                    }


                    // SUCCESS requires every source cell to be complete and every reported
                    // destination cell to be complete; a null Received* cell is skipped rather
                    // than failed. Example: 10/10 sent, ACKs, TSRs and extracts, but ReceivedACK
                    // at 9/10, gives CRITICAL ISSUE.
                    row.WorkflowStatus = row.SentMessages.IsSuccess &&
                                         row.ACKs.IsSuccess &&
                                         row.Extracts.IsSuccess &&
                                         row.TSRs.IsSuccess &&
                                         (row.ReceivedACK == null || row.ReceivedACK.IsSuccess) &&
                                         (row.ReceivedTSR == null || row.ReceivedTSR.IsSuccess) &&
                                         (row.ReceivedExtract == null || row.ReceivedExtract.IsSuccess) ? "SUCCESS" : "CRITICAL ISSUE";
                    // This flag is computed before comparison results are applied, so a baseline
                    // status that later replaces WorkflowStatus does not change it.
                    row.ContainsFailedRequests = row.WorkflowStatus == "CRITICAL ISSUE";

                    row.WorkflowStatusColor = new SolidColorBrush(row.WorkflowStatus == "SUCCESS" ? Colors.LimeGreen : Colors.Red);

                    int eTime;
                    // elapsedTime is in milliseconds: 93500 becomes "0:01:33.5" with the invariant
                    // "g" format. Text that is not a number leaves the previous value in place.
                    if (int.TryParse(elapsedTime, out eTime))
                    {
                        row.TotalRequestsProcessingTime = new TimeSpan(0, 0, 0, 0, eTime).ToString("g", CultureInfo.InvariantCulture);
                    }


                    //assign correlationId for TableRow
                    if (String.IsNullOrEmpty(row.CorrelationId) && (correlationId != null))
                    {
                        // Set only while the row has no correlation id, so the first non-null
                        // value that arrives is the one kept.
                        row.CorrelationId = correlationId;
                    }

                    //assign duration
                    if (String.IsNullOrEmpty(row.Duration) && duration.Ticks != 0)
                    {
                        // A zero TimeSpan is treated as unknown, so the first non-zero duration
                        // sticks and later ones are ignored.
                        row.Duration = duration.ToString();
                    }

                    if (comparisonStatusesList != null)
                    {
                        // Each comparison array is positional: 0 is the comparison ID, 1 the left
                        // file ID, 3 the type, 4 the status text, 5 the details and 6 the link
                        // markup. When comparisonColorsList is given, it must be index-aligned
                        // with comparisonStatusesList.
                        for (int cmpIndex = 0, cmpSize = comparisonStatusesList.Count; cmpIndex < cmpSize; ++cmpIndex)
                        {
                            string[] comparisonStatus = comparisonStatusesList[cmpIndex];
                            string comparisonID = comparisonStatus[0];
                            // Comparisons are written onto the test case row itself rather than
                            // onto child rows, so when there are several comparisons, fields
                            // written later in the loop win.
                            JMSTableRow comparisonRow = row;
                            SolidColorBrush comparisonColor = new SolidColorBrush(Colors.Black);
                            if (comparisonColorsList != null)
                            {
                                Color[] comparisonColors = comparisonColorsList[cmpIndex];
                                // Colour index 5 is used, and a transparent colour is shown as
                                // black.
                                comparisonColor = new SolidColorBrush(comparisonColors[5] == Colors.Transparent ? Colors.Black : comparisonColors[5]);
                                comparisonRow.ComparisonDetailsColor = comparisonColor;
                            }
                            bool comparisonIDPresents = comparisonID != null;
                            string leftFileID = comparisonStatus[1];
                            // Without a comparison ID, the left file ID keys the comparison;
                            // comparisonIDPresents records which case applied so
                            // ConfigureComparison can tell them apart.
                            if (comparisonID == null)
                            {
                                comparisonID = leftFileID;
                            }
                            string comparisonType = comparisonStatus[3];
                            string comparisonStatusText = comparisonStatus[4];
                            string comparisonDetails = comparisonStatus[5];
                            string linkAddress = comparisonStatus[6];

                            // SUCCESS and FAILED never override the workflow status. Any other
                            // status found in Statuses replaces it when the current status is not
                            // in Statuses or appears later in that list, so among known statuses
                            // the one with the lower index wins.
                            if (comparisonStatusText != "SUCCESS" && comparisonStatusText != "FAILED" && Statuses.Contains(comparisonStatusText))
                            {
                                if (Statuses.IndexOf(row.WorkflowStatus) == -1 || Statuses.IndexOf(comparisonStatusText) < Statuses.IndexOf(row.WorkflowStatus))
                                {
                                    row.WorkflowStatus = comparisonStatusText;
                                    row.ErrorMessage = "Baseline mismatch found";
                                    row.WorkflowStatusColor = comparisonColor;
                                }
                            }

                            // Only comparisons whose ID contains "_jms_metrics" fill the row's
                            // comparison columns and its button.
                            if (comparisonID.Contains("_jms_metrics"))
                            {
                                comparisonRow.ComparisonID = comparisonID;
                                comparisonRow.ComparisonType = comparisonType;
                                comparisonRow.ComparisonDetails = comparisonDetails;
                                if (linkAddress.Contains("<a href=\""))
                                {
                                    // The URL is the text between the first <a href=" and the next
                                    // ">; the 9 is the length of <a href=". For <a
                                    // href="x/y.html">view</a> the result is x/y.html.
                                    int linkBegin = linkAddress.IndexOf("<a href=\"") + 9;
                                    int linkEnd = linkAddress.IndexOf("\">", linkBegin);
                                    comparisonRow.LinkAddress = linkAddress.Substring(linkBegin, linkEnd - linkBegin);
                                    // The command reads comparisonRow's properties when it is
                                    // clicked, so it uses the values current at that moment.
                                    // leftFileID and comparisonIDPresents are declared inside the
                                    // loop, so each iteration's command captures its own copies.
                                    Command okCommand = new Command(delegate (object sender, RoutedEventArgs e)
                                    {
                                        ConfigureComparison(comparisonRow.LinkAddress, testCaseName, comparisonRow.ComparisonID, leftFileID, comparisonRow.ComparisonType, comparisonIDPresents);
                                    });
                                    comparisonRow.ButtonVisibility = Visibility.Visible;
                                    comparisonRow.ButtonText = "View Comparison";
                                    comparisonRow.ButtonCommand = okCommand;
                                }
                            }
                            // This is stored for every comparison, including those without
                            // "_jms_metrics" in their ID.
                            comparisonRow.ComparisonStatuses[comparisonID] = comparisonStatus;
                        }
                    }
                });
            }
            catch
            {
            }
        }

        private void copy(string s, ref MismatchesProfileParser.MismatchesProfile profile)
        {
        }
        /// <summary>
        /// Has no work for this table, because statuses are final as soon as updateStatus writes
        /// them.
        /// </summary>
        public override void finalizeStatuses()
        {
        }

        public override void setComparisonDetails(string testCaseName, Dictionary<string, string> comparisonDetailFilesByFileName, Dictionary<string, string> leftDatasetDefinitionsByFileName, Dictionary<string, string> rightDatasetDefinitionsByFileName, Dictionary<string, string> matchingDefinitionsByFileName)
        {
            // The first registration per test case wins: a later call with new dictionaries is
            // ignored, not merged. The four maps are checked independently of one another.
            if (!this.testCaseToComparisonDetailsName.ContainsKey(testCaseName))
            {
                this.testCaseToComparisonDetailsName.Add(testCaseName, comparisonDetailFilesByFileName);
            }

            if (!this.leftDatasetDefinitionName.ContainsKey(testCaseName))
            {
                this.leftDatasetDefinitionName.Add(testCaseName, leftDatasetDefinitionsByFileName);
            }

            if (!this.rightDatasetDefinitionName.ContainsKey(testCaseName))
            {
                this.rightDatasetDefinitionName.Add(testCaseName, rightDatasetDefinitionsByFileName);
            }

            if (!this.matchingDefinitionName.ContainsKey(testCaseName))
            {
                this.matchingDefinitionName.Add(testCaseName, matchingDefinitionsByFileName);
            }
        }

        public override void setMismatchesProfilePath(string testCaseName, string mismatchesProfilePath)
        {
            // Null or empty paths are not recorded, so a later call with a real path can still
            // register one; after that, the first non-empty path for each test case is kept.
            if (string.IsNullOrEmpty(mismatchesProfilePath))
            {
                return;
            }

            if (!this.testCaseToMismatchesProfilePath.ContainsKey(testCaseName))
            {
                this.testCaseToMismatchesProfilePath.Add(testCaseName, mismatchesProfilePath);
            }
        }

        public override void setJIRALink(string testCaseName, JiraLink jiraLink, string testCaseDescription)
        {
            //JMS test cases do not currently utilize JIRA integration
            return;
        }

        #endregion

        #endregion
    }
}
