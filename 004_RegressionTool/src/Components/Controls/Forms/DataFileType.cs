namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Where an acquire configuration record takes its file from.</summary>
    public enum DataFileType
    {
        FTP,
        SQL,
        Artifactory
    }
}
