namespace RegressionTool.Components.NotificationProfilesForms.Models
{
    /// <summary>Which results a notification report holds.</summary>
    public enum ReportMode
    {
        ALL
    }
}
