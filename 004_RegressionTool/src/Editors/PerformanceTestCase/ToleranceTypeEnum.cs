namespace RegressionTool.Editors.PerformanceTestCase
{
    /// <summary>Whether a tolerance is an absolute amount or a percentage of the baseline; saved as its number.</summary>
    public enum ToleranceTypeEnum
    {
        Absolute,
        Percent
    }
}
