namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>How a comparison detail compares its two sides.</summary>
    public enum ComparisonPolicyEnum
    {
        COMPARE_FILES,
        COMPARE_CHECKSUMS,
        COMPARE_SIMULATION_RESULTS
    }
}
