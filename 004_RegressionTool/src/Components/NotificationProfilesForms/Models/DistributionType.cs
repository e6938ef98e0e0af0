using System.ComponentModel;

namespace RegressionTool.Components.NotificationProfilesForms.Models
{
    /// <summary>What a notification entry sends; SUMMARY is the default of an entry read without one.</summary>
    public enum DistributionType
    {
        [Description("Status")]
        SUMMARY,
        [Description("Summary report")]
        SUMMARY_REPORT,
        [Description("Detailed report")]
        DETAILED_REPORT
    }
}
