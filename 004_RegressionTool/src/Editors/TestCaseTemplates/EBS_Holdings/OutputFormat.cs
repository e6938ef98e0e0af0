namespace RegressionTool.Editors.TestCaseTemplates.EBS_Holdings
{
    /// <summary>
    /// Default value is WelriLor, the first member.
    /// </summary>
    public enum OutputFormat
    {
        WelriLor,
        EagleJSON,
        CSV
    }
}
