namespace RegressionTool.Components.Forms.DestinationManagerForms.Models
{
    /// <summary>Protocol of a report destination.</summary>
    public enum DestinationType
    {
        FTP,
        SFTP,
        EMAIL
    }
}
