namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Where the file on one side of a comparison detail comes from.</summary>
    public enum FileSourceEnum
    {
        Baseline,
        Dataset,
        SetupStep,
        ProcessingStep,
        ReportingStep
    }
}
