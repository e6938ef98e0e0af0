namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Test-case folder an acquired file is put in; the names are the folder names.</summary>
    public enum DataFileFolder
    {
        dataset,
        baseline
    }
}
