/*
 * Shows the details of one JMS request as a grid of name/value rows. The constructor turns a
 * JMSDetailsRow into RequestParameter items in a fixed order and binds them to parametersGrid.
 * Each item carries a status colour, a type tag, view and comparison commands, and flags that the
 * grid's templates can bind to.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;
using System.Windows.Controls;
using System.Windows.Media;

namespace RegressionTool.Components.Dashboards.JMSDashboard
{
    /// <summary>
    /// Interaction logic for JMSDashboardDetailsOfRequestForm.xaml
    /// </summary>
    public partial class JMSDashboardDetailsOfRequestForm : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first so that parametersGrid exists before its ItemsSource
        /// is set.
        /// </summary>
        public JMSDashboardDetailsOfRequestForm(JMSDashboardDetailsForm.JMSDetailsRow row)
        {
            InitializeComponent();
            parametersGrid.ItemsSource = BuildItems(row);
        }

        /// <summary>
        /// Builds eight rows in a fixed order, plus a ninth Monitoring row when the request has a
        /// correlation ID.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<RequestParameter> BuildItems(JMSDashboardDetailsForm.JMSDetailsRow row)
        {
            var result = new System.Collections.ObjectModel.ObservableCollection<RequestParameter>();

            // The error row is black when there is no error message and otherwise takes the status
            // row's background.
            result.Add(new RequestParameter("Error Message", row.ErrorMessage, string.IsNullOrEmpty(row.ErrorMessage) ? new SolidColorBrush(Colors.Black) : row.StatusRow.Background));
            result.Add(new RequestParameter("Processing Time", row.RequestProcessingTime));
            result.Add(new RequestParameter("Start Processing Time", row.StartProcessingTime));
            result.Add(new RequestParameter("End Processing Time", row.EndProcessingTime));
            result.Add(new RequestParameter("Correlation ID", row.CorrelationID));
            // The inbound row gets a view command but no comparison command, and its baseline flag
            // stays false.
            result.Add(new RequestParameter("Inbound Message", row.StatusInboundMessage.DisplayStatus, row.StatusInboundMessage.Background, "InboundMessage", row.ViewCommand, null, row.IsInboundMessageSent));
            // The display status and comparison details are joined with one space, so empty
            // details leave a trailing space.
            result.Add(new RequestParameter("Acknowledgment", row.StatusACK.DisplayStatus + " " + row.AckComparisonDetails, row.StatusACK.Background, "ACK", row.ViewCommand, row.ViewComparisonCommand, row.IsACKReceived, row.IsACKWithBaseline));
            result.Add(new RequestParameter("TSR", row.StatusTSR.DisplayStatus + " " + row.TsrComparisonDetails, row.StatusTSR.Background, "TSR", row.ViewCommand, row.ViewComparisonCommand, row.IsTSRReceived, row.IsTSRwithBaseline));
            // The Extract row always passes false for IsReceived, while its baseline flag comes
            // from the source row.
            result.Add(new RequestParameter("Extract", row.StatusExtract.DisplayStatus + " " + row.ExtractComparisonDetails, row.StatusExtract.Background, "Extract", row.ViewCommand, row.ViewComparisonCommand,false, row.IsExtractWithBaseline));
            if (!string.IsNullOrEmpty(row.CorrelationID))
            {
                // The Monitoring row has an empty value and no brush, so the string constructor
                // keeps the default black. It is the only row with IsMonitoringProperty set and
                // with the copy and open-monitoring commands.
                result.Add(new RequestParameter("Monitoring", "", null,"",null,null, false, false, true, row.CopyCorrelationIDCommand, row.OpenMonitoringCommand));
            }
            return result;
        }

        /// <summary>
        /// Grid item that adds status, type and command properties to the name/value pair held by
        /// SumParameter; each setter raises a property-change notification so bound cells refresh.
        /// </summary>
        public class RequestParameter : SumParameter
        {
            /// <summary>
            /// These flags start false, matching the constructor defaults.
            /// </summary>
            private bool _IsReceived = false;
            private bool _IsWithBaseline = false;
            private bool _IsMonitoringProperty = false;

            /// <summary>
            /// Setters store the value and notify every time, even when the value is unchanged.
            /// </summary>
            public bool IsReceived
            {
                get { return _IsReceived; }
                set
                {
                    _IsReceived = value;
                    NotifyPropertyChanged(nameof(IsReceived));
                }
            }public bool IsWithBaseline
            {
                get { return _IsWithBaseline; }
                set
                {
                    _IsWithBaseline = value;
                    NotifyPropertyChanged(nameof(IsWithBaseline));
                }
            }
            public bool IsMonitoringProperty
            {
                get { return _IsMonitoringProperty; }
                set
                {
                    _IsMonitoringProperty = value;
                    NotifyPropertyChanged(nameof(IsMonitoringProperty));
                }
            }

            /// <summary>
            /// BuildItems sets this for the ACK, TSR and Extract rows; ViewCommand is also set for
            /// the inbound row.
            /// </summary>
            private RelayCommand _ViewComparisonCommand;
            public RelayCommand ViewComparisonCommand
            {
                get
                {
                    return _ViewComparisonCommand;
                }
                set
                {
                    _ViewComparisonCommand = value;
                    NotifyPropertyChanged(nameof(ViewComparisonCommand));
                }
            }
            private RelayCommand _ViewCommand;
            public RelayCommand ViewCommand
            {
                get
                {
                    return _ViewCommand;
                }
                set
                {
                    _ViewCommand = value;
                    NotifyPropertyChanged(nameof(ViewCommand));
                }
            }

            private RelayCommand _OpenMonitoringCommand;
            public RelayCommand OpenMonitoringCommand
            {
                get { return _OpenMonitoringCommand; }
                set
                {
                    _OpenMonitoringCommand = value;
                    NotifyPropertyChanged(nameof(OpenMonitoringCommand));
                }
            }

            private RelayCommand _CopyCorrelationIDCommand;
            public RelayCommand CopyCorrelationIDCommand
            {
                get { return _CopyCorrelationIDCommand; }
                set
                {
                    _CopyCorrelationIDCommand = value;
                    NotifyPropertyChanged(nameof(CopyCorrelationIDCommand));
                }
            }

            private string _Type;
            public string Type
            {
                get
                {
                    return _Type;
                }
                set
                {
                    _Type = value;
                    NotifyPropertyChanged(nameof(Type));
                }
            }

            /// <summary>
            /// Black is the starting status colour, kept when the string constructor is given no
            /// brush.
            /// </summary>
            private SolidColorBrush _StatusBackground = new SolidColorBrush(Colors.Black);
            public SolidColorBrush StatusBackground
            {
                get
                {
                    return _StatusBackground;
                }
                set
                {
                    _StatusBackground = value;
                    NotifyPropertyChanged(nameof(StatusBackground));
                }
            }
            /// <summary>
            /// A null StatusBackground leaves the default black brush in place. Every other
            /// argument goes through its property setter, so notifications are raised during
            /// construction.
            /// </summary>
            public RequestParameter(string Name, string Value, SolidColorBrush StatusBackground = null, string Type = "", RelayCommand View = null, RelayCommand ViewComparison = null, bool IsReceived = false, bool IsWithBaseline = false, bool IsMonitoringProperty = false, RelayCommand CopyCorrelationIDCommand = null , RelayCommand OpenMonitoringCommand = null) : base(Name, Value)
            {
                if (StatusBackground != null)
                {
                    this.StatusBackground = StatusBackground;
                }
                this.Type = Type;
                this.ViewCommand = View;
                this.ViewComparisonCommand = ViewComparison;
                this.IsReceived = IsReceived;
                this.IsWithBaseline = IsWithBaseline;
                this.IsMonitoringProperty = IsMonitoringProperty;
                this.CopyCorrelationIDCommand = CopyCorrelationIDCommand;
                this.OpenMonitoringCommand = OpenMonitoringCommand;
            }

            /// <summary>
            /// This overload assigns StatusBackground unconditionally, so leaving out the brush
            /// sets it to null: RequestParameter("X", 5) has no brush, while RequestParameter("X",
            /// "5") is black.
            /// </summary>
            public RequestParameter(string Name, int Value, SolidColorBrush StatusBackground = null, string Type = "", RelayCommand View = null, RelayCommand ViewComparison = null, 
                bool IsReceived = false, bool IsWithBaseline = false, bool IsMonitoringProperty = false, RelayCommand CopyCorrelationIDCommand = null , RelayCommand OpenMonitoringCommand = null) : base(Name, Value)
            {
                this.StatusBackground = StatusBackground;
                this.Type = Type;
                this.ViewCommand = View;
                this.ViewComparisonCommand = ViewComparison;
                this.IsReceived = IsReceived;
                this.IsWithBaseline = IsWithBaseline;
                this.IsMonitoringProperty = IsMonitoringProperty;
                this.CopyCorrelationIDCommand = CopyCorrelationIDCommand;
                this.OpenMonitoringCommand = OpenMonitoringCommand;
            }
        }
    }
}
