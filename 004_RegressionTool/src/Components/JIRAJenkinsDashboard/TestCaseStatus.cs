namespace RegressionTool.Components.JIRAJenkinsDashboard
{
    /// <summary>Outcome of a test case in a Jenkins build's junit report.</summary>
    public enum TestCaseStatus
    {
        PASSED,
        ERROR
    }
}
