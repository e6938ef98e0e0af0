using RegressionTool.Commands;
using System.Windows.Media;

namespace RegressionTool.Components.Dashboards.JMSDashboard.JMSDashboardDetailsForm
{
    /// <summary>
    /// One JMS request of a test case: its timings, the status of each message it led to and the
    /// commands that open them.
    /// </summary>
    public class JMSDetailsRow
    {
        /// <summary>
        /// A status as shown in a cell: its text and colour.
        /// </summary>
        public class Status
        {
            public string DisplayStatus { get; set; }
            public SolidColorBrush Background { get; set; }
        }

        public string ErrorMessage { get; set; }
        public string RequestProcessingTime { get; set; }
        public string StartProcessingTime { get; set; }
        public string EndProcessingTime { get; set; }
        public string CorrelationID { get; set; }

        public Status StatusRow { get; set; }
        public Status StatusInboundMessage { get; set; }
        public Status StatusACK { get; set; }
        public Status StatusTSR { get; set; }
        public Status StatusExtract { get; set; }

        public string AckComparisonDetails { get; set; }
        public string TsrComparisonDetails { get; set; }
        public string ExtractComparisonDetails { get; set; }

        public bool IsInboundMessageSent { get; set; }
        public bool IsACKReceived { get; set; }
        public bool IsACKWithBaseline { get; set; }
        public bool IsTSRReceived { get; set; }
        public bool IsTSRwithBaseline { get; set; }
        public bool IsExtractWithBaseline { get; set; }

        public RelayCommand ViewCommand { get; set; }
        public RelayCommand ViewComparisonCommand { get; set; }
        public RelayCommand CopyCorrelationIDCommand { get; set; }
        public RelayCommand OpenMonitoringCommand { get; set; }
    }
}
