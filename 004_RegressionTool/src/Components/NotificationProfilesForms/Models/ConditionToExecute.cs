namespace RegressionTool.Components.NotificationProfilesForms.Models
{
    /// <summary>When a notification entry is sent.</summary>
    public enum ConditionToExecute
    {
        ALWAYS
    }
}
